using System;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    /// <summary>
    /// An output column of a data source, carrying aggregation, sort order, inversion, label and
    /// rounding.
    /// </summary>
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = true)]
    public class FieldOutputField : Field
    {
        [DataMember] private Aggregation _aggregation = Aggregation.None;   // aggregation
        [DataMember] private bool _invert;                       // gets or sets whether the field should be inverted in calculations
        [DataMember] private string _type = string.Empty;         // string, integer, decimal etc
        [DataMember] private string _label = string.Empty;         // field custom label

        /// <summary>
        /// A reference to the owning data source, kept alongside the data source key held in the
        /// base class.
        /// </summary>
        [DataMember] private readonly DataSource _dataSource; // reference to the dataSource it belongs to
        [DataMember] private SortOrder _sortOrder = SortOrder.None;
        /// <summary>
        /// Defaults to calling the number sequence once only.
        /// </summary>
        [DataMember] private NumberSequenceCondition _numSeqCondition = NumberSequenceCondition.OnceOnly; // Number sequence condition defines when number sequence should be called

        //--------------------------------------------
        // Name     : Create
        // Purpose  : creates a new FieldOutputField
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public static FieldOutputField Create(string name, Aggregation aggreation, bool invert, string type, DataSource dataSource)
        {
            // Starts with no value; aggregation and inversion are set after construction.
            return new FieldOutputField(name, type, dataSource, null) { Aggregation = aggreation, Invert = invert };
        }

        //--------------------------------------------
        // Name     : Create
        // Purpose  : creates a new FieldOutputField
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public static FieldOutputField Create(DataSource dataSource, string name, string label, string type)
        {
            return new FieldOutputField(name, type, dataSource, null) { Label = label };
        }

        //--------------------------------------------
        // Name     : Create
        // Purpose  : creates a new FieldOutputField
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public static FieldOutputField Create(string name, Aggregation aggreation, bool invert, string type, string label, DataSource dataSource)
        {
            return new FieldOutputField(name, type, dataSource, null) { Aggregation = aggreation, Invert = invert, Label = label };
        }

        //--------------------------------------------
        // Name     : Create
        // Purpose  : creates a new FieldOutputField
        // Created  : 17-Apr-2013        
        //--------------------------------------------
        public static FieldOutputField Create(string name, SortOrder sortOrder, DataSource dataSource, string type)
        {
            return new FieldOutputField(name, type, dataSource, null) { SortOrder = sortOrder };
        }

        //--------------------------------------------
        // Name     : Create
        // Purpose  : creates a new FieldOutputField
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public static FieldOutputField Create(object value, string name, string label, DataSource dataSource, string type)
        {
            return new FieldOutputField(name, type, dataSource, value) { Label = label };
        }

        //--------------------------------------------
        // Name     : FieldOutputField
        // Purpose  : constructor
        // Created  : 17-Apr-2013        
        //--------------------------------------------
        private FieldOutputField(string name, string type, DataSource dataSource, object value)
            : base(value, dataSource, name)
        {
            // A null type is rejected here, but an empty string is accepted.
            if (type == null)
                throw new Exception("Type cannot be null");

            _type = type;
            _dataSource = dataSource;
            // Rounding starts at None so the computed type depends only on type and aggregation
            // until it is set.
            DataRounding = DataRoundingType.None;
        }

        //--------------------------------------------
        // Name     : Aggregation
        // Purpose  : gets the aggregation
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public override Aggregation Aggregation
        {
            get { return _aggregation; }
            set { _aggregation = value; }
        }

        //--------------------------------------------
        // Name     : SortOrder
        // Purpose  : gets the sort order
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public override SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        //--------------------------------------------
        // Name     : Label
        // Purpose  : the custom display label
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        //--------------------------------------------
        // Name     : Type
        // Purpose  : the custom display type
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }   

        //--------------------------------------------
        // Name     : GetComputedType
        // Purpose  : get the type name computed from the type, aggregation and data rounding
        // Created  : 17-Oct-2012        
        //--------------------------------------------
        public string GetComputedType ()
        {
            // The result varies with aggregation and rounding, so it can differ from Type.
            return TypeUtil.ComputeType(Type, Aggregation, DataRounding);            
        }

        //--------------------------------------------
        // Name     : Invert
        // Purpose  : indicates whether the value should be inverted for uses such as profit loss statements
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public override bool Invert
        {
            get { return _invert; }
            set { _invert = value; }
        }

        //--------------------------------------------
        // Name     : IsSystemTypeNumeric
        // Purpose  : check whether the type is a numeric type (System type)
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public bool IsSystemTypeNumeric()
        {
            return TypeUtil.IsNumeric(Type);
        }


        //--------------------------------------------
        // Name     : IsMethodCall
        // Purpose  : This will get or set whether this field is a call to a datasource method
        // Created  : 25-Feb-2014
        //--------------------------------------------
        public bool IsMethodCall { get; set; }

        //--------------------------------------------
        // Name     : Selected
        // Purpose  : whether this field has been selected
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public bool Selected { get; set; }

        //--------------------------------------------
        // Name     : DataSource
        // Purpose  : the parent datasource
        // Created  : 13-Sep-2013        
        //--------------------------------------------
        public DataSource DataSource
        {
            get { return _dataSource; }
        }

        //--------------------------------------------
        // Name     : NumberSequenceCondition
        // Purpose  : the condition that defines when number sequence should be called
        // Created  : 13-Sep-2013        
        //--------------------------------------------        
        public NumberSequenceCondition NumSeqCondition
        {
            get { return _numSeqCondition; }
            set { _numSeqCondition = value; }
        }

        //--------------------------------------------
        // Name     :  ToString
        // Purpose  : override toString -> overriden key
        // Created  : 17-Apr-2013        
        //--------------------------------------------        
        public override string ToString()
        {
            // Returns the key, not the value as in the base class, so output fields can be used as
            // key strings.
            return Key;
        }

        [DataMember]
        public DataRoundingType DataRounding { get; set; }
    }
}
