/*
 * Narrows queries on DimensionFocusBalance to one company and to the company areas a user may see.
 * IsApplyRule picks out these queries. ApplyRule sets the data area to DefaultCompany when none is
 * set, then calls AddDimFocusBalanceCompany. That method makes sure there is an inner-joined
 * Ledger child, sets the Ledger's Name range to the query's company, and adds an inner-joined
 * UserDataAreaFilter child under it with its User range set to UserId. The passed query is changed
 * in place.
 */
using System;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    public class DimFocusBalanceCompanyRule : IServerQueryRule
    {
        private const string DimFocusBalanceTableName = "DimensionFocusBalance";
        private const string LedgerTableName = "Ledger";
        /// <summary>
        /// Relation name that is appended to the parent key to form the ledger's path (a parent key
        /// K gives K.Ledger). It is also passed as the ledger's last constructor argument.
        /// </summary>
        private const string DimFocusLedgerRelationName = "Ledger";
        private const string DataAreaFieldName = "Name";

        public string UserId { get; set; }
        public string DefaultCompany { get; set; }

        public DimFocusBalanceCompanyRule(string userid, string defaultCompany)
        {
            UserId = userid;
            DefaultCompany = defaultCompany;
        }

        public bool IsApplyRule(Query query)
        {
            return query != null && query.PrimaryDataSource != null
                && query.PrimaryDataSource.Name.Equals(DimFocusBalanceTableName, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool ApplyRule(Query query)
        {
            try
            {
                // Writes DefaultCompany into the data area attribute only when none is set, before
                // AddDimFocusBalanceCompany reads the company back through DataAreaId.
                if (string.IsNullOrEmpty(query.DataAreaId))
                {
                    query.Attributes[AtlasQueryAttributeName.DataAreaName] = DefaultCompany;
                }

                AddDimFocusBalanceCompany(query);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including one caused by a null query, is rethrown with the rule
                // name in front and the original kept as the inner exception.
                throw new Exception("DimFocusBalanceCompanyRule: Exception while applying rule: " + ex.Message, ex);
            }
        }

        private void AddDimFocusBalanceCompany(Query query)
        {
            DataSource dsDimFocusBalance = query.PrimaryDataSource;
            string company = query.DataAreaId;

            //Check any existing ledger. create new if not existed
            DataSource dsLedger = dsDimFocusBalance.ChildDataSources.Values.FirstOrDefault(ds => ds.Name.Equals(LedgerTableName, StringComparison.InvariantCultureIgnoreCase));
            // An existing Ledger child, matched by name regardless of case, is reused so the
            // ledger is not joined a second time.
            if (dsLedger == null)
            {
                dsLedger = new DataSource(DataSourceType.Normal, LedgerTableName, string.Format("{0}.{1}", dsDimFocusBalance.Key, DimFocusLedgerRelationName)
                    , string.Empty, DimFocusLedgerRelationName);
                dsDimFocusBalance.ChildDataSources.Add(dsLedger.Key, dsLedger);
                query.AddDataSource(dsLedger);
            }
            
            //Inner join between DimFocusBalance and Ledger
            dsLedger.JoinMode = DataSourceJoinMode.InnerJoin;

            //Check and update the Ledger.DataArea range
            Field field = dsLedger.RangeFields.Values.FirstOrDefault(f => f.Name.Equals(DataAreaFieldName, StringComparison.InvariantCultureIgnoreCase));
            if (field == null)
            {
                field = new FieldString(company, dsLedger, DataAreaFieldName);
                dsLedger.RangeFields[field.Key] = field;
            }
            else
            {
                // An existing Name range is overwritten, so a company already ranged on the ledger
                // gives way to the query's company.
                field.Value = company;
            }

            //Add relation from Ledger table to userdataarea table
            DataSource dsUserDataArea = new DataSource(DataSourceType.Normal, "UserDataAreaFilter", string.Format("{0}.{1}", dsLedger.Key, DataAreaFieldName)
                            , "DataArea", string.Empty);
            dsLedger.ChildDataSources[dsUserDataArea.Key] = dsUserDataArea;
            query.AddDataSource(dsUserDataArea);
            // The inner join, together with the User range below, keeps only rows whose ledger
            // Name links to a filter row for UserId.
            dsUserDataArea.JoinMode = DataSourceJoinMode.InnerJoin;

            FieldString userFilter = new FieldString(UserId, dsUserDataArea, "User");
            dsUserDataArea.RangeFields[userFilter.Key] = userFilter;
        }
    }
}
