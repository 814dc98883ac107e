/*
 * Reads hardware and environment identifiers through WMI and turns them into Base64 MD5 hashes
 * used as machine or user keys. Each getter queries one WMI class, keeps the first non-null value
 * of one property, and returns an empty string when nothing is found; the baseboard serial gets a
 * fixed default instead. The hash builders join the volume serial, baseboard serial, CPU id and
 * user or machine/domain names into one string and pass it to GenerateHash(string). GenerateHash()
 * caches its result in static fields tied to the current user name. The virtual-machine checks
 * compare manufacturer, model, BIOS and disk strings with fixed literals, and they issue fresh WMI
 * queries on every call.
 */
using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace CyriRen.Atlas40.AtlasCommon.LicensingUtilities
{
    public static class MachineInfo
    {
        /// <summary>
        /// GenerateHash and its variants always pass null to GetVolumeSerial, so this drive letter
        /// is the first one they try.
        /// </summary>
        public const string DEFAULT_DRIVE = "C";

        /// <summary>
        /// Takes a bare letter such as "C" and returns that logical disk's VolumeSerialNumber. It
        /// falls back to the drive holding WINDIR when the lookup throws or the serial is null.
        /// </summary>
        public static string GetVolumeSerial(string strDriveLetter)
        {
            if(string.IsNullOrEmpty(strDriveLetter))
            {
                strDriveLetter = DEFAULT_DRIVE;
            }
            // The colon is appended here, which gives a WMI path such as
            // win32_logicaldisk.deviceid="C:".
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"");
            try
            {
                // Get() binds the object to a real instance. A drive that does not exist raises
                // ManagementException, which is caught so the Windows drive can be tried instead.
                disk.Get();
            }
            catch(ManagementException)
            {
                disk = GetWinDirDisk();
            }
            // A drive that exists but reports a null serial also falls back to the Windows drive.
            if(disk["VolumeSerialNumber"] == null)
            {
                disk = GetWinDirDisk();
            }
            return disk["VolumeSerialNumber"].ToString();
        }

        /// <summary>
        /// Uses the first character of WINDIR, so "C:\Windows" gives deviceid "C:". An unset or
        /// empty variable throws a plain Exception, and errors from Get() pass to the caller.
        /// </summary>
        private static ManagementObject GetWinDirDisk()
        {
            ManagementObject disk;
            string windir = Environment.GetEnvironmentVariable("WINDIR");
            if(!string.IsNullOrEmpty(windir))
            {
                disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + windir.Substring(0, 1) + ":\"");
                disk.Get();
            }
            else
            {
                throw new Exception("Windows directory environment variable not found.");
            }
            return disk;
        }

        /// <summary>
        /// Returns the MAC address of the first adapter configuration whose IPEnabled is true, with
        /// colons removed: "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E". The result is empty when no
        /// adapter is IP-enabled.
        /// </summary>
        public static string GetMACAddress()
        {
            //Declare a Management Class
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");

            //Define a collection for NIC configurations
            ManagementObjectCollection moc = mc.GetInstances();
            string macAddress = string.Empty;

            //For each NIC, get the MAC address
            foreach(ManagementObject mo in moc)
            {
                // Only the first match is kept, but the loop still walks every adapter so that
                // each one reaches Dispose.
                if(macAddress == string.Empty)
                {
                    if((bool)mo["IPEnabled"])
                    {
                        macAddress = mo["MacAddress"].ToString();
                    }
                }
                mo.Dispose();
            }
            macAddress = macAddress.Replace(":", string.Empty);
            return macAddress;
        }

        /// <summary>
        /// Returns the SerialNumber of the first Win32_BaseBoard instance. A null value becomes
        /// DEFAULT_NULL_SERIAL, which is non-empty and so ends the search. The result is empty only
        /// when there is no baseboard instance.
        /// </summary>
        public static string GetBaseBoardSerialNum()
        {
            string motherboardSerialNumber = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_BaseBoard");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach(ManagementObject mo in moc)
            {
                if(motherboardSerialNumber == string.Empty)
                {
                    object obj = mo.Properties["SerialNumber"].Value;
                    motherboardSerialNumber = obj != null ? obj.ToString() : DEFAULT_NULL_SERIAL;
                }
            }
            return motherboardSerialNumber;
        }

        /// <summary>
        /// On machines with several processors, the first enumerated one with a non-null
        /// ProcessorId wins. The result is empty if none has one.
        /// </summary>
        public static string GetCPUId()
        {
            string cpuId = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach(ManagementObject mo in moc)
            {
                if(cpuId == string.Empty)
                {
                    object obj = mo.Properties["ProcessorId"].Value;
                    if(obj != null)
                    {
                        cpuId = obj.ToString();
                    }
                }
            }
            return cpuId;
        }

        public static string GetUserName()
        {
            // Upper-cased with the invariant culture, so "jsmith" and "JSmith" give the same hash
            // input.
            return Environment.UserName.ToUpperInvariant();
        }

        /// <summary>
        /// Cache pair for GenerateHash(): _hashCode holds only the hash computed for the user name
        /// stored in _userName.
        /// </summary>
        private static string _userName = string.Empty;
        private static string _hashCode = string.Empty;
        /// <summary>
        /// Substituted when a baseboard reports a null serial number.
        /// </summary>
        private const string DEFAULT_NULL_SERIAL = "F46A2CED8472";

        /// <summary>
        /// Hashes the comma-joined volume serial, baseboard serial, CPU id and upper-cased user
        /// name, for example "ABCD1234,SN1,ID1,JSMITH". The hash is recomputed only when nothing is
        /// cached or the user name has changed. Hardware changes during the process lifetime are
        /// therefore not picked up.
        /// </summary>
        public static string GenerateHash()
        {
            string userName = GetUserName();
            if(string.IsNullOrEmpty(_hashCode) || !userName.Equals(_userName))
            {
                string hashKey = GetVolumeSerial(null) + "," + GetBaseBoardSerialNum() + "," + GetCPUId() + "," + userName;
                _userName = userName;
                _hashCode = GenerateHash(hashKey);
            }
            return _hashCode;
        }

        public static string GenerateLicensingServerHash(string userName)
        {
            // The user name is not upper-cased here, and it runs into the machine and domain names
            // with no separator, giving "...,jsmithPC01CORP". The result is not cached.
            string hashKey = GetVolumeSerial(null) + "," + GetBaseBoardSerialNum() + "," + GetCPUId() + "," + userName + Environment.MachineName + Environment.UserDomainName;
            return GenerateHash(hashKey);
        }
        public static string GenerateCloudLicensingServerHash(string userName)
        {
            // Uses no hardware values, only the user, machine and domain names joined without
            // separators.
            string hashKey = userName + Environment.MachineName + Environment.UserDomainName;
            return GenerateHash(hashKey);
        }
        public static string GenerateMachineOnlyHash()
        {
            // Uses the same hardware fields as GenerateHash() but puts machine and domain names
            // where the user name would be. The hash is therefore identical for every user on the
            // machine.
            string hashKey = GetVolumeSerial(null) + "," + GetBaseBoardSerialNum() + "," + GetCPUId() + "," + Environment.MachineName + Environment.UserDomainName;
            return GenerateHash(hashKey);
        }
        public static string GenerateCloudMachineOnlyHash()
        {
            // Depends only on the machine and domain names, so moving to different hardware with
            // the same names keeps the hash.
            string hashKey = Environment.MachineName + Environment.UserDomainName;
            return GenerateHash(hashKey);
        }
        /// <summary>
        /// Computes MD5 over the UTF-8 bytes and encodes the result as Base64. The 16-byte digest
        /// always becomes a 24-character string ending in "==".
        /// </summary>
        public static string GenerateHash(string str)
        {
            HashAlgorithm algorithm = new MD5CryptoServiceProvider();
            return Convert.ToBase64String(algorithm.ComputeHash(Encoding.UTF8.GetBytes(str)));
        }

        /// <summary>
        /// Like the other hardware getters below, it returns the first non-null value or an empty
        /// string. The virtual-machine checks rely on this: they call Equals and Contains on the
        /// result, so it must never be null.
        /// </summary>
        public static string GetBaseBoardManufacturer()
        {
            string baseBoardManufacturer = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_BaseBoard");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (baseBoardManufacturer == string.Empty)
                {
                    object obj = mo.Properties["Manufacturer"].Value;
                    if (obj != null)
                    {
                        baseBoardManufacturer = obj.ToString();
                    }
                }
            }
            return baseBoardManufacturer;
        }

        public static string GetBaseBoardProduct()
        {
            string baseBoardProduct = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_BaseBoard");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (baseBoardProduct == string.Empty)
                {
                    object obj = mo.Properties["Product"].Value;
                    if (obj != null)
                    {
                        baseBoardProduct = obj.ToString();
                    }
                }
            }
            return baseBoardProduct;
        }

        /// <summary>
        /// Win32_DiskDrive lists physical disks, and only the first one with a Model is examined. A
        /// marker present only on a later disk is not seen.
        /// </summary>
        public static string GetDiskDriveModel()
        {
            string diskDriveModel = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (diskDriveModel == string.Empty)
                {
                    object obj = mo.Properties["Model"].Value;
                    if (obj != null)
                    {
                        diskDriveModel = obj.ToString();
                    }
                }
            }
            return diskDriveModel;
        }

        public static string GetDiskDriveCaption()
        {
            string diskDriveCaption = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (diskDriveCaption == string.Empty)
                {
                    object obj = mo.Properties["Caption"].Value;
                    if (obj != null)
                    {
                        diskDriveCaption = obj.ToString();
                    }
                }
            }
            return diskDriveCaption;
        }

        public static string GetComputerSystemModel()
        {
            string computerSystemModel = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (computerSystemModel == string.Empty)
                {
                    object obj = mo.Properties["Model"].Value;
                    if (obj != null)
                    {
                        computerSystemModel = obj.ToString();
                    }
                }
            }
            return computerSystemModel;
        }

        public static string GetComputerSystemManufacturer()
        {
            string computerSystemManufacturer = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (computerSystemManufacturer == string.Empty)
                {
                    object obj = mo.Properties["Manufacturer"].Value;
                    if (obj != null)
                    {
                        computerSystemManufacturer = obj.ToString();
                    }
                }
            }
            return computerSystemManufacturer;
        }

        /// <summary>
        /// Reads SMBIOSBIOSVersion, the firmware version string, from the first Win32_BIOS instance
        /// that has one.
        /// </summary>
        public static string GetBiosVersion()
        {
            string biosVersion = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_BIOS");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (biosVersion == string.Empty)
                {
                    object obj = mo.Properties["SMBIOSBIOSVersion"].Value;
                    if (obj != null)
                    {
                        biosVersion = obj.ToString();
                    }
                }
            }
            return biosVersion;
        }

        /// <summary>
        /// True when any of six strings matches. Equals is an exact, case-sensitive comparison, and
        /// Contains is an ordinal substring test. Each getter runs its own WMI query, and || stops
        /// at the first match.
        /// </summary>
        private static bool IsInHyperV()
        {
            bool isInHyperV = false;

            if (GetBaseBoardManufacturer().Equals("Microsoft Corporation")
                || GetComputerSystemManufacturer().Equals("Microsoft Corporation")
                || GetBaseBoardProduct().Equals("Virtual Machine")
                || GetComputerSystemModel().Equals("Virtual Machine")
                || GetDiskDriveModel().Contains("Virtual HD")
                || GetDiskDriveCaption().Contains("Virtual HD"))
            {
                isInHyperV = true;
            }

            return isInHyperV;
        }

        private static bool IsInVmware()
        {
            bool isInVmware = false;

            if (GetComputerSystemManufacturer().Equals("VMware, Inc.")
                || GetComputerSystemModel().Equals("VMware Virtual Platform")
                || GetDiskDriveModel().Contains("VMware")
                || GetDiskDriveCaption().Contains("VMware"))
            {
                isInVmware = true;
            }

            return isInVmware;
        }

        private static bool IsInVirtualBox()
        {
            bool isInVirtualBox = false;

            if (GetBiosVersion().Equals("VirtualBox")
                || GetComputerSystemModel().Equals("VirtualBox")
                || GetDiskDriveModel().Contains("VBOX HARDDISK")
                || GetDiskDriveCaption().Contains("VBOX HARDDISK"))
            {
                isInVirtualBox = true;
            }

            return isInVirtualBox;
        }

        /// <summary>
        /// Tests exactly the same six conditions as IsInHyperV, so the two methods always return
        /// the same value.
        /// </summary>
        private static bool IsInVPC()
        {
            bool isInVPC = false;

            if (GetBaseBoardManufacturer().Equals("Microsoft Corporation")
                || GetComputerSystemManufacturer().Equals("Microsoft Corporation")
                || GetBaseBoardProduct().Equals("Virtual Machine")
                || GetComputerSystemModel().Equals("Virtual Machine")
                || GetDiskDriveModel().Contains("Virtual HD")
                || GetDiskDriveCaption().Contains("Virtual HD"))
            {
                isInVPC = true;
            }

            return isInVPC;
        }

        public static bool IsInVirtualMachine()
        {
            // Short-circuits at the first true check. When the answer is false, all four checks
            // run: 6 + 6 + 4 + 4 = 20 WMI queries.
            return IsInVPC() || IsInHyperV() || IsInVirtualBox() || IsInVmware();
        }
    }
}
