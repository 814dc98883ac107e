/*
 * Deletes, renames and duplicates caches kept as saved queries, and finds the other saved queries
 * that read from them. Every read and write goes through the document query manager of the add-in
 * held by the controller. A cache's name is its query's content control title, and for a local
 * cache also its first data source's name, which SetCacheName keeps in step. Renaming deletes the
 * old saved entry, refreshes the query under a unique name, then rewrites dependent queries from
 * the old data source name to the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;

namespace CyriRen.Atlas6.Controls.MVM
{
    public abstract class CacheOperationsBase
    {
        /// <summary>
        /// Subclasses decide what a duplicate covers; CacheOperations copies only the given query.
        /// </summary>
        public abstract void DuplicateCache(ClientQuery cache);

        protected CacheOperationsBase(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        protected IAtlasController Atlas { get; private set; }

        private IDocumentQueryManager DocumentQueryManager
        {
            get { return Atlas.AtlasAddIn.DocumentQueryManager; }
        }

        /// <summary>
        /// Deletes a local cache
        /// </summary>
        public void DeleteCache(ClientQuery cache)
        {
            // Deletion is refused while anything uses the cache: two dependent saved queries give
            // a count of 2, the message reads "used in 2 queries" and nothing is deleted.
            var cacheName = GetCacheName(cache);
            var usage = GetCacheUsage(cacheName);
            var totalUsageCount = usage.GetUsageCount();
            if (totalUsageCount > 0)
            {
                Atlas.View.ShowErrorMessage($"The cache '{cacheName}' is used in {totalUsageCount} {(totalUsageCount == 1 ? "query" : "queries")}");
                return;
            }

            Atlas.AtlasAddIn.DocumentQueryManager.DeleteQuery(cacheName);

            // Reached only after an actual delete, never when deletion was refused.
            PostDeleteCache(cache);
        }

        /// <summary>
        /// Returns information about how this cache is used in other queries
        /// </summary>
        public virtual CacheUsageResult GetCacheUsage(string cacheName)
        {
            var result = new CacheUsageResult();
            var clientQueries = Atlas.AtlasAddIn.DocumentQueryManager.GetSavedQueries();
            var queryUsages = FindQueriesUsingCache(cacheName, clientQueries);
            // Dependent queries come one per matching server query, so a query with two server
            // queries on this cache is listed twice; NumFormulas stays 0 here.
            result.Queries.AddRange(queryUsages);
            return result;
        }

        /// <summary>
        /// Returns the cache name
        /// </summary>
        public static string GetCacheName(ClientQuery query)
        {
            return query.ContentControlTitle;
        }

        public void RenameCache(ClientQuery cache, string newCacheName)
        {
            var oldCacheName = GetCacheName(cache);

            // The old entry is deleted before the new name is resolved or the refresh runs, so an
            // exception from either leaves it deleted.
            Atlas.AtlasAddIn.DocumentQueryManager.DeleteQuery(oldCacheName);

            // The requested name is normalised and made unique against existing cache names, so it
            // may differ from what the caller passed.
            newCacheName = GenerateNewCacheName(newCacheName);
            // No copy is made: the caller's query itself is renamed.
            var cacheWithNewName = cache;
            SetCacheName(cacheWithNewName, newCacheName);
            
            var cacheResult = Atlas.RefreshQueries(new RefreshParameter(new[] {cacheWithNewName}, false, true));
            // Refresh errors are thrown here, so dependent queries are only rewritten after a
            // clean refresh.
            if (cacheResult.HasErrors)
            {
                cacheResult.RaiseException();
            }

            var numQueriesUpdated = RenameInDocumentQueriesUsingCache(oldCacheName, cacheWithNewName.ContentControlTitle);
            if (numQueriesUpdated > 0)
            {
                Atlas.View.ShowInfoMessage($"{numQueriesUpdated} queries were updated");
            }
        }

        public static void SetCacheName(ClientQuery cacheQuery, string cacheName)
        {
            cacheQuery.ContentControlTitle = cacheName;
            if (cacheQuery.IsLocalCache())
            {
                // the query name is stored in the DataSource behind the query
                var dataSource = cacheQuery.GetDataSources().First();
                // First() throws when a local cache has no data source, and any further data
                // sources keep their names.
                dataSource.Label = cacheName;
                dataSource.Rename(dataSource.Name, cacheName);
            }
        }

        public static string ValidateCacheName(string cacheName)
        {
            cacheName = cacheName ?? string.Empty;

            cacheName = UniqueNameResolver.ReplaceInvalidCharacters(cacheName);
            if (string.IsNullOrEmpty(cacheName))
            {
                // Null or empty input, or input left empty after replacement, becomes "Local" and
                // then "Local_Cache".
                cacheName = "Local";
            }
            // The check ignores case and position: after replacement, "Sales" becomes
            // "Sales_Cache", while "my_CACHE_2" is kept as is.
            if (cacheName.IndexOf("_cache", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                cacheName += "_Cache";
            }

            return cacheName;
        }

        protected void DuplicateSingleCache(ClientQuery cache)
        {
            // The clone is renamed and inserted, so the source query keeps its name; the new name
            // is derived from the clone's title.
            var cacheToDuplicate = ObjectCopier.Clone(cache);
            var newCacheName = GenerateNewCacheName(cacheToDuplicate);
            SetCacheName(cacheToDuplicate, newCacheName);
            
            Atlas.InsertQuery(new RunQueryParameter(cacheToDuplicate).SetInsert());
        }

        protected virtual int RenameInDocumentQueriesUsingCache(string oldName, string newName)
        {
            var cacheName = oldName;
            var updateCount = 0;
            var clientQueries = DocumentQueryManager.GetSavedQueries();
            foreach (var query in FindQueriesUsingCache(cacheName, clientQueries))
            {
                // Every server query of the dependent query is renamed, not only the ones whose
                // primary data source matched.
                foreach (var server in query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
                {
                    server.RenameDataSource(cacheName, newName);
                }

                updateCount++;

                // Each entry is saved back under its own title straight away and counted, so a
                // query listed twice is counted twice.
                DocumentQueryManager.SaveQuery(query.ContentControlTitle, query);
            }
            return updateCount;
        }

        protected virtual void PostDeleteCache(ClientQuery cache)
        {
        }

        /// <summary>
        /// Cache presentations are skipped so caches never count as users; the primary data source
        /// name must match exactly, case included, unlike the case-insensitive uniqueness check.
        /// </summary>
        private static List<ClientQuery> FindQueriesUsingCache(string cacheName, IEnumerable<ClientQuery> clientQueries)
        {
            return clientQueries
                .SelectMany(query => query.UnionQuery.MasterQueries, (query, master) => new { query, master })
                .SelectMany(a => a.master.ServerQueries, (a, server) => new { a, server })
                .Where(a => !(a.a.query.Presentation is CachePresentation) && a.server.PrimaryDataSource.Name.Equals(cacheName))
                .Select(a => a.a.query)
                .ToList();
        }

        private string GenerateNewCacheName(ClientQuery cacheQuery)
        {
            return GenerateNewCacheName(cacheQuery.ContentControlTitle);
        }

        private string GenerateNewCacheName(string cacheName)
        {
            cacheName = ValidateCacheName(cacheName);
            var newCacheName = cacheName;
            var existingCacheNames = Atlas.GetAvailableCaches().Select(item => item.CacheName).ToList();

            var nameResolver = new UniqueNameResolver
            {
                ContentNameExists = name => existingCacheNames.Any(exist =>
                    exist.Equals(name, StringComparison.InvariantCultureIgnoreCase))
            };
            newCacheName = nameResolver.GetUniqueContentName(newCacheName, true);

            cacheName = newCacheName;
            Atlas.GetUniqueContentName(cacheName);

            return cacheName;
        }

        public static bool IsValidCacheName(string cacheName)
        {
            // True only when the name begins with an ASCII letter: "Sales" passes, "1Sales" and "
            // Sales" fail; ValidateCacheName does not enforce this.
            return !string.IsNullOrWhiteSpace(cacheName) && Regex.IsMatch(cacheName, "^[a-zA-Z]");
        }
    }
}
