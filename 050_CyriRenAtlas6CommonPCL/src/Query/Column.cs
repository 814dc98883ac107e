/*
 * Defines the serializable output columns a query can carry: an abstract base with name, label,
 * custom label, key, sort order and list position, and six concrete kinds that each report the
 * type name of their values. Serialization keeps object references and declares the derived kinds
 * as known types, so columns that point at other columns through ValueColumn survive a round trip.
 * IsNumeric goes through GetComputedType, which defaults to GetAtlasSupportedType. FieldColumn
 * instead defers both to its wrapped FieldOutputField, and mirrors its sort order and legacy
 * rounding onto that field. Static factory methods create each kind with its default settings.
 */
using System.Runtime.Serialization;
namespace CyriRen.Atlas6.Common.PCL.Query
{
    /// <summary>
    /// Represents a data column which can be added as an output field in a Query.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/Atlas6", IsReference = true)]
    [KnownType(typeof(ServerQuery))]
    [KnownType(typeof(FormatColumn))]
    [KnownType(typeof(ManagedColumn))]
    [KnownType(typeof(FieldColumn))]
    [KnownType(typeof(RankColumn))]
    [KnownType(typeof(RunningBalanceColumn))]
    [KnownType(typeof(PercentageColumn))]
    public abstract class Column
    {
        /// <summary>
        /// Unlike _name and _label, this field has no initializer, so it stays null until set; the
        /// CustomLabel getter turns null into an empty string on first read.
        /// </summary>
        private string _customlabel;

        private string _name = string.Empty;

        private string _label = string.Empty;

        /// <summary>
        /// Serialized directly, so a column keeps its key across a round trip, while a new column
        /// gets a fresh GUID string. The Key property itself is not a data member.
        /// </summary>
        [DataMember]
        private string _key = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Serialized as a field rather than through the SortOrder property, so deserialization
        /// restores the value without running any override of the setter.
        /// </summary>
        [DataMember]
        protected SortOrder _sortOrder = SortOrder.None;

        protected Column(ColumnType columnType, string label)
        {
            this.Label = label;
            this.ColumnType = columnType;
        }

