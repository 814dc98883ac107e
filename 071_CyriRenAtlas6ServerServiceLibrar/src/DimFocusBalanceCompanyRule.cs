/*
 * Narrows queries over DimensionFocusBalance to one company and to the rows the calling user may
 * see. ApplyRule first gives the query DefaultCompany when it carries no data-area id. It then
 * makes sure the primary source has an inner-joined Ledger child whose Name range equals that
 * company. Under the ledger it inner-joins UserDataAreaFilter, linked through Name and DataArea
 * and ranged on User = UserId. ApplyRule reads PrimaryDataSource without a null check, so it
 * relies on IsApplyRule having returned true.
 */
using System;
using System.Linq;

using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    public class DimFocusBalanceCompanyRule : IServerQueryRule
    {
        private const string DimFocusBalanceTableName = "DimensionFocusBalance";
        private const string LedgerTableName = "Ledger";
        /// <summary>
        /// The relation from the balance table to Ledger is looked up under the same name as the
        /// table itself.
        /// </summary>
        private const string DimFocusLedgerRelationName = LedgerTableName;
        /// <summary>
        /// Ledger field that is compared with the company id and also links the ledger to the user
        /// filter table.
        /// </summary>
        private const string DataAreaFieldName = "Name";


        public string UserId { get; set; }
        public string DefaultCompany { get; set; }

        public DimFocusBalanceCompanyRule(string userid, string defaultCompany)
        {
            UserId = userid;
            DefaultCompany = defaultCompany;
        }
        public bool IsApplyRule(ServerQuery query)
        {
            // A null query or a missing primary source yields false instead of throwing; the table
            // name is matched ignoring case.
            return query != null && query.PrimaryDataSource != null && query.PrimaryDataSource.Name.Equals(DimFocusBalanceTableName, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool ApplyRule(ServerQuery query)
        {
            try
            {
                // The company is defaulted only when the id is null or empty; an existing id is
                // kept and read back by the join code below.
                if (string.IsNullOrEmpty(CompanyOperations.GetDataAreaId(query)))
                {
                    CompanyOperations.SetDataAreaId(query, DefaultCompany);
                }

                AddDimFocusBalanceCompany(query);

                return true;
            }
            catch (Exception exc)
            {
                // Wraps any failure in an exception that names the rule and keeps the original as
                // inner exception.
                throw new Exception("DimFocusBalanceCompanyRule: Exception while applying rule: " + exc.Message, exc);
            }
        }

        private void AddDimFocusBalanceCompany(ServerQuery query)
        {
            var dsMain = query.PrimaryDataSource;
            var company = CompanyOperations.GetDataAreaId(query);

            // Reuses a Ledger join the caller may already have added, found by name ignoring case,
            // so the ledger is not joined twice.
            var dsLedger = dsMain.ChildDataSources.Values.FirstOrDefault(ds => ds.Name.Equals(LedgerTableName, StringComparison.InvariantCultureIgnoreCase));

            if (dsLedger == null)
            {
                dsLedger = DataSource.CreateByRelationJoin(DataSourceType.Table, LedgerTableName, new FieldRelation(dsMain, DimFocusLedgerRelationName), dsMain);
                dsMain.ChildDataSources.Add(dsLedger.Key, dsLedger);
                query.AddDataSource(dsLedger);
            }
            // Set to inner join even on a reused source, so balances without a matching ledger are
            // dropped from the result.
            dsLedger.JoinMode = DataSourceJoinMode.InnerJoin;

            // An existing Name range on the ledger gets the company value instead of a second
            // range being added, so any caller value is replaced.
            var userDataAreaField = CompanyOperations.GetFiltersExceptDataAreaId(dsLedger).FirstOrDefault(f => f.Name.Equals(DataAreaFieldName, StringComparison.InvariantCultureIgnoreCase));
            if (userDataAreaField == null)
            {
                userDataAreaField = new FieldString(company, dsLedger, DataAreaFieldName);
                dsLedger.RangeFields[userDataAreaField.Key] = userDataAreaField;
            }
            else
            {
                userDataAreaField.Value = company;
            }

            // Rows survive only where UserDataAreaFilter holds a row whose DataArea matches the
            // ledger's Name and whose User equals UserId.
            var userDataAreaFilter = DataSource.CreateByFieldJoin(DataSourceType.Table, "UserDataAreaFilter", DataAreaFieldName, dsLedger, "DataArea");
            dsLedger.ChildDataSources.Add(userDataAreaFilter.Key, userDataAreaFilter);
            userDataAreaFilter.JoinMode = DataSourceJoinMode.InnerJoin;

            var userDataAreaFilterUser = new FieldString(UserId, userDataAreaFilter, "User");
            userDataAreaFilter.RangeFields[userDataAreaFilterUser.Key] = userDataAreaFilterUser;

            query.AddDataSource(userDataAreaFilter);
        }
    }
}
