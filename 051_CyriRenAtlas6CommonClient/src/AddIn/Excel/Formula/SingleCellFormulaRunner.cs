/*
 * Writes a query into the active cell as a formula, either as a user-defined function call or as a
 * native formula that embeds its computed result. Insert wraps the work in a host lifetime
 * manager. InsertInRange saves the context projects, writes the formula according to the style's
 * insert method and turns on wrap text for multiline column formulas. Native formulas inside a
 * list column are written to the column, and then every native formula cell in that column is
 * re-evaluated. RunFormulaQuery resolves references against the cell before running a balance or
 * column query.
 */
using System;
using System.Linq;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula
{
    public class SingleCellFormulaRunner
    {
        public SingleCellFormulaRunner(IFormulaRunnerHost host)
        {
            Host = host;
        }

        private IFormulaRunnerHost Host { get; set; }

        /// <summary>
        /// Refreshing requests are handled by Refresh alone and never reach Insert.
        /// </summary>
        public void Run(RunQueryParameter parameter)
        {
            if (parameter.IsRefreshing)
            {
                Refresh(parameter);
                return;
            }

            Insert(parameter);
        }

        private void Refresh(RunQueryParameter parameter)
        {
        }

        private void Insert(RunQueryParameter runParameter)
        {
            using (var lifeTimeManager = Host.CreateLifeTimeManager())
            {
                // The active cell is registered so that it is disposed when the using block ends.
                var activeCell = lifeTimeManager.Add(Host.GetActiveCell());

                InsertInRange(activeCell, runParameter);
            }
        }

        /// <summary>
        /// Returns the first Atlas formula parsed from the cell's current formula, or null. It also
        /// hands back that formula text so the caller can splice the new formula into the same
        /// spot.
        /// </summary>
        private static IAtlasFormulaParseResult FindQueryToReplace(IFormulaRange range, out string originalFormula)
        {
            originalFormula = range.Formula;
            var parser = new ExcelFormulaParser();
            return parser.ParseFormulaInOrder(originalFormula).FirstOrDefault();
        }

        private void InsertInRange(IFormulaRange range, RunQueryParameter runParameter)
        {
            if (range != null)
            {
                var query = runParameter.Query;

                Host.CheckWorkbookPublishedState();

                // Each context query that has a project saves it under the project's name. Two
                // queries with the same project name save twice.
                var projectQueries = query.ContextQueries.Where(c => c.Project != null);
                foreach(var projectQuery in projectQueries)
                {
                    var projectName = projectQuery.Project.Name;
                    var projectModel = projectQuery.Project;
                    Host.SaveFormulaProject(projectName, projectModel);
                }

                switch (query.Formula.Style.InsertMethod)
                {
                    case FormulaInsertMethod.UserDefinedFunction:
                        string originalFormula;
                        var queryToReplace = FindQueryToReplace(range, out originalFormula);
                        var queryFormula = GetFormulaBuilder.BuildAtlasFormulaUDF(query);
                        // If the cell already holds an Atlas formula, only that formula's parsed
                        // range inside the existing text is replaced, so any surrounding Excel
                        // formula is kept. Otherwise the whole cell becomes "=" followed by the
                        // UDF call.
                        range.Formula = queryToReplace != null ? queryToReplace.Formula.FormulaRange.ReplaceText(originalFormula, queryFormula) : string.Format("={0}", queryFormula);
                        break;

                    case FormulaInsertMethod.Native:
                        RunNativeFormula(range, query);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (query.Presentation is FormulaPresentation)
                {
                    switch (query.Formula.Type)
                    {
                        case FormulaType.Column:
                            {
                                // Treats the text as multiline if it contains Environment.NewLine,
                                // a bare "\n" line feed, or the two-character escaped sequence
                                // backslash-n.
                                bool isMultiline = query.Formula.Formula.Contains(Environment.NewLine) ||
                                                   query.Formula.Formula.Contains("\n") ||
                                                   query.Formula.Formula.Contains("\\n");
                                if (isMultiline)
                                {
                                    range.SetWrapText(true);
                                }
                            }
                            break;
                    }
                }
            }
        }

        private void RunNativeFormula(IFormulaRange formulaRange, ClientQuery query)
        {
            if (formulaRange != null)
            {
                var location = formulaRange;

                // Inside a table, the column body is cleared, the formula is built with 0 as its
                // result and written to the cell, and then every native formula cell in the column
                // is recomputed. Outside a table, the query runs first, so its result goes
                // straight into the built formula.
                if (formulaRange.IsInListObject)
                {
                    var column = location.GetListColumn();
                    var columnRange = column?.DataBodyRange;
                    if (columnRange != null)
                    {
                        string columnFormula;
                        var columnQueryToReplace = FindQueryToReplace(location, out columnFormula);
                        columnRange.ClearContent();
                        var formula = GetFormulaBuilder.BuildAtlasFormulaNative(query, 0);
                        formula = columnQueryToReplace != null
                            ? columnQueryToReplace.Formula.FormulaRange.ReplaceText(columnFormula, formula)
                            : string.Format("={0}", formula);
                        location.Formula = formula;
                        RefreshNativeFormulasInRange(columnRange);
                    }
                    else
                    {
                        throw new Exception("Invalid scenario: Cell selection is in a listcolumn, but did not find list column");
                    }
                }
                else
                {
                    var results = RunFormulaQuery(query, location);
                    var formula = GetFormulaBuilder.BuildAtlasFormulaNative(query, results);
                    location.Formula = string.Format("={0}", formula);
                }
            }
        }

        /// <summary>
        /// Auto-fill of formulas is switched off while cells are rewritten. The finally block
        /// restores the previous setting even if a query throws.
        /// </summary>
        public void RefreshNativeFormulasInRange(IFormulaRange columnRange)
        {
            var host = Host;
            var isAutoFillFormulas = host.IsAutoFillFormulas;
            host.IsAutoFillFormulas = false;
            try
            {
                var parser = new ExcelFormulaParser();
                foreach (var columnCell in columnRange.GetNativeFormulaCells())
                {
                    var formulaInCell = columnCell.Formula;

                    if (string.IsNullOrEmpty(formulaInCell))
                    {
                        continue;
                    }

                    // Formulas are processed from the last start position to the first. Replacing
                    // a later result never shifts the positions of the earlier ones, even when the
                    // replacement text is a different length.
                    var foundFormulas = parser.ParseNativeFormula(formulaInCell).OrderByDescending(pair => pair.Formula.FormulaRange.Start).ToList();
                    if (foundFormulas.Count > 0)
                    {
                        foreach (var foundFormula in foundFormulas)
                        {
                            var query = host.BuildQueryFromFormula(foundFormula);
                            var results = RunFormulaQuery(query, columnCell);
                            var replacementString = ExcelFormulaParser.FormatNativeFormulaResult(results);
                            formulaInCell = foundFormula.ReplaceResult(formulaInCell, replacementString);
                        }

                        columnCell.Formula = formulaInCell;
                    }
                }
            }
            finally
            {
                host.IsAutoFillFormulas = isAutoFillFormulas;
            }
        }

        public object RunFormulaQuery(ClientQuery query, IFormulaRange range)
        {
            var host = Host;
            object results;
            var referenceResolver = host.GetReferenceResolver();
            var controlRange = host.GetControlRange(range);
            // Makes this cell the resolver host's reference range, which
            // ResolveRelativeColumnAddress reads to pick the table row for relative column
            // references.
            referenceResolver.ControlResolver.Host.SetReferenceRange(controlRange);
            var queryResult = referenceResolver.ResolveQuery(query, false);
            // If any reference is missing, no query runs and the cell receives the query result's
            // error value.
            if (queryResult.MissingReferences.Any())
            {
                results = queryResult.GetError();
            }
            else
            {
                switch (query.Formula.Type)
                {
                    case FormulaType.Balance:
                        var res = host.RunBalanceFormula(query);
                        // Without a style, the raw balance is returned unchanged.
                        if (query.Formula.Style != null)
                        {
                            results = query.Formula.Style.GetValue(res);
                        }
                        else
                        {
                            results = res;
                        }
                        break;

                    case FormulaType.Column:
                        // The primary master query and each of its server queries are limited to
                        // one record. These limits are set on the query object passed in.
                        query.UnionQuery.PrimaryMasterQuery.RecordLimit = 1;
                        foreach (var server in query.UnionQuery.PrimaryMasterQuery.ServerQueries)
                        {
                            server.RecordLimit = 1;
                        }

                        results = host.RunColumnFormula(query);
                        break;
                    default:
                        throw new NotSupportedException("Unsupported formula type: " + query.Formula.Type);
                }
            }

            return results;
        }

        /// <summary>
        /// Every access creates a new builder instance.
        /// </summary>
        private static QueryToFormulaBuilder GetFormulaBuilder => new QueryToFormulaBuilder();
    }
}
