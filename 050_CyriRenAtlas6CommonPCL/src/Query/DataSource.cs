/*
 * A node in a tree of query data sources. Each node holds output fields and range (filter) fields
 * keyed by field key, plus child data sources keyed by their own Key. Create builds a root. The
 * CreateByFieldJoin and CreateByRelationJoin overloads build joined children and record the parent
 * field key, the parent data source's key and name, and the related field name. Key is computed on
 * first read and cached; Rename clears that cache and rebuilds every dictionary whose keys embed
 * it. Cleaning, clearing and the existence checks all recurse through the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    /// <summary>
    /// IsReference keeps shared object references intact through DataContract serialization, so a
    /// field and its data source can point at each other.
    /// </summary>
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = true)]
    public class DataSource
    {
        /// <summary>
        /// Data source keys of nested sources are segments joined by '~'; Field.DsName and
        /// RelatedDataSourceName split on this to find the last and second-to-last segments.
        /// </summary>
        public const char MULTIPLE_DATA_SOURCE_SEPERATOR = '~';
        /// <summary>
        /// Within one segment, Field reads element 1 after splitting on '.' as a data source name
        /// and element 2 as a parent field name.
        /// </summary>
        public const char INTERNAL_DATA_SOURCE_SEPERATOR = '.';

        [DataMember]
        private DataSourceType _type;

        [DataMember]
        private string _key;

        /// <summary>
        /// This and the three parent fields below are set only by the join constructor; for a root
        /// made by Create they stay null.
        /// </summary>
        [DataMember]
        private readonly string _parentDataSourceName;

        [DataMember]
        private readonly string _parentFieldDataSourceKey;

        [DataMember]
        private readonly string _parentFieldKey;

        [DataMember]
        private readonly string _parentFieldName;

        /// <summary>
        /// When this is empty while a parent name is set, IsRelationJoin is true.
        /// </summary>
        [DataMember]
        private readonly string _relatedFieldName;

        [DataMember]
        private DataSourceJoinMode _joinMode;

        [DataMember]
        private DataSourceFetchMode _fetchMode;

        [DataMember]
        private bool _ignore;

        //--------------------------------------------
        // Name     : Create
        // Purpose  : Constructor that creates normal datasource with the specified label
        // Created  : 18-Apr-2012        
        //--------------------------------------------
        public static DataSource Create(DataSourceType type, string name, string label = "", int idAxDataSource = -1)
        {
            // The parent field key stays null here, so Key is built by CreateDataSourceKey rather
            // than the child-key form.
            return new DataSource(type, name, label, idAxDataSource);
        }

        //--------------------------------------------
        // Name     : DataSource
        // Purpose  : Constructor that creates this datasource by joining from referenced parentField
        //      * if nothing is specified in ParentFieldName, join will be from this DataSource
        // Created  : 20-Jun-2012        
        //--------------------------------------------
        public static DataSource CreateByFieldJoin(DataSourceType type, string name, IField parentField, DataSource parentDs, string relatedFieldName)
        {
            // A non-empty relatedFieldName marks this as a field join, so IsRelationJoin is false.
            return new DataSource(type, name, parentField.Key, parentField.Name, parentDs.Key, parentDs.Name, relatedFieldName);
        }

        // Create by String
        public static DataSource CreateByFieldJoin(DataSourceType type, string name, string parentFieldName, DataSource parentDs, string relatedFieldName)
        {
            // This builds the key the same way Field.Key does for a field named parentFieldName on
            // parentDs, so it matches such a field's Key.
            string parentFieldKey = Field.CreateFieldKey(parentFieldName, parentDs);
            return new DataSource(type, name, parentFieldKey, parentFieldName, parentDs.Key, parentDs.Name, relatedFieldName);
        }

        // for label only -> for AX extensions which does not match dataSource ID
        public static DataSource CreateByFieldJoin(DataSourceType type, string name, string label, DataSource parentDs, IField parentField, string relatedFieldName)
        {
            // The join constructor leaves _label empty, so the label is set afterwards.
            return new DataSource(type, name, parentField.Key, parentField.Name, parentDs.Key, parentDs.Name, relatedFieldName) { Label = label };
        }

        // Create By RelationUse
        public static DataSource CreateByRelationJoin(DataSourceType type, string name, IField relationField, DataSource parentDs)
        {
            // An empty related field name is what makes IsRelationJoin true for this child.
            return new DataSource(type, name, relationField.Key, relationField.Name, parentDs.Key, parentDs.Name, String.Empty);
        }

        // Create By RelationUse with String
        public static DataSource CreateByRelationJoin(DataSourceType type, string name, string relationName, DataSource parentDs)
        {
            // The relation name is handled as a parent field name on parentDs, and the empty
            // related field name makes it a relation join.
            return CreateByFieldJoin(type, name, relationName, parentDs, "");
        }

        // for label only -> for AX extensions which does not match dataSource ID
        public static DataSource CreateByRelationJoin(DataSourceType type, string name, string label, DataSource parentDs, IField relationField)
        {
            // This is the same as the IField relation join, plus a label set after construction.
            return new DataSource(type, name, relationField.Key, relationField.Name, parentDs.Key, parentDs.Name, "") { Label = label };
        }

        //--------------------------------------------
        [DataMember] private int _id = -1;          // used to identify AX datasource
        [DataMember] private string _name = ""; // datasource name
        [DataMember] private string _label = "";        // display Name
        [DataMember] private string _parentTable = "";  // parent Datasource name
        [DataMember] private string _parentField = ""; //ParentField name
        [DataMember] private string _childField = ""; //Childfield Name
        /// <summary>
        /// Each entry is keyed by the field's Key, which embeds this data source's Key; Rename
        /// rebuilds the dictionary for that reason.
        /// </summary>
        [DataMember] private Dictionary<string, FieldOutputField> _outputFields = new Dictionary<string, FieldOutputField>();   // <Key, Object>
        /// <summary>
        /// Keyed the same way as the output fields, so RangeFields[field.Key] finds a filter.
        /// </summary>
        [DataMember] private Dictionary<string, Field> _rangeFields = new Dictionary<string, Field>();    // <Key, Object>
        /// <summary>
        /// A new Guid is drawn for each constructed instance.
        /// </summary>
        [DataMember] private Guid _guid = Guid.NewGuid();        // DataSource guid
        [DataMember] private string _refersTo = string.Empty;    //Indicates that which table might have same columns, and we need to specify explicitly on which DataSource to apply the column filter
        /// <summary>
        /// Empty means not yet cached; OutputFieldKey0 fills it from the dictionary.
        /// </summary>
        [DataMember] private string _outputFieldKey0 = string.Empty; // start with 0, to avoid duplicating first OutputField varaible
        /// <summary>
        /// Keyed by each child's Key; Rename reinserts children so the keys stay current.
        /// </summary>
        [DataMember]
        private Dictionary<string, DataSource> _childDataSources = new Dictionary<string, DataSource>();
        [DataMember] private int _index = 1;

        //--------------------------------------------
        // Name     : DataSource
        // Purpose  : Constructor creates primary datasource, only name is needed
        //      * should not be used unless it's for query and not data explore
        // Created  : 20-Jun-2012        
        //--------------------------------------------
        private DataSource(DataSourceType type, string name, string label = "", int idAxDataSource = -1)
        {
            // The parent fields stay null, which sends Key to the root-key branch.
            _type = type;
            _name = name;
            _id = idAxDataSource;
            Label = label;
        }

        //--------------------------------------------
        // Name     : DataSource
        // Purpose  : Constructor that creates this datasource by joining from referenced parentField
        //      * if nothing is specified in ParentFieldName, join will be from this DataSource
        // Created  : 20-Jun-2012        
        //--------------------------------------------
        private DataSource(DataSourceType type, string name, string parentFieldKey, string parentFieldName, string parentFieldDataSourceKey, string parentDataSourceName, string relatedFieldName)
        {
            // _id stays -1 and _label stays empty on this path; the label overloads set Label
            // afterwards.
            _type = type;
            _name = name;
            _parentFieldKey = parentFieldKey;
            _parentFieldDataSourceKey = parentFieldDataSourceKey;
            _relatedFieldName = relatedFieldName;
            _parentDataSourceName = parentDataSourceName;
            _parentFieldName = parentFieldName;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
        }

        public Dictionary<string, FieldOutputField> OutputFields
        {
            get { return _outputFields; }
            set { _outputFields = value; }
        }

        public Dictionary<string, Field> RangeFields
        {
            get { return _rangeFields; }
            set { _rangeFields = value; }
        }

        //--------------------------------------------
        // Name     : DataSourceType
        // Purpose  : get the DataSourceType
        // Created  : 13-Sep-2012        
        //--------------------------------------------   
        public DataSourceType DataSourceType
        {
            get { return _type; }
        }


        public string ParentTable
        {
            get { return _parentTable; }
            set { _parentTable = value; }
        }

        public string ParentField
        {
            get { return _parentField; }
            set { _parentField = value; }
        }

        public string ChildField
        {
            get { return _childField; }
            set { _childField = value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        public string RefersTo
        {
            get { return _refersTo; }
            set { _refersTo = value; }
        }

        public string OutputFieldKey0
        {
            get
            {
                // Once set, the cached key does not change, even if OutputFields is later changed
                // or emptied.
                if (_outputFieldKey0.Length.Equals(0))
                {
                    if (!_outputFields.Count.Equals(0))
                    {
                        // return the first OutputField key from outputFields
                        foreach (string key in _outputFields.Keys)
                        {
                            // The first key in the dictionary's enumeration order is taken; with
                            // no output fields the getter returns empty and tries again on the
                            // next read.
                            _outputFieldKey0 = key;
                            break;
                        }
                    }
                }
                return _outputFieldKey0;
            }
        }

        //--------------------------------------------
        // Name     : HasAggregation
        // Purpose  : Check to whether this datasource has any aggregation methods.
        //      Use to create group by clause
        // Created  : 26-Jul-2012        
        //--------------------------------------------
        public bool HasAggregation()
        {
            // Only this data source's own output fields are checked, not its children's; the first
            // field with a non-None aggregation ends the loop.
            bool hasAggregation = false;

            foreach (FieldOutputField outputField in _outputFields.Values)
            {
                if (outputField.Aggregation != Aggregation.None)
                {
                    hasAggregation = true;
                    break;
                }
            }
            return hasAggregation;
        }

        public Dictionary<string, DataSource> ChildDataSources
        {
            get { return _childDataSources; }
            set { _childDataSources = value; }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public string RelatedFieldName
        {
            get { return _relatedFieldName; }
        }

        public string ParentDataSourceName
        {
            get { return _parentDataSourceName; }
        }

        public string ParentFieldName
        {
            get { return _parentFieldName; }
        }

        public string ParentFieldKey
        {
            get { return _parentFieldKey; }
        }

        public string ParentFieldDataSourceKey
        {
            get { return _parentFieldDataSourceKey; }
        }

        public DataSourceJoinMode JoinMode
        {
            get { return _joinMode; }
            set { _joinMode = value; }
        }

        public DataSourceFetchMode FetchMode
        {
            get { return _fetchMode; }
            set { _fetchMode = value; }
        }

        public bool Ignore
        {
            get { return _ignore; }
            set { _ignore = value; }
        }

        //--------------------------------------------
        // Name     : CleanDataSource
        // Purpose  : remove Child DataSource that does not has Filter or Output Fields
        // Created  : 26-Mar-2012        
        //--------------------------------------------
        public void CleanDataSource(List<string> dataSourceRemoved)
        {
            // Keys are collected first because removing entries from a dictionary while a foreach
            // runs over it throws an InvalidOperationException.
            List<string> childsToRemove = new List<string>();
            foreach (DataSource childDS in _childDataSources.Values)
            {
                // Both checks include descendants, so a child is kept whenever any data source
                // below it has a filter or an output field.
                if (!childDS.FilterFieldsExists() && !childDS.OutputFieldsExists())
                {
                    childsToRemove.Add(childDS.Key);
                }

                // This recursion also runs for children already queued for removal. With child A
                // and grandchild B both empty, A's pass adds B first, then this level adds A, so
                // the list ends as [B, A].
                childDS.CleanDataSource(dataSourceRemoved);
            }

            foreach (string childKeyToRemove in childsToRemove)
            {
                _childDataSources.Remove(childKeyToRemove);
            }

            dataSourceRemoved.AddRange(childsToRemove);
        }

        //--------------------------------------------
        // Name     : OutputFieldsExists
        // Purpose  : Find whether there are any outputfield in child datasources      
        // Created  : 26-Mar-2012        
        //--------------------------------------------
        private bool OutputFieldsExists()
        {
            // This source's own output fields decide the result first; only when it has none are
            // the children searched.
            bool result = false;

            if (_outputFields.Count > 0)
            {
                result = true;
            }
            else
            {
                Dictionary<string, DataSource>.ValueCollection.Enumerator enumerator = _childDataSources.Values.GetEnumerator();
                // The struct enumerator is stepped by hand. The loop stops at the first child that
                // reports output fields or when Current yields null.
                enumerator.MoveNext();

                DataSource child = enumerator.Current;
                while (!result && child != null)
                {
                    result = child.OutputFieldsExists();
                    enumerator.MoveNext();
                    child = enumerator.Current;
                }
            }
            return result;
        }

        //--------------------------------------------
        // Name     : FilterFieldsExists
        // Purpose  : Find whether there are any filter fields in child datasources      
        // Created  : 26-Mar-2012        
        //--------------------------------------------
        public bool FilterFieldsExists()
        {
            // This mirrors OutputFieldsExists but counts range fields.
            bool result = false;

            if (_rangeFields.Count > 0)
            {
                result = true;
            }
            else
            {
                Dictionary<string, DataSource>.ValueCollection.Enumerator enumerator = _childDataSources.Values.GetEnumerator();
                enumerator.MoveNext();

                DataSource child = enumerator.Current;
                while (!result && child != null)
                {
                    result = child.FilterFieldsExists();
                    enumerator.MoveNext();
                    child = enumerator.Current;
                }
            }
            return result;
        }

        //--------------------------------------------
        // Name     : ClearAllFilter
        // Purpose  : Clears the filters of this datasource and all its children.
        // Created  : 08-Apr-2013
        //--------------------------------------------
        public void ClearAllFilters()
        {
            // A new dictionary replaces the old one instead of clearing it, so a reference to
            // RangeFields taken earlier still holds the old filters.
            RangeFields = new Dictionary<string, Field>();

            foreach (DataSource child in _childDataSources.Values)
            {
                child.ClearAllFilters();
            }
        }

        public string Key
        {
            get
            {
                // The key is computed once and cached; Rename sets _key to null to force a new
                // one.
                if (_key == null)
                {
                    // ParentFieldKey is null only for roots built by Create; every join factory
                    // supplies one.
                    if (ParentFieldKey != null)
                    {
                        _key = Constants.CreateChildDataSourceKey(ParentFieldKey, _type, _name);
                    }
                    else
                    {
                        _key = Constants.CreateDataSourceKey(_type, _name);
                    }
                }
                return _key;
            }
        }

        public string RecId
        {
            // For example, Key "K" gives "K.RecId".
            get { return string.Format("{0}.{1}", Key, "RecId"); }
        }

        public bool IsRelationJoin
        {
            // This is true for the CreateByRelationJoin overloads and for CreateByFieldJoin called
            // with an empty related field name.
            get { return !String.IsNullOrEmpty(ParentDataSourceName) && String.IsNullOrEmpty(RelatedFieldName); }
        }

        //--------------------------------------------
        // Name     : Rename
        // Purpose  : renames this datasource and its children that match the old name,
        //      and updates the keys of their fields
        // Created  : 26-Mar-2012        
        //--------------------------------------------
        public bool Rename(string oldName, string newName)
        {
            bool result = false;
            // The match ignores case, so renaming "custtable" also renames a source named
            // "CustTable".
            if (Name.Equals(oldName, StringComparison.OrdinalIgnoreCase))
            {
                result = true;
                _name = newName;
                // The old key is read before the cache is cleared, because fields are matched
                // against it below.
                string oldKey = Key;
                _key = null; // clear key to get new key after renamed
                // The fields are copied out and the dictionary is cleared, because each field's
                // Key changes with the data source key and the entries must be re-added under the
                // new keys.
                List<FieldOutputField> fields = OutputFields.Values.ToList();
                OutputFields.Clear();
                foreach (FieldOutputField field in fields)
                {
                    // Only fields whose data source key was the old key are updated; any others
                    // are re-added under their unchanged keys.
                    if (field.DataSourceKey.Equals(oldKey))
                    {
                        // OnDataSourceRenamed reads this.Key, which is now rebuilt from the new
                        // name.
                        field.OnDataSourceRenamed(this);
                    }
                    OutputFields.Add(field.Key, field);
                }

                List<Field> rangeFields = RangeFields.Values.ToList();
                RangeFields.Clear();
                foreach (Field rangeField in rangeFields)
                {
                    if (rangeField.DataSourceKey.Equals(oldKey))
                    {
                        rangeField.OnDataSourceRenamed(this);
                    }
                    RangeFields.Add(rangeField.Key, rangeField);
                }
            }

            // Children are always visited, whether or not this node matched, so a match anywhere
            // in the subtree is renamed.
            List<DataSource> childDataSources = ChildDataSources.Values.ToList();
            ChildDataSources.Clear();
            foreach (DataSource childDataSource in childDataSources)
            {
                if (childDataSource.Rename(oldName, newName))
                {
                    result = true;
                }
                // Each child is reinserted under its current Key, which differs from its old entry
                // only if that child itself was renamed.
                ChildDataSources[childDataSource.Key] = childDataSource;
            }
            // True if this node or any descendant was renamed.
            return result;
        }
    }
}
