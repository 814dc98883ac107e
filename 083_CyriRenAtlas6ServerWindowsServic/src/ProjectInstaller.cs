/*
 * Registers the service at install time, running it under LocalSystem with automatic start. Its
 * name, display name and description come from the InstanceName and DataPlatform settings, the
 * same keys AXService's constructor reads.
 */
using System.Configuration.Install;

using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;
using System.ServiceProcess;

namespace CyriRen.Atlas6.ServerWindowsService.AX
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
                components.Dispose();

            base.Dispose( disposing );
        }

        #region Designer generated code

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            string instanceName = GetConfigurationValue( "InstanceName" );
            string dataPlatform = GetConfigurationValue( "DataPlatform", "AX2009" );
            serviceInstaller1.Description = ServiceUtils.DataServiceDescription( instanceName, dataPlatform );
            serviceInstaller1.DisplayName = ServiceUtils.DataServiceDisplayName( instanceName, dataPlatform );
            serviceInstaller1.ServiceName = ServiceUtils.DataServiceName( instanceName, dataPlatform );
            serviceInstaller1.StartType = ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange( new Installer[] { this.serviceProcessInstaller1, this.serviceInstaller1 } );
        }

        #endregion

        internal static string GetConfigurationValue( string key )
        {
            return GetConfigurationValue( key, null );
        }

        /// <summary>
        /// Reads appSettings from the configuration file of the assembly holding AXService. A key
        /// that is present wins, even if its value is empty; otherwise the default is used. With a
        /// null default, the lookup throws IndexOutOfRangeException. For example, a missing
        /// DataPlatform yields "AX2009", while a missing InstanceName stops both installation and
        /// service construction.
        /// </summary>
        internal static string GetConfigurationValue( string key, string defaultValue )
        {
            string configValue = string.Empty;

            Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration( Assembly.GetAssembly( typeof( AXService ) ).Location );
            if ( config.AppSettings.Settings[ key ] != null )
            {
                configValue = config.AppSettings.Settings[key].Value;
            }
            else if ( defaultValue != null )
            {
                configValue = defaultValue;
            }
            else
            {
                throw new IndexOutOfRangeException( "Settings collection does not contain the requested key: " + key );
            }

            return configValue;
        }
    }
}
