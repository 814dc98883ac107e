/*
 * Extends the field selector with an expandable section that joins another table to the current
 * data source. The constructor builds that section in code: a "from" list holding the current
 * table's field names, a table list, a "to" list, and an add button. The table list is fetched on
 * a background worker the first time the section is expanded. Choosing a table fills the "to" list
 * with that table's fields. The button then passes the chosen table and join fields to
 * AddRemoveFieldControl.AddMainTableNode. The client proxy and the data source passed to the
 * constructor are kept so later handlers can reach them.
 */
using System.Windows.Controls;
using System.Windows;
using CyriRen.Atlas40.AtlasClientServiceApp;
using System.ComponentModel;
using CyriRen.Atlas40.UserControlsWPF.Common;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.AxType;
using System.Windows.Input;
using System.Linq;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// AddRemoveField is the main entry to the fieldgroup selector.
    /// This control will be added to Design/Filter node in TreeView
    /// </summary>
    /// 
    public class AddRemoveFieldExtendedDS : AddRemoveField
    {
        /// <summary>
        /// Used on the UI thread and also from the worker's DoWork handler, so the same proxy
        /// serves both threads.
        /// </summary>
        private ClientServiceResilientProxy _client;
        /// <summary>
        /// The table being extended: its Name gives the "from" field list and its Key locates the
        /// matching tree items when the button is clicked.
        /// </summary>
        private DataSource _dataSource;
        /// <summary>
        /// Fetches the table list off the UI thread. It is started only from OnExpandAddTable.
        /// </summary>
        private BackgroundWorker _dataSourceWorker;

        /// <summary>
        /// STR labels are internationalization names for label names
        /// </summary>
        private static string STR_FIELD_NAME_ID = "@SYS16033";
        private static string STR_JOIN_ID = "@SYS27866";
        private static string STR_REFERENCE_TABLE_NAME_ID = "@SYS68625";
        private static string STR_REFERENCE_FIELD_NAME_ID = "@SYS68631";
        private static string STR_ADD_DATASOURCE_ID = "@SYS2318";
        private static string STR_ADD_TABLE_ID = "@SYS96532";

        /// <summary>
        /// Get translated versions of these labels
        /// </summary>
        private static string STR_FIELD_NAME;
        private static string STR_JOIN;
        private static string STR_REFERENCE_TABLE_NAME;
        private static string STR_REFERENCE_FIELD_NAME;
        private static string STR_ADD_DATASOURCE;
        private static string STR_ADD_TABLE;

        /// <summary>
        /// Get all the string labels
        /// </summary>
        static AddRemoveFieldExtendedDS()
        {
            List<string> labelIds = new List<string>()
            {
                STR_FIELD_NAME_ID,
                STR_JOIN_ID,
                STR_REFERENCE_TABLE_NAME_ID,
                STR_REFERENCE_FIELD_NAME_ID,
                STR_ADD_DATASOURCE_ID,
                STR_ADD_TABLE_ID
            };

            // Runs once per type, before the first instance is built. Every id must be in the
            // returned dictionary, or the indexer throws KeyNotFoundException and the type cannot
            // initialize.
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(labelIds);
            STR_FIELD_NAME = labels[STR_FIELD_NAME_ID];
            STR_JOIN = labels[STR_JOIN_ID];
            STR_REFERENCE_TABLE_NAME = labels[STR_REFERENCE_TABLE_NAME_ID];
            STR_REFERENCE_FIELD_NAME = labels[STR_REFERENCE_FIELD_NAME_ID];
            STR_ADD_DATASOURCE = labels[STR_ADD_DATASOURCE_ID];
            STR_ADD_TABLE = labels[STR_ADD_TABLE_ID];
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AddRemoveFieldExtendedDS()
        {
            InitializeComponent();
            ResizeMode = ResizeMode.CanResize;
        }

        /// <summary>
        /// controls
        /// </summary>
        private CheckBox _extendedDsCheckBox;
        private ComboBox _lstDataSources;
        private Button _extendedDsButton;
        private ComboBox _lstJoinFromFields;
        private ComboBox _lstJoinToFields;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="client">ClientServiceResilientProxy</param>
        /// <param name="dataSource">DataSource object</param>
        /// <param name="reportDetailNode">Report tree node</param>
        /// <param name="host">User content</param>
        /// <param name="isShowFieldGroups">True if predefined fields are shown</param>
        /// <param name="isFilter">True if filter</param>
        public AddRemoveFieldExtendedDS(ClientServiceResilientProxy client, DataSource dataSource, ReportTreeViewItem reportDetailNode, AtlasUserControlBase host, bool isShowFieldGroups, bool isFilter)
            : base(client, dataSource, reportDetailNode, host, isShowFieldGroups, isFilter)
        {
            // Stored before anything else, because the AotTable call further down and every event
            // handler read these fields.
            _client = client;
            _dataSource = dataSource;

            // Both handlers are attached once here, and every later RunWorkerAsync call reuses
            // them.
            _dataSourceWorker = new BackgroundWorker();
            _dataSourceWorker.DoWork += new DoWorkEventHandler(RetrieveDataSourceList);
            _dataSourceWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RetrieveDataSourceListComplete);

            // title with label and button in an expandable node below to view data sources
            // on expand, we spawn another thread to retrieve data sources
            Label joinLabel = new Label()
            {
                Content = STR_ADD_TABLE,
                FontWeight = FontWeights.Bold
            };

            WrapPanel changeWrapPanel = new WrapPanel();
            
            changeWrapPanel.Children.Add(ClientUtility.IconGet("FieldPlus"));
            changeWrapPanel.Children.Add(new TextBlock()
            {
                Text = STR_ADD_DATASOURCE
            });

            //layouting has a row for the label/button and another row for the source/fields
            //gridMain is in the xaml
            gridMain.RowDefinitions.Add(new RowDefinition());
            gridMain.RowDefinitions.Add(new RowDefinition());

            GridLengthConverter lengthConverter = new GridLengthConverter();

            gridMain.RowDefinitions[1].Height = (GridLength)lengthConverter.ConvertFromString("Auto");

            // The expander starts collapsed, so the table list is not requested until the user
            // opens it.
            Expander addTableExpander = new Expander()
            {
                Header = joinLabel
            };

            addTableExpander.Expanded += OnExpandAddTable;

            gridMain.Children.Add(addTableExpander);
            Grid.SetRow(addTableExpander, 1);

            Grid tableGrid = new Grid();
            addTableExpander.Content = tableGrid;

            // Rows 0 to 3 pair a label with a combo box: from-field, join heading, table,
            // to-field. Row 4 holds the add button.
            tableGrid.RowDefinitions.Add(new RowDefinition());
            tableGrid.RowDefinitions.Add(new RowDefinition());
            tableGrid.RowDefinitions.Add(new RowDefinition());
            tableGrid.RowDefinitions.Add(new RowDefinition());
            tableGrid.RowDefinitions.Add(new RowDefinition());

            tableGrid.ColumnDefinitions.Add(new ColumnDefinition());
            tableGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Column 0 fits the labels, which get no column and so default to 0. Column 1
            // stretches the combo boxes over the remaining width.
            tableGrid.ColumnDefinitions[0].Width = (GridLength)lengthConverter.ConvertFromString("Auto");
            tableGrid.ColumnDefinitions[1].Width = (GridLength)lengthConverter.ConvertFromString("*");

            Label lblFieldName = new Label()
            {
                Content = STR_FIELD_NAME
            };

            Label lblJoin = new Label()
            {
                Content = STR_JOIN,
                FontWeight = FontWeights.Bold
            };

            Label lblRefTableName = new Label()
            {
                Content = STR_REFERENCE_TABLE_NAME
            };

            Label lblRefFieldName = new Label()
            {
                Content = STR_REFERENCE_FIELD_NAME
            };

            tableGrid.Children.Add(lblFieldName);
            tableGrid.Children.Add(lblJoin);
            tableGrid.Children.Add(lblRefTableName);
            tableGrid.Children.Add(lblRefFieldName);

            Grid.SetRow(lblFieldName, 0);
            Grid.SetRow(lblJoin, 1);
            Grid.SetRow(lblRefTableName, 2);
            Grid.SetRow(lblRefFieldName, 3);

            // Sits in row 2 beside the reference-table label. Each selection change reloads the
            // "to" field list.
            _lstDataSources = new ComboBox();
            _lstDataSources.SelectionChanged += ExtendedDsCombo_SelectionChanged;
            tableGrid.Children.Add(_lstDataSources);
            Grid.SetRow(_lstDataSources, 2);
            Grid.SetColumn(_lstDataSources, 1);

            _lstJoinFromFields = new ComboBox();
            // A synchronous server call made while the control is being built. The keys are sorted
            // with the default string comparison, so the list appears in name order.
            Aot tableAot = _client.AotTable(dataSource.Name);
            List<string> sortedKeys = tableAot.Fields.Keys.ToList();
            sortedKeys.Sort();

            ComboBoxItem cbi;

            foreach (string key in sortedKeys)
            {
                cbi = new ComboBoxItem();
                cbi.Content = key;
                _lstJoinFromFields.Items.Add(cbi);
            }

            tableGrid.Children.Add(_lstJoinFromFields);
            Grid.SetRow(_lstJoinFromFields, 0);
            Grid.SetColumn(_lstJoinFromFields, 1);

            _lstJoinToFields = new ComboBox();
            tableGrid.Children.Add(_lstJoinToFields);
            Grid.SetRow(_lstJoinToFields, 3);
            Grid.SetColumn(_lstJoinToFields, 1);


            {
                // The button row spans both columns and the button is right-aligned, so it sits
                // under the combo boxes.
                Grid buttonGrid = new Grid();
                tableGrid.Children.Add(buttonGrid);
                Grid.SetRow(buttonGrid, 4);
                Grid.SetColumnSpan(buttonGrid, 2);

                _extendedDsButton = new Button();
                _extendedDsButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                _extendedDsButton.MinWidth = 60;
                _extendedDsButton.Content = changeWrapPanel;
                _extendedDsButton.Click += ExtendedDsButton_Click;
                buttonGrid.Children.Add(_extendedDsButton);
            }
        }

        /// <summary>
        /// OnExpandAddTable starts loading the data sources when the list is still empty
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExpandAddTable(object sender, RoutedEventArgs e)
        {
            // Loads the list only while it is still empty, so it is fetched once. The IsBusy check
            // stops a second RunWorkerAsync while a fetch is running, which BackgroundWorker would
            // reject with an exception.
            if (_lstDataSources.Items.Count == 0 && !_dataSourceWorker.IsBusy)
            {
                // The combo boxes stay disabled until RetrieveDataSourceListComplete runs, so
                // nothing can be selected from a half-built list.
                _lstJoinToFields.IsEnabled = false;
                _lstDataSources.IsEnabled = false;
                Cursor = Cursors.AppStarting;
                _dataSourceWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// RetrieveDataSourceListComplete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RetrieveDataSourceListComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // After an error, a cancel or a null result, no items are added and the list stays
            // empty, so the next expansion starts a new fetch.
            if (e.Error == null && !e.Cancelled && e.Result != null)
            {
                List<Aot> dataSources = (List<Aot>)e.Result;

                ComboBoxItem cbi;

                foreach (Aot dataSource in dataSources)
                {
                    cbi = new ComboBoxItem();
                    cbi.Content = dataSource.Attributes["Name"];
                    _lstDataSources.Items.Add(cbi);
                }
            }

            // These run in every case, so a failed fetch never leaves the cursor busy or the combo
            // boxes disabled.
            Cursor = Cursors.Arrow;
            _lstJoinToFields.IsEnabled = true;
            _lstDataSources.IsEnabled = true;
        }

        /// <summary>
        /// RetrieveDataSourceList
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RetrieveDataSourceList(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and touches no UI element. The list goes back through
            // e.Result to the completed handler.
            List<Aot> dataSources = _client.AotTableList();
            e.Result = dataSources;
        }

        /// <summary>
        /// ExtendedDsButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExtendedDsButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a table, a from-field and a to-field are all selected.
            if (_lstDataSources.SelectedItem != null && _lstJoinFromFields.SelectedItem != null && _lstJoinToFields.SelectedItem != null)
            {
                string joinField = ((ComboBoxItem)_lstJoinFromFields.SelectedItem).Content.ToString();

                // The inner key is the data source key, a dot, then the field. For key "Orders"
                // and field "Id" it is "Orders.Id". That item's ReportColumn becomes the column
                // the new table joins to.
                Column joinToColumn = AddRemoveFieldControl.DataSourceToTreeViewItems[_dataSource.Key][_dataSource.Key + "." + joinField].ReportColumn;

                // A fresh table description is fetched from the server for each click.
                Aot extendedDsAot = _client.AotTable(((ComboBoxItem)_lstDataSources.SelectedItem).Content.ToString());

                // Records the chosen to-field on the fetched table as RelatedField before the
                // table node is added.
                extendedDsAot.Attributes["RelatedField"] = ((ComboBoxItem)_lstJoinToFields.SelectedItem).Content.ToString();

                AddRemoveFieldControl.AddMainTableNode(extendedDsAot, joinToColumn, _dataSource);
            }
        }

        /// <summary>
        /// ExtendedDsCombo_SelectionChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExtendedDsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first, so fields from the previous table never remain, and the list stays
            // empty when nothing is selected.
            _lstJoinToFields.Items.Clear();

            if (_lstDataSources.SelectedItem != null)
            {
                // This server call runs on the UI thread during the selection change.
                Aot tableAot = _client.AotTable(((ComboBoxItem)_lstDataSources.SelectedItem).Content.ToString());

                List<string> sortedKeys = tableAot.Fields.Keys.ToList();
                sortedKeys.Sort();

                ComboBoxItem cbi;

                foreach (var key in sortedKeys)
                {
                    cbi = new ComboBoxItem();
                    cbi.Content = key;
                    _lstJoinToFields.Items.Add(cbi);
                }
            }
        }

        /// <summary>
        /// chkExtendedDataSource_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkExtendedDataSource_Click(object sender, RoutedEventArgs e)
        {
            if (_extendedDsCheckBox.IsChecked.Value)
            {
                if (_lstDataSources.Items.Count == 0)
                {
                    List<Aot> dataSources = _client.AotTableList();

                    ComboBoxItem cbi;

                    foreach (Aot dataSource in dataSources)
                    {
                        cbi = new ComboBoxItem();
                        cbi.Content = dataSource.Attributes["Name"];
                        _lstDataSources.Items.Add(cbi);
                    }
                }

                _lstDataSources.IsEnabled = true;
                _extendedDsButton.IsEnabled = true;
                _lstJoinFromFields.IsEnabled = true;
                _lstJoinToFields.IsEnabled = true;
            }
            else
            {
                _lstDataSources.IsEnabled = false;
                _extendedDsButton.IsEnabled = false;
                _lstJoinFromFields.IsEnabled = false;
                _lstJoinToFields.IsEnabled = false;
            }
        }
    }
}
