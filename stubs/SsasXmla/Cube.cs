// Stand-in for a SQL Server Analysis Services database: the cube model read from the data file
// (dimensions with one attribute hierarchy each, measures, fact rows) and the aggregation of facts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SsasXmla
{
    internal sealed class MeasureDef
    {
        public string Name;
        public string Column;
        public ushort DataType;
        public string Group;
        public string UniqueName { get { return "[Measures].[" + Name + "]"; } }
    }

    /// <summary>A dimension with one attribute hierarchy [Dim].[Dim] of levels (All) and [Dim].[Dim].[Dim].</summary>
    internal sealed class DimensionDef
    {
        public string Name;
        public string UniqueName { get { return "[" + Name + "]"; } }
        public string HierarchyUniqueName { get { return UniqueName + ".[" + Name + "]"; } }
        public string AllLevelUniqueName { get { return HierarchyUniqueName + ".[(All)]"; } }
        public string LevelUniqueName { get { return HierarchyUniqueName + ".[" + Name + "]"; } }
        public string AllMemberUniqueName { get { return HierarchyUniqueName + ".[All]"; } }
        public List<string> Members = new List<string>();
        public string MemberUniqueName(string member) { return HierarchyUniqueName + ".&[" + member + "]"; }
    }

    internal sealed class CubeDef
    {
        public string Name;
        public List<DimensionDef> Dimensions = new List<DimensionDef>();
        public List<MeasureDef> Measures = new List<MeasureDef>();
        public Dictionary<string, List<string>> GroupDimensions = new Dictionary<string, List<string>>();
        public List<Dictionary<string, string>> Facts = new List<Dictionary<string, string>>();
        public DateTime LastUpdate;

        public DimensionDef Dimension(string name)
        {
            return Dimensions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public MeasureDef Measure(string name)
        {
            return Measures.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Sum of the measure over the facts that match every coordinate (dimension name to
        /// member name; a dimension not named is all of it) and pass the filter. Null when no fact matches.</summary>
        public double? Aggregate(MeasureDef measure, IDictionary<string, string> coordinates, Func<Dictionary<string, string>, bool> filter)
        {
            // Every measure is summed here, whatever its kind; Analysis Services aggregates each
            // measure with its own function, such as Count, Min, Max or DistinctCount.
            double sum = 0;
            bool any = false;
            foreach (var fact in Facts)
            {
                if (filter != null && !filter(fact)) continue;
                bool match = true;
                foreach (var c in coordinates)
                {
                    string value;
                    if (!fact.TryGetValue(c.Key, out value) || !string.Equals(value, c.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        match = false;
                        break;
                    }
                }
                if (!match) continue;
                string text;
                if (fact.TryGetValue(measure.Column, out text))
                {
                    sum += double.Parse(text, CultureInfo.InvariantCulture);
                    any = true;
                }
            }
            return any ? sum : (double?)null;
        }
    }

    internal sealed class Catalog
    {
        public string Name;
        public List<CubeDef> Cubes = new List<CubeDef>();

        public CubeDef Cube(string name)
        {
            return Cubes.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static Catalog Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var catalog = new Catalog { Name = (string)root.Attribute("name") };
            foreach (var c in root.Elements("Cube"))
            {
                var cube = new CubeDef { Name = (string)c.Attribute("name"), LastUpdate = System.IO.File.GetLastWriteTimeUtc(path) };
                foreach (var d in c.Elements("Dimension"))
                    cube.Dimensions.Add(new DimensionDef { Name = (string)d.Attribute("name") });
                foreach (var g in c.Elements("MeasureGroup"))
                {
                    string group = (string)g.Attribute("name");
                    cube.GroupDimensions[group] = ((string)g.Attribute("dimensions") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
                    foreach (var m in g.Elements("Measure"))
                        cube.Measures.Add(new MeasureDef
                        {
                            Name = (string)m.Attribute("name"),
                            Column = (string)m.Attribute("column") ?? (string)m.Attribute("name"),
                            DataType = ushort.Parse((string)m.Attribute("dataType") ?? "5", CultureInfo.InvariantCulture),
                            Group = group
                        });
                }
                foreach (var r in c.Element("Facts").Elements("Row"))
                {
                    var fact = r.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value, StringComparer.OrdinalIgnoreCase);
                    cube.Facts.Add(fact);
                    foreach (var dim in cube.Dimensions)
                    {
                        string member;
                        if (fact.TryGetValue(dim.Name, out member) && !dim.Members.Contains(member))
                            dim.Members.Add(member);
                    }
                }
                foreach (var dim in cube.Dimensions)
                    dim.Members.Sort(StringComparer.OrdinalIgnoreCase);
                catalog.Cubes.Add(cube);
            }
            return catalog;
        }
    }
}
