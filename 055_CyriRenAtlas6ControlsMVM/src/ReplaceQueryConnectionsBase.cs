/*
 * Finds the data connections used by queries, renames them, and leaves saving to subclasses.
 * GetConnections dispatches by query kind. Client queries yield their non-local server connections
 * plus the connections of projects reached through context queries and report column context
 * queries. Upload queries yield each template's connection plus those of column calculation
 * queries. Batch tasks yield the connections of their upload statements. ReplaceAll renames
 * matching connections in the list built by the subclass constructor and then calls SaveInDocument
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public abstract class ReplaceQueryConnectionsBase : IReplaceQueryConnections
    {
        /// <summary>
        /// Set by each subclass constructor. ReplaceAll fails if this is still null and
        /// replacements is not empty.
        /// </summary>
        public List<IDataConnection> Connections { get; protected set; }

        public void ReplaceAll(IEnumerable<ReplaceConnectionParameter> replacements)
        {
            foreach (var connectionReplace in replacements)
            {
                var name = connectionReplace.OldName;
                // Matching is exact and case-sensitive, and is evaluated again for each pair, so
                // each pair sees the earlier renames. For example, the pairs A to B and then B to
                // C turn a connection named A into C.
                var connecitons = Connections.Where(c => c.Name.Equals(name));
                foreach (var conn in connecitons)
                {
                    conn.Name = connectionReplace.NewName;
                }
            }

            // Runs even when no name matched.
            SaveInDocument();
        }

        protected abstract void SaveInDocument();

        protected static IEnumerable<IDataConnection> GetConnections(IQuery query)
        {
            if (query is ClientQuery)
            {
                return GetClientConnections((ClientQuery) query);
            }

            if (query is UploadQuery)
            {
                return GetUploadConnections((UploadQuery) query);
            }

            if (query is BatchTask)
            {
                return GetBatchConnections((BatchTask) query);
            }

            // Any other query kind yields null, not an empty sequence.
            return null;
        }

        protected static IEnumerable<IDataConnection> GetProjectConnections(Project project)
        {
            var client = project.ContentIdToPresentationQueryDict.Values;
            var upload = project.UploadQueries.Values;
            var batch = project.BatchTasks.Values;
            // Starting from an empty List<IQuery> lets Concat join the three differently typed
            // value collections into one lazy IQuery sequence, which is then flattened through
            // GetConnections.
            return new List<IQuery>().Concat(client).Concat(upload).Concat(batch).SelectMany(GetConnections);
        }

        private static IEnumerable<IDataConnection> GetBatchConnections(BatchTask batch)
        {
            // Only upload statements contribute, and a batch with none gives an empty array.
            var upload = batch.GetAllStatements().OfType<UploadStatement>().ToList();
            return upload.Any()
                ? upload.SelectMany(upload1 => GetUploadConnections(upload1.UploadQuery)).ToList()
                : new IDataConnection[0];
        }

        private static IEnumerable<IDataConnection> GetClientConnections(ClientQuery query)
        {
            foreach (var connectionItem in query.UnionQuery.MasterQueries
                .SelectMany(master => master.ServerQueries.Select(server => server.DataConnection))
                .Where(connectionItem => !connectionItem.IsLocal))
            {
                yield return connectionItem;
            }

            // Context queries pull in every connection of their whole project, except a project
            // that contains this query.
            foreach (var quey in query.ContextQueries
                .Where(q => !q.Project.ContentIdToPresentationQueryDict.Values.Contains(query)))
            {
                var connections = GetProjectConnections(quey.Project);
                foreach (var conn in connections)
                {
                    yield return conn;
                }
            }

            var presentation = query.Presentation as ReportPresentationBase;
            if (presentation != null)
            {
                // Applies the same project exclusion to report columns, and also skips column
                // context queries that are null or have no project.
                foreach (var conn in
                    presentation.GetAllColumns()
                        .SelectMany(col => col.ContextQueries)
                        .Where(dataView => dataView != null && dataView.Project != null &&
                            !dataView.Project.ContentIdToPresentationQueryDict.Values.Contains(query))
                        .Select(dataView => dataView.Project)
                        .SelectMany(GetProjectConnections))
                {
                    yield return conn;
                }
            }
        }

        private static IEnumerable<IDataConnection> GetUploadConnections(UploadQuery query)
        {
            foreach (var template in query.UploadTemplates)
            {
                // The template's own connection is yielded without the IsLocal filter applied to
                // client queries.
                yield return template.Query.DataConnection;
                foreach (var col in template.Columns)
                {
                    var calculationQuery = col.GetCalculationQuery();
                    if (calculationQuery != null)
                    {
                        foreach (var conn in GetClientConnections(calculationQuery))
                        {
                            yield return conn;
                        }
                    }
                }
            }
        }
    }
}
