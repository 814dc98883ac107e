/*
 * Produces the individual argument strings that OldFormulaBuilder joins into a formula. Each
 * method reads one aspect of a Query (connection, company, data sources, filters, snapshots,
 * columns) and returns text that is either quoted as a literal or left bare when it stands for a
 * reference or expression. A value written with a leading "=" is usually stripped of it and
 * emitted unquoted. Lists inside one argument are separated by "|". Keys of fields and data
 * sources outside the primary data source are cut after their first '~'.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using System;
using System.Linq;
using System.Collections.Generic;

namespace AtlasFormulas
{
    public static class OldFormulaBuilderPart
    {
        /// <summary>
        /// '~' is also the character at which BuildFieldKey and BuildDataSourceKey cut keys, and
        /// the one that joins a related source's parent field to its key.
        /// </summary>
        private const char MULTIPLE_DATA_SOURCE_SEPERATOR = '~';

        public static string BuildDataConnection(Query query)
        {
            // With no connection the argument is an empty quoted literal, so the argument still
            // occupies its position.
            if (query.DataConnection == null)
            {
                return "\"\"";
            }

            var shortName = string.Empty;
            // A RefersTo attribute takes priority over the name. Every "=" in it is removed and
            // the rest is left unquoted, so "=Conn1" becomes Conn1.
            if (query.DataConnection.Attributes.TryGetValue("RefersTo", out shortName))
            {
                return shortName.Replace("=", string.Empty);
            }

            return string.Format("\"{0}\"", query.DataConnection.Name);
        }

        public static string BuildCompany(Query query)
        {
            // A Query_Wrapper attribute, when present, replaces the query's DataAreaId as the
            // company value.
            var company =
                query.Attributes.ContainsKey(AtlasQueryAttributeName.Query_Wrapper)
                    ? query.Attributes[AtlasQueryAttributeName.Query_Wrapper]
                    : query.DataAreaId;

            // Only the first character is dropped here, so "=B1" becomes the bare reference B1,
            // while "abc" becomes "abc" in quotes.
            if (company.StartsWith("="))
            {
                return company.Substring(1);
            }

            return string.Format("\"{0}\"", company);
        }

        public static string BuildDataSource(DataSource primaryDataSource, List<DataSource> dataSources)
        {
            var dataSource = string.Empty;
            // A cache source is referred to by its RefersTo text, written unquoted. The other data
            // sources are then not listed at all.
            if (primaryDataSource.DataSourceType == DataSourceType.Cache)
            {
                if (primaryDataSource.RefersTo == string.Empty)
                {
                    throw new Exception("Cache refers-to field is empty");
                }

                dataSource = string.Format("{0}", primaryDataSource.RefersTo);
                return dataSource;
            }

            var keyList = new List<string>();
            // Every entry, including the primary source, goes through BuildDataSourceKey. The
            // primary source is matched by key, not by position.
            foreach (var direction in dataSources)
            {
                var directionKey = BuildDataSourceKey(direction, primaryDataSource);
                keyList.Add(directionKey);
            }

            dataSource = string.Format("\"{0}\"", string.Join("|", keyList));
            return dataSource;
        }

        public static IEnumerable<string> BuildFilters(Query query)
        {
            var result = new List<string>();
            var filterFields = query.GetRangeFields();
            // With no range fields no filter argument is produced at all, not even an empty list.
            if (filterFields.Count > 0)
            {
                var filterValues = new List<string>();
                var filterKeys = new List<string>();
                // filterValues collects the keys for the single pipe-joined argument, and
                // filterKeys collects one value argument per field. Two fields therefore give
                // three arguments: "k1|k2", v1, v2.
                foreach (Field filter in filterFields)
                {
                    var publicKey = BuildFilterKey(filter, query);
                    filterValues.Add(publicKey);
                    filterKeys.Add(BuildRangeValue(filter));
                }
                result.Add(string.Format("\"{0}\"", string.Join("|", filterValues)));
                result.AddRange(filterKeys);
            }
            return result;
        }

        public static string BuildRangeValue(Field range)
        {
            var refersTo = string.Empty;
            string filterValue;
            // A non-empty RefersTo attribute takes priority over the field's own text. An empty
            // one falls back to range.ToString().
            if (range.Attributes.TryGetValue("RefersTo", out refersTo) && !string.IsNullOrEmpty(refersTo))
            {
                filterValue = refersTo;
            }
            else
            {
                filterValue = range.ToString();
            }

            string fv;
            // There are three cases. "=C5" becomes the bare expression C5. A value whose text
            // after "=" starts with "Document" is kept whole, "=" included, as a quoted literal.
            // Anything else, including an empty value, is quoted as is.
            if (filterValue.Length > 0 && filterValue.StartsWith("="))
            {
                if (filterValue.Substring(1).StartsWith("Document"))
                {
                    fv = string.Format("\"{0}\"", filterValue);
                }
                else
                {
                    fv = string.Format("{0}", filterValue.Substring(1, filterValue.Length - 1));
                }
            }
            else
            {
                fv = string.Format("\"{0}\"", filterValue);
            }

            return fv;
        }

        /// <summary>
        /// Formula$Snapshots[3-StringArray|Correspondance]: Parameters that passed to snapshot (drilldown part) during runtime.
        /// </summary>
        public static IEnumerable<string> BuildSnapshots(Query query)
        {
            var drilldownKeyList = new List<string>();
            // The default drilldown always takes the first position, so even a query without
            // snapshots yields one argument. A null entry becomes an empty quoted literal so that
            // later positions do not shift.
            drilldownKeyList.Add(string.Format("{0}", query.DefaultDrillDown == null ? "\"\"" : query.DefaultDrillDown.FormulaString));
            foreach (var dataview in query.Snapshots)
            {
                drilldownKeyList.Add(string.Format("{0}", dataview == null ? "\"\"" : dataview.FormulaString));
            }

            return drilldownKeyList;
        }

        public static string BuildFieldKey(FieldOutputField field, Query query)
        {
            // A primary field is named plainly. Any other field uses its key after the first '~',
            // so a key "X~Y.Z" gives "Y.Z", and a key without '~' is kept whole because IndexOf
            // returns -1.
            var isPrimaryDataSource = field.DataSourceKey.Equals(query.PrimaryDataSource.Key);
            return isPrimaryDataSource ? field.Name : field.Key.Substring(field.Key.IndexOf('~') + 1);
        }

        /// <summary>
        /// 31-DataSourceA.FieldName1~DataSourceB.FieldName2~DataSourceC.FieldName3
        /// </summary>
        public static string BuildDataSourceKey(DataSource dataSource, DataSource primaryDataSource)
        {
            // A primary source becomes "{type}.{name}". A related one becomes
            // "{ParentFieldName}~{key after first '~'}.{RelatedFieldName}", so ParentFieldName
            // "CustId", key "P~Orders" and RelatedFieldName "CustRef" give
            // "CustId~Orders.CustRef".
            var isPrimaryDataSource = dataSource.Key.Equals(primaryDataSource.Key);
            var directionKey = isPrimaryDataSource
                ? string.Format("{0}.{1}", dataSource.DataSourceType, dataSource.Name)
                : string.Format("{0}~{1}.{2}", dataSource.ParentFieldName, dataSource.Key.Substring(dataSource.Key.IndexOf('~') + 1), dataSource.RelatedFieldName);
            return directionKey;
        }

        /// <summary>
        /// 31-FieldName1|FieldName2|FieldName3
        /// </summary>
        public static string BuildFilterKey(Field rangeField, Query query)
        {
            // Unlike BuildFieldKey, a non-primary field keeps its whole key here, with no cut at
            // '~'.
            var isPrimaryDataSource = rangeField.DataSourceKey.Equals(query.PrimaryDataSource.Key);
            return isPrimaryDataSource ? rangeField.Name : rangeField.Key;
        }






        public static string BuildBalancePart(Query query)
        {
            // This is the first column, despite the variable's name. When it has a non-empty
            // Calculation, that text replaces the key field's name. Aggregation and the invert
            // flag always come from the primary source's key field.
            var lastColumn = query.Columns.FirstOrDefault();
            var primaryDataSourceKeyField = query.PrimaryDataSource.OutputFields[query.PrimaryDataSource.OutputFieldKey0];
            string fieldName;
            if (lastColumn != null && !string.IsNullOrEmpty(lastColumn.Calculation))
            {
                fieldName = lastColumn.Calculation;
            }
            else
            {
                fieldName = primaryDataSourceKeyField.Name;
            }

            // An aggregation of Count, the field name "Amount" and Invert true give
            // "Count|Amount|1".
            return string.Format("\"{0}|{1}|{2}\"", primaryDataSourceKeyField.Aggregation, fieldName, primaryDataSourceKeyField.Invert ? "1" : "0");
        }

        public static string BuildTablePart(Query query)
        {
            // First() throws when the query has no columns. Only carriage returns are removed, so
            // "a\r\nb" is written as "a\nb".
            return string.Format("\"{0}\"", query.Columns.First().Calculation.Replace("\r", string.Empty));
        }

        /// <summary>
        /// Returns six arguments in a fixed order: fields, aggregations, sort orders, MaxResults,
        /// PivotLevels and ClearDuplicates. Only field columns count, each through its first field.
        /// </summary>
        public static IEnumerable<string> BuildLookupPart(Query query)
        {
            var result = new List<string>();
            var columnFields = new List<string>();
            var sortOrder = new List<string>();
            var aggregations = new List<string>();
            foreach (var column in query.Columns)
            {
                // Columns other than field columns add nothing to any of the three lists, and only
                // their first field is looked at.
                if (!column.ColumnType.Equals(ColumnType.AXField))
                {
                    continue;
                }

                var field = column.Fields[0];
                columnFields.Add(string.Format("{0}", BuildFieldKey(field, query)));
                // Here the sort order comes from the field, while BuildTopNPart reads it from the
                // column. Each entry is written as "{SortOrder}({key})".
                if (!field.SortOrder.Equals(SortOrder.None))
                {
                    sortOrder.Add(string.Format("{0}({1})", field.SortOrder, BuildFieldKey(field, query)));
                }

                // Count aggregations are left out of the list, so a field whose aggregation is
                // Count is still listed as a field but adds no "{Aggregation}({key})" entry.
                if (!field.Aggregation.Equals(Aggregation.Count))
                {
                    aggregations.Add(string.Format("{0}({1})", field.Aggregation, BuildFieldKey(field, query)));
                }
            }

            result.Add(string.Format("\"{0}\"", string.Join("|", columnFields)));
            result.Add(string.Format("\"{0}\"", string.Join("|", aggregations)));
            result.Add(string.Format("\"{0}\"", string.Join("|", sortOrder)));
            // MaxResults and PivotLevels must be present in Attributes, because the indexer is used.
            // ClearDuplicates is optional and falls back to "".
            result.Add(string.Format("\"{0}\"", query.Attributes[AtlasQueryAttributeName.MaxResults]));
            result.Add(string.Format("\"{0}\"", query.Attributes[AtlasQueryAttributeName.PivotLevels]));

            result.Add(string.Format("\"{0}\"",
                                     query.Attributes.ContainsKey(AtlasQueryAttributeName.ClearDuplicates)
                                         ? query.Attributes[AtlasQueryAttributeName.ClearDuplicates]
                                         : string.Empty));

            return result;
        }

        /// <summary>
        /// Returns two arguments. Keys come from field columns only, while aggregations come from
        /// every output field of every data source, whether or not it is a column.
        /// </summary>
        public static IEnumerable<string> BuildCachePart(Query query)
        {
            var columnKeys = new List<string>();
            var aggregations = new List<string>();
            foreach (var column in query.Columns)
            {
                // Only field columns feed the key list, each through its first field.
                if (column.ColumnType != ColumnType.AXField)
                {
                    continue;
                }

                var field = column.Fields[0];
                var fieldKey = BuildFieldKey(field, query);
                columnKeys.Add(fieldKey);
            }

            // Aggregations are taken from every output field of every data source, regardless of
            // the columns. Count fields are skipped, so the list can be empty.
            foreach (var dataSource in query.DataSources)
            {
                foreach (var field in dataSource.OutputFields.Values)
                {
                    var fieldKey = BuildFieldKey(field, query);
                    if (field.Aggregation != Aggregation.Count)
                    {
                        aggregations.Add(string.Format("{0}({1})", field.Aggregation, fieldKey));
                    }
                }
            }

            return new List<string>
                {
                    string.Format("\"{0}\"", string.Join("|", columnKeys)),
                    string.Format("\"{0}\"", string.Join("|", aggregations))
                };
        }

        public static IEnumerable<string> BuildTopNPart(Query query)
        {
            var columnKeys = new List<string>();
            var aggregations = new List<string>();
            var sortOrderList = new List<string>();
            // Aggregations are gathered the same way as in BuildCachePart, across every output
            // field of every data source, leaving out Count.
            foreach (var dataSource in query.DataSources)
            {
                foreach (var field in dataSource.OutputFields.Values)
                {
                    var fieldKey = BuildFieldKey(field, query);
                    if (field.Aggregation != Aggregation.Count)
                    {
                        aggregations.Add(string.Format("{0}({1})", field.Aggregation, fieldKey));
                    }
                }
            }

            foreach (var column in query.Columns)
            {
                if (column.ColumnType != ColumnType.AXField)
                {
                    continue;
                }

                var field = column.Fields[0];
                var fieldKey = BuildFieldKey(field, query);
                columnKeys.Add(fieldKey);
                // Unlike in BuildLookupPart, the sort order comes from the column rather than its
                // first field. Columns with no sort add a key but no sort entry.
                if (column.SortOrder != SortOrder.None)
                {
                    var sortOrderString = column.SortOrder.ToString();
                    sortOrderList.Add(string.Format("{0}({1})", sortOrderString, fieldKey));
                }
            }

            // The output order is column keys, aggregations, then sort orders, even though the
            // aggregations are gathered first.
            return new List<string>
                {
                    string.Format("\"{0}\"", string.Join("|", columnKeys)),
                    string.Format("\"{0}\"", string.Join("|", aggregations)),
                    string.Format("\"{0}\"", string.Join("|", sortOrderList)),
                };
        }
    }
}
