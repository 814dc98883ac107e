/*
 * A WPF tree node that shows one SnapShotItem. The node has a header with an icon and a title, a
 * "based on" child listing each data source with its range filters, and a configuration child
 * listing the report's output columns or the list page's calculated formula. CreateNode_Snapshot
 * builds the header and both children and then calls UpdateTreeViewItem, which rebuilds the
 * children from the current SnapShot. That call needs ReportBasedOnTVI, SnapShotConfigTVI and
 * SnapShotItem.Client to be set first. The checkbox factory builds only a header with no children.
 * IsEqual hands the comparison to SnapShotItem.IsEqual.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasClientServiceApp;


namespace CyriRen.Atlas40.UserControlsWPF
{
    public class SnapShotItemTVI : TreeViewItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved once, when the type is initialised, through AtlasLabelResource; they are used
        /// as headers for the child nodes.
        /// </summary>
        public static string REPORT_BASED_ON = AtlasLabelResource.GetLabel("@LBL316");
        public static string SUMMATION_ON_FIELDS = AtlasLabelResource.GetLabel("@LBL125");
        public static string REPORT_COLUMNS = AtlasLabelResource.GetLabel("@LBL150");

        /// <summary>
        /// Applied as a uniform margin to the text blocks of every header built here.
        /// </summary>
        private const double _defaultMargin = 1.7;
        private SnapShotItem _snapshot;
        private TreeViewItem _reportBasedOnTVI;
        private TreeViewItem _snapShotConfig;
        /// <summary>
        /// Stored only by the checkbox factory, which also passes it to the checkbox header;
        /// nothing else in this class reads it.
        /// </summary>
        public RoutedEventHandler CheckBoxSelectedEventHandler;

        /// <summary>
        /// Maps a bool to one of two brushes; CreateNode_Snapshot uses it to colour the title from
        /// the node's IsExpanded. The value is cast straight to bool, so anything else throws, and
        /// ConvertBack is not supported, so the binding can only go one way.
        /// </summary>
        public class HighlightColorConverter : IValueConverter
        {

            public Brush ColorOnTrue { get; set; }
            public Brush ColorOnFalse { get; set; }

            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if ((bool)value)
                {
                    return ColorOnTrue;
                }
                return ColorOnFalse;
            }
            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        #region Property
     
        /// <summary>
        /// Raises PropertyChanged but does not rebuild the children; call UpdateTreeViewItem after
        /// changing it.
        /// </summary>
        public SnapShotItem SnapShot
        {
            get { return _snapshot; }
            set { _snapshot = value; OnPropertyChanged("SnapShot"); }
        }

        public TreeViewItem ReportBasedOnTVI
        {
            get { return _reportBasedOnTVI; }

            // Swaps the old child for the new one at index 0, so the "based on" node stays first,
            // and carries over the old child's IsExpanded. On the first assignment there is no old
            // child, so the new one starts collapsed. The value must not be null, because its
            // IsExpanded is set.
            set 
            {
                bool isExpanded = false;
                if (_reportBasedOnTVI != null)
                {
                    isExpanded = _reportBasedOnTVI.IsExpanded;
                    this.Items.Remove(_reportBasedOnTVI);
                }
                _reportBasedOnTVI = value;
                this.Items.Insert(0, ReportBasedOnTVI);
                _reportBasedOnTVI.IsExpanded = isExpanded;
            }
        }

        public TreeViewItem SnapShotConfigTVI
        {
            get { return _snapShotConfig; }
            // Appends at the end, so the configuration node follows the "based on" node. Expansion
            // is carried over the same way as for ReportBasedOnTVI.
            set
            {
                bool isExpanded = false;
                if (_snapShotConfig != null)
                {
                    this.Items.Remove(_snapShotConfig);
                    isExpanded = _snapShotConfig.IsExpanded;
                }

                _snapShotConfig = value;
                this.Items.Add(_snapShotConfig);
                _snapShotConfig.IsExpanded = isExpanded;
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Rebuilds both child subtrees; it needs ReportBasedOnTVI and SnapShotConfigTVI to be
        /// non-null, which the checkbox factory does not provide.
        /// </summary>
        public void UpdateTreeViewItem()
        {
            PopulateDataSource(ReportBasedOnTVI, SnapShotItem.Client);
            PopulateConfigurationNode(SnapShot, SnapShotConfigTVI);
        }


        /// <summary>
        /// Uses GetQuery(true), so additional ranges appear merged into the predefined ones. It
        /// builds one expanded node per data source, keyed by data source key. The data-area
        /// filter, if any, goes first under the primary data source, followed by each range field
        /// under its own data source. The "based on" node is cleared first, so repeated calls do
        /// not duplicate entries.
        /// </summary>
        private void PopulateDataSource(TreeViewItem reportBasedOn, ClientServiceResilientProxy client)
        {
            Dictionary<string, TreeViewItem> dicDSNameToTVI = new Dictionary<string, TreeViewItem>();
            Query updatedQuery = SnapShot.GetQuery(true);
            
            foreach (var item in updatedQuery.DataSources)
            {
                TreeViewItem dsNode = CreateNode_DataSource(item.Label);
                dicDSNameToTVI[item.Key] = dsNode;
                dsNode.IsExpanded = true;
            }

            //primary ds range
            string idDataFilter;
            // ID_DataFilter takes precedence; ID_SnapShotDataFilter is read only when the first
            // attribute is absent.
            if (!updatedQuery.Attributes.TryGetValue(AtlasQueryAttributeName.ID_DataFilter, out idDataFilter))
            {
                updatedQuery.Attributes.TryGetValue(AtlasQueryAttributeName.ID_SnapShotDataFilter, out idDataFilter);
            }

            if (!string.IsNullOrEmpty(idDataFilter))
            {

                // The filter is shown as a range on the primary data source's DataAreaId field.
                // Its Type and Label come from the AOT metadata for that table, and any failure in
                // the lookup falls back to "String" and "DataAreaId".
                FieldString dataFilterRange = new FieldString(idDataFilter, updatedQuery.PrimaryDataSource, "DataAreaId");
                try
                {
                    var aot = client.AotByName(updatedQuery.DataConnection.Name, updatedQuery.PrimaryDataSource.Name);
                    var field = aot.Fields["DataAreaId"];
                    dataFilterRange.Attributes["Type"] = field.Attributes["Type"];
                    dataFilterRange.Attributes["Label"] = field.Attributes["Label"];
                }
                catch
                {
                    dataFilterRange.Attributes["Type"] = "String";
                    dataFilterRange.Attributes["Label"] = "DataAreaId";
                }
                TreeViewItem rangeNode = CreateNode_RangeFilter(dataFilterRange);
                dicDSNameToTVI[updatedQuery.PrimaryDataSource.Key].Items.Add(rangeNode);
            }

            foreach (FieldString range in updatedQuery.GetRangeFields())
            {
                // The dictionary indexer throws KeyNotFoundException if a range names a data
                // source key that is not among the query's data sources.
                TreeViewItem dsNode = dicDSNameToTVI[range.DataSourceKey];

                TreeViewItem rangeNode = CreateNode_RangeFilter(range);
                dsNode.Items.Add(rangeNode);
            }

            reportBasedOn.Items.Clear();
            foreach (var item in dicDSNameToTVI.Values)
            {
                reportBasedOn.Items.Add(item);
            }
        }
        #endregion

        #region Static Method
        /// <summary>
        /// The title's Foreground is bound to this node's own IsExpanded, so it shows BlueViolet
        /// while the node is expanded and Black while it is collapsed. SnapShot is set before the
        /// children are assigned, because UpdateTreeViewItem reads it.
        /// </summary>
        public static SnapShotItemTVI CreateNode_Snapshot(SnapShotItem snapshot)
        {
            string snapshotTitle = snapshot.SnapShotTitle;
            Image imgSnapshot = ClientUtility.IconGet(snapshot.GetQuery(false).QueryType.ToString());
            SnapShotItemTVI tviRet = new SnapShotItemTVI();

            TextBlock txtTitle = new TextBlock { FontWeight = FontWeights.UltraBold, Margin = new Thickness(_defaultMargin), Name = "lblSnapShot" };
            Binding b = new Binding("IsExpanded");
            b.Source = tviRet;
            b.Converter = new HighlightColorConverter { ColorOnTrue = Brushes.BlueViolet, ColorOnFalse = Brushes.Black };
            txtTitle.SetBinding(TextBlock.ForegroundProperty, b);
            txtTitle.Text = snapshotTitle;

            tviRet.SnapShot = snapshot;

            tviRet.Header = AtlasUserControlHelper.CreateGridFromElements(imgSnapshot, txtTitle);

            var basedOn = new TreeViewItem() { Header = REPORT_BASED_ON };
            tviRet.ReportBasedOnTVI = basedOn;
            // Set after the assignment because the setter gives a first child IsExpanded false;
            // the same applies to the configuration node below.
            tviRet.ReportBasedOnTVI.IsExpanded = true;

            var summationOn = new TreeViewItem() { Header = SUMMATION_ON_FIELDS };
            tviRet.SnapShotConfigTVI = summationOn;
            tviRet.SnapShotConfigTVI.IsExpanded = true;

            // Fills both children from the snapshot, which needs SnapShotItem.Client to be set.
            tviRet.UpdateTreeViewItem();

            return tviRet;
            
        }

        /// <summary>
        /// Builds only an unchecked checkbox header with the snapshot title and the select handler;
        /// no child nodes are created.
        /// </summary>
        public static SnapShotItemTVI CreateNode_Snapshot(SnapShotItem snapShotItem, RoutedEventHandler onSelect)
        {

            SnapShotItemTVI  instance = new SnapShotItemTVI();

            instance.CheckBoxSelectedEventHandler = onSelect;

            instance.SnapShot = snapShotItem;

            instance.Header = AtlasUserControlHelper.CheckBoxImageText(false, null, snapShotItem.SnapShotTitle, false, onSelect);

            return instance;
        }

        private static TreeViewItem CreateNode_DataSource(string datasourceName)
        {
            TreeViewItem dsNode = new TreeViewItem();
            Image imgDataSource = ClientUtility.IconGet("TreeDataSource");
            TextBlock dataSource = new TextBlock() { Text = datasourceName, Margin = new Thickness(_defaultMargin), FontWeight = FontWeights.SemiBold };
            var dsPanel = AtlasUserControlHelper.CreateGridFromElements(imgDataSource, dataSource);
            dsNode.Header = dsPanel;

            return dsNode;
        }

        /// <summary>
        /// The range must carry a Type attribute, because the indexer throws otherwise. Label is
        /// optional and falls back to the range name. The header reads icon, label, ':' and value.
        /// </summary>
        private static TreeViewItem CreateNode_RangeFilter(FieldString range)
        {
           
            TreeViewItem node = new TreeViewItem();

            string type = range.Attributes["Type"];
            Image imgType = ClientUtility.IconGet(type);

            string label;
            if (!range.Attributes.TryGetValue("Label", out label))
            {
                label = range.Name;
            }
            
            TextBlock txtFieldName = new TextBlock { Text = label, FontStyle = System.Windows.FontStyles.Italic, Margin = new Thickness(_defaultMargin) };
            TextBlock txtFilter = new TextBlock { Text = ":", Margin = new Thickness(4, _defaultMargin, 4, _defaultMargin) };
            TextBlock txtValue = new TextBlock { Text = range.Value.ToString(), FontWeight = System.Windows.FontWeights.Bold , Margin= new Thickness(_defaultMargin)};

            var sp = AtlasUserControlHelper.CreateGridFromElements(imgType, txtFieldName, txtFilter, txtValue);
            // Shared size groups make these columns the same width across range rows inside one
            // shared size scope, so labels, separators and values line up.
            sp.ColumnDefinitions[1].SharedSizeGroup = "fieldName";
            sp.ColumnDefinitions[2].SharedSizeGroup = "fieldsep";
            sp.ColumnDefinitions[3].SharedSizeGroup = "fieldValue";
            node.Header = sp;
            return node;
        }

        /// <summary>
        /// Uses the snapshot query without the additional ranges. ListPage and SimpleListPage get
        /// one formula node. Report and TableCrosstab switch the header to REPORT_COLUMNS and get
        /// one node per Output column. Any other type leaves the node empty under its current
        /// header.
        /// </summary>
        private void PopulateConfigurationNode(SnapShotItem snapshot, TreeViewItem configNode)
        {
            Query query = snapshot.GetSnapshotQuery();
            configNode.Items.Clear();

            switch (query.QueryType)
            {
                case QueryType.ListPage:
                case QueryType.SimpleListPage:
                    TreeViewItem tviCalc = CreateNode_ConfigFormula(query);
                    configNode.Items.Add(tviCalc);
                    break;

                case QueryType.Report:
                case QueryType.TableCrosstab:

                    configNode.Header = REPORT_COLUMNS;
                    foreach (Column e in query.Columns)
                    {
                        if (e.ColumnType == ColumnType.Output)
                        {
                            // The first field of each Output column is cast with "as", so it must
                            // be a FieldOutputField; otherwise null is passed on.
                            TreeViewItem columnNode = CreateNode_ConfigColumn(e.Fields[0] as FieldOutputField);
                            configNode.Items.Add(columnNode);
                        }
                    }
                    break;
            }
        }

        private static TreeViewItem CreateNode_ConfigColumn(FieldOutputField field)
        {
            // An aggregated field uses its Aggregation name as the icon key, and a field without
            // aggregation uses its Type.
            string Type = field.Aggregation == Aggregation.None ? field.Type : field.Aggregation.ToString();
            string Label = field.Label;
            string Name = field.Name;

            Image imgType = ClientUtility.IconGet(Type);
            // The name is shown after the label in parentheses with a leading space, as in "
            // (Name)".
            TextBlock fieldName = new TextBlock { Text = string.Format(" ({0})", Name), FontStyle = System.Windows.FontStyles.Italic, Margin = new Thickness(_defaultMargin) };
            TextBlock label = new TextBlock { Text = Label, Margin = new Thickness(_defaultMargin) };

            var configGrid = AtlasUserControlHelper.CreateGridFromElements(imgType, label, fieldName);
            TreeViewItem configItem = new TreeViewItem();

            configGrid.ColumnDefinitions[1].SharedSizeGroup = "columnLabel";
            configGrid.ColumnDefinitions[2].SharedSizeGroup = "columnName";
            configItem.Header = configGrid;
            return configItem;
        }

        /// <summary>
        /// Shows only the first CalculatedField column; when there is none, the header stays "No
        /// calculation".
        /// </summary>
        private static TreeViewItem CreateNode_ConfigFormula(Query query)
        {
            TreeViewItem ret = new TreeViewItem() {
                Header = "No calculation",
            };
            Column outputColumn = null;
            foreach (Column c in query.Columns)
            {
                if (c.ColumnType == ColumnType.CalculatedField)
                {
                    outputColumn = c;
                    break;
                }
            }

            if (outputColumn != null)
            {
                string formula = outputColumn.Calculation;
                TextBlock txtFormula = new TextBlock { Text = formula, FontStyle = System.Windows.FontStyles.Italic, Margin = new Thickness(_defaultMargin) };

                // Both callers' query types, SimpleListPage and ListPage, replace this empty grid
                // in one of the branches below.
                Grid sp = new Grid();
                if (query.QueryType == QueryType.SimpleListPage)
                {
                    sp = AtlasUserControlHelper.CreateGridFromElements(txtFormula);
                }
                else if (query.QueryType == QueryType.ListPage)
                {
                    // A ListPage formula over several fields is shown as text only; over a single
                    // field it is prefixed with the icon for that field's aggregation.
                    if (outputColumn.Fields.Count > 1)
                    {
                        sp = AtlasUserControlHelper.CreateGridFromElements(txtFormula);    
                    }
                    else
                    {
                        Image imgAgg = ClientUtility.IconGet(outputColumn.Fields[0].Aggregation.ToString());
                        sp = AtlasUserControlHelper.CreateGridFromElements(imgAgg, txtFormula);
                        
                    }
                }

                ret.Header = sp;
            }

            return ret;
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the SnapShot setter raises it here; nothing is raised when there are no
        /// subscribers.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// False for a null argument; otherwise the argument's snapshot is compared with this one's
        /// by view name, query type and location.
        /// </summary>
        public bool IsEqual(SnapShotItemTVI comparer)
        {
            bool isEqual = false;
            if (comparer != null)
            {
                isEqual = comparer.SnapShot.IsEqual(this.SnapShot);
            }
            return isEqual;
        }

        /// <summary>
        /// False for a null argument; otherwise the comparison is the same as SnapShotItem.IsEqual
        /// against this node's snapshot.
        /// </summary>
        public bool IsEqual(SnapShotItem snapShotItem)
        {
            bool isEqual = false;
            if (snapShotItem != null)
            {
                isEqual = snapShotItem.IsEqual(this.SnapShot);

            }
            return isEqual;
        }
    }
}
