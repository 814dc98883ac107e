/*
 * Turns a Query into Atlas formula text. Each method collects argument strings from
 * NewFormulaBuilderPart into a list and joins them with commas inside a named function call. Every
 * builder except the label one starts with the data connection, company and data source arguments,
 * then a kind-specific part. Balance, table and lookup then add snapshot arguments, and those five
 * builders end with filter arguments. A fresh basketSources dictionary is made per call; the same
 * instance goes first to BuildDataSource, then to the part builders that take it and to
 * BuildFilters. Anything BuildDataSource leaves in it is therefore what those later calls see, so
 * that order must stay.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AtlasFormulas
{
    /// <summary>
    /// フォーミュラライブラリ
    /// </summary>
    public static class NewFormulaBuilder
    {
        public static string BuildBalanceFormula(Query query, string suffix = "")
        {
            var formulaContents = new List<string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(NewFormulaBuilderPart.BuildCompany(query));
            // Created per call, so nothing carries over between formulas. BuildBalancePart does
            // not take it, but BuildFilters does.
            var basketSources = new Dictionary<string, string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataSource(query, basketSources));
            formulaContents.Add(NewFormulaBuilderPart.BuildBalancePart(query));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildSnapshots(query));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildFilters(query, basketSources));

            // Parts are joined with bare commas, so each one must already be a complete formula
            // argument, such as a quoted string or a reference. With an empty suffix this reads
            // "=AtlasBalance(connection,company,source,part,snapshots...,filters...)".
            return string.Format("=AtlasBalance{0}({1})", suffix, string.Join(",", formulaContents));
        }
        public static string BuildTableFormula(Query query)
        {
            var formulaContents = new List<string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(NewFormulaBuilderPart.BuildCompany(query));
            var basketSources = new Dictionary<string, string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataSource(query, basketSources));
            formulaContents.Add(NewFormulaBuilderPart.BuildTablePart(query));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildSnapshots(query));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildFilters(query, basketSources));
            return string.Format("=AtlasTable({0})", string.Join(",", formulaContents));
        }
        public static string BuildLookupFormula(Query query)
        {
            var formulaContents = new List<string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(NewFormulaBuilderPart.BuildCompany(query));
            var basketSources = new Dictionary<string, string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataSource(query, basketSources));
            // Lookup, cache and top-N parts return several arguments, hence AddRange. Balance and
            // table parts return a single string.
            formulaContents.AddRange(NewFormulaBuilderPart.BuildLookupPart(query, basketSources));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildSnapshots(query));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildFilters(query, basketSources));
            return string.Format("=AtlasLookup({0})", string.Join(",", formulaContents));
        }
        /// <summary>
        /// Unlike balance, table and lookup, the cache and top-N formulas carry no snapshot
        /// arguments, so the filters follow the kind-specific part directly.
        /// </summary>
        public static string BuildCacheFormula(Query query)
        {
            var formulaContents = new List<string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(NewFormulaBuilderPart.BuildCompany(query));
            var basketSources = new Dictionary<string, string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataSource(query, basketSources));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildCachePart(query, basketSources));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildFilters(query, basketSources));
            return string.Format("=AtlasCache({0})", string.Join(",", formulaContents));
        }
        public static string BuildTopNFormula(Query query)
        {
            var formulaContents = new List<string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataConnection(query));
            formulaContents.Add(NewFormulaBuilderPart.BuildCompany(query));
            var basketSources = new Dictionary<string, string>();
            formulaContents.Add(NewFormulaBuilderPart.BuildDataSource(query, basketSources));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildTopNPart(query, basketSources));
            formulaContents.AddRange(NewFormulaBuilderPart.BuildFilters(query, basketSources));
            return string.Format("=AtlasTopN({0})", string.Join(",", formulaContents));
        }

        // 本来(3.4以降)はChart = Balanceなので、本メソッドはあまり使われない
        public static string BuildLabelFormula(Query query)
        {
            // Both attributes are read through the indexer, so the query is expected to hold them.
            var chartType = query.Attributes[AtlasQueryAttributeName.ChartType];
            var measure = query.Attributes[AtlasQueryAttributeName.Measure];
            var isSecurity = false;
            // A leading "=" marks the measure as an expression: it is stripped and later written
            // without quotes. Measure "=B2" ends the formula with ",B2)", while "Amount" ends it
            // with ","Amount")".
            if (measure.StartsWith("="))
            {
                measure = measure.Substring(1);
                isSecurity = true;
            }
            // The quoted form is always built first and is replaced below when the measure was an
            // expression. The chart type stays quoted in both forms.
            var formula = string.Format(@"=Atlas{0}({1},""{2}"",""{3}"")", QueryType.Balance, NewFormulaBuilderPart.BuildDataConnection(query), chartType, measure);
            if (isSecurity)
            {
                formula = string.Format(@"=Atlas{0}({1},""{2}"",{3})", QueryType.Balance, NewFormulaBuilderPart.BuildDataConnection(query), chartType, measure);
            }
            return formula;
        }

    }
}
