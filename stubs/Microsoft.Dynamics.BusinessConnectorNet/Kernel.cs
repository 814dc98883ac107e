// Stand-in for the X++ kernel and system classes that the Atlas AX services call through the
// Business Connector: the AOT tree (TreeNode), the data dictionary classes, session objects,
// number sequences and security rights, each computed from the stand-in's data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    /// <summary>An X++ object; method names arrive in lower case.</summary>
    internal abstract class XObject
    {
        public abstract string ClassName { get; }

        public abstract object Invoke(Axapta ax, string method, object[] args);

        /// <summary>
        /// Each class in this stub answers only the methods named in its switch. Any other method
        /// ends in this error, where the real X++ class would run it.
        /// </summary>
        protected XppException Unknown(Axapta ax, string method)
        {
            return ax.Session.Error(string.Format("Method '{0}' in class '{1}' is not available in the AX stand-in.", method, ClassName));
        }

        internal static object Arg(object[] args, int i)
        {
            return i < args.Length ? args[i] : null;
        }
    }

    internal static class Kernel
    {
        private static object Arg(object[] args, int i) => XObject.Arg(args, i);

        /// <summary>new ClassName(args). Dictionary classes built on an unknown id are null, as in X++.</summary>
        public static XObject Create(Axapta ax, string className, object[] args)
        {
            var s = ax.Session;
            var store = s.Store;
            switch (className.ToLowerInvariant())
            {
                case "dictionary": return new DictionaryObj();
                case "dicttable":
                case "sysdicttable":
                    {
                        var table = store.Table(XValue.Int(Arg(args, 0)));
                        return table == null ? null : new DictTableObj(className, table);
                    }
                case "sysdictfield":
                    {
                        var table = store.Table(XValue.Int(Arg(args, 0)));
                        int fieldId = XValue.Int(Arg(args, 1));
                        var field = table?.Field(fieldId & 0xFFFF);
                        return field == null ? null : new DictFieldObj(className, field, fieldId >> 16);
                    }
                case "dicttype":
                case "sysdicttype":
                    {
                        var type = store.TypeNode(XValue.Int(Arg(args, 0)));
                        return type == null ? null : new DictTypeObj(className, type);
                    }
                case "dictenum":
                case "sysdictenum":
                    {
                        var node = store.EnumNode(XValue.Int(Arg(args, 0)));
                        return node == null ? null : new DictEnumObj(className, node);
                    }
                case "dictrelation":
                    {
                        var table = store.Table(XValue.Int(Arg(args, 0)));
                        return table == null ? null : new DictRelationObj(table);
                    }
                // Only an empty Query can be created here. Passing a name always throws, whereas
                // AX's new Query(name) loads the named query from the AOT.
                case "query":
                    if (args.Length > 0)
                        throw s.Error(string.Format("Query '{0}' does not exist (the AX stand-in has no AOT queries).", Arg(args, 0)));
                    return new QueryObj();
                case "queryrun":
                    {
                        var query = Arg(args, 0) as QueryObj ?? (Arg(args, 0) as QbdsObj)?.Query;
                        if (query == null) throw s.Error("QueryRun needs a Query object.");
                        return new QueryRunObj(query);
                    }
                case "args": return new ArgsObj();
                case "xsession": return new XSessionObj();
                case "numberseq": return new NumberSeqObj();
                // Only the classes listed above can be created. The real kernel can instantiate
                // any class in the AOT, but here every other class name throws.
                default:
                    throw s.Error(string.Format("Class '{0}' is not available in the AX stand-in.", className));
            }
        }

        /// <summary>ClassName::method(args).</summary>
        public static object CallStatic(Axapta ax, string className, string methodName, object[] args)
        {
            var s = ax.Session;
            var store = s.Store;
            string key = (className + "::" + methodName).ToLowerInvariant();
            switch (key)
            {
                case "global::curext2dataareaid":
                    return s.Company;
                case "global::enumname2id":
                    return store.EnumNode(XValue.Str(Arg(args, 0)))?.Id ?? 0;
                case "global::issysid":
                    {
                        int id = XValue.Int(Arg(args, 0));
                        bool isSys = id >= 65000 || (store.Table(id)?.SystemTable ?? false);
                        // Before AX 2012 the kernel answers with an int.
                        return store.Version >= 2012 ? (object)isSys : (isSys ? 1 : 0);
                    }
                case "global::istypetime":
                    {
                        var arg = Arg(args, 0);
                        var chain = arg is string name ? store.TypeChain(name) : store.TypeChain(store.TypeNode(XValue.Int(arg))?.Name);
                        return chain.Any(t => string.Equals(t.Name, "TimeOfDay", StringComparison.OrdinalIgnoreCase)
                                              || string.Equals(t.Get("Type"), "Time", StringComparison.OrdinalIgnoreCase));
                    }
                case "syslabel::labelid2string":
                    return store.Label(XValue.Str(Arg(args, 0)), Arg(args, 1) == null ? s.Language : XValue.Str(Arg(args, 1)));
                case "xuserinfo::find":
                    {
                        var userInfo = store.Table("UserInfo");
                        if (userInfo?.Field("Id") == null) throw s.Error("Table UserInfo has no field Id.");
                        var record = new AxaptaRecord(ax, userInfo);
                        record.Load(userInfo.Rows.FirstOrDefault(r => string.Equals(XValue.Str(XValue.Read(r, userInfo.Field("Id"), 0)), s.User.Id, StringComparison.OrdinalIgnoreCase)), false);
                        return record;
                    }
                case "xdataarea::checkaccessible":
                    return s.CompanyAccessible(XValue.Str(Arg(args, 0)));
                case "treenode::findnode":
                    {
                        var node = store.FindNode(XValue.Str(Arg(args, 0)));
                        return node == null ? null : new TreeNodeObj(node);
                    }
                case "datetimeutil::getsystemdatetime":
                    return DateTime.SpecifyKind(s.Now, DateTimeKind.Utc);
                case "datetimeutil::setsystemdatetime":
                    {
                        var when = Convert.ToDateTime(Arg(args, 0), CultureInfo.InvariantCulture);
                        if (when.Kind == DateTimeKind.Local) when = when.ToUniversalTime();
                        s.DateOffset = when - DateTime.UtcNow;
                        return null;
                    }
                case "atlas4supportfunction::getsystemdate":
                    return s.Now.ToLocalTime().Date;
                case "atlas4supportfunction::setsystemdate":
                    {
                        var date = Convert.ToDateTime(Arg(args, 0), CultureInfo.InvariantCulture).Date;
                        s.DateOffset = date - DateTime.Now.Date;
                        return null;
                    }
                case "numberseq::newgetnumfromid":
                    {
                        var seq = new NumberSeqObj();
                        seq.Bind(ax, XValue.Long(Arg(args, 0)), null);
                        return seq;
                    }
                case "securityrights::construct":
                    return new SecurityRightsObj();
                // Only the listed static methods exist in this stub. Any other ClassName::method
                // call throws here instead of running as it would in AX.
                default:
                    throw s.Error(string.Format("Static method {0}::{1} is not available in the AX stand-in.", className, methodName));
            }
        }

        public static int TypeCode(string type)
        {
            switch (type)
            {
                case "String": return 0;
                case "Integer": return 1;
                case "Real": return 2;
                case "Date": return 3;
                case "Enum": return 4;
                case "RString": return 5;
                case "DateTime": return 6;
                case "Container": return 7;
                case "VarString": return 8;
                case "Guid": return 15;
                case "Int64": return 16;
                case "Time": return 17;
                default: return 0;
            }
        }

        public static int ConfigurationKeyId(AxStore store, string name)
        {
            int id;
            return !string.IsNullOrEmpty(name) && store.ConfigurationKeys.TryGetValue(name, out id) ? id : 0;
        }
    }

    /// <summary>TreeNode: one AOT node.</summary>
    internal sealed class TreeNodeObj : XObject
    {
        private readonly AotNode _node;
        public TreeNodeObj(AotNode node) { _node = node; }
        public override string ClassName => "TreeNode";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "aotchildnodecount": return _node.Children.Count;
                case "aotfirstchild": return _node.Children.Count == 0 ? null : new TreeNodeObj(_node.Children[0]);
                case "aotnextsibling":
                    {
                        if (_node.Parent == null) return null;
                        int i = _node.Parent.Children.IndexOf(_node) + 1;
                        return i < _node.Parent.Children.Count ? new TreeNodeObj(_node.Parent.Children[i]) : null;
                    }
                case "aotfindchild":
                    {
                        var child = _node.Child(XValue.Str(Arg(args, 0)));
                        return child == null ? null : new TreeNodeObj(child);
                    }
                case "aotgetproperties":
                    {
                        var text = new StringBuilder("PROPERTIES\n");
                        foreach (var p in _node.Properties)
                            text.Append("  ").Append(p.Key.PadRight(20)).Append('#').Append(p.Value).Append('\n');
                        return text.Append("ENDPROPERTIES\n").ToString();
                    }
                case "aotgetproperty": return _node.Get(XValue.Str(Arg(args, 0))) ?? string.Empty;
                case "applobjectid": return _node.Id;
                case "treenodename": return _node.Name;
                // In this stub, AOTrestore does nothing and returns null. In AX, it reloads the
                // node from its saved state.
                case "aotrestore": return null;
                default: throw Unknown(ax, method);
            }
        }
    }

    /// <summary>Dictionary: ids and names of tables, enums, types and configuration keys.</summary>
    internal sealed class DictionaryObj : XObject
    {
        public override string ClassName => "Dictionary";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var store = ax.Session.Store;
            var tables = store.Tables.Where(t => t.Kind != TableKind.View).OrderBy(t => t.Id).ToList();
            switch (method)
            {
                case "tablecnt": return tables.Count;
                case "tablecnt2id":
                    {
                        int i = XValue.Int(Arg(args, 0));
                        return i >= 1 && i <= tables.Count ? tables[i - 1].Id : 0;
                    }
                case "tablename2id": return store.Table(XValue.Str(Arg(args, 0)))?.Id ?? 0;
                case "enumname2id": return store.EnumNode(XValue.Str(Arg(args, 0)))?.Id ?? 0;
                case "enumname": return store.EnumNode(XValue.Int(Arg(args, 0)))?.Name ?? string.Empty;
                case "typename2id": return store.TypeNode(XValue.Str(Arg(args, 0)))?.Id ?? 0;
                case "typename": return store.TypeNode(XValue.Int(Arg(args, 0)))?.Name ?? string.Empty;
                case "configurationkeyname":
                    {
                        int id = XValue.Int(Arg(args, 0));
                        return store.ConfigurationKeys.Where(k => k.Value == id).Select(k => k.Key).FirstOrDefault() ?? string.Empty;
                    }
                default: throw Unknown(ax, method);
            }
        }
    }

    /// <summary>DictTable / SysDictTable.</summary>
    internal sealed class DictTableObj : XObject
    {
        private readonly string _class;
        public readonly TableDef Table;
        public DictTableObj(string className, TableDef table) { _class = className; Table = table; }
        public override string ClassName => _class;

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var s = ax.Session;
            string label = Table.Node.Get("Label") ?? string.Empty;
            string devDoc = Table.Node.Get("DeveloperDocumentation") ?? string.Empty;
            switch (method)
            {
                case "name": return Table.Name;
                case "label": return label.Length == 0 ? Table.Name : s.Label(label);
                case "labellabelid":
                case "labeldefined": return label;
                case "developerdocumentation": return s.Label(devDoc);
                case "developerdocumentationlabelid": return devDoc;
                case "ismap": return Table.Kind == TableKind.Map;
                case "issystemtable": return Table.SystemTable;
                case "fieldname2id":
                    {
                        string baseName;
                        int index;
                        string name = XValue.Str(Arg(args, 0));
                        if (!XValue.SplitArrayName(name, out baseName, out index)) index = 0;
                        var field = Table.Field(baseName);
                        return field == null ? 0 : index > 1 ? (index << 16) | field.Id : field.Id;
                    }
                case "rights": return s.TableRights(Table.Name);
                case "fields":
                    return new ListObj(Table.Fields.Where(f => !f.System).Select(f => (object)new DictFieldObj("SysDictField", f, 0)));
                default: throw Unknown(ax, method);
            }
        }
    }

    /// <summary>DictField / SysDictField; labels and help come from the field, else its extended data types.</summary>
    internal sealed class DictFieldObj : XObject
    {
        private readonly string _class;
        private readonly FieldDef _field;
        private readonly int _arrayIndex;
        public DictFieldObj(string className, FieldDef field, int arrayIndex) { _class = className; _field = field; _arrayIndex = arrayIndex; }
        public override string ClassName => _class;

        private string Inherited(AxStore store, string property)
        {
            string own = _field.Prop(property);
            if (!string.IsNullOrEmpty(own)) return own;
            return store.TypeChain(_field.Edt).Select(t => t.Get(property)).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? string.Empty;
        }

        private bool Yes(string property, bool otherwise)
        {
            string v = _field.Prop(property);
            return string.IsNullOrEmpty(v) ? otherwise : string.Equals(v, "Yes", StringComparison.OrdinalIgnoreCase);
        }

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var s = ax.Session;
            switch (method)
            {
                case "name": return _arrayIndex > 1 ? _field.Name + "[" + _arrayIndex + "]" : _field.Name;
                case "id": return _arrayIndex > 1 ? (_arrayIndex << 16) | _field.Id : _field.Id;
                case "labellabel": return Inherited(s.Store, "Label");
                case "label":
                    {
                        string label = Inherited(s.Store, "Label");
                        return label.Length == 0 ? _field.Name : s.Label(label);
                    }
                case "helplabelid": return Inherited(s.Store, "HelpText");
                case "help": return s.Label(Inherited(s.Store, "HelpText"));
                case "enumid": return _field.Type == "Enum" ? s.Store.EnumNode(_field.EnumType)?.Id ?? 0 : 0;
                case "configurationkeyid": return Kernel.ConfigurationKeyId(s.Store, _field.Prop("ConfigurationKey"));
                case "basetype": return Kernel.TypeCode(_field.Type);
                case "fieldsize":
                    {
                        int size;
                        return int.TryParse(_field.Prop("StringSize"), out size) ? size : 0;
                    }
                case "typeid": return s.Store.TypeNode(_field.Edt)?.Id ?? 0;
                case "visible": return Yes("Visible", true);
                case "mandatory": return Yes("Mandatory", false);
                case "allowedit": return Yes("AllowEdit", true);
                case "alloweditoncreate": return Yes("AllowEditOnCreate", true);
                default: throw Unknown(ax, method);
            }
        }
    }

    /// <summary>DictType / SysDictType: an extended data type and the types it extends.</summary>
    internal sealed class DictTypeObj : XObject
    {
        private readonly string _class;
        private readonly AotNode _type;
        public DictTypeObj(string className, AotNode type) { _class = className; _type = type; }
        public override string ClassName => _class;

        private string Inherited(AxStore store, string property)
        {
            return store.TypeChain(_type.Name).Select(t => t.Get(property)).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? string.Empty;
        }

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var s = ax.Session;
            switch (method)
            {
                case "name": return _type.Name;
                case "labellabel": return Inherited(s.Store, "Label");
                case "label": return s.Label(Inherited(s.Store, "Label"));
                case "helplabelid": return Inherited(s.Store, "HelpText");
                case "help": return s.Label(Inherited(s.Store, "HelpText"));
                case "isextendedfrom":
                    {
                        var arg = Arg(args, 0);
                        return s.Store.TypeChain(_type.Name).Skip(1).Any(t => arg is string name
                            ? string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)
                            : t.Id == XValue.Int(arg));
                    }
                default: throw Unknown(ax, method);
            }
        }
    }

    /// <summary>DictEnum / SysDictEnum; element indexes count from 0.</summary>
    internal sealed class DictEnumObj : XObject
    {
        private readonly string _class;
        private readonly AotNode _enum;
        public DictEnumObj(string className, AotNode node) { _class = className; _enum = node; }
        public override string ClassName => _class;

        private AotNode Element(object index)
        {
            int i = XValue.Int(index);
            return i >= 0 && i < _enum.Children.Count ? _enum.Children[i] : null;
        }

        private AotNode ByValue(object value)
        {
            int v;
            if (value is string text && !int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                return null;
            v = XValue.Int(value);
            return _enum.Children.FirstOrDefault(c => c.Get("EnumValue") == v.ToString(CultureInfo.InvariantCulture));
        }

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var s = ax.Session;
            switch (method)
            {
                case "name": return _enum.Name;
                case "label": return s.Label(_enum.Get("Label") ?? string.Empty);
                case "labellabel": return _enum.Get("Label") ?? string.Empty;
                case "help": return s.Label(_enum.Get("Help") ?? string.Empty);
                case "helplabelid": return _enum.Get("Help") ?? string.Empty;
                case "configurationkeyid": return Kernel.ConfigurationKeyId(s.Store, _enum.Get("ConfigurationKey"));
                case "index2symbol": return Element(Arg(args, 0))?.Name ?? string.Empty;
                case "index2label": return s.Label(Element(Arg(args, 0))?.Get("Label") ?? string.Empty);
                case "index2labelid": return Element(Arg(args, 0))?.Get("Label") ?? string.Empty;
                case "index2value":
                    {
                        var e = Element(Arg(args, 0));
                        return e == null ? 255 : int.Parse(e.Get("EnumValue"), CultureInfo.InvariantCulture);
                    }
                case "index2configurationkey": return Kernel.ConfigurationKeyId(s.Store, Element(Arg(args, 0))?.Get("ConfigurationKey"));
                case "symbol2value":
                    {
                        var e = _enum.Children.FirstOrDefault(c => string.Equals(c.Name, XValue.Str(Arg(args, 0)).Trim(), StringComparison.OrdinalIgnoreCase));
                        return e == null ? 255 : int.Parse(e.Get("EnumValue"), CultureInfo.InvariantCulture);
                    }
                case "value2name":
                    {
                        var e = ByValue(Arg(args, 0));
                        if (e == null) return string.Empty;
                        string label = e.Get("Label");
                        return string.IsNullOrEmpty(label) ? e.Name : s.Label(label);
                    }
                default: throw Unknown(ax, method);
            }
        }
    }

    /// <summary>DictRelation on a table: loadNameRelation picks one of its relations by name.</summary>
    internal sealed class DictRelationObj : XObject
    {
        public readonly TableDef Table;
        public AotNode Relation;
        public DictRelationObj(TableDef table) { Table = table; }
        public override string ClassName => "DictRelation";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "loadnamerelation":
                    Relation = Table.Node.Child("Relations").Child(XValue.Str(Arg(args, 0)));
                    return Relation != null;
                default: throw Unknown(ax, method);
            }
        }
    }

    internal sealed class ListObj : XObject
    {
        private readonly List<object> _items;
        public ListObj(IEnumerable<object> items) { _items = items.ToList(); }
        public override string ClassName => "List";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "getenumerator": return new ListEnumeratorObj(_items);
                default: throw Unknown(ax, method);
            }
        }
    }

    internal sealed class ListEnumeratorObj : XObject
    {
        private readonly List<object> _items;
        private int _pos = -1;
        public ListEnumeratorObj(List<object> items) { _items = items; }
        public override string ClassName => "ListEnumerator";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "movenext":
                    if (_pos < _items.Count) _pos++;
                    return _pos < _items.Count;
                case "current":
                    if (_pos < 0 || _pos >= _items.Count) throw ax.Session.Error("ListEnumerator: no current element.");
                    return _items[_pos];
                default: throw Unknown(ax, method);
            }
        }
    }

    /// <summary>Appl: the session's company.</summary>
    internal sealed class ApplObj : XObject
    {
        public override string ClassName => "Application";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var s = ax.Session;
            switch (method)
            {
                case "setdefaultcompany":
                    {
                        string company = XValue.Str(Arg(args, 0));
                        if (!s.CompanyAccessible(company))
                            throw s.Error(string.Format("Company {0} does not exist or user {1} has no access to it.", company, s.User.Id));
                        s.Company = company;
                        return null;
                    }
                default: throw Unknown(ax, method);
            }
        }
    }

    /// <summary>Infolog: the session's messages, lines counted from 1.</summary>
    internal sealed class InfologObj : XObject
    {
        public override string ClassName => "Info";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var log = ax.Session.Infolog;
            switch (method)
            {
                case "num": return log.Count;
                case "text":
                    {
                        int i = XValue.Int(Arg(args, 0));
                        return i >= 1 && i <= log.Count ? log[i - 1] : string.Empty;
                    }
                case "clear":
                    log.Clear();
                    return null;
                default: throw Unknown(ax, method);
            }
        }
    }

    internal sealed class XSessionObj : XObject
    {
        public override string ClassName => "xSession";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var s = ax.Session;
            switch (method)
            {
                case "interfacelanguage": return s.Language;
                default: throw Unknown(ax, method);
            }
        }
    }

    internal sealed class ArgsObj : XObject
    {
        private string _parm = string.Empty;
        public override string ClassName => "Args";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "parm":
                    if (args.Length > 0) _parm = XValue.Str(args[0]);
                    return _parm;
                default: throw Unknown(ax, method);
            }
        }
    }

    /// <summary>
    /// NumberSeq over the rows of NumberSequenceTable (fields NumberSequence, NextRec, Format,
    /// Lowest, Highest): num() hands out NextRec in the sequence's format and moves NextRec on.
    /// Numbers taken are not given back by ttsAbort.
    /// </summary>
    internal sealed class NumberSeqObj : XObject
    {
        private long _recId;
        private string _code;
        public override string ClassName => "NumberSeq";

        public void Bind(Axapta ax, long recId, string code)
        {
            _recId = recId;
            _code = code;
        }

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var s = ax.Session;
            switch (method)
            {
                case "parmnumbersequencecode":
                    if (args.Length > 0) _code = XValue.Str(args[0]);
                    return _code;
                case "num": return Num(s);
                default: throw Unknown(ax, method);
            }
        }

        private string Num(AxSession s)
        {
            var table = s.Store.Table("NumberSequenceTable");
            if (table == null) throw s.Error("Table NumberSequenceTable does not exist.");
            var code = table.Field("NumberSequence");
            var row = table.Rows.FirstOrDefault(r => _recId != 0
                ? (long)r["RecId"] == _recId
                : code != null && s.RowInCompany(table, r, false, new List<string>())
                  && string.Equals(XValue.Str(XValue.Read(r, code, 0)), _code, StringComparison.OrdinalIgnoreCase));
            if (row == null)
                throw s.Error(string.Format("Number sequence {0} does not exist.", _recId != 0 ? _recId.ToString(CultureInfo.InvariantCulture) : _code));

            Func<string, long> read = name =>
            {
                var f = table.Field(name);
                return f == null ? 0 : Convert.ToInt64(XValue.Read(row, f, 0), CultureInfo.InvariantCulture);
            };
            long lowest = Math.Max(1, read("Lowest"));
            long highest = read("Highest");
            long next = Math.Max(read("NextRec"), lowest);
            string name = XValue.Str(XValue.Read(row, code, 0));
            if (highest > 0 && next > highest)
                throw s.Error(string.Format("Number sequence {0} has reached its largest value {1}.", name, highest));
            var nextRec = table.Field("NextRec");
            if (nextRec != null) row[nextRec.Name] = XValue.ToFieldType(s.Store, nextRec, next + 1);

            var formatField = table.Field("Format");
            string format = formatField == null ? string.Empty : XValue.Str(XValue.Read(row, formatField, 0));
            int end = format.LastIndexOf('#');
            if (end < 0) return format + next.ToString(CultureInfo.InvariantCulture);
            int start = end;
            while (start > 0 && format[start - 1] == '#') start--;
            return format.Substring(0, start) + next.ToString(CultureInfo.InvariantCulture).PadLeft(end - start + 1, '0') + format.Substring(end + 1);
        }
    }

    /// <summary>SecurityRights: the user's access to a table (0 none, 1 view, 2 edit, 3 add, 4 delete).</summary>
    internal sealed class SecurityRightsObj : XObject
    {
        public override string ClassName => "SecurityRights";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "tableaccessright": return ax.Session.TableRights(XValue.Str(Arg(args, 0)));
                default: throw Unknown(ax, method);
            }
        }
    }
}
