using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.ServerServiceLibrary.DB
{
    /// <summary>
    /// Data service of a relational database described by an Atlas DB project (.atlasproj) and the
    /// code generated from its LLBLGen project. One instance serves every call, in parallel.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DbService : ServerServiceBase
    {
        private const string ATLAS_PROJECT_NAME_NODE = "AtlasProjectName";

        private readonly Metadata _metadata;
        private readonly Reporting _reporting;
        private readonly Upload _upload;
        private readonly string _connectionString;
        private readonly DataPlatform _dataPlatform;

        public DbService()
        {
        }

        /// <param name="serviceName">The name with which the service is registered in the service manager.</param>
        /// <param name="portNumber">The port on which the service listens.</param>
        /// <param name="serviceDir">The folder of the service's Config.xml and .exe.config.</param>
        public DbService(string serviceName, string portNumber, string serviceDir)
            : base(serviceName, portNumber, serviceDir)
        {
            try
            {
                _dataPlatform = (DataPlatform)System.Enum.Parse(typeof(DataPlatform), GetServerConfig().DataPlatform, true);

                XElement element = XDocument.Load(Path.Combine(serviceDir, SERVER_CONFIG_FILENAME)).Element(ATLAS_CONFIGURATION_NODE);
                string projectName = null;
                if (element != null)
                {
                    XElement licensingServerElement = element.Element(LICENSE_SERVER_NODE);
                    if (licensingServerElement != null
                        && !string.IsNullOrEmpty((string)licensingServerElement.Attribute(LICENSE_SERVER_NAME_ATTRIBUTE))
                        && !string.IsNullOrEmpty((string)licensingServerElement.Attribute(LICENSE_SERVER_PORT_ATTRIBUTE)))
                    {
                        LicensingServerName = licensingServerElement.Attribute(LICENSE_SERVER_NAME_ATTRIBUTE).Value;
                        LicensingServerPort = licensingServerElement.Attribute(LICENSE_SERVER_PORT_ATTRIBUTE).Value;
                    }
                    _connectionString = (string)element.Element(CONNECTION_STRING_NODE);
                    projectName = (string)element.Element(ATLAS_PROJECT_NAME_NODE);
                    LoadLabels(serviceDir, (string)element.Element(LABELS_LOCATION_NODE));
                }
                // |DataDirectory| in the connection string stands for the service's folder.
                if (AppDomain.CurrentDomain.GetData("DataDirectory") == null)
                {
                    AppDomain.CurrentDomain.SetData("DataDirectory", serviceDir);
                }

                TableNameToEntityName = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                foreach (string name in System.Enum.GetNames(typeof(Atlas.DBGeneratedCode.EntityType)))
                {
                    TableNameToEntityName.Add(DbUtility.ConvertToTableName(name), name);
                }

                // A relative project name is taken from the service's folder.
                string projectFile = Path.Combine(serviceDir, projectName ?? string.Empty);
                ProjectProperties = FileIO.LoadProjectProperties(projectFile);
                if (ProjectProperties == null)
                {
                    throw new InvalidOperationException(string.Format("DbService: the Atlas project '{0}' could not be loaded", projectFile));
                }

                _metadata = new Metadata(this);
                _reporting = new Reporting(this);
                _upload = new Upload(this);
                // Enums and inherited types are cached before any entity is described.
                _metadata.ExtractEnums();
                _metadata.ExtractInheritedTypes();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.Server);
                throw;
            }
        }

        /// <summary>Generated entity type name by table name ("Custtable" to "CusttableEntity"), without regard to case.</summary>
        internal Dictionary<string, string> TableNameToEntityName { get; private set; }

        /// <summary>The Atlas DB project: labels, enums, inherited types and relationships of the entities.</summary>
        internal ProjectProperties ProjectProperties { get; private set; }

        /// <summary>
        /// Reads the label files "*.ald" ("@ID text" lines; the language is the file name after its
        /// first five characters, so "axAT4en-au.ald" gives "EN-AU") into the server cache.
        /// </summary>
        private static void LoadLabels(string serviceDir, string labelsLocation)
        {
            if (string.IsNullOrEmpty(labelsLocation))
            {
                return;
            }
            var directoryInfo = new DirectoryInfo(Path.Combine(serviceDir, labelsLocation));
            if (!directoryInfo.Exists)
            {
                AtlasEventLog.Write(string.Format("DbService: invalid LabelsLocation '{0}'. Directory not found.", directoryInfo.FullName), EventLogEntryType.Error, AtlasEventLog.EventSource.Server);
                return;
            }
            foreach (FileInfo file in directoryInfo.GetFiles("*.ald"))
            {
                var labels = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(file.FullName).Where(l => l.StartsWith("@") && l.IndexOf(' ') > 0))
                {
                    labels[line.Substring(0, line.IndexOf(' '))] = line.Substring(line.IndexOf(' ') + 1).Trim();
                }
                ServerCache.Instance.AddLabels(file.Name.Split('.')[0].Substring(5).ToUpper(), labels);
            }
        }

        /// <summary>
        /// The configured connection string for a session. Empty credentials (impersonation) leave it
        /// as it is; otherwise the user and password replace those of the string's database login. A
        /// string without a login (integrated security, a database file) is used as configured.
        /// </summary>
        internal string ProcessConnectionString(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return _connectionString;
            }
            var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            string userKey = new[] { "User ID", "UID", "User" }.FirstOrDefault(builder.ContainsKey);
            if (userKey == null)
            {
                return _connectionString;
            }
            builder[userKey] = userName;
            builder.Remove("PWD");
            builder["Password"] = password;
            return builder.ConnectionString;
        }

        #region Metadata

        public override List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            return _metadata.EntityList(sessionId, refresh);
        }

        public override Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            return _metadata.Entity(sessionId, tableName, refresh);
        }

        public override List<Entity> EnumList(Guid sessionId)
        {
            GetServerSession(sessionId);
            return ServerCache.Instance.EnumsList;
        }

        public override Entity Enum(Guid sessionId, int enumId)
        {
            return _metadata.Enum(sessionId, enumId);
        }

        public override int EnumNameToId(Guid sessionId, string enumName)
        {
            return _metadata.EnumNameToId(sessionId, enumName);
        }

        #endregion

        #region System

        public override DataPlatform GetDataPlatform()
        {
            return _dataPlatform;
        }

        /// <summary>Label texts of the label files; an unknown identifier is returned as it is.</summary>
        public override Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language)
        {
            GetServerSession(sessionId);
            if (string.IsNullOrEmpty(language))
            {
                language = GetDefaultLanguageCode(sessionId);
            }
            var labels = new Dictionary<string, string>();
            foreach (string id in labelIdentifier.Where(id => !string.IsNullOrEmpty(id)).Distinct())
            {
                labels.Add(id, ServerCache.Instance.GetLabel(language.ToUpper(), id) ?? id);
            }
            return labels;
        }

        #endregion

        #region Reporting and upload

        public override IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            return _reporting.RunQuery(sessionId, query);
        }

        public override List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            return _upload.UploadData(sessionId, dataList);
        }

        #endregion
    }
}
