/*
 * Abstract base for fields bound to a data source through the key it had at construction. A
 * field's key is "{dataSourceKey}.{name}" unless a non-empty custom key replaces it. Several
 * properties split that key on '~' and '.': the last segment names the field's own source and
 * field, and the segment before it names the related source and field. Most parsed values are
 * cached on first read. The virtual ToString(format), Aggregation, SortOrder and Invert members
 * throw unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using CyriRen.Atlas40.AtlasCommon.Server;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    [Serializable]
    [KnownType(typeof(FieldRelation))]
    [DataContract]
    [KnownType(typeof(FieldString))]
    [KnownType(typeof(FieldOutputField))]
    public abstract class Field : IField
    {
        [DataMember] protected string _name;
        [DataMember] private object _value;
        /// <summary>
        /// Protected so that subclass constructors which bypass the base constructor can fill it
        /// directly; it stays empty otherwise.
        /// </summary>
        [DataMember] protected string _dataSourceKey = string.Empty;
        [DataMember] private string _dsName;
        [DataMember] private string _relatedFieldName;
        [DataMember] private string _relatedDataSourceName;
        [DataMember] private string _fieldOnlyKey;
        /// <summary>
        /// Stays -1 until the Id setter assigns a field id.
        /// </summary>
        [DataMember] private int _axFieldId = -1;
        [DataMember] protected string _formatString = string.Empty;
        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        [DataMember] private string _customKey = string.Empty;

        protected Field()
        {
        }

        /// <summary>
        /// Copies the source's Key at this moment, so a later change to that source's key is not
        /// reflected here. A null dataSource throws.
        /// </summary>
        public Field(object value, DataSource dataSource, string name)
        {
            Value = value;
            _dataSourceKey = dataSource.Key;
            _name = name;
        }

        public object GetValue()
        {
            return Value;
        }

        public string DataSourceKey
        {
            get { return _dataSourceKey; }
        }

        public virtual string ToString(string format)
        {
            throw new NotImplementedException("Method not implemented");
        }

        public virtual string ToString(object value, string format)
        {
            throw new NotImplementedException("Method not implemented");
        }

        public virtual Aggregation Aggregation
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public virtual SortOrder SortOrder
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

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
            // Throws NullReferenceException when Value is null.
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

        /// <summary>
        /// Gives 0 when the value is null or does not parse, for example "abc". Parsing uses the
        /// current culture, so "3.5" yields 3.5 only where '.' is the decimal separator.
        /// </summary>
        public double Double
        {
            get
            {
                double DoubleValue = 0;
                if (_value != null && !double.TryParse(_value.ToString(), out DoubleValue))
                {
                    DoubleValue = 0;
                }
                return DoubleValue;
            }
        }

        public DataSourceType DsType
        {
            get
            {
                // Not cached. From "Table.Cust.AccountNum~Table.Trans" it parses "Table", and it
                // throws ArgumentException if the text is not a DataSourceType member name.
                return
                    (DataSourceType)
                    Enum.Parse(typeof (DataSourceType), DataSourceKey.Split('~')[(DataSourceKey.Split('~').Length - 1)].Split('.')[0]);
            }
        }

        public string DsName
        {
            get
            {
                if (_dsName == null)
                {
                    // Second '.' part of the last segment: "Trans" in the example above.
                    _dsName = DataSourceKey.Split('~')[(DataSourceKey.Split('~').Length - 1)].Split('.')[1];
                }
                return _dsName;
            }
        }

        public string RelatedFieldName
        {
            get
            {
                // Reads Key rather than DataSourceKey. For
                // "Table.Cust.AccountNum~Table.Trans.Voucher" the second-to-last segment gives
                // "AccountNum". With no '~' it stays null and is re-split on every read.
                if (_relatedFieldName == null)
                {
                    string[] dataSources = Key.Split('~');
                    if (dataSources.Length > 1)
                    {
                        _relatedFieldName = dataSources[dataSources.Length - 2].Split('.')[2];
                    }
                }
                return _relatedFieldName;
            }
        }

        public string RelatedDataSourceName
        {
            get
            {
                if (_relatedDataSourceName == null)
                {
                    string[] dataSources = Key.Split('~');
                    if (dataSources.Length > 1)
                    {
                        // Same segment, second part: "Cust" in the example above.
                        _relatedDataSourceName = dataSources[dataSources.Length - 2].Split('.')[1];
                    }
                }
                return _relatedDataSourceName;
            }
        }

        public string FieldOnlyKey
        {
            get
            {
                if (_fieldOnlyKey == null)
                {
                    // Last '~' segment of Key, for example "Table.Trans.Voucher". Because it is
                    // cached, a later CustomKey change is not seen.
                    _fieldOnlyKey = Key.Split('~')[(Key.Split('~').Length - 1)];
                }
                return _fieldOnlyKey;
            }
        }

        public virtual void toXml(XmlDocument xmlDoc, XmlElement parent)
        {
            // Replaces the parent element's whole content with the value text; FieldOutputField
            // overrides this to append a child element instead.
            parent.InnerText = _value != null ? _value.ToString() : string.Empty;
        }

        public string Key
        {
            get
            {
                // Recomputed on every read, so setting CustomKey to a non-empty string changes it
                // at once, and setting it to null or empty restores the built form.
                if(CustomKey != null && !CustomKey.Length.Equals(0))
                {
                    return CustomKey;
                }

                return string.Format("{0}.{1}", _dataSourceKey, _name);
            }
        }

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
    }
}
