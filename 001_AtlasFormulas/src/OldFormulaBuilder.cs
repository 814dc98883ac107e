/*
 * Builds the same kinds of Atlas formula text as NewFormulaBuilder, but every argument comes from
 * OldFormulaBuilderPart. Each builder fills a list in a fixed order: connection, company, data
 * source, the kind-specific part, snapshots where used, and finally filters. The list is joined
 * with commas inside "=Atlas<Kind>(...)". The part calls share no state; the data source argument
 * depends only on the query's primary data source and its data source list.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using System;
using System.Collections.Generic;

namespace AtlasFormulas
{
    /// <summary>
    /// フォーミュラライブラリ
    /// </summary>
    public static class OldFormulaBuilder
    {
        public static string BuildBalanceFormula(Query query, string suffix = "")
        {
            var formulaContents = new List<string>();
            formulaContents.Add(OldFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(OldFormulaBuilderPart.BuildCompany(query));
            // For a cache primary source this is its RefersTo text, unquoted. Otherwise it is one
            // quoted, pipe-separated key per entry, in DataSources order.
            formulaContents.Add(OldFormulaBuilderPart.BuildDataSource(query.PrimaryDataSource, query.DataSources));
            formulaContents.Add(OldFormulaBuilderPart.BuildBalancePart(query));
            // There is always one snapshot argument for the default drilldown, plus one per entry
            // in Snapshots.
            formulaContents.AddRange(OldFormulaBuilderPart.BuildSnapshots(query));
            // Adds nothing when the query has no range fields. Otherwise it adds one quoted key
            // list followed by one value argument per field.
            formulaContents.AddRange(OldFormulaBuilderPart.BuildFilters(query));
            // The suffix goes right after the name. With an empty suffix, no extra snapshots and
            // one filter field, this reads
            // =AtlasBalance(connection,company,source,part,drilldown,"key",value).
            return string.Format("=AtlasBalance{0}({1})", suffix, string.Join(",", formulaContents));
        }
        public static string BuildTableFormula(Query query)
        {
            var formulaContents = new List<string>();
            formulaContents.Add(OldFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(OldFormulaBuilderPart.BuildCompany(query));
            formulaContents.Add(OldFormulaBuilderPart.BuildDataSource(query.PrimaryDataSource, query.DataSources));
            // The table part is a single quoted string taken from the first column's calculation.
            formulaContents.Add(OldFormulaBuilderPart.BuildTablePart(query));
            formulaContents.AddRange(OldFormulaBuilderPart.BuildSnapshots(query));
            formulaContents.AddRange(OldFormulaBuilderPart.BuildFilters(query));
            return string.Format("=AtlasTable({0})", string.Join(",", formulaContents));
        }
        public static string BuildLookupFormula(Query query)
        {
            var formulaContents = new List<string>();
            formulaContents.Add(OldFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(OldFormulaBuilderPart.BuildCompany(query));
            formulaContents.Add(OldFormulaBuilderPart.BuildDataSource(query.PrimaryDataSource, query.DataSources));
            // The lookup part adds six arguments, which come before the snapshots.
            formulaContents.AddRange(OldFormulaBuilderPart.BuildLookupPart(query));
            formulaContents.AddRange(OldFormulaBuilderPart.BuildSnapshots(query));
            formulaContents.AddRange(OldFormulaBuilderPart.BuildFilters(query));
            return string.Format("=AtlasLookup({0})", string.Join(",", formulaContents));
        }
        public static string BuildCacheFormula(Query query)
        {
            var formulaContents = new List<string>();
            formulaContents.Add(OldFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(OldFormulaBuilderPart.BuildCompany(query));
            formulaContents.Add(OldFormulaBuilderPart.BuildDataSource(query.PrimaryDataSource, query.DataSources));
            // Cache and top-N formulas have no snapshot arguments, so the filters come straight
            // after the part.
            formulaContents.AddRange(OldFormulaBuilderPart.BuildCachePart(query));
            formulaContents.AddRange(OldFormulaBuilderPart.BuildFilters(query));
            return string.Format("=AtlasCache({0})", string.Join(",", formulaContents));
        }
        public static string BuildTopNFormula(Query query)
        {
            var formulaContents = new List<string>();
            formulaContents.Add(OldFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(OldFormulaBuilderPart.BuildCompany(query));
            formulaContents.Add(OldFormulaBuilderPart.BuildDataSource(query.PrimaryDataSource, query.DataSources));
            formulaContents.AddRange(OldFormulaBuilderPart.BuildTopNPart(query));
            formulaContents.AddRange(OldFormulaBuilderPart.BuildFilters(query));
            return string.Format("=AtlasTopN({0})", string.Join(",", formulaContents));
        }

        // 本来(3.4以降)はChart = Balanceなので、本メソッドはあまり使われない
        public static string BuildLabelFormula(Query query)
        {
            // Both attributes are read through the indexer, so the query is expected to hold them.
            var chartType = query.Attributes[AtlasQueryAttributeName.ChartType];
            var measure = query.Attributes[AtlasQueryAttributeName.Measure];
            var isSecurity = false;
            // A leading "=" marks the measure as an expression. It is stripped and written
            // unquoted, so "=B2" ends the formula with ",B2)" and "Amount" with ","Amount")".
            if (measure.StartsWith("="))
            {
                measure = measure.Substring(1);
                isSecurity = true;
            }
            // The quoted form is built first and overwritten when the measure was an expression,
            // so only one of the two is returned.
            var formula = string.Format(@"=Atlas{0}({1},""{2}"",""{3}"")", QueryType.Balance, OldFormulaBuilderPart.BuildDataConnection(query), chartType, measure);
            if (isSecurity)
            {
                formula = string.Format(@"=Atlas{0}({1},""{2}"",{3})", QueryType.Balance, OldFormulaBuilderPart.BuildDataConnection(query), chartType, measure);
            }
            return formula;
        }
    }
}
