/*
 * Keeps an ordered, observable list of Atlas connection configurations, shared and local, and
 * tracks which one the user is editing. Load and import merge the model collections into view
 * models: when a shared and a local configuration have the same title (ignoring case), the local
 * one is disabled. After each merge the list is re-sorted. Changing the active configuration ends
 * the edit on the old one, begins an edit on the new one, and writes the new title back to the
 * preferences passed to LoadConnectionConfigs. Deleting configurations recreates a default local
 * configuration whenever no local ones remain. Selected subsets can be read back as model
 * collections for saving or export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.Client;

namespace CyriRen.Atlas40.AtlasClientServiceApp.ViewModel
{
    public class ConnectionConfigViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Flags, so Shared | Local selects both kinds; a value of zero selects none.
        /// </summary>
        [Flags]
        public enum ConnectionConfigType
        {
            Shared = 0x1,
            Local = 0x2
        }

        /// <summary>
        /// Title given to the local configuration that EnforceDefaultConfig adds when the last
        /// local one is removed.
        /// </summary>
        private const string STR_DEFAULT_CONFIG_NAME = "Original configuration";

        private readonly ObservableCollection<AtlasConnectionViewModel>
            _connectionConfigurations;
        private AtlasConnectionViewModel _activeConnectionConfig;
        /// <summary>
        /// Set only by LoadConnectionConfigs; until then, or when it is null, changing the active
        /// configuration does not record its title anywhere.
        /// </summary>
        private PreferencesViewModel _preferencesViewModel;

        public ConnectionConfigViewModel()
        {
            _connectionConfigurations =
                new ObservableCollection<AtlasConnectionViewModel>();
        }

        /// <summary>
        /// Assigning a non-null value also stores its title as the preferences' ActiveConfigName.
        /// Assigning null clears the selection but leaves the stored name unchanged.
        /// </summary>
        public AtlasConnectionViewModel ActiveConnectionConfig
        {
            get
            {
                return _activeConnectionConfig;
            }
            set
            {
                SetActiveConnectionConfig(value);
                if ((value != null) && (_preferencesViewModel != null))
                {
                    _preferencesViewModel.ActiveConfigName = value.Title;
                }
            }
        }


        public ObservableCollection<AtlasConnectionViewModel>
            ConnectionConfigurations
        {
            get
            {
                return _connectionConfigurations;
            }
        }

        /// <summary>
        /// Each assignment closes the edit on the previous configuration before opening one on the
        /// new value, even when both are the same object. This is what happens every time
        /// SortConnectionConfigurations restores the selection.
        /// </summary>
        private void SetActiveConnectionConfig(
            AtlasConnectionViewModel config)
        {
            if (_activeConnectionConfig != null)
            {
                _activeConnectionConfig.EndEdit();
            }
            _activeConnectionConfig = config;
            if (_activeConnectionConfig != null)
            {
                _activeConnectionConfig.BeginEdit();
            }
            NotifyPropertyChanged("ActiveConnectionConfig");
        }

        /// <summary>
        /// Shared configurations are appended before local ones so that a local configuration
        /// clashing by name with a shared one is the one disabled. The preferences reference is
        /// stored first. The sorts inside each append reassign a null selection, which leaves the
        /// stored ActiveConfigName intact so it can be read back afterwards.
        /// </summary>
        public void LoadConnectionConfigs(PreferencesViewModel login,
            AtlasUserConfigurations localConnectionConfigs,
            AtlasUserConfigurations sharedConnectionConfigs)
        {
            _preferencesViewModel = login;
            // Ends the edit on whatever was active before the old items are cleared.
            SetActiveConnectionConfig(null);
            ConnectionConfigurations.Clear();
            if (sharedConnectionConfigs != null)
            {
                AppendConnectionConfigs(sharedConnectionConfigs, true);
            }
            if (localConnectionConfigs != null)
            {
                AppendConnectionConfigs(localConnectionConfigs, false);
            }
            AtlasConnectionViewModel lastConfig = null;
            if (login != null)
            {
                string lastConfigName = login.ActiveConfigName;
                 // Only an enabled configuration with the remembered title is restored. A
                 // remembered local title hidden by a shared one therefore falls through to the
                 // default selection.
                 lastConfig =
                    FindConfigByName(lastConfigName)
                    .Where(config =>
                        config.IsEnabled)
                    .FirstOrDefault();
            }
            if (lastConfig == null)
            {
                SelectDefaultActiveConnection();
            }
            else
            {
                SetActiveConnectionConfig(lastConfig);
            }
        }

        /// <summary>
        /// Each incoming configuration is compared with those already in the list, including ones
        /// added earlier in this same batch, by case-insensitive title. A shared arrival disables
        /// every earlier local match. A local arrival is itself disabled if any shared match
        /// exists. Example: shared "Prod" is present and local "prod" is appended, so the new local
        /// item gets IsEnabled false. Matches of the same kind are not disabled. A null collection
        /// is ignored, and null entries are skipped.
        /// </summary>
        public void AppendConnectionConfigs(
            AtlasUserConfigurations connectionConfigs,
            bool isShared)
        {
            if (connectionConfigs != null)
            {
                List<AtlasConnectionViewModel> viewConfigs =
                    connectionConfigs
                    .AtlasUserConfigs
                    .Where(config =>
                        config != null)
                    .Select(connectionConfig =>
                        new AtlasConnectionViewModel(connectionConfig)
                        {
                            IsShared = isShared
                        }
                        )
                    .ToList();
                foreach (AtlasConnectionViewModel viewConfig
                    in viewConfigs)
                {
                    // Looked up before viewConfig is added, so it never matches itself.
                    IEnumerable<AtlasConnectionViewModel> earlierConfigs =
                        FindConfigByName(viewConfig.Title);
                    List<AtlasConnectionViewModel> localConfigs =
                        new List<AtlasConnectionViewModel>();
                    List<AtlasConnectionViewModel> sharedConfigs =
                        new List<AtlasConnectionViewModel>();
                    foreach (AtlasConnectionViewModel earlierConfig 
                        in earlierConfigs)
                    {
                        if (!earlierConfig.IsShared)
                        {
                            localConfigs.Add(earlierConfig);
                        }
                        else
                        {
                            sharedConfigs.Add(earlierConfig);
                        }
                    }
                    if (isShared)
                    {
                        foreach(AtlasConnectionViewModel localConfig 
                            in localConfigs)
                        {
                            localConfig.IsEnabled = false; 
                        }
                    }
                    else
                    {
                        if (sharedConfigs.Count > 0)
                        {
                            viewConfig.IsEnabled = false;
                        }
                    }
                    ConnectionConfigurations.Add(viewConfig);
                }
                SortConnectionConfigurations();
            }
        }

        /// <summary>
        /// Selection sort in place: local configurations first, then shared, each group ordered by
        /// Title.CompareTo. Items are swapped in place rather than rebuilt, so the collection
        /// raises replace notifications. The active configuration is captured and reassigned at the
        /// end through the property, which restarts its edit and raises a change notification.
        /// </summary>
        private void SortConnectionConfigurations()
        {
            AtlasConnectionViewModel activeConnection = ActiveConnectionConfig;
            for (int i = 0; i < this.ConnectionConfigurations.Count - 1; i++)
            {
                int firstIndex = i;
                for (int j = i + 1; j < this.ConnectionConfigurations.Count; j++)
                {
                    AtlasConnectionViewModel firstConfig =
                        ConnectionConfigurations[firstIndex];
                    AtlasConnectionViewModel secondConfig =
                        ConnectionConfigurations[j];
                    // A local item counts as smaller than a shared one, so firstIndex moves to a
                    // local item whenever the current minimum is shared.
                    int compare =
                        firstConfig.IsShared == secondConfig.IsShared
                        ? firstConfig.Title.CompareTo(secondConfig.Title)
                        : firstConfig.IsShared ? 1 : -1;
                    if (compare > 0)
                    {
                        firstIndex = j;
                    }
                }
                AtlasConnectionViewModel prevConfig =
                    ConnectionConfigurations[i];
                ConnectionConfigurations[i] =
                    ConnectionConfigurations[firstIndex];
                ConnectionConfigurations[firstIndex] = prevConfig;
            }
            ActiveConnectionConfig = activeConnection;
        }

        /// <summary>
        /// Returns null without changing anything when the title is already taken, ignoring case.
        /// Otherwise it adds the new configuration and makes it active.
        /// </summary>
        public AtlasConnectionViewModel AddConnectionConfig(string configName)
        {
            return AddConnectionConfig(configName, true);
        }

        /// <summary>
        /// The new configuration copies the logging and path settings of the current active
        /// configuration, but not its server, port or web service. It is appended at the end
        /// without sorting.
        /// </summary>
        private AtlasConnectionViewModel AddConnectionConfig(
            string configName, bool isSelectDefault)
        {
            bool isValidConnectionName =
                FindConfigByName(configName).Count() == 0;
            AtlasConnectionViewModel newConnectionConfig = null;
            if (isValidConnectionName)
            {
                AtlasUserConfig newConnectionConfigModel =
                    new AtlasUserConfig
                    {
                        Title = configName
                    };
                newConnectionConfig =
                    new AtlasConnectionViewModel(newConnectionConfigModel);
                if (ActiveConnectionConfig != null)
                {
                    newConnectionConfig.LoggingEnabled =
                        ActiveConnectionConfig.LoggingEnabled;
                    newConnectionConfig.LogPath =
                        ActiveConnectionConfig.LogPath;
                    newConnectionConfig.LocalCustomEnabled =
                        ActiveConnectionConfig.LocalCustomEnabled;
                    newConnectionConfig.LocalCustomPath =
                        ActiveConnectionConfig.LocalCustomPath;
                    newConnectionConfig.SharedPath =
                        ActiveConnectionConfig.SharedPath;
                }
                ConnectionConfigurations.Add(newConnectionConfig);
                if (isSelectDefault)
                {
                    ActiveConnectionConfig = newConnectionConfig;
                }
            }
            return newConnectionConfig;
        }

        /// <summary>
        /// Returns a materialized list so that callers can go on to add to or disable items in the
        /// collection after the lookup.
        /// </summary>
        private IEnumerable<AtlasConnectionViewModel> FindConfigByName(
            string configName)
        {
            return
                this.ConnectionConfigurations.Where(
                    config => config.Title.Equals(
                        configName, StringComparison.InvariantCultureIgnoreCase)
                        )
                        .ToList();
        }

        /// <summary>
        /// Deletes and, if the deleted item was active, selects the first enabled configuration.
        /// </summary>
        public void DeleteConnectionConfig(
            AtlasConnectionViewModel connectionViewConfig)
        {
            DeleteConnectionConfig(connectionViewConfig, true);
        }

        /// <summary>
        /// Passing false leaves ActiveConnectionConfig still pointing at a removed item if that
        /// item was active; DeleteAllConnectionConfig relies on this and selects afterwards.
        /// EnforceDefaultConfig runs even when the argument is null. It runs before any
        /// reselection, so a recreated default copies its logging and path settings from the
        /// configuration just removed.
        /// </summary>
        public void DeleteConnectionConfig(
            AtlasConnectionViewModel connectionViewConfig, bool isSelectDefault)
        {
            bool wasSelected = false;
            if (connectionViewConfig != null)
            {
                if (ActiveConnectionConfig == connectionViewConfig)
                {
                    wasSelected = true;
                }
                ConnectionConfigurations.Remove(connectionViewConfig);
            }
            EnforceDefaultConfig();
            if (isSelectDefault)
            {
                if (wasSelected)
                {
                    SelectDefaultActiveConnection();
                }
            }
        }


        /// <summary>
        /// Picks the first enabled item in the current order, which after sorting means local
        /// configurations before shared ones. It sets null when nothing is enabled.
        /// </summary>
        private void SelectDefaultActiveConnection()
        {
            ActiveConnectionConfig =
                ConnectionConfigurations
                .Where(item => item.IsEnabled)
                .FirstOrDefault();
        }

        /// <summary>
        /// The name check is inverted compared with AddConnectionConfig: here true means the name
        /// is taken, and null is returned. Unlike AddConnectionConfig, this copies server, port and
        /// web service too, and it always selects the copy. copyConfig is dereferenced whenever the
        /// name is free.
        /// </summary>
        public AtlasConnectionViewModel DuplicateConnectionConfig(
            string configName, AtlasConnectionViewModel copyConfig)
        {
            bool isValidConnectionName =
                FindConfigByName(configName).Count() > 0;
            AtlasConnectionViewModel newConnectionConfig = null;
            if (!isValidConnectionName)
            {
                AtlasUserConfig newConnectionConfigModel =
                    new AtlasUserConfig
                    {
                        Title = configName
                    };
                newConnectionConfig =
                    new AtlasConnectionViewModel(newConnectionConfigModel)
                    {
                        LocalCustomEnabled = copyConfig.LocalCustomEnabled,
                        LocalCustomPath = copyConfig.LocalCustomPath,
                        LoggingEnabled = copyConfig.LoggingEnabled,
                        SharedPath = copyConfig.SharedPath,
                        LogPath = copyConfig.LogPath,
                        ServerName = copyConfig.ServerName,
                        PortNumber = copyConfig.PortNumber,
                        WebService = copyConfig.WebService
                    };
                ConnectionConfigurations.Add(newConnectionConfig);
                ActiveConnectionConfig = newConnectionConfig;
            }
            return newConnectionConfig;
        }

        /// <summary>
        /// Builds a fresh model collection from the underlying model of each matching view model,
        /// disabled ones included, in the list's current order.
        /// </summary>
        public AtlasUserConfigurations GetConnectionConfigurations(
            ConnectionConfigType configType)
        {
            AtlasUserConfigurations connectionConfigurations =
                new AtlasUserConfigurations();
            foreach (AtlasConnectionViewModel config in
                GetConnectionConfigurationList(configType))
            {
                connectionConfigurations.AtlasUserConfigs.Add(
                    config.ConnectionConfig);
            }
            return connectionConfigurations;
        }


        /// <summary>
        /// The query is deferred and re-evaluates the live collection each time it is enumerated.
        /// </summary>
        private IEnumerable<AtlasConnectionViewModel> GetConnectionConfigurationList(
            ConnectionConfigType configType)
        {
            bool isIncludeShared =
                (configType & ConnectionConfigType.Shared) ==
                    ConnectionConfigType.Shared;
            bool isIncludeLocal =
                (configType & ConnectionConfigType.Local) ==
                    ConnectionConfigType.Local;
            IEnumerable<AtlasConnectionViewModel> localConnectionConfigurations =
                this.ConnectionConfigurations
                .Where(config =>
                    config.IsShared && isIncludeShared != false ||
                    !config.IsShared && isIncludeLocal != false);
            return localConnectionConfigurations;
        }

        /// <summary>
        /// Only local configurations are removed; shared ones stay.
        /// </summary>
        public void DeleteAllConnectionConfig()
        {
            // Materialized first because each deletion removes items from the collection the query
            // reads.
            List<AtlasConnectionViewModel>
                localConnectionConfigurations =
                    GetConnectionConfigurationList(
                        ConnectionConfigType.Local)
                        .ToList();
            bool wasActiveConfigDeleted = false;
            foreach (AtlasConnectionViewModel connectionConfig in
                localConnectionConfigurations)
            {
                if (ActiveConnectionConfig == connectionConfig)
                {
                    wasActiveConfigDeleted = true;
                }
                // Each deletion runs EnforceDefaultConfig, so removing the last local
                // configuration immediately adds the default one in its place.
                DeleteConnectionConfig(connectionConfig, false);
            }
            if (wasActiveConfigDeleted)
            {
                SelectDefaultActiveConnection();
            }
        }

        /// <summary>
        /// Keeps at least one local configuration when possible. AddConnectionConfig adds nothing
        /// if a configuration already holds the default title, ignoring case; even then the list is
        /// re-sorted.
        /// </summary>
        private void EnforceDefaultConfig()
        {
            if (GetConnectionConfigurationList(ConnectionConfigType.Local)
                .Count() == 0)
            {
                AddConnectionConfig(STR_DEFAULT_CONFIG_NAME, false);
                SortConnectionConfigurations();
            }
        }

        /// <summary>
        /// Imported configurations are treated as local, so any that share a title with a shared
        /// configuration arrive disabled. The previous selection is restored if there was one;
        /// otherwise the first enabled configuration is chosen.
        /// </summary>
        public void ImportConnectionConfigs(
            AtlasUserConfigurations connectionConfigs)
        {
            AtlasConnectionViewModel wasActive = ActiveConnectionConfig;
            AppendConnectionConfigs(connectionConfigs, false);
            if (wasActive != null)
            {
                ActiveConnectionConfig = wasActive;
            }
            else
            {
                SelectDefaultActiveConnection();
            }
        }

        /// <summary>
        /// Writes the underlying model of a single configuration through ClientServiceIO.
        /// </summary>
        public void ExportConfig(
            string fileName, AtlasConnectionViewModel connectionViewConfig)
        {
            AtlasUserConfig exportModel = connectionViewConfig.ConnectionConfig;
            ClientServiceIO.ExportConfig(exportModel, fileName);
        }

        /// <summary>
        /// Saves a whole model collection, such as one built by GetConnectionConfigurations, to the
        /// given file.
        /// </summary>
        public void ExportConfig(string fileName, 
            AtlasUserConfigurations connectionConfigs)
        {
            ClientServiceIO.Save(connectionConfigs, fileName);
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            // Checked because the event is null while nothing is subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new
                    PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
