/*
 * Rewrites a server query that limits LedgerTable to total ("SUM") accounts and filters another
 * data source on a ledger-account field. IsApplyRule checks that both filters are present.
 * ApplyRule then replaces the ledger-account filter value with the account intervals that make up
 * the matching total accounts, and removes the account-type filter. Intervals are fetched by
 * building and running a separate LedgerTableInterval-to-LedgerTable query for each configured
 * company. Rows are read through field keys that are created lazily and cached in static fields
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.ServerServiceLibrary.AX;

namespace CyriRen.Atlas6.ClientServiceLibrary
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class Ax2009TotalAccountRule : IServerQueryRule
    {
        // These fields are used in the filter process
        private readonly AtlasServerService _axServerService;
        private readonly Guid _sessionId;

        /// <summary>
        /// May hold several companies separated by commas; ConvertLedgerAccountFilter runs one
        /// interval lookup per entry.
        /// </summary>
        private readonly string _company;

        // This table is added as a separate join
        private const string LEDGER_TABLE = "LedgerTable";             // Ledger account (AX tables)
        private const string ACCOUNT_TYPE_FIELD_NAME = "AccountPlType";

        /// <summary>
        /// HasAccountTypeFilter upper-cases the filter value before comparing, so "sum" or "Sum"
        /// also match this value.
        /// </summary>
        private const string TOTAL_ACCOUNT_VALUE = "SUM";

        /// <summary>
        /// GetLedgerAccountFilterField looks for this extended data type in the server's entity
        /// metadata to find the filter to rewrite.
        /// </summary>
        private const string LEDGER_ACCUNT_EXTENDED_DATATYPE = "LedgerAccount";

        /// <summary>
        /// Table of from/to account intervals that GenerateLedgerTableQuery reads for each total
        /// account.
        /// </summary>
        private const string LEDGER_TABLE_INTERVAL = "LedgerTableInterval";
        private const string FROM_ACCOUNT_FIELD_NAME = "FromAccount";
        private const string TO_ACCOUNT_FIELD_NAME = "ToAccount";
        private const string REVERSE_SIGN_FIELD_NAME = "ReverseSign";
        private const string ACCOUNT_TABLE_ID_FIELD_NAME = "AccountTableId";
        private const string ACCOUNT_REC_ID_FIELD_NAME = "AccountRecID";
        private const string ACCOUNT_NUM_FIELD_NAME = "AccountNum";
        private const string REC_ID_FIELD_NAME = "RecId";

        // Optimizes the field key creation
        private static string _fromAccountFieldKey;
        private static string _toAccountFieldKey;
        private static string _reverseSignFieldKey;

        // Optimizes the creation of the metadata since only necessary once
        private static DataSource _ledgerTableIntervalTable;

        /// <summary>
        /// Each GetTotalAccounts call overwrites the entry for its company, and the entry is read
        /// back straight away, so it holds only the latest result per company.
        /// </summary>
        private readonly Dictionary<string, IQueryResult> _totalAccountRecords = new Dictionary<string, IQueryResult>();

        public Ax2009TotalAccountRule(AtlasServerService axService, Guid sessionId, string company)
        {
            _axServerService = axService;
            _sessionId = sessionId;
            _company = company;
        }

        /// <summary>
        /// Any exception is rewrapped with the rule name and the original message, and the inner
        /// exception is kept.
        /// </summary>
        public bool IsApplyRule(ServerQuery query)
        {
            try
            {
                // Because && short-circuits, the metadata lookups in HasLedgerAccountFilter only
                // run once a SUM account-type filter has been found.
                return HasAccountTypeFilter(query) && HasLedgerAccountFilter(query);
            }
            catch (Exception ex)
            {
                throw new Exception("AX2009TotalAccountRule: Exception in IsApplyRule: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true whenever no exception occurs. ConvertLedgerAccountFilter reads the found
        /// field's value without a null check, so this expects IsApplyRule to have returned true
        /// for the same query.
        /// </summary>
        public bool ApplyRule(ServerQuery query)
        {
            try
            {
                ConvertLedgerAccountFilter(query);
                RemoveAccountTypeFilter(query);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("AX2009TotalAccountRule: Exception while applying rule: " + ex.Message, ex);
            }
        }

        private static string FromAccountFieldKey
        {
            get
            {
                // The key is built on first access from the cached LedgerTableInterval data source
                // and then reused for every row read; an empty result would be rebuilt on the next
                // access.
                return string.IsNullOrEmpty(_fromAccountFieldKey) ? _fromAccountFieldKey = Field.CreateFieldKey(FROM_ACCOUNT_FIELD_NAME, LedgerTableIntervalTable) : _fromAccountFieldKey;
            }
        }

        private static string ToAccountFieldKey
        {
            get
            {
                return string.IsNullOrEmpty(_toAccountFieldKey) ? _toAccountFieldKey = Field.CreateFieldKey(TO_ACCOUNT_FIELD_NAME, LedgerTableIntervalTable) : _toAccountFieldKey;
            }
        }

        private static string ReverseSignFieldKey
        {
            get
            {
                return string.IsNullOrEmpty(_reverseSignFieldKey) ? _reverseSignFieldKey = Field.CreateFieldKey(REVERSE_SIGN_FIELD_NAME, LedgerTableIntervalTable) : _reverseSignFieldKey;
            }
        }

        private static DataSource LedgerTableIntervalTable
        {
            // Created once with no alias and -1, and used only to derive the cached field keys; it
            // is never added to a query.
            get { return _ledgerTableIntervalTable ?? (_ledgerTableIntervalTable = DataSource.Create(DataSourceType.Table, LEDGER_TABLE_INTERVAL, "", -1)); }
        }

        public bool HasAccountTypeFilter(ServerQuery query)
        {
            var foundResult = false;

            // Every data source is scanned. The break below leaves only the inner filter loop, and
            // a match on any LedgerTable source makes the result true.
            foreach (var dataSource in query.DataSourcesDict.Values)
            {
                // the "AccountPlType" field only exists on the LedgerTable table (at least in MS Dynamics AX 2009)
                if (dataSource.Name.Equals(LEDGER_TABLE))
                {
                    foreach (var f in CompanyOperations.GetFiltersExceptDataAreaId(dataSource))
                    {
                        if (!string.IsNullOrEmpty(f.Name) && f.Name.Equals(ACCOUNT_TYPE_FIELD_NAME))
                        {
                            // The cast assumes the filter value is a string; any other type
                            // throws, and IsApplyRule wraps that exception.
                            var accountPlType = (string)f.Value;
                            if (!string.IsNullOrEmpty(accountPlType) && accountPlType.ToUpper().Equals(TOTAL_ACCOUNT_VALUE))
                            {
                                foundResult = true;
                                break;
                            }
                        }
                    }
                }
            }

            return foundResult;
        }

        /// <summary>
        /// Removes the first AccountPlType range on each LedgerTable source, whatever its value, by
        /// looking up its key in RangeFields.
        /// </summary>
        public void RemoveAccountTypeFilter(ServerQuery query)
        {
            foreach (var dataSource in query.DataSourcesDict.Values)
            {
                if (dataSource.Name.Equals(LEDGER_TABLE))
                {
                    foreach (var f in CompanyOperations.GetFiltersExceptDataAreaId(dataSource))
                    {
                        if (!string.IsNullOrEmpty(f.Name) && f.Name.Equals(ACCOUNT_TYPE_FIELD_NAME))
                        {
                            dataSource.RangeFields.Remove(f.Key);
                            break;
                        }
                    }
                }
            }
        }

        public bool HasLedgerAccountFilter(ServerQuery query)
        {
            return GetLedgerAccountFilterField(query) != null;
        }

        /// <summary>
        /// Returns a filter from a non-LedgerTable source whose field metadata has ExtendedDataType
        /// "LedgerAccount". The break exits only the inner loop, so if several sources match, the
        /// last one scanned is returned; null means no match.
        /// </summary>
        public Field GetLedgerAccountFilterField(ServerQuery query)
        {
            Field field = null;
            foreach (var dataSource in query.DataSourcesDict.Values)
            {
                if (!dataSource.Name.Equals(LEDGER_TABLE))
                {
                    var metaData = _axServerService.Entity(_sessionId, dataSource.Name, false);

                    foreach (var filter in CompanyOperations.GetFiltersExceptDataAreaId(dataSource))
                    {
                        // Indexing assumes the filter's field exists in the entity metadata and
                        // carries an ExtendedDataType attribute.
                        if (!string.IsNullOrEmpty(filter.Name) && metaData.Fields[filter.Name].Attributes["ExtendedDataType"].Equals(LEDGER_ACCUNT_EXTENDED_DATATYPE))
                        {
                            field = filter;
                            break;
                        }
                    }
                }
            }
            return field;
        }

        private IQueryResult GetTotalAccounts(AtlasServerService axService, Guid sessionId, string company, string accountFilter)
        {
            _totalAccountRecords[company] = axService.RunQuery(sessionId, GenerateLedgerTableQuery(company, accountFilter));
            return _totalAccountRecords[company];
        }

        /// <summary>
        /// Builds a PostFilter query: LedgerTableInterval limited to the company and to
        /// AccountTableId "221", joined to LedgerTable and limited there to SUM accounts, plus the
        /// caller's account filter when one is given.
        /// </summary>
        private ServerQuery GenerateLedgerTableQuery(string company, string accountFilter)
        {
            var qwa = new ServerQuery
            {
                QueryType = QueryType.PostFilter
            };

            //AOT/Tables/LedgerTableInterval
            var ledgerTableIntervalTable = DataSource.Create(DataSourceType.Table, LEDGER_TABLE_INTERVAL, "", -1);
            qwa.AddDataSource(ledgerTableIntervalTable);

            //AOT/Tables/LedgerTableInterval/Fields
            CompanyOperations.SetDataAreaId(qwa, company);
            // Outputs From/To/ReverseSign, which ConvertLedgerAccountFilter reads, and the table
            // id and record id columns used by the range and the join.
            var ledgerTableIntervalFromAccountString = FieldOutputField.Create(FROM_ACCOUNT_FIELD_NAME, Aggregation.None, false, "String", ledgerTableIntervalTable);
            ledgerTableIntervalTable.OutputFields.Add(ledgerTableIntervalFromAccountString.Key, ledgerTableIntervalFromAccountString);
            var ledgerTableIntervalToAccountString = FieldOutputField.Create(TO_ACCOUNT_FIELD_NAME, Aggregation.None, false, "String", ledgerTableIntervalTable);
            ledgerTableIntervalTable.OutputFields.Add(ledgerTableIntervalToAccountString.Key, ledgerTableIntervalToAccountString);
            var ledgerTableIntervalReverseSignEnum = FieldOutputField.Create(REVERSE_SIGN_FIELD_NAME, Aggregation.None, false, "Enum", ledgerTableIntervalTable);
            ledgerTableIntervalTable.OutputFields.Add(ledgerTableIntervalReverseSignEnum.Key, ledgerTableIntervalReverseSignEnum);
            var ledgerTableIntervalDimension1TableIdNum = FieldOutputField.Create(ACCOUNT_TABLE_ID_FIELD_NAME, Aggregation.None, false, "String", ledgerTableIntervalTable);
            ledgerTableIntervalTable.OutputFields.Add(ledgerTableIntervalDimension1TableIdNum.Key, ledgerTableIntervalDimension1TableIdNum);
            var ledgerTableIntervalAccountNumberInt = FieldOutputField.Create(ACCOUNT_REC_ID_FIELD_NAME, Aggregation.None, false, "Int64", ledgerTableIntervalTable);
            ledgerTableIntervalTable.OutputFields.Add(ledgerTableIntervalAccountNumberInt.Key, ledgerTableIntervalAccountNumberInt);

            //AOT/Tables/LedgerTableInterval/Ranges
            var dim1TableId = new FieldString("221", ledgerTableIntervalTable, ACCOUNT_TABLE_ID_FIELD_NAME);
            ledgerTableIntervalTable.RangeFields.Add(dim1TableId.Key, dim1TableId);

            //AOT/Tables/LedgerTable
            var ledgerTableDataSource = DataSource.CreateByFieldJoin(DataSourceType.Table, LEDGER_TABLE, string.Empty, ledgerTableIntervalTable, ledgerTableIntervalAccountNumberInt, REC_ID_FIELD_NAME);
            qwa.AddDataSource(ledgerTableDataSource);

            //AOT/Tables/LedgerTable/Fields
            var ledgerTableAccountString = FieldOutputField.Create(ACCOUNT_NUM_FIELD_NAME, Aggregation.None, false, "String", ledgerTableDataSource);
            ledgerTableDataSource.OutputFields.Add(ledgerTableAccountString.Key, ledgerTableAccountString);
            var ledgerTableRecIdInt = FieldOutputField.Create(REC_ID_FIELD_NAME, Aggregation.None, false, "Int64", ledgerTableDataSource);
            ledgerTableDataSource.OutputFields.Add(ledgerTableRecIdInt.Key, ledgerTableRecIdInt);

            //AOT/Tables/LedgerTable/Ranges
            var sumAccountFieldString = new FieldString(TOTAL_ACCOUNT_VALUE, ledgerTableDataSource, ACCOUNT_TYPE_FIELD_NAME);
            ledgerTableDataSource.RangeFields.Add(sumAccountFieldString.Key, sumAccountFieldString);
            if (!string.IsNullOrEmpty(accountFilter))
            {
                // The original filter text is passed through as the AccountNum range value, so any
                // range syntax it holds also applies to this lookup.
                var accountFilterField = new FieldString(accountFilter, ledgerTableDataSource, ACCOUNT_NUM_FIELD_NAME);
                ledgerTableDataSource.RangeFields.Add(accountFilterField.Key, accountFilterField);
            }

            // Registering LedgerTable as a child of the interval table nests the join under it in
            // the generated query.
            ledgerTableIntervalTable.ChildDataSources.Add(ledgerTableDataSource.Key, ledgerTableDataSource);

            return qwa;
        }

        public void ConvertLedgerAccountFilter(ServerQuery query)
        {
            var field = GetLedgerAccountFilterField(query);
            // This throws when no ledger-account filter exists, and the cast assumes a string
            // value.
            var ledgerTableFilter = (string)field.Value;
            // An empty filter leaves the query untouched, so no lookup runs.
            if (!string.IsNullOrEmpty(ledgerTableFilter))
            {
                var resultArray = new List<string>();
                // The company setting may hold several entries separated by commas. Each pass runs
                // the lookup for one company, and duplicate ranges are dropped below.
                var companies = _company.Split(',');
                foreach (var axAndLegacy in companies)
                {
                    var axQueryResult = GetTotalAccounts(_axServerService, _sessionId, axAndLegacy, ledgerTableFilter);
                    axQueryResult.InitReader();
                    while (axQueryResult.Read())
                    {
                        // For example, From "1000" and To "1999" give "1000..1999"; missing values
                        // default to empty strings, giving "..".
                        var acctEntry = axQueryResult.GetStringValue(FromAccountFieldKey, Thread.CurrentThread.CurrentCulture, "") + ".." + axQueryResult.GetStringValue(ToAccountFieldKey, Thread.CurrentThread.CurrentCulture, "");
                        var reverseSignEnum = axQueryResult.GetStringValue(ReverseSignFieldKey, Thread.CurrentThread.CurrentCulture, "");
                        // With ReverseSign "1" the entry becomes, for example, "!1000..1999".
                        if (reverseSignEnum.Equals("1"))
                            acctEntry = "!" + acctEntry; //Companies are expecting the '!' as part of the filter.

                        //Avoid repeated.
                        if (!resultArray.Contains(acctEntry))
                            resultArray.Add(acctEntry);
                    }
                }
                // Example result: "1000..1999,!2000..2999". If no company returns rows, the filter
                // value becomes an empty string.
                field.Value = String.Join(",", resultArray.ToArray());
            }
        }
    }
}