        /// <summary>
        /// Names of the columns must be unique.
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                // DataContractSerializer does not run constructors or field initializers, so a
                // payload without Name leaves _name null; the getter replaces null with an empty
                // string and stores it. Label and CustomLabel behave the same way.
                return _name ?? (_name = string.Empty);
            }
            set
            {
                _name = value;
            }
        }

        [DataMember]
        public string Label
        {
            get
            {
                return _label ?? (_label = string.Empty);
            }
            set
            {
                _label = value;
            }
        }

        [DataMember]
        public string CustomLabel
        {
            get
            {
                return _customlabel ?? (_customlabel = string.Empty);
            }
            set
            {
                _customlabel = value;
            }
        }

        [DataMember]
        public ColumnType ColumnType { get; protected set; }

        public string Key
        {
            get
            {
                // Lazily assigns a new GUID when the key is null or empty, for example after
                // reading data that lacked it, so the key is stable once read. Setting it to empty
                // only defers a new GUID to the next read.
                if (string.IsNullOrEmpty(_key))
                {
                   _key = System.Guid.NewGuid().ToString();
                }
                return _key;
            }

            set
            {
                _key = value;
            }
        }

        public override string ToString()
        {
            return Label;
        }

        /// <summary>
        /// Position inside a ColumnCollection; the collection rewrites it on insert, removal and
        /// replacement.
        /// </summary>
        [DataMember]
        public int ColumnIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Virtual so a subclass can mirror the order elsewhere; FieldColumn copies it onto its
        /// field.
        /// </summary>
        public virtual SortOrder SortOrder
        {
            get
            {
                return _sortOrder;
            }
            set 
            {
                _sortOrder = value;
            }
        }

        /// <summary>
        /// Decided from GetComputedType, so a FieldColumn answers from its field and a FormatColumn
        /// from its DataType or formula.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                return TypeUtil.IsNumeric(GetComputedType());
            }
        }

        public virtual string GetAtlasSupportedType()
        {
            return "String"; // these types are the same for both .net and Atlas type systems.
        }

        /// <summary>
        /// Defaults to the supported type; among the columns here, only FieldColumn overrides it.
        /// </summary>
        public virtual string GetComputedType()
        {
            return GetAtlasSupportedType();
        }

        public static FormatColumn CreateFormatColumn(string formula = "")
        {
            return new FormatColumn
            {
                Formula = formula,
            };
        }

        /// <summary>
        /// Reads field.Name, field.Label and field.SortOrder, so field must not be null. Assigning
        /// SortOrder goes through FieldColumn's override, which writes the same value back to the
        /// field.
        /// </summary>
        public static FieldColumn CreateFieldColumn(IServerQuery serverQuery, FieldOutputField field, int order = 0)
        {
            return new FieldColumn(field)
            {
                ServerQuery = serverQuery,
                SortOrder = field.SortOrder,
            };
        }

        public static RankColumn CreateRankColumn()
        {
            return new RankColumn
            {
            };
        }

        public static ManagedColumn CreateManagedColumn(string formula)
        {
            return new ManagedColumn
            {
                Formula = formula,
            };
        }

        /// <summary>
        /// The label is set here as well as the name, because the constructor leaves the label
        /// empty.
        /// </summary>
        public static RunningBalanceColumn CreateRunningBalanceColumn()
        {
            return new RunningBalanceColumn
            {
                Label = "Balance",
            };
        }
        
        public static PercentageColumn CreatePercentageColumn()
        {
            return new PercentageColumn();
        }
        
    }

    [DataContract(Namespace = "http://schemas.example/Atlas6", IsReference = true)]
    public class PercentageColumn : Column
    {
        public const string DefaultName = "Percentage";
        /// <summary>
        /// Starts with an empty label and the default name; ValueColumn stays null until assigned.
        /// </summary>
        public PercentageColumn()
            : base(ColumnType.Percentage, "")
        {
            Name = DefaultName;
        }

        [DataMember]
        public Column ValueColumn { get; set; }

        public override string GetAtlasSupportedType()
        {
            return "Real";
        }
    }

    [DataContract(Namespace = "http://schemas.example/Atlas6", IsReference = true)]
    public class FieldColumn : Column
    {
        /// <summary>
        /// Use Field.DataRounding instead.
        /// </summary>
        private DataRoundingType? _dataRounding;

        /// <summary>
        /// Serialized copy of the field's key, refreshed only when FieldKey is read.
        /// </summary>
        [DataMember]
        private string _fieldKey = string.Empty;

        /// <summary>
        /// Name and Label are copied from the field once, at construction, and the setters do not
        /// keep them in sync later; a null field throws here.
        /// </summary>
        public FieldColumn(FieldOutputField field)
            : base(ColumnType.AXField, string.Empty)
        {
            this.Field = field;
            this.Name = field.Name;
            this.Label = field.Label;
            this.ColumnType = ColumnType.AXField;
        }

        [DataMember]
        public FieldOutputField Field { get; set; }

        public string FieldKey
        {
            get
            {
                // Each read copies the current Field.Key into the backing field before returning
                // it, so a null Field throws here.
                this._fieldKey = Field.Key;
                return this._fieldKey;
            }
        }

        /// <summary>
        /// Targets the Field's SortOrder property.
        /// </summary>
        public override SortOrder SortOrder
        {
            get
            {
                return _sortOrder;
            }
            // Also pushes the value onto Field, which must be non-null.
            set 
            {
                _sortOrder = value;
                Field.SortOrder = _sortOrder;
            }
        }

        public override string GetAtlasSupportedType()
        {
            // Reports the field's declared Type string, while GetComputedType below asks the field
            // object itself.
            return Field.Type;
        }

        /// <summary>
        /// Use FieldOutputField.DataRounding property instead.
        /// </summary>
        [DataMember]
        [System.Obsolete("Use FieldOutputField.DataRounding property instead.")]
        public DataRoundingType? DataRounding
        {
            get
            {
                return this._dataRounding;
            }
            // Forwards non-null values to Field when one exists; assigning null leaves the field's
            // rounding unchanged.
            set
            {
                this._dataRounding = value;
                if (value.HasValue && Field != null)
                {
                    Field.DataRounding = value.Value;
                }
            }
        }

        [DataMember]
        public IServerQuery ServerQuery { get; set; }

        /// <summary>
        /// Members without an explicit order are read alphabetically, so DataRounding may be set
        /// before Field and its setter then cannot reach the field. This hook applies any stored
        /// value once the object is complete. It then clears the value, so the field's own
        /// DataRounding is the one in force.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            if (_dataRounding.HasValue)
            {
                if (Field != null)
                {
                    Field.DataRounding = _dataRounding.Value;
                }
                _dataRounding = null;
            }
        }

        public override string GetComputedType()
        {
            return this.Field.GetComputedType();
        }
    }

    [DataContract(Namespace = "http://schemas.example/Atlas6", IsReference = true)]
    public class RankColumn : Column
    {
        public const string DefaultName = "Row";
        public RankColumn()
            : base(ColumnType.Rank, string.Empty)
        {
            this.Name = DefaultName;
        }

        public override string GetAtlasSupportedType()
        {
            return "Integer";
        }
    }

    [DataContract(Namespace = "http://schemas.example/Atlas6", IsReference = true)]
    public class FormatColumn : Column
    {
        private string _formula;

        public const string DefaultName = "Calculation";

        public FormatColumn() : base(ColumnType.CalculatedField, "")
        {
            Name = DefaultName;
        }

        /// <summary>
        /// DataType wins when set. Otherwise, a formula that both starts and ends with a single
        /// quote is text, and any other non-empty formula is Real. For example, 'abc' gives String,
        /// A+B gives Real, and an empty formula gives String. A lone ' also counts as quoted.
        /// </summary>
        public override string GetAtlasSupportedType()
        {
            if (!string.IsNullOrEmpty(DataType))
                return DataType;

            string rc = "String";
            if (!string.IsNullOrEmpty(Formula))
            {
                // this is a string if it begins and ends with ' characters
                if (!Formula.StartsWith("'") || !Formula.EndsWith("'"))
                {
                    rc = "Real";
                }
            }
            return rc;
        }

        [DataMember]
        public string Formula
        {
            get
            {
                return _formula ?? (_formula = string.Empty);
            }
            set
            {
                _formula = value;
            }
        }

        [DataMember]
        public string DataType
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://schemas.example/Atlas6", IsReference = true)]
    public class ManagedColumn : Column
    {
        private string _formula;

        public const string DefaultName = "Managed";

        public ManagedColumn() : base(ColumnType.ManagedColumn, "")
        {
            Name = DefaultName;
        }

        public override string GetAtlasSupportedType()
        {
            return "String";
        }

        [DataMember]
        public string Formula
        {
            get
            {
                return _formula ?? (_formula = string.Empty);
            }
            set
            {
                _formula = value;
            }
        }
    }

    [DataContract(Namespace = "http://schemas.example/Atlas6", IsReference = true)]
    public class RunningBalanceColumn : Column
    {
        public const string DefaultName = "Balance";
        public RunningBalanceColumn()
            : base(ColumnType.RunningBalance, "")
        {
            this.Name = DefaultName;
        }

        public override string GetAtlasSupportedType()
        {
            return "Real"; // any numeric type is okay
        }

        [DataMember]
        public Column ValueColumn { get; set; }
    }
}
