using System.ServiceProcess;
using CyriRen.Atlas40.ServerServiceResource;

namespace CyriRen.Atlas.DBWindowsService
{
    partial class ProjectInstaller
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.AtlasDBServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.AtlasDBServiceInstaller = new System.ServiceProcess.ServiceInstaller();

            AtlasDBServiceProcessInstaller.Account  = ServiceAccount.NetworkService;
            AtlasDBServiceProcessInstaller.Password = null;
            AtlasDBServiceProcessInstaller.Username = null;

            string instanceName = GetConfigurationValue("InstanceName").ToUpper();
            string dataPlatform = GetConfigurationValue("DataPlatform").ToUpper();

    		AtlasDBServiceInstaller.Description = ServiceUtils.DataServiceDescription(instanceName, dataPlatform);
			AtlasDBServiceInstaller.DisplayName = ServiceUtils.DataServiceDisplayName(instanceName, dataPlatform);
			AtlasDBServiceInstaller.ServiceName = ServiceUtils.DataServiceServiceName(instanceName, dataPlatform);
			AtlasDBServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.AtlasDBServiceProcessInstaller,
            this.AtlasDBServiceInstaller});
		}

	    #endregion
        private System.ServiceProcess.ServiceProcessInstaller AtlasDBServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller AtlasDBServiceInstaller;
    }
}
