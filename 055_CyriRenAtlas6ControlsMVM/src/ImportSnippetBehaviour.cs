/*
 * Imports a snippet's queries: the snippet is cloned, its queries optionally pass connection
 * verification, and then each query is renamed. A renamed title clashes neither with existing
 * content of its kind nor with names already given earlier in the same snippet. The renamed list
 * then goes to the import callback. Existing names come from caller-supplied delegates, and every
 * rename is pushed into the references held by the other queries in the snippet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ImportSnippetBehaviour
    {
        /// <summary>
        /// The four delegates are stored without checks and invoked during Import, so each must be
        /// non-null by then; VerifyConnection may stay null to skip verification.
        /// </summary>
        public ImportSnippetBehaviour(Func<string, bool> getContentNameExists,
            Func<List<UploadQuery>> getUploadQueries, Func<List<BatchTask>> getBatchTasks,
            Action<IList<IQuery>> importQueriesCallback)
        {
            GetBatchTasks = getBatchTasks;
            GetContentNameExists = getContentNameExists;
            ImportQueriesCallback = importQueriesCallback;
            GetUploadQueries = getUploadQueries;
        }

        public VerifyConnectionViewModel VerifyConnection { get; set; }

        private Func<string, bool> GetContentNameExists { get; set; }

        private Action<IList<IQuery>> ImportQueriesCallback { get; set; }

        private Func<List<UploadQuery>> GetUploadQueries { get; set; }

        private Func<List<BatchTask>> GetBatchTasks { get; set; }

        public AtlasSnippet Import(IAtlasController atlas, AtlasSnippet snippet)
        {
            // All later renames act on the object returned by ObjectCopier.Clone, and that object
            // is also what Import returns.
            snippet = ObjectCopier.Clone(snippet);

            var queries = snippet.Queries;
            if (VerifyConnection != null)
            {
                // With a verifier set, names are resolved and the callback runs only when the
                // verified handler receives true; a connection needing a fix instead asks the
                // atlas controller to show the fix-data-source dialog.
                var parameter = new VerifyConnectionParameter(queries)
                    .OnConnectionsVerified
                    (isValid =>
                    {
                        if (isValid)
                        {
                            ValidateUniqueNames(queries);
                            ImportQueriesCallback(queries);
                        }
                    })
                    .OnNeedToFixConnection
                    (verify =>
                    {
                        atlas.ShowVerifyConnectionDialog(verify, AtlasLabel.Instance.FixDataSource,
                            AtlasLabel.Instance.OneOrMoreInvalidDataSources);
                    });
                VerifyConnection.VerifyConnections(parameter);
            }
            else
            {
                ValidateUniqueNames(queries);
                ImportQueriesCallback(queries);
            }
            

            return snippet;
        }

        #region Private

        private void ValidateUniqueNames(List<IQuery> queries)
        {
            // Upload and batch titles are read once here into lists, while client query names are
            // checked live through GetContentNameExists on each lookup.
            var uploadTitles = GetUploadQueries()
                .Select(upload => upload.Title)
                .ToList();

            var batchTitles = GetBatchTasks()
                .Select(b => b.Title)
                .ToList();
            
            // Shared by all three resolvers, so names stay unique across kinds within one snippet:
            // once a client query is named Sales, a later upload titled Sales gets a different
            // name from resolverUpload even if no existing upload uses it.
            var processedNames = new List<string>(); 

            var resolverQuery = new UniqueNameResolver
            {
                ContentNameExists = name => GetContentNameExists(name) || processedNames.Contains(name)
            };

            var resolverUpload = new UniqueNameResolver
            {
                ContentNameExists = name => uploadTitles.Contains(name) || processedNames.Contains(name)
            };

            var resolverBatch = new UniqueNameResolver
            {
                ContentNameExists = name => batchTitles.Contains(name) || processedNames.Contains(name)
            };

            foreach (var query in queries)
            {
                string oldName;
                string newName;
                if (query is ClientQuery)
                {
                    var clientQuery = (ClientQuery) query;
                    oldName = clientQuery.ContentControlTitle;
                    newName = resolverQuery.GetUniqueContentName(oldName, true);
                    QueryHelper.RenameAndUpdateReference(clientQuery, newName);
                    processedNames.Add(newName);
                }
                else if (query is UploadQuery)
                {
                    var upload = (UploadQuery) query;
                    oldName = upload.Title;
                    newName = resolverUpload.GetUniqueContentName(oldName, false);
                    upload.Title = newName;
                    processedNames.Add(newName);
                }
                else if (query is BatchTask)
                {
                    var batch = (BatchTask) query;
                    oldName = batch.Title;
                    newName = resolverBatch.GetUniqueContentName(oldName, false);
                    batch.Title = newName;
                    processedNames.Add(newName);
                }
                else
                    throw new NotSupportedException("Unsupported query in snippet: " + query);

                // A null old name is passed as empty so that UpdateReferences can call Equals on
                // it; the current query is excluded, so only references inside the other queries
                // change.
                UpdateReferences(oldName ?? string.Empty, newName, queries.Where(q => q != query).ToArray());
            }
        }

        /// <summary>
        ///     Update references in queries, if title changed.
        /// </summary>
        private void UpdateReferences(string oldTitle, string newTitle, IQuery[] queries)
        {
            if (!oldTitle.Equals(newTitle))
            {
                ReferenceOperations.UpdateReferencesInQueries(oldTitle, newTitle, queries, null, null, null);
            }
        }

        #endregion
    }
}
