/*
 * Tracks the logon state of each connected service for the signed-in view and turns state changes
 * into log notifications. UpdateServiceStatus finds a service by id, sets its connection state and
 * error, then sends a SystemNotificationLog under ClientEventMessages. HasLoginError is recomputed
 * from the list whenever a LogonStateChanged message arrives and on every read. The list is
 * registered for cross-thread binding through a shared lock object, so it can be changed off the
 * UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.PCL;
using System.Windows.Data;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    public class ConnectionEstablishedViewModel : ConnectionStateViewModelBase

    {
        /// <summary>
        /// Lock object passed to EnableCollectionSynchronization; it must stay the same instance
        /// for the collection's lifetime.
        /// </summary>
        public object syncroot = new object();
        private bool _hasLLoginError;

        public ConnectionEstablishedViewModel(ServicesLogonStatusViewModel adLogonStatus, ClientConfig clientConfig)
        {
            SchedulerController = new SchedulerServiceController(clientConfig);
            ClientConfig = clientConfig;
            AdLogonStatus = adLogonStatus;
            TitleStatusTxt = "Atlas 6.1";
            LogOnOffButtonContext = "Logout all accounts";
            ServiceStatusList = new ObservableCollection<ServicesLogonStatusViewModel>();
            // Only this instance is synchronized; a new collection assigned through the setter
            // would not be.
            BindingOperations.EnableCollectionSynchronization(ServiceStatusList, syncroot);

            // The message payload is ignored; any LogonStateChanged message triggers a fresh scan
            // of the list.
            Messenger.Default.Register<ServiceConnectionState>(this, Constants.MessageToken.LogonStateChanged, r => HasLoginError = ServiceStatusList.Where(service => service.LoginError).ToList().Any());
        }

        public SchedulerServiceController SchedulerController { get; }

        public ObservableCollection<ServicesLogonStatusViewModel> ServiceStatusList { get; set; }

        public ObservableCollection<ServicesLogonStatusViewModel> CloudStorageStatusList { get; set; }

        /// <summary>
        /// An id absent from the list is ignored with no log message.
        /// </summary>
        public void UpdateServiceStatus(Guid serviceId, LogonResult logonResult)
        {
            var service = ServiceStatusList.Where(r => r.ServiceId == serviceId).FirstOrDefault();

            if (service != null)
            {
                // Logon wins over any error text; otherwise an error message gives Error and no
                // message gives Disconnected.
                if (logonResult.LogonState == LogonState.Logon)
                {
                    service.ServiceConnectionState = ServiceConnectionState.Connected;
                }
                else if (logonResult.ErrorMsg != null)
                {
                    service.ServiceConnectionState = ServiceConnectionState.Error;
                }
                else
                {
                    service.ServiceConnectionState = ServiceConnectionState.Disconnected;
                }

                service.LoginError = logonResult.ErrorMsg != null;

                // The old error text is kept when there is no new error; the log message below only
                // uses it when there is a new error.
                if (logonResult.ErrorMsg != null)
                {
                    service.LoginErrorMessage = logonResult.ErrorToString;
                }

                // Logon yields a timestamped LoggedIn line, an error yields the stored error text,
                // anything else a timestamped LoggedOut line.
                var logMessage = logonResult.LogonState == LogonState.Logon
                    ? $"[{DateTime.Now.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat)} {service.ServiceName}] - LoggedIn"
                    : logonResult.ErrorMsg != null
                        ? service.LoginErrorMessage
                        : $"[{DateTime.Now.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat)} {service.ServiceName}] - LoggedOut";
                // The flag is true only when the result is not a logon and carries an error,
                // matching the Error state above.
                Messenger.Default.Send(new SystemNotificationLog(logMessage, logonResult.LogonState != LogonState.Logon && logonResult.ErrorMsg != null), Constants.MessageToken.ClientEventMessages);
            }
        }

        public RelayCommand Settingcommand
        {
            get { return new RelayCommand(() => Messenger.Default.Send(ActiveViewModel.Settings, Constants.MessageToken.ChangeActiveView)); }
        }


        public bool HasLoginError
        {
            get
            {
                // Reading the property recomputes it through the setter, so a changed value also
                // raises PropertyChanged from inside the getter.
                HasLoginError = ServiceStatusList.Where(service => service.LoginError).ToList().Any();
                return _hasLLoginError;
            }
            set { Set(() => HasLoginError, ref _hasLLoginError, value); }
        }

        /// <summary>
        /// Replaces the cloud storage list with one entry per stored credential; the list property
        /// raises no change notification, so existing bindings keep the old list.
        /// </summary>
        public void InitializeCloudStorageCredential(ClientConfig clientConfig)
        {
            var storages = clientConfig.ServiceLogonDetails.CloudStorageCredentialsDictionary.Select(r => r.Value).ToList();
            CloudStorageStatusList = new ObservableCollection<ServicesLogonStatusViewModel>();

            foreach (var storage in storages)
            {
                // Every entry gets the fixed display name "OneDrive" whatever the credential, and
                // requires authentication.
                CloudStorageStatusList.Add(new ServicesLogonStatusViewModel(clientConfig,
                    50, null, null)
                {
                    ServiceId = storage.ServiceId,
                    ServiceName = "OneDrive",
                    RequireAuthentication = true
                });
            }
        }

        //used for sample data
        public static ConnectionEstablishedViewModel CreateSample()
        {
            return new ConnectionEstablishedViewModel();
        }

        /// <summary>
        /// Used only by CreateSample; SchedulerController and ClientConfig stay null and no
        /// messenger handler is registered.
        /// </summary>
        private ConnectionEstablishedViewModel()
        {
            TitleStatusTxt = "Atlas 6.1";
            LogOnOffButtonContext = "Logout all accounts";
            ServiceStatusList = new ObservableCollection<ServicesLogonStatusViewModel>();

            BindingOperations.EnableCollectionSynchronization(ServiceStatusList, syncroot);
        }

    }
}
