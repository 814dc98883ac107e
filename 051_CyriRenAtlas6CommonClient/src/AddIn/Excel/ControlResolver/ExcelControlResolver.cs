/*
 * Resolves a control reference string into a list of cell or parameter values. It parses the
 * string with AtlasReference.ParseExcel and, depending on the parsed format, tries the list object
 * and query at the current selection, named ranges or addresses, query range filters and document
 * parameters in turn. Each helper returns a ResolveControlResult, and its IsResolved flag decides
 * whether the next fallback runs. Resolve creates a lifetime manager from the host, the Get
 * helpers register the ranges, list objects and columns they fetch with it, and it is disposed
 * when Resolve returns. Values that start with "=" are resolved again by a child resolver linked
 * through ParentResolver, and the chain length caps this nesting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver
{
    /// <summary>
    /// Child instances created by RecursiveResolve share the same Host, but each one creates its
    /// own lifetime manager when its Resolve runs.
    /// </summary>
    public class ExcelControlResolver
    {
        /// <summary>
        /// Counts this resolver plus all of its ancestors. RecursiveResolve only creates a child
        /// while the count is below this, so at most ten resolvers are ever nested.
        /// </summary>
        private const int MAX_RESOLVER_CHAIN_LENGTH = 10;

        public ExcelControlResolver(IExcelControlResolverHost host)
        {
            Host = host;
        }

        /// <summary>
        /// Resolves address value(s)
        /// </summary>
        /// <param name="parameter">Range name, Excel address (with optional sheet name, can be quoted)</param>
        /// <returns>May return multiple values in the case of returning a result that could possibly be associated with a ListObject</returns>
        public ResolveControlResult Resolve(ResolveControlParameter parameter)
        {
            // The property lets the helper methods register what they fetch, and the local copy is
            // what the finally block disposes.
            var lifeTimeManager = LifeTimeManager = Host.CreateLifeTimeManager();
            try
            {
                var result = new ResolveControlResult();
                // If parsing yields null, the empty result created above is returned without any
                // lookup.
                var parse = AtlasReference.ParseExcel(parameter.ControlName);

                if (parse != null)
                {
                    switch (parse.Format)
                    {
                        case AddressFormat.Raw:
                            result = ResolveNameAddress(parse.Name, parameter);
                            break;

                        case AddressFormat.TableAndColumn:
                            result = ResolveTableAndColumnNameAddress(parse, parameter);
                            break;

                        case AddressFormat.RelativeColumn:
                            result = ResolveRelativeColumnAddress(parameter, parse.ColumnName);
                            break;

                        default:
                            // Any other format throws, and the finally block still disposes the
                            // lifetime manager.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                return result;
            }
            finally
            {
                if (lifeTimeManager != null)
                {
                    lifeTimeManager.Dispose();
                }
            }
        }

        public IExcelControlResolverHost Host { get; set; }

        private IControlLifeTimeManager LifeTimeManager { get; set; }

        private ExcelControlResolver ParentResolver { get; set; }

        /// <summary>
        /// Follows ParentResolver links and counts this instance too. A top-level resolver returns
        /// 1 and its first child returns 2.
        /// </summary>
        private int GetResolverChainLength()
        {
            var resolverChainLength = 0;

            for (var resolver = this; resolver != null; resolver = resolver.ParentResolver)
            {
                resolverChainLength++;
            }
            
            return resolverChainLength;
        }

        /// <summary>
        /// For contextual requests, the name is first treated as a column of the list object at the
        /// selection, then as a filter of the first query at the selection. Only if both fail, or
        /// the request is not contextual, is it looked up as a range name or document parameter.
        /// </summary>
        private ResolveControlResult ResolveNameAddress(string name, ResolveControlParameter parameter)
        {
            var result = new ResolveControlResult();

            if (parameter.IsContextual)
            {
                result = ResolveFromSelectedListObject(name, parameter);
                if (!result.IsResolved)
                {
                    // The unresolved result is passed through, so it comes back unchanged when no
                    // query is at the selection.
                    result = ResolveFromSelectedQueryFilter(name, parameter, result);
                }
            }

            if (!result.IsResolved)
            {
                result = ResolveNameOrParameter(name, parameter);
            }

            return result;
        }
        
        /// <summary>
        /// Uses the host's reference range, which RunFormulaQuery sets to the formula cell, to find
        /// the cell in the named column on the same table row. If that fails, it falls back to the
        /// selection's list object and then to the selection's query filter.
        /// </summary>
        private ResolveControlResult ResolveRelativeColumnAddress(ResolveControlParameter parameter, string columnName)
        {
            var result = new ResolveControlResult();

            var activeCell = Host.GetReferenceRange();
            if (activeCell != null)
            {
                var listObject = activeCell.GetListObject();
                if (listObject != null)
                {
                    var column = FindListObjectColumnByName(listObject, columnName);
                    if (column != null)
                    {
                        // This is the reference cell's offset from the first data row. For
                        // example, an active cell on row 12 in a table whose data body starts on
                        // row 5 gives 7, and the column's data body offset by 7 and resized to one
                        // cell is row 12 of the named column.
                        int row = activeCell.Row - (column.DataBodyRange?.Row ?? 0);
                        var columnCell = column.DataBodyRange?.Offset(row)?.Resize(1, 1);
                        if (columnCell != null)
                        {
                            result = ResolveFromRange(columnCell, parameter);
                        }
                    }
                }
            }

            if (!result.IsResolved)
            {
                result = ResolveFromSelectedListObject(parameter, columnName);
            }

            if (!result.IsResolved)
            {
                result = ResolveFromSelectedQueryFilter(columnName, parameter, result);
            }

            return result;
        }

        private ResolveControlResult ResolveFromSelectedListObject(ResolveControlParameter parameter, string columnName)
        {
            var activeListObject = GetListObjectAtSelection();
            var query = GetReportQueryAtSelection();
            return ResolveFromListObject(activeListObject, columnName, parameter, query);
        }

        private ClientQuery GetReportQueryAtSelection()
        {
            // Only an exact LookupPresentation type is skipped, because the check compares
            // GetType() rather than using "is". A subclass of LookupPresentation would still be
            // picked.
            return Host.GetQueriesAtSelection().FirstOrDefault(q => q.Presentation != null && q.Presentation.GetType() != typeof(LookupPresentation));
        }

        /// <summary>
        /// The parsed name serves twice: as a range address to find the list object, and as a query
        /// name. When the column is not found in the table and the query exists, the column name is
        /// tried as one of that query's range filters.
        /// </summary>
        private ResolveControlResult ResolveTableAndColumnNameAddress(AtlasReference parse, ResolveControlParameter parameter)
        {
            var range = GetRange(parse.Name);
            var listObject = GetListObject(range);

            var report = Host.GetQueryByName(parse.Name);

            var result = ResolveFromListObject(listObject, parse.ColumnName, parameter, report);

            if (!result.IsResolved && report != null)
            {
                result = ResolveFromQueryFilter(report, parse.ColumnName, parameter);
            }

            return result;
        }

        /// <summary>
        /// Unlike GetReportQueryAtSelection, this takes the first query at the selection whatever
        /// its presentation. It returns the incoming result unchanged when no query is selected.
        /// </summary>
        private ResolveControlResult ResolveFromSelectedQueryFilter(string filterName, ResolveControlParameter parameter, ResolveControlResult result)
        {
            var query = Host.GetQueriesAtSelection().FirstOrDefault();
            if (query != null)
            {
                result = ResolveFromQueryFilter(query, filterName, parameter);
            }

            return result;
        }

        private ResolveControlResult ResolveFromQueryFilter(ClientQuery query, string filterName,
            ResolveControlParameter parameter)
        {
            var result = new ResolveControlResult();
            // Searches the range fields of every server query under every master query and takes
            // the first one whose name matches case-insensitively.
            var field = query.UnionQuery.MasterQueries
                .SelectMany(master => master.ServerQueries.SelectMany(server => server.GetRangeFields()))
                .FirstOrDefault(item => item.Name.Equals(filterName, StringComparison.InvariantCultureIgnoreCase));
            if (field != null)
            {
                // A RefersTo reference wins over the stored value. A null value becomes an empty
                // string, and that empty string is then returned as a resolved value.
                var value = field.HasRefersTo() ? field.GetRefersTo() : (field.Value ?? "").ToString();
                if (value.StartsWith("="))
                {
                    // Recursion is skipped when the filter value equals the reference now being
                    // resolved. If it is skipped or fails, the fallback below treats the value,
                    // with its leading "=", as a range name or document parameter.
                    if (!value.Equals(parameter.ControlName))
                    {
                        var filterParameter = parameter.Copy();
                        filterParameter.ControlName = value;
                        result = RecursiveResolve(filterParameter);
                    }

                    if (!result.IsResolved)
                    {
                        result = ResolveNameOrParameter(value, parameter);
                    }
                }
                else
                {
                    result.Values.Add(value);
                    result.IsResolved = true;
                }
            }

            return result;
        }

        /// <summary>
        /// The child gets this instance as its ParentResolver, so its chain length is one greater.
        /// Once the limit is reached, an unresolved result is returned instead of resolving.
        /// </summary>
        private ResolveControlResult RecursiveResolve(ResolveControlParameter parameter)
        {
            var result = new ResolveControlResult();
            
            // For example, a resolver whose chain length is 9 may still create a tenth; that tenth
            // counts 10 and resolves nothing further.
            if (GetResolverChainLength() < MAX_RESOLVER_CHAIN_LENGTH)
            {
                result = new ExcelControlResolver(Host)
                {
                    ParentResolver = this
                }.Resolve(parameter);
            }

            return result;
        }

        private ResolveControlResult ResolveNameOrParameter(string name, ResolveControlParameter parameter)
        {
            var result = new ResolveControlResult();

            // A document parameter is tried only when the host returns no range for the name,
            // because ResolveFromRange always marks its result resolved.
            var nameRange = GetRange(name);
            if (nameRange != null)
            {
                result = ResolveFromRange(nameRange, parameter);
            }

            if(!result.IsResolved)
            {
                result = ResolveFromParameter(name, parameter);
            }

            return result;
        }

        private ResolveControlResult ResolveFromParameter(string name, ResolveControlParameter parameter)
        {
            var result = new ResolveControlResult();

            var documentParameter = Host.ResolveParameter(name);
            if(documentParameter != null)
            {
                var val = documentParameter.Value?.ToString();
                // Parameter values that start with "=" are resolved again as a reference. Any
                // other value, including null, is added as the original object rather than its
                // string form.
                if(val?.StartsWith("=") == true)
                {
                    var controlParameter = parameter.Copy();
                    controlParameter.ControlName = val;
                    result = RecursiveResolve(controlParameter);
                }
                else
                {
                    result.Values.Add(documentParameter.Value);
                    result.IsResolved = true;
                }
            }

            return result;
        }

        private ResolveControlResult ResolveFromSelectedListObject(string name, ResolveControlParameter parameter)
        {
            var activeListObject = GetListObjectAtSelection();
            var query = GetReportQueryAtSelection();
            return ResolveFromListObject(activeListObject, name, parameter, query);
        }

        private ResolveControlResult ResolveFromListObject(IControlListObject listObject, string columnName,
            ResolveControlParameter parameter, ClientQuery report)
        {
            var result = new ResolveControlResult();
            // When no table header matches the name, the lookup falls back to the report's visible
            // output columns.
            var column = FindListObjectColumnByName(listObject, columnName, report);
            if (column != null)
            {
                var columnCells = column.DataBodyRange;
                result = ResolveFromRange(columnCells, parameter);
            }

            return result;
        }

        private ResolveControlResult ResolveFromRange(IControlRange range, ResolveControlParameter parameter)
        {
            var result = new ResolveControlResult();

            // Handle if the range is a single cell in a list object column range, but the requesting range is another list object column.
            // In this case, the range must be pivoted to the row of the requesting range
            if (parameter.IsContextual)
            {
                var selection = GetSelection();
                if (selection != null)
                {
                    // The intersection is taken against the whole data body of the table holding
                    // the range. That way, a selection in any column of a table row picks that
                    // row. For example, with column cells on rows 5 to 20 and the selection on row
                    // 9, the range is offset by 4 and resized to the single cell on row 9.
                    var rangeListObject = GetListObject(range);
                    var rangeListObjectRange = range;
                    if(rangeListObject != null)
                    {
                        rangeListObjectRange = rangeListObject.DataBodyRange;
                    }
                    var intersection = Host.GetCellsIntersection(selection, rangeListObjectRange);
                    if (intersection != null)
                    {
                        var selectedRow = intersection.Row;
                        range = range.Offset(selectedRow - range.Row).Resize(1, 1);
                    }
                }
            }

            if (!result.IsResolved)
            {
                // GetValues returns one entry per cell, so an unpivoted column range yields
                // several values, formatted or raw according to IsFormatted.
                result.Values.AddRange(range.GetValues(parameter.IsFormatted));
                result.IsResolved = true;
            }

            return result;
        }

        private IControlListColumn FindListObjectColumnByName(IControlListObject listObject, string columnName,
            ClientQuery report = null)
        {
            IControlListColumn result = null;

            if (listObject != null)
            {
                // A header-name match is tried first. The report-based lookup is used only when it
                // returns null.
                result = GetListObjectColumnByName(listObject, columnName);
                if (result == null)
                {
                    result = GetListObjectColumnByReportName(listObject, columnName, report);
                }
            }

            return result;
        }

        private IControlListColumn GetListObjectColumnByReportName(IControlListObject listObject, string columnName,
            ClientQuery report)
        {
            IControlListColumn result = null;
            if (report != null)
            {
                result = GetListObjectColumnByName(listObject, columnName);
                if (result == null && report.Presentation is ReportPresentation)
                {
                    // The column's position among the report's visible output columns is used as
                    // the table column index. For example, if "Amount" is the third visible output
                    // column, index 2 is passed to GetColumnByIndex.
                    var columns = ((ReportPresentation)report.Report).OutputColumns.Where(col => col.IsVisible).ToList();
                    var reportColumn = columns.FirstOrDefault(c => c.Name.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));
                    var columnIndex = columns.IndexOf(reportColumn);
                    if(columnIndex >= 0)
                    {
                        result = GetListObjectColumnByIndex(listObject, columnIndex);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Registering each fetched column, list object and range with LifeTimeManager ties their
        /// disposal to the end of the current Resolve call.
        /// </summary>
        private IControlListColumn GetListObjectColumnByIndex(IControlListObject listObject, int columnIndex)
        {
            return LifeTimeManager.Add(listObject.GetColumnByIndex(columnIndex));
        }

        private IControlListColumn GetListObjectColumnByName(IControlListObject listObject, string columnName)
        {
            return LifeTimeManager.Add(listObject.GetColumnByName(columnName));
        }

        private IControlListObject GetListObjectAtSelection()
        {
            return LifeTimeManager.Add(GetListObject(GetSelection()));
        }

        private IControlRange GetSelection()
        {
            return Host.GetSelection();
        }

        private IControlListObject GetListObject(IControlRange range)
        {
            if (range != null)
            {
                return LifeTimeManager.Add(range.GetListObject());
            }
            return null;
        }

        private IControlRange GetRange(string address)
        {
            return LifeTimeManager.Add(Host.GetRange(address));
        }
    }
}
