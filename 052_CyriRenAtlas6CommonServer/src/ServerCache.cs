/*
 * Holds one process-wide, thread-safe store of metadata looked up by name or numeric id: entities,
 * views, main tables, enums, extended data types, number sequence record ids, per-language labels
 * and per-company date interval queries. Each map starts as null and is created on its first Add
 * call. Every read and write of instance state takes the shared _cacheLock. Lookups return null,
 * or -1 for number sequences, when a key is absent. The DataMember maps can be written to a stream
 * and read back with NetDataContractSerializer. The labels map and the static date interval
 * queries are not part of that snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CommonServer
{
	/// <summary>
	/// Only fields marked DataMember are written by the serializer, so the labels map and every
	/// static field are left out of a saved snapshot.
	/// </summary>
	[DataContract(Namespace = "http://www.cyriren.example/Atlas6")]
	public sealed class ServerCache
	{
        [DataMember]
        private List<CyriRen.Atlas6.Common.Metadata.Entity> _tableList;

        [DataMember]
	    private Dictionary<string, CyriRen.Atlas6.Common.Metadata.Entity> _tables;

        [DataMember]
	    private Dictionary<int, CyriRen.Atlas6.Common.Metadata.Entity> _enums;

        [DataMember]
	    private List<CyriRen.Atlas6.Common.Metadata.Entity> _enumsList;

        [DataMember]
	    private Dictionary<int, CyriRen.Atlas6.Common.Metadata.Entity> _extendedDataTypes;

        [DataMember]
	    private List<CyriRen.Atlas6.Common.Metadata.Entity> _extendedDataTypesList;

        [DataMember]
	    private Dictionary<string, CyriRen.Atlas6.Common.Metadata.Entity> _views;

        [DataMember]
	    private Dictionary<string, CyriRen.Atlas6.Common.Metadata.Entity> _mainTables;

        [DataMember]
	    private Dictionary<string, int> _tableNameToId;

        [DataMember]
	    private Dictionary<string, int> _fieldNameToId;

        [DataMember]
	    private Dictionary<string, int> _enumNameToId;

        [DataMember]
        private Dictionary<string, int> _enumValueNameToId;

        [DataMember]
	    private Dictionary<string, int> _typeNameToId;

        [DataMember]
	    private Dictionary<string, long> _numberSequenceRecId;

        [NonSerialized]
	    private Dictionary<string, Dictionary<string, string>> _languageCodeToLabels;

        /// <summary>
        /// Static, so it is shared by every instance, survives RestoreInstanceFromStream, and is
        /// not saved. ClearCache still resets it.
        /// </summary>
        private static Dictionary<string, IServerQuery> _dateIntervalQuery;
	    
        /// <summary>
        /// Volatile so a thread reading Instance after RestoreInstanceFromStream sees the newly
        /// assigned object.
        /// </summary>
        private static volatile ServerCache _instance;
        
        private static readonly object _syncRoot = new Object();
        
        /// <summary>
        /// Guards all instance maps and lists, and the static date interval map. Monitor locks are
        /// re-entrant, so a caller holding CacheLock can still call these methods on the same
        /// thread.
        /// </summary>
        private static readonly Object _cacheLock = new Object();
	    
        private static readonly Object _tableListLock = new Object();

		private ServerCache() {}
		
		/// <summary>
		/// Creates the instance on first access under _syncRoot. Every access takes that lock, so
		/// two threads can never build two instances.
		/// </summary>
		public static ServerCache Instance 
	    {
	        get 
	        {
	            lock (_syncRoot)
	            {
	                if (_instance == null)
	                {
	                    if (_instance == null)
	                        _instance = new ServerCache();
	                }
	            }

	            return _instance;
	        }
	    }

	    /// <summary>
	    /// Replaces the singleton with a deserialized copy. Callers that already hold the old
	    /// reference keep reading the old maps. No constructor runs during deserialization, so
	    /// fields that aren't DataMembers start null.
	    /// </summary>
	    public static void RestoreInstanceFromStream(Stream stream)
	    {
           var serializer = new NetDataContractSerializer();
	        _instance = (ServerCache)serializer.ReadObject(stream);
    }

	    /// <summary>
	    /// Goes through Instance, so saving before any use creates and writes an empty cache.
	    /// </summary>
	    public static void SaveInstanceToStream(Stream stream)
	    {
	        var serializer = new NetDataContractSerializer();
	        serializer.WriteObject(stream, ServerCache.Instance);
	    }

        /// <summary>
        /// Drops every map so later Gets return null until it is refilled. Labels get a fresh empty
        /// case-insensitive map instead of null, matching what the LanguageCodeToLabels getter
        /// would create.
        /// </summary>
        public void ClearCache()
        {
            lock (_cacheLock)
            {
                _tables = null;
                _enums = null;
                _enumsList = null;
                _extendedDataTypes = null;
                _extendedDataTypesList = null;
                _views = null;
                _mainTables = null;
                _tableNameToId = null;
                _fieldNameToId = null;
                _enumNameToId = null;
                _enumValueNameToId = null;
                _typeNameToId = null;
                _numberSequenceRecId = null;
                _languageCodeToLabels = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                _dateIntervalQuery = null;
                _tableList = null;
            }
        }

        /// <summary>
        /// Returns null when the map was never created or lacks the id. Lookup ignores case, so
        /// "Cust" finds an entry added as "CUST".
        /// </summary>
        public CyriRen.Atlas6.Common.Metadata.Entity GetEntity(string id)
		{
			CyriRen.Atlas6.Common.Metadata.Entity findTable = null;
		    lock (_cacheLock)
		    {
		        if (_tables != null && _tables.ContainsKey(id))
		        {
		            findTable = _tables[id];
		        }
		    }

		    return findTable;
		}

        /// <summary>
        /// Builds a new list from the map's values inside the lock, so the caller can iterate it
        /// while other threads add. Returns null rather than an empty list if no entity was ever
        /// added.
        /// </summary>
        public List<Entity> EntityList()
        {
            List<Entity> list = null;
            lock (_cacheLock)
            {
                if (_tables != null)
                {
                    list = _tables.Values.ToList();
                }
            }

            return list;
        }

		/// <summary>
		/// A second call with the same id, in any case, replaces the earlier entity.
		/// </summary>
		public void AddEntity(string id, CyriRen.Atlas6.Common.Metadata.Entity table)
		{
		    lock (_cacheLock)
		    {
		        if (_tables == null)
		        {
                    _tables = new Dictionary<string, CyriRen.Atlas6.Common.Metadata.Entity>(StringComparer.OrdinalIgnoreCase);
                }

		        _tables[id] = table;
		    }
		}

		public CyriRen.Atlas6.Common.Metadata.Entity GetEnum(int id)
		{
			CyriRen.Atlas6.Common.Metadata.Entity findEnum = null;
		    lock (_cacheLock)
		    {
		        if (_enums != null && _enums.ContainsKey(id))
		        {
		            findEnum = _enums[id];
		        }
		    }

		    return findEnum;
		}

		/// <summary>
		/// Keeps the first entity added for an id and silently ignores later ones. Calling
		/// AddEnum(3, a) and then AddEnum(3, b) leaves a in the map.
		/// </summary>
		public void AddEnum(int id, CyriRen.Atlas6.Common.Metadata.Entity entityEnum)
		{
		    lock (_cacheLock)
		    {
		        if (_enums == null)
		        {
                    _enums = new Dictionary<int, CyriRen.Atlas6.Common.Metadata.Entity>();
                }
		        if (!_enums.ContainsKey(id))
		            _enums[id] = entityEnum;
		    }
		}

	    /// <summary>
	    /// The lock covers only the swap of the reference. The getter hands out the live list, so
	    /// changes made to it afterwards happen outside _cacheLock.
	    /// </summary>
	    public List<Entity> EnumsList
	    {
            get
            {
                lock (_cacheLock)
                {
                    return _enumsList;
                }
            }
            set
	        {
                lock (_cacheLock)
                {
                    _enumsList = value;
                }
            }
	    }

	    public CyriRen.Atlas6.Common.Metadata.Entity GetExtendedDataType(int id)
		{
			CyriRen.Atlas6.Common.Metadata.Entity edt = null;
		    lock (_cacheLock)
		    {
		        if (_extendedDataTypes != null && _extendedDataTypes.ContainsKey(id))
		        {
		            edt = _extendedDataTypes[id];
		        }
		    }

		    return edt;
		}

		/// <summary>
		/// First value wins for a repeated id, as in AddEnum.
		/// </summary>
		public void AddExtendedDataType(int id, CyriRen.Atlas6.Common.Metadata.Entity edt)
		{
		    lock (_cacheLock)
		    {
		        if (_extendedDataTypes == null)
		        {
		            _extendedDataTypes = new Dictionary<int, CyriRen.Atlas6.Common.Metadata.Entity>();
		        }

		        if (!_extendedDataTypes.ContainsKey(id))
		            _extendedDataTypes[id] = edt;
		    }
		}

        /// <summary>
        /// Keys compare with the invariant culture, ignoring case. A key already present keeps its
        /// first record id.
        /// </summary>
        public void AddNumberSequenceRecId(string numberSeqKey, long numberSeqRecId)
		{
		    lock (_cacheLock)
		    {
		        if (_numberSequenceRecId == null)
		        {
		            _numberSequenceRecId = new Dictionary<string, long>(StringComparer.InvariantCultureIgnoreCase);
		        }

		        if (!_numberSequenceRecId.ContainsKey(numberSeqKey))
		            _numberSequenceRecId[numberSeqKey] = numberSeqRecId;
		    }
		}

        /// <summary>
        /// Returns -1 as the not-found marker, so a stored value of -1 cannot be told apart from a
        /// missing key.
        /// </summary>
        public long GetNumberSequenceRecId(string numberSeqKey)
		{
		    long numberSeqRecId = -1;
		    lock (_cacheLock)
		    {
		        if (_numberSequenceRecId != null && _numberSequenceRecId.ContainsKey(numberSeqKey))
		        {
		            numberSeqRecId = _numberSequenceRecId[numberSeqKey];
		        }
		    }

		    return numberSeqRecId;
		}

	    /// <summary>
	    /// Same contract as EnumsList: the live list reference is returned and replaced under the
	    /// lock.
	    /// </summary>
	    public List<Entity> ExtendedDataTypesList {
            get
            {
                lock (_cacheLock)
                {
                    return _extendedDataTypesList;
                }
            }
            set
            {
                lock (_cacheLock)
                {
                    _extendedDataTypesList = value;
                }
            }
        }

		public CyriRen.Atlas6.Common.Metadata.Entity GetView(string id)
		{
			CyriRen.Atlas6.Common.Metadata.Entity view = null;
		    lock (_cacheLock)
		    {
		        if (_views != null && _views.ContainsKey(id))
		        {
		            view = _views[id];
		        }
		    }

		    return view;
		}

		public void AddView(string id, CyriRen.Atlas6.Common.Metadata.Entity view)
		{
		    lock (_cacheLock)
		    {
		        if (_views == null)
		        {
                    _views = new Dictionary<string, CyriRen.Atlas6.Common.Metadata.Entity>();
                }

                _views[id] = view;
            }
		}

		public CyriRen.Atlas6.Common.Metadata.Entity GetMainTable(string id)
		{
			CyriRen.Atlas6.Common.Metadata.Entity mainTable = null;
            lock (_cacheLock)
            {
                if (_mainTables != null && _mainTables.ContainsKey(id))
                {
                    mainTable = _mainTables[id];
                }
            }

            return mainTable;
		}
		
		/// <summary>
		/// First value wins. Keys are case-sensitive here, unlike _tables.
		/// </summary>
		public void AddMainTable(string id, CyriRen.Atlas6.Common.Metadata.Entity mainTable)
		{
            lock (_cacheLock)
            {
                if (_mainTables == null)
                {
                    _mainTables = new Dictionary<string, CyriRen.Atlas6.Common.Metadata.Entity>();
                }

                if (!_mainTables.ContainsKey(id))
                    _mainTables[id] = mainTable;
            }
		}

		public int? GetEntityId(string name)
		{
			var tableId = (int?) null;
			
			lock (_cacheLock)
			{
				if (_tableNameToId != null && _tableNameToId.ContainsKey(name))
			    {
				    tableId = _tableNameToId[name];
			    }
			}

			return tableId;
		}

		/// <summary>
		/// Name-to-id map with case-sensitive keys. A later id for the same name is ignored.
		/// </summary>
		public void AddEntityId(string name, int tableId)
		{
			lock (_cacheLock)
			{
			    if (_tableNameToId == null)
			    {
			        _tableNameToId = new Dictionary<string, int>();
			    }

			    if (!_tableNameToId.ContainsKey(name))
			        _tableNameToId[name] = tableId;
			}
		}

		public int? GetFieldId(string id)
		{
			int? fieldId = null;
		    lock (_cacheLock)
		    {
		        if (_fieldNameToId != null && _fieldNameToId.ContainsKey(id))
		        {
		            fieldId = _fieldNameToId[id];
		        }
		    }

		    return fieldId;
		}

		public void AddFieldId(string fieldName, int fieldId)
		{
		    lock (_cacheLock)
		    {
                if (_fieldNameToId == null)
		        {
                    _fieldNameToId = new Dictionary<string, int>();
                }

                if (!_fieldNameToId.ContainsKey(fieldName))
                    _fieldNameToId[fieldName] = fieldId;
            }
		}

        public int? GetEnumIdBasedOnEnumName(string name)
		{
			var enumId = (int?) null;
			
            lock (_cacheLock)
            {
                if (_enumNameToId != null && _enumNameToId.ContainsKey(name))
                {
                    enumId = _enumNameToId[name];
                }
            }

			return enumId;
		}

		/// <summary>
		/// Reverse lookup that scans every entry. ContainsValue is checked first, so Key is never
		/// read from a default pair. If two names share an id, e.g. "A"→5 and "B"→5, it returns
		/// whichever the dictionary enumerates first.
		/// </summary>
		public string GetEnumNameBasedOnEnumId(int enumId)
		{
			string enumName = null;
			
			lock (_cacheLock)
			{
			    if (_enumNameToId != null && _enumNameToId.ContainsValue(enumId))
			    {
                    enumName = _enumNameToId.Where(x => x.Value.Equals(enumId)).FirstOrDefault().Key;
			    }
			}

			return enumName;
		}

        public void AddEnumIdBasedOnEnumName(string enumName, int enumId)
		{
		    lock (_cacheLock)
		    {
                if (_enumNameToId == null)
		        {
		            _enumNameToId = new Dictionary<string, int>();
		        }

                if (!_enumNameToId.ContainsKey(enumName))
                    _enumNameToId[enumName] = enumId;
            }
		}

        /// <summary>
        /// As a side effect, a lookup for an unknown language adds an empty label map for it, so
        /// the language list grows on reads too. Label ids inside a language are case-sensitive.
        /// </summary>
        public string GetLabel(string language, string labelId)
		{
			Dictionary<string, string> labels;
			string label = null;

            lock (_cacheLock)
            {
                if (LanguageCodeToLabels.ContainsKey(language))
                {
                    labels = LanguageCodeToLabels[language];
                }
                else
                {
                    labels = new Dictionary<string, string>();
                    LanguageCodeToLabels.Add(language, labels);
                }

                if (labels.ContainsKey(labelId))
                    label = labels[labelId];
            }

			return label;
		}

		/// <summary>
		/// An existing labelId keeps its first text. A repeated AddLabel never changes a stored
		/// label.
		/// </summary>
		public void AddLabel(string language, string labelId, string label)
		{
            lock (_cacheLock)
            {
                Dictionary<string, string> labels;
                if (LanguageCodeToLabels.ContainsKey(language))
                {
                    labels = LanguageCodeToLabels[language];
                }
                else
                {
                    labels = new Dictionary<string, string>();
                    LanguageCodeToLabels.Add(language, labels);
                }

                if (!labels.ContainsKey(labelId))
                    labels.Add(labelId, label);
            }
		}
		
		/// <summary>
		/// Merges into an existing language without overwriting ids it already has. For a new
		/// language it copies the caller's dictionary, so later changes to the argument don't reach
		/// the cache. The copy takes the default comparer, not the argument's.
		/// </summary>
		public void AddLabels(string language, Dictionary<string, string> labels)
		{
			lock (_cacheLock)
			{
			    if (LanguageCodeToLabels.ContainsKey(language))
			    {
			        var labelitems = LanguageCodeToLabels[language];
			        foreach (KeyValuePair<string, string> label in labels)
			        {
			            if (!labelitems.ContainsKey(label.Key))
			            {
			                labelitems.Add(label.Key, label.Value);
			            }
			        }
			    }
			    else
			    {
			        var labelitems = new Dictionary<string, string>(labels);
			        LanguageCodeToLabels.Add(language, labelitems);
			    }
			}
		}

		/// <summary>
		/// Returns a copy taken under the lock, or null for an unknown language. Unlike GetLabel,
		/// it does not register the language.
		/// </summary>
		public Dictionary<string, string> GetAllLabels(string language)
		{
		    Dictionary<string, string> labels = null;
		    lock (_cacheLock)
		    {
		        if (LanguageCodeToLabels.ContainsKey(language))
		        {
		            labels = new Dictionary<string, string>(LanguageCodeToLabels[language]);
		        }
		    }

		    return labels;
		}


		public int? GetTypeId(string name)
		{
			var typeId = (int?) null;
		    lock (_cacheLock)
		    {
		        if (_typeNameToId != null && _typeNameToId.ContainsKey(name))
		        {
		            typeId = _typeNameToId[name];
		        }
		    }

		    return typeId;
		}
		
		/// <summary>
		/// Linear reverse lookup over _typeNameToId. Where names share an id, the result follows
		/// the dictionary's enumeration order.
		/// </summary>
		public string GetTypeName(int typeId)
		{
			string name = null;
		    lock (_cacheLock)
		    {
		        if (_typeNameToId != null && _typeNameToId.ContainsValue(typeId))
		        {
		            name = _typeNameToId.Where(x => x.Value.Equals(typeId)).FirstOrDefault().Key;
		        }
		    }

		    return name;
		}

		public void AddTypeId(string name, int id)
		{
		    lock (_cacheLock)
		    {
		        if (_typeNameToId == null)
		        {
                    _typeNameToId = new Dictionary<string, int>();
                }

                if (!_typeNameToId.ContainsKey(name))
                    _typeNameToId[name] = id;
            }
		}

		/// <summary>
		/// Maps an enum value name to an enum id. Names are case-sensitive, and the first id stored
		/// for a name is kept.
		/// </summary>
		public int? GetEnumIdBasedOnEnumValue(string name)
		{
			var enumId = (int?) null;
		    lock (_cacheLock)
		    {
		        if (_enumValueNameToId != null && _enumValueNameToId.ContainsKey(name))
		        {
		            enumId = _enumValueNameToId[name];
		        }
		    }

		    return enumId;
		}
		
		public void AddEnumIdBasedOnEnumValue(string name, int enumId)
		{
		    lock (_cacheLock)
		    {
                if (_enumValueNameToId == null)
		        {
		            _enumValueNameToId = new Dictionary<string, int>();
		        }

                if (!_enumValueNameToId.ContainsKey(name))
                    _enumValueNameToId[name] = enumId;
            }
		}

		/// <summary>
		/// Static, so every ServerCache instance sees the same company map. It locks the same
		/// _cacheLock as the instance methods.
		/// </summary>
		public static IServerQuery GetDateIntervalQuery(string companyId)
		{
		    IServerQuery dateIntervalQuery = null;
		    lock (_cacheLock)
		    {
		        if (_dateIntervalQuery != null && _dateIntervalQuery.ContainsKey(companyId))
		        {
		            dateIntervalQuery = _dateIntervalQuery[companyId];
		        }
		    }

		    return dateIntervalQuery;
		}
		/// <summary>
		/// First query stored for a companyId is kept. The map is created with a case-sensitive
		/// comparer.
		/// </summary>
		public static void AddDateIntervalQuery(string companyId, IServerQuery dateIntervalQuery)
		{
		    lock (_cacheLock)
		    {
                if (_dateIntervalQuery == null)
		        {
		            _dateIntervalQuery = new Dictionary<string, IServerQuery>();
		        }

                if (!_dateIntervalQuery.ContainsKey(companyId))
                    _dateIntervalQuery[companyId] = dateIntervalQuery;
            }
		}

		/// <summary>
		/// Creates the map with a case-insensitive comparer on first use, so "EN-us" and "en-US"
		/// share one label set. Within this class it is only read while _cacheLock is held. It
		/// returns the live map, so outside callers change cache state directly.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> LanguageCodeToLabels
		{
			get { return _languageCodeToLabels ?? (_languageCodeToLabels = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)); }
		}

	    public List<Entity> TableList
	    {
	        get
	        {
                lock (_cacheLock)
                {
                    return _tableList;
                }
            }
	        set
	        {
	            lock (_cacheLock)
	            {
	                _tableList = value;
	            }
            }
	    }

	    /// <summary>
	    /// Hands out a shared static object for callers to lock on. No method in this class takes
	    /// this lock itself.
	    /// </summary>
	    public object TableListLock
	    {
	        get { return _tableListLock; }
	    }

	    /// <summary>
	    /// Exposes _cacheLock so callers can hold it across several calls to this class as one
	    /// atomic sequence. While they hold it, every cache method on other threads waits.
	    /// </summary>
	    public object CacheLock
	    {
	        get { return _cacheLock; }
	    }
	}
}
