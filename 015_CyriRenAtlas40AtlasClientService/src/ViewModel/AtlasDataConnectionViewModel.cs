/*
 * Wraps a DataConnection so WPF can bind to it, raising change notifications as each setter writes
 * through to the wrapped object. Edit support keeps a second DataConnection as a snapshot:
 * BeginEdit and EndEdit copy the current values into it, CancelEdit writes them back, and
 * IsChanged compares the current values with it. Validation through the indexer flags a missing or
 * duplicate connection name and a missing or duplicate server and port pair. Duplicates are
 * checked against lookup lists that are built when OtherConnections is assigned, so
 * OtherConnections must be set before the name, server or port columns are validated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;

namespace CyriRen.Atlas40.AtlasClientServiceApp.ViewModel
{
    public class AtlasDataConnectionViewModel : ViewModelBase, IDataErrorInfo, INotifyPropertyChanged, IEditableObject
    {
        #region Private Variables

        /// <summary>
        /// This is the snapshot taken by BeginEdit. It stays separate from the edited object so
        /// that CancelEdit can restore from it.
        /// </summary>
        private readonly DataConnection _backup = new DataConnection();
        /// <summary>
        /// These constants are the names of the bound properties. They serve as both notification
        /// names and validation column names, so renaming a property means updating its constant as
        /// well.
        /// </summary>
        private const string CONNECTION_NAME = "ConnectionName";
        private const string SERVER_NAME = "ServerName";
        private const string PORT_NUMBER = "PortNumber";
        /// <summary>
        /// This is the key format of the duplicate lookup list. For example, server "srv1" and port
        /// "8080" give "srv1:8080".
        /// </summary>
        private const string ServerColonPort = "{0}:{1}";

        #endregion

        public bool IsLoggingControlEnabled => true;

        #region Constructor

        public AtlasDataConnectionViewModel(DataConnection dataConnection)
        {
            _dataConnection = dataConnection;
        }

        #endregion

        #region Public Properties

        public string ConnectionName
        {
            get { return DataConnection.ConnectionName; }
            set
            {
                DataConnection.ConnectionName = value;
                NotifyChangesMade(CONNECTION_NAME);
            }
        }
        public string ServerName
        {
            get { return DataConnection.ServerName; }
            set
            {
                DataConnection.ServerName = value;
                NotifyChangesMade(SERVER_NAME);
            }
        }
        public string PortNumber
        {
            get { return DataConnection.PortNumber; }
            set
            {
                DataConnection.PortNumber = value;
                NotifyChangesMade(PORT_NUMBER);
            }
        }
        public bool WebService
        {
            get { return DataConnection.WebService; }
            set
            {
                DataConnection.WebService = value;
                NotifyChangesMade("WebService");
            }
        }
        public bool LoggingEnabled
        {
            get { return DataConnection.LoggingEnabled; }
            set
            {
                DataConnection.LoggingEnabled = value;
                NotifyChangesMade("LoggingEnabled");
            }
        }
        public string LogPath
        {
            get { return DataConnection.LogPath; }
            set
            {
                DataConnection.LogPath = value;
                NotifyChangesMade("LogPath");
            }
        }

        public string LocalCustomPath
        {
            get { return DataConnection.LocalCustomPath; }
            set
            {
                DataConnection.LocalCustomPath = value;
                NotifyChangesMade("LocalCustomPath");
            }
        }

        public bool LocalCustomEnabled
        {
            get { return DataConnection.LocalCustomEnabled; }
            set
            {
                DataConnection.LocalCustomEnabled = value;
                NotifyChangesMade("LocalCustomEnabled");
            }
        }

        public string SharedPath
        {
            get { return DataConnection.SharedPath; }
            set
            {
                DataConnection.SharedPath = value;
                NotifyChangesMade("SharedPath");
            }
        }
        public string DataSource
        {
            get { return DataConnection.DataSource; }
            set
            {
                DataConnection.DataSource = value;
                NotifyChangesMade("DataSource");
            }
        }

        #endregion

        #region INotifyPropertyChanged Interface

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// IsChanged is raised together with every edited property so that bindings on it refresh
        /// after each edit.
        /// </summary>
        private void NotifyChangesMade(string property)
        {
            NotifyPropertyChanged(property);
            NotifyPropertyChanged("IsChanged");
        }
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Data Connection Exists

        /// <summary>
        /// Builds lowercased lists of the other connections' names and server:port keys. A
        /// localhost entry also adds the machine name, and the machine name also adds every local
        /// host alias. Any other server adds one key for each IP address found through DNS. For
        /// example, "LocalHost" with port " 8080 " adds "localhost:8080" and
        /// "&lt;machinename&gt;:8080".
        /// </summary>
        public List<AtlasDataConnectionViewModel> OtherConnections
        {
            set
            {
                var otherConnections = value;
                _otherNames = otherConnections.Select(oc => oc.ConnectionName.ToLower()).ToList();

                _otherServers = new List<string>();
                foreach (var otherConnection in otherConnections)
                {
                    var serverName = otherConnection.DataConnection.ServerName.ToLower().Trim();
                    var portNumber = otherConnection.DataConnection.PortNumber.Trim();

                    OtherServers.Add(string.Format(ServerColonPort, serverName, portNumber));

                    if (LocalHostNames.Contains(serverName))
                    {
                        OtherServers.Add(string.Format(ServerColonPort, Environment.MachineName.ToLower(), portNumber));
                        continue;
                    }

                    if (serverName.Equals(Environment.MachineName.ToLower()))
                    {
                        foreach (var localHost in LocalHostNames)
                        {
                            OtherServers.Add(string.Format(ServerColonPort, localHost, portNumber));
                        }
                        continue;
                    }

                    //get the ip list valid
                    try
                    {
                        // If DNS lookup fails, the error is written to the event log, and that
                        // server keeps only its name:port key.
                        foreach (var address in Dns.GetHostAddresses(serverName))
                        {
                            OtherServers.Add(string.Format(ServerColonPort, address, portNumber));
                        }
                    }
                    catch (Exception e)
                    {
                        AtlasEventLog.Write(e.Message);
                    }
                }
            }
        }

        private List<string> LocalHostNames
        {
            get
            {
                if (_localHostNames != null)
                {
                    return _localHostNames;
                }

                _localHostNames = new List<string>();
                _localHostNames.Add("127.0.0.1");
                _localHostNames.Add("localhost");

                foreach (IPAddress ipaddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    _localHostNames.Add(ipaddress.ToString().ToLower());
                }
                return _localHostNames;
            }
        }

        private List<string> _otherNames;
        public List<string> OtherNames => _otherNames;

        private List<string> _otherServers;
        public List<string> OtherServers => _otherServers;

        #endregion

        #region Edit/Undo

        /// <summary>
        /// Copies every editable field into the snapshot, so after this call IsChanged returns
        /// false until a value changes again.
        /// </summary>
        public void BeginEdit()
        {
            _backup.ConnectionName = ConnectionName;
            _backup.DataSource = DataSource;
            _backup.LocalCustomEnabled = LocalCustomEnabled;
            _backup.LocalCustomPath = LocalCustomPath;
            _backup.LoggingEnabled = LoggingEnabled;
            _backup.LogPath = LogPath;
            _backup.PortNumber = PortNumber;
            _backup.ServerName = ServerName;
            _backup.SharedPath = SharedPath;
            _backup.WebService = WebService;
        }

        /// <summary>
        /// Committing only moves the baseline to the current values, because the setters have
        /// already written through to the wrapped connection.
        /// </summary>
        public void EndEdit()
        {
            BeginEdit();
        }

        /// <summary>
        /// Each assignment goes through its property setter, so every restored field raises
        /// PropertyChanged and IsChanged.
        /// </summary>
        public void CancelEdit()
        {
            ConnectionName = _backup.ConnectionName;
            DataSource = _backup.DataSource;
            LocalCustomEnabled = _backup.LocalCustomEnabled;
            LocalCustomPath = _backup.LocalCustomPath;
            LoggingEnabled = _backup.LoggingEnabled;
            LogPath = _backup.LogPath;
            PortNumber = _backup.PortNumber;
            ServerName = _backup.ServerName;
            SharedPath = _backup.SharedPath;
            WebService = _backup.WebService;
        }
        public bool IsChanged { get { return !Equals(_backup); } }
        #endregion

        public DataConnection DataConnection => _dataConnection;

        /// <summary>
        /// The connection name is compared ignoring case, and all the other fields must match
        /// exactly. For example, "Main" and "MAIN" with identical fields count as equal.
        /// </summary>
        public bool Equals(DataConnection other)
        {
            if (!AreEqual(other.ConnectionName))
            {
                return false;
            }
            if (!DataSource.Equals(other.DataSource))
            {
                return false;
            }
            if (!LocalCustomEnabled.Equals(other.LocalCustomEnabled))
            {
                return false;
            }
            if (!LocalCustomPath.Equals(other.LocalCustomPath))
            {
                return false;
            }
            if (!LoggingEnabled.Equals(other.LoggingEnabled))
            {
                return false;
            }
            if (!LogPath.Equals(other.LogPath))
            {
                return false;
            }
            if (!PortNumber.Equals(other.PortNumber))
            {
                return false;
            }
            if (!ServerName.Equals(other.ServerName))
            {
                return false;
            }
            if (!SharedPath.Equals(other.SharedPath))
            {
                return false;
            }
            return WebService.Equals(other.WebService);
        }

        /// <summary>
        /// The indexer implements IDataErrorInfo. The earlier entry for the column is removed first
        /// so that Add does not fail on a duplicate key, and a new entry is added only if a message
        /// results. An empty string means the column is valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var message = string.Empty;

                Errors.Remove(columnName);

                switch (columnName)
                {
                    case CONNECTION_NAME:
                        if (string.IsNullOrEmpty(ConnectionName))
                        {
                            message = "Connection name is required.";
                        }
                        else if (_otherNames.Contains(ConnectionName.ToLower()))
                        {
                            message = "Connection name already exists in the current config.";
                        }
                        break;
                    case SERVER_NAME:
                        if (string.IsNullOrEmpty(ServerName))
                        {
                            message = "Server name is required.";
                            break;
                        }
                        // The current server and port are lowercased here but not trimmed, unlike
                        // the keys built from the other connections.
                        if (_otherServers.Contains(string.Format(ServerColonPort,ServerName, PortNumber).ToLower()))
                        {
                            message = ServerPortExistMessage();
                        }
                        // Errors no longer holds the server entry at this point, so a stored port
                        // error alone triggers this. Raising a change for PortNumber makes the
                        // binding validate the port again. For example, "a:80" is flagged on both
                        // fields, and editing the server to "b" clears the stale port error too.
                        if (Errors.ContainsKey(PORT_NUMBER) && !Errors.ContainsKey(SERVER_NAME))
                        {
                            NotifyChangesMade(PORT_NUMBER);
                        }
                        break;
                    case PORT_NUMBER:
                        if (string.IsNullOrEmpty(PortNumber))
                        {
                            message = "Port number is required.";
                            break;
                        }
                        if (_otherServers.Contains(string.Format(ServerColonPort, ServerName, PortNumber).ToLower()))
                        {
                            message = ServerPortExistMessage();
                        }
                        // This mirrors the server case: a stored server error is validated again
                        // after a port edit, so a pair that stops clashing loses its errors on
                        // both fields.
                        if (Errors.ContainsKey(SERVER_NAME) && !Errors.ContainsKey(PORT_NUMBER))
                        {
                            NotifyChangesMade(SERVER_NAME);
                        }
                        break;
                }
                if (!string.IsNullOrEmpty(message))
                {
                    Errors.Add(columnName, message);
                }
                return message;
            }
        }

        private string ServerPortExistMessage()
        {
            return $"Server {ServerName} and Port {PortNumber} data connection already exists in current config.";
        }

        public string Error => string.Empty;

        /// <summary>
        /// A field is valid only when there are no binding conversion errors and the indexer has
        /// not recorded any messages.
        /// </summary>
        public override bool IsValid => (UIValidationErrorCount==0) && (Errors.Values.Count==0);

        public bool AreEqual(string connectionName)
        {
            return ConnectionName.Equals(connectionName, StringComparison.InvariantCultureIgnoreCase);
        }

        #region Private members

        private readonly DataConnection _dataConnection;
        private List<string> _localHostNames;
        #endregion
    }
}
