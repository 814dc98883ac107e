/*
 * Registers the management service under LocalSystem with automatic start, taking its name,
 * display name and description from ServiceUtils resources.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

namespace CyriRen.Atlas6.ManagementWindowsService {
    /// <summary>
    /// RunInstaller(true) makes installutil and setup custom actions run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer {

        public ProjectInstaller() {
            InitializeComponent();
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.ManagementServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.ManegementServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // ManagementServiceProcessInstaller
            // 
            this.ManagementServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.ManagementServiceProcessInstaller.Password = null;
            this.ManagementServiceProcessInstaller.Username = null;
            // 
            // ManegementServiceInstaller
            // 
            this.ManegementServiceInstaller.Description = ServiceUtils.ManagementServiceDescription;
            this.ManegementServiceInstaller.DisplayName = ServiceUtils.ManagementServiceDisplayName;
            this.ManegementServiceInstaller.ServiceName = ServiceUtils.ManagementServiceName;
            this.ManegementServiceInstaller.StartType = ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.ManagementServiceProcessInstaller,
            this.ManegementServiceInstaller});
        }

        #endregion

        /// <summary>
        /// Both installers are added to Installers, so each one takes part in install and
        /// uninstall; LocalSystem needs no username or password.
        /// </summary>
        private System.ServiceProcess.ServiceProcessInstaller ManagementServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller ManegementServiceInstaller;
    }
}
