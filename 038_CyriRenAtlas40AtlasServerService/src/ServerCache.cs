/*
 * Keeps one process-wide, in-memory store so callers can fetch a value they already loaded instead
 * of loading it again. The store holds metadata objects (Aot), name-to-id maps, per-language label
 * tables, number sequence record ids and per-company query objects. Callers reach it through the
 * lazily created Instance and call a Get method first; on a null or -1 result they load the value
 * themselves and hand it back through the matching Add method or list setter. Every read and write
 * takes one static lock, shared by all instances and by the static query members. The instance can
 * be written to and read back from a stream with BinaryFormatter, but the label maps and the
 * static query members are not part of that snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    /// <summary>
    /// Marking the class serializable lets BinaryFormatter write every instance field not flagged
    /// NonSerialized, including the private dictionaries and lists. Static fields are never
    /// written, so the query caches at the end of the class are not carried in a saved snapshot.
    /// </summary>
    [Serializable]
    internal sealed class ServerCache
    {
        /// <summary>
        /// Tables by id. Unlike most maps here, AddAotTable overwrites an existing entry instead of
        /// keeping the first one.
        /// </summary>
        private Dictionary<string, Aot> _tables;

        private List<Aot> _tablesList;

        /// <summary>
        /// Enums and extended data types are keyed by integer id, while tables, views and menu
        /// items use string keys with the default case-sensitive comparer.
        /// </summary>
        private Dictionary<int, Aot> _enums;

        private List<Aot> _enumsList;

        private Dictionary<int, Aot> _extendedDataTypes;

        private List<Aot> _extendedDataTypesList;

        /// <summary>
        /// Views by id; AddAotView, like AddAotTable, replaces an existing entry.
        /// </summary>
        private Dictionary<string, Aot> _views;

        private Dictionary<string, Aot> _mainTables;

        /// <summary>
        /// The name-to-id maps below are filled first-write-wins, so a second Add with the same
        /// name keeps the original id. The enum and type maps are also searched by value for
        /// reverse lookups.
        /// </summary>
        private Dictionary<string, int> _tableNameToId;

        private Dictionary<string, int> _fieldNameToId;

        private Dictionary<string, int> _enumNameToId;

        private Dictionary<string, int> _enumValueNameToId;

        private Dictionary<string, int> _typeNameToId;

        private Dictionary<string, Aot> _displayMenuItems;

        /// <summary>
        /// Created with a case-insensitive invariant-culture comparer, so keys that differ only in
        /// letter case share one entry.
        /// </summary>
        private Dictionary<string, long> _numberSequenceRecId;

        private List<Aot> _displayMenuItemsList;

        private Dictionary<string, Aot> _outputMenuItems;

        private List<Aot> _outputMenuItemsList;

        private Dictionary<string, Aot> _actionMenuItems;

        /// <summary>
        /// Skipped by the serializer, so after RestoreInstanceFromStream this field is null and the
        /// label cache starts empty. The property below rebuilds the outer map on demand.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, Dictionary<string, string>> _languageCodeToLabels;

        public Dictionary<string, Dictionary<string, string>> LanguageCodeToLabels
        {
            // Creates the outer map on first access with OrdinalIgnoreCase, so language codes
            // match regardless of case. The inner label tables built by the methods below use the
            // default, case-sensitive comparer.
            get { return _languageCodeToLabels ?? (_languageCodeToLabels = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)); }
        }

        private List<Aot> _actionMenuItemsList;

        /// <summary>
        /// Static, so these query caches live outside the serialized instance and survive
        /// RestoreInstanceFromStream replacing it.
        /// </summary>
        private static Dictionary<string, IQuery> _dateIntervalQuery;

        private static IQuery _ledgerPeriodQuery;

        /// <summary>
        /// volatile ensures that a thread which sees a non-null reference in the unlocked check
        /// also sees the fully constructed object.
        /// </summary>
        private static volatile ServerCache _instance;

        private static readonly object _syncRoot = new object();

        /// <summary>
        /// Single static lock guarding every cache in this class, both instance and static members.
        /// Because it is static, a restored instance uses the same lock as the one it replaces.
        /// </summary>
        private static readonly object _cacheLock = new object();

        /// <summary>
        /// Private so that Instance and RestoreInstanceFromStream are the only ways an instance
        /// comes into being.
        /// </summary>
        private ServerCache()
        {
        }

        internal static ServerCache Instance
        {
            get
            {
                // The first check avoids taking the lock once the instance exists. The second
                // check inside the lock stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ServerCache();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Replaces the singleton with the object graph read from stream, so later Instance calls
        /// return the restored object. The stream must hold data written by SaveInstanceToStream;
        /// any other root type makes the cast throw InvalidCastException.
        /// </summary>
        internal static void RestoreInstanceFromStream(Stream stream)
        {
            var binaryFormatter = new BinaryFormatter();
            // Labels are not in the stream, so the restored object starts with no labels until
            // they are added again.
            _instance = (ServerCache)binaryFormatter.Deserialize(stream);
        }

        /// <summary>
        /// Writes the current singleton, creating an empty one through Instance if none exists yet.
        /// The snapshot leaves out labels and the static query members.
        /// </summary>
        internal static void SaveInstanceToStream(Stream stream)
        {
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(stream, Instance);
        }

        /// <summary>
        /// Returns null both when no table has been cached under id and when the map has never been
        /// created. The null check short-circuits, so an unused cache never calls ContainsKey. Once
        /// the map exists, a null id makes ContainsKey throw ArgumentNullException.
        /// </summary>
        internal Aot GetAotTable(string id)
        {
            Aot table = null;
            // The value is copied to a local inside the lock and returned after the lock is
            // released, the pattern every getter here follows.
            lock (_cacheLock)
            {
                if (_tables != null && _tables.ContainsKey(id))
                {
                    table = _tables[id];
                }
            }

            return table;
        }

        internal void AddAotTable(string id, Aot table)
        {
            lock (_cacheLock)
            {
                if (_tables == null)
                {
                    _tables = new Dictionary<string, Aot>();
                }

                // Indexer assignment, so a later call with the same id replaces the cached table.
                _tables[id] = table;
            }
        }

        internal Aot GetAotEnum(int id)
        {
            Aot aotEnum = null;
            lock (_cacheLock)
            {
                if (_enums != null && _enums.ContainsKey(id))
                {
                    aotEnum = _enums[id];
                }
            }

            return aotEnum;
        }

        /// <summary>
        /// First write wins: if id is already cached, the new object is dropped and the earlier one
        /// stays.
        /// </summary>
        internal void AddAotEnum(int id, Aot aotEnum)
        {
            lock (_cacheLock)
            {
                if (_enums == null)
                {
                    _enums = new Dictionary<int, Aot>();
                }

                if (!_enums.ContainsKey(id))
                {
                    _enums[id] = aotEnum;
                }
            }
        }

        /// <summary>
        /// The lock covers only reading or replacing the list reference. Callers get the shared
        /// list itself, not a copy, and it stays null until some caller assigns it.
        /// </summary>
        internal List<Aot> EnumsList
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

        /// <summary>
        /// Same lookup pattern as GetAotEnum, over the extended data type map.
        /// </summary>
        internal Aot GetAotExtendedDataType(int id)
        {
            Aot extendedDataType = null;
            lock (_cacheLock)
            {
                if (_extendedDataTypes != null && _extendedDataTypes.ContainsKey(id))
                {
                    extendedDataType = _extendedDataTypes[id];
                }
            }

            return extendedDataType;
        }

        internal void AddAotExtendedDataType(int id, Aot edt)
        {
            lock (_cacheLock)
            {
                if (_extendedDataTypes == null)
                {
                    _extendedDataTypes = new Dictionary<int, Aot>();
                }

                if (!_extendedDataTypes.ContainsKey(id))
                {
                    _extendedDataTypes[id] = edt;
                }
            }
        }

        /// <summary>
        /// Stores the record id for a key unless the key, compared case-insensitively, is already
        /// present. For example, after Add("Key", 7), Add("KEY", 9) is ignored and both spellings
        /// read back 7.
        /// </summary>
        internal void AddNumberSequenceRecId(string numberSeqKey, long numberSeqRecId)
        {
            lock (_cacheLock)
            {
                if (_numberSequenceRecId == null)
                {
                    _numberSequenceRecId = new
                        Dictionary<string, long>(StringComparer.InvariantCultureIgnoreCase);
                }

                if (!_numberSequenceRecId.ContainsKey(numberSeqKey))
                {
                    _numberSequenceRecId[numberSeqKey] = numberSeqRecId;
                }
            }
        }

        /// <summary>
        /// Returns -1 as the not-found marker, both when the key is unknown and when nothing has
        /// been added yet, so a stored value of -1 reads the same as a miss.
        /// </summary>
        internal long GetNumberSequenceRecId(string numberSeqKey)
        {
            long retVal = -1;
            lock (_cacheLock)
            {
                if (_numberSequenceRecId != null && _numberSequenceRecId.ContainsKey(numberSeqKey))
                {
                    retVal = _numberSequenceRecId[numberSeqKey];
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same shared-reference behaviour as EnumsList.
        /// </summary>
        internal List<Aot> ExtendedDataTypesList
        {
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

        internal Aot GetAotView(string id)
        {
            Aot view = null;
            lock (_cacheLock)
            {
                if (_views != null && _views.ContainsKey(id))
                {
                    view = _views[id];
                }
            }

            return view;
        }

        internal void AddAotView(string id, Aot view)
        {
            lock (_cacheLock)
            {
                if (_views == null)
                {
                    _views = new Dictionary<string, Aot>();
                }

                _views[id] = view;
            }
        }

        /// <summary>
        /// Main tables keep the first object added per id; a miss returns null.
        /// </summary>
        internal Aot GetMainTable(string id)
        {
            Aot mainTable = null;
            lock (_cacheLock)
            {
                if (_mainTables != null && _mainTables.ContainsKey(id))
                {
                    mainTable = _mainTables[id];
                }
            }

            return mainTable;
        }

        internal void AddMainTable(string id, Aot mainTable)
        {
            lock (_cacheLock)
            {
                if (_mainTables == null)
                {
                    _mainTables = new Dictionary<string, Aot>();
                }

                if (!_mainTables.ContainsKey(id))
                {
                    _mainTables[id] = mainTable;
                }
            }
        }

        /// <summary>
        /// Returns null rather than 0 on a miss, so a cached id of 0 stays distinguishable from an
        /// unknown name.
        /// </summary>
        internal int? GetTableId(string name)
        {
            int? tableId = null;
            lock (_cacheLock)
            {
                if (_tableNameToId != null && _tableNameToId.ContainsKey(name))
                {
                    tableId = _tableNameToId[name];
                }
            }

            return tableId;
        }

        internal void AddTableId(string name, int tableId)
        {
            lock (_cacheLock)
            {
                if (_tableNameToId == null)
                {
                    _tableNameToId = new Dictionary<string, int>();
                }

                if (!_tableNameToId.ContainsKey(name))
                {
                    _tableNameToId[name] = tableId;
                }
            }
        }

        /// <summary>
        /// Field ids are keyed by field name alone, with case-sensitive matching.
        /// </summary>
        internal int? GetFieldId(string id)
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

        internal void AddFieldId(string fieldName, int fieldId)
        {
            lock (_cacheLock)
            {
                if (_fieldNameToId == null)
                {
                    _fieldNameToId = new Dictionary<string, int>();
                }

                if (!_fieldNameToId.ContainsKey(fieldName))
                {
                    _fieldNameToId[fieldName] = fieldId;
                }
            }
        }

        internal int? GetEnumIdBasedOnEnumName(string name)
        {
            int? enumId = null;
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
        /// Reverse lookup by scanning the values: ContainsValue and the query each walk the whole
        /// map, so the cost grows with the number of enums. If several names share one id, the
        /// query returns whichever pair the dictionary enumerates first. The ContainsValue guard
        /// means FirstOrDefault finds a match here, so the default pair with its null Key is not
        /// reached.
        /// </summary>
        internal string GetEnumNameBasedOnEnumId(int enumId)
        {
            string enumName = null;
            lock (_cacheLock)
            {
                if (_enumNameToId != null && _enumNameToId.ContainsValue(enumId))
                {
                    enumName = (from x in _enumNameToId where x.Value.Equals(enumId) select x).FirstOrDefault().Key;
                }
            }

            return enumName;
        }

        /// <summary>
        /// First write wins per enum name; a later id for the same name is ignored.
        /// </summary>
        internal void AddEnumIdBasedOnEnumName(string enumName, int enumId)
        {
            lock (_cacheLock)
            {
                if (_enumNameToId == null)
                {
                    _enumNameToId = new Dictionary<string, int>();
                }

                if (!_enumNameToId.ContainsKey(enumName))
                {
                    _enumNameToId[enumName] = enumId;
                }
            }
        }

        /// <summary>
        /// Display, output and action menu items each have their own map, so the same name can be
        /// cached separately in all three.
        /// </summary>
        internal Aot GetDisplayMenuItem(string name)
        {
            Aot menuItem = null;
            lock (_cacheLock)
            {
                if (_displayMenuItems != null && _displayMenuItems.ContainsKey(name))
                {
                    menuItem = _displayMenuItems[name];
                }
            }

            return menuItem;
        }

        internal void AddDisplayMenuItem(string name, Aot menuItem)
        {
            lock (_cacheLock)
            {
                if (_displayMenuItems == null)
                {
                    _displayMenuItems = new Dictionary<string, Aot>();
                }

                if (!_displayMenuItems.ContainsKey(name))
                {
                    _displayMenuItems[name] = menuItem;
                }
            }
        }

        internal Aot GetOutputMenuItem(string name)
        {
            Aot menuItem = null;
            lock (_cacheLock)
            {
                if (_outputMenuItems != null && _outputMenuItems.ContainsKey(name))
                {
                    menuItem = _outputMenuItems[name];
                }
            }

            return menuItem;
        }

        internal void AddOutputMenuItem(string name, Aot menuItem)
        {
            lock (_cacheLock)
            {
                if (_outputMenuItems == null)
                {
                    _outputMenuItems = new Dictionary<string, Aot>();
                }

                if (!_outputMenuItems.ContainsKey(name))
                {
                    _outputMenuItems[name] = menuItem;
                }
            }
        }

        internal Aot GetActionMenuItem(string name)
        {
            Aot menuItem = null;
            lock (_cacheLock)
            {
                if (_actionMenuItems != null && _actionMenuItems.ContainsKey(name))
                {
                    menuItem = _actionMenuItems[name];
                }
            }
            return menuItem;
        }

        internal void AddActionMenuItem(string name, Aot menuItem)
        {
            lock (_cacheLock)
            {
                if (_actionMenuItems == null)
                {
                    _actionMenuItems = new Dictionary<string, Aot>();
                }

                if (!_actionMenuItems.ContainsKey(name))
                {
                    _actionMenuItems[name] = menuItem;
                }
            }
        }

        internal List<Aot> DisplayMenuItemsList
        {
            get
            {
                lock (_cacheLock)
                {
                    return _displayMenuItemsList;
                }
            }
            set
            {
                lock (_cacheLock)
                {
                    _displayMenuItemsList = value;
                }
            }
        }

        internal List<Aot> OutputMenuItemsList
        {
            get
            {
                lock (_cacheLock)
                {
                    return _outputMenuItemsList;
                }
            }
            set
            {
                lock (_cacheLock)
                {
                    _outputMenuItemsList = value;
                }
            }
        }

        internal List<Aot> ActionMenuItemsList
        {
            get
            {
                lock (_cacheLock)
                {
                    return _actionMenuItemsList;
                }
            }
            set
            {
                lock (_cacheLock)
                {
                    _actionMenuItemsList = value;
                }
            }
        }

        /// <summary>
        /// Looks up a label by a language code matched case-insensitively and a label id matched
        /// exactly, returning null on a miss. A miss on the language also registers an empty table
        /// for it, so a read can change the cache. For example, GetLabel("EN-US", "x") with only
        /// "en-us" cached reads that table, while "X" and "x" count as different label ids.
        /// </summary>
        internal string GetLabel(string language, string labelId)
        {
            Dictionary<string, string> languageTable;
            string label = null;
            lock (_cacheLock)
            {
                if (LanguageCodeToLabels.ContainsKey(language))
                {
                    languageTable = LanguageCodeToLabels[language];
                }
                else
                {
                    // Registering the empty table here means a later AddLabels for this language
                    // takes the merge branch rather than the copy branch.
                    languageTable = new Dictionary<string, string>();
                    LanguageCodeToLabels.Add(language, languageTable);
                }

                if (languageTable.ContainsKey(labelId))
                {
                    label = languageTable[labelId];
                }
            }

            return label;
        }

        /// <summary>
        /// Adds one label unless that id is already present in the language's table, so the first
        /// text stored for an id is kept.
        /// </summary>
        internal void AddLabel(string language, string labelId, string label)
        {
            Dictionary<string, string> languageTable;
            lock (_cacheLock)
            {
                if (LanguageCodeToLabels.ContainsKey(language))
                {
                    languageTable = LanguageCodeToLabels[language];
                }
                else
                {
                    languageTable = new Dictionary<string, string>();
                    LanguageCodeToLabels.Add(language, languageTable);
                }

                if (!languageTable.ContainsKey(labelId))
                {
                    languageTable.Add(labelId, label);
                }
            }
        }

        /// <summary>
        /// Merges a batch into a language's labels: existing ids keep their text and new ones are
        /// added. For an unknown language, the batch is copied into a fresh table, so later changes
        /// to the caller's dictionary do not reach the cache.
        /// </summary>
        internal void AddLabels(string language, Dictionary<string, string> labels)
        {
            lock (_cacheLock)
            {
                Dictionary<string, string> languageTable;

                if (LanguageCodeToLabels.ContainsKey(language))
                {
                    languageTable = LanguageCodeToLabels[language];
                    foreach (var keyValuePair in labels)
                    {
                        if (!languageTable.ContainsKey(keyValuePair.Key))
                        {
                            languageTable.Add(keyValuePair.Key, keyValuePair.Value);
                        }
                    }
                }
                else
                {
                    // The copy uses the default comparer, not the comparer of labels, so label ids
                    // stay case-sensitive whatever the input used.
                    languageTable = new Dictionary<string, string>(labels);
                    LanguageCodeToLabels.Add(language, languageTable);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the language's table, so the caller can read or change it outside the
        /// lock. It returns null, without registering the language, when no table exists. A
        /// language that GetLabel only registered yields an empty dictionary, not null.
        /// </summary>
        internal Dictionary<string, string> GetAllLabels(string language)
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

        internal int? GetTypeId(string name)
        {
            int? typeId = null;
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
        /// Reverse lookup by value, with the same full scan and first-match rule as
        /// GetEnumNameBasedOnEnumId.
        /// </summary>
        internal string GetTypeName(int typeId)
        {
            string typeName = null;
            lock (_cacheLock)
            {
                if (_typeNameToId != null && _typeNameToId.ContainsValue(typeId))
                {
                    typeName = (from x in _typeNameToId where x.Value.Equals(typeId) select x).FirstOrDefault().Key;
                }
            }

            return typeName;
        }

        internal void AddTypeId(string name, int id)
        {
            lock (_cacheLock)
            {
                if (_typeNameToId == null)
                {
                    _typeNameToId = new Dictionary<string, int>();
                }

                if (!_typeNameToId.ContainsKey(name))
                {
                    _typeNameToId[name] = id;
                }
            }
        }

        /// <summary>
        /// Uses its own map, separate from _enumNameToId, so an enum name and a value name with
        /// equal text do not collide.
        /// </summary>
        internal int? GetEnumIdBasedOnEnumValue(string name)
        {
            int? enumId = null;
            lock (_cacheLock)
            {
                if (_enumValueNameToId != null && _enumValueNameToId.ContainsKey(name))
                {
                    enumId = _enumValueNameToId[name];
                }
            }

            return enumId;
        }

        internal void AddEnumIdBasedOnEnumValue(string name, int enumId)
        {
            lock (_cacheLock)
            {
                if (_enumValueNameToId == null)
                {
                    _enumValueNameToId = new Dictionary<string, int>();
                }

                if (!_enumValueNameToId.ContainsKey(name))
                {
                    _enumValueNameToId[name] = enumId;
                }
            }
        }

        /// <summary>
        /// Static cache keyed by company id with case-sensitive matching; callers reach it through
        /// the class name, not Instance. Returns null on a miss.
        /// </summary>
        internal static IQuery GetDateIntervalQuery(string companyId)
        {
            IQuery dateIntervalQuery = null;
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
        /// First write wins per company id, so a second query for the same company is dropped.
        /// </summary>
        internal static void AddDateIntervalQuery(string companyId, IQuery dateIntervalQuery)
        {
            lock (_cacheLock)
            {
                if (_dateIntervalQuery == null)
                {
                    _dateIntervalQuery = new Dictionary<string, IQuery>();
                }

                if (!_dateIntervalQuery.ContainsKey(companyId))
                {
                    _dateIntervalQuery[companyId] = dateIntervalQuery;
                }
            }
        }

        /// <summary>
        /// One query shared across companies, replaced whole by the setter and null until first
        /// set.
        /// </summary>
        internal static IQuery LedgerPeriodQuery
        {
            get
            {
                lock (_cacheLock)
                {
                    return _ledgerPeriodQuery;
                }
            }
            set
            {
                lock (_cacheLock)
                {
                    _ledgerPeriodQuery = value;
                }
            }
        }
    }
}
