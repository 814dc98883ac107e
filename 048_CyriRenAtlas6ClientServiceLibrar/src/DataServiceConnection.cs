/*
 * Holds one named connection's logon details and logs on to the server service the first time
 * ClientSession is read. After logon it either restores this service's cache from a file or clears
 * that file, depending on Service.SaveCache. SessionDisconnect logs off, writes the cache back
 * when SaveCache is set, and drops both the session and ServerService, so ServerService has to be
 * assigned again before the next logon. The cache file is read with a type-restricting binder, and
 * the loaded cache is handed to ClientCache.Instance under Service.InstanceName.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Client.Shared;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.ClientServiceLibrary
{
    public class DataServiceConnection
    {
        private readonly string _name;
        /// <summary>
        /// Created empty in the constructor and never replaced; callers fill it through
        /// CompanyList.
        /// </summary>
        private readonly Dictionary<string, List<string>> _companyList;
        private ClientSession _clientSession;
        public TimeSpan InitialTimeSpan { get; set; }
        public string MachineUserName { get; set; }
        public string MachineUserDomainName { get; set; }
        public string Password { get; set; }
        public string Username { get; set; }
        public string Domain { get; set; }
        public Guid ClientSessionId { get; set; }
        public Service Service { get; set; }
        public bool IsMobileConnection { get; set; }
        public string DeviceName { get; set; }

        public DataServiceConnection(string name)
        {
            _name = name;
            _companyList = new Dictionary<string, List<string>>();
        }

        public IAtlasServerService ServerService { get; set; }

        public ClientSession ClientSession
        {
            // Any read while no session is held triggers a logon. ClientSessionLogon stores the
            // session in the field before the cache step, so if that step throws, the session
            // stays stored and IsConnected reports true.
            get { return _clientSession ?? (_clientSession = ClientSessionLogon); }
            set { _clientSession = value; }
        }

        private ClientSession ClientSessionLogon
        {
            get
            {
                try
                {
                    // ServerService and Service must both be set before the first read of
                    // ClientSession. The cast throws InvalidCastException if Logon returns a
                    // Session that is not a ClientSession.
                    _clientSession =
                        (ClientSession) ServerService.Logon(new LogonCredential()
                        {
                            MachineUserName = MachineUserName,
                            MachineUserDomainName = MachineUserDomainName,
                            UserName = Username,
                            Domain = Domain,
                            Password = Password,
                            ClientSessionId = ClientSessionId,
                            DeviceName = DeviceName,
                            ServiceId = Service.Id
                        });

                    // With SaveCache off, this service's cache file is cleared instead of loaded,
                    // so an earlier cache is not restored.
                    if (Service.SaveCache)
                    {
                        LoadClientCache();
                    }
                    else
                    {
                        ClientServiceIO.ClearIndividualServiceCacheFile(Service.Id.ToString());
                    }

                    return _clientSession;
                }
                catch (Exception ex)
                {
                    // The failure is logged and rethrown unchanged, so callers still receive the
                    // original exception.
                    AtlasEventLog.Write($"ClientSessionLogon - {ex.Message}");
                    throw;
                }
            }
        }

        public void SessionDisconnect(Guid ServiceId)
        {
            // Reading ClientSession here logs on first if no session is held, then immediately
            // logs that session off.
            ServerService.LogoffService(ClientSession.Id, ServiceId);

            if (Service.SaveCache)
            {
                SaveClientCache();
            }

            // Clearing the session makes IsConnected false; ServerService is cleared as well, so
            // it must be set again before reconnecting.
            ClientSession = null;
            ServerService = null;

            // Hands null to ClientCache.Instance under this InstanceName, the same two-argument
            // call LoadClientCache uses to install a loaded cache.
            ClientCache.Instance(Service.InstanceName, null);
        }

        public bool IsConnected
        {
            // Reads the field rather than the property, so checking the connection never starts a
            // logon.
            get { return _clientSession != null; }
        }

        public Dictionary<string, List<string>> CompanyList
        {
            get { return _companyList; }
        }

        public string Name
        {
            get { return _name; }
        }


        private void LoadClientCache()
        {

            string cacheFileName = CacheFileName();
            // With no cache file, nothing is loaded and ClientCache.Instance keeps whatever it
            // already holds for this InstanceName.
            if (AtlasFile.FileExists(cacheFileName))
            {
                using (var cacheFileStream = AtlasFile.OpenStream(cacheFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Any type the binder rejects makes ReadObject throw SerializationException,
                    // which propagates out through ClientSessionLogon and fails the logon.
                    var serializer = new NetDataContractSerializer { Binder = new ClientCacheBinder() };

                    ClientCache cache = (ClientCache)serializer.ReadObject(cacheFileStream);

                    ClientCache.Instance(Service.InstanceName, cache);

                    cacheFileStream.Close();
                }
            }
        }

        /// <summary>
        /// The cache file names the types it holds: only Atlas types, collections and plain values
        /// are created from it.
        /// </summary>
        private sealed class ClientCacheBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Tries the assembly-qualified name first, then the bare type name.
                var type = Type.GetType(typeName + ", " + assemblyName) ?? Type.GetType(typeName);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not permitted: " + typeName);
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays and closed generics pass only if their element type, generic definition
                // and each type argument pass. For example, List<Guid> passes because List<> is in
                // System.Collections.Generic and Guid is listed, but Dictionary<string, Uri> fails
                // because Uri is in System.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                    return IsAllowed(type.GetGenericTypeDefinition()) && Array.TrueForAll(type.GetGenericArguments(), IsAllowed);
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                    type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(DateTimeOffset) ||
                    type == typeof(Guid) || type == typeof(Nullable<>) || type == typeof(object) ||
                    typeof(StringComparer).IsAssignableFrom(type))
                    return true;
                if (type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic")
                    return true;
                // Any other type is accepted only if its namespace starts with "CyriRen." (ordinal
                // comparison); types with no namespace are rejected.
                return type.Namespace != null && type.Namespace.StartsWith("CyriRen.", StringComparison.Ordinal);
            }
        }

        private string CacheFileName()
        {
            // One relative file per Service.Id, shared by the load and save steps.
            return $@"Cache\{Service.Id}.cache";
        }

        private void SaveClientCache()
        {
            string cacheFileName = CacheFileName();
            // Deleting first means OpenOrCreate starts from an empty file; otherwise a shorter
            // cache written over a longer one would leave old trailing bytes.
            AtlasFile.Delete(cacheFileName);

            using (var cacheFileStream = AtlasFile.OpenStream(cacheFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
            {
                var serializer = new NetDataContractSerializer();
                // Writes whatever ClientCache.Instance currently returns for this InstanceName.
                serializer.WriteObject(cacheFileStream, ClientCache.Instance(Service.InstanceName));
                cacheFileStream.Close();
            }
        }
    }
}
