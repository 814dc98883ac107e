using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.RangeFiltersCommand;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

using Infragistics.Windows.DataPresenter;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands;

using Field = CyriRen.Atlas40.AtlasCommon.Type.Field;



namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Class providing support for range filter operations for the Atlas AddIn
    /// </summary>
    public partial class AtlasUserContentControlRangeField : AtlasUserContentControlBase
    {
        // The maximum number of lookup items that are displayed from Lookup
        private const int MAX_LOOKUP_COUNT = 50;
        /// <summary>
        /// Image names for saved-filter entries. The local one also titles the add/remove dialog.
        /// </summary>
        private const string IMAGE_FILTER_LOCAL = "filter";
        private const string IMAGE_FILTER_SHARED = "filter_shared";

        // Command for new menu
        private static readonly CommandModel _commandNew =
            new RangeFiltersNewCommand(AtlasContentControlMenuString.MENU_NEW);

        // Command for open menu
        private static readonly CommandModel _commandOpen =
            new RangeFiltersOpenCommand(AtlasContentControlMenuString.MENU_OPEN);

        // Command for save local menu
        private static readonly CommandModel _commandSaveLocal =
            new RangeFiltersSaveLocalCommand(AtlasContentControlMenuString.MENU_SAVE_LOCAL);

        // Command for save shared menu
        private static readonly CommandModel _commandSaveShared =
            new RangeFiltersSaveSharedCommand(AtlasContentControlMenuString.MENU_SAVE_SHARED);

        // Command for save as menu
        private static readonly CommandModel _commandSaveAs =
            new RangeFiltersSaveAsCommand(AtlasContentControlMenuString.MENU_EXPORT);

        // Command for show system name menu
        private static readonly CommandModel _commandShowSystemName =
            new RangeFiltersShowSystemNamesCommand(AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES);

        // Command for delete menu
        private static readonly CommandModel _commandDelete =
            new RangeFiltersDeleteCommand(AtlasContentControlMenuString.MENU_DELETE);

        // Command for duplicate menu
        private static readonly CommandModel _commandDuplicate =
            new RangeFiltersDuplicateCommand(AtlasContentControlMenuString.MENU_ITEM_DUPLICATE);

        // Command for rename menu
        private static readonly CommandModel _commandRename =
            new RangeFiltersRenameCommand(AtlasContentControlMenuString.MENU_RENAME);

        // Command for properties menu
        private static readonly CommandModel _commandProperties =
            new RangeFiltersPropertiesCommand(AtlasContentControlMenuString.MENU_PROPERTIES);

        // Command for run designer menu
        private static readonly CommandModel _commandRunDesigner =
            new RangeFiltersRunDesignerCommand(AtlasContentControlMenuString.MENU_RUN_DESIGNER);

        // Command to show add/remove filter
        private static readonly CommandModel _commandShowAddRemoveFilter =
            new RangeFiltersShowAddRemoveFilterCommand(string.Empty);

        // Command for field: RefEdit
        private static readonly CommandModel _commandFieldRefEdit;

        // Command for field: range lookup
        private static readonly CommandModel _commandFieldRangeLookup;

        // Command for field: document properties
        private static readonly CommandModel _commandFieldDocumentProperties;

        // Command for field: insert field
        private static readonly CommandModel _commandFieldInsertField =
            new FieldInsertFieldCommand(string.Empty);

        // Command for field: remove filter
        private static readonly CommandModel _commandFieldRemoveFilter;

        // Command for field: remove field
        private static readonly CommandModel _commandFieldRemoveField;

        // Command for view: show system names
        private static readonly CommandModel _commandViewShowSystemNames;

        #region AttachCommandToMenu Function
        /// <summary>
        /// Method used to enable commands
        /// </summary>
        private void AttachCommandToMenu()
        {
            // The command objects are static, so every instance of this control shares them.
            BindCommandToMenu(miNew, _commandNew, AtlasContentControlMenuString.MENU_NEW);
            BindCommandToMenu(miOpen, _commandOpen, AtlasContentControlMenuString.MENU_OPEN);
            BindCommandToMenu(miSave, _commandSaveLocal, AtlasContentControlMenuString.MENU_SAVE_LOCAL);
            BindCommandToMenu(miSaveShared, _commandSaveShared, AtlasContentControlMenuString.MENU_SAVE_SHARED);
            BindCommandToMenu(miExportFilter, _commandSaveAs, AtlasContentControlMenuString.MENU_EXPORT);
            BindCommandToMenu(miDelete, _commandDelete, AtlasContentControlMenuString.MENU_DELETE);
            BindCommandToMenu(miRename, _commandRename, AtlasContentControlMenuString.MENU_RENAME);
            BindCommandToMenu(miProperties, _commandProperties, AtlasContentControlMenuString.MENU_PROPERTIES);
            BindCommandToMenu(miRunDesigner, _commandRunDesigner, AtlasContentControlMenuString.MENU_RUN_DESIGNER);
            BindCommandToMenu(miViewShowSystemNames, _commandShowSystemName, AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES);
            BindCommandToMenu(miDuplicateFilter, _commandDuplicate, AtlasContentControlMenuString.MENU_ITEM_DUPLICATE);

            //Hard Coded 'Field'
            BindCommandToMenu(miFieldRefEdit, _commandFieldRefEdit, AtlasUserContentControlRangeField.PICK);
            BindCommandToMenu(miFieldRangeLookup, _commandFieldRangeLookup, AtlasUserContentControlRangeField.DATALOOKUP);
            BindCommandToMenu(miFieldDocumentProperties, _commandFieldDocumentProperties, AtlasUserContentControlRangeField.DOCUMENTPROPERTIES);
            BindCommandToMenu(miFieldInsertField, _commandFieldInsertField, string.Empty);
            BindCommandToMenu(miFieldRemoveFilter, _commandFieldRemoveFilter, AtlasUserContentControlRangeField.REMOVE_FILTER);
            BindCommandToMenu(miFieldRemoveField, _commandFieldRemoveField, AtlasUserContentControlRangeField.REMOVE_FIELD);
        }
        #endregion // AttachCommandToMenu Function

        #region Menu Properties

        /// <summary>
        /// Property is used to set whether the field name or the label of the field is being displayed
        /// </summary>
        public bool IsUsingSystemName
        {
            // The checkable menu item is the only store for this setting. Setting it does not
            // relabel existing rows; ShowSystemNames does that.
            get { return miViewShowSystemNames.IsChecked; }
            set
            {
                miViewShowSystemNames.IsChecked = value;
            }
        }

        #endregion Menu Item Properties

        #region AtlasUserContentControlBase Properties

        private string STRING_FORMAT_FIELD_CONTEXTMENU = "{0} ({1})";

        /// <summary>
        /// A criteria starting with this prefix is a formula. It is kept in RefersTo and resolved
        /// through the host during range lookup.
        /// </summary>
        public static string CRITERIA_PREFIX = "=";
        private AtlasBindingList<FilterItem> _fields = new AtlasBindingList<FilterItem>();
        private FilterItemNotify _filterItem = new FilterItemNotify();
        /// <summary>
        /// Text of txtField saved when typing in the grid moved into it. Escape restores it.
        /// </summary>
        private string _lastSavedValue = string.Empty;
        /// <summary>
        /// The key true holds shared file names and false holds local ones.
        /// </summary>
        private Dictionary<bool, List<string>> _savedFiles = new Dictionary<bool, List<string>>();

        #endregion AtlasUserContentControlBase Properties

        #region Constructor

        private static readonly string STRING_FORMAT_RANGE_FIELD_DESC = "{0} - {1}";
        private static readonly string STRING_FILTER_DIALOG_EXTENSION = "Atlas 4.0 Filter|*.";
        /// <summary>
        /// Set at construction. Decides whether FilterUpdateQuery writes fields that have no
        /// criteria.
        /// </summary>
        private bool _isIncludeEmptyFilters;

        // marks when a new query is loaded into this content control
        private bool _queryChanged;
        private DataRecord _selectedRecord;
        private bool _firstRecordSelected;

        // These fields are loaded and labelled to display label of a field
        private Infragistics.Windows.DataPresenter.Field fieldLabel;
        private Infragistics.Windows.DataPresenter.Field fieldCriteria;

        private const string STR_ALL_ID = "@LBL289";
        private const string FILENAME_DEFAULT_NAME_ID = "@LBL88";
        public static readonly string TOOLTIP_REFEDIT_ID = "@LBL309";
        public static readonly string TOOLTIP_RANGELOOKUP_ID = "@LBL253";
        public static readonly string STR_FILTER_ID = "@LBL16";
        public static readonly string PICK_ID = "@LBL285";
        public static readonly string REMOVE_FILTER_ID = "@LBL263";
        public static readonly string REMOVE_FIELD_ID = "@LBL305";
        public static readonly string DATALOOKUP_ID = "@LBL253";
        public static readonly string DOCUMENTPROPERTIES_ID = "@LBL101";
        private static readonly string STR_SELECT_FIELD_FOR_RANGING_ID = "@LBL194";
        private static readonly string STR_FIELD_ID = "@LBL50";
        private static readonly string STR_CRITERIA_ID = "@LBL75";
        private static readonly string STR_FILTER_FIELD_ID = "@LBL26";


        private static readonly string FILENAME_DEFAULT_NAME;
        public static readonly string TOOLTIP_REFEDIT;
        public static readonly string TOOLTIP_RANGELOOKUP;
        public static readonly string STR_FILTER;
        public static readonly string PICK;
        public static readonly string REMOVE_FILTER;
        public static readonly string REMOVE_FIELD;
        public static readonly string DATALOOKUP;
        public static readonly string DOCUMENTPROPERTIES;
        public static readonly string STR_SELECT_FIELD_FOR_RANGING;
        public static readonly string STR_FIELD;
        public static readonly string STR_CRITERIA;
        public static readonly string STR_FILTER_FIELD;
        public static readonly string STR_ALL;

        /// <summary>
        /// The localized labels are fetched in one call when the type is first used. Every
        /// requested ID must come back in the map. A missing one throws here, and the type then
        /// fails to initialize.
        /// </summary>
        static AtlasUserContentControlRangeField()
        {
            Dictionary<string, string> map = AtlasLabelResource.GetLabels(new List<string>() {
                AtlasUserContentControlRangeField.FILENAME_DEFAULT_NAME_ID,
                AtlasUserContentControlRangeField.TOOLTIP_REFEDIT_ID,
                AtlasUserContentControlRangeField.TOOLTIP_RANGELOOKUP_ID,
                AtlasUserContentControlRangeField.STR_FILTER_ID,
                AtlasUserContentControlRangeField.PICK_ID,
                AtlasUserContentControlRangeField.REMOVE_FILTER_ID,
                AtlasUserContentControlRangeField.REMOVE_FIELD_ID,
                AtlasUserContentControlRangeField.DATALOOKUP_ID,
                AtlasUserContentControlRangeField.DOCUMENTPROPERTIES_ID,
                AtlasUserContentControlRangeField.STR_SELECT_FIELD_FOR_RANGING_ID,
                AtlasUserContentControlRangeField.STR_FIELD_ID,
                AtlasUserContentControlRangeField.STR_CRITERIA_ID,
                AtlasUserContentControlRangeField.STR_FILTER_FIELD_ID,
                AtlasUserContentControlRangeField.STR_ALL_ID});

            FILENAME_DEFAULT_NAME = map[AtlasUserContentControlRangeField.FILENAME_DEFAULT_NAME_ID];
            TOOLTIP_REFEDIT = map[AtlasUserContentControlRangeField.TOOLTIP_REFEDIT_ID];
            TOOLTIP_RANGELOOKUP = map[AtlasUserContentControlRangeField.TOOLTIP_RANGELOOKUP_ID];
            STR_FILTER = map[AtlasUserContentControlRangeField.STR_FILTER_ID];
            PICK = map[AtlasUserContentControlRangeField.PICK_ID];
            REMOVE_FILTER = map[AtlasUserContentControlRangeField.REMOVE_FILTER_ID];
            REMOVE_FIELD = map[AtlasUserContentControlRangeField.REMOVE_FIELD_ID];
            DATALOOKUP = map[AtlasUserContentControlRangeField.DATALOOKUP_ID];
            DOCUMENTPROPERTIES = map[AtlasUserContentControlRangeField.DOCUMENTPROPERTIES_ID];
            STR_SELECT_FIELD_FOR_RANGING = map[AtlasUserContentControlRangeField.STR_SELECT_FIELD_FOR_RANGING_ID];
            STR_FIELD = map[AtlasUserContentControlRangeField.STR_FIELD_ID];
            STR_CRITERIA = map[AtlasUserContentControlRangeField.STR_CRITERIA_ID];
            STR_FILTER_FIELD = map[AtlasUserContentControlRangeField.STR_FILTER_FIELD_ID];
            STR_ALL = map[AtlasUserContentControlRangeField.STR_ALL_ID];

            // These commands need the localized headers. They are created here, after the labels,
            // because field initializers run before this body.
            _commandFieldRefEdit = new FieldRefEditCommand(PICK);
            _commandFieldRangeLookup = new FieldRangeLookupCommand(DATALOOKUP);
            _commandFieldDocumentProperties = new FieldDocumentPropertiesCommand(DOCUMENTPROPERTIES);
            _commandFieldRemoveFilter = new FieldRemoveFilterCommand(REMOVE_FILTER);
            _commandFieldRemoveField = new FieldRemoveFieldCommand(REMOVE_FIELD);
        }

        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// 
        /// <param name="host">
        /// Host of the application
        /// </param>
        /// 
        public AtlasUserContentControlRangeField(AtlasUserControlBase host)
            : this(host, false)
        {

        }

        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// 
        /// <param name="host">
        /// Host of the application
        /// </param>
        /// 
        /// <param name="isIncludeFilters">
        /// Indicate whether empty filters are included
        /// </param>
        /// 
        public AtlasUserContentControlRangeField(AtlasUserControlBase host, bool isIncludeFilters)
        {
            _isIncludeEmptyFilters = isIncludeFilters;
            ContentType = AtlasContentControlType.RangeField;
            // InitializeComponent must come first, since everything below uses the named elements
            // it creates.
            InitializeComponent();
            _host = host;


            // The grid-level context menu is replaced with a single "Filter Fields" entry. Rows
            // use the DataRecordPresenter menu from the XAML.
            xdgField.ContextMenu = FilterContextMenu();

            // Bound to the binding list, so adds, removes and clears on _fields show in the grid.
            xdgField.DataSource = _fields;

            // Assign events
            QueryUpdated += new AtlasUserContentControlBaseQueryUpdated(FilterQueryUpdated);
            UpdateQuery += new AtlasUserContentControlBaseUpdateQuery(FilterUpdateQuery);

            miRootFilter.DataContext = this;

            //currently not implemented
            miRunDesigner.IsEnabled = false;
            miProperties.IsEnabled = false;

            AttachCommandToMenu();

            BindCommandToButton(cmdFilterFields, _commandShowAddRemoveFilter);

            // These names must match the Field names declared in the XAML layout. The resize
            // handlers rely on these two references.
            fieldLabel = xdgField.DefaultFieldLayout.Fields["Label"];
            fieldCriteria = xdgField.DefaultFieldLayout.Fields["Criteria"];
            UpdateControlLabels();
        }

        private void UpdateControlLabels()
        {
            this.miView.Header = AtlasContentControlMenuString.MENU_VIEW;
        }

        #endregion Constructor

        #region QueryUpdated, UpdateQuery, TitleUpdate

        /// <summary>
        /// Method used when the query is changed
        /// </summary>
        /// 
        /// <param name="query">
        /// Query that has been changed
        /// </param>
        /// 
        private void FilterQueryUpdated(Query query)
        {
            // Order matters here. _query must be set before TitleUpdate, which reads the primary
            // data source label when no criteria are filled.
            _aot = null;
            _query = query;
            // Stays true until PopulateRangeFilters resets it. While it is true, the visibility
            // handler reloads the saved-filter list and the rows the next time the pane is shown.
            _queryChanged = true;
            // Reset so that the first row of the new list is selected automatically in
            // xdgField_RecordsInViewChanged.
            _firstRecordSelected = false;

            // Clear current field list
            _fields.Clear();

            TitleUpdate();

            // Clear the way it is sorted
            if (xdgField.DefaultFieldLayout != null && xdgField.DefaultFieldLayout.SortedFields != null)
            {
                xdgField.DefaultFieldLayout.SortedFields.Clear();
            }
        }

        /// <summary>
        /// Method used to update the title
        /// </summary>
        private void TitleUpdate()
        {
            // The title lists the labels of rows whose criteria is not empty. A single such row
            // also shows its criteria, as in "Account 1000..2000". Several rows give "Account,
            // Date". None gives STR_ALL followed by the primary data source label, which needs
            // _query to be set. Trim removes the two leading spaces, and the Substring cuts the
            // trailing ", ".
            StringBuilder fieldNames = new StringBuilder();
            fieldNames.Append("  ");
            int filledFieldsCount = 0;
            String lastCriteria = string.Empty;

            foreach (FilterItem filterfield in _fields)
            {
                if (filterfield.Criteria != null)
                {
                    if (!filterfield.Criteria.Length.Equals(0))
                    {
                        lastCriteria = filterfield.Criteria;
                        fieldNames.AppendFormat("{0}, ", filterfield.Label);
                        filledFieldsCount++;
                    }
                }
            }

            String fieldTitle = string.Empty;

            if (filledFieldsCount == 0)
            {
                fieldTitle = String.Format("{0} {1} ", STR_ALL, _query.PrimaryDataSource.Label);
            }
            else
            {
                if (filledFieldsCount == 1)
                {
                    fieldTitle = String.Format("{0} {1}", fieldNames.ToString().Substring(0, fieldNames.ToString().Length - 2).Trim(), lastCriteria);
                }
                else
                {
                    fieldTitle = fieldNames.ToString().Substring(0, fieldNames.ToString().Length - 2).Trim();
                }
            }

            // Combined with the label of this content type through the base title format.
            Title = String.Format(FORMAT_TITLE_ADDITIONAL_INFO,
                _contentTypeLabel[_contentType], fieldTitle);
        }

        #endregion QueryUpdated, UpdateQuery, TitleUpdate

        #region Context Menu

        /// <summary>
        /// Method used to update information of Context Menu
        /// </summary>
        /// 
        /// <returns>
        /// A ContextMenu object is returned
        /// </returns>
        private ContextMenu FilterContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();

            MenuItem menu = new MenuItem();
            menu.Header = "Filter Fields";
            menu.Icon = ClientUtility.IconGet("AddRemove Filter");

            contextMenu.Items.Add(menu);

            return contextMenu;
        }

        /// <summary>
        /// Method used when Remove Filter option is chosen
        /// </summary>
        public void RemoveFilterEvent()
        {
            // Clears the active row's criteria but keeps the row. TitleUpdate treats an empty
            // criteria the same as null.
            if (xdgField.ActiveRecord != null)
            {
                if (xdgField.ActiveRecord is DataRecord)
                {
                    ActivateRecord(xdgField.ActiveRecord as DataRecord);
                    FilterItem _field = ((DataRecord)xdgField.ActiveRecord).DataItem as FilterItem;

                    if (_field != null)
                    {
                        _field.Criteria = string.Empty;
                    }
                    else {
                        AtlasEventLog.Write("Filter is null: Cmd_Remove_Filter");
                    }

                    TitleUpdate();
                }
            }
        }

        /// <summary>
        /// Method used when AddRemoveFilter option is chosen
        /// </summary>
        public void ShowAddRemoveFilter()
        {
            try
            {
                Cursor = Cursors.Wait;

                var mcollection = ConvertFilterFieldsToReportTreeViewItems();

                AddRemoveField dialog = new AddRemoveField(_query.DataConnection.Name, mcollection, _host, true, true, null);
                dialog.FieldsUpdated += new FrmAddRemoveFieldApply(AddRemoveFilterApply);
                dialog.FormTitle = AtlasLabelResource.GetLabel("@LBL123");
                dialog.FormTitleImage = AtlasUserContentControlRangeField.IMAGE_FILTER_LOCAL;
                dialog.FormDescription = AtlasUserContentControlRangeField.STR_SELECT_FIELD_FOR_RANGING;
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                const string ERROR_SHOW_FILTER = "Failed to show filter selector";
                String title = "Contoso - Atlas 5.0";

                string errMessage = String.Format("{0}: {1}", ERROR_SHOW_FILTER, ex.Message);
                MessageBox.Show(errMessage, title, MessageBoxButton.OK, MessageBoxImage.Warning);

                AtlasEventLog.Write(errMessage, ex);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Reconciles the children of root with the dialog's selection. Given rows A and B and a
        /// selection of B and C, A is removed and its range keys are dropped from its data source,
        /// B stays, and a copy of C is added. Matching uses the list's Contains, so it depends on
        /// how Column compares.
        /// </summary>
        private void AddRemoveFilterApply(List<ReportTreeViewItem> selectedNodes, ReportTreeViewItem root)
        {
            var itemsForRemoval = new List<ReportTreeViewItem>();

            // 1. Find the nodes that are no longer selected
            var reportColumnsForCheckSelection = new List<Column>();
            foreach (ReportTreeViewItem node in selectedNodes)
            {
                reportColumnsForCheckSelection.Add(node.ReportColumn);
            }

            foreach (ReportTreeViewItem subNode in root.Items)
            {
                var column = subNode.ReportColumn;
                if (!reportColumnsForCheckSelection.Contains(column))
                {
                    itemsForRemoval.Add(subNode);

                    foreach (var field in column.Fields)
                    {
                        // A deselected column's ranges are removed from its data source as well,
                        // not only from the tree.
                        subNode.Ds.RangeFields.Remove(field.Key);
                    }
                }

                // notes that are still selected (can removed from the checksList since they haven't been removed from the tree view.
                reportColumnsForCheckSelection.Remove(column);
            }

            // Remove the nodes from the treeview from the tree view
            foreach (ReportTreeViewItem itemForRemoval in itemsForRemoval)
            {
                // Removal waits until the enumeration of root.Items has finished, because the
                // collection cannot change while it is being enumerated.
                root.Items.Remove(itemForRemoval);
            }

            // 2. Find the selected nodes that haven't been added to the tree view and add them in.
            foreach (ReportTreeViewItem node in selectedNodes)
            {
                var column = node.ReportColumn;

                // Every column that already had a node was taken out of this list in the loop
                // above. What remains are selections that have no node yet.
                if (reportColumnsForCheckSelection.Contains(column))
                {
                    var clonedNode = new ReportTreeViewItem(column.Icon, column.Label, NodeType.LeafNode);
                    clonedNode.ReportColumn = column;
                    clonedNode.Ds = node.Ds;
                    clonedNode.RelatedColumn = node.RelatedColumn;

                    root.Items.Add(clonedNode);
                }
            }

            // Criteria typed before the dialog opened are carried over by field key to rows that
            // survive. New rows start without criteria.
            var previousFilterValues = ExtractFilterValues(_fields);
            //The AddRemoveFields form has the system names
            bool isUsingSystemName = this.IsUsingSystemName;

            var filterFields = ConvertReportTreeViewItemsToFilterFields(root, previousFilterValues, isUsingSystemName);
            _fields.Clear();
            _fields.AddRange(filterFields);

            // Collects the AOTs for every data source in the primary tree plus those of the chosen
            // fields, looking up each name once. AddDataAreaID then searches them for one that has
            // DataAreaId.
            var aots = GetAllDataSources(_query.PrimaryDataSource).Where(ds => ds != null)
                            .Select(ds => ds.Name)
                            .Concat(_fields.Select(field => field.Ds.Name))
                            .Distinct()
                            .Select(dsName => _host.Client.AotByName(_query.DataConnection.Name, dsName))
                            .ToList();

            AddDataAreaID(_fields, aots, _query);
        }

        /// <summary>
        /// Walks depth-first, parent before children. A null data source yields a single null and
        /// no children, and the caller filters that null out.
        /// </summary>
        private IEnumerable<DataSource> GetAllDataSources(DataSource dataSource)
        {
            yield return dataSource;

            if (dataSource != null)
            {
                foreach (var child in dataSource.ChildDataSources.Values.SelectMany(GetAllDataSources))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Converts a collection of filter items into a dictionary for lookup by field name.
        /// No key collisions are handled because two conflicting field names are not possible.
        /// </summary>
        /// <param name="fields">Fields to be converetd into a dictionary</param>
        /// <returns>Dictionary of fields where the key is the field name.</returns>
        private static Dictionary<string, string> ExtractFilterValues(IEnumerable<FilterItem> fields)
        {
            // Dictionary.Add throws on a repeated key. Two rows sharing a FilterField.Key would
            // therefore end the apply with an exception.
            var values = new Dictionary<string, string>();

            foreach(var filterItem in fields)
            {
                values.Add(filterItem.FilterField.Key, filterItem.Criteria);
            }

            return values;
        }

        /// <summary>
        /// Converts the nodes in a tree view into a collection of filter fields.
        /// </summary>
        /// <param name="root">Root node.</param>
        /// <param name="previousFilterValues">Dictionary of values used by fields in the previous field collection used to optionally match fields during the conversion. ie are previously entered values re-used when the field in question exists in both the old filter list and the new one.</param>
        /// <returns>Collection of filter fields</returns>
        private List<FilterItem> ConvertReportTreeViewItemsToFilterFields(ReportTreeViewItem root, Dictionary<string, string> previousFilterValues, bool isUsingSystemName)
        {
            // Only the first field of each column becomes a filter row.
            var filterFields = new List<FilterItem>();

            foreach (ReportTreeViewItem rootSubNode in root.Items)
            {
                var columnField = rootSubNode.ReportColumn.Fields[0];

                var filterField = new FieldString(null, rootSubNode.Ds, columnField.Name);
                filterField.Attributes["Type"] = columnField.Type;
                filterField.Attributes["Label"] = columnField.Label;

                // See if this is a field that has been requested by the new field selector to display.
                // If it is, then the criteria appears in the field.

                string previousCriteria = null;
                // A field present both before and after the dialog keeps its criteria. Others
                // start with null.
                if (previousFilterValues.ContainsKey(filterField.Key))
                {
                    previousCriteria = previousFilterValues[filterField.Key];
                }

                string label = this.GetFilterFieldLabel(columnField);

                var filterItem = new FilterItem(filterField.Attributes["Label"], previousCriteria, rootSubNode.Ds, filterField);
                filterItem.UpdateLabel(isUsingSystemName);
                filterFields.Add(filterItem);
            }
            return filterFields;
        }

        private string GetFilterFieldLabelFromOutputField(FieldOutputField outputField) {
            return outputField.Label;
        }
        private string GetFilterFieldLabelFromField(Field outputField)
        {
            string label;

            // Falls back to the system name when the field has no "Label" attribute.
            if (!outputField.Attributes.TryGetValue("Label", out label))
            {
                label = outputField.Name;
            }
            return label;
        }

        private string GetFilterFieldLabel(Field outputField)
        {
            if (outputField is FieldOutputField)
            {
                return GetFilterFieldLabelFromOutputField(outputField as FieldOutputField);
            }
            else {
                return GetFilterFieldLabelFromField(outputField);
            }
        }


        /// <summary>
        /// Converts a collection of filter fields into a tree view that represents their structures and collection items within.
        /// </summary>
        /// <returns>Root node of the tree view.</returns>
        private ReportTreeViewItem ConvertFilterFieldsToReportTreeViewItems()
        {
            // Builds a flat tree: the primary data source as root, with one leaf per current row.
            // Each leaf is wrapped as an output field with no aggregation so the add/remove dialog
            // can show it. Returns null when no query is loaded.
            ReportTreeViewItem root = null;

            if (_query != null)
            {
                var ds = _query.PrimaryDataSource;

                string iconName = null;
                root = new ReportTreeViewItem(iconName, ds.Label, NodeType.ReportDetail);
                root.Ds = ds;

                foreach (var filterItem in _fields)
                {
                    var label = filterItem.FilterField.Attributes["Label"];
                    iconName = null;

                    // Transfer the FilterField to an OutputField, so it can be displayed inside the AddRemoveField Window
                    var filterField = filterItem.FilterField;

                    var child = new ReportTreeViewItem(iconName, label, NodeType.LeafNode);
                    child.Ds = filterItem.Ds;
                    var outputField = new FieldOutputField(filterField.Name, Aggregation.None, false, filterField.Attributes["Type"], label, filterItem.Ds);

                    child.ReportColumn = new Column(outputField, 0);
                    root.Items.Add(child);
                }
            }

            return root;
        }

        #endregion Context Menu

        #region Filter Fields related methods/events

        /// <summary>
        /// Method used when some temp filter fields are added and others removed
        /// </summary>
        /// 
        /// <param name="query">
        /// The query that contains filter fields
        /// </param>
        private void FilterUpdateQuery(Query query)
        {
            // Uses the setting chosen at construction. Saving and range lookup call
            // UpdateQueryRanges with true instead, so fields without criteria are still written
            // and can be read back by ExtractFilterFields.
            UpdateQueryRanges(_isIncludeEmptyFilters, query);
        }

        /// <summary>
        /// Method used to update the filter fields of a query
        /// </summary>
        /// 
        /// <param name="includeEmptyFields">
        /// Set whether some fields will be removed from the filter fields list: emptyfields and the fields with root datasource
        /// </param>
        /// 
        /// <param name="query">
        /// The query that contains filter fields
        /// </param>
        /// 
        private void UpdateQueryRanges(bool includeEmptyFields, Query query)
        {
            // Need to pull the filter fields into the app if we don't have any fields.
            // Otherwise filters are not retrieved when there are no changes to the fields and the query
            // is dirty: ie there are other changes to the query such as a field displayed is changed.
            if (_fields.Count == 0)
            {
                PopulateRangeFiltersFromQuery(query);
            }

            // Both attributes exist after this call. So AddDataAreaID always finds CompanyName on
            // a query that has passed through here and does not fall back to FILTER.
            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.FILTER))
            {
                query.Attributes.Add(AtlasQueryAttributeName.FILTER, string.Empty);
            }

            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.CompanyName))
            {
                query.Attributes.Add(AtlasQueryAttributeName.CompanyName, string.Empty);
            }

            AtlasUserContentControlReportColumnSelection.UpdateNewQueryDataSource(_query, query);

            // The query's ranges are rebuilt entirely from _fields. Any range that has no row in
            // the grid is dropped here.
            query.PrimaryDataSource.ClearAllFilters();

            foreach (FilterItem tempField in _fields)
            {
                String criteria = tempField.Criteria;
                Field curTempField = tempField.FilterField;

                // DataAreaId is never stored as a range. Its criteria goes to CompanyName, with
                // null becoming empty. It goes to FILTER only when it is not a formula, so a
                // formula leaves FILTER at its earlier value.
                if (curTempField.Name.Equals("DataAreaId"))
                {
                    if (criteria == null)
                    {
                        criteria = string.Empty;
                    }
                    query.Attributes[AtlasQueryAttributeName.CompanyName] = criteria;
                    if (!criteria.StartsWith(CRITERIA_PREFIX))
                    {

                        query.Attributes[AtlasQueryAttributeName.FILTER] = criteria;
                    }
                }
                else
                {
                    // With includeEmptyFields false, a null or whitespace criteria means the field
                    // is not written as a range. With true, every field is written, and a null
                    // criteria is stored as an empty Value.
                    bool isCriteriaEmpty = !includeEmptyFields;
                    if (criteria != null && !criteria.Trim().Equals(string.Empty))
                    {
                        isCriteriaEmpty = false;

                        // need to save formulae
                        if (criteria.StartsWith(CRITERIA_PREFIX))
                        {
                            // A formula is kept in RefersTo so ExtractFilterFields can show the
                            // formula rather than the evaluated Value. A plain criteria removes
                            // any RefersTo left over from an earlier formula.
                            curTempField.Attributes["RefersTo"] = criteria;
                        }
                        else if (curTempField.Attributes.ContainsKey("RefersTo"))
                        {
                            curTempField.Attributes.Remove("RefersTo");
                        }

                    }

                    // The field's data source has to resolve in the query before its range can be
                    // set. When it does not, the field's data source is attached under the primary
                    // one and the query's data sources are refreshed. This repeats until it
                    // resolves.
                    DataSource dataSource;
                    while ((dataSource = query.GetDataSource(curTempField.DataSourceKey)) == null)
                    {
                        if (!query.PrimaryDataSource.ChildDataSources.ContainsKey(tempField.Ds.Key))
                        {
                            query.PrimaryDataSource.ChildDataSources.Add(tempField.Ds.Key, tempField.Ds);
                        }
                        AtlasUserContentControlReportColumnSelection.UpdateNewQueryDataSource(query, query);
                    }

                    if (!isCriteriaEmpty)
                    {
                        dataSource.RangeFields[curTempField.Key] = curTempField;
                        curTempField.Value = criteria ?? string.Empty;
                    }
                }
            }

            List<string> retainDataSources = new List<string>();

            query.PrimaryDataSource.CleanDataSource(retainDataSources);
            query.RemoveDataSources(retainDataSources);
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // The buttons' flow direction follows the task pane's dock side: right-to-left when
            // docked left, left-to-right otherwise.
            if(_host.UserSettings.TaskPaneSettings.IsDockLeft == true)
            {
                grdButtons.FlowDirection = FlowDirection.RightToLeft;
            }else{
                grdButtons.FlowDirection = FlowDirection.LeftToRight;
            }
        }

        #endregion Filter Fields related methods/events

        #region Event handlers

        /// <summary>
        /// Method used when the visibility of the range filter pane is changed
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the event
        /// </param>
        /// 
        protected virtual void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This is needed to make the formula visible on the first time the query gets loaded when the query changes
            // due to enable/disable button on the menu bar
            if (_query != null && this.cmdRefEdit.ContextMenu != null)
            {
                ((MenuItem)cmdRefEdit.ContextMenu.Items[1]).Visibility = _query.PrimaryDataSource.DataSourceType.Equals(DataSourceType.External) ?
                    Visibility.Collapsed : Visibility.Visible;
            }

            // Runs once per loaded query, because PopulateRangeFilters clears _queryChanged.
            if (_queryChanged && this.IsVisible)
            {
                txtFileName.EmptyText = FILENAME_DEFAULT_NAME;

                UpdateSavedFiltersList();
                PopulateRangeFiltersFromQuery(_query);
            }
        }

        /// <summary>
        /// Method used to populate range filters from the current query
        /// </summary>
        /// 
        /// <param name="query">
        /// The query that contains range filters
        /// </param>
        /// 
        private void PopulateRangeFiltersFromQuery(Query query)
        {
            _fields.Clear();

            var primaryDataSource = _query.PrimaryDataSource;
            Aot primaryAot = null;

            List<Aot> aots = new List<Aot>();
            // When the data connection is unavailable, no AOTs are fetched. Default fields cannot
            // be built, and AddDataAreaID adds no DataAreaId row.
            if (_host.Client.DataConnectionAvailable(query.DataConnection.Name))
            {
                aots.AddRange(
                        query.DataSources
                            .Select(ds => _host.Client.AotByName(query.DataConnection.Name, ds.Name))
                            );

                // The AOT of the first data source in the query is treated as the primary one.
                primaryAot = aots.FirstOrDefault();
            }

            _aot = primaryAot;

            List<FilterItem> filterFields;
            // Default fields from the AOT are used only for a query that has no filter fields yet.
            // Otherwise the query's own ranges are shown.
            if (primaryAot != null && !primaryDataSource.FilterFieldsExists())
            {
                filterFields = GetDefaultFields(primaryAot, primaryDataSource);
            }
            else
            {
                filterFields = new List<FilterItem>();
                // Filter Fields
                this.ExtractFilterFields(primaryDataSource, filterFields);
            }

            _fields.AddRange(filterFields);

            PopulateRangeFilters(aots, query);
            TitleUpdate();
        }

        /// <summary>
        /// After new filter item have been assigned, 
        /// </summary>
        /// <param name="aots"></param>
        /// <param name="query"></param>
        private void PopulateRangeFilters(List<Aot> aots, Query query)
        {
            // Puts the DataAreaId row at index 0. Clearing _queryChanged stops the visibility
            // handler from loading the rows again.
            AddDataAreaID(_fields, aots, query);

            helpTextField.Content = string.Empty;
            _queryChanged = false;
        }

        /// <summary>
        /// Method used to get default filter field from an Aot
        /// </summary>
        /// 
        /// <param name="aot">
        /// The Aot
        /// </param>
        /// 
        private List<FilterItem> GetDefaultFields(Aot aot, DataSource ds)
        {
            List<FilterItem> _temp = new List<FilterItem>();

            // Defaults come from the AOT's "AutoReport" group, which is sorted by label in place.
            // Fields of type "Real" are skipped. Without that group the list is empty.
            if (aot.Groups.ContainsKey("AutoReport"))
            {
                aot.Groups["AutoReport"].Sort("Label");
                Dictionary<string, AxField> tempfields = aot.Groups["AutoReport"].Fields;

                foreach (AxField tempfield in tempfields.Values)
                {
                    if (!tempfield.Attributes["Type"].Equals("Real"))
                    {
                        Field _field = new FieldString(null, ds, tempfield.Attributes["Name"]);
                        _field.Attributes["Type"] = tempfield.Attributes["Type"];
                        _field.Attributes["Label"] = tempfield.Attributes["Label"];

                        var filterItem = new FilterItem(tempfield.Attributes["Label"], null, ds, _field);
                        filterItem.UpdateLabel(this.IsUsingSystemName);
                        _temp.Add(filterItem);
                    }
                }
            }
            return _temp;
        }

        /// <summary>
        /// Method used to extract filter fields from the given DataSource
        /// </summary>
        /// 
        /// <param name="ds">
        /// DataSource object that will be extracted for Filter Fields
        /// </param>
        /// 
        /// <param name="filterFields">
        /// A dictionary will be used to store Filter Fields
        /// </param>
        /// 
        private void ExtractFilterFields(DataSource ds, List<FilterItem> filterFields)
        {
            foreach (Field _field in ds.RangeFields.Values)
            {
                // The shown criteria is the stored Value as text, replaced by the RefersTo formula
                // when one was saved. A formula criteria therefore comes back as it was typed.
                string label = _field.Value != null ? _field.Value.ToString() : string.Empty;

                if (_field.Attributes.ContainsKey("RefersTo"))
                {
                    label = _field.Attributes["RefersTo"];
                }

                string fieldLabel = this.GetFilterFieldLabel(_field);
                var filterItem = new FilterItem(fieldLabel, label, ds, _field);
                filterItem.UpdateLabel(this.IsUsingSystemName);
                filterFields.Add(filterItem);
            }

            // Child data sources follow their parent depth-first, so rows from the primary data
            // source come first.
            foreach (DataSource dstemp in ds.ChildDataSources.Values)
            {
                ExtractFilterFields(dstemp, filterFields);
            }
        }

        /// <summary>
        /// Method used when the grid is being loaded
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the routed event
        /// </param>
        /// 
        private void grdRangeField_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 is Label and index 1 is Criteria, in the order they are declared in the
            // XAML.
            xdgField.FieldLayouts[0].Fields[0].Label = STR_FIELD;
            xdgField.FieldLayouts[0].Fields[1].Label = STR_CRITERIA;
        }

        /// <summary>
        /// Default value
        /// </summary>
        public FilterItemNotify CurrentFilterItem
        {
            get { return _filterItem; }
            set { _filterItem = value; }
        }

        /// <summary>
        /// Method used when a new record is selected
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the selected record
        /// </param>
        /// 
        private void xdgField_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // Also publishes the row as CurrentFilterItem for bindings. The help text, criteria
            // box and label are filled only when the connection is available and the AOT knows the
            // field.
            var tempRecord = e.Record as DataRecord;
            if (tempRecord != null)
            {
                _selectedRecord = tempRecord;

                // grab the item from the selected row.
                var selectedItem = _selectedRecord.DataItem as FilterItem;

                // Update the filter item for the binding.
                CurrentFilterItem.Value = selectedItem;

                if (selectedItem != null)
                {
                    if (_host.Client.DataConnectionAvailable(_query.DataConnection.Name))
                    {
                        Aot tempAot = _host.Client.AotByName(_query.DataConnection.Name, selectedItem.Ds.Name);
                        AxField tempField;
                        tempAot.Fields.TryGetValue(selectedItem.FilterField.Name, out tempField);
                        if (tempField != null)
                        {
                            helpTextField.Content = tempField.Attributes["HelpText"];
                            txtField.Text = selectedItem.Criteria;
                            string _fieldLabel = selectedItem.Label;

                            // Multiple table queries
                            if (!selectedItem.Ds.Name.Equals(_query.PrimaryDataSource.Name))
                            {
                                // A field from a data source other than the primary one is shown
                                // as "<data source label> - <field label>".
                                _fieldLabel = String.Format(STRING_FORMAT_RANGE_FIELD_DESC,
                                        selectedItem.Ds.Label, _fieldLabel);
                            }
                            lblField.Content = _fieldLabel;
                        }
                    }
                }
            }

            TitleUpdate();
        }

        /// <summary>
        /// Method used to activate a record
        /// </summary>
        /// 
        /// <param name="record">
        /// The record that will be activated
        /// </param>
        /// 
        private void ActivateRecord(DataRecord record)
        {
            // Moves the selection to the record and refreshes the help text, criteria box and
            // field label. The label uses the same format as xdgField_RecordActivated.
            if (record != null)
            {
                _selectedRecord.IsSelected = false;
                _selectedRecord = record;
                _selectedRecord.IsSelected = true;
                FilterItem selectedItem = _selectedRecord.DataItem as FilterItem;

                if (selectedItem != null)
                {
                    helpTextField.Content = _host.Client.AotByName(_query.DataConnection.Name, selectedItem.Ds.Name).Fields[selectedItem.FilterField.Name].Attributes["HelpText"];
                    txtField.Text = selectedItem.Criteria;

                    string querySelectedItem = selectedItem.Label;
                    // Mutliple table queries
                    if (!selectedItem.Ds.Name.Equals(_query.PrimaryDataSource.Name))
                    {
                        querySelectedItem = String.Format(STRING_FORMAT_RANGE_FIELD_DESC,
                                        selectedItem.Ds.Label, querySelectedItem);
                    }
                    lblField.Content = querySelectedItem;
                }
                else {
                    AtlasEventLog.Write("Filter is null: ActivateRecord");
                }
            }

            TitleUpdate();
        }

        /// <summary>
        /// Method used when a key is pressed at the txtField
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the key that has been pressed
        /// </param>
        /// 
        private void txtField_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the box to the selected row. Escape restores the text saved when
            // typing moved here from the grid.
            if (e.Key == Key.Return)
            {
                CopyTextRangeToGrid();
                xdgField.Focus();
            }
            if (e.Key == Key.Escape)
            {
                txtField.Text = _lastSavedValue;
                xdgField.Focus();
            }

            if (e.Key == Key.F4)
            {
                HostAppType appType = _host.AddInState.HostAppType;

                // F4 anchoring applies only when the host is Excel. The rotated text is committed
                // to the row immediately.
                if (appType != HostAppType.Excel) { return; }

                RotateExcelRangeFormula(txtField);

                CopyTextRangeToGrid();
            }
        }

        /// <summary>
        /// Method used to copy textbox to the grid
        /// </summary>
        private void CopyTextRangeToGrid()
        {
            // Writes the criteria box into the selected row. Nothing happens before a row has been
            // selected.
            if (_selectedRecord != null)
            {
                var dataItem = _selectedRecord.DataItem as FilterItem;

                if (dataItem != null)
                {
                    dataItem.Criteria = txtField.Text;
                }
                else {
                    AtlasEventLog.Write("Filter is null: CopyTextRangeToGrid");
                }
                TitleUpdate();
            }
        }

        /// <summary>
        /// Method used when the grid cell has been updated
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// 
        /// Information about what has been updated
        private void xdgField_CellUpdated(object sender, Infragistics.Windows.DataPresenter.Events.CellUpdatedEventArgs e)
        {
            // Keeps the criteria box in step with edits made directly in the grid cell.
            if (_selectedRecord != null)
            {
                FilterItem _field = _selectedRecord.DataItem as FilterItem;
                if (_field != null)
                {
                    txtField.Text = _field.Criteria;
                }
                else {
                    AtlasEventLog.Write("Filter is null: xdgField_CellUpdated");

                }
            }
        }

        #endregion Event handlers

        #region Event handlers: contextmenu - filter item commands

        /// <summary>
        /// Method used when Range Lookup is clicked
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about Routed Event Args
        /// </param>
        /// 
        public void RangeLookupEvent(object sender)
        {
            // The menu's DataContext is the row it was opened on. When no row is known, the first
            // record is used.
            DataRecord record = ((MenuItem)sender).DataContext as DataRecord;
            if (record != null)
            {
                ActivateRecord(record);
            }

            if (_selectedRecord == null && xdgField.Records.Count > 0)
            {
                _selectedRecord = xdgField.Records[0] as DataRecord;
            }

            // Perform range lookup from the grid
            if (_selectedRecord != null)
            {
                Cursor = Cursors.Wait;
                var filterItem = _selectedRecord.DataItem as FilterItem;

                if (filterItem != null)
                {
                    // perform range lookup
                    string filterName = _selectedRecord.Cells[0].Value as string;
                    string filterValue = _selectedRecord.Cells[1].Value as string;

                    // A criteria such as "=Region" is resolved through the host control named
                    // after the "=". "*" is used when the host returns null.
                    if (filterValue != null && filterValue.StartsWith("="))
                    {
                        string controlName = filterValue.Substring(1);
                        string controlValue = _host.GetControlValue(controlName);
                        filterValue = (controlValue != null) ? controlValue : "*";
                    }

                    // Reload query
                    UpdateQueryRanges(true, _query);

                    // The query's ranges were just rewritten with empty fields included, so the
                    // lookup sees the criteria currently in the grid.
                    frmRangeLookup rangeLookupFrom = new frmRangeLookup(MAX_LOOKUP_COUNT,
                            filterItem.FilterField,
                            _host, _query, false);

                    rangeLookupFrom.RangeCriteriaApply += new frmRangeLookupApply(ApplyRangeCriteria);
                    rangeLookupFrom.lblFieldName.Content = filterName;
                    rangeLookupFrom.txtFieldName.Text = filterValue;
                    rangeLookupFrom.ShowDialog();
                }
                else {
                    AtlasEventLog.Write("Filter is null: cmdRangeLookup_Click");
                }

                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Method used when DocumentProperties option is chosen
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about Routed Event Args
        /// </param>
        /// 
        public void DocumentPropertiesEvent()
        {
            if (xdgField.ActiveRecord != null && xdgField.ActiveRecord is DataRecord)
            {
                ActivateRecord(xdgField.ActiveRecord as DataRecord);

                // The callback reads ActiveRecord again when the dialog reports its selection.
                var form = frmDocumentProperties.CreateCustomDocumentPropertiesForm(this._host, ApplySelectedDocumentProperties);
                form.ShowDialog();
            }
        }

        private void ApplySelectedDocumentProperties(List<SelectableEntryBase> selectedItems)
        {
            if (xdgField.ActiveRecord != null && xdgField.ActiveRecord is DataRecord)
            {
                ActivateRecord(xdgField.ActiveRecord as DataRecord);
                var docProps = frmDocumentProperties.GetDocumentProperties(selectedItems);
                // An empty result leaves the row's criteria unchanged.
                if (docProps != string.Empty)
                {
                    var field = (FilterItem)((DataRecord)xdgField.ActiveRecord).DataItem;

                    field.Criteria = docProps;
                }
            }
        }

        /// <summary>
        /// Method used to apply range criteria
        /// </summary>
        /// 
        /// <param name="criteria">
        /// The string criteria
        /// </param>
        /// 
        private void ApplyRangeCriteria(string criteria)
        {
            // Line breaks become commas, so "A\r\nB" is stored as "A,B".
            criteria = criteria.Replace(Environment.NewLine, ",");
            FilterItem _field = _selectedRecord.DataItem as FilterItem;
            if (_field != null)
            {
                _field.Criteria = criteria;
            }
            else {
                AtlasEventLog.Write("Filter is null: ApplyRangeCriteria");
            }

            TitleUpdate();
        }

        /// <summary>
        /// Method used when the grid is pressed by a key
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the key that has been pressed
        /// </param>
        /// 
        private void xdgField_KeyDown(object sender, KeyEventArgs e)
        {
            // While the Criteria cell is not being edited, any key except Escape sends input to
            // txtField. Its current text is kept for Escape, then the box is cleared and focused.
            if (!_selectedRecord.Cells[1].IsInEditMode)
            {
                if (e.Key == Key.Escape)
                {
                    TitleUpdate();
                }
                else
                {
                    _lastSavedValue = txtField.Text;
                    txtField.Text = string.Empty;
                    txtField.Focus();
                }
            }
        }

        /// <summary>
        /// Method used when RefEdit is clicked
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about Routed Event Args
        /// </param>
        /// 
        public void RefEditEvent(object sender)
        {
            // The row's first cell, its label, is used as the title of the reference picker.
            string title = _selectedRecord.Cells[0].Value.ToString();
            string formula = ReferenceHelper.PerformReferenceEdit(this._host, txtField.Text, title);

            if (xdgField.ActiveRecord != null && xdgField.ActiveRecord is DataRecord)
            {
                DataRecord record = ((FrameworkElement)sender).DataContext as DataRecord;
                if (record != null)
                {
                    ActivateRecord(record);
                }

                // An empty result keeps the typed text. Either way, the box is committed to the
                // row and refocused.
                if (!formula.Equals(string.Empty))
                {
                    txtField.Text = formula;
                }
                CopyTextRangeToGrid();
                txtField.Focus();
            }
        }

        /// <summary>
        /// Method used when there are new records in View
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the records
        /// </param>
        /// 
        private void xdgField_RecordsInViewChanged(object sender, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs e)
        {
            // Selects and activates the first visible row once per loaded query. The flag is reset
            // in FilterQueryUpdated.
            if (!_firstRecordSelected && xdgField.ViewableRecords.Count > 0)
            {
                _firstRecordSelected = true;
                _selectedRecord = xdgField.ViewableRecords[0] as DataRecord;
                _selectedRecord.IsSelected = true;
                xdgField.ActiveRecord = _selectedRecord;
                xdgField.Focus();
            }
        }

        /// <summary>
        /// Method used when the expander range field is changed (opened/closed)
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about Routed Event Args
        /// </param>
        /// 
        private void expander_Changed(object sender, RoutedEventArgs e)
        {
            // The null check covers the event firing before grdFilterInfo is connected.
            if (grdFilterInfo != null)
            {
                if (expander.IsExpanded)
                {
                    grdFilterInfo.Visibility = Visibility.Visible;
                }
                else
                {
                    grdFilterInfo.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion Event handlers: contextmenu - filter item commands

        #region Expander Top Buttons

        /// <summary>
        /// Method used when New menu is chosen
        /// </summary>
        public void NewFilter()
        {
            // Clears every criteria but keeps the rows.
            foreach (FilterItem _field in _fields)
            {
                _field.Criteria = string.Empty;
                UpdateSavedFiltersList();
            }
            TitleUpdate();
        }

        /// <summary>
        /// Method used when Load menu is chosen
        /// </summary>
        public void LoadFilter()
        {
            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
            // The dialog filter becomes "Atlas 4.0 Filter|*.Atlas_4_Filter".
            openDialog.Filter = STRING_FILTER_DIALOG_EXTENSION + "Atlas_4_Filter";

            if (openDialog.ShowDialog() == true)
            {
                string fileName = openDialog.FileName;
                CurrentFileName = fileName;

                Query tempQuery = AtlasUserControlIO.LoadQuery(fileName);

                // The file name without its extension becomes the filter name shown in
                // txtFileName.
                tempQuery.Attributes[AtlasQueryAttributeName.Name] = System.IO.Path.GetFileNameWithoutExtension(fileName);

                LoadSavedFilter(tempQuery);
                UpdateSavedFiltersList();
                miDelete.IsEnabled = false;
            }
        }

        /// <summary>
        /// Method used when Save menu is chosen
        /// </summary>
        /// 
        /// <param name="isShared">
        /// Set whether the file is saved in a shared environment
        /// </param>
        /// 
        public void SaveFilter(bool isShared)
        {
            SaveFilter(txtFileName.Text, txtDescription.Text, isShared, null);
        }

        /// <summary>
        /// Method used when SaveAs menu is chosen
        /// </summary>
        public void SaveAsFilter()
        {
            var selectedItem = lstFilters.SelectedItem;

            Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
            saveDialog.Filter = STRING_FILTER_DIALOG_EXTENSION + "Atlas_4_Filter";

            if (saveDialog.ShowDialog() == true)
            {
                string fileName = saveDialog.FileName;
                CurrentFileName = fileName;
                // The name is the last path segment up to its first '.'. For example,
                // "C:\f\Q1.v2.Atlas_4_Filter" gives "Q1".
                string[] tempFileName = fileName.Split('\\');
                string name = tempFileName[tempFileName.Length - 1];

                UpdateQueryRanges(true, _query);
                string title = name.Split('.')[0];
                string desc = txtDescription.Text;

                _query.Attributes[AtlasQueryAttributeName.Name] = title;
                _query.Attributes[AtlasQueryAttributeName.Description] = desc;

                SaveFilter(title, desc,
                    false, fileName);

                UpdateSavedFiltersList();
            }
        }

        /// <summary>
        /// Method used when Duplicate menu is chosen
        /// </summary>
        public void DuplicateFilter()
        {
            var savedItem = lstFilters.SelectedItem as CustomSavedFileComboItem;
            if (savedItem != null)
            {
                var kp = savedItem.Data;
                string selectedFileName = kp.Key;

                bool isShared = savedItem.IsShared();
                Query tempQuery = AtlasUserControlIO.LoadQuery(selectedFileName, isShared, _host.DataConnectionSelected);

                if (tempQuery != null)
                {
                    string desc = tempQuery.Attributes[AtlasQueryAttributeName.Description];

                    // Save this file again to create a new one
                    string directoryName = System.IO.Path.GetDirectoryName(selectedFileName);
                    string fileName = System.IO.Path.GetFileNameWithoutExtension(selectedFileName);
                    string extension = System.IO.Path.GetExtension(selectedFileName);

                    // For "Sales.Atlas_4_Filter" the new name is "Sales-copy". It is saved to the
                    // same location, shared or local, as the selected entry, and it keeps that
                    // entry's description.
                    fileName = string.Format("{0}-copy", fileName);
                    string path = System.IO.Path.Combine(directoryName, string.Format("{0}{1}", fileName, extension)); ;

                    string name = System.IO.Path.GetFileNameWithoutExtension(path);

                    tempQuery.Attributes[AtlasQueryAttributeName.Name] = name;
                    tempQuery.Attributes[AtlasQueryAttributeName.Description] = desc;
                    if (!AtlasUserControlIO.SaveQuery(tempQuery, name, "SavedFilters", savedItem.IsShared(), _host.DataConnectionSelected))
                    {
                        MessageBox.Show("Failed to save filter");
                    }
                    UpdateSavedFiltersList();
                }
            }
        }

        /// <summary>
        /// Method used when Delete menu is chosen
        /// </summary>
        public void DeleteFilter()
        {
            if (lstFilters.SelectedItem != null)
            {
                CustomSavedFileComboItem item = lstFilters.SelectedItem as CustomSavedFileComboItem;
                KeyValuePair<string, AtlasUserControlIO.SavedQueryLocation> kp = item.Data;
                string fileName = kp.Key;

                string title = fileName;
                bool isShared = item.IsShared();
                AtlasUserControlIO.DeleteSavedQuery(title, isShared, _host.DataConnectionSelected);
            }
            // The list is refreshed even when nothing was selected.
            UpdateSavedFiltersList();
        }

        /// <summary>
        /// Method used when Rename menu is chosen
        /// </summary>
        public void RenameFilter()
        {
        }

        /// <summary>
        /// Method used when EmailAttachment menu is chosen
        /// </summary>
        public void EmailAttachment()
        {
            System.Diagnostics.Process.Start("mailto:support@contoso.example");
        }

        /// <summary>
        /// Method used when ShowSystemNames menu is chosen
        /// </summary>
        public void ShowSystemNames()
        {
            foreach (FilterItem _field in _fields)
            {
                _field.UpdateLabel(this.IsUsingSystemName);
            }
        }

        #endregion Expander Top Buttons

        #region Expander Bottom Buttons

        /// <summary>
        /// Method used to load saved filter from information of Query
        /// </summary>
        /// 
        /// <param name="query">
        /// Information about the Query
        /// </param>
        /// 
        private void LoadSavedFilter(Query query)
        {
            // The saved query is bound to the current connection. Only a filter saved for the same
            // primary data source is loaded.
            query.DataConnection = _query.DataConnection;

            //Are we not allowed to load for other datasource
            if (query.PrimaryDataSource.Name == _query.PrimaryDataSource.Name)
            {
                txtFileName.Text = query.Attributes[AtlasQueryAttributeName.Name];
                string desc = string.Empty;
                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.Description))
                {
                    desc = query.Attributes[AtlasQueryAttributeName.Description];
                }
                txtDescription.Text = desc;

                //retrieve the table information
                var dataSources = query.DataSources;
                var aots = dataSources.Select(ds => _host.Client.AotByName(query.DataConnection.Name, ds.Name)).ToList();

                // Rows come only from the saved ranges. Default AutoReport fields are not added.
                _fields.Clear();

                var filterFields = new List<FilterItem>();
                this.ExtractFilterFields(query.PrimaryDataSource, filterFields);
                _fields.AddRange(filterFields);

                // PopulateRangeFilters first sets the DataAreaId row from the saved attributes and
                // clears _queryChanged. FilterUpdateQuery then writes the loaded criteria into the
                // live query.
                PopulateRangeFilters(aots, query);
                FilterUpdateQuery(_query);
                TitleUpdate();
            }
            else {
                // Should never get here
                MessageBox.Show(
                    "Cannot load filters for other datasources");
            }

        }

        /// <summary>
        /// Method used to add DataAreaID into the given list
        /// </summary>
        /// 
        /// <param name="fields">
        /// The list that will contain DataAreaID
        /// </param>
        /// 
        /// <param name="query">
        /// Query that will be used to retrieve DataAreaID
        /// </param>
        private void AddDataAreaID(AtlasBindingList<FilterItem> fields, List<Aot> aots, Query query)
        {
            DataSource primaryDataSource = query.PrimaryDataSource;
            // The DataAreaId row is built from the first AOT that has that field, which is not
            // necessarily the primary one. Without such an AOT no row is added or moved.
            Aot primaryAot = aots.FirstOrDefault(aot => aot.Fields.ContainsKey("DataAreaId"));

            if (primaryAot != null)
            {
                FilterItem dataAreaIDField = fields.FirstOrDefault(filterItem => filterItem.FilterField.Name.Equals("DataAreaId"));
                if (dataAreaIDField == null)
                {
                    AxField tempField = primaryAot.Fields["DataAreaId"];
                    string name = tempField.Attributes["Name"];
                    string label = tempField.Attributes["Label"];
                    string type = tempField.Attributes["Type"];

                    Field _temp = new FieldString(null, primaryDataSource, name);
                    _temp.Attributes["Type"] = type;
                    _temp.Attributes["Label"] = label;

                    // A new row is attached to the primary data source and starts with no
                    // criteria.
                    dataAreaIDField = new FilterItem(label, null, primaryDataSource, _temp);
                    dataAreaIDField.UpdateLabel(this.IsUsingSystemName);
                }
                else
                {
                    // An existing DataAreaId row is moved rather than recreated. Either way, the
                    // row is always first in the grid.
                    fields.Remove(dataAreaIDField);
                }

                fields.Insert(0, dataAreaIDField);


                // CompanyName takes precedence over FILTER. When neither attribute exists, the
                // row keeps its current criteria.
                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.CompanyName))
                {
                    dataAreaIDField.Criteria = query.Attributes[AtlasQueryAttributeName.CompanyName];
                }
                else if (query.Attributes.ContainsKey(AtlasQueryAttributeName.FILTER))
                {
                    dataAreaIDField.Criteria = query.Attributes[AtlasQueryAttributeName.FILTER];
                }
            }

        }

        /// <summary>
        /// Method used to save a filter to a file
        /// </summary>
        /// 
        /// <param name="desc">
        /// The description of the filter
        /// </param>
        /// 
        /// <param name="fileName">
        /// The file name of the filter
        /// </param>
        /// 
        /// <param name="isShared">
        /// Set whether the file will be saved in a shared environment
        /// </param>
        /// 
        /// <param name="title">
        /// The title of the filter
        /// </param>
        /// 
        private void SaveFilter(string title, string desc, bool isShared, string fileName)
        {
            // An empty title saves nothing. When fileName is set, the query is written to that
            // path and isShared has no effect. Otherwise it goes to the "SavedFilters" store, the
            // same name LoadRangeFilterFileNames reads.
            if (_query != null && title != string.Empty)
            {
                // We of have ".Atlas_4_Filter" at the end of the filename save it.
                if (title.EndsWith("Atlas_4_Filter"))
                {
                    title = title.Substring(0, title.Length - "Atlas_4_Filter".Length).TrimEnd('.');
                }

                // Passing true keeps fields without criteria in the saved query, so the same rows
                // come back on load.
                UpdateQueryRanges(true, _query);
                _query.Attributes[AtlasQueryAttributeName.Name] = title;
                _query.Attributes[AtlasQueryAttributeName.Description] = desc;

                if (fileName != null && !fileName.Equals(string.Empty))
                {
                    AtlasUserControlIO.SaveFile(fileName, _query);
                }
                else if (!AtlasUserControlIO.SaveQuery(_query, title, "SavedFilters", isShared, _host.DataConnectionSelected))
                {
                    MessageBox.Show("Failed to save filter");
                }
                UpdateSavedFiltersList();
            }
        }

        /// <summary>
        /// The path last opened or saved through a file dialog. It starts null and is emptied after
        /// picking a saved filter from the list.
        /// </summary>
        public string CurrentFileName { get; set; }

        /// <summary>
        /// Method used when Save button is clicked
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the routed event
        /// </param>
        /// 
        private void cmdSave_Clicked(object sender, RoutedEventArgs e)
        {
            // With a saved filter selected, the filter is saved by the name in txtFileName to that
            // entry's location. Otherwise it goes to the last opened or saved file, or to the save
            // dialog when there is none.
            if (lstFilters.SelectedItem != null)
            {
                var item = lstFilters.SelectedItem as CustomSavedFileComboItem;

                SaveFilter(item.IsShared());
            }
            else
            {
                if (CurrentFileName != string.Empty && CurrentFileName != "")
                {
                    this.SaveFilter(txtFileName.Text, txtDescription.Text, false, CurrentFileName);
                }
                else
                {
                    this.SaveAsFilter();
                }
            }
        }

        /// <summary>
        /// Method used when pressing SaveShared option at top menu
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the routed event
        /// </param>
        /// 
        private void ContextMenuSaveShared(object sender, RoutedEventArgs e)
        {
            if (CurrentFileName != string.Empty && CurrentFileName != "")
            {
                this.SaveFilter(txtFileName.Text, txtDescription.Text, true, CurrentFileName);
            }
            else
            {
                this.SaveAsFilter();
            }
        }

        /// <summary>
        /// Method used when pressing SaveLocal option at top menu
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the routed event
        /// </param>
        /// 
        private void ContextMenuSaveLocal(object sender, RoutedEventArgs e)
        {
            if (CurrentFileName != string.Empty && CurrentFileName != "")
            {
                this.SaveFilter(txtFileName.Text, txtDescription.Text, false, CurrentFileName);
            }
            else
            {
                this.SaveAsFilter();
            }

        }

        /// <summary>
        /// Method used to updated the list of saved filters
        /// </summary>
        private void UpdateSavedFiltersList()
        {
            // External data sources have no saved-filter list, so for them the combo box is left
            // as it was.
            if (_query.PrimaryDataSource.DataSourceType != DataSourceType.External)
            {
                bool showShared = true;
                bool showLocal = true;

                _savedFiles = LoadRangeFilterFileNames(_host,_query.PrimaryDataSource.Name);

                lstFilters.Items.Clear();

                foreach (var group in _savedFiles)
                {
                    foreach (var filename in group.Value)
                    {
                        string imageLocation = group.Key ? IMAGE_FILTER_SHARED : IMAGE_FILTER_LOCAL;

                        var item = new CustomSavedFileComboItem(filename, group.Key ? AtlasUserControlIO.SavedQueryLocation.Shared : AtlasUserControlIO.SavedQueryLocation.Local, imageLocation);
                        // Selecting an entry loads that filter immediately.
                        item.Selected += new RoutedEventHandler(this.SavedFilter_Selected);

                        bool isShared = group.Key;
                        if ((showLocal && !isShared) || (showShared && isShared == true))
                            lstFilters.Items.Add(item);
                    }
                }
            }
        }

        private void SavedFilter_Selected(object sender, RoutedEventArgs e)
        {
            var combo = sender as CustomSavedFileComboItem;
            var kp = combo.Data;
            string fileName = kp.Key;
            bool isShared = combo.Data.Value == AtlasUserControlIO.SavedQueryLocation.Shared;

            Query tempQuery = AtlasUserControlIO.LoadQuery(fileName, isShared, _host.DataConnectionSelected);

            if (tempQuery != null)
            {
                tempQuery.Attributes[AtlasQueryAttributeName.Name] = System.IO.Path.GetFileNameWithoutExtension(fileName);
                // Cleared so that a later Save or Save Shared from the context menu opens the save
                // dialog instead of writing to a file opened earlier.
                CurrentFileName = string.Empty;
                LoadSavedFilter(tempQuery);
            }
        }

        /// <summary>
        /// Method used to load range filter files' name
        /// </summary>
        /// 
        /// <param name="dataSourceName">
        /// Information about the choosen Data Source
        /// </param>
        /// 
        public Dictionary<bool, List<string>> LoadRangeFilterFileNames(AtlasUserControlBase host, string dataSourceName)
        {
            var selectedDataConnection = host.DataConnectionSelected;

            // Uses the same "SavedFilters" name as SaveFilter, scoped to the data source and the
            // selected connection.
            return AtlasUserControlIO.GetSavedQueryFileList("SavedFilters", dataSourceName, selectedDataConnection);
        }

        #endregion Expander Bottom Buttons

        #region Resize

        /// <summary>
        /// Method used to resize the field layout
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the layout getting initialized
        /// </param>
        /// 
        private void xdgField_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            // The Label header raises SizeChanged into xdgField_LabelResized, so dragging the
            // label's width resizes Criteria to fill the rest.
            Style labelStyle = new Style(typeof(LabelPresenter));
            EventSetter resizeEvent = new EventSetter(SizeChangedEvent, new SizeChangedEventHandler(xdgField_LabelResized));
            labelStyle.Setters.Add(resizeEvent);
            fieldLabel.Settings.LabelPresenterStyle = labelStyle;

            // Criteria cannot be resized directly because its width follows the label. Both widths
            // start at 0 until the first resize sets them.
            fieldCriteria.Settings.AllowResize = false;
            fieldLabel.Settings.LabelWidth = 0;
            fieldCriteria.Settings.LabelWidth = 0;
        }

        /// <summary>
        /// Field for resizing is checked
        /// </summary>
        private bool isLabelResizing = false;

        /// <summary>
        /// Method used to resize the label
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the LabelPresenter
        /// </param>
        /// 
        private void xdgField_LabelResized(object sender, SizeChangedEventArgs e)
        {
            if (!isLabelResizing)
            {
                // Setting LabelWidth below resizes the label presenter and raises SizeChanged
                // again. This flag stops that nested call from recalculating.
                isLabelResizing = true;

                // The Criteria header takes whatever width the grid leaves after the Label header,
                // less 2. A 300-wide grid with a 120-wide label gives Criteria 178.
                double widthCritearay = xdgField.ActualWidth - e.NewSize.Width - 2;
                double widthLabel = e.NewSize.Width;

                // Test the sizes are all good if not, then set back to start positions.
                if (widthCritearay < 0)
                {
                    // A label dragged wider than the grid is clamped to the grid width minus 2,
                    // and Criteria collapses to 0.
                    widthLabel = xdgField.ActualWidth - 2;
                    widthCritearay = 0;
                    e.Handled = true;
                }
                fieldCriteria.Settings.LabelWidth = widthCritearay;
                fieldLabel.Settings.LabelWidth = widthLabel;
                isLabelResizing = false;
            }
        }

        /// <summary>
        /// Method used when the grid is resized
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the resizing
        /// </param>
        /// 
        private void xdgField_GridResized(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Growth goes wholly to Criteria. A shrink comes off Label while Label stays above 0,
            // otherwise off Criteria. With Label 20, Criteria 150 and a shrink of 30, Criteria
            // becomes 120. If neither can absorb the shrink, both widths stay as they are.
            double diff = e.NewSize.Width - e.PreviousSize.Width;

            if (diff > 0)
            {
                //grow the criteria
                fieldCriteria.Settings.LabelWidth += diff;
            }
            else
            {
                //shrink the label first then the criteria
                if ((fieldLabel.Settings.LabelWidth + diff) > 0)
                {
                    fieldLabel.Settings.LabelWidth += diff;
                }
                else if ((fieldCriteria.Settings.LabelWidth + diff) > 0)
                {
                    fieldCriteria.Settings.LabelWidth += diff;
                }
            }
        }

        #endregion Resize

        #region Static Miscellaneous Methods

        /// <summary>
        ///  Method used to rotate $/value On Excel Range
        /// </summary>
        /// 
        /// <param name="txtformula">
        /// The value/Criteria of the field
        /// </param>
        /// 
        public static void RotateExcelRangeFormula(TextBox txtformula)
        {
            // Cycles the cell reference under the caret through its anchoring forms and writes the
            // result back. For the text "=A1:B2" with the caret at the end, the piece after the
            // last ':' before the caret is "B2", so the text becomes "=A1:$B$2". Text that does
            // not start with "=" is left alone.
            int currentCaretIndex = txtformula.CaretIndex;

            // needed to take a step back to get the formula intially
            int curCaretIndex = currentCaretIndex > 0 ? currentCaretIndex - 1 : currentCaretIndex;

            string formula = txtformula.Text;
            bool isFormula = formula.StartsWith("=");

            // Get text field display index and length
            if (isFormula)
            {
                // Remove the "="
                formula = formula.Substring(1);
                // From here on, indexes refer to the text without its leading "=", so both carets
                // move back one. The clamps below keep them from going negative when the caret sat
                // at the very start.
                currentCaretIndex--;  // start at the large amount so we can search going back.
                curCaretIndex--;  // start the tracking caret one position back. Needed to initially understand formula selction.

                currentCaretIndex = currentCaretIndex < 0 ? 0 : currentCaretIndex;
                curCaretIndex = curCaretIndex < 0 ? 0 : curCaretIndex;

                int lastComma = formula.LastIndexOf(',', curCaretIndex);
                int lastExclaim = formula.LastIndexOf('!', curCaretIndex);
                int lastColon = formula.LastIndexOf(':', curCaretIndex);

                // The delimiters are ',', '!' and ':'. The reference starts one past the nearest
                // delimiter before the caret. When none is found, Max gives -1 and the start
                // becomes 0.
                int start = Max(lastComma, lastExclaim, lastColon);

                // From Last Delimiter plue one
                start++;

                int firstComma = formula.IndexOf(',', currentCaretIndex);
                int firstExclaim = formula.IndexOf('!', currentCaretIndex);
                int firstColon = formula.IndexOf(':', currentCaretIndex);
                // The end is the nearest delimiter at or after the caret. When there is none, Min
                // returns -1 and the reference runs to the end of the text.
                int end = Min(firstComma, firstExclaim, firstColon);
                end = end < 0 ? formula.Length : end;

                string selectText = formula.Substring(start, end - start);
                txtformula.Text = "=" + formula.Remove(start, end - start).Insert(start, GetNextFormattedFormula(selectText));

                // The caret lands at the start of the rewritten reference. The +1 accounts for the
                // "=" put back in front.
                txtformula.CaretIndex = start + 1;
            }
        }

        /// <summary>
        /// Plain maximum. With all delimiters absent it yields -1, which the caller turns into a
        /// start of 0.
        /// </summary>
        private static int Max(params int[] values)
        {
            int largest = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > largest)
                {
                    largest = values[i];
                }
            }

            return largest;
        }

        /// <summary>
        /// Returns the smallest non-negative value, treating negatives as the -1 "not found" result
        /// of IndexOf. Min(-1, 4, 2) is 2. It returns -1 only when every value is negative.
        /// </summary>
        private static int Min(params int[] values)
        {
            int smallest = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                // -1 for nothing found
                if (smallest < 0 || (values[i] >= 0 && values[i] < smallest))
                {
                    smallest = values[i];
                }
            }

            return smallest;
        }

        /// <summary>
        /// Steps a single reference through four states: A1 -&gt; $A$1 -&gt; A$1 -&gt; $A1 -&gt;
        /// A1. Anything that is not one to three word characters followed by digits, with optional
        /// '$' signs, comes back unchanged. That includes a whole range or a sheet name.
        /// </summary>
        private static string GetNextFormattedFormula(string formula)
        {
            string pattern = @"^(\$?)(\w{1,3})(\$?)(\d+)$";

            var match = System.Text.RegularExpressions.Regex.Match(formula, pattern);

            if (match.Success)
            {
                bool xDollar = match.Groups[1].Value == "$";
                bool yDollar = match.Groups[3].Value == "$";

                if (xDollar == true && yDollar == true)
                {
                    return string.Format("{0}${1}", match.Groups[2].Value, match.Groups[4].Value);
                }
                if (xDollar == false && yDollar == true)
                {
                    return string.Format("${0}{1}", match.Groups[2].Value, match.Groups[4].Value);
                }
                if (xDollar == true && yDollar == false)
                {
                    return string.Format("{0}{1}", match.Groups[2].Value, match.Groups[4].Value);
                }
                if (xDollar == false && yDollar == false)
                {
                    return string.Format("${0}${1}", match.Groups[2].Value, match.Groups[4].Value);
                }
            }

            return formula;
        }

        #endregion Static Miscellaneous Methods

        #region Event handlers: contextmenu - field commands

        /// <summary>
        /// Method used when remove field option is chosen
        /// </summary>
        public void RemoveFieldEvent()
        {
            if (xdgField.ActiveRecord != null)
            {
                if (xdgField.ActiveRecord is DataRecord)
                {
                    ActivateRecord(xdgField.ActiveRecord as DataRecord);
                    _selectedRecord.IsSelected = false;
                    var _field = _selectedRecord.DataItem as FilterItem;

                    if (_field != null)
                    {
                        // Removing the item from _fields drops the row from the grid. Its range
                        // leaves the query at the next UpdateQueryRanges, which rebuilds ranges
                        // from _fields.
                        _fields.Remove(_field);
                    }
                    else {
                        AtlasEventLog.Write("Filter is null: Cmd_Remove_Field");
                    }

                    TitleUpdate();
                }
            }
        }

        /// <summary>
        /// Method used when InsertFieldName option is chosen
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about Routed Event Args
        /// </param>
        /// 
        public void InsertFieldNameEvent()
        {
            if (xdgField.ActiveRecord != null)
            {
                if (xdgField.ActiveRecord is DataRecord)
                {
                    FilterItem _field = ((DataRecord)xdgField.ActiveRecord).DataItem as FilterItem;

                    if (_field != null)
                    {
                        // Produces "=" followed by the field's system name. Because it starts with
                        // "=", it is kept as RefersTo when ranges are written.
                        _field.Criteria = string.Format("={0}", _field.FilterField.Name);
                    }
                }
            }
        }

        #endregion Event handlers: field commands

        #region Context Menu - Field Commands

        /// <summary>
        /// Method used when miField is loaded
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about the MenuItem
        /// </param>
        /// 
        private void miField_Loaded(object sender, RoutedEventArgs e)
        {
            // Insert Field is enabled only when there is an active row, whose item becomes the
            // menu item's DataContext.
            if (xdgField.ActiveRecord != null)
            {
                miFieldInsertField.DataContext = ((DataRecord)xdgField.ActiveRecord).DataItem;
                miFieldInsertField.IsEnabled = true;
            }
            else
            {
                miFieldInsertField.IsEnabled = false;
            }

            // Range lookup is hidden for External data sources.
            if (_query.PrimaryDataSource.DataSourceType == DataSourceType.External)
            {
                miFieldRangeLookup.Visibility = Visibility.Collapsed;
            }
            else
            {
                miFieldRangeLookup.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Method used when miRangeLookup is clicked
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about Routed Event Args
        /// </param>
        /// 
        private void FieldContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // The row that was right-clicked becomes active first, since the menu commands act on
            // ActiveRecord.
            DataRecord record = ((ContextMenu)sender).DataContext as DataRecord;
            if (record != null)
            {
                xdgField.ActiveRecord = record;
                ActivateRecord(record);
            }

            foreach (FrameworkElement item in ((ContextMenu)sender).Items)
            {
                // Found by the Name given in the row style's XAML, so that Name must stay in step
                // with this check.
                if (item.Name.Equals("miRangeLookup"))
                {
                    if (_query.PrimaryDataSource.DataSourceType == DataSourceType.External)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    break;
                }
            }
        }

        #endregion Context Menu - Field Commands

        #region Event Handlers

        /// <summary>
        /// Method used when refresh option is clicked
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about Routed Event Args
        /// </param>
        /// 
        private void miRefresh_Click(object sender, RoutedEventArgs e)
        {
            UpdateSavedFiltersList();
        }

        /// <summary>
        /// Method used when miField is clickded
        /// </summary>
        /// 
        /// <param name="sender">
        /// The object that calls this method
        /// </param>
        /// 
        /// <param name="e">
        /// Information about Routed Event Args
        /// </param>
        /// 
        private void miField_Click(object sender, RoutedEventArgs e)
        {

        }

        private void cmdRefEdit_Click(object sender, RoutedEventArgs e)
        {
            RefEditEvent(sender);
        }

        private void cmdRangeLookup_Click(object sender, RoutedEventArgs e)
        {
            RangeLookupEvent(sender);
        }

        private void cmdDocumentProperties_Click(object sender, RoutedEventArgs e)
        {
            DocumentPropertiesEvent();
        }

        private void miInsertFieldNameClicked(object sender, RoutedEventArgs e)
        {
            InsertFieldNameEvent();
        }

        private void miRemoveFilter(object sender, RoutedEventArgs e)
        {
            RemoveFilterEvent();
        }

        private void miRemoveField(object sender, RoutedEventArgs e)
        {
            RemoveFieldEvent();
        }

        private void miAddRemoveFilterClick(object sender, RoutedEventArgs e)
        {
        }

        #endregion Event Handlers
    }
}
