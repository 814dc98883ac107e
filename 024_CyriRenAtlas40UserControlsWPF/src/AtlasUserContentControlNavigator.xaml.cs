/*
 * Shows the contents of a content group as a tree, filters it by search text and query type, and
 * passes a chosen item to the host. The group is taken from the navigator host the first time the
 * grid's visibility changes, and the tree is rebuilt each time the grid becomes visible, grouped
 * by the host's navigation pane selection. _tviToNameMap links each content tree item to its
 * ContentEntry, and the filtering, sorting, double-click and delete steps all read it. Pressing
 * Delete asks the host's DeleteContent callback to remove the item, and only if it succeeds is the
 * item removed locally and the tree rebuilt.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlNavigator.xaml
    /// </summary>
    public partial class AtlasUserContentControlNavigator : AtlasUserContentControlBase
    {
        /// <summary>
        /// Holds the record kept for each content tree item. Name is the key into the group's
        /// Contents, Value is what goes to the host's SelectControl and DeleteContent callbacks,
        /// and QueryType and Location drive filtering and sorting.
        /// </summary>
        private class ContentEntry
        {
            public string Name
            {
                get { return _contentName; }
                set { _contentName = value; }
            }

            public string Location
            {
                get { return _location; }
                set { _location = value; }
            }

            public string Value
            {
                get { return _contentValue; }
                set { _contentValue = value; }
            }

            public QueryType QueryType
            {
                get { return _queryType; }
                set { _queryType = value; }
            }

            private string _contentName;
            private string _contentValue;
            private QueryType _queryType;
            private string _location;
        }

        /// <summary>
        /// Label resource ids, resolved into the public STR_* fields once by the static
        /// constructor.
        /// </summary>
        private static string STR_SHOW_ALL_ID = "@SYS81101";
        private static string STR_FIELD_ID = "@SYS2163";
        private static string STR_SEARCH_ID = "@SYS60181";
        private static string STR_CONFIRM_DELETE_ID = "@SYS98524";

        // export labels
        public static string STR_SHOW_ALL;
        public static string STR_FIELD;
        public static string STR_SEARCH;
        public static string STR_CONFIRM_DELETE;

        private AtlasUserControlBaseDesignNavigator _navHost;
        /// <summary>
        /// Taken from _navHost on the first visibility change. Its Contents dictionary is keyed by
        /// content name, which decides whether a node is a content item or a group node.
        /// </summary>
        private AtlasContentGroup _contentGroup;
        private AtlasContentGroup.GroupBy _groupBy;
        /// <summary>
        /// Set by Content_Focused and read by Content_DoubleClicked, so a double-click acts on the
        /// last focused content item.
        /// </summary>
        private TreeViewItem _selectedTVI;

        /// <summary>
        /// Loads the labels used by the <see cref="AtlasUserContentControlNavigator"/> class.
        /// </summary>
        static AtlasUserContentControlNavigator()
        {
            // The Dictionary indexers below throw KeyNotFoundException if GetLabels leaves out any
            // requested id.
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(new List<string>() { STR_FIELD_ID, STR_SHOW_ALL_ID, STR_SEARCH_ID, STR_CONFIRM_DELETE_ID });

            STR_FIELD = labels[STR_FIELD_ID];
            STR_SHOW_ALL = labels[STR_SHOW_ALL_ID];
            STR_SEARCH = labels[STR_SEARCH_ID];
            STR_CONFIRM_DELETE = labels[STR_CONFIRM_DELETE_ID];
        }

        /// <summary>
        /// Maps each filter list label to its QueryType, and RunFilter looks up the selected label
        /// here. Two equal labels would make Add throw ArgumentException in the constructor.
        /// </summary>
        Dictionary<string, QueryType> filterQueryTypes = new Dictionary<string, QueryType>();
        /// <summary>
        /// Holds only content items, not group nodes, and is cleared on every rebuild.
        /// </summary>
        private readonly Dictionary<TreeViewItem, ContentEntry> _tviToNameMap = new Dictionary<TreeViewItem, ContentEntry>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AtlasUserContentControlNavigator"/> class.
        /// </summary>
        public AtlasUserContentControlNavigator(AtlasUserControlBase host)
        {
            ContentType = AtlasContentControlType.Navigator;
            
            InitializeComponent();

            _host = host;
            _navHost = _host as AtlasUserControlBaseDesignNavigator;

            string STR_ALL = AtlasLabelResource.GetLabel("@SYS81101");
            string STR_CROSSTAB = ClientHelper.GetQueryTypeLabel(QueryType.CrossTab);
            string STR_EXCEL = ClientHelper.GetQueryTypeLabel(QueryType.Excel);
            string STR_REPORT = ClientHelper.GetQueryTypeLabel(QueryType.Report);
            string STR_WORD = ClientHelper.GetQueryTypeLabel(QueryType.Word);

            filterQueryTypes.Add(STR_ALL, QueryType.None);
            filterQueryTypes.Add(STR_CROSSTAB, QueryType.CrossTab);
            filterQueryTypes.Add(STR_EXCEL, QueryType.Excel);
            filterQueryTypes.Add(STR_REPORT, QueryType.Report);
            filterQueryTypes.Add(STR_WORD, QueryType.Word);

            // The list shows the dictionary keys, so each list entry resolves back to a QueryType
            // in RunFilter.
            foreach (string s in filterQueryTypes.Keys)
            {
                lstFilterBy.Items.Add(s);
            }
            lstFilterBy.SelectedIndex = 0;

            txtSearchText.EmptyText = STR_SEARCH;
            txtSearchText.IsShowIcon = true;
        }

        /// <summary>
        /// Gets or sets the group by.
        /// </summary>
        /// <value>The group by.</value>
        public AtlasContentGroup.GroupBy GroupBy
        {
            get { return _groupBy; }
            set { _groupBy = value; }
        }

        /// <summary>
        /// The content group is fetched only once. The tree is rebuilt on every show, so deletions
        /// and changes to the group appear the next time the pane is visible.
        /// </summary>
        private void grdMainGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_contentGroup == null)
            {
                _contentGroup = _navHost.ContentGroup;
            }

            if ((bool)e.NewValue)
            {
                RebuildContentTree();
            }
        }

        private void RebuildContentTree()
        {
            if (_contentGroup != null)
            {
                // The order here maps NavigationPane.SelectedIndex to a grouping: 0 is DataSource,
                // 1 is Location and 2 is QueryType. Any other index, including -1, throws
                // IndexOutOfRangeException.
                AtlasContentGroup.GroupBy[] navList = { AtlasContentGroup.GroupBy.DataSource, AtlasContentGroup.GroupBy.Location, AtlasContentGroup.GroupBy.QueryType };

                // Must be set before BuildContentTree, because GetContentLabel reads GroupBy while
                // headers are built.
                GroupBy = navList[_host.NavigationPane.SelectedIndex];

                NameValueNodeClass node = null;

                node = _contentGroup.GroupContents(GroupBy);

                BuildContentTree(node);
            }
        }

        /// <summary>
        /// Recursively sets each item's visibility and returns true if the item or any descendant
        /// matched. A group node never matches itself, but it stays visible when a descendant
        /// matches. For example, with the type set to None and the text "inv", a group holding a
        /// content item named "Invoices" is shown.
        /// </summary>
        private bool FilterTreeNodes(TreeViewItem node, string filterText, QueryType filterType)
        {
            bool result = true;

            if (_tviToNameMap.ContainsKey(node))
            {
                string nodeName = _tviToNameMap[node].Name;
                QueryType contentType = _tviToNameMap[node].QueryType;

                // None is the "show all" entry, so it matches every content type; any other
                // value needs an exact match.
                result = (filterType != QueryType.None && (filterType == contentType)) || (filterType == QueryType.None);
                // Expects filterText to be lower-case already; RunFilter lowers it before calling.
                result &= filterText == string.Empty || nodeName.ToLower().Contains(filterText);
            }
            else
            {
                result = false;
            }

            // Once a content item matches, its descendants need only pass the type test.
            if (result) filterText = string.Empty;

            foreach (TreeViewItem tvi in node.Items)
            {
                result |= FilterTreeNodes(tvi, filterText, filterType);
            }

            if (result)
            {
                node.Visibility = Visibility.Visible;
            }
            else
            {
                node.Visibility = Visibility.Collapsed;
            }

            return result;
        }

        /// <summary>
        /// Clears the view and the map, then builds the whole tree and moves the root's children to
        /// the top level, so the root node itself is never shown.
        /// </summary>
        private void BuildContentTree(NameValueNodeClass node)
        {
            trvContentControls.Items.Clear();
            _tviToNameMap.Clear();

            TreeViewItem tviTemp = BuildTree(node);
            // The loop ends only if AddTreeNodeToBranch takes tviChild out of tviTemp.Items;
            // otherwise Items[0] never changes.
            while (tviTemp.Items.Count > 0)
            {
                TreeViewItem tviChild = tviTemp.Items[0] as TreeViewItem;
                tviChild.IsExpanded = true;
                AtlasUserControlHelper.AddTreeNodeToBranch(trvContentControls.Items, tviChild);
            }
        }

        /// <summary>
        /// Builds one tree item per node, then its children recursively. Children are built, and
        /// their map entries added, before they are sorted, so Compare can find them.
        /// </summary>
        private TreeViewItem BuildTree(NameValueNodeClass node)
        {
            bool isContentItem = _contentGroup.Contents.ContainsKey(node.Name);
            string header = GetContentLabel(node.Name, isContentItem);

            string icon = null;
            // A content item uses its first QueryType group value as the icon name, or
            // "BlankColumn" when it has none. Group nodes use "FieldGroups".
            if (isContentItem)
            {
                icon = "BlankColumn";
                if (_contentGroup.Contents[node.Name].ContainsKey(AtlasContentGroup.GroupBy.QueryType))
                {
                    icon = _contentGroup.Contents[node.Name][AtlasContentGroup.GroupBy.QueryType][0];
                }
            }
            else
            {
                icon = "FieldGroups";
            }

            TreeViewItem tvi = null;
            tvi = AtlasUserControlHelper.TreeViewItem(icon, header);

            if (isContentItem)
            {
                tvi.MouseDoubleClick += new MouseButtonEventHandler(Content_DoubleClicked);
                tvi.GotFocus += new RoutedEventHandler(Content_Focused);

               

                string qType = _contentGroup.GetGroupValue(node.Name, AtlasContentGroup.GroupBy.QueryType);

                // An empty type string maps to None; any other value must be a QueryType member
                // name, or Enum.Parse throws.
                QueryType contentType = qType == string.Empty ? QueryType.None : (QueryType)Enum.Parse(typeof(QueryType), qType);

                _tviToNameMap.Add(tvi, new ContentEntry());
                _tviToNameMap[tvi].Name = node.Name;
                _tviToNameMap[tvi].Value = node.Value;
                _tviToNameMap[tvi].QueryType = contentType;
                _tviToNameMap[tvi].Location = _contentGroup.GetGroupValue(node.Name, AtlasContentGroup.GroupBy.Location);
            }

            List<TreeViewItem> list = new List<TreeViewItem>();

            foreach (NameValueNodeClass child in node.Children)
            {
                TreeViewItem tviChild = BuildTree(child);
                list.Add(tviChild);
            }

            // Uses Compare, which needs the children's map entries made during the recursion
            // above.
            list.Sort(Compare);
            foreach (TreeViewItem tviChild in list)
            {
                AtlasUserControlHelper.AddTreeNodeToBranch(tvi.Items, tviChild);
            }

            return tvi;
        }

        /// <summary>
        /// Sorts siblings in this order: leaves first; then, among two content items, QueryType
        /// None first, then the other types in enum order, then by Location and then by Name;
        /// anything else falls back to the header text.
        /// </summary>
        private int Compare(TreeViewItem t1, TreeViewItem t2)
        {
            if (t1 == t2) return 0;

            // leaf nodes before branch nodes
            if (t1.Items.Count == 0 ^ t2.Items.Count == 0)
            {
                // For example, a leaf with 0 items against a branch with 3 gives 0.CompareTo(3),
                // which is -1, so the leaf comes first.
                return t1.Items.Count.CompareTo(t2.Items.Count);
            }

            if (_tviToNameMap.ContainsKey(t1) && _tviToNameMap.ContainsKey(t2))
            {
                ContentEntry t1Entry = _tviToNameMap[t1];
                ContentEntry t2Entry = _tviToNameMap[t2];

                // unknown content type should come before everything else
                if (t1Entry.QueryType != t2Entry.QueryType)
                {
                    if (t1Entry.QueryType == QueryType.None)
                    {
                        return -1;
                    }
                    if (t2Entry.QueryType == QueryType.None)
                    {
                        return 1;
                    }
                    return t1Entry.QueryType.CompareTo(t2Entry.QueryType);
                }

                // otherwise sort by location, then by name
                if (t1Entry.Location != t2Entry.Location)
                {
                    return t1Entry.Location.CompareTo(t2Entry.Location);
                }
                return t1Entry.Name.CompareTo(t2Entry.Name);
            }

            // default to header string values. this condition is unlikely
            return (AtlasUserControlHelper.ExtractHeaderLabelContent(t1)).CompareTo(AtlasUserControlHelper.ExtractHeaderLabelContent(t2));
        }

        /// <summary>
        /// Builds the header from GroupBy. For example, under Location grouping a content item
        /// "Sales" whose QueryType value is "Excel" becomes "Excel - Sales". A group node under
        /// DataSource grouping is treated as a table name and shown as "table label (name)". An
        /// empty prefix leaves the bare name.
        /// </summary>
        private string GetContentLabel(string contentName, bool isContent)
        {
            string label = contentName;
            string labelPrint = string.Empty;
            string formatText = "{0} - {1}";

            switch (GroupBy)
            {
                case AtlasContentGroup.GroupBy.DataSource:
                    if (!isContent && contentName != string.Empty)
                    {
                        labelPrint = _host.Client.AotTable(_host.DataConnectionSelected.ConnectionName, contentName, false).Attributes["Label"];
                        formatText = "{0} ({1})"; // replace hyphen with parenthesis
                    }
                    else
                    {
                        labelPrint = _contentGroup.GetGroupValue(contentName, AtlasContentGroup.GroupBy.Location);
                    }
                    break;
                case AtlasContentGroup.GroupBy.Location:
                    labelPrint = _contentGroup.GetGroupValue(contentName, AtlasContentGroup.GroupBy.QueryType);
                    break;
                case AtlasContentGroup.GroupBy.QueryType:
                    labelPrint = _contentGroup.GetGroupValue(contentName, AtlasContentGroup.GroupBy.Location);
                    break;
            }

            if (labelPrint != string.Empty)
            {
                label = string.Format(formatText, labelPrint, contentName);
            }

            return label;
        }

        /// <summary>
        /// Marking the event handled stops GotFocus from bubbling to a parent content item, which
        /// would replace _selectedTVI with that ancestor.
        /// </summary>
        private void Content_Focused(object sender, RoutedEventArgs e)
        {
            _selectedTVI = sender as TreeViewItem;
            e.Handled = true;
        }

        /// <summary>
        /// Uses the item stored by Content_Focused rather than the sender. Nothing happens when the
        /// host has no SelectControl callback.
        /// </summary>
        private void Content_DoubleClicked(object sender, RoutedEventArgs e)
        {
            if (_selectedTVI != null && _host.SelectControl != null)
            {
                _host.SelectControl(_tviToNameMap[_selectedTVI].Value);
            }

            e.Handled = true;
        }

        private void txtSearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            RunFilter();
        }

        /// <summary>
        /// Lowers the search text once for the case-insensitive match in FilterTreeNodes, and runs
        /// the filter from each top-level item down.
        /// </summary>
        private void RunFilter()
        {
            string filterText = txtSearchText.Text.ToLower();
            string filterByName = lstFilterBy.SelectedItem.ToString();
            QueryType type = filterQueryTypes[filterByName];

            foreach (TreeViewItem tvi in trvContentControls.Items)
            {
                FilterTreeNodes(tvi, filterText, type);
            }
        }

        private void lstFilterBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RunFilter();
        }

        /// <summary>
        /// Only items in _tviToNameMap, which are content items, can be deleted. The "%1"
        /// placeholder in the confirmation label is replaced by the content name. Any exception is
        /// shown to the user and written to the event log instead of being raised.
        /// </summary>
        private void Event_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    TreeViewItem tvi = trvContentControls.SelectedItem as TreeViewItem;
                    ContentEntry entry;
                    if (tvi != null && _tviToNameMap.TryGetValue(tvi, out entry))
                    {
                        string msg = STR_CONFIRM_DELETE.Replace("%1", entry.Name);
                        if (MessageBox.Show(msg, "Northwind Labs - Atlas 4.0", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // The local content and the tree change only when the host callback
                            // exists and reports success.
                            if (_host.DeleteContent != null && _host.DeleteContent(entry.Value, entry.QueryType))
                            {
                                _contentGroup.Contents.Remove(entry.Name);
                                RebuildContentTree();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.StackTrace);
                AtlasEventLog.Write(exception);
            }
        }
    }
}
