// Stand-in for the result writer of SQL Server Analysis Services: an MDX result as an XMLA
// multidimensional data set (cell set) or, for Format Tabular, as the flattened rowset.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace SsasXmla
{
    internal sealed class CellSetResult
    {
        private const string MdNs = "urn:schemas-microsoft-com:xml-analysis:mddataset";
        public CubeDef Cube;
        public Evaluator Evaluator;
        public TupleRef Slicer;
        public bool Tabular;
        public readonly List<List<TupleRef>> Axes = new List<List<TupleRef>>();

        private object Cell(params TupleRef[] positions)
        {
            var t = Slicer;
            foreach (var p in positions) t = Evaluator.Merge(t, p);
            return Evaluator.CellValue(t);
        }

        private static List<string> Hierarchies(List<TupleRef> axis)
        {
            return axis.Count == 0 ? new List<string>() : axis[0].Members.Select(m => m.Hierarchy).ToList();
        }

        public void Write(XmlWriter w)
        {
            if (Tabular) WriteTabular(w);
            else WriteCellSet(w);
        }

        /// <summary>Row-axis levels as "[D].[H].[L].[MEMBER_CAPTION]" columns, then one column per column-axis position.</summary>
        private void WriteTabular(XmlWriter w)
        {
            var columns = Axes.Count > 0 ? Axes[0] : new List<TupleRef> { new TupleRef() };
            var rows = Axes.Count > 1 ? Axes[1] : new List<TupleRef> { new TupleRef() };
            var rowLevels = rows.Count > 0 ? rows[0].Members.Select(m => m.LevelName).ToList() : new List<string>();
            var spec = string.Join(" ", rowLevels.Select(l => Encode(l + ".[MEMBER_CAPTION]") + ":string")
                .Concat(columns.Select(c => Encode(string.Join(".", c.Members.Select(m => m.UniqueName))) + ":double")));
            var rowset = new Rowset(spec);
            foreach (var row in rows)
            {
                var values = new List<object>();
                values.AddRange(row.Members.Select(m => (object)m.Caption));
                values.AddRange(columns.Select(c => Cell(row, c)));
                rowset.Rows.Add(values.ToArray());
            }
            rowset.Write(w);
        }

        // Column names go through the "NAME:type" spec of Rowset, so ':' and spaces are escaped there.
        private static string Encode(string name) { return name.Replace(" ", "\u0001").Replace(":", "\u0002"); }

        private void WriteCellSet(XmlWriter w)
        {
            w.WriteStartElement("root", MdNs);
            w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            w.WriteAttributeString("xmlns", "xs", null, "http://www.w3.org/2001/XMLSchema");
            w.WriteStartElement("OlapInfo", MdNs);
            w.WriteStartElement("CubeInfo", MdNs);
            w.WriteStartElement("Cube", MdNs);
            // Cube carries only CubeName here; Analysis Services also writes the cube's
            // LastDataUpdate and LastSchemaUpdate times in this element.
            w.WriteElementString("CubeName", MdNs, Cube.Name);
            w.WriteEndElement();
            w.WriteEndElement();

            var used = new HashSet<string>(Axes.SelectMany(Hierarchies));
            var slicer = new TupleRef();
            if (!used.Contains("[Measures]"))
                slicer.Members.Add(Slicer.Get("[Measures]") ?? new MemberRef { Hierarchy = "[Measures]", Measure = Cube.Measures.First() });
            foreach (var d in Cube.Dimensions)
                if (!used.Contains(d.HierarchyUniqueName))
                    slicer.Members.Add(Slicer.Get(d.HierarchyUniqueName) ?? new MemberRef { Hierarchy = d.HierarchyUniqueName, Dimension = d });

            w.WriteStartElement("AxesInfo", MdNs);
            for (int a = 0; a <= Axes.Count; a++)
            {
                var hierarchies = a < Axes.Count ? Hierarchies(Axes[a]) : slicer.Members.Select(m => m.Hierarchy).ToList();
                w.WriteStartElement("AxisInfo", MdNs);
                w.WriteAttributeString("name", a < Axes.Count ? "Axis" + a : "SlicerAxis");
                foreach (var h in hierarchies)
                {
                    w.WriteStartElement("HierarchyInfo", MdNs);
                    w.WriteAttributeString("name", h);
                    Info(w, "UName", h + ".[MEMBER_UNIQUE_NAME]", "xs:string");
                    Info(w, "Caption", h + ".[MEMBER_CAPTION]", "xs:string");
                    Info(w, "LName", h + ".[LEVEL_UNIQUE_NAME]", "xs:string");
                    Info(w, "LNum", h + ".[LEVEL_NUMBER]", "xs:int");
                    Info(w, "DisplayInfo", h + ".[DISPLAY_INFO]", "xs:unsignedInt");
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteStartElement("CellInfo", MdNs);
            Info(w, "Value", "VALUE", null);
            Info(w, "FmtValue", "FORMATTED_VALUE", "xs:string");
            Info(w, "CellOrdinal", "CELL_ORDINAL", "xs:unsignedInt");
            w.WriteEndElement();
            w.WriteEndElement(); // OlapInfo

            w.WriteStartElement("Axes", MdNs);
            for (int a = 0; a <= Axes.Count; a++)
            {
                var tuples = a < Axes.Count ? Axes[a] : new List<TupleRef> { slicer };
                w.WriteStartElement("Axis", MdNs);
                w.WriteAttributeString("name", a < Axes.Count ? "Axis" + a : "SlicerAxis");
                w.WriteStartElement("Tuples", MdNs);
                foreach (var t in tuples)
                {
                    w.WriteStartElement("Tuple", MdNs);
                    foreach (var m in t.Members)
                    {
                        w.WriteStartElement("Member", MdNs);
                        w.WriteAttributeString("Hierarchy", m.Hierarchy);
                        w.WriteElementString("UName", MdNs, m.UniqueName);
                        w.WriteElementString("Caption", MdNs, m.Caption);
                        w.WriteElementString("LName", MdNs, m.LevelName);
                        w.WriteElementString("LNum", MdNs, m.LevelNumber.ToString(CultureInfo.InvariantCulture));
                        int children = m.IsAll ? m.Dimension.Members.Count : 0;
                        w.WriteElementString("DisplayInfo", MdNs, children.ToString(CultureInfo.InvariantCulture));
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
            w.WriteEndElement(); // Axes

            w.WriteStartElement("CellData", MdNs);
            var positions = new List<List<TupleRef>> { new List<TupleRef>() };
            // Cell ordinals run over axis 0 fastest.
            for (int a = Axes.Count - 1; a >= 0; a--)
            {
                var axis = Axes[a];
                positions = positions.SelectMany(p => axis.Select(t => new List<TupleRef>(p) { t })).ToList();
            }
            int ordinal = 0;
            foreach (var p in positions)
            {
                var value = Cell(p.ToArray());
                if (value != null)
                {
                    w.WriteStartElement("Cell", MdNs);
                    w.WriteAttributeString("CellOrdinal", ordinal.ToString(CultureInfo.InvariantCulture));
                    w.WriteStartElement("Value", MdNs);
                    // Every cell value is typed xsd:double here, whatever the measure's DataType
                    // says, where Analysis Services types each value after the measure's data
                    // type.
                    w.WriteAttributeString("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance", "xsd:double");
                    w.WriteString(((double)value).ToString("R", CultureInfo.InvariantCulture));
                    w.WriteEndElement();
                    // FmtValue is the bare invariant-culture number here, where Analysis Services
                    // applies the measure's format string.
                    w.WriteElementString("FmtValue", MdNs, ((double)value).ToString(CultureInfo.InvariantCulture));
                    w.WriteEndElement();
                }
                ordinal++;
            }
            w.WriteEndElement();
            w.WriteEndElement(); // root
        }

        private static void Info(XmlWriter w, string element, string name, string type)
        {
            w.WriteStartElement(element, MdNs);
            w.WriteAttributeString("name", name);
            if (type != null) w.WriteAttributeString("type", type);
            w.WriteEndElement();
        }
    }
}
