/*
 * Builds a balance calculation from a data source's numeric fields. Each field appears as a
 * checkable tree node under an included or an available branch, and checking a node adds its name,
 * with the operator chosen in lstOperator, to the formula text box txtShowTheSumOf. When a query
 * is loaded through QueryUpdated, the tree is rebuilt from the query, and the formula of any
 * calculated column is put into the text box. txtCalculation_Changed reparses that text into
 * _selectedFields and sets each node's checkbox to match. When the GUI is pushed back through
 * UpdateQuery, the chosen aggregation, the included fields, a single calculated column and the
 * invert flag are written into the query. Menu and button commands call the Event_ methods, which
 * create, open, save locally, shared or to a file, and delete calculations.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Text.RegularExpressions;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.BalanceOutputOption;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlOutputOptionBalance.xaml
    /// </summary>
    public partial class AtlasUserContentControlOutputOptionBalance : AtlasUserContentControlOutputOption, INotifyPropertyChanged
    {
        #region Constants

        // commands
        public const string ADD_FIELD = "Add";
        public const string REMOVE_FIELD = "Remove";
        public const string CLEAR_ALL = "Clear all";
        public const string UNDO = "Undo";
        public const string REDO = "Redo";

        // menu item agg
        public const string AGG_SUM = "Sum";
        public const string AGG_COUNT = "Count";
        public const string AGG_AVERAGE = "Average";

        // regex operator cal
        public const string STRING_REGEXPATTERN_OPERATORS = @"[+\-/*]";

        // error
        public const string STRING_ERROR_NO_SELECTED_FIELDS = "...Must select a field...";

        // images used
        public const string IMAGE_REPORT_DETAIL = "reportdetail";

        // filter extensions
        public const string STRING_FILTER_DIALOG_EXTENSION = "Atlas 4.0 Calculation|*.Atlas_4_Calc";
        #endregion

        /// <summary>
        /// Keys passed to AtlasLabelResource.GetLabels in the static constructor. The resolved
        /// labels are stored in the readonly fields below, so each key must be present in the
        /// returned dictionary.
        /// </summary>
        public static readonly string INCLUDE_FIELDS_ID = "@LBL294";
        public static readonly string AVAILABLE_FIELDS_ID = "@LBL126";
        public static readonly string STR_CALCULATION_ID = "@LBL141";
        public static readonly string STR_INVERT_ID = "@LBL60";
        public static readonly string STR_BALANCE_ID = "@LBL175";
        /// <summary>
        /// Set once by the static constructor. They supply the category headers, the calculation
        /// menu header, the invert checkbox text and the title suffix.
        /// </summary>
        public static readonly string INCLUDE_FIELDS;
        public static readonly string AVAILABLE_FIELDS;
        public static readonly string STR_CALCULATION;
        public static readonly string STR_INVERT;
        public static readonly string STR_BALANCE;

        #region UI Commands
        /// <summary>
        /// The command objects are static, so every instance of this control shares them.
        /// AttachCommandToMenu binds them to this instance's menu items and buttons.
        /// </summary>
        private static readonly CommandModel _commandCalcNew = new BalanceOutputNewCommand(AtlasContentControlMenuString.MENU_NEW);
        private static readonly CommandModel _commandCalcOpen = new BalanceOutputOpenCommand(AtlasContentControlMenuString.MENU_OPEN);
        private static readonly CommandModel _commandCalcSaveLocal = new BalanceOutputSaveLocalCommand(AtlasContentControlMenuString.MENU_SAVE_LOCAL);
        private static readonly CommandModel _commandCalcSaveShared = new BalanceOutputSaveSharedCommand(AtlasContentControlMenuString.MENU_SAVE_SHARED);
        private static readonly CommandModel _commandCalcSaveAs = new BalanceOutputSaveAsCommand(AtlasContentControlMenuString.MENU_EXPORT);
        private static readonly CommandModel _commandCalcDelete = new BalanceOutputDeleteCommand(AtlasContentControlMenuString.MENU_DELETE);
        private static readonly CommandModel _commandCalcRename = new BalanceOutputRenameCommand(AtlasContentControlMenuString.MENU_RENAME);
        private static readonly CommandModel _commandCalcEmail = new BalanceOutputEmailCommand(AtlasContentControlMenuString.MENU_EMAIL);
        private static readonly CommandModel _commandCalcRunDesigner = new BalanceOutputRunDesignerCommand(AtlasContentControlMenuString.MENU_RUN_DESIGNER);
        private static readonly CommandModel _commandCalcProperties = new BalanceOutputPropertiesCommand(AtlasContentControlMenuString.MENU_PROPERTIES);
        private static readonly CommandModel _commandShowSystemNames = new BalanceOutputShowSystemNamesCommand(AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES);
        private static readonly CommandModel _commandSortBySystemName = new BalanceOutputSortBySystemNamesCommand(AtlasContentControlMenuString.MENU_VIEW_SORT_BY_SYSTEM_NAME);

        /// <summary>
        /// Undo, redo and clear are bound to toolbar buttons rather than menu items, and their
        /// Event_ methods act on the formula text box.
        /// </summary>
        private static readonly CommandModel _commandUndo = new BalanceOutputUndoCommand(UNDO);
        private static readonly CommandModel _commandRedo = new BalanceOutputRedoCommand(REDO);
        private static readonly CommandModel _commandClear = new BalanceOutputClearCommand(CLEAR_ALL);

        /// <summary>
        /// Backs the binding made in NodeCreate_Field. The Visibility of each node's italic
        /// system-name TextBlock is bound to this property through the
        /// BooleanToVisibilityConverter, so one PropertyChanged shows or hides all of them. The
        /// equality check keeps the event from firing when the value does not change.
        /// </summary>
        private bool _isShowSystemName;
        public bool IsShowSystemName
        {
            get { return _isShowSystemName; }
            set
            {
                if (_isShowSystemName != value)
                {
                    _isShowSystemName = value;
                    NotifyPropertyChanged("IsShowSystemName");
                }
            }
        }
        /// <summary>
        /// Called from the constructor after InitializeComponent, because the named controls such
        /// as cmdUndo and miNew only exist after that call.
        /// </summary>
        private void AttachCommandToMenu()
        {
            BindCommandToButton(cmdUndo, _commandUndo);
            BindCommandToButton(cmdRedo, _commandRedo);
            BindCommandToButton(cmdReset, _commandClear);

            BindCommandToMenu(miNew, _commandCalcNew, AtlasContentControlMenuString.MENU_NEW);
            BindCommandToMenu(miOpen, _commandCalcOpen, AtlasContentControlMenuString.MENU_OPEN);
            BindCommandToMenu(miSave, _commandCalcSaveLocal, AtlasContentControlMenuString.MENU_SAVE_LOCAL);
            BindCommandToMenu(miSaveShared, _commandCalcSaveShared, AtlasContentControlMenuString.MENU_SAVE_SHARED);
            BindCommandToMenu(miExportCalculation, _commandCalcSaveAs, AtlasContentControlMenuString.MENU_EXPORT);
            BindCommandToMenu(miDelete, _commandCalcDelete, AtlasContentControlMenuString.MENU_DELETE);
            BindCommandToMenu(miRename, _commandCalcRename, AtlasContentControlMenuString.MENU_RENAME);
            BindCommandToMenu(miRename, _commandCalcRename, AtlasContentControlMenuString.MENU_RENAME);
            BindCommandToMenu(miEmail, _commandCalcEmail, AtlasContentControlMenuString.MENU_EMAIL);
            BindCommandToMenu(miRunDesigner, _commandCalcRunDesigner, AtlasContentControlMenuString.MENU_RUN_DESIGNER);
            BindCommandToMenu(miProperties, _commandCalcProperties, AtlasContentControlMenuString.MENU_PROPERTIES);
            BindCommandToMenu(miShowSystemNames, _commandShowSystemNames, AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES);
            BindCommandToMenu(miSortBySystemName, _commandSortBySystemName, AtlasContentControlMenuString.MENU_VIEW_SORT_BY_SYSTEM_NAME);

        }
        #endregion

        #region Others
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for bindings whose DataContext is this control, which includes
        /// every field node's name TextBlock.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Sorting
        /// <summary>
        /// Replaces the sort on both category branches. With the sort-by-system-name item checked,
        /// nodes sort ascending by Field.Name; otherwise they sort by Field.Label. The property
        /// path is resolved against each FieldTreeViewItem. Nothing happens until both branches
        /// have been created.
        /// </summary>
        public void Event_SortBySystemName()
        {
            if (_tviIncludeFields != null && _tviAvailableFields != null)
            {
                _tviIncludeFields.Items.SortDescriptions.Clear();
                _tviAvailableFields.Items.SortDescriptions.Clear();

                string propertyName = miSortBySystemName.IsChecked ? "Field.Name" : "Field.Label";
                _tviIncludeFields.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(propertyName, System.ComponentModel.ListSortDirection.Ascending));
                _tviAvailableFields.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(propertyName, System.ComponentModel.ListSortDirection.Ascending));
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// One converter instance is shared by every field node's visibility binding.
        /// </summary>
        private static System.Windows.Controls.BooleanToVisibilityConverter _boolToVisibilityConverter = new System.Windows.Controls.BooleanToVisibilityConverter();

        /// <summary>
        /// Category nodes are created once in the constructor. Field nodes are moved between them,
        /// and PopulateTreeView only clears their items.
        /// </summary>
        private TreeViewItem _tviIncludeFields;
        private TreeViewItem _tviAvailableFields;

        /// <summary>
        /// The parsed formula as pairs of field name (Key) and the operator that precedes it
        /// (Value), with "+" for the first field. txtCalculation_Changed replaces it on every
        /// reparse, and GenerateFormula turns it back into text.
        /// </summary>
        private List<KeyValuePair<string, string>> _selectedFields = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Every field node built for the current query, in the order ExtractFields returned the
        /// fields. A node stays in this list whichever branch it sits under.
        /// </summary>
        private List<FieldTreeViewItem> _fieldTviList = new List<FieldTreeViewItem>();

        /// <summary>
        /// Set to false by SelectTreeViewItem while it sets a checkbox in code, so that
        /// Field_Selected does not change the formula text in response.
        /// </summary>
        private bool _isCheckEnabled = true;

        /// <summary>
        /// Saved calculation names grouped by a bool key. UpdateSavedCalculationList treats true as
        /// Shared and false as Local.
        /// </summary>
        private Dictionary<bool, List<string>> _savedCalculationFiles = new Dictionary<bool, List<string>>();

        /// <summary>
        /// Height of the expander row just before its last collapse, restored on expand. It is 100
        /// until the first collapse.
        /// </summary>
        private double _lastExpanderHeight = 100;

        public AtlasUserControlBase Host { get { return _host; } }
        
        /// <summary>
        /// The tree's current selection when it is a field node. It is null when nothing or a
        /// category node is selected, and Event_Properties relies on that null.
        /// </summary>
        public FieldTreeViewItem SelectedField
        {
            get
            {
                return trvFields.SelectedItem as FieldTreeViewItem;
            }
        }

        #endregion

        #region Construction Code

        /// <summary>
        /// InitializeComponent has to run before any named control is touched. QueryUpdated loads a
        /// query into the GUI, UpdateQuery writes the GUI back into a query, and ContentRefresh is
        /// raised when the GUI needs updating.
        /// </summary>
        public AtlasUserContentControlOutputOptionBalance(AtlasUserControlBaseDesign host)
        {
            ContentType = AtlasContentControlType.OutputOptionBalance;

            InitializeComponent();

            _host = host;

            // will be raised when new query is loaded
            QueryUpdated += OutputOptionBalanceQueryUpdated;
            // will be raised when user update gui
            UpdateQuery += OutputOptionBalanceUpdateQuery;

            // will be raise whenever we need gui updated
            ContentRefresh += OutputOptionBalanceContentRefresh;

            lstAction.SelectedIndex = lstOperator.SelectedIndex = 0;

            // The two category nodes are reused for every query loaded later.
            _tviIncludeFields = NodeCreate_Category(INCLUDE_FIELDS);
            _tviAvailableFields = NodeCreate_Category(AVAILABLE_FIELDS);

            // new gui must be call
            PopulateAggregationList();

            // hanlde menu commnad
            AttachCommandToMenu();

            // Starts with system names hidden. OutputOptionBalanceQueryUpdated later applies the
            // data source's ShowSystemNames setting when the host provides one.
            miShowSystemNames.IsChecked = false;

            UpdateControlLabels();
        }

        /// <summary>
        /// Resolves all five label IDs in one GetLabels call before any instance is created. A key
        /// missing from the result makes the dictionary indexer throw, and the type then fails to
        /// initialise.
        /// </summary>
        static AtlasUserContentControlOutputOptionBalance()
        {
            Dictionary<string, string> keylabelPair = AtlasLabelResource.GetLabels(new List<string>
            { INCLUDE_FIELDS_ID, AVAILABLE_FIELDS_ID, STR_CALCULATION_ID, STR_INVERT_ID, STR_BALANCE_ID });

            INCLUDE_FIELDS = keylabelPair[INCLUDE_FIELDS_ID];
            AVAILABLE_FIELDS = keylabelPair[AVAILABLE_FIELDS_ID];
            STR_CALCULATION = keylabelPair[STR_CALCULATION_ID];
            STR_INVERT = keylabelPair[STR_INVERT_ID];
            STR_BALANCE = keylabelPair[STR_BALANCE_ID];
        }

        /// <summary>
        /// Applies the resolved labels and menu strings to the controls from the XAML.
        /// </summary>
        private void UpdateControlLabels()
        {
            miView.Header = AtlasContentControlMenuString.MENU_VIEW;
            
            miCalculation.Header = STR_CALCULATION;
            chkInvert.Content = STR_INVERT;
            txtFileName.EmptyText = AtlasContentControlMenuString.FILENAME_DEFAULT_NAME;
        }

        #endregion

        #region UI Gui

        /// <summary>
        /// With no suffix the title is the content type's label alone; otherwise
        /// FORMAT_TITLE_ADDITIONAL_INFO combines the label with the suffix. The visibility handler
        /// passes STR_BALANCE.
        /// </summary>
        private void TitleUpdate(string suffix)
        {
            if (string.IsNullOrEmpty(suffix))
                Title = string.Format(_contentTypeLabel[_contentType]);
            else
                Title = string.Format(FORMAT_TITLE_ADDITIONAL_INFO, _contentTypeLabel[_contentType], suffix);
        }

        /// <summary>
        /// Returns the aggregation of the first output field that has one. It returns None
        /// for a null query, a missing primary data source, or no aggregated field.
        /// </summary>
        public static Aggregation GetQueryAggregation(Query query)
        {
            Aggregation aggregation = Aggregation.None;
            if (query != null && query.PrimaryDataSource != null)
            {
                // Order follows the enumeration of OutputFields.Values, so "first" means the first
                // field the dictionary yields.
                foreach (FieldOutputField f in query.PrimaryDataSource.OutputFields.Values)
                {
                    if (f.Aggregation != Aggregation.None)
                    {
                        aggregation = f.Aggregation;
                        break;
                    }
                }
            }
            return aggregation;
        }

        /// <summary>
        /// Check if there is field included for aggregation then select agg from listbox
        /// </summary>
        /// <param name="query"></param>
        private void SelectAggregationFromList(Query query)
        {
            Aggregation agg = GetQueryAggregation(query);
            // The aggregation is restored only when the formula has at most one field, which
            // matches ShowAvailableAggregation offering every item only in that case. When the
            // query's aggregation is None, the selection is left unchanged.
            if (_selectedFields.Count <= 1 && agg != Aggregation.None)
            { 
                foreach (ComboBoxItem item in lstAction.Items)
                {
                    Aggregation itemAgg = (item as AggregationComboBoxItem).Data;
                    if (itemAgg == agg)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// pupulate aggregation list
        /// </summary>
        private void PopulateAggregationList()
        {
            // Items are added as Sum, Count, Average, so index 0 is Sum. ShowAvailableAggregation
            // keeps only index 0 for formulas with several fields, which leaves Sum as the only
            // choice there.
            IconedAggregationComboBoxItem sum = new IconedAggregationComboBoxItem(Aggregation.Sum);
            IconedAggregationComboBoxItem avg = new IconedAggregationComboBoxItem(Aggregation.Average);
            IconedAggregationComboBoxItem count = new IconedAggregationComboBoxItem(Aggregation.Count);

            lstAction.Items.Add(sum);
            lstAction.Items.Add(count);
            lstAction.Items.Add(avg);
            // default sum
            lstAction.SelectedIndex = 0;
        }

        /// <summary>
        /// Show aggregation if only one field is selected
        /// </summary>
        private void ShowAvailableAggregation()
        {
            // Zero or one parsed field offers every aggregation. With two or more, every item from
            // index 1 on is collapsed and the selection is forced to index 0. For example, "A+B"
            // parses to two pairs, so Count and Average are hidden and Sum is selected.
            if (_selectedFields.Count <= 1)
            {
                for (int i = 0; i < lstAction.Items.Count; i++)
                {
                    (lstAction.Items[i] as ComboBoxItem).Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                for (int i = 1; i < lstAction.Items.Count; i++)
                {
                    (lstAction.Items[i] as ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                }
                lstAction.SelectedIndex = 0;
            }
        }
        #endregion

        #region Handlers

        /// <summary>
        /// OutputOptionBalance Query Updateds
        /// </summary>
        /// <param name="query"></param>
        private void OutputOptionBalanceQueryUpdated(Query query)
        {
            // Resets the cached AOT and adopts the new query. The tree is rebuilt before the
            // formula is loaded, so that the reparse of the new text finds the new nodes in
            // _fieldTviList.
            _aot = null;
            _query = query;

            // set checked menu visibility is necessary 
            if (_host != null && _host.UserSettings != null && _host.UserSettings.DataSource != null)
            {
                // The stored show-system-names preference is applied only when the host, its
                // settings and the data source settings all exist. Otherwise the current state is
                // kept.
                miShowSystemNames.IsChecked = _host.UserSettings.DataSource.ShowSystemNames;
                Event_ShowSystemNames(miShowSystemNames.IsChecked);
            }

            // will be raised when new query is loaded
            PopulateOutputOptionFromQuery();
            // Clears the name box, operator choice and saved-list selection left from the previous
            // query.
            ClearSaveOptions();
            LoadCalculationFromQuery(_query);

            // A query without a formula gets its first field selected. SelectField checks that
            // node's box, and through Field_Selected the name is appended to the formula. With no
            // fields, nothing is selected.
            if (_selectedFields.Count == 0 && _fieldTviList.Count > 0)
            {
                SelectField(_fieldTviList[0]);
            }
            // Moves the checked nodes into the included branch and the rest into the available
            // branch.
            AddSelectedNodesToIncluded();
            UpdateSavedCalculationList();

            // hack
            int undoLimit = txtShowTheSumOf.UndoLimit;
            txtShowTheSumOf.UndoLimit = 0;
            txtShowTheSumOf.UndoLimit = undoLimit;

            // Invert is read only from the output field stored under OutputFieldKey0. When that
            // key is absent, the checkbox keeps its previous state.
            if (query.PrimaryDataSource.OutputFields.ContainsKey(query.PrimaryDataSource.OutputFieldKey0))
            {
                chkInvert.IsChecked = query.PrimaryDataSource.OutputFields[query.PrimaryDataSource.OutputFieldKey0].Invert ? true : false;
            }

            #region Sorting
            // Sorting is applied again because the branch contents were just rebuilt.
            Event_SortBySystemName();
            #endregion
        }

        /// <summary>
        /// Update Query
        /// </summary>
        /// <param name="query"></param>
        public void OutputOptionBalanceUpdateQuery(Query query)
        {
            // get aggregation
            Aggregation agg = (lstAction.SelectedItem as AggregationComboBoxItem).Data;
            
            // select any from selected fields
            // set aggregation for all selected fields, 
            // because only one aggregation is available
            foreach (FieldTreeViewItem fieldTvi in _fieldTviList)
            {
                // The aggregation is written to every node's field, whether or not that field is
                // in the formula.
                FieldOutputField field = fieldTvi.Field;
                field.Aggregation = agg;

                string fieldName = fieldTvi.Field.Name;
                // List.Find on a list of structs returns default(KeyValuePair) when nothing
                // matches, and its Key is null. IsNullOrEmpty therefore reads as "not in the
                // formula".
                KeyValuePair<string, string> selectedField = _selectedFields.Find(pair => pair.Key == fieldName);
                if (!string.IsNullOrEmpty(selectedField.Key))
                {
                    // add selected queried field into query if it is not contained
                    if (!query.PrimaryDataSource.OutputFields.ContainsKey(field.Key))
                    {
                        // A formula field missing from the query is added under its Key. A field
                        // already present only has its aggregation updated, so the existing object
                        // keeps its other settings. Fields no longer in the formula are not
                        // removed here.
                        query.PrimaryDataSource.OutputFields.Add(field.Key, field);
                    }
                    else
                    {
                        query.PrimaryDataSource.OutputFields[field.Key].Aggregation = field.Aggregation;
                    }
                }
            }

            // Builds one calculated column that holds every output field of the query and the
            // formula text, then replaces all existing columns with it. GetCalculationColumn later
            // finds this column by its CalculatedField type.
            Column calcCol = new Column(ColumnType.CalculatedField, string.Empty, 0);
            foreach (FieldOutputField field in query.PrimaryDataSource.OutputFields.Values)
            {
                calcCol.Fields.Add(field);
            }

            calcCol.Calculation = txtShowTheSumOf.Text;
            query.Columns.Clear();
            query.Columns.Add(calcCol);

            // update column according to included fields
            AddSelectedNodesToIncluded();

            // Invert is set on every output field from the checkbox, and a null (indeterminate)
            // checkbox counts as false.
            foreach (var field in query.PrimaryDataSource.OutputFields.Values)
            {
                field.Invert = chkInvert.IsChecked.HasValue && chkInvert.IsChecked.Value.Equals(true) ? true : false;
            }

        }

        private void OutputOptionBalanceContentRefresh()
        {
        }

        #endregion

        #region UI Gui and Query Manipulation

        /// <summary>
        /// Returns the first column whose type is CalculatedField, or null when there is none.
        /// LoadCalculationFromQuery then uses an empty formula.
        /// </summary>
        private static Column GetCalculationColumn(Query query)
        {
            return query.Columns.Find(column => (column as Column).ColumnType == ColumnType.CalculatedField);
        }

        /// <summary>
        /// Bold marks a field as part of the formula. Both Field_Selected and SelectTreeViewItem
        /// keep it in step with the checkbox.
        /// </summary>
        private static void SetBoldTreeViewItem(TreeViewItem tvi, bool highlight)
        {
            AtlasUserControlHelper.ExtractHeaderTextBlock(tvi).FontWeight = (highlight) ? FontWeights.Bold : FontWeights.Normal;
        }

        /// <summary>
        /// On content control becomes visible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AtlasUserContentControlOutputOption_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the control becomes visible: it runs the refresh and sets the title
            // with the balance label.
            if (this.IsVisible)
            {
                OutputOptionBalanceContentRefresh();
                TitleUpdate(STR_BALANCE);
            }
        }

        /// <summary>
        /// Populate output column treeview with list of field output.
        /// </summary>
        /// <param name="fieldList"></param>
        private void PopulateTreeView(List<FieldOutputField> fieldList)
        {
            // Discards all earlier nodes and builds one FieldTreeViewItem per field, all under the
            // available branch at first. AddSelectedNodesToIncluded later moves the checked nodes.
            // The shared size scope lets the SharedSizeGroup names set in NodeCreate_Field line up
            // header columns across nodes.
            _fieldTviList.Clear();
            trvFields.Items.Clear();

            // treeview grid col sharing
            Grid.SetIsSharedSizeScope(trvFields, true);

            _tviIncludeFields.Items.Clear();
            _tviAvailableFields.Items.Clear();

            foreach (FieldOutputField field in fieldList)
            {
                FieldTreeViewItem fieldTvi = NodeCreate_Field(field);
                AtlasUserControlHelper.AddTreeNodeToBranch(_tviAvailableFields.Items, fieldTvi);
                _fieldTviList.Add(fieldTvi);
            }
            // add category to tree
            trvFields.Items.Add(_tviIncludeFields);
            // The category nodes are added after they are filled, with the included branch first.
            trvFields.Items.Add(_tviAvailableFields);

            #region Sorting
            // update field display visibility
            Event_ShowSystemNames(miShowSystemNames.IsChecked);
            #endregion
        }

        /// <summary>
        /// Populate output option from query (load if any OpenOutputOptionColumn found)
        /// by default, query doesn't contain output column, add it if required
        /// </summary>
        private void PopulateOutputOptionFromQuery()
        {
            // The AOT is fetched only when the query's data connection is available. Otherwise
            // _aot stays null and ExtractFields falls back to the query's own output fields.
            _aot = null;
            if (_host.Client.DataConnectionAvailable(_query.DataConnection.Name))
            {
                _aot = _host.Client.AotByName(_query.DataConnection.Name, _query.PrimaryDataSource.Name);
            }

            List<FieldOutputField> fieldList = ExtractFields(_query, _aot);
            PopulateTreeView(fieldList);
        }

        private void AddSelectedNodesToIncluded()
        {
            // Reads every node's checkbox, so it has to run after the boxes reflect the formula.
            // IsChecked.Value assumes a two-state checkbox.
            foreach (FieldTreeViewItem fieldTvi in _fieldTviList)
            {
                if (AtlasUserControlHelper.ExtractHeaderCheckBox(fieldTvi).IsChecked.Value)
                {
                    AtlasUserControlHelper.AddTreeNodeToBranch(_tviIncludeFields.Items, fieldTvi);
                }
                else
                {
                    AtlasUserControlHelper.AddTreeNodeToBranch(_tviAvailableFields.Items, fieldTvi);
                }
            }
        }

        /// <summary>
        /// extract field from AOT and Query
        /// </summary>
        /// <param name="query"></param>
        /// <param name="aot"></param>
        /// <returns></returns>
        private List<FieldOutputField> ExtractFields(IQuery query, Aot aot)
        {
            List<FieldOutputField> fieldList = new List<FieldOutputField>();

            if (aot != null)
            {
                foreach (KeyValuePair<string, AxField> aotfPair in aot.Fields)
                {
                    // Only AOT fields whose Type attribute is Real, Integer or Int64 are offered
                    // for the balance.
                    if (aotfPair.Value.Attributes["Type"].Equals("Real") ||
                        aotfPair.Value.Attributes["Type"].Equals("Integer") ||
                        aotfPair.Value.Attributes["Type"].Equals("Int64"))
                    {
                        FieldOutputField field = new FieldOutputField(
                            aotfPair.Value.Attributes["Name"],
                            Aggregation.None,
                            false, // is invert, (Query.PrimaryDataSource.OutputFields -> Set at QueryXmlSerializer)
                            aotfPair.Value.Attributes["Type"],
                            aotfPair.Value.Attributes["Label"],
                            query.PrimaryDataSource);

                        // TryGetValue leaves validField null on a miss, and the newly built field
                        // is used. On a hit, the query's existing object is reused, keeping its
                        // aggregation and invert settings.
                        FieldOutputField validField;
                        query.PrimaryDataSource.OutputFields.TryGetValue(field.Key, out validField);

                        fieldList.Add(validField != null ? validField : field);
                    }
                }
            }
            else
            {
                //field type labels may not be available
                foreach (FieldOutputField field in query.PrimaryDataSource.OutputFields.Values)
                {
                    // Without an AOT no labels are known, so the system name is used as the label.
                    // This changes the query's field objects in place.
                    field.Label = field.Name;
                    fieldList.Add(field);
                }
            }

            return fieldList;
        }

        /// <summary>
        /// Category nodes start expanded so that their fields are visible at once.
        /// </summary>
        private TreeViewItem NodeCreate_Category(string catName)
        {
            TreeViewItem tvi = AtlasUserControlHelper.TreeViewItem(IMAGE_REPORT_DETAIL, catName);
            tvi.IsExpanded = true;
            return tvi;
        }

        private FieldTreeViewItem NodeCreate_Field(FieldOutputField field)
        {
            // DataContext = this lets the IsShowSystemName binding below resolve against this
            // control. The header grid holds, in order, the checkbox, the type image, the label
            // and the italic "(Name)" text.
            FieldTreeViewItem fieldTvi = new FieldTreeViewItem(field) { DataContext = this };

            CheckBox c = new CheckBox();
            Image img = new Image() { Source = ClientUtility.ImageGet(field.Type), Margin = AtlasUserControlHelper.TreeViewItemImageMargin };
            TextBlock tbLabel = new TextBlock() { Text = field.Label, Margin = AtlasUserControlHelper.TreeViewItemLabelMargin, Padding = AtlasUserControlHelper.TreeViewItemLabelPadding };
            TextBlock tbName = new TextBlock()
            {
                Text = string.Format("({0})", field.Name),
                Margin = AtlasUserControlHelper.TreeViewItemLabelMargin,
                Padding = AtlasUserControlHelper.TreeViewItemLabelPadding,
                FontStyle = FontStyles.Italic
            };

            // binding visiblity
            Binding visibilityBinding = new Binding("IsShowSystemName") { Converter = _boolToVisibilityConverter };
            tbName.SetBinding(TextBlock.VisibilityProperty, visibilityBinding);


            fieldTvi.Header = AtlasUserControlHelper.CreateGridFromElements(new UIElement[] { c, img, tbLabel, tbName });

            // Both Checked and Unchecked go to Field_Selected, which adds or removes the name in
            // the formula. A double-click goes through SelectField.
            c.Checked += Field_Selected;
            c.Unchecked += Field_Selected;
            fieldTvi.MouseDoubleClick += Field_DoubleClicked;

            // Each header column gets the group Column0, Column1 and so on. Inside the shared size
            // scope on trvFields, the same column then has the same width in every node, so all
            // the labels line up.
            int idx = 0;
            foreach (ColumnDefinition cd in (fieldTvi.Header as Grid).ColumnDefinitions)
            {
                cd.SharedSizeGroup = string.Format("Column{0}", idx);
                idx++;
            }

            return fieldTvi;
        }

        /// <summary>
        /// TreeViewItem.Selected
        /// </summary>
        /// <param name="tvi"></param>
        private void SelectTreeViewItem(FieldTreeViewItem tvi, bool selected)
        {
            // Setting IsChecked raises Checked or Unchecked synchronously. While _isCheckEnabled
            // is false, Field_Selected skips the formula edit, which would otherwise rewrite the
            // text during its own reparse.
            _isCheckEnabled = false;
            CheckBox cb = AtlasUserControlHelper.ExtractHeaderCheckBox(tvi);
            cb.IsChecked = selected;
            SetBoldTreeViewItem(tvi, cb.IsChecked.Value);
            _isCheckEnabled = true;
        }

        /// <summary>
        /// Check or Uncheck Column Field
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Field_Selected(object sender, RoutedEventArgs e)
        {
            // Only user clicks edit the formula. ShowAvailableAggregation runs even when the edit
            // is suppressed, so each checkbox set in code also refreshes the aggregation list.
            if (_isCheckEnabled && sender is CheckBox)
            {
                CheckBox cb = sender as CheckBox;
                TreeViewItem parent = AtlasUserControlHelper.ExtractTreeViewItem(cb);
                if (parent is FieldTreeViewItem)
                {
                    if (cb.IsChecked.Value)
                    {
                        // Checking appends the name, and unchecking rebuilds the whole formula
                        // without that name.
                        AddSelectedField(((parent as FieldTreeViewItem).Field).Name);
                    }
                    else
                    {
                        RemoveSelectedField(((parent as FieldTreeViewItem).Field).Name);
                    }
                    SetBoldTreeViewItem(parent, cb.IsChecked.Value);
                }
            }
            ShowAvailableAggregation();
        }

        private void Field_DoubleClicked(object sender, RoutedEventArgs e)
        {
            SelectField(sender as TreeViewItem);
        }

        public void AddSelectedField(string fieldName)
        {
            // Puts the operator selected in lstOperator before the name unless no field has been
            // parsed yet. For example, with "A" in the text and "-" selected, adding B gives
            // "A-B". The count comes from the last parse of the text.
            string optr = _selectedFields.Count > 0 ? (string)(lstOperator.SelectedItem as ComboBoxItem).Content : string.Empty;
            txtShowTheSumOf.Text += optr + fieldName;
        }

        public void RemoveSelectedField(string fieldName)
        {
            // Drops every pair with the name, repeats included, then rebuilds the text from the
            // pairs left. From (A,+),(B,-),(C,*), removing B gives "A*C". Removing A from
            // (A,+),(B,-) gives "B", because the first remaining field is written without its
            // operator.
            List<KeyValuePair<string, string>> removed = _selectedFields.FindAll(pair => pair.Key == fieldName);
            foreach (KeyValuePair<string, string> pair in removed)
            {
                _selectedFields.Remove(pair);
            }
            string calc = GenerateFormula(_selectedFields);
            
            txtShowTheSumOf.Text = calc;
        }

        /// <summary>
        /// Toggle check/uncheck for a tvi
        /// </summary>
        /// <param name="tvi"></param>
        private void SelectField(TreeViewItem tvi)
        {
            // On a node that is already checked, the field is appended again, so a double-click
            // can repeat it (for example "A+A"). On an unchecked node, checking the box raises
            // Field_Selected, which appends the name once.
            if (tvi is FieldTreeViewItem)
            {
                CheckBox cb = AtlasUserControlHelper.ExtractHeaderCheckBox(tvi);
                if (cb.IsChecked.Value)
                {
                    // Add selected field
                    AddSelectedField((tvi as FieldTreeViewItem).Field.Name);
                }
                else
                {
                    // Its not already checked, just check it then event will handle the rest
                    cb.IsChecked = true;
                }
            }
        }

        #region Calculation Generation
        /// <summary>
        /// Reverses CalculationFromText. The first pair contributes only its field name, and each
        /// later pair contributes its operator followed by its name. An empty list gives an empty
        /// string.
        /// </summary>
        private string GenerateFormula(List<KeyValuePair<string, string>> selectedFields)
        {
            string calculation = string.Empty;
            if (selectedFields.Count > 0)
            {
                KeyValuePair<string, string> firstPair = selectedFields[0];

                calculation = firstPair.Key;
                for (int i = 1; i < selectedFields.Count; i++)
                {
                    calculation += selectedFields[i].Value + selectedFields[i].Key;
                }
            }

            return calculation;
        }

        private void LoadCalculationFromQuery(Query query)
        {
            // A missing calculated column leaves the formula empty.
            Column column = GetCalculationColumn(query);
            string calc = string.Empty;
            if (column != null)
            {
                calc = column.Calculation;
            }

            // Clearing the text first means the next assignment changes the text unless the
            // formula itself is empty. The aggregation is restored after the text so that the
            // field count it checks belongs to the new formula.
            txtShowTheSumOf.Text = string.Empty;
            txtShowTheSumOf.Text = calc;
            SelectAggregationFromList(query);
        }

        private List<KeyValuePair<string, string>> CalculationFromText(string text)
        {
            // Strips all spaces, splits the text on + - * / to get the names, and pairs the i-th
            // name with the i-th operator, where a "+" is inserted at the front for the first
            // name. "A + B*C" becomes "A+B*C", with names A, B, C and operators +, +, *, which
            // gives (A,+),(B,+),(C,*).
            string line = text;
            line = line.Replace(" ", string.Empty);

            // Any of + - * / splits the formula into field names.
            Regex regExOperator = new Regex(STRING_REGEXPATTERN_OPERATORS);
            List<string> fieldList = new List<string>(regExOperator.Split(line));

            List<KeyValuePair<string, string>> optrFieldPairList = new List<KeyValuePair<string, string>>();

            // Split always returns one more piece than there are operator matches, and the
            // operator list also has one more entry than the matches, so the indexes line up. A
            // leading, trailing or doubled operator produces an empty name that matches no field.
            if (!string.IsNullOrEmpty(line))
            {
                // a list of operator with index
                List<KeyValuePair<int, string>> optrIndexPairList = new List<KeyValuePair<int, string>>();
                optrIndexPairList.Add(new KeyValuePair<int, string>(0, "+"));

                MatchCollection matches = regExOperator.Matches(line);
                foreach (Match m in matches)
                {
                    optrIndexPairList.Add(new KeyValuePair<int, string>(m.Index, m.Value));
                }

                for (int i = 0; i < fieldList.Count; i++)
                {
                    optrFieldPairList.Add(new KeyValuePair<string, string>(fieldList[i], optrIndexPairList[i].Value));
                }
            }
            return optrFieldPairList;
        }

        #endregion
        #endregion


        /// <summary>
        /// allow user to key is text into textbox is 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCalculation_Changed(object sender, RoutedEventArgs e)
        {
            // Reparses the whole text, replaces _selectedFields, and sets each node's checkbox and
            // bold state according to whether its Name appears in the formula. SelectTreeViewItem
            // suppresses Field_Selected, so this does not write back into the text. Only
            // checkboxes change here; nodes move between branches when AddSelectedNodesToIncluded
            // runs.
            string calcText = txtShowTheSumOf.Text;
            _selectedFields.Clear();
            _selectedFields = CalculationFromText(calcText);

            foreach (FieldTreeViewItem tvi in _fieldTviList)
            {
                bool exist = _selectedFields.FindAll(pair => pair.Key == tvi.Field.Name).Count > 0;
                if (exist)
                    SelectTreeViewItem(tvi, true);
                else
                    SelectTreeViewItem(tvi, false);
            }

            // The error label shows only when the parsed list is empty, which means the text is
            // empty or only spaces.
            lblErrorMessage.Content = _selectedFields.Count > 0 ? string.Empty : STRING_ERROR_NO_SELECTED_FIELDS;
        }

        #region Files and Savings

        #region Events Handling
        // these methods are called to perform commands
        public string CurrentFileName { get; set; }


        /// <summary>
        /// Removing all columns makes LoadCalculationFromQuery find no calculated column, so the
        /// formula becomes empty. The query's output fields are left as they are.
        /// </summary>
        public void Event_New()
        {
            CurrentFileName = string.Empty;

            // remove all field in query
            _query.Columns.Clear();

            LoadCalculationFromQuery(_query);

            ClearSaveOptions();
        }

        public void Event_Open()
        {
            // Reads a query from the chosen file. LoadSavedCalculation applies it only when its
            // primary data source name matches the current one. The saved-list selection is
            // cleared because the source is a file.
            Microsoft.Win32.OpenFileDialog o = new Microsoft.Win32.OpenFileDialog();
            o.Filter = STRING_FILTER_DIALOG_EXTENSION;
            if (o.ShowDialog() == true)
            {
                string fullFilename = o.FileName;
                CurrentFileName = fullFilename;

                Query q = AtlasUserControlIO.LoadQuery(fullFilename);
                LoadSavedCalculation(q);
                lstSavedFiles.SelectedIndex = -1;
            }
        }

        // user saves as current file
        public void Event_Save()
        {
            // A null file name sends SaveCalculation to the local saved-query store under the name
            // typed in txtFileName.
            string desc = string.Empty;
            SaveCalculation(txtFileName.Text, desc, null, false);
        }

        public void Event_SaveShared()
        {
            // Same as Event_Save, but the query goes to the shared store.
            string desc = string.Empty;
            SaveCalculation(txtFileName.Text, desc, null, true);
        }

        // user must supply full file path e.g: c:\test.Atlas4_Calc
        public void Event_SaveAs()
        {
            // The chosen path is handed to Event_SaveFile, which takes the calculation name from
            // it.
            Microsoft.Win32.SaveFileDialog s = new Microsoft.Win32.SaveFileDialog();
            s.Filter = STRING_FILTER_DIALOG_EXTENSION;
            if (s.ShowDialog() == true)
            {
                string fullFilename = s.FileName;
                Event_SaveFile(fullFilename);
            }
        }

        public void Event_Delete()
        {
            // A selected saved entry is deleted from its local or shared store; otherwise the file
            // at CurrentFileName is deleted. Afterwards the saved list is reloaded and Event_New
            // empties the formula.
            if (lstSavedFiles.SelectedItem != null)
            {
                CustomSavedFileComboItem combo = lstSavedFiles.SelectedItem as CustomSavedFileComboItem;
                Event_DeleteLocalShared(combo);
            }
            else
            {
                Event_DeleteFile(CurrentFileName);
            }

            UpdateSavedCalculationList();
            Event_New();
        }

        public void Event_Rename()
        {

        }

        public void Event_Email()
        {

        }

        public void Event_RunDesigner()
        {

        }

        public void Event_Properties()
        {
            // Opens the format dialog for the selected field along with the fields of the other
            // nodes. The list is filtered on a checkbox being found in the header, not on it being
            // checked.
            if (SelectedField != null)
            {
                FieldOutputField currentField = SelectedField.Field;

                List<FieldOutputField> fields = new List<FieldOutputField>();
                foreach (FieldTreeViewItem fieldTvi in _fieldTviList)
                {
                    if (fieldTvi != null)
                    {
                        CheckBox cb = AtlasUserControlHelper.ExtractHeaderCheckBox(fieldTvi);
                        if (cb != null)
                        {
                            fields.Add(fieldTvi.Field);
                        }
                    }
                }

                FieldFormatProperties f = new FieldFormatProperties(_host, currentField, fields);
                f.ShowDialog();
            }
        }

        public void Event_ShowSystemNames()
        {
            // Pushes the menu item's state into IsShowSystemName.
            Event_ShowSystemNames(miShowSystemNames.IsChecked);
        }

        public void Event_ShowSystemNames(bool showSystemName)
        {
            // Setting the property raises PropertyChanged, which updates every node's name
            // binding.
            IsShowSystemName = showSystemName;
        }
        #endregion


        public void Event_SaveFile(string fullFilename)
        {
            // The name is the last "\\" segment up to its first ".". For example,
            // "C:\\calcs\\Q1.sales.Atlas_4_Calc" gives "Q1". The query is updated from the GUI and
            // its Name attribute set before SaveCalculation writes the file.
            string[] arrFilename = fullFilename.Split('\\');
            string fileNameWithExtension = arrFilename[arrFilename.Length - 1];

            OutputOptionBalanceUpdateQuery(_query);
            string filenameWithoutExtension = fileNameWithExtension.Split('.')[0];

            string desc = string.Empty;
            _query.Attributes[AtlasQueryAttributeName.Name] = filenameWithoutExtension;
            SaveCalculation(filenameWithoutExtension, desc, fullFilename, false);
            CurrentFileName = fullFilename;

            UpdateSavedCalculationList();
        }

        public void Event_DeleteLocalShared(CustomSavedFileComboItem combo)
        {
            // The item's Data holds the saved name and its location. Shared maps to true for
            // DeleteSavedQuery on the selected data connection.
            KeyValuePair<string, AtlasUserControlIO.SavedQueryLocation> pair = combo.Data;
            string name = pair.Key;
            bool shared = combo.Data.Value == AtlasUserControlIO.SavedQueryLocation.Shared ? true : false;

            string title = name;
            AtlasUserControlIO.DeleteSavedQuery(title, shared, _host.DataConnectionSelected);
        }

        public void Event_DeleteFile(string filename)
        {
            // An empty CurrentFileName means no file is open, so nothing is deleted.
            if (filename != string.Empty)
            {
                AtlasUserControlIO.DeleteFile(filename);
            }
        }

        public void Event_Undo()
        {
            // Uses the text box's own undo stack, which each query load empties.
            txtShowTheSumOf.Undo();
        }

        public void Event_Redo()
        {
            txtShowTheSumOf.Redo();
        }

        public void Event_Clear()
        {
            // Empties the formula text; once reparsed, no field is selected.
            txtShowTheSumOf.Clear();
        }
        #endregion

        private void ClearSaveOptions()
        {
            // Resets the name box, the operator to its first item and the saved-list selection.
            txtFileName.Text = string.Empty;
            lstOperator.SelectedIndex = 0;
            lstSavedFiles.SelectedIndex = -1;
        }
        #region Saving and Files

        /// <summary>
        /// procedure of saving a calculation
        /// </summary>
        /// <param name="title"></param>
        /// <param name="desc"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private void SaveCalculation(string title, string desc, string fileName, bool shared)
        {
            // Shows a message and saves nothing when there is no query or the title is empty. The
            // query is refreshed from the GUI before its Name and Description attributes are set,
            // so the saved query carries the current formula.
            if (_query != null && title != string.Empty)
            {
                if (title.EndsWith("Atlas_4_Filter"))
                {
                    title = title.Substring(0, title.Length - "Atlas_4_Calc".Length + 1);
                }

                OutputOptionBalanceUpdateQuery(_query);
                _query.Attributes[AtlasQueryAttributeName.Name] = title;
                _query.Attributes[AtlasQueryAttributeName.Description] = desc;

                // A non-empty fileName writes the query to that file. Otherwise it goes to the
                // "SavedCalcBalance" store, local or shared, on the selected data connection, and
                // a failed save is reported in a message box.
                if (fileName != null && !fileName.Equals(string.Empty))
                {
                    AtlasUserControlIO.SaveFile(fileName, _query);
                }
                else
                {
                    if (!AtlasUserControlIO.SaveQuery(_query, title, "SavedCalcBalance", shared, _host.DataConnectionSelected))
                        MessageBox.Show("Failed to save calculation");
                }

                // The list is reloaded, and the entry matching the title and location is selected.
                // Selecting it raises its Selected event, which reloads the calculation through
                // SavedCalculation_Selected.
                UpdateSavedCalculationList();

                // select new saved file
                CustomSavedFileComboItem comboItem =
                    FindSavedFile_ByName(title, shared, lstSavedFiles);
                if (comboItem != null)
                {
                    comboItem.IsSelected = true;
                }
            }
            else
            {
                MessageBox.Show("Title not specified");
            }
        }

        private CustomSavedFileComboItem FindSavedFile_ByName(string name, bool shared, ComboBox list)
        {
            // Matches on name and location through the item's Equals overload, and returns null
            // when no item matches.
            AtlasUserControlIO.SavedQueryLocation location = shared == true ? AtlasUserControlIO.SavedQueryLocation.Shared : AtlasUserControlIO.SavedQueryLocation.Local;
            foreach (CustomSavedFileComboItem item in list.Items)
            {
                if (item.Equals(name, location)) return item;
            }
            return null;
        }

        /// <summary>
        /// delete combobox item list and test
        /// </summary>
        private void UpdateSavedCalculationList()
        {
            // A temporary data source skips the reload and keeps the current items. Otherwise each
            // saved name gets a combo item tagged Local or Shared from the dictionary key, with
            // SavedCalculation_Selected attached so that choosing the item loads it.
            if (_query.PrimaryDataSource.DataSourceType != DataSourceType.Temporary)
            {
                _savedCalculationFiles = LoadCalculationFileNames(_host, _query.PrimaryDataSource.Name);
                lstSavedFiles.Items.Clear();

                foreach (KeyValuePair<bool, List<string>> pair in _savedCalculationFiles)
                {
                    foreach (string fileName in pair.Value)
                    {
                        CustomSavedFileComboItem comboBoxItem = new CustomSavedFileComboItem(fileName, pair.Key ? AtlasUserControlIO.SavedQueryLocation.Shared : AtlasUserControlIO.SavedQueryLocation.Local);
                        comboBoxItem.Selected += SavedCalculation_Selected;
                        lstSavedFiles.Items.Add(comboBoxItem);
                    }
                }
            }
        }

        /// <summary>
        /// Load the selected saved calculation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SavedCalculation_Selected(object sender, RoutedEventArgs e)
        {
            // CurrentFileName is cleared after a successful load, so cmdSave_Clicked later saves
            // through the store instead of Save As. A load that returns null changes nothing.
            CustomSavedFileComboItem comboBoxItem = sender as CustomSavedFileComboItem;

            KeyValuePair<string, AtlasUserControlIO.SavedQueryLocation> pair = comboBoxItem.Data;
            string filename = pair.Key;
            bool shared = comboBoxItem.Data.Value == AtlasUserControlIO.SavedQueryLocation.Shared ? true : false;
            Query q = AtlasUserControlIO.LoadQuery(filename, shared, _host.DataConnectionSelected);
            if (q != null)
            {
                CurrentFileName = string.Empty;
                LoadSavedCalculation(q);
            }
        }

        private void LoadSavedCalculation(Query query)
        {
            // Only a query on the same primary data source name is accepted. The formula,
            // aggregation and name are taken from it, while _query stays the current query, so the
            // loaded query's invert and field settings are not applied.
            if (query.PrimaryDataSource.Name == _query.PrimaryDataSource.Name)
            {
                txtFileName.Text = query.Attributes[AtlasQueryAttributeName.Name];
                string desc = string.Empty;
                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.Description))
                    desc = query.Attributes[AtlasQueryAttributeName.Description];

                LoadCalculationFromQuery(query);
            }
            else
            {
                MessageBox.Show("Cannot load filters for other datasources");
            }

        }


        /// <summary>
        /// loadCalculationFileNames_By_DataSource
        /// </summary>
        /// <param name="host"></param>
        /// <param name="dsName"></param>
        /// <returns></returns>
        public Dictionary<bool, List<string>> LoadCalculationFileNames(AtlasUserControlBase host, string dsName)
        {
            // Lists the calculations saved under "SavedCalcBalance" for the named data source on
            // the selected data connection.
            return AtlasUserControlIO.GetSavedQueryFileList("SavedCalcBalance", dsName, _host.DataConnectionSelected);
        }

        #region Handling Gui Event

        #region Common Gui

        private void SaveOptionExpander_Changed(object sender, RoutedEventArgs e)
        {
            // The null check skips the handler while grdFilterInfo does not yet exist.
            if (grdFilterInfo != null)
            {
                if (expander.IsExpanded)
                    grdFilterInfo.Visibility = Visibility.Visible;
                else
                    grdFilterInfo.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        private void cmdSave_Clicked(object sender, RoutedEventArgs e)
        {
            // A selected saved entry is overwritten in its own store. Without a selection, a
            // calculation tied to a file goes through Save As, and a new one is saved locally
            // under the typed name.
            if (lstSavedFiles.SelectedItem != null)
            {
                CustomSavedFileComboItem combo = lstSavedFiles.SelectedItem as CustomSavedFileComboItem;
                if (combo.IsShared())
                    Event_SaveShared();
                else
                    Event_Save();
            }
            else
            {
                if (string.IsNullOrEmpty(CurrentFileName))
                    Event_Save();
                else
                    Event_SaveAs();
            }
        }

        // context menu of above button is shared
        private void ContextMenuSaveShared(object sender, RoutedEventArgs e)
        {
            // The shared save goes to the store only when no file is open; otherwise it goes
            // through Save As.
            if (string.IsNullOrEmpty(CurrentFileName))
                Event_SaveShared();
            else
                Event_SaveAs();
        }

        // context menu of above button is private
        private void ContextMenuSaveLocal(object sender, RoutedEventArgs e)
        {
            // The local save goes to the store only when no file is open; otherwise it goes
            // through Save As.
            if (string.IsNullOrEmpty(CurrentFileName))
                Event_Save();
            else
                Event_SaveAs();
        }
        #endregion

        /// <summary>
        /// balance expander: expand/collapse calculation expander
        /// no event is bubbled, handle here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void balanceExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // On collapse, the row height is stored and the row shrinks to fit the header. On
            // expand, the stored height comes back with a minimum of 120. Height.Value is stored
            // as pixels, so an Auto row would store 1.
            if (!balanceExpander.IsExpanded)
            {
                _lastExpanderHeight = grdRowExpander.Height.Value;
                grdRowExpander.Height = GridLength.Auto;
                grdRowExpander.MinHeight = 0;
            }
            else
            {
                grdRowExpander.Height = new GridLength(_lastExpanderHeight);
                grdRowExpander.MinHeight = 120;
            }
        }
        #endregion
    }
}
