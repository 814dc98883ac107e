/*
 * Backs a modal dialog that edits a copy of one service's settings and hands the result back to
 * the owning ServiceViewModel. The constructor builds the copy, applies any port already pending
 * on the owner, and shifts the incoming tab number down by one. OK is enabled only when the port
 * is positive and the platform-specific config reports valid details. Saving tells the user a
 * restart is needed, may restart the service on the local machine, and then closes the window
 * through a messenger message. The defaults command resets timeouts and maximum message size on
 * the copy only.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ServerServiceUtils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class EditServiceSettingsViewModel : ViewModelBase
    {
        private int? _newPort;
        private int _selectedTab;
        private RelayCommand _useDefaults;
        private readonly ServiceViewModel _serviceVm;

        public EditServiceSettingsViewModel(ServiceViewModel serviceVm, int selectedTab)
        {
            _serviceVm = serviceVm;
            // Stored one lower than passed: a caller passing 1 ends up with SelectedTab 0.
            _selectedTab = selectedTab - 1;
            OkCommand = new RelayCommand(SaveAndClose, CanExecuteOkCommand);
            // Edits go to the object returned here, not to _serviceVm.ServiceSettings; the owner
            // only receives them when SaveSettings is called.
            ServiceSettings = serviceVm.CloneServiceAndSettingsForEditing(_serviceVm.ServiceSettings);
            // A port already pending on the owner replaces the copied port, so the dialog opens
            // showing the pending value.
            if (_serviceVm.NewPort.HasValue)
                ServiceSettings.Port = _serviceVm.NewPort.Value;
        }

        public AtlasServiceViewModel ServiceSettings { get; private set; }

        public string PageTitle
        {
            get { return _serviceVm.PageTitle; }
        }

        public int? NewPort
        {
            get { return _newPort; }

            set
            {
                if (_newPort != value)
                {
                    _newPort = value;
                    RaisePropertyChanged(() => NewPort);
                }
            }
        }

        public int SelectedTab
        {
            get { return _selectedTab; }

            set
            {
                if (_selectedTab != value)
                {
                    _selectedTab = value;
                    RaisePropertyChanged(() => SelectedTab);
                }
            }
        }

        public RelayCommand UseDefaultsCommand
        {
            // Created on first read and reused afterwards; it has no CanExecute, so it is always
            // enabled.
            get { return _useDefaults ?? (_useDefaults = new RelayCommand(ExecuteUseDefaultsCommand)); }
        }

        public RelayCommand OkCommand { get; set; }
        public RelayCommand CancelCommand { get; set; }

        /// <summary>
        /// RelayCommand calls this to decide whether OK is enabled. A port of 0 or less returns
        /// false at once without looking at the config. Otherwise ServiceConfig is cast to the
        /// view-model type for the platform's group, so it must be that type. A group missing from
        /// the switch throws instead of returning false.
        /// </summary>
        private bool CanExecuteOkCommand()
        {
            bool valid = ServiceSettings.Port > 0;
            if (valid)
            {
                switch (DataPlatforms.DataPlatformGroup(ServiceSettings.DataPlatform))
                {
                    case DataPlatformGroup.AX:
                        valid = ((ServiceConfigAXViewModel)ServiceSettings.ServiceConfig).IsServiceDetailsValid;
                        break;
                    case DataPlatformGroup.DB:
                        valid = ((ServiceConfigDBViewModel)ServiceSettings.ServiceConfig).IsServiceDetailsValid;
                        break;
                    case DataPlatformGroup.CRM:
                        valid = ((ServiceConfigCRMViewModel)ServiceSettings.ServiceConfig).IsServiceDetailsValid;
                        break;
                    case DataPlatformGroup.HubSpot:
                        valid = ((ServiceConfigHubSpotViewModel)ServiceSettings.ServiceConfig).IsServiceDetailsValid;
                        break;
                    case DataPlatformGroup.OData:
                        valid = ((ServiceConfigODataViewModel)ServiceSettings.ServiceConfig).IsServiceDetailsValid;
                        break;
                    case DataPlatformGroup.OLAP:
                        valid = ((ServiceConfigOLAPViewModel)ServiceSettings.ServiceConfig).IsServiceDetailsValid;
                        break;
                    default:
                        throw new Exception(string.Format("EditServiceSettingsViewModel.CanExecuteOKCommand DataPlatformGroup not implemented for {0}", DataPlatforms.DataPlatformGroup(ServiceSettings.DataPlatform)));
                }
            }

            return valid;
        }

        private void SaveAndClose()
        {
            try
            {
                using (new OverrideWaitCursor())
                {
                    // A false result leaves the dialog open and shows no message.
                    if (_serviceVm.SaveSettings(ServiceSettings))
                    {
                        string restartSuggestionMsg;
                        // The bool chooses between a Yes/No question and a plain OK notice; the
                        // out text is appended to the message.
                        var recommendRestartService = _serviceVm.GetCanRestartAndMsg(out restartSuggestionMsg);

                        var showingText = "Changes saved...the service needs to be restarted to finish applying the changes made - " + restartSuggestionMsg;
                        var buttons = recommendRestartService ? MessageBoxButtonEnum.YesNo : MessageBoxButtonEnum.OK;
                        var icon = recommendRestartService ? MessageBoxImageEnum.Question : MessageBoxImageEnum.Information;

                        var result = WpfMessageBoxHelper.ShowResult(showingText, "Restart needed", buttons, icon);
                        try
                        {
                            // Restart happens only when it was offered and the user answered Yes;
                            // an OK click or No just closes.
                            if (recommendRestartService && result == MessageBoxResultEnum.Yes)
                            {
                                ServiceUtil.RestartService(_serviceVm.ServiceSettings.ServiceName, Environment.MachineName);
                                // Runs only after the restart call returns, then the page is
                                // refreshed; if the restart throws, neither step runs.
                                _serviceVm.MakeNewServicePortActive();
                                _serviceVm.RefreshPage();
                            }
                        }
                        finally
                        {
                            // In finally so the window closes even if the restart fails; that
                            // exception still reaches the outer catch and is shown afterwards.
                            MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from saving, the message box or the restart ends here and only its
                // message text is shown.
                WpfMessageBoxHelper.Show(ex.Message);
            }
        }

        /// <summary>
        /// Touches only the timeouts and maximum received message size; port and platform config
        /// keep their edited values.
        /// </summary>
        private void ExecuteUseDefaultsCommand()
        {
            ServiceSettings.OpenTimeout = ConnectionSettings.DefaultOpenTimeout;
            ServiceSettings.CloseTimeout = ConnectionSettings.DefaultCloseTimeout;
            ServiceSettings.SendTimeout = ConnectionSettings.DefaultSendTimeout;
            ServiceSettings.ReceiveTimeout = ConnectionSettings.DefaultReceiveTimeout;
            ServiceSettings.UploadTimeout = ConnectionSettings.DefaultUploadTimeout;
            ServiceSettings.MaxReceivedMessageSize = Convert.ToInt32(ConnectionSettings.DefaultMaxReceivedMessageSize);
        }
    }
}
