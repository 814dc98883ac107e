/*
 * Checks wizard query objects before they are accepted, and each check returns a list of readable
 * error messages that is empty when nothing is wrong. A client query is checked in separate passes
 * for data, filters, links and style, and each pass walks the sub queries in Queries and their
 * data sources. A server query gets one combined pass, which CheckUploadQuery reuses on each
 * template's query before adding its own upload checks. No method stops at the first problem, so
 * one bad table can produce several messages. CheckCanInsert instead answers yes or no for the
 * active selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using System.Windows;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using NewFilter = CyriRen.Atlas6.Controls.MVM.Wizards.Query.NewFilter;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
	public static class NewQueryValidation
	{
        /// <summary>
        /// Returns list of error messages if any, or empty list if no errors
        /// </summary>
        /// <returns></returns>
        public static List<string> CheckDataIssues(NewClientQuery query, IAtlasController atlas)
        {
            // Messages are added in the order the checks run, so the caller gets every problem at
            // once instead of only the first.
            List<string> issues = new List<string>();

            if (query.Queries.Count == 0)
                issues.Add("Must have at least 1 query");

            if (!query.OutputFields.Any())
                issues.Add("Must have at least 1 field");

            // Only CalculatedField outputs carry a formula, and each one that fails validation is
            // reported with its formula text so the user can find it.
            foreach (var col in query.OutputFields.OfType<CalculatedField>())
            {
                if (!FormulaValidator.Validate(col.Formula))
                {
                    issues.Add("Calculation formula: " + col.Formula);
                }
            }

            // An index loop is used because the position supplies the fallback query name below.
            for (int i = 0; i < query.Queries.Count; i++)
            {
                var subQuery = query.Queries[i];
                string connectionName = subQuery.ConnectionName;

                if (subQuery.DataSources.Count == 0)
                    issues.Add("Query must have at least 1 data source");

                if (string.IsNullOrEmpty(connectionName))
                    issues.Add("Query must have a valid connection");

                if (subQuery.SelectedFields.Count == 0)
                    issues.Add("Query must have at least 1 field");

                // Numbering starts at one, so an untitled second sub query (i = 1) is called
                // "Query 2".
                string queryName = !string.IsNullOrEmpty(subQuery.Title)
                    ? subQuery.Title
                    : "Query " + (i + 1);

                foreach (NewDataSource ds in subQuery.DataSources)
                {
                    string tableName = ds.Name;

                    // A missing table does not skip its field check, so one absent table can also
                    // list each of its missing fields.
                    if (ds.IsMissing)
                        issues.Add(string.Format("Table '{0}' ({1}) is missing ({2})", tableName, queryName, connectionName));

                    var missingFields = ds.Fields.Where(field => field.IsMissing);

                    foreach (NewField field in missingFields)
                    {
                        issues.Add(string.Format("Field '{0}' ({1}.{2}) is missing", field.Name, connectionName, tableName));
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// Repeats the sub-query and table checks of CheckDataIssues without the field and formula
        /// checks, then adds the checks for each filter.
        /// </summary>
        public static List<string> CheckFilterIssues(NewClientQuery query, IAtlasController atlas)
        {
            List<string> issues = new List<string>();

            if (query.Queries.Count == 0)
                issues.Add("Must have at least 1 query");

            for (int i = 0; i < query.Queries.Count; i++)
            {
                var subQuery = query.Queries[i];
                string connectionName = subQuery.ConnectionName;

                if (subQuery.DataSources.Count == 0)
                    issues.Add("Query must have at least 1 data source");

                if (string.IsNullOrEmpty(connectionName))
                    issues.Add("Query must have a valid connection");

                string queryName = !string.IsNullOrEmpty(subQuery.Title)
                    ? subQuery.Title
                    : "Query " + (i + 1);

                foreach (NewDataSource ds in subQuery.DataSources)
                {
                    string tableName = ds.Name;

                    if (ds.IsMissing)
                        issues.Add(string.Format("Table '{0}' ({1}) is missing ({2})", tableName, queryName, connectionName));

                    foreach (NewFilter filter in ds.Filters)
                    {
                        if (filter.IsMissing)
                        {
                            issues.Add(string.Format("Filter '{0}' not found in table {1} ({2})", filter.Name, ds.Name, connectionName));
                        }

                        // A criteria value starting with "=" is treated as a reference. It is
                        // reported only when UnresolvedFilterState is Error, and because &&
                        // short-circuits, IsReferenceExist is called only in that case. With any
                        // other state, an unresolved "=..." criteria passes silently.
                        if (filter.Criteria.StartsWith("=") && atlas.State.UnresolvedFilterState == FilterCriteriaState.Error && !atlas.IsReferenceExist(filter.Criteria))
                        {
                            issues.Add(string.Format("Reference '{0}' not found for filter {1}({2})", filter.Criteria, filter.Name, filter.DataSource.Name));
                        }
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// Checks one NewQuery in a single pass. A null Connection is reported but does not stop
        /// the remaining checks.
        /// </summary>
        public static List<string> CheckServerQuery(NewQuery query, IAtlasController atlas)
        {
            var issues = new List<string>();

            if (query.Connection == null)
            {
                issues.Add("Data source not set");
            }

            if (query.DataSources.Count == 0)
            {
                issues.Add("Must have at least 1 table");
            }

            if (!query.SelectedFields.Any())
            {
                issues.Add("Must have at least 1 field");
            }

            foreach (NewDataSource ds in query.DataSources)
            {
                if (ds.IsMissing)
                {
                    // Connection is tested again here because the earlier null check does not
                    // return, so the message falls back to "(no connection)".
                    issues.Add(string.Format("Table '{0}' does not exist in {1}",
                        ds.Name,
                        query.Connection != null ? query.Connection.Name : "(no connection)"));
                }

                var missingFields = ds.Fields.Where(field => field.IsMissing);

                foreach (NewField field in missingFields)
                {
                    issues.Add(string.Format("Field '{0}' not found in table {1} ({2})", field.Name, ds.Name, query.ConnectionName));
                }


                // This runs over every field, including missing ones, and each empty name or type
                // adds its own message. Two unnamed fields therefore give two identical lines.
                foreach (var field in ds.Fields)
                {
                    if (string.IsNullOrEmpty(field.Name))
                        issues.Add("Field name cannot be empty");

                    if (string.IsNullOrEmpty(field.Type))
                        issues.Add("Field type cannot be empty");
                }


                foreach (NewFilter filter in ds.Filters)
                {
                    if (filter.IsMissing)
                    {
                        issues.Add(string.Format("Filter '{0}' not found in table {1} ({2})", filter.Name, ds.Name, query.ConnectionName));
                    }

                    if (filter.Criteria.StartsWith("=") && atlas.State.UnresolvedFilterState == FilterCriteriaState.Error && !atlas.IsReferenceExist(filter.Criteria))
                    {
                        issues.Add(string.Format("Reference '{0}' not found for filter {1}({2})", filter.Criteria, filter.Name, filter.DataSource.Name));
                    }
                }
            }

            // Formula queries and queries without a relation skip the join checks. The rules match
            // CheckLinkIssues: an empty join list gives one message, and otherwise each join is
            // checked for both ends.
            if (!query.IsFormula && query.Relation != null)
            {
                if (!query.Relation.FieldJoins.Any())
                {
                    issues.Add("Must have at least 1 field join");
                }
                else
                {
                    foreach (NewFieldJoin fieldJoin in query.Relation.FieldJoins)
                    {
                        if (fieldJoin.SourceField == null)
                            issues.Add("Link source field not set");

                        if (fieldJoin.TargetField == null)
                            issues.Add("Link target field not set");
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// Returns true unless the host is Excel and a query at the active selection is of the
        /// other kind. For example, asking for Cache when the selected query's presentation is not
        /// a CachePresentation gives false. No query at the selection, or a host other than Excel,
        /// gives true. Any exception gives false.
        /// </summary>
        public static bool CheckCanInsert(IAtlasController atlas, QueryPresentationType type)
        {
            bool canInsert = true;

            try
            {
                if (atlas.AtlasAddIn.HostApplicationType == CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.HostAppType.Excel)
                {
                    // Only the first query found at the selection is compared.
                    ClientQuery clientQuery = atlas.AtlasAddIn.GetQueriesAtSelection(atlas.Core.GetActiveSelection()).FirstOrDefault();

                    if (clientQuery != null)
                    {
                        if (type == QueryPresentationType.Cache)
                        {
                            canInsert = clientQuery.Presentation is CachePresentation;
                        }
                        else
                        {
                            canInsert = !(clientQuery.Presentation is CachePresentation);
                        }
                    }
                }
            }
            catch
            {
                canInsert = false;
            }

            return canInsert;
        }

        public static List<string> CheckUploadQuery(NewUploadQuery query, IAtlasController atlas)
        {
            var issues = new List<string>();

            // Journal uploads need exactly 2 templates and every other type needs exactly 1. A
            // Journal with 3 templates gives "... but 3 was found". Null entries count toward the
            // total.
            if (query.UploadType == UploadQueryType.Journal)
            {
                if (query.UploadTemplates.Count != 2)
                {
                    issues.Add(string.Format(
                        "Journal upload requires 2 templates (Header and Lines), but {0} was found",
                        query.UploadTemplates.Count));
                }
            }
            else
            {
                if (query.UploadTemplates.Count != 1)
                {
                    issues.Add(string.Format(
                        "Upload requires 1 template, but {0} was found",
                        query.UploadTemplates.Count));
                }
            }

            // A wrong template count does not stop this loop, so every template is still checked.
            foreach (var template in query.UploadTemplates)
            {
                if (template == null)
                {
                    issues.Add("Template's Upload Properties not set");
                    // continue skips the query and field checks, which would otherwise read
                    // members of the null template.
                    continue;
                }

                // Server query messages are added as they are, without naming the template they
                // came from.
                issues.AddRange(CheckServerQuery(template.Query, atlas));

                // Only UploadFields are checked for upload properties, and each field that lacks
                // them gets its own message.
                foreach (NewField field in template.UploadFields)
                {
                    if (field.UploadProperties == null)
                    {
                        issues.Add(string.Format("Field {0}'s Upload properties not set.", field.Name));
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// Checks the field joins of every sub query that is linked to another one.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="atlas"></param>
        /// <returns></returns>
        public static List<string> CheckLinkIssues(NewClientQuery query, IAtlasController atlas)
        {
            var issues = new List<string>();

            foreach (var clientQuery in query.Queries)
            {
                // Messages do not name the sub query, so two broken links give identical lines.
                if (!clientQuery.IsFormula && clientQuery.Relation != null)
                {
                    if (!clientQuery.Relation.FieldJoins.Any())
                    {
                        issues.Add("Must have at least 1 field join");
                    }
                    else
                    {
                        foreach (NewFieldJoin fieldJoin in clientQuery.Relation.FieldJoins)
                        {
                            if (fieldJoin.SourceField == null)
                                issues.Add("Link source field not set");

                            if (fieldJoin.TargetField == null)
                                issues.Add("Link target field not set");
                        }
                    }
                }
            }

            return issues;
        }

        public static List<string> CheckStyleIssues(NewClientQuery query, IAtlasController atlas)
        {
            List<string> issues = new List<string>();

            // A null Presentation is reported, but the matrix and chart checks still run.
            if (query.Presentation == null)
                issues.Add("Unknown error: Presentation is not set");

            if (query.Matrix != null)
            {
                // A compact matrix layout rejects any calculated column whose calculation type is
                // Managed.
                if (query.Matrix.Properties.Layout == ReportLayout.Compact)
                {
                    if (query.OutputFields.OfType<CalculatedField>().Any(column => column.Type == CalculationType.Managed))
                    {
                        issues.Add("Compact report cannot have managed columns");
                    }
                }
            }

            var chart = query.Chart;

            if (chart != null)
            {
                // The axis counts include only visible columns, but the numeric checks further
                // down look at every column, hidden ones included.
                int xCount = chart.XAxisColumns.Count(column => column.StyleProperties.IsVisible);
                int yCount = chart.YAxisColumns.Count(column => column.StyleProperties.IsVisible);

                // Categorical series need exactly 1 visible X column. Pie also needs exactly 1
                // visible Y column, and the other categorical types need at least 1. For example,
                // a Pie with 2 visible Y columns is reported.
                if (ChartOperations2.IsCategoricalSeries(chart.SeriesType))
                {
                    if (xCount != 1)
                    {
                        issues.Add("Chart: X-Axis must have 1 column");
                    }

                    if (chart.SeriesType == SeriesType.Pie)
                    {
                        if (yCount != 1)
                        {
                            issues.Add("Chart: Y-Axis must have 1 column");
                        }
                    }
                    else
                    {
                        if (yCount < 1)
                        {
                            issues.Add("Chart: Y-Axis must have at least 1 column");
                        }
                    }
                }
                else if (ChartOperations2.IsXYSeries(chart.SeriesType))
                {
                    // XY series need visible columns on both axes, and the same number on each.
                    // For example, x = 2 and y = 3 gives "(x:2, y:3)", while x = 0 and y = 1 gives
                    // both the "at least 1" message and the mismatch message. Series types that
                    // are neither categorical nor XY get no chart checks.
                    if (xCount == 0 || yCount == 0)
                    {
                        issues.Add("Chart: Must have at least 1 column");
                    }

                    if (chart.XAxisColumns.Any(column => !column.IsNumeric))
                    {
                        issues.Add("Chart: X-Axis columns must be numeric");
                    }

                    if (chart.YAxisColumns.Any(column => !column.IsNumeric))
                    {
                        issues.Add("Chart: Y-Axis columns must be numeric");
                    }

                    if (xCount != yCount)
                    {
                        issues.Add(string.Format("Chart: Must have the same number of columns on X-Axis and Y-Axis (x:{0}, y:{1})", xCount, yCount));
                    }
                }
            }

            return issues;
        }
    }
}
