/*
 * Turns a control name typed in a Word document, either plain or in the form Name.SubName with an
 * optional leading equals sign, into a list of values taken from content controls, tables,
 * document parameters or saved queries. Resolve parses the name, then each private method tries
 * one source and hands off to the next when it finds nothing. Single names go from the content
 * control at the selection (in contextual mode) to a content control with that title, then to a
 * document parameter. Dotted names need a content control titled Name, then read a column of the
 * table inside it or a field or filter of the query with that name. Every path returns a
 * ResolveControlResult whose IsResolved flag tells the caller whether anything matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonClient.AddIn.Common;

namespace CyriRen.Atlas6.AddIn.Word
{
    using Word = Microsoft.Office.Interop.Word;

    public class WordControlResolver
    {
        /// <summary>
        /// Looks up a saved query by name; a null return is treated as not found by every caller.
        /// </summary>
        private Func<string, ClientQuery> FindQuery { get; set; }
        /// <summary>
        /// Looks up a document parameter by name; a null return makes ResolveParameter report not
        /// found.
        /// </summary>
        private Func<string, DocumentParameter> FindParameter { get; set; }
        /// <summary>
        /// When true, single names start from the content control and table at the selection, and
        /// table columns may be limited to the selected cells.
        /// </summary>
        private bool IsContextual { get; set; }
        private bool IsFormatted { get; set; }
        /// <summary>
        /// Read only by ResolveFromQueryField: when true, a matching union field counts as resolved
        /// without running the query, so Values stays empty.
        /// </summary>
        private bool IsCheckExistsOnly { get; set; }

        /// <summary>
        /// Runs union queries for ResolveFromQueryField; nothing else in this class uses it.
        /// </summary>
        private IAtlasController Atlas { get; set; }
        private Word.Application Application { get; set; }

        public WordControlResolver(IAtlasController atlas, bool isContextual, bool isFormatted, bool isCheckExistsOnly,
            Func<string, ClientQuery> findQuery, Func<string, DocumentParameter> findParameter, Word.Application application)
        {
            Atlas = atlas;
            Application = application;
            FindQuery = findQuery;
            FindParameter = findParameter;
            IsFormatted = isFormatted;
            IsCheckExistsOnly = isCheckExistsOnly;
            IsContextual = isContextual;
        }

        public ResolveControlResult Resolve(string controlName)
        {
            // For "=Orders.Total" Name is "Orders" and SubName is "Total"; for "Total" only Name
            // matches. Name cannot hold a dot, so "A.B.C" gives Name "A" and SubName "B.C". An
            // empty string does not match and returns NotFound.
            Match match = Regex.Match(controlName, @"^=?(?<Name>[^.]+)(\.(?<SubName>.+))?$");
            if (match.Success)
            {
                var nameGroup = match.Groups["Name"];
                var subnameGroup = match.Groups["SubName"];
                if (subnameGroup.Success)
                {
                    return ResolveNameSubname(nameGroup.Value, subnameGroup.Value);
                }
                else
                {
                    return ResolveSingleName(nameGroup.Value);
                }
            }

            return NotFound();
        }

        private ResolveControlResult ResolveSingleName(string controlName)
        {
            if (IsContextual)
            {
                return ResolveControlContextual(controlName);
            }
            else
            {
                return ResolveControlValue(controlName);
            }
        }

        /// <summary>
        /// The Title of the content control around the selection serves as the table or query name,
        /// and controlName is read as the column or field. If there is no such control, or it
        /// yields nothing, the name is resolved document-wide as a non-contextual name would be.
        /// </summary>
        private ResolveControlResult ResolveControlContextual(string controlName)
        {
            ResolveControlResult result = null;

            var content = WordCore.GetContentControlFromSelection(Application.Selection);
            if (content != null)
            {
                var table = WordCore.GetTableAtSelection(Application.Selection);
                if (table != null)
                {
                    result = ResolveTableColumnByLabel(table, content.Title, controlName);
                }
                else
                {
                    result = ResolveFromQuery(content.Title, controlName);
                }
            }

            if (result == null || !result.IsResolved)
            {
                return ResolveControlValue(controlName);
            }

            return result;
        }

        /// <summary>
        /// A content control with this title gives its text as the only value; the parameter lookup
        /// runs only when no such control exists.
        /// </summary>
        private ResolveControlResult ResolveControlValue(string controlName)
        {
            var content = WordCore.GetContentControlByTitle(Application, controlName);
            if (content != null)
            {
                return new ResolveControlResult
                {
                    IsResolved = true,
                    Values = { WordCore.GetContentControlText(content) }
                };
            }

            return ResolveParameter(controlName);
        }

        private ResolveControlResult ResolveParameter(string controlName)
        {
            var param = FindParameter(controlName);
            if (param == null)
            {
                return NotFound();
            }
            else
            {
                return new ResolveControlResult { IsResolved = true, Values = { param.Value } };
            }
        }

        /// <summary>
        /// Without a content control titled name this returns NotFound at once, even if a query of
        /// that name exists.
        /// </summary>
        private ResolveControlResult ResolveNameSubname(string name, string subName)
        {
            var content = WordCore.GetContentControlByTitle(Application, name);
            if (content == null)
            {
                return NotFound();
            }

            var table = WordCore.GetTableInContent(content);
            if (table != null)
            {
                return ResolveTableColumnByLabel(table, name, subName);
            }
            else
            {
                return ResolveFromQuery(name, subName);
            }
        }

        /// <summary>
        /// A column whose header label matches subName wins; the report column names are consulted
        /// only when no label matches.
        /// </summary>
        private ResolveControlResult ResolveTableColumnByLabel(Word.Table table, string name, string subName)
        {
            var column = WordCore.GetTableColumnByLabel(table, subName);
            if (column != null)
            {
                return ResolveColumnValue(table, column);
            }
            else
            {
                return ResolveTableColumnByName(table, name, subName);
            }
        }

        /// <summary>
        /// The visible report columns are matched to table columns by position. If the visible
        /// columns are Id, Name and Total and subName is "total", index 2 picks the third table
        /// column. Hidden columns are dropped before the index is taken. If there is no report, no
        /// matching column or no table column at that index, the query's filter values are tried
        /// instead.
        /// </summary>
        private ResolveControlResult ResolveTableColumnByName(Word.Table table, string name, string subName)
        {
            ResolveControlResult result = null;

            var query = FindQuery(name);
            if (query == null)
            {
                result = NotFound();
            }
            else
            {
                bool found = false;

                var report = GetReport(query);
                if (report != null)
                {
                    // Hidden columns are removed before matching, so the index counts only visible
                    // columns.
                    var columns = report.OutputColumns.Where<ReportColumn>(col => col.IsVisible).ToList();
                    var reportColumn = columns.Find(col => col.Column.Name.Equals(subName, StringComparison.InvariantCultureIgnoreCase));
                    if (reportColumn != null)
                    {
                        var index = columns.IndexOf(reportColumn);
                        if (index >= 0)
                        {
                            var column = WordCore.GetTableColumnByIndex(table, index);
                            if (column != null)
                            {
                                result = ResolveColumnValue(table, column);
                                found = true;
                            }
                        }
                    }
                }

                if (!found)
                {
                    result = ResolveFromQueryFilters(query, subName);
                }
            }

            return result;
        }

        /// <summary>
        /// A union field value is preferred; the query's filter values are searched only if the
        /// field lookup does not resolve.
        /// </summary>
        private ResolveControlResult ResolveFromQuery(string queryName, string fieldName)
        {
            ResolveControlResult result;

            var query = FindQuery(queryName);
            if (query != null)
            {
                result = ResolveFromQueryField(query, fieldName);
                if (!result.IsResolved)
                {
                    result = ResolveFromQueryFilters(query, fieldName);
                }
            }
            else
            {
                result = NotFound();
            }

            return result;
        }

        /// <summary>
        /// Handles only merge-union formula presentations; any other query returns an unresolved
        /// result.
        /// </summary>
        private ResolveControlResult ResolveFromQueryField(ClientQuery query, string fieldName)
        {
            ResolveControlResult result = new ResolveControlResult();

            if (query is ClientQuery && query.Presentation is FormulaPresentation && query.Formula.Type == FormulaType.MERGE_UNION)
            {
                FieldColumn field = query.UnionQuery.Columns.OfType<FieldColumn>().FirstOrDefault(column => column.Field.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));
                if (field != null)
                {
                    result.IsResolved = true;
                    if (!IsCheckExistsOnly)
                    {
                        try
                        {
                            // The index is taken from the stored column list and then used to pick
                            // a name from the result's ColumnNames, so both lists must keep the
                            // same order.
                            var index = query.UnionQuery.Columns.IndexOf(field);

                            // Cloning lets RecordLimit be set to 1 without changing the union
                            // query held by the ClientQuery.
                            var unionQuery = ObjectCopier.Clone<UnionQuery>(query.UnionQuery);
                            unionQuery.PrimaryMasterQuery.RecordLimit = 1;

                            var queryResult = Atlas.RunUnionQuery(unionQuery);
                            var name = queryResult.ColumnNames[index];

                            // Only the first row is read. An empty result, or an exception that is
                            // swallowed below, leaves IsResolved true with no values.
                            if (queryResult.Count() > 0)
                            {
                                queryResult.InitReader();
                                queryResult.Read();
                                result.Values.Add(queryResult.GetValue(name));
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects range fields from every server query of every master query. The first field
        /// whose name matches without regard to case supplies its single value.
        /// </summary>
        private ResolveControlResult ResolveFromQueryFilters(ClientQuery query, string fieldName)
        {
            var field = query.UnionQuery.MasterQueries
                .SelectMany(master => master.ServerQueries.SelectMany(server => server.GetRangeFields()))
                .ToList()
                .FirstOrDefault(item => item.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));
            if (field != null)
            {
                return new ResolveControlResult { IsResolved = true, Values = { field.Value } };
            }

            return NotFound();
        }

        private ResolveControlResult NotFound()
        {
            return new ResolveControlResult { IsResolved = false };
        }

        /// <summary>
        /// Outside contextual mode every cell of the column is returned. In contextual mode only
        /// the selected cells are returned, and only when the table at the selection lies within
        /// the target table's range; otherwise every cell is returned as before.
        /// </summary>
        private ResolveControlResult ResolveColumnValue(Word.Table table, Word.Column column)
        {
            if (!IsContextual)
            {
                return ResolveAllColumnValues(table, column);
            }

            ResolveControlResult resolveResult = null;

            var sourceTable = WordCore.GetTableAtSelection(Application.Selection);
            if (sourceTable != null)
            {
                if (sourceTable.Range.InRange(table.Range))
                {
                    resolveResult = ResolveSelectedColumnValues(table, column);
                }
                else
                {
                    resolveResult = ResolveAllColumnValues(table, column);
                }
            }
            else
            {
                resolveResult = ResolveAllColumnValues(table, column);
            }

            return resolveResult;
        }

        /// <summary>
        /// WordCore reads the column values that fall inside the current selection, and this method
        /// wraps them as a resolved result.
        /// </summary>
        private ResolveControlResult ResolveSelectedColumnValues(Word.Table table, Word.Column column)
        {
            ResolveControlResult result = new ResolveControlResult { IsResolved = true };

            var sourceValues = WordCore.GetTableColumnSelectionValues(table, column, Application.Selection);
            result.Values.AddRange(sourceValues);

            return result;
        }

        /// <summary>
        /// Returns every value of the column as WordCore reads it, always marked resolved even if
        /// the column holds no values.
        /// </summary>
        private static ResolveControlResult ResolveAllColumnValues(Word.Table table, Word.Column column)
        {
            ResolveControlResult result = new ResolveControlResult { IsResolved = true };
            result.Values.AddRange(WordCore.GetTableColumnValues(table, column));

            return result;
        }

        /// <summary>
        /// Returns null for non-report presentations, which ResolveTableColumnByName treats the
        /// same as no matching column.
        /// </summary>
        private ReportPresentation GetReport(ClientQuery query)
        {
            return query.Presentation as ReportPresentation;
        }
    }
}
