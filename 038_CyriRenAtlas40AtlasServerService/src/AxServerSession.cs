/*
 * Extends the base server session, keeping the four values passed to its constructor, with one
 * Business Connector Axapta object created per session, plus a user id and a server callback that
 * callers set and read later.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Security.Principal;
using System.Runtime.Serialization;


using CyriRen.Atlas.CommonServer;
using CyriRen.Atlas40.AtlasCommon.Server;
using CyriRen.Atlas;
using CyriRen.Atlas40.AtlasCommon;


using CyriRen.Atlas40.ServerServiceResource;
using CyriRen.Atlas40.AtlasContracts;
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    [DataContract]
    internal class AxServerSession : ServerSession
    {
        /// <summary>
        /// Created once in the constructor and readonly, so AxObj returns the same instance for the
        /// whole life of the session.
        /// </summary>
        readonly Axapta _axapta;

        public AxServerSession(String machineUserName, String username, String domain, Guid clientSessionId) :
            base(machineUserName, username, domain, clientSessionId)
        {
            _axapta = new Axapta();
        }

        internal Axapta AxObj
        {
            get { return this._axapta; }
        }

        string _userID;
        /// <summary>
        /// Null until a caller assigns it; the setter does not validate the value.
        /// </summary>
        internal string UserId
        {
            get { return this._userID; }
            set { this._userID = value; }
        }

        IServerCallback _callback;
        /// <summary>
        /// Null until a caller assigns it, so code using it before assignment must handle null.
        /// </summary>
        internal IServerCallback Callback
        {
            get { return this._callback; }
            set { this._callback = value; }
        }
    }
}
