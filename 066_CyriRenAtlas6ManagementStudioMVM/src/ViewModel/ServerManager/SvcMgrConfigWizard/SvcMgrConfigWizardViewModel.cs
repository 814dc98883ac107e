/*
 * Runs a two-page wizard for configuring the service manager: a settings page, then an activation
 * page, both built on the shared connection details view model. The constructor opens on the first
 * page. Cleanup cleans each page before the base cleanup. The cancel button reads "Exit".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.SvcMgrConfigWizard
{
    public class SvcMgrConfigWizardViewModel : WizardViewModelBase
    {
        internal const string LicenseDetailsKey = "LicenseDetails";
        internal const string ServiceConfigKey = "ServiceConfig";

        public SvcMgrConfigWizardViewModel()
        {
            CurrentPage = Pages[0];
        }

        protected override void CreatePages()
        {
            var pages = new List<WizardPageViewModelBase>
            {
                new SvcMgrSettingsPageViewModel(ViewModelLocator.ConnectionDetailsViewModelStatic, this),
                new SvcMgrActivationPageViewModel(ViewModelLocator.ConnectionDetailsViewModelStatic, this)
            };

            // Pages are held read-only in settings-then-activation order, which the constructor's
            // Pages[0] relies on.
            _pages = new ReadOnlyCollection<WizardPageViewModelBase>(pages);
        }

        public override void Cleanup()
        {
            foreach (var page in Pages)
            {
                page.Cleanup();
            }

            base.Cleanup();            
        }

        public override string CancelBtnText
        {
            get { return "Exit"; }
        }
    }
}
