/*
 * Evaluates Atlas formulas for Aspose.Cells while a workbook is calculated. The engine calls
 * CalculateCustomFunction for each custom function, which matches the name and argument count and
 * hands the arguments to RunAtlasFunction. That method turns every argument into a string, with
 * cell ranges joined by ResolveReferredArea, then builds a query through FormulaToQueryBuilder and
 * asks the client service for a balance or a table. Once the cancellation token is set, and for
 * calls that match no case, the cell keeps its current value.
 */
using Aspose.Cells;
using CyriRen.Atlas6.Common.PCL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using System.Threading;
using CyriRen.Atlas6.Scheduler.MVM.Reporter.Listeners;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter
{
	public class Atlas6Functions : ICustomFunction
	{
		private IAtlasClientService Client { get; set; }
		private FormulaToQueryBuilder FormulaToQueryBuilder { get; set; }

        private CancellationToken CancelToken { get; set; }
        private IRunWorkbookListener Listener { get; set; }

		public Atlas6Functions(IAtlasClientService client, FormulaToQueryBuilder formulaToQueryBuilder,
            CancellationToken cancelToken,
            IRunWorkbookListener listener)
		{
			Client = client;
			FormulaToQueryBuilder = formulaToQueryBuilder;
            this.CancelToken = cancelToken;
            this.Listener = listener;
		}

        /// <summary>
        /// Counts the calls that reach the status message over this instance's lifetime; it grows
        /// on every call made before cancellation, whatever the function name, so the status shows
        /// a running total.
        /// </summary>
        private int FormulasCount = 0;

		public object CalculateCustomFunction(string functionName, ArrayList paramsList, ArrayList contextObjects)
		{
            if (!CancelToken.IsCancellationRequested)
            {
                // The engine passes the workbook at index 0 and the calling cell at index 2; a
                // non-Cell entry at index 2 leaves srcCell null.
                Workbook wb = (Workbook)contextObjects[0];
                Cell srcCell = contextObjects[2] as Cell;

                try
                {
                    // notify the activity log
                    Listener.RaiseStatus(string.Format("Calculating {0} Atlas formulas", ++FormulasCount));

                    switch (functionName.ToUpperInvariant())
                    {
                        case "ATLAS6.FORMULAS.ATLAS6FUNCTIONS.ATLAS6":
                        case "ATLAS6":
                            // With fewer than six arguments the switch breaks and control falls
                            // through to returning the calling cell's current value, so no query
                            // runs.
                            if (paramsList.Count >= 6)
                            {
                                return RunAtlasFunction(wb, paramsList);
                            }
                            break;
                        default:
                            // Any other name ending in ATLAS6IM, compared after upper-casing,
                            // takes the same query path under the same six-argument minimum.
                            if (functionName.ToUpperInvariant().EndsWith("ATLAS6IM")
                                && paramsList.Count >= 6)
                            {
                                return RunAtlasFunction(wb, paramsList);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    if (srcCell != null)
                    {
                        Worksheet ws = srcCell.Worksheet;
                        string cellName = string.Format("{0}!{1}", ws.Name, srcCell.Name);
                        // Adds the sheet and cell to the message, e.g. a failure in B4 of Sheet1
                        // reads "Calculation error at Sheet1!B4: ...", and keeps the original as
                        // the inner exception; without a source cell the original is rethrown
                        // unchanged.
                        throw new Exception(string.Format("Calculation error at {0}: {1}", cellName, ex.Message), ex);
                    }
                    else
                        throw;
                }
            }

            // Reached when cancelled or when no case returned. The first Cell among the context
            // objects supplies its existing value, so the formula leaves the sheet as it was; with
            // no Cell the result is null.
            Cell refCell = contextObjects.OfType<Cell>().FirstOrDefault();
			return refCell?.Value;
		}

		private object RunAtlasFunction(Workbook workbook, ArrayList paramsList)
		{
            // Ranges become comma lists, nulls become empty strings and other values use ToString,
            // so parms has one entry per entry of paramsList.
            List<string> parms = paramsList.ToArray()
                .Select(arg =>
                {
                    if (arg is ReferredArea)
                    {
                        return ResolveReferredArea((ReferredArea)arg, workbook);
                    }
                    else
                        return arg?.ToString() ?? string.Empty;
                })
                .ToList();

            string subFormula = string.Empty;
            List<string> dimensions = new List<string>();

            // After the six fixed arguments, the seventh is the sub-formula and the rest are
            // dimensions; e.g. nine arguments give subFormula = parms[6] and dimensions =
            // [parms[7], parms[8]], while exactly six leave both empty.
            if(parms.Count > 6)
            {
                subFormula = parms[6];
                dimensions = parms.Skip(7).ToList();
            }

			var query = FormulaToQueryBuilder.BuildAtlasFormulaQuery(
                parms[0],
                parms[1],
                parms[2],
                parms[3],
                parms[4],
                parms[5],
                subFormula,
                dimensions);

            var presentation = query.Formula;

			// Balance results pass through the presentation style's GetValue, table results are
			// returned as the client gives them, and any other type throws, which
			// CalculateCustomFunction then tags with the cell name.
			switch (presentation.Type)
			{
				case CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.FormulaType.Balance:
					return presentation.Style.GetValue(Client.BalanceUnion(query.UnionQuery, presentation.Formula));

				case CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.FormulaType.Table:
					return Client.TableUnion(query.UnionQuery, presentation.Formula);

				default:
					throw new Exception("Unsupported formula type: " + presentation.Type);
			}
		}

        /// <summary>
        /// Converts a range of cells to a comma-separated list.
        /// </summary>
        private static string ResolveReferredArea(ReferredArea refArea, Workbook wb)
        {
            // Range size is inclusive at both ends: StartRow 2 to EndRow 4 gives 4 - 2 + 1 = 3
            // rows, and columns are counted the same way. The sheet is looked up by name in the
            // given workbook.
            IEnumerator e = wb.Worksheets[refArea.SheetName].Cells.CreateRange(refArea.StartRow, refArea.StartColumn, refArea.EndRow - refArea.StartRow + 1, refArea.EndColumn - refArea.StartColumn + 1)
                    .GetEnumerator();

            List<string> refSheetValues = new List<string>();
            while (e.MoveNext())
            {
                // A non-Cell entry and a cell with a null value both add an empty string, so each
                // entry keeps its place in the joined list; e.g. values a, empty, c give "a,,c".
                Cell cell = e.Current as Cell;
                if (cell != null)
                    refSheetValues.Add(cell.Value?.ToString() ?? string.Empty);
                else
                    refSheetValues.Add(string.Empty);
            }
            return string.Join(",", refSheetValues); // use Excel default, not current user's culture list separator
        }
    }
}
