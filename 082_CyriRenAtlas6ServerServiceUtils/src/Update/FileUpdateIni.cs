/*
 * Migrates a setup INI file by renaming old keys and values. It then copies each server section's
 * machine-specific id key into a plain Id key, so the ids for the current machine are used.
 */
using CyriRen.Atlas6.Common;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.ServerServiceUtils.Update
{
    public class FileUpdateIni : FileUpdateBase
    {
        public FileUpdateIni(String iniFilename)
        {
            this.Updates = new List<Update> { 
                new Update { OldValue = "ServerServiceInstance=", NewValue = "InstanceName=" },
                new Update { OldValue = "DataServerName=", NewValue = "DBServerName=" },
                new Update { OldValue = "DataPlatform=DB", NewValue = "DataPlatform=MsSql" }
            };
            this.Filename = iniFilename;
        }
        /// <summary>
        /// Called with no argument, this overload is chosen over the base Process(Boolean) because
        /// it is declared in the derived class. The text update runs first, so old
        /// ServerServiceInstance keys are already InstanceName keys when the ids are copied.
        /// </summary>
        public void Process(String machineName = null)
        {
            base.Process(false);
            IdKeyCreate(machineName);
        }

        private void IdKeyCreate(String machineName = null)
        {
            var setupIni = new AtlasSetupIni { Filename = Filename };
            var id = 0;
            var sectionInstall = AtlasSetupIni.SectionServer + id;
            var instanceName = setupIni.IniReadValue(sectionInstall, "InstanceName");
            var mName = machineName ?? Environment.MachineName;
            // Walks sections 0, 1, 2 and so on until the first one without an InstanceName. For
            // machine HOST and instance Sales, a key HOST.Sales.Id with value 7 is copied as Id=7;
            // a section without that key keeps its existing Id.
            while (!String.IsNullOrEmpty(instanceName))
            {
                var serverId = setupIni.IniReadValue(sectionInstall, String.Format("{0}.{1}.Id", mName, instanceName));
                if (!String.IsNullOrEmpty(serverId))
                {
                    setupIni.IniWriteValue(sectionInstall, "Id", serverId);
                }
                sectionInstall = AtlasSetupIni.SectionServer + ++id;
                instanceName = setupIni.IniReadValue(sectionInstall, "InstanceName");
            }
        }
    }
}
