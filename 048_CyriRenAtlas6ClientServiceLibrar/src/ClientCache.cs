/*
 * Keeps per-name in-memory stores of metadata entities, enums, extended data types, views, main
 * tables, enum id lookups and per-language labels. A static registry, keyed by name and compared
 * case-insensitively, hands out one ClientCache per name. It creates an empty cache on first
 * request, or replaces the stored one when a cache is supplied. Clearing drops either one name or
 * the whole registry, and the next request rebuilds the registry lazily. The registry is guarded
 * by _syncRoot, and label additions use a separate static lock shared by every cache; the other
 * collections are returned directly and take no lock of their own.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.ClientServiceLibrary
{
    /// <summary>
    /// DataContract serialization reads the marked private fields directly, so the lists and
    /// dictionaries below are what a serialized cache carries.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/Atlas6")]
    public sealed class ClientCache
    {
        /// <summary>
        /// Guards every creation, replacement and removal in the name registry.
        /// </summary>
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Static, so label additions on all named caches are serialized by one lock rather than
        /// one lock per instance.
        /// </summary>
        private static readonly object _cacheLock = new object();
        /// <summary>
        /// Volatile so that null checks made outside the lock see a registry created or discarded
        /// by another thread. It is null until first requested and again after a full clear.
        /// </summary>
        private static volatile Dictionary<string, ClientCache> _instance;

        [DataMember]
        private List<Entity> _entityList;

        [DataMember]
        private List<Entity> _enumList;

        [DataMember]
        private List<Entity> _extendedDataTypesList;

        [DataMember]
        private readonly Dictionary<string, Entity> _entity = new Dictionary<string, Entity>();

        [DataMember]
        private readonly Dictionary<int, Entity> _enum = new Dictionary<int, Entity>();

        [DataMember]
        private readonly Dictionary<int, Entity> _extendedDataType = new Dictionary<int, Entity>();

        [DataMember]
        private readonly Dictionary<string, Entity> _view = new Dictionary<string, Entity>();

        [DataMember]
        private readonly Dictionary<string, Entity> _mainTable = new Dictionary<string, Entity>();

        [DataMember]
        private readonly Dictionary<string, Dictionary<string, string>> _languageCodeToLabels = new Dictionary<string, Dictionary<string, string>>();


        [DataMember]
        private readonly Dictionary<string, int> _enumNameToId = new Dictionary<string, int>();

        [DataMember]
        private readonly Dictionary<string, int> _enumValueNameToId = new Dictionary<string, int>();


        /// <summary>
        /// Within this code, empty caches are made only by the registry methods.
        /// </summary>
        private ClientCache()
        {
        }

        /// <summary>
        /// Get-or-create with the lock held: it rebuilds the registry if a full clear removed it,
        /// then adds an empty cache on the first use of a name. "Sales" and "SALES" return the same
        /// object, and a null name fails in the dictionary lookup.
        /// </summary>
        public static ClientCache Instance(string name)
        {
            lock (_syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new Dictionary<string, ClientCache>(System.StringComparer.OrdinalIgnoreCase);
                }

                if (_instance.ContainsKey(name) == false)
                {
                    _instance.Add(name, new ClientCache());
                }

                return _instance[name];
            }
        }

        /// <summary>
        /// Replaces the cache stored under this name, or installs an empty one when clientCache is
        /// null. The result is read under the same lock that stores it, so a concurrent clear cannot
        /// make that read fail.
        /// </summary>
        public static ClientCache Instance(string name, ClientCache clientCache)
        {
            // A cheap unlocked check before the registry is created.
            if (_instance == null)
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new Dictionary<string, ClientCache>(System.StringComparer.OrdinalIgnoreCase);
                    }
                }
            }

            ClientCache result;
            lock (_syncRoot)
            {
                // Checked again because a full clear may null the registry between the block above
                // and this lock.
                if (_instance == null)
                {
                    _instance = new Dictionary<string, ClientCache>(System.StringComparer.OrdinalIgnoreCase);
                }

                // The indexer overwrites an existing entry, so a cache returned earlier for this
                // name can no longer be reached by name.
                _instance[name] = clientCache ?? new ClientCache();
                result = _instance[name];
            }

            return result;
        }


        /// <summary>
        /// Discards every named cache, and the next Instance call starts a new empty registry.
        /// Callers still holding old caches keep using them, detached from the registry.
        /// </summary>
        public static void ClearClientMemoryCache()
        {
            if (_instance != null)
            {
                lock (_syncRoot)
                {
                    // Rechecked under the lock, since another thread may have cleared the registry
                    // after the outer check.
                    if (_instance != null)
                    {
                        _instance.Clear();
                        _instance = null;
                    }
                }
            }
        }

        /// <summary>
        /// Drops a single name, and unknown names or a missing registry are ignored. The next
        /// Instance(name) call for that name returns a fresh empty cache.
        /// </summary>
        public static void ClearClientServiceMemoryCache(string instanceName)
        {
            lock (_syncRoot)
            {
                if (_instance != null && _instance.ContainsKey(instanceName) == true)
                {
                    _instance.Remove(instanceName);
                }
            }
        }

        /// <summary>
        /// The three lists have no initializer and stay null until assigned; their get and set take
        /// no lock.
        /// </summary>
        public List<Entity> EntityList
        {
            get
            {
                return _entityList;
            }

            set
            {
                _entityList = value;
            }
        }

        public List<Entity> EnumList
        {
            get 
            { 
                return _enumList; 
            }

            set
            {
                _enumList = value;
            }
        }

        public List<Entity> ExtendedDataTypesList
        {
            get
            {
                return _extendedDataTypesList;
            }

            set
            {
                _extendedDataTypesList = value;
            }
        }

        /// <summary>
        /// Each dictionary is fixed per cache because the field is readonly, but it is handed out
        /// mutable, so callers fill and read it directly.
        /// </summary>
        public Dictionary<string, Entity> Entity
        {
            get
            {
                return _entity;
            }
        }

        public Dictionary<int, Entity> Enum
        {
            get
            {
                return _enum;
            }
        }

        public Dictionary<int, Entity> ExtendedDataType
        {
            get
            {
                return _extendedDataType;
            }
        }

        public Dictionary<string, Entity> View
        {
            get
            {
                return _view;
            }
        }

        public Dictionary<string, Entity> MainTable
        {
            get
            {
                return _mainTable;
            }
        }

        public Dictionary<string, Dictionary<string, string>> LanguageCodeToLabels
        {
            get
            {
                return _languageCodeToLabels;
            }
        }

        /// <summary>
        /// First registration wins: a later call for the same language, compared case-sensitively,
        /// leaves the stored labels unchanged. The labelCache reference itself is stored.
        /// </summary>
        public void AddLanguageCodeToLabels(string language, Dictionary<string, string> labelCache)
        {
            lock (_cacheLock)
            {
                if (LanguageCodeToLabels.ContainsKey(language) == false)
                {
                    LanguageCodeToLabels.Add(language, labelCache);
                }
            }
        }

        public Dictionary<string, int> EnumNameToId
        {
            get
            {
                return _enumNameToId;
            }
        }

        public Dictionary<string, int> EnumValueNameToId
        {
            get
            {
                return _enumValueNameToId;
            }
        }


    }
}
