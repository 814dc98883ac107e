/*
 * Hosts the designer for an upload template: a tree (trvUpload) shows the nodes of an
 * UploadDesignModelBase, and menus and buttons change the upload type, reorder fields, choose
 * fields, set column layout and open property dialogs. Queries move between the host and the model
 * through the QueryUpdated and UpdateQuery handlers; after a query arrives the model rebuilds its
 * hierarchy and the tree is re-pointed at its items. Field selection reuses one root
 * ReportTreeViewItem: it is filled from the selected node before the field dialog opens, then
 * refilled from what the dialog applies. A journal variant changes only one dialog flag, and
 * TreeViewItemModelBase gives tree nodes selection, expansion and enabled flags that raise change
 * notifications.
 */
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    using CyriRen.Atlas40.AtlasCommon;
    using CyriRen.Atlas40.AtlasCommon.Type;
    using CyriRen.Atlas40.AtlasCommon.UserInterface;
    using CyriRen.Atlas40.AtlasCommonClient;
    using CyriRen.Atlas40.UserControlsWPF.Common;
    using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using UserControlsWPF.StandAloneControl;

    public partial class AtlasUserContentControlDataUploadDesigner : AtlasUserContentControlBase
    {
        // ----------------- CONSTANTS ------------------ //
        private static string STR_PROPERTIES_ID = "@LBL215"; // Properties
        /// <summary>
        /// These ids, with the properties id above, are the keys handed to the label lookup in the
        /// static constructor, which copies each resolved text into the matching public field
        /// below.
        /// </summary>
        private static string STR_ADD_REMOVE_FIELDS_ID = "@LBL154"; // Add/Remove Fields
        private static string STR_MOVE_UP_ID = "@LBL267"; // Move Up
        private static string STR_MOVE_DOWN_ID = "@LBL268"; // Move Down
        private static string STR_SHOW_SYSTEM_NAME_ID = "@LBL226"; // Show System Name
        private static string STR_TYPE_ID = "@LBL185"; // Type
        private static string STR_EXPORT_ID = "@LBL113"; // Export
        private static string STR_FIELD_ID = "@LBL358"; // Fields
        private static string STR_VIEW_ID = "@LBL394"; // View
        /// <summary>
        /// Static field initializers run before the static constructor body, so these images and
        /// query-type labels exist before the context-menu labels are filled.
        /// </summary>
        public static BitmapImage IMAGE_MOVE_UP = ClientUtility.ImageGet("up");
        public static BitmapImage IMAGE_MOVE_DOWN = ClientUtility.ImageGet("down");
        public static string STR_INSERT = ClientHelper.GetQueryTypeLabel(QueryType.Insert);
        public static string STR_UPDATE = ClientHelper.GetQueryTypeLabel(QueryType.Update);
        public static string STR_FIND_REPLACE = ClientHelper.GetQueryTypeLabel(QueryType.FindReplace);

        
        // Context menu labels
        public static string STR_PROPERTIES;
        /// <summary>
        /// These stay null until the static constructor assigns them from the label lookup.
        /// </summary>
        public static string STR_ADD_REMOVE_FIELDS;
        public static string STR_MOVE_UP;
        public static string STR_MOVE_DOWN;
        public static string STR_SHOW_SYSTEM_NAME;
        public static string STR_TYPE;
        public static string STR_EXPORT;
        public static string STR_FIELD;
        public static string STR_VIEW;

        /// <summary>
        /// Each image is fetched by the enum name of its query type, so the image key follows the
        /// QueryType member name.
        /// </summary>
        public static BitmapImage IMAGE_UPLOAD_INSERT = ClientUtility.ImageGet(QueryType.Insert.ToString());
        public static BitmapImage IMAGE_UPLOAD_UPDATE = ClientUtility.ImageGet(QueryType.Update.ToString());
        public static BitmapImage IMAGE_UPLOAD_REPLACE = ClientUtility.ImageGet(QueryType.FindReplace.ToString());
        /// <summary>
        /// Backing store for UploadDesignModel; some methods use the field and others the property,
        /// which is the same value because the property does nothing extra.
        /// </summary>
        private UploadDesignModelBase _uploadDesignModel;
        /// <summary>
        /// Built once in the constructor and reused for every field dialog; its Items are cleared
        /// and rebuilt each time, so it never holds nodes from an earlier selection.
        /// </summary>
        private readonly ReportTreeViewItem _addRemoveFieldRootNode;

        // --------- OVERRIDDEN COMMANDS ----------------------- //
        private readonly CommandModel _propertiesCommand = new UploadDesignerPropertiesCommand(STR_PROPERTIES);
        /// <summary>
        /// Instance field initializers run only after the static constructor has finished, so both
        /// commands get the resolved labels rather than null.
        /// </summary>
        private readonly CommandModel _addRemoveFieldsCommand = new UploadDesignerAddRemoveFieldsCommand(STR_ADD_REMOVE_FIELDS);
        // ---------------------------------------------------------- //

        static AtlasUserContentControlDataUploadDesigner()
        {
            // Every id read from the result below must be in this list, since the assignments
            // index the result by id.
            var labels = AtlasLabelResource.GetLabels(new List<string>() 
            { 
                STR_PROPERTIES_ID, 
                STR_ADD_REMOVE_FIELDS_ID, 
                STR_MOVE_UP_ID, 
                STR_MOVE_DOWN_ID, 
                STR_SHOW_SYSTEM_NAME_ID, 
                STR_TYPE_ID, 
                STR_EXPORT_ID,
                STR_FIELD_ID,
                STR_VIEW_ID
            });

            STR_PROPERTIES = labels[STR_PROPERTIES_ID];
            STR_ADD_REMOVE_FIELDS = labels[STR_ADD_REMOVE_FIELDS_ID];
            STR_MOVE_UP = labels[STR_MOVE_UP_ID];
            STR_MOVE_DOWN = labels[STR_MOVE_DOWN_ID];
            STR_SHOW_SYSTEM_NAME = labels[STR_SHOW_SYSTEM_NAME_ID];
            STR_TYPE = labels[STR_TYPE_ID];
            STR_EXPORT = labels[STR_EXPORT_ID];
            STR_FIELD = labels[STR_FIELD_ID];
            STR_VIEW = labels[STR_VIEW_ID];
        }

        #region Constructor

        /// <summary>
        /// The order of steps matters: resources and the model come before InitializeComponent,
        /// named elements exist only after it, and the query handlers are attached last.
        /// </summary>
        public AtlasUserContentControlDataUploadDesigner(
            AtlasUserControlBase host,
            UploadDesignModelBase uploadDesignModel)
        {
            // Merged before InitializeComponent so the static resources that the XAML looks up in
            // this dictionary are present while the markup loads.
            this.Resources.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = new Uri("CyriRen.Atlas40.UserControlsWPF;component/UploadControlResources.xaml", UriKind.Relative)
            });

            UploadDesignModel = uploadDesignModel;

            InitializeComponent();

            // Must follow InitializeComponent, because the buttons and menu items it binds are
            // named XAML elements that are only created there.
            InitializeCommands();

            _host = host;
            // These handlers read _host, which is assigned just above, and the model, which was
            // assigned before the XAML loaded.
            QueryUpdated += new AtlasUserContentControlBaseQueryUpdated(DataUploadDesigner_QueryUpdated);
            UpdateQuery += new AtlasUserContentControlBaseUpdateQuery(DataUploadDesigner_UpdateQuery);
            ContentRefresh += new AtlasUserContentControlBaseContentRefresh(DataUploadDesigner_ContentRefresh);

            // Lets the type menu reflect the current upload type
            this.miType.DataContext = this.UploadDesignModel;

            // The binding has no explicit source, so it reads IsShowSystemName from the menu
            // item's DataContext, which the QueryUpdated handler sets to the model; TwoWay lets
            // ticking the item write the flag back.
            var binding = new System.Windows.Data.Binding("IsShowSystemName");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            this.miView_SystemName.SetBinding(MenuItem.IsCheckedProperty, binding);

            // The root has no type and is of kind ReportDetail; the children added later are of
            // kind LeafNode and carry a column.
            _addRemoveFieldRootNode = new ReportTreeViewItem(null, "root", NodeType.ReportDetail);
            ContentType = AtlasContentControlType.DataUpload;
        }

        #endregion

        public UploadDesignModelBase UploadDesignModel 
        {
            get { return _uploadDesignModel; }
            set { _uploadDesignModel = value; }
        }

        #region Event Handlers

        /// <summary>
        /// The model first takes in the query along with the host's query type, then rebuilds its
        /// hierarchy, and only then is the tree given the new DataItems, so the tree shows the
        /// rebuilt nodes.
        /// </summary>
        public void DataUploadDesigner_QueryUpdated(Query query)
        {
            this.UploadDesignModel.QueryUpdated(query, _host.QueryType);
            this.UploadDesignModel.BuildHierarchy();
            this.trvUpload.ItemsSource = this.UploadDesignModel.DataItems;
            // Both menus are re-pointed at the model so their bindings track the current upload
            // type and system-name flag.
            this.miType.DataContext = this.UploadDesignModel;
            this.miView_SystemName.DataContext = this.UploadDesignModel;
        }

        /// <summary>
        /// The reverse direction: the model writes its design state into the query the host passes
        /// in.
        /// </summary>
        public void DataUploadDesigner_UpdateQuery(Query query)
        {
            this.UploadDesignModel.UpdateQuery(query);
        }

        #endregion

        public void DataUploadDesigner_ContentRefresh()
        {
            // Do Nothing
        }

        /// <summary>
        /// The properties command is shared by a toolbar button and the type and field context
        /// menus, so all three run the same command; add/remove fields is bound here to the button
        /// only.
        /// </summary>
        private void InitializeCommands()
        {
            BindCommandToButton(cmdPropertiesButton, _propertiesCommand);
            BindCommandToMenu(miType_Properties, _propertiesCommand, STR_PROPERTIES);
            BindCommandToMenu(miField_Properties, _propertiesCommand, STR_PROPERTIES);

            BindCommandToButton(cmdAddRemoveFieldsButton, _addRemoveFieldsCommand);
        }

        /// <summary>
        /// Setting IsSelected on the node model makes a right-click select the item before its
        /// context menu acts on the selection. Marking the event handled stops it bubbling to
        /// ancestor tree items, which would otherwise select themselves as well. The cast throws if
        /// the item's DataContext is not a NodeDataModel.
        /// </summary>
        private void TreeViewItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Set focus for the treeview item when selecting it by right click
            ((NodeDataModel)((TreeViewItem)sender).DataContext).IsSelected = true;
            e.Handled = true;
        }

        #region Move Up / Move Down
        /// <summary>
        /// Only a selected UploadColumnNode can be moved; any other selection, or none, does
        /// nothing.
        /// </summary>
        private void UploadField_MoveFieldUp(object sender, RoutedEventArgs e)
        {
            var node = trvUpload.SelectedItem as UploadColumnNode;
            if (node != null)
            {
                this.UploadDesignModel.MoveFieldUp(node);
            }
        }
     
        private void UploadField_MoveFieldDown(object sender, RoutedEventArgs e)
        {
            var node = trvUpload.SelectedItem as UploadColumnNode;
            if (node != null)
            {
                this.UploadDesignModel.MoveFieldDown(node);
            }
        }
        #endregion

        #region Change mode (ADD, Update, Replace)

        public void SetInsertMode()
        {
            SetUploadTemplateMode(QueryType.Insert);
        }

        public void SetUpdateMode()
        {
            SetUploadTemplateMode(QueryType.Update);
        }

        public void SetReplaceMode()
        {
            SetUploadTemplateMode(QueryType.FindReplace);
        }

        /// <summary>
        /// The model's upload type is changed first, then each type menu item's IsChecked binding
        /// is made to re-read the model so the checks match the new type; items without a binding
        /// are skipped. The host is told of the new mode only when it is a main-table upload
        /// designer.
        /// </summary>
        public void SetUploadTemplateMode(QueryType queryType)
        {
            // Change mode
            this.UploadDesignModel.UploadType = queryType;

            // Refresh mode radio buttons
            var bindingExpression = this.miType_Insert.GetBindingExpression(MenuItem.IsCheckedProperty);

            if (bindingExpression != null)
                bindingExpression.UpdateTarget();

            bindingExpression = this.miType_Replace.GetBindingExpression(MenuItem.IsCheckedProperty);

            if (bindingExpression != null)
                bindingExpression.UpdateTarget();

            bindingExpression = this.miType_Update.GetBindingExpression(MenuItem.IsCheckedProperty);

            if (bindingExpression != null)
                bindingExpression.UpdateTarget();

            // Change Update from Router
            var mainUploadDesigner = this._host as AtlasUserControlBaseMainTableUploadDesigner;
            if (mainUploadDesigner != null)
            {
                mainUploadDesigner.ChangeUploadMode(queryType);
            }
        }

        private void Insert_Mode(object sender, RoutedEventArgs e)
        {
            SetInsertMode();
        }

        private void Update_Mode(object sender, RoutedEventArgs e)
        {
            SetUpdateMode();
        }

        private void Replace_Mode(object sender, RoutedEventArgs e)
        {
            SetReplaceMode();
        }

        #endregion

        #region AddRemoveFields

        private void AddRemoveFields_Clicked(object sender, RoutedEventArgs e)
        {
            AddRemoveField();
        }

        /// <summary>
        /// Shows the wait cursor, builds the root node from the current selection and opens the
        /// field dialog modally. FieldsUpdated is subscribed before ShowDialog so selections
        /// applied while the dialog is open reach AddRemoveFieldApply. A failure is shown and
        /// logged, and the finally block puts the arrow cursor back on every path.
        /// </summary>
        public virtual void AddRemoveField()
        {
            Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                var reportDetail = GenerateReportTreeViewItemFromModel();
                var frmAddRemoveFieldReportSummary = new AddRemoveField(
                    this.UploadDesignModel.ConnectionName,
                    reportDetail, 
                    _host, 
                    false, 
                    false,
                    null);

                frmAddRemoveFieldReportSummary.FormDescription = AtlasLabelResource.GetLabel("@LBL355");
                frmAddRemoveFieldReportSummary.FieldsUpdated += new FrmAddRemoveFieldApply(AddRemoveFieldApply);
                frmAddRemoveFieldReportSummary.ShowDialog();
            }
            catch (Exception e)
            {
                var message = string.Format("Failed to show field selector: {0}", e.Message);
                MessageBox.Show(message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Warning);
                AtlasEventLog.Write(message, e);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns the same shared root every time, after clearing its old children. The selection
        /// cast throws if the selected item is not an UploadNodeDataModel, while no selection
        /// passes null to the model's lookups. Each child from the model becomes a leaf that
        /// carries its column, and the root's Ds is set to that node's data source.
        /// </summary>
        protected ReportTreeViewItem GenerateReportTreeViewItemFromModel()
        {
            // Update the report details node so that it can refresh INCLUDE panels tree view
            var selectedJournalTreeViewItem = (UploadNodeDataModel)this.trvUpload.SelectedItem;
            _addRemoveFieldRootNode.Items.Clear();
            _addRemoveFieldRootNode.Ds = this.UploadDesignModel.GetDataSourceForNode(selectedJournalTreeViewItem);

            foreach (var child in this.UploadDesignModel.GetChildrenForNode(selectedJournalTreeViewItem))
            {
                // Convert to reference type so that ReportTreeViewItem can change its selected value
                var item = new ReportTreeViewItem(child.Type, child.Label, NodeType.LeafNode, child.Column);
                _addRemoveFieldRootNode.Items.Add(item);
            }

            return _addRemoveFieldRootNode;
        }

        /// <summary>
        /// Rebuilds the shared root from what the dialog applied and sends the columns to the model
        /// in the order the dialog gave them. For example, two selected nodes yield a list of two
        /// columns and two branches under the root, while an empty list leaves the root empty and
        /// passes an empty list to the model. The target is the node selected in the tree at the
        /// moment of the call.
        /// </summary>
        private void UpdateModelSelectionFromReportTreeViewItem(List<ReportTreeViewItem> selectedNodes)
        {
            // Empty all selected columns relating to journal report
            _addRemoveFieldRootNode.Items.Clear();

            // Loop throug selected leaf nodes (derive from report tree view item)
            List<Column> columns = new List<Column>();
            foreach (var node in selectedNodes)
            {
                var column = node.ReportColumn;
                columns.Add(column);
                AtlasUserControlHelper.AddTreeNodeToBranch(_addRemoveFieldRootNode.Items, node);
            }

            this.UploadDesignModel.UpdateSelectedFields(columns, (UploadNodeDataModel)this.trvUpload.SelectedItem);
        }

        /// <summary>
        /// Protected and virtual so a subclass can change how applied fields reach the model;
        /// reportNode is not read here.
        /// </summary>
        protected virtual void AddRemoveFieldApply(List<ReportTreeViewItem> selectedNodes, ReportTreeViewItem reportNode)
        {
            UpdateModelSelectionFromReportTreeViewItem(selectedNodes); 
        }

        #endregion

        #region Set number of columns to display fields

        /// <summary>
        /// Works out the column count from which menu item raised the event. For example,
        /// miField_Columns6 gives 6, so the model-wide NumColumns becomes 6 and this node's
        /// IsMultiColumns becomes true. Any other sender gives 1, which clears IsMultiColumns and
        /// leaves NumColumns unchanged. The hierarchy is rebuilt so the tree shows the new layout.
        /// </summary>
        private void SetFieldMultiColumns(object sender, RoutedEventArgs e)
        {
            var node = trvUpload.SelectedItem as UploadColumnNode;
            if (node != null)
            {
                int numberOfColumns = 1;

                if (sender == this.miField_Columns3) numberOfColumns = 3;
                else if (sender == this.miField_Columns6) numberOfColumns = 6;
                else if (sender == this.miField_Columns12) numberOfColumns = 12;

                bool isMultiColumns = numberOfColumns > 1;

                // For single view, leave it as the default number of columns.
                if (numberOfColumns > 1)
                    this.UploadDesignModel.NumColumns = numberOfColumns;

                node.ColumnProperties.IsMultiColumns = isMultiColumns;

                this.UploadDesignModel.BuildHierarchy();
            }
        }

        #endregion

        #region Default Value Expression

        /// <summary>
        /// Turns the field's default value into an expression that refers to the field itself, e.g.
        /// a node named Amount gets "=Amount". The sender's DataContext must be an
        /// UploadColumnNode; a failed cast is logged and shown rather than thrown.
        /// </summary>
        private void ContextMenuEvent_InsertFieldName(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var item = (UploadColumnNode)((FrameworkElement)sender).DataContext;
                item.ColumnProperties.DefaultValue = "=" + item.Name;
            }
            catch (Exception ex)
            {
                ReportException("Unable to insert field name: " + ex.Message, ex);
            }
        }

        #endregion

        #region Panel and Column Properties
        
        /// <summary>
        /// Uses the model's ordered list of selected fields; when it is empty a notice is shown and
        /// no dialog opens. The dialog gets the model-wide column count, the query shared on the
        /// base class, the data source relations, and a callback it uses to report changes.
        /// </summary>
        public void ShowProperties_ColumnProperties()
        {
            List<UploadColumnNode> columns = _uploadDesignModel.GetOrderedSelectedFields();
            
            if (columns.Any())
            {
                Form.UploadColumnDesignerProperties frm = new UploadColumnDesignerProperties(
                    _host,
                    _uploadDesignModel.ConnectionName,
                    columns,
                    _uploadDesignModel.NumColumns,
                    UploadColumnPropertiesChanged,
                    AtlasUserContentControlBase._query,
                    _uploadDesignModel.GetDataSourcesRelations()
                );

                frm.ShowDialog();
            }
            else
            {
                MessageBox.Show("No columns found.\r\nUnable to proceed.", "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Opens the title properties dialog modally for the whole model, independent of the tree
        /// selection.
        /// </summary>
        public void ShowProperties_UploadTitle()
        {
            var frmTemplateProp = new UploadTitleDesignerProperties(_host, _uploadDesignModel);
            frmTemplateProp.ShowDialog();
        }

        /// <summary>
        /// Callback from the column properties dialog: the new count is stored model-wide and the
        /// hierarchy rebuilt so the tree reflects it.
        /// </summary>
        private void UploadColumnPropertiesChanged(int numColumns, UploadColumnNode affectedColumn)
        {
            // Show this in grid
            _uploadDesignModel.NumColumns = numColumns;

            // Refresh tree view
            _uploadDesignModel.BuildHierarchy();
        }

        /// <summary>
        /// Wraps the dialog so an exception is logged and shown instead of escaping the menu event.
        /// </summary>
        private void ContextMenuEvent_ShowTitleProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowProperties_UploadTitle();
            }
            catch (Exception ex)
            {
                ReportException("Failed to show template properties: " + ex.Message, ex);
            }
        }

        private void ContextMenuEvent_ShowColumnProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowProperties_ColumnProperties();
            }
            catch (Exception ex)
            {
                ReportException("Failed to show column properties: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Logs before the modal warning, so the entry is written even while the box is still open.
        /// </summary>
        private void ReportException(string message, Exception ex)
        {
            AtlasEventLog.Write(message, ex);
            MessageBox.Show(message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        #endregion

        }

    /// <summary>
    /// Journal upload designer that differs from its base only in how the field dialog is opened.
    /// </summary>
    public class AtlasUserContentControlJournalUploadDesigner : AtlasUserContentControlDataUploadDesigner
    {

        public AtlasUserContentControlJournalUploadDesigner(
            AtlasUserControlBase host,
            UploadDesignModelBase uploadDesignModel)
            : base(host, uploadDesignModel)
        {
        }


        /// <summary>
        /// Same flow as the base method, except that true is passed as the fifth dialog argument
        /// where the base passes false, and the wait cursor is set inside the try block.
        /// </summary>
        public override void AddRemoveField()
        {
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;

                var reportDetail = GenerateReportTreeViewItemFromModel();
                var frmAddRemoveFieldReportSummary = new AddRemoveField(
                    this.UploadDesignModel.ConnectionName,
                    reportDetail,
                    _host,
                    false,
                    true,
                    null);

                frmAddRemoveFieldReportSummary.FormDescription = AtlasLabelResource.GetLabel("@LBL355");
                frmAddRemoveFieldReportSummary.FieldsUpdated += new FrmAddRemoveFieldApply(AddRemoveFieldApply);
                frmAddRemoveFieldReportSummary.ShowDialog();
            }
            catch (Exception e)
            {
                var message = string.Format("Failed to show field selector: {0}", e.Message);
                MessageBox.Show(message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Warning);
                AtlasEventLog.Write(message, e);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

    }


    /// <summary>
    /// Base for tree node models whose three flags bind to tree items; IsEnabled starts true and
    /// the other two start false. Each setter raises PropertyChanged only when the value actually
    /// changes, so assigning the current value sends no notification.
    /// </summary>
    public class TreeViewItemModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        private const string IS_SELECTED = "IsSelected";
        private const string IS_EXPANDED = "IsExpanded";
        private const string IS_ENABLED = "IsEnabled";
        private bool _isSelected = false;
        private bool _isExpanded = false;
        private bool _isEnabled = true;


        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    // Writes the node's string form and the new selection value to the trace
                    // output on each selection change.
                    Trace.WriteLine("Node Type " + this + ": " + value);
                    _isSelected = value;
                    NotifyChanged(IS_SELECTED);
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyChanged(IS_EXPANDED);
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyChanged(IS_ENABLED);
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public so derived models can raise notifications for their own properties; with no
        /// subscribers it does nothing.
        /// </summary>
        public void NotifyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }

}
