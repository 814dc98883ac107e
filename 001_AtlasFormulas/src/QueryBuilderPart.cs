using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
#pragma warning disable 1591
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using Microsoft.Office.Interop.Excel;
#pragma warning restore 1591

namespace AtlasFormulas
{
    /// <summary>
    /// Collection of helper methods to build Atlas queries from strings.
    /// Designed to be used within 'Create()' methods in query UDFs.
    /// </summary>
    public static class QueryBuilderPart
    {
        #region Fields

        /// <summary>
        /// This is the prefix we add to datasource aliases so they can easily be distinguished from table names.
        /// </summary>
        public const char DsAliasPrefix = 'T';

        /// <summary>
        /// Internal string separator.
        /// Make sure UDF formula strings follow the same convention so the formulas can be parsed correctly.
        /// </summary>
        private const char FormulaSeparator = '|';

        #region Regex capture names

        #region Datasource capture names

        /// <summary>Regex group name for datasource key.</summary>
        public const string RegexDsParserDsKey = "DsKey";

        /// <summary>Regex group name for child datasource field name. </summary>
        public const string RegexDsParserChildField = "ChildField";

        /// <summary>Regex group name for parent datasource field name.</summary>
        public const string RegexDsParserParentField = "ParentField";

        /// <summary>Regex group name for parent & child datasource relation.</summary>
        public const string RegexDsParserRelation = "Relation";

        /// <summary>Regex group name for datasource alias.</summary>
        public const string RegexDsParserAlias = "Alias";

        /// <summary>Regex group name for datasource type.</summary>
        public const string RegexDsParserDsType = "DsType";

        /// <summary>Regex group name for parent datasource.</summary>
        public const string RegexDsParserDsParentDsKey = "ParentTableKey";

        /// <summary>Regex group name for datasource name.</summary>
        public const string RegexDsParserDsName = "DsName";

        /// <summary>Regex group name for parent key.</summary>
        public const string RegexDsParserDsParentJoin = "ParentJoin";

        #endregion

        #region Field capture names

        /// <summary>Regex group name for alias key.</summary>
        public const string RegexFieldParserAlias = "Alias";

        /// <summary>
        /// Regex group name for aggregation keyword.
        /// Only implemented aggregations are sum and count
        /// </summary>
        public const string RegexFieldParserAggregation = "Aggregation";

        /// <summary>
        /// Regex group name for sort keyword.
        /// Only implemented sorts are ascending and descending.
        /// </summary>
        public const string RegexFieldParserSort = "Sort";

        /// <summary>Regex group name for field name.</summary>
        public const string RegexFieldParserFieldName = "FieldName";

        #endregion

        #region Balance capture names

        /// <summary>Regex group name for the invert bool keyword.</summary>
        public const string RegexBalanceParserInvert = "Invert";

        /// <summary>Regex group name for the balance calculation.</summary>
        public const string RegexBalanceParserFormula = "Formula";

        #endregion

        #region Table capture names

        /// <summary>Regex group name for table fieldname.</summary>
        public const string RegexTableParserFieldName = "Field";

        /// <summary>Regex group name for table datasource name.</summary>
        public const string RegexTableParserTable = "Table";

        #endregion

        #endregion

        #region UDF string datasource types

        /// <summary>Datasource type used in UDFs to indicate a table.</summary>
        public const string DsTypeTable = "T";

        /// <summary>Datasource type used in UDFs to indicate a view.</summary>
        public const string DsTypeView = "V";

        /// <summary>Datasource type used in UDFs to indicate a cache.</summary>
        public const string DsTypeCache = "C";

        /// <summary>
        /// The pattern used to match a datasource type in a UDF string.
        /// The T is for table, the V for view and C for cache.
        /// </summary>
        public const string RegexDsTypePattern = "TVC";

        #endregion

        #region Indexers

        /// <summary>Regex indexer that extracts the datasource type alias from a datasource string.</summary>
        private static readonly Regex _regexDsParserAlias = new Regex(
            string.Format(
                @"
                    ^
                    (?<{7}>((?<{3}>{0}\d+)\.)?(?:(?<{2}>[^~@]+)|(?:(?<{6}>[^~]+)~(?<{1}>[^@]+)))@)?
                    (?<{4}>[{8}])\.
                    (?<{5}>.*)
                    $
                    ",
                DsAliasPrefix, // 0
                RegexDsParserChildField, // 1
                RegexDsParserRelation, // 2
                RegexFieldParserAlias, // 3
                RegexDsParserDsType, // 4
                RegexDsParserDsName, // 5
                RegexDsParserParentField, // 6
                RegexDsParserDsParentJoin, // 7
                RegexDsTypePattern // 8
                ),
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant
        );

        /// <summary>
        /// Four alternatives, tried in order:
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Regular Expressions should look like normal strings.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1625:ElementDocumentationMustNotBeCopiedAndPasted", Justification = "Already documented.")]
        private static readonly Regex _regexDsParserOld = new Regex(
            string.Format(
                @"
                    ^
                    (?<{3}>[^~]*)~(?<{4}>.*)\.(?:.*)~
                    (?<{1}>.*)\.
                    (?<{2}>.*)\.
                    (?<{0}>.*)
                $
                ",
                RegexDsParserChildField, // 0
                RegexDsParserDsType, // 1
                RegexDsParserDsName, // 2
                RegexDsParserParentField, // 3
                RegexDsParserDsParentDsKey // 4
                ) +
            "|" +
            string.Format(
                @"
                    ^
                    (?<{3}>[^~]*)~
                    (?<{1}>.*)\.
                    (?<{2}>.*)\.
                    (?<{0}>.*)
                $
                ",
                RegexDsParserChildField, // 0
                RegexDsParserDsType, // 1
                RegexDsParserDsName, // 2
                RegexDsParserParentField // 3
                ) +
            "|" +
            string.Format(
                @"
                    ^
                    (?<{1}>[^.]*)\.
                    (?<{2}>[^.]*)
                $
                ",
                RegexDsParserChildField, // 0
                RegexDsParserDsType, // 1
                RegexDsParserDsName, // 2
                RegexDsParserParentField // 3
                ) + "|" +
            string.Format(
                @"
                    ^
                    (?<{2}>[^.]*)
                $
                ",
                RegexDsParserChildField, // 0
                RegexDsParserDsType, // 1
                RegexDsParserDsName, // 2
                RegexDsParserParentField // 3
                ),
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant
        );

