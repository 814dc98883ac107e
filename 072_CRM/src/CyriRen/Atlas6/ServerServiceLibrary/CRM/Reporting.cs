/*
 * Runs an Atlas query against Microsoft CRM and turns the returned records into a QueryResult
 * keyed by Atlas field names. RunQuery takes the CRM session for the session id, maps CRM result
 * keys to Atlas fields, starts one result row per CRM entity and converts each mapped attribute
 * into it. Date parts fetched as separate day, month and year aliases are joined back into one
 * DateTime per Atlas field through getRawDateKey and getFetchDateFromEntity. For select queries,
 * mapped fields still without a value are filled with 0, and CRM service faults are logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.CommonServer;

using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System.Linq;
using Entity = Microsoft.Xrm.Sdk.Entity;

namespace CyriRen.Atlas6.ServerServiceLibrary.CRM
{
    class Reporting : CyriRen.Atlas6.Contracts.Contract.IReporting
    {
        internal Reporting(CrmService service)
        {
            this.CrmServerService = service;
        }

        /// <summary>
        /// Run query.
        /// </summary>
        /// <param name="sessionId">ServerSession identifier.</param>
        /// <param name="query">Query.</param>
        /// <returns>IQueryResult result.</returns>
        /// <remarks>
        /// This method can throw Exception.
        /// </remarks>
        public IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            // The session found for the id must be a CRMServerSession, otherwise the cast throws
            // before anything else runs.
            CRMServerSession crmServerSessionObject = (CRMServerSession)this.CrmServerService.GetServerSession(sessionId);
            Dictionary<string, AtlasCrmFieldMapping> dataSourceKeyMapping = CrmUtility.CreateQueryDataSourceKeyMapping(query);
            QueryResult queryResult = new QueryResult(query);
            try
            {
                var service = crmServerSessionObject.CrmOrganizationObject;

                // The records come from the session's organization service, so they are read with
                // that session's connection.
                EntityCollection etc = CrmServerService.RetrieveCrmRecords(service, query);

                foreach (var entity in etc.Entities)
                {        
                    // Each CRM entity starts a new result row before its values are added.
                    queryResult.Next();
                    Dictionary<string, DateTime> dateResults = new Dictionary<string, DateTime>();
                    foreach (KeyValuePair<string, Object> attribute in entity.Attributes)
                    {
                        // FirstOrDefault on a missing key yields a default KeyValuePair whose
                        // Value is null, which marks attributes the mapping does not know, such as
                        // date-part aliases.
                        if (dataSourceKeyMapping.Where(r => r.Key.Equals(attribute.Key)).FirstOrDefault().Value == null)
                        {
                            //CRM don't support DateTimePart which we use In AtlasQueryToSQL
                            if (isDateKey(attribute.Key))
                            {
                                // The date parts are unmapped, but the raw key they share must be
                                // mapped, e.g. "FetchYear_createdon" resolves through "createdon".
                                string atlasKey = dataSourceKeyMapping.Where(r => r.Key.Equals(getRawDateKey(attribute.Key))).FirstOrDefault().Value.AtlasField;
                                // Day, month and year all resolve to the same Atlas key, so the
                                // date is built once, by the first part met, and the other two are
                                // skipped.
                                if (!dateResults.ContainsKey(atlasKey))
                                {
                                    dateResults.Add(atlasKey,this.getFetchDateFromEntity(attribute.Key,entity));                                   
                                }
                            }
                        }
                        else
                        {
                            string atlasKeyMap = dataSourceKeyMapping.Where(r => r.Key.Equals(attribute.Key)).FirstOrDefault().Value.AtlasField;//if we do expand pane with fetch, only one atlas key with more fetch values
                            object rawResult = attribute.Value; //this is not a value it can contain extra
                            // Aliased results carry the actual value inside, so it is unwrapped
                            // before conversion.
                            if (rawResult is AliasedValue)
                            {
                                rawResult = ((AliasedValue)rawResult).Value;
                            }
                            object resultValue = CrmUtility.ConvertQueryResult(rawResult);
                            queryResult.Add(atlasKeyMap, resultValue);
                        }
                    }
                    if (dateResults.Count>0)
                    {
                        // Rebuilt dates are added to the row after all of its ordinary columns.
                        dateResults.ToList().ForEach(r => queryResult.Add(r.Key, r.Value));
                    }
                }

                if (query.QueryType == CyriRen.Atlas6.Common.PCL.QueryType.Select)
                {
                    verifyQueryResult(ref queryResult, dataSourceKeyMapping);
                }
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> ex)
            {
                Common.AtlasEventLog.Write(ex, Common.AtlasEventLog.EventSource.Server);
                // Only organization service faults are logged; the bare throw keeps the original
                // stack, and other exceptions pass through without logging.
                throw;
            }
            return queryResult;
        }


        private DateTime getFetchDateFromEntity(string key, Entity entity)
        {
            string rawKey = getRawDateKey(key);
            string tablePrefix = "";
            // For a prefixed key such as "a.FetchDay_createdon", rawKey "a.createdon" is split
            // into prefix "a." and "createdon", so the three parts are looked up as
            // "a.FetchDay_createdon", "a.FetchMonth_createdon" and "a.FetchYear_createdon".
            if(key.Contains(".FetchDay_")|| key.Contains(".FetchMonth_") || key.Contains(".FetchYear_"))
            {
                tablePrefix = rawKey.Substring(0, rawKey.IndexOf('.') +1);
                rawKey = rawKey.Substring(rawKey.IndexOf('.') +1 );

            }
            int day, month, year;
            DateTime result = DateTime.MinValue;
            if (!string.IsNullOrEmpty(rawKey))
            {
                // All three parts must be present as aliased integers in the entity for this line
                // and the next two.
                day = (int)((entity.Attributes.Where(r => r.Key.Equals($"{tablePrefix}FetchDay_{rawKey}")).FirstOrDefault().Value as AliasedValue).Value);
                month = (int)((entity.Attributes.Where(r => r.Key.Equals($"{tablePrefix}FetchMonth_{rawKey}")).FirstOrDefault().Value as AliasedValue).Value);
                year = (int)((entity.Attributes.Where(r => r.Key.Equals($"{tablePrefix}FetchYear_{rawKey}")).FirstOrDefault().Value as AliasedValue).Value);
                result = new DateTime(year, month, day);
            }

            // DateTime.MinValue is returned when no raw key could be derived.
            return result;
        }

        /// <summary>
        /// Key in result contains all FetchXml Date parrts the the following format 'FetchDay_searchStringWithDate' so need to get rawkey
        /// </summary>
        private static string getRawDateKey(string inKey)
        {
            // A key that is not a date part gives an empty string.
            string raw = "";
            if (inKey.StartsWith("FetchDay_"))
                raw = inKey.Substring(9);

            else if (inKey.StartsWith("FetchMonth_"))
                raw = inKey.Substring(11);

            else if (inKey.StartsWith("FetchYear_"))
                raw = inKey.Substring(10);

            else if (inKey.Contains(".FetchDay_"))
                raw = $"{inKey.Substring(0,inKey.IndexOf("."))}.{inKey.Substring(inKey.IndexOf(".")+ 10)}";

            else if (inKey.Contains(".FetchMonth_"))
                raw = $"{inKey.Substring(0, inKey.IndexOf("."))}.{inKey.Substring(inKey.IndexOf(".") + 12)}";

            else if (inKey.Contains(".FetchYear_"))
                raw = $"{inKey.Substring(0, inKey.IndexOf("."))}.{inKey.Substring(inKey.IndexOf(".") + 11)}";

            return raw;
        }

        private static bool isDateKey(string inKey)
        {
            return inKey.StartsWith("FetchDay_") || inKey.StartsWith("FetchMonth_") || inKey.StartsWith("FetchYear_") || inKey.Contains(".FetchDay_") || inKey.Contains(".FetchMonth_") || inKey.Contains(".FetchYear_");
        }

        /// <summary>
        /// Runs once after all rows, adding 0 for each mapped Atlas field for which GetValue
        /// returns null.
        /// </summary>
        private void verifyQueryResult(ref CyriRen.Atlas6.Common.PCL.Query.QueryResult checkQueryResult, Dictionary<string, AtlasCrmFieldMapping> dsFieldMapping)
        {
            foreach (AtlasCrmFieldMapping field in dsFieldMapping.Select(r => r.Value))
            {
                if (checkQueryResult.GetValue(field.AtlasField) == null)
                {
                    checkQueryResult.Add(field.AtlasField, 0);
                }
            }
        }

        private CrmService CrmServerService { get; set; }
    }
}
