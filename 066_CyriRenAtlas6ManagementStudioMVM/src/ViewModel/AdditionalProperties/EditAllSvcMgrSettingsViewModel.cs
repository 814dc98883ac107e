/*
 * Hosts three settings view models as the tabs of one window, tracks which tab is shown and
 * decides whether the window may close. The tab number passed in is shifted to a zero-based index.
 * Connect and disconnect messages both go to one handler, which falls back to the first tab once
 * the settings view model reports no connection. Closing is checked only against unsaved changes
 * on the additional settings tab, and Cleanup passes down to all three child view models.
 */
using System.ServiceModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Interfaces;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class EditAllSvcMgrSettingsViewModel : ViewModelBase, IWindowSupport
    {
        /// <summary>
        /// Zero-based indexes that SelectedTab is compared against and set to.
        /// </summary>
        const int SettingsTabIndex = 0;
        private const int ActivationTabIndex = 1;
        const int AdditionalSettingsTabIndex = 2;

        private EditSvcMgrSettingsViewModel _settingsVm;
        private EditSvcMgrActivationViewModel _activationVm;
        private EditSvcMgrAdditionalSettingsViewModel _additionalSettingsVm;
        private int _selectedTab;

        #region Constructor

        public EditAllSvcMgrSettingsViewModel(EditSvcMgrSettingsViewModel settingsVm, EditSvcMgrActivationViewModel activationVm, EditSvcMgrAdditionalSettingsViewModel additionalSettingsVm, int selectedTab)
        {
            _settingsVm = settingsVm;
            _activationVm = activationVm;
            _additionalSettingsVm = additionalSettingsVm;
            // Example: a caller passing 3 opens index 2, the additional settings tab.
            _selectedTab = selectedTab - 1; // tab props are numbered from 1 as that is the pattern with restore/backup from lc/cad. 

            // Connect and disconnect run the same check, since the decision depends only on
            // SettingsVm.IsConnected at that moment.
            MessengerInstance.Register<IManagementService>(this, Constants.MessageToken.ConnectedToManagementService,
                proxy =>
                {
                    OnConnectionChanged();
                });

            MessengerInstance.Register<ConnectionDetailsViewModel>(this, Constants.MessageToken.DisconnectedFromManagementService,
                cdvm =>
                {
                    OnConnectionChanged();
                });
        }
        #endregion

        #region usual stuff

        /// <summary>
        /// Returns false only when the additional settings tab is shown, it holds unsaved edits and
        /// the user answers Cancel; edits on the other tabs, or on the additional tab while it is
        /// hidden, never block closing.
        /// </summary>
        public bool RequestClose()
        {
            bool proceed = true;
            if (SelectedTab == AdditionalSettingsTabIndex && _additionalSettingsVm.HasChanged)
            {
                if (WpfMessageBoxHelper.ShowResult(
                    "Your changes won't be saved unless you click the update button...continue and lose changes?",
                    null,
                    MessageBoxButtonEnum.OKCancel,
                    MessageBoxImageEnum.Question,
                    null,
                    false) == MessageBoxResultEnum.Cancel)
                {
                    proceed = false;
                }
            }
            return proceed;
        }

        public void OnEvent(WindowEventsEnum e, object sender, params object[] paramList)
        {
            // NOP
        }

        private void OnConnectionChanged()
        {
            // Index 0 is forced when not connected, so a disconnect moves the user off the
            // activation and additional tabs; while connected the current tab is kept.
            if (!SettingsVm.IsConnected)
            {
                SelectedTab = SettingsTabIndex;
            }
        }

        public override void Cleanup()
        {
            // The base call drops this instance's messenger registrations; each child is cleaned
            // up separately, as the base call only covers this instance.
            base.Cleanup();

            SettingsVm.Cleanup();
            ActivationVm.Cleanup();
            AdditionalSettingsVm.Cleanup();
        }

        #endregion

        #region public properties
        public EditSvcMgrSettingsViewModel SettingsVm
        {
            get
            {
                return _settingsVm;
            }
            set
            {
                if (_settingsVm != value)
                {
                    _settingsVm = value;
                    RaisePropertyChanged(() => SettingsVm);
                }
            }
        }

        public EditSvcMgrActivationViewModel ActivationVm
        {
            get
            {
                return _activationVm;
            }
            set
            {
                if (_activationVm != value)
                {
                    _activationVm = value;
                    RaisePropertyChanged(() => ActivationVm);
                }
            }
        }

        public EditSvcMgrAdditionalSettingsViewModel AdditionalSettingsVm
        {
            get
            {
                return _additionalSettingsVm;
            }
            set
            {
                if (_additionalSettingsVm != value)
                {
                    _additionalSettingsVm = value;
                    RaisePropertyChanged(() => AdditionalSettingsVm);
                }
            }
        }

        /// <summary>
        /// Zero-based index of the shown tab, set from the constructor's shifted value and by
        /// OnConnectionChanged, and read by RequestClose.
        /// </summary>
        public int SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                if (_selectedTab != value)
                {
                    _selectedTab = value;
                    RaisePropertyChanged(() => SelectedTab);
                }
            }
        }
        #endregion
    }
}
