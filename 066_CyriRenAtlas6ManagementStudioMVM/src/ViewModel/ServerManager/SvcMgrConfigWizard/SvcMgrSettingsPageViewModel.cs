/*
 * Defines two pages of a service manager configuration wizard. When leaving it, the settings page
 * tests the connection. It then stores the licence details and service config in the wizard's
 * PropertyBag and copies the entered connection details into the shared
 * ConnectionDetailsViewModel. The activation page reads those PropertyBag entries the first time
 * it is shown. On leaving, it connects with the shared details if not already connected. The
 * string keys "LicenseDetails" and "ServiceConfig" must match between the two pages.
 */
using GalaSoft.MvvmLight.CommandWpf;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.SvcMgrConfigWizard
{
    public class SvcMgrSettingsPageViewModel : WizardPageViewModelBase
    {
        private ConnectionDetailsViewModel _connDetailsVm;
        private EditSvcMgrSettingsViewModel _svcMgrSettingsVm;

        #region Constructors

        public SvcMgrSettingsPageViewModel(ConnectionDetailsViewModel connDetailsVm, WizardViewModelBase wizardVm)
            : base(wizardVm)
        {
            _connDetailsVm = connDetailsVm;
            // The ViewModel setter assigns _svcMgrSettingsVm, so the next line can use the field.
            ViewModel = new EditSvcMgrSettingsViewModel(connDetailsVm);
            _svcMgrSettingsVm.TestConnectionOnly = true;
        }

        #endregion Constructors

        #region Methods

        public override bool IsValid()
        {
            return _svcMgrSettingsVm.IsValid;
        }

        /// <summary>
        /// A failed connection test returns false before anything is stored, leaving PropertyBag
        /// and the shared connection details unchanged.
        /// </summary>
        internal override bool Validate()
        {
            // test conn
            if (!_svcMgrSettingsVm.TestConnect())
                return false;

            // save config
            WizardVm.PropertyBag["LicenseDetails"] = _svcMgrSettingsVm.LicenseDetails;
            WizardVm.PropertyBag["ServiceConfig"] = _svcMgrSettingsVm.ServiceConfig;

            // Values are assigned into the existing ConnectionDetails object rather than replacing
            // it, so holders of this ConnectionDetailsViewModel see the entered values.
            _connDetailsVm.ConnectionDetails.AssignFrom(_svcMgrSettingsVm.ConnectionDetails);
            return true;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _svcMgrSettingsVm.Cleanup();
        }

        #endregion Methods

        #region Properties

        public override string DisplayName
        {
            get { return "Connection Details"; }
        }

        public EditSvcMgrSettingsViewModel ViewModel
        {
            get { return _svcMgrSettingsVm; }
            set
            {
                _svcMgrSettingsVm = value;
                RaisePropertyChanged(() => ViewModel);
            }
        }

        #endregion Properties
    }

    public class SvcMgrActivationPageViewModel : WizardPageViewModelBase
    {
        private EditSvcMgrActivationViewModel _svcMgrActivationVm;
        private ConnectionDetailsViewModel _connDetailsVm;
        /// <summary>
        /// This makes PageActivated apply the stored licence details only on the first visit, so
        /// returning to the page does not apply them again.
        /// </summary>
        private bool _firstTimeShown = true;

        #region Constructors

        public SvcMgrActivationPageViewModel(ConnectionDetailsViewModel connDetailsVm, WizardViewModelBase wizardVm)
            : base(wizardVm)
        {
            _connDetailsVm = connDetailsVm;
            ViewModel = new EditSvcMgrActivationViewModel(connDetailsVm, false, false);
        }

        #endregion Constructors

        #region Methods

        public override bool IsValid()
        {
            return _svcMgrActivationVm.IsKeyActivated;
        }

        internal override bool Validate()
        {
            if (!_connDetailsVm.IsConnected)
            {
                using (new Utils.OverrideWaitCursor())
                {
                    _connDetailsVm.EventCompleted.Reset();
                    // Connect runs on a task while this thread waits on EventCompleted for up to
                    // 3000 ms. Reset comes first so that an earlier signal cannot end the wait at
                    // once. If connecting takes longer, IsConnected is read anyway and is false
                    // while still unconnected.
                    System.Threading.Tasks.Task.Factory.StartNew(() => _connDetailsVm.Connect(_connDetailsVm.ConnectionDetails, true, WizardVm));
                    _connDetailsVm.EventCompleted.WaitOne(3000);
                }
            }
            return _connDetailsVm.IsConnected;
        }

        public override void Cleanup()
        {
            base.Cleanup();

            _svcMgrActivationVm.Cleanup();
        }

        internal override string GetNextBtnText(bool isOnLastPage)
        {
            // The button reads "Connect" on this page whether or not it is the last one.
            return "Connect";
        }

        internal override void PageActivated()
        {
            // Only the LicenseDetails key is checked, because the settings page stores
            // ServiceConfig in the same step. The cast below throws InvalidCastException if that
            // entry is not a ManagementServiceConfig.
            if (WizardVm.PropertyBag.ContainsKey("LicenseDetails") && _firstTimeShown)
            {
                _firstTimeShown = false;

                var licDetails = (LicenseDetails)WizardVm.PropertyBag["LicenseDetails"];
                var serviceConfig = (CyriRen.Atlas6.ManagementServiceLibrary.Shared.ManagementServiceConfig)WizardVm.PropertyBag["ServiceConfig"];
                _svcMgrActivationVm.SetLicenseDetails(licDetails, serviceConfig);
            }
        }
        #endregion Methods

        #region Properties

        public override string DisplayName
        {
            get { return "License Activation Details"; }
        }

        public EditSvcMgrActivationViewModel ViewModel
        {
            get { return _svcMgrActivationVm; }
            private set
            {
                _svcMgrActivationVm = value;
                RaisePropertyChanged(() => ViewModel);
            }
        }

        #endregion Properties
    }
}
