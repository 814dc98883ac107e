/*
 * Keeps the drill-down queries opened from a host and relays their events outward. Plain
 * drill-downs are stored under generated headers of the form "Drill Down N". EDT drill-downs are
 * stored one per EDT name and are built lazily from the user's default drill-down query setting
 * for that EDT on the current connection. Each query built here is wired to private handlers that
 * forward its execution, header and error notifications to the model's own public events, so
 * subscribers only need to listen to the model. Deleting an EDT query frees its name, so the next
 * value set for that EDT builds a fresh query.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommonClient;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class DrillDownModel
    {
        private ClientServiceResilientProxy _client;
        private AtlasUserSettings _userSettings;
        /// <summary>
        /// Keyed by the generated header; nothing here removes entries, so numbering headers from
        /// the count keeps them unique.
        /// </summary>
        private Dictionary<string, DrillDownQuery> _drillDownQueries = new Dictionary<string, DrillDownQuery>();
        /// <summary>
        /// Keyed by EDT name, holding at most one query per EDT.
        /// </summary>
        private Dictionary<string, EDTDrillDownQuery> _edtDrillDownQueries = new Dictionary<string, EDTDrillDownQuery>();
        
        public event DrillDownQueryChangedEvent NotifyDrillDownQueryAddedEvent;
        public event DrillDownQueryChangedEvent NotifyEDTDrillDownQueryAddedEvent;
        public event DrillDownQueryChangedEvent NotifyDrillDownExecutedEvent;
        public event DrillDownHeaderChangedEvent NotifyDrillDownHeaderModifiedEvent;
        public event DrillDownErrorEvent NotifyDrillDownErrorEvent;

        public DrillDownModel(ClientServiceResilientProxy client, AtlasUserSettings userSettings)
        {
            _client = client;            
            _userSettings = userSettings;
        }

        public void SetDrillDownQuery(Query query)
        {
            DrillDownQuery drillDown = new DrillDownQuery(query, _client,
                new DrillDownQueryChangedEvent(OnDrillDownExecuted),
                new DrillDownHeaderChangedEvent(OnHeaderModified),
                new DrillDownErrorEvent(OnDrillDownError));
            // With two queries already stored, the new header is "Drill Down 3". Setting Header
            // afterwards raises no header event, so subscribers learn the header from the added
            // notification below.
            string header = "Drill Down " + (_drillDownQueries.Count + 1);
            _drillDownQueries.Add(header, drillDown);
            drillDown.Header = header;
            NotifyDrillDownQueryAdded(drillDown);
        }

        /// <summary>
        /// Finds or builds the query for the EDT, then passes the value to it. If no query exists
        /// and no default drill-down query is configured or it fails to load, nothing is created
        /// and the value is dropped.
        /// </summary>
        public void SetEDTDrillDownQueryValue(string edtName, string edtValue, DrillDownQueryBase sender, DataConnection dataConnection)
        {
            string connectionName = dataConnection.ConnectionName;            
            bool foundQuery = false;
            EDTDrillDownQuery query;
            if (!_edtDrillDownQueries.TryGetValue(edtName, out query))
            {
                //Handle EDT Setting here             
                AtlasUserEDTSettingsEntry edtSetting = _userSettings.EDTSettings.SettingsGet(_client.ConfigName(), connectionName, edtName);                
                AtlasSavedQuery ddQuery = null;
                if (edtSetting != null)
                {
                    ddQuery = edtSetting.DefaultDrillDownQuery;
                }

                if (ddQuery != null && !string.IsNullOrEmpty(ddQuery.QueryName))
                {
                    Query q  = AtlasUserControlIO.LoadQuery(ddQuery.QueryName, ddQuery.IsShared, dataConnection);
                    if (q != null)
                    {
                        // The loaded query is turned into a drill-down query and its EDT filters
                        // resolved before it is wrapped, so the wrapper starts from the prepared
                        // query.
                        q = DrillDownQueryBuilder.BuildDrillDownQuery(q, null, false, _client);
                        DrillDownQueryBuilder.ResolveEDTQueryFilters(edtName, q, _client);
                        foundQuery = true;                        
                        // The sender becomes the parent, whose selected row values fill RefersTo
                        // range fields when this query resolves its references.
                        query = new EDTDrillDownQuery(q, _client, new DrillDownQueryChangedEvent(OnDrillDownExecuted), new DrillDownHeaderChangedEvent(OnHeaderModified), new DrillDownErrorEvent(OnDrillDownError), sender);
                        query.EDTName = edtName;
                        _edtDrillDownQueries.Add(edtName, query);
                        NotifyEDTDrillDownQueryAdded(query);
                    }
                }
            }
            else
            {
                foundQuery = true;
            }
            if (foundQuery)
            {
                // This only records the value and marks the query for a rerun when the value
                // changed; it does not run the query.
                query.SetEDTValue(edtValue);
            }

        }

        /// <summary>
        /// The argument must be an EDTDrillDownQuery or the cast throws; removing an unknown name
        /// leaves the dictionary unchanged.
        /// </summary>
        public void DeleteEDTDrillDownQuery(DrillDownQueryBase drillDownQuery)
        {
            String key = ((EDTDrillDownQuery)drillDownQuery).EDTName;
            _edtDrillDownQueries.Remove(key);
        }

        /// <summary>
        /// The three private handlers are passed to every query built here and only forward to the
        /// matching public Notify method.
        /// </summary>
        private void OnDrillDownExecuted(DrillDownQueryBase drillDown)
        {
            NotifyDrillDownExecuted(drillDown);
        }

        private void OnHeaderModified(string name, DrillDownQueryBase drillDown)
        {            
            NotifyDrillDownHeaderModified(name, drillDown);
        }

        private void OnDrillDownError(DrillDownQueryBase drillDownQuery, DrillDownError error)
        {
            NotifyDrillDownError(drillDownQuery, error);
        }

        /// <summary>
        /// Each Notify method is a no-op when no handler is subscribed.
        /// </summary>
        public void NotifyDrillDownQueryAdded(DrillDownQueryBase drillDown)
        {
            if (NotifyDrillDownQueryAddedEvent != null)
            {
                NotifyDrillDownQueryAddedEvent(drillDown);
            }
        }

        public void NotifyEDTDrillDownQueryAdded(DrillDownQueryBase drillDown)
        {
            if (NotifyEDTDrillDownQueryAddedEvent != null)
            {
                NotifyEDTDrillDownQueryAddedEvent(drillDown);
            }
        }

        public void NotifyDrillDownExecuted(DrillDownQueryBase drillDown)
        {
            if (NotifyDrillDownExecutedEvent != null)
            {
                NotifyDrillDownExecutedEvent(drillDown);
            }
        }

        public void NotifyDrillDownHeaderModified(string name, DrillDownQueryBase drillDown)
        {
            if (NotifyDrillDownHeaderModifiedEvent != null)
            {
                NotifyDrillDownHeaderModifiedEvent(name, drillDown);
            }
        }

        public void NotifyDrillDownError(DrillDownQueryBase drillDownQuery, DrillDownError error)
        {
            if (NotifyDrillDownErrorEvent != null)
            {
                NotifyDrillDownErrorEvent(drillDownQuery, error);
            }
        }
    }
}
