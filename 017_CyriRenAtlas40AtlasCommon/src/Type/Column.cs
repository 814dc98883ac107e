/*
 * Describes one report column: its source fields, aggregation, sorting, grouping, cross-tab role
 * and display options, marked for both DataContract and binary serialization. Many options are not
 * fields of their own but string entries in _attributes, which typed properties parse on read and
 * write back with ToString. A column can hold nested header and footer columns, and toXml walks
 * that tree recursively. An AXField column reads its data through the first entry of Fields, which
 * Field, FieldKey and the SortOrder setter all index, so such a column needs at least one field.
 * Changes to Label and UploadValue are announced through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    /// <summary>
    /// Serializable lets binary formatters copy every field not marked NonSerialized, while
    /// DataContract limits the data contract serializer to DataMember members.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Column : INotifyPropertyChanged
    {
        [DataMember]
        private string _name = string.Empty;
        [DataMember]
        private string _label = string.Empty;
        [DataMember]
        private string _icon = string.Empty;
        [DataMember]
        private string _calculation = string.Empty;
        /// <summary>
        /// Each new column, including one made by the parameterless constructor, gets fresh GUID
        /// text as its Id.
        /// </summary>
        [DataMember]
        private string _id = Guid.NewGuid().ToString();
        /// <summary>
        /// For AXField columns index 0 is the field the column reads, sorts and keys by.
        /// </summary>
        [DataMember]
        private List<FieldOutputField> _fields = new List<FieldOutputField>();
        [DataMember]
        private Aggregation _aggregation = Aggregation.None;
        /// <summary>
        /// -1 is the starting value until a constructor or caller sets an order; OrderComparison
        /// sorts on this value.
        /// </summary>
        [DataMember]
        private int _order = -1;
        [DataMember]
        private ColumnType _columnType;
        [DataMember]
        private SortOrder _sortOrder;
        [DataMember]
        private int _sortOrderIndex;
        [DataMember]
        private bool _group = false;
        [DataMember]
        private CrossTabColumnType _crossTab = CrossTabColumnType.None;
        [DataMember]
        private object _crossTabValue;
        [DataMember]
        private bool _crossTabTotal = true;

        /// <summary>
        /// Carried by neither serializer and starts null, so callers must assign a dictionary
        /// before using it.
        /// </summary>
        [NonSerialized]
        private Dictionary<int, double> _crossTabColumnTotal = null;
        [DataMember]
        private double _aggregateValue = 0;
        /// <summary>
        /// 1 marks an output column and -1 a hidden one; see OutputColumn.
        /// </summary>
        [DataMember]
        private int _outputColumnNo = 1;
        [DataMember]
        private bool _nullColumn = false;
        /// <summary>
        /// Backing store for the attribute-based properties below; each value is a string, for
        /// example "True" for HideGroupTotal or "Month" for DataRounding.
        /// </summary>
        [DataMember]
        private Dictionary<ColumnAttributes, string> _attributes = new Dictionary<ColumnAttributes, string>();
        /// <summary>
        /// OptionalField lets older binary data without this field still load; the field is then
        /// null, which the ColumnFormat getter replaces.
        /// </summary>
        [OptionalField]
        [DataMember]
        private Dictionary<String, String> _columnFormat = new Dictionary<String, String>();
        /// <summary>
        /// Both lists start null; toXml and ShowTotal check for null before they iterate.
        /// </summary>
        [DataMember]
        private List<Column> _headerColumns;
        [DataMember]
        private List<Column> _footerColumns;
        /// <summary>
        /// A GUID separate from Id; the Key getter replaces it whenever it reads as null or empty.
        /// </summary>
        [DataMember]
        private string _key = Guid.NewGuid().ToString();
        /// <summary>
        /// Written by each read of FieldKey and cleared by ResetFieldKey.
        /// </summary>
        [DataMember]
        private string _fieldKey = string.Empty;

        /// <summary>
        /// Subscribers are not serialized, so a copied or deserialized column starts with none.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Width is not carried by either serializer and reads 0 after deserialization.
        /// </summary>
        [NonSerialized]
        private double _columnWidth = 0;
        private string _uploadValue;

        #region Constructors
        public Column()
        {
        }

        /// <summary>
        /// Builds an AXField column from one field, taking its name, label, aggregation, type (kept
        /// as Icon) and sort order.
        /// </summary>
        public Column(FieldOutputField field, int order)
        {
            this._fields.Add(field);
            this._name = field.Name;
            this.Label = field.Label;
            this._order = order;
            this._aggregation = field.Aggregation;
            this._icon = field.Type;
            this._columnType = ColumnType.AXField;
            // SortOrder is assigned last because its setter writes into _fields[0] once the type
            // is AXField, so the field must already be in the list.
            this.SortOrder = field.SortOrder;
        }

        /// <summary>
        /// Builds a column with no source field; the name is "Atlas", the type name, "_" and a new
        /// GUID, so each such column gets its own name.
        /// </summary>
        public Column(ColumnType columnType, string label, int order)
        {
            this._name = string.Format("Atlas{0}_{1}", columnType, Guid.NewGuid());
            this.Label = label;
            this._order = order;
            this._columnType = columnType;
            this.SortOrder = SortOrder.None;
        }
        #endregion Constructors

        #region Properties
        public string Name
        {
            [DebuggerStepThrough]
            get { return this._name; }
            [DebuggerStepThrough]
            set { this._name = value; }
        }

        /// <summary>
        /// Assigning raises PropertyChanged for "Label" every time, the constructors' assignments
        /// included.
        /// </summary>
        public string Label
        {
            [DebuggerStepThrough]
            get { return _label; }
            [DebuggerStepThrough]
            set { this._label = value; this.OnPropertyChanged(new PropertyChangedEventArgs("Label")); }
        }

        public int Order
        {
            [DebuggerStepThrough]
            get { return _order; }
            [DebuggerStepThrough]
            set { this._order = value; }
        }

        public string Icon
        {
            [DebuggerStepThrough]
            get { return _icon; }
            [DebuggerStepThrough]
            set { this._icon = value; }
        }

        public ColumnType ColumnType
        {
            [DebuggerStepThrough]
            get { return _columnType; }
            [DebuggerStepThrough]
            set { this._columnType = value; }
        }

        /// <summary>
        /// The getter hands out the live list, so callers that add or remove fields change this
        /// column directly.
        /// </summary>
        public List<FieldOutputField> Fields
        {
            [DebuggerStepThrough]
            get { return this._fields; }
            [DebuggerStepThrough]
            set { this._fields = value; }
        }

        public Aggregation Aggregation
        {
            [DebuggerStepThrough]
            get { return this._aggregation; }
            [DebuggerStepThrough]
            set { this._aggregation = value; }
        }

        public SortOrder SortOrder
        {
            [DebuggerStepThrough]
            get { return this._sortOrder; }
            [DebuggerStepThrough]
            set
            {
                this._sortOrder = value; 
                // Mirrors the value into the first field for AXField columns so both sort the same
                // way; an AXField column with an empty Fields list throws here.
                if (this.ColumnType == ColumnType.AXField)
                {
                    this._fields[0].SortOrder = this._sortOrder;
                }
            }
        }

        public int SortOrderIndex
        {
            [DebuggerStepThrough]
            get { return this._sortOrderIndex; }
            [DebuggerStepThrough]
            set { this._sortOrderIndex = value; }
        }

        public string Id
        {
            [DebuggerStepThrough]
            get { return _id; }
            [DebuggerStepThrough]
            set { this._id = value; }
        }

        public string Calculation
        {
            [DebuggerStepThrough]
            get { return _calculation; }
            [DebuggerStepThrough]
            set { this._calculation = value; }
        }

        /// <summary>
        /// Replacing the dictionary changes what every attribute-based property reads; a null
        /// dictionary makes them throw.
        /// </summary>
        public Dictionary<ColumnAttributes, string> Attributes
        {
            [DebuggerStepThrough]
            get { return _attributes; }
            [DebuggerStepThrough]
            set { this._attributes = value; }
        }

        public Dictionary<String, String> ColumnFormat
        {
            get 
            {
                // Replaces a null dictionary, as left by data that lacked this field, so callers
                // can add formats without a null check.
                if (this._columnFormat == null)
                    _columnFormat = new Dictionary<string, string>();
                return _columnFormat;    
            }
            set { this._columnFormat = value; }
        }

        public bool Group
        {
            [DebuggerStepThrough]
            get { return _group; }
            [DebuggerStepThrough]
            set { this._group = value; }
        }

        public CrossTabColumnType CrossTab
        {
            [DebuggerStepThrough]
            get { return _crossTab; }
            [DebuggerStepThrough]
            set { this._crossTab = value; }
        }

        public bool OutputColumn
        {
            // True only when the column has no cross-tab role and OutputColumnNo is not -1;
            // OutputColumnNo 3 with CrossTab None gives true, while any other CrossTab value gives
            // false whatever the number.
            [DebuggerStepThrough]
            get { return (this._crossTab.Equals(CrossTabColumnType.None) && (!this._outputColumnNo.Equals(-1))); }
            // Setting true stores 1, so an earlier OutputColumnNo such as 3 is overwritten; false
            // stores -1.
            [DebuggerStepThrough]
            set { this._outputColumnNo = (value ? 1 : -1); }
        }

        public bool NullColumn
        {
            [DebuggerStepThrough]
            get { return _nullColumn; }
            [DebuggerStepThrough]
            set { this._nullColumn = value; }
        }

        public List<Column> HeaderColumns
        {
            [DebuggerStepThrough]
            get { return this._headerColumns; }
            [DebuggerStepThrough]
            set { this._headerColumns = value; }
        }

        public List<Column> FooterColumns
        {
            [DebuggerStepThrough]
            get { return this._footerColumns; }
            [DebuggerStepThrough]
            set { this._footerColumns = value; }
        }

        public BreakPosition HeaderLineBreak
        {
            [DebuggerStepThrough]
            get
            {
                // Enum.Parse ignores case here, so "before" and "Before" both give Before; a
                // missing entry reads as None, and text naming no member makes Enum.Parse throw.
                return (this._attributes.ContainsKey(ColumnAttributes.HeaderLineBreak) ? (BreakPosition)Enum.Parse(typeof(BreakPosition), this._attributes[ColumnAttributes.HeaderLineBreak], true) : BreakPosition.None);
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.HeaderLineBreak] = value.ToString(); }
        }

        public BreakPosition FooterLineBreak
        {
            [DebuggerStepThrough]
            get
            {
                return (this._attributes.ContainsKey(ColumnAttributes.FooterLineBreak) ? (BreakPosition)Enum.Parse(typeof(BreakPosition), this._attributes[ColumnAttributes.FooterLineBreak], true) : BreakPosition.None);
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.FooterLineBreak] = value.ToString(); }
        }

        public BreakPosition HeaderPageBreak
        {
            [DebuggerStepThrough]
            get
            {
                return (this._attributes.ContainsKey(ColumnAttributes.HeaderPageBreak) ? (BreakPosition)Enum.Parse(typeof(BreakPosition), this._attributes[ColumnAttributes.HeaderPageBreak], true) : BreakPosition.None);
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.HeaderPageBreak] = value.ToString(); }
        }

        public BreakPosition FooterPageBreak
        {
            [DebuggerStepThrough]
            get
            {
                return (this._attributes.ContainsKey(ColumnAttributes.FooterPageBreak) ? (BreakPosition)Enum.Parse(typeof(BreakPosition), this._attributes[ColumnAttributes.FooterPageBreak], true) : BreakPosition.None);
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.FooterPageBreak] = value.ToString(); }
        }

        public bool HideGroupTotal
        {
            [DebuggerStepThrough]
            get
            {
                // bool.Parse accepts "True" or "False" in any case, matching what the setter
                // writes with ToString; a missing entry reads as false and any other text throws
                // FormatException.
                return this._attributes.ContainsKey(ColumnAttributes.HideGroupTotal) ? (bool.Parse(this._attributes[ColumnAttributes.HideGroupTotal])) : false;
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.HideGroupTotal] = value.ToString(); }
        }

        public bool IncludeReportGroupIfNoData
        {
            [DebuggerStepThrough]
            get
            {
                return this._attributes.ContainsKey(ColumnAttributes.IncludeReportGroupIfNoData) ? (bool.Parse(this._attributes[ColumnAttributes.IncludeReportGroupIfNoData])) : false;
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.IncludeReportGroupIfNoData] = value.ToString(); }
        }

        public bool ShowGroupColumnHeadings
        {
            [DebuggerStepThrough]
            get
            {
                return this._attributes.ContainsKey(ColumnAttributes.ShowGroupColumnHeadings) ? (bool.Parse(this._attributes[ColumnAttributes.ShowGroupColumnHeadings])) : false;
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.ShowGroupColumnHeadings] = value.ToString(); }
        }

        public object CrossTabValue
        {
            [DebuggerStepThrough]
            get { return this._crossTabValue; }
            [DebuggerStepThrough]
            set { this._crossTabValue = value; }
        }

        public bool CrossTabTotal
        {
            [DebuggerStepThrough]
            get { return this._crossTabTotal; }
            [DebuggerStepThrough]
            set { this._crossTabTotal = value; }
        }

        public double AggregateValue
        {
            [DebuggerStepThrough]
            get { return this._aggregateValue; }
            [DebuggerStepThrough]
            set { this._aggregateValue = value; }
        }

        public int OutputColumnNo
        {
            [DebuggerStepThrough]
            get { return this._outputColumnNo; }
            [DebuggerStepThrough]
            set { this._outputColumnNo = value; }
        }

        public bool ShowTotal
        {
            get
            {
                // True as soon as one footer column has an aggregation other than None; a null
                // list, an empty list or all-None footers give false.
                bool showTotal = false;
                if (this._footerColumns != null)
                {
                    foreach (Column column in this._footerColumns)
                    {
                        if (!(column.Aggregation.Equals(Aggregation.None)))
                        { 
                            showTotal = true; 
                            break;
                        }
                    }
                }
                return showTotal;
            }
        }

        public string Key
        {
            get 
            {
                // A key read as null or empty, for example after loading data without one, is
                // replaced with a new GUID, so a read never returns an empty key.
                if (this._key == null || this._key.Equals(string.Empty))
                { this._key = Guid.NewGuid().ToString(); }
                return _key; 
            }
            set 
            {
                this._key = value;
            }
        }

        public Dictionary<int, double> CrossTabColumnTotal
        {
            [DebuggerStepThrough]
            get { return _crossTabColumnTotal; }
            [DebuggerStepThrough]
            set { _crossTabColumnTotal = value; }
        }

        public string FormatString
        {
            // A missing entry reads as an empty string, not null.
            [DebuggerStepThrough]
            get { return this._attributes.ContainsKey(ColumnAttributes.FormatString) ? this._attributes[ColumnAttributes.FormatString] : string.Empty; }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.FormatString] = value; }
        }

        public bool ShowMissingPeriods
        {
            [DebuggerStepThrough]
            get
            {
                return this._attributes.ContainsKey(ColumnAttributes.ShowMissingPeriods) ? (bool.Parse(this._attributes[ColumnAttributes.ShowMissingPeriods])) : false;
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.ShowMissingPeriods] = value.ToString(); }
        }

        public bool HeadingNumbering
        {
            [DebuggerStepThrough]
            get
            {
                return this._attributes.ContainsKey(ColumnAttributes.HeadingNumbering) ? (bool.Parse(this._attributes[ColumnAttributes.HeadingNumbering])) : false;
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.HeadingNumbering] = value.ToString(); }
        }

        public double ColumnWidth
        {
            [DebuggerStepThrough]
            get { return _columnWidth; }
            [DebuggerStepThrough]
            set { _columnWidth = value; }
        }

        public DataRoundingType DataRounding
        {
            [DebuggerStepThrough]
            get 
            {
                // The enum's zero value is Day, not None, so a missing entry must return None
                // explicitly.
                return (this._attributes.ContainsKey(ColumnAttributes.DataRoundingType) ? (DataRoundingType)Enum.Parse(typeof(DataRoundingType), this._attributes[ColumnAttributes.DataRoundingType], true) : DataRoundingType.None);
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.DataRoundingType] = value.ToString(); }
        }

        public string FieldKey
        {
            get
            {
                // Rebuilt from the first field's key on every read and stored in _fieldKey; when
                // rounding is not None "_" and the rounding name are added, so key "Amount" with
                // Month gives "Amount_Month".
                this._fieldKey = (this.DataRounding.Equals(DataRoundingType.None)) ? this.Fields[0].Key : this.Fields[0].Key + '_' + this.DataRounding;
                return this._fieldKey;
            }
        }
        #endregion Properties

        #region Methods

        #region OnPropertyChanged(...)
        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_propertyChanged != null)
            { this._propertyChanged(this, e); }
        }
        #endregion OnPropertyChanged(...)

        #region toXml(...)
        /// <summary>
        /// Appends a Column element to parent with the scalar settings as XML attributes, then adds
        /// Fields, Attributes, HeaderColumns and FooterColumns children, each written even when it
        /// has no entries.
        /// </summary>
        public void toXml(XmlDocument xmlDoc, XmlElement parent)
        {
            XmlElement element = xmlDoc.CreateElement("Column");
            element.SetAttribute("Id", this._id.ToString());
            element.SetAttribute("Name",this._name);
            element.SetAttribute("Calculation", this._calculation);
            element.SetAttribute("Aggregation",this._aggregation.ToString());
            element.SetAttribute("Order", this._order.ToString());
            element.SetAttribute("ColumnType", this._columnType.ToString());
            element.SetAttribute("SortOrderIndex", this._sortOrderIndex.ToString());
            element.SetAttribute("Group", this._group.ToString());
            element.SetAttribute("CrossTab", this._crossTab.ToString());
            // An unset cross-tab value is written as the literal text "null".
            element.SetAttribute("CrossTabValue", (this._crossTabValue != null) ? this._crossTabValue.ToString() : "null");
            element.SetAttribute("CrossTabTotal", this._crossTabTotal.ToString());
            element.SetAttribute("AggregateValue", this._aggregateValue.ToString());
            element.SetAttribute("OutputColumnNo", this._outputColumnNo.ToString());
            element.SetAttribute("NullColumn", this._nullColumn.ToString());
            parent.AppendChild(element);

            XmlElement columnFields = xmlDoc.CreateElement("Fields");
            foreach (FieldOutputField field in this._fields)
            {
                field.toXml(xmlDoc, columnFields);
            }
            element.AppendChild(columnFields);

            columnFields = xmlDoc.CreateElement("Attributes");
            XmlElement attributeElement;
            foreach (ColumnAttributes attribute in this._attributes.Keys)
            {
                // Each entry becomes an element named after its ColumnAttributes member with the
                // stored string as text, for example <HideGroupTotal>True</HideGroupTotal>.
                attributeElement = xmlDoc.CreateElement(attribute.ToString());
                attributeElement.InnerText = this._attributes[attribute];
                columnFields.AppendChild(attributeElement);
            }

            element.AppendChild(columnFields);
            columnFields = xmlDoc.CreateElement("HeaderColumns");
            if (this._headerColumns != null)
            {
                foreach (Column column in this._headerColumns)
                {
                    // Recurses, so nested header columns and their own nested columns are written
                    // beneath this element.
                    column.toXml(xmlDoc, columnFields);
                }
            }
            element.AppendChild(columnFields);

            columnFields = xmlDoc.CreateElement("FooterColumns");
            if (this._footerColumns != null)
            {
                foreach (Column column in this._footerColumns)
                {
                    column.toXml(xmlDoc, columnFields);
                }
            }
            element.AppendChild(columnFields);
        }
        #endregion toXml(...)

        #region ToString()
        public override string ToString()
        {
            // String formatting of a column shows its label.
            return this.Label;
        }
        #endregion ToString()

        #region Field(...)
        public IField Field(IRecord rec)
        {
            // Only AXField columns resolve a field, by looking up the first field's Key in the
            // record; every other column type returns null.
            IField field = null;
            switch (this._columnType)
            {
                case ColumnType.AXField:
                    field = rec.GetField(this._fields[0].Key);
                    break;
                default:
                    break;
            }
            return field;
        }
        #endregion Field(...)

        #region Sorting Comparison

        /// <summary>
        /// Sorts columns by ascending Order for List&lt;Column&gt;.Sort; columns with equal Order
        /// compare as equal, and List.Sort does not keep their relative order.
        /// </summary>
        public static Comparison<Column> OrderComparison = new Comparison<Column>(OrderCompare);
        private static int OrderCompare(Column c1, Column c2)
        {
            return c1.Order.CompareTo(c2.Order);
        }
        #endregion Sorting Comparison

        #region DateFormat
        public bool FromToDateFormat
        {
            [DebuggerStepThrough]
            get
            {
                return this._attributes.ContainsKey(ColumnAttributes.FromToDateFormat) ? (bool.Parse(this._attributes[ColumnAttributes.FromToDateFormat])) : false;
            }
            [DebuggerStepThrough]
            set { this._attributes[ColumnAttributes.FromToDateFormat] = value.ToString(); }
        }
        #endregion DateFormat

        public string UploadValue
        {
            get
            {
                return this._uploadValue;
            }
            set
            {
                this._uploadValue = value;
                // Raises PropertyChanged for "UploadValue" on every assignment, even when the
                // value is unchanged.
                this.OnPropertyChanged(new PropertyChangedEventArgs("UploadValue"));
            }
        }
        private Query calculationQuery;

        /// <summary>
        /// DataMember sits on the property, so the serializer reads and writes through this getter
        /// and setter.
        /// </summary>
        [DataMember]
        public Query CalculationQuery
        {
            get { return calculationQuery; }
            set { calculationQuery = value; }
        }

        #endregion Methods

        #region Events
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Adds a handler without a lock: it combines the handler with the current delegate
                // and stores the result only if the field still holds that delegate, retrying with
                // the newer value when another thread changed it in between.
                PropertyChangedEventHandler handler = this._propertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, handler3, handler2);
                } while (handler != handler2);
            }
            remove
            {
                // Removal uses the same compare-and-retry loop as add, with Delegate.Remove in
                // place of Delegate.Combine.
                PropertyChangedEventHandler handler = this._propertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = handler;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, handler3, handler2);
                } while (handler != handler2);
            }
        }
        #endregion Events

        #region Enums
        public enum CrossTabColumnType
        {
            /// <summary>
            /// None is the zero value and the field default, and it is the only value that lets
            /// OutputColumn read true.
            /// </summary>
            None,
            Label,
            Output,
            Value,
            Total,
            Page,
            Side,
            Top
        }
        #endregion Enums

        #region InternalEnums
        /// <summary>
        /// None is set last with value 6, so a default DataRoundingType value is Day; DataRounding
        /// therefore supplies None itself when no entry is stored.
        /// </summary>
        public enum DataRoundingType
        {
            Day = 0,
            Week = 1,
            Month = 2,
            Quarter = 3,
            Year = 4,
            LedgerPeriod= 5,
            None = 6
        }

        public enum BreakPosition
        {
            None,
            Before,
            After,
            Both
        }

        #endregion InternalEnums


        public void ResetFieldKey()
        {
            // Clears the stored text; FieldKey rebuilds it on its next read.
            this._fieldKey = string.Empty;
        }

    }
}
