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
