/*
 * Expands a total-account range on MainAccount. When a MainAccount range asks for Type Total and
 * some range field holds a main account number, ApplyRule replaces that field's value with the
 * totalling intervals of the matching account and drops the Type range. The intervals come from a
 * three-level query, run once per company named in the query's DataAreaId:
 * DimensionAttributeValueTotallingCriteria, then DimensionAttributeValue, then the
 * DimAttributeMainAccount map. Most members are static, and fetched results go into a static
 * dictionary shared by all instances and written under a lock. ApplyRule expects IsApplyRule to
 * have returned true, since the conversion uses the found field without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasContracts.Contract;
using DataSource = CyriRen.Atlas40.AtlasCommon.Type.DataSource;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary
{
    public class Ax2012TotalAccountRule : IClientQueryRule
    {
        private readonly IAtlasClientService _client;
        private const string MainAccountTableName = "MainAccount";
        private const string AccountTypeFieldName = "Type";
        private const string AccountTypeTotalCriteria = "Total";
        private const string MainAccountNumEdtName = "MainAccountNum";
        private const string DimAttributeValueTotallingCriteriaTableName = "DimensionAttributeValueTotallingCriteria";
        private const string FromValueFieldName = "FromValue";
        private const string ToValueFieldName = "ToValue";
        private const string InvertTotalSignFieldName = "InvertTotalSign";
        private const string DimensionAttributeValueFieldName = "DimensionAttributeValue";
        private const string DimAttributeValueTableName = "DimensionAttributeValue";
        private const string DimAttributeValueRecIdField = "RecId";
        private const string DimAttributeValueEntityInstanceField = "EntityInstance";
        private const string DimAttributeMainAccountTableName = "DimAttributeMainAccount";
        private const string DimAttributeMainAccountKeyField = "Key";
        private const string DimAttributeMainAccountValueField = "Value";

        private const string FromValueFieldKey = "Table." + DimAttributeValueTotallingCriteriaTableName + "." + FromValueFieldName;
        private const string ToValueFieldKey = "Table." + DimAttributeValueTotallingCriteriaTableName + "." + ToValueFieldName;
        private const string InvertTotalSignFieldKey = "Table." + DimAttributeValueTotallingCriteriaTableName + "." + InvertTotalSignFieldName;

        /// <summary>
        /// Static, so the dictionary is shared across every rule instance and thread, and writes go
        /// through lock(_totalAccountRecords). Entries are keyed by company and overwritten on each
        /// fetch.
        /// </summary>
        private static readonly Dictionary<string, IQueryResult> _totalAccountRecords = new Dictionary<string, IQueryResult>();

        public Ax2012TotalAccountRule(IAtlasClientService client)
        {
            _client = client;
        }

        public bool IsApplyRule(Query query)
        {
            try
            {
                // The short-circuit skips the AOT lookups in GetMainAccountFilterField when no
                // Total range exists.
                return HasAccountTypeFilter(query) && HasMainAccountFilterField(query, _client);
            }
            catch (Exception e)
            {
                throw new Exception("AX2012TotalAccountRule: Exception in IsApplyRule: " + e.Message, e);
            }
        }

        public bool ApplyRule(Query query, List<string> logs)
        {
            try
            {
                ConvertMainAccountFilter(query, _client);
                RemoveAccountTypeFilter(query);
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("AX2012TotalAccountRule: Exception while applying rule: " + e.Message, e);
            }
        }

        /// <summary>
        /// True when any MainAccount data source has a Type range equal to Total, ignoring case
        /// under the invariant culture, so "TOTAL" also matches. A non-string value becomes null
        /// through the as cast and never matches.
        /// </summary>
        private static bool HasAccountTypeFilter(Query query)
        {
            return (from ds in query.DataSources.Where(ds => ds.Name.Equals(MainAccountTableName))
                    let f = ds.RangeFields.Values.FirstOrDefault(
                            filter => filter.Name.Equals(AccountTypeFieldName)
                            && string.Equals(AccountTypeTotalCriteria, filter.Value as string, StringComparison.InvariantCultureIgnoreCase)
                            )
                    where f != null
                    select f).Any();
        }

        private static bool HasMainAccountFilterField(Query query, IAtlasClientService client)
        {
            return GetMainAccountFilterField(query, client) != null;
        }

        /// <summary>
        /// Walks every range field of the query and loads the AOT definition of its data source by
        /// DsName, once per DataSourceKey. Returns the first field typed with the MainAccountNum
        /// extended data type or looking up from DimAttributeMainAccount, or null when nothing
        /// matches. Unlike the LedgerTable-based rule, this scan examines MainAccount's own ranges
        /// too.
        /// </summary>
        public static Field GetMainAccountFilterField(Query query, IAtlasClientService client)
        {
            var mainAccountAots = new Dictionary<string, AtlasCommon.AxType.Aot>();

            // The foreach casts each range field to FieldString, so a range field of another type
            // throws InvalidCastException.
            foreach (FieldString field in query.GetRangeFields())
            {
                AtlasCommon.AxType.Aot mainAccountAot;
                if (!mainAccountAots.TryGetValue(field.DataSourceKey, out mainAccountAot))
                {
                    mainAccountAot = client.AotByName(query.DataConnection.Name, field.DsName);
                    mainAccountAots[field.DataSourceKey] = mainAccountAot;
                }

                // A data source without an AOT definition ends the whole search with null, even if
                // later fields would match.
                if (mainAccountAot == null) return null;

                // Fields absent from the AOT definition are skipped instead of being indexed.
                if (mainAccountAot.Fields.ContainsKey(field.Name))
                {
                    string extendedDataTypeName;
                    string lookUpSourceName;

                    AtlasCommon.AxType.AxField axField = mainAccountAot.Fields[field.Name];
                    if (axField.Attributes.TryGetValue("ExtendedDataType", out extendedDataTypeName) &&
                        extendedDataTypeName.Equals(MainAccountNumEdtName)) //if the field is main account range
                    {
                        return field;
                    }
                    if (axField.Attributes.TryGetValue("LookupSource", out lookUpSourceName) &&
                        lookUpSourceName.Equals(DimAttributeMainAccountTableName)) //if the field is dimension attribute
                    {
                        return field;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes only the first Type range of the first MainAccount data source, whatever its
        /// value. A query lacking either one is left unchanged.
        /// </summary>
        public static void RemoveAccountTypeFilter(Query query)
        {
            DataSource mainAccountDataSource =
                query.DataSources.FirstOrDefault(ds => ds.Name.Equals(MainAccountTableName));

            if (mainAccountDataSource != null)
            {                
                Field accountTypeFilterField = mainAccountDataSource.RangeFields.Values.FirstOrDefault(@field => @field.Name.Equals(AccountTypeFieldName));
                if (accountTypeFilterField != null)
                {
                    mainAccountDataSource.RangeFields.Remove(accountTypeFilterField.Key);
                }
            }
        }

        #region TotalAcctsRule Implementation
        /// <summary>
        /// Builds a three-level query for one company. The primary source is
        /// DimensionAttributeValueTotallingCriteria, with outputs FromValue, ToValue,
        /// InvertTotalSign and DimensionAttributeValue. Below it, DimensionAttributeValue is linked
        /// from that field to RecId. Below that, the DimAttributeMainAccount map is linked from
        /// EntityInstance to Key, outputs Value and is restricted to Type Total.
        /// </summary>
        private static Query GenerateMainAccountQuery(string connectionName, string company)
        {
            Query queryObj = new QueryImpl();
            queryObj.QueryType = QueryType.Table;
            queryObj.DataConnection = new DataConnection { Name = connectionName };
            queryObj.Attributes[AtlasQueryAttributeName.DataAreaId] = company;

            DataSource dimAttrValueTotallingCriteria = new DataSource(DataSourceType.Table, DimAttributeValueTotallingCriteriaTableName);
            queryObj.AddDataSource(dimAttrValueTotallingCriteria);

            var fromValueFieldOut = new FieldOutputField(FromValueFieldName, Aggregation.None, false, "String", dimAttrValueTotallingCriteria); 
            var toValueFieldOut = new FieldOutputField(ToValueFieldName, Aggregation.None, false, "String", dimAttrValueTotallingCriteria);
            var invertTotalSignFieldOut = new FieldOutputField(InvertTotalSignFieldName, Aggregation.None, false, "Enum", dimAttrValueTotallingCriteria);
            var dimAttrValueField = new FieldOutputField(DimensionAttributeValueFieldName, Aggregation.None, false, "Int64", dimAttrValueTotallingCriteria);

            dimAttrValueTotallingCriteria.OutputFields[fromValueFieldOut.Key] = fromValueFieldOut;
            dimAttrValueTotallingCriteria.OutputFields[toValueFieldOut.Key] = toValueFieldOut;
            dimAttrValueTotallingCriteria.OutputFields[invertTotalSignFieldOut.Key] = invertTotalSignFieldOut;
            dimAttrValueTotallingCriteria.OutputFields[dimAttrValueField.Key] = dimAttrValueField;

            DataSource dimAttrValue = new DataSource(DataSourceType.Table, DimAttributeValueTableName, dimAttrValueField.Key, DimAttributeValueRecIdField, "");
            queryObj.AddDataSource(dimAttrValue);

            var dimAttrValueRecIdField = new FieldOutputField(DimAttributeValueRecIdField, Aggregation.None, false, "Int64", dimAttrValue);
            var dimAttrValueEntityInstanceField = new FieldOutputField(DimAttributeValueEntityInstanceField, Aggregation.None, false, "Int64", dimAttrValue);
            dimAttrValue.OutputFields[dimAttrValueRecIdField.Key] = dimAttrValueRecIdField;
            dimAttrValue.OutputFields[dimAttrValueEntityInstanceField.Key] = dimAttrValueEntityInstanceField;

            DataSource dimAttrMainAccount = new DataSource(DataSourceType.Map, DimAttributeMainAccountTableName,
                                                           dimAttrValueEntityInstanceField.Key, DimAttributeMainAccountKeyField, "");
            queryObj.AddDataSource(dimAttrMainAccount);

            FieldOutputField dimAttrMainAccountValueField = new FieldOutputField(DimAttributeMainAccountValueField, Aggregation.None, false, "String", dimAttrMainAccount);
            dimAttrMainAccount.OutputFields[dimAttrMainAccountValueField.Key] = dimAttrMainAccountValueField;

            var accTypeTotalField = new FieldString(AccountTypeTotalCriteria, dimAttrMainAccount, AccountTypeFieldName);
            dimAttrMainAccount.RangeFields[accTypeTotalField.Key] = accTypeTotalField;

            // Child links are set bottom-up. The AddDataSource order (criteria, value, map) is
            // what makes DataSources[2] the map in ConvertMainAccountFilter.
            dimAttrValue.ChildDataSources[dimAttrMainAccount.Key] = dimAttrMainAccount;

            dimAttrValueTotallingCriteria.ChildDataSources[dimAttrValue.Key] = dimAttrValue;

            return queryObj;
        }


        /// <summary>
        /// Runs the total-account query outside the lock and then stores it under the company. The
        /// lock covers only the dictionary write, and the method returns the object just fetched,
        /// not a read-back.
        /// </summary>
        private static IQueryResult GetTotalAccounts(IAtlasClientService client, string connectionName, string company)
        {
            var result = (IQueryResult)client.QueryGetOverload(GenerateMainAccountQuery(connectionName, company), false);
            lock (_totalAccountRecords)
            {
                _totalAccountRecords[company] = result;
            }
            return result;
        }

        /// <summary>
        /// For each company in DataAreaId, rows whose DimAttributeMainAccount Value equals the
        /// range value become FromValue..ToValue, prefixed with ! when InvertTotalSign is 1.
        /// Distinct intervals are then joined with commas. For example, value 6000 with rows (6100,
        /// 6199, 0) and (6200, 6299, 1) gives "6100..6199,!6200..6299". An empty range value leaves
        /// the field unchanged.
        /// </summary>
        public static void ConvertMainAccountFilter(Query query, IAtlasClientService client)
        {
            Field f_mainAccount = GetMainAccountFilterField(query, client);
            // A null DataAreaId becomes "", which Split turns into a single empty company name, so
            // one query still runs with an empty company.
            string salesCompanysCsvString = query.DataAreaId ?? string.Empty;
            var account = (string)f_mainAccount.Value;

            if (!string.IsNullOrEmpty(account))
            {
                List<string> totalAccounts = new List<string>(); 
                var companys = salesCompanysCsvString.Split(',');
                foreach (string queryCompany in companys)
                {
                    var queryObj = GenerateMainAccountQuery(query.DataConnection.Name, queryCompany);
                    DataSource dimAttr = queryObj.PrimaryDataSource;
                    dimAttr.RangeFields.Clear();
                    // Index 2 is the DimAttributeMainAccount map, the third source
                    // GenerateMainAccountQuery adds. Clearing its ranges drops Type Total from
                    // this filter object before the account Value range is added.
                    DataSource dimAttributeMainAccountDataSource = queryObj.DataSources[2];
                    dimAttributeMainAccountDataSource.RangeFields.Clear();

                    var f = new FieldString(account, dimAttributeMainAccountDataSource, DimAttributeMainAccountValueField);
                    dimAttributeMainAccountDataSource.RangeFields.Add(f.Key, f);

                    // Each conversion runs a new query per company, and the fetched rows are then
                    // narrowed with queryObj.
                    var result = GetTotalAccounts(client, query.DataConnection.Name, queryCompany);
                    var queryResult2 = result.FilterResult(queryObj);
                    queryResult2.InitReader();
                    while (queryResult2.Read())
                    {
                        var interval = string.Format("{0}..{1}",
                                           queryResult2.GetStringValue(FromValueFieldKey), queryResult2.GetStringValue(ToValueFieldKey));
                        // Only the string "1" counts as inverted; any other InvertTotalSign value
                        // leaves the interval unsigned.
                        bool reverseSign = queryResult2.GetStringValue(InvertTotalSignFieldKey).Equals("1");
                        if (reverseSign)
                            interval = string.Format("!{0}", interval);
                        // Intervals repeated across companies are added once, keeping first-seen
                        // order.
                        if (!totalAccounts.Contains(interval))
                        {
                            totalAccounts.Add(interval);
                        }
                    }
                }
                // The account number is replaced by the comma-joined list, which is an empty
                // string when no rows matched.
                f_mainAccount.Value = string.Join(",", totalAccounts.ToArray());
            }
        }
        #endregion
    }
}
