/*
 * Exposes the OLAP data platform as a server service. The constructor reads the licensing server,
 * connection string and cube name from Config.xml in the given directory. It then builds a
 * metadata component and a reporting component, each given the cube name and this service. Most
 * metadata and query calls are forwarded to those two components together with the caller's
 * session id. Logon creates a per-user session that holds its own open connection and validates
 * it. Logoff closes and disposes that connection before the base class ends the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;

using Microsoft.AnalysisServices.AdomdClient;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.Metadata;

using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;

namespace CyriRen.Atlas6.ServerServiceLibrary.OLAP
{
    /// <summary>
    /// One instance serves all calls concurrently, which is why Logoff takes SessionsLock before
    /// touching a session's connection.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class OLAPService : ServerServiceBase
    {
        #region Declaration

        private const string CUBE_NAME_NODE = "CubeName";

        /// <summary>
        /// Built once in the constructor and shared by every call. Both depend on the cube name and
        /// connection data read from the configuration.
        /// </summary>
        private readonly Metadata _metadata;
        private readonly Reporting _reporting;
        private const DataPlatform _dataPlatform = DataPlatform.Olap;
        /// <summary>
        /// Raw connection string from Config.xml. It is handed to Reporting and is also the base
        /// for each user's session connection in Logon.
        /// </summary>
        private string _connectionString;
        #endregion
        #region Properties
        public AdomdConnection Connection { get; set; }
        public string CubeName { get; set; }
        #endregion
        #region Constructors
        public OLAPService()
        {
        }

        /// <summary>
        /// Constructor for the class OLAPService.
        /// </summary>
        /// <param name="serviceName">The name with which the service is registered in the service manager.</param>
        /// <param name="portNumber">The port on which the service will be listening for incoming requests.</param>
        /// <param name="directoryPath">The path to the directory containing the service's configuration file.</param>
        public OLAPService(string serviceName, string portNumber, string directoryPath)
            : base(serviceName, portNumber, directoryPath)
        {
            try
            {
                // Expects an AtlasConfiguration root with optional LicensingServer,
                // ConnectionString and CubeName children. A missing file or malformed XML throws
                // into the catch below.
                XDocument doc = XDocument.Load(Path.Combine(directoryPath, "Config.xml"));
                XElement element = doc.Element("AtlasConfiguration");

                if (element != null)
                {
                    XElement licensingServerElement = element.Element("LicensingServer");
                    // Licensing settings are copied only when both the name and port attributes
                    // are present and non-empty. Otherwise the inherited properties are left
                    // untouched.
                    if (licensingServerElement != null 
                        && licensingServerElement.Attribute("name") != null 
                        && (!string.IsNullOrEmpty(licensingServerElement.Attribute("name").Value))
                        && licensingServerElement.Attribute("port") != null 
                        && (!string.IsNullOrEmpty(licensingServerElement.Attribute("port").Value)))
                    {
                        LicensingServerName = licensingServerElement.Attribute("name").Value;
                        LicensingServerPort = licensingServerElement.Attribute("port").Value;
                    }

                    XElement connectionStringNode = element.Element("ConnectionString");
                    if (connectionStringNode != null)
                    {
                        _connectionString = connectionStringNode.Value;
                    }

                    XElement cubeNameNode = element.Element(CUBE_NAME_NODE);
                    if (cubeNameNode != null)
                    {
                        CubeName = cubeNameNode.Value;
                    }

                    // The service-level connection is created and opened only when both the
                    // connection string and the cube name are non-blank.
                    if (!string.IsNullOrWhiteSpace(_connectionString) && !string.IsNullOrWhiteSpace(CubeName))
                    {
                        Connection = new AdomdConnection(_connectionString);
                        Connection.Open();
                    }
                }

                // Metadata receives the connection object, while Reporting receives the connection
                // string, so the two components reach the server by different means.
                _metadata = new Metadata(Connection, CubeName, this);
                _reporting = new Reporting(_connectionString, CubeName, this);

                // The service-level connection is closed once both components have been
                // constructed.
                Connection.Close();
            }
            catch (Exception e)
            {
                // Any configuration or connection failure is written to the server event log and
                // rethrown, so no service instance is produced.
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.Server);
                throw;
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The metadata members below pass the session id and their arguments straight to the
        /// Metadata component without checks of their own.
        /// </summary>
        public override List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            return _metadata.EntityList(sessionId, refresh);
        }

        public override List<Entity> EnumList(Guid sessionId)
        {
            return _metadata.EnumList(sessionId);
        }

        public override List<Entity> ExtendedDataTypesList(Guid sessionId)
        {
            return _metadata.ExtendedDataTypesList(sessionId);
        }

        public override Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            return _metadata.Entity(sessionId, tableName, refresh);
        }

        public override Entity Enum(Guid sessionId, int enumId)
        {
            return _metadata.Enum(sessionId, enumId);
        }

        public override Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            return _metadata.ExtendedDataType(sessionId, edtId);
        }

        public override int EnumNameToId(Guid sessionId, string enumName)
        {
            return _metadata.EnumNameToId(sessionId, enumName);
        }

        public override int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            return _metadata.EnumValueNameToId(sessionId, enumName, enumValueName);
        }

        public override int TypeNameToId(Guid sessionId, string typeName)
        {
            return _metadata.TypeNameToId(sessionId, typeName);
        }

        public override Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            return _metadata.LabelSearch(sessionId, language, searchCriteria);
        }

        public override Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier,
            string language)
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the DataPlatform of the underlying Data Source.
        /// </summary>
        public override DataPlatform GetDataPlatform()
        {
            // This is a constant, so every instance reports Olap regardless of its configuration.
            return _dataPlatform;
        }

        public override IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            // Query execution is left entirely to the Reporting component.
            return _reporting.RunQuery(sessionId, query);
        }

        public override Session Logon(LogonCredential logonCredential)
        {
            OLAPServerSession serverSession = null;

            // The session constructor opens the user's connection. Bad credentials or an
            // unreachable server therefore fail here, before validation runs.
            serverSession = new OLAPServerSession(logonCredential, _connectionString);

            try
            {
                // ValidateSession is inherited. Any exception it throws causes the session to be
                // removed for the credential's service id before the exception is rethrown.
                ValidateSession(serverSession);
            }
            catch (FaultException<ServiceNotActivatedFault>)
            {
                // Both catch branches perform the same removal and rethrow with the original
                // stack. The typed fault reaches the client unchanged.
                RemoveUserServiceSession(serverSession, logonCredential.ServiceId);
                throw;
            }
            catch (Exception)
            {
                RemoveUserServiceSession(serverSession, logonCredential.ServiceId);
                throw;
            }

            // The client session is generated with the culture of the thread handling this call.
            return serverSession.GenerateClientSession(System.Threading.Thread.CurrentThread.CurrentCulture);
        }

        public override void Logoff(Guid sessionId, bool updateManagementService)
        {
            // The connection is closed and disposed under SessionsLock while the session is still
            // registered, because base.Logoff runs only afterwards.
            lock (SessionsLock)
            {
                ((OLAPServerSession)GetServerSession(sessionId)).OLAPConnection.Close();
                ((OLAPServerSession)GetServerSession(sessionId)).OLAPConnection.Dispose();
            }
            // The base class finishes the logoff only after the session's server connection has
            // been released.
            base.Logoff(sessionId, updateManagementService);
        }
        #endregion
    }
}
