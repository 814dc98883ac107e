/*
 * Assembles Query objects for each Atlas formula kind from their string arguments. Each method
 * creates a QueryImpl, sets its QueryType, then passes it through a fixed sequence of
 * QueryBuilderPart steps, each receiving the query and some of the arguments. The data-source
 * dictionary created in a method goes first to BuildDataSources and then to that method's filter
 * or column steps. In every method that has one, those later steps come after BuildDataSources and
 * share the same instance. Label skips the data-source steps and sets attributes directly.
 */
using System.Collections.Generic;
using System.Windows.Interop;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas6.Atlas5Upgrade.Atlas5
{
    public static class QueryBuilder
    {
        /// <summary>
        /// Takes the connection, company, data sources, formula and drill-down as single strings.
        /// Snapshots and filter criteria are lists whose handling is left to QueryBuilderPart.
        /// </summary>
        public static Query BalanceQuery(string dataConnection, string company, string dataSources, string formula, string defaultDrillDown,
            List<string> snapshots, string filterFields, List<string> filterCriteria,
            System.Windows.Application excelApplication)
        {
            var query = new QueryImpl();
            query.QueryType = QueryType.Balance;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            var dataSrcDict = new Dictionary<string, DataSource>();
            // BalanceQuery is the only method that passes true as the last argument to
            // BuildDataSources, and it builds the data sources before the company.
            QueryBuilderPart.BuildDataSources(query, dataSources, dataSrcDict, excelApplication, true);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            // The formula step receives neither the dictionary nor the application.
            QueryBuilderPart.BuildBalanceFormula(query, formula);
            QueryBuilderPart.BuildSnapshots(query, defaultDrillDown, snapshots, excelApplication);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, dataSrcDict, excelApplication);

            return query;
        }

        public static Query TableQuery(string dataConnection, string company, string dataSources, string calculation,
            string defaultDrillDown, List<string> snapshots, string filterFields, List<string> filterCriteria,
            System.Windows.Application excelApplication)
        {
            var query = new QueryImpl();
            query.QueryType = QueryType.Table;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            var dataSrcDict = new Dictionary<string, DataSource>();
            // Here the company is built before the data sources. Filters come before the
            // calculation, and snapshots come last.
            QueryBuilderPart.BuildDataSources(query, dataSources, dataSrcDict, excelApplication, false);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, dataSrcDict, excelApplication);
            QueryBuilderPart.BuildTableFormula(query, calculation);
            QueryBuilderPart.BuildSnapshots(query, defaultDrillDown, snapshots, excelApplication);

            return query;
        }


        public static Query  LookupQuery(string dataConnection, string company, string dataSources,
            string groupedFields, string aggregatedFields, string sortedFields, string returnValue,
            string returnField, int recordLimit, string defaultDrillDown, List<string> snapshots, string filterFields,
            List<string> filterCriteria, System.Windows.Application excelApplication)
        {
            var query = new QueryImpl();
            query.QueryType = QueryType.Lookup;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            var dataSrcDict = new Dictionary<string, DataSource>();
            QueryBuilderPart.BuildDataSources(query, dataSources, dataSrcDict, excelApplication, false);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            // recordLimit arrives already converted to int. The lookup-columns step is the only
            // one here that receives it, together with the shared dictionary.
            QueryBuilderPart.BuildLookupColumns(query, groupedFields, aggregatedFields, sortedFields, returnValue, returnField, recordLimit, dataSrcDict);
            QueryBuilderPart.BuildSnapshots(query, defaultDrillDown, snapshots, excelApplication);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, dataSrcDict, excelApplication);

            return query;
        }

        public static Query CacheFormulaQuery(string dataConnection, string company, string dataSources,
            string groupedFields, string aggregatedFields, string filterFields, List<string> filterCriteria,
            System.Windows.Application excelApplication)
        {
            var query = new QueryImpl();
            query.QueryType = QueryType.Cache;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            var dataSrcDict = new Dictionary<string, DataSource>();
            QueryBuilderPart.BuildDataSources(query, dataSources, dataSrcDict, excelApplication, false);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, dataSrcDict, excelApplication);
            // Cache queries pass string.Empty as the third column argument, and they build no
            // snapshots.
            QueryBuilderPart.BuildQueryColumns(query, groupedFields, aggregatedFields, string.Empty, dataSrcDict);

            return query;
        }

        public static Query CacheTopNFormulaQuery(string dataConnection, string company, string dataSources,
            string groupedField, string aggregatedFields, string sortedFields, string filterFields, List<string> filterCriteria,
            System.Windows.Application excelApplication)
        {
            var query = new QueryImpl();
            // The TopN formula maps to QueryType.Superlative, and its columns step receives
            // sortedFields where the cache query passes string.Empty.
            query.QueryType = QueryType.Superlative;
            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);
            QueryBuilderPart.BuildCompany(query, company, excelApplication);
            var dataSrcDict = new Dictionary<string, DataSource>();
            QueryBuilderPart.BuildDataSources(query, dataSources, dataSrcDict, excelApplication, false);
            QueryBuilderPart.BuildFilters(query, filterFields, filterCriteria, dataSrcDict, excelApplication);
            QueryBuilderPart.BuildTopNColumns(query, groupedField, aggregatedFields, sortedFields, dataSrcDict);

            return query;
        }

        /// <summary>
        /// Stores the label value and the language as query attributes before building the
        /// connection. No company, data sources, filters or snapshots are built.
        /// </summary>
        public static Query Label(string dataConnection, string sysValue, string language,
            System.Windows.Application excelApplication)
        {
            var query = new QueryImpl();
            query.QueryType = QueryType.Label;
            query.Attributes[AtlasQueryAttributeName.Label] = sysValue;
            query.Attributes[AtlasQueryAttributeName.Language] = language;

            QueryBuilderPart.BuildDataConnection(query, dataConnection, excelApplication);

            return query;


        }

    }
}
