/*
 * Static helpers that turn a Query into the quoted argument strings of a spreadsheet formula: data
 * connection, company, the data source chain, snapshots, filters, and the parts for the balance,
 * table, lookup, cache and top-N formula kinds. A caller-owned dictionary from data source key to
 * alias is shared across the calls. BuildDataSource fills it while it walks the data sources, and
 * every later builder that qualifies a non-primary field reads it through GetDataSourceAlias. So
 * the map must already hold those keys, usually from BuildDataSource on the same query. Values
 * that begin with "=" are treated as expressions and emitted bare; other values are wrapped in
 * double quotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace AtlasFormulas {
    public static class NewFormulaBuilderPart {
        public static string GetDataSourceAlias(Dictionary<string, string> dsKeyToAliasMap, string dsKey) {
            string alias;

            // A missing key means the data sources were not aliased before this lookup. The
            // message lists the map's count and every key/alias pair to show what was registered.
            if(!dsKeyToAliasMap.TryGetValue(dsKey, out alias)) {
                throw new Exception(string.Format("Alias does not exist for '{0}'. Available: {1}\r\n{2}", dsKey, dsKeyToAliasMap.Count, string.Join("\r\n", dsKeyToAliasMap.Select(e => string.Format("'{0}': '{1}'", e.Key, e.Value)))));
            }
            return dsKeyToAliasMap[dsKey];
        }

        public static string GetNewAlias(Dictionary<string, string> dsKeyToAliasMap) {
            // Picking the alias is left to QueryBuilderPart, which is given the whole current map.
            return QueryBuilderPart.GetNewDataSourceAlias(dsKeyToAliasMap);
        }

        public static string BuildDataConnection(Query query) {
            // With no connection, the argument is an empty quoted literal.
            if(query.DataConnection == null) {
                return "\"\"";
            }

            string refersTo;
            // A RefersTo attribute is emitted as an unquoted expression with every "=" removed,
            // not just the leading one. For example, "=Sheet1!A1" becomes Sheet1!A1.
            if(query.DataConnection.Attributes.TryGetValue("RefersTo", out refersTo)) {
                return refersTo.Replace("=", string.Empty);
            }
            return string.Format("\"{0}\"", query.DataConnection.Name);
        }

        public static string BuildCompany(Query query) {
            // The Query_Wrapper attribute, when present, replaces DataAreaId as the company value.
            string company = query.Attributes.ContainsKey(AtlasQueryAttributeName.Query_Wrapper) ? query.Attributes[AtlasQueryAttributeName.Query_Wrapper] : query.DataAreaId;
            // A leading "=" marks an expression, so "=B2" yields B2. A plain company such as usmf
            // yields "usmf" with quotes.
            if(company.StartsWith("=")) {
                return company.Substring(1);
            }
            return string.Format("\"{0}\"", company);
        }

        public static string BuildDataSource(Query query, Dictionary<string, string> dsKeyToAliasMap) {
            List<DataSource> dataSources = query.DataSources;
            DataSource primaryDataSource = query.PrimaryDataSource;
            return BuildDataSource(primaryDataSource, dataSources, dsKeyToAliasMap);
        }

        public static string BuildDataSource(DataSource primaryDataSource, List<DataSource> dataSources, Dictionary<string, string> dsKeyToAliasMap) {
            if (primaryDataSource == null) {
                throw new Exception("Query has no primary data source.");
            }
            if(dataSources == null) {
                throw new Exception("Query has no data sources.");
            }
            if(dsKeyToAliasMap == null) {
                throw new Exception("Data source alias map not initialised.");
            }

            string dataSource;

            // For a cache source, the RefersTo text itself is the argument, left unquoted. That
            // same text is also registered as a key in the alias map.
            if(primaryDataSource.DataSourceType == DataSourceType.Cache) {
                if(primaryDataSource.RefersTo == string.Empty) {
                    throw new Exception("Cache refers-to field is empty");
                }
                dataSource = primaryDataSource.RefersTo;
                dsKeyToAliasMap[dataSource] = GetNewAlias(dsKeyToAliasMap);
            } else {
                List<string> dataSourceFormulaStrings = new List<string>();
                // Each source gets its alias only after its own part is built. A child whose
                // non-primary parent comes later in the list therefore throws in
                // GetDataSourceAlias, unless the map already held that parent's key.
                foreach (DataSource dataSourceInstance in dataSources) {
                    bool isPrimaryDataSourceCheck = dataSourceInstance.Key.Equals(primaryDataSource.Key);

                    string dataSourcePartFormulaType;
                    // Only tables and views can appear in the chain; any other type throws
                    // ArgumentOutOfRangeException.
                    switch(dataSourceInstance.DataSourceType) {
                        case DataSourceType.Table:
                            dataSourcePartFormulaType = "T";
                            break;
                        case DataSourceType.View:
                            dataSourcePartFormulaType = "V";
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // For example, a table named CustTable gives T.CustTable.
                    string dataSourcePartFormula = string.Format("{0}.{1}", dataSourcePartFormulaType, dataSourceInstance.Name);
                    if(!isPrimaryDataSourceCheck) {
                        string parentFieldDataSourceKey = dataSourceInstance.ParentFieldDataSourceKey;
                        string parentFieldName = dataSourceInstance.ParentFieldName;
                        // A non-primary source with no parent key is emitted bare, with no join
                        // prefix.
                        if(!string.IsNullOrEmpty(parentFieldDataSourceKey)) {
                            // Parent fields on the primary source stay unqualified; parent fields
                            // on any other source are prefixed with that source's alias.
                            if (!primaryDataSource.Key.Equals(parentFieldDataSourceKey)) {
                                string parentAlias = GetDataSourceAlias(dsKeyToAliasMap, parentFieldDataSourceKey);
                                parentFieldName = string.Format("{0}.{1}", parentAlias, parentFieldName);
                            }

                            if (dataSourceInstance.IsRelationJoin) {
                                dataSourcePartFormula = string.Format("{0}@{1}", parentFieldName, dataSourcePartFormula);

                            } else {
                                dataSourcePartFormula = string.Format(
                                    "{0}~{1}@{2}",
                                    parentFieldName,
                                    dataSourceInstance.RelatedFieldName,
                                    dataSourcePartFormula);
                            }
                        }
                    }

                    dataSourceFormulaStrings.Add(dataSourcePartFormula);
                    // The primary source is given an alias here as well, even though its fields
                    // are later written without one.
                    dsKeyToAliasMap[dataSourceInstance.Key] = GetNewAlias(dsKeyToAliasMap);
                }
                dataSource = string.Format("\"{0}\"", string.Join("|", dataSourceFormulaStrings));
            }

            return dataSource;
        }

        /// <summary>
        /// The first entry always holds the default drill-down, or "" when there is none. After it
        /// comes one entry per snapshot in order, with "" for a null snapshot. FormulaString values
        /// are inserted as they are, without added quotes.
        /// </summary>
        public static IEnumerable<string> BuildSnapshots(Query query) {
            var snapshotParameters = new List<string>();
            // Push the default
            snapshotParameters.Add(string.Format("{0}", query.DefaultDrillDown != null ? query.DefaultDrillDown.FormulaString : "\"\""));

            foreach (Dataview dataview in query.Snapshots) {
                snapshotParameters.Add(string.Format("{0}", dataview == null ? "\"\"" : dataview.FormulaString));
            }

            return snapshotParameters;
        }

        /// <summary>
        /// Wrappers are applied from the inside out: alias prefix, then sort, then aggregation
        /// outermost. A field Amount on a source aliased b, sorted descending with an aggregation
        /// named Sum, gives Sum(desc(b.Amount)).
        /// </summary>
        public static string BuildFullFieldKey(Query query, FieldOutputField field, Dictionary<string, string> dsKeyToAliasMap, SortOrder sortOrder) {
            bool isPrimaryDataSourceCheck = field.DataSourceKey.Equals(query.PrimaryDataSource.Key);
            string fullFieldKey = field.Name;

            if (!isPrimaryDataSourceCheck) {
                fullFieldKey = string.Format("{0}.{1}", GetDataSourceAlias(dsKeyToAliasMap, field.DataSourceKey), fullFieldKey);
            }
            if (!sortOrder.Equals(SortOrder.None)) {
                string sortOrderAtlasValue;
                switch(sortOrder) {
                    case SortOrder.Ascending:
                        sortOrderAtlasValue = "asc";
                        break;
                    case SortOrder.Descending:
                        sortOrderAtlasValue = "desc";
                        break;
                    default:
                        // Sort orders other than Ascending and Descending fall back to their enum
                        // name.
                        sortOrderAtlasValue = sortOrder.ToString();
                        break;
                }

                fullFieldKey = string.Format("{0}({1})", sortOrderAtlasValue, fullFieldKey);
            }

            if (!field.Aggregation.Equals(Aggregation.None)) {
                // The aggregation's enum name is used directly as the function name.
                fullFieldKey = string.Format("{0}({1})", field.Aggregation, fullFieldKey);
            }

            return fullFieldKey;
        }

        /// <summary>
        /// The result is a quoted "|"-joined list of field keys, followed by one value argument per
        /// field in the same order. With no range fields, the sequence is empty.
        /// </summary>
        public static IEnumerable<string> BuildFilters(Query query, Dictionary<string, string> dsKeyToAliasMap) {
            var filterParameters = new List<string>();

            var rangeFields = query.GetRangeFields();
            if(rangeFields.Count > 0) {
                var idsForFields = new List<string>();
                var filterValuesForFields = new List<string>();
                foreach (FieldString range in rangeFields) {
                    bool isPrimaryDataSourceCheck = range.DataSourceKey.Equals(query.PrimaryDataSource.Key);
                    string fullFieldFilterKey = range.Name;
                    if (!isPrimaryDataSourceCheck) {
                        fullFieldFilterKey = string.Format("{0}.{1}", GetDataSourceAlias(dsKeyToAliasMap, range.DataSourceKey), fullFieldFilterKey);
                    }
                    string filterValue = BuildRangeValue(range);

                    idsForFields.Add(fullFieldFilterKey);
                    filterValuesForFields.Add(filterValue);
                }
                string filter = string.Format("\"{0}\"", string.Join("|", idsForFields));
                filterParameters.Add(filter);
                filterParameters.AddRange(filterValuesForFields);
            }

            return filterParameters;
        }

        public static string BuildRangeValue(Field range) {
            string refersTo;
            string filterValue;
            // A non-empty RefersTo attribute takes precedence over the range's own ToString text.
            if(range.Attributes.TryGetValue("RefersTo", out refersTo) && !string.IsNullOrEmpty(refersTo)) {
                filterValue = refersTo;
            } else {
                filterValue = range.ToString();
            }

            string preFormattedValue;
            // "=A1" yields A1 as a bare expression. A value starting "=Document" keeps its "=" and
            // is quoted as text. Anything else, such as 10..20, is quoted.
            if(filterValue.Length > 0 && filterValue.StartsWith("=")) {
                if(filterValue.Substring(1).StartsWith("Document")) {
                    preFormattedValue = string.Format("\"{0}\"", filterValue);
                } else {
                    preFormattedValue = string.Format("{0}", filterValue.Substring(1, filterValue.Length - 1));
                }
            } else {
                preFormattedValue = string.Format("\"{0}\"", filterValue);
            }

            return preFormattedValue;
        }

        public static string BuildBalancePart(Query query) {
            string colExpression;
            // Only the first column and the first output field of the primary source (in the
            // dictionary's enumeration order) are used.
            Column column = query.Columns.FirstOrDefault();
            FieldOutputField field = query.PrimaryDataSource.OutputFields.Values.FirstOrDefault();
            if(field == null) {
                throw new Exception("Balance formula requires at least one output field in the primary data source");
            }
            // A non-empty column Calculation replaces the field name as the expression.
            if((column != null) && !string.IsNullOrEmpty(column.Calculation)) {
                colExpression = column.Calculation;
            } else {
                colExpression = field.Name;
            }

            // The output is one quoted string of aggregation name, expression and invert flag,
            // such as "Sum|Amount|1" when Invert is set.
            return string.Format("\"{0}|{1}|{2}\"", field.Aggregation, colExpression, field.Invert ? "1" : "0");
        }

        public static string BuildTablePart (Query query) {
            Column column = query.Columns.FirstOrDefault();
            if(column == null) {
                // A query with no columns is rejected here, before Calculation is read.
                throw new NullReferenceException("Table formula requires at least one column in the query.");
            }

            // Carriage returns are stripped from the calculation, so a CRLF line break becomes a
            // bare line feed.
            return string.Format("\"{0}\"", column.Calculation.Replace("\r", string.Empty));
        }

        /// <summary>
        /// The output has six arguments in a fixed order: key list, two empty placeholders, return
        /// value, return field, and lookup type (or "" when absent). The two required attributes
        /// are checked only after the key list has been built.
        /// </summary>
        public static IEnumerable<string> BuildLookupPart(Query query, Dictionary<string, string> dsKeyToAliasMap) {
            var lookupParameters = new List<string>();
            var keyIdList = new List<string>();
            foreach (Column col in query.Columns) {
                // Only field columns add keys, and only each column's first field is used; a field
                // column with no fields throws.
                if(col.ColumnType.Equals(ColumnType.AXField)) {
                    // Only field columns add keys, and only each column's first field is used;
                    // a field column with no fields throws.
                    FieldOutputField field = col.Fields[0];
                    // Lookup keys keep each field's own sort order, so they can carry asc(...) or
                    // desc(...) wrappers.
                    keyIdList.Add(string.Format("{0}", BuildFullFieldKey(query, field, dsKeyToAliasMap, field.SortOrder)));
                }
            }
            lookupParameters.Add(string.Format("\"{0}\"", string.Join("|", keyIdList)));

            lookupParameters.Add("\"\"");
            lookupParameters.Add("\"\"");

            if(!query.Attributes.ContainsKey(AtlasQueryAttributeName.LookupReturnValue)) {
                throw new Exception("Lookup formula requires a return value to be specified.");
            }
            lookupParameters.Add(string.Format("\"{0}\"", query.Attributes[AtlasQueryAttributeName.LookupReturnValue]));

            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.ReturnField)) {
                throw new Exception("Lookup formula requires a return field to be specified.");
            }
            lookupParameters.Add(string.Format("\"{0}\"", query.Attributes[AtlasQueryAttributeName.ReturnField]));

            if(query.Attributes.ContainsKey(AtlasQueryAttributeName.LookupType)) {
                lookupParameters.Add(string.Format("\"{0}\"", query.Attributes[AtlasQueryAttributeName.LookupType]));
            } else {
                lookupParameters.Add(string.Format("\"\""));
            }

            return lookupParameters;
        }

        public static IEnumerable<string> BuildCachePart(Query query, Dictionary<string, string> dsKeyToAliasMap) {
            var keyIdList = new List<string>();
            foreach (Column col in query.Columns) {
                // As in the lookup part, only AXField columns count and only their first field is
                // read.
                if(col.ColumnType == ColumnType.AXField) {
                    FieldOutputField field = col.Fields[0];
                    // Cache keys are built with SortOrder.None, so they never carry a sort
                    // wrapper, though an aggregation still wraps them.
                    keyIdList.Add(BuildFullFieldKey(query, field, dsKeyToAliasMap, SortOrder.None));
                }
            }

            // Not yet supported over the wire, add blanks
            return new List<string> { string.Format("\"{0}\"", string.Join("|", keyIdList)), "\"\"" };
        }

        /// <summary>
        /// Top-N keys keep each field's sort order, which may wrap them in asc(...) or desc(...).
        /// The key list is followed by two empty quoted arguments.
        /// </summary>
        public static IEnumerable<string> BuildTopNPart(Query query, Dictionary<string, string> dsKeyToAliasMap) {
            var topNParameters = new List<string>();
            var topNIdList = new List<string>();
            foreach (Column col in query.Columns) {
                if(col.ColumnType == ColumnType.AXField) {
                    // A field column with no fields throws here, as in the lookup and cache parts.
                    FieldOutputField field = col.Fields[0];
                    string fieldRepresentation = BuildFullFieldKey(query, field, dsKeyToAliasMap, field.SortOrder);
                    topNIdList.Add(fieldRepresentation);
                }
            }

            topNParameters.Add(string.Format("\"{0}\"", string.Join("|", topNIdList)));
            topNParameters.Add("\"\"");
            topNParameters.Add("\"\"");

            return topNParameters;
        }
    }
}
