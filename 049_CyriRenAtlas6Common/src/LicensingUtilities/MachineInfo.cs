/*
 * Builds hashes that identify a machine and user. One hash combines the system volume serial,
 * baseboard serial, processor id and user name; the others combine user, machine and domain names.
 * Hardware values come from WMI queries, and every hash is the Base64 text of an MD5 digest of
 * UTF-8 bytes. The combined hash is cached in two static fields shared by all callers and is
 * rebuilt only when the current user name changes.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace CyriRen.Atlas6.Common.LicensingUtilities
{
    public static class MachineInfo
    {
        #region Data Members

        public const string DEFAULT_DRIVE = "C";
        /// <summary>
        /// Cache for GenerateHash(): holds the user the hash was built for and the hash itself, and
        /// is empty until the first call.
        /// </summary>
        private static string _userName = string.Empty;
        private static string _hashCode = string.Empty;

        #endregion

        #region HardWare Serial Number Utilities 

        /// <summary>
        /// Used in place of a null baseboard SerialNumber so the hash key still gets a fixed part.
        /// </summary>
        private const string DEFAULT_NULL_SERIAL = "F46A2CED8472";

        /// <summary>
        /// A null or empty letter means drive C. Example: "D" asks WMI for
        /// win32_logicaldisk.deviceid="D:". If that disk cannot be fetched, or it reports no
        /// VolumeSerialNumber, the drive holding WINDIR is used instead.
        /// </summary>
        private static string GetVolumeSerial(string strDriveLetter)
        {
            if (String.IsNullOrEmpty(strDriveLetter))
            {// we will assume C: drive
                strDriveLetter = DEFAULT_DRIVE;
            }

            ManagementObject disk =  new ManagementObject(@"win32_logicaldisk.deviceid=""" + strDriveLetter + @":""");
            try
            {
                disk.Get();                
            }
            catch (ManagementException)
            {
                disk = GetWinDirDisk();
            }

            if (disk["VolumeSerialNumber"] == null)
            {                
                disk = GetWinDirDisk();
            }

            // Throws NullReferenceException if the fallback disk has no serial either.
            return disk["VolumeSerialNumber"].ToString();
        }

        private static ManagementObject GetWinDirDisk()
        {
            ManagementObject disk;
            String windir;
            windir = Environment.GetEnvironmentVariable("WINDIR");
            if (!string.IsNullOrEmpty(windir))
            {
                // Takes the first character of WINDIR as the drive letter, so C:\Windows gives
                // "C:".
                disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + windir.Substring(0, 1) + @":""");
                disk.Get();
            }
            else
            {
                throw new Exception("Windows directory environment variable not found.");
            }
            return disk;
        }

        /// <summary>
        /// Only the first instance with a non-empty value sets the result. A null serial becomes
        /// DEFAULT_NULL_SERIAL, but an empty serial leaves serialNum empty, so a later board can
        /// still set it.
        /// </summary>
        private static string GetBaseBoardSerialNum()
        {
            var serialNum = string.Empty;
            var mBoards = new ManagementClass("Win32_BaseBoard");
            foreach (ManagementObject mo in mBoards.GetInstances())
            {
                if (serialNum == String.Empty)
                {
                    var val = mo.Properties["SerialNumber"].Value;
                    serialNum = val != null ? val.ToString() : DEFAULT_NULL_SERIAL;
                }
            }

            return serialNum;
        }

        /// <summary>
        /// Returns the first non-null ProcessorId, or an empty string if there is none. An empty
        /// result still fills its comma-separated slot in the hash key.
        /// </summary>
        private static string GetCPUId()
        {
            string cpuInfo = String.Empty;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            foreach (ManagementObject mo in mc.GetInstances())
            {
                if (cpuInfo == String.Empty)
                {
                    // only return first serial number
                    PropertyData pd = mo.Properties["ProcessorId"];
                    if (pd.Value != null)
                    {
                        cpuInfo = pd.Value.ToString();
                    }
                }
            }
            return cpuInfo;
        }

        public static string GetUserName()
        {
            return Environment.UserName;
        }

        public static string GetDomainName()
        {
            // Asks Active Directory for the current user's domain, and throws when that domain
            // cannot be contacted.
            DirectoryContext directoryContext = new DirectoryContext(DirectoryContextType.Domain, Environment.UserDomainName);
            Domain domain = Domain.GetDomain(directoryContext);
            return domain.Name;
        }

        #endregion

        /// <summary>
        /// The key is volume, board, CPU and user joined by commas, for example "V,B,P,user1". It
        /// is recomputed when nothing is cached or when the current user differs from the cached
        /// one, so switching users gives a fresh hash.
        /// </summary>
        public static string GenerateHash()
        {
            string userName = GetUserName();
            if (String.IsNullOrEmpty(_hashCode) || !userName.Equals(_userName))
            {
                string hashKey = GetVolumeSerial(null) + ',' +
                        GetBaseBoardSerialNum() + ',' +
                        GetCPUId() + ',' +
                        userName;
                _userName = userName;
                _hashCode = GenerateHash(hashKey);
            }
            return _hashCode;
        }        

        public static string GenerateLicensingServerHash(string userName)
        {
            // Upper-casing the joined names means differences in letter case give the same hash.
            // The names are joined with no separator.
            return GenerateHash((userName + Environment.MachineName + Environment.UserDomainName).ToUpperInvariant());
        }

        public static string GenerateMachineOnlyHash()
        {
            // Not upper-cased, unlike the licensing-server hash, so differences in letter case
            // change the result.
            return GenerateHash(Environment.MachineName + Environment.UserDomainName);
        }

        /// <summary>
        /// Always returns 24 Base64 characters, because MD5 yields 16 bytes. A null str throws
        /// inside GetBytes.
        /// </summary>
        public static string GenerateHash(string str)
        {
            var md5 = new MD5CryptoServiceProvider();
            return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(str)));
        }
    }
}
