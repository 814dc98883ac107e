/*
 * Narrows queries on GeneralJournalAccountEntry or GeneralJournalEntry to one company and to the
 * company areas a user may see. IsApplyRule picks out these queries, and ApplyRule sets the data
 * area to DefaultCompany when none is set before calling AddCompany, which branches on the primary
 * table. An account-entry query first gets an inner-joined GeneralJournalEntry child. Both paths
 * then reach AddCompanyGeneralJournalEntry, which builds the chain entry, then Ledger with its
 * Name ranged on the company, then UserDataAreaFilter with its User ranged on UserId, each joined
 * inner. The query is changed in place.
 */
using System;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    public class GenJrnAccountCompanyRule : IServerQueryRule
    {
        private const string GenJrnAccEntryTableName = "GeneralJournalAccountEntry";
        private const string GenJrnEntryTableName = "GeneralJournalEntry";
        private const string GenJrnEntryRelationName = "GeneralJournalEntry";
        private const string LedgerTableName = "Ledger";
        private const string LedgerRelationName = "Ledger";
        /// <summary>
        /// Ledger field that receives the company range and serves as the link to the user filter.
        /// </summary>
        private const string DataAreaFieldName = "Name";

        public string UserId { get; set; }
        public string DefaultCompany { get; set; }

        public GenJrnAccountCompanyRule(string userId, string defaultCompany)
        {
            UserId = userId;
            DefaultCompany = defaultCompany;
        }

        /// <summary>
        /// Returns false for a null query or one without a primary data source; otherwise it
        /// matches either table name, ignoring case. Unexpected errors are rethrown with the rule
        /// name in front.
        /// </summary>
        public bool IsApplyRule(Query query)
        {
            try
            {
                if (query == null)
                    return false;

                if (query.PrimaryDataSource == null)
                    return false;

                return query.PrimaryDataSource.Name.Equals(GenJrnAccEntryTableName, StringComparison.InvariantCultureIgnoreCase)
                        || query.PrimaryDataSource.Name.Equals(GenJrnEntryTableName, StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception ex)
            {
                throw new Exception("GenJrnAccountCompanyRule: Exception in IsApplyRule: " + ex.Message, ex);
            }
        }

        public bool ApplyRule(Query query)
        {
            try
            {
                // Only a null or empty data area is replaced; AddCompany then reads the company
                // back through DataAreaId.
                if (string.IsNullOrEmpty(query.DataAreaId))
                {
                    query.Attributes[AtlasQueryAttributeName.DataAreaName] = DefaultCompany;
                }

                AddCompany(query);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("GenJrnAccountCompanyRule: Exception while applying rule: " + ex.Message, ex);
            }
        }

        private void AddCompany(Query query)
        {
            string company = query.DataAreaId;
            DataSource dsTemp = query.PrimaryDataSource;

            // At most one branch runs; a primary table that matches neither name leaves the query
            // unchanged.
            if (dsTemp.Name.Equals(GenJrnAccEntryTableName, StringComparison.InvariantCultureIgnoreCase))
            {
                AddCompanyGeneraJournalAccountEntry(query, company, dsTemp);
            }
            else if (dsTemp.Name.Equals(GenJrnEntryTableName, StringComparison.InvariantCultureIgnoreCase))
            {
                AddCompanyGeneralJournalEntry(query, company, dsTemp);
            }
        }

        private void AddCompanyGeneraJournalAccountEntry(Query query, string company, DataSource dsGenJrnAccEntry)
        {
            //Check and find GeneraljournalEntry data source. Add new data source if not exists
            DataSource dsGeneralJournalEntry = dsGenJrnAccEntry.ChildDataSources.Values.FirstOrDefault(ds => ds.Name.Equals(GenJrnEntryTableName, StringComparison.InvariantCultureIgnoreCase));

            // The child is reused when present, so a query that already joins GeneralJournalEntry
            // is not joined again. A new child gets the path K.GeneralJournalEntry for a parent
            // key K.
            if (dsGeneralJournalEntry == null)
            {
                dsGeneralJournalEntry = new DataSource(DataSourceType.Normal, GenJrnEntryTableName,
                    string.Format("{0}.{1}", dsGenJrnAccEntry.Key, GenJrnEntryRelationName), string.Empty, string.Empty);
                dsGenJrnAccEntry.ChildDataSources[dsGeneralJournalEntry.Key] = dsGeneralJournalEntry;
                query.AddDataSource(dsGeneralJournalEntry);
            }

            // The join is forced to inner even on a reused child, so account entries without a
            // matching journal entry drop out.
            dsGeneralJournalEntry.JoinMode = DataSourceJoinMode.InnerJoin; //It should inner join

            // The company and user filters are attached below the journal-entry data source, so
            // the ledger is joined through it rather than directly to the account entry.
            AddCompanyGeneralJournalEntry(query, company, dsGeneralJournalEntry);
        }

        private void AddCompanyGeneralJournalEntry(Query query, string company, DataSource dsGenJrnEntry)
        {
            //Check and find Ledger data source. Add new data source if not exists
            DataSource dsLedger = dsGenJrnEntry.ChildDataSources.Values.FirstOrDefault(ds => ds.Name.Equals(LedgerTableName, StringComparison.InvariantCultureIgnoreCase));

            // The Ledger child is looked up by name, ignoring case, and reused rather than added
            // again.
            if (dsLedger == null)
            {
                dsLedger = new DataSource(DataSourceType.Normal, LedgerTableName, string.Format("{0}.{1}", dsGenJrnEntry.Key, LedgerRelationName)
                    , string.Empty, string.Empty);
                dsGenJrnEntry.ChildDataSources[dsLedger.Key] = dsLedger;
                query.AddDataSource(dsLedger);
            }

            //Inner join between GeneralJournalEntry and Ledger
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
                // An existing Name range is overwritten with the query's company rather than
                // combined with it.
                field.Value = company;
            }

            //Add relation from Ledger table to userdataarea table
            DataSource dsUserDataArea = new DataSource(DataSourceType.Normal, "UserDataAreaFilter", string.Format("{0}.{1}", dsLedger.Key, DataAreaFieldName)
                            , "DataArea", string.Empty);
            dsLedger.ChildDataSources[dsUserDataArea.Key] = dsUserDataArea;
            query.AddDataSource(dsUserDataArea);
            // The inner join plus the User range keeps only rows whose ledger Name links to a
            // UserDataAreaFilter row for UserId.
            dsUserDataArea.JoinMode = DataSourceJoinMode.InnerJoin;

            FieldString userFilter = new FieldString(UserId, dsUserDataArea, "User");
            dsUserDataArea.RangeFields[userFilter.Key] = userFilter;
        }
    }
}
