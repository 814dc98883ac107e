/*
 * Backs a desktop licensing administration view: it loads state from a licensing service proxy and
 * from signed license files on disk, exposes that state as change-notifying properties and
 * collections, and turns user commands into service calls. LicensingInit is the entry point that
 * builds the proxy, fills the displayed state, creates the commands and finally subscribes to
 * server events. Sync and saving the server configuration tear this down with LicensingClose and
 * run LicensingInit again. The service pushes later changes through the
 * IAtlasServerLicensingEvents callbacks, which write to the same fields the initial load filled.
 * Most failures are written to the event log and forwarded through the MVVM Light messenger under
 * the Exception token instead of propagating.
 */
using Microsoft.Win32;
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using CyriRen.Atlas40.ServerServiceResource;
using System.Configuration;

namespace CyriRen.Atlas40.AtlasServerLicensingApp.ViewModel
{
    /// <summary>
    /// Implements the licensing event callback interface, so the proxy built in LicensingInit
    /// receives this instance and calls the On... methods below when the server reports changes.
    /// </summary>
    public class ServerLicensingViewModel : ViewModelBase, IAtlasServerLicensingEvents
    {
        public const string StatusPropertyName = "Status";
        /// <summary>
        /// Starts empty rather than null so a bound view has a value before anything is assigned.
        /// </summary>
        private string _status = string.Empty;
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged(StatusPropertyName);
                }
            }
        }

        public const string LicensingServerPortPropertyName = "LicensingServerPort";
        /// <summary>
        /// Holds the port as text exactly as read from or written to ServerLicensingAppIO; no
        /// parsing or range check happens here.
        /// </summary>
        private string _licensingServerPort = string.Empty;
        public string LicensingServerPort
        {
            get
            {
                return _licensingServerPort;
            }
            set
            {
                if (_licensingServerPort != value)
                {
                    _licensingServerPort = value;
                    RaisePropertyChanged(LicensingServerPortPropertyName);
                }
            }
        }

        public const string OnlineUsersPropertyName = "OnlineUsers";
        /// <summary>
        /// Methods in this class clear and refill this collection in place instead of replacing it,
        /// so views bound to the instance see item changes through the collection's own
        /// notifications; the setter notifies only when a whole new instance is assigned.
        /// </summary>
        private ObservableCollection<User> _onlineUsers = new ObservableCollection<User>();
        public ObservableCollection<User> OnlineUsers
        {
            get
            {
                return _onlineUsers;
            }
            set
            {
                _onlineUsers = value;
                RaisePropertyChanged(OnlineUsersPropertyName);
            }
        }

        public const string AllUsersPropertyName = "AllUsers";
        /// <summary>
        /// Filled only by ReadAllLicenses from the license files on disk, and trimmed by Delete;
        /// DuplicateCheck reads it.
        /// </summary>
        private ObservableCollection<User> _allUsers = new ObservableCollection<User>();
        public ObservableCollection<User> AllUsers
        {
            get
            {
                return _allUsers;
            }
            set
            {
                _allUsers = value;
                RaisePropertyChanged(AllUsersPropertyName);
            }
        }

        public const string ServersPropertyName = "Servers";
        /// <summary>
        /// Mirrors the server list returned by the proxy; SaveServerConfig sends this same
        /// collection back to the service.
        /// </summary>
        private ObservableCollection<ServerDetails> _servers = new ObservableCollection<ServerDetails>();
        public ObservableCollection<ServerDetails> Servers
        {
            get
            {
                return _servers;
            }
            set
            {
                _servers = value;
                RaisePropertyChanged(ServersPropertyName);
            }
        }

        public const string LicensePoolPropertyName = "LicensePool";
        /// <summary>
        /// Filled from the dictionary returned by the proxy, both at startup and when
        /// OnLicensePoolChange is raised; UpdateLicensePool keeps the same instance and only
        /// replaces its entries.
        /// </summary>
        private ObservableDictionary<string, bool> _licensePool = new ObservableDictionary<string, bool>();
        public ObservableDictionary<string, bool> LicensePool
        {
            get
            {
                return _licensePool;
            }
            set
            {
                _licensePool = value;
                RaisePropertyChanged(LicensePoolPropertyName);
            }
        }
        
        public const string DesignerConcurrentKeyPropertyName = "DesignerConcurrentKey";
        /// <summary>
        /// No initial value, so it stays null until LicensingInit reads the key from the service;
        /// SaveConcurrentKey checks for null before trimming.
        /// </summary>
        private string _designerConcurrentKey;
        public string DesignerConcurrentKey
        {
            get
            {
                return _designerConcurrentKey;
            }
            set
            {
                if (_designerConcurrentKey != value)
                {
                    _designerConcurrentKey = value;
                    RaisePropertyChanged(DesignerConcurrentKeyPropertyName);
                }
            }
        }

        public const string DesignerMaxConcurrentUserPropertyName = "DesignerMaxConcurrentUser";
        /// <summary>
        /// The server returns this limit as a number; it is kept as text through ToString so the
        /// view can bind to it directly.
        /// </summary>
        private string _designerMaxConcurrentUser = string.Empty;
        public string DesignerMaxConcurrentUser
        {
            get
            {
                return _designerMaxConcurrentUser;
            }
            set
            {
                if (_designerMaxConcurrentUser != value)
                {
                    _designerMaxConcurrentUser = value;
                    RaisePropertyChanged(DesignerMaxConcurrentUserPropertyName);
                }
            }
        }

        public const string DesignerConcurrentUserCountPropertyName = "DesignerConcurrentUserCount";
        private string _designerConcurrentUserCount = string.Empty;
        public string DesignerConcurrentUserCount
        {
            get
            {
                return _designerConcurrentUserCount;
            }
            set
            {
                if (_designerConcurrentUserCount != value)
                {
                    _designerConcurrentUserCount = value;
                    RaisePropertyChanged(DesignerConcurrentUserCountPropertyName);
                }
            }
        }

        public const string RuntimeConcurrentKeyPropertyName = "RuntimeConcurrentKey";
        private string _runtimeConcurrentKey;
        public string RuntimeConcurrentKey
        {
            get
            {
                return _runtimeConcurrentKey;
            }
            set
            {
                if (_runtimeConcurrentKey != value)
                {
                    _runtimeConcurrentKey = value;
                    RaisePropertyChanged(RuntimeConcurrentKeyPropertyName);
                }
            }
        }

        public const string RuntimeMaxConcurrentUserPropertyName = "RuntimeMaxConcurrentUser";
        private string _runtimeMaxConcurrentUser = string.Empty;
        public string RuntimeMaxConcurrentUser
        {
            get
            {
                return _runtimeMaxConcurrentUser;
            }
            set
            {
                if (_runtimeMaxConcurrentUser != value)
                {
                    _runtimeMaxConcurrentUser = value;
                    RaisePropertyChanged(RuntimeMaxConcurrentUserPropertyName);
                }
            }
        }

        public const string RuntimeConcurrentUserCountPropertyName = "RuntimeConcurrentUserCount";
        /// <summary>
        /// Updated both at startup and by OnRuntimeConcurrentUserCountChange, so it follows the
        /// server count while subscribed.
        /// </summary>
        private string _runtimeConcurrentUserCount = string.Empty;
        public string RuntimeConcurrentUserCount
        {
            get
            {
                return _runtimeConcurrentUserCount;
            }
            set
            {
                if (_runtimeConcurrentUserCount != value)
                {
                    _runtimeConcurrentUserCount = value;
                    RaisePropertyChanged(RuntimeConcurrentUserCountPropertyName);
                }
            }
        }

        public const string LogsPropertyName = "Logs";
        private string _logs = string.Empty;
        /// <summary>
        /// Grows as OnErrorMsg and OnInfoMsg append lines; only ClearLogsCommand resets it, and
        /// unlike most text properties the setter raises a change even when the value is unchanged.
        /// </summary>
        public string Logs
        {
            get
            {
                return _logs;
            }
            set
            {
                _logs = value;
                RaisePropertyChanged(LogsPropertyName);
            }
        }

        public const string ClientSideAuthenticationPropertyName = "ClientSideAuthentication";
        private bool _clientSideAuthentication;
        public bool ClientSideAuthentication
        {
            get
            {
                return _clientSideAuthentication;
            }
            set
            {
                if (_clientSideAuthentication != value)
                {
                    _clientSideAuthentication = value;
                    RaisePropertyChanged(ClientSideAuthenticationPropertyName);
                }
            }
        }

        public const string SecurityDisabledPropertyName = "SecurityDisabled";
        private bool _securityDisabled;
        public bool SecurityDisabled
        {
            get
            {
                return _securityDisabled;
            }
            set
            {
                if (_securityDisabled != value)
                {
                    _securityDisabled = value;
                    RaisePropertyChanged(SecurityDisabledPropertyName);
                }
            }
        }

        public const string CloudBasedLicensingPropertyName = "CloudBasedLicensing";
        private bool _cloudBasedLicensing;
        public bool CloudBasedLicensing
        {
            get
            {
                return _cloudBasedLicensing;
            }
            set
            {
                if (_cloudBasedLicensing != value)
                {
                    _cloudBasedLicensing = value;
                    RaisePropertyChanged(CloudBasedLicensingPropertyName);
                }
            }
        }

        /// <summary>
        /// Every service call goes through this proxy; LicensingInit replaces it on each run, and
        /// LicensingClose closes the underlying channel.
        /// </summary>
        private ServerLicensingResilientProxy _licensingClient;
        public RelayCommand SaveConcurrentKeyCommand { get; private set; }
        public RelayCommand SyncCommand { get; private set; }
        public RelayCommand EndSessionCommand { get; private set; }
        public RelayCommand DuplicateCheckCommand { get; private set; }
        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand DeleteCommand { get; private set; }
        public RelayCommand SaveConfigCommand { get; private set; }
        public RelayCommand ImportLicenseCommand { get; private set; }
        public RelayCommand ClearLogsCommand { get; private set; }
        /// <summary>
        /// Receives the grid's selected items as a plain IList; the handler copies them into
        /// _selectedOnlineUsers for EndSession.
        /// </summary>
        public RelayCommand<IList> OnlineUsersSelectionChangedCommand { get; private set; }
        /// <summary>
        /// Receives the Infragistics selection holder; the handler extracts the bound User objects
        /// into _selectedAllUsers for Delete.
        /// </summary>
        public RelayCommand<DataPresenterBase.SelectedItemHolder> AllUsersSelectionChangedCommand { get; private set; }


        /// <summary>
        /// Snapshot of the online grid selection; null until the first selection event, and
        /// EndSession treats null and empty the same.
        /// </summary>
        private IList<User> _selectedOnlineUsers;
        private IList<User> _selectedAllUsers;

        /// <summary>
        /// Drives KeepConnection; created anew inside each LicensingInit run.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Any failure during the first load is logged and sent to the messenger, so the view model
        /// is still created, but properties and commands assigned after the failing step keep their
        /// defaults.
        /// </summary>
        public ServerLicensingViewModel()
        {
            try
            {
                LicensingInit();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        private void LicensingInit()
        {
            // The port comes from local app storage, not from the service proxy, so it can be
            // shown even though the proxy is only built on the next line.
            LicensingServerPort = ServerLicensingAppIO.PortGet();
            // The proxy receives this instance as the callback target, the machine name, and the
            // service port from the application settings.
            _licensingClient = new ServerLicensingResilientProxy(this, Environment.MachineName,
                                                                 ConfigurationManager.AppSettings.Get("ServerLicensingServicePort"));
            UpdateOnlineUsers(_licensingClient.GetOnlineUsers());

            // Due time 0 makes the first keep-alive run at once; the period is 30 * 60 * 1000 =
            // 1,800,000 ms, so it repeats every 30 minutes on a thread pool thread.
            _timer = new Timer(KeepConnection, null, 0, 30 * 60 * 1000);

            // Reads license files from disk; an invalid file makes this throw, which aborts the
            // rest of this method.
            ReadAllLicenses();
            LoadServerConfig();

            UpdateLicensePool(_licensingClient.GetLicenseKeysFromPool());

            DesignerConcurrentKey = _licensingClient.GetDesignerConcurrentKey();
            DesignerMaxConcurrentUser = _licensingClient.GetDesignerMaxConcurrentUserLimit().ToString();
            DesignerConcurrentUserCount = _licensingClient.GetDesignerConcurrentUserCount().ToString();
            RuntimeConcurrentKey = _licensingClient.GetRuntimeConcurrentKey();
            RuntimeMaxConcurrentUser = _licensingClient.GetRuntimeMaxConcurrentUserLimit().ToString();
            RuntimeConcurrentUserCount = _licensingClient.GetRuntimeConcurrentUserCount().ToString();

            // Commands are assigned only after all the service reads above return, so a failing
            // read leaves them unset on the first load.
            SaveConcurrentKeyCommand = new RelayCommand(SaveConcurrentKey);
            SyncCommand = new RelayCommand(Sync);
            EndSessionCommand = new RelayCommand(EndSession);
            DuplicateCheckCommand = new RelayCommand(DuplicateCheck);
            RefreshCommand = new RelayCommand(Refresh);
            DeleteCommand = new RelayCommand(Delete);
            SaveConfigCommand = new RelayCommand(SaveConfig);
            ImportLicenseCommand = new RelayCommand(ImportLicense);
            // Clears the log text locally only; nothing is sent to the service.
            ClearLogsCommand = new RelayCommand(() => Logs = string.Empty);

            OnlineUsersSelectionChangedCommand = new RelayCommand<IList>(
                (users) =>
                {
                    // Each selected item is cast to User, so a row of another type throws
                    // InvalidCastException here.
                    _selectedOnlineUsers = users.Cast<User>().ToList();
                });

            AllUsersSelectionChangedCommand = new RelayCommand<DataPresenterBase.SelectedItemHolder>(
                (users) =>
                {
                    _selectedAllUsers = new List<User>();

                    foreach (var record in users.Records)
                    {
                        // Each selected record is assumed to be a DataRecord whose DataItem is the
                        // bound User.
                        DataRecord dataRecord = (DataRecord)record;
                        _selectedAllUsers.Add((User)dataRecord.DataItem);
                    }
                });

            // Subscribing last means server callbacks start only after the initial state above is
            // loaded, so a push cannot be overwritten by a later initial read.
            _licensingClient.Subscribe(EventType.All);
        }

        /// <summary>
        /// Scans the configuration folder for *.atlaslic files, builds one User per file, and marks
        /// each with an error text when the file fails validation; a missing folder leaves AllUsers
        /// untouched.
        /// </summary>
        private void ReadAllLicenses()
        {
            if(AtlasFile.DirectoryExists(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.Configuration)))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.Configuration));
                FileInfo[] configFiles = directoryInfo.GetFiles("*" + ".atlaslic");

                // Users are collected in a separate list first, so AllUsers is cleared and
                // refilled only after every file has parsed; if one file throws, AllUsers keeps
                // its previous contents.
                List<User> onlineUsers = new List<User>();

                foreach(FileInfo configFile in configFiles)
                {
                    XmlDocument document = new XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities
                    // referenced by the file.
                    document.XmlResolver = null;
                    document.Load(configFile.FullName);
                    
                    try
                    {
                        // The file name without extension is taken as the user name; for example a
                        // file named u1.atlaslic gives the user name u1, which Delete later uses
                        // to rebuild the path.
                        string userName = Path.GetFileNameWithoutExtension(configFile.FullName);

                        // A file without a LicenseKey element yields an empty key, and
                        // DuplicateCheck treats all such empty keys as equal.
                        string licenseKey = string.Empty;
                        bool concurrentUser = false;
                        DateTime? expiryDate = null;

                        if (document.GetElementsByTagName("LicenseKey").Count > 0)
                        {
                            licenseKey = document.GetElementsByTagName("LicenseKey")[0].InnerText;
                        }

                        string errorMsg = string.Empty;
                        // The public key is used to check the XML signature of the whole document
                        // before any content is trusted for the error text.
                        RSA cryptoAlgorithm = (RSA)LicUtil.GetPublicKey();
                        // verify the signature of xml input
                        if (!LicUtil.VerifyXmlDocument(cryptoAlgorithm, document))
                        {
                            errorMsg = "License corrupted. Please contact support.";
                        }
                        else if (document.GetElementsByTagName("ErrorMsg").Count > 0)
                        {
                            errorMsg = document.GetElementsByTagName("ErrorMsg")[0].InnerText;
                        }
                        else if (!LicUtil.ValidateFileName(userName, true, document))
                        {
                            errorMsg = "Invalid license. Please contact support.";
                        }
                        else
                        {
                            // XmlNodeList's indexer returns null when no element matches, so a
                            // file without HardwareId passes this check, while a present but empty
                            // one fails it.
                            if (document.GetElementsByTagName("HardwareId")[0] != null && string.IsNullOrEmpty(document.GetElementsByTagName("HardwareId")[0].InnerText))
                            {
                                errorMsg = "Invalid license. Please contact support.";
                            }
                        }

                        // A user counts as concurrent when the limit parses to a value above zero;
                        // for example 5 gives true and 0 gives false, and non-numeric text throws
                        // and lands in the catch below.
                        if (document.GetElementsByTagName("ConcurrentUserLimit")[0] != null)
                        {
                            concurrentUser = int.Parse(document.GetElementsByTagName("ConcurrentUserLimit")[0].InnerText) > 0;
                        }

                        if (document.GetElementsByTagName("ExpiryDate")[0] != null)
                        {
                            // The stored value is read as DateTime ticks, counts of 100-nanosecond
                            // intervals from the start of year 1, so "0" gives DateTime.MinValue.
                            expiryDate = new DateTime(long.Parse(document.GetElementsByTagName("ExpiryDate")[0].InnerText));
                        }

                        // Files that fail validation are still listed, carrying their error text,
                        // so the view can show why a license is rejected.
                        onlineUsers.Add(new User(userName, licenseKey, errorMsg, concurrentUser, expiryDate));
                    }
                    catch (Exception)
                    {
                        // The user sees a generic message, and the rethrow lets the caller log the
                        // actual exception and stops the scan.
                        Messenger.Default.Send("Invalid license. Please contact support.", Constants.MessageToken.Message);
                        throw;
                    }
                }

                _allUsers.Clear();

                foreach(User user in onlineUsers)
                {
                    _allUsers.Add(user);
                }
            }
        }

        /// <summary>
        /// Refreshes the port and the server settings shown in the view; without a proxy it reloads
        /// only the port and leaves Servers empty.
        /// </summary>
        private void LoadServerConfig()
        {
            LicensingServerPort = ServerLicensingAppIO.PortGet();

            // Cleared before the null check, so a missing proxy still empties the list instead of
            // showing stale servers.
            Servers.Clear();
            
            if(_licensingClient != null)
            {
                foreach(ServerDetails serverDetails in _licensingClient.LoadServerList())
                {
                    Servers.Add(serverDetails);
                }
                ClientSideAuthentication = _licensingClient.ClientSideAuthenticationEnabled();
                SecurityDisabled = _licensingClient.SecurityDisabled();
                CloudBasedLicensing = _licensingClient.CloudBasedLicensing();
            }
        }

        /// <summary>
        /// The order matters: the port is stored locally, the settings are sent to the service, the
        /// proxy is closed before the licensing service is restarted, and LicensingInit then
        /// reconnects to the restarted service and reloads all state.
        /// </summary>
        private void SaveServerConfig()
        {
            IsBusy = true;
            // Stored before the service call, so the local port is saved even if the service
            // rejects the rest of the settings.
            ServerLicensingAppIO.PortSet(LicensingServerPort);

            try
            {
                // The flags are sent together with the server list, so all of them are saved in
                // one call.
                _licensingClient.SaveServerList(_servers, ClientSideAuthentication, SecurityDisabled, CloudBasedLicensing);

                LicensingClose();

                new ServerServiceController(ServiceUtils.LicensingServiceName()).RestartService();

                LicensingInit();
            }
            finally
            {
                // Resets the busy flag even when any step throws; the exception itself still
                // reaches SaveConfig.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Detaches from server events and closes the proxy channel; Sync, SaveServerConfig and
        /// Cleanup call it before LicensingInit runs again or the view closes.
        /// </summary>
        public void LicensingClose()
        {
            try
            {
                _licensingClient.Unsubscribe();
            }
            catch (Exception e)
            {
                // An unsubscribe failure is only logged, so the channel is still closed below.
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
            }

            ResilientProxy.CloseProxy((ICommunicationObject)_licensingClient.Instance);

            // The online list is cleared because it is only valid while subscribed; AllUsers is
            // left alone since it comes from disk.
            OnlineUsers.Clear();
        }

        /// <summary>
        /// Timer callback that keeps the service connection alive; exceptions are caught here
        /// because an unhandled exception on a timer thread would end the process.
        /// </summary>
        private void KeepConnection(object obj)
        {
            try
            {
                _licensingClient.KeepConnection();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        /// <summary>
        /// Server push with the full current online list; the local list is replaced, not merged.
        /// </summary>
        public void OnOnlineUserListChanged(List<User> onlineUsers)
        {
            try
            {
                UpdateOnlineUsers(onlineUsers);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        public void OnErrorMsg(string errorMsg)
        {
            try
            {
                // Each entry is one line of level, local time and text, for example "ERROR -
                // <time> text" followed by a newline.
                Logs += "ERROR - " + DateTime.Now + " " + errorMsg + Environment.NewLine;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        public void OnInfoMsg(string infoMsg)
        {
            try
            {
                // Also used locally to confirm successful commands, so the log mixes server
                // notices with results of this view's own actions.
                Logs += "INFO - " + DateTime.Now + " " + infoMsg + Environment.NewLine;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        public void OnLicensePoolChange(Dictionary<string, bool> licensePool)
        {
            try
            {
                UpdateLicensePool(licensePool);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        /// <summary>
        /// Server push of the new designer user count; it is stored as text like the value read at
        /// startup.
        /// </summary>
        public void OnDesignerConcurrentUserCountChange(int count)
        {
            try
            {
                DesignerConcurrentUserCount = count.ToString();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        public void OnDesignerMaxConcurrentUserLimitChange(int max)
        {
            try
            {
                DesignerMaxConcurrentUser = max.ToString();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        public void OnRuntimeConcurrentUserCountChange(int count)
        {
            try
            {
                RuntimeConcurrentUserCount = count.ToString();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        public void OnRuntimeMaxConcurrentUserLimitChange(int max)
        {
            try
            {
                RuntimeMaxConcurrentUser = max.ToString();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        /// <summary>
        /// Rereads only the license files; online users, the license pool and the server settings
        /// are not reloaded.
        /// </summary>
        private void Refresh()
        {
            try
            {
                ReadAllLicenses();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        /// <summary>
        /// Runs the full save and restart sequence, then reads the settings back from the service;
        /// the success line is logged only if both steps return without throwing.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                SaveServerConfig();
                LoadServerConfig();
                OnInfoMsg("Save successful");
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        /// <summary>
        /// Reconnects from scratch: closing first drops the old subscription, so the reload and
        /// fresh subscription in LicensingInit do not stack callbacks from two connections.
        /// </summary>
        private void Sync()
        {
            try
            {
                IsBusy = true;
                LicensingClose();
                LicensingInit();
                OnInfoMsg("Synchronization successful");
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reports every pair of non-concurrent users that share a key; concurrent users are
        /// skipped because their keys are meant to be shared.
        /// </summary>
        private void DuplicateCheck()
        {
            try
            {
                bool pass = true;
                // Maps each key to the first user seen with it, so later duplicates are always
                // reported against that first user; for example u1, u2 and u3 sharing key K give
                // two lines, u1 with u2 and u1 with u3.
                Dictionary<string, string> keyMap = new Dictionary<string, string>();

                foreach (User user in _allUsers)
                {
                    if (!user.ConcurrentUser)
                    {
                        if (keyMap.ContainsKey(user.LicenseKey))
                        {
                            OnErrorMsg(string.Format("{0} and {1} shares the same key - {2}", keyMap[user.LicenseKey], user.UserName, user.LicenseKey));
                            pass = false;
                        }
                        else
                        {
                            keyMap.Add(user.LicenseKey, user.UserName);
                        }
                    }
                }

                // One summary message is shown whatever the number of duplicates; details are only
                // in the log.
                Messenger.Default.Send(
                    pass
                    ? "No users share the same key."
                    : "One or more users share the same key. Please refer to the Logs tab for more info.",
                    Constants.MessageToken.Message);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        /// <summary>
        /// Deletes the license files of the selected users, removes them from the list, then asks
        /// the server to refresh its license pool in the background.
        /// </summary>
        private void Delete()
        {
            try
            {
                if(_selectedAllUsers != null && _selectedAllUsers.Count > 0)
                {
                    foreach (User user in _selectedAllUsers)
                    {
                        // The path is rebuilt from the user name plus the .atlaslic extension,
                        // matching how ReadAllLicenses derived the name.
                        File.Delete(Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.Configuration), user.UserName + ".atlaslic"));
                    }

                    foreach (User user in _selectedAllUsers)
                    {
                        _allUsers.Remove(user);
                    }

                    // Runs on a thread pool thread so the view is not blocked; the lambda catches
                    // its own exceptions because the outer catch does not cover this thread.
                    ThreadPool.QueueUserWorkItem(
                        obj =>
                        {
                            try
                            {
                                _licensingClient.RefreshLicensePool();
                            }
                            catch (Exception e)
                            {
                                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                                Messenger.Default.Send(e, Constants.MessageToken.Exception);
                            }
                        });

                    // Clears the selection so a second Delete does nothing until the user selects
                    // again.
                    _selectedAllUsers.Clear();
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        /// <summary>
        /// Refills the existing collection in place so bindings stay attached to the same instance.
        /// </summary>
        private void UpdateOnlineUsers(List<User> onlineUsers)
        {
            OnlineUsers.Clear();
            foreach (User user in onlineUsers)
            {
                OnlineUsers.Add(user);
            }
        }

        private void UpdateLicensePool(Dictionary<string, bool> licensePool)
        {
            _licensePool.Clear();
            foreach (KeyValuePair<string, bool> entry in licensePool)
            {
                _licensePool.Add(entry.Key, entry.Value);
            }
        }
        
        /// <summary>
        /// Lets the user pick an XML file whose root element is LicensePool and sends the distinct,
        /// non-empty Key attributes of its License children to the server.
        /// </summary>
        private void ImportLicense()
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                // ShowDialog returns a nullable bool, so comparing with true treats both cancel
                // and no result as no import.
                if (ofd.ShowDialog() == true)
                {
                    List<string> licenseKeys = new List<string>();

                    XDocument doc = XDocument.Load(ofd.FileName);

                    // The root element name is taken from the property name constant, so the root
                    // must be named LicensePool; any other root makes this null and nothing is
                    // imported.
                    XElement licensePool = doc.Element(LicensePoolPropertyName);
                    if (licensePool != null)
                    {
                        var licenseKeyNodes =
                            from licenseNode in licensePool.Elements("License")
                            select licenseNode.Attribute("Key");

                        // Missing and empty keys are skipped and repeats dropped in first-seen
                        // order; for example keys A, A and an empty value give the single key A.
                        foreach (var licenseKeyNode in licenseKeyNodes.Where(licenseKeyNode =>
                            licenseKeyNode != null &&
                            !string.IsNullOrEmpty(licenseKeyNode.Value) &&
                            !licenseKeys.Contains(licenseKeyNode.Value)))
                        {
                            licenseKeys.Add(licenseKeyNode.Value);
                        }


                        if (licenseKeys.Count > 0)
                        {
                            // The import runs in the background and nothing here updates
                            // LicensePool directly.
                            ThreadPool.QueueUserWorkItem(
                                obj =>
                                    {
                                        try
                                        {
                                            _licensingClient.ImportLicenses(licenseKeys);
                                        }
                                        catch (Exception e)
                                        {
                                            AtlasEventLog.Write(e, "Atlas Server Licensing App");
                                            Messenger.Default.Send(e, Constants.MessageToken.Exception);
                                        }
                                    });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        /// <summary>
        /// Trims both keys, which also updates the bound fields, then saves them together in one
        /// service call.
        /// </summary>
        public void SaveConcurrentKey()
        {
            try
            {
                IsBusy = true;

                // The inner finally clears the busy flag before the success message or the outer
                // catch runs, so the view is released on both paths.
                try
                {
                    if (DesignerConcurrentKey != null)
                    {
                        // Assigning the trimmed value raises a change only if trimming removed
                        // whitespace, so the view then shows the value that will be saved.
                        DesignerConcurrentKey = DesignerConcurrentKey.Trim();
                    }

                    if (RuntimeConcurrentKey != null)
                    {
                        RuntimeConcurrentKey = RuntimeConcurrentKey.Trim();
                    }

                    _licensingClient.SaveConcurrentKey(DesignerConcurrentKey, RuntimeConcurrentKey);
                }
                finally
                {
                    IsBusy = false;
                }
                // Reached only if the save returned without throwing.
                OnInfoMsg("Concurrent keys saved successfully.");
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                Messenger.Default.Send(e, Constants.MessageToken.Exception);
            }
        }

        /// <summary>
        /// Ends the server sessions of the selected online users and removes them from the local
        /// list at once, without waiting for the server.
        /// </summary>
        private void EndSession()
        {
            if (_selectedOnlineUsers != null && _selectedOnlineUsers.Count > 0)
            {
                // Several selected rows can carry the same session id, so Distinct sends each
                // session once; for example two rows with session S give one id.
                List<Guid> clientSessionIds = _selectedOnlineUsers.Select(user => user.ClientSessionId).Distinct().ToList();
                ThreadPool.QueueUserWorkItem(
                    obj =>
                        {
                            try
                            {
                                // Runs on a pool thread, so a failure is only logged and reported;
                                // the rows already removed locally are not restored.
                                _licensingClient.RemoveUsersAndMarkInvalid(clientSessionIds);
                            }
                            catch (Exception e)
                            {
                                AtlasEventLog.Write(e, "Atlas Server Licensing App");
                                Messenger.Default.Send(e, Constants.MessageToken.Exception);
                            }
                        });

                foreach (User user in _selectedOnlineUsers)
                {
                    OnlineUsers.Remove(user);
                }
            }
        }

        /// <summary>
        /// Closes the service connection before the base cleanup when the view model is released.
        /// </summary>
        public override void Cleanup()
        {
            LicensingClose();
            base.Cleanup();
        }
    }
}
