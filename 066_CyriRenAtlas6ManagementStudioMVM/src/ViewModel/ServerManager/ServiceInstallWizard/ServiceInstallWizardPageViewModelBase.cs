/*
 * Common base for the service install wizard pages. Each page registers on the messenger for
 * InstallServiceDataPlatformChanged. On that message it replaces the wizard's service config with
 * a new one from ServiceConfigFactory for the new platform and copies in the server name.
 * ServiceConfig forwards to the wizard view model, so all pages read and write one shared config
 * object. GetDataPlatformIcon maps a platform to a pack URI by its display group.
 */
using System;
using System.Windows.Media;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows;
using System.Windows.Threading;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;
using System.Windows.Media.Imaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.ServiceInstallWizard
{
    public abstract class ServiceInstallWizardPageViewModelBase : WizardPageViewModelBase
    {
        private ServiceInstallWizardViewModel _serviceInstallWizardViewModel;

        //i.e. DataPlatformAX
        private const string IconGroupUri = "pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/DataPlatform{0}_80.png";
        /// <summary>
        /// This template takes both the group and the platform enum names, which gives one icon per
        /// platform inside a group.
        /// </summary>
        private const string IconGroupPlatformUri = "pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/DataPlatform{0}_{1}_80.png";


        /// <summary>
        /// This is null when the wizard was opened without a server node.
        /// </summary>
        protected readonly ServerTreeNodeViewModel _serverTreeNodeVm;

        protected ServiceInstallWizardPageViewModelBase(ServerTreeNodeViewModel server, ServiceInstallWizardViewModel wizardVm)
            : base(wizardVm)
        {
            _serviceInstallWizardViewModel = wizardVm;
            _serverTreeNodeVm = server;
            // Every page instance registers, so one platform change runs ServiceConfigUpdate once
            // per page. Each run replaces the shared config, and whichever runs last leaves the
            // object the wizard keeps.
            MessengerInstance.Register(
                this,
                CyriRen.Atlas6.ManagementStudio.MVM.Constants.MessageToken.InstallServiceDataPlatformChanged,
                (CyriRen.Atlas6.Common.PCL.DataPlatform dataPlatform) =>
                {
                    ServiceConfigUpdate(dataPlatform);
                });
        }

        private object ServiceConfigUpdate(CyriRen.Atlas6.Common.PCL.DataPlatform dataPlatform)
        {
            // The assignment goes through the ServiceConfig setter into the wizard, so every page
            // sees the new object.
            ServiceConfig = ServiceConfigFactory.Create(dataPlatform);
            // The wizard allows a null server node; the server name is only set when one is present.
            if (Server != null)
                ServiceConfig.ServerName = Server.ServerName;
            return null;
        }

        public override void Cleanup()
        {
            MessengerInstance.Unregister(
                this,
                CyriRen.Atlas6.ManagementStudio.MVM.Constants.MessageToken.InstallServiceDataPlatformChanged,
                (CyriRen.Atlas6.Common.PCL.DataPlatform dataPlatform) =>
                {
                    ServiceConfigUpdate(dataPlatform);
                });
            base.Cleanup();
        }

        public IServiceConfigViewModel ServiceConfig
        {
            get { return _serviceInstallWizardViewModel.ServiceConfigViewModel; }
            set { _serviceInstallWizardViewModel.ServiceConfigViewModel = value; }
        }
        
        protected ServerTreeNodeViewModel Server
        {
            get { return _serverTreeNodeVm; }
        }
        protected ImageSource GetDataPlatformIcon(CyriRen.Atlas6.Common.PCL.DataPlatform dataPlatform)
        {
            ImageSource icon;
            // The display group, not the platform, picks the file. Both Atlas groups share the AX
            // icon, SSAS adds the platform name, and any other group uses its own enum name in
            // DataPlatform{0}_80.png.
            var dataGroup = CyriRen.Atlas6.Common.DataPlatforms.DataPlatformDisplayGroup(dataPlatform);
            switch (dataGroup)
            {
                case CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.Atlas:
                case CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.GenericAtlas:
                    icon = BitmapFrame.Create(new System.Uri(string.Format(IconGroupUri, "AX")));
                    break;
                case CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.SSAS:
                    // Enum values passed to string.Format render as their names.
                    icon = BitmapFrame.Create(new System.Uri(
                        string.Format(IconGroupPlatformUri,
                        CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.SSAS,
                        dataPlatform)));
                    break;
                default:
                    icon = BitmapFrame.Create(new System.Uri(string.Format(IconGroupUri, dataGroup)));
                    break;
            }
            return icon;
        }
    }
}
