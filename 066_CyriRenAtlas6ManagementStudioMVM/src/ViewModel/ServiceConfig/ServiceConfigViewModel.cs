/*
 * Abstract base for service configuration view models, which wraps an IServiceConfig and exposes
 * its fields as bindable properties. Most setters write to the config, copy the new value to the
 * linked ServiceViewModel when there is one, and raise a property change. Subclasses supply the
 * validity check and the Service. AssignFrom copies one view model's settings onto another through
 * these setters. EditSettingsCommand asks over the messenger for the edit dialog, with an optional
 * tab index.
 */
using System;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public abstract class ServiceConfigViewModel : ViewModelBase, IServiceConfigViewModel
    {
        
        /// <summary>
        /// ServiceViewModel may be null; every setter that mirrors to it checks first.
        /// </summary>
        protected ServiceConfigViewModel(IServiceConfig serviceConfig, ServiceViewModel serviceViewModel)
        {
            ServiceConfig = serviceConfig;
            ServiceViewModel = serviceViewModel;
            EditSettingsCommand = new RelayCommand<object>(OnEditSettings);
        }

        public abstract bool IsServiceDetailsValid { get; }

        public abstract CyriRen.Atlas6.Common.PCL.ServiceType.Service Service { get; }

        public ServiceViewModel ServiceViewModel { get; private set; }
        public RelayCommand<object> EditSettingsCommand { get; private set; }

        public IServiceConfig ServiceConfig { get; set; }
        

        /// <summary>
        /// Unlike the other settings, the server name is not copied to ServiceViewModel.
        /// </summary>
        public string ServerName
        {
            get { return ServiceConfig.ServerName; }
            set
            {
                if (ServerName != value)
                {
                    ServiceConfig.ServerName = value;
                    RaisePropertyChanged(() => ServerName);
                }
            }
        }

        /// <summary>
        /// A null value is ignored, so the port can be changed but never cleared through this
        /// setter.
        /// </summary>
        public string ServicePort
        {
            get { return ServiceConfig.ServicePort; }
            set
            {
                if (ServicePort != value && value != null)
                {
                    ServiceConfig.ServicePort = value;
                    if (ServiceViewModel != null)
                    {
                        ServiceViewModel.ServicePort = ServicePort;
                    }
                    RaisePropertyChanged(() => ServicePort);
                }
            }
        }

        /// <summary>
        /// No equality check here, so every assignment writes, mirrors and notifies, even when the
        /// value is the same.
        /// </summary>
        public bool UploadEnabled
        {
            get { return ServiceConfig.UploadEnabled; }
            set
            {
                ServiceConfig.UploadEnabled = value;
                if (ServiceViewModel != null)
                {
                    ServiceViewModel.UploadEnabled = UploadEnabled;
                }
                RaisePropertyChanged(() => UploadEnabled);
            }
        }

        public bool AuthenticationRequired
        {
            get { return ServiceConfig.AuthenticationRequired; }
            set
            {
                if (AuthenticationRequired != value)
                {
                    ServiceConfig.AuthenticationRequired = value;
                    if (ServiceViewModel != null)
                    {
                        ServiceViewModel.AuthenticationRequired = AuthenticationRequired;
                    }
                    RaisePropertyChanged(() => AuthenticationRequired);
                }
            }
        }

        public bool SaveCache
        {
            get { return ServiceConfig.SaveCache; }
            set
            {
                if (SaveCache != value)
                {
                    ServiceConfig.SaveCache = value;
                    if (ServiceViewModel != null)
                    {
                        ServiceViewModel.SaveCache = SaveCache;
                    }
                    RaisePropertyChanged(() => SaveCache);
                }
            }
        }

        public bool LoggingEnabled
        {
            get { return ServiceConfig.LoggingEnabled; }
            set
            {
                if (!LoggingEnabled.Equals(value))
                {
                    ServiceConfig.LoggingEnabled = value;
                    if (ServiceViewModel != null)
                    {
                        ServiceViewModel.LoggingEnabled = LoggingEnabled;
                    }
                    RaisePropertyChanged(() => LoggingEnabled);
                }
            }
        }
        
        /// <summary>
        /// Pass-through without change notification; AssignFrom edits the object's members instead
        /// of replacing it.
        /// </summary>
        public ConnectionSettings ConnectionSettings
        {
            get { return ServiceConfig.ConnectionSettings; }
            set { ServiceConfig.ConnectionSettings = value; }
        }

        /// <summary>
        /// Goes through the setters, so the values are mirrored and notified; the upload,
        /// authentication and cache flags are not copied, and both ConnectionSettings objects must
        /// be non-null.
        /// </summary>
        public void AssignFrom(IServiceConfigViewModel assignFrom)
        {
            InstanceName = assignFrom.InstanceName;
            LoggingEnabled = assignFrom.LoggingEnabled;
            ServerName = assignFrom.ServerName;
            // If the source port is null, the setter ignores it and this object keeps its own
            // port.
            ServicePort = assignFrom.ServicePort;

            // Timeouts, message size limits and reader quotas are copied member by member into the
            // existing settings object, so any reference to it held elsewhere sees the new values.
            ConnectionSettings.CloseTimeout = assignFrom.ConnectionSettings.CloseTimeout;
            ConnectionSettings.OpenTimeout = assignFrom.ConnectionSettings.OpenTimeout;
            ConnectionSettings.ReceiveTimeout = assignFrom.ConnectionSettings.ReceiveTimeout;
            ConnectionSettings.SendTimeout = assignFrom.ConnectionSettings.SendTimeout;
            ConnectionSettings.MaxReceivedMessageSize = assignFrom.ConnectionSettings.MaxReceivedMessageSize;
            ConnectionSettings.MaxBufferPoolSize = assignFrom.ConnectionSettings.MaxBufferPoolSize;
            ConnectionSettings.MaxBufferSize = assignFrom.ConnectionSettings.MaxBufferSize;
            ConnectionSettings.ReaderQuotasMaxArrayLength = assignFrom.ConnectionSettings.ReaderQuotasMaxArrayLength;
            ConnectionSettings.ReaderQuotasMaxBytesPerRead = assignFrom.ConnectionSettings.ReaderQuotasMaxBytesPerRead;
            ConnectionSettings.ReaderQuotasMaxDepth = assignFrom.ConnectionSettings.ReaderQuotasMaxDepth;
            ConnectionSettings.ReaderQuotasMaxNameTableCharCount = assignFrom.ConnectionSettings.ReaderQuotasMaxNameTableCharCount;
            ConnectionSettings.ReaderQuotasMaxStringContentLength = assignFrom.ConnectionSettings.ReaderQuotasMaxStringContentLength;
        }

        public DataPlatform DataPlatform
        {
            // Enum.Parse is case-sensitive and throws if the stored string is null or does not
            // name a DataPlatform member.
            get { return (DataPlatform) Enum.Parse(typeof (DataPlatform), ServiceConfig.DataPlatform); }
        }
       
        public string InstanceName
        {
            get { return ServiceConfig.InstanceName; }
            set
            {
                ServiceConfig.InstanceName = value;
            }

        }

        /// <summary>
        /// Both bounds are exclusive, so 257 through 65534 pass and 256 and 65535 fail.
        /// </summary>
        public static bool ValidPortNumber(int port)
        {
            return port > 256 && port < 65535;
        }

        /// <summary>
        /// Returns 0 for null, blank or unparsable text, since TryParse sets the out value to 0 on
        /// failure; "8080" gives 8080, while "abc" and "80.5" give 0.
        /// </summary>
        internal static int SafeInt(string str)
        {
            int i = 0;

            if (string.IsNullOrWhiteSpace(str))
                return i;

            int.TryParse(str, out i);

            return i;
        }

        /// <summary>
        /// Nothing is shown without a ServiceViewModel; a non-null tabPage becomes an int Tag, such
        /// as "2" giving 2, and Convert.ToInt32 throws for non-numeric text.
        /// </summary>
        private void OnEditSettings(object tabPage)
        {
            if (ServiceViewModel != null)
            {
                var msg = new ShowDialogWindowMsg<ServiceViewModel>(ServiceViewModel);
                if (tabPage != null)
                {
                    msg.Tag = Convert.ToInt32(tabPage);
                }
                Messenger.Default.Send(msg, Constants.MessageToken.ShowEditServiceSettingsWindow);
            }
        }
    }
}
