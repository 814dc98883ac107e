/*
 * Edits a working set of Atlas Management service connection settings and drives one button that
 * connects, disconnects or only tests, all through a shared ConnectionDetailsViewModel that owns
 * the live connection. The constructor fills a new ConnectionDetails from the shared view model's
 * details with AssignFrom, and the ServerName, Port, Domain, UserName and Password properties
 * write into that object. Messenger notices of connecting and disconnecting refresh the
 * connection-dependent properties and the command's enabled state. A connect runs on a background
 * task and keeps the button disabled until it returns. A test fills LicenseDetails and
 * ServiceConfig and stores the service's answer in LastTestConnectionOk.
 */
using System;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.Model.LicenseManagement;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;


namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class EditSvcMgrSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Working object that the edit properties read and write; it is a separate instance from
        /// the shared view model's details, and it is what Connect and TestConnect pass on.
        /// </summary>
        private ConnectionDetails _connectionDetails;
        /// <summary>
        /// Set for the length of a background connect so that CanConnect returns false and the
        /// button cannot start a second connect.
        /// </summary>
        private bool _overrideCantConnect;
        /// <summary>
        /// Holds the real connection state; IsConnected, disconnecting and the connect and test
        /// calls all go through it.
        /// </summary>
        private readonly ConnectionDetailsViewModel _connectionDetailsVm;
        /// <summary>
        /// Puts the single command into test mode, in which it tests even while connected and never
        /// disconnects.
        /// </summary>
        private bool _testConnectionOnly;
        private bool _lastTestConnectionOk;


        public EditSvcMgrSettingsViewModel(ConnectionDetailsViewModel connectionDetailsViewModel)
        {
            _connectionDetailsVm = connectionDetailsViewModel;

            _connectionDetails = new ConnectionDetails();
            _connectionDetails.AssignFrom(connectionDetailsViewModel.ConnectionDetails);

            LicenseDetails = new LicenseDetails();
            ServiceConfig = new ManagementServiceConfig();

            // CanConnect is only re-queried when RaiseCanExecuteChanged is called, which
            // OverrideCantConnect and OnConnectionStatusChanged both do.
            ConnectCommand = new RelayCommand(ConnectOrDisconnect, CanConnect);
            // Both handlers ignore the message payload; OnConnectionStatusChanged does not read
            // the flag either and re-reads everything from the shared view model.
            MessengerInstance.Register(this, Constants.MessageToken.ConnectedToManagementService, (IManagementService proxy) => OnConnectionStatusChanged(true));
            MessengerInstance.Register<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService, (cdvm) => OnConnectionStatusChanged(false));
        }

        private bool OverrideCantConnect
        {
            get { return _overrideCantConnect; }
            set
            {
                if (_overrideCantConnect != value)
                {
                    _overrideCantConnect = value;
                    // The button's enabled state depends on this flag, so the command has to be
                    // told to re-evaluate it.
                    ConnectCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private void OnConnectionStatusChanged(bool isConnected)
        {
            RaisePropertyChanged(() => IsConnected);
            RaisePropertyChanged(() => IsValid);
            RaisePropertyChanged(() => ConnectBtnText);
            ConnectCommand.RaiseCanExecuteChanged();
        }

        private void ConnectOrDisconnect()
        {
            // A live connection is dropped unless test mode is on. Otherwise test mode tests and
            // normal mode connects, so being connected with TestConnectionOnly true leads to a
            // test, not a disconnect.
            if (IsConnected && !_testConnectionOnly)
            {
                _connectionDetailsVm.Disconnect();
            }
            else
            {
                if (_testConnectionOnly)
                {
                    // TestConnect returns true whenever no exception was thrown, so the success
                    // box also needs LastTestConnectionOk, which holds the service's own answer.
                    if (TestConnect() && LastTestConnectionOk)
                    {
                        Shared.WpfMessageBoxHelper.Show("Success!", "Info", Shared.MessageBoxButtonEnum.OK, Shared.MessageBoxImageEnum.Information);
                    }
                }
                else
                {
                    Connect();
                }
            }
        }

        /// <summary>
        /// Checks run in order. A running connect disables the button. When connected, the shared
        /// view model's CanDisconnect decides. When not connected, the shared model must be unable
        /// to disconnect, ServerName must be non-empty and Port must be above zero. For example,
        /// ServerName "host" with Port null gives false because null &gt; 0 is false, while Port
        /// 8080 gives true.
        /// </summary>
        private bool CanConnect()
        {
            if (OverrideCantConnect)
            {
                return false;
            }

            if (IsConnected)
            {
                return _connectionDetailsVm.CanDisconnect();
            }
            else
            {
                if (_connectionDetailsVm.CanDisconnect())
                {
                    return false;
                }

                if (String.IsNullOrEmpty(ServerName))
                {
                    return false;
                }

                if (Port > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void Connect()
        {
            // Set before the task starts so the button is disabled at once; the task clears it
            // after Connect returns.
            OverrideCantConnect = true;
            // Reset on the calling thread before the task is queued, so the event is already
            // cleared by the time Connect runs.
            _connectionDetailsVm.EventCompleted.Reset();

            Task.Factory.StartNew(() =>
            {
                _connectionDetailsVm.Connect(_connectionDetails, true, this);
                OverrideCantConnect = false;
            });
        }

        /// <summary>
        /// Reports whether the call finished without an exception, not whether the service accepted
        /// the settings; that answer goes to LastTestConnectionOk. On an exception the error is
        /// sent on the Error token, false is returned, and LicenseDetails and ServiceConfig keep
        /// their previous values.
        /// </summary>
        internal bool TestConnect()
        {
            bool success = false;
            try
            {
                // The wait cursor object is disposed when the block ends, whether the test returns
                // or throws.
                using (new OverrideWaitCursor())
                {
                    LicenseDetails licDetails;
                    ManagementServiceConfig svcConfig;
                    LastTestConnectionOk = _connectionDetailsVm.TestConnect(_connectionDetails, out licDetails, out svcConfig);
                    LicenseDetails = licDetails;
                    ServiceConfig = svcConfig;
                    success = true;
                }
            }
            catch (Exception exc)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(exc, "Unable to connect to Atlas Management service"), Constants.MessageToken.Error);
            }

            return success;
        }

        /// <summary>
        /// Replacing the object sends ServerName, Port, Domain, UserName and Password to the new
        /// instance, but only ConnectionDetails raises a change notice.
        /// </summary>
        public ConnectionDetails ConnectionDetails
        {
            get { return _connectionDetails; }
            set
            {
                if (_connectionDetails != value)
                {
                    _connectionDetails = value;
                    RaisePropertyChanged(() => ConnectionDetails);
                }
            }
        }

        public LicenseDetails LicenseDetails { get; set; }
        public ManagementServiceConfig ServiceConfig { get; set; }

        public string ConnectBtnText
        {
            get
            {
                // Test mode takes precedence over connection state: when connected with
                // TestConnectionOnly true, the text still reads "test connection".
                return _testConnectionOnly ? "test connection" : IsConnected ? "disconnect" : "connect";
            }
            // The assigned value is ignored; setting anything only makes the view re-read the
            // computed text.
            set
            {
                RaisePropertyChanged(() => ConnectBtnText);
            }
        }

        public bool IsConnected
        {
            get { return _connectionDetailsVm.IsConnected; }
        }

        public bool IsValid
        {
            // A connected state counts as valid whatever CanConnect says, so the CanConnect rules
            // only matter while disconnected.
            get { return IsConnected || CanConnect(); }
        }

        public string ServerName
        {
            get { return _connectionDetails.ServerName; }
            set
            {
                if (_connectionDetails.ServerName != value)
                {
                    _connectionDetails.ServerName = value;
                    RaisePropertyChanged(() => ServerName);
                    // Any edit to a connection field clears the previous test result, and that
                    // also re-raises IsValid.
                    LastTestConnectionOk = false;
                }
            }
        }

        public int? Port
        {
            get { return _connectionDetails.Port; }
            set
            {
                if (_connectionDetails.Port != value)
                {
                    _connectionDetails.Port = value;
                    RaisePropertyChanged(() => Port);
                    LastTestConnectionOk = false;
                }
            }
        }
        
        public string Domain
        {
            get { return _connectionDetails.Domain; }
            set
            {
                if (_connectionDetails.Domain != value)
                {
                    _connectionDetails.Domain = value;
                    RaisePropertyChanged(() => Domain);
                    LastTestConnectionOk = false;
                }
            }
        }
        
        public string UserName
        {
            get { return _connectionDetails.UserName; }
            set
            {
                if (_connectionDetails.UserName != value)
                {
                    _connectionDetails.UserName = value;
                    RaisePropertyChanged(() => UserName);
                    LastTestConnectionOk = false;
                }
            }
        }
        
        public string Password
        {
            get { return _connectionDetails.Password; }
            set
            {
                if (_connectionDetails.Password != value)
                {
                    _connectionDetails.Password = value;
                    RaisePropertyChanged(() => Password);
                    LastTestConnectionOk = false;
                }
            }
        }
        public bool TestConnectionOnly
        {
            get { return _testConnectionOnly; }
            set
            {
                if (_testConnectionOnly != value)
                {
                    _testConnectionOnly = value;
                    RaisePropertyChanged(() => TestConnectionOnly);
                }
            }
        }

        /// <summary>
        /// Also raises IsValid, so views bound to validity refresh when a test sets a result or an
        /// edit clears it.
        /// </summary>
        public bool LastTestConnectionOk
        {
            get { return _lastTestConnectionOk; }
            set
            {
                if (_lastTestConnectionOk != value)
                {
                    _lastTestConnectionOk = value;
                    RaisePropertyChanged(() => LastTestConnectionOk);
                    RaisePropertyChanged(() => IsValid);
                }
            }
        }
        
        public RelayCommand ConnectCommand { get; private set; }
        
        public RelayCommand DisconnectCommand { get; private set; }
    }
}
