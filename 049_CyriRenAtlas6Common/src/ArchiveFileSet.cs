/*
 * Holds an archive's file name and the configuration files it covers, for use with
 * DataContractSerializer. IsReference makes the serializer write a shared instance once and refer
 * back to it. ToString gives the file name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = true)]
    public class ArchiveFileSet
    {
        [DataMember]
        public ConfigFileEnum[] ConfigFileNames { get; set; }

        [DataMember]
        public string Filename { get; set; }

        /// <summary>
        /// Builds a new four-element array on every read, so a caller can change the result without
        /// affecting later reads.
        /// </summary>
        public static ConfigFileEnum[] AllConfigEnums
        {
            get
            {
                var enums = new List<ConfigFileEnum>
                {
                    ConfigFileEnum.ServersList,
                    ConfigFileEnum.UserGroups,
                    ConfigFileEnum.LicensePool,
                    ConfigFileEnum.UserKeysAllocation,
                };

                return enums.ToArray();
            }
        }

        public override string ToString()
        {
            return Filename;
        }

        public ArchiveFileSet()
        {
        }

        public ArchiveFileSet(string filename)
        {
            Filename = filename;
        }
    }
}
