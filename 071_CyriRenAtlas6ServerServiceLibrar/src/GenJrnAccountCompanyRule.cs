/*
 * Limits general journal queries to one company and to the rows the calling user may see. The rule
 * acts when the primary source is GeneralJournalAccountEntry or GeneralJournalEntry. ApplyRule
 * fills in DefaultCompany if the query has no data-area id, then AddCompany picks a path by
 * primary table. An account-entry query first gets an inner-joined GeneralJournalEntry child and
 * then takes the entry-query path on that child. Both paths end with entry → Ledger (Name =
 * company) → UserDataAreaFilter (User = UserId), all inner joins.
 */
using System;
using System.Linq;

using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    public class GenJrnAccountCompanyRule : IServerQueryRule
    {
        private const string GenJrnAccEntryTableName = "GeneralJournalAccountEntry";
        private const string GenJrnEntryTableName = "GeneralJournalEntry";
        private const string GenJrnEntryRelationName = GenJrnEntryTableName;
        private const string LedgerTableName = "Ledger";
        /// <summary>
        /// The Ledger relation is looked up under the table's own name.
        /// </summary>
        private const string LedgerRelationName = LedgerTableName;
        /// <summary>
        /// Field on Ledger that holds the company id and links the ledger to the user filter table.
        /// </summary>
        private const string DataAreaFieldName = "Name";

        public string UserId { get; set; }
        public string DefaultCompany { get; set; }

        public GenJrnAccountCompanyRule(string userId, string defaultCompany)
        {
            UserId = userId;
            DefaultCompany = defaultCompany;
        }
        public bool IsApplyRule(ServerQuery query)
        {
            try
            {
                // The null checks return false instead of throwing, so a query without a primary
                // source is simply skipped by this rule.
                if (query == null)
                {
                    return false;
                }
                if (query.PrimaryDataSource == null)
                {
                    return false;
                }

                // Either journal table qualifies, and the names are matched ignoring case.
                return query.PrimaryDataSource.Name.Equals(GenJrnAccEntryTableName, StringComparison.InvariantCultureIgnoreCase) || query.PrimaryDataSource.Name.Equals(GenJrnEntryTableName, StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception exc)
            {
                // Wraps any failure in an exception that names the rule and method, keeping the
                // original as inner exception.
                throw new Exception("GenJrnAccountCompanyRule: Exception in IsApplyRule: " + exc.Message, exc);
            }
        }

        public bool ApplyRule(ServerQuery query)
        {
            try
            {
                // An existing company is kept; only a null or empty id is replaced by
                // DefaultCompany before the join code reads it back.
                if (string.IsNullOrEmpty(CompanyOperations.GetDataAreaId(query)))
                {
                    CompanyOperations.SetDataAreaId(query, DefaultCompany);
                }
                AddCompany(query);

                return true;
            }
            catch (Exception exc)
            {
                throw new Exception("GenJrnAccountCompanyRule: Exception while applying rule: " + exc.Message, exc);
            }
        }

        private void AddCompany(ServerQuery query)
        {
            // Read after ApplyRule's defaulting step, so it holds either the query's own company
            // or DefaultCompany.
            var company = CompanyOperations.GetDataAreaId(query);

            var dsMain = query.PrimaryDataSource;
            // If the primary table matches neither name, nothing is added; IsApplyRule rules that
            // case out when it is checked first.
            if (dsMain.Name.Equals(GenJrnAccEntryTableName, StringComparison.InvariantCultureIgnoreCase))
            {
                AddCompanyGeneraJournalAccountEntry(query, company, dsMain);
            }
            else if (dsMain.Name.Equals(GenJrnEntryTableName, StringComparison.InvariantCultureIgnoreCase))
            {
                AddCompanyGeneralJournalEntry(query, company, dsMain);
            }
        }

        private void AddCompanyGeneraJournalAccountEntry(ServerQuery query, string company, DataSource dsGenJrnAccEntry)
        {
            // Reuses an existing journal entry join, found by name ignoring case, instead of
            // adding a second one.
            var dsGenJrnEntry = dsGenJrnAccEntry.ChildDataSources.Values.FirstOrDefault(ds => ds.Name.Equals(GenJrnEntryTableName, StringComparison.InvariantCultureIgnoreCase));

            if (dsGenJrnEntry == null)
            {
                dsGenJrnEntry = DataSource.CreateByRelationJoin(DataSourceType.Table, GenJrnEntryTableName, new FieldRelation(dsGenJrnAccEntry, GenJrnEntryTableName), dsGenJrnAccEntry);
                dsGenJrnAccEntry.ChildDataSources[dsGenJrnEntry.Key] = dsGenJrnEntry;
                query.AddDataSource(dsGenJrnEntry);
            }
            // Set to inner join even when reused, so account entries with no journal entry are
            // dropped from the result.
            dsGenJrnEntry.JoinMode = DataSourceJoinMode.InnerJoin;

            // Here the journal entry child, not the primary source, becomes the parent of the
            // Ledger join.
            AddCompanyGeneralJournalEntry(query, company, dsGenJrnEntry);
        }

        private void AddCompanyGeneralJournalEntry(ServerQuery query, string company, DataSource dsGenJrnEntry)
        {
            // For an entry query dsGenJrnEntry is the primary source; for an account-entry query
            // it is the child joined in the step above.
            var dsLedger = dsGenJrnEntry.ChildDataSources.Values.FirstOrDefault(ds => ds.Name.Equals(LedgerTableName, StringComparison.InvariantCultureIgnoreCase));

            if (dsLedger == null)
            {
                FieldRelation fr = new FieldRelation(dsGenJrnEntry, LedgerRelationName);
                dsLedger = DataSource.CreateByRelationJoin(DataSourceType.Table, LedgerTableName, fr, dsGenJrnEntry);
                dsGenJrnEntry.ChildDataSources[dsLedger.Key] = dsLedger;
                query.AddDataSource(dsLedger);
            }

            // Inner join even on a reused ledger, so entries without a matching ledger are
            // dropped.
            dsLedger.JoinMode = DataSourceJoinMode.InnerJoin;

            // An existing Name range gets the company value instead of a second range being added.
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
