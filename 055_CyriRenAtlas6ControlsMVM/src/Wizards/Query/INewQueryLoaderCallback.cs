/*
 * Declares the lookups a query loader needs: services, entities by data source name, and labels.
 * Each is keyed by connection name except GetAvailableCaches.
 */
using CyriRen.Atlas6.Common.Metadata;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public interface INewQueryLoaderCallback
    {
        ServiceViewModel GetService(string connectionName);
        Entity EntityByName(string connectionName, string dataSourceName);
        List<CacheDefinition> GetAvailableCaches();

        string ResolveLabel(string connectionName, string customLabel);
    }
}
