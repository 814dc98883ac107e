/*
 * Shows a snapshot dataview as a read-only table result: assigning a Dataview (directly or through
 * the Query property) builds a snapshot query for the host's selected data connection, applies the
 * dataview's range values, runs the table call on the host client and displays its first returned
 * string. The title label, the data-source tree and the result text are all refreshed together in
 * DataviewContentRefresh, which also runs again whenever the control becomes visible. `_query` is
 * shared with the base class and is replaced by the snapshot query on each refresh.
 */
using System;
using System.Collections.Generic;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.AxType;

using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlDataviewTable.xaml
    /// </summary>
    public partial class AtlasUserContentControlDataviewTable : AtlasUserContentControlBase, IAtlasContentControlDataview
    {
        private Dataview _dataview;

        /// <summary>
        /// Instance fields resolved once per control from the query-type and label resources.
        /// </summary>
        private string STR_TABLE_TITLE = ClientHelper.GetQueryTypeLabel(QueryType.Table);        
        private string REPORT_BASED_ON = AtlasLabelResource.GetLabel(@"@LBL316");

        #region Public Property

        public Dataview Dataview
        {
            get
            {
                return _dataview;
            }
            set
            {
                // A null value hides the control but leaves the previous dataview and query in
                // place.
                if (value == null)
                {
                    Visibility = Visibility.Hidden;
                    return;
                }
                Visibility = Visibility.Visible;
                _dataview = value;
                // Stored before the refresh because DataviewContentRefresh and RunTable read the
                // field.
                DataviewContentRefresh();
            }
        }

        #endregion

        #region Constructor
        public AtlasUserContentControlDataviewTable(AtlasUserControlBase host)
        {
            // ContentType is set before InitializeComponent, and the host must be assigned before
            // any refresh, which reads _host.DataConnectionSelected.
            ContentType = AtlasContentControlType.SnapshotDataview;
            InitializeComponent();
            _host = host;
            tviDataSource.Header = REPORT_BASED_ON;
        }
        #endregion
        
        private void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reruns the whole query each time the control becomes visible again, so the shown
            // result reflects the current connection.
            if (IsVisible && _dataview != null)
            {
                DataviewContentRefresh();
            }
        }

        private void DataviewContentRefresh()
        {
            // A null snapshot query leaves the title, tree and result text as they were.
            _query = AtlasUserControlIO.GetSnapshotQuery(_dataview, _host.DataConnectionSelected);

            if (_query != null)
            {
                // RangeValues is indexed by the RangeFields count, so it must have at least as
                // many entries; fields with the same Key replace one another, the later one
                // winning.
                for (int i = 0; i < _dataview.RangeFields.Length; i++)
                {
                    string rangeValue = _dataview.RangeValues[i];
                    
                    FieldString rangeField = new FieldString(rangeValue, _query.PrimaryDataSource, _dataview.RangeFields[i]);
                    // For example a value "=X" is stored as a RefersTo attribute for later
                    // resolution, while "100" becomes the literal field value.
                    if (rangeValue.StartsWith("="))
                    {
                        rangeField.Attributes["RefersTo"] = rangeValue;
                    }
                    else
                    {
                        rangeField.Value = rangeValue;
                    }
                    _query.PrimaryDataSource.RangeFields[rangeField.Key] = rangeField;
                }
                string designName = _query.Attributes[AtlasQueryAttributeName.ReportTitle];
                // Gives text of the form "<table label>: <report title>"; the indexer requires the
                // ReportTitle attribute to exist.
                lblTitle.Content = string.Format("{0}: {1}", STR_TABLE_TITLE, designName);
                string result = RunTable(_query);

                // Labels are resolved after the run so the tree shows them for the executed query.
                ClientHelper.ResolveLabelsAndTypes(_query);
                tviDataSource.ItemsSource = _query.DataSources;                
                lblResult.Text = result;
            }
        }        

        private string RunTable(Query query)
        {
            string result = String.Empty;
            if (query != null && Dataview != null)
            {
                // Rewrites the same ranges. Values starting with "=" become a RefersTo reference;
                // anything else is a literal value.
                for (int i = 0; i < _dataview.RangeFields.Length; i++)
                {     
                    string rangeValue = Dataview.RangeValues[i];
                    FieldString rangeField = new FieldString(rangeValue, query.PrimaryDataSource, Dataview.RangeFields[i]);
                    if (rangeValue.StartsWith("="))
                    {
                        rangeField.Attributes["RefersTo"] = rangeValue;
                    }
                    else
                    {
                        rangeField.Value = rangeValue;
                    }
                    query.PrimaryDataSource.RangeFields[rangeField.Key] = rangeField;
                }
                //Get AOT for DataSourceType
                Dictionary<string, Aot> aotMap = new Dictionary<string, Aot>();
                foreach (DataSource ds in query.DataSources)
                {
                    // Dictionary.Add throws when two data sources share a name.
                    aotMap.Add(ds.Name, _host.Client.AotByName(query.DataConnection.Name, ds.Name));
                }

                string defaultCompany;
                // Only a DefaultCompany attribute that is present and empty triggers the
                // company-range reference; a missing attribute leaves the range untouched.
                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.DefaultCompany, out defaultCompany) && defaultCompany=="")
                {
                    query.Attributes[AtlasQueryAttributeName.CompanyRange] = "=dataAreaId";
                }

                List<FieldString> overridenRangeFields;
                // Attribute references are resolved before range references, so the CompanyRange
                // set just above is already resolved when ranges are processed.
                ClientUtility.ResolveAttributeReference(query, true);
                ClientUtility.ResolveRangeReference(query, true, out overridenRangeFields, _host.Client.FieldNameToLabel);
                // Only the first string of the table call's result is kept and shown.
                result = _host.Client.Table(query)[0];  
            }
            return result;
        }
        #region IAtlasContentControlDataview Members
        
        public Query Query
        {
            get
            {
                return _query;
            }
            set
            {
                _query = value;
                // Going through the Dataview setter triggers a refresh, which replaces _query with
                // the snapshot query built from this dataview.
                Dataview = new Dataview(_query);
            }
        }
        #endregion
    }
}
