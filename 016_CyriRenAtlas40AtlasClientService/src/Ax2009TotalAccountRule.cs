/*
 * Rewrites a query whose LedgerTable range asks for total accounts (AccountPlType = SUM), so that
 * its ledger-account range lists the account intervals behind that total. IsApplyRule checks for
 * two things: the SUM range, and a range field on another data source whose extended data type is
 * LedgerAccount. ApplyRule then converts that field and drops the SUM range. For each company, the
 * conversion builds a LedgerTableInterval query joined to LedgerTable, runs it through the client,
 * narrows the rows to the requested account number and joins the resulting from..to intervals.
 * ApplyRule expects IsApplyRule to have returned true first, because the conversion dereferences
 * the found field without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasContracts.Contract;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary
{
    public class Ax2009TotalAccountRule : IClientQueryRule
    {
        #region Private Constants

        private const string LEDGER_TABLE = "LedgerTable";
        private const string ACCOUNT_TYPE_FIELD_NAME = "AccountPlType";
        private const string TOTAL_ACCOUNT_VALUE = "SUM";
        private const string LEDGER_ACCUNT_EXTENDED_DATATYPE = "LedgerAccount";
        private const string LEDGER_TABLE_INTERVAL = "LedgerTableInterval";
        private const string FROM_ACCOUNT_FIELD_NAME = "FromAccount";
        /// <summary>
        /// Keys of the form Table.&lt;table&gt;.&lt;field&gt; are how ConvertLedgerAccountFilter
        /// reads LedgerTableInterval columns from the result reader.
        /// </summary>
        private const string FROM_ACCOUNT_FIELD_KEY = "Table." + LEDGER_TABLE_INTERVAL + ".FromAccount";
        private const string REVERSE_SIGN_FIELD_KEY = "Table." + LEDGER_TABLE_INTERVAL + ".ReverseSign";
        private const string TO_ACCOUNT_FIELD_NAME = "ToAccount";
        private const string TO_ACCOUNT_FIELD_KEY = "Table." + LEDGER_TABLE_INTERVAL + ".ToAccount";
        private const string REVERSE_SIGN_FIELD_NAME = "ReverseSign";
        private const string ACCOUNT_TABLE_ID_FIELD_NAME = "AccountTableId";
        private const string ACCOUNT_REC_ID_FIELD_NAME = "AccountRecID";
        private const string ACCOUNT_NUM_FIELD_NAME = "AccountNum";
        private const string REC_ID_FIELD_NAME = "RecId";

        #endregion

        #region Private Fields

        private readonly IAtlasClientService _client;
        
        /// <summary>
        /// Holds the last fetched total-account result for each company code. GetTotalAccounts
        /// overwrites the entry on every call, and each rule instance has its own dictionary.
        /// </summary>
        private readonly Dictionary<string, IQueryResult> _totalAccountRecords = new Dictionary<string, IQueryResult>();

        #endregion

        #region Constructor

        public Ax2009TotalAccountRule(IAtlasClientService client)
        {
            _client = client;
        }

        #endregion

        #region Interface Implementations

        public bool IsApplyRule(Query query)
        {
            try
            {
                // The short-circuit keeps the AOT lookups in HasLedgerAccountFilter from running
                // when no SUM range exists.
                return HasAccountTypeFilter(query) && HasLedgerAccountFilter(query, _client);
            }
            catch (Exception e)
            {
                // Any failure is rewrapped with the rule name, and the original exception stays
                // available as InnerException.
                throw new Exception("AX2009TotalAccountRule: Exception in IsApplyRule: " + e.Message, e);
            }
        }

        public bool ApplyRule(Query query, List<string> logs)
        {
            try
            {
                // After the conversion the SUM range is dropped, so the query filters by the
                // expanded intervals rather than by account type.
                ConvertLedgerAccountFilter(query, _client);
                RemoveAccountTypeFilter(query);
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("AX2009TotalAccountRule: Exception while applying rule: " + e.Message, e);                
            }
        }

        #endregion



        /// <summary>
        /// Returns true when any LedgerTable data source has an AccountPlType range equal to SUM
        /// ignoring case, so "sum" or "Sum" also match, while null or empty values never do. The
        /// break only leaves the inner loop, but once result is true it stays true.
        /// </summary>
        public bool HasAccountTypeFilter(IQuery query)
        {
            bool result = false;
            foreach (DataSource ds in query.DataSources)
            {
                if (ds.Name.Equals(LEDGER_TABLE))
                {
                    foreach (Field f in ds.RangeFields.Values)
                    {
                        if (!string.IsNullOrEmpty(f.Name))
                        {
                            if (f.Name.Equals(ACCOUNT_TYPE_FIELD_NAME))
                            {
                                string val = (string)f.Value;
                                if (!string.IsNullOrEmpty(val))
                                {
                                    if (val.ToUpper().Equals(TOTAL_ACCOUNT_VALUE))
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the first AccountPlType range from each LedgerTable data source, whatever its
        /// value. The break right after Remove stops enumeration of the collection that was just
        /// changed.
        /// </summary>
        public void RemoveAccountTypeFilter(IQuery query)
        {
            foreach (DataSource ds in query.DataSources)
            {
                if (ds.Name.Equals(LEDGER_TABLE))
                {
                    foreach (Field f in ds.RangeFields.Values)
                    {
                        if (!string.IsNullOrEmpty(f.Name))
                        {
                            if (f.Name.Equals(ACCOUNT_TYPE_FIELD_NAME))
                            {
                                ds.RangeFields.Remove(f.Key);
                                break;
                            }
                        }
                    }
                }
            }
        }

        public bool HasLedgerAccountFilter(IQuery query, IAtlasClientService client)
        {
            Field f_ledgerAccount = GetLedgerAccountFilterField(query, client);
            return f_ledgerAccount != null;
        }

        /// <summary>
        /// Scans every data source other than LedgerTable, loads its AOT table definition through
        /// the client and picks a range field whose ExtendedDataType attribute is LedgerAccount.
        /// The break leaves only the inner loop, so when several data sources have such a field the
        /// last one scanned is returned. Null means none was found.
        /// </summary>
        public Field GetLedgerAccountFilterField(IQuery query, IAtlasClientService client)
        {
            Field f = null;

            foreach (DataSource ds in query.DataSources)
            {
                if (!ds.Name.Equals(LEDGER_TABLE))
                {
                    // Makes one AOT lookup per non-LedgerTable data source, even when that source
                    // has no range fields.
                    Aot aot = client.AotTable(query.DataConnection.Name, ds.Name, false);
                    foreach (Field f_q in ds.RangeFields.Values)
                    {
                        if (!string.IsNullOrEmpty(f_q.Name))
                        {
                            AxField af = aot.Fields[f_q.Name];
                            if (af.Attributes["ExtendedDataType"].Equals(LEDGER_ACCUNT_EXTENDED_DATATYPE))
                            {
                                f = f_q;
                                break;
                            }
                        }
                    }
                }
            }
            return f;
        }

        #region TotalAcctsRule Implementation

        /// <summary>
        /// Runs the full total-account query for one company, with the AccountTableId and SUM
        /// ranges still in place. Records the result under that company before returning it.
        /// </summary>
        private IQueryResult GetTotalAccounts(IAtlasClientService client, string connectionName, string company)
        {
            _totalAccountRecords[company] = (IQueryResult) client.QueryGetOverload(GenerateLedgerTableQuery(connectionName, company),
                                                                          false);
            return _totalAccountRecords[company];
        }

        /// <summary>
        /// Expands the ledger-account range into total-account intervals for every company in the
        /// comma-separated DataAreaId attribute. Rows whose LedgerTable AccountNum equals the range
        /// value become FromAccount..ToAccount, prefixed with ! when ReverseSign is 1. For example,
        /// value 4000 with rows (1000, 1999, 0) and (2000, 2999, 1) becomes
        /// "1000..1999,!2000..2999". An empty range value leaves the field untouched.
        /// </summary>
        public void ConvertLedgerAccountFilter(Query query, IAtlasClientService client)
        {
            Field f_ledgerAccount = GetLedgerAccountFilterField(query, client);
            string salesCompanysCsvString = query.Attributes[AtlasQueryAttributeName.DataAreaId];
            var account = (string)f_ledgerAccount.Value;

            if (!string.IsNullOrEmpty(account))
            {
                List<string> totalAccountIntervals = new List<string>(); 
                var companies = salesCompanysCsvString.Split(',');
                foreach (string queryCompany in companies)
                {
                    // queryObj serves only as a filter description: its ranges are cleared and
                    // replaced by the single AccountNum = account range.
                    Query queryObj = GenerateLedgerTableQuery(query.DataConnection.Name, queryCompany);
                    DataSource ledgerTable_2 = queryObj.PrimaryDataSource;
                    ledgerTable_2.RangeFields.Clear();
                    // Index 1 relies on the data source list keeping insertion order, so it points
                    // at LedgerTable, the second source GenerateLedgerTableQuery adds.
                    DataSource mainAccount_2 = queryObj.DataSources[1];
                    mainAccount_2.RangeFields.Clear();

                    Field f = new FieldString(account, mainAccount_2, ACCOUNT_NUM_FIELD_NAME);
                    mainAccount_2.RangeFields.Add(f.Key, f);

                    // A fresh query runs for each company on every call, and its result is then
                    // narrowed with queryObj.
                    IQueryResult result = GetTotalAccounts(client, query.DataConnection.Name, queryCompany);
                    var queryResult2 = result.FilterResult(queryObj);
                    queryResult2.InitReader();
                    while (queryResult2.Read())
                    {
                        var interval = queryResult2.GetStringValue(FROM_ACCOUNT_FIELD_KEY) + ".." +
                                           queryResult2.GetStringValue(TO_ACCOUNT_FIELD_KEY);
                        // Only the string "1" counts as reversed; any other ReverseSign value
                        // leaves the interval unsigned.
                        bool reverseSign = queryResult2.GetStringValue(REVERSE_SIGN_FIELD_KEY).Equals("1");
                        if (reverseSign)
                            interval = "!" + interval;
                        // Intervals repeated across companies are added once, keeping first-seen
                        // order.
                        if (!totalAccountIntervals.Contains(interval))
                        {
                            totalAccountIntervals.Add(interval);
                        }
                    }
                }
                // Replaces the account number with the comma-joined interval list; if no rows
                // matched, the value becomes an empty string.
                f_ledgerAccount.Value = string.Join(",", totalAccountIntervals.ToArray());
            }
        }

        /// <summary>
        /// Builds a two-level table query for one company. LedgerTableInterval is the primary
        /// source, with FromAccount, ToAccount, ReverseSign, AccountTableId and AccountRecID
        /// outputs. LedgerTable is its child, linked through AccountRecID and RecId. The ranges
        /// limit intervals to AccountTableId "221" and to ledger accounts with AccountPlType SUM.
        /// </summary>
        private Query GenerateLedgerTableQuery(string connectionName, string company)
        {
            Query queryObj = new QueryImpl();
            queryObj.QueryType = QueryType.Table;
            queryObj.DataConnection = new DataConnection { Name = connectionName };
            queryObj.Attributes[AtlasQueryAttributeName.DataAreaId] = company;

            DataSource ledgerTable_ttids = new DataSource(DataSourceType.Table, LEDGER_TABLE_INTERVAL);
            queryObj.AddDataSource(ledgerTable_ttids);

            FieldOutputField fromAccountFieldOut = new FieldOutputField(FROM_ACCOUNT_FIELD_NAME, Aggregation.None, false, "String", ledgerTable_ttids);
            ledgerTable_ttids.OutputFields.Add(fromAccountFieldOut.Key, fromAccountFieldOut);

            FieldOutputField toAccountFieldOut = new FieldOutputField(TO_ACCOUNT_FIELD_NAME, Aggregation.None, false, "String", ledgerTable_ttids);
            ledgerTable_ttids.OutputFields.Add(toAccountFieldOut.Key, toAccountFieldOut);

            FieldOutputField reverseSignFieldOut = new FieldOutputField(REVERSE_SIGN_FIELD_NAME, Aggregation.None, false, "Enum", ledgerTable_ttids);
            ledgerTable_ttids.OutputFields.Add(reverseSignFieldOut.Key, reverseSignFieldOut);

            FieldOutputField accountTableIdFieldOut = new FieldOutputField(ACCOUNT_TABLE_ID_FIELD_NAME, Aggregation.None, false, "String", ledgerTable_ttids);
            ledgerTable_ttids.OutputFields.Add(accountTableIdFieldOut.Key, accountTableIdFieldOut);

            FieldOutputField accountRecIdFieldOut = new FieldOutputField(ACCOUNT_REC_ID_FIELD_NAME, Aggregation.None, false, "Int64", ledgerTable_ttids);
            ledgerTable_ttids.OutputFields.Add(accountRecIdFieldOut.Key, accountRecIdFieldOut);

            Field fieldValue = new FieldString("221", ledgerTable_ttids, ACCOUNT_TABLE_ID_FIELD_NAME);
            ledgerTable_ttids.RangeFields.Add(fieldValue.Key, fieldValue);

            DataSource mainAccount = new DataSource(DataSourceType.Table, LEDGER_TABLE, accountRecIdFieldOut, REC_ID_FIELD_NAME, string.Empty);
            queryObj.AddDataSource(mainAccount);

            FieldOutputField accountNumFieldOut = new FieldOutputField(ACCOUNT_NUM_FIELD_NAME, Aggregation.None, false, "String", mainAccount);
            mainAccount.OutputFields.Add(accountNumFieldOut.Key, accountNumFieldOut);

            FieldOutputField recIdFieldOut = new FieldOutputField(REC_ID_FIELD_NAME, Aggregation.None, false, "Int64", mainAccount);
            mainAccount.OutputFields.Add(recIdFieldOut.Key, recIdFieldOut);

            fieldValue = new FieldString(TOTAL_ACCOUNT_VALUE, mainAccount, ACCOUNT_TYPE_FIELD_NAME);
            mainAccount.RangeFields.Add(fieldValue.Key, fieldValue);

            // Registering LedgerTable as a child of LedgerTableInterval nests the join. Its
            // separate AddDataSource call is what the index 1 lookup in ConvertLedgerAccountFilter
            // depends on.
            ledgerTable_ttids.ChildDataSources.Add(mainAccount.Key, mainAccount);

            return queryObj;
        }

        #endregion

    }
}
