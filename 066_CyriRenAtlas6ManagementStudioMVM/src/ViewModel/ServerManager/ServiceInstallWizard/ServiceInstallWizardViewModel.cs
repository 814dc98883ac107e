/*
 * Hosts the three-page wizard that installs a new service, optionally tied to a server tree node.
 * It owns the service config view model that all pages share, and starts it as an Atlas_v3 config
 * before the pages are built. InstallService normalises the server name, sets the upload and cache
 * flags, then hands the config on through the messenger on the ServiceInstall token. Cleanup
 * cleans each page before the wizard itself.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.ServiceConfig;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.ServiceInstallWizard
{
    public class ServiceInstallWizardViewModel : WizardViewModelBase
    {
        private readonly ServerTreeNodeViewModel _serverTreeNodeVm;

        public ServiceInstallWizardViewModel(ServerTreeNodeViewModel serverTreeNodeVm = null)
        {
            _serverTreeNodeVm = serverTreeNodeVm;
            // The wizard starts on the first page; CreatePages puts the data platform page first.
            CurrentPage = Pages[0];
        }

        #region Service Config View Model

        public IServiceConfigViewModel ServiceConfigViewModel { get; internal set; }

        #endregion Service Config View Model

        #region Create Pages

        protected override void CreatePages()
        {
            // The config is created before the pages are constructed, so pages have one to read
            // before any platform is picked.
            ServiceConfigViewModel = ServiceConfigFactory.Create(Common.PCL.DataPlatform.Atlas_v3);
            
            var pages = new List<WizardPageViewModelBase>
            {
                new DataPlatformPageViewModel(_serverTreeNodeVm, this),
                new ServiceDetailPageViewModel(_serverTreeNodeVm, this),
                new ClientConnectionDetailPageViewModel(_serverTreeNodeVm, this)
            };
            _pages = new System.Collections.ObjectModel.ReadOnlyCollection<WizardPageViewModelBase>(pages);
        }
        #endregion Create Pages

        protected override void OpenHelp()
        {
            Help.ShowHelp("InstallNewService.html");
        }

        public void InstallService()
        {
            // Rewrites a localhost name to the machine name on the tree node, when there is one, and
            // the config before the install message is sent.
            if (_serverTreeNodeVm != null)
                _serverTreeNodeVm.ServerName = ServiceConfigViewModel.ServerName = ServerUtil.LocalhostToMachinename(_serverTreeNodeVm.ServerName);
            else
                ServiceConfigViewModel.ServerName = ServerUtil.LocalhostToMachinename(ServiceConfigViewModel.ServerName);
            var dataGroup = CyriRen.Atlas6.Common.DataPlatforms.DataPlatformGroup(ServiceConfigViewModel.DataPlatform);
            // Only the Atlas V3 and V4 families turn upload on; for other groups UploadEnabled
            // keeps whatever value the config already had.
            if (dataGroup == CyriRen.Atlas6.Common.PCL.DataPlatformGroup.AtlasV3Family
                || dataGroup == CyriRen.Atlas6.Common.PCL.DataPlatformGroup.AtlasV4Family)
            {
                ServiceConfigViewModel.UploadEnabled = true;
            }
            ServiceConfigViewModel.SaveCache = true;
            // The server name and flags are set first, so the receiver of ServiceInstall gets
            // their final values.
            MessengerInstance.Send(ServiceConfigViewModel, Constants.MessageToken.ServiceInstall);
        }

        public override void Cleanup()
        {
            foreach (WizardPageViewModelBase page in Pages)
            {
                page.Cleanup();
            }
            base.Cleanup();
        }
    }
}
