using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    /// <summary>
    /// Base for all query fields. The key is built from the data source key and the field name, so
    /// renaming either changes the key.
    /// </summary>
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = true)]
    [KnownType(typeof (FieldString))]
    [KnownType(typeof (FieldOutputField))]
    [KnownType(typeof (FieldRelation))]
    public abstract class Field : IField
    {
        [DataMember] 
        private object _value;
        [DataMember] 
        private string _dsName;
        [DataMember] 
        protected string _name;
        [DataMember] 
        private string _relatedFieldName;
        [DataMember] 
        private string _relatedDataSourceName;
        [DataMember] 
        private string _fieldOnlyKey;
        [DataMember] 
        private int _axFieldId = -1; // used to identify ax field
        [DataMember] 
        protected string _dataSourceKey = string.Empty; // key of the datasource
        [DataMember] 
        protected string _formatString = string.Empty; // for field with specific format like Date & Currency
        [DataMember] 
        private Dictionary<string, string> _attributes = new Dictionary<string, string>();

        [DataMember]
        private string _customKey = string.Empty;

        // For CreateFieldFilter method, to copy existing field
        protected Field(Field field)
        {
            _dsName = field.DsName;
            _dataSourceKey = field.DataSourceKey;
            _name = field.Name;
            _relatedDataSourceName = field.RelatedDataSourceName;
            _relatedFieldName = field.RelatedFieldName;
        }

        protected Field(object value, DataSource dataSource, string name)
        {
            Value = value;
            _dataSourceKey = dataSource.Key;
            _dsName = dataSource.Name;
            _name = name;
            _relatedDataSourceName = dataSource.ParentDataSourceName;
            _relatedFieldName = dataSource.RelatedFieldName;
        }

        public object GetValue()
        {
            return Value;
        }

        public string DataSourceKey
        {
            get { return _dataSourceKey; }
        }

        //--------------------------------------------
        // Name     : ToString
        // Purpose  : string conversion with certain format
        // Created  : 29-Apr-2013        
        //--------------------------------------------
        public virtual string ToString(string format)
        {
            // Subclasses that support formatting must override these; the base throws.
            throw new NotImplementedException("Method not implemented");
        }

        public virtual string ToString(object value, string format)
        {
            throw new NotImplementedException("Method not implemented");
        }

        /// <summary>
        /// This property will return the aggregation method.
        /// </summary>
        public virtual Aggregation Aggregation
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// This property will return the sort order for this field
        /// </summary>
        public virtual SortOrder SortOrder
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// This property will return whether the sign of the value is inverted or not.
        /// </summary>
        public virtual bool Invert
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public string Name
        {
            get { return _name; }
        }

        public int Id
        {
            get { return _axFieldId; }
            set { _axFieldId = value; }
        }

        public override string ToString()
        {
            // Throws when Value is null.
            return Value.ToString();
        }

        public Dictionary<string, string> Attributes
        {
            [DebuggerStepThrough]
            get { return _attributes; }
            [DebuggerStepThrough]
            set { _attributes = value; }
        }

        public object Value
        {
            [DebuggerStepThrough]
            get { return _value; }
            [DebuggerStepThrough]
            set { _value = value; }
        }

        public double Double
        {
            get
            {
                double result = 0;
                // Null or unparsable values give 0, so a real zero cannot be told apart from a
                // failed parse.
                if (_value != null && !double.TryParse(_value.ToString(), out result))
                {
                    result = 0;
                }
                return result;
            }
        }

        //--------------------------------------------
        // Name     : DsName
        // Purpose  : datasource name, taken from the datasource key if not set
        // Created  : 03-Nov-2012        
        //--------------------------------------------
        public string DsName
        {
            get
            {
                // Falls back to the last segment of the data source key split on '~', then on '.',
                // taking its second part. This throws if that segment has no '.'.
                if (_dsName == null)
                {
                    string[] dataSourceKeys = DataSourceKey.Split(DataSource.MULTIPLE_DATA_SOURCE_SEPERATOR);
                    _dsName = dataSourceKeys[dataSourceKeys.Length - 1].Split(DataSource.INTERNAL_DATA_SOURCE_SEPERATOR)[1];
                }
                return _dsName;
            }
        }

        //--------------------------------------------
        // Name     : RelatedFieldName
        // Purpose  : related field name, ie. parent field name of the datasource
        // Created  : 25-Jun-2012        
        //--------------------------------------------
        public string RelatedFieldName
        {
            get
            {
                if (_relatedFieldName == null)
                {
                    // Uses the second-last '~' segment, taking its third '.' part; stays null for
                    // a key with no '~'.
                    string[] keys = Key.Split(DataSource.MULTIPLE_DATA_SOURCE_SEPERATOR);
                    if (keys.Length > 1)
                    {
                        _relatedFieldName = keys[keys.Length - 2].Split(DataSource.INTERNAL_DATA_SOURCE_SEPERATOR)[2];
                    }
                }
                return _relatedFieldName;
            }
        }

        //--------------------------------------------
        // Name     : RelatedDataSourceName
        // Purpose  : related datasource name, ie. parent datasource name of the datasource
        // Created  : 25-Jun-2012        
        //--------------------------------------------
        public string RelatedDataSourceName
        {
            get
            {
                if (_relatedDataSourceName == null)
                {
                    // Uses the second-last '~' segment, taking its second '.' part; stays null for
                    // a key with no '~'.
                    string[] keys = Key.Split(DataSource.MULTIPLE_DATA_SOURCE_SEPERATOR);
                    if (keys.Length > 1)
                    {
                        _relatedDataSourceName = keys[keys.Length - 2].Split(DataSource.INTERNAL_DATA_SOURCE_SEPERATOR)[1];
                    }
                }
                return _relatedDataSourceName;
            }
        }

        //--------------------------------------------
        // Name     : Key
        // Purpose  : string, complete/unique singature of a field
        // Created  : 18-Jun-2012        
        //--------------------------------------------
        public string Key
        {
            // Computed on each read, so it always reflects the current data source key.
            get { return Constants.CreateFieldKey(_dataSourceKey, _name); }
        }

        //--------------------------------------------
        // Name     : CreateFieldKey
        // Purpose  : Create filter key from dataSource
        // Created  : 18-Jun-2012        
        //--------------------------------------------
        public static string CreateFieldKey(string name, DataSource dataSource)
        {
            return Constants.CreateFieldKey(dataSource.Key, name);
        }

        //--------------------------------------------
        // Name     : CustomKey
        // Purpose  : a custom key for the field
        // Created  : 20-Apr-2013        
        //--------------------------------------------
        public string CustomKey
        {
            get { return _customKey; }
            set { _customKey = value; }
        }

        public string FormatString
        {
            get { return _formatString; }
            set { _formatString = value; }
        }
        //--------------------------------------------
        // Name     : OnDataSourceRenamed
        // Purpose  : upon renaming datasource, we will update the fields as well
        // Created  : 26-Mar-2012        
        //--------------------------------------------
        public void OnDataSourceRenamed(DataSource dataSource)
        {
            // The related data source name is cleared so it is derived again from the key on next
            // read.
            _dataSourceKey = dataSource.Key;
            _relatedDataSourceName = null;
            _dsName = dataSource.Name;
        }

        //--------------------------------------------
        // Name     : IsPassThroughFilter
        // Purpose  : This will specify whether it is a filter from one query to another.
        // Created  : 19-Jun-2013        
        //--------------------------------------------
        [DataMember]
        public bool IsPassThroughFilter { get; set; }
    }
}
