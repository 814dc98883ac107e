/*
 * Finds the saved queries, upload queries and batch tasks whose references point at a given
 * control name. FindUsages is an iterator: nothing is read until enumeration, and it scans saved
 * queries, then upload queries, then batch tasks. Client queries match through lookup return
 * locations or server-query range fields; upload queries match through their templates' server
 * queries or column upload values. Every test uses the same anchored, case-insensitive pattern
 * built from the name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class FindReferenceUsage
    {
        public static IEnumerable<IQuery> FindUsages(IDocumentQueryManager docManager, string controlName)
        {
            var queries = docManager.GetSavedQueries();
            var referenceOperations = new FindReferenceUsage();
            
            // scan all queries
            foreach (var query in queries)
            {
                // Each check returns on its first hit, so a query is yielded once however many
                // places refer to the name.
                if (referenceOperations.FindInClientQuery(controlName, query))
                {
                    yield return query;
                }
            }

            // Upload queries are fetched only once every saved query has been scanned.
            var queries2 = docManager.GetUploadQueries();
            
            // scan all upload queries
            foreach (var uploadQuery in queries2)
            {
                if (referenceOperations.FindInUploadQuery(uploadQuery, controlName))
                {
                    yield return uploadQuery;
                }
            }

            // scan all batch tasks
            var tasks = docManager.GetBatchTasks();
            foreach (var batchQuery in tasks)
            {
                bool isMatch = false;

                // Only upload statements are searched; a batch task with no matching upload
                // statement is never yielded, and one match is enough.
                foreach (var upload in batchQuery.GetAllStatements().OfType<UploadStatement>())
                {
                    if (referenceOperations.FindInUploadQuery(upload.UploadQuery, controlName))
                    {
                        isMatch = true;
                        break;
                    }
                }

                if (isMatch)
                {
                    yield return batchQuery;
                }
            }
        }

        private bool FindInClientQuery(string controlName, ClientQuery query)
        {
            // Return locations are checked only for lookup presentations, empty ones are skipped,
            // and the pattern is rebuilt for each column.
            if (query.Presentation is LookupPresentation)
            {
                foreach (var column in query.Lookup.Columns)
                {
                    if (!string.IsNullOrEmpty(column.LookupReturnLocation) && MatchReferenceRegex(controlName).Match(column.LookupReturnLocation).Success)
                    {
                        return true;
                    }
                }
            }

            foreach (var server in query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
            {
                if (FindInServerQuery(server, controlName))
                {
                    return true;
                }
            }

            return false;
        }

        private bool FindInServerQuery(IServerQuery server, string controlName)
        {
            var regex = MatchReferenceRegex(controlName);
            // Only fields with a refers-to are tested; a null refers-to becomes "", which cannot
            // match because the pattern needs a leading "=".
            foreach (var scriptStringItem in server.GetRangeFields())
            {
                if (scriptStringItem.HasRefersTo())
                {
                    if (regex.Match(scriptStringItem.GetRefersTo() ?? string.Empty).Success)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool FindInUploadQuery(UploadQuery upload, string oldName)
        {
            // The class holds no state, so this fresh instance behaves like the caller's.
            var refOps = new FindReferenceUsage();
            var regex = MatchReferenceRegex(oldName);
            foreach (var upload2 in upload.UploadTemplates)
            {
                if (refOps.FindInServerQuery(upload2.Query, oldName))
                {
                    return true;
                }

                foreach (var column in upload2.Columns)
                {
                    // A null upload value is tested as "" and never matches.
                    string oldValue = column.UploadValue ?? string.Empty;
                    if (regex.Match(oldValue).Success)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches a reference written as "=Name" or "=Name.Column", ignoring case; for example
        /// "=Region.Code" matches the name "Region". Any "=" in the name is removed first. The name
        /// is escaped, so regex characters in it are matched literally.
        /// </summary>
        private static Regex MatchReferenceRegex(string name)
        {
            // Both ends are anchored: for "Region", "=Region.Code" and "=REGION" match, but
            // "=Region2", "=Region." and "Region" do not.
            return new Regex(string.Format(@"^=(?<name>{0})(?<column>\..+)?$", Regex.Escape((name ?? string.Empty).Replace("=", string.Empty))), RegexOptions.IgnoreCase);
        }
    }
}
