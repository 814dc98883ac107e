/*
 * Turns formula strings from worksheet cells into a Query object. Regexes parse data source,
 * field, filter, balance and table formulas, and the builders fill the query's data sources,
 * output fields, range fields, columns and attributes. The caller owns an alias map that hands out
 * T1, T2, … in the order data sources are added, and later field references can name a data source
 * by one of these aliases. Static delegates resolve worksheet parameters and create output fields.
 * BuildDataConnection must run first, because later steps read query.DataConnection.Name.
 * BuildDataSources must run before any column, filter or lookup builder, since those resolve field
 * references against the query's data sources and the alias map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas6.Atlas5Upgrade.Atlas5
{
    public static class QueryBuilderPart
    {

        #region Constants

        /// <summary>
        /// Prefix for generated data source aliases, so "T1" names the first data source added. It
        /// must stay equal to DataSourceAdlasChar, or generated aliases will not match the alias
        /// patterns below.
        /// </summary>
        public const char DsAliasPrefix = 'T';
        const char FormulaSeparator = '|';

        // Data source first (new) format
        public const string RegexDsParserDsKey = "DsKey";
        public const string RegexDsParserChildField = "ChildField";
        public const string RegexDsParserParentField = "ParentField";
        public const string RegexDsParserRelation = "Relation";
        public const string RegexDsParserAlias = "Alias";
        public const string RegexDsParserDsType = "DsType";
        public const string RegexDsParserDsParentDsKey = "ParentTableKey";
        public const string RegexDsParserDsName = "DsName";
        public const string RegexDsParserDsParentJoin = "ParentJoin"; // Used for determining if there is a join to a parent data source
        // Reference naming, used to match field and data source part of formulas
        public const string RegexFieldParserAlias = "Alias";
        public const string RegexFieldParserAggregation = "Aggregation";
        public const string RegexFieldParserSort = "Sort";
        public const string RegexFieldParserFieldName = "FieldName";
        // Balance
        public const string RegexBalanceParserInvert = "Invert";
        public const string RegexBalanceParserFormula = "Formula";
        // Table
        public const string RegexTableParserFieldName = "Field";
        public const string RegexTableParserTable = "Table";

        // Data source types (also used in RegexDsParserAlias pattern)
        public const string DsTypeTable = "T";
        public const string DsTypeView = "V";
        public const string DsTypeCache = "C";
        /// <summary>
        /// Concatenates to "TVC", which the alias regex uses inside a character class to accept
        /// exactly one type letter.
        /// </summary>
        public const string RegexDsTypePattern = DsTypeTable + DsTypeView + DsTypeCache;

        #endregion

        #region Regex

        static readonly Regex _regexDsParserAlias = new Regex($@"^(?<{RegexDsParserDsParentJoin}>(?:(?<{RegexDsParserAlias}>{DsAliasPrefix}\d+)\.)?(?:(?<{RegexDsParserRelation}>[^~@]+)|(?:(?<{RegexDsParserParentField}>[^~]+)~(?<{RegexDsParserChildField}>[^@]+)))@)?(?<{RegexDsParserDsType}>[{RegexDsTypePattern}])\.(?<{RegexDsParserDsName}>.*)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

        /// <summary>
        /// Parses the older data source format through four alternatives, tried in order:
        /// "parent~key.x~type.name.child", "parent~type.name.child", "type.name" and a bare "name".
        /// Example "Id~Table.Orders.OrderId" has only one '~', so it skips the first alternative
        /// and yields ParentField Id, DsType Table, DsName Orders, ChildField OrderId. Groups that
        /// share a name across alternatives report Success only for the alternative that matched.
        /// </summary>
        static readonly Regex _regexDsParserOld = new Regex($@"^(?<{RegexDsParserParentField}>[^~]*)~(?<{RegexDsParserDsParentDsKey}>.*)\.(?:.*)~(?<{RegexDsParserDsType}>.*)\.(?<{RegexDsParserDsName}>.*)\.(?<{RegexDsParserChildField}>.*)$|^(?<{RegexDsParserParentField}>[^~]*)~(?<{RegexDsParserDsType}>.*)\.(?<{RegexDsParserDsName}>.*)\.(?<{RegexDsParserChildField}>.*)$|^(?<{RegexDsParserDsType}>[^.]*)\.(?<{RegexDsParserDsName}>[^.]*)$|^(?<{RegexDsParserDsName}>[^.]*)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

        /// <summary>
        /// Expects exactly three '|' separated parts: aggregation name, formula, and a final 0 or 1
        /// invert flag. Example "SUM|a + b|1" gives Aggregation SUM, Formula "a + b", Invert 1. The
        /// formula itself cannot contain '|'.
        /// </summary>
        static readonly Regex _regexBalanceFormulaParser = new Regex($@"(?<{RegexFieldParserAggregation}>^[^|]+)\|(?<{RegexBalanceParserFormula}>[^|]+)\|(?<{RegexBalanceParserInvert}>[01])$",
            RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);
        /// <summary>
        /// Splits a balance formula into operands on any of + - / *. Parentheses are not
        /// separators.
        /// </summary>
        static readonly Regex _regexBalanceOpSplitter = new Regex(@"[+\-/*]",
            RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

        static readonly string _tableFieldPattern = $@"[%@](?:(?<{RegexTableParserTable}>\b[\w\d]+?\b)\.)?(?<{RegexTableParserFieldName}>\b[^()]+?\b(?:\[\d+\])?)";
        /// <summary>
        /// The first alternative catches references wrapped in asc(...) or desc(...) and records
        /// the direction in Sort. Bare references fall to the second alternative, where Sort does
        /// not succeed.
        /// </summary>
        static readonly Regex _regexTableFormulaParser = new Regex($@"(?<{RegexFieldParserSort}>asc|desc)\({_tableFieldPattern}\)|{_tableFieldPattern}",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

        /// <summary>
        /// Peels nested sum/count and asc/desc/ascending/descending wrappers off a field. OP and
        /// CL-OP are balancing groups: each "(" pushes OP and each ")" pops it. The final
        /// conditional fails the match if any "(" is still open. Example "desc(sum(T2.Amount))"
        /// gives Sort desc, Aggregation sum, FieldName "T2.Amount". A stray ")" with nothing to pop
        /// also fails.
        /// </summary>
        static readonly Regex _regexFieldFullParser = new Regex($@"^(?:(?:(?:(?<{RegexFieldParserAggregation}>sum|count)|(?<{RegexFieldParserSort}>asc|desc|ascending|descending))\((?<OP>))|(?:\)(?<CL-OP>))|(?<{RegexFieldParserFieldName}>[^()]+))*(?(OP)(?!))$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);
        /// <summary>
        /// The first alternative accepts "Alias.Field" or a bare field. The second takes everything
        /// before the last dot as a data source key. Example "T2.Amount" gives Alias T2;
        /// "Orders.Amount" fails the first alternative because of the dot and gives DsKey Orders.
        /// This regex is case-sensitive, so "t2.Amount" is treated as a data source key, not an
        /// alias.
        /// </summary>
        static readonly Regex _regexFieldDataSourceParserAlias = new Regex($@"^(?:(?<{RegexDsParserAlias}>{DsAliasPrefix}\d+)\.)?(?<{RegexFieldParserFieldName}>[^.~]+)$|(?:(?<{RegexDsParserDsKey}>.+)\.)?(?<{RegexFieldParserFieldName}>[^.~]+)$",
            RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);


        #endregion

        #region Cache

        static readonly Dictionary<string, Aot> _aotCache = new Dictionary<string, Aot>();

        public static Aot GetAot(string connectionName, string dataSourceName)
        {
            return null;
        }

        #endregion

        #region Callback functions

        #region Excel core

        /// <summary>
        /// Converts a worksheet object into a reference string. It must be assigned before
        /// BuildCompany receives such an object.
        /// </summary>
        public static Func<object, string> ExcelCoreReference { get; set; }

        /// <summary>
        /// Resolves a formula or parameter in the context of the given application and returns its
        /// text. Every Build method that reads worksheet input calls it, so it must be assigned
        /// before any of them runs.
        /// </summary>
        public static Func<object, object, string> ExcelCoreResolveParameters { get; set; }

        #endregion

        #endregion


        #region Build query

        /// <summary>
        /// Parse balance formula and add aggregated output fields and
        /// calculation column to query
        /// 
        /// Formula format: [COUNT,SUM]|parenthesized expression|Invert(1/0)
        /// Example: COUNT|(field1 + field2) * [data source1].field3|0
        /// 
        /// </summary>
        /// <param name="query"></param>
        /// <param name="formula"></param>
        public static void BuildBalanceFormula(Query query, string formula)
        {
            // The whole formula must match, because the invert flag is anchored to the end of the
            // string.
            var result = _regexBalanceFormulaParser.Match(formula);
            if (!result.Success)
            {
                throw new Exception($"Failed to parse balance formula: {formula}");
            }

            // Enum.Parse here ignores case, so "count" and "COUNT" both work. A name that is not
            // an Aggregation member throws.
            Aggregation aggregation = (Aggregation)Enum.Parse(typeof(Aggregation), result.Groups[RegexFieldParserAggregation].Value, true);
            bool invert = result.Groups[RegexBalanceParserInvert].Value.Equals("1");
            string calculation = result.Groups[RegexBalanceParserFormula].Value;

            // Each operand becomes an output field on the primary data source with the same
            // aggregation and invert flag. Example "a + b" gives the fields "a" and "b". An
            // operand whose key already exists replaces the earlier field.
            foreach (var singleField in _regexBalanceOpSplitter.Split(calculation))
            {
                FieldOutputField field = new FieldOutputField(singleField.Trim(), aggregation, invert, "Real", query.PrimaryDataSource);
                query.PrimaryDataSource.OutputFields[field.Key] = field;
            }

            // The calculated column carries the whole expression, so the output fields above
            // supply its operands. A fresh GUID keeps the column name unique.
            query.Columns.Add(new Column(ColumnType.CalculatedField, Guid.NewGuid().ToString(), 0)
            {
                Calculation = calculation.Trim()
            });
        }

        public static void BuildTableFormula(Query query, string calculation)
        {
            string connectionName = query.DataConnection.Name;
            // Each match is one field reference. Its optional asc/desc wrapper sets the sort
            // order, and its optional table prefix picks the data source.
            MatchCollection tableFieldsMtches = _regexTableFormulaParser.Matches(calculation);
            foreach (Match match in tableFieldsMtches)
            {
                Group sortMatch = match.Groups[RegexFieldParserSort];

                SortOrder sort = SortOrder.None;

                if (sortMatch.Success)
                {
                    string v = sortMatch.Value;
                    // The regex captures only "asc" or "desc" here, so the two comparisons with
                    // the enum names never decide this case. Any other text keeps the sort at
                    // None.
                    if (v.Equals("asc", StringComparison.InvariantCultureIgnoreCase) || v.Equals(SortOrder.Ascending.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        sort = SortOrder.Ascending;
                    }
                    else if (v.Equals("desc", StringComparison.InvariantCultureIgnoreCase) || v.Equals(SortOrder.Descending.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        sort = SortOrder.Descending;
                    }
                }

                var dsMatch = match.Groups[RegexTableParserTable];
                // A named table is looked up by exact, case-sensitive name among the query's data
                // sources. Without a prefix, the primary data source is used.
                DataSource dataSource = dsMatch.Success ?
                    query.DataSources.FirstOrDefault(ds => ds.Name.Equals(dsMatch.Value)) :
                    query.PrimaryDataSource;
                if (dataSource == null)
                {
                    throw new Exception($"Data source not found when building column formula: {match.Value}");
                }
                string fieldName = match.Groups[RegexTableParserFieldName].Value;
                FieldOutputField field = CreateTableOutputFieldCallback(connectionName, dataSource, fieldName);
                // A field that is already present is reused rather than replaced, so a repeated
                // reference only updates the existing field's sort order.
                if (dataSource.OutputFields.ContainsKey(field.Key))
                {
                    field = dataSource.OutputFields[field.Key];
                }
                else
                {
                    dataSource.OutputFields.Add(field.Key, field);
                }
                // The last reference to the same field decides its sort order, and a reference
                // without a wrapper resets it to None.
                field.SortOrder = sort;
            }

            query.Columns.Add(new Column(ColumnType.CalculatedField, Guid.NewGuid().ToString(), 0));
            // Windows line breaks in the formula are normalized to "\n". A null calculation
            // becomes an empty string.
            query.Columns[0].Calculation = (calculation ?? string.Empty).Replace(Environment.NewLine, "\n");

            // Sets MaxResults to "1", so a table formula query returns a single row.
            query.Attributes[AtlasQueryAttributeName.MaxResults] = 1.ToString();
        }

        static Func<string, DataSource, string, FieldOutputField> _createTableOutputFieldCallback;

        /// <summary>
        /// A settable hook for building table formula fields. While unset or set to null, the
        /// getter falls back to CreateTableOutputField.
        /// </summary>
        public static Func<string, DataSource, string, FieldOutputField> CreateTableOutputFieldCallback
        {
            get { return _createTableOutputFieldCallback ?? CreateTableOutputField; }
            set { _createTableOutputFieldCallback = value; }
        }

        private static FieldOutputField CreateOutputField(string connectionName, DataSource dataSource, string fieldName)
        {
            Aot aot = GetAot(connectionName, dataSource.Name);
            // The field name must be a key in the table's field metadata, otherwise the method
            // throws with the table and connection in the message.
            if (!aot.Fields.ContainsKey(fieldName))
            {
                throw new Exception($"Field '{fieldName}' does not exist in table '{dataSource.Name}'({connectionName})");
            }

            AxField field = aot.Fields[fieldName];

            string label;
            // Label is optional and stays null when the metadata lacks it. Type, read next with
            // the indexer, is required.
            field.Attributes.TryGetValue("Label", out label);

            string type = field.Attributes["Type"];

            return new FieldOutputField(fieldName, Aggregation.None, false, type, label, dataSource);
        }

        /// <summary>
        /// Builds the same kind of field as CreateOutputField, but without a label.
        /// </summary>
        private static FieldOutputField CreateTableOutputField(string connectionName, DataSource dataSource, string fieldName)
        {
            Aot aot = GetAot(connectionName, dataSource.Name);
            if (!aot.Fields.ContainsKey(fieldName))
            {
                throw new Exception($"Column output field: Field '{fieldName}' not found in table '{dataSource.Name}' ({connectionName})");
            }

            return new FieldOutputField(fieldName, Aggregation.None, false, aot.Fields[fieldName].Attributes["Type"], dataSource);
        }

        public static void BuildLookupColumns(Query query,
            string outputFields, string aggregatedFields, string sortedFields,
            string returnValue, string returnField,
            int recordLimit,
            Dictionary<string, DataSource> aliasToDsMap)
        {
            // Builds the columns first, so the return field's column can be found by its field
            // key.
            BuildQueryColumns(query, outputFields, aggregatedFields, sortedFields, aliasToDsMap);

            var searchCol = query.ColumnGetByFieldKey(returnField);

            if (searchCol != null)
            {
                // Stores the position of the return column as an invariant-culture number. If no
                // column has returnField as its key, this attribute is left unset.
                query.Attributes[AtlasQueryAttributeName.Dataview_LookupReturnColumn] = searchCol.Order.ToString(CultureInfo.InvariantCulture);
            }

            query.Attributes[AtlasQueryAttributeName.LookupReturnValue] = returnValue;
            query.Attributes[AtlasQueryAttributeName.ReturnField] = returnField;

            // A record limit of 0 means no limit: MaxResults is then left untouched.
            if (!recordLimit.Equals(0))
            {
                query.Attributes[AtlasQueryAttributeName.MaxResults] = recordLimit.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Same column building as a lookup, without the lookup-specific attributes.
        /// </summary>
        public static void BuildTopNColumns(Query query,
            string fields, string aggregatedFields, string sortedFields,
            Dictionary<string, DataSource> aliasToDsMap)
        {
            BuildQueryColumns(query, fields, aggregatedFields, sortedFields, aliasToDsMap);
        }

        public static void BuildSnapshots(Query query, string defaultDrillDown, IEnumerable<string> snapshots, Application application)
        {
            // The default drill-down is set only when its resolved text is non-empty.
            string jstDefaultDrillDown = ExcelCoreResolveParameters(defaultDrillDown, application);
            if (!string.IsNullOrEmpty(jstDefaultDrillDown))
            {
                query.DefaultDrillDown = new Dataview(jstDefaultDrillDown);
            }

            // Each snapshot formula is resolved. An empty result becomes a null entry rather than
            // being dropped, so the array keeps one slot per input snapshot in the same order.
            var dataviews = from snapshot in snapshots
                            select ExcelCoreResolveParameters(snapshot, application)
                                into snapshotFormula
                                select !string.IsNullOrEmpty(snapshotFormula)
                                    ? new Dataview(snapshotFormula)
                                    : null;

            // ToArray runs the deferred query, so ExcelCoreResolveParameters is called here, once
            // per snapshot.
            query.Snapshots = dataviews.ToArray();
        }

        public static void BuildCompany(Query query, string company, Application excelApplication)
        {
            // The resolved company text becomes DataAreaId when non-empty. The unresolved value is
            // stored separately as the query wrapper.
            string jstCompany = ExcelCoreResolveParameters(company, excelApplication);

            if (company.GetType().IsCOMObject)
            {
                query.Attributes[AtlasQueryAttributeName.Query_Wrapper] = ExcelCoreReference(company);
            }
            else if (company is string)
            {
                query.Attributes[AtlasQueryAttributeName.Query_Wrapper] = company;
            }

            if (!jstCompany.Length.Equals(0))
            {
                query.Attributes[AtlasQueryAttributeName.DataAreaId] = jstCompany;
            }
        }

        public static void BuildDataSources(Query query, string dataSources, Dictionary<string, DataSource> aliasToDsMap, Application application, bool isSkipValidation = false)
        {
            string[] service1DataSources = ExcelCoreResolveParameters(dataSources, application).Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string service1DataSource in service1DataSources)
            {
                DataSourceType dsType;
                string relatedFieldName, parentFieldKey;

                DataSource parentDs;
                string clearedDs = ExtractDataSourceString(query, service1DataSource, aliasToDsMap, out dsType, out relatedFieldName, out parentFieldKey, out parentDs);

                DataSource ds;
                // A joined data source is registered both as a child of its parent and on the
                // query itself.
                if (parentDs != null)
                {
                    ds = new DataSource(dsType, clearedDs, parentFieldKey, relatedFieldName, string.Empty);
                    parentDs.ChildDataSources.Add(ds.Key, ds);
                }
                else
                {
                    ds = new DataSource(dsType, clearedDs);
                }

                query.AddDataSource(ds);
                // The alias is assigned right after the data source is added, so later pieces in
                // the same formula can already refer to it.
                AddDataSourceAlias(aliasToDsMap, ds);
            }

            // Validate AOT
            if (!isSkipValidation)
            foreach (DataSource ds in query.DataSources)
            {
                GetAot(query.DataConnection.Name, ds.Name);
            }

            // A cache primary data source keeps the raw formula, without its leading '=', as its
            // reference.
            if (query.PrimaryDataSource.DataSourceType == DataSourceType.Cache)
            {
                query.PrimaryDataSource.RefersTo = dataSources.StartsWith("=") ? dataSources.Substring(1) : dataSources;
            }
        }


        public static void BuildDataConnection(Query query, string connectionName, Application excelApplication)
        {
            var dataconnection = new DataConnection();

            // A connection given as a formula keeps its text without the '=' in RefersTo. The
            // resolved value becomes the name.
            if (!string.IsNullOrEmpty(connectionName) && connectionName.StartsWith("="))
            {
                dataconnection.Attributes["RefersTo"] = connectionName.Substring(1);
            }

            // An empty or null connection name falls back to the literal "v40" before being
            // resolved.
            dataconnection.Name = ExcelCoreResolveParameters(string.IsNullOrEmpty(connectionName) ? "v40" : connectionName, excelApplication);
            query.DataConnection = dataconnection;
        }

        public static void BuildFilters(Query query, string fieldString, List<string> criteria, Dictionary<string, DataSource> aliasToDsMap, Application application)
        {
            // Nothing is built unless there is at least one filter field and one criterion.
            if (!string.IsNullOrEmpty(fieldString) && criteria.Count > 0)
            {
                // Empty entries are removed, so "a||b" gives two fields matched to criteria 0 and
                // 1. Fields and criteria are paired by position.
                string[] filterFields = fieldString.Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries);

                // More criteria than fields is allowed, and the extra criteria are ignored. More
                // fields than criteria throws.
                if (filterFields.Count() > criteria.Count)
                {
                    throw new ArgumentOutOfRangeException($"Number of criteria does not match number of filter fields: {Environment.NewLine}Filters: {filterFields.Count()}{Environment.NewLine}Criteria: {criteria.Count} ");
                }

                for (int i = 0; i < filterFields.Length; i++)
                {
                    DataSource ds;
                    string fieldName = ExtractFieldDataSource(filterFields[i], query, aliasToDsMap, out ds);

                    // The filter value is the resolved criterion. Criteria written as formulas
                    // also keep their original text in RefersTo.
                    FieldString fs = new FieldString(ExcelCoreResolveParameters(criteria[i], application), ds, fieldName);
                    
                    if (criteria[i].StartsWith("="))
                    {
                        fs.Attributes["RefersTo"] = criteria[i];
                    }
                    if (ds != null)
                    {
                        ds.RangeFields.Add(fs.Key, fs);
                    }
                }
            }
        }

        public static void BuildQueryColumns(Query query,
                             string fields, string aggregatedFields, string sortedFields,
                             Dictionary<string, DataSource> aliasToDsMap)
        {
            // Both maps are keyed by "dataSourceKey.fieldName", for example "T1key.Amount". A
            // later entry in the lists overwrites an earlier one for the same key.
            Dictionary<string, Aggregation> fieldAggregation = new Dictionary<string, Aggregation>();
            Dictionary<string, SortOrder> fieldSort = new Dictionary<string, SortOrder>();

            (aggregatedFields.Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries)).
                Concat(sortedFields.Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries)).
                Where(s => !String.IsNullOrEmpty(s)).
                ToList().ForEach(str =>
                                 {
                                     DataSource dataSource;
                                     Aggregation aggregation;
                                     SortOrder sort;
                                     // Entries in the aggregated and sorted lists only record
                                     // settings. They create no columns, so a field that appears
                                     // only there has no effect.
                                     string fieldName = ExtractFieldDetails(str, query, aliasToDsMap, out dataSource, out aggregation, out sort);

                                     if (aggregation != Aggregation.None)
                                     {
                                         fieldAggregation[$"{dataSource.Key}.{fieldName}"] = aggregation;
                                     }

                                     if (sort != SortOrder.None)
                                     {
                                         fieldSort[$"{dataSource.Key}.{fieldName}"] = sort;
                                     }
                                 }
                );

            // One output field and one column are created per entry, in order. Each column's
            // position is the column count before it is added.
            foreach (string singleField in fields.Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.IsNullOrEmpty(singleField))
                {
                    continue;
                }

                DataSource dataSource;
                Aggregation aggregation;
                SortOrder sort;
                string fieldName = ExtractFieldDetails(singleField, query, aliasToDsMap, out dataSource, out aggregation, out sort);

                // The output field is stored under its key, so a repeated field replaces the
                // earlier output field while still getting a second column.
                FieldOutputField field = CreateOutput(query.DataConnection.Name, dataSource, fieldName);
                dataSource.OutputFields[field.Key] = field;

                Column column = new Column(field, query.Columns.Count);
                query.Columns.Add(column);

                string fieldMapKey = $"{dataSource.Key}.{fieldName}";

                // Inline settings such as "desc(Amount)" take precedence over the separate sorted
                // and aggregated lists.
                if (sort != SortOrder.None)
                {
                    column.SortOrder = field.SortOrder = sort;
                }
                else if (fieldSort.ContainsKey(fieldMapKey))
                {
                    column.SortOrder = field.SortOrder = fieldSort[fieldMapKey];
                }

                if (aggregation != Aggregation.None)
                {
                    field.Aggregation = aggregation;
                }
                else if (fieldAggregation.ContainsKey(fieldMapKey))
                {
                    field.Aggregation = fieldAggregation[fieldMapKey];
                }
            }
        }

        #endregion

        #region Create fields

        static Func<string, DataSource, string, FieldOutputField> _createOutput;

        /// <summary>
        /// A settable hook used by BuildQueryColumns to create output fields. While unset or set to
        /// null, the getter falls back to CreateOutputField.
        /// </summary>
        public static Func<string, DataSource, string, FieldOutputField> CreateOutput
        {
            get { return _createOutput ?? ((connectionName, dataSource, fieldName) => CreateOutputField(connectionName, dataSource, fieldName)); }
            set { _createOutput = value; }
        }

        /// <summary>
        /// Must equal DsAliasPrefix so generated aliases match the alias groups of the parsers.
        /// </summary>
        const char DataSourceAdlasChar = 'T';
        /// <summary>
        /// Adds incrementing alias to the table/view for future reference by formulas
        /// </summary>
        /// <param name="aliasToDsMap"></param>
        /// <param name="dataSource"></param>
        public static void AddDataSourceAlias(Dictionary<string, DataSource> aliasToDsMap, DataSource dataSource)
        {
            aliasToDsMap[GetNewDataSourceAlias(aliasToDsMap)] = dataSource;
        }

        public static string GetNewDataSourceAlias(IDictionary aliasToDsMap)
        {
            // The new alias is the prefix plus the map's count plus one. An empty map gives "T1",
            // and a map with two entries gives "T3".
            return $"{DataSourceAdlasChar}{aliasToDsMap.Count + 1}";
        }

        public static DataSource GetDataSourceByAlias(Dictionary<string, DataSource> aliasToDsMap, string alias)
        {
            // Uses the dictionary indexer, so an unknown alias throws KeyNotFoundException instead
            // of returning null.
            return aliasToDsMap[alias];
        }

        public static string ExtractFieldDetails(
            string field,
            Query query,
            Dictionary<string, DataSource> aliasToDsMap,
            out DataSource dataSource,
            out Aggregation aggregation,
            out SortOrder sort)
        {
            // Aggregation and sort wrappers are stripped first. The remaining field text is then
            // split into data source and name.
            Match complexMatch = _regexFieldFullParser.Match(field);
            if (!complexMatch.Success)
            {
                throw new Exception($"Failed to parse field '{field}'");
            }

            sort = SortOrder.None;
            aggregation = Aggregation.None;

            Group aggregationCapturedGroup = complexMatch.Groups[RegexFieldParserAggregation];
            if (aggregationCapturedGroup.Success)
            {
                // Enum.Parse ignores case here, so "sum" maps to the Sum member.
                aggregation = (Aggregation)Enum.Parse(typeof(Aggregation), aggregationCapturedGroup.Value, true);
            }

            Group sortCapturedGroup = complexMatch.Groups[RegexFieldParserSort];
            if (sortCapturedGroup.Success)
            {
                string v = sortCapturedGroup.Value;
                if (v.Equals("asc", StringComparison.InvariantCultureIgnoreCase) || v.Equals(SortOrder.Ascending.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    sort = SortOrder.Ascending;
                }
                else if (v.Equals("desc", StringComparison.InvariantCultureIgnoreCase) || v.Equals(SortOrder.Descending.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    sort = SortOrder.Descending;
                }
                else
                {
                    // Fallback for any other captured text. If parsing fails, sort is left at its
                    // default value.
                    Enum.TryParse(v, true, out sort);
                }
            }

            return ExtractFieldDataSource(
                complexMatch.Groups[RegexFieldParserFieldName].Value,
                query,
                aliasToDsMap,
                out dataSource);

        }

        public static string ExtractFieldDataSource(
            string field,
            Query query,
            Dictionary<string, DataSource> aliasToDsMap,
            out DataSource dataSource)
        {
            Match fieldMatch = _regexFieldDataSourceParserAlias.Match(field);
            if (!fieldMatch.Success)
            {
                throw new Exception($"Failed to parse field: {field}");
            }

            Group aliasCapturedGroup = fieldMatch.Groups[RegexDsParserAlias];
            Group dsCapturedGroup = fieldMatch.Groups[RegexDsParserDsKey];
            if (aliasCapturedGroup.Success)
            {
                dataSource = GetDataSourceByAlias(aliasToDsMap, aliasCapturedGroup.Value);
            }
            else
            {
                if (dsCapturedGroup.Success)
                {
                    // A data source key is tried as a full key first, then as a short key.
                    dataSource = query.GetDataSource(dsCapturedGroup.Value) ?? query.GetDataSourceShortKey(dsCapturedGroup.Value);
                }
                else
                {
                    dataSource = query.PrimaryDataSource;
                }
            }

            if (dataSource == null)
            {
                // Thrown whenever the key lookups find nothing. An unknown alias has already
                // thrown KeyNotFoundException in GetDataSourceByAlias.
                throw new NullReferenceException(string.Format("Failed to find data source for field '{0}'.", field));
            }

            return fieldMatch.Groups[RegexFieldParserFieldName].Value;
        }

        private static string ExtractDataSourceString(Query query, string dataSourceFormula, Dictionary<string, DataSource> aliasToDsMap, out DataSourceType dsType, out string relatedFieldName, out string parentFieldKey, out DataSource parentDs)
        {
            // The formats are tried in a fixed order. The old format's last alternative matches
            // almost any text without dots, including "=Data!A1:C10", so the range check must run
            // before it.
            Match service2Match = _regexDsParserAlias.Match(dataSourceFormula);

            if (service2Match.Success)
            {
                return ParseDataSourceAlias(service2Match, query, aliasToDsMap, out dsType, out relatedFieldName, out parentFieldKey, out parentDs);
            }

            // A leading '=' marks a worksheet range. It becomes a cache data source whose name is
            // the reference without the '='.
            Match rangeMatch = Regex.Match(dataSourceFormula, @"^=(?<ref>.+)$", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

            if (rangeMatch.Success)
            {
                string refersTo = rangeMatch.Groups["ref"].Value;
                dsType = DataSourceType.Cache;
                relatedFieldName = "";
                parentFieldKey = "";
                parentDs = null;
                return refersTo;
            }
            
            Match service1Match = _regexDsParserOld.Match(dataSourceFormula);

            if (service1Match.Success)
            {
                return ParseDataSourceNormal(service1Match, query, out dsType, out relatedFieldName, out parentFieldKey, out parentDs);
            }

            throw new Exception($"Failed to parse data source formula '{dataSourceFormula}'");
        }

        private static string ParseDataSourceNormal(Match result, Query query, out DataSourceType dsType, out string childFieldName, out string parentFieldKey, out DataSource parentDs)
        {
            Group typeCapturedValue = result.Groups[RegexDsParserDsType];
            if (typeCapturedValue.Success)
            {
                // Enum.Parse here is case-sensitive and needs a DataSourceType member name, such
                // as "Table". The bare-name alternative has no type and defaults to Cache.
                dsType = (DataSourceType)Enum.Parse(typeof(DataSourceType), typeCapturedValue.Value);
            }
            else
            {
                dsType = DataSourceType.Cache;
            }

            string dataSourceName = result.Groups[RegexDsParserDsName].Value;

            Group childCollectionGroup = result.Groups[RegexDsParserChildField];
            Group parentCollectionGroup = result.Groups[RegexDsParserParentField];

            // Without a parent field, the data source is standalone: it has no parent and empty
            // link fields.
            if (!parentCollectionGroup.Success)
            {
                parentDs = null;
                parentFieldKey = string.Empty;
                childFieldName = string.Empty;
                return dataSourceName;
            }

            parentFieldKey = parentCollectionGroup.Value;
            childFieldName = childCollectionGroup.Success ? childCollectionGroup.Value : string.Empty;

            Group parentDataSourceGroup = result.Groups[RegexDsParserDsParentDsKey];

            // Only the two-tilde form names a parent data source, which is looked up by short key.
            // Otherwise the parent is the primary data source.
            if (!parentDataSourceGroup.Success)
            {
                parentDs = query.PrimaryDataSource;
            }
            else
            {
                string referenceName = parentDataSourceGroup.Value;
                parentDs = query.GetDataSourceShortKey(referenceName);
            }

            // The parent field is qualified with the parent's key. For example, "Id" on a parent
            // with key "K1" becomes "K1.Id".
            parentFieldKey = $"{parentDs.Key}.{parentFieldKey}";

            return dataSourceName;
        }

        private static string ParseDataSourceAlias(Match result, Query query, Dictionary<string, DataSource> aliasToDsMap, out DataSourceType dsType, out string relatedFieldName, out string parentFieldKey, out DataSource parentDs)
        {
            string dataSource = result.Groups[RegexDsParserDsName].Value;

            string clearedTableType = result.Groups[RegexDsParserDsType].Value;
            // The switch compares exact strings, so only the uppercase letters T, V and C are
            // mapped.
            switch (clearedTableType)
            {
                case DsTypeTable:
                    dsType = DataSourceType.Table;
                    break;
                case DsTypeView:
                    dsType = DataSourceType.View;
                    break;
                case DsTypeCache:
                    dsType = DataSourceType.Cache;
                    break;
                default:
                    throw new Exception("Unknown dataSources type: " + clearedTableType);
            }

            parentDs = null;
            parentFieldKey = string.Empty;
            relatedFieldName = string.Empty;

            Group parentJoinGroup = result.Groups[RegexDsParserDsParentJoin];

            // If there is join to parent data source
            if (parentJoinGroup.Success)
            {
                Group dataSourceAliasGroup = result.Groups[RegexDsParserAlias];

                parentDs = !dataSourceAliasGroup.Success ? query.PrimaryDataSource : GetDataSourceByAlias(aliasToDsMap, dataSourceAliasGroup.Value);

                // Void building destination fields if LinkPhysicalTableInstanceRelation is defined
                Group linkPhysicalTableInstanceRelation = result.Groups[RegexDsParserRelation];

                // A named relation replaces the field pair. The related field then stays empty,
                // and the parent key holds the relation name qualified by the parent's key.
                if (linkPhysicalTableInstanceRelation.Success)
                {
                    string linkPhysicalTableInstanceRelationName = linkPhysicalTableInstanceRelation.Value;
                    parentFieldKey = string.Format("{0}.{1}", parentDs.Key, linkPhysicalTableInstanceRelationName);
                }
                else
                {
                    string linkName = result.Groups[RegexDsParserParentField].Value;
                    relatedFieldName = result.Groups[RegexDsParserChildField].Value;
                    parentFieldKey = string.Format("{0}.{1}", parentDs.Key, linkName);
                }
            }

            return dataSource;
        }

        #endregion

    }
}
