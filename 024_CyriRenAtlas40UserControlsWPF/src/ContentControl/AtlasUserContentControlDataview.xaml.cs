/*
 * Shows a snapshot dataview's query result in an Infragistics data grid hosted in a WPF content
 * control. Assigning a non-null Dataview, or a Query (which is wrapped in a new Dataview), makes
 * the control visible and refreshes it at once, and becoming visible again refreshes it as well. A
 * refresh rebuilds the query from the dataview and the host's selected data connection, and copies
 * the dataview's range values into the primary data source. It then resolves labels and
 * references, fetches the data and fills the grid. Activating a grid record copies one cell value
 * into the query's references attribute.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using CyriRen.Atlas40.UserControlsWPF.Common;
using Microsoft.Office.Core;
using Forms = System.Windows.Forms;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlDataview.xaml
    /// </summary>
    public partial class AtlasUserContentControlDataview : AtlasUserContentControlBase, IAtlasContentControlDataview
    {
        /// <summary>
        /// Compared against the query's OUTPUT_TYPE attribute; the grid value is used when that
        /// attribute is absent.
        /// </summary>
        private const string SNAPSHOT_OUTPUT_DATAGRID = "DataGrid";
        private const string SNAPSHOT_OUTPUT_CHART = "Chart";

        /// <summary>
        /// Only assigned by the Dataview setter with a non-null value.
        /// </summary>
        private Dataview            _dataview = null;
        private QueryResult         _queryResult = null;
        private XamDataGridEx       _dataGrid = null;

        /// <summary>
        /// Assigning null hides the control but leaves the previous dataview in place; a non-null
        /// value shows the control and refreshes immediately.
        /// </summary>
        public Dataview Dataview
        {
            get { return _dataview; }
            set
            {
                if (value == null)
                {
                    Visibility = Visibility.Hidden;
                }
                else
                {
                    Visibility = Visibility.Visible;
                    _dataview = value;
                    DataviewContentRefresh();
                }
                
            }
        }

        /// <summary>
        /// Hides the base Query; setting it triggers a refresh through the Dataview setter, and
        /// that refresh replaces _query with the snapshot query built from the new dataview.
        /// </summary>
        public new Query Query
        {
            get
            {
                return _query;
            }
            set
            {
                _query = value;
                Dataview = new Dataview(_query);
            }
        }

        public XamDataGridEx DataGrid
        {
            get { return _dataGrid; }
            set { _dataGrid = value; }
        }

        public AtlasUserContentControlDataview(AtlasUserControlBase host)
            : base()
        {
            // InitializeComponent must run before InitializeDataViewGrid, because the grid is
            // added to grdMain, which the XAML creates.
            ContentType = AtlasContentControlType.SnapshotDataview;
            InitializeComponent();
            _host = host;
            InitializeDataViewGrid();
        }

        /// <summary>
        /// The grid is built in code rather than XAML: it preloads every record, recycles row
        /// containers, starts with one empty field layout and sits in row 0 of grdMain.
        /// </summary>
        private void InitializeDataViewGrid()
        {
            DataGrid = new XamDataGridEx();
            DataGrid.AutoFit = true;
            DataGrid.RecordLoadMode = RecordLoadMode.PreloadRecords;
            DataGrid.RecordContainerGenerationMode = Infragistics.Windows.Controls.ItemContainerGenerationMode.Recycle;
            // Initialize layout
            DataGrid.FieldLayouts.Add(new FieldLayout());
            this.grdMain.Children.Add(DataGrid);
            Grid.SetRow(DataGrid, 0);
            ((Infragistics.Windows.DataPresenter.DataPresenterBase)(DataGrid)).DefaultFieldLayout.FieldSettings.CellClickAction = CellClickAction.SelectCell;
        }

        private void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            DataRecord rc;

            // Only data records pass this check, so other kinds of active record leave the query
            // unchanged.
            if (DataGrid.ActiveRecord is DataRecord)
            {
                rc = (DataRecord)DataGrid.ActiveRecord;

                // The parameter attribute holds a column offset; for example, a value of "2" reads
                // cell 3, and that cell's text becomes the references attribute.
                if (_query != null && _query.Attributes.ContainsKey(AtlasQueryAttributeName.QueryExecutionUseParameters))
                {
                    // Attribute query parameter set plus one is first field index of parameter value (offset one to avoid group by)
                    _query.Attributes[AtlasQueryAttributeName.QueryExecutionReferences] = rc.Cells[Convert.ToInt32(_query.Attributes[AtlasQueryAttributeName.QueryExecutionUseParameters]) + 1].Value.ToString();
                }
            }
        }

        /// <summary>
        /// Re-fetches the data each time the control becomes visible, but only once a dataview has
        /// been assigned.
        /// </summary>
        private void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && _dataview != null)
            {
                DataviewContentRefresh();
            }
        }

        private void DataviewContentRefresh()
        {
            try
            {
                SnapshotRefresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error displaying dataview.\n\r{0}", ex.Message), "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void SnapshotRefresh()
        {
            List<string> hiddenColumns = null;

            try
            {
                // The query is rebuilt from the dataview on every refresh, so earlier changes to
                // _query are not carried over.
                _query = AtlasUserControlIO.GetSnapshotQuery(_dataview, _host.DataConnectionSelected);

                if (_query != null)
                {
                    // RangeFields and RangeValues are read in parallel by index, so RangeValues
                    // needs at least as many entries.
                    for (int i = 0; i < _dataview.RangeFields.Length; i++)
                    {
                        string testRangeValue = _dataview.RangeValues[i];

                        FieldString f = new FieldString(testRangeValue, _query.PrimaryDataSource, _dataview.RangeFields[i]);

                        // A value beginning with "=" is a reference kept in RefersTo, resolved
                        // later by ResolveRangeReference; any other value is used literally.
                        if (testRangeValue.StartsWith("="))    
                        {
                            f.Attributes["RefersTo"] = testRangeValue;
                        }
                        else
                        {
                            f.Value = testRangeValue;
                        }

                        // Entries are keyed by field key, so a repeated field overwrites the
                        // earlier one.
                        _query.PrimaryDataSource.RangeFields[f.Key] = f;
                    }

                    Dictionary<string, Aot> aots = new Dictionary<string,Aot>();
                    foreach (DataSource ds in _query.DataSources)
                    {
                        // Dictionary.Add throws on two data sources with the same name, and the
                        // catch below reports that as a display error.
                        aots.Add(ds.Name, _host.Client.AotByName(_query.DataConnection.Name, ds.Name));
                    }

                    string companyField;

                    // An empty company field makes the query use the dataAreaId reference as its
                    // company parameter.
                    if (_query.Attributes.TryGetValue(AtlasQueryAttributeName.QueryCompanyField, out companyField) && companyField == string.Empty)
                    {
                        _query.Attributes[AtlasQueryAttributeName.QueryCompanyParameterAlternative] = "=dataAreaId";
                    }

                    // Labels are converted to names before attribute and range references are
                    // resolved.
                    _host.Client.LabelToName(_query);

                    ClientUtility.ResolveAttributeReference(_query, true);

                    List<FieldString> rangeReferences;

                    ClientUtility.ResolveRangeReference(_query, true, out rangeReferences, _host.Client.FieldNameToLabel);

                    // A non-empty output layout clears the version layout.
                    if (_query.Attributes.ContainsKey(AtlasQueryAttributeName.QueryOutputLayout) && _query.Attributes[AtlasQueryAttributeName.QueryOutputLayout] != string.Empty)
                    {
                        _query.Attributes[AtlasQueryAttributeName.QueryVersionLayout] = string.Empty;
                    }
                }

                if (_query != null)
                {
                    _queryResult = AtlasUserControlIO.GetSnapshotData(_dataview, _query);

                    // Output types other than the two constants match no case and leave the grid
                    // as it was.
                    string output = _query.Attributes.ContainsKey(Atlas40.AtlasCommon.Type.AtlasQueryAttributeName.OUTPUT_TYPE) ? _query.Attributes[Atlas40.AtlasCommon.Type.AtlasQueryAttributeName.OUTPUT_TYPE] : SNAPSHOT_OUTPUT_DATAGRID;
                    switch (output)
                    {
                        case SNAPSHOT_OUTPUT_DATAGRID:
                            // After populating, record selectors and the group-by area are hidden
                            // and a click selects a single cell.
                            DataViewGrid.Populate(_queryResult, DataGrid, hiddenColumns);
                            DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
                            DataGrid.DefaultFieldLayout.Settings.RecordSelectorLocation = RecordSelectorLocation.None;
                            DataGrid.GroupByAreaLocation = GroupByAreaLocation.None;
                            DataGrid.DefaultFieldLayout.FieldSettings.CellClickAction = CellClickAction.SelectCell;
                            break;
                        case SNAPSHOT_OUTPUT_CHART:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error displaying dataview.\n\r{0}", ex.Message), "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}
