/*
 * Base class for Atlas Windows services that keeps the instance and platform names in upper case
 * and uses the derived display name as the event log source.
 */
using System.ServiceProcess;

using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.ServerServiceLibrary.Resources
{
    public class ServiceBase : System.ServiceProcess.ServiceBase
    {
        private string _serviceDisplayName = null;

        protected ServiceBase(string instanceName, string dataPlatform)
        {
            InstanceName = instanceName.ToUpper();
            DataPlatform = dataPlatform.ToUpper();
            EventLog.Source = ServiceDisplayName;
        }

        #region Properties
        public string InstanceName { get; private set;}
        public string DataPlatform {get; private set;}
        /// <summary>
        /// The display name is built on first read and cached; it depends on InstanceName and
        /// DataPlatform, which the constructor sets before it assigns EventLog.Source.
        /// </summary>
        public string ServiceDisplayName { get { return _serviceDisplayName ?? (_serviceDisplayName = ServiceUtils.DataServiceDisplayName(InstanceName, DataPlatform)); } }

        public bool AuthenticationRequired { get; set; }
        #endregion
    }
}
