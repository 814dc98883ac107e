// Stand-in for the schema rowsets of a SQL Server Analysis Services server (XMLA Discover): each
// rowset is computed from the cube model and filtered by the request's restrictions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace SsasXmla
{
    internal sealed class Rowset
    {
        public readonly List<KeyValuePair<string, string>> Columns = new List<KeyValuePair<string, string>>();
        public readonly List<object[]> Rows = new List<object[]>();

        public Rowset(string columns)
        {
            // "NAME:type NAME:type ..." with xsd types (string when no type is given).
            foreach (var c in columns.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = c.Split(':');
                Columns.Add(new KeyValuePair<string, string>(parts[0].Replace('\u0001', ' ').Replace('\u0002', ':'), parts.Length > 1 ? parts[1] : "string"));
            }
        }

        public void Add(params object[] values) { Rows.Add(values); }

        /// <summary>Keeps the rows whose column equals each restriction naming a column of this rowset.</summary>
        public void Restrict(IDictionary<string, List<string>> restrictions)
        {
            foreach (var r in restrictions)
            {
                int index = Columns.FindIndex(c => string.Equals(c.Key, r.Key, StringComparison.OrdinalIgnoreCase));
                if (index < 0 || r.Value.Count == 0) continue;
                if (r.Key.Equals("CUBE_SOURCE", StringComparison.OrdinalIgnoreCase))
                {
                    // A bit mask: 1 cubes, 2 dimensions.
                    int mask = int.Parse(r.Value[0], CultureInfo.InvariantCulture);
                    Rows.RemoveAll(row => (Convert.ToInt32(row[index], CultureInfo.InvariantCulture) & mask) == 0);
                    continue;
                }
                Rows.RemoveAll(row => !r.Value.Any(v => string.Equals(Format(row.Length > index ? row[index] : null), v, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public static string Format(object value)
        {
            if (value == null) return null;
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            if (value is IFormattable) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        public void Write(XmlWriter w)
        {
            const string rowsetNs = "urn:schemas-microsoft-com:xml-analysis:rowset";
            const string xsd = "http://www.w3.org/2001/XMLSchema";
            w.WriteStartElement("root", rowsetNs);
            w.WriteAttributeString("xmlns", "xsd", null, xsd);
            w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            w.WriteStartElement("xsd", "schema", xsd);
            w.WriteAttributeString("targetNamespace", rowsetNs);
            w.WriteAttributeString("xmlns", "sql", null, "urn:schemas-microsoft-com:xml-sql");
            w.WriteAttributeString("elementFormDefault", "qualified");
            w.WriteStartElement("element", xsd);
            w.WriteAttributeString("name", "root");
            w.WriteStartElement("complexType", xsd);
            w.WriteStartElement("sequence", xsd);
            w.WriteAttributeString("minOccurs", "0");
            w.WriteAttributeString("maxOccurs", "unbounded");
            w.WriteStartElement("element", xsd);
            w.WriteAttributeString("name", "row");
            w.WriteAttributeString("type", "row");
            w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement();
            w.WriteStartElement("simpleType", xsd);
            w.WriteAttributeString("name", "uuid");
            w.WriteStartElement("restriction", xsd);
            w.WriteAttributeString("base", "xsd:string");
            w.WriteStartElement("pattern", xsd);
            w.WriteAttributeString("value", "[0-9a-zA-Z]{8}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{4}-[0-9a-zA-Z]{12}");
            w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement();
            w.WriteStartElement("complexType", xsd);
            w.WriteAttributeString("name", "row");
            w.WriteStartElement("sequence", xsd);
            foreach (var c in Columns)
            {
                w.WriteStartElement("element", xsd);
                w.WriteAttributeString("sql", "field", "urn:schemas-microsoft-com:xml-sql", c.Key);
                w.WriteAttributeString("name", XmlConvert.EncodeLocalName(c.Key));
                w.WriteAttributeString("type", c.Value == "uuid" ? "uuid" : "xsd:" + c.Value);
                w.WriteAttributeString("minOccurs", "0");
                w.WriteEndElement();
            }
            w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement();
            foreach (var row in Rows)
            {
                w.WriteStartElement("row", rowsetNs);
                for (int i = 0; i < Columns.Count && i < row.Length; i++)
                {
                    if (row[i] == null) continue;
                    w.WriteElementString(XmlConvert.EncodeLocalName(Columns[i].Key), rowsetNs, Format(row[i]));
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
    }

    internal static class Rowsets
    {
        public static Rowset Build(Catalog catalog, string requestType, IDictionary<string, List<string>> restrictions)
        {
            Rowset rs;
            string cat = catalog.Name;
            switch (requestType.ToUpperInvariant())
            {
                case "DISCOVER_PROPERTIES":
                    rs = new Rowset("PropertyName PropertyDescription PropertyType PropertyAccessType IsRequired:boolean Value");
                    // The stub lists a fixed set of sixteen properties, each typed string and
                    // ReadWrite, with a value only for Catalog and a fixed ProviderVersion. SSAS
                    // reports many more properties, each with its own type, access and current
                    // value.
                    foreach (var p in new[] { "Catalog", "Format", "Content", "AxisFormat", "BeginRange", "EndRange", "LocaleIdentifier", "DbpropMsmdSubqueries", "ShowHiddenCubes", "EffectiveUserName", "Timeout", "SspropInitAppName", "ClientProcessID", "DataSourceInfo", "ProviderVersion", "DbpropMsmdMDXCompatibility" })
                        rs.Add(p, p, "string", "ReadWrite", false, p == "Catalog" ? cat : p == "ProviderVersion" ? "15.0.0.0" : null);
                    break;
                case "DISCOVER_DATASOURCES":
                    rs = new Rowset("DataSourceName DataSourceDescription URL DataSourceInfo ProviderName ProviderType AuthenticationMode");
                    rs.Add("SsasXmla", "SSAS stand-in", null, null, "Microsoft Analysis Services", "MDP", "Unauthenticated");
                    break;
                case "MDSCHEMA_CUBES":
                    rs = new Rowset("CATALOG_NAME SCHEMA_NAME CUBE_NAME CUBE_TYPE CUBE_GUID:uuid CREATED_ON:dateTime LAST_SCHEMA_UPDATE:dateTime SCHEMA_UPDATED_BY LAST_DATA_UPDATE:dateTime DATA_UPDATED_BY DESCRIPTION IS_DRILLTHROUGH_ENABLED:boolean IS_LINKABLE:boolean IS_WRITE_ENABLED:boolean IS_SQL_ENABLED:boolean CUBE_CAPTION BASE_CUBE_NAME CUBE_SOURCE:unsignedShort PREFERRED_QUERY_PATTERNS:unsignedShort");
                    // Every cube row has CUBE_SOURCE 1 and no GUID, and no dimension cubes are
                    // listed. A CUBE_SOURCE restriction of 2 therefore leaves an empty rowset
                    // here, whereas SSAS also lists each dimension cube under that bit.
                    foreach (var c in catalog.Cubes)
                        rs.Add(cat, null, c.Name, "CUBE", null, c.LastUpdate, c.LastUpdate, null, c.LastUpdate, null, null, true, false, false, false, c.Name, null, (ushort)1, (ushort)0);
                    break;
                case "MDSCHEMA_DIMENSIONS":
                    rs = new Rowset("CATALOG_NAME SCHEMA_NAME CUBE_NAME DIMENSION_NAME DIMENSION_UNIQUE_NAME DIMENSION_GUID:uuid DIMENSION_CAPTION DIMENSION_ORDINAL:unsignedInt DIMENSION_TYPE:short DIMENSION_CARDINALITY:unsignedInt DEFAULT_HIERARCHY DESCRIPTION IS_VIRTUAL:boolean IS_READWRITE:boolean DIMENSION_UNIQUE_SETTINGS:int DIMENSION_MASTER_NAME DIMENSION_IS_VISIBLE:boolean");
                    foreach (var c in catalog.Cubes)
                    {
                        rs.Add(cat, null, c.Name, "Measures", "[Measures]", null, "Measures", 0u, (short)2, (uint)c.Measures.Count, "[Measures]", null, false, false, 0, null, true);
                        uint ordinal = 1;
                        foreach (var d in c.Dimensions)
                            rs.Add(cat, null, c.Name, d.Name, d.UniqueName, null, d.Name, ordinal++, (short)3, (uint)d.Members.Count + 1, d.HierarchyUniqueName, null, false, false, 1, d.Name, true);
                    }
                    break;
                case "MDSCHEMA_HIERARCHIES":
                    rs = new Rowset("CATALOG_NAME SCHEMA_NAME CUBE_NAME DIMENSION_UNIQUE_NAME HIERARCHY_NAME HIERARCHY_UNIQUE_NAME HIERARCHY_GUID:uuid HIERARCHY_CAPTION DIMENSION_TYPE:short HIERARCHY_CARDINALITY:unsignedInt DEFAULT_MEMBER ALL_MEMBER DESCRIPTION STRUCTURE:short IS_VIRTUAL:boolean IS_READWRITE:boolean DIMENSION_UNIQUE_SETTINGS:int DIMENSION_MASTER_UNIQUE_NAME DIMENSION_IS_VISIBLE:boolean HIERARCHY_ORDINAL:unsignedInt DIMENSION_IS_SHARED:boolean HIERARCHY_IS_VISIBLE:boolean HIERARCHY_ORIGIN:unsignedShort HIERARCHY_DISPLAY_FOLDER INSTANCE_SELECTION:unsignedShort GROUPING_BEHAVIOR:short STRUCTURE_TYPE");
                    foreach (var c in catalog.Cubes)
                    {
                        rs.Add(cat, null, c.Name, "[Measures]", "Measures", "[Measures]", null, "Measures", (short)2, (uint)c.Measures.Count, c.Measures.Count > 0 ? c.Measures[0].UniqueName : null, null, null, (short)0, false, false, 0, null, true, 0u, true, true, (ushort)1, null, (ushort)0, (short)1, "Natural");
                        // Each dimension gets exactly one hierarchy here, with the All member as
                        // both the default and the All member. An SSAS dimension can carry several
                        // attribute and user hierarchies.
                        foreach (var d in c.Dimensions)
                            rs.Add(cat, null, c.Name, d.UniqueName, d.Name, d.HierarchyUniqueName, null, d.Name, (short)3, (uint)d.Members.Count + 1, d.AllMemberUniqueName, d.AllMemberUniqueName, null, (short)0, false, false, 1, null, true, 0u, true, true, (ushort)2, null, (ushort)0, (short)1, "Natural");
                    }
                    break;
                case "MDSCHEMA_LEVELS":
                    rs = new Rowset("CATALOG_NAME SCHEMA_NAME CUBE_NAME DIMENSION_UNIQUE_NAME HIERARCHY_UNIQUE_NAME LEVEL_NAME LEVEL_UNIQUE_NAME LEVEL_GUID:uuid LEVEL_CAPTION LEVEL_NUMBER:unsignedInt LEVEL_CARDINALITY:unsignedInt LEVEL_TYPE:int DESCRIPTION CUSTOM_ROLLUP_SETTINGS:int LEVEL_UNIQUE_SETTINGS:int LEVEL_IS_VISIBLE:boolean LEVEL_ORDERING_PROPERTY LEVEL_DBTYPE:int LEVEL_MASTER_UNIQUE_NAME LEVEL_NAME_SQL_COLUMN_NAME LEVEL_KEY_SQL_COLUMN_NAME LEVEL_UNIQUE_NAME_SQL_COLUMN_NAME LEVEL_ATTRIBUTE_HIERARCHY_NAME LEVEL_KEY_CARDINALITY:unsignedShort LEVEL_ORIGIN:unsignedShort");
                    foreach (var c in catalog.Cubes)
                    {
                        rs.Add(cat, null, c.Name, "[Measures]", "[Measures]", "MeasuresLevel", "[Measures].[MeasuresLevel]", null, "MeasuresLevel", 0u, (uint)c.Measures.Count, 0, null, 0, 0, true, null, 130, null, null, null, null, null, (ushort)1, (ushort)0);
                        foreach (var d in c.Dimensions)
                        {
                            // Every dimension hierarchy has exactly two levels here, (All) and one
                            // level named after the dimension. SSAS hierarchies can have any
                            // number of levels.
                            rs.Add(cat, null, c.Name, d.UniqueName, d.HierarchyUniqueName, "(All)", d.AllLevelUniqueName, null, "(All)", 0u, 1u, 1, null, 0, 0, true, null, 130, null, null, null, null, null, (ushort)1, (ushort)2);
                            rs.Add(cat, null, c.Name, d.UniqueName, d.HierarchyUniqueName, d.Name, d.LevelUniqueName, null, d.Name, 1u, (uint)d.Members.Count, 0, null, 0, 0, true, d.Name, 130, null, null, null, null, d.Name, (ushort)1, (ushort)2);
                        }
                    }
                    break;
                case "MDSCHEMA_MEASURES":
                    rs = new Rowset("CATALOG_NAME SCHEMA_NAME CUBE_NAME MEASURE_NAME MEASURE_UNIQUE_NAME MEASURE_CAPTION MEASURE_GUID:uuid MEASURE_AGGREGATOR:int DATA_TYPE:unsignedShort NUMERIC_PRECISION:unsignedShort NUMERIC_SCALE:short MEASURE_UNITS DESCRIPTION EXPRESSION MEASURE_IS_VISIBLE:boolean LEVELS_LIST MEASURE_NAME_SQL_COLUMN_NAME MEASURE_UNQUALIFIED_CAPTION MEASUREGROUP_NAME MEASURE_DISPLAY_FOLDER DEFAULT_FORMAT_STRING");
                    foreach (var c in catalog.Cubes)
                        foreach (var m in c.Measures)
                            rs.Add(cat, null, c.Name, m.Name, m.UniqueName, m.Name, null, 1, m.DataType, (ushort)16, (short)-1, null, null, null, true, null, m.Name, m.Name, m.Group, null, null);
                    break;
                case "MDSCHEMA_MEASUREGROUPS":
                    rs = new Rowset("CATALOG_NAME SCHEMA_NAME CUBE_NAME MEASUREGROUP_NAME DESCRIPTION IS_WRITE_ENABLED:boolean MEASUREGROUP_CAPTION");
                    foreach (var c in catalog.Cubes)
                        foreach (var g in c.GroupDimensions.Keys)
                            rs.Add(cat, null, c.Name, g, null, false, g);
                    break;
                case "MDSCHEMA_MEASUREGROUP_DIMENSIONS":
                    rs = new Rowset("CATALOG_NAME SCHEMA_NAME CUBE_NAME MEASUREGROUP_NAME MEASUREGROUP_CARDINALITY DIMENSION_UNIQUE_NAME DIMENSION_CARDINALITY DIMENSION_IS_VISIBLE:boolean DIMENSION_IS_FACT_DIMENSION:boolean DIMENSION_GRANULARITY");
                    foreach (var c in catalog.Cubes)
                        foreach (var g in c.GroupDimensions)
                            foreach (var dn in g.Value)
                            {
                                var d = c.Dimension(dn);
                                if (d != null)
                                    rs.Add(cat, null, c.Name, g.Key, "MANY", d.UniqueName, "ONE", true, false, d.LevelUniqueName);
                            }
                    break;
                default:
                    // Only the nine request types above are answered. SSAS also serves others,
                    // such as DBSCHEMA_CATALOGS, DISCOVER_SCHEMA_ROWSETS and MDSCHEMA_MEMBERS,
                    // which end in this fault here.
                    throw new XmlaException("The '" + requestType + "' request type is not supported by the SSAS stand-in.");
            }
            rs.Restrict(restrictions);
            return rs;
        }
    }

    internal sealed class XmlaException : Exception
    {
        public XmlaException(string message) : base(message) { }
    }
}
