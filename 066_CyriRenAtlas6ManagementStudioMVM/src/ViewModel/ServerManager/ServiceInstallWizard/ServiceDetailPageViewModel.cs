/*
 * Backs the read-only summary page that shows the platform chosen earlier with its icon and title,
 * and defers validity to the shared config's IsServiceDetailsValid. Every property reads the
 * wizard's shared config, so each needs it to be non-null.
 */
using System.ComponentModel;
using System.Windows.Media;
using CyriRen.Atlas6.Common.ServiceConfig;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.ServiceInstallWizard
{
    public class ServiceDetailPageViewModel : ServiceInstallWizardPageViewModelBase
    {
        public ServiceDetailPageViewModel(ServerTreeNodeViewModel serverViewModel, ServiceInstallWizardViewModel wizardVm):
            base(serverViewModel, wizardVm)
        {
        }

        public ImageSource DataPlatformIcon
        {
            get
            {
                return GetDataPlatformIcon(DataPlatform);
            }
        }

        public CyriRen.Atlas6.Common.PCL.DataPlatform DataPlatform
        {
            get
            {
                // ServiceConfig is dereferenced directly, so reading this after the platform
                // selection was cleared to null throws NullReferenceException.
                return ServiceConfig.DataPlatform;
            }
        }

        public string DataPlatformTitle
        {
            get
            {
                return CyriRen.Atlas6.Common.DataPlatforms.DataPlatformTitle[DataPlatform];
            }
        }

        public override string DisplayName
        {
            get {return "Service Detail ";}
        }
        public ServiceDetailPageViewModel ViewModel { get { return this; } }

        public override bool IsValid()
        {
            return ServiceConfig.IsServiceDetailsValid;
        }
    }
}
