/*
 * Adapts an IAtlasController to the INewQueryLoaderCallback that NewQueryLoader uses to look up
 * services, entities, caches and column labels. Each member forwards to the controller.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class AtlasNewQueryLoaderCallback : INewQueryLoaderCallback
    {
        public AtlasNewQueryLoaderCallback(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        private IAtlasController Atlas { get; }

        public ServiceViewModel GetService(string connectionName)
        {
            // Throws InvalidOperationException if no service matches the connection name.
            return Atlas.Services.First(item => item.EqualsConnection(connectionName));
        }

        public Entity EntityByName(string connectionName, string dataSourceName)
        {
            return Atlas.EntityByName(connectionName, dataSourceName);
        }

        public List<CacheDefinition> GetAvailableCaches()
        {
            return Atlas.GetAvailableCaches();
        }

        public string ResolveLabel(string connectionName, string customLabel)
        {
            return Atlas.GetColumnLabel(connectionName, customLabel);
        }
    }
}
