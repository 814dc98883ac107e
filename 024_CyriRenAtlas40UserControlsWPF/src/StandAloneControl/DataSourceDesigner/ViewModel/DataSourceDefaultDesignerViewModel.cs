/*
 * View model behind the designer tree for one data source's defaults. The constructor creates a
 * drill-down node and seven query-type nodes. BuildBindingSource then loads each node from the
 * connection and assembles them under a single DataSourceNode, which becomes the only item of
 * BindingSource. The static constructor replaces the English label fallbacks with texts fetched by
 * resource ID.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.ViewModel
{
    /// <summary>
    /// this is a VM for the resp. tree
    /// </summary>
    public class DataSourceDefaultDesignerViewModel : ViewModelBase
    {
        public static string STR_DATASOURCE = "Data source: ";
        public static string STR_DEFAULT_QUERIES = "Default queries";
        public static string STR_DEFAULT_DRILLDOWN = "Default drill down";
        public static string STR_DATASOURCE_ID = "@LBL195";
        public static string STR_DEFAULT_QUERIES_ID = "@LBL252";
        public static string STR_DEFAULT_DRILLDOWN_ID = "@LBL349";
        /// <summary>
        /// Runs once before first use; all three IDs must be present in the returned dictionary, or
        /// type initialization throws.
        /// </summary>
        static DataSourceDefaultDesignerViewModel()
        {
            List<string> lstLabelIDs = new List<string>(new string[] { STR_DATASOURCE_ID, STR_DEFAULT_QUERIES_ID, STR_DEFAULT_DRILLDOWN_ID });
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(lstLabelIDs);
            STR_DATASOURCE = labels[STR_DATASOURCE_ID];
            STR_DEFAULT_QUERIES = labels[STR_DEFAULT_QUERIES_ID];
            STR_DEFAULT_DRILLDOWN = labels[STR_DEFAULT_DRILLDOWN_ID];
        }

        private readonly ObservableCollection<DefaultQueryTypeQueryViewModel> _defaultQueryTypes = new ObservableCollection<DefaultQueryTypeQueryViewModel>();
        private readonly ObservableCollection<NodeViewModel> _bindingSource = new ObservableCollection<NodeViewModel>();
        private readonly string _connectionName;
        private readonly DataSourceEntry _dataSource;
        private readonly DefaultDrillDownViewModel _defaultDrilldown;

        public ObservableCollection<DefaultQueryTypeQueryViewModel> DefaultQueryTypes
        {
            get
            {
                return _defaultQueryTypes;
            }
        }

        public ObservableCollection<NodeViewModel> BindingSource
        {
            get
            {
                return _bindingSource;
            }
        }

        public DataSourceDefaultDesignerViewModel(string connectionName, DataSourceEntry dataSourceEntry)
        {
            // A null entry is rejected at once because every child node is built from it.
            if (dataSourceEntry == null) throw new System.NullReferenceException("DataSource entry cannot be null.");
            _dataSource = dataSourceEntry;
            _connectionName = connectionName;
            _defaultDrilldown = new DefaultDrillDownViewModel(dataSourceEntry);
            // Under the root, after the drill-down node, the query-type nodes appear in this
            // order: Report, Chart, Map, ROC, DrillDown, Widget, Monitoring.
            _defaultQueryTypes.Add(new DefaultQueryTypeQueryViewModel(QueryType.Report, _dataSource));
            _defaultQueryTypes.Add(new DefaultQueryTypeQueryViewModel(QueryType.Chart, _dataSource));
            _defaultQueryTypes.Add(new DefaultQueryTypeQueryViewModel(QueryType.Map, _dataSource));
            _defaultQueryTypes.Add(new DefaultQueryTypeQueryViewModel(QueryType.ROC, _dataSource));
            _defaultQueryTypes.Add(new DefaultQueryTypeQueryViewModel(QueryType.DrillDown, _dataSource));
            _defaultQueryTypes.Add(new DefaultQueryTypeQueryViewModel(QueryType.Widget, _dataSource));
            _defaultQueryTypes.Add(new DefaultQueryTypeQueryViewModel(QueryType.Monitoring, _dataSource));
            BuildBindingSource();
        }

        /// <summary>
        /// Rebuilds the whole tree and can be called again, for example after a connection change;
        /// the new root replaces whatever BindingSource held.
        /// </summary>
        public void BuildBindingSource()
        {
            var dataSourceNode = new DataSourceNode(_dataSource);
            dataSourceNode.AddChild(_defaultDrilldown);
            // Load refills SavedQueries for the connection, so the children are cleared and
            // re-added from that list only after it returns.
            _defaultDrilldown.Load(_connectionName);
            _defaultDrilldown.ClearChildren();
            _defaultDrilldown.AddChildrenRange(_defaultDrilldown.SavedQueries);
            foreach (var queryTypeViewModel in _defaultQueryTypes)
            {
                // so that uncheck can happen here
                queryTypeViewModel.Load(_connectionName);
                dataSourceNode.AddChild(queryTypeViewModel);
                queryTypeViewModel.ClearChildren();
                // Each node's children are exactly its saved queries; a query matching the default
                // was already checked during Load.
                queryTypeViewModel.AddChildrenRange(queryTypeViewModel.SavedQueries);
            }
            BindingSource.Clear();
            BindingSource.Add(dataSourceNode);
        }
    }
}
