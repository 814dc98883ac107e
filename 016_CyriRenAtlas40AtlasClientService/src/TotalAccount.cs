/*
 * Handles ledger filters involving accounts whose AccountPlType is SUM. It detects and removes an
 * AccountPlType=SUM range on LedgerTable, and it finds a range on another table whose field has
 * the LedgerAccount extended data type. It can then rewrite that range's value into the from..to
 * account intervals linked to the matching ledger accounts. The intervals come from a
 * LedgerTableInterval query joined to LedgerTable. That query runs once per company and is kept in
 * a static, lock-guarded dictionary, and ConvertLedgerAccountFilter narrows those stored rows
 * locally with FilterResult. ConvertLedgerAccountFilter needs a ledger-account filter to exist, so
 * HasLedgerAccountFilter is the check to call first.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasContracts.Contract;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary
{
    public static class TotalAccount
    {
        #region Constants
        private const string LEDGER_TABLE = "LedgerTable";
        private const string ACCOUNT_TYPE_FIELD_NAME = "AccountPlType";
        private const string TOTAL_ACCOUNT_VALUE = "SUM";
        private const string LEDGER_ACCUNT_EXTENDED_DATATYPE = "LedgerAccount";
        private const string LEDGER_TABLE_INTERVAL = "LedgerTableInterval";
        private const string FROM_ACCOUNT_FIELD_NAME = "FromAccount";
        private const string FROM_ACCOUNT_FIELD_KEY = "Table.LedgerTableInterval.FromAccount";
        private const string TO_ACCOUNT_FIELD_NAME = "ToAccount";
        private const string TO_ACCOUNT_FIELD_KEY = "Table.LedgerTableInterval.ToAccount";
        private const string REVERSE_SIGN_FIELD_NAME = "ReverseSign";
        private const string ACCOUNT_TABLE_ID_FIELD_NAME = "AccountTableId";
        private const string ACCOUNT_REC_ID_FIELD_NAME = "AccountRecID";
        private const string ACCOUNT_NUM_FIELD_NAME = "AccountNum";
        private const string REC_ID_FIELD_NAME = "RecId";
        #endregion

        /// <summary>
        /// Keyed by company as given in the query's company list; nothing in this class removes
        /// entries, so each result stays for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, IQueryResult> _totalAccountRecords = new Dictionary<string, IQueryResult>();
        private static readonly object _totalAccountRecordsLock = new object();


        /// <summary>
        /// True as soon as any LedgerTable data source has an AccountPlType range whose upper-cased
        /// value is SUM, so sum and Sum match too. The break leaves only the inner loop, which is
        /// harmless because the flag is never reset.
        /// </summary>
        public static bool HasAccountTypeFilter(IQuery query)
        {
            bool hasAccountTypeFilter = false;
            foreach (var dataSource in query.DataSources)
            {
                if (dataSource.Name.Equals(LEDGER_TABLE))
                {
                    foreach (Field field in dataSource.RangeFields.Values)
                    {
                        if (!String.IsNullOrEmpty(field.Name) && field.Name.Equals(ACCOUNT_TYPE_FIELD_NAME))
                        {
                            var value = (string) field.Value;
                            if (!String.IsNullOrEmpty(value) && value.ToUpper().Equals(TOTAL_ACCOUNT_VALUE))
                            {
                                hasAccountTypeFilter = true;
                                break;
                            }
                        }
                    }
                }
            }
            return hasAccountTypeFilter;
        }

        /// <summary>
        /// Removes at most one AccountPlType range per LedgerTable data source, whatever its value.
        /// The break is required because removing from RangeFields while enumerating its Values
        /// would make the next step of the loop throw.
        /// </summary>
        public static void RemoveAccountTypeFilter(IQuery query)
        {
            foreach (var dataSource in query.DataSources)
            {
                if (dataSource.Name.Equals(LEDGER_TABLE))
                {
                    foreach (Field field in dataSource.RangeFields.Values)
                    {
                        if (!String.IsNullOrEmpty(field.Name) && field.Name.Equals(ACCOUNT_TYPE_FIELD_NAME))
                        {
                            dataSource.RangeFields.Remove(field.Key);
                            break;
                        }
                    }
                }
            }
        }

        public static bool HasLedgerAccountFilter(IQuery query, IAtlasClientService client)
        {
            return GetLedgerAccountFilterField(query, client) != null;
        }

        /// <summary>
        /// Skips LedgerTable itself and asks the client for each other data source's table
        /// definition. It then takes the first range field whose definition has ExtendedDataType
        /// LedgerAccount. Since break leaves only the inner loop, a match in a later data source
        /// replaces an earlier one, so the last matching data source wins; null means none matched.
        /// </summary>
        public static Field GetLedgerAccountFilterField(IQuery query, IAtlasClientService client)
        {
            Field field = null;
            foreach (var dataSource in query.DataSources)
            {
                if (!dataSource.Name.Equals(LEDGER_TABLE))
                {
                    var axInstance = client.AotTable(dataSource.Name);
                    foreach (Field rangeField in dataSource.RangeFields.Values)
                    {
                        if (!String.IsNullOrEmpty(rangeField.Name))
                        {
                            var axField = axInstance.Fields[rangeField.Name];
                            if (axField.Attributes["ExtendedDataType"].Equals(LEDGER_ACCUNT_EXTENDED_DATATYPE))
                            {
                                field = rangeField;
                                break;
                            }
                        }
                    }
                }
            }
            return field;
        }

        /// <summary>
        /// Runs the interval query on the first request for a company and returns the stored result
        /// afterwards. The lock also covers the remote call, so concurrent callers wait until it
        /// finishes, even when they ask for other companies.
        /// </summary>
        private static IQueryResult GetTotalAccounts(IAtlasClientService client, string company)
        {
            lock (_totalAccountRecordsLock)
            {
                if (!_totalAccountRecords.ContainsKey(company))
                {
                    _totalAccountRecords[company] = client.QueryGetOverload(GenerateLedgerTableQuery(company), false);
                }
                return _totalAccountRecords[company];
            }
        }

        /// <summary>
        /// Builds the lookup for one company: LedgerTableInterval rows with from and to account,
        /// sign flag, account table id and record id, limited by an AccountTableId range. These are
        /// joined to LedgerTable rows limited to AccountPlType SUM. ConvertLedgerAccountFilter
        /// reuses this shape and relies on LedgerTable being the second data source added.
        /// </summary>
        private static Query GenerateLedgerTableQuery(string company)
        {
            Query query = new QueryImpl();
            query.QueryType = QueryType.SimpleList;
            query.Attributes[AtlasQueryAttributeName.CompanyList] = company;
            DataSource primaryDS = new DataSource(DataSourceType.SimpleTable, LEDGER_TABLE_INTERVAL);
            query.AddDataSource(primaryDS);
            FieldOutputField fieldOutputField = new FieldOutputField(FROM_ACCOUNT_FIELD_NAME, Aggregation.NonAggregation, false, "String", primaryDS);
            primaryDS.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            fieldOutputField = new FieldOutputField(TO_ACCOUNT_FIELD_NAME, Aggregation.NonAggregation, false, "String", primaryDS);
            primaryDS.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            fieldOutputField = new FieldOutputField(REVERSE_SIGN_FIELD_NAME, Aggregation.NonAggregation, false, "Enum", primaryDS);
            primaryDS.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            fieldOutputField = new FieldOutputField(ACCOUNT_TABLE_ID_FIELD_NAME, Aggregation.NonAggregation, false, "String", primaryDS);
            primaryDS.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            fieldOutputField = new FieldOutputField(ACCOUNT_REC_ID_FIELD_NAME, Aggregation.NonAggregation, false, "Int64", primaryDS);
            primaryDS.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            Field field = new FieldString("221", primaryDS, ACCOUNT_TABLE_ID_FIELD_NAME);
            primaryDS.RangeFields.Add(field.Key, field);
            // fieldOutputField is AccountRecID here, the last output added above, so the join
            // links AccountRecID to LedgerTable.RecId. Adding another output before this line
            // would change the join.
            DataSource linkedDS = new DataSource(DataSourceType.SimpleTable, LEDGER_TABLE, fieldOutputField,
                                                    REC_ID_FIELD_NAME, "");
            query.AddDataSource(linkedDS);
            fieldOutputField = new FieldOutputField(ACCOUNT_NUM_FIELD_NAME, Aggregation.NonAggregation, false, "String", linkedDS);
            linkedDS.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            fieldOutputField = new FieldOutputField(REC_ID_FIELD_NAME, Aggregation.NonAggregation, false, "Int64", linkedDS);
            linkedDS.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            field = new FieldString(TOTAL_ACCOUNT_VALUE, linkedDS, ACCOUNT_TYPE_FIELD_NAME);
            linkedDS.RangeFields.Add(field.Key, field);
            primaryDS.ChildDataSources.Add(linkedDS.Key, linkedDS);

            return query;
        }

        /// <summary>
        /// For each company in the comma-separated CompanyList, the generated query becomes a local
        /// filter. Its AccountTableId range is cleared, and ReverseSign is limited to 1 or 0 when
        /// invert is true or false; null adds no sign limit. LedgerTable is limited to AccountNum
        /// equal to the filter value. A null filter field makes field.Value throw, hence the
        /// precondition.
        /// </summary>
        public static void ConvertLedgerAccountFilter(Query query, AtlasClientService client, bool? invert)
        {
            var field = GetLedgerAccountFilterField(query, client);
            string company = query.Attributes[AtlasQueryAttributeName.CompanyList];
            var value = (string)field.Value;
            // An empty filter value leaves the field unchanged.
            if (!String.IsNullOrEmpty(value))
            {
                List<string> ranges = new List<string>();
                foreach (var fieldValue in company.Split(','))
                {
                    Query ledgerTableQuery = GenerateLedgerTableQuery(fieldValue);
                    var primaryDS = ledgerTableQuery.PrimaryDataSource;
                    primaryDS.RangeFields.Clear();
                    if (invert != null)
                    {
                        Field rangeField;
                        if ((bool)invert)
                        {
                            rangeField = new FieldString("1", primaryDS,
                                                                     REVERSE_SIGN_FIELD_NAME);
                        }
                        else
                        {
                            rangeField = new FieldString("0", primaryDS,
                                                                     REVERSE_SIGN_FIELD_NAME);
                        }
                        primaryDS.RangeFields.Add(rangeField.Key, rangeField);
                    }
                    // Index 1 is LedgerTable because GenerateLedgerTableQuery adds it second.
                    var linkedDS = ledgerTableQuery.DataSources[1];
                    linkedDS.RangeFields.Clear();
                    Field accountRangeField = new FieldString(value, linkedDS, ACCOUNT_NUM_FIELD_NAME);
                    linkedDS.RangeFields.Add(accountRangeField.Key, accountRangeField);
                    // The stored rows were fetched with the AccountTableId and SUM ranges already
                    // applied; FilterResult then narrows them without another server query.
                    IQueryResult result = GetTotalAccounts(client, fieldValue);
                    var filteredResult = result.FilterResult(ledgerTableQuery);
                    filteredResult.InitReader();
                    while (filteredResult.Read())
                    {
                        var fromAccount = filteredResult.GetStringValue(FROM_ACCOUNT_FIELD_KEY);
                        var toAccount = filteredResult.GetStringValue(TO_ACCOUNT_FIELD_KEY);
                        // Rows from 1000 to 1999 and from 3000 to 3999 give 1000..1999 and
                        // 3000..3999. A range already collected, including one found for another
                        // company, is kept once.
                        var range = fromAccount + ".." + toAccount;
                        if (!ranges.Contains(range))
                        {
                            ranges.Add(range);
                        }
                    }
                }
                // Replaces the filter value with the joined list, such as 1000..1999,3000..3999.
                // If no row matched for any company, the value becomes an empty string.
                field.Value = string.Join(",", ranges.ToArray());
            }
        }


    }
}
