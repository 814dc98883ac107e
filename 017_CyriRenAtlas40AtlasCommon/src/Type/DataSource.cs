/*
 * Describes one node in a tree of data sources: its type and name, output fields, range (filter)
 * fields, and child sources keyed by their Key. A child's key chains its parent field key to its
 * own "Type.Name" with '~'; for a type printing as Table, a child "Trans" under field
 * "Table.Cust.AccountNum" gets the key "Table.Cust.AccountNum~Table.Trans". The constructors that
 * take a parent field key split it into the parent source key, name and field name. toXml,
 * CleanDataSource and ClearAllFilters all recurse through ChildDataSources.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using CyriRen.Atlas40.AtlasCommon.Server;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    [Serializable]
    [DataContract]
    public class DataSource
    {
        [DataMember] public const char MULTIPLE_DATA_SOURCE_SEPERATOR = '~';

        [DataMember] public const char INTERNAL_DATA_SOURCE_SEPERATOR = '.';

        [DataMember] private DataSourceType _type;
        /// <summary>
        /// Stays -1 until the four-argument constructor or the Id setter assigns an id.
        /// </summary>
        [DataMember] private int _id = -1;
        [DataMember] private string _name = "";
        [DataMember] private string _label = "";
        /// <summary>
        /// Cache for Key; it stays null until Key is first read.
        /// </summary>
        [DataMember] private string _key;
        [DataMember] private readonly string _parentDataSourceName;
        [DataMember] private string _parentTable = "";
        [DataMember] private string _parentField = "";
        [DataMember] private string _childField = "";
        [DataMember] private Dictionary<string, FieldOutputField> _outputFields = new Dictionary<string, FieldOutputField>();
        [DataMember] private Dictionary<string, Field> _rangeFields = new Dictionary<string, Field>();
        /// <summary>
        /// A new Guid is drawn for each instance built by a constructor. Data-contract
        /// deserialization skips field initializers, so a restored instance keeps the serialized
        /// Guid instead.
        /// </summary>
        [DataMember] private Guid _guid = Guid.NewGuid();
        [DataMember] private string _refersTo = string.Empty;
        [DataMember] private string _outputFieldKey0 = string.Empty;
        [DataMember] private readonly string _parentFieldDataSourceKey;
        [DataMember] private readonly string _parentFieldKey;
        [DataMember] private readonly string _parentFieldName;
        [DataMember] private readonly string _relatedFieldName;
        [DataMember] private Dictionary<string, DataSource> _childDataSources = new Dictionary<string, DataSource>();
        [DataMember] private int _index = 1;
        [DataMember] private DataSourceJoinMode _joinMode = DataSourceJoinMode.InnerJoin;
        [DataMember] private DataSourceFetchMode _fetchMode = DataSourceFetchMode.OneToOne;
        [DataMember] private bool _ignore = false;
        [DataMember] private Dictionary<AxAttributes, string> _attributes = new Dictionary<AxAttributes, string>(); 

        public DataSource()
        {
        }

        /// <summary>
        /// No parent field key is given here, so Key takes the plain "{type}.{name}" form and
        /// IsRelationJoin is false.
        /// </summary>
        public DataSource(DataSourceType type, string name, string label, int idAxDataSource)
        {
            _type = type;
            _name = name;
            _id = idAxDataSource;
            Label = label;
        }

        public DataSource(DataSourceType type, string name)
        {
            _type = type;
            _name = name;
        }

        /// <summary>
        /// Delegates using parentField.Key, so a null parentField throws before anything is stored.
        /// </summary>
        public DataSource(DataSourceType type, string name, IField parentField, string relatedFieldName, string label)
            : this(type, name, parentField.Key, relatedFieldName, label)
        {
        }

        public DataSource(DataSourceType type, string name, string parentFieldKey, string relatedFieldName, string label)
            : this(type, name)
        {
            // This must be assigned first, because the lines below read it back through the
            // ParentFieldKey property.
            _parentFieldKey = parentFieldKey;
            // Drops the text after the last '.', so "Table.Cust.AccountNum" gives "Table.Cust". A
            // key with no '.' makes Substring throw, because LastIndexOf returns -1.
            _parentFieldDataSourceKey = parentFieldKey.Substring(0, parentFieldKey.LastIndexOf('.'));

            _relatedFieldName = relatedFieldName;

            // Takes the last '~' segment and its second '.' part.
            // "Table.Cust.AccountNum~Table.Trans.Voucher" gives "Trans"; a segment with fewer than
            // three parts throws IndexOutOfRangeException.
            _parentDataSourceName = ParentFieldKey.Split(MULTIPLE_DATA_SOURCE_SEPERATOR)[Math.Max((ParentFieldKey.Split(MULTIPLE_DATA_SOURCE_SEPERATOR).Length - 1), 0)]
                .Split(INTERNAL_DATA_SOURCE_SEPERATOR)[1];

            // Same segment, third '.' part: "Voucher" in the example above.
            _parentFieldName = ParentFieldKey.Split(MULTIPLE_DATA_SOURCE_SEPERATOR)[Math.Max((ParentFieldKey.Split(MULTIPLE_DATA_SOURCE_SEPERATOR).Length - 1), 0)]
                .Split(INTERNAL_DATA_SOURCE_SEPERATOR)[2];

            Label = label;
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

        /// <summary>
        /// Caches the first key the dictionary enumerates, the first time it is read while output
        /// fields exist. After that the cached key is returned even if OutputFields is replaced or
        /// that key is removed.
        /// </summary>
        public string OutputFieldKey0
        {
            get
            {
                if (_outputFieldKey0.Length.Equals(0) && !_outputFields.Count.Equals(0))
                {
                    foreach (String key in _outputFields.Keys)
                    {
                        _outputFieldKey0 = key;
                        break;
                    }
                }
                return _outputFieldKey0;
            }
        }

        /// <summary>
        /// Checks only this source's own output fields, not those of its children; it returns false
        /// when there are none.
        /// </summary>
        public bool hasAggregation()
        {
            bool hasAggregation = false;
            foreach (FieldOutputField fieldOutputField in _outputFields.Values)
            {
                if(fieldOutputField.Aggregation != Aggregation.None)
                {
                    hasAggregation = true;
                    break;
                }
            }
            return hasAggregation;
        }

        /// <summary>
        /// Wraps the tree in a new document under an "Atlas" root element.
        /// </summary>
        public XmlDocument toXml()
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement rootElement = xmlDocument.CreateElement("Atlas");
            xmlDocument.AppendChild(rootElement);

            toXml(xmlDocument, rootElement);
            return xmlDocument;
        }

        /// <summary>
        /// Writes a DataSource element with OutputFields, RangeFields and ChildDataSources
        /// children. Each child source recurses into ChildDataSources, so the XML mirrors the tree.
        /// The three container elements are written even when they are empty.
        /// </summary>
        public void toXml(XmlDocument xmlDoc, XmlElement parent)
        {
            //DataSource
            XmlElement xmlDS = xmlDoc.CreateElement("DataSource");
            xmlDS.SetAttribute("Id", _id.ToString());
            xmlDS.SetAttribute("Name", _name);
            xmlDS.SetAttribute("ParentTable", _parentTable);
            xmlDS.SetAttribute("ParentField", _parentField);
            xmlDS.SetAttribute("ChildField", _childField);
            parent.AppendChild(xmlDS);

            // OutputFields
            XmlElement xmlFields = xmlDoc.CreateElement("OutputFields");
            foreach (FieldOutputField field in _outputFields.Values)
            {
                field.toXml(xmlDoc, xmlFields);
            }
            xmlDS.AppendChild(xmlFields);

            //RangeFields
            xmlFields = xmlDoc.CreateElement("RangeFields");
            foreach (Field field in _rangeFields.Values)
            {
                // Range fields use the local RangeField writer rather than Field.toXml, so they
                // get name and value attributes.
                xmlFields.AppendChild(toXMLRangeField(xmlDoc, field));
            }
            xmlDS.AppendChild(xmlFields);

            //ChildDataSources
            xmlFields = xmlDoc.CreateElement("ChildDataSources");
            foreach (DataSource childDs in _childDataSources.Values)
            {
                childDs.toXml(xmlDoc, xmlFields);
            }
            xmlDS.AppendChild(xmlFields);
        }

        private XmlElement toXMLRangeField(XmlDocument xmlDoc, Field field)
        {
            XmlElement xmlRngField = xmlDoc.CreateElement("RangeField");
            // Only the name and value are written; the field's key and data source do not appear.
            xmlRngField.SetAttribute("FieldName", field.Name);
            // A range field with a null Value is written with an empty value.
            xmlRngField.SetAttribute("Value", field.Value != null ? field.Value.ToString() : string.Empty);
            return xmlRngField;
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

        /// <summary>
        /// Removes each child that has neither range fields nor output fields anywhere beneath it.
        /// Removal waits until after the loop because changing the dictionary while enumerating it
        /// throws. Descendant keys reach dataSourceRemoved before their parent's key: for root→A→B
        /// with A and B empty, the list ends as [B.Key, A.Key].
        /// </summary>
        public void CleanDataSource(List<string> dataSourceRemoved)
        {
            List<string> keysRemoved = new List<string>();
            foreach (DataSource dataSource in _childDataSources.Values)
            {
                if (!dataSource.FilterFieldsExists() && !dataSource.OutputFieldsExists())
                {
                    keysRemoved.Add(dataSource.Key);
                }
                // Recurses even into children already marked for removal, so their emptied
                // descendants are still pruned and reported.
                dataSource.CleanDataSource(dataSourceRemoved);
            }
            foreach (string keyRemoved in keysRemoved)
            {
                _childDataSources.Remove(keyRemoved);
            }
            dataSourceRemoved.AddRange(keysRemoved);
        }

        /// <summary>
        /// True if this source or any descendant has output fields, and it stops at the first one
        /// found. The loop treats a null Current as the end of the children.
        /// </summary>
        private bool OutputFieldsExists()
        {
            bool outputFieldsFound = false;
            if (_outputFields.Count > 0)
            {
                outputFieldsFound = true;
            }
            else
            {
                IEnumerator<DataSource> childDataSourceEnumerator = _childDataSources.Values.GetEnumerator();
                childDataSourceEnumerator.MoveNext();
                DataSource childDataSource = childDataSourceEnumerator.Current;
                while (!outputFieldsFound && childDataSource != null)
                {
                    outputFieldsFound = childDataSource.OutputFieldsExists();
                    childDataSourceEnumerator.MoveNext();
                    childDataSource = childDataSourceEnumerator.Current;
                }
            }
            return outputFieldsFound;
        }

        /// <summary>
        /// Same search as OutputFieldsExists, but over range fields.
        /// </summary>
        public bool FilterFieldsExists()
        {
            bool filterFieldsFound = false;
            if (_rangeFields.Count > 0)
            {
                filterFieldsFound = true;
            }
            else
            {
                IEnumerator<DataSource> childDataSourceEnumerator = _childDataSources.Values.GetEnumerator();
                childDataSourceEnumerator.MoveNext();
                DataSource childDataSource = childDataSourceEnumerator.Current;
                while (!filterFieldsFound && childDataSource != null)
                {
                    filterFieldsFound = childDataSource.FilterFieldsExists();
                    childDataSourceEnumerator.MoveNext();
                    childDataSource = childDataSourceEnumerator.Current;
                }
            }
            return filterFieldsFound;
        }

        public void ClearAllFilters()
        {
            // Assigns a new dictionary instead of clearing the old one, so a caller still holding
            // the previous RangeFields keeps its entries.
            RangeFields = new Dictionary<string, Field>();
            foreach (DataSource childDataSource in _childDataSources.Values)
            {
                childDataSource.ClearAllFilters();
            }
        }

        public Dictionary<AxAttributes, String> Attributes
        {
            get
            {
                // A data-contract-deserialized instance can arrive with this field null, since
                // initializers do not run, so it is recreated on first read.
                if (_attributes == null) _attributes = new Dictionary<AxAttributes, string>();
                return _attributes;
            }
        }

        /// <summary>
        /// A CUSTOM_KEY attribute wins and is re-read on every call, overwriting the cache.
        /// Otherwise the key is built once and cached. If the attribute is later removed, the value
        /// taken from it stays cached.
        /// </summary>
        public string Key
        {
            get
            {
                if (Attributes.ContainsKey(AxAttributes.CUSTOM_KEY))
                {
                    _key = Attributes[AxAttributes.CUSTOM_KEY];
                }
                else if (_key == null)
                {
                    if (ParentFieldKey != null)
                    {
                        // Example: parent field key "Table.Cust.AccountNum", type printing as
                        // Table and name "Trans" give "Table.Cust.AccountNum~Table.Trans".
                        _key = string.Format("{0}{1}{2}.{3}", ParentFieldKey, MULTIPLE_DATA_SOURCE_SEPERATOR,
                                             _type.ToString(), _name);
                    }
                    else
                    {
                        _key = string.Format("{0}.{1}", _type.ToString(), _name);
                    }
                }
                return _key;
            }
        }

        public string RecId
        {
            // Appends ".RecId" to Key, for example "Table.Trans.RecId".
            get { return string.Format("{0}.{1}", Key, "RecId"); }
        }

        public bool IsRelationJoin
        {
            // True only for a source built with a parent field key but with no related field name.
            get { return !String.IsNullOrEmpty(ParentDataSourceName) && String.IsNullOrEmpty(RelatedFieldName); }
        }
    }
}
