/*
 * Keeps named caches of Aot metadata in a process-wide dictionary, one cache per name. The
 * one-argument Instance creates a cache the first time a name is asked for. The two-argument
 * Instance replaces whatever is stored under that name. Each cache holds lists and lookup tables
 * for tables, enums, extended data types, views and main tables, plus labels for each language.
 * The lookup tables are readonly references whose contents callers fill and read directly, and the
 * cache itself takes no lock for that.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.AxType;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary
{
    /// <summary>
    /// Serialization covers only the instance fields; the static registry of named caches is not
    /// written.
    /// </summary>
    [Serializable]
    public sealed class ClientCache
    {
        /// <summary>
        /// Volatile, so a thread that sees a non-null value outside the lock also sees the finished
        /// dictionary.
        /// </summary>
        private static volatile Dictionary<string ,ClientCache> _instance;
        private static object _syncRoot = new Object();
        
        /// <summary>
        /// These three lists have setters and stay null until something assigns them.
        /// </summary>
        private List<Aot> _aotTableList;
        private List<Aot> _aotEnumList;
        private List<Aot> _aotExtendedDataTypesList;
        /// <summary>
        /// String keys use the default comparer, so lookups are case sensitive.
        /// </summary>
        private readonly Dictionary<string, Aot> _aotTable = new Dictionary<string, Aot>();
        private readonly Dictionary<int, Aot> _aotEnum = new Dictionary<int, Aot>();
        private readonly Dictionary<int, Aot> _aotExtendedDataType = new Dictionary<int, Aot>();
        private readonly Dictionary<string, Aot> _aotView = new Dictionary<string, Aot>();
        private readonly Dictionary<string, Aot> _aotMainTable = new Dictionary<string, Aot>();

        //[this]-> @[strLanguage] -> {[label],[label value]}
        private readonly Dictionary<string, Dictionary<string, string>> _languageCodeToLabels =
            new Dictionary<string, Dictionary<string, string>>();

        


        /// <summary>
        /// Private, so other code cannot build a cache directly.
        /// </summary>
        private ClientCache() { }

        /// <summary>
        /// Entries are looked up and added under the lock, so no read overlaps another thread
        /// adding to the unsynchronized dictionary.
        /// </summary>
        public static ClientCache Instance(string name)
        {
            // The outer test skips the lock once the registry exists; the inner test stops two
            // threads that both saw null from each creating a registry.
            if (_instance == null)
                lock (_syncRoot)
                {
                    if (_instance == null)
                        _instance = new Dictionary<string, ClientCache>();
                }
            // Checked under the lock so that two callers with the same new name end up sharing one cache.
            lock (_syncRoot)
            {
                if (!_instance.ContainsKey(name))
                    _instance.Add(name,new ClientCache());
                return _instance[name];
            }
        }

        public static ClientCache Instance(string name, ClientCache clientCache)
        {
            if (_instance == null)
                lock (_syncRoot)
                {
                    if (_instance == null)
                        _instance = new Dictionary<string, ClientCache>();
                }
            lock (_syncRoot)
            {
                // Overwrites any cache already stored under this name, and a null argument stores
                // a new empty cache; callers that still hold the old instance keep using it.
                _instance[name] = clientCache ?? new ClientCache();
                return _instance[name];
            }
        }
        
        public List<Aot> AotTableList
        {
            get { return _aotTableList; }
            set { this._aotTableList = value; }
        }

        public List<Aot> AotEnumList
        {
            get { return _aotEnumList; }
            set { this._aotEnumList = value; }
        }

        public List<Aot> AotExtendedDataTypesList
        {
            get { return _aotExtendedDataTypesList; }
            set { this._aotExtendedDataTypesList = value; }
        }

        public Dictionary<string, Aot> AotTable
        {
            get { return _aotTable; }
        }

        public Dictionary<int, Aot> AotEnum
        {
            get { return _aotEnum; }
        }

        public Dictionary<int, Aot> AotExtendedDataType
        {
            get { return _aotExtendedDataType; }
        }

        public Dictionary<string, Aot> AotView
        {
            get { return _aotView; }
        }

        public Dictionary<string, Aot> AotMainTable
        {
            get { return _aotMainTable; }
        }

        public Dictionary<string, Dictionary<string, string>> LanguageCodeToLabels
        {
            get { return _languageCodeToLabels; }
        }


    }
}