        /// <summary>Regex indexer that extracts balance formula definitions.</summary>
        private static readonly Regex _regexBalanceFormulaParser = new Regex(
            string.Format(
                @"
                    (?<{0}>^[^|]+)\|
                    (?<{2}>[^|]+)\|
                    (?<{1}>[01])$
                    ",
                RegexFieldParserAggregation, // 0
                RegexBalanceParserInvert, // 1
                RegexBalanceParserFormula // 2
                ),
            RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant
        );

        /// <summary>Regex indexer that splits balance formulas into operations.</summary>
        private static readonly Regex _regexBalanceOpSplitter = new Regex(
            @"[+\-/*]", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

        [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Matching regexes look better when they read like normal strings.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1625:ElementDocumentationMustNotBeCopiedAndPasted", Justification = "Already documented.")]
        private static readonly string _tableFieldPattern =
            string.Format(
                @"
                    [%@]
                    (?:(?<{1}>\b[\w\d]+?\b)\.)?
                    (?<{0}>\b[^()]+?\b(?:\[\d+\])?)
                    ",
                RegexTableParserFieldName, // 0
                RegexTableParserTable // 1
            );

        /// <summary>Regex indexer that extracts field names and optionally sort from simple Axapta table field definitions.</summary>
        private static readonly Regex _regexTableFormulaParser = new Regex(
            string.Format(
                @"
                    (?<{1}>asc|desc)\({0}\)
                    |
                    {0}
                    ",
                _tableFieldPattern,
                RegexFieldParserSort),
            RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant
        );

        /// <summary>Regex that extracts all the elements of fields that may contain sum and count aggregations and Ascending and descending sorts.</summary>
        private static readonly Regex _regexFieldFullParser = new Regex(
            string.Format(
                @"^(?:
                (?:
                    (?:
                        (?:
                            (?<{0}>sum|count) # This regex segment indexes the sum or count keywords
                        )
                        |
                        (?:
                            (?<{1}>asc|desc|ascending|descending) # This regex segment indexes the sort direction ascending or descending
                        )
                    )\(
                    (?<OP>)
                )
                |
                (?:\)(?<CL-OP>))
                |
                (?<{2}> # This regex segment indexes the field name
                    [^()]+
                )
            )*
            (?(OP)(?!))
            $",
            RegexFieldParserAggregation, // 0
            RegexFieldParserSort, // 1
            RegexFieldParserFieldName),
            RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant
        );

        /// <summary>
        /// Regex indexer that parses field definitions for a datasource Alias, table/datasource Name and Field
        /// </summary>
        private static readonly Regex _regexFieldDataSourceParserAlias = new Regex(
            string.Format(
                @"
                   ^
                   (?:(?<{2}>{0}\d+)\.)? # This regex segment indexes the optional datasource alias
                   (?<{3}>[^.~]+)$
                   |
                   (?:(?<{1}>.+)\.)?
                   (?<{3}>[^.~]+)
                   $
                   ",
                DsAliasPrefix, // 0
                RegexDsParserDsKey, // 1
                RegexFieldParserAlias, // 2
                RegexFieldParserFieldName), // 3
            RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant
        );

        #endregion

        /// <summary>Local cache to store Aot queries, so the server does not get hammered.</summary>
        private static readonly Dictionary<string, Aot> _aotCache = new Dictionary<string, Aot>();

        #endregion

        #region Builder

        #region Balance sheets

        /// <summary>
        /// Creates a query to represent a balance calculation.
        /// </summary>
        /// <param name="query">Query whose metadata is to be updated to represent the balance calculation.</param>
        /// <param name="formula">Balance formula string in the following format: 
        /// {sum|count}{FormulaSeparator}invert{FormulaSeparator}formula
        /// Example: sum | 1 | Balance + DebitAccumulated - CreditAccumulated</param>
        public static void BuildBalanceFormula(Query query, string formula)
        {
            // The expected shape is "aggregation|formula|0or1", e.g. "sum|Balance+Debit-Credit|1".
            // The aggregation name must parse as an Aggregation member, and the invert flag may
            // only be '0' or '1'.
            Match result = _regexBalanceFormulaParser.Match(formula);

            if (result.Success == false)
            {
                throw new Exception(string.Format("Failed to parse balance formula: {0}", formula));
            }
            else
            {
                // Enum.Parse throws for an aggregation word that is not an Aggregation member.
                // Matching is case-insensitive, so "SUM" and "sum" both work.
                Aggregation defaultAggregation = (Aggregation)Enum.Parse(typeof(Aggregation), result.Groups[RegexFieldParserAggregation].Value, true);
                // Only the exact text "1" inverts. The regex already limits the group to 0 or 1.
                bool invert = result.Groups[RegexBalanceParserInvert].Value.Equals("1");
                string balanceFormula = result.Groups[RegexBalanceParserFormula].Value;

                // Execute query to get all fields for accounts
                // Create field for each entity
                foreach (string entity in (_regexBalanceOpSplitter.Split(balanceFormula)))
                {
                    // Each operand of the formula becomes its own output field of type "Real". An
                    // operand that repeats an existing key overwrites the earlier field.
                    FieldOutputField newField = new FieldOutputField(entity.Trim(), defaultAggregation, invert, "Real", query.PrimaryDataSource);

                    // Add /generate field to output fields
                    query.PrimaryDataSource.OutputFields[newField.Key] = newField;
                }

                // Add balance formula column
                var newColumn = new Column(ColumnType.CalculatedField, Guid.NewGuid().ToString(), 0);
                // The column keeps the whole formula text, so its operand names must match the
                // output field names created above.
                newColumn.Calculation = balanceFormula.Trim();
                query.Columns.Add(newColumn);
            }
        }

        #endregion

        #region Formulas

        /// <summary>
        /// Creates a column in a dataview to represent a formula involving axapta table fields.
        /// Some qualification regarding formula are that tables do not have aliased data sources (default data sources)
        /// </summary>
        /// <param name="query">Query whose metadata is to be updated to represent the table formula.</param>
        /// <param name="calculation">Formula string in the following nesting or not:
        /// {calculation}(%field) or %field</param>
        /// <param name="client">The atlas proxy client to make calls to the server.</param>
        public static void BuildTableFormula(Query query, string calculation, ClientServiceResilientProxy client)
        {
            // Extract connection name
            string connectionName = query.DataConnection.Name;

            // Load fields from range fields
            foreach (FieldString rangeField in query.PrimaryDataSource.RangeFields.Values)
            {
                // Range (filter) fields are also emitted as output fields, typed from the server
                // table metadata of their own datasource.
                var aot = GetAot(client, connectionName, rangeField.DsName);
                // The indexer throws if the filter field is not in that table's metadata.
                var outputField = new FieldOutputField(rangeField.Name, Aggregation.None, false, aot.Fields[rangeField.Name].Attributes["Type"], query.PrimaryDataSource);
                query.PrimaryDataSource.OutputFields[outputField.Key] = outputField;
            }

            // Obtain all fields from calculation
            foreach (Match token in _regexTableFormulaParser.Matches(calculation))
            {
                // A token is either "asc(%Field)" / "desc(%Field)" or a bare "%Field". Only the
                // first form fills the Sort group.
                Group sortMatch = token.Groups[RegexFieldParserSort];
                SortOrder sort = SortOrder.None;

                if (sortMatch.Success)
                {
                    string sortStr = sortMatch.Value;
                    if (sortStr.Equals("asc", StringComparison.InvariantCultureIgnoreCase) || sortStr.Equals(SortOrder.Ascending.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        sort = SortOrder.Ascending;
                    else if (sortStr.Equals("desc", StringComparison.InvariantCultureIgnoreCase) || sortStr.Equals(SortOrder.Descending.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        sort = SortOrder.Descending;
                }

                // A qualified token looks up its datasource by exact Name. An unqualified token
                // goes to the primary datasource.
                Group dsMatch = token.Groups[RegexTableParserTable];
                DataSource dataSource = dsMatch.Success ?
                                            query.DataSources.FirstOrDefault(ds => ds.Name.Equals(dsMatch.Value)) :
                                            query.PrimaryDataSource;

                if (dataSource == null)
                    throw new Exception(string.Format("Data source not found when building column formula: {0}", token.Value));

                // Fetches the table metadata (cache first), so an unknown table throws before any
                // field is added.
                Aot dsAot = GetAot(client, connectionName, dataSource.Name);
                string fieldName = token.Groups[RegexTableParserFieldName].Value;

                if (!dsAot.Fields.ContainsKey(fieldName))
                    throw new Exception(string.Format("Column output field: Field '{0}' not found in table '{1}' ({2})", fieldName, dataSource.Name, connectionName));

                // Create underlying output field (use actual ax type instead of string)
                FieldOutputField dsField;
                dsField = new FieldOutputField(
                        fieldName,
                        Aggregation.None,
                        false,
                        dsAot.Fields[fieldName].Attributes["Type"],
                        dataSource);

                // Reuses an output field already on the datasource, so a field named twice in the
                // formula yields one output field. Its sort is then set by the last occurrence.
                if (dataSource.OutputFields.ContainsKey(dsField.Key))
                {
                    dsField = dataSource.OutputFields[dsField.Key] as FieldOutputField;
                }
                else
                {
                    dataSource.OutputFields.Add(dsField.Key, dsField);
                }

                // Apply sort to field
                dsField.SortOrder = sort;
            }

            // Create new column in dataview
            Column newColumn = new Column(ColumnType.CalculatedField, Guid.NewGuid().ToString(), 0);
            query.Columns.Add(newColumn);
            // Newlines are normalised to "\n" before the calculation is stored.
            query.Columns[0].Calculation = (calculation ?? string.Empty).Replace(Environment.NewLine, "\n");
            // A table formula yields a single value, so the dataview is limited to one record.
            query.Attributes[AtlasQueryAttributeName.MaxResults] = 1.ToString();
        }

        #endregion

        #region Queries

        /// <summary>
        /// Creates a Dataview which bears the characteristics of a Lookup query.
        /// Also extends query by adding return value columns and related attributes.
        /// </summary>
        /// <param name="query">The query to modify to a lookup.</param>
        /// <param name="outputFields">All the output fields to include in the query.</param>
        /// <param name="aggregatedFields">The output fields to aggregate.</param>
        /// <param name="sortedFields">The output fields to sort by.</param>
        /// <param name="returnValue">The output field to return as the value of the lookup.</param>
        /// <param name="returnField">The output field to supply the value for the return value.</param>
        /// <param name="recordLimit">Sets the rows to return count. 0 indicates all records. Set to 1 for default lookup functionality.</param>
        /// <param name="aliasToDsMap">Helps match datasource formulas to dataview identification.</param>
        /// <param name="client">The atlas proxy client to make calls to the server.</param>
        public static void BuildLookupColumns(
            Query query,
            string outputFields,
            string aggregatedFields,
            string sortedFields,
            string returnValue,
            string returnField,
            int recordLimit,
            Dictionary<string, DataSource> aliasToDsMap,
            ClientServiceResilientProxy client)
        {
            // Build columns
            BuildQueryColumns(query, outputFields, aggregatedFields, sortedFields, aliasToDsMap, client);

            //Extract return key
            var returnFieldColumn = query.ColumnGetByFieldKey(returnField);

            // The return column attribute is set only when a column for returnField exists.
            // Otherwise it is left as it was.
            if (returnFieldColumn != null)
                query.Attributes[AtlasQueryAttributeName.Dataview_LookupReturnColumn] = returnFieldColumn.Order.ToString(CultureInfo.InvariantCulture);

            query.Attributes[AtlasQueryAttributeName.LookupReturnValue] = returnValue;
            query.Attributes[AtlasQueryAttributeName.ReturnField] = returnField;

            // Only set record limit if not 0 (default)
            if (!recordLimit.Equals(0))
            {
                // A limit of 0 leaves the attribute unset, which means all records.
                query.Attributes[AtlasQueryAttributeName.MaxResults] = recordLimit.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Creates a Dataview which bears the characteristics of a Top N result set.
        /// </summary>
        /// <param name="query">Query to modify to a Top N result set.</param>
        /// <param name="fields">All the output fields to include in the query.</param>
        /// <param name="aggregatedFields">The output fields to aggregate.</param>
        /// <param name="sortedFields">The output fields to sort by.</param>
        /// <param name="aliasToDsMap">Helps match datasource formulas to dataview identification.</param>
        /// <param name="client">The atlas proxy client to make calls to the server.</param>
        public static void BuildTopNColumns(Query query, string fields, string aggregatedFields, string sortedFields, Dictionary<string, DataSource> aliasToDsMap, ClientServiceResilientProxy client)
        {
            // Build columns
            BuildQueryColumns(query, fields, aggregatedFields, sortedFields, aliasToDsMap, client);
        }
        #endregion

        #region Generic

        /// <summary>
        /// Gets an Aot object from either a cache or via a call to the server.
        /// </summary>
        /// <param name="client">The connect to make server calls.</param>
        /// <param name="connectionName">The connection name to retrieve the table from.</param>
        /// <param name="dataSourceName">The table name to retrieve the AOT from.</param>
        /// <returns>AOT object if cached or possible.</returns>
        private static Aot GetAot(ClientServiceResilientProxy client, string connectionName, string dataSourceName)
        {
            Aot dsAot;
            // The key is "connection.table" built from the requested connection name. A fallback
            // to another connection below is still cached under the requested name.
            string aotKey = string.Format("{0}.{1}", connectionName, dataSourceName);

            // The cache is static and has no eviction, so metadata fetched once lasts for the
            // process lifetime.
            if (!_aotCache.TryGetValue(aotKey, out dsAot))
            {
                // Ensure that the connection name exists in the connections available
                // otherwise default to the first connection in the list
                List<CyriRen.Atlas40.AtlasCommon.Client.DataConnection> connections = client.DataConnections().ToList();

                //If any connections exist, continue with logic to select connection
                if (connections.Count > 0)
                {
                    // Check that connection exists, otherwise available connection is default connection.
                    if (!connections.Exists(con => con.AreEqual(connectionName)))
                    {
                        // An unknown connection name silently falls back to the first connection
                        // the server lists.
                        connectionName = connections.First().ConnectionName;
                    }

                    dsAot = client.AotByName(connectionName, dataSourceName);

                    // A null result is not cached, so a missing table is asked for again on every
                    // call.
                    if (dsAot != null)
                    {
                        _aotCache.Add(aotKey, dsAot);
                    }
                }
            }

            // Also reached when the server lists no connections at all.
            if (dsAot == null)
            {
                throw new Exception(string.Format("Table '{0}' does not exist in connection '{1}'", dataSourceName, connectionName));
            }

            return dsAot;
        }

        /// <summary>
        /// Creates a dataview that can display balances over time.
        /// </summary>
        /// <param name="query">Query to add snapshot information to.</param>
        /// <param name="defaultDrillDown">Drill down information to select a cell range that represents the default snapshot.</param>
        /// <param name="snapshots">Cell ranges list of other references to display in selected as part of the snapshots. These can either be addresses or formulas which return the field.</param>
        /// <param name="application">The spreadsheet application to read meta information from.</param>
        public static void BuildSnapshots(Query query, string defaultDrillDown, IEnumerable<string> snapshots, Microsoft.Office.Interop.Excel.Application application)
        {
            // Cell references and formulas in the drill-down text are resolved to their values
            // first.
            string resolvedDefaultDrillDown = ExcelCore.ResolveParameters(defaultDrillDown, application);

            // Default drill down is either the default drill down in the query or the first item of the list
            if (!string.IsNullOrEmpty(resolvedDefaultDrillDown))
            {
                // The default drill-down is set only when the resolved text is non-empty.
                // Otherwise the existing value is kept.
                query.DefaultDrillDown = new Dataview(resolvedDefaultDrillDown);
            }

            // Map all to a range of dataviews mark each one as a snapshot
            query.Snapshots = snapshots.
                                    Select(snapshot => ExcelCore.ResolveParameters(snapshot, application)).
                                    Select(snapshotFormula =>
                                    string.IsNullOrEmpty(snapshotFormula) ? null : new Dataview(snapshotFormula)).
                                    ToArray();
        }

        /// <summary>
        /// Sets the company wrapper for the query. Uses ExcelCore.Reference to determine if company is a reference or not.
        /// </summary>
        /// <param name="query">The query that the company will be applied to and changed.</param>
        /// <param name="company">The company to apply to the query.</param>
        /// <param name="excelApplication">The spreadsheet application to read meta information from.</param>
        public static void BuildCompany(Query query, string company, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            // Resolved before the wrapper attributes are set; the resolved value is used only for
            // the display connection name.
            string resolvedCompany = ExcelCore.ResolveParameters(company, excelApplication);

            if (company.GetType().IsCOMObject)
            {
                // This value is a reference to a cell which has a static formula as its value.
                query.Attributes[AtlasQueryAttributeName.Query_Wrapper] = ExcelCore.Reference(company);
            }
            else if (company is string)
            {
                // This value is a string
                query.Attributes[AtlasQueryAttributeName.Query_Wrapper] = company;
            }

            // Assign resolved company
            if (!resolvedCompany.Length.Equals(0))
            {
                // An empty resolved company leaves the display connection name unchanged.
                query.Attributes[AtlasQueryAttributeName.DataAreaId] = resolvedCompany;
            }
        }

        /// <summary>
        /// Adds datasources to a query.
        /// </summary>
        /// <param name="query">Query to add datasources to.</param>
        /// <param name="dataSources">String concating all the datasources to add by separator on '|'.</param>
        /// <param name="client">The client to call the server.</param>
        /// <param name="aliasToDsMap">Keeps track of datasources previously added.</param>
        /// <param name="application">The spreadsheet application.</param>
        /// <param name="isSkipValidation">
        /// This parameter should always be false, but if used, allows you to skip datasource 
        /// validation, useful for ODBC data.
        /// </param>
        public static void BuildDataSources(
            Query query,
            string dataSources,
            ClientServiceResilientProxy client,
            Dictionary<string, DataSource> aliasToDsMap,
            Microsoft.Office.Interop.Excel.Application application,
            bool isSkipValidation = false)
        {
            // Clean datasources
            string resolvedDataSources = ExcelCore.ResolveParameters(dataSources, application);

            // Empty segments, such as those from "||" or a trailing '|', are skipped.
            string[] tables = resolvedDataSources
                    .Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string dataSourceFormula in tables)
            {
                DataSourceType type;
                string childFieldName, parentFieldKey;
                DataSource relatedDataSource;

                // A child formula resolves its parent through aliasToDsMap, so parents must appear
                // earlier in the string than their children.
                string tableName = ExtractDataSourceString(query, dataSourceFormula, aliasToDsMap, out type, out childFieldName, out parentFieldKey, out relatedDataSource);

                // Final data source to be added to the query
                DataSource newDataSource;

                // Create datasource
                if (relatedDataSource != null)
                {
                    // Since this is a child datasource, we need to initialise the ds using relation credentials
                    newDataSource = new DataSource(
                        type,
                        tableName,
                        parentFieldKey,
                        childFieldName,
                        string.Empty);
                    // A child is registered both under its parent and, below, on the query itself.
                    relatedDataSource.ChildDataSources.Add(newDataSource.Key, newDataSource);
                }
                else
                {
                    // This formula does not provide extraction for relation within the datasource string
                    newDataSource = new DataSource(type, tableName);
                }

                // Each datasource is added to the query before its alias is assigned, so the alias
                // number follows the order of the formula.
                query.AddDataSource(newDataSource);

                // This gives aliases T1, T2, ... in order of addition. Later formulas refer to
                // datasources by these numbers.
                AddDataSourceAlias(aliasToDsMap, newDataSource);
            }

            // Validation runs after every datasource is added and covers all of them, including
            // ones added by earlier calls. Any unknown table throws from GetAot.
            if (isSkipValidation == false)
            {
                // Validate datasource objects against aots
                foreach (DataSource ds in query.DataSources)
                {
                    GetAot(client, query.DataConnection.Name, ds.Name);
                }
            }

            // If primary datasource is a cache, we need to load that cache into the data connection.
            if (query.PrimaryDataSource.DataSourceType == DataSourceType.Cache)
            {
                // The unresolved input is stored here, without a leading '=', so the cache can be
                // re-read from its source later.
                query.PrimaryDataSource.RefersTo = dataSources.StartsWith("=") ? dataSources.Substring(1) : dataSources;
            }
        }

        /// <summary>
        /// Adds a data connection to a query.
        /// </summary>
        /// <param name="query">The query to add the data connection to.</param>
        /// <param name="connectionName">The name of the data connections to add.</param>
        /// <param name="excelApplication">The spreadsheet application to read meta information from.</param>
        public static void BuildDataConnection(Query query, string connectionName, Microsoft.Office.Interop.Excel.Application excelApplication)
        {
            DataConnection dataConnection = new DataConnection();
            // A leading '=' marks a workbook reference, which is kept without the '=' so it can be
            // re-evaluated.
            if (!string.IsNullOrEmpty(connectionName) && connectionName.StartsWith("="))
            {
                dataConnection.Attributes["RefersTo"] = connectionName.Substring(1);
            }
            // A null or empty name defaults to the "v40" connection.
            dataConnection.Name = ExcelCore.ResolveParameters(string.IsNullOrEmpty(connectionName) ? "v40" : connectionName, excelApplication);
            query.DataConnection = dataConnection;
        }

        #region Filters

        /// <summary>
        /// Adds a collection of filters to a query.
        /// </summary>
        /// <param name="query">The query to add filters to.</param>
        /// <param name="fieldString">
        /// The fields to add filters for.
        /// String is separated by the character defined in FieldSeparator.
        /// </param>
        /// <param name="criteria">The criteria to place in the filter.</param>
        /// <param name="aliasToDsMap">Contains all the translations for referencing a datasource by its alias for the whole query.</param>
        /// <param name="application">The spreadsheet application to read meta information from.</param>
        public static void BuildFilters(Query query, string fieldString, List<string> criteria, Dictionary<string, DataSource> aliasToDsMap, Microsoft.Office.Interop.Excel.Application application)
        {
            // Nothing is added when either the field list or the criteria list is empty.
            if (!string.IsNullOrEmpty(fieldString) && criteria.Count > 0)
            {
                string[] fields = fieldString.Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries);

                // Only too few criteria throw. Extra criteria beyond the number of fields are
                // ignored.
                if (fields.Count() > criteria.Count)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Number of criteria does not match number of filter fields: \r\nFilters: {0}\r\nCriteria: {1} ", fields.Count(), criteria.Count));
                }

                for (int i = 0; i < fields.Length; i++)
                {
                    DataSource relatedDataSource;
                    string fieldName = ExtractFieldDataSource(fields[i], query, aliasToDsMap, out relatedDataSource);

                    // Criteria are paired with fields by position.
                    string resolvedCriteria = ExcelCore.ResolveParameters(criteria[i], application);

                    FieldString filterField = new FieldString(resolvedCriteria, relatedDataSource, fieldName);
                    // Criteria that are formulas keep their raw text, so they can be recalculated
                    // later.
                    if (criteria[i].StartsWith("="))
                    {
                        filterField.Attributes["RefersTo"] = criteria[i];
                    }

                    // Apply filter to data source
                    if (relatedDataSource != null)
                    {
                        // Add throws if the datasource already has a filter with the same key.
                        relatedDataSource.RangeFields.Add(filterField.Key, filterField);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds columns and their respective aggregation and sort parameter to a query so that for each field included, 
        /// an output field is created within the query and a respective column.
        /// </summary>
        /// <param name="query">The query to modify with the column information.</param>
        /// <param name="fields">All the fields to include in the queries output fields and columns.</param>
        /// <param name="aggregatedFields">Only the fields out of fields parameter to aggregate by.</param>
        /// <param name="sortedFields">Only the fields out of fields parameter to sort the query by.</param>
        /// <param name="aliasToDsMap">Helps match datasource formulas to dataview identification.</param>
        /// <param name="client">The atlas proxy client to make calls to the server.</param>
        public static void BuildQueryColumns(
            Query query,
            string fields,
            string aggregatedFields,
            string sortedFields,
            Dictionary<string, DataSource> aliasToDsMap,
            ClientServiceResilientProxy client)
        {
            #region If we have aggregation

            // Create data structures to store aggregation and sort for each field
            Dictionary<string, Aggregation> fieldAggregation = new Dictionary<string, Aggregation>();
            // Keys of both dictionaries are "datasourceKey.field", the same format as
            // outputFieldKey below.
            Dictionary<string, SortOrder> fieldSort = new Dictionary<string, SortOrder>();

            // Create array of columns to aggregate
            string[] aggregateFieldsArray = aggregatedFields.Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries);
            // Aggregation and sort entries are parsed in full before any column is built, so a
            // column can pick up settings listed after it.
            IEnumerable<string> aggregateSortImplicationFields = aggregateFieldsArray.Concat(sortedFields.Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries));

            // Aggregate formulas mandate that we shift all neighbouring aggregations to the left as much as possible 
            // before moving onto the next group of aggregations
            aggregateSortImplicationFields.Where(s => !string.IsNullOrEmpty(s)).ToList().ForEach(str =>
            {
                DataSource relatedDataSource;
                Aggregation aggregation;
                SortOrder sort;

                // An entry such as "sum(T1.Amount)" gives Sum for field Amount on alias T1. When
                // one field is listed more than once, the last entry wins.
                string fieldName = ExtractFieldDetails(str, query, aliasToDsMap, out relatedDataSource, out aggregation, out sort);

                if (aggregation != Aggregation.None)
                {
                    // Add aggregation to dictionary
                    fieldAggregation[string.Format("{0}.{1}", relatedDataSource.Key, fieldName)] = aggregation;
                }

                if (sort != SortOrder.None)
                {
                    // Add sort to dictionary
                    fieldSort[string.Format("{0}.{1}", relatedDataSource.Key, fieldName)] = sort;
                }
            });
            #endregion

            // Process columns
            string[] columns = fields.Split(new[] { FormulaSeparator }, StringSplitOptions.RemoveEmptyEntries);


            foreach (string column in columns)
            {
                if (!string.IsNullOrEmpty(column))
                {
                    // Extract info from column
                    DataSource relatedDataSource;
                    Aggregation aggregation;
                    SortOrder sort;

                    // Throws if the column text cannot be parsed or its datasource cannot be
                    // found.
                    string fieldName = ExtractFieldDetails(column, query, aliasToDsMap, out relatedDataSource, out aggregation, out sort);

                    // Load query table structure so that we can map out the table.
                    Aot dsAot = GetAot(client, query.DataConnection.Name, relatedDataSource.Name);

                    // Columns are checked against the server metadata, so a misspelled field fails
                    // here rather than at query run time.
                    if (!dsAot.Fields.ContainsKey(fieldName))
                    {
                        throw new Exception(string.Format("Field '{0}' does not exist in table '{1}'({2})", fieldName, relatedDataSource.Name, query.DataConnection.Name));
                    }

                    AxField dsField = dsAot.Fields[fieldName];
                    string label;
                    // Label is optional in the metadata. Type is required, and the indexer throws
                    // without it.
                    dsField.Attributes.TryGetValue("Label", out label);

                    string type = dsField.Attributes["Type"];

                    // Create output field in its specific data source/table
                    // This is so that query audit trail can point to the source of fields it used
                    // Real type is the closest type to convert ax messages safely into a C# accessible type
                    FieldOutputField outputField = new FieldOutputField(fieldName, Aggregation.None, false, type, label, relatedDataSource);
                    // Replaces any earlier output field with the same key on this datasource.
                    relatedDataSource.OutputFields[outputField.Key] = outputField;

                    // Create column
                    Column col = new Column(outputField, query.Columns.Count);
                    // Column order is the insertion index, so columns follow the order of the
                    // fields string.
                    query.Columns.Add(col);

                    // Assign aggregation and sort details
                    string outputFieldKey = string.Format("{0}.{1}", relatedDataSource.Key, fieldName);

                    // Column defined sort overrides field sort
                    // Since the following conditional statements tests for none only once, if theres a column ascending and field descending, 
                    // an evaluation will be made initially from field to output field to specify the sort, then from the column so that ultimately 
                    // the sort descending from the field will consequently be overridden by the ascending sort from the column.
                    if (sort != SortOrder.None)
                    {
                        col.SortOrder = outputField.SortOrder = sort;
                    }
                    else if (fieldSort.ContainsKey(outputFieldKey))
                    {
                        col.SortOrder = outputField.SortOrder = fieldSort[outputFieldKey];
                    }

                    // As with sort, an aggregation written on the column itself overrides one from
                    // the aggregated list.
                    if (aggregation != Aggregation.None)
                    {
                        outputField.Aggregation = aggregation;
                    }
                    else if (fieldAggregation.ContainsKey(outputFieldKey))
                    {
                        outputField.Aggregation = fieldAggregation[outputFieldKey];
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Parsers

        /// <summary>
        /// Overwrites any datasource already mapped under the generated alias.
        /// </summary>
        public static void AddDataSourceAlias(Dictionary<string, DataSource> aliasToDsMap, DataSource dataSource)
        {
            aliasToDsMap[GetNewDataSourceAlias(aliasToDsMap)] = dataSource;
        }

        /// <summary>
        /// Aliases are the prefix plus the count + 1, e.g. "T3" when two are mapped. Numbering
        /// assumes entries are only ever added, never removed.
        /// </summary>
        public static string GetNewDataSourceAlias(IDictionary aliasToDsMap)
        {
            return string.Format("{0}{1}", DsAliasPrefix, aliasToDsMap.Count + 1);
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown alias throws KeyNotFoundException instead of
        /// returning null.
        /// </summary>
        public static DataSource GetDataSourceByAlias(Dictionary<string, DataSource> aliasToDsMap, string alias)
        {
            return aliasToDsMap[alias];
        }

        /// <summary>
        /// Extracts the field datasource and field name from a field.
        /// </summary>
        /// <param name="field">The field to extract the details from.</param>
        /// <param name="query">The query represents the tree of datasources to assist in identifying the datasource.</param>
        /// <param name="aliasToDsMap">Helps match datasource formulas to dataview identification.</param>
        /// <param name="dataSource">Related datasource to where field is found.</param>
        /// <param name="aggregation">Aggregation type if applicable.</param>
        /// <param name="sort">Sort type if applicable.</param>
        /// <returns>Name of the field only without datasource/table name.</returns>
        public static string ExtractFieldDetails(string field, Query query, Dictionary<string, DataSource> aliasToDsMap, out DataSource dataSource, out Aggregation aggregation, out SortOrder sort)
        {
            // Uses balancing groups. Each "sum(", "count(", "asc(" or "desc(" opens a group, each
            // ')' closes one, and the final check rejects any group left open. "sum(T1.Amount)"
            // gives Aggregation "sum" and FieldName "T1.Amount".
            var result = _regexFieldFullParser.Match(field);

            if (result.Success == false)
            {
                throw new Exception(string.Format("Failed to parse field '{0}'", field));
            }

            sort = SortOrder.None;
            aggregation = Aggregation.None;

            Group aggGroup = result.Groups[RegexFieldParserAggregation];
            // Only sum and count can match here, and both are parsed case-insensitively into
            // Aggregation.
            if (aggGroup.Success)
            {
                aggregation = (Aggregation)Enum.Parse(typeof(Aggregation), aggGroup.Value, true);
            }

            Group sortGroup = result.Groups[RegexFieldParserSort];
            if (sortGroup.Success)
            {
                string sortStr = sortGroup.Value;
                if (sortStr.Equals("asc", StringComparison.InvariantCultureIgnoreCase) || sortStr.Equals(SortOrder.Ascending.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    sort = SortOrder.Ascending;
                else if (sortStr.Equals("desc", StringComparison.InvariantCultureIgnoreCase) || sortStr.Equals(SortOrder.Descending.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    sort = SortOrder.Descending;
                else
                    Enum.TryParse(sortStr, true, out sort);
            }


            // Object is evaluated recursively through its field name to extract the correct datasource
            return ExtractFieldDataSource(result.Groups[RegexFieldParserFieldName].Value, query,
                                          aliasToDsMap, out dataSource);
        }

        /// <summary>
        /// Extracts the datasource name and field name from a field.
        /// </summary>
        /// <param name="field">The field to extract the details from.</param>
        /// <param name="query">The query represents the tree of datasources to assist in identifying the datasource.</param>
        /// <param name="aliasToDsMap">Helps match datasource formulas to dataview identification.</param>
        /// <param name="dataSource">Related datasource to where field is found.</param>
        /// <returns>Name of the field only without datasource/table name.</returns>
        public static string ExtractFieldDataSource(string field, Query query,
                                                        Dictionary<string, DataSource> aliasToDsMap, out DataSource dataSource)
        {
            // Three forms: "T2.Amount" fills Alias, "CustTable.Name" fills DsKey, and a bare
            // "Name" fills only FieldName. There is no IgnoreCase, so the alias prefix must be an
            // upper-case 'T'.
            var result = _regexFieldDataSourceParserAlias.Match(field);

            if (result.Success == false)
            {
                throw new Exception(string.Format("Failed to parse field: {0}", field));
            }

            Group aliasGroup = result.Groups[RegexDsParserAlias];
            Group dataSourceKeyGroup = result.Groups[RegexDsParserDsKey];

            // An alias takes precedence, and an unknown alias throws.
            if (aliasGroup.Success)
            {
                // Get datasource from alias or generated key
                dataSource = GetDataSourceByAlias(aliasToDsMap, aliasGroup.Value);
            }
            else if (dataSourceKeyGroup.Success)
            {
                // Checks for full dot path first, then single key, meaning we have to check for existence first
                // If full path does not evaluate to object, only then do we extract the short key from the key.
                dataSource = query.GetDataSource(dataSourceKeyGroup.Value) ?? query.GetDataSourceShortKey(dataSourceKeyGroup.Value);
            }
            else
            {
                // Doesn't have direct relation with other table on server, so it must be the primary datasource defined in query
                dataSource = query.PrimaryDataSource;
            }

            // Reached when a DsKey matches neither a full key nor a short key.
            if (dataSource == null)
                throw new NullReferenceException(string.Format("Failed to find data source for field '{0}'.", field));

            // Extract field name
            return (result.Groups[RegexFieldParserFieldName].Value);
        }


        /// <summary>
        /// Extracts the details of a datasource as it is defined in a formula string.
        /// </summary>
        /// <param name="query">The query represents the tree of datasources to assist in identifying the datasource.</param>
        /// <param name="dataSourceFormula">The string to extract the datasource formula details from.</param>
        /// <param name="aliasToDsMap">Helps match datasource formulas to dataview identification.</param>
        /// <param name="dsType">Datasource type defines pathway of how server locates the datasources.</param>
        /// <param name="relatedFieldName">Name of the related field to the parent datasource.</param>
        /// <param name="parentFieldKey">Absolute key of the parent field in the case a relation is defined by this datasource.</param>
        /// <param name="parentDs">Absolute key of the related datasource, in the case a relation is defined by this datasource.</param>
        /// <returns>Datasource name on the server.</returns>
        private static string ExtractDataSourceString(
            Query query,
            string dataSourceFormula,
            Dictionary<string, DataSource> aliasToDsMap,
            out DataSourceType dsType,
            out string relatedFieldName,
            out string parentFieldKey,
            out DataSource parentDs)
        {
            // The new alias syntax must be tried first. The last branch of the old pattern accepts
            // any string without a dot, so the old pattern would also claim formulas meant for the
            // alias parser.
            var result = _regexDsParserAlias.Match(dataSourceFormula);
            if (result.Success == true)
            {
                return ParseDataSourceAlias(result, query, aliasToDsMap, out dsType, out relatedFieldName, out parentFieldKey, out parentDs);
            }

            // Old formulas name the type as a DataSourceType member (e.g. "Table.CustTable")
            // rather than the one-letter T/V/C codes.
            result = _regexDsParserOld.Match(dataSourceFormula);
            if (result.Success == true)
            {
                return ParseDataSourceNormal(result, query, out dsType, out relatedFieldName, out parentFieldKey, out parentDs);
            }

            throw new Exception(string.Format("Failed to parse data source formula '{0}'", dataSourceFormula));
        }

        /// <summary>
        /// Extracts the details of a datasource as is defined within the old datasource definition.
        /// </summary>
        /// <param name="result">The regular expression result.</param>
        /// <param name="query">The query metadata.</param>
        /// <param name="dsType">The datasource type.</param>
        /// <param name="childFieldName">The name of the child field.</param>
        /// <param name="parentFieldKey">The key of the parent field.</param>
        /// <param name="parentDs">The related datasource.</param>
        /// <returns>Datasource name on the server.</returns>
        private static string ParseDataSourceNormal(
                                            Match result,
                                            Query query,
                                            out DataSourceType dsType,
                                            out string childFieldName,
                                            out string parentFieldKey,
                                            out DataSource parentDs)
        {
            // Enum.Parse is case-sensitive here, so the type text must match a DataSourceType
            // member exactly.
            Group typeGroup = result.Groups[RegexDsParserDsType];
            if (typeGroup.Success)
            {
                dsType = (DataSourceType)Enum.Parse(typeof(DataSourceType), typeGroup.Value);
            }
            else
            {
                dsType = DataSourceType.Cache;
            }
            string tableName = result.Groups[RegexDsParserDsName].Value;

            Group childFieldNameGroup = result.Groups[RegexDsParserChildField];
            Group parentFieldGroup = result.Groups[RegexDsParserParentField];

            // Only forms with '~' fill ParentField. The dotted and plain forms yield no relation,
            // so parentDs is null.
            if (parentFieldGroup.Success)
            {
                parentFieldKey = parentFieldGroup.Value;
                childFieldName = childFieldNameGroup.Success ? childFieldNameGroup.Value : string.Empty;

                // Relation: Check to see if this datasource has a parent
                Group parentDsGroup = result.Groups[RegexDsParserDsParentDsKey];
                if (!parentDsGroup.Success)
                {
                    // Does not have a dataSources attached, datasource is primary
                    parentDs = query.PrimaryDataSource;
                }
                else
                {
                    string parentDataSource = parentDsGroup.Value;
                    // Old formulas name the parent by its short key rather than by an alias.
                    parentDs = query.GetDataSourceShortKey(parentDataSource);
                }

                // Make absolute
                parentFieldKey = string.Format("{0}.{1}", parentDs.Key, parentFieldKey);
            }
            else
            {
                parentDs = null;
                parentFieldKey = string.Empty;
                childFieldName = string.Empty;
            }

            return tableName;
        }

        /// <summary>
        /// Extracts the details of a datasource as is defined within the new datasource definition.
        /// </summary>
        /// <param name="result">The regular expression result.</param>
        /// <param name="query">The query metadata.</param>
        /// <param name="aliasToDsMap">The datasource mapping to search datasource from its alias.</param>
        /// <param name="dsType">The datasource type.</param>
        /// <param name="relatedFieldName">The name of the child field.</param>
        /// <param name="parentFieldKey">The key of the parent field.</param>
        /// <param name="parentDs">The related datasource.</param>
        /// <returns>Datasource name on the server.</returns>
        private static string ParseDataSourceAlias(
                                            Match result,
                                            Query query,
                                            Dictionary<string, DataSource> aliasToDsMap,
                                            out DataSourceType dsType,
                                            out string relatedFieldName,
                                            out string parentFieldKey,
                                            out DataSource parentDs)
        {
            string tableName = result.Groups[RegexDsParserDsName].Value;
            string typeStr = result.Groups[RegexDsParserDsType].Value;

            // The comparison is case-sensitive, so only upper-case T, V or C are accepted here.
            switch (typeStr)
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
                    // Could not find type
                    throw new Exception("Unknown dataSources type: " + typeStr);
            }

            parentDs = null;
            parentFieldKey = string.Empty;
            relatedFieldName = string.Empty;

            // This datasource is a child, we need to extract the relations
            if (result.Groups[RegexDsParserDsParentJoin].Success)
            {
                // datasource group
                Group dsGroup = result.Groups[RegexDsParserAlias];

                // Check to see if this datasource has a parent
                // Doesn't have a dataSources attached, datasource is primary
                parentDs = dsGroup.Success == false ? query.PrimaryDataSource : GetDataSourceByAlias(aliasToDsMap, dsGroup.Value);

                // Get fields
                Group fieldsGroup = result.Groups[RegexDsParserRelation];

                // "T1.Rel@..." names a relation, which is stored as the parent key.
                // "Parent~Child@..." names both fields explicitly.
                if (fieldsGroup.Success)
                {
                    string relation = fieldsGroup.Value;
                    parentFieldKey = string.Format("{0}.{1}", parentDs.Key, relation);
                }
                else
                {
                    string relatedParentKey = result.Groups[RegexDsParserParentField].Value;
                    relatedFieldName = result.Groups[RegexDsParserChildField].Value;

                    // Make absolute
                    parentFieldKey = string.Format("{0}.{1}", parentDs.Key, relatedParentKey);
                }
            }


            return tableName;
        }

        #endregion
    }
}
