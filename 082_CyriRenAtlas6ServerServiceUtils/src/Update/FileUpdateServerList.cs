/*
 * Migrates the management service server list. It adds AuthenticationRequired and SaveCache
 * elements, set to true, to every service entry that lacks them, then runs the text replacement
 * that renames the DB data platform to MsSql. When the XML edits happen, they and the text update
 * share one backup.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CyriRen.Atlas6.ServerServiceUtils.Update
{
    public class FileUpdateServerList : FileUpdateBase
    {
        public FileUpdateServerList(String filename = null)
        {
      
            this.Updates = new System.Collections.Generic.List<Update> { 
                new Update { OldValue = "<DataPlatform>DB</DataPlatform>", NewValue = "<DataPlatform>MsSql</DataPlatform>" }
            };
            // The default path is the server list name with a .managementservicesettings
            // extension, inside a versioned folder under the common application data folder.
            Filename = filename ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), String.Format(@"CyriRen\Atlas{0}", Common.PCL.AtlasVersion.MajorVersion), FileNames.ManagementService.ServerList + "." + "managementservicesettings");
        }

        public void Process()
        {
            if (File.Exists(Filename))
            {
                XDocument doc = XDocument.Load(Filename);
                // A backup is taken only when at least one service entry lacks either element; the
                // same flag later tells the text update not to back up again.
                var backupDone = AuthenticationRequiredNodesIsNull(doc).Count() + SaveCacheNodesIsNull(doc).Count() != 0;
                if (backupDone)
                {
                    // Moving the file away here works because the document is already in memory
                    // and is saved back to the same path below.
                    base.BackupFile();
                }
                foreach (var naural in this.AuthenticationRequiredNodesIsNull(doc))
                {
                    var elementTemp = new XElement(this.ServiceNs + "AuthenticationRequired");
                    elementTemp.SetValue("true");
                    // The new element goes directly after Activated, so every entry missing
                    // AuthenticationRequired must have an Activated child; otherwise AddAfterSelf
                    // is called on null and throws.
                    naural.Element(this.ServiceNs + "Activated").AddAfterSelf(elementTemp);

                }
                foreach (var element in this.SaveCacheNodesIsNull(doc))
                {
                    var elementTemp = new XElement(this.ServiceNs + "SaveCache");
                    elementTemp.SetValue("true");
                    // Placed directly after Port in the same way, so every entry missing SaveCache
                    // must have a Port child.
                    element.Element(this.ServiceNs + "Port").AddAfterSelf(elementTemp);

                }
                // The document is saved even when nothing was added.
                doc.Save(Filename);
                // This resolves to the base Process(Boolean), because this class's Process takes
                // no arguments. It rereads the saved file for the text update and skips its own
                // backup when one was just made.
                this.Process(backupDone);
            }
        }

        private System.Collections.Generic.IEnumerable<XElement> AuthenticationRequiredNodesIsNull(XDocument doc)
        {
            return this.ServiceNodes(doc).Where(e => e.Element(this.ServiceNs + "AuthenticationRequired") == null);
        }
        private System.Collections.Generic.IEnumerable<XElement> SaveCacheNodesIsNull(XDocument doc)
        {
            return this.ServiceNodes(doc).Where(e => e.Element(this.ServiceNs + "SaveCache") == null);
        }

        private System.Collections.Generic.IEnumerable<XElement> ServiceNodes(XDocument doc)
        {
            // Expects the ArrayOfServer root in the server list's namespace; a different root makes
            // Element return null and the chained Elements call throw. Service nodes are in the
            // Service contract's namespace.
            return doc.Element(this.A6ns + @"ArrayOfServer").Elements(this.A6ns + @"Server").Elements(this.A6ns + @"Services").Elements(this.ServiceNs + @"Service");
        }
        private XNamespace A6ns
        {
            get
            {
                return (XNamespace)Common.PCL.Constants.XML_NAMESPACE;
            }
        }
        private XNamespace ServiceNs
        {
            get
            {
                // Uses the namespace from the DataContract attribute on the Service type, so the
                // element names match how that type is serialized.
                return (XNamespace)((System.Runtime.Serialization.DataContractAttribute)Attribute.GetCustomAttribute(typeof(Common.PCL.ServiceType.Service), typeof(System.Runtime.Serialization.DataContractAttribute))).Namespace;
            }
        }


    }
}
