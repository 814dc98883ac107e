// Stand-in for the Dynamics AX application object server behind the Business Connector:
// the data file (AOT metadata, labels, users, companies, rows) loaded into memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    internal enum TableKind { Table, View, Map }

    /// <summary>One node of the AOT tree: a name, its properties in order, and its children.</summary>
    internal sealed class AotNode
    {
        public string Name;
        public AotNode Parent;
        public readonly List<KeyValuePair<string, string>> Properties = new List<KeyValuePair<string, string>>();
        public readonly List<AotNode> Children = new List<AotNode>();

        public AotNode(string name) { Name = name; }

        public AotNode Add(AotNode child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        public AotNode Child(string name)
        {
            return Children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public AotNode Folder(string name)
        {
            return Child(name) ?? Add(new AotNode(name));
        }

        public string Get(string property)
        {
            foreach (var p in Properties)
                if (string.Equals(p.Key, property, StringComparison.OrdinalIgnoreCase)) return p.Value;
            return null;
        }

        public void Set(string property, string value)
        {
            for (int i = 0; i < Properties.Count; i++)
                if (string.Equals(Properties[i].Key, property, StringComparison.OrdinalIgnoreCase))
                {
                    Properties[i] = new KeyValuePair<string, string>(Properties[i].Key, value);
                    return;
                }
            Properties.Add(new KeyValuePair<string, string>(property, value));
        }

        public int Id
        {
            get
            {
                int id;
                return int.TryParse(Get("Id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? id : 0;
            }
        }
    }

    internal sealed class FieldDef
    {
        public TableDef Table;
        public string Name;
        public int Id;
        public string Type;          // String, VarString, Integer, Int64, Real, Date, DateTime, Time, Enum, Guid, Container
        public string Edt;           // extended data type name or ""
        public string EnumType;      // enum name for Enum fields
        public AotNode Node;         // null for the system fields RecId and DataAreaId
        public bool System => Node == null;
        public string Prop(string name) => Node?.Get(name);
    }

    internal sealed class TableDef
    {
        public string Name;
        public int Id;
        public TableKind Kind;
        public bool SystemTable;
        public bool PerCompany;
        public AotNode Node;
        public readonly List<FieldDef> Fields = new List<FieldDef>();
        public readonly List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();

        public FieldDef Field(string name)
        {
            return Fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public FieldDef Field(int id)
        {
            return Fields.FirstOrDefault(f => f.Id == id);
        }
    }

    internal sealed class UserDef
    {
        public string Id, Name, NetworkAlias, NetworkDomain, Password, Language, Company;
        public int Access = 4;
        public List<string> Companies;      // null: every company
        public readonly Dictionary<string, int> TableAccess = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The data behind one data file. All sessions on the same file share it, like a database.
    /// </summary>
    internal sealed class AxStore
    {
        public const int RecIdFieldId = 65534;
        public const int DataAreaIdFieldId = 61448;
        public const int DataAreaTableId = 65527;
        public const int UserInfoTableId = 65531;

        public readonly object Sync = new object();
        public string Path;
        public int Version = 2009;
        public string ObjectServer;
        public string DefaultLanguage = "en-us";
        public string DefaultCompany;
        public long NextRecId = 5637144576L;
        public readonly AotNode Root = new AotNode("");
        public readonly Dictionary<string, Dictionary<string, string>> Labels =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        public readonly List<UserDef> Users = new List<UserDef>();
        public readonly List<TableDef> Tables = new List<TableDef>();
        public readonly Dictionary<string, int> ConfigurationKeys = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<string, AxStore> _stores = new Dictionary<string, AxStore>(StringComparer.OrdinalIgnoreCase);

        public static AxStore Get(string path)
        {
            lock (_stores)
            {
                AxStore store;
                if (!_stores.TryGetValue(path, out store))
                {
                    store = Load(path);
                    _stores[path] = store;
                }
                return store;
            }
        }

        #region Lookups

        public TableDef Table(string name)
        {
            return Tables.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public TableDef Table(int id)
        {
            return Tables.FirstOrDefault(t => t.Id == id);
        }

        public IEnumerable<AotNode> EnumNodes()
        {
            return Folder(@"Data Dictionary\Base Enums").Children.Concat(Folder(@"System Documentation\Enums").Children);
        }

        public IEnumerable<AotNode> TypeNodes()
        {
            return Folder(@"Data Dictionary\Extended Data Types").Children.Concat(Folder(@"System Documentation\Types").Children);
        }

        public AotNode EnumNode(string name) => EnumNodes().FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
        public AotNode EnumNode(int id) => id == 0 ? null : EnumNodes().FirstOrDefault(n => n.Id == id);
        public AotNode TypeNode(string name) => string.IsNullOrEmpty(name) ? null : TypeNodes().FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
        public AotNode TypeNode(int id) => id == 0 ? null : TypeNodes().FirstOrDefault(n => n.Id == id);

        /// <summary>
        /// The rows of a table. A view without rows of its own over a single table (its fields'
        /// DataSource) shows that table's rows through its fields' DataField.
        /// </summary>
        public List<Dictionary<string, object>> RowsOf(TableDef table)
        {
            // AX views can join several data sources. Here, only a view whose fields all name one
            // DataSource table is filled from that table's rows, and every other view falls back
            // to its own Rows list.
            if (table.Kind != TableKind.View || table.Rows.Count > 0) return table.Rows;
            var viewFields = table.Fields.Where(f => !f.System).ToList();
            var sources = viewFields.Select(f => f.Prop("DataSource")).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var source = sources.Count == 1 ? Table(sources[0]) : null;
            if (source == null) return table.Rows;
            var result = new List<Dictionary<string, object>>();
            foreach (var sourceRow in source.Rows)
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["RecId"] = sourceRow["RecId"] };
                if (sourceRow.ContainsKey("DataAreaId")) row["DataAreaId"] = sourceRow["DataAreaId"];
                foreach (var f in viewFields)
                {
                    var sourceField = source.Field(f.Prop("DataField") ?? f.Name);
                    if (sourceField != null) row[f.Name] = XValue.ToFieldType(this, f, XValue.Read(sourceRow, sourceField, 0));
                }
                result.Add(row);
            }
            return result;
        }

        /// <summary>The EDT and every type it extends, nearest first.</summary>
        public List<AotNode> TypeChain(string name)
        {
            var chain = new List<AotNode>();
            var node = TypeNode(name);
            while (node != null && !chain.Contains(node))
            {
                chain.Add(node);
                node = TypeNode(node.Get("Extends"));
            }
            return chain;
        }

        public AotNode Folder(string path)
        {
            var node = Root;
            foreach (var part in path.Split('\\'))
                node = node.Folder(part);
            return node;
        }

        public AotNode FindNode(string path)
        {
            var node = Root;
            foreach (var part in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                node = node.Child(part.Trim());
                if (node == null) return null;
            }
            return node == Root ? null : node;
        }

        public string Label(string labelId, string language)
        {
            Dictionary<string, string> texts;
            if (string.IsNullOrEmpty(labelId) || !labelId.StartsWith("@") || !Labels.TryGetValue(labelId, out texts))
                return labelId ?? string.Empty;
            string text;
            language = (language ?? DefaultLanguage).ToLowerInvariant();
            if (texts.TryGetValue(language, out text)) return text;
            int dash = language.IndexOf('-');
            if (dash > 0 && texts.TryGetValue(language.Substring(0, dash), out text)) return text;
            if (texts.TryGetValue(DefaultLanguage, out text)) return text;
            return texts.Values.FirstOrDefault() ?? labelId;
        }

        #endregion

        #region Loading

        /// <summary>
        /// The whole application state comes from one XML data file read once per path, whereas the
        /// Business Connector logs on to an AOS backed by a database.
        /// </summary>
        private static AxStore Load(string path)
        {
            var doc = XDocument.Load(path);
            var root = doc.Root;
            var store = new AxStore { Path = path };
            store.Version = (int?)Num(Attr(root, "Version")) ?? 2009;
            store.ObjectServer = Attr(root, "ObjectServer");
            store.DefaultLanguage = (Attr(root, "DefaultLanguage") ?? "en-us").ToLowerInvariant();
            store.NextRecId = Num(Attr(root, "FirstRecId")) ?? store.NextRecId;

            foreach (var label in Section(root, "Labels"))
            {
                var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var a in label.Attributes().Where(a => a.Name.LocalName != "Id"))
                    texts[a.Name.LocalName.ToLowerInvariant()] = a.Value;
                store.Labels[Attr(label, "Id")] = texts;
            }

            foreach (var key in Section(root, "ConfigurationKeys"))
                store.ConfigurationKeys[Attr(key, "Name")] = (int)(Num(Attr(key, "Id")) ?? 0);

            foreach (var u in Section(root, "Users"))
            {
                var user = new UserDef
                {
                    Id = Attr(u, "Id"),
                    Name = Attr(u, "Name") ?? Attr(u, "Id"),
                    NetworkAlias = Attr(u, "NetworkAlias") ?? Attr(u, "Id"),
                    NetworkDomain = Attr(u, "NetworkDomain") ?? string.Empty,
                    Password = Attr(u, "Password"),
                    Language = (Attr(u, "Language") ?? store.DefaultLanguage).ToLowerInvariant(),
                    Company = Attr(u, "Company"),
                    Access = ParseAccess(Attr(u, "Access") ?? "Delete"),
                    Companies = Attr(u, "Companies")?.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList()
                };
                foreach (var ta in u.Elements("TableAccess"))
                    user.TableAccess[Attr(ta, "Table")] = ParseAccess(Attr(ta, "Access"));
                store.Users.Add(user);
            }

            // The standard AOT folders exist even when empty.
            foreach (var folder in new[] { @"Data Dictionary\Tables", @"Data Dictionary\Views", @"Data Dictionary\Maps",
                                           @"Data Dictionary\Base Enums", @"Data Dictionary\Extended Data Types",
                                           @"System Documentation\Tables", @"System Documentation\Enums", @"System Documentation\Types",
                                           @"Menu Items\Display", @"Menu Items\Output", @"Menu Items\Action" })
                store.Folder(folder);

            var aot = root.Element("Aot") ?? new XElement("Aot");
            // Types and enums first: table fields take their defaults from them.
            foreach (var e in aot.Elements().OrderBy(x => x.Name.LocalName == "Table" || x.Name.LocalName == "View" || x.Name.LocalName == "Map" ? 1 : 0))
                store.LoadAotElement(e);

            store.AddKernelTables(Section(root, "Companies").ToList());

            store.DefaultCompany = Attr(root, "DefaultCompany")
                ?? store.Table("DataArea").Rows.Select(r => r.TryGetValue("Id", out var id) ? id as string : null).FirstOrDefault(c => c != null)
                ?? "dat";

            var rows = root.Element("Rows");
            if (rows != null)
                foreach (var r in rows.Elements())
                    store.LoadRow(r);
            return store;
        }

        private static IEnumerable<XElement> Section(XElement root, string name)
        {
            var section = root.Element(name);
            return section == null ? Enumerable.Empty<XElement>() : section.Elements();
        }

        internal static string Attr(XElement e, string name)
        {
            var a = e.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            return a?.Value;
        }

        private static long? Num(string s)
        {
            long n;
            return s != null && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : (long?)null;
        }

        internal static int ParseAccess(string s)
        {
            switch ((s ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "noaccess": return 0;
                case "view": return 1;
                case "edit": return 2;
                case "add": return 3;
                case "delete": return 4;
                default:
                    long n = Num(s) ?? 0;
                    return (int)n;
            }
        }

        /// <summary>A node whose properties are the element's attributes, defaults first.</summary>
        private static AotNode NodeOf(XElement e, params string[] defaults)
        {
            var node = new AotNode(Attr(e, "Name") ?? e.Name.LocalName);
            node.Properties.Add(new KeyValuePair<string, string>("Name", node.Name));
            for (int i = 0; i + 1 < defaults.Length; i += 2)
                node.Properties.Add(new KeyValuePair<string, string>(defaults[i], Attr(e, defaults[i]) ?? defaults[i + 1]));
            foreach (var a in e.Attributes())
                if (node.Get(a.Name.LocalName) == null)
                    node.Properties.Add(new KeyValuePair<string, string>(a.Name.LocalName, a.Value));
            return node;
        }

        private void LoadAotElement(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "Table":
                case "View":
                case "Map":
                    LoadTable(e);
                    break;
                case "Enum":
                    {
                        var node = NodeOf(e, "Label", "", "Help", "", "ConfigurationKey", "", "UseEnumValue", "Yes");
                        int value = 0;
                        foreach (var el in e.Elements("Element"))
                        {
                            var element = NodeOf(el, "Label", "", "EnumValue", value.ToString(CultureInfo.InvariantCulture), "ConfigurationKey", "");
                            value = int.Parse(element.Get("EnumValue"), CultureInfo.InvariantCulture) + 1;
                            node.Add(element);
                        }
                        bool system = string.Equals(Attr(e, "System"), "Yes", StringComparison.OrdinalIgnoreCase);
                        Folder(system ? @"System Documentation\Enums" : @"Data Dictionary\Base Enums").Add(node);
                        break;
                    }
                case "Type":
                    {
                        var node = NodeOf(e, "Label", "", "HelpText", "", "Extends", "", "ArrayLength", "1");
                        AddTypeRelations(node, e);
                        var elements = node.Add(new AotNode("Array Elements"));
                        foreach (var ae in e.Elements("ArrayElement"))
                            AddTypeRelations(elements.Add(NodeOf(ae, "Label", "", "HelpText", "")), ae);
                        // As in the AOT, an array type has one element node for each index after the first.
                        int length;
                        int.TryParse(node.Get("ArrayLength"), NumberStyles.Integer, CultureInfo.InvariantCulture, out length);
                        while (elements.Children.Count < length - 1)
                        {
                            var ae = new XElement("ArrayElement", new XAttribute("Name", node.Name + (elements.Children.Count + 2).ToString(CultureInfo.InvariantCulture)));
                            AddTypeRelations(elements.Add(NodeOf(ae, "Label", "", "HelpText", "")), ae);
                        }
                        Folder(@"Data Dictionary\Extended Data Types").Add(node);
                        break;
                    }
                case "MenuItem":
                    {
                        var node = NodeOf(e, "Label", "", "HelpText", "", "Object", "", "ObjectType", "");
                        Folder(@"Menu Items\" + (Attr(e, "Kind") ?? "Display")).Add(node);
                        break;
                    }
                default:
                    // Only Table, View, Map, Enum, Type and MenuItem elements load here. Any other
                    // element, such as a class or form, which the real AOT does hold, stops the
                    // load with InvalidDataException.
                    throw new InvalidDataException("Unknown AOT element <" + e.Name.LocalName + "> in the AX stand-in data file.");
            }
        }

        private static void AddTypeRelations(AotNode node, XElement e)
        {
            var relations = node.Add(new AotNode("Relations"));
            node.Add(new AotNode("Table References"));
            foreach (var r in e.Elements("Relation"))
            {
                var rel = NodeOf(r, "Table", "", "RelatedField", "");
                rel.Name = Attr(r, "Name") ?? (Attr(r, "Value") != null ? "Related field fixed" : "Normal");
                relations.Add(rel);
            }
        }

        private void LoadTable(XElement e)
        {
            var kind = (TableKind)Enum.Parse(typeof(TableKind), e.Name.LocalName);
            bool system = string.Equals(Attr(e, "System"), "Yes", StringComparison.OrdinalIgnoreCase);
            var node = NodeOf(e, "Label", "", "SaveDataPerCompany", "Yes", "TitleField1", "", "TitleField2", "",
                              "PrimaryIndex", "", "TableGroup", "Miscellaneous", "ConfigurationKey", "", "SecurityKey", "");
            var table = new TableDef
            {
                Name = node.Name,
                Id = node.Id,
                Kind = kind,
                SystemTable = system,
                PerCompany = string.Equals(node.Get("SaveDataPerCompany"), "Yes", StringComparison.OrdinalIgnoreCase),
                Node = node
            };
            var fields = node.Add(new AotNode("Fields"));
            var groups = node.Add(new AotNode("Field Groups"));
            var indexes = node.Add(new AotNode("Indexes"));
            var relations = node.Add(new AotNode("Relations"));
            node.Add(new AotNode("Delete Actions"));
            var methods = node.Add(new AotNode("Methods"));

            int nextFieldId = 1;
            foreach (var f in e.Elements("Field"))
            {
                string type = Attr(f, "Type") ?? "String";
                var defaults = new List<string> { "Label", "", "HelpText", "", "ExtendedDataType", "", "Type", type,
                    "Visible", "Yes", "AllowEdit", "Yes", "AllowEditOnCreate", "Yes", "Mandatory", "No", "ConfigurationKey", "" };
                if (type == "Enum") defaults.AddRange(new[] { "EnumType", "" });
                if (kind == TableKind.View) defaults.AddRange(new[] { "DataSource", "", "DataField", "" });
                var fieldNode = NodeOf(f, defaults.ToArray());
                if (fieldNode.Id == 0) fieldNode.Set("Id", nextFieldId.ToString(CultureInfo.InvariantCulture));
                nextFieldId = fieldNode.Id + 1;
                if (type == "String" && fieldNode.Get("StringSize") == null)
                {
                    var size = TypeChain(fieldNode.Get("ExtendedDataType")).Select(t => t.Get("StringSize")).FirstOrDefault(s => s != null);
                    fieldNode.Set("StringSize", size ?? "10");
                }
                fields.Add(fieldNode);
                table.Fields.Add(new FieldDef
                {
                    Table = table,
                    Name = fieldNode.Name,
                    Id = fieldNode.Id,
                    Type = type,
                    Edt = fieldNode.Get("ExtendedDataType") ?? string.Empty,
                    EnumType = fieldNode.Get("EnumType") ?? string.Empty,
                    Node = fieldNode
                });
            }
            foreach (var g in e.Elements("FieldGroup"))
                AddFieldList(groups.Add(NodeOf(g, "Label", "")), g);
            foreach (var i in e.Elements("Index"))
                AddFieldList(indexes.Add(NodeOf(i, "AllowDuplicates", "Yes", "Enabled", "Yes")), i);
            foreach (var r in e.Elements("Relation"))
            {
                var rel = relations.Add(NodeOf(r, "Table", ""));
                foreach (var link in r.Elements("Link"))
                {
                    var linkNode = NodeOf(link);
                    linkNode.Name = Attr(link, "Field") ?? Attr(link, "RelatedField") ?? "Link";
                    linkNode.Properties.RemoveAll(p => p.Key == "Name");
                    rel.Add(linkNode);
                }
            }
            foreach (var m in e.Elements("Method"))
                methods.Add(NodeOf(m));

            table.Fields.Add(new FieldDef { Table = table, Name = "RecId", Id = RecIdFieldId, Type = "Int64", Edt = "RecId", EnumType = "" });
            table.Fields.Add(new FieldDef { Table = table, Name = "DataAreaId", Id = DataAreaIdFieldId, Type = "String", Edt = "DataAreaId", EnumType = "" });
            Tables.Add(table);

            string folder = kind == TableKind.View ? "Views" : kind == TableKind.Map ? "Maps" : "Tables";
            Folder((system ? @"System Documentation\" : @"Data Dictionary\") + folder).Add(node);
        }

        private static void AddFieldList(AotNode parent, XElement e)
        {
            foreach (var df in e.Elements("DataField"))
            {
                var node = new AotNode(Attr(df, "Name"));
                node.Properties.Add(new KeyValuePair<string, string>("Name", node.Name));
                node.Properties.Add(new KeyValuePair<string, string>("DataField", node.Name));
                parent.Add(node);
            }
        }

        /// <summary>
        /// DataArea and UserInfo are kernel tables: they are made from the Companies and Users
        /// sections unless the data file defines them itself.
        /// </summary>
        private void AddKernelTables(List<XElement> companies)
        {
            if (Table("DataArea") == null)
            {
                var e = new XElement("Table", new XAttribute("Name", "DataArea"), new XAttribute("Id", DataAreaTableId),
                    new XAttribute("System", "Yes"), new XAttribute("SaveDataPerCompany", "No"), new XAttribute("Label", "Company accounts"),
                    new XElement("Field", new XAttribute("Name", "Id"), new XAttribute("Type", "String"), new XAttribute("StringSize", "4")),
                    new XElement("Field", new XAttribute("Name", "Name"), new XAttribute("Type", "String"), new XAttribute("StringSize", "40")),
                    new XElement("Field", new XAttribute("Name", "IsVirtual"), new XAttribute("Type", "Integer")),
                    new XElement("Index", new XAttribute("Name", "Id"), new XAttribute("AllowDuplicates", "No"), new XElement("DataField", new XAttribute("Name", "Id"))));
                LoadTable(e);
                foreach (var c in companies)
                    LoadRow(new XElement("DataArea", new XAttribute("Id", Attr(c, "Id")), new XAttribute("Name", Attr(c, "Name") ?? Attr(c, "Id")),
                        new XAttribute("IsVirtual", Attr(c, "IsVirtual") ?? "0")));
            }
            if (Table("UserInfo") == null)
            {
                var e = new XElement("Table", new XAttribute("Name", "UserInfo"), new XAttribute("Id", UserInfoTableId),
                    new XAttribute("System", "Yes"), new XAttribute("SaveDataPerCompany", "No"), new XAttribute("Label", "Users"));
                foreach (var name in new[] { "Id", "Name", "NetworkAlias", "NetworkDomain", "Language", "Company" })
                    e.Add(new XElement("Field", new XAttribute("Name", name), new XAttribute("Type", "String"), new XAttribute("StringSize", "60")));
                e.Add(new XElement("Field", new XAttribute("Name", "Enable"), new XAttribute("Type", "Integer")));
                LoadTable(e);
                foreach (var u in Users)
                    LoadRow(new XElement("UserInfo", new XAttribute("Id", u.Id), new XAttribute("Name", u.Name),
                        new XAttribute("NetworkAlias", u.NetworkAlias), new XAttribute("NetworkDomain", u.NetworkDomain),
                        new XAttribute("Language", u.Language), new XAttribute("Company", u.Company ?? string.Empty), new XAttribute("Enable", 1)));
            }
        }

        private void LoadRow(XElement e)
        {
            var table = Table(e.Name.LocalName);
            if (table == null)
                throw new InvalidDataException("Row for unknown table <" + e.Name.LocalName + "> in the AX stand-in data file.");
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var values = e.Attributes().Select(a => new KeyValuePair<string, string>(a.Name.LocalName, a.Value))
                .Concat(e.Elements("Field").Select(f => new KeyValuePair<string, string>(Attr(f, "Name"), f.Value)));
            foreach (var v in values)
            {
                string baseName;
                int index;
                var field = table.Field(XValue.SplitArrayName(v.Key, out baseName, out index) ? baseName : v.Key);
                if (field == null)
                    throw new InvalidDataException("Table " + table.Name + " has no field " + v.Key + " (AX stand-in data file).");
                row[index > 1 ? field.Name + "[" + index + "]" : field.Name] = XValue.ToFieldType(this, field, v.Value);
            }
            if (!row.ContainsKey("RecId")) row["RecId"] = NextRecId++;
            else NextRecId = Math.Max(NextRecId, (long)row["RecId"] + 1);
            if (table.PerCompany && !row.ContainsKey("DataAreaId"))
                row["DataAreaId"] = DefaultCompany ?? "dat";
            table.Rows.Add(row);
        }

        #endregion
    }
}
