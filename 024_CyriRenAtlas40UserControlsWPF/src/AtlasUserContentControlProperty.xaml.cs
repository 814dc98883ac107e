/*
 * Lets the user build a property query in three steps: choose a source kind, choose one item of
 * that kind, and choose one of that item's property names, with a language for Label and HelpText.
 * Choosing a source fetches its item list from the host's client for the data connection of the
 * shared static query in AtlasUserContentControlBase. Tables and enums appear in a tree whose
 * nodes load their fields on first expand, and the other kinds appear in a one-column grid.
 * Selecting a node or grid row fetches that item's attribute keys into the property combo box.
 * PropertyUpdateQuery, subscribed to UpdateQuery, copies the current selections into the query's
 * attributes, and SkipEvent mutes the tree and grid selection handlers.
 */
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlProperty.xaml
    /// </summary>
    public partial class AtlasUserContentControlProperty : AtlasUserContentControlBase
    {
        /// <summary>
        /// Index of the last chosen source; -1 means none yet, so the first selection always loads
        /// a list.
        /// </summary>
        private int _prevSelectedItemIndex = -1;
        /// <summary>
        /// Maps each listed item name to its position in the tree or grid, rebuilt for every new
        /// source; TreeView_ExpandedEvent uses these positions as keys of ChildrenValuesList.
        /// </summary>
        private Dictionary<string, int> _gridValuesList;
        public Dictionary<string, int> GridValuesList { get { return _gridValuesList; } set { _gridValuesList = value; } }
        /// <summary>
        /// While true, the tree and grid selection handlers return at once, so selections can be
        /// set without service calls or rebuilding the property list.
        /// </summary>
        private bool _skipEvent;
        public bool SkipEvent { get { return _skipEvent; } set { _skipEvent = value; } }
        /// <summary>
        /// Maps each name shown in comboBoxProperty to its position; replaced by
        /// populatePropertyComboBox on each fill.
        /// </summary>
        private Dictionary<string, int> _propertyList;
        public Dictionary<string, int> PropertyList { get { return _propertyList; } set { _propertyList = value; } }
        /// <summary>
        /// Keyed by a parent item's position from GridValuesList, holds that item's field names and
        /// their positions under it; filled on first expand and never overwritten.
        /// </summary>
        private Dictionary<int, Dictionary<string, int>> _childrenValuesList = new Dictionary<int, Dictionary<string, int>>();
        public Dictionary<int, Dictionary<string, int>> ChildrenValuesList { get { return _childrenValuesList; } set { _childrenValuesList = value; } }

        /// <summary>
        /// Display texts of the source entries; the constructor pairs each with an AotType tag.
        /// </summary>
        private const string SourceTable = "Table";
        private const string SourceEnum = "Enum";
        private const string SourceExtendedDataType = "Extended Data Type";
        private const string SourceMenuItemDisplay = "Menu Item: Display";
        private const string SourceMenuItemOutput = "Menu Item: Output";
        private const string SourceMenuItemAction = "Menu Item: Action";
        /// <summary>
        /// Header of the placeholder child that gives an unloaded tree node an expander; its
        /// presence means the node's fields are not loaded yet.
        /// </summary>
        private const string DummyHeader = "Loading...";
        private const string FieldAotType = "Fields";

        /// <summary>
        /// Constructor of the AtlasUserContentControlProperty class.
        /// </summary>
        public AtlasUserContentControlProperty(AtlasUserControlBase host)
        {
            ContentType = AtlasContentControlType.Properties;
            InitializeComponent();
            _host = host;

            //Filling the combo box with the possible sources of properties this kind of query can manage
            ComboBoxItem i = new ComboBoxItem();
            // Each entry's Tag holds its AotType, which the handlers read back through
            // Tag.ToString and Enum.Parse.
            i.Content = SourceTable;
            i.Tag = AotType.Table;
            comboBoxSource.Items.Add(i);
            i = new ComboBoxItem();
            i.Content = SourceEnum;
            i.Tag = AotType.Enum;
            comboBoxSource.Items.Add(i);
            i = new ComboBoxItem();
            i.Content = SourceExtendedDataType;
            i.Tag = AotType.ExtendedDataType;
            comboBoxSource.Items.Add(i);
            i = new ComboBoxItem();
            i.Content = SourceMenuItemDisplay;
            i.Tag = AotType.MenuItemDisplay;
            comboBoxSource.Items.Add(i);
            i = new ComboBoxItem();
            i.Content = SourceMenuItemOutput;
            i.Tag = AotType.MenuItemOutput;
            comboBoxSource.Items.Add(i);
            i = new ComboBoxItem();
            i.Content = SourceMenuItemAction;
            i.Tag = AotType.MenuItemAction;
            comboBoxSource.Items.Add(i);

            // Read-only grid with no record selectors, so a click only selects a row or cell.
            xdgField.FieldSettings.AllowEdit = false;
            xdgField.FieldLayoutSettings.RecordSelectorLocation = RecordSelectorLocation.None;

            // The language box stays disabled until Label or HelpText is chosen in the property
            // combo box.
            txtBoxBoxLanguage.IsEnabled = false;

            UpdateQuery += PropertyUpdateQuery;
        }

        /// <summary>
        /// Reads selections from comboBoxSource, the tree or grid, comboBoxProperty and the
        /// language box, so a source and an item must be selected when it runs.
        /// </summary>
        private void PropertyUpdateQuery(Query query)
        {
            query.QueryType = QueryType.Property;

            //Saving the property type
            query.Attributes[AtlasQueryAttributeName.PropertySource] = ((ComboBoxItem)comboBoxSource.SelectedItem).Tag.ToString();

            //Saving the name of the table/enum
            AotType sourceTag = (AotType)Enum.Parse(typeof(AotType), ((ComboBoxItem)comboBoxSource.SelectedItem).Tag.ToString());
            // Stays empty unless a field, not a table or enum, is selected in the tree.
            string parentTable = string.Empty;

            switch (sourceTag)
            {
                case AotType.Table: //Fall back
                case AotType.Enum:
                    TreeViewItem selectedItem = (TreeViewItem)treeView.SelectedItem;
                    // Only field nodes have no children, because unloaded top-level nodes still
                    // hold the placeholder; for a field "X" under table "T", the name saved is "X"
                    // and the parent table "T".
                    if (!selectedItem.HasItems)
                    {
                        parentTable = ((TreeViewItem)selectedItem.Parent).Header.ToString();
                    }
                    query.Attributes[AtlasQueryAttributeName.PropertyNameOfTheSource] = selectedItem.Header.ToString();
                    break;
                default:
                    // A whole-record selection leaves SelectedItems.Cells empty, so the name then
                    // comes from the first cell of the first selected record.
                    if (xdgField.SelectedItems.Cells.Count == 0)
                    {
                        query.Attributes[AtlasQueryAttributeName.PropertyNameOfTheSource] = ((DataRecord)xdgField.SelectedItems.Records[0]).Cells[0].Value.ToString();
                    }
                    else
                    {
                        query.Attributes[AtlasQueryAttributeName.PropertyNameOfTheSource] = xdgField.SelectedItems.Cells[0].Value.ToString();
                    }
                    break;
            }

            query.Attributes[AtlasQueryAttributeName.PropertyParentTable] = parentTable;
            // The visible text of the property combo box is saved as the property to return.
            query.Attributes[AtlasQueryAttributeName.PropertyNameToReturn] = comboBoxProperty.Text;
            query.Attributes[AtlasQueryAttributeName.Language] = txtBoxBoxLanguage.Text;
        }

        #region UI EventHandlers

        /// <summary>
        /// Event handler for the SelectionChanged event of the Search Source ComboBox, updates tree/list box values
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void ComboBox_SourceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Wait cursor during the service calls below; reset to the arrow at the end.
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // The property list is cleared even when the same source is picked again, though the
            // item list is then kept.
            comboBoxProperty.Items.Clear();

            int selectedItemIndex = comboBoxSource.SelectedIndex;
            //Updates tree view only if the user doesn't press the same item
            if (selectedItemIndex != _prevSelectedItemIndex)
            {
                _prevSelectedItemIndex = selectedItemIndex;
                // Source kind recovered from the selected entry's Tag string.
                AotType sourceTag = (AotType)Enum.Parse(typeof(AotType), ((ComboBoxItem)comboBoxSource.SelectedItem).Tag.ToString());

                List<Aot> aotCollection;
                switch (sourceTag)
                {
                    case AotType.Table:
                        // Each kind has its own list call on the host's client, all for the shared
                        // query's data connection name.
                        aotCollection = new List<Aot>(_host.Client.AotTableList(AtlasUserContentControlBase._query.DataConnection.Name));
                        break;
                    case AotType.Enum:
                        aotCollection = new List<Aot>(_host.Client.AotEnumList(AtlasUserContentControlBase._query.DataConnection.Name));
                        break;
                    case AotType.ExtendedDataType:
                        aotCollection = new List<Aot>(_host.Client.AotExtendedDataTypesList(AtlasUserContentControlBase._query.DataConnection.Name));
                        break;
                    case AotType.MenuItemDisplay:
                        aotCollection = new List<Aot>(_host.Client.AotDisplayMenuItemsList(AtlasUserContentControlBase._query.DataConnection.Name));
                        break;
                    case AotType.MenuItemOutput:
                        aotCollection = new List<Aot>(_host.Client.AotOutputMenuItemsList(AtlasUserContentControlBase._query.DataConnection.Name));
                        break;
                    case AotType.MenuItemAction:
                        aotCollection = new List<Aot>(_host.Client.AotActionMenuItemsList(AtlasUserContentControlBase._query.DataConnection.Name));
                        break;
                    default:
                        // Any other tag loads nothing and leaves the tree and grid as they were.
                        aotCollection = null;
                        break;
                }

                if (aotCollection != null)
                {
                    // Rebuilt for the new source; Dictionary.Add throws if two items share a name.
                    GridValuesList = new Dictionary<string, int>();
                    int counter = 0;

                    //Depending the chosen source type, chooses how to display current available items
                    switch (sourceTag)
                    {
                        case AotType.Table: //Fall back
                        case AotType.Enum:
                            // Tables and enums use the tree, so the grid is hidden.
                            treeView.Visibility = Visibility.Visible;
                            xdgField.Visibility = Visibility.Hidden;

                            treeView.Items.Clear();
                            foreach (Aot aot in aotCollection)
                            {
                                TreeViewItem treeViewItem = new TreeViewItem();
                                treeViewItem.Header = aot.Attributes["Name"];
                                // The Tag keeps the name; later handlers use it to fetch the item
                                // from the service.
                                treeViewItem.Tag = aot.Attributes["Name"]; //tag equal to the name of the table or of the enum
                                // Fields of each node are loaded on its first expand instead of
                                // here.
                                treeViewItem.Expanded += new RoutedEventHandler(this.TreeView_ExpandedEvent);

                                TreeViewItem dummyItem = new TreeViewItem();
                                dummyItem.Header = DummyHeader;
                                // Placeholder child, so the node shows an expander before its
                                // fields are loaded.
                                treeViewItem.Items.Add(dummyItem);

                                treeView.Items.Add(treeViewItem);

                                // Positions follow list order, e.g. the third item gets 2.
                                GridValuesList.Add(aot.Attributes["Name"], counter);
                                counter++;
                            }
                            break;
                        case AotType.ExtendedDataType: //Fall back
                        case AotType.MenuItemDisplay: //Fall back
                        case AotType.MenuItemOutput: //Fall back
                        case AotType.MenuItemAction: //Fall back
                            // The other kinds have no fields, so a flat grid of names is shown
                            // instead of the tree.
                            treeView.Visibility = Visibility.Hidden;
                            xdgField.Visibility = Visibility.Visible;

                            AtlasBindingList<string> itemBindingList = new AtlasBindingList<string>();
                            foreach (Aot aot in aotCollection)
                            {
                                itemBindingList.Add(aot.Attributes["Name"]);
                                GridValuesList.Add(aot.Attributes["Name"], counter);
                                counter++;
                            }
                            // Binding a new list replaces the grid's previous rows.
                            xdgField.DataSource = itemBindingList;

                            break;
                    }
                }
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Event handler for the ExpandedEvent event of each item of the TreeView, fills a child item with its fields
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        void TreeView_ExpandedEvent(object sender, RoutedEventArgs e)
        {
            // The handler is attached to top-level nodes only, so sender is always a table or enum
            // node.
            TreeViewItem item = (TreeViewItem)sender;

            // Only the first expansion loads; afterwards the placeholder is gone and this check
            // fails.
            if (((TreeViewItem)item.Items[0]).Header.ToString() == DummyHeader)
            {
                // The placeholder is removed before the real fields are added.
                item.Items.RemoveAt(0);

                AotType sourceTag = (AotType)Enum.Parse(typeof(AotType), ((ComboBoxItem)comboBoxSource.SelectedItem).Tag.ToString());
                ClientServiceResilientProxy serviceProxy = _host.Client;

                Aot aot = null;
                switch (sourceTag)
                {
                    case AotType.Table: //Fall back
                    case AotType.EnumValue:
                        // Tables are fetched by name, the node's Tag.
                        aot = serviceProxy.AotByName(AtlasUserContentControlBase._query.DataConnection.Name, item.Tag.ToString());
                        break;
                    case AotType.Enum:
                        // Enums are fetched by id, so the node's name is first turned into an id.
                        aot = serviceProxy.AotEnum(AtlasUserContentControlBase._query.DataConnection.Name, serviceProxy.EnumNameToId(AtlasUserContentControlBase._query.DataConnection.Name, item.Tag.ToString()));
                        break;
                }

                Dictionary<string, int> childValues = new Dictionary<string, int>();
                int counter = 0;
                // Each field becomes a leaf with no children, which is how the other handlers tell
                // fields from their parent.
                foreach (AxField axField in aot.Fields.Values)
                {
                    TreeViewItem treeViewItem = new TreeViewItem();
                    treeViewItem.Header = axField.Attributes["Name"];
                    treeViewItem.Tag = axField.Attributes["Name"];
                    item.Items.Add(treeViewItem);

                    childValues.Add(axField.Attributes["Name"], counter);
                    counter++;
                }

                // The child list is stored under the parent's position; an existing entry for that
                // position is kept.
                int sourceIndex = _gridValuesList[item.Header.ToString()];
                if (!_childrenValuesList.ContainsKey(sourceIndex))
                {
                    _childrenValuesList.Add(sourceIndex, childValues);
                }
            }
        }

        /// <summary>
        /// Event handler for the SelectedItemsChanged event of xdgField, updates the property combo box values
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        void XdgField_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            // Grid counterpart of TreeView_SelectedItemChanged: fetches the selected item and
            // lists its attribute keys.
            if (!SkipEvent)
            {
                string selectedItem;
                // As in PropertyUpdateQuery, a whole-record selection leaves Cells empty, so the
                // first record's first cell is read instead.
                if (xdgField.SelectedItems.Cells.Count == 0)
                {
                    selectedItem = ((DataRecord)xdgField.SelectedItems.Records[0]).Cells[0].Value.ToString();
                }
                else
                {
                    selectedItem = xdgField.SelectedItems.Cells[0].Value.ToString();
                }

                AotType sourceTag = (AotType)Enum.Parse(typeof(AotType), ((ComboBoxItem)comboBoxSource.SelectedItem).Tag.ToString());
                ClientServiceResilientProxy serviceProxy = _host.Client;

                Aot aot = null;
                int enumHandle;
                switch (sourceTag)
                {
                    case AotType.ExtendedDataType:
                        // Extended data types are fetched by id from TypeNameToId, while menu
                        // items are fetched by name.
                        enumHandle = serviceProxy.TypeNameToId(AtlasUserContentControlBase._query.DataConnection.Name, selectedItem);
                        aot = serviceProxy.AotExtendedDataType(AtlasUserContentControlBase._query.DataConnection.Name, enumHandle);
                        break;
                    case AotType.MenuItemDisplay:
                        aot = serviceProxy.AotDisplayMenuItem(AtlasUserContentControlBase._query.DataConnection.Name, selectedItem);
                        break;
                    case AotType.MenuItemOutput:
                        aot = serviceProxy.AotOutputMenuItem(AtlasUserContentControlBase._query.DataConnection.Name, selectedItem);
                        break;
                    case AotType.MenuItemAction:
                        aot = serviceProxy.AotActionMenuItem(AtlasUserContentControlBase._query.DataConnection.Name, selectedItem);
                        break;
                }

                // The property names offered are the keys of the item's attributes.
                List<string> properties = new List<string>(aot.Attributes.Keys);

                populatePropertyComboBox(properties);
            }
        }

        /// <summary>
        /// Event handler for the SelectedItemChanged event of treeView, updates the property combo box values
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Tree counterpart of XdgField_SelectedItemsChanged; a node selected while SkipEvent
            // is true leaves the property list unchanged.
            if (!SkipEvent)
            {
                TreeViewItem selectedItem = (TreeViewItem)treeView.SelectedItem;

                // SelectedItem can be null, for example after treeView.Items.Clear, and then
                // nothing is done.
                if (selectedItem != null)
                {
                    AotType sourceTag = (AotType)Enum.Parse(typeof(AotType), ((ComboBoxItem)comboBoxSource.SelectedItem).Tag.ToString());
                    ClientServiceResilientProxy serviceProxy = _host.Client;

                    Aot aot = null;
                    List<string> properties = null;
                    switch (sourceTag)
                    {
                        case AotType.EnumValue: //Fall back
                        case AotType.Table:
                            string aotName;
                            // A node with children is the table itself, even before expansion
                            // because of the placeholder; otherwise it is a field and the table
                            // name comes from its parent's Tag.
                            if (selectedItem.HasItems)
                            {
                                aotName = selectedItem.Tag.ToString();
                            }
                            else
                            {
                                aotName = ((TreeViewItem)selectedItem.Parent).Tag.ToString();
                            }
                            aot = serviceProxy.AotByName(AtlasUserContentControlBase._query.DataConnection.Name, aotName);
                            // A table node offers the table's attribute keys; a field node offers
                            // the keys of that field, found in aot.Fields by the leaf's Tag name.
                            if (selectedItem.HasItems)
                            {
                                properties = new List<string>(aot.Attributes.Keys);
                            }
                            else
                            {
                                properties = new List<string>(aot.Fields[selectedItem.Tag.ToString()].Attributes.Keys);
                            }
                            break;
                        case AotType.Enum:
                            int enumHandle;

                            // Same parent-or-field choice as for tables, but the enum is fetched
                            // by id resolved from its name.
                            if (selectedItem.HasItems)
                            {
                                enumHandle = serviceProxy.EnumNameToId(AtlasUserContentControlBase._query.DataConnection.Name, selectedItem.Tag.ToString());
                            }
                            else
                            {
                                enumHandle = serviceProxy.EnumNameToId(AtlasUserContentControlBase._query.DataConnection.Name, ((TreeViewItem)selectedItem.Parent).Tag.ToString());
                            }
                            aot = serviceProxy.AotEnum(AtlasUserContentControlBase._query.DataConnection.Name, enumHandle);

                            if (selectedItem.HasItems)
                            {
                                properties = new List<string>(aot.Attributes.Keys);
                            }
                            else
                            {
                                properties = new List<string>(aot.Fields[selectedItem.Tag.ToString()].Attributes.Keys);
                            }
                            break;
                    }

                    populatePropertyComboBox(properties);
                }
            }
        }

        /// <summary>
        /// Drops RawLabel and RawHelpText from the caller's list, refills comboBoxProperty and
        /// PropertyList in list order, then selects the first entry.
        /// </summary>
        private void populatePropertyComboBox(List<string> properties)
        {
            if (properties.Contains("RawLabel"))
            {
                properties.Remove("RawLabel");
            }

            if (properties.Contains("RawHelpText"))
            {
                properties.Remove("RawHelpText");
            }

            comboBoxProperty.Items.Clear();

            PropertyList = new Dictionary<string, int>();

            int counter = 0;
            foreach (string property in properties)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = property;
                item.Tag = property;

                comboBoxProperty.Items.Add(item);

                PropertyList.Add(property, counter);

                counter++;
            }


            // Selecting the first entry raises SelectionChanged, which resets and enables or
            // disables the language box.
            comboBoxProperty.SelectedItem = comboBoxProperty.Items[0];
        }

        private void ComboBoxProperty_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedItem = comboBoxProperty.SelectedItem as ComboBoxItem;

            // The language is cleared on every property change, so it never carries over to
            // another property.
            txtBoxBoxLanguage.Text = null;

            // Only Label and HelpText take a language; any other property, or no selection,
            // disables the box.
            if (selectedItem != null && (selectedItem.Content.ToString() == "Label" || selectedItem.Content.ToString() == "HelpText"))
            {
                txtBoxBoxLanguage.IsEnabled = true;
            }
            else
            {
                txtBoxBoxLanguage.IsEnabled = false;
            }
        }

        private void AtlasUserContentControlProperty_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // The host's query type is set to Property whenever this control becomes visible.
                _host.QueryType = QueryType.Property;
            }
        }
        #endregion
    }
}
