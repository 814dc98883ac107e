/*
 * Edits the default saved query of one query type on a data source entry. The constructor stores
 * the entry and the type and works out a display label. The overrides read and write the entry's
 * default for that type, and list its saved queries through DataSourceDesignerDefaultHelper.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.ViewModel
{
    public class DefaultQueryTypeQueryViewModel : DefaultQueryViewModelBase
    {
        public QueryType QueryType { get; set; }

        public DefaultQueryTypeQueryViewModel(QueryType queryType, DataSourceEntry dataSourceEntry)
        {
            DataSourceEntry = dataSourceEntry;
            QueryType = queryType;
            try
            {
                // If the label lookup throws, the failure is logged and the enum value's name is
                // used as the label.
                Label = ClientHelper.GetQueryTypeLabel(queryType);
            }
            catch (Exception exception)
            {
                AtlasEventLog.Write("Query type label failed: " + exception.Message, exception);
                Label = queryType.ToString();
            }
        }

        /// <summary>
        /// Clearing the selection stores null for the type rather than removing its key from
        /// DefaultQueries.
        /// </summary>
        public override void OnDefaultQueryChanged(SavedQueryViewModel queryViewModel)
        {
            if (queryViewModel != null)
            {
                DataSourceEntry.DefaultQueries[QueryType] = queryViewModel.GetSavedQuery();
            }
            else
            {
                DataSourceEntry.DefaultQueries[QueryType] = null;
            }
        }

        protected override List<AtlasSavedQuery> GetSavedQueries(string connectionName)
        {
            return DataSourceDesignerDefaultHelper.GetSavedQueries(connectionName, DataSourceEntry.Name, QueryType);
        }

        protected override AtlasSavedQuery GetDefaultQuery()
        {
            return DataSourceEntry.GetDefaultQuery(QueryType);
        }
    }
}
