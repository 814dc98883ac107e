/*
 * Builds query objects for several formula kinds: balance, table, lookup, cache, top-N cache and
 * label. Each builder creates a new QueryImpl, sets its QueryType, and then passes that same query
 * through a series of QueryBuilderPart steps that fill it in from the formula's string arguments.
 * Every builder except Label makes a fresh data-source dictionary and hands it to BuildDataSources
 * first, then to the filter and column steps, so those later steps work against the same sources.
 * The order of the remaining steps differs from builder to builder.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using Microsoft.Office.Interop.Excel;

namespace AtlasFormulas
{
    /// <summary>
    /// Class for constructing atlas queries from parameterized formulas
    /// </summary>
    public static class QueryBuilder
    {

        /// <summary>
        /// Builds a balance query. It is the only builder that passes true for needExpand to
        /// BuildDataSources. Its formula step takes neither the client nor the data-source
        /// dictionary.
        /// </summary>
        public static Query BalanceQuery(string dataConnection, string company, string dataSources, string formula, string defaultDrillDown, List<string> snapshots, 
            string filterFields, List<string> filterCriteria, ClientServiceResilientProxy client, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            Query query = new QueryImpl();
            query.QueryType = QueryType.Balance;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            // The dictionary is local to this call, so sources from one formula never carry over
            // into another query.
            var sourcesDict = new Dictionary<string, DataSource>();
            // This step runs before BuildFilters because the filters receive the same sourcesDict
            // instance.
            QueryBuilderPart.BuildDataSources(query, dataSources, client, sourcesDict, excelApplication, /*needExpand*/ true);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            QueryBuilderPart.BuildBalanceFormula(query, formula);
            QueryBuilderPart.BuildSnapshots(query, defaultDrillDown, snapshots, excelApplication);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, sourcesDict, excelApplication);
            return query;
        }

        /// <summary>
        /// Builds a table query. The company is built before the data sources here, and the
        /// calculation is built after the filters through BuildTableFormula, which uses the client.
        /// Snapshots are built last.
        /// </summary>
        public static Query TableQuery(string dataConnection, string company, string dataSources, string calculation, string defaultDrillDown, List<string> snapshots,
            string filterFields, List<string> filterCriteria, ClientServiceResilientProxy client, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            Query query = new QueryImpl();
            query.QueryType = QueryType.Table;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            var sourcesDict = new Dictionary<string, DataSource>();
            // needExpand is false here, as in every builder except BalanceQuery.
            QueryBuilderPart.BuildDataSources(query, dataSources, client, sourcesDict, excelApplication, /*needExpand*/ false);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, sourcesDict, excelApplication);
            QueryBuilderPart.BuildTableFormula(query, calculation, client);
            QueryBuilderPart.BuildSnapshots(query, defaultDrillDown, snapshots, excelApplication);
            return query;
        }

        /// <summary>
        /// Builds a lookup query. Grouping, aggregation, sorting, the return value or field and the
        /// record limit are all passed together to BuildLookupColumns. The dictionary filled from
        /// the data sources and the client go with them.
        /// </summary>
        public static Query LookupQuery(string dataConnection, string company, string dataSources, string groupedFields, string aggregatedFields, string sortedFields,
            string returnValue, string returnField, int recordLimit, string defaultDrillDown, 
            List<string> snapshots, string filterFields, List<string> filterCriteria, ClientServiceResilientProxy client, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            Query query = new QueryImpl();
            query.QueryType = QueryType.Lookup;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            var sourcesDict = new Dictionary<string, DataSource>();
            QueryBuilderPart.BuildDataSources(query, dataSources, client, sourcesDict, excelApplication, /*needExpand*/ false);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            // This call needs sourcesDict, so it must stay after BuildDataSources.
            QueryBuilderPart.BuildLookupColumns(query, groupedFields, aggregatedFields, sortedFields, returnValue, returnField, recordLimit, sourcesDict, client);
            QueryBuilderPart.BuildSnapshots(query, defaultDrillDown, snapshots, excelApplication);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, sourcesDict, excelApplication);
            return query;
        }

        /// <summary>
        /// Builds a cache query. It has no default drill-down or snapshot step.
        /// </summary>
        public static Query CacheFormulaQuery(string dataConnection, string company, string dataSources, string groupedFields, string aggregatedFields, 
            string filterFields, List<string> filterCriteria, ClientServiceResilientProxy client, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            Query query = new QueryImpl();
            query.QueryType = QueryType.Cache;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            var sourcesDict = new Dictionary<string, DataSource>();
            QueryBuilderPart.BuildDataSources(query, dataSources, client, sourcesDict, excelApplication, false);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, sourcesDict, excelApplication);
            // An empty string goes where the lookup and top-N builders pass their sorted-fields
            // list, so only grouped and aggregated fields are given.
            QueryBuilderPart.BuildQueryColumns(query, groupedFields, aggregatedFields, string.Empty, sourcesDict, client);
            return query;
        }

        /// <summary>
        /// Builds a Superlative-type query. It takes a single grouped field rather than a list,
        /// plus aggregated and sorted fields, and has no snapshot step.
        /// </summary>
        public static Query CacheTopNFormulaQuery(string dataConnection, string company, string dataSources, string groupedField, string aggregatedFields, string sortedFields,
            string filterFields, List<string> filterCriteria, ClientServiceResilientProxy client, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            Query query = new QueryImpl();
            query.QueryType = QueryType.Superlative;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            var sourcesDict = new Dictionary<string, DataSource>();
            QueryBuilderPart.BuildDataSources(query, dataSources, client, sourcesDict, excelApplication, false);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, sourcesDict, excelApplication);
            QueryBuilderPart.BuildTopNColumns(query, groupedField, aggregatedFields, sortedFields, sourcesDict, client);
            return query;
        }

        /// <summary>
        /// Builds a label query. It uses no data sources, company, filters or client.
        /// </summary>
        public static Query Label(string dataConnection, string sysValue, string language, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            Query query = new QueryImpl();
            query.QueryType = QueryType.Label;
            // The system value and language are stored directly as query attributes without
            // parsing. Only the data connection goes through a builder step afterwards.
            query.Attributes[AtlasQueryAttributeName.Label] = sysValue;
            query.Attributes[AtlasQueryAttributeName.Language] = language;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            return query;
        }

    }

}
