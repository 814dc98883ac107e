/*
 * Application-wide settings persisted through AtlasFile at the Common location. Load reads an
 * instance, Save writes this instance, and the constructor supplies defaults for a new object.
 */
using System;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common.Config
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class ApplicationConfig
    {
        [DataMember]
        public string ManagementServiceServer { get; set; }

        [DataMember]
        public int ManagementServicePort { get; set; }

        [DataMember]
        public bool Office64Bit { get; set; }

        [DataMember]
        public string AtlasRibbonText { get; set; }

        public string Description
        {
            // Joins server and port with a colon; for example, a machine named HOST with the
            // default port gives "HOST:9605".
            get { return string.Format("{0}:{1}", ManagementServiceServer, ManagementServicePort); }
        }

        public static ApplicationConfig Load()
        {
            return AtlasFile.Load<ApplicationConfig>(AtlasFile.AtlasIOLocation.Common);
        }

        public void Save()
        {
            AtlasFile.Save(this, AtlasFile.AtlasIOLocation.Common);
        }

        /// <summary>
        /// By default the management server is the local machine's name.
        /// </summary>
        public ApplicationConfig()
        {
            // Populate default values
            ManagementServiceServer = System.Environment.MachineName;
            ManagementServicePort = 9605;
            Office64Bit = false;
            AtlasRibbonText = "ATLAS 6.1"; 
        }
    }
}
