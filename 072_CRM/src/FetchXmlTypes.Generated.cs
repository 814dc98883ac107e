[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
public enum AggregateType
{
     count,
     countcolumn,
     sum,
     avg,
     min,
     max,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
public enum DateGroupingType
{
     day,
     week,
     month,
     quarter,
     year,
     [System.Xml.Serialization.XmlEnum("fiscal-period")]
     fiscalperiod,
     [System.Xml.Serialization.XmlEnum("fiscal-year")]
     fiscalyear,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
public enum FetchBoolType
{
     @true,
     @false,
     [System.Xml.Serialization.XmlEnum("1")]
     Item1,
     [System.Xml.Serialization.XmlEnum("0")]
     Item0,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
public enum FetchTypeMapping
{
     @internal,
     logical,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
public enum FetchTypeOutputformat
{
     [System.Xml.Serialization.XmlEnum("xml-ado")]
     xmlado,
     [System.Xml.Serialization.XmlEnum("xml-auto")]
     xmlauto,
     [System.Xml.Serialization.XmlEnum("xml-elements")]
     xmlelements,
     [System.Xml.Serialization.XmlEnum("xml-raw")]
     xmlraw,
     [System.Xml.Serialization.XmlEnum("xml-platform")]
     xmlplatform,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
[System.Xml.Serialization.XmlType(IncludeInSchema = false)]
public enum ItemsChoiceType
{
     ascend,
     column,
     descend,
     filter,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
public enum TrueFalse01Type
{
     [System.Xml.Serialization.XmlEnum("0")]
     Item0,
     [System.Xml.Serialization.XmlEnum("1")]
     Item1,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
public enum build
{
     [System.Xml.Serialization.XmlEnum("1.504021")]
     Item1504021,
     [System.Xml.Serialization.XmlEnum("1.003017")]
     Item1003017,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
public enum filterType
{
     @and,
     @or,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot("fetch", IsNullable = false)]
public partial class FetchType
{
     [System.Xml.Serialization.XmlElement("entity", typeof(FetchEntityType))]
     public object[] Items { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public string page { get; set; }

     [System.Xml.Serialization.XmlAttribute("paging-cookie")]
     public string pagingcookie { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public FetchTypeMapping mapping { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public bool distinct { get; set; }

     [System.Xml.Serialization.XmlIgnore]
     public bool distinctSpecified { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public bool aggregate { get; set; }

     [System.Xml.Serialization.XmlIgnore]
     public bool aggregateSpecified { get; set; }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
public partial class FetchEntityType
{
     [System.Xml.Serialization.XmlElement("attribute", typeof(FetchAttributeType))]
     [System.Xml.Serialization.XmlElement("filter", typeof(filter))]
     [System.Xml.Serialization.XmlElement("link-entity", typeof(FetchLinkEntityType))]
     public object[] Items { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public string name { get; set; }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
public partial class FetchAttributeType
{
     [System.Xml.Serialization.XmlAttribute]
     public string name { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public AggregateType aggregate { get; set; }

     [System.Xml.Serialization.XmlIgnore]
     public bool aggregateSpecified { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public FetchBoolType groupby { get; set; }

     [System.Xml.Serialization.XmlIgnore]
     public bool groupbySpecified { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public string alias { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public DateGroupingType dategrouping { get; set; }

     [System.Xml.Serialization.XmlIgnore]
     public bool dategroupingSpecified { get; set; }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
public partial class FetchLinkEntityType
{
     [System.Xml.Serialization.XmlElement("attribute", typeof(FetchAttributeType))]
     [System.Xml.Serialization.XmlElement("filter", typeof(filter))]
     [System.Xml.Serialization.XmlElement("link-entity", typeof(FetchLinkEntityType))]
     public object[] Items { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public string name { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public string to { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public string from { get; set; }

     [System.Xml.Serialization.XmlAttribute("link-type")]
     public string linktype { get; set; }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
public partial class filter
{
     [System.Xml.Serialization.XmlElement("condition", typeof(condition))]
     [System.Xml.Serialization.XmlElement("filter", typeof(filter))]
     public object[] Items { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public filterType type { get; set; }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
public partial class condition
{
     [System.Xml.Serialization.XmlElement("value")]
     public conditionValue[] Items { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public string attribute { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public @operator @operator { get; set; }

     [System.Xml.Serialization.XmlAttribute]
     public string value { get; set; }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
public partial class conditionValue
{
     [System.Xml.Serialization.XmlText]
     public string Value { get; set; }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
public enum @operator
{
     eq,
     neq,
     gt,
     ge,
     lt,
     le,
     like,
     [System.Xml.Serialization.XmlEnum("begins-with")]
     beginswith,
     [System.Xml.Serialization.XmlEnum("ends-with")]
     endswith,
     @null,
     between,
}
