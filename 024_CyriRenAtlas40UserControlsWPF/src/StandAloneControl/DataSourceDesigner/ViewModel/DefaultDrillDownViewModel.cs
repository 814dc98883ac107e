/*
 * View model for the data source designer's default drill-down choice. It reads and writes
 * DefaultDrillDownQuery on the DataSourceEntry, and it offers this data source's saved DrillDown
 * and EDT queries as candidates.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using System.Collections.Generic;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.ViewModel
{
    public class DefaultDrillDownViewModel : DefaultQueryViewModelBase
    {
        public DefaultDrillDownViewModel(DataSourceEntry dataSourceEntry)
        {
            DataSourceEntry = dataSourceEntry;
        }

        public override void OnDefaultQueryChanged(SavedQueryViewModel queryViewModel)
        {
            // A null selection clears the default instead of leaving the previous query in place.
            if (queryViewModel != null)
            {
                DataSourceEntry.DefaultDrillDownQuery = queryViewModel.GetSavedQuery();
            }
            else
            {
                DataSourceEntry.DefaultDrillDownQuery = null;
            }
        }

        protected override AtlasSavedQuery GetDefaultQuery()
        {
            return DataSourceEntry.DefaultDrillDownQuery;
        }

        protected override List<AtlasSavedQuery> GetSavedQueries(string connectionName)
        {
            List<AtlasSavedQuery> results = new List<AtlasSavedQuery>();
            // DrillDown queries are listed before EDT queries. The two lists are concatenated with
            // no duplicate removal.
            results.AddRange(DataSourceDesignerDefaultHelper.GetSavedQueries(connectionName, DataSourceEntry.Name, QueryType.DrillDown));
            results.AddRange(DataSourceDesignerDefaultHelper.GetSavedQueries(connectionName, DataSourceEntry.Name, QueryType.EDT));
            return results;
        }
    }
}
