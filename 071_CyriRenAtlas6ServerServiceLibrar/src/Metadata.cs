/*
 * Answers metadata requests for one client session: lists and details of tables, enums, extended
 * data types and views, name-to-id lookups, and label search. Each call finds the session's
 * AxServerSession through AtlasServerService and holds its AxaptaLock while using the Business
 * Connector Axapta object. Calls on one session therefore run one at a time against that object.
 * Entity building is left to AotFactory and lookups to ServerUtility, while the table list and
 * labels come from the shared ServerCache. EntityList takes AxaptaLock first, then the cache's
 * TableListLock inside it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;

using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator;
using CyriRen.Atlas6.Common.Metadata;
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    internal class Metadata : IMetadata
    {
        public Metadata(AtlasServerService atlasServerService)
        {
            AtlasServerService = atlasServerService;
        }

        #region Private Properties
        private AtlasServerService AtlasServerService { get; set; }
        #endregion

        #region IMetadata Atlas Members
        public List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            // The cast throws InvalidCastException if the stored session object is not an
            // AxServerSession.
            AxServerSession axsession = (AxServerSession)AtlasServerService.GetServerSession(sessionId);

            // Locks AxaptaLock as the other methods do, so this call is serialised against them.
            lock (axsession.AxaptaLock)
            {
                Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta = axsession.AxObj;

                List<Entity> tableList;

                // Held while the shared list is read or rebuilt, so two sessions cannot rebuild it
                // at the same moment.
                lock (ServerCache.Instance.TableListLock)
                {
                    // The cached list is returned unless refresh is true or the cache is still
                    // empty; otherwise the Axapta object is refreshed and the list is rebuilt from
                    // the AOT.
                    if (ServerCache.Instance.TableList != null && !refresh)
                    {
                        tableList = ServerCache.Instance.TableList;
                    }
                    else
                    {
                        axapta.Refresh();
                        tableList = AotFactory.AotTableList(axapta);
                    }
                }

                return tableList;
            }
        }

        public List<Entity> EnumList(Guid sessionId)
        {
            // Locks the AxServerSession's lock but queries the object that GetAxaptaSession
            // returns for the same session id.
            lock (((AxServerSession)AtlasServerService.GetServerSession(sessionId)).AxaptaLock)
            {
                return AotFactory.AotEnumList(AtlasServerService.GetAxaptaSession(sessionId));
            }
        }

        public List<Entity> ExtendedDataTypesList(Guid sessionId)
        {
            AxServerSession axsession = (AxServerSession)AtlasServerService.GetServerSession(sessionId);

            lock (axsession.AxaptaLock)
            {
                return AotFactory.AotExtendedDataTypesList(axsession.AxObj);
            }
        }

        public Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            AxServerSession axsession = (AxServerSession)AtlasServerService.GetServerSession(sessionId);

            lock (axsession.AxaptaLock)
            {
                Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta = axsession.AxObj;
                // With refresh, the Axapta object is refreshed before the table is read, and the
                // flag is also passed on to AotFactory.
                if (refresh)
                {
                    axapta.Refresh();
                }
                return AotFactory.AotTable(axapta, tableName, refresh);
            }
        }

        public Entity Enum(Guid sessionId, int enumId)
        {
            lock (((AxServerSession)AtlasServerService.GetServerSession(sessionId)).AxaptaLock)
            {
                return AotFactory.AotEnum(AtlasServerService.GetAxaptaSession(sessionId), enumId);
            }
        }

        public Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            lock (((AxServerSession)AtlasServerService.GetServerSession(sessionId)).AxaptaLock)
            {
                // Also passes the server's data platform on to AotFactory.
                return AotFactory.AotExtendedDataType(AtlasServerService.GetAxaptaSession(sessionId), edtId, AtlasServerService.GetDataPlatform());
            }
        }

        public Entity View(Guid sessionId, string viewName, bool refresh)
        {
            lock (((AxServerSession)AtlasServerService.GetServerSession(sessionId)).AxaptaLock)
            {
                Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta = AtlasServerService.GetAxaptaSession(sessionId);
                if (refresh)
                {
                    // As in Entity, refresh both reloads the Axapta object and is forwarded to
                    // AotFactory.
                    axapta.Refresh();
                }
                return AotFactory.AotView(axapta, viewName, refresh);
            }
        }

        public Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            lock (((AxServerSession)AtlasServerService.GetServerSession(sessionId)).AxaptaLock)
            {
                return AotFactory.AotMainTable(AtlasServerService.GetAxaptaSession(sessionId), tableName, fieldName);
            }
        }

        public int EnumNameToId(Guid sessionId, string enumName)
        {
            lock (((AxServerSession)AtlasServerService.GetServerSession(sessionId)).AxaptaLock)
            {
                Microsoft.Dynamics.BusinessConnectorNet.Axapta ax = AtlasServerService.GetAxaptaSession(sessionId);
                return ServerUtility.EnumName2Id(enumName, ax);
            }
        }

        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            lock (((AxServerSession)AtlasServerService.GetServerSession(sessionId)).AxaptaLock)
            {
                Microsoft.Dynamics.BusinessConnectorNet.Axapta ax = AtlasServerService.GetAxaptaSession(sessionId);
                return ServerUtility.EnumValueNameToId(enumName, enumValueName, ax);
            }
        }

        public int TypeNameToId(Guid sessionId, string typeName)
        {
            lock (((AxServerSession)AtlasServerService.GetServerSession(sessionId)).AxaptaLock)
            {
                Microsoft.Dynamics.BusinessConnectorNet.Axapta ax = AtlasServerService.GetAxaptaSession(sessionId);

                return ServerUtility.TypeNameToId(typeName, ax);
            }
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            // Only the language lookup needs the session's Axapta object, so the lock is released
            // before the label search below.
            lock (((AxServerSession)AtlasServerService.GetServerSession(sessionId)).AxaptaLock)
            {
                Microsoft.Dynamics.BusinessConnectorNet.Axapta ax = AtlasServerService.GetAxaptaSession(sessionId);

                // if language is not specified then use the user's current language
                if (language == null || language.Equals(string.Empty))
                {
                    language = ServerUtility.GetUserLanguageCode(ax);
                }
                else
                {
                    // Supplied codes are upper-cased, so "en-us" becomes "EN-US" for the cache
                    // lookup.
                    language = language.ToUpper();
                }
            }

            var allDictionary = ServerCache.Instance.GetAllLabels(language);
            // When no labels are cached for the language, the result is an empty dictionary, not
            // null.
            if (allDictionary == null)
            {
                return new Dictionary<string, string>();
            }

            // Matches label text case-insensitively by substring, so "cust" finds "Customer
            // account". An empty searchCriteria matches every label, because IndexOf of an empty
            // string returns 0. The result maps each label key to its text.
            var searchDictionary = allDictionary
                .Where(l => l.Value.IndexOf(searchCriteria, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToDictionary(l => l.Key, l => l.Value);
                
            return searchDictionary;
        }
        #endregion
    }
}
