/*
 * Builds an MDX SELECT statement for one cube from a server query's measure fields, dimension
 * fields and range filters, writing everything in order into one StringBuilder. Generate starts
 * the chain, and GenerateOnColumns then either closes the statement with FROM or hands off to
 * GenerateOnRows. GenerateOnRows adds the rows set, any sort wrappers, one nested subselect per
 * filter group, the cube FROM and the closing parentheses. Each range field is classified as a
 * measure or a dimension from entity metadata read out of ServerCache. Text filter values become
 * FILTER expressions through GetDimFilterString and GetMeasureFilterString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;

namespace CyriRen.Atlas6.ServerServiceLibrary.OLAP
{
    public static class MdxGenerator
    {
        /// <summary>
        /// Returns the whole statement; the text is built only by appending, so the call order of
        /// the helpers fixes the clause order.
        /// </summary>
        public static string Generate(
            string cubeName,
            IServerQuery query,
            IList<FieldOutputField> measureFieldList,
            IList<FieldOutputField> dimensionFieldList)
        {
            var mdx = new StringBuilder();
            GenerateSelect(cubeName, query, mdx, measureFieldList, dimensionFieldList);
            return mdx.ToString();
        }

        private static void GenerateSelect(
            string cubeName,
            IServerQuery query,
            StringBuilder sb,
            IList<FieldOutputField> measureFieldList,
            IList<FieldOutputField> dimensionFieldList)
        {
            sb.AppendWithSpaceOnRight("SELECT");
            GenerateOnColumns(cubeName, query, sb, measureFieldList, dimensionFieldList);
        }

        private static void GenerateOnColumns(
            string cubeName,
            IServerQuery query,
            StringBuilder sb,
            IList<FieldOutputField> measureFieldList,
            IList<FieldOutputField> dimensionFieldList)
        {
            // With dimensions present the measures form a plain set such as "{ [A],[B] }"; with
            // none they become "NON EMPTY({ [A],[B] })", because there is no rows axis to carry
            // NON EMPTY.
            if (measureFieldList.Any())
            {
                sb.AppendFormat(
                    "{0} {1} {2}",
                    dimensionFieldList.Any() ? "{" : "NON EMPTY({",
                    string.Join(",", measureFieldList.Select(field => field.Name)),
                    dimensionFieldList.Any() ? "}" : "})");
            }
            else
            {
               // Without measures the column axis is the empty set "{}".
               sb.Append("{}");
            }

            // The rows path also runs when there are no dimensions but some range field exists, so
            // that filters can still be emitted as subselects before FROM.
            if (dimensionFieldList.Any() || query.DataSourcesList.SelectMany(r => r.RangeFields).ToList().Count > 0)
            {
                // The comma is needed only when an ON ROWS clause will follow, which happens only
                // when dimensions exist.
                sb.AppendWithSpaceOnRightAndLeft(dimensionFieldList.Any() ? "ON COLUMNS, " : "ON COLUMNS ");
                GenerateOnRows(query, sb, measureFieldList, dimensionFieldList, cubeName);
            }
            else
            {
                sb.AppendWithSpaceOnRightAndLeft("ON COLUMNS");
                GenerateFrom(cubeName, sb);
            }
        }

        private static void GenerateOnRows(
            IServerQuery query,
            StringBuilder sb,
            IList<FieldOutputField> measuredFieldList,
            IList<FieldOutputField> dimensionFieldList,
            string cubeName)
        {
            if (dimensionFieldList.Any())
            {
                // NON EMPTY on rows is applied only when measures exist to judge emptiness
                // against.
                sb.Append(measuredFieldList.Any() ? "NON EMPTY{" : "{");
            }

            // Collects every output field with a sort order, across all data sources in list
            // order; these later become Order wrappers.
            var outputFieldsList = (from dsField in query.DataSourcesList
                from field in dsField.OutputFields.Values
                where field.SortOrder != SortOrder.None
                select field).ToList();

            // The dictionaries split range fields into measure and dimension filters, with
            // dimension values grouped so that each group becomes one subselect.
            var dimensionDictionary = new Dictionary<string, EntityField>();
            var measureDictionary = new Dictionary<string, EntityField>();
            var resultFieldDictionary = new Dictionary<string, List<Field>>();
            var measureResultFieldDictionary = new Dictionary<string, Field>();
            var dimensionFiltersList = new Dictionary<string, List<string>>();
            var measuredFiltersList = new Dictionary<string, List<string>>();

            foreach (var ds in query.DataSourcesList)
            {
                Entity entity;
                // Read under the lock Metadata rebuilds the cache in, so a refresh is not seen half done.
                lock (ServerCache.Instance)
                {
                    entity = ServerCache.Instance.GetEntity(ds.Name);
                }
                foreach (var rangeField in ds.RangeFields)
                {
                    // Dictionary.Add below throws ArgumentException if the same range-field key
                    // occurs twice, including across data sources.
                    var entityField = entity.Fields[rangeField.Value.Name];
                    if (entityField != null)
                    {
                        // A field without an "IsMeasureField" attribute is treated as a dimension.
                        if (entityField.isMeasureField())
                        {
                            measureDictionary.Add(rangeField.Key, entityField);
                            measureResultFieldDictionary.Add(rangeField.Key, rangeField.Value);
                        }
                        else
                        {
                            dimensionDictionary.Add(rangeField.Key, entityField);
                            // Fields that share a "ParentHierarchy" value are gathered under that
                            // key, so filters on several levels of one hierarchy share one
                            // subselect.
                            if (entityField.Attributes.ContainsKey("ParentHierarchy"))
                            {
                                var parentHierarchy = entityField.Attributes["ParentHierarchy"];
                                if (resultFieldDictionary.ContainsKey(parentHierarchy))
                                {
                                    resultFieldDictionary[parentHierarchy].Add(rangeField.Value);
                                }
                                else
                                {
                                    resultFieldDictionary.Add(parentHierarchy, new List<Field>() { rangeField.Value });
                                }
                            }
                            else
                            {
                                // Without a parent hierarchy the field is keyed by its Name
                                // attribute, and Add throws if that key is already present.
                                resultFieldDictionary.Add(entityField.Attributes["Name"], new List<Field>() { rangeField.Value });
                            }
                        }
                    }
                }
            }

            foreach (var resultKeyValuePair in resultFieldDictionary)
            {
                var mdxStatement = new List<string>();

                foreach (var filterValue in resultKeyValuePair.Value)
                {
                    // A pass-through value is kept whole; otherwise it is split on commas, e.g.
                    // "North, South" gives "North" and " South", with the space trimmed later.
                    var filterValueList = filterValue.IsPassThroughFilter 
                        ? new List<string> { filterValue.Value.ToString() } 
                        : filterValue.Value.ToString().Split(',').ToList();

                    foreach (var value in filterValueList)
                    {
                        // A lone "*" places no restriction and is dropped; if every value in a
                        // group is "*", the group adds no subselect.
                        if (string.Compare(value.Trim(), "*") != 0)
                        {
                            // The lookup uses the Field's own Key, so it expects that key to match
                            // the dictionary key the field was stored under; otherwise
                            // KeyNotFoundException is thrown.
                            var currentAttributeName = dimensionDictionary[filterValue.Key].Attributes["Name"];
                            var parentLevelUniqueName = dimensionDictionary[filterValue.Key].Attributes["ParentLevelUniqueName"];

                            var dimFilterString = sb.GetDimFilterString(
                                currentAttributeName,
                                parentLevelUniqueName,
                                value);

                            mdxStatement.Add(dimFilterString);
                        }
                    }   
                }

                if (mdxStatement.Any())
                {
                    dimensionFiltersList.Add(resultKeyValuePair.Key, mdxStatement);
                }
            }

            var onRowsFilter = new List<string>();
            // Each row dimension is wrapped in braces, e.g. [Geo] and [Time] give "{[Geo]}" and
            // "{[Time]}", joined later with "*" into a crossjoin.
            onRowsFilter = dimensionFieldList.Select(r => "{" + r.Name + "}").ToList();

            foreach (var filter in measureResultFieldDictionary)
            {
                var dimensionFolder = measureDictionary[filter.Key].Attributes["Name"];
                var measureFilterString = new List<string>();
                // Measure values are split on commas unless pass-through, just as dimension values
                // are.
                var measureValueList = filter.Value.IsPassThroughFilter
                    ? new List<string> { filter.Value.Value.ToString() }
                    : filter.Value.Value.ToString().Split(',').ToList();

                foreach (var measureValue in measureValueList)
                {
                    // With no dimension on rows, the measure's own set is filtered.
                    var measureString = sb.GetMeasureFilterString(
                                dimensionFolder,
                        onRowsFilter.Any() ? string.Join("*", onRowsFilter) : "{" + dimensionFolder + "}",
                        measureValue);

                    // Values that GetMeasureFilterString cannot parse return an empty string and
                    // are skipped here.
                    if (!string.IsNullOrEmpty(measureString))
                    {
                        measureFilterString.Add(measureString);
                    }
                }

                // Split always yields at least one item, so an entry is added even when every
                // value was skipped and measureFilterString is empty.
                if (measureValueList.Count > 0)
                {
                    measuredFiltersList.Add(filter.Key, measureFilterString);
                }
            }

            var rowString = string.Join("*", onRowsFilter);

            // Reversing puts the first sorted field in the outermost Order, e.g. fields A then B
            // give "Order( Order( rows,B,..),A,.. )".
            outputFieldsList.Reverse();
            foreach (var outputField in outputFieldsList)
            {
                // When a parent level is known, the sort key is that level's current member name;
                // otherwise it is the field's own name expression.
                var sortByParentLevel = outputField.Attributes.ContainsKey("ParentLevelUniqueName") 
                    ? outputField.Attributes["ParentLevelUniqueName"] + ".CurrentMember.NAME" 
                    : outputField.Name;

                rowString = string.Format(
                    "Order( {0},{1},{2} )",
                    rowString,
                    sortByParentLevel,
                    outputField.SortOrder == SortOrder.Ascending ? "BASC" : "BDESC");
            }

            sb.Append(rowString);
            if (dimensionFieldList.Any())
            {
                sb.AppendWithSpaceOnRight("} ON ROWS");
            }
            // Each filter entry opens one "FROM ( SELECT {...} ON COLUMNS " subselect, so the
            // final FROM [cube] ends up innermost.
            sb.AppendSelectFilter(dimensionFiltersList);
            sb.AppendSelectFilter(measuredFiltersList);
            GenerateFrom(cubeName, sb);

            // One ")" is written per opened subselect; the count equals the entries in both filter
            // dictionaries, e.g. one dimension and one measure filter give two.
            for (var i = 0; i < dimensionFiltersList.Count + measuredFiltersList.Count; i++)
            {
                sb.AppendWithSpaceOnRight(")");
            }
        }

        private static string GetMeasureFilterString(
            this StringBuilder sb,
            string fieldName,
            string crossDimensionString,
            string filterValue)
        {
            var mdxStatement = "";
            double value;
            var key = filterValue.Trim();
            // ">100" gives "FILTER(rows,[M].VALUE>100 )"; the number after the sign has to parse
            // as a double in the current culture.
            if (((filterValue.StartsWith(">")) || (filterValue.StartsWith("<"))) &&
                (double.TryParse(filterValue.Substring(1, filterValue.Length - 1), out value)))
            {

                mdxStatement = string.Format("FILTER({0},{1}.VALUE{2} )", crossDimensionString, fieldName, key);
            }
            else if (filterValue.Contains("..") && filterValue.IndexOf("..", StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                var indexOfSeperator = filterValue.IndexOf("..", StringComparison.CurrentCultureIgnoreCase);
                var key1 = filterValue.Substring(0, indexOfSeperator);
                var key2 = filterValue.Substring(indexOfSeperator + 2);
                if (double.TryParse(key1, out value) && double.TryParse(key2, out value))
                {
                    // "10..20" gives "FILTER( rows, ( [M].VALUE >= 10AND[M].VALUE <= 20 )) "; both
                    // ends have to parse as numbers or the result stays empty.
                    mdxStatement = string.Format("FILTER( {0}, ( {1}.VALUE >= {2}AND{1}.VALUE <= {3} )) ", crossDimensionString, fieldName, key1, key2);
                }
            }
            else if (double.TryParse(filterValue, out value))
            {
                // A bare number such as "5" becomes an equality test, "[M].VALUE=5".
                mdxStatement = string.Format("FILTER({0},{1}.VALUE={2} )", crossDimensionString, fieldName, key);
            }
            // An empty string tells the caller that the value matched none of the forms.
            return mdxStatement;
        }

        private static string GetDimFilterString(
            this StringBuilder sb,
            string fieldName,
            string previousLevelUniqueName,
            string filterValue)
        {
            // The pattern checks run in a fixed order, so "*a..b*" is read as a contains filter,
            // not a range.
            filterValue = filterValue.Trim();
            string mdxStatement;
            if (filterValue.StartsWith("*")
                && filterValue.EndsWith("*"))
            {
                // "*abc*" tests that the member name contains "abc" via INSTR; the value has to be
                // at least two characters long here, which callers ensure by dropping a lone "*".
                var key = filterValue.Substring(1, filterValue.Length - 2);
                mdxStatement = string.Format(
                    "FILTER( {0}, INSTR( {1}.CurrentMember.NAME ,'{2}' )>0 )",
                    fieldName,
                    previousLevelUniqueName,
                    EscapeMdxString(key));
            }
            else if (filterValue.StartsWith("*"))
            {
                // "*abc" compares the last 3 characters of the name with "abc".
                var key = filterValue.Substring(1, filterValue.Length - 1);
                mdxStatement = string.Format(
                    "FILTER( {0}, RIGHT( {1}.CurrentMember.NAME ,{2}) = '{3}' )",
                    fieldName,
                    previousLevelUniqueName,
                    key.Length,
                    EscapeMdxString(key));
            }
            else if (filterValue.EndsWith("*"))
            {
                // "abc*" compares the first 3 characters of the name with "abc".
                var key = filterValue.Substring(0, filterValue.Length - 1);
                mdxStatement = string.Format(
                    "FILTER( {0}, LEFT( {1}.CurrentMember.NAME ,{2}) = '{3}' )",
                    fieldName,
                    previousLevelUniqueName,
                    key.Length,
                    EscapeMdxString(key));
            }
            else if (filterValue.Contains(".."))
            {
                var indexOfSeperator = filterValue.IndexOf("..", StringComparison.CurrentCultureIgnoreCase);
                var key1 = filterValue.Substring(0, indexOfSeperator);
                var key2 = filterValue.Substring(indexOfSeperator + 2);
                // "a..m" keeps members whose names fall between the two ends under string
                // comparison, inclusive at both ends.
                mdxStatement = string.Format("Filter ({0},{1}.CurrentMember.name >= '{2}' and {3}.CurrentMember.Name <= '{4}' )", fieldName, previousLevelUniqueName, EscapeMdxString(key1), previousLevelUniqueName, EscapeMdxString(key2));
            }
            else if (filterValue.StartsWith("!"))
            {
                // "!x" keeps members whose name is not "x".
                var key = filterValue.Substring(1, filterValue.Length - 1);
                mdxStatement = string.Format(
                    "FILTER( {0}, {1}.CurrentMember.NAME <> '{2}')",
                    fieldName,
                    previousLevelUniqueName,
                    EscapeMdxString(key));
            }
            else if(string.IsNullOrEmpty(filterValue))
            {
                // An empty value, e.g. from two adjacent commas, matches members with an empty
                // name.
                mdxStatement = string.Format(
                    "FILTER( {0}, {1}.CurrentMember.NAME = '')",
                    fieldName,
                    previousLevelUniqueName);
            }
            else
            {
                mdxStatement = string.Format(
                    "FILTER( {0}, {1}.CurrentMember.NAME = '{2}')",
                    fieldName,
                    previousLevelUniqueName,
                    EscapeMdxString(filterValue));
            }
            return mdxStatement;
        }

        private static string EscapeMdxString(string value)
        {
            // Doubling single quotes keeps the value inside its quoted MDX literal, e.g. O'Neil
            // becomes O''Neil.
            return value.Replace("'", "''");
        }

        private static bool RangeFieldWithCommonParent(
            string parentHierarchy,
            Dictionary<string, Field> rangeField)
        {
            return (from r in rangeField
                where r.Value.Attributes.ContainsKey("ParentHierarchy") && r.Value.Attributes["ParentHierarchy"].Equals(parentHierarchy, StringComparison.CurrentCultureIgnoreCase)
                select r).Any();
        }

        private static void GenerateFrom(string cubeName, StringBuilder sb)
        {
            // Writes "FROM [cube]" with no trailing space; the closing parentheses from
            // GenerateOnRows follow straight after it.
            sb.AppendFormat(
                "{0}{1}{2}",
                "FROM [",
                cubeName,
                "]");
        }

        private static void AppendSelectFilter(
            this StringBuilder sb,
            Dictionary<string, List<string>> dimensionRangeDictionary)
        {
            foreach (var dimensionRange in dimensionRangeDictionary)
            {
                // The filters of one group are joined with commas into a single set, so a member
                // matching any one of them passes the subselect.
                sb.AppendFormat(
                    "{0}{1}{2}",
                    "FROM ( SELECT {",
                    string.Join(",", dimensionRange.Value),
                    " }  ON COLUMNS ");

            }
        }

        private static void AppendDimensionRange(
            this StringBuilder sb,
            Dictionary<string, List<string>> dimensionRangeDictionary)
        {
            foreach (var dimensionRange in dimensionRangeDictionary)
            {
                sb.AppendFormat("{0}{1}{2}", "FROM ( SELECT ( {", string.Join(",", dimensionRange.Value), "} ) ON COLUMNS ");
            }
        }

        private static void AppendWithSpaceOnRight(
            this StringBuilder sb, string s)
        {
            // Most clause writers add a trailing space so the next fragment needs no leading one.
            sb.AppendFormat("{0} ", s);
        }

        private static void AppendWithSpaceOnRightAndLeft(
            this StringBuilder sb, string s)
        {
            // Used for the ON COLUMNS keywords, which need space on both sides.
            sb.AppendFormat(" {0} ", s);
        }

        private static void AppendSpace(this StringBuilder sb)
        {
            sb.Append(" ");
        }

        private static bool isMeasureField(this EntityField entityField)
        {
            var result = false;
            if (entityField.Attributes.ContainsKey("IsMeasureField"))
            {
                // bool.Parse accepts "true" or "false" in any case and throws FormatException for
                // any other text.
                result = bool.Parse(entityField.Attributes["IsMeasureField"]);
            }
            return result;
        }
    }
}
