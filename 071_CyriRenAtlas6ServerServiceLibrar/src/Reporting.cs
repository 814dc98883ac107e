/*
 * Runs report queries against Dynamics AX through the session's Business Connector object, holding
 * the session's AxaptaLock for the whole run. RunQuery splits a non-cross-company query into one
 * deep copy per listed company. For each copy it applies the platform's account rules, adds
 * joining fields, resolves IDs, switches the AX default company if needed, checks read rights, and
 * runs a QueryRun; a finally block restores the default company. The per-company results are
 * merged into one QueryResult, which is re-aggregated when a field sums or counts and the query is
 * not cross-company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.Query;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ServerServiceLibrary.AX.ResultExtractor;
using CyriRen.Atlas6.ServerServiceLibrary.AX.Security;
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    class Reporting:IReporting
    {
        public Reporting(AtlasServerService atlasServerService)
        {
            AtlasServerService = atlasServerService;
        }

        AtlasServerService AtlasServerService { get; set; }      

        /// <summary>
        /// A non-cross-company query with data area id "DAT,CEU" becomes two copies, one set to
        /// "DAT" and one to "CEU"; an empty id splits into one empty entry, giving one copy. A
        /// cross-company query is returned as-is in a one-item list.
        /// </summary>
        private List<IServerQuery> ExpandCompanyQueryList(IServerQuery query)
        {
           
            var serverQuerys = new List<IServerQuery>();
            if (!query.IsCrossCompany(AtlasServerService.GetDataPlatform()))
            {
                foreach (string dataareaid in CompanyOperations.GetDataAreaId(query).Split(',').ToList())
                {
                    // Each company gets its own copy, so SetDataAreaId and later preprocessing do
                    // not change the caller's query.
                    IServerQuery serverQuery = ObjectCopier.Clone(query as ServerQuery);
                    CompanyOperations.SetDataAreaId(serverQuery, dataareaid);
                    serverQuerys.Add(serverQuery);
                }
            }
            else
            {
                 serverQuerys.Add(query);
            }
            return serverQuerys;
        }

        #region IReporting Members

        public IQueryResult RunQuery(Guid sessionId, IServerQuery serverQuery)
        {
            // The session registered under sessionId must be an AxServerSession, or the cast
            // throws.
            var serverSession = (AxServerSession)AtlasServerService.GetServerSession(sessionId);
            var queryResultList = new List<IQueryResult>();
            QueryResult queryResult;

            // The lock spans the whole loop, so no other call on this session's Axapta object can
            // interleave with a default-company switch and its restore.
            lock (serverSession.AxaptaLock)
            {
                Axapta axapta = serverSession.AxObj;

                foreach (IServerQuery query in ExpandCompanyQueryList(serverQuery))
                {
                    // Becomes false only when the specified company is still unknown after
                    // reloading the company list; the query is then skipped and an empty result is
                    // added.
                    bool ApplysomeRule = true;

                    //Step 1 : Metric must be pre-processed before process aggregates and default_Dimension: 'ResolveField'
                    //Step 2 : Resolving of field id. QueryResult will be indexed based on resolved field only (index) not the value or text
                    TransactionLog transactionLog = new TransactionLog();
                    PreprocessQuery(query as Common.PCL.Query.ServerQuery, serverSession.UserID, sessionId, transactionLog);                   

                    // Joining fields are added before ResolveIDs runs, so they are already part of
                    // the query when IDs are resolved.
                    ServerUtility.AddJoiningFieldsToQuery(axapta, query);
                    ServerUtility.ResolveIDs(query, axapta);


                    //Start process MultiCompany Query
                    bool isNeedSetCompany = false;
                    // companyDefaultGet starts as the session's default company and becomes the
                    // target company if a switch happens; the read check below uses it.
                    string companyDefaultGet = AtlasServerService.CompanyDefaultGet(sessionId);
                    string oldCompanyDefault = null;
                    string companySpecify = CompanyOperations.GetDataAreaId(query);
                    if(!string.IsNullOrEmpty(companySpecify))
                    {
                        // A switch is needed only for a non-cross-company query whose company
                        // differs from the default, ignoring case.
                        if (!query.IsCrossCompany(AtlasServerService.GetDataPlatform()) && !companyDefaultGet.Equals(companySpecify, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The membership check uses the upper-cased company id.
                            if (AtlasServerService.CompaniesList.Contains(companySpecify.ToUpper()))
                            {
                                using(AxaptaObject axAppl = axapta.GetObject("Appl"))
                                {
                                    // The old default is kept, and isNeedSetCompany is set, so the
                                    // finally block can switch back.
                                    oldCompanyDefault = companyDefaultGet;
                                    companyDefaultGet = companySpecify;
                                    axAppl.Call("setDefaultCompany", companyDefaultGet);
                                    isNeedSetCompany = true;
                                }
                            }
                            else
                            {
                                //Company Load for new company list from database
                                AtlasServerService.CompanyLoad(sessionId);

                                if (AtlasServerService.CompaniesList.Contains(companySpecify.ToUpper()))
                                {
                                    using(AxaptaObject axAppl = axapta.GetObject("Appl"))
                                    {
                                        oldCompanyDefault = companyDefaultGet;
                                        companyDefaultGet = companySpecify;
                                        axAppl.Call("setDefaultCompany", companyDefaultGet);
                                        isNeedSetCompany = true;
                                    }
                                }
                                else
                                {
                                    ApplysomeRule = false;
                                }
                            }
                        }
                    }
                    else
                    {
                       // A cross-company query with no company specified is given the session's
                       // default company as its data area id.
                       if(query.IsCrossCompany(AtlasServerService.GetDataPlatform()))
                         CompanyOperations.SetDataAreaId(query,companyDefaultGet);
                    }
                    
                    // try/finally ensures a switched default company is restored even if the read
                    // check or query execution throws.
                    try
                    {
                        if (CyriRen.Atlas6.ServerServiceLibrary.AX.Security.AxaptaSecurity.CanRead(axapta, serverSession, companyDefaultGet, query.PrimaryDataSource))
                        {
                            //Step 3 : Build aggregation table. if IsNeedAggregationTable is true it will produce rows which grouped by and it's aggregated value
                            //such as SELECT INVOICEID, SUM(VALUE) FROM CUSTINVOICETRANS GROUP BY INVOICEID
                            bool queryAggregateTable = query.HasAggregation();
                            // The result starts empty, so a query skipped by ApplysomeRule still
                            // adds one entry to queryResultList.
                            queryResult = new QueryResult(query);
                            if (ApplysomeRule)
                            {
                                QueryBuilderState queryBuilderState;
                                // GetQuery also returns, through its out parameter, the
                                // QueryBuilderState that the extractor needs to map fields to data
                                // sources.
                                using (AxaptaObject axqBuildDataSource = AxaptaOperations.GetQuery(axapta, query, query.PrimaryDataSource, queryAggregateTable, out queryBuilderState))
                                {                                
                                    using (AxaptaObject axQueryRun = axapta.CreateAxaptaObject("QueryRun", axqBuildDataSource))
                                    {
                                        // For a non-cross-company run, output fields added to the
                                        // per-company copy are cloned back into the caller's
                                        // serverQuery, skipping keys already there, so the merged
                                        // result built from serverQuery carries the same output
                                        // fields.
                                        if (!query.IsCrossCompany(AtlasServerService.Version()))
                                        {
                                            foreach (KeyValuePair<string, FieldOutputField> outPutField in query.PrimaryDataSource.OutputFields)
                                            {

                                                if (!serverQuery.PrimaryDataSource.OutputFields.ContainsKey(outPutField.Key))
                                                {
                                                    var outputFieldClone = ObjectCopier.Clone(query.PrimaryDataSource.OutputFields[outPutField.Key]);
                                                    serverQuery.PrimaryDataSource.OutputFields.Add(outputFieldClone.Key, outputFieldClone);
                                                }

                                            }
                                      
                                        } 

                                        queryResult = (QueryResult)QueryResultExtractor.GenerateQueryResult(axapta, axQueryRun, query, queryAggregateTable, queryBuilderState);
                                    }
                                }                           
                            }
                        }
                        else
                        {
                            queryResult = new QueryResult(query); // Empty result due to LackingSecurityPrivilege
                        }
                    }
                    finally
                    {
                        if (isNeedSetCompany)
                        {
                            using (AxaptaObject axAppl = axapta.GetObject("Appl"))
                            {
                                axAppl.Call("setDefaultCompany", oldCompanyDefault);
                            }
                        }
                    }
                   
                    // One result is added per expanded query, in the order ExpandCompanyQueryList
                    // produced them.
                    queryResultList.Add(queryResult);                   
                    
                }

            }
            // The merged result is built from the caller's original query, not from any
            // per-company copy.
            queryResult = new QueryResult(serverQuery, queryResultList);
            if (!serverQuery.IsCrossCompany(AtlasServerService.Version()))
            {
                // Only Sum or Count fields trigger re-aggregation, which combines the rows
                // returned for each company.
                if (serverQuery.Fields.Any(field => field.Aggregation == Aggregation.Sum || field.Aggregation == Aggregation.Count))
                {
                    queryResult = SummarySortRoundingLimitResultTransform.AggregateResult(queryResult, serverQuery) as QueryResult;
                }
            }
            return queryResult;
        }

        /// <summary>
        /// Chooses rules by data platform: Ax4 and AX4Express apply only the 2009 total account
        /// rule; Ax2012, R2 and R3 apply three rules; any other platform changes nothing. Each rule
        /// changes the query only when its IsApplyRule returns true.
        /// </summary>
        void PreprocessQuery(ServerQuery query, string userId, Guid sessionId, TransactionLog transactionLog)
        {
            //PreProcess of Resolved Account Field
            GenJrnAccountCompanyRule genJrnAccountCompanyRule;
            DimFocusBalanceCompanyRule dimFocusBalanceCompanyRule;
            Ax2012TotalAccountRule ax2012TotalAccountRule;
            CyriRen.Atlas6.ClientServiceLibrary.Ax2009TotalAccountRule ax2009TotalAccountRule;
            string companyIdGet = CompanyOperations.GetDataAreaId(query);
            // The query's own data area id is used when set; a query with no id falls back to the
            // session's default company.
            string companyId = !string.IsNullOrEmpty(companyIdGet) ? companyIdGet : AtlasServerService.CompanyDefaultGet(sessionId);

            if (AtlasServerService.Version() == DataPlatform.Ax4 || AtlasServerService.Version() == DataPlatform.AX4Express)
            {
                ax2009TotalAccountRule = new CyriRen.Atlas6.ClientServiceLibrary.Ax2009TotalAccountRule(AtlasServerService, sessionId, companyId);
                if (ax2009TotalAccountRule.IsApplyRule(query))
                {
                    ax2009TotalAccountRule.ApplyRule(query);
                }
            }
            else if (AtlasServerService.Version()== DataPlatform.Ax2012 ||
                AtlasServerService.Version() == DataPlatform.Ax2012R2 || AtlasServerService.Version()==DataPlatform.Ax2012R3)
            {
                ax2012TotalAccountRule = new Ax2012TotalAccountRule(AtlasServerService, sessionId, companyId);
                genJrnAccountCompanyRule = new GenJrnAccountCompanyRule(userId, companyId);
                genJrnAccountCompanyRule.UserId = userId;
                dimFocusBalanceCompanyRule = new DimFocusBalanceCompanyRule(userId, companyId);
                dimFocusBalanceCompanyRule.UserId = userId;
                
                // The rules run in a fixed order, so each IsApplyRule check sees the query as
                // already changed by the rules before it.
                if (ax2012TotalAccountRule.IsApplyRule(query))
                {
                    ax2012TotalAccountRule.ApplyRule(query);
                }
                if (genJrnAccountCompanyRule.IsApplyRule(query))
                {
                    genJrnAccountCompanyRule.ApplyRule(query);
                }
                if (dimFocusBalanceCompanyRule.IsApplyRule(query))
                {
                    dimFocusBalanceCompanyRule.ApplyRule(query);
                }
            }
        }

        #endregion

    }
}
