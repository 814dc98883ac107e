/*
 * Exposes an Excel worksheet function, marked thread-safe, that builds an Atlas query from text
 * arguments (connections, tables, relations, output fields, calculation and context), an optional
 * filter and up to twenty-six positional parameters, then evaluates it through a shared client.
 * Each argument is resolved against the Excel application captured once in the static constructor.
 * The query builder looks up table metadata through GetEntity, which caches entities by connection
 * and table name. A single formula returns one styled value and a table formula returns the
 * client's table result. Any failure is written to the event log and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ExcelDna.Integration;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;

namespace Atlas6.FormulasThreaded
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class Atlas6FormulasThreaded
    {
        /// <summary>
        /// Created on the first call to Atlas6IM and shared by every later call; GetEntity uses
        /// this field directly, so it relies on Atlas6IM having set it first.
        /// </summary>
        private static ClientServiceResilientProxy _client;
        private static Microsoft.Office.Interop.Excel.Application _excelApplication;
		
        static Atlas6FormulasThreaded()
        {
            // Captured once when the type is first used, so every later call resolves its
            // arguments against this same reference.
            _excelApplication = ExcelDna.Integration.Integration.ExcelApplication();
        }
        
        [ExcelFunction(Description = "Atlas in memory", Category = "Atlas functions", IsThreadSafe = true)]
        public static object Atlas6IM(
            string dataConnections, string tables, string relations, 
            string outputFields, string calculation, string context,
            [Optional][ExcelArgument(AllowReference = false)]object filter,
            [Optional][ExcelArgument(AllowReference = false)]object Par0,
            [Optional][ExcelArgument(AllowReference = false)]object Par1,
            [Optional][ExcelArgument(AllowReference = false)]object Par2,
            [Optional][ExcelArgument(AllowReference = false)]object Par3,
            [Optional][ExcelArgument(AllowReference = false)]object Par4,
            [Optional][ExcelArgument(AllowReference = false)]object Par5,
            [Optional][ExcelArgument(AllowReference = false)]object Par6,
            [Optional][ExcelArgument(AllowReference = false)]object Par7,
            [Optional][ExcelArgument(AllowReference = false)]object Par8,
            [Optional][ExcelArgument(AllowReference = false)]object Par9,
            [Optional][ExcelArgument(AllowReference = false)]object Par10,
            [Optional][ExcelArgument(AllowReference = false)]object Par11,
            [Optional][ExcelArgument(AllowReference = false)]object Par12,
            [Optional][ExcelArgument(AllowReference = false)]object Par13,
            [Optional][ExcelArgument(AllowReference = false)]object Par14,
            [Optional][ExcelArgument(AllowReference = false)]object Par15,
            [Optional][ExcelArgument(AllowReference = false)]object Par16,
            [Optional][ExcelArgument(AllowReference = false)]object Par17,
            [Optional][ExcelArgument(AllowReference = false)]object Par18,
            [Optional][ExcelArgument(AllowReference = false)]object Par19,
            [Optional][ExcelArgument(AllowReference = false)]object Par20,
            [Optional][ExcelArgument(AllowReference = false)]object Par21,
            [Optional][ExcelArgument(AllowReference = false)]object Par22,
            [Optional][ExcelArgument(AllowReference = false)]object Par23,
            [Optional][ExcelArgument(AllowReference = false)]object Par24,
            [Optional][ExcelArgument(AllowReference = false)]object Par25
            )
        {
            try
            {
                // The null-coalescing assignment creates the client only while the field is still
                // null; the rest of the call uses this local reference.
                var clientNotCleared = _client ?? (_client = ClientService.Client(true));

				// A null or omitted filter gives a null clause instead of resolved text.
				var filterClause = filter != null && !(filter is ExcelMissing) ?
					AtlasFormulas.ExcelCore.ResolveParameters(filter, _excelApplication) : null;
				
                var filterCriteria = new List<string>();
                
                // Empty or omitted parameters still add an entry (an empty string), so the list
                // always holds twenty-six items and entry n always belongs to ParN. For example,
                // if only Par2 is given, entries 0 and 1 are empty strings and entry 2 holds
                // Par2's resolved text.
                Action<object> addCriteria = obj =>
                                 {
                                     if (obj == null || obj is ExcelMissing)
                                     {
                                         filterCriteria.Add(string.Empty);
                                         return;
                                     }

                                     filterCriteria.Add(AtlasFormulas.ExcelCore.ResolveParameters(obj, _excelApplication));
                                 };

                addCriteria(Par0); addCriteria(Par1); addCriteria(Par2); addCriteria(Par3); addCriteria(Par4); addCriteria(Par5);
                addCriteria(Par6); addCriteria(Par7); addCriteria(Par8); addCriteria(Par9); addCriteria(Par10);
                addCriteria(Par11); addCriteria(Par12); addCriteria(Par13); addCriteria(Par14); addCriteria(Par15);
                addCriteria(Par16); addCriteria(Par17); addCriteria(Par18); addCriteria(Par19); addCriteria(Par20);
                addCriteria(Par21); addCriteria(Par22); addCriteria(Par23); addCriteria(Par24); addCriteria(Par25);
				
                // The builder receives GetEntity for table lookups, plus a second callback that
                // returns null for every query info it is given.
                var clientQuery = new FormulaToQueryBuilder(GetEntity, queryInfo => null).BuildAtlasFormulaQuery(
					dataConnections, tables, 
					relations,
					outputFields, 
					calculation, 
					context, 
					filterClause,
					filterCriteria);
				
                var formula = clientQuery.Formula;
                // The formula's type decides which client call evaluates the union query.
                switch (formula.Type)
                {
                    case FormulaType.Single:
                        // The client's balance result is passed through the formula's style to
                        // produce the value returned to the cell.
                        return formula.Style.GetValue(clientNotCleared.BalanceUnion(clientQuery.UnionQuery, formula.Formula));
                    case FormulaType.Table:
                        return clientNotCleared.TableUnion(clientQuery.UnionQuery, formula.Formula);
                    default:
                        // Any other formula type raises an exception, which the catch below logs.
                        throw new Exception("Unsupported type for formula: " + formula);
                }
            }
            catch (Exception exc)
            {
                AtlasEventLog.Write(exc);
                // A bare throw keeps the original stack trace after logging, so the error still
                // reaches Excel.
                throw;
            }
        }

		/// <summary>
		/// Keys compare case-insensitively under the invariant culture, so "Conn_Orders" and
		/// "conn_orders" share one entry.
		/// </summary>
		private static Dictionary<string, Entity> EntitiesCache { get; set; } 
            = new Dictionary<string, Entity>(StringComparer.InvariantCultureIgnoreCase);

        private static Entity GetEntity(string connectionName, string tableName)
        {
            // Joins the two names with an underscore; for example, connection "Conn" and table
            // "Orders" give the key "Conn_Orders".
            var key = string.Format("{0}_{1}", connectionName, tableName);
            Entity retValue;
            EntitiesCache.TryGetValue(key, out retValue);

            // Only non-null results are stored, so a table that is not found is requested from the
            // client again on every lookup.
            if (retValue == null)
            {
                retValue = _client.EntityByName(connectionName, tableName);
                if (retValue != null)
                    EntitiesCache[key] = retValue;
            }

            return retValue;
        }
    }
}
