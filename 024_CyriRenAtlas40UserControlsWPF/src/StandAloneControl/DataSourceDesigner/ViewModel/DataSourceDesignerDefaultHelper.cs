/*
 * Collects the shared saved queries of one query type and data source for the data-source
 * designer's default tab. The connection is picked by name from the client's list, the saved-query
 * listing is grouped by a shared flag, and only the groups flagged shared are copied. Any
 * exception is logged and the queries collected so far are returned.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon;
using System.Linq;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.ViewModel
{
    public static class DataSourceDesignerDefaultHelper
    {
        public static List<AtlasSavedQuery> GetSavedQueries(String connectionName, String dataSource, QueryType queryType)
        {
            List<AtlasSavedQuery> result = new List<AtlasSavedQuery>();

            try
            {
                IList<DataConnection> dataConnections = ClientService.Client(true).DataConnections();
                // The first connection matching the name is used; with no match this is null and
                // is passed on as is.
                DataConnection dataConnection = dataConnections.Where((con) => { return con.AreEqual(connectionName); }).FirstOrDefault();

                var currentDirectory = AtlasUserControlIO.GetSavedQueryList(queryType.ToString(), queryType, dataSource, dataConnection);
                foreach (var directory in currentDirectory)
                {
                    var isShared = directory.Key;
                    // Keys are the shared flag, so only groups whose key is true contribute
                    // queries.
                    if (isShared)
                    {
                        foreach (var item in directory.Value)
                        {
                            result.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Not rethrown: callers get an empty or partly filled list instead of an
                // exception.
                AtlasEventLog.Write(@"Failed to retrieve saved queries for datasource designer default tab: " + e.Message, e);
            }

            return result;
        }
    }
}
