/*
 * A WPF window for editing a data source settings document. It shows a tree of groups and sub
 * groups, a grid of data sources with one combo column per group, a default-queries pane and a
 * data source search selector. The constructor subscribes handlers to the
 * DataSourceSettingsModel's GroupChanged, SubGroupChanged, DataSourceSettingsInitialized and
 * Modified events. Toolbar buttons, key presses and grid edits call into the model, and when it
 * raises those events the tree, the grid's group columns and the default-group checklist are
 * rebuilt from its Groups. LoadedFileName and the model's IsModified flag drive the title and the
 * save prompt on close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevComponents.WpfRibbon;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.View;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    /// <summary>
    /// Interaction logic for AtlasDataSourceDesigner.xaml. standalone WPF window
    /// </summary>
    public partial class AtlasDataSourceDesigner
    {
        /// <summary>
        /// Passed to the model and used again when a grid row is validated in
        /// gridDataSource_RecordUpdating.
        /// </summary>
        private ClientServiceResilientProxy _client;
        /// <summary>
        /// Its ConnectionName scopes every load, insert and validation, and is handed to the search
        /// selector and the default-queries view.
        /// </summary>
        private readonly DataConnection _connection;
        /// <summary>
        /// Backing field for LoadedFileName; null or empty means no file yet, so Save falls through
        /// to the save dialog.
        /// </summary>
        private string _loadedFileName;
        /// <summary>
        /// Holds the groups, data sources and the IsModified flag that every handler in this window
        /// reads or changes.
        /// </summary>
        private DataSourceSettingsModel _dsModel;

        private const string DesignerTitle = "Atlas Supported Tables List";

        /// <summary>
        /// Top-level tree items bound to trvGroup; UpdateGroupTreeView refills it in model order
        /// and reuses an existing item when its GroupName matches, so a reused item keeps its
        /// IsExpanded state.
        /// </summary>
        private readonly BindingList<TreeViewItem> _groupTVIList = new BindingList<TreeViewItem>();
        /// <summary>
        /// Sub group item lists keyed by group name; each list is assigned once as its group item's
        /// ItemsSource, so later refills show in the tree through list change notifications.
        /// </summary>
        private readonly Dictionary<string, BindingList<TreeViewItem>> _subGroupTVIList = new Dictionary<string, BindingList<TreeViewItem>>();

        /// <summary>
        /// Replaced by a new table on every load; the model fills it and the grid shows its
        /// DefaultView.
        /// </summary>
        private DataTable _tableDataSources = new DataTable();

        /// <summary>
        /// Created once with the connection and placed in paneDefaultQueries;
        /// gridDataSource_RecordActivated feeds it the entry of the active row.
        /// </summary>
        private readonly DataSourceDefaultDesignerView _cntDefaultQueries;
        /// <summary>
        /// Last settings loaded or saved; set to null when the user declines to save on close.
        /// </summary>
        private AtlasDataSourceSettings _dataSourceSettings = new AtlasDataSourceSettings();

        /// <summary>
        /// The setter recomputes the title, so every assignment, including those in the save
        /// routines, refreshes the displayed file name.
        /// </summary>
        public string LoadedFileName
        {
            get { return _loadedFileName; }
            set
            {
                _loadedFileName = value;
                this.Title = this.GetDesignerTitle();
            }
        }

        /// <summary>
        /// Unlike LoadedFileName, setting this does not reload the grid or refresh the title.
        /// </summary>
        public AtlasDataSourceSettings DataSourceSettings
        {
            get { return _dataSourceSettings; }
            set { _dataSourceSettings = value; }
        }

        /// <summary>
        /// Checklist source: one SubGroupSelection per group holding one SubGroupSelectable per sub
        /// group; ApplyDatasourceSelection reads which ones are checked.
        /// </summary>
        private readonly BindingList<SubGroupSelection> _defaultSubGroupSelectionList = new BindingList<SubGroupSelection>();

        #region Constructors

        public AtlasDataSourceDesigner(ClientServiceResilientProxy client)
        {
            this.InitializeComponent();
            throw new NotImplementedException("Deprecated");
        }

        /// <summary>
        /// Label ids resolved to display text by the static constructor below.
        /// </summary>
        public static string STR_TABLE_GROUP_ID = "@LBL95";
        public static string STR_SELECT_TABLES_ID = "@LBL193";
        public static string STR_NEW_GROUP_ID = "@LBL244";
        public static string STR_GROUP_ID = "@LBL25";
        public static string STR_TABLE_GROUP;
        public static string STR_SELECT_TABLES;
        public static string STR_NEW_GROUP;
        public static string STR_GROUP;
        /// <summary>
        /// Fetches all four labels in one call and reads each by id; the Dictionary indexer throws
        /// KeyNotFoundException if an id is absent, and an exception here leaves the type unusable
        /// through TypeInitializationException.
        /// </summary>
        static AtlasDataSourceDesigner()
        {
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(new List<string>() { AtlasDataSourceDesigner.STR_TABLE_GROUP_ID, AtlasDataSourceDesigner.STR_SELECT_TABLES_ID, AtlasDataSourceDesigner.STR_NEW_GROUP_ID, AtlasDataSourceDesigner.STR_GROUP_ID });
            AtlasDataSourceDesigner.STR_TABLE_GROUP = labels[AtlasDataSourceDesigner.STR_TABLE_GROUP_ID];
            AtlasDataSourceDesigner.STR_SELECT_TABLES = labels[AtlasDataSourceDesigner.STR_SELECT_TABLES_ID];
            AtlasDataSourceDesigner.STR_NEW_GROUP = labels[AtlasDataSourceDesigner.STR_NEW_GROUP_ID];
            AtlasDataSourceDesigner.STR_GROUP = labels[AtlasDataSourceDesigner.STR_GROUP_ID];
        }

        /// <summary>
        /// Fixed texts, unlike the label-resource strings above, which are looked up at type load.
        /// </summary>
        public static string STR_TOOLTIP_NEWGROUP = "Creates a new group";
        public static string STR_TOOLTIP_NEWSUBGROUP = "Creates a new sub group for the selected group";
        public static string STR_TOOLTIP_DELETE = "Deletes the selected group/sub group";
        public static string STR_TOOLTIP_MOVEUP = "Moves the selected group/sub group up";
        public static string STR_TOOLTIP_MOVEDOWN = "Moves the selected group/sub group down";
        public static string STR_TOOLTIP_SORTASC = "Sorts the selected group/sub group in ascending order";
        public static string STR_TOOLTIP_SORTDSC = "Sorts the selected group/sub group in descending order";
        public static string STR_TOOLTIP_TOGGLETREE = "Toggles the expansion/collapse state";

        /// <summary>
        /// DataContext is set before InitializeComponent so XAML bindings resolve against the
        /// window. The handlers are subscribed before LoadDataSourceSettings, so the first load can
        /// rebuild the tree, grid columns and checklist. Handlers on the same event run in
        /// subscription order, so on DataSourceSettingsInitialized the tree is rebuilt first, then
        /// the grid columns, then the checklist.
        /// </summary>
        public AtlasDataSourceDesigner(ClientServiceResilientProxy client, DataConnection connection, AtlasDataSourceSettings dsSettings, string settingsFileName)
        {
            _client = client;
            _connection = connection;
            _dsModel = new DataSourceSettingsModel(client);
            this.DataContext = this;

            InitializeComponent();

            // Must follow InitializeComponent, because navNavigationPane only exists once the XAML
            // is loaded.
            InitializeTheme();

            _cntDefaultQueries = new DataSourceDefaultDesignerView(connection);
            paneDefaultQueries.Content = _cntDefaultQueries;

            _dsModel.GroupChanged += this.GroupTreeView_GroupChanged;
            _dsModel.SubGroupChanged += this.GroupTreeView_GroupChanged;
            _dsModel.DataSourceSettingsInitialized += this.GroupTreeView_Initialized;

            _dsModel.DataSourceSettingsInitialized += this.DataSourceGrid_SettingsInitialized;
            _dsModel.GroupChanged += this.DataSourceGrid_GroupChanged;

            _dsModel.GroupChanged += this.DefaultGroupList_GroupChanged;
            _dsModel.SubGroupChanged += this.DefaultGroupList_GroupChanged;
            _dsModel.DataSourceSettingsInitialized += this.DefaultGroupList_Initialized;

            _dsModel.Modified += this.SettingsFileModified;

            // LoadedFileName is assigned after the load, so the title built by its setter reflects
            // the model's state for the new document.
            LoadDataSourceSettings(dsSettings);
            this.LoadedFileName = settingsFileName;
            this.ApplyButton.IsEnabled = true;

            // The list is already filled by GroupTreeView_Initialized during the load above;
            // binding it here shows those items.
            this.trvGroup.ItemsSource = _groupTVIList;
            this.cntDataSourceSearchSelector.ConnectionName = _connection.ConnectionName;
        }
        #endregion

        #region EventHandler(s)
        private void DefaultGroupList_Initialized(object sender, EventArgs e)
        {
            this.UpdateDefaultGroupSelectionList();
        }

        private void DefaultGroupList_GroupChanged(object sender, GroupChangedEventArgs e)
        {
            this.UpdateDefaultGroupSelectionList();
        }

        private void DataSourceGrid_SettingsInitialized(object sender, EventArgs e)
        {
            UpdateGridGroupFieldOrder();
        }


        private void DataSourceGrid_GroupChanged(object sender, GroupChangedEventArgs e)
        {
            UpdateGridGroupFieldOrder();
        }

        private void GroupTreeView_Initialized(object sender, EventArgs e)
        {
            _groupTVIList.Clear();
            _subGroupTVIList.Clear();

            this.UpdateGroupTreeView();
        }

        /// <summary>
        /// CollectionChanged and Delete clear both caches, so every node is created fresh; for any
        /// other operation the existing items are reused by name, keeping their expansion state.
        /// </summary>
        private void GroupTreeView_GroupChanged(object sender, GroupChangedEventArgs e)
        {
            if (e.Operation == GroupOperations.CollectionChanged || e.Operation == GroupOperations.Delete)
            {
                _groupTVIList.Clear();
                _subGroupTVIList.Clear();
            }
            this.UpdateGroupTreeView();
        }

        /// <summary>
        /// Re-evaluates the title so the trailing asterisk follows the model's IsModified flag.
        /// </summary>
        private void SettingsFileModified(object sender, RoutedEventArgs e)
        {
            this.Title = this.GetDesignerTitle();
        }
        #endregion

        #region Private funcitons

        /// <summary>
        /// Theme values 1, 2 and 3 merge a blue, gray or black skin into the navigation pane's
        /// resources; any other value leaves the default look.
        /// </summary>
        private void InitializeTheme()
        {
            switch (ClientUtility.OfficeTheme())
            {
                default:
                    {
                        break;
                    }
                case 1:
                    {
                        this.navNavigationPane.Resources.MergedDictionaries.Add(new DevComponents.WpfRibbon.themes.BlueSkin());
                        break;
                    }
                case 2:
                    {
                        this.navNavigationPane.Resources.MergedDictionaries.Add(new DevComponents.WpfRibbon.themes.GraySkin());
                        break;
                    }
                case 3:
                    {
                        this.navNavigationPane.Resources.MergedDictionaries.Add(new DevComponents.WpfRibbon.themes.BlackSkin());
                        break;
                    }
            }
        }
        /// <summary>
        /// Rebuilt from scratch with new SubGroupSelectable objects, so every group or sub group
        /// change clears the checkboxes the user had ticked. Each group value must be an
        /// AtlasBindingList&lt;string&gt;, or the cast throws InvalidCastException.
        /// </summary>
        private void UpdateDefaultGroupSelectionList()
        {
            _defaultSubGroupSelectionList.Clear();
            foreach (DictionaryEntry entry in _dsModel.Groups)
            {
                string groupName = (string)entry.Key;
                SubGroupSelection subGroupSelection = new SubGroupSelection(groupName);
                AtlasBindingList<string> subGroups = (AtlasBindingList<string>)entry.Value;

                foreach (string subGroupName in subGroups)
                {
                    SubGroupSelectable subGroupSelectable = new SubGroupSelectable(groupName, subGroupName);
                    subGroupSelection.SubGroups.Add(subGroupSelectable);
                }


                _defaultSubGroupSelectionList.Add(subGroupSelection);
            }

            // The same list instance is assigned each time, since its contents are refilled in
            // place above.
            this.lstDefaultGroup.ItemsSource = _defaultSubGroupSelectionList;
        }

        /// <summary>
        /// Builds the ordered item list from the model, reusing cached items by name, then refills
        /// _groupTVIList in place. For example, cached items A, B and model order B, A give the
        /// same two objects in the order B, A; groups gone from the model are dropped because only
        /// model entries are copied.
        /// </summary>
        private void UpdateGroupTreeView()
        {
            var groups = _dsModel.Groups;

            var groupTVIList = new List<TreeViewItem>();
            foreach (DictionaryEntry entry in groups)
            {
                string groupName = (string)entry.Key;

                // build the main groups
                TreeViewItem tvi = null;
                // The list only ever holds items made by NodeCreate_Group, so the GroupTVI cast in
                // the loop holds.
                foreach (GroupTVI currentGroupTVI in _groupTVIList)
                {
                    if (currentGroupTVI.GroupName.Equals(groupName))
                    {
                        tvi = currentGroupTVI;
                        break;
                    }
                }
                if (tvi == null)
                {
                    tvi = this.NodeCreate_Group(groupName);
                }

                // build the sub groups
                if (tvi != null)
                {
                    BuildSubGroupList(groupName, tvi, (AtlasBindingList<string>)entry.Value);
                }

                groupTVIList.Add(tvi);
            }
            _groupTVIList.Clear();

            foreach (TreeViewItem tvi in groupTVIList)
            {
                _groupTVIList.Add(tvi);
            }
        }

        /// <summary>
        /// The GroupRename delegate lets the node report an in-place rename as old and new names
        /// and receive the model's bool result; new groups start expanded.
        /// </summary>
        private TreeViewItem NodeCreate_Group(string groupName)
        {
            return new GroupTVI(groupName, this.GroupRename)
                {
                    IsExpanded = true
                };
        }

        // will remove any hanging items if any
        private void BuildSubGroupList(string groupName, TreeViewItem tvi, AtlasBindingList<string> groupValues)
        {
            // Mirrors UpdateGroupTreeView one level down. The sub group items are collected in
            // model order, reusing matching items, and then copied into the group's bound list, so
            // names no longer in the model disappear from the tree.
            var updatedSubGroup = new List<TreeViewItem>();

            BindingList<TreeViewItem> subGroupTVIList;

            // The list is created and bound to tvi only the first time the group name is seen
            // after the caches were cleared; a reused item keeps the list it is already bound to.
            if (!_subGroupTVIList.TryGetValue(groupName, out subGroupTVIList))
            {
                subGroupTVIList = _subGroupTVIList[groupName] = new BindingList<TreeViewItem>();
                tvi.ItemsSource = subGroupTVIList;
            }

            foreach (string subGroupName in groupValues)
            {
                // Null or empty sub group names are skipped, so they never produce blank nodes.
                if (string.IsNullOrEmpty(subGroupName))
                {
                    continue;
                }

                SubGroupTVI currentSubGroupTVI = null;
                foreach (SubGroupTVI subGroupTVI in subGroupTVIList)
                {
                    if (subGroupTVI.SubGroupName.Equals(subGroupName) && subGroupTVI.GroupName.Equals(groupName))
                    {
                        currentSubGroupTVI = subGroupTVI;
                        break;
                    }
                }

                if (currentSubGroupTVI == null)
                {
                    // The SubGroup_Rename delegate lets the node report renames with its group
                    // name, old name and new name.
                    currentSubGroupTVI = new SubGroupTVI(groupName, subGroupName, this.SubGroup_Rename);
                }

                updatedSubGroup.Add(currentSubGroupTVI);

            }

            //update the subgroup list
            subGroupTVIList.Clear();
            // The list is refilled in place rather than replaced, because the group item's
            // ItemsSource still points at this instance.
            foreach (TreeViewItem subGroupTvi in updatedSubGroup)
            {
                subGroupTVIList.Add(subGroupTvi);
            }
        }

        /// <summary>
        /// Called at the start of every load. It resets the grid to one layout holding five fixed
        /// fields: the validity icon, id, name, label and type. Group columns are appended later by
        /// UpdateGridGroupFieldOrder. FindResource throws if the OnlineStatusCellStyle resource is
        /// missing.
        /// </summary>
        private void InitializeGrid()
        {
            gridDataSource.FieldLayouts.Clear();
            gridDataSource.FieldLayouts.Add(new FieldLayout());
            gridDataSource.FieldLayouts[0].Settings.AllowAddNew = true;
            gridDataSource.FieldLayouts[0].Settings.HighlightAlternateRecords = true;
            gridDataSource.UpdateLayout();

            // Narrow unlabelled column whose cell style shows the DS_ISVALID flag written by
            // gridDataSource_RecordUpdating.
            Field isValidField = new Field() { Name = DataSourceSettingsModel.DS_ISVALID, Label = "" };
            isValidField.Settings.CellMaxWidth = 40;
            isValidField.Settings.LabelMaxWidth = 40;
            isValidField.Settings.AllowGroupBy = false;
            System.Windows.Style templateStyle = (System.Windows.Style)this.FindResource("OnlineStatusCellStyle");
            isValidField.Settings.CellValuePresenterStyle = templateStyle;
            gridDataSource.FieldLayouts[0].Fields.Add(isValidField);

            // Id and type come from the service lookup, so they are read-only and hidden; only
            // name and label are editable.
            Field idField = new Field() { Name = DataSourceSettingsModel.DS_ID };
            idField.Settings.AllowEdit = false;
            gridDataSource.FieldLayouts[0].Fields.Add(idField);
            idField.Visibility = Visibility.Collapsed;

            Field nameField = new Field() { Name = DataSourceSettingsModel.DS_NAME };
            nameField.Settings.AllowEdit = true;
            gridDataSource.FieldLayouts[0].Fields.Add(nameField);

            Field labelField = new Field() { Name = DataSourceSettingsModel.DS_LABEL };
            labelField.Settings.AllowEdit = true;
            gridDataSource.FieldLayouts[0].Fields.Add(labelField);

            Field typeField = new Field() { Name = DataSourceSettingsModel.DS_TYPE };
            typeField.Settings.AllowEdit = false;
            gridDataSource.FieldLayouts[0].Fields.Add(typeField);
            typeField.Visibility = Visibility.Collapsed;
        }

        #endregion
        #region Public Functions

        /// <summary>
        /// Clears the tree caches first so no nodes from the previous document are reused. It
        /// clears LoadedFileName so the next Save asks for a file name, then marks the blank
        /// document modified so closing prompts to save.
        /// </summary>
        public void NewDataSourceSettings()
        {
            _groupTVIList.Clear();
            _subGroupTVIList.Clear();

            this.LoadedFileName = null;
            LoadDataSourceSettings(new AtlasDataSourceSettings());
            this._dsModel.IsModified = true;
        }

        /// <summary>
        /// Resets the grid layout before binding, so the old group columns are dropped. The model
        /// fills a fresh table, and the grid is bound to its view only afterwards. LoadedFileName
        /// is left to the caller.
        /// </summary>
        public void LoadDataSourceSettings(AtlasDataSourceSettings dsSettings)
        {
            this.InitializeGrid();
            _dataSourceSettings = dsSettings;
            _tableDataSources = new DataTable();
            _dsModel.LoadDataSourceSettings(_connection.ConnectionName, dsSettings, _tableDataSources);
            gridDataSource.DataSource = _tableDataSources.DefaultView;
        }
        #endregion

        /// <summary>
        /// For example, LoadedFileName "Main.cfg" with unsaved changes gives "{DesignerTitle} -
        /// [Main*]", and no file with no changes gives "{DesignerTitle} - []".
        /// </summary>
        private string GetDesignerTitle()
        {
            string fileNameText = string.IsNullOrEmpty(LoadedFileName) ? string.Empty : Path.GetFileNameWithoutExtension(LoadedFileName);
            return string.Format("{0} - [{1}{2}]", DesignerTitle, fileNameText, _dsModel.IsModified ? "*" : "");
        }

        /// <summary>
        /// Ignores null, empty and names that are not a field of the default layout. Otherwise it
        /// appends a group-by sort description, so the grid groups its rows by that column; each
        /// call appends another description.
        /// </summary>
        public void SetMainGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }
            bool groupFound = false;

            // verify that it is a valid group name
            foreach (Field field in gridDataSource.DefaultFieldLayout.Fields)
            {
                if (field.Name.Equals(groupName))
                {
                    groupFound = true;
                    break;
                }
            }


            if (groupFound)
            {
                FieldSortDescription desc = new FieldSortDescription();
                desc.FieldName = groupName;
                desc.IsGroupBy = true;
                gridDataSource.DefaultFieldLayout.SortedFields.Add(desc);

                gridDataSource.FieldLayoutSettings.AllowAddNew = true;
            }
        }

        /// <summary>
        /// The column is named and labelled after the group, and its cells edit through a combo
        /// box. The combo's items are the model's own sub group list for that group, the same
        /// object after the cast, so sub group changes in the model appear in the dropdown. The
        /// provider is set through an EditorStyle setter because the field settings expose a style
        /// rather than the editor itself.
        /// </summary>
        private Field CreateGroupField(string groupName)
        {
            Field groupField = new Field();
            groupField.Label = groupField.Name = groupName;

            groupField.Settings.EditorType = typeof(XamComboEditor);
            ComboBoxItemsProvider groupItems = new ComboBoxItemsProvider();
            groupItems.ItemsSource = (AtlasBindingList<string>)_dsModel.Groups[groupName];

            System.Windows.Style groupEditorStyle = new System.Windows.Style(typeof(XamComboEditor));
            Setter groupSourceSetter = new Setter() { Property = XamComboEditor.ItemsProviderProperty, Value = groupItems };
            groupEditorStyle.Setters.Add(groupSourceSetter);

            groupField.Settings.EditorStyle = groupEditorStyle;
            groupField.Settings.AllowGroupBy = true;
            return groupField;
        }

        #region Insert/Update routines

        /// <summary>
        /// Null or empty names are ignored; the model handles the insert and raises the events that
        /// rebuild the views.
        /// </summary>
        private void InsertGroup(string groupName)
        {
            if (!string.IsNullOrEmpty(groupName))
            {
                _dsModel.InsertGroup(groupName);
            }
        }

        /// <summary>
        /// The target group comes from the tree selection; when a sub group is selected, its parent
        /// group is used. With nothing selected, nothing is inserted. subGroupName itself is passed
        /// on unchecked.
        /// </summary>
        private void InsertSubGroup(string subGroupName)
        {
            object currentlySelectedNode = this.GetGroupTreeViewSelectedItem();
            if (currentlySelectedNode != null)
            {
                // get the group name first
                string groupName = string.Empty;
                if (currentlySelectedNode is GroupTVI)
                {
                    groupName = ((GroupTVI)currentlySelectedNode).GroupName;
                }
                else if (currentlySelectedNode is SubGroupTVI)
                {
                    groupName = ((SubGroupTVI)currentlySelectedNode).GroupName;
                }

                if (!string.IsNullOrEmpty(groupName))
                {
                    _dsModel.InsertSubGroup(groupName, subGroupName);
                }
            }
        }

        /// <summary>
        /// Callbacks given to the tree nodes; they return the model's bool result for the rename.
        /// </summary>
        private bool GroupRename(string oldGroupName, string newGroupName)
        {
            return _dsModel.RenameGroup(oldGroupName, newGroupName);
        }

        private bool SubGroup_Rename(string groupName, string oldName, string newName)
        {
            return _dsModel.RenameSubGroup(groupName, oldName, newName);
        }
        #endregion

        #region Group Operations
        /// <summary>
        /// Dispatches on the selected node's type and moves the group, or the sub group within its
        /// group. It then re-selects the same node object, which keeps the selection only while the
        /// tree rebuild reuses that object, as it does unless the change cleared the caches.
        /// </summary>
        private void GroupMoveUp()
        {
            object currentSelectedNode = GetGroupTreeViewSelectedItem();

            // if it is group
            if (currentSelectedNode is GroupTVI)
            {
                GroupTVI groupTvi = (GroupTVI)currentSelectedNode;
                string groupName = groupTvi.GroupName;
                _dsModel.MoveGroupUp(groupName);
                groupTvi.IsSelected = true;
            }
            // if it is subgroup
            else if (currentSelectedNode is SubGroupTVI)
            {
                SubGroupTVI subGroupTvi = (SubGroupTVI)currentSelectedNode;
                string groupName = subGroupTvi.GroupName;
                string subGroupName = subGroupTvi.SubGroupName;
                _dsModel.MoveSubGroupUp(groupName, subGroupName);
                subGroupTvi.IsSelected = true;
            }

        }

        /// <summary>
        /// Mirror of GroupMoveUp in the other direction, with the same re-selection behaviour.
        /// </summary>
        private void GroupMoveDown()
        {
            object currentSelectedNode = GetGroupTreeViewSelectedItem();

            // if it is group
            if (currentSelectedNode is GroupTVI)
            {
                GroupTVI groupTvi = (GroupTVI)currentSelectedNode;
                string groupName = groupTvi.GroupName;
                _dsModel.MoveGroupDown(groupName);
                groupTvi.IsSelected = true;
            }
            // if it is subgroup
            else if (currentSelectedNode is SubGroupTVI)
            {
                SubGroupTVI subGroupTvi = (SubGroupTVI)currentSelectedNode;
                string groupName = subGroupTvi.GroupName;
                string subGroupName = subGroupTvi.SubGroupName;
                _dsModel.MoveSubGroupDown(groupName, subGroupName);
                subGroupTvi.IsSelected = true;
            }
        }

        /// <summary>
        /// Deletes the selected group or sub group by name without a confirmation prompt; with
        /// nothing selected it does nothing.
        /// </summary>
        private void DeleteGroup()
        {
            object currentSelectedNode = GetGroupTreeViewSelectedItem();

            // if it is group
            if (currentSelectedNode is GroupTVI)
            {
                GroupTVI groupTvi = (GroupTVI)currentSelectedNode;
                string groupName = groupTvi.GroupName;
                _dsModel.DeleteGroup(groupName);
            }
            // if it is subgroup
            else if (currentSelectedNode is SubGroupTVI)
            {
                SubGroupTVI subGroupTvi = (SubGroupTVI)currentSelectedNode;
                string groupName = subGroupTvi.GroupName;
                string subGroupName = subGroupTvi.SubGroupName;
                _dsModel.DeleteSubGroup(groupName, subGroupName);
            }
        }

        /// <summary>
        /// With a group selected, every top-level group is sorted; with a sub group selected, only
        /// the sub groups of its parent are sorted. Both node types derive from TreeViewItem, so
        /// the final check re-selects either one.
        /// </summary>
        private void GroupSortAscending()
        {
            object currentSelectedNode = GetGroupTreeViewSelectedItem();

            // if it is main group
            if (currentSelectedNode is GroupTVI)
            {
                _dsModel.SortGroups(true);
            }
            // if it is sub group
            else if (currentSelectedNode is SubGroupTVI)
            {
                SubGroupTVI subGroupTvi = (SubGroupTVI)currentSelectedNode;
                _dsModel.SortSubGroups(subGroupTvi.GroupName, true);
            }
            if (currentSelectedNode is TreeViewItem)
            {
                ((TreeViewItem)currentSelectedNode).IsSelected = true;
            }
        }

        /// <summary>
        /// Same as GroupSortAscending with the order reversed.
        /// </summary>
        private void GroupSortDescending()
        {
            object currentSelectedNode = GetGroupTreeViewSelectedItem();

            // if it is main group
            if (currentSelectedNode is GroupTVI)
            {
                _dsModel.SortGroups(false);
            }
            // if it is sub group
            else if (currentSelectedNode is SubGroupTVI)
            {
                SubGroupTVI subGroupTvi = (SubGroupTVI)currentSelectedNode;
                _dsModel.SortSubGroups(subGroupTvi.GroupName, false);
            }
            if (currentSelectedNode is TreeViewItem)
            {
                ((TreeViewItem)currentSelectedNode).IsSelected = true;
            }
        }

        #endregion

        #region private functions

        /// <summary>
        /// Gets the selected item in treeview. Either type <![CDATA[<SubGroupTVI>]]> or <![CDATA[<GroupTVI>]]>
        /// </summary>
        /// <returns>selected node. Possible type: <see cref="SubGroupTVI"/> or <see cref="GroupTVI"/> </returns>
        private object GetGroupTreeViewSelectedItem()
        {
            // trvGroup sets no SelectedValuePath, so SelectedValue is the selected item itself,
            // which here is the TreeViewItem node, or null when nothing is selected.
            return this.trvGroup.SelectedValue;
        }

        /// <summary>
        /// Group columns are rebuilt on every call: fields not among the five fixed names are
        /// removed, then new fields are appended in model group order. The loop only advances when
        /// a field is kept, because Remove shifts later fields down. For example, fields [IsValid,
        /// Id, Name, Label, Type, G1, G2] lose G1 at index 5, then G2 moves to index 5 and is
        /// removed too.
        /// </summary>
        private void UpdateGridGroupFieldOrder()
        {
            var groupFields = new List<Field>();

            // create all the main group fields
            foreach (DictionaryEntry entry in _dsModel.Groups)
            {
                string groupName = (string)entry.Key;
                Field groupField = this.CreateGroupField(groupName);
                groupFields.Add(groupField);
            }

            // remove any fields in the grid that is not required anymore
            string[] validFieldNames = new string[] { DataSourceSettingsModel.DS_ISVALID, DataSourceSettingsModel.DS_ID, DataSourceSettingsModel.DS_NAME, DataSourceSettingsModel.DS_TYPE, DataSourceSettingsModel.DS_LABEL };

            for (int i = 0; i < gridDataSource.DefaultFieldLayout.Fields.Count; )
            {
                Field field = gridDataSource.DefaultFieldLayout.Fields[i];
                if (validFieldNames.Contains(field.Name))
                {
                    i++;
                }
                else
                {
                    gridDataSource.DefaultFieldLayout.Fields.Remove(field);
                }
            }

            // add/update the main group fields
            foreach (Field currentField in groupFields)
            {
                gridDataSource.DefaultFieldLayout.Fields.Add(currentField);
            }
        }
        #endregion

        #region save/load routines
        /// <summary>
        /// With a loaded file, this writes straight to it and clears the modified flag; if the
        /// write throws, the flag stays set. Without a file, it defers to the dialog overload,
        /// which sets the flag from the dialog's outcome.
        /// </summary>
        private void SaveDataSourceSettings(AtlasDataSourceSettings datasourceSettings)
        {
            if (!string.IsNullOrEmpty(LoadedFileName))
            {
                _dataSourceSettings = datasourceSettings;
                this.SaveDataSourceSettingsAs(LoadedFileName, datasourceSettings);

                _dsModel.IsModified = false;
            }
            else
            {
                SaveDataSourceSettingsAs(datasourceSettings);
            }
        }

        /// <summary>
        /// A cancelled dialog leaves IsModified true and returns false; Designer_Closing relies on
        /// that flag to keep the window open. The filter alternates description and pattern, one
        /// pair for the settings extension and one for all files.
        /// </summary>
        private bool SaveDataSourceSettingsAs(AtlasDataSourceSettings datasourceSettings)
        {
            bool isSaved = false;
            var saveFile = new Microsoft.Win32.SaveFileDialog();
            saveFile.Filter = "Atlas Datasource Settings | *." + AtlasDataSourceSettings.Extension + "|All files (*.*)|*.*";
            bool? result = saveFile.ShowDialog();
            if (result == true)
            {
                SaveDataSourceSettingsAs(saveFile.FileName, datasourceSettings);
                isSaved = true;
            }

            _dsModel.IsModified = !isSaved;
            return isSaved;

        }

        /// <summary>
        /// LoadedFileName is assigned before the write, so the title already shows the new name
        /// when Save runs.
        /// </summary>
        private void SaveDataSourceSettingsAs(string fileName, AtlasDataSourceSettings datasourceSettings)
        {
            _dataSourceSettings = datasourceSettings;
            LoadedFileName = fileName;
            _dataSourceSettings.Save(fileName);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Auto-expand the groups
        /// </summary>
        private void OnInitializeRecord(object sender, InitializeRecordEventArgs e)
        {
            // Expands every group-by row as it is created, so grouped data sources are visible
            // without clicking.
            GroupByRecord groupByRecord = e.Record as GroupByRecord;
            if (groupByRecord != null)
            {
                groupByRecord.IsExpanded = true;
            }
        }

        #region menubar handlers
        private void menu_New(object sender, RoutedEventArgs e)
        {
            NewDataSourceSettings();
        }

        private void menu_Import(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// LoadOrCreate's result is checked for null; in that case the message is shown and the
        /// current grid and file name stay as they were. Otherwise the file name is set first, for
        /// the title, and then the settings are loaded into the grid and model.
        /// </summary>
        private void menu_Open(object sender, RoutedEventArgs e)
        {
            var openFile = new Microsoft.Win32.OpenFileDialog();
            openFile.Filter = "Atlas Datasource Settings | *." + AtlasDataSourceSettings.Extension + "|All files (*.*)|*.*";
            bool? result = openFile.ShowDialog();
            if (result == true)
            {
                DataSourceSettings = AtlasDataSourceSettings.LoadOrCreate(openFile.FileName);
                if (DataSourceSettings == null)
                {
                    MessageBox.Show(string.Format("Problem loading '{0}'. \nGenerating default list", Path.GetFileName(openFile.FileName)), DesignerTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                LoadedFileName = openFile.FileName;
                LoadDataSourceSettings(DataSourceSettings);
            }
        }

        /// <summary>
        /// Each save takes a fresh settings object generated from the model's current state.
        /// </summary>
        private void menu_Save(object sender, RoutedEventArgs e)
        {
            this.SaveDataSourceSettings(_dsModel.GenerateDataSourceSettings());
        }

        private void menu_SaveAs(object sender, RoutedEventArgs e)
        {
            this.SaveDataSourceSettingsAs(_dsModel.GenerateDataSourceSettings());
        }

        private void menu_Exit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        /// <summary>
        /// Enter inserts the typed name as a group; the box keeps its text, and cmdNewGroup_Click
        /// is what clears it.
        /// </summary>
        private void txtGroup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string groupName = txtGroup.Text;
                InsertGroup(groupName);
            }
        }


        /// <summary>
        /// Enter inserts the typed name as a sub group of the group selected in the tree.
        /// </summary>
        private void txtSubGroup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                InsertSubGroup(txtSubGroup.Text);
            }
        }

        /// <summary>
        /// Turns every checked sub group into a DataSourceGroup. It adds to each selected data
        /// source any of those whose Id it does not already carry, inserts the data source into the
        /// model, then removes the inserted ones from the selector. For example, if (Region, East)
        /// is checked and a table already has a group with that Id, it is not added twice. The
        /// groups are added to the selector's own _dataSource objects.
        /// </summary>
        private void ApplyDatasourceSelection(object sender, RoutedEventArgs e)
        {
            List<TableSearchResults> selectedTables = new List<TableSearchResults>();

            var availableDefaultGroups = new List<DataSourceGroup>();

            foreach (SubGroupSelection subGroupSelection in _defaultSubGroupSelectionList)
            {
                foreach (SubGroupSelectable subGroupSelectable in subGroupSelection.SubGroups)
                {
                    if (subGroupSelectable.IsSelected)
                    {
                        DataSourceGroup dsg = new DataSourceGroup(subGroupSelection.GroupName, subGroupSelectable.SubGroupName);
                        availableDefaultGroups.Add(dsg);
                    }
                }
            }

            var result = cntDataSourceSearchSelector.GetAllSelectedDataSources();
            foreach (TableSearchResults selected in result)
            {
                foreach (DataSourceGroup defaultGroup in availableDefaultGroups)
                {
                    List<DataSourceGroup> selectedDsg = selected._dataSource.Groups;
                    if (!selectedDsg.Exists(group => group.Id.Equals(defaultGroup.Id)))
                    {
                        selected._dataSource.Groups.Add(defaultGroup);
                    }
                }
                _dsModel.InsertDataSource(_connection.ConnectionName, selected._dataSource);
            }

            cntDataSourceSearchSelector.RemoveSelectedDataSources(result);
        }

        private void trvGroup_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var selectedGrp = trvGroup.SelectedValue as GroupTVI;

        }

        #endregion

        #region toolbar handlers

        private void cmdMoveUp_Click(object sender, RoutedEventArgs e)
        {
            GroupMoveUp();
        }

        private void cmdMoveDown_Click(object sender, RoutedEventArgs e)
        {
            GroupMoveDown();
        }

        private void cmdDeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            DeleteGroup();
        }

        private void cmdSortAscending_Click(object sender, RoutedEventArgs e)
        {
            GroupSortAscending();
        }

        private void cmdSortDescending_Click(object sender, RoutedEventArgs e)
        {
            GroupSortDescending();
        }

        /// <summary>
        /// Flips each top-level node on its own, so mixed states stay mixed: with A expanded and B
        /// collapsed, A collapses and B expands.
        /// </summary>
        private void cmdToggleExpansion_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem tvi in _groupTVIList)
            {
                tvi.IsExpanded = !tvi.IsExpanded;
            }
        }

        /// <summary>
        /// Only prepares input; the sub group is created when Enter is pressed in txtSubGroup.
        /// </summary>
        private void cmdNewSubGroup_Click(object sender, RoutedEventArgs e)
        {
            this.txtSubGroup.Text = string.Empty;
            this.txtSubGroup.Focus();
        }

        /// <summary>
        /// Only prepares input; the group is created when Enter is pressed in txtGroup.
        /// </summary>
        private void cmdNewGroup_Click(object sender, RoutedEventArgs e)
        {
            this.txtGroup.Text = string.Empty;
            this.txtGroup.Focus();

        }
        #endregion

        /// <summary>
        /// Prompts only when there are unsaved changes. Yes saves from freshly generated settings,
        /// and the close is cancelled if the flag is still set afterwards, for example when the
        /// save dialog was dismissed. No sets DataSourceSettings to null and closes; Cancel keeps
        /// the window open. With no loaded file the prompt shows an empty name.
        /// </summary>
        private void Designer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_dsModel.IsModified)
            {
                string fileName = Path.GetFileNameWithoutExtension(LoadedFileName);
                MessageBoxResult result = MessageBox.Show(string.Format("'{0}' has been modified. Save before exit?", fileName), "Exit confirmation", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                // only close if action is confirmed
                if (result == MessageBoxResult.Yes)
                {
                    bool resultSave = true;
                    DataSourceSettings = _dsModel.GenerateDataSourceSettings();
                    SaveDataSourceSettings(DataSourceSettings);
                    resultSave = !_dsModel.IsModified;

                    if (resultSave == false)
                    {
                        e.Cancel = true;
                    }
                }
                else if (result == MessageBoxResult.No)
                {
                    DataSourceSettings = null;
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        #region gridDataSource Event Handler


        /// <summary>
        /// Cancels the grid's own deletion and prompt, and instead deletes each selected data
        /// source from the model by name. Rows with an empty name are skipped. The names are
        /// collected first, so the model is only called after the loop over e.Records has finished.
        /// </summary>
        private void gridDataSource_RecordDeleting(object sender, RecordsDeletingEventArgs e)
        {
            e.DisplayPromptMessage = false;
            e.Cancel = true;
            e.Handled = true;
            var recordsToDelete = new List<string>();
            foreach (DataRecord record in e.Records)
            {
                DataRowView dataItem = (DataRowView)record.DataItem;
                var dataName = dataItem.Row[DataSourceSettingsModel.DS_NAME] as string;
                if (!string.IsNullOrEmpty(dataName))
                {
                    recordsToDelete.Add(dataName);
                }
            }

            foreach (string recordName in recordsToDelete)
            {
                _dsModel.DeleteDataSource(recordName);
            }
        }

        private void gridDataSource_CellUpdating(object sender, CellUpdatingEventArgs e)
        {

        }

        private void gridDataSource_EditModeEnding(object sender, EditModeEndingEventArgs e)
        {

        }

        private void gridDataSource_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {

        }

        /// <summary>
        /// Marks the add-row so gridDataSource_RecordUpdating can tell a new entry from an edit of
        /// an existing one.
        /// </summary>
        private void gridDataSource_RecordAdded(object sender, RecordAddedEventArgs e)
        {
            if (e.Record.IsAddRecord)
            {
                e.Record.Tag = "Add";
            }
        }

        /// <summary>
        /// A row without a name is discarded. Otherwise the name is checked against the service,
        /// which also returns the matching data source or null. New rows are handed to the model
        /// and the grid's own add-row edit is always discarded. Edited rows are only warned about
        /// when invalid, and a found name is replaced by the data source's Name attribute. Either
        /// way, the validity flag is written to the row and the model is marked modified.
        /// </summary>
        private void gridDataSource_RecordUpdating(object sender, RecordUpdatingEventArgs e)
        {
            DataRow data = ((DataRowView)e.Record.DataItem).Row;
            string name = data[DataSourceSettingsModel.DS_NAME] as string;
            if (string.IsNullOrEmpty(name))
            {
                e.Action = RecordUpdatingAction.CancelUpdateDiscardChanges;
                return;
            }

            Aot dataSource;

            bool isValid = DataSourceSettingsModel.IsDatasourceValid(_client, _connection.ConnectionName, name, out dataSource);

            if (e.Record.Tag != null && e.Record.Tag.Equals("Add"))
            {
                string errorMessage = string.Empty;
                DataSourceDesignerInsertResult insert_result;
                // The new entry takes its label from the grid row, and its type and id from the
                // service lookup. A group column the user filled in becomes that data source's sub
                // group for the group.
                if (dataSource != null)
                {
                    string label = data[DataSourceSettingsModel.DS_LABEL] as string;
                    string type = dataSource.DsType.ToString();
                    int id = dataSource.Id;

                    insert_result = _dsModel.InsertDataSource(_connection.ConnectionName, new DataSourceEntry() { Name = name, Label = label, Type = type, Id = id });

                    foreach (DictionaryEntry entry in _dsModel.Groups)
                    {
                        string groupName = (string)entry.Key;
                        string subGroupName = data[groupName] as string;
                        if (subGroupName != null)
                        {
                            _dsModel.SetDataSourceSubGroup(name, groupName, subGroupName);
                        }
                    }
                }
                else
                {
                    insert_result = DataSourceDesignerInsertResult.Invalid;
                }
                // Results other than the three listed keep the validity from the service check.
                // The message is a format pattern, so a rejected name "Cust" shows "'Cust' is not
                // a valid datasource".
                switch (insert_result)
                {
                    case DataSourceDesignerInsertResult.Invalid:
                        errorMessage = "'{0}' is not a valid datasource";
                        isValid = false;
                        break;
                    case DataSourceDesignerInsertResult.AlreadyExists:
                        errorMessage = AtlasLabelResource.GetLabel("@LBL376") + ": '{0}'";            
                        isValid = false;
                        break;
                    case DataSourceDesignerInsertResult.ServiceFaulted:
                        errorMessage = "Problem with Atlas service.";
                        isValid = false;
                        break;
                }

                if (!isValid)
                {
                    MessageBox.Show(string.Format(errorMessage, name), "Insert DataSource Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                e.Action = RecordUpdatingAction.CancelUpdateDiscardChanges;
                e.Record.Tag = null;
            }
            else
            {
                try
                {
                    if (!isValid)
                    {
                        MessageBox.Show(string.Format("'{0}' is not a valid datasource", name), "Invalid datasource", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    if(dataSource!=null)
                    {
                        data[DataSourceSettingsModel.DS_NAME]= dataSource.Attributes["Name"];
                    }

                }
                catch (ArgumentNullException)
                {
                    MessageBox.Show("Datasource name cannot be null");
                }
                catch (System.ServiceModel.FaultException ex)
                {
                    MessageBox.Show(string.Format("Problem with Atlas service: '{0}'", ex.Message));
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Unknown error when validating datasource", ex);
                }
            }
            data[DataSourceSettingsModel.DS_ISVALID] = isValid;
            this._dsModel.IsModified = true;
        }

        /// <summary>
        /// ActiveRecord is only acted on when it is a DataRecord, so an active group-by row deletes
        /// nothing.
        /// </summary>
        private void menu_DeleteTable(object sender, RoutedEventArgs e)
        {
            DataRecord dataRecord = gridDataSource.ActiveRecord as DataRecord;
            if (dataRecord != null)
            {
                DeleteDataSourceRecord(dataRecord);
            }
        }

        /// <summary>
        /// The menu item's DataContext is the grid record it was opened on; the cast throws if it
        /// is anything else.
        /// </summary>
        private void contextMenu_DeleteTable(object sender, RoutedEventArgs e)
        {
            DataRecord dataRecord = (DataRecord)((MenuItem)sender).DataContext;
            DeleteDataSourceRecord(dataRecord);
        }

        /// <summary>
        /// Unlike gridDataSource_RecordDeleting, this passes the name to the model even when it is
        /// null or empty.
        /// </summary>
        private void DeleteDataSourceRecord(DataRecord record)
        {
            DataRowView dataItem = (DataRowView)record.DataItem;
            string name = dataItem.Row[DataSourceSettingsModel.DS_NAME] as string;
            _dsModel.DeleteDataSource(name);
        }

        /// <summary>
        /// Accepts a row given either as DataRow or as DataRowView, and loads the matching entry
        /// into the default-queries view. Failures are only logged. For example, a row whose name
        /// cell holds DBNull makes the string cast throw InvalidCastException, which ends up in the
        /// event log.
        /// </summary>
        private void gridDataSource_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                if (e.Record is DataRecord)
                {
                    object data = ((DataRecord)e.Record).DataItem;

                    DataRow dataRow = data as DataRow;
                    if (dataRow == null)
                    {
                        DataRowView dataRowView = data as DataRowView;
                        if (dataRowView != null)
                        {
                            dataRow = dataRowView.Row;
                        }
                    }

                    if (dataRow != null)
                    {
                        string dsName = (string)dataRow[DataSourceSettingsModel.DS_NAME];
                        DataSourceEntry dsEntry = _dsModel.GetDataSourceEntry(dsName);

                        this._cntDefaultQueries.SetViewModel(dsEntry, _connection.ConnectionName);
                    }
                }

            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Data source designer record activated error: " + ex.Message, ex);
            }
        }
        #endregion
    }
}
