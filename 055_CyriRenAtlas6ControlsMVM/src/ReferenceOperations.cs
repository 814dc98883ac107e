/*
 * Renames references from one content name to another across saved queries, and reports whether
 * queries still refer to a content id. UpdateReferencesInQueries sends each query, by its type, to
 * the client, upload or batch updater. The client and upload updaters both reach
 * UpdateServerQueryReferences for data source and range field references. Every rewrite tests a
 * value with MatchReferenceRegex and builds its replacement with RenameRefMatch. Each updater
 * changes the passed objects in place and returns whether anything changed, and only a change
 * triggers the matching save callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    /// <summary>
    /// Holds only static methods and no state, so calls are independent of each other.
    /// </summary>
    public class ReferenceOperations
    {
        /// <summary>
        /// Lookup return locations and server query references are rewritten; the result is true
        /// if any of them changed, so the caller saves.
        /// </summary>
        public static bool UpdateReferencesInClientQuery(string oldName, string newName, ClientQuery query)
        {
            bool isChanged = false;
            // Only lookup presentations carry return locations; for any other presentation only
            // the server queries below are examined.
            if (query.Presentation is LookupPresentation)
            {
                foreach (ReportColumn col in query.Lookup.Columns)
                {
                    if (!string.IsNullOrEmpty(col.LookupReturnLocation))
                    {
                        // The regex is rebuilt for each column; the name is escaped, so regex
                        // metacharacters in it are matched literally.
                        Match filterMatch = MatchReferenceRegex(oldName).Match(col.LookupReturnLocation);
                        if (filterMatch.Success)
                        {
                            isChanged = true;
                            // Example: oldName "Sales", location "=sales.Amount" and newName
                            // "Revenue" give "=Revenue.Amount", since the match ignores case and
                            // keeps the column suffix.
                            col.LookupReturnLocation = RenameRefMatch(newName, filterMatch);
                        }
                    }
                }
            }
            // Server queries of every master query are checked whatever the presentation type, and
            // the loop keeps going after the first change so all of them are rewritten.
            foreach (var sq in query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
            {
                if (UpdateServerQueryReferences(sq, oldName, newName))
                {
                    isChanged = true;
                }
            }
            return isChanged;
        }

        /// <summary>
        /// Rewrites the data source references and the range field references of one server query,
        /// building the regex once and reusing it for both loops.
        /// </summary>
        private static bool UpdateServerQueryReferences(IServerQuery server, string oldName, string newName)
        {
            Regex referenceRegex = MatchReferenceRegex(oldName);
            bool isChanged = false;
            foreach (DataSource ds in server.DataSourcesList)
            {
                if (!string.IsNullOrEmpty(ds.RefersTo))
                {
                    // Data source references may be stored without the leading equals sign, which
                    // the anchored pattern requires, so one is added before matching.
                    string refersTo = ds.RefersTo.StartsWith("=") ? ds.RefersTo : string.Format("={0}", ds.RefersTo);
                    Match match = referenceRegex.Match(refersTo);
                    if (match.Success)
                    {
                        isChanged = true;
                        // Every equals sign is removed from the rewritten text, so the stored form
                        // again has none: "Sales.Amount" becomes "=Sales.Amount", matches, is
                        // rewritten to "=Revenue.Amount" and is stored as "Revenue.Amount".
                        ds.RefersTo = RenameRefMatch(newName, match).Replace("=", "");
                    }
                }
            }
            foreach (FieldString rr in server.GetRangeFields())
            {
                if (rr.HasRefersTo())
                {
                    // Range field references are matched as stored, with no equals sign added; a
                    // null reference is treated as empty, which can never match because the
                    // pattern needs a leading equals sign.
                    Match match = referenceRegex.Match(rr.GetRefersTo() ?? string.Empty);
                    if (match.Success)
                    {
                        string refersTo = RenameRefMatch(newName, match);
                        rr.SetRefersTo(refersTo);
                        isChanged = true;
                    }
                }
            }
            return isChanged;
        }
        
        /// <summary>
        /// For each upload template the server query is rewritten first, then the upload value of
        /// each of its columns; UpdateServerQueryReferences builds its own regex for the query
        /// part.
        /// </summary>
        private static bool UpdateUploadQueryReferences(UploadQuery upload, string oldName, string newName)
        {
            Regex referenceRegex = MatchReferenceRegex(oldName);
            bool isChanged = false;
            foreach (UploadTemplate ut in upload.UploadTemplates)
            {
                if (UpdateServerQueryReferences(ut.Query, oldName, newName))
                {
                    isChanged = true;
                }
                foreach (UploadColumn uc in ut.Columns)
                {
                    // Values not of the form "=name" or "=name.suffix" fail the anchored match and
                    // stay as they are; null is treated as empty.
                    string referenceValue = uc.UploadValue ?? string.Empty;
                    Match match = referenceRegex.Match(referenceValue);
                    if (match.Success)
                    {
                        string refersTo = RenameRefMatch(newName, match);
                        uc.UploadValue = refersTo;
                        isChanged = true;
                    }
                }
            }
            return isChanged;
        }

        /// <summary>
        /// The content id is escaped, the match is case sensitive and unanchored, so
        /// "=Sales" also matches "=Sales2" or "x=Sales".
        /// </summary>
        public static bool ContainsContentId(UploadQuery uploadQuery, string contentId)
        {
            var inParameterLookupRegex = string.Format("={0}(\\..+)?", Regex.Escape(contentId));
            // Every column of every template is tested, and the result is true when at least one
            // upload value matches.
            return uploadQuery.UploadTemplates.SelectMany(templates => templates.Columns)
                       .Count(template => Regex.IsMatch(template.UploadValue ?? string.Empty, inParameterLookupRegex)) > 0;
        }

        /// <summary>
        /// Only the range fields of the server queries are inspected; lookup return locations and
        /// data source references are not.
        /// </summary>
        public static bool ContainsContentId(ClientQuery clientQuery, string contentId)
        {
            return clientQuery.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries)
                              .Any(serverQuery => ContainsContentId(serverQuery, contentId));
        }

        private static bool ContainsContentId(IServerQuery serverQuery, string contentId)
        {
            // Unlike the upload overload, this uses the anchored, case-insensitive reference
            // pattern, so "=Sales2" does not match id "Sales" but "=sales.Amount" does.
            Regex filterMatch = MatchReferenceRegex(contentId);
            return serverQuery.GetRangeFields()
                              .Where(filter => filter.HasRefersTo())
                              .Any(filter => filterMatch.IsMatch(filter.GetRefersTo() ?? string.Empty));
        }

        private static string RenameRefMatch(string newName, Match match)
        {
            // The replacement keeps the captured column suffix, or adds nothing when there was
            // none: "=Sales" renamed to "Revenue" becomes "=Revenue".
            return match.Result(string.Format("={0}${{column}}", newName));
        }
        private static Regex MatchReferenceRegex(string name)
        {
            // Equals signs are stripped from the name, so "Sales" and "=Sales" behave the same,
            // and null becomes empty. The pattern then accepts exactly one leading equals sign,
            // the name in any case, and an optional suffix of a dot followed by at least one
            // character.
            string equalsRemoved = (name ?? string.Empty).Replace("=", string.Empty);
            return new Regex(string.Format("^=(?<name>{0})(?<column>\\..+)?$", Regex.Escape(equalsRemoved)), RegexOptions.IgnoreCase);
        }
        private static bool UpdateReferencesInBatch(BatchTask batch, string oldName, string newName)
        {
            bool isChanged = false;
            foreach (Statement statement in batch.GetAllStatements())
            {
                // Upload statements are rewritten like standalone upload queries; the |= keeps an
                // earlier change recorded.
                if (statement is UploadStatement)
                {
                    UploadStatement us = (UploadStatement)statement;
                    isChanged |= UpdateUploadQueryReferences(us.UploadQuery, oldName, newName);
                }
                else if (statement is RefreshStatement)
                {
                    RefreshStatement refreshStatement = (RefreshStatement)statement;
                    // Blank control names are skipped; other names are rewritten only when they
                    // are references to the old name.
                    if (!string.IsNullOrWhiteSpace(refreshStatement.ControlName))
                    {
                        Match filterMatch = MatchReferenceRegex(oldName).Match(refreshStatement.ControlName);
                        if (filterMatch.Success)
                        {
                            isChanged = true;
                            refreshStatement.ControlName = RenameRefMatch(newName, filterMatch);
                        }
                    }
                }
            }
            return isChanged;
        }

        public static void UpdateReferencesInQueries(
            string oldName,
            string newName,
            IEnumerable<IQuery> allQueries,
            Action<string, ClientQuery> saveClientQuery,
            Action<UploadQuery> saveUploadQuery,
            Action<BatchTask> saveBatch)
        {
            // Each query is tried as a client query, then an upload query, then a batch task, and
            // any other type is skipped. A null callback still lets the in-memory rewrite happen,
            // but nothing is saved.
            foreach (var query in allQueries)
            {
                var clientQuery = query as ClientQuery;
                var uploadQuery = query as UploadQuery;
                var batchQuery = query as BatchTask;
                if (clientQuery != null)
                {
                    if (UpdateReferencesInClientQuery(oldName, newName, clientQuery) &&
                        saveClientQuery != null)
                    {
                        // The client query is saved under its content control title.
                        saveClientQuery(clientQuery.ContentControlTitle, clientQuery);
                    }
                }
                else if (uploadQuery != null)
                {
                    if (UpdateUploadQueryReferences(uploadQuery, oldName, newName) &&
                        saveUploadQuery != null)
                    {
                        saveUploadQuery(uploadQuery);
                    }
                }
                else if (batchQuery != null)
                {
                    if (UpdateReferencesInBatch(batchQuery, oldName, newName) &&
                        saveBatch != null)
                    {
                        saveBatch(batchQuery);
                    }
                }
            }
        }
    }
}
