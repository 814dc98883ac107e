/*
 * Registers the licensing service with Windows at install time. RunInstaller(true) lets setup
 * tools find this class, and its two installers run the service as LocalSystem and register it for
 * automatic start, with its name and description taken from ServiceUtils.
 */
using System.ComponentModel;
using CyriRen.Atlas40.ServerServiceResource;

namespace CyriRen.Atlas40.AtlasServerLicensingWindowsService
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private IContainer components;
        /// <summary>
        /// The LocalSystem account needs no credentials, so Username and Password stay null.
        /// </summary>
        private System.ServiceProcess.ServiceProcessInstaller AtlasServerLicensingServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller AtlasServerLicensingServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AtlasServerLicensingServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.AtlasServerLicensingServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            //
            // AtlasServerLicensingServiceProcessInstaller
            //
            this.AtlasServerLicensingServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.AtlasServerLicensingServiceProcessInstaller.Password = null;
            this.AtlasServerLicensingServiceProcessInstaller.Username = null;
            //
            // AtlasServerLicensingServiceInstaller
            //
            this.AtlasServerLicensingServiceInstaller.Description = ServiceUtils.LicensingServiceDescription();
            this.AtlasServerLicensingServiceInstaller.DisplayName = ServiceUtils.LicensingServiceName();
            this.AtlasServerLicensingServiceInstaller.ServiceName = ServiceUtils.LicensingServiceName();
            this.AtlasServerLicensingServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.AtlasServerLicensingServiceInstaller.DelayedAutoStart = false;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.AtlasServerLicensingServiceProcessInstaller,
            this.AtlasServerLicensingServiceInstaller});
        }

        #endregion
    }
}
