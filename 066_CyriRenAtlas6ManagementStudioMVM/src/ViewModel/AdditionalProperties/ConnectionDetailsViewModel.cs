/*
 * Connects a management studio client to a remote management service, checks the service license,
 * and mirrors that license and the service configuration into bindable properties for a settings
 * page. Connect(ViewModelBase) disables the connect buttons through OverrideCantConnect and resets
 * EventCompleted. It then runs Connect(ConnectionDetails, bool, ViewModelBase) on a worker task,
 * which sets _proxy, validates the license, copies details into the properties, signals
 * EventCompleted and finally clears the override. IsConnected is derived only from whether _proxy
 * is non-null. Its setter starts or stops a 30 second timer whose callback checks that this
 * client's session is still current. Service callbacks from IManagementEvents are logged or
 * forwarded through the messenger on the main view model's task scheduler. Disconnect tears
 * everything down on the UI dispatcher and is guarded against re-entry by _isDisconnecting.
 */
using GalaSoft.MvvmLight;
using System;
using System.ServiceModel;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Diagnostics;
using CyriRen.Atlas6.ManagementStudio.MVM.Properties;
using System.Threading.Tasks;
using System.Collections.Generic;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ServerServiceUtils;
using CyriRen.Atlas6.ServerServiceLibrary;
using Unity;
using Unity.Injection;
using Unity.Resolution;
using System.Linq;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.CommonClient.WPF;
using System.ServiceModel.Discovery;
using CyriRen.Atlas6.Designer.DB.MVM.Utils;
using System.ServiceProcess;
using System.Threading;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using User = CyriRen.Atlas6.Common.LicensingUtilities.User;
using CyriRen.Atlas6.ManagementStudio.MVM.Model.LicenseManagement;
using CyriRen.Atlas6.ManagementStudio.Shared;
using Microsoft.Win32;
using CyriRen.Atlas6.Common.LicensingUtilities;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    /// <summary>
    /// Allows the user to configure and manage the connection to the Management Service.
    /// </summary>
    public class ConnectionDetailsViewModel : PropertiesPageViewModelBase, IManagementEvents
    {
        /// <summary>
        /// Serves as both the due time and the period of _checkConnectionTimer, so the session
        /// check first runs 30 000 ms after the timer is armed and then repeats at that interval
        /// while connected.
        /// </summary>
        private const int CheckConnectionTimeout = 30 * 1000; // in milliseconds

        private ManagementServiceTreeNodeViewModel _treeNodeVm;
        /// <summary>
        /// Backing store for CompanyName, LicenseKey, FirstName, LastName, Email and
        /// IsLicenseActivated, and returned as-is by LicenseDetails. ActivateManagementService
        /// compares a caller's object with this reference to decide whether values must be copied
        /// in.
        /// </summary>
        LicenseDetails _licenseDetails = new LicenseDetails();
        /// <summary>
        /// Backing store for ConfigPort, ClientSideAuthentication, SecurityDisabled,
        /// UserInactivityTimeout and MobilePublishLocation. Connect and UpdateServiceConfig fill it
        /// from the server, ClearAdditionalSettings resets it, and GetServiceConfig builds a new
        /// object from it.
        /// </summary>
        ManagementServiceConfig _svcConfig = new ManagementServiceConfig();
        /// <summary>
        /// Backing store for ServerName, Port, Domain, UserName and Password. GetProxy reads its
        /// values when the user-triggered connect builds a proxy, so edits made through those
        /// properties take effect on the next connect.
        /// </summary>
        ConnectionDetails _connectionDetails;
        /// <summary>
        /// The live connection. IsConnected is computed as _proxy != null, so clearing this field
        /// is what marks the client as disconnected. Code that clears it then assigns IsConnected
        /// so the timer, commands and bindings catch up.
        /// </summary>
        IManagementService _proxy;

        /// <summary>
        /// Created stopped, armed by the IsConnected setter and by CheckConnectionCallback, and
        /// stopped by Disconnect and by setting IsConnected to false.
        /// </summary>
        Timer _checkConnectionTimer;

        /// <summary>
        /// One GUID string per view model instance. It is passed to ConnectToMgtService,
        /// DisconnectFromMgtService and IsCurrentClientSession, and it is compared in
        /// OnForceDisconnectByOtherUser so that only notices about this session act.
        /// </summary>
        string _clientSessionId;
        /// <summary>
        /// Set at the start of Disconnect to reject a second call. While set,
        /// CheckConnectionCallback and the event forwarders skip their work. Every assignment to
        /// IsConnected resets it to false.
        /// </summary>
        bool _isDisconnecting;

        /// <summary>Constructor.</summary>
        public ConnectionDetailsViewModel(ConnectionDetails connectionDetails = null)
        {

            _clientSessionId = Guid.NewGuid().ToString();

            _connectionDetails = connectionDetails;

            // Replacing a null argument lets the connection property getters read
            // _connectionDetails without null checks.
            if (_connectionDetails == null)
            {
                _connectionDetails = new ConnectionDetails();
            }

            // The can-execute predicates depend on _proxy and _overrideCantConnect. For that
            // reason SetOverrideCantConnect and the IsConnected setter both raise
            // CanExecuteChanged on these three commands.
            ConnectCommand = new RelayCommand(Connect, CanConnect);
            DisconnectCommand = new RelayCommand(Disconnect, CanDisconnect);
            ConnectOrDisconnectCommand = new RelayCommand(ConnectOrDisconnect, CanConnectOrDisconnect);

            // Timeout.Infinite for both the due time and the period creates the timer without
            // starting it. Nothing runs until IsConnected is set to true.
            _checkConnectionTimer = new Timer(CheckConnectionCallback, null, Timeout.Infinite, Timeout.Infinite);

            // Handles a restart request whose payload is a port. A payload of 0 keeps the current
            // Port, and any other value replaces it before the restart and reconnect.
            MessengerInstance.Register<int>(this, Constants.MessageToken.RestartManagementService, (port) =>
            {
                WaitCursor waitCursor = new WaitCursor(ViewModelLocator.MainStatic);

                if (port != 0)
                {
                    Port = port;
                }

                // The service name has to be read through Proxy before DisconnectCommand runs,
                // because Disconnect clears _proxy. The handler therefore assumes a connection
                // exists when the message arrives.
                string managementServiceName = Proxy.GetServiceName();

                DisconnectCommand.Execute(null);

                // The restart runs on the thread pool. ContinueWith without options runs the
                // continuation whether RestartService returns or throws, so the progress dialog
                // closes and the wait cursor is disposed in either case.
                Task.Run(() => { return ServiceUtil.RestartService(managementServiceName, ServerName); })
                    .ContinueWith((t) =>
                    {
                        Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseProgressDialog);
                        waitCursor.Dispose();

                        // The reconnect uses the possibly updated Port. It is skipped when
                        // CanConnect is false, for example when ServerName is empty or another
                        // connect is still running.
                        if (CanConnect())
                        {
                            Connect();
                        }
                    });
            });

            // The list contents are not used: UpdateLicensePool asks the server again.
            // OnLicensePoolChange forwards server notifications to this same token, so those also
            // come back here.
            MessengerInstance.Register<List<LicensePoolLicense>>(this, Constants.MessageToken.OnLicensePoolChange, UpdateLicensePool);

            // Both commands close the modal window through the messenger, with true for OK and
            // false for Cancel as the payload.
            OkCommand = new RelayCommand(() => { MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow); });
            CancelCommand = new RelayCommand(() => { MessengerInstance.Send(false, Constants.MessageToken.CloseModalWindow); });

            ToggleViewAdditionalConnectionSettingsCommand = new RelayCommand(OnToggleViewAdditionalConnectionSettings);
            ToggleViewSecuritySettingsCommand = new RelayCommand(OnToggleViewSecuritySettings);

            EditConnectionDetailsCommand = new RelayCommand(OnEditConnectionDetails);
            // EditLicensingDetailsCommand can execute only while a proxy exists.
            // EditConnectionDetailsCommand has no such condition.
            EditLicensingDetailsCommand = new RelayCommand(OnEditLicensingDetails, () => { return IsConnected; });
        }

        /// <summary>
        /// The licensePool argument is ignored. Activation state is recomputed by a round trip
        /// through CheckIsLicenseActivated using the license key currently held. Nothing happens
        /// while disconnected.
        /// </summary>
        private void UpdateLicensePool(List<LicensePoolLicense> licensePool)
        {
            if (this.Proxy != null)
            {
                this.IsLicenseActivated = CheckIsLicenseActivated(this.Proxy, this._licenseDetails.LicenseKey);
            }
        }

        /// <summary>
        /// The license counts as activated when any user returned by GetAllUsers carries the same
        /// key, compared with ordinal string equality. For example, the key "K1" is activated only
        /// if some returned user has exactly "K1". A null key matches users whose key is also null.
        /// </summary>
        private bool CheckIsLicenseActivated(IManagementService proxy, string licenseKey)
        {
            return proxy.GetAllUsers().FirstOrDefault(l => l.LicenseKey == licenseKey) != null;
        }

        private void OnEditLicensingDetails()
        {
            // Shares its message token with the connection-details edit (payload 1) and the
            // publish-locations command (payload 3). Only the integer payload differs.
            MessengerInstance.Send(2, Constants.MessageToken.ShowServerConnectionSettingsWindow);
        }

        /// <summary>
        /// Edit the connection details (eg the server name, port, user, password
        /// used to connect to the Management Service).
        /// </summary>
        private void OnEditConnectionDetails()
        {
            MessengerInstance.Send(1, Constants.MessageToken.ShowServerConnectionSettingsWindow);
        }

        #region View Additional Connection Settings Command

        private void OnToggleViewAdditionalConnectionSettings()
        {
            // Goes through the property setter so that both the flag and
            // AdditionalConnectionSettingsShowHideText raise change notifications.
            IsAdditionalConnectionSettingsVisible = !_isAdditionalConnectionSettingsVisible;
        }

        #endregion

        #region View Security Settings Command

        /// <summary>Method invoked when the Command is executed.</summary>
        private void OnToggleViewSecuritySettings()
        {
            // Goes through the property setter so that both the flag and
            // SecuritySettingsShowHideText raise change notifications.
            IsSecuritySettingsVisible = !_isSecuritySettingsVisible;
        }

        #endregion

        /// <summary>
        /// Each call resolves a new IManagementService from the Unity container, overriding
        /// constructor parameters by name. This view model, which implements IManagementEvents,
        /// goes in as proxyReference. The server name is trimmed, and the nullable port is passed
        /// as a string, so a null Port becomes an empty string. The caller owns the result and
        /// either keeps it as _proxy or closes it with CloseProxy.
        /// </summary>
        private IManagementService GetProxy(ConnectionDetails connectionDetails)
        {
            return ViewModelLocator.MainStatic.Container.Resolve<IManagementService>(new ParameterOverride("proxyReference", this),
                                                                                     new ParameterOverride("licensingServerName", connectionDetails.ServerName.Trim()),
                                                                                     new ParameterOverride("licensingServerPort", connectionDetails.Port.ToString()),
                                                                                      new ParameterOverride("domain", new InjectionParameter<string>(connectionDetails.Domain)),
                                                                                     new ParameterOverride("userName", new InjectionParameter<string>(connectionDetails.UserName)),
                                                                                     new ParameterOverride("password", new InjectionParameter<string>(connectionDetails.Password)) // The injection parameter results in a null being passed if the password is empty
                        );
        }

        #region ConnectCommand
        /// <summary>
        /// True while a connect attempt is in progress. It forces CanConnect,
        /// CanConnectOrDisconnect and IsConnectBtnEnabled to false so a second attempt cannot
        /// start.
        /// </summary>
        bool _overrideCantConnect;

        /// <summary>
        /// The setter acts only on a real change. Outside unit tests it updates through the
        /// application dispatcher, because it is also written from the worker task that runs the
        /// connect and it raises CanExecuteChanged.
        /// </summary>
        bool OverrideCantConnect
        {
            get
            {
                return _overrideCantConnect;
            }
            set
            {
                if (_overrideCantConnect != value)
                {
                    if (MainViewModel.IsRunningUnitTest)
                    {
                        SetOverrideCantConnect(value);
                    }
                    else
                    {
                        MainViewModel.ApplicationDispatcher.Invoke(() =>
                        {
                            SetOverrideCantConnect(value);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Stores the flag, then re-evaluates the three connection commands. IsConnectBtnEnabled is
        /// not notified here; it is refreshed through ConnectBtnText when IsConnected is set.
        /// </summary>
        private void SetOverrideCantConnect(bool newVal)
        {
            _overrideCantConnect = newVal;
            ConnectCommand.RaiseCanExecuteChanged();
            DisconnectCommand.RaiseCanExecuteChanged();
            ConnectOrDisconnectCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Example: not connected, ServerName "srv01" and Port 8080 gives true. A null Port gives
        /// false, because the lifted comparison null &gt; 0 evaluates to false. A Port of 0 also
        /// gives false.
        /// </summary>
        internal bool CanConnect()
        {
            if (this.OverrideCantConnect)
                return false;

            return IsConnected == false &&
                  string.IsNullOrEmpty(ServerName) == false &&
                  Port > 0;
        }

        /// <summary>
        /// Disconnecting needs only a live proxy, so this is equivalent to IsConnected.
        /// </summary>
        internal bool CanDisconnect()
        {
            return _proxy != null;
        }

        /// <summary>
        /// Picks the predicate that matches what ConnectOrDisconnect will do in the current state,
        /// after the in-progress override has been checked.
        /// </summary>
        internal bool CanConnectOrDisconnect()
        {
            if (this.OverrideCantConnect)
                return false;

            if (IsConnected)
            {
                return CanDisconnect();
            }
            else
            {
                return CanConnect();
            }
        }

        /// <summary>
        /// Whenever CanConnect is false it falls through to Disconnect, even when the reason is an
        /// empty server name. In that case Disconnect returns at once, because it does nothing
        /// while not connected.
        /// </summary>
        void ConnectOrDisconnect()
        {
            if (CanConnect())
            {
                Connect();
            }
            else
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Test connection to the Management Service and returns the
        /// license details associated with the service.  The connection
        /// is then closed.
        /// </summary>
        /// <param name="connectionDetails">The connection details.</param>
        /// <param name="licenseDetails">License details associated with the Management Service.</param>
        /// <returns>
        /// true if a connection can be made and a valid license exists
        /// associated with the service, false otherwise.  Note that if this
        /// function returns false, the licensing details will be empty.
        /// </returns>
        internal bool TestConnect(ConnectionDetails connectionDetails,
                                  out LicenseDetails licenseDetails,
                                  out ManagementServiceConfig svcConfig)
        {
            // Works on a temporary proxy and never touches _proxy. Each failure, including a
            // tampered license reported through ErrorMsg, leaves the method as an exception after
            // the finally block closes the proxy, so a normal return carries true. When no license
            // exists the call still succeeds and licenseDetails stays empty.
            IManagementService proxy = null;
            bool success = false;
            licenseDetails = new LicenseDetails(); // empty

            try
            {
                proxy = GetProxy(connectionDetails);
                // svcConfig is assigned before the license checks. The out parameter therefore
                // carries the server configuration whenever the method returns normally.
                svcConfig = proxy.GetConfig();

                if (proxy.LicenseExist("AtlasManagementService", null))
                {
                    License license = proxy.GetLicense("AtlasManagementService", null);

                    if (!string.IsNullOrEmpty(license.ErrorMsg))
                    {
                        throw new Exception("An existing management service license file was found but tampering was detected " +
                                            "- please contact Support" + Environment.NewLine + Environment.NewLine + license.ErrorMsg);
                    }

                    licenseDetails.CompanyName = license.CompanyName;
                    licenseDetails.LicenseKey = license.LicenseKey;
                    licenseDetails.FirstName = license.FirstName;
                    licenseDetails.LastName = license.LastName;
                    licenseDetails.Email = license.Email;
                    licenseDetails.IsActivated = CheckIsLicenseActivated(proxy, license.LicenseKey);
                }

                success = true;
            }

            finally
            {
                // proxy is non-null only when GetProxy returned. The cast requires that the
                // container hands back a ResilientProxy<ManagementClient, IManagementService>.
                if (proxy != null)
                {
                    ((ResilientProxy<ManagementClient, IManagementService>)proxy).CloseProxy();
                }
            }

            return success;
        }

        /// <summary>Connect to the Atlas Management Service manually (eg via the management studio GUI)
        /// - this checks if a valid license exists based on the connection details
        /// stored in the ConnectionDetails class.  If the service does not contain a valid license
        /// this command will display a license dialog.</summary>
        private void Connect()
        {
            // Uses the main view model as the owner of the wait cursor.
            Connect(ViewModelLocator.MainStatic);
        }

        /// <summary>Connect to the Atlas Management Service manually (eg via the management studio GUI)
        /// - this checks if a valid license exists based on the connection details
        /// stored in the ConnectionDetails class.  If the service does not contain a valid license
        /// this command will display a license dialog.</summary>
        /// <param name="vmForWaitCursor">The vm for the wait cursor</param>
        internal void Connect(ViewModelBase vmForWaitCursor)
        {
            // Disables the connect buttons and resets EventCompleted before the worker task
            // starts. Anything waiting on EventCompleted blocks until the background connect
            // reaches EventCompleted.Set.
            OverrideCantConnect = true;
            EventCompleted.Reset();

            // The return value of the overload is discarded. Its finally block is what clears
            // OverrideCantConnect once the attempt ends.
            Task.Factory.StartNew(() =>
            {
                Connect(_connectionDetails, true, vmForWaitCursor);
            });
        }

        /// <summary>Connects to the Atlas Management Service with the specified connection details.
        /// This is called either from the Connect command (see the Connect method) or directly from a test
        /// case</summary>
        /// <param name="connectionDetails">The connection details.</param>
        /// <param name="checkLicense">Specifies whether to check the license validity.</param>
        /// <returns>true if the connection was successful, false otherwise.</returns>
        internal bool Connect(ConnectionDetails connectionDetails, bool checkLicense, ViewModelBase vmForWaitCursor)
        {
            // The outer finally clears OverrideCantConnect on every exit, including the early
            // return when the user declines to take over another session.
            try
            {
                bool success = false;
                // When no license check is requested, the license counts as already checked, so a
                // successful connection is enough for success.
                bool licenseChecked = !checkLicense;
                bool licenseRejected = false;

                if (!string.IsNullOrEmpty(ServerName))
                {
                    // The comparison is case-insensitive and made after trimming. For example, "
                    // LocalHost " becomes Environment.MachineName. The rewrite goes to
                    // _connectionDetails through the ServerName property, not to the
                    // connectionDetails argument.
                    if (ServerName.Trim().Equals("localhost", StringComparison.OrdinalIgnoreCase))
                    {
                        // use actual machine name
                        ServerName = Environment.MachineName;
                    }
                }

                // Resets _isDisconnecting, stops the session timer and refreshes the bindings
                // before the attempt. _proxy itself is not changed here.
                IsConnected = false;

                using (new WaitCursor(vmForWaitCursor))
                {

                    try
                    {
                        // IsConnected reads true from this point, because it only tests _proxy.
                        // The rejection paths below set _proxy back to null.
                        _proxy = GetProxy(connectionDetails);

                        string clientSessionId;
                        // The first call asks without taking over. When it is refused, the out
                        // value is shown in the prompt as the current holder of the connection.
                        if (!_proxy.ConnectToMgtService(_clientSessionId, Environment.UserName, false, out clientSessionId))
                        {
                            if (WpfMessageBoxHelper.ShowResult(string.Format("{0} is currently connected to the Management Service\r\n\r\nDo you want to take over the session?", clientSessionId), "Alert", MessageBoxButtonEnum.YesNo, MessageBoxImageEnum.Question) == MessageBoxResultEnum.No)
                            {
                                // Declining closes and clears the proxy, so IsConnected reads
                                // false. The finally block still clears OverrideCantConnect.
                                ((ResilientProxy<ManagementClient, IManagementService>)_proxy).CloseProxy();
                                _proxy = null;
                                IsConnected = false;
                                return false;
                            }

                            // Repeats the request with the take-over flag set. A second refusal
                            // becomes an exception, which the catch below reports.
                            if (!_proxy.ConnectToMgtService(_clientSessionId, Environment.UserName, true, out clientSessionId))
                            {
                                throw new Exception("Unable to take over the connection...try restarting the Management Service in the Windows Service Manager");
                            }
                        }

                        Proxy.RefreshLicensePool();

                        // A reference comparison. When a caller passed its own ConnectionDetails
                        // object, its values are copied into the bound properties, which write
                        // them into _connectionDetails so the page shows what was used.
                        if (connectionDetails != _connectionDetails)
                        {
                            this.ServerName = connectionDetails.ServerName;
                            this.Port = connectionDetails.Port;
                            this.Domain = connectionDetails.Domain;
                            this.UserName = connectionDetails.UserName;
                            this.Password = connectionDetails.Password;
                        }

                        // Starts true when the check is skipped, so a connection without a license
                        // check is treated as licensed.
                        bool license = !checkLicense;

                        License actualLicense = null;

                        if (checkLicense)
                        {

                            license = _proxy.LicenseExist("AtlasManagementService", null);

                            // Cleared before validation. It becomes true again only through
                            // UpdateLicensePool once the license has been accepted.
                            IsLicenseActivated = false;

                            if (license == true)
                            {
                                // The progress dialog is shown only while the license is
                                // validated. The finally block closes it even when validation
                                // throws, and the exception then reaches the outer catch.
                                ProgressDialogViewModel pdvm = ViewModelLocator.ProgressDialogViewModelStatic;
                                pdvm.Init("Connecting", null, "Validating license...", false, null);
                                pdvm.ShowDialog(true);

                                try
                                {
                                    actualLicense = _proxy.ValidateManagementServiceLicense(connectionDetails.UserName,
                                                                                            connectionDetails.Domain,
                                                                                            connectionDetails.Password);
                                }
                                finally
                                {
                                    pdvm.Close();
                                }

                                // A non-empty ErrorMsg means the license was rejected. The proxy
                                // is closed and cleared, the error is reported, the user is sent
                                // to the connection details page and the configuration wizard
                                // opens. OverrideCantConnect is cleared before the wizard opens.
                                if (!string.IsNullOrEmpty(actualLicense.ErrorMsg))
                                {
                                    ((ResilientProxy<ManagementClient, IManagementService>)_proxy).CloseProxy();
                                    _proxy = null;
                                    IsConnected = false;

                                    MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(new Exception(actualLicense.ErrorMsg),
                                                                                                                              "Error validating management service license"), Constants.MessageToken.Error);
                                    MessengerInstance.Send(String.Empty, Constants.MessageToken.NavigateConnectionDetailsPage);
                                    OverrideCantConnect = false;

                                    MessengerInstance.Send(String.Empty, Constants.MessageToken.ShowSvcMgrConfigWizard);
                                    licenseRejected = true;
                                }

                                // After a rejection _proxy is null, so this block runs only for an
                                // accepted license. It sets licenseChecked, which success later
                                // depends on.
                                if (IsConnected)
                                {
                                    licenseChecked = true;
                                    CompanyName = actualLicense.CompanyName;
                                    LicenseKey = actualLicense.LicenseKey;
                                    FirstName = actualLicense.FirstName;
                                    LastName = actualLicense.LastName;
                                    Email = actualLicense.Email;

                                    // The service configuration is copied through the property
                                    // setters so each bound field raises a change notification.
                                    ManagementServiceConfig svcConfig = _proxy.GetConfig();
                                    ConfigPort = svcConfig.Port;
                                    ClientSideAuthentication = svcConfig.ClientSideAuthentication;
                                    SecurityDisabled = svcConfig.DisableSecurity;
                                    UserInactivityTimeout = TimeSpan.FromMilliseconds(svcConfig.InactivityTimeout);
                                    MobilePublishLocation = svcConfig.MobilePublishLocation;

                                    // Passes the pool only to satisfy the signature.
                                    // UpdateLicensePool then sets IsLicenseActivated from the
                                    // server's user list.
                                    this.UpdateLicensePool(this.Proxy.GetLicenseKeysFromPool());
                                }
                            }
                            else
                            {
                                ((ResilientProxy<ManagementClient, IManagementService>)_proxy).CloseProxy();
                                _proxy = null;
                                IsConnected = false;
                                MessengerInstance.Send("Please activate your management service license", Constants.MessageToken.Info);
                                MessengerInstance.Send(String.Empty, Constants.MessageToken.NavigateConnectionDetailsPage);
                                OverrideCantConnect = false;
                                MessengerInstance.Send(String.Empty, Constants.MessageToken.ShowSvcMgrConfigWizard);
                                licenseRejected = true;
                            }

                        }

                        if (!licenseRejected)
                        {
                            // Assigning IsConnected here arms the 30 second session timer and
                            // refreshes the connect buttons.
                            IsConnected = _proxy != null;

                            if (licenseChecked == false &&
                                license == true)
                            {
                                licenseChecked = true;
                            }

                            // Success requires both a live proxy and a license that was accepted
                            // or not checked. Only then are other parts of the application
                            // notified.
                            if (IsConnected &&
                                licenseChecked)
                            {

                                success = true;

                                // Runs on the main view model's task scheduler as a child of any
                                // task currently running. A failure in a
                                // ConnectedToManagementService handler is logged and reported but
                                // does not stop SubscribeToEvents from running.
                                Task.Factory.StartNew(() =>
                                                    {
                                                        try
                                                        {
                                                            MessengerInstance.Send<IManagementService>(_proxy, Constants.MessageToken.ConnectedToManagementService);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            AtlasEventLog.Write(ex);
                                                            MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, "Unexpected exception"), Constants.MessageToken.Error);
                                                        }
                                                        SubscribeToEvents(_proxy);
                                                    }, CancellationToken.None, TaskCreationOptions.AttachedToParent, ViewModelLocator.MainStatic.TaskScheduler);
                            }
                        }

                    }

                    catch (Exception ex)
                    {
                        // Any exception in the attempt, whether from the proxy, a refused
                        // take-over or license validation, clears _proxy and is logged and
                        // reported as a connection failure.
                        _proxy = null;
                        IsConnected = false;
                        AtlasEventLog.Write(ex);
                        MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, "Unable to connect to Atlas Management service"), Constants.MessageToken.Error);
                    }

                    // Connection failures reach here but license rejections do not, because those
                    // already opened the wizard. The override is cleared and the connection
                    // settings window opens with payload 1 from a worker task.
                    if (!licenseRejected && !IsConnected)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            MessengerInstance.Send(String.Empty, Constants.MessageToken.NavigateConnectionDetailsPage);
                            OverrideCantConnect = false;
                            MessengerInstance.Send(1, Constants.MessageToken.ShowServerConnectionSettingsWindow);
                        });
                    }

                    // Signals waiters on success and on failure. The return after a declined
                    // take-over leaves the using block before this call.
                    EventCompleted.Set();
                }

                return success;
            }
            finally
            {
                // Skips the dispatcher round trip when the flag was already cleared on one of the
                // paths above.
                if (OverrideCantConnect)
                {
                    OverrideCantConnect = false;
                }
            }
        }

        private void SubscribeToEvents(IManagementService proxy)
        {
            // Subscribes to all event types. Notifications then arrive through the
            // IManagementEvents members at the end of this class.
            proxy.Subscribe(EventType.All);
        }
        #endregion

        #region Disconnect Command

        /// <summary>Execute the Disconnect Command</summary>
        internal void Disconnect()
        {
            // Guards against re-entry from the timer callback, the forced-disconnect handler and
            // the commands. It also makes the method do nothing while no proxy exists.
            if ( _isDisconnecting == true ||
                 IsConnected == false )
            {
                return;
            }

            _isDisconnecting = true;
            // Stops the session check first, so the timer callback does not run against a proxy
            // that is being torn down.
            _checkConnectionTimer.Change(Timeout.Infinite, Timeout.Infinite);

            // Invoke is synchronous, so the teardown has finished on the UI thread when Disconnect
            // returns. IsConnected is checked again inside, because it is read before the
            // dispatch.
            MainViewModel.ApplicationDispatcher.Invoke(() =>
            {
                if (IsConnected)
                {
                    using (new Utils.OverrideWaitCursor())
                    {
                        // Unsubscribe from management service events
                        try
                        {
                            // Each teardown step has its own try block. A failure is only logged,
                            // so a dead service still lets the client reach the disconnected
                            // state.
                            _proxy.DisconnectFromMgtService(_clientSessionId);
                        }
                        catch (Exception ex)
                        {
                            AtlasEventLog.Write(ex);
                        }

                        try
                        {
                            ResilientProxy<ManagementClient, IManagementService> proxy = (ResilientProxy<ManagementClient, IManagementService>)_proxy;

                            // Unsubscribe is attempted only while the channel is usable.
                            // CloseProxy is called in every channel state.
                            if (proxy.Proxy.State != CommunicationState.Closing &&
                                proxy.Proxy.State != CommunicationState.Closed &&
                                proxy.Proxy.State != CommunicationState.Faulted)
                            {
                                _proxy.Unsubscribe();
                            }

                            proxy.CloseProxy();
                        }
                        catch (Exception ex)
                        {
                            AtlasEventLog.Write(ex);
                        }

                        // Clearing _proxy and then assigning IsConnected stops the timer and
                        // resets _isDisconnecting. DisconnectedFromManagementService is broadcast
                        // only after the license and configuration mirrors are empty.
                        _proxy = null;
                        ClearLicenseDetails();
                        ClearAdditionalSettings();
                        IsConnected = false;
                        MessengerInstance.Send<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService);
                        ConnectCommand.RaiseCanExecuteChanged();
                    }
                }
            });
        }

        /// <summary>
        /// Each field is cleared through its property, so every bound field raises a change
        /// notification.
        /// </summary>
        void ClearLicenseDetails()
        {
            LicenseKey = null;
            FirstName = null;
            LastName = null;
            Email = null;
            CompanyName = null;
            IsLicenseActivated = false;
        }

        /// <summary>
        /// Resets the configuration mirror to defaults. The timeout becomes TimeSpan zero, which is
        /// stored as 0 ms.
        /// </summary>
        void ClearAdditionalSettings()
        {
            ConfigPort = 0;
            ClientSideAuthentication = false;
            SecurityDisabled = false;
            UserInactivityTimeout = default(TimeSpan);
            MobilePublishLocation = null;
        }

        #endregion

        /// <summary>Attempts to activate the Management Service License with
        /// the specified LicenseDetails information.</summary>
        /// <param name="licenseDetails">The LicenseDetail information to use to activate the license.</param>
        ///  <param name="vmForWaitCursor">The VM to use for the wait cursor.</param>
        /// <param name="connectIfNotConnectedAfterActivation">A value indicating whether to connect to the management service
        /// after successfully activating the license... only relevant if the management service is not already connected
        /// prior to activating the license.</param>
        /// <returns>true if the license was successfully activated, false otherwise.</returns>
        internal bool ActivateManagementService(LicenseDetails licenseDetails, ViewModelBase vmForWaitCursor, bool connectIfNotConnectedAfterActivation)
        {
            // The cursor is disposed, and EventCompleted set, in the outer finally on every
            // outcome.
            WaitCursor cursor = new WaitCursor(vmForWaitCursor);
            bool success = false;
            // This snapshot decides both which proxy is used and whether that proxy is closed
            // afterwards. The live _proxy is reused while connected, and a temporary one is opened
            // otherwise.
            bool isConnected = this.IsConnected;
            try
            {
                IManagementService proxy = null;

                try
                {
                    proxy = isConnected ? this._proxy : GetProxy(this._connectionDetails);

                    // Sends the key and contact fields with the current credentials. The company
                    // name is not included in the request.
                    License license = proxy.ActivateManagementService(new License { LicenseKey = licenseDetails.LicenseKey, FirstName = licenseDetails.FirstName, LastName = licenseDetails.LastName, Email = licenseDetails.Email }, this.UserName, this.Domain, this.Password);

                    if (string.IsNullOrEmpty(license.ErrorMsg))
                    {
                        success = true;
                        this.IsLicenseActivated = true;

                        // When the caller passed the view model's own LicenseDetails, the values
                        // are already in place. Otherwise they are copied through the setters and
                        // the caller's object is marked activated.
                        if (licenseDetails != this._licenseDetails)
                        {
                            this.LicenseKey = licenseDetails.LicenseKey;
                            this.FirstName = licenseDetails.FirstName;
                            this.LastName = licenseDetails.LastName;
                            this.Email = licenseDetails.Email;
                            this.CompanyName = licenseDetails.CompanyName;
                            licenseDetails.IsActivated = this.IsLicenseActivated;
                        }

                        WpfMessageBoxHelper.Show("License key activation successful", "Info", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information);
                    }
                    else
                    {
                        // A non-empty ErrorMsg is turned into an exception. The catch below logs
                        // and reports it, and success stays false.
                        throw new Exception(license.ErrorMsg);
                    }

                    // This connect skips the license check and uses the view model's own details.
                    // Its return value is not used. It sets a new _proxy, while the finally block
                    // below closes only the temporary local proxy.
                    if (isConnected == false && connectIfNotConnectedAfterActivation)
                    {
                        // now try to connect
                        Connect(this._connectionDetails, false, vmForWaitCursor);
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex);
                    MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, "Failed to activate service"), Constants.MessageToken.Error);
                }
                finally
                {
                    // Only a temporary proxy opened by this call is closed. The live connection is
                    // left open.
                    if (proxy != null && isConnected == false)
                    {
                        ((ResilientProxy<ManagementClient, IManagementService>)proxy).CloseProxy();
                    }
                }

            }

            finally
            {
                EventCompleted.Set();
                cursor.Dispose();
            }

            return success;
        }

        /// <summary>
        /// Gets a ManagementServiceConfig based on the values of the ConfigPort,
        /// InactivityTimeout, MobilePublishLocation, ClientSideAuthentication and SecurityDisabled
        /// properties.
        /// </summary>
        /// <returns>The management service configuration.</returns>
        public ManagementServiceConfig GetServiceConfig()
        {
            // Built from the mirrored properties, with the timeout converted to milliseconds. For
            // example, a UserInactivityTimeout of 5 minutes becomes 300000.
            return new ManagementServiceConfig
            {
                Port = this.ConfigPort,
                InactivityTimeout = this.UserInactivityTimeout.TotalMilliseconds,
                MobilePublishLocation = this.MobilePublishLocation,
                ClientSideAuthentication = this.ClientSideAuthentication,
                DisableSecurity = this.SecurityDisabled
            };
        }

        /// <summary>
        /// Updates the management service configuration.
        /// </summary>
        /// <param name="svcConfig">The service configuration object.</param>
        internal void UpdateServiceConfig(ManagementServiceConfig svcConfig)
        {
            // Reuses the live proxy when connected and opens a temporary one otherwise. Exceptions
            // from UpdateConfig reach the caller after the temporary proxy is closed.
            bool isConnected = this.IsConnected;
            IManagementService proxy = null;

            try
            {
                proxy = isConnected ? _proxy : GetProxy(this._connectionDetails);

                proxy.UpdateConfig(svcConfig);
                // The mirrored properties change only after UpdateConfig returned without
                // throwing, so they reflect what the server accepted.
                this.ConfigPort = svcConfig.Port;
                this.UserInactivityTimeout = TimeSpan.FromMilliseconds(svcConfig.InactivityTimeout);
                this.ClientSideAuthentication = svcConfig.ClientSideAuthentication;
                this.SecurityDisabled = svcConfig.DisableSecurity;
                this.MobilePublishLocation = svcConfig.MobilePublishLocation;
            }

            finally
            {
                if (proxy != null &&
                    isConnected == false)
                {
                    ((ResilientProxy<ManagementClient, IManagementService>)proxy).CloseProxy();
                }
            }
        }

        /// <summary>
        /// Checks the Atlas Management Service connection.
        /// </summary>
        /// <param name="obj">The object (required by Threading.Timer).</param>
        void CheckConnectionCallback(object obj)
        {
            // Runs on a thread-pool thread. It does nothing while disconnected or while a
            // disconnect is in progress.
            if (_proxy != null && !_isDisconnecting)
            {
                try
                {
                    // Stops the timer during the check so a slow call cannot overlap the next
                    // tick. The timer is re-armed below only if the connection survived.
                    _checkConnectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    if (_proxy.IsCurrentClientSession(_clientSessionId) == false)
                    {
                        // The server no longer recognises _clientSessionId. The user is told
                        // before the client disconnects.
                        WpfMessageBoxHelper.Show("The Atlas Management Service session is no longer valid",
                                               "Alert",
                                               MessageBoxButtonEnum.OK,
                                               MessageBoxImageEnum.Information);
                        Disconnect();
                    }
                }
                catch (Exception ex)
                {
                    // Any communication failure is treated as a lost connection: it is logged and
                    // reported, then Disconnect runs.
                    AtlasEventLog.Write(ex);
                    MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, "Communication error with the Atlas Management service.  Please check that the service is running."), Constants.MessageToken.Error);
                    Disconnect();
                }

                // After Disconnect, IsConnected is false, so the timer stays stopped until a later
                // connect.
                if (IsConnected)
                {
                    _checkConnectionTimer.Change(CheckConnectionTimeout, CheckConnectionTimeout);
                }
            }
        }

        #region property IsConnected
        public const string IsConnectedPropertyName = "IsConnected";

        /// <summary>Gets/sets whether the management studio client is connected to the management service.</summary>
        public bool IsConnected
        {
            get
            {
                // Derived only from _proxy. The value passed to the setter is never stored.
                return _proxy != null;
            }

            set
            {
                // Every assignment clears _isDisconnecting. The value then only chooses whether
                // the session timer runs: true arms it at 30 s due time and period, and false
                // stops it.
                _isDisconnecting = false;
                if (!value)
                {
                    _checkConnectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                else
                {
                    _checkConnectionTimer.Change(CheckConnectionTimeout, CheckConnectionTimeout);
                }
                RaisePropertyChanged(() => IsConnected);
                RaisePropertyChanged(() => OtherSectionsVisibility);
                ConnectCommand.RaiseCanExecuteChanged();
                DisconnectCommand.RaiseCanExecuteChanged();
                ConnectOrDisconnectCommand.RaiseCanExecuteChanged();
                // The ConnectBtnText setter ignores its value. Assigning null only raises change
                // notifications for the button text and IsConnectBtnEnabled.
                ConnectBtnText = null;
            }
        }
        #endregion

        #region property IsConnectBtnEnabled

        /// <summary>Gets/sets whether the user can click on the connect button.</summary>
        public bool IsConnectBtnEnabled
        {
            get
            {
                if (OverrideCantConnect)
                    return false;

                // The button is enabled when a click can act: disconnect while connected, or
                // connect when CanConnect allows it. It is disabled while an attempt is running.
                return IsConnected || CanConnect();
            }
        }
        #endregion

        #region property ConnectBtnText

        /// <summary>Gets/sets the text to display on the connect button.</summary>
        public string ConnectBtnText
        {
            // The text follows IsConnected. The setter exists only to raise notifications for this
            // property and IsConnectBtnEnabled.
            get { return IsConnected ? "disconnect" : "connect"; }

            set
            {
                RaisePropertyChanged(() => ConnectBtnText);
                RaisePropertyChanged(() => IsConnectBtnEnabled);
            }
        }
        #endregion

        public IManagementService Proxy
        {
            get
            {
                // Null while disconnected. Callers such as the restart handler and
                // UpdateLicensePool depend on that.
                return _proxy;
            }
        }

        /// <summary>
        /// Gets or sets the connection details used to connect to the Management Service.
        /// </summary>
        public ConnectionDetails ConnectionDetails
        {
            get
            {
                return _connectionDetails;
            }
            // Replaces the object behind the five connection properties and raises their
            // notifications. It does not touch _proxy. The connection property getters dereference
            // the new object, so it must not be null.
            set
            {
                _connectionDetails = value;
                RaisePropertyChanged(ServerNamePropertyName);
                RaisePropertyChanged(PortPropertyName);
                RaisePropertyChanged(UserNamePropertyName);
                RaisePropertyChanged(PasswordPropertyName);
                RaisePropertyChanged(DomainPropertyName);
            }
        }

        /// <summary>Gets/sets the LicenseDetails for the Management Service.</summary>
        public LicenseDetails LicenseDetails
        {
            get
            {
                return _licenseDetails;
            }
        }

        #region property ServerName
        public const string ServerNamePropertyName = "ServerName";

        /// <summary>Gets/sets the name of the server running the Management Service.</summary>
        public string ServerName
        {
            get
            {
                return _connectionDetails.ServerName;
            }
            set
            {
                // Like the other connection properties, it writes through to _connectionDetails
                // and raises a notification only when the value changes.
                if (_connectionDetails.ServerName != value)
                {
                    _connectionDetails.ServerName = value;
                    RaisePropertyChanged(ServerNamePropertyName);
                }
            }
        }
        #endregion

        #region property Port
        public const string PortPropertyName = "Port";

        /// <summary>Gets or sets the port.</summary>
        /// <value>The port.</value>
        public int? Port
        {
            // Nullable: CanConnect treats null or values up to 0 as unusable, and GetProxy turns
            // null into an empty string.
            get
            {
                return _connectionDetails.Port;
            }
            set
            {
                if (_connectionDetails.Port != value)
                {
                    _connectionDetails.Port = value;
                    RaisePropertyChanged(PortPropertyName);
                }
            }
        }
        #endregion

        #region property Domain

        public const string DomainPropertyName = "Domain";

        /// <summary>
        /// Gets or sets the domain used to connect to the management service.
        /// </summary>
        /// <value>
        /// The domain.
        /// </value>
        public string Domain
        {
            get
            {
                return _connectionDetails.Domain;
            }
            set
            {
                if (_connectionDetails.Domain != value)
                {
                    _connectionDetails.Domain = value;
                    RaisePropertyChanged(DomainPropertyName);
                }
            }
        }
        #endregion

        #region property UserName
        public const string UserNamePropertyName = "UserName";

        /// <summary>Gets/sets the User Name.</summary>
        public string UserName
        {
            get
            {
                return _connectionDetails.UserName;
            }
            set
            {
                if (_connectionDetails.UserName != value)
                {
                    _connectionDetails.UserName = value;
                    RaisePropertyChanged(UserNamePropertyName);
                }
            }
        }
        #endregion

        #region property Password
        public const string PasswordPropertyName = "Password";

        /// <summary>Gets/sets the password.</summary>
        public string Password
        {
            get
            {
                return _connectionDetails.Password;
            }
            set
            {
                if (_connectionDetails.Password != value)
                {
                    _connectionDetails.Password = value;
                    RaisePropertyChanged(PasswordPropertyName);
                }
            }
        }
        #endregion

        #region property OtherSectionsVisibility

        public bool OtherSectionsVisibility
        {
            // Mirrors IsConnected. The IsConnected setter raises this notification, and this
            // setter ignores its value.
            get
            {
                return IsConnected;
            }

            set
            {
                RaisePropertyChanged(() => OtherSectionsVisibility);
            }
        }
        #endregion

        #region property IsSecuritySettingsVisible

        private bool _isSecuritySettingsVisible;

        /// <summary>
        /// Gets or sets a value indicating whether security settings are visible.
        /// </summary>
        /// <value><c>true</c> if security settings are visible; otherwise, <c>false</c>.</value>
        public bool IsSecuritySettingsVisible
        {
            get
            {
                return _isSecuritySettingsVisible;
            }

            set
            {
                if (_isSecuritySettingsVisible != value)
                {
                    _isSecuritySettingsVisible = value;
                    RaisePropertyChanged(() => IsSecuritySettingsVisible);
                    RaisePropertyChanged(() => SecuritySettingsShowHideText);
                }
            }
        }

        /// <summary>
        /// Gets or sets the hide or show text used for the security settings configuration button.
        /// </summary>
        /// <value>
        /// The security settings show hide text.
        /// </value>
        public string SecuritySettingsShowHideText
        {
            get
            {
                // Gives the label for the toggle: "show" while the section is hidden and "hide"
                // while it is visible.
                return (_isSecuritySettingsVisible == false ? "show" : "hide");
            }
        }
        #endregion

        #region property IsAdditionalConnectionSettingsVisible

        private bool _isAdditionalConnectionSettingsVisible;

        /// <summary>
        /// Gets or sets a value indicating whether additional connection settings (e.g. the service on which the management service is running,
        /// the management service port and closing if no activity) are visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if additional connection settings (e.g. the service on which the management service is running,
        /// the management service port and closing if no activity) are visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsAdditionalConnectionSettingsVisible
        {
            get
            {
                return _isAdditionalConnectionSettingsVisible;
            }

            set
            {
                if (_isAdditionalConnectionSettingsVisible != value)
                {
                    _isAdditionalConnectionSettingsVisible = value;
                    RaisePropertyChanged(() => IsAdditionalConnectionSettingsVisible);
                    RaisePropertyChanged(() => AdditionalConnectionSettingsShowHideText);
                }
            }
        }

        /// <summary>
        /// Gets or sets the hide or show text for the additional connection settings (e.g. the service on which the management service is running,
        /// the management service port and closing if no activity).
        /// </summary>
        /// <value>
        /// The additional connection settings show hide text.
        /// </value>
        public string AdditionalConnectionSettingsShowHideText
        {
            get
            {
                // Gives "show" while the section is hidden and "hide" while it is visible. It is
                // re-notified by IsAdditionalConnectionSettingsVisible.
                return (_isAdditionalConnectionSettingsVisible == false ? "show" : "hide");
            }
        }
        #endregion

        /// <summary>
        /// Gets the client session id.
        /// </summary>
        public string ClientSessionId
        {
            get
            {
                return _clientSessionId;
            }
        }

        /// <summary>
        /// Gets or sets the name of the company associated with the license used
        /// by the management service.
        /// </summary>
        public string CompanyName
        {
            get
            {
                // The license properties read and write _licenseDetails directly, so the
                // LicenseDetails property and these bindings always agree.
                return this._licenseDetails.CompanyName;
            }
            set
            {
                if (this._licenseDetails.CompanyName != value)
                {
                    this._licenseDetails.CompanyName = value;
                    RaisePropertyChanged(() => CompanyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the license key used by the management service.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                return this._licenseDetails.LicenseKey;
            }
            set
            {
                if (this._licenseDetails.LicenseKey != value)
                {
                    this._licenseDetails.LicenseKey = value;
                    RaisePropertyChanged(() => LicenseKey);
                }
            }
        }

        /// <summary>
        /// Gets or sets the first name associated with the licensed management service.
        /// </summary>
        public string FirstName
        {
            get
            {
                return this._licenseDetails.FirstName;
            }
            set
            {
                if (this._licenseDetails.FirstName != value)
                {
                    this._licenseDetails.FirstName = value;
                    RaisePropertyChanged(() => FirstName);
                }
            }
        }


        /// <summary>
        /// Gets or sets the last name associated with the licensed management service.
        /// </summary>
        public string LastName
        {
            get
            {
                return this._licenseDetails.LastName;
            }
            set
            {
                if (this._licenseDetails.LastName != value)
                {
                    this._licenseDetails.LastName = value;
                    RaisePropertyChanged(() => LastName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the email address of the contact person for the management
        /// service's licensing.
        /// </summary>
        public string Email
        {
            get
            {
                return this._licenseDetails.Email;
            }
            set
            {
                if (this._licenseDetails.Email != value)
                {
                    this._licenseDetails.Email = value;
                    RaisePropertyChanged(() => Email);
                }
            }
        }

        /// <summary>
        /// Gets or sets the server port on which the Management Service listens for requests.
        /// </summary>
        public int ConfigPort
        {
            get
            {
                // The configuration properties read and write _svcConfig, which GetServiceConfig
                // reads back.
                return this._svcConfig.Port;
            }
            set
            {
                if (this._svcConfig.Port != value)
                {
                    this._svcConfig.Port = value;
                    RaisePropertyChanged(() => ConfigPort);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether client side authentication is enabled (i.e. the user must
        /// login using a given user name and password when connecting).  If set to false
        /// then the currently logged in user is used when connecting to the management service.
        /// </summary>
        public bool ClientSideAuthentication
        {
            get
            {
                return this._svcConfig.ClientSideAuthentication;
            }
            set
            {
                if (this._svcConfig.ClientSideAuthentication != value)
                {
                    this._svcConfig.ClientSideAuthentication = value;
                    RaisePropertyChanged(() => ClientSideAuthentication);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all security if disabled across designers and
        /// other services.
        /// </summary>
        public bool SecurityDisabled
        {
            get
            {
                return this._svcConfig.DisableSecurity;
            }
            set
            {
                if (this._svcConfig.DisableSecurity != value)
                {
                    this._svcConfig.DisableSecurity = value;
                    RaisePropertyChanged(() => SecurityDisabled);
                }
            }
        }

        /// <summary>
        /// Gets or sets the inactivity timeout value (after which time the
        /// management service will close if no activity is detected).
        /// </summary>
        public TimeSpan UserInactivityTimeout
        {
            get
            {
                // Stored as a double number of milliseconds in _svcConfig. The setter compares
                // TotalMilliseconds, so equal durations raise no notification.
                return TimeSpan.FromMilliseconds(this._svcConfig.InactivityTimeout);
            }
            set
            {
                if (this._svcConfig.InactivityTimeout != value.TotalMilliseconds)
                {
                    this._svcConfig.InactivityTimeout = value.TotalMilliseconds;
                    RaisePropertyChanged(() => UserInactivityTimeout);
                }
            }
        }

        /// <summary>
        /// Gets or sets the mobile publish location.
        /// </summary>
        public string MobilePublishLocation
        {
            get
            {
                return this._svcConfig.MobilePublishLocation;
            }
            set
            {
                if (this._svcConfig.MobilePublishLocation != value)
                {
                    this._svcConfig.MobilePublishLocation = value;
                    RaisePropertyChanged(() => MobilePublishLocation);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the license associated with the licensed Management Service
        /// is activated.
        /// </summary>
        public bool IsLicenseActivated
        {
            get
            {
                // Set by CheckIsLicenseActivated through UpdateLicensePool, by a successful
                // activation and by ClearLicenseDetails.
                return this._licenseDetails.IsActivated;
            }
            set
            {
                if (this._licenseDetails.IsActivated != value)
                {
                    this._licenseDetails.IsActivated = value;
                    RaisePropertyChanged(() => IsLicenseActivated);
                }
            }
        }

        /// <summary>Connect to the management service command.</summary>
        public RelayCommand ConnectCommand { get; private set; }

        /// <summary>Disconnect from the management service command.</summary>
        public RelayCommand DisconnectCommand { get; private set; }

        /// <summary>Connect or disconnect from the management service command.</summary>
        public RelayCommand ConnectOrDisconnectCommand { get; private set; }

        /// <summary>Edit connection details command.</summary>
        public RelayCommand EditConnectionDetailsCommand { get; private set; }

        /// <summary>Edit licensing details command.</summary>
        public RelayCommand EditLicensingDetailsCommand { get; private set; }

        /// <summary>Close the Dialog without saving the settings.</summary>
        public RelayCommand CancelCommand { get; private set; }

        /// <summary>Save the configuration settings and close the Dialog.</summary>
        public RelayCommand OkCommand { get; private set; }

        /// <summary>Toggle viewing of security settings.</summary>
        public RelayCommand ToggleViewSecuritySettingsCommand { get; private set; }

        /// <summary>Toggle viewing of the service to which the management service connects, 
        /// the management service port and the inactivity timeout value.</summary>
        public RelayCommand ToggleViewAdditionalConnectionSettingsCommand { get; private set; }
        /// <summary>
        /// Created on first use. The command parameter string is passed straight to
        /// Clipboard.SetText.
        /// </summary>
        RelayCommand<string> _copyKeyToClipboardCmd;

        public RelayCommand<string> CopyKeyToClipboardCommand
        {
            get
            {
                if (_copyKeyToClipboardCmd == null)
                {
                    _copyKeyToClipboardCmd = new RelayCommand<string>(Clipboard.SetText);
                }

                return _copyKeyToClipboardCmd;
            }
        }

        RelayCommand _editPublishLocationsCmd;

        /// <summary>
        /// Edit the mobile publish locations.
        /// </summary>
        public RelayCommand EditPublishLocationsCommand
        {
            get
            {
                if (_editPublishLocationsCmd == null)
                {
                    // Sends payload 3 on the settings-window token, and can execute only while a
                    // proxy exists.
                    _editPublishLocationsCmd = new RelayCommand(() =>
                    {
                        MessengerInstance.Send(3, Constants.MessageToken.ShowServerConnectionSettingsWindow);
                    },
                    () =>
                    {
                        return IsConnected;
                    });
                }

                return _editPublishLocationsCmd;
            }
        }

        /// <summary>
        /// Service callback: the message is written to the event log at once, and the error
        /// notification is sent on the main view model's task scheduler.
        /// </summary>
        public void OnErrorMsg(string errorMsg)
        {
            AtlasEventLog.Write(errorMsg, EventLogEntryType.Error);

            Task.Factory.StartNew(() =>
            {
                MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(new Exception(errorMsg), "Error from Atlas Management Service"), Constants.MessageToken.Error);
            }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
        }

        /// <summary>
        /// Service callback: the message is logged as information, and the info notification is
        /// sent on the main view model's task scheduler.
        /// </summary>
        public void OnInfoMsg(string infoMsg)
        {
            AtlasEventLog.Write(infoMsg, EventLogEntryType.Information);

            Task.Factory.StartNew(() =>
            {
                MessengerInstance.Send("Info from Atlas Management Service" + Environment.NewLine + Environment.NewLine + infoMsg, Constants.MessageToken.Info);
            }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
        }

        /// <summary>
        /// Service callback: forwarded on the main scheduler unless a disconnect is in progress.
        /// The count and license callbacks below follow the same pattern with their own tokens.
        /// </summary>
        public void OnOnlineUserListChanged(List<User> onlineUsers)
        {
            if (!_isDisconnecting)
            {
                Task.Factory.StartNew(() =>
                {
                    MessengerInstance.Send<List<User>>(onlineUsers, Constants.MessageToken.OnOnlineUserListChanged);
                }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        /// <summary>
        /// Forwards to the OnLicensePoolChange token, which this view model also handles in
        /// UpdateLicensePool to refresh IsLicenseActivated.
        /// </summary>
        public void OnLicensePoolChange(List<LicensePoolLicense> licensePool)
        {
            if (!_isDisconnecting)
            {
                Task.Factory.StartNew(() =>
                {
                    MessengerInstance.Send<List<LicensePoolLicense>>(licensePool, Constants.MessageToken.OnLicensePoolChange);
                }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        public void OnDesignerConcurrentUserCountChange(int count)
        {
            if (!_isDisconnecting)
            {
                Task.Factory.StartNew(() =>
                {
                    MessengerInstance.Send<int>(count, Constants.MessageToken.OnDesignerConcurrentUserCountChange);
                }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        public void OnDesignerMaxConcurrentUserLimitChange(int max)
        {
            if (!_isDisconnecting)
            {
                Task.Factory.StartNew(() =>
                {
                    MessengerInstance.Send<int>(max, Constants.MessageToken.OnDesignerMaxConcurrentUserLimitChange);
                }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        public void OnRuntimeConcurrentUserCountChange(int count)
        {
            if (!_isDisconnecting)
            {
                Task.Factory.StartNew(() =>
                {
                    MessengerInstance.Send<int>(count, Constants.MessageToken.OnRuntimeConcurrentUserCountChange);
                }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        public void OnRuntimeMaxConcurrentUserLimitChange(int max)
        {
            if (!_isDisconnecting)
            {
                Task.Factory.StartNew(() =>
                {
                    MessengerInstance.Send<int>(max, Constants.MessageToken.OnRuntimeMaxConcurrentUserLimitChange);
                }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        public void OnMobileConcurrentUserCountChange(int count)
        {
            if (!_isDisconnecting)
            {
                Task.Factory.StartNew(() =>
                {
                    MessengerInstance.Send<int>(count, Constants.MessageToken.OnMobileConcurrentUserCountChange);
                }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        public void OnMobileMaxConcurrentUserLimitChange(int max)
        {
            if (!_isDisconnecting)
            {
                Task.Factory.StartNew(() =>
                                {
                                    MessengerInstance.Send<int>(max, Constants.MessageToken.OnMobileMaxConcurrentUserLimitChange);
                                }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        public void OnServicesLicenseUpdated(List<CyriRen.Atlas6.Common.PCL.Server> services)
        {
            if (!_isDisconnecting)
            {
                Task.Factory.StartNew(() =>
                {
                    MessengerInstance.Send<List<CyriRen.Atlas6.Common.PCL.Server>>(services, Constants.MessageToken.ServicesLicenseUpdated);
                }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        /// <summary>
        /// The service may announce takeovers of any session. Only a notice carrying this view
        /// model's _clientSessionId acts.
        /// </summary>
        public void OnForceDisconnectByOtherUser(string clientSessionId, string userName)
        {
            if (clientSessionId != _clientSessionId)
            {
                return;
            }

            Task.Factory.StartNew(() =>
            {
                ForceDisconnectByOtherUser(userName);
              }, CancellationToken.None, TaskCreationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
        }

        /// <summary>
        /// The alert is shown even when Disconnect throws. Disconnect itself does nothing if the
        /// client is no longer connected.
        /// </summary>
        void ForceDisconnectByOtherUser(string userName)
        {

            try
            {
                this.Disconnect();
            }

            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, "Failed to disconnect from the Management Service"), Constants.MessageToken.Error);
            }

            WpfMessageBoxHelper.Show(string.Format("Your session has been terminated by {0}", userName),
                                    "Alert",
                                    MessageBoxButtonEnum.OK,
                                    MessageBoxImageEnum.Warning);
        }
    }
}
