/*
 * Declares the contract for a field. Its value is read as an object or as a double, and it is
 * identified by Id, Key, CustomKey and DataSourceKey. It carries aggregation, sort order,
 * inversion and format settings, and it is written as XML under a parent element.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    public interface IField
    {
        object GetValue();
        object Value { get; set; }
        double Double { get; }
        int Id { get; set; }
        string DataSourceKey { get; }
        string Key { get; }
        string ToString(string format);
        string ToString(object value, string format);
        Aggregation Aggregation { get; set; }
        SortOrder SortOrder { get; set; }
        bool Invert { get; set; }
        string Name { get; }
        Dictionary<string, string> Attributes { get; }
        void toXml(System.Xml.XmlDocument xmlDoc, System.Xml.XmlElement parent);
        string CustomKey { get; set; }
        string FormatString { get; }
    }
}
