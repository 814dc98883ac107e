/*
 * Reacts to cache changes by working on the Excel names and cell formulas that refer to a cache.
 * Cells are found through the add-in's FindRanges, matched on the whole cache name, and parsed
 * with ExcelFormulaParser. Deleting a cache clears and removes its Excel name. Duplicating places
 * one copy per selected cell. Renaming rewrites the formulas and the named controls while
 * calculation and events are paused. A failure in one cell is swallowed so the other cells are
 * still processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using AtlasFormulas;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM;
using Exception = System.Exception;
using Range = Microsoft.Office.Interop.Excel.Range;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using System.Text;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.AddIn.Excel
{
    /// <summary>
    /// Adds to the base cache operations the steps that touch the Excel application and the
    /// add-in's ranges.
    /// </summary>
    public class ExcelCacheOperations : CacheOperationsBase
    {
        private ThisAddIn Addin { get; set; }

        private Application Application { get; set; }
        public ExcelCacheOperations(IAtlasController atlas, Application application, ThisAddIn addin) : base(atlas)
        {
            Addin = addin;
            Application = application;
        }

        /// <summary>
        /// Runs after a cache is deleted. If the workbook has a name for the cache, the cells under
        /// it are cleared and the name is removed. If no such name exists, nothing happens.
        /// </summary>
        protected override void PostDeleteCache(ClientQuery cache)
        {
            var name = Application.GetName(GetCacheName(cache));
            if (name != null)
            {
                var range = name.GetNamedRange();
                range?.Clear();
                name.Delete();
            }
        }

        /// <summary>
        /// A blank name returns an empty result without calling the base. Otherwise the base count
        /// is extended with formulas in cells that mention the cache. Only the whole name counts,
        /// so "Sales" matches "=F(Sales)" but not "=F(Sales2)". In a matching cell, each parsed
        /// formula that is not itself a cache formula adds one. A cell holding two such formulas
        /// therefore adds 2.
        /// </summary>
        public override CacheUsageResult GetCacheUsage(string cacheName)
        {
            if (string.IsNullOrWhiteSpace(cacheName))
            {
                return new CacheUsageResult();
            }
            var result = base.GetCacheUsage(cacheName);

            var parser = new ExcelFormulaParser();

            var escaped = Regex.Escape(cacheName);
            var regexForName = new Regex($@"\b{escaped}\b");

            // Each cell is tried on its own, so a cell that throws while being read or parsed is
            // skipped and counting carries on.
            foreach (var range in Addin.FindRanges(cacheName))
            {
                try
                {
                    if (range != null && range.HasFormula)
                    {
                        var formula = range.GetFormula();
                        if (regexForName.IsMatch(formula))
                        {

                            var formulas = parser.ParseFormulasUnordered(formula);
                            result.NumFormulas += formulas.Count(found => !found.Formula.IsCache);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Asks the user to pick cells, then makes one duplicate of the cache per picked cell.
        /// Nothing is duplicated if the prompt is cancelled or if the picked range already contains
        /// an Excel name.
        /// </summary>
        public override void DuplicateCache(ClientQuery cache)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Cannot duplicate cache at selection.");
            sb.Append("The selection already contains one or more Excel Names.");

            var copyCacheDirections = "Select cells for cache duplicates";

            var range = Application.RefEditRange(copyCacheDirections, "Duplicate cache");
            if (range == null)
            {
                return;
            }

            // A multi-area selection is split into its areas. The interop collection is indexed
            // from 1, so the indexes run from 1 to Count.
            var areas = range.Areas;
            var nAreas = areas.Count;
            var areaRanges = Enumerable.Range(1, nAreas).Select(i =>
            {
                return (Range)areas[i];
            }
            ).ToList();

            // The name check covers the whole selection before any copy is made, so a conflict
            // leaves the workbook unchanged.
            if (range.GetWorkbook().GetNamesInRange(range).Any())
            {
                Atlas.View.ShowErrorMessage(sb.ToString());
                return;
            }
            
            // DuplicateSingleCache is given no target cell, so each cell is selected first. For
            // example, picking A1:B2 selects four cells in turn and makes four duplicates.
            foreach (var areaRange in areaRanges)
            {
                var nCells = areaRange.Cells.Count;
                for (var i = 0; i < nCells; i ++)
                {
                    var oneCell = areaRange.Cells.Item[i + 1] as Range;
                    oneCell?.Select();
                    DuplicateSingleCache(cache);
                }
            }
        }


        /// <summary>
        /// Adds to the base rename count by scanning the cells that FindRanges returns for the old
        /// name. A cell is listed once for each parsed formula in it, so count grows by one per
        /// non-cache formula. Every listed cell is then rewritten a single time.
        /// </summary>
        protected override int RenameInDocumentQueriesUsingCache(string oldName, string newName)
        {
            var count = base.RenameInDocumentQueriesUsingCache(oldName, newName);
            // The calculation mode and the events flag are saved before being changed. The finally
            // block restores both, even if a rewrite throws.
            var prevFormulaCalc = Application.GetCalculation();
            var eventsEnabled = Application.GetEventsEnabled();
            try
            {
                // Manual calculation and disabled events stop each SetFormula from causing a
                // recalculation or firing event handlers partway through the rename.
                Application.SetCalculation(XlCalculation.xlCalculationManual);
                Application.SetEventsEnabled(false);
                var cacheName = oldName;
                //Update formulae
                var formulaParser = new ExcelFormulaParser();
                var formulaeWithCacheUsage = new List<Range>();
                var formulaeWithNonCacheUsage = new List<Range>();
                var ranges = Addin.FindRanges(cacheName);
                foreach (var range in ranges)
                {
                    try
                    {
                        if (range != null && range.HasFormula)
                        {
                            var formulas = formulaParser.ParseFormulasUnordered(range.GetFormula());
                            foreach (var found in formulas)
                            {
                                if (found.Formula.IsCache)
                                {
                                    formulaeWithCacheUsage.Add(range);
                                }
                                else
                                {
                                    formulaeWithNonCacheUsage.Add(range);
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
                count += formulaeWithNonCacheUsage.Count;

                //Update named range controls
                Addin.RenameControlName(cacheName, newName);
                foreach (var range in formulaeWithCacheUsage.Concat(formulaeWithNonCacheUsage).Distinct())
                {
                    var formula = range.GetFormula();
                    // Each cell is rewritten once, however many formulas it holds. Only the whole
                    // old name is replaced, bounded by \b as in GetCacheUsage, so renaming "Sales"
                    // leaves "Sales2" alone.
                    range.SetFormula(Regex.Replace(formula, $@"\b{Regex.Escape(cacheName)}\b", newName));
                }
            }
            finally
            {
                Application.SetEventsEnabled(eventsEnabled);
                Application.SetCalculation(prevFormulaCalc);
            }
            return count;
        }
    }
}
