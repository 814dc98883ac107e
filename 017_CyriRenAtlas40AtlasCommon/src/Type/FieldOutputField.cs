/*
 * Adds output-field settings to Field: label, type name, aggregation, sort order, invert flag and
 * a number-sequence condition. Constructors that take a DataSource pass it to the base to fix the
 * key and keep a reference for XML output. The others leave DataSource null: the copy constructor
 * copies the key parts directly, and the label-based one leaves the source key empty. _dataSource,
 * _isMethodCall and _selected lack DataMember, so data-contract serialization does not carry them.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using CyriRen.Atlas40.AtlasCommon.Server;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    [Serializable]
    [DataContract]
    public class FieldOutputField : Field
    {
        #region (Fields)

        private DataSource _dataSource;
        private bool _isMethodCall;
        [DataMember] private Aggregation _aggregation = Aggregation.None;
        [DataMember] private bool _invert = false;
        [DataMember] private string _type = string.Empty;
        [DataMember] private string _label = string.Empty;
        [DataMember] private SortOrder _sortOrder = SortOrder.None;
        private bool _selected = false;
        [DataMember] private NumberSequenceCondition _numSeqCondition = NumberSequenceCondition.OnceOnly;

        #endregion

        #region (Constructors)

        /// <summary>
        /// Copies only the name, label, aggregation, source key and type. Value, sort order,
        /// invert, custom key, id, attributes and the DataSource reference keep their defaults.
        /// </summary>
        public FieldOutputField(FieldOutputField field)
        {
            _name = field.Name;
            _label = field.Label;
            _aggregation = field.Aggregation;
            _dataSourceKey = field.DataSourceKey;
            _type = field.Type;
        }

        /// <summary>
        /// No data source is given, so the source key stays empty and Key becomes ".{name}", for
        /// example ".Amount".
        /// </summary>
        public FieldOutputField(string label, string name, string type, Aggregation aggregation, bool isInvert)
        {
            _label = label;
            _name = name;
            _type = type;
            _aggregation = aggregation;
            _invert = isInvert;
        }

        public FieldOutputField(object value, string name, string label, DataSource dataSource, string type)
            : base(value, dataSource, name)
        {
            _dataSource = dataSource;
            // The base constructor has already run by this point, so a null dataSource throws
            // there before this check.
            if (type == null) throw new Exception("Type cannot be null");
            _type = type;
            _label = label;
        }

        public FieldOutputField(string name, SortOrder sortOrder, DataSource dataSource, string type)
            : base(null, dataSource, name)
        {
            if (type == null) throw new Exception("Type cannot be null");
            _sortOrder = sortOrder;
            _dataSource = dataSource;
            _type = type;
        }

        public FieldOutputField(string name, Aggregation aggreation, bool invert, string type, string label,
                                DataSource dataSource)
            : base(null, dataSource, name)
        {
            if (type == null) throw new Exception("Type cannot be null");
            _aggregation = aggreation;
            // This Invert is a separate property from Field.Invert, so reading Invert through a
            // Field reference reaches the base member, which throws.
            Invert = invert;
            _type = type;
            _label = label;
            _dataSource = dataSource;
        }

        #endregion

        #region (Properties)

        public override Aggregation Aggregation
        {
            get { return _aggregation; }
            set { _aggregation = value; }
        }

        public override SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public bool Invert
        {
            get { return _invert; }
            set { _invert = value; }
        }

        /// <summary>
        /// Matches only the exact, case-sensitive strings "Real", "Integer" and "Int64"; a null
        /// Type throws.
        /// </summary>
        public bool isNumeric()
        {
            bool isNumeric = false;
            if (Type.Equals("Real") || Type.Equals("Integer") || Type.Equals("Int64"))
            {
                isNumeric = true;
            }
            return isNumeric;
        }

        #endregion

        #region (Methods)

        /// <summary>
        /// Label stays empty here. The fields are assigned before the null-type check, but an
        /// exception still discards the object.
        /// </summary>
        public FieldOutputField(string name, Aggregation aggreation, bool invert, string type, DataSource dataSource)
            : base(null, dataSource, name)
        {
            _aggregation = aggreation;
            Invert = invert;
            _type = type;

            if (type == null) throw new Exception("Type cannot be null");
        }

        #endregion

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        public bool IsMethodCall
        {
            get { return _isMethodCall; }
            set { _isMethodCall = value; }
        }

        public DataSource DataSource
        {
            get { return _dataSource; }
        }

        public NumberSequenceCondition NumSeqCondition
        {
            get { return _numSeqCondition; }
            set { _numSeqCondition = value; }
        }

        /// <summary>
        /// Appends a "Field" element carrying id, name, aggregation, type, sort order and key;
        /// value, label and invert are not written. DataSourceID and DataSourceName appear only
        /// when a DataSource reference was given at construction.
        /// </summary>
        public override void toXml(XmlDocument xmlDoc, XmlElement parent)
        {
            //OuputField
            XmlElement xmlOF = xmlDoc.CreateElement("Field");
            xmlOF.SetAttribute("Id", Id.ToString());
            xmlOF.SetAttribute("Name", _name);
            xmlOF.SetAttribute("Aggregation", _aggregation.ToString());
            xmlOF.SetAttribute("Type", _type);
            xmlOF.SetAttribute("SortOrder", _sortOrder.ToString());
            xmlOF.SetAttribute("Key", Key);
            if (_dataSource != null)
            {
                xmlOF.SetAttribute("DataSourceID", _dataSource.Id.ToString());
                xmlOF.SetAttribute("DataSourceName", _dataSource.Name);
            }
            parent.AppendChild(xmlOF);
        }
    }
}
