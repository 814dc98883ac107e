/*
 * Wraps one AtlasUserConfig for the connection screen, exposing its title and its first data
 * connection's settings as bindable properties. Getters read through FirstConnection, which never
 * changes the config. Setters write through Connection, which adds a data connection when the list
 * is empty. Equals compares only the title and that first connection. The IEditableObject methods
 * keep a clone in _backup that CancelEdit copies back.
 */
using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;

namespace CyriRen.Atlas40.AtlasClientServiceApp.ViewModel
{
    /// <summary>
    /// One connection configuration of the connection screen. Server, port, web service, logging
    /// and paths are those of the configuration's first data connection, which the first edit adds
    /// when the configuration has none. BeginEdit (and EndEdit) take the copy CancelEdit restores.
    /// </summary>
    public class AtlasConnectionViewModel : INotifyPropertyChanged, IEditableObject
    {
        /// <summary>
        /// Held by reference, and every setter writes straight into it, so edits show at once to
        /// anything else holding the same config.
        /// </summary>
        private readonly AtlasUserConfig _connectionConfig;
        /// <summary>
        /// Null until the first BeginEdit or EndEdit; while it is null, CancelEdit does nothing.
        /// </summary>
        private AtlasUserConfig _backup;
        private bool _isEnabled = true;

        public AtlasConnectionViewModel(AtlasUserConfig connectionConfig)
        {
            _connectionConfig = connectionConfig;
        }

        public AtlasUserConfig ConnectionConfig
        {
            get { return _connectionConfig; }
        }

        /// <summary>
        /// Read from the shared config folder; only local configurations are saved.
        /// </summary>
        public bool IsShared { get; set; }

        /// <summary>
        /// False for a local configuration hidden by a shared one of the same name.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; NotifyPropertyChanged("IsEnabled"); }
        }

        public string Title
        {
            get { return _connectionConfig.Title; }
            set { _connectionConfig.Title = value; NotifyPropertyChanged("Title"); }
        }

        public string ServerName
        {
            // Reading uses FirstConnection and writing uses Connection. For a config with zero
            // connections, reading ServerName returns the value of a throwaway DataConnection and
            // leaves Count at 0. Setting ServerName to "x" adds a connection, making Count 1, and
            // stores "x" in it.
            get { return FirstConnection(_connectionConfig).ServerName; }
            set { Connection.ServerName = value; NotifyPropertyChanged("ServerName"); }
        }

        public string PortNumber
        {
            get { return FirstConnection(_connectionConfig).PortNumber; }
            set { Connection.PortNumber = value; NotifyPropertyChanged("PortNumber"); }
        }

        public bool WebService
        {
            get { return FirstConnection(_connectionConfig).WebService; }
            set { Connection.WebService = value; NotifyPropertyChanged("WebService"); }
        }

        public bool LoggingEnabled
        {
            get { return FirstConnection(_connectionConfig).LoggingEnabled; }
            set { Connection.LoggingEnabled = value; NotifyPropertyChanged("LoggingEnabled"); }
        }

        public string LogPath
        {
            get { return FirstConnection(_connectionConfig).LogPath; }
            set { Connection.LogPath = value; NotifyPropertyChanged("LogPath"); }
        }

        public bool LocalCustomEnabled
        {
            get { return FirstConnection(_connectionConfig).LocalCustomEnabled; }
            set { Connection.LocalCustomEnabled = value; NotifyPropertyChanged("LocalCustomEnabled"); }
        }

        public string LocalCustomPath
        {
            get { return FirstConnection(_connectionConfig).LocalCustomPath; }
            set { Connection.LocalCustomPath = value; NotifyPropertyChanged("LocalCustomPath"); }
        }

        public string SharedPath
        {
            get { return FirstConnection(_connectionConfig).SharedPath; }
            set { Connection.SharedPath = value; NotifyPropertyChanged("SharedPath"); }
        }

        private DataConnection Connection
        {
            get
            {
                // An empty list gets one new DataConnection, so index 0 below always exists.
                if (_connectionConfig.DataConnections.Count == 0)
                {
                    _connectionConfig.DataConnections.Add(new DataConnection());
                }
                return _connectionConfig.DataConnections[0];
            }
        }

        private static DataConnection FirstConnection(AtlasUserConfig config)
        {
            // The new DataConnection is not added to the config, so reads on an empty config stay
            // free of side effects.
            return config.DataConnections.Count == 0 ? new DataConnection() : config.DataConnections[0];
        }

        /// <summary>
        /// True when the title and the first data connection's settings match the given
        /// configuration's.
        /// </summary>
        public bool Equals(AtlasUserConfig other)
        {
            // other must not be null, because FirstConnection reads its DataConnections.
            // Connections after the first are ignored on both sides.
            DataConnection connection = FirstConnection(_connectionConfig);
            DataConnection otherConnection = FirstConnection(other);
            // The static string.Equals treats two nulls as equal and null and "" as different.
            return string.Equals(Title, other.Title)
                && string.Equals(connection.ServerName, otherConnection.ServerName)
                && string.Equals(connection.PortNumber, otherConnection.PortNumber)
                && connection.WebService == otherConnection.WebService
                && connection.LoggingEnabled == otherConnection.LoggingEnabled
                && string.Equals(connection.LogPath, otherConnection.LogPath)
                && connection.LocalCustomEnabled == otherConnection.LocalCustomEnabled
                && string.Equals(connection.LocalCustomPath, otherConnection.LocalCustomPath)
                && string.Equals(connection.SharedPath, otherConnection.SharedPath);
        }

        #region IEditableObject

        public void BeginEdit()
        {
            _backup = _connectionConfig.Clone();
        }

        public void EndEdit()
        {
            // EndEdit takes a fresh copy, so a later CancelEdit returns to the state at the end of
            // this edit, not to the state when editing began.
            BeginEdit();
        }

        public void CancelEdit()
        {
            if (_backup != null)
            {
                _connectionConfig.Title = _backup.Title;
                // The config now holds the backup's DataConnections list. BeginEdit then clones
                // again, so _backup is a new copy and the restored state becomes the point a later
                // cancel returns to.
                _connectionConfig.DataConnections = _backup.DataConnections;
                BeginEdit();
                // A null property name tells bindings that every property may have changed, which
                // refreshes all the fields restored above.
                NotifyPropertyChanged(null);
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
