/*
 * Keeps a report layout tree and a Query in step. The tree holds a title node, report column
 * leaves, group header nodes, one subtotal node per group and a report total node, with the totals
 * gathered under a Totals node once two or more groups exist. A query arriving through
 * QueryUpdated is pruned and stored, and the tree is rebuilt from it the next time the control
 * becomes visible. UpdateQuery walks the tree back into the query's columns, query type and
 * attributes. Menus and toolbar buttons run shared static command models targeted at this control,
 * while public methods such as GroupBy, MoveField and AddRemoveField edit the tree in place. Total
 * rows are matched to report columns by position, so every insert, remove or move on the report
 * columns is repeated at the same index on the report total and each group total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommonClient;
using Type = CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlReportColumnSelection.xaml
    /// </summary>
    public partial class AtlasUserContentControlReportColumnSelection : AtlasUserContentControlBase 
    {
        
        //===============================================================================================================START OF CONSTANT
        #region Constants

        public const string BLANK_IMAGE = @"Aggregation_None";
        /// <summary>
        /// Image keys handed to ClientUtility and to ReportTreeViewItem by name; the node and menu
        /// code looks images up by these strings, so a renamed key must match an existing image
        /// resource.
        /// </summary>
        public const string CACHE_IMAGE = @"Cache";
        public const string SUM_IMAGE = @"Sum";
        public const string COUNT_IMAGE = @"Count";
        public const string TEXT_IMAGE = @"Text";
        /// <summary>
        /// Shared by the toolbar up/down buttons and the move entries of both the group menu and
        /// the column menu, so all three show the same arrows.
        /// </summary>
        public const string MOVE_FIELD_UP_ICON = "Up";
        public const string MOVE_FIELD_DOWN_ICON = "Down";
        public const string CHART_REPORT_ICON = "Chart";

        #region Node Names

        /// <summary>
        /// Captions shown on tree nodes. REPORT_DETAIL_HEADER is a format string whose {0} is the
        /// primary data source label, so a source labelled Customers gives a node reading "Report
        /// Columns (Customers)".
        /// </summary>
        public const string REPORT = @"Report";
        public const string FIELD = @"Field";
        public const string GROUP = @"Group";
        public const string NEW_GROUP = @"Create New Group...";
        public const string REPORT_DETAIL_HEADER = @"Report Columns ({0})";
        public const string REPORT_TOTAL_HEADER = @"Report Total";
        public const string REPORT_SUB_TOTAL_HEADER = @"Sub Total";
        public const string TOTALS = @"Totals";
        /// <summary>
        /// Written into the ReportHeader attribute of the first default column, which makes
        /// GenerateTotalNode turn that column's report-total cell into a hidden Text node rather
        /// than a blank one.
        /// </summary>
        public const string TOTAL_ROW_TEXT = @"Total";
        /// <summary>
        /// Used both as the caption and as the image key of Sum total nodes, and as the label of
        /// the aggregation command further down.
        /// </summary>
        public const string SUM_HEADER = @"Sum";
        public const string COUNT_HEADER = @"Count";
        public const string TEXT_HEADER = @"Text";
        public const string BLANK_HEADER = @"None";

        #endregion


        #region Context Menu Items

        /// <summary>
        /// Context menu captions. Several also serve as the labels of the command models below, and
        /// the move captions with spaces removed become menu item names, for example "MoveFieldUp".
        /// </summary>
        public const string REMOVE_SORTING = @"Remove Sorting";
        public const string MOVE_FIELD_UP = @"Move Field Up";
        public const string MOVE_FIELD_DOWN = @"Move Field Down";
        public const string MOVE_GROUP_UP = @"Move Group Up";
        public const string MOVE_GROUP_DOWN = @"Move Group Down";
        public const string ADD_REMOVE_FIELD = @"Add/Remove Fields";
        public const string ADD_MANAGED_COLUMN = @"Add Managed Column";
        public const string GROUP_BY = @"Group By";
        public const string COPY_TO_NEW_GROUP = @"Copy to new group";
        public const string GROUP_HEADER = @"Group Header";
        public const string MODIFY_REPORT_TOTAL = @"Modify Report Total";
        public const string PROPERTIES = @"Properties";
        public const string MOVE_FIELDS_TO_REPORT_DETAIL = @"Move Fields To Report Columns";
        public const string DELETE_GROUP_HEADER = @"Delete Group Header";
        /// <summary>
        /// Used as the image key of managed nodes, as the default label of a new managed column and
        /// as the undo text when a managed label is erased.
        /// </summary>
        public const string MANAGED_COLUMN = @"ManagedColumn";
        public const string REMOVE_MANAGED_COLUMN = @"Remove Managed Column";
        public const string SHOW_SYSTEM_NAMES = @"Show system names";
        public const string RESTORE = @"Restore";

        #endregion

        #endregion
        //===============================================================================================================Commands
        #region Commands

        //ContextMenu Commands
        private static readonly CommandModel _removeSortingCmd = new ReportOutputRemoveSortingCommand(REMOVE_SORTING);
        /// <summary>
        /// The command models are static, so every instance of the control shares the same objects;
        /// each instance still registers its own bindings through CreateCommandBinding.SetCommand
        /// with itself as the target when it is built.
        /// </summary>
        private static readonly CommandModel _ascendingCmd = new ReportOutputAscendingCommand(SortOrder.Ascending.ToString());
        private static readonly CommandModel _descendingCmd = new ReportOutputDescendingCommand(SortOrder.Descending.ToString());
        /// <summary>
        /// A single aggregation command serves the Sum, Count and None menu items; the chosen
        /// Aggregation travels in the CommandParameter set in AttachCommandToMenu, not in the
        /// command itself.
        /// </summary>
        private static readonly CommandModel _changeAggregationCmd = new ReportOutputAggregateFieldCommand(SUM_HEADER);
        private static readonly CommandModel _groupByCmd = new ReportOutputGroupByCommand(GROUP_BY);
        private static readonly CommandModel _copyToGroup = new ReportOutputCopyToGroupCommand(COPY_TO_NEW_GROUP);
        private static readonly CommandModel _addColumnBasisCmd = new ReportOutputAddColumnBasisCommand("Add Column Basis");
        private static readonly CommandModel _addRemoveField = new ReportOutputAddRemoveFieldCommand(ADD_REMOVE_FIELD);
        /// <summary>
        /// This properties command is bound to the toolbar button, while the column menu uses
        /// _columnPropertiesCmd below; both carry the same caption.
        /// </summary>
        private static readonly CommandModel _menuProperties = new ReportOutputPropertiesCommand(PROPERTIES);
        private static readonly CommandModel _restoreButtonCommand = new RestoreButtonCommand(RESTORE);
        private static readonly CommandModel _columnPropertiesCmd = new ReportOutputColumnPropertiesCommand(PROPERTIES);
        /// <summary>
        /// The move command has no caption; callers pass the direction as a boolean
        /// CommandParameter, true for up and false for down, and the same command moves both fields
        /// and groups.
        /// </summary>
        private static readonly CommandModel _moveNodeCmd = new ReportOutputMoveNodeCommand();

        /// <summary>
        /// Bound to the group menu header item rather than to an action of its own.
        /// </summary>
        private static readonly CommandModel _groupMenuStateCmd = new ReportOutputGroupBaseCommand("Group");
        private static readonly CommandModel _moveFieldsToReportDetailCmd = new ReportOutputMoveFieldsToReportDetailCommand(MOVE_FIELDS_TO_REPORT_DETAIL);
        private static readonly CommandModel _deleteGroupHeaderCmd = new ReportOutputDeleteGroupCommand(DELETE_GROUP_HEADER);
        private static readonly CommandModel _groupPropertiesCmd = new ReportOutputGroupPropertiesCommand(PROPERTIES);
        private static readonly CommandModel _reportPropertiesCmd = new ReportOutputReportPropertiesCommand(PROPERTIES);
        /// <summary>
        /// Style captions resolved from ClientHelper when the class is first used. Static
        /// initializers run in textual order, so these must stay above _transformQueryCmd, which
        /// reads SIMPLE_LIST_STYLE as its caption.
        /// </summary>
        public static string SIMPLE_LIST_STYLE = ClientHelper.GetQueryTypeLabel(QueryType.SimpleList);
        public static string SUMMARY_STYLE = ClientHelper.GetQueryTypeLabel(QueryType.ReportSummary);
        public static string CROSS_TAB_STYLE = ClientHelper.GetQueryTypeLabel(QueryType.CrossTab);
        public static string PIVOT_STYLE = ClientHelper.GetQueryTypeLabel(QueryType.PivotTable);

        /// <summary>
        /// One transform command drives all four report style menu items; the target QueryType is
        /// carried by each item's CommandParameter.
        /// </summary>
        private static readonly CommandModel _transformQueryCmd = new ReportOutputTransformReportStyleCommand(SIMPLE_LIST_STYLE);
        private static readonly CommandModel _showSystemNameCmd = new ReportViewShowSystemNamesCommand(SHOW_SYSTEM_NAMES);

        #endregion
        //==========================================================================================================End OF Commands
        #region Private variables
        private string _defaultGroup = "AutoReport";
        /// <summary>
        /// Set when a new query arrives and cleared once the tree has been rebuilt on becoming
        /// visible, which delays the costly tree build until the control is actually shown.
        /// </summary>
        private bool _queryChanged;
        /// <summary>
        /// Report columns node from the last rebuild; UpdateQuery, MoveFieldsToReportDetail and
        /// ColumnProperties read its children, so it is only meaningful after RefreshContentControl
        /// has run.
        /// </summary>
        private ReportTreeViewItem _reportDetailNode;
        /// <summary>
        /// Title node from the last rebuild, handed to the report properties dialog so the dialog
        /// can change the shown title.
        /// </summary>
        private ReportTreeViewItem _reportTitleNode;
        /// <summary>
        /// Image key for the title node, taken from the enum member's name.
        /// </summary>
        protected string ReportTitleImage = ((NodeType)NodeType.ReportTitle).ToString();
        /// <summary>
        /// Node whose label is being edited or that was clicked last. It is set from the tree's
        /// previous selection, on F2 and on mouse-up, and the label editing handlers act on it
        /// rather than on the sender.
        /// </summary>
        private ReportTreeViewItem _previousSelectedItem;
        #endregion

        /// <summary>
        /// Base image keys for total nodes; LoadNodeImage adds the query type, so SumRow under
        /// CrossTab becomes "SumRow_CrossTab".
        /// </summary>
        private static string IMAGE_SUMROW = "SumRow";
        private static string IMAGE_SUMCOL = "SumCol";
        private static string IMAGE_SUMROWCOL = "SumRowCol";

        /// <summary>
        /// Captions for the two labels set in the constructor, looked up once from the label
        /// resources.
        /// </summary>
        private static string strReturnField = AtlasLabelResource.GetLabel("@LBL140");
        private static string strAggregation = AtlasLabelResource.GetLabel("@LBL196");
        
        public static string STR_DEFAULTVALUE = AtlasLabelResource.GetLabel("@LBL161");
        public static string STR_DEFAULT_FIRST = AtlasLabelResource.GetLabel("@LBL374");
        public static string STR_DEFAULT_SELECTALL = AtlasLabelResource.GetLabel("@LBL132");
        public static string STR_DEFAULT_BLANK = AtlasLabelResource.GetLabel("@LBL104");
        
        #region Constructors

        /// <summary>
        /// Builds only the XAML content; it sets no host, commands or event handlers, which the
        /// host-taking constructor does.
        /// </summary>
        public AtlasUserContentControlReportColumnSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates new instance of the control
        /// </summary>
        /// <param name="host"></param>
        public AtlasUserContentControlReportColumnSelection(AtlasUserControlBase host)
        {
            // The content type is set before InitializeComponent so the base class knows the kind
            // of content while the XAML loads.
            ContentType = AtlasContentControlType.ColumnSelection;

            InitializeComponent();

            // The insert method list shows every QueryInsertMethod value, and the first value is
            // preselected.
            lstOverwriteMethod.ItemsSource = Enum.GetValues(typeof(QueryInsertMethod));
            lstOverwriteMethod.SelectedIndex = 0;
            // The host has to be stored before its QueryTypeChanged event is hooked below and
            // before any query event can arrive, since those handlers read _host.
            _host = host;
            
            // Menu and toolbar wiring reads the named XAML elements, so it must follow
            // InitializeComponent.
            this.AttachCommandToMenu();
            this.AttachCommandToToolBar();
            
            // QueryUpdated brings a query into the control and UpdateQuery asks the control to
            // write its tree back into a query; together they are the two directions of the sync.
            QueryUpdated += AtlasUserContentControlColumnSelection_QueryUpdated;
            UpdateQuery += AtlasUserContentControlColumnSelection_UpdateQuery;

            // A query type change on the host refreshes the shown type and the window title.
            _host.QueryTypeChanged += new AtlasUserControlBase.AtlasUserControlBaseQueryTypeChanged(Host_QueryTypeChanged);

            // Selection changes are tracked only to remember the node selected before, which
            // drives click-to-rename.
            treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(TreeView_SelectedItemChanged);

            lblReturnField.Content = strReturnField;
            lblAggregation.Content = strAggregation;
        }

        /// <summary>
        /// Records the node that was selected before the change. A second click on a node that is
        /// already selected then starts renaming in TextNodeMouseLeftButtonUp, because that handler
        /// compares this field with the clicked node.
        /// </summary>
        void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            _previousSelectedItem = e.OldValue as ReportTreeViewItem;
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Reacts to the host switching query type by refreshing the shown type and the title,
        /// which includes the type's label.
        /// </summary>
        void Host_QueryTypeChanged()
        {
            this.DisplayHostQueryType();
            this.TitleUpdate();
        }

        /// <summary>
        /// Wires the menu bar items to the shared commands. Each item gets the command, a
        /// CommandTarget of this control so routing reaches this instance's binding, and where
        /// needed a CommandParameter; SetCommand registers the binding on this control.
        /// </summary>
        private void AttachCommandToMenu()
        {
            //File Menu
            reportProperties.Command = _reportPropertiesCmd.Command;
            // The binding is registered on this control, which the item names as its CommandTarget
            // on the following line.
            CreateCommandBinding.SetCommand(this, _reportPropertiesCmd);
            reportProperties.CommandTarget = this;

            //View Style
            listReportStyle.Command = _transformQueryCmd.Command;
            // The parameter pairs the menu item with the target query type; the four style items
            // share one command and differ only in this value and their icon.
            listReportStyle.CommandParameter = new CommandParameter(listReportStyle, QueryType.SimpleList);
            listReportStyle.Icon = ClientUtility.IconGet(QueryType.SimpleList.ToString());
            listReportStyle.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _transformQueryCmd);

            summaryReportStyle.Command = _transformQueryCmd.Command;
            summaryReportStyle.Header = SUMMARY_STYLE;
            summaryReportStyle.CommandParameter = new CommandParameter(summaryReportStyle, QueryType.ReportSummary);
            // The summary icon uses a composite key, while the other three styles use the plain
            // QueryType name.
            summaryReportStyle.Icon = ClientUtility.IconGet("ReportTitle_ReportSummary");
            summaryReportStyle.CommandTarget = this;

            crossTabStyle.Command = _transformQueryCmd.Command;
            crossTabStyle.Header = CROSS_TAB_STYLE;
            crossTabStyle.CommandParameter = new CommandParameter(crossTabStyle, QueryType.CrossTab);
            crossTabStyle.Icon = ClientUtility.IconGet(QueryType.CrossTab.ToString());
            crossTabStyle.CommandTarget = this;

            pivotStyle.Command = _transformQueryCmd.Command;
            pivotStyle.Header = PIVOT_STYLE;
            pivotStyle.CommandParameter = new CommandParameter(pivotStyle, QueryType.PivotTable);
            pivotStyle.Icon = ClientUtility.IconGet(QueryType.PivotTable.ToString());
            pivotStyle.CommandTarget = this;
            
            // The sort menu items pass themselves as the parameter rather than a SortOrder value.
            ascending.Command = _ascendingCmd.Command;
            ascending.CommandParameter = ascending;
            ascending.Icon = ClientUtility.IconGet(SortOrder.Ascending.ToString());
            ascending.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _ascendingCmd);
            descending.Command = _descendingCmd.Command;
            descending.CommandParameter = descending;
            descending.Icon = ClientUtility.IconGet(SortOrder.Descending.ToString());
            descending.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _descendingCmd);
            removeSorting.Command = _removeSortingCmd.Command;
            // The icon key is the caption with spaces removed, "RemoveSorting".
            removeSorting.Icon = ClientUtility.IconGet(REMOVE_SORTING.Replace(" ", String.Empty));
            removeSorting.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _removeSortingCmd);

            //Aggregation
            sumAggregation.Command = _changeAggregationCmd.Command;
            // The Sum item keeps the header set in XAML; the Count and None items get theirs set
            // here.
            sumAggregation.CommandParameter = new CommandParameter(sumAggregation,Aggregation.Sum);
            sumAggregation.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _changeAggregationCmd);
            countAggregation.Command = _changeAggregationCmd.Command;
            countAggregation.Header = COUNT_HEADER;
            countAggregation.CommandParameter = new CommandParameter(countAggregation, Aggregation.Count);
            countAggregation.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _changeAggregationCmd);
            removeAggregation.Command = _changeAggregationCmd.Command;
            // The None item's caption is the enum name.
            removeAggregation.Header = Aggregation.None.ToString();
            removeAggregation.CommandParameter = new CommandParameter(removeAggregation, Aggregation.None);
            removeAggregation.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _changeAggregationCmd);

            //Group By
            groupBy.Command = _groupByCmd.Command;
            groupBy.Icon = ClientUtility.IconGet(NodeType.ReportGroup.ToString());
            groupBy.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _groupByCmd);
            copyToGroup.Command = _copyToGroup.Command;
            copyToGroup.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _copyToGroup);

            //Add Column Basis
            addColumnBasis.Command = AddColumnBasisCmd.Command;
            addColumnBasis.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, AddColumnBasisCmd);

            addRemoveFields.Command = _addRemoveField.Command;
            addRemoveFields.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _addRemoveField);

            columnProperties.Command = ColumnPropertiesCmd.Command;
            columnProperties.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, ColumnPropertiesCmd);

            // The group menu header item carries the base group command labelled "Group".
            groupMenu.Command = _groupMenuStateCmd.Command;
            groupMenu.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _groupMenuStateCmd);
            moveFieldsToReportDetail.Command = _moveFieldsToReportDetailCmd.Command;
            moveFieldsToReportDetail.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _moveFieldsToReportDetailCmd);
            deleteGroup.Command = _deleteGroupHeaderCmd.Command;
            deleteGroup.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _deleteGroupHeaderCmd);
            groupProperties.Command = _groupPropertiesCmd.Command;
            groupProperties.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _groupPropertiesCmd);

            //Submenu
            showSystemName.Command = _showSystemNameCmd.Command;
            showSystemName.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _showSystemNameCmd);
        }

        /// <summary>
        /// Wires the toolbar buttons. The add/remove and properties buttons show their command's
        /// text, and the move and sort buttons show images.
        /// </summary>
        private void AttachCommandToToolBar()
        {
            //Custom add/remove fields button;
            addRemoveFieldsButton.Command = _addRemoveField.Command;
            // Binds the button's content to its own Command.Text through a self-relative binding,
            // so the caption comes from the command model.
            addRemoveFieldsButton.SetBinding(ContentProperty, new Binding("Command.Text") { RelativeSource = RelativeSource.Self });

            propertiesButton.Command = _menuProperties.Command;
            propertiesButton.SetBinding(ContentProperty, new Binding("Command.Text") { RelativeSource = RelativeSource.Self });
            propertiesButton.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _menuProperties);

            //Custom restore button
            BindCommandToButton(restoreButton, _restoreButtonCommand);
            restoreButtonImage.Source = ClientUtility.ImageGet("aggregation_none");

            // Up and down share the move command and differ only by the boolean parameter; the
            // binding is registered once for both.
            upButton.Command = _moveNodeCmd.Command;
            upButton.CommandParameter = true;
            upButtonImage.Source = ClientUtility.ImageGet(MOVE_FIELD_UP_ICON);

            downButton.Command = _moveNodeCmd.Command;
            downButton.CommandParameter = false;
            downButtonImage.Source = ClientUtility.ImageGet(MOVE_FIELD_DOWN_ICON);
            downButton.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, _moveNodeCmd);
            // The sort buttons reuse the menu's sort commands and show the matching sort images.
            ascendingButton.Command = _ascendingCmd.Command;
            ascendingButtonImage.Source = ClientUtility.ImageGet(SortOrder.Ascending.ToString());
            descendingButton.Command = _descendingCmd.Command;
            descendingButtonImage.Source = ClientUtility.ImageGet(SortOrder.Descending.ToString());
        }
        #endregion
       
        #region Properties
        /// <summary>
        /// Name of the field group in the data source's Aot whose fields become default columns
        /// when a query has none; starts as "AutoReport".
        /// </summary>
        public string DefaultGroup
        {
            get { return _defaultGroup; }
            set { _defaultGroup = value; }
        }

        /// <summary>
        /// Null when nothing is selected. The cast assumes every item in the tree is a
        /// ReportTreeViewItem, which holds for all nodes this class adds.
        /// </summary>
        public ReportTreeViewItem SelectedNode
        {
            get { return (ReportTreeViewItem) treeView.SelectedItem; }
        }

        /// <summary>
        /// Set only by RefreshContentControl, so it stays null until the tree has first been built.
        /// </summary>
        public ReportTreeViewItem ReportDetailNode
        {
            get { return _reportDetailNode; }
        }

        public ReportTreeViewItem ReportTitleNode
        {
            get { return _reportTitleNode; }
        }

        /// <summary>
        /// Exposed as static properties so code outside the control can reach the shared command
        /// objects.
        /// </summary>
        public static CommandModel AddColumnBasisCmd
        {
            get
            {
                return _addColumnBasisCmd;
            }
        }

        public static CommandModel ColumnPropertiesCmd
        {
            get
            {
                return _columnPropertiesCmd;
            }
        }

        #endregion

        #region QueryUpdatedHandlers

        /// <summary>
        /// Accepts a query from the host. Unused fields are pruned, the query is stored and flagged
        /// as changed, defaults fill missing attributes, and the tree is cleared; the tree is
        /// rebuilt later when the control becomes visible.
        /// </summary>
        protected virtual void AtlasUserContentControlColumnSelection_QueryUpdated(Query query)
        {
            // Pruning runs before storing, so the stored query never carries output fields that no
            // column or group header uses.
            CleanReportQuery(query);
            // Must come before SetDefaultReportProperties, which writes the title attributes
            // through _query.
            _query = query;
            _queryChanged = true;

            // Only missing attributes get defaults; values already on the query are kept.
            SetDefaultReportProperties(_query);

            // With the tree empty, a later UpdateControlQuery keeps the stored columns instead of
            // reading them from the tree.
            treeView.Items.Clear();
            // A query with no columns gets the default group's fields, so the rebuilt tree is
            // never blank when that group exists.
            if (query.Columns.Count == 0)
            {
                this.UpdateQueryWithDefaultColumns(query);
            }

            // Column labels are refreshed through the client after any default columns have been
            // added.
            AtlasQueryHelper.UpdateColumnLabels(query, _host.Client);
            this.TitleUpdate();
        }

        /// <summary>
        /// Adjusts aggregations and cross-tab settings to fit a report style. SimpleList clears all
        /// field aggregations and cross-tab marks and resets rounding on non-group columns.
        /// ReportSummary gives Sum to numeric primary fields still at None and clears cross-tab
        /// marks. CrossTab and PivotTable apply the same Sum default and reset the first
        /// column-basis field to None. Other query types are left untouched.
        /// </summary>
        private void InitializeQuery(IQuery query, QueryType queryType)
        {
            switch (queryType)
            {
                case QueryType.SimpleList:
                    // The list style reaches output fields of all data sources, while the
                    // aggregated styles below touch only the primary data source.
                    foreach (DataSource dataSource in query.DataSources)
                    {
                        if (dataSource != null && dataSource.OutputFields != null)
                        {
                            foreach (FieldOutputField fieldOutputField in dataSource.OutputFields.Values)
                            {
                                if (fieldOutputField != null)
                                {
                                    fieldOutputField.Aggregation = Aggregation.None;
                                }
                            }
                        }
                    }

                    // Group columns keep their rounding setting, so a grouped column keeps
                    // rounding when a report switches to a list.
                    foreach (Column column in query.Columns)
                    {
                        column.CrossTab = Column.CrossTabColumnType.None;

                        if (!column.Group)
                        {
                            column.DataRounding = Column.DataRoundingType.None;
                        }
                    }
                    break;

                // Only numeric fields still at None gain Sum; a field already set to Count keeps
                // Count.
                case QueryType.ReportSummary:
                    foreach (FieldOutputField fieldOutputField in query.PrimaryDataSource.OutputFields.Values)
                    {
                        if (fieldOutputField.Aggregation == Aggregation.None && fieldOutputField.isNumeric())
                        {
                            fieldOutputField.Aggregation = Aggregation.Sum;
                        }
                    }
                    foreach (Column column in query.Columns)
                    {
                        column.CrossTab = Column.CrossTabColumnType.None;
                    }
                    break;

                // CrossTab and PivotTable share one path.
                case QueryType.CrossTab:
                case QueryType.PivotTable:
                    foreach (FieldOutputField fieldOutputField in query.PrimaryDataSource.OutputFields.Values)
                    {
                        if (fieldOutputField.Aggregation == Aggregation.None && fieldOutputField.isNumeric())
                        {
                            fieldOutputField.Aggregation = Aggregation.Sum;
                        }
                        //set default aggregation for column basis to none
                        ReportTreeViewItem columnBasisNode = GetColumnBasisNode();
                        // The column-basis reset sits inside the field loop, so it repeats once
                        // per primary output field with the same result; nothing happens when the
                        // tree has no ColumnBasis node or its first child lacks a column.
                        if (columnBasisNode != null && columnBasisNode.Items.Count > 0 && columnBasisNode.Items[0] is ReportTreeViewItem)
                        {
                            ReportTreeViewItem beforeElement = ((ReportTreeViewItem)columnBasisNode.Items[0]);
                            if (beforeElement.ReportColumn != null)
                            {
                                if (beforeElement.ReportColumn.Fields.Count > 0)
                                {
                                    (beforeElement.ReportColumn.Fields[0]).Aggregation = Aggregation.None;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets default query attribute
        /// </summary>
        /// <param name="query"></param>
        private void SetDefaultReportProperties(IQuery query)
        {
            // Fills in only the query attributes that are absent. AllowModifySpecialColumn
            // defaults to "true", ReportTitle to the primary data source label, ReportTitleImage
            // and ShowWhatYouGroup to True, and IsSortable and GroupHeaderTotalAndTitle to False.
            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.AllowModifySpecialColumn))
            {
                // This default is the lowercase literal "true", while the others use
                // Boolean.TrueString or FalseString.
                query.Attributes[AtlasQueryAttributeName.AllowModifySpecialColumn] = "true";
            }

            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.ReportTitle))
            {
                // The title defaults are written through _query; when called from the QueryUpdated
                // handler that is the same object as query.
                DataSource ds = _query.PrimaryDataSource;
                _query.Attributes[AtlasQueryAttributeName.ReportTitle] = ds.Label;
            }

            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.ReportTitleImage))
            {
                _query.Attributes[AtlasQueryAttributeName.ReportTitleImage] = bool.TrueString;
            }

            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.IsSortable))
            {
                query.Attributes[AtlasQueryAttributeName.IsSortable] = Boolean.FalseString;
            }

            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.ShowWhatYouGroup))
            {
                query.Attributes[AtlasQueryAttributeName.ShowWhatYouGroup] = Boolean.TrueString;
            }

            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.GroupHeaderTotalAndTitle))
            {
                query.Attributes[AtlasQueryAttributeName.GroupHeaderTotalAndTitle] = Boolean.FalseString;
            }

            // ConvertEnumToLabel is handled only when the query's data connection is available.
            // The Ax platform drops it, since such queries have nothing to configure; other
            // platforms keep a value that parses as a boolean and get True otherwise.
            string strResult;
            if (_host.Client.DataConnectionAvailable(query.DataConnection.Name))
            {
                if (DataPlatform.Ax == _host.Client.GetDataPlatform(query.DataConnection.Name))
                {
                    query.Attributes.Remove(AtlasQueryAttributeName.ConvertEnumToLabel);
                    //No configuration for native table based query
                }
                else
                {
                    // A stored value that parses is kept as written, so "false" stays "false"; a
                    // value such as "yes" becomes "True", and an absent one is added as "True".
                    if (query.Attributes.TryGetValue(AtlasQueryAttributeName.ConvertEnumToLabel, out strResult))
                    {
                        bool boolResult;
                        if (Boolean.TryParse(strResult, out boolResult))
                        {
                            query.Attributes[AtlasQueryAttributeName.ConvertEnumToLabel] = strResult;
                        }
                        else
                        {
                            query.Attributes[AtlasQueryAttributeName.ConvertEnumToLabel] = Boolean.TrueString;
                        }
                    }
                    else
                    {
                        query.Attributes[AtlasQueryAttributeName.ConvertEnumToLabel] = Boolean.TrueString;
                    }
                }
            }
        }
        #endregion

        #region UpdateQueryHandlers
        /// <summary>
        /// Populat the current query based on the columns selected
        /// </summary>
        /// <param name="query">Input <see cref="Query"/> to be updated</param>
        protected virtual void AtlasUserContentControlColumnSelection_UpdateQuery(Query query)
        {
            // Derives the query type from the tree before writing columns. The type becomes
            // aggregated when any AXField column under report columns has an aggregated first
            // field. Journal types stay as they are, no aggregation gives SimpleList, aggregation
            // without a ColumnBasis node gives ReportSummary, and aggregation with one gives
            // PivotTable if the query already was one and CrossTab otherwise. With an empty tree
            // the type is left unchanged.
            if (treeView.Items.Count > 0)
            {

                //set to report summary or simplelist query if crosstab and column basis is not selected
                QueryType queryType;
                // For example, columns Name (None) and Amount (Sum) with no column basis give
                // ReportSummary.
                bool isCrossTab = false;
                foreach (ReportTreeViewItem node in ReportDetailNode.Items)
                {
                    // Only AXField columns count, and only their first field's aggregation is
                    // checked; such columns are expected to have at least one field.
                    if (node.ReportColumn != null && node.ReportColumn.ColumnType == ColumnType.AXField && (node.ReportColumn.Fields[0]).Aggregation != Aggregation.None)
                    {
                        isCrossTab = true;
                        break;
                    }
                }

                if (query.QueryType == QueryType.PurchaseJournal ||
                    query.QueryType == QueryType.SalesJournal)
                {
                    //side menu query type
                    queryType = query.QueryType;
                }
                else if (!isCrossTab)
                {
                    queryType = QueryType.SimpleList;
                }
                else
                {
                    //if cross tab and Column Basis doesn't exist
                    if (GetColumnBasisNode() == null)
                    {
                        queryType = QueryType.ReportSummary;
                    }
                    //cross tab
                    else
                    {
                        if (query.QueryType == QueryType.PivotTable)
                        {
                            queryType = QueryType.PivotTable;
                        }
                        else
                        {
                            queryType = QueryType.CrossTab;
                        }
                    }
                }

                // Query and host are updated together so the host's type label and the icon logic
                // agree with the query.
                query.QueryType = queryType;
                _host.QueryType = queryType;
            }

            UpdateControlQuery(query);
        }

        /// <summary>
        /// Writes the control's state into query by one of three paths. With an empty tree and no
        /// stored columns, default columns are generated. With an empty tree but stored columns,
        /// the stored columns and their data sources are carried over. With a built tree, columns
        /// are rebuilt from the nodes. Report attributes are then copied from the stored query in
        /// every path that has one.
        /// </summary>
        protected virtual void UpdateControlQuery(Query query)
        {
            // Reads as: the tree is empty and there is no stored query holding columns.
            if (treeView.Items.Count.Equals(0) && (_query != null && !_query.Columns.Count.Equals(0)) == false)
            {
                UpdateQueryWithDefaultColumns(query);
            }
            else if (treeView.Items.Count == 0 && _query.Columns.Count > 0)
            {
                // This path runs after QueryUpdated has cleared the tree but before the control
                // has been shown, so the stored query is still the source of truth.
                UpdateNewQueryDataSource(_query, query);

                query.Columns = _query.Columns; // Keep previous columns
            }
                // Updates all the columns selected
            else if (treeView.Items.Count > 0)
            {
                // Rebuilds the column list from the tree in tree order; total nodes add no columns
                // and only adjust the aggregation and footers of existing ones.
                List<Column> cols = new List<Column>();
                Dictionary<string, string> dataSourceKeyToFilterExpressionDic = new Dictionary<string, string>();

                // For a Postcache primary data source the cached query is fetched and each output
                // field's name is mapped to its key; Dictionary.Add throws if two fields share a
                // name.
                bool isCacheDataSource = query.PrimaryDataSource.DataSourceType == DataSourceType.Postcache;

                //prepare column dictionary that contain sales line column key to filter expression mapping
                if (isCacheDataSource)
                {
                    Query originalJournalQuery = _host.Client.GetCacheQuery(query.DataConnection.Name, query.PrimaryDataSource.Name);
                    Dictionary<string, FieldOutputField> outputFields = originalJournalQuery.PrimaryDataSource.OutputFields;
                    foreach (KeyValuePair<string, FieldOutputField> fieldOutputField in outputFields)
                    {
                        dataSourceKeyToFilterExpressionDic.Add(fieldOutputField.Value.Name, fieldOutputField.Value.Key);
                    }
                }

                // Child data sources joined in the stored query are merged into query before its
                // columns are replaced.
                UpdateNewQueryDataSource(_query, query);

                // Groups sit above report columns in the tree, so group columns come first. For
                // example, title, group A, group B, placeholder and report columns x, y give
                // columns A, B, x, y.
                foreach (ReportTreeViewItem node in treeView.Items)
                {
                    switch (node.ReportNodeType)
                    {
                        case NodeType.ReportDetail:

                            // Each report column leaf adds its column. A leaf without a column
                            // stands for a column defined in code, and the last of its children's
                            // columns is the one kept.
                            foreach (ReportTreeViewItem leafNode in node.Items)
                            {
                                //Assume that if reportdetail has leaf nodes with no reportcolumn, then only consider the reports defined in codes
                                Column reportColumn = leafNode.ReportColumn;
                                if (reportColumn == null)
                                {
                                    foreach (ReportTreeViewItem item in leafNode.Items) //grouped column's first child is the actual node, the others are groupex
                                    {
                                        reportColumn = item.ReportColumn;
                                    }
                                }

                                //Add to query
                                cols.Add(reportColumn);
                            }
                            break;

                        // Report total cells that are unchecked drop their column's aggregation.
                        case NodeType.ReportTotal:
                            ExtractReportTotal(node);
                            break;

                        // Only the first child of the column basis node is added, so the node must
                        // have at least one child.
                        case NodeType.ColumnBasis:
                            cols.Add(((ReportTreeViewItem)node.Items[0]).ReportColumn);                            
                            break;

                        // Group header columns are rebuilt from the group's children in display
                        // order with Order 0, 1, 2 and so on, and then the group column itself is
                        // added.
                        case NodeType.ReportGroup:
                            int childOrder = 0;
                            Column groupColumn = node.ReportColumn;
                            groupColumn.HeaderColumns = new List<Column>();
                            foreach (ReportTreeViewItem child in node.Items)
                            {
                                Column headerColumn = child.ReportColumn;
                                headerColumn.Order = childOrder;
                                groupColumn.HeaderColumns.Add(headerColumn);
                                childOrder++;
                            }
                            cols.Add(groupColumn);
                            break;

                        // A group total rewrites its group's footer columns from its own children.
                        case NodeType.ReportGroupTotal:
                            ExtractGroupTotal(node);
                            break;

                        // The Totals container holds the report total and all but one group total,
                        // so its children get the same handling as top-level total nodes.
                        case NodeType.Totals:
                            foreach (ReportTreeViewItem child in node.Items)
                            {
                                switch (child.ReportNodeType)
                                {
                                    case NodeType.ReportTotal:
                                        ExtractReportTotal(child);
                                        break;

                                    case NodeType.ReportGroupTotal:
                                        ExtractGroupTotal(child);
                                        break;
                                }
                            }
                            break;
                    }
                }
                // The rebuilt list replaces the query's columns entirely.
                query.Columns = cols;

                // Orders are renumbered 0 to n-1 in final list order, overriding any order the
                // columns carried before.
                int counter = 0;
                foreach (Column column in query.Columns)
                {
                    column.Order = counter;
                    counter++;
                }
            }

            // Update report properties in the control with query
            if (_query != null)
            {
                // Report attributes are copied from the stored query, with the same fallbacks as
                // SetDefaultReportProperties except the title, which falls back to an empty
                // string.
                query.Attributes[AtlasQueryAttributeName.ReportTitle]
                    = _query.Attributes.ContainsKey(AtlasQueryAttributeName.ReportTitle) ? _query.Attributes[AtlasQueryAttributeName.ReportTitle] : String.Empty;
                query.Attributes[AtlasQueryAttributeName.ReportTitleImage] 
                    = _query.Attributes.ContainsKey(AtlasQueryAttributeName.ReportTitleImage) ? _query.Attributes[AtlasQueryAttributeName.ReportTitleImage] : Boolean.TrueString;
                query.Attributes[AtlasQueryAttributeName.IsSortable] 
                    = _query.Attributes.ContainsKey(AtlasQueryAttributeName.IsSortable) ? _query.Attributes[AtlasQueryAttributeName.IsSortable] : Boolean.FalseString;
                query.Attributes[AtlasQueryAttributeName.ShowWhatYouGroup] 
                    = _query.Attributes.ContainsKey(AtlasQueryAttributeName.ShowWhatYouGroup) ? _query.Attributes[AtlasQueryAttributeName.ShowWhatYouGroup] : Boolean.TrueString;
                query.Attributes[AtlasQueryAttributeName.GroupHeaderTotalAndTitle] 
                    = _query.Attributes.ContainsKey(AtlasQueryAttributeName.GroupHeaderTotalAndTitle) ? _query.Attributes[AtlasQueryAttributeName.GroupHeaderTotalAndTitle] : Boolean.FalseString;
                query.Attributes[AtlasQueryAttributeName.AllowModifySpecialColumn] 
                    = _query.Attributes.ContainsKey(AtlasQueryAttributeName.AllowModifySpecialColumn) ? _query.Attributes[AtlasQueryAttributeName.AllowModifySpecialColumn] : Boolean.TrueString;
                
                // The insert method chosen in the control travels with the query.
                query.ReportInsertMethod = _query.ReportInsertMethod;

                // FileFormat is always written, holding null when the stored query has none;
                // ConfigID is copied only when present.
                if (_query.Attributes.ContainsKey(AtlasQueryAttributeName.FileFormat))
                {
                    query.Attributes[AtlasQueryAttributeName.FileFormat] = _query.Attributes[AtlasQueryAttributeName.FileFormat];
                }
                else
                {
                    query.Attributes[AtlasQueryAttributeName.FileFormat] = null;
                }

                if (_query.Attributes.ContainsKey(AtlasQueryAttributeName.ConfigID))
                {
                    query.Attributes[AtlasQueryAttributeName.ConfigID] = _query.Attributes[AtlasQueryAttributeName.ConfigID];
                }

                // The Ax platform drops ConvertEnumToLabel; other platforms default it to True on
                // the stored query and copy it across, without the connection availability check
                // used in SetDefaultReportProperties.
                if (DataPlatform.Ax == _host.Client.GetDataPlatform(query.DataConnection.Name))
                {
                    query.Attributes.Remove(AtlasQueryAttributeName.ConvertEnumToLabel);
                    //No configuration for native table based query
                }
                else
                {
                    //Assume value are configurable on client by default
                    if (!_query.Attributes.ContainsKey(AtlasQueryAttributeName.ConvertEnumToLabel))
                    {
                        _query.Attributes[AtlasQueryAttributeName.ConvertEnumToLabel] = Boolean.TrueString;
                    }

                    query.Attributes[AtlasQueryAttributeName.ConvertEnumToLabel] = _query.Attributes[AtlasQueryAttributeName.ConvertEnumToLabel];

                }
            }
        }

        /// <summary>
        /// Removes output fields that no column uses and data sources left without fields
        /// </summary>
        /// <param name="query"></param>
        private static void CleanReportQuery(Query query)
        {
            // A field counts as used when any column, or any header column of a group column,
            // holds it; footer columns are not checked. A null query is ignored.
            if (query != null)
            {
                foreach (DataSource dataSource in query.DataSources)
                {
                    // The unused fields are materialised with ToList first, since removing from
                    // OutputFields while enumerating its Values would throw.
                    List<FieldOutputField> unusedFields = dataSource.OutputFields.Values
                        .Where(outputField => !query.Columns.Any(column => column.Fields.Contains(outputField)
                            || (column.HeaderColumns != null && column.HeaderColumns.Any(headerCol => headerCol.Fields.Contains(outputField)))))
                        .ToList();

                    foreach (FieldOutputField field in unusedFields)
                    {
                        dataSource.OutputFields.Remove(field.Key);
                    }
                }

                // CleanDataSource collects data source keys into the list, and those keys are then
                // removed from the query.
                List<string> removedDataSources = new List<string>();
                query.PrimaryDataSource.CleanDataSource(removedDataSources);
                query.RemoveDataSources(removedDataSources);
            }
        }

        /// <summary>
        /// Copies the group total nodes into the footer columns of their group
        /// </summary>
        /// <param name="groupTotal"></param>
        protected virtual void ExtractGroupTotal(ReportTreeViewItem groupTotal)
        {
            // The footer columns of the linked group are rebuilt from this total's children in
            // display order, and unchecked cells drop their aggregation. The group link is set in
            // AddReportGroupTotals and GroupBy.
            int order = 0;
            Column groupColumn = groupTotal.ReportGroupItem.ReportColumn;
            groupColumn.FooterColumns = new List<Column>();

            foreach (ReportTreeViewItem child in groupTotal.Items)
            {
                Column footerColumn = child.ReportColumn;
                footerColumn.Order = order;
                // Text and Blank cells have no checkbox and are added unchanged.
                if (child.NodeCheckBox != null)
                {
                    if (!child.NodeCheckBox.IsChecked.Value)
                    {
                        footerColumn.Aggregation = Aggregation.None;
                    }
                }
                groupColumn.FooterColumns.Add(footerColumn);
                order++;
            }
        }

        /// <summary>
        /// Clears the aggregation of report total columns that are unchecked
        /// </summary>
        /// <param name="reportTotal"></param>
        protected virtual void ExtractReportTotal(ReportTreeViewItem reportTotal)
        {
            // Sum and Count cells carry a checkbox; an unchecked one clears its column's
            // aggregation, while Text and Blank cells are skipped.
            foreach (ReportTreeViewItem child in reportTotal.Items)
            {
                if (child.NodeCheckBox != null)
                {
                    if (!child.NodeCheckBox.IsChecked.Value)
                    {
                        child.ReportColumn.Aggregation = Aggregation.None;
                    }
                }
            }
        }

        /// <summary>
        /// Copies over the datasoure and it's childdatasource from  the existing query to the new query
        /// </summary>
        /// <param name="oldQuery">The old query whose dependate have to be copied</param>
        /// <param name="newQuery">The query on which the dependencies are copied</param>
        /// <returns>A dictionary mapping the keys of the old data sources to data sources</returns>
        public static Dictionary<string, DataSource> UpdateNewQueryDataSource(Query oldQuery, Query newQuery)
        {
            // The returned map links the old primary key to the new primary data source and every
            // old descendant key to that same old data source. For an old primary P with child A
            // holding B, the map is P to the new primary, A to A and B to B.
            Dictionary<String, DataSource> oldToNewObjectDic = new Dictionary<String, DataSource>();
            oldToNewObjectDic.Add(oldQuery.PrimaryDataSource.Key, newQuery.PrimaryDataSource);
            GetDataSources(oldQuery.PrimaryDataSource, oldToNewObjectDic);

            //Validate that multiple objects are not added
            List<string> dataSourceKeyList = new List<string>();
            // Subtrees whose root key already exists in the new query are skipped, so a data
            // source is not added twice.
            foreach (DataSource dsource in newQuery.DataSources)
            {
                dataSourceKeyList.Add(dsource.Key);
            }

            //Update the new datasource to the existing query
            foreach (DataSource chldDataSrc in oldQuery.PrimaryDataSource.ChildDataSources.Values)
            {
                // Each old child subtree is attached under the new primary and added to the new
                // query's data source list.
                DataSourceUpdate(newQuery, newQuery.PrimaryDataSource, chldDataSrc, dataSourceKeyList);
            }

            // Journal header children are attached only under the new header; they are not added
            // to the query's data source list.
            if (oldQuery.JournalHeaderDataSource != null && newQuery.JournalHeaderDataSource != null)
            {
                Dictionary<string, DataSource> dataSourcesFromOldQuery = new Dictionary<string, DataSource>();
                Dictionary<string, DataSource> dataSourcesFromNewQuery = new Dictionary<string, DataSource>();

                GetDataSources(oldQuery.JournalHeaderDataSource, dataSourcesFromOldQuery);
                GetDataSources(newQuery.JournalHeaderDataSource, dataSourcesFromNewQuery);

                // The keys of the new header's descendants decide which old subtrees are already
                // present.
                List<string> dataSourceKeyLists = dataSourcesFromNewQuery.Select((ds) => ds.Key).ToList();

                // Only the old header's children are walked; the header itself is never copied.
                foreach (DataSource childDatasource in oldQuery.JournalHeaderDataSource.ChildDataSources.Values)
                {
                    DataSourceUpdateChildOnly(newQuery.JournalHeaderDataSource, childDatasource, dataSourceKeyLists);
                }
            }
            
            return oldToNewObjectDic;
        }

        /// <summary>
        /// Gets all datasource that is childdatasource of the parent
        /// </summary>
        /// <param name="parentDataSource">DataSource of which childdatasources have to be searched</param>
        private static void GetDataSources(DataSource parentDataSource, IDictionary <string, DataSource> dataSourcesDic)
        {
            // Depth-first walk that collects every descendant under its own key; Dictionary.Add
            // throws if one key appears twice.
            foreach (DataSource child in parentDataSource.ChildDataSources.Values)
            {
                dataSourcesDic.Add(child.Key, child);
                GetDataSources(child, dataSourcesDic);
            }
        }



        /// <summary>
        /// Updates COlumns with fields from default group
        /// </summary>
        /// <param name="query"></param>
        protected virtual void UpdateQueryWithDefaultColumns(Query query)
        {
            //Decide the datasource from incoming query or from globalquery (stored query) seems to be unnecessary as query is updated with datasource when select data method is invoked.
            //If there is any edge scenario resulting in global query being used then that needs to be handled before beginning control.

            DataSource dataSource = null;

            // The stored query's primary data source takes precedence over the one on query, so
            // new fields may point at _query's data source.
            if (_query != null)
            {
                dataSource = _query.PrimaryDataSource;
            }
            else
            {
                dataSource = query.PrimaryDataSource;
            }

            // The Aot is looked up by data source name on the query's connection.
            Aot aot = _host.Client.AotByName(query.DataConnection.Name, dataSource.Name);
            int order = 0;

            var columns = new List<Column>();

            // If the default group is missing, query ends up with an empty column list.
            if (aot.Groups.ContainsKey(this.DefaultGroup))
            {
                foreach (AxField fld in aot.Groups[this.DefaultGroup].Fields.Values)
                {
                    string type = fld.Attributes["Type"];
                    FieldOutputField field = new FieldOutputField(fld.Attributes["Name"], Aggregation.None, false, type, fld.Attributes["Label"], dataSource);
                    field.Attributes["HelpText"] = fld.Attributes["HelpText"];
                    Column column = new Column(field, order);
                    // Numeric default fields start with Sum on the column, while the field itself
                    // is created with Aggregation.None.
                    if (field.isNumeric())
                    {
                        column.Aggregation = Aggregation.Sum;
                    }
                    // Only the first default column gets the "Total" report header. For fields
                    // Name and Qty, Name becomes order 0 with the header and Qty becomes order 1
                    // with Sum.
                    if (order == 0)
                    {
                        column.Attributes[ColumnAttributes.ReportHeader] = TOTAL_ROW_TEXT;
                    }
                    columns.Add(column);
                    order++;
                }
            }

            // InitializeQuery then adjusts the new columns to the host's current query type.
            query.Columns = columns;
            this.InitializeQuery(query, _host.QueryType);
        }

        /// <summary>
        /// Recursively adds child and its descendants to query and links each under its parent
        /// unless already linked. Keys listed in dataSourceKeyList stop the recursion for that
        /// whole subtree.
        /// </summary>
        private static void DataSourceUpdate(IQuery query, DataSource parent, DataSource child, List<string> dataSourceKeyList)
        {
            // The key list is built once by the caller, so keys added during this recursion are
            // not checked again.
            if (!dataSourceKeyList.Contains(child.Key))  // Adds the parent called the function recursively
            {
                query.AddDataSource(child);
                if (!parent.ChildDataSources.ContainsKey(child.Key))
                {
                    parent.ChildDataSources.Add(child.Key, child);
                }

                foreach (DataSource chldDataSrc in child.ChildDataSources.Values)
                {
                    DataSourceUpdate(query, child, chldDataSrc, dataSourceKeyList);
                }
            }
        }

        /// <summary>
        /// Same walk as DataSourceUpdate but only links children under their parents, without
        /// adding them to the query's data source list.
        /// </summary>
        private static void DataSourceUpdateChildOnly(DataSource parent, DataSource child, List<string> dataSourceKeyList)
        {
            if (!dataSourceKeyList.Contains(child.Key))
            {
                if (!parent.ChildDataSources.ContainsKey(child.Key))
                {
                    parent.ChildDataSources.Add(child.Key, child);
                }

                foreach (DataSource chldDataSrc in child.ChildDataSources.Values)
                {
                    DataSourceUpdateChildOnly(child, chldDataSrc, dataSourceKeyList);
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree only when a new query has arrived and the control is now visible;
        /// otherwise becoming visible keeps the existing tree.
        /// </summary>
        protected virtual void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control never rebuilds, and the flag stays set until the control is
            // visible again.
            if (_queryChanged && IsVisible)
            {              
                // The first item selected afterwards is the title node, which is added first.
                this.RefreshContentControl(_query);
                ((TreeViewItem)treeView.Items[0]).IsSelected = true;
            
                // Cleared after the rebuild so later visibility changes leave user edits in the
                // tree untouched.
                _queryChanged = false;
                this.UpdateTreeViewIcons();
            }
        }
        #endregion

        #region RefreshContentControl

        /// <summary>
        /// Rebuilds the tree from query. Top-level nodes end up as the title, one node per group, a
        /// hidden placeholder, report columns, then the group totals in reverse group order and the
        /// report total. With two or more groups, all totals but the last group's move under a
        /// Totals node.
        /// </summary>
        protected virtual void RefreshContentControl(Query query)
        {
            treeView.Items.Clear();
            // A query without columns is given the default group's fields before the nodes are
            // built.
            if (query.Columns.Count.Equals(0))
            {
                this.UpdateQueryWithDefaultColumns(query);
            }

            DataSource ds = query.PrimaryDataSource;
            string title;
    
            // The title comes from the ReportTitle attribute when it holds a value, else from the
            // primary data source label, and is written back to the attribute.
            if(query.Attributes.ContainsKey(AtlasQueryAttributeName.ReportTitle) && 
                query.Attributes[AtlasQueryAttributeName.ReportTitle] != null || 
                query.Attributes[AtlasQueryAttributeName.ReportTitle].Equals(String.Empty))
            {
              title = query.Attributes[AtlasQueryAttributeName.ReportTitle];
            }
            else
            {
              title = ds.Label;
            }
       

            // The title node is added first, so it stays at index 0; CanMoveUp relies on that to
            // stop groups moving above it.
            ReportTreeViewItem card = new ReportTreeViewItem(ReportTitleImage, title, NodeType.ReportTitle);
            query.Attributes[AtlasQueryAttributeName.ReportTitle] = title;
            _reportTitleNode = card;
            AttachEvents(card, null, null, null);
            treeView.Items.Add(card);

            //Create the report detail node
            ReportTreeViewItem reportDetail = new ReportTreeViewItem(((NodeType)NodeType.ReportDetail).ToString(), string.Format(REPORT_DETAIL_HEADER, ds.Label), NodeType.ReportDetail);
            // The report columns node remembers the primary data source.
            reportDetail.Ds = ds;
            AttachEvents(reportDetail, null, null, null);
            _reportDetailNode = reportDetail;

            //Create the report total node
            ReportTreeViewItem report = new ReportTreeViewItem(((NodeType)NodeType.ReportTotal).ToString(), REPORT_TOTAL_HEADER, NodeType.ReportTotal);
            // Report columns link to the report total through ReportTotalItem; added managed
            // columns and total edits find the total row through this link.
            reportDetail.ReportTotalItem = report;
            AttachEvents(report, null, null, null);

            //Add perge columns into the tree
            AddSelectedColumnsToTreeView(query.Columns, reportDetail, report);

            //Create create new group node
            ReportTreeViewItem create = new ReportTreeViewItem(((NodeType)NodeType.NewGroup).ToString(), NEW_GROUP, NodeType.NewGroup);
            // The new group placeholder stays disabled and collapsed. It sits directly after the
            // last group, so CanMoveDown stops at it.
            create.IsEnabled = false;
            create.Visibility = Visibility.Collapsed;
            treeView.Items.Add(create);
            
            // Group nodes were already added while the columns were walked, so report columns land
            // below every group.
            treeView.Items.Add(reportDetail);
            
            //Add report total node
            this.AddReportTotal(report, reportDetail);
            // Report cells were added just above, so each report column has a cell at the same
            // index. Group totals follow, in reverse group order.
            this.AddReportGroupTotals(report);
            treeView.Items.Add(report);

            // A single group keeps its total at top level next to the report total; two or more
            // trigger the Totals container.
            if (GroupCount() > 1)
            {
                PerformTotalsTransformation();
            }

            //Updates the icons according to whether it is Cross Tab or not
            UpdateTreeViewIcons();
        }

        /// <summary>
        /// Creates the Totals node to hold all group total nodes
        /// </summary>
        protected void PerformTotalsTransformation()
        {
            // Gathers totals into one node. Group totals come in tree order, which is reverse
            // group order. The first stays at top level, and the rest plus the report total move
            // under Totals. For groups G1, G2, G3 that leaves T3 at top level and Totals holding
            // T2, T1 and the report total.
            ReportTreeViewItem totalsTotalNode = new ReportTreeViewItem(SUM_IMAGE, TOTALS, NodeType.Totals);
            AttachEvents(totalsTotalNode, null, null, null);
            List<ReportTreeViewItem> childItems = GetReportGroupTotals();

            // Called only with two or more groups, so an element remains after this removal.
            childItems.RemoveAt(0); //1st group doesn't belong in the totals node
            // The report total is reached through the second group total's group node, whose
            // ReportTotalItem was set in AddReportGroupTotals.
            childItems.Add(childItems[0].ReportGroupItem.ReportTotalItem);

            foreach (ReportTreeViewItem child in childItems)
            {
                treeView.Items.Remove(child);
                totalsTotalNode.Items.Add(child);
            }

            treeView.Items.Add(totalsTotalNode);
        }

        /// <summary>
        /// Assigns report total nodes to their respective fields
        /// </summary>
        /// <param name="columns">The fields</param>
        /// <param name="reportNode">Where they're located</param>
        /// <param name="reportTotal">Where to assign their report total nodes</param>
        private void AddSelectedColumnsToTreeView(List<Column> columns, ReportTreeViewItem reportNode, ReportTreeViewItem reportTotal)
        {
            // Group columns become top-level group nodes holding their header columns, and other
            // columns become children of reportNode.
            foreach (Column column in columns)
            {
                DataSource columnDataSource = null;
                // The data source is resolved from the stored query by the first field's key; a
                // column with no fields gets none.
                if (column.Fields.Count > 0)
                {
                    columnDataSource = _query.GetDataSource(column.Fields[0].DataSourceKey);
                }

                // A group node is appended to the tree at once, ahead of the nodes the caller adds
                // afterwards.
                if (column.Group)
                {
                    ReportTreeViewItem groupNode = new ReportTreeViewItem(((NodeType)NodeType.ReportGroup).ToString(), string.Format(@"{0}{1} {2}", GROUP_HEADER, ":", column.Label), NodeType.ReportGroup);
                    AttachEvents(groupNode, null, column, columnDataSource);
                    groupNode.ReportTotalItem = reportTotal;
                    // Header columns are added as children of the group node; a header column that
                    // is itself a group becomes another top-level group.
                    AddSelectedColumnsToTreeView(column.HeaderColumns, groupNode, reportTotal);
                    treeView.Items.Add(groupNode);
                }
                else
                {
                    // The leaf or managed node is appended, so report columns keep query order.
                    reportNode.Items.Add(GenerateReportDetailOrGroupChild(column, columnDataSource));
                }
           }
        }

        /// <summary>
        /// Resolves the data source from the stored query by the first field's key, so the column
        /// needs at least one field.
        /// </summary>
        private ReportTreeViewItem GenerateReportDetailOrGroupChild(Column column)
        {
            return GenerateReportDetailOrGroupChild(column, _query.GetDataSource(column.Fields[0].DataSourceKey));
        }

        /// <summary>
        /// Populates the Leaf nodes for corresponding reportdetail node
        /// </summary>
        /// <param name="column"></param>
        /// <returns>Leaf node populated with the corresponding reportcoulmn</returns>
        protected ReportTreeViewItem GenerateReportDetailOrGroupChild(Column column, DataSource columnDataSource)
        {
            // Builds a leaf for a regular column with fields, and a managed node otherwise.
            string nodeLabel = AtlasQueryHelper.GetVisibleColumnLabel(column, _host.Client);

            // Special columns and columns without fields fall through to a managed node labelled
            // with the column's own label.
            if (column.ColumnType != ColumnType.Special)
            {
                if (!column.Fields.Count.Equals(0))
                {
                    string relatedFieldName = column.Fields[0].RelatedFieldName;

                    // A related field adds its label from the related data source's Aot, or its
                    // raw name when that Aot lacks it, so "Customer" with related label "Name"
                    // shows "Customer (Name)".
                    if (relatedFieldName != null)
                    {
                        string relatedDataSourceName = column.Fields[0].RelatedDataSourceName;
                        Aot subAot = _host.Client.AotByName(_query.DataConnection.Name, relatedDataSourceName);

                        string relatedFieldLabel = subAot.Fields.ContainsKey(relatedFieldName)
                            ? subAot.Fields[relatedFieldName].Attributes["Label"] : relatedFieldName;

                        nodeLabel = nodeLabel + " (" + relatedFieldLabel + ")";
                    }

                    ReportTreeViewItem item;
                    // Icon precedence: a sort order wins, then the first field's aggregation, then
                    // the column's own icon.
                    if (column.SortOrder == SortOrder.None)
                    {
                        if (column.Fields[0].Aggregation == Aggregation.None)
                        {
                            item = new ReportTreeViewItem(column.Icon, nodeLabel, NodeType.LeafNode);
                        }
                        else
                        {
                            item = new ReportTreeViewItem(column.Fields[0].Aggregation.ToString(), nodeLabel, NodeType.LeafNode);
                        }
                    }
                    else
                    {
                        item = new ReportTreeViewItem(column.SortOrder.ToString(), nodeLabel, NodeType.LeafNode);
                    }

                    // For related fields the edit box starts with the bare column label rather
                    // than the combined text.
                    if (relatedFieldName != null)
                    {
                        item.NodeTextBox.Text = column.Label;
                    }

                    AttachEvents(item, nodeLabel, column, columnDataSource);
                    return item;
                }
            }


            // Special columns and columns without fields end here.
            ReportTreeViewItem newItem = new ReportTreeViewItem(MANAGED_COLUMN, column.Label, NodeType.Managed);
            AttachEvents(newItem, nodeLabel, column, columnDataSource);
            return newItem;
        }

        /// <summary>
        /// One total cell per report column, appended in the same order, which sets up the
        /// positional match later edits rely on.
        /// </summary>
        protected void AddReportTotal(ReportTreeViewItem reportTotal, ReportTreeViewItem reportDetailNode)
        {
            foreach(ReportTreeViewItem leaf in reportDetailNode.Items)
            {
                reportTotal.Items.Add(GenerateTotalNode(leaf.ReportColumn));
            }
        }

        /// <summary>
        /// Adds one subtotal node per top-level group, filled from the group's footer columns and
        /// linked both ways. Groups A and B yield totals added as B then A because the list is
        /// reversed.
        /// </summary>
        protected void AddReportGroupTotals(ReportTreeViewItem reportTotal)
        {
            List<ReportTreeViewItem> groupList = new List<ReportTreeViewItem>();

            // Adds a seperate Group Total node for each group
            foreach (ReportTreeViewItem node in treeView.Items)
            {
                // Only top-level groups are seen here.
                if (node.ReportNodeType == NodeType.ReportGroup)
                {
                    ReportTreeViewItem groupTotal = new ReportTreeViewItem(((NodeType)NodeType.ReportGroupTotal).ToString(), string.Format(@"{0}{1} {2}", REPORT_SUB_TOTAL_HEADER, ":", node.ReportColumn.Label), NodeType.ReportGroupTotal);
                    AttachEvents(groupTotal, null, null, null);
                    node.ReportTotalItem = reportTotal;
                    groupTotal.ReportGroupItem = node;

                    // Populate the Group Total with Totals
                    foreach (Column reportGroupcol in node.ReportColumn.FooterColumns)
                    {
                        groupTotal.Items.Add(GenerateTotalNode(reportGroupcol));
                    }

                    groupList.Add(groupTotal);
                }
            }

            // Reversing puts the last group's total first, the order MoveGroup and
            // DeleteGroupHeader expect.
            groupList.Reverse();
            foreach (ReportTreeViewItem item in groupList)
            {
                treeView.Items.Add(item);
            }
        }

        /// <summary>
        /// Picks the total cell from the column's own aggregation, not its field's. Sum and Count
        /// give visible cells with a checkbox; a ReportHeader gives a hidden Text cell; anything
        /// else a hidden Blank cell.
        /// </summary>
        protected ReportTreeViewItem GenerateTotalNode(Column column)
        {
            ReportTreeViewItem item;
            if (column.Aggregation == Aggregation.Sum)
            {
                item = new ReportTreeViewItem(SUM_HEADER, SUM_HEADER, NodeType.Aggregation, column, true);
            }
            else if (column.Aggregation == Aggregation.Count)
            {
                item = new ReportTreeViewItem(COUNT_HEADER, COUNT_HEADER, NodeType.Aggregation, column, true);
            }
            else if (column.Attributes.ContainsKey(ColumnAttributes.ReportHeader))
            {
                item = new ReportTreeViewItem(TEXT_HEADER, column.Attributes[ColumnAttributes.ReportHeader], NodeType.Text, column);
                item.Visibility = Visibility.Collapsed;
            }
            else
            {
                item = new ReportTreeViewItem(BLANK_IMAGE, BLANK_HEADER, NodeType.Blank, column);
                item.Visibility = Visibility.Collapsed;
            }

            AttachEvents(item, null, null, null);
            return item;
        }

        /// <summary>
        /// Sets the context menu, the stored column and data source, and the input handlers by node
        /// type. Only group, leaf and managed nodes keep the column, and managed nodes get no data
        /// source.
        /// </summary>
        protected virtual void AttachEvents(ReportTreeViewItem item, string itemLabel, Column reportColumn, DataSource dataSource)
        {
            switch (item.ReportNodeType)
            {
                case NodeType.ReportTitle:
                    item.ContextMenu = ReportTitleContextMenu();
                   break;

                case NodeType.ReportDetail:
                    item.IsExpanded = true;
                    item.ContextMenu = this.ReportDetailContextMenu();
                    break;

                case NodeType.ReportGroup:
                    // Group nodes start collapsed, while report columns and the report total start
                    // expanded.
                    item.Ds = dataSource;
                    item.ReportColumn = reportColumn;
                    item.IsExpanded = false;
                    item.ContextMenu = ReportGroupContextMenu();
                    break;

                case NodeType.ReportTotal:
                    item.IsExpanded = true;
                    item.ContextMenu = this.ReportTotalContextMenu();
                    break;

                case NodeType.ReportGroupTotal:
                    item.IsExpanded = false;
                    item.ContextMenu = this.ReportTotalContextMenu();
                    break;

                // Leaves get rename handlers: click, lost focus and F2 all feed the label editing
                // code below.
                case NodeType.LeafNode:
                    item.ContextMenu = ColumnSelectedContextMenu(reportColumn, itemLabel, false);

                    // The leaf menu is moved below the node when it opens.
                    if (item.ContextMenu != null)
                    {
                        item.ContextMenu.Opened += ContextMenu_Loaded;
                    }
                    item.ReportColumn = reportColumn;
                    item.Ds = dataSource;
                    item.MouseLeftButtonUp += new MouseButtonEventHandler(TextNodeMouseLeftButtonUp);
                    item.NodeTextBox.LostFocus += new RoutedEventHandler(NodeTextBoxLostFocus);
                    item.KeyDown += TreeNode_KeyDown;
                    break;

                // Managed nodes get the same rename handlers as leaves but a menu built for
                // managed columns.
                case NodeType.Managed:
                    item.ContextMenu = ColumnSelectedContextMenu(reportColumn, itemLabel, true);
                    item.ReportColumn = reportColumn;
                    item.MouseLeftButtonUp += new MouseButtonEventHandler(TextNodeMouseLeftButtonUp);
                    item.NodeTextBox.LostFocus += new RoutedEventHandler(NodeTextBoxLostFocus);
                    item.KeyDown += TreeNode_KeyDown;
                    break;

                case NodeType.Totals:
                    break;

                case NodeType.CrossTabReportTotal:
                    break;
                case NodeType.CrossTabReportGroupTotal:
                    break;
                case NodeType.NewGroup:
                    break;
                case NodeType.Aggregation:
                    break;
                case NodeType.TopNBasis:
                    break;
            }

            // Any node with a menu selects itself on right-click, so menu commands act on the
            // clicked node through SelectedNode.
            if (item.ContextMenu != null)
            {
                item.MouseRightButtonDown += new MouseButtonEventHandler(Node_MouseRightButtonDown);
            }
        }

        /// <summary>
        /// F2 starts renaming like a second click does, showing the edit box in place of the text
        /// and focusing it.
        /// </summary>
        void TreeNode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                ReportTreeViewItem item = (ReportTreeViewItem)sender;
                if (item.NodeTextBox.Visibility != Visibility.Visible)
                {
                    _previousSelectedItem = item;
                    item.NodeTextBlock.Visibility = Visibility.Hidden;
                    item.NodeTextBox.Visibility = Visibility.Visible;
                    item.NodeTextBox.KeyDown += new KeyEventHandler(NodeTextBox_KeyDown);
                    item.NodeTextBox.KeyUp += new KeyEventHandler(NodeTextBox_KeyUp);
                    item.NodeTextBox.Focus();
                }
            }
        }
        #endregion

        #region Node textbox event handlers
        /// <summary>
        /// When context menu opens up, places the menu below the selected node
        /// </summary>
        void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // Only when something is selected does the menu open below the node.
            if (SelectedNode != null)
            {
                ((ContextMenu)sender).Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            }
        }

        /// <summary>
        /// Applies the edited label when the node textbox loses focus
        /// </summary>
        /// <param name="e"></param>
        void NodeTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Commits an inline rename on _previousSelectedItem, not on the sender's node. It is
            // also called on Return.
            TextBox text = (TextBox)sender;

            // Surrounding spaces are trimmed, so "  Total Sales " becomes "Total Sales".
            string newLabel = text.Text.Trim();

            // The text before the first unsaved rename is kept in UndoText once; later renames
            // leave it alone until it is cleared.
            if (!_previousSelectedItem.Text.Equals(newLabel))
            {
                if (_previousSelectedItem.UndoText == null)
                {
                    _previousSelectedItem.UndoText = _previousSelectedItem.Text;
                }
                UpdateColumnLabel(newLabel, _previousSelectedItem, _host.Client);
            }

            // An empty label falls back to the first field's label on the shown text, and UndoText
            // is cleared.
            if (string.IsNullOrEmpty(newLabel) && _previousSelectedItem != null && _previousSelectedItem.ReportColumn != null 
                && _previousSelectedItem.ReportColumn.Fields.Count > 0 && !String.IsNullOrEmpty(_previousSelectedItem.ReportColumn.Fields[0].Label))
            {
                newLabel = _previousSelectedItem.ReportColumn.Fields[0].Label;
                _previousSelectedItem.UndoText = null;
                _previousSelectedItem.NodeTextBlock.Text = newLabel;
            }

            // The edit box is hidden and the plain text shown again in every case.
            text.Visibility = Visibility.Hidden;
            _previousSelectedItem.NodeTextBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stores the raw text as CustomLabel and shows it in the edit box. Text starting with "@"
        /// is resolved through the client's label lookup before display, and a related field's
        /// label is appended in parentheses, so "Amount" with related label "Currency" shows
        /// "Amount (Currency)".
        /// </summary>
        public static void UpdateColumnLabel(string text, ReportTreeViewItem columnNode, ClientServiceResilientProxy client)
        {
            // The raw entry is kept, so the edit box keeps showing a "@" reference rather than its
            // resolved text.
            columnNode.CustomLabel = text;

            if (text.StartsWith("@"))
            {
                text = client.GetLabelByLanguage(text.Trim(), null);
            }

            Column column = columnNode.ReportColumn;
            // The edit box shows the raw text, while the text block and Text below get the
            // resolved, combined text.
            columnNode.NodeTextBox.Text = columnNode.CustomLabel;

            if (column.Fields != null  && column.Fields.Count > 0)
            {
                string relatedFieldName = column.Fields[0].RelatedFieldName;

                // Unlike GenerateReportDetailOrGroupChild, this reads the related field's label
                // without checking that the Aot holds it.
                if (relatedFieldName != null)
                {
                    string relatedDataSourceName = column.Fields[0].RelatedDataSourceName;
                    Aot subAot = client.AotByName(_query.DataConnection.Name, relatedDataSourceName);
                    string relatedFieldLabel = subAot.Fields[relatedFieldName].Attributes["Label"];
                    text = string.Format("{0} ({1})", text, relatedFieldLabel);
                }
            }

            columnNode.NodeTextBlock.Text = text;
            columnNode.Text = text;
        }

        /// <summary>
        /// A click on a node that was already selected enters edit mode; any click records the node
        /// as the one to edit.
        /// </summary>
        private void TextNodeMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReportTreeViewItem item = (ReportTreeViewItem)sender;

            // A first click changes the selection, so the selection handler has already stored the
            // old node and the test fails.
            if (_previousSelectedItem == item)
            {
                item.NodeTextBlock.Visibility = Visibility.Hidden;
                item.NodeTextBox.Visibility = Visibility.Visible;
                item.NodeTextBox.KeyDown += new KeyEventHandler(NodeTextBox_KeyDown);
                item.NodeTextBox.KeyUp += new KeyEventHandler(NodeTextBox_KeyUp);
                item.NodeTextBox.Focus();
            }

            // Updated after the test so the next click on the same node starts editing.
            _previousSelectedItem = item;
        }

        /// <summary>
        /// When Backspace empties the edit box, the label to restore is remembered unless an undo
        /// text already exists.
        /// </summary>
        void NodeTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Back:
                    if (_previousSelectedItem != null && string.IsNullOrEmpty(((TextBox)sender).Text))
                    {
                        // An existing undo text is kept, so the oldest label survives repeated
                        // edits.
                        if (_previousSelectedItem.UndoText != null) return;

                        // Managed nodes restore to the managed column caption, and other nodes
                        // restore to their first field's label.
                        if (_previousSelectedItem.ReportNodeType == NodeType.Managed)
                        {
                            _previousSelectedItem.UndoText = MANAGED_COLUMN;
                        }
                        else if (_previousSelectedItem.ReportColumn != null && _previousSelectedItem.ReportColumn.Fields.Count > 0)
                        {
                            _previousSelectedItem.UndoText = _previousSelectedItem.ReportColumn.Fields[0].Label;
                        }
                    }
                    break;
            }  
        }

        /// <summary>
        /// Return commits the edit through the lost-focus handler; Escape discards it.
        /// </summary>
        void NodeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    this.NodeTextBoxLostFocus(sender, e);
                    break;

                case Key.Escape:
                    // Escape resets the box to the shown text, so the column label is left
                    // untouched.
                    _previousSelectedItem.NodeTextBox.Text = _previousSelectedItem.NodeTextBlock.Text;
                    _previousSelectedItem.NodeTextBox.Visibility = Visibility.Hidden;
                    _previousSelectedItem.NodeTextBlock.Visibility = Visibility.Visible;
                    break;
            }
        }

        public void RestoreNode()
        {
            // Does nothing unless a rename is pending. It restores the first field's label, or the
            // text kept before the rename when the column has no fields.
            if (_previousSelectedItem != null && _previousSelectedItem.UndoText != null)
            {
                string restoreLabel = _previousSelectedItem.ReportColumn.Fields.Count > 0
                    ? _previousSelectedItem.ReportColumn.Fields[0].Label : _previousSelectedItem.UndoText;
                UpdateColumnLabel(restoreLabel, _previousSelectedItem, _host.Client);
                // Clearing UndoText means a second restore does nothing until another rename
                // happens.
                _previousSelectedItem.UndoText = null;
            }
        }
        #endregion
        
        #region ContextMenus

        /// <summary>
        /// Selects and focuses the node on right-click before its menu opens. Marking the event
        /// handled stops it bubbling to enclosing nodes, which carry the same handler and would
        /// otherwise select themselves instead.
        /// </summary>
        internal static void Node_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((ReportTreeViewItem)sender).IsSelected = true;
            ((ReportTreeViewItem)sender).Focus();
            e.Handled = true;
        }

        /// <summary>
        /// The title menu offers only report properties.
        /// </summary>
        private static ContextMenu ReportTitleContextMenu()
        {
            ContextMenu cMenu = new ContextMenu();
            MenuItem mi = new MenuItem();

            mi.Command = _reportPropertiesCmd.Command;
            cMenu.Items.Add(mi);

            return cMenu;
        }

        /// <summary>
        /// Opens the modal report properties dialog on the stored query and the title node, so
        /// changes land on both.
        /// </summary>
        public void ReportProperties()
        {
            ReportProperties properties = new ReportProperties(_query, _reportTitleNode, _host);
            properties.ShowDialog();
        }

        /// <summary>
        /// The report columns menu offers add/remove fields and adding a managed column.
        /// </summary>
        protected virtual ContextMenu ReportDetailContextMenu()
        {
            ContextMenu cMenu = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Command = _addRemoveField.Command;
            cMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = ADD_MANAGED_COLUMN;
            mi.Click += new RoutedEventHandler(AddManagedColumn_Clicked);
            cMenu.Items.Add(mi);

            return cMenu;
        }

        /// <summary>
        /// Adds nodes that are not associated with the SelectColumn form but validation queries using Managed: followed by a validation function name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddManagedColumn_Clicked(object sender, RoutedEventArgs e)
        {
            // A managed column is a Special column whose validation string starts as its label;
            // the user renames it to change the validation.
            Column column = new Column(ColumnType.Special, MANAGED_COLUMN, 0);
            // The validation string is set to the column's label.
            column.Attributes[ColumnAttributes.ValidationString] = column.Label;

            ReportTreeViewItem node = new ReportTreeViewItem(MANAGED_COLUMN, column.Label, NodeType.Managed);
            AttachEvents(node, null, column, null);

            // The new node is appended under the selected node, which is the report columns node
            // or a group holding this menu.
            SelectedNode.Items.Add(node);

            //Auto generates the necessary total nodes
            ReportTreeViewItem reportTotal = SelectedNode.ReportTotalItem;
            // Total cells are appended to the selected node's report total and to every group
            // total, keeping positions aligned.
            UpdateTotals(column, reportTotal, GetReportGroupTotals());
        }

        /// <summary>
        /// The group menu offers field editing, moving fields to report columns, deleting the
        /// group, moving the group up or down and group properties.
        /// </summary>
        protected static ContextMenu ReportGroupContextMenu()
        {
            ContextMenu cMenu = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Command = _addRemoveField.Command;
            cMenu.Items.Add(mi);

            Separator sep = new Separator();
            cMenu.Items.Add(sep);

            mi = new MenuItem();
            mi.Command = _moveFieldsToReportDetailCmd.Command;
            cMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Command = _deleteGroupHeaderCmd.Command;
            cMenu.Items.Add(mi);

            sep = new Separator();
            cMenu.Items.Add(sep);

            mi = new MenuItem();
            mi.Header = MOVE_GROUP_UP;
            // Menu item names are the captions with spaces removed, for example "MoveGroupUp".
            mi.Name = MOVE_GROUP_UP.Replace(" ", "");
            Image i = new Image();
            i.Source = ClientUtility.ImageGet(MOVE_FIELD_UP_ICON);
            mi.Icon = i;
            mi.Command = _moveNodeCmd.Command;
            mi.CommandParameter = true;
            cMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = MOVE_GROUP_DOWN;
            mi.Name = MOVE_GROUP_DOWN.Replace(" ", "");
            i = new Image();
            i.Source = ClientUtility.ImageGet(MOVE_FIELD_DOWN_ICON);
            mi.Icon = i;
            mi.Command = _moveNodeCmd.Command;
            mi.CommandParameter = false;
            cMenu.Items.Add(mi);
            sep = new Separator();
            cMenu.Items.Add(sep);

            mi = new MenuItem();
            mi.Command = _groupPropertiesCmd.Command;
            cMenu.Items.Add(mi);

            return cMenu;
        }

        /// <summary>
        /// Collects every column node from the groups and report columns for the properties dialog
        /// to browse. The chosen node is put first if it wasn't found in that list.
        /// </summary>
        public void ColumnProperties(ReportTreeViewItem columnNode)
        {
            var reportColumnNodes = this.GetReportGroupNodes();
            var list = new List<ReportTreeViewItem>();

            foreach (ReportTreeViewItem node in reportColumnNodes)
            {
                AtlasUserContentControlReportColumnSelection.GetColumnNodes(node, list);
            }
        
            AtlasUserContentControlReportColumnSelection.GetColumnNodes(this.ReportDetailNode, list);

            // Nodes outside report columns and groups can still be opened, since they are inserted
            // at the front.
            if (!list.Contains(columnNode))
            {
                list.Insert(0, columnNode);
            }

            ReportColumnProperties properties = new ReportColumnProperties(_query, columnNode, list, _host);
            properties.ShowDialog();
        }

        /// <summary>
        /// Depth-first walk that collects leaves holding a column and all managed nodes; a null
        /// item is ignored.
        /// </summary>
        private static void GetColumnNodes(ReportTreeViewItem item, List<ReportTreeViewItem> columnNodes)
        {
            if (item != null)
            {
                if ((item.ReportNodeType == NodeType.LeafNode && item.ReportColumn != null) || item.ReportNodeType == NodeType.Managed)
                {
                    columnNodes.Add(item);
                }

                foreach (ReportTreeViewItem child in item.Items)
                {
                    AtlasUserContentControlReportColumnSelection.GetColumnNodes(child, columnNodes);
                }
            }
        }


        /// <summary>
        /// Opens the group dialog with the chosen group and all top-level groups.
        /// </summary>
        public void GroupProperties(ReportTreeViewItem groupNode)
        {
            List<ReportTreeViewItem> reportColumnNodes = this.GetReportGroupNodes();
            ReportGroupProperties properties = new ReportGroupProperties(groupNode, _host, reportColumnNodes);
            properties.ShowDialog();
        }

        /// <summary>
        /// Swaps a group with its neighbour and moves its subtotal to keep group totals in reverse
        /// group order. The last group's total sits at top level and the others sit in Totals ahead
        /// of the report total.
        /// </summary>
        public virtual void MoveGroup(bool moveUp, ReportTreeViewItem nodeToMove)
        {
            ItemsControl parent = (ItemsControl)nodeToMove.Parent;
            int nodeToMoveIndex = parent.Items.IndexOf(nodeToMove);
            // The group's own subtotal, which has to move along with it.
            ReportTreeViewItem childToMove = nodeToMove.ReportGroupTotalItem;

            if (moveUp)
            {
                // Moving up requires a group directly above; the title at index 0 blocks the first
                // group.
                if (CanMoveUp(nodeToMove))
                {       
                    parent.Items.Remove(nodeToMove);
                    parent.Items.Insert(nodeToMoveIndex - 1, nodeToMove);
                
                    ReportTreeViewItem totalsNode = GetReportTotalNode();

                    // For groups G1, G2, G3 with Totals holding T2, T1 and the report total,
                    // moving G2 up swaps T2 and T1, giving T1, T2.
                    if (totalsNode.Items.Contains(childToMove))
                    {
                        int childToMoveIndex = totalsNode.Items.IndexOf(childToMove);
                        totalsNode.Items.Remove(childToMove);
                        totalsNode.Items.Insert(childToMoveIndex + 1, childToMove);
                    }
                    else //inserts onto the 2nd row of report total
                    {
                        // Moving the last group up swaps its top-level total with the first total
                        // in Totals. G3 up gives T2 at top level and Totals holding T3, T1.
                        int parentNodeIndex = parent.Items.IndexOf(childToMove); 
                        parent.Items.Remove(childToMove);

                        object swapTarget = totalsNode.Items[0];
                        totalsNode.Items.Remove(swapTarget);
                        totalsNode.Items.Insert(0, childToMove);

                        parent.Items.Insert(parentNodeIndex, swapTarget);
                    } 
    
                    
                }
            }
            else
            {
                // Moving down requires a group directly below; the placeholder after the last
                // group blocks it.
                if (CanMoveDown(nodeToMove))
                {
                    parent.Items.Remove(nodeToMove);
                    parent.Items.Insert(nodeToMoveIndex + 1, nodeToMove);

                    ReportTreeViewItem totalsNode = GetReportTotalNode();
                    // A total first in Totals belongs to the group just above the last one. Moving
                    // that group down swaps its total with the top-level one.
                    if (totalsNode.Items.IndexOf(childToMove) == 0)
                    {
                        ReportTreeViewItem groupNode = GetReportGroupTotalNode();
                        int groupIndex = treeView.Items.IndexOf(groupNode);

                        totalsNode.Items.Remove(childToMove);
                        treeView.Items.Insert(groupIndex, childToMove);

                        treeView.Items.Remove(groupNode);
                        totalsNode.Items.Insert(0, groupNode);
                    }
                    else
                    {
                        int childToMoveIndex = totalsNode.Items.IndexOf(childToMove);
                        totalsNode.Items.Remove(childToMove);
                        totalsNode.Items.Insert(childToMoveIndex - 1, childToMove);
                    }
                    
                }
            }

            // The moved group is reselected so repeated clicks keep moving it.
            nodeToMove.IsSelected = true;
            nodeToMove.Focus();
            UpdateTreeViewIcons();
        }

        /// <summary>
        /// True only when the node directly above is a group.
        /// </summary>
        protected bool CanMoveUp(ReportTreeViewItem groupNode)
        {
            bool canMoveUp = false;

            int groupNodeIndex = treeView.Items.IndexOf(groupNode);
            // Assumes the group isn't at index 0, which holds since the title is there.
            ReportTreeViewItem upperNode = (ReportTreeViewItem)treeView.Items[groupNodeIndex - 1];

            if (upperNode.ReportNodeType == NodeType.ReportGroup)
            {
                canMoveUp = true;
            }

            return canMoveUp;
        }
        /// <summary>
        /// True only when the node directly below is a group.
        /// </summary>
        protected bool CanMoveDown(ReportTreeViewItem groupNode)
        {
            bool canMoveDown = false;

            int groupNodeIndex = treeView.Items.IndexOf(groupNode);
            ReportTreeViewItem lowerNode = (ReportTreeViewItem)treeView.Items[groupNodeIndex + 1];

            if (lowerNode.ReportNodeType == NodeType.ReportGroup)
            {
                canMoveDown = true;
            }

            return canMoveDown;
        }

        /// <summary>
        /// Moves a group's fields into report columns, skipping any whose first field key is
        /// already there. It then deletes the group and pushes numeric columns to the end. For
        /// example, with Name in report columns and a group holding Name and City, only City is
        /// added.
        /// </summary>
        public virtual void MoveFieldsToReportDetail()
        {
            List<string> currentRows = new List<string>();
            foreach (ReportTreeViewItem treeItem in ReportDetailNode.Items)
            {
                // Special columns have no field key and are left out of the duplicate check.
                if (treeItem.ReportColumn.ColumnType != ColumnType.Special)
                {
                    currentRows.Add(treeItem.ReportColumn.Fields[0].Key);
                }
            }

            List<ReportTreeViewItem> groupTotals = this.GetReportGroupTotals();
            foreach (ReportTreeViewItem item in SelectedNode.Items)
            {
                Column column = item.ReportColumn;

                // Every child of the selected group is expected to have a first field.
                if (!currentRows.Contains(column.Fields[0].Key))
                {
                    this.ReportDetailNode.Items.Add(GenerateReportDetailOrGroupChild(column));
                    UpdateTotals(column, SelectedNode.ReportTotalItem, groupTotals);
                }
            }

            // The group is deleted after its fields have been copied, and the numeric columns are
            // then regrouped at the end.
            DeleteGroupHeader(SelectedNode);
            ReorderNumericNodes();
        }

        /// <summary>
        /// Removes a group and its subtotal while keeping total order. Deleting a top-level
        /// subtotal promotes the first total in Totals; deleting one inside Totals just removes it.
        /// Totals is removed once one group is left.
        /// </summary>
        public virtual void DeleteGroupHeader(ReportTreeViewItem reportGroupNode)
        {
            treeView.Items.Remove(reportGroupNode);

            // A top-level subtotal means this was the last group.
            if (treeView.Items.Contains(reportGroupNode.ReportGroupTotalItem))
            {
                int index = treeView.Items.IndexOf(reportGroupNode.ReportGroupTotalItem);
                treeView.Items.Remove(reportGroupNode.ReportGroupTotalItem);

                int count = this.GroupCount();
                // With groups left, the first total in Totals moves into the freed top-level slot.
                if (count > 0)
                {
                    ReportTreeViewItem reportTotal = this.GetReportTotalNode();
                    object child = reportTotal.Items[0];
                    reportTotal.Items.Remove(child);

                    treeView.Items.Insert(index, child);
                    // With one group left, Totals holds only the report total, which replaces the
                    // Totals node at its position. For groups G1, G2, deleting G2 leaves T1 and
                    // the report total at top level.
                    if (GroupCount() == 1)
                    {
                        int parentIndex = treeView.Items.IndexOf(reportTotal);
                        object theChild = reportTotal.Items[0];
                        reportTotal.Items.Remove(theChild);

                        treeView.Items.Remove(reportTotal);
                        treeView.Items.Insert(parentIndex, theChild);
                    }
                }
            }
            else if (TotalsExist())
            {
                // Deleting a group whose total sat inside Totals removes just that total.
                ReportTreeViewItem totalNode = GetReportTotalNode();
                totalNode.Items.Remove(reportGroupNode.ReportGroupTotalItem);
                // When only the report total remains, Totals is removed and the report total goes
                // to the end of the tree.
                if (totalNode.Items.Count == 1) //delete totals node
                {
                    totalNode.Items.Remove(reportGroupNode.ReportTotalItem);
                    treeView.Items.Remove(totalNode);
                    treeView.Items.Add(reportGroupNode.ReportTotalItem);
                }
            }
        }

        /// <summary>
        /// True when the first top-level total node is the Totals container.
        /// </summary>
        private bool TotalsExist()
        {
            return (GetReportTotalNode().ReportNodeType == NodeType.Totals);
        }

        /// <summary>
        /// Group totals and the report total share this menu.
        /// </summary>
        protected ContextMenu ReportTotalContextMenu()
        {
            ContextMenu cMenu = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = MODIFY_REPORT_TOTAL;
            mi.Click += new RoutedEventHandler(ModifyReportTotal_Clicked);
            cMenu.Items.Add(mi);

            return cMenu;
        }

        /// <summary>
        /// Opens the field selector for the selected report columns node or group; a selected leaf
        /// uses its parent. The dialog applies its choice through AddRemoveFieldApply. Any
        /// exception is shown and logged, and the cursor is always reset.
        /// </summary>
        public virtual void AddRemoveField()
        {

            try
            {
                this.Cursor = Cursors.Wait;

                ReportTreeViewItem tvi = SelectedNode;
                // A selected leaf is replaced by its parent.
                if (tvi.ReportNodeType != NodeType.ReportDetail && tvi.ReportNodeType != NodeType.ReportGroup)
                {
                    tvi = (ReportTreeViewItem)tvi.Parent;
                }

                AddRemoveField frmAddRemField = new AddRemoveField(_query.DataConnection.Name, tvi, _host, false, true, null);

                frmAddRemField.FormDescription = AtlasLabelResource.GetLabel("@LBL355");
                // The selector reports its choice through FieldsUpdated, which goes straight into
                // AddRemoveFieldApply.
                frmAddRemField.FieldsUpdated += AddRemoveFieldApply;
                frmAddRemField.FormTitle = AtlasLabelResource.GetLabel("@LBL342");
                frmAddRemField.ShowDialog();
           

                this.Cursor = Cursors.Arrow;
            }
            catch(Exception except)
            {
                var errorMessage = string.Format("Failed to show field selector: {0}", except.Message);
                MessageBox.Show(errorMessage, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                AtlasEventLog.Write(errorMessage, except);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Opens the report total dialog with every group total and the report total, so one edit
        /// can reach all total rows.
        /// </summary>
        internal void ModifyReportTotal_Clicked(object sender, RoutedEventArgs e)
        {
            List<ReportTreeViewItem> groupTotals = this.GetReportGroupTotals();
            groupTotals.Add(ReportDetailNode.ReportTotalItem);

            ReportTotal reportTotal = new ReportTotal(_host.Client, SelectedNode, groupTotals, _host);
            reportTotal.ShowDialog();
        }


        /// <summary>
        /// Add or removes fields inside report and report group based on the selection of  dialog
        /// </summary>
        /// <param name="selectedNodes">List of nodes that are selected in the FieldSelector Dialog</param>
        /// <param name="reportNode">Node that is selected when the user is selecting the field </param>
        protected virtual void AddRemoveFieldApply(List<ReportTreeViewItem> selectedNodes, ReportTreeViewItem reportNode)
        {
            // Matches the node's children to the selector's result. Regular columns not chosen are
            // removed along with their output fields, and chosen ones already present stay. The
            // remaining chosen columns are appended.
            var isReportDetail = reportNode.ReportNodeType == NodeType.ReportDetail;
            List<ReportTreeViewItem> removeNode = new List<ReportTreeViewItem>();

            var oldColumns = new List<Column>();

            // The chosen columns go into a list, and columns that already exist are struck off it
            // below, so what remains is only new columns.
            foreach (ReportTreeViewItem item in selectedNodes)
            {
                oldColumns.Add(item.ReportColumn);
            }

            // Remove existing record
            foreach (ReportTreeViewItem item in reportNode.Items)
            {
                Column col = item.ReportColumn;
                // Matching is by Column equality.
                if (!oldColumns.Contains(col))
                {
                    // Managed columns survive even when not chosen, because the selector doesn't
                    // list them.
                    if (col.ColumnType != ColumnType.Special)
                    {
                        removeNode.Add(item);
                        foreach (FieldOutputField field in col.Fields)
                        {
                            item.Ds.OutputFields.Remove(field.Key);
                        }
                    }
                }
                else
                {
                    oldColumns.Remove(col);
                }
            }

            // Only report columns have total rows to update; a group's children are headers
            // without totals.
            ReportTreeViewItem reportTotal = reportNode.ReportTotalItem;

            List<ReportTreeViewItem> tmpList = new List<ReportTreeViewItem>();
            // The group totals are read once before the loop.
            if (isReportDetail)
            {
                tmpList = GetReportGroupTotals();
            }

            //removes any associated total nodes
            foreach (ReportTreeViewItem node in removeNode)
            {
                // The index is read afresh for each removal so later removals still match the
                // shifted total rows. For report columns A, B, C with B removed, cell 1 goes from
                // each total row.
                int index = reportNode.Items.IndexOf(node);

                reportNode.Items.Remove(node);

                if (isReportDetail)
                {
                    reportTotal.Items.RemoveAt(index);
                    foreach (ReportTreeViewItem groupTotal in tmpList)
                    {
                        groupTotal.Items.RemoveAt(index);
                    }
                }
            }

            // Add new record
            foreach (ReportTreeViewItem selectedNode in selectedNodes)
            {
                Column col = selectedNode.ReportColumn;
                // Only columns left in the list are new.
                if (oldColumns.Contains(col))
                {
                    string nodeLabel = col.Label;

                    // A related column or related field adds its label in parentheses, looked up
                    // in the related Aot when present and otherwise the raw field name.
                    if (selectedNode.RelatedColumn != null)
                    {
                        nodeLabel = string.Format("{0} ({1})", nodeLabel, selectedNode.RelatedColumn.Label);
                    }
                    else if (col.Fields[0].RelatedFieldName != null)
                    {
                        AtlasClientServiceAppShared.ClientServiceResilientProxy _client = _host.Client;
                        Aot aot = _client.AotByName(_query.DataConnection.Name, col.Fields[0].RelatedDataSourceName);
                        string fieldLabel;
                        if (aot.Fields.ContainsKey(col.Fields[0].RelatedFieldName))
                        {
                            fieldLabel = aot.Fields[col.Fields[0].RelatedFieldName].Attributes["Label"];
                        }
                        else
                        {
                            fieldLabel = col.Fields[0].RelatedFieldName;
                        }
                        
                        nodeLabel = string.Format("{0} ({1})", nodeLabel, fieldLabel);
                    }

                    ReportTreeViewItem item = new ReportTreeViewItem(col.Icon, nodeLabel, NodeType.LeafNode);
                    this.AttachEvents(item, nodeLabel, col, selectedNode.Ds);
                    item.RelatedColumn = selectedNode.RelatedColumn;

                    // For related fields the edit box starts with the bare column label.
                    if (selectedNode.RelatedColumn != null || col.Fields[0].RelatedFieldName != null)
                    {
                        item.NodeTextBox.Text = selectedNode.ReportColumn.Label;
                    }

                    // Numeric defaults and icon changes are applied before the node is added.
                    this.PreprocessAddedReportItem(item);
                    reportNode.Items.Add(item);

                    if (isReportDetail)
                    {
                        UpdateTotals(col, reportTotal, tmpList);
                    }
                }
            }
            // A group left without fields is deleted along with its total.
            if (!isReportDetail && reportNode.Items.Count == 0)
            {
                DeleteGroupHeader(reportNode);
            }
        }

        protected ReportTreeViewItem FindReportTreeViewItem(ReportTreeViewItem criteria, ItemsControl itemsControl)
        {
            ReportTreeViewItem search = null;

            return search;
        }


        /// <summary>
        /// Gives a new numeric column from the primary data source a default Sum. Aggregated types
        /// set Sum on both column and field and show the Sum icon; SimpleList sets Sum on the
        /// column only and shows an icon for the field type.
        /// </summary>
        protected virtual void PreprocessAddedReportItem(ReportTreeViewItem item)
        {
            //if numeric field, default sum
            if (item.ReportColumn.Fields[0].isNumeric() && string.IsNullOrEmpty(item.ReportColumn.Fields[0].RelatedDataSourceName))
            {
                Aggregation aggregation = Aggregation.None;
                string nodeType = item.ImageStr;
                // Other query types keep the node's current image key, though the icon is still
                // reset.
                switch (_host.QueryType)
                {
                    case QueryType.CrossTab:
                    case QueryType.PivotTable:
                    case QueryType.ReportSummary:
                        aggregation = Aggregation.Sum;
                        nodeType = aggregation.ToString();
                        item.ReportColumn.Aggregation = aggregation;
                        item.ReportColumn.Fields[0].Aggregation = aggregation;
                        break;
                    // In lists the field keeps no aggregation, so the column doesn't make
                    // UpdateQuery pick an aggregated type.
                    case QueryType.SimpleList:
                        item.ReportColumn.Aggregation = Aggregation.Sum;
                        nodeType = item.ReportColumn.Fields[0].Type;
                        break;
                }

                //change the icon
                AtlasUserControlHelper.ChangeIcon(item, nodeType);
            }

        }

        /// <summary>
        /// Appends a total cell for column to the report total and a separate copy to each group
        /// total, so the caller must also append the column at the end of its parent.
        /// </summary>
        protected void UpdateTotals(Column column, ReportTreeViewItem reportTotal, List<ReportTreeViewItem> groupTotalList)
        {
            ReportTreeViewItem node = GenerateTotalNode(column);
            reportTotal.Items.Add(node);

            foreach (ReportTreeViewItem item in groupTotalList)
            {
                // Each group total receives its own copy with a fresh Column, so changing one
                // total's aggregation leaves the others unchanged.
                item.Items.Add(GenerateCopyOfReportTotalChild(node));
            }
        }

        /// <summary>
        /// Builds a column menu. Regular columns get sort items and, unless numeric Real, grouping
        /// items. Managed columns get a remove item. Both end with move up, move down and
        /// properties.
        /// </summary>
        protected virtual ContextMenu ColumnSelectedContextMenu(Column reportColumn, string nodeLabel, bool managedColumn)
        {
            ContextMenu menu = new ContextMenu();
            MenuItem item = new MenuItem();
            item.Command = _addRemoveField.Command;
            menu.Items.Add(item);
            
            // Sort items carry names from the SortOrder members.
            if (!managedColumn)
            {
                Separator sep = new Separator();
                menu.Items.Add(sep);

                item = new MenuItem();
                item.Name = SortOrder.Ascending.ToString();
                Image i = new Image();
                i.Source = ClientUtility.ImageGet(SortOrder.Ascending.ToString());
                item.Icon = i;
                item.Command = _ascendingCmd.Command;
                menu.Items.Add(item);

                item = new MenuItem();
                item.Name = SortOrder.Descending.ToString();
                i = new Image();
                i.Source = ClientUtility.ImageGet(SortOrder.Descending.ToString());
                item.Icon = i;

                item.Command = _descendingCmd.Command;
                menu.Items.Add(item);

                item = new MenuItem();
                item.Name = SortOrder.None.ToString();
                item.Command = _removeSortingCmd.Command;
                menu.Items.Add(item);

                // Grouping is offered unless the first field is numeric and of type "Real"; an
                // Integer field shows it and a Real field does not.
                if (reportColumn != null && reportColumn.Fields.Count > 0)
                {
                    FieldOutputField field = reportColumn.Fields[0];
                    // A column without fields gets no grouping items.
                    if (!field.isNumeric() || !String.Equals(field.Type, "Real"))
                    {
                        sep = new Separator();
                        menu.Items.Add(sep);

                        item = new MenuItem();
                        item.Header = string.Format("{0} {1}", GROUP_BY, nodeLabel);
                        i = new Image();
                        i.Source = ClientUtility.ImageGet(NodeType.ReportGroup.ToString());
                        i.Height = i.Width = 16.0;
                        item.Icon = i;
                        item.Command = _groupByCmd.Command;
                        menu.Items.Add(item);

                        item = new MenuItem();
                        item.Command = _copyToGroup.Command;
                        menu.Items.Add(item);
                    }
                }
            }
            else
            {
                Separator sep = new Separator();
                menu.Items.Add(sep);

                item = new MenuItem();
                item.Header = REMOVE_MANAGED_COLUMN;
                item.Click += new RoutedEventHandler(RemoveManagedColumn_Clicked);
                menu.Items.Add(item);
            }
                

            // The move and properties items close every column menu.
            Separator sep2 = new Separator();
            menu.Items.Add(sep2);

            item = new MenuItem();
            item.Header = MOVE_FIELD_UP;
            item.Name = MOVE_FIELD_UP.Replace(" ", "");
            Image img = new Image();
            img.Source = ClientUtility.ImageGet(MOVE_FIELD_UP_ICON);
            item.Icon = img;
            item.Command = _moveNodeCmd.Command;
            item.CommandParameter = true;
            menu.Items.Add(item);

            item = new MenuItem();
            item.Header = MOVE_FIELD_DOWN;
            item.Name = MOVE_FIELD_DOWN.Replace(" ", "");
            img = new Image();
            img.Source = ClientUtility.ImageGet(MOVE_FIELD_DOWN_ICON);
            item.Icon = img;
            item.Command = _moveNodeCmd.Command;
            item.CommandParameter = false;
            menu.Items.Add(item);

            item = new MenuItem();
            item.Command = ColumnPropertiesCmd.Command;
            menu.Items.Add(item);

            return menu;
        }

        /// <summary>
        /// Removes the selected managed node and the total cell at the same index in its parent's
        /// report total and in every group total long enough to have one.
        /// </summary>
        private void RemoveManagedColumn_Clicked(object sender, RoutedEventArgs e)
        {
            ReportTreeViewItem parent = (ReportTreeViewItem)SelectedNode.Parent;
            int index = parent.Items.IndexOf(SelectedNode);

            parent.Items.Remove(SelectedNode);

            //removes from report total and all grouptotals
            parent.ReportTotalItem.Items.RemoveAt(index);
            // Group totals shorter than the index are skipped, since removing at that index would
            // throw.
            foreach (ReportTreeViewItem totalItem in GetReportGroupTotals())
            {
                if (totalItem.Items.Count > index)
                {
                    totalItem.Items.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Creates a group from the selected leaf's first field. When removeField is true the leaf
        /// moves out of report columns with its total cells; otherwise it is copied. The new group
        /// goes just below the title and its subtotal is placed to keep reverse group order.
        /// </summary>
        public virtual void GroupBy(bool removeField)
        {
            ReportTreeViewItem node = SelectedNode;
            ReportTreeViewItem grandParent = (ReportTreeViewItem)node.Parent;
            ReportTreeViewItem reportTotal = grandParent.ReportTotalItem;

            // Only report columns have total cells to remove alongside the field.
            if (removeField)
            {
                int index = grandParent.Items.IndexOf(node);
                grandParent.Items.Remove(node);

                // The cell at the field's index is taken before removal and then removed from each
                // group total and the report total.
                if (grandParent.ReportNodeType == NodeType.ReportDetail)
                {
                    ReportTreeViewItem item = (ReportTreeViewItem)reportTotal.Items[index];
                    foreach (ReportTreeViewItem groupTotal in GetReportGroupTotals())
                    {
                        groupTotal.Items.RemoveAt(index);
                    }
                    reportTotal.Items.Remove(item);
                }
            }

            // The group column is built fresh from the field with order 0.
            Column column = new Column(node.ReportColumn.Fields[0], 0);
            ReportTreeViewItem groupNode = new ReportTreeViewItem(((NodeType)NodeType.ReportGroup).ToString(), string.Format(@"{0}{1} {2}", GROUP_HEADER, ":", column.Label), NodeType.ReportGroup);
            AttachEvents(groupNode, null, column, node.Ds);
            // The flag is set after AttachEvents, which stored this same column object.
            column.Group = true;
            groupNode.ReportTotalItem = reportTotal;
   
            
            // The new group's subtotal starts as a copy of every report total cell, so it lines up
            // with report columns.
            ReportTreeViewItem report = new ReportTreeViewItem(((NodeType)NodeType.ReportGroupTotal).ToString(), string.Format(@"{0}{1} {2}", REPORT_SUB_TOTAL_HEADER, ":", groupNode.ReportColumn.Label), NodeType.ReportGroupTotal);
            AttachEvents(report, null, null, null);

            //Copies in a Group Total of the Report Totals Node
            foreach (ReportTreeViewItem child in reportTotal.Items)
            {
                report.Items.Add(GenerateCopyOfReportTotalChild(child));
            }

            report.ReportGroupItem = groupNode;
         
            ReportTreeViewItem totalsNode;
            // Existing groups are counted before the new group node is inserted.
            if (GroupCount() > 0)
            {
                if (TotalsExist())
                {
                    totalsNode = GetReportTotalNode();
                    // The new group is first, so its total goes last in Totals, just ahead of the
                    // report total.
                    totalsNode.Items.Insert(totalsNode.Items.Count - 1, report);
                }
                else
                {
                    // The first group already has a top-level total, so the new total and the
                    // report total are wrapped in a new Totals node.
                    totalsNode = new ReportTreeViewItem(SUM_IMAGE, TOTALS, NodeType.Totals);
                    
                    AttachEvents(totalsNode, null, null, null);
                    totalsNode.Items.Add(report);
                    treeView.Items.Remove(reportTotal);
                    totalsNode.Items.Add(reportTotal);
                    treeView.Items.Add(totalsNode);
                }
            }
            else
            {
                // With no groups before, the subtotal sits right above the report total.
                treeView.Items.Insert(treeView.Items.IndexOf(reportTotal), report);

            }
            
            // Index 1 is directly below the title, making the new group the first group.
            treeView.Items.Insert(1, groupNode);
            
            ReportTreeViewItem groupChildNode = node;

            // Copying builds a new leaf for a new column; moving reuses the removed leaf itself.
            if (!removeField)
            {
                groupChildNode = this.GenerateReportDetailOrGroupChild(new Column(node.ReportColumn.Fields[0], 0));
            }
            
            groupNode.Items.Add(groupChildNode);

            UpdateTreeViewIcons();
        }

        /// <summary>
        /// Gets all numeric columns from children that have a parent of type reportdetail, reportgroup, or columnbasis
        /// </summary>
        /// <param name="parent">immediate parent of the columns to be retrieved</param>
        /// <param name="primaryDataSourceOnly">When true, related columns will not be retrieved</param>
        protected static List<ReportTreeViewItem> GetNumericColumnsFromChildren(ReportTreeViewItem parent, bool primaryDataSourceOnly)
        {
            // Collects direct children whose first field is numeric and whose column is an
            // AXField. When primaryDataSourceOnly is true, related fields are left out.
            List<ReportTreeViewItem> columns = new List<ReportTreeViewItem>();
            foreach (ReportTreeViewItem node in parent.Items)
            {
                if (node.ReportColumn != null && node.ReportColumn.Fields.Count > 0 )
                {
                    if (node.ReportColumn.Fields[0].isNumeric() && node.ReportColumn.ColumnType == ColumnType.AXField)
                    {
                        // A related field is recognised by a non-null related data source name.
                        if (!primaryDataSourceOnly || node.ReportColumn.Fields[0].RelatedDataSourceName == null)
                        {
                            columns.Add(node);
                        }
                    }
                }
                
            }

            return columns;
        }

        /// <summary>
        /// Finds the report total node within the treeview
        /// </summary>
        protected ReportTreeViewItem GetReportTotalNode()
        {
            ReportTreeViewItem node = null;

            // Returns the first top-level ReportTotal or Totals node; the report total inside
            // Totals isn't searched.
            foreach (ReportTreeViewItem item in treeView.Items)
            {
                if (item.ReportNodeType == NodeType.ReportTotal || item.ReportNodeType == NodeType.Totals)
                {
                    node = item;
                    break;
                }
            }

            return node;
        }

        /// <summary>
        /// Finds the group report total node within the treeview. Might result in inaccurate results.
        /// </summary>
        protected ReportTreeViewItem GetReportGroupTotalNode()
        {
            ReportTreeViewItem node = null;

            // Returns the first top-level group total, which is the one belonging to the last
            // group.
            foreach (ReportTreeViewItem item in treeView.Items)
            {
                if (item.ReportNodeType == NodeType.ReportGroupTotal)
                {
                    node = item;
                    break;
                }
            }

            return node;
        }

        /// <summary>
        /// Gets a list of all Report Group nodes
        /// </summary>
        protected List<ReportTreeViewItem> GetReportGroupNodes()
        {
            List<ReportTreeViewItem> reportColumnNodes = new List<ReportTreeViewItem>();
            // Only top-level nodes are checked, where group nodes live.
            foreach (ReportTreeViewItem node in treeView.Items)
            {
                if (node.ReportNodeType == NodeType.ReportGroup)
                {
                    reportColumnNodes.Add(node);
                }
            }

            return reportColumnNodes;
        }

        /// <summary>
        /// Gets a list of all group totals nodes
        /// </summary>
        protected List<ReportTreeViewItem> GetReportGroupTotals()
        {
            List<ReportTreeViewItem> groupTotalNodes = new List<ReportTreeViewItem>();
            // Lists group totals in tree order, top-level first and then those inside Totals,
            // which is reverse group order: T3, T2, T1 for groups G1 to G3.
            foreach (ReportTreeViewItem node in treeView.Items)
            {
                if (node.ReportNodeType == NodeType.ReportGroupTotal)
                {
                    groupTotalNodes.Add(node);
                }
                else if (node.ReportNodeType == NodeType.Totals)
                {
                    foreach (ReportTreeViewItem child in node.Items)
                    {
                        if (child.ReportNodeType == NodeType.ReportGroupTotal)
                        {
                            groupTotalNodes.Add(child);
                        }
                    }
                }
            }
            return groupTotalNodes;
        }

        /// <summary>
        /// Gets the amount of report groups
        /// </summary>
        protected int GroupCount()
        {
            int count = 0;
            // Counts top-level group nodes only.
            foreach (ReportTreeViewItem node in treeView.Items)
            {
                if (node.ReportNodeType == NodeType.ReportGroup)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Creates a copy of a report total child
        /// </summary>
        private ReportTreeViewItem GenerateCopyOfReportTotalChild(ReportTreeViewItem reportTotalChild)
        {
            // Builds a copy of a total cell with a new Column, the same image, text and type, and
            // the same checkbox state and visibility.
            Column copyOfchild = GenerateCopyOfColumn(reportTotalChild.ReportColumn);
            ReportTreeViewItem newNode;
            // Sum and Count cells carry a checkbox whose state is copied; other cells are built
            // without one.
            if (reportTotalChild.NodeCheckBox != null)
            {
                bool isChecked = (bool)reportTotalChild.NodeCheckBox.IsChecked;
                newNode = new ReportTreeViewItem(reportTotalChild.ImageStr, reportTotalChild.Text, reportTotalChild.ReportNodeType, copyOfchild, isChecked);
            }
            else
            {
                newNode = new ReportTreeViewItem(reportTotalChild.ImageStr, reportTotalChild.Text, reportTotalChild.ReportNodeType, copyOfchild);
            }

            // Hidden Text and Blank cells stay hidden in the copy.
            newNode.Visibility = reportTotalChild.Visibility;
            AttachEvents(newNode, null, null, null);

            return newNode;
        }

        /// <summary>
        /// Creates a copy of a column that has same label and expression, but not associated to the same query
        /// </summary>
        protected static Column GenerateCopyOfColumn(Column column)
        {
            Column copyOfColumn;
            // Copies a column from its type and label for Special columns, or from its first field
            // otherwise. Only order and aggregation are carried over, and this code copies no
            // attributes such as ReportHeader.
            if (column.ColumnType == ColumnType.Special)
            {
                copyOfColumn = new Column(column.ColumnType, column.Label, column.Order);
            }
            else
            {
                copyOfColumn = new Column(column.Fields[0], column.Order);
            }

            // The column aggregation is copied, which GenerateTotalNode reads when choosing the
            // cell type.
            copyOfColumn.Aggregation = column.Aggregation;

            return copyOfColumn;
        }

        /// <summary>
        /// Moves a field one place within report columns or a group. For report columns the
        /// matching cell in the report total and every group total moves the same way. Nodes with
        /// other parents are only reselected.
        /// </summary>
        public void MoveField(bool moveUp, ReportTreeViewItem nodeToMove)
        {
            ReportTreeViewItem parent = (ReportTreeViewItem)nodeToMove.Parent;
            //gets total and group totals child
            if (parent.ReportNodeType == NodeType.ReportDetail || parent.ReportNodeType == NodeType.ReportGroup)
            {
                // For report columns A, B, C, moving C up gives A, C, B, and each total row swaps
                // cells 2 and 1 to match.
                int nodeToMoveIndex = parent.Items.IndexOf(nodeToMove);

                // Group children are headers with no total cells, so only the node moves.
                bool isHeaderNode = parent.ReportNodeType == NodeType.ReportGroup;
                ReportTreeViewItem reportTotal = parent.ReportTotalItem;
                if (moveUp)
                {
                    // The first node can't move up.
                    if (nodeToMoveIndex != 0)
                    {
                        parent.Items.Remove(nodeToMove);
                        parent.Items.Insert(nodeToMoveIndex - 1, nodeToMove);

                        // Report column total cells are moved at the same index as their column.
                        if (!isHeaderNode)
                        {   
                            ReportTreeViewItem child = (ReportTreeViewItem)reportTotal.Items[nodeToMoveIndex];
                            reportTotal.Items.Remove(child);
                            reportTotal.Items.Insert(nodeToMoveIndex - 1, child);

                            foreach (ReportTreeViewItem item in GetReportGroupTotals())
                            {
                                ReportTreeViewItem child2 = (ReportTreeViewItem)item.Items[nodeToMoveIndex];
                                item.Items.Remove(child2);
                                item.Items.Insert(nodeToMoveIndex - 1, child2);
                            }
                        }
                    }
                }
                else
                {
                    // The last node can't move down.
                    if (nodeToMoveIndex < (parent.Items.Count - 1))
                    {
                        parent.Items.Remove(nodeToMove);
                        parent.Items.Insert(nodeToMoveIndex + 1, nodeToMove);

                        if (!isHeaderNode)
                        {
                            ReportTreeViewItem child = (ReportTreeViewItem)reportTotal.Items[nodeToMoveIndex];
                            reportTotal.Items.Remove(child);
                            reportTotal.Items.Insert(nodeToMoveIndex + 1, child);

                            foreach (ReportTreeViewItem item in GetReportGroupTotals())
                            {
                                ReportTreeViewItem child2 = (ReportTreeViewItem)item.Items[nodeToMoveIndex];
                                item.Items.Remove(child2);
                                item.Items.Insert(nodeToMoveIndex + 1, child2);
                            }
                        }
                    }
                }
            }

            nodeToMove.IsSelected = true;
            nodeToMove.Focus();
        }

        /// <summary>
        /// Sets the column's sort order and icon. A sort order shows its own icon; clearing it
        /// shows the first field's aggregation icon for an aggregated AXField column and the
        /// column's icon otherwise.
        /// </summary>
        public void ChangeSortOrder(ReportTreeViewItem selectedNode, SortOrder sortOrder)
        {
            string imageName;
            switch (sortOrder)
            {
                case SortOrder.None:
                    // For example, an AXField column with Sum shows the Sum icon once its sort is
                    // removed.
                    if (selectedNode.ReportColumn.ColumnType == ColumnType.AXField && 
                        selectedNode.ReportColumn.Fields[0].Aggregation != Aggregation.None)
                    {
                        imageName = selectedNode.ReportColumn.Fields[0].Aggregation.ToString();
                    }
                    else
                    {
                        imageName = selectedNode.ReportColumn.Icon;
                    }
                    break;
                default:
                    imageName = sortOrder.ToString();
                    break;
            }

            selectedNode.Icon = ClientUtility.IconGet(imageName);
            selectedNode.ReportColumn.SortOrder = sortOrder;
        }

        public void SetAggregation(ReportTreeViewItem selectedNode, Aggregation aggregation)
        {
            //sorting via report group takes precedence over aggregation
            if (selectedNode.ReportColumn.SortOrder == SortOrder.None)
            {
                // Only unsorted columns change, since a sort icon takes precedence; on a sorted
                // column neither icon nor aggregation changes. None shows the column's icon, and
                // any other value shows the aggregation's icon.
                string imageName;
                switch (aggregation)
                {
                    case Aggregation.None:
                        imageName = selectedNode.ReportColumn.Icon;
                        break;
                    default:
                        imageName = aggregation.ToString();
                        break;
                }

                selectedNode.Icon = ClientUtility.IconGet(imageName);
                selectedNode.ReportColumn.Fields[0].Aggregation = aggregation;
            }
        }

        /// <summary>
        /// Gets the 1st column basis node
        /// </summary>
        protected ReportTreeViewItem GetColumnBasisNode()
        {
           ReportTreeViewItem node = null;
            // Returns the first top-level ColumnBasis node, or null when there is none.
            foreach(ReportTreeViewItem item in treeView.Items)
            {
                if (item.ReportNodeType == NodeType.ColumnBasis)
                {
                    node = item;
                    break;
                }
            }

            return node;
        }

        /// <summary>
        /// Switches report style. The tree is written to the stored query, the query is adjusted
        /// for the new type, the tree is rebuilt, and then the host type is set, numeric columns
        /// reordered and icons refreshed.
        /// </summary>
        public void PerformQueryTransformation(QueryType queryType)
        {
            // The tree's current edits are saved to the stored query before it is transformed.
            this.UpdateControlQuery(_query);                   
            this.InitializeQuery(_query, queryType);
            this.RefreshContentControl(_query);
            
            // The rebuild just ran with the old host type, so the type is set now, before
            // ReorderNumericNodes reads it.
            _host.QueryType = queryType;
            this.ReorderNumericNodes();
            // Icons are refreshed again because the rebuild drew them for the old type.
            this.UpdateTreeViewIcons();
        }

        /// <summary>
        /// Moves the numeric nodes of the primary data source to the end of the report columns
        /// Occurs when switching from a simple list to an aggregate query type
        /// </summary>
        protected void ReorderNumericNodes()
        {
            // Lists leave column order alone; aggregated types move primary numeric columns to the
            // end of report columns with their total cells.
            bool isSimpleList = _host.QueryType.Equals(QueryType.SimpleList);

            if (!isSimpleList)
            {
                List<ReportTreeViewItem> numericColumns
                    = GetNumericColumnsFromChildren(ReportDetailNode, true); //currently displays the results without sorting by primary ds only first

                // Each pass moves the first numeric column in current order to the end, once per
                // numeric column, which keeps their relative order. Qty, Name, Price becomes Name,
                // Price, Qty and then Name, Qty, Price.
                for (int numericIndex = 0; numericIndex < numericColumns.Count; numericIndex++)
                {
                    foreach(ReportTreeViewItem node in ReportDetailNode.Items)
                    {
                        if (node.ReportColumn != null && node.ReportColumn.ColumnType == ColumnType.AXField 
                            && node.ReportColumn.Fields[0].isNumeric())
                        {
                            if (node.ReportColumn.Fields[0].RelatedDataSourceName == null)
                            {
                                int index = ReportDetailNode.Items.IndexOf(node);
                                // MoveField steps the node down one place at a time, keeping total
                                // rows aligned.
                                while (index < ReportDetailNode.Items.Count - 1)
                                {
                                    MoveField(false, node);
                                    index = ReportDetailNode.Items.IndexOf(node);
                                }

                                // The pass stops after one move, since the loop's collection has
                                // just been changed.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The title combines the content type's label with the host's query type label.
        /// </summary>
        private void TitleUpdate()
        {
            this.Title = string.Format(FORMAT_TITLE_ADDITIONAL_INFO, _contentTypeLabel[_contentType], 
                _host.QueryTypeToLabel(this.HostQueryType));     
        }

        /// <summary>
        /// Loads image based on query type
        /// </summary>
        /// <param name="queryType"></param>
        public static string LoadNodeImage(string nodeType, QueryType queryType)
        {
            
            // Adds the query type to an image key for the four report styles. Purchase and sales
            // journals use the list images, so "ReportGroup" with CrossTab gives
            // "ReportGroup_CrossTab" and with SalesJournal gives "ReportGroup_SimpleList".
            string nodeImage = nodeType;
            
            //replace custom querytype
            if (queryType == QueryType.PurchaseJournal || queryType == QueryType.SalesJournal)
            {
                queryType = QueryType.SimpleList;
            }

            // Other query types keep the bare key.
            switch (queryType)
            {
                case QueryType.SimpleList: 
                case QueryType.ReportSummary: 
                case QueryType.CrossTab: 
                case QueryType.PivotTable:
                    nodeImage = string.Format(@"{0}_{1}", nodeType, queryType);
                    break;
                default:
                    break;
            }

            return nodeImage;
        }

        /// <summary>
        /// Updates the TreeView Icons related to the SummaryStyle Query Panel
        /// </summary>
        /// <param name="tvi"></param>
        public void UpdateAggregationIcons(TreeViewItem tvi)
        {
            //should always be two nodes. One row and one column.
            if (tvi.Items.Count == 2)
            {
                ((ReportTreeViewItem)tvi.Items[0]).ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(IMAGE_SUMCOL, _host.QueryType));
                ((ReportTreeViewItem)tvi.Items[1]).ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(IMAGE_SUMROW, _host.QueryType));
            }
        }

        #region Icon updaters

        /// <summary>
        /// Updates the TreeView Icons related to the Cross Tab Query Panel
        /// </summary>
        public void UpdateCrossTabIcons()
        {
            // Groups and the column basis are counted while walking in tree order; they come
            // before the totals, so the count is ready when totals are reached.
            int groupCount = 0;
            bool columnBasisExists = false;
            foreach (ReportTreeViewItem child in treeView.Items)
            {
                switch (child.ReportNodeType)
                {
                    case NodeType.ColumnBasis:
                        columnBasisExists = true;
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(child.ReportNodeType.ToString(), _host.QueryType));
                        break;
                    case NodeType.ReportGroup:
                        groupCount++;
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(child.ReportNodeType.ToString(), _host.QueryType));
                        break;
                    case NodeType.ReportTitle:
                    case NodeType.ReportDetail:
                    case NodeType.NewGroup:
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(child.ReportNodeType.ToString(), _host.QueryType));
                        break;

                    case NodeType.ReportGroupTotal:
                    case NodeType.CrossTabReportGroupTotal:
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(IMAGE_SUMROWCOL, _host.QueryType));
                        foreach (ReportTreeViewItem tmp in child.Items)
                        {
                            UpdateAggregationIcons(tmp);
                        }
                        break;
                    case NodeType.Totals:
                    case NodeType.ReportTotal:
                    case NodeType.CrossTabReportTotal:
                        // Totals show the row-only image when any group or column basis exists,
                        // and the row-and-column image otherwise.
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(((groupCount>0||columnBasisExists)?IMAGE_SUMROW:IMAGE_SUMROWCOL), _host.QueryType));
                        foreach (ReportTreeViewItem tmp in child.Items)
                        {
                            if (tmp.ReportNodeType == NodeType.ReportGroupTotal
                                || tmp.ReportNodeType == NodeType.CrossTabReportGroupTotal
                                || tmp.ReportNodeType == NodeType.ReportTotal
                                || tmp.ReportNodeType == NodeType.CrossTabReportTotal
                                || (tmp.ReportNodeType == NodeType.Totals)) //gets the leaf nodes found in the "Totals" node
                            {
                                tmp.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(IMAGE_SUMROW, _host.QueryType));
                            }

                            if (tmp.ReportNodeType == NodeType.Aggregation)
                            {
                                UpdateAggregationIcons(tmp);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the TreeView Icons related to the Summary Query Panel
        /// </summary>
        public void UpdateSummaryIcons()
        {
            // Same walk as the cross-tab version without a column basis; only groups pick the
            // total image.
            int groupCount = 0;
            foreach (ReportTreeViewItem child in treeView.Items)
            {
                switch (child.ReportNodeType)
                {
                    case NodeType.ReportGroup:
                        groupCount++;
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(child.ReportNodeType.ToString(), _host.QueryType));
                        break;
                    case NodeType.ReportTitle:
                    case NodeType.ReportDetail:
                    case NodeType.NewGroup:
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(child.ReportNodeType.ToString(), _host.QueryType));
                        break;

                    case NodeType.ReportGroupTotal:
                    case NodeType.CrossTabReportGroupTotal:
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(IMAGE_SUMROWCOL, _host.QueryType));
                        foreach (ReportTreeViewItem tmp in child.Items)
                        {
                            UpdateAggregationIcons(tmp);
                        }
                        break;
                    case NodeType.Totals:
                    case NodeType.ReportTotal:
                        // With a group, totals show the row-only image; without one, the
                        // row-and-column image.
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage((groupCount > 0 ? IMAGE_SUMROW : IMAGE_SUMROWCOL), _host.QueryType));
                        foreach (ReportTreeViewItem tmp in child.Items)
                        {
                            if (tmp.ReportNodeType == NodeType.ReportGroupTotal
                                || tmp.ReportNodeType == NodeType.CrossTabReportGroupTotal
                                || tmp.ReportNodeType == NodeType.ReportTotal
                                || tmp.ReportNodeType == NodeType.CrossTabReportTotal
                                || (tmp.ReportNodeType == NodeType.Totals)) //gets the leaf nodes found in the "Totals" node
                            {
                                tmp.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(IMAGE_SUMROW, _host.QueryType));
                            }

                            if (tmp.ReportNodeType == NodeType.Aggregation)
                            {
                                UpdateAggregationIcons(tmp);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the TreeView Icons related to the Lis Query Panel
        /// </summary>
        public void UpdateListIcons()
        {
            // In lists every total and group total shows the row-and-column image, and total cells
            // keep their icons.
            foreach (ReportTreeViewItem child in treeView.Items)
            {
                switch (child.ReportNodeType)
                {
                    case NodeType.ReportTitle:
                    case NodeType.ReportDetail:
                    case NodeType.ReportGroup:
                    case NodeType.NewGroup:
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(child.ReportNodeType.ToString(), _host.QueryType));
                        break;
                    case NodeType.ReportGroupTotal:
                    case NodeType.CrossTabReportGroupTotal:
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(IMAGE_SUMROWCOL, _host.QueryType));
                        break;
                    case NodeType.Totals:
                    case NodeType.ReportTotal:
                        child.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(IMAGE_SUMROWCOL, _host.QueryType));
                        foreach (ReportTreeViewItem tmp in child.Items)
                        {
                            if (tmp.ReportNodeType == NodeType.ReportGroupTotal
                                || tmp.ReportNodeType == NodeType.CrossTabReportGroupTotal
                                || tmp.ReportNodeType == NodeType.ReportTotal
                                || tmp.ReportNodeType == NodeType.CrossTabReportTotal
                                || (tmp.ReportNodeType == NodeType.Totals)) //gets the leaf nodes found in the "Totals" node
                            {
                                tmp.ChangeIcon(AtlasUserContentControlReportColumnSelection.LoadNodeImage(IMAGE_SUMROWCOL, _host.QueryType)); //the children of the totals are only copies of the 1st group total
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the TreeView Icons based on the QueryType
        /// </summary>
        public void UpdateTreeViewIcons()
        {
            // Dispatches on the host's query type; Kanban and unlisted types leave icons
            // unchanged.
            switch (_host.QueryType)
            {
                case QueryType.CrossTab:
                case QueryType.PivotTable:
                    this.UpdateCrossTabIcons();
                    break;

                case QueryType.ReportSummary:
                    this.UpdateSummaryIcons();
                    break;

                case QueryType.PurchaseJournal:
                case QueryType.SalesJournal:
                case QueryType.SimpleList:
                    this.UpdateListIcons();
                    break;

                case QueryType.Kanban:
                    break;
            }
        }

        #endregion

        public void ToggleShowSystemName(bool isShowSystemName)
        {
            this.UpdateReportTreeLabels(treeView);
        }

        private void UpdateReportTreeLabels(ItemsControl itemsControl)
        {
            foreach (ItemsControl individualItemsControl in itemsControl.Items)
            {
                UpdateReportTreeLabels(individualItemsControl);
            }
        }

        /// <summary>
        /// Builds a label from the column's first field. With system names shown it gives "Label
        /// (Name)", for example "Sales amount (SalesAmount)"; otherwise it gives the field label
        /// alone.
        /// </summary>
        private string GetDisplayableLabel(Column column, bool isShowSystemName)
        {
            var displayableLabel = column.Label;

            if (isShowSystemName)
            {
                displayableLabel = string.Format("{0} ({1})", column.Fields[0].Label, column.Fields[0].Name);
            }
            else
            {
                displayableLabel = column.Fields[0].Label;
            }

            return displayableLabel;
        }
        /// <summary>
        /// Reads the check state of the show-system-names menu item.
        /// </summary>
        private bool IsShowSystemName()
        {
            return showSystemName.IsChecked;
        }
        #endregion
 
    }
}
