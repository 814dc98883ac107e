// Stand-in for the X++ query framework (Query, QueryBuildDataSource, QueryBuildRange,
// QueryBuildFieldList, QueryRun) run over the stand-in's in-memory rows: ranges in the X++ range
// syntax, links and relations between data sources, join modes, sort and group-by fields,
// aggregates, cross-company ranges and position paging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    using Row = Dictionary<string, object>;

    internal sealed class QueryObj : XObject
    {
        public readonly List<QbdsObj> DataSources = new List<QbdsObj>();   // in the order they were added
        public bool CrossCompany;
        public readonly List<string> CompanyRange = new List<string>();
        public override string ClassName => "Query";

        public QbdsObj Root => DataSources.FirstOrDefault(d => d.Parent == null);

        public QbdsObj Add(Axapta ax, QbdsObj parent, object tableId)
        {
            var table = ax.Session.Store.Table(XValue.Int(tableId));
            if (table == null) throw ax.Session.Error(string.Format("Table id {0} does not exist.", tableId));
            var ds = new QbdsObj(this, table, parent);
            DataSources.Add(ds);
            parent?.Children.Add(ds);
            return ds;
        }

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "adddatasource":
                    if (Root != null) throw ax.Session.Error("The query already has a top data source.");
                    return Add(ax, null, Arg(args, 0));
                case "allowcrosscompany":
                    if (args.Length > 0) CrossCompany = XValue.Bool(args[0]);
                    return CrossCompany;
                case "addcompanyrange":
                    CompanyRange.Add(XValue.Str(Arg(args, 0)).Trim());
                    return null;
                // Only these three Query methods exist here, and any other name throws, whereas
                // the X++ Query class has many more methods.
                default: throw Unknown(ax, method);
            }
        }
    }

    internal sealed class QbdsObj : XObject
    {
        public sealed class FieldRef
        {
            public FieldDef Field;
            public int Index;
            public int Function = Aggregate.Database;
            public bool Descending;
        }

        public readonly QueryObj Query;
        public readonly TableDef Table;
        public readonly QbdsObj Parent;
        public readonly List<QbdsObj> Children = new List<QbdsObj>();
        public readonly List<QbrObj> Ranges = new List<QbrObj>();
        public readonly FieldListObj Fields;
        public readonly List<FieldRef> Sorts = new List<FieldRef>();
        public readonly List<FieldRef> GroupBys = new List<FieldRef>();
        public readonly List<KeyValuePair<FieldRef, FieldRef>> Links = new List<KeyValuePair<FieldRef, FieldRef>>();  // parent field, own field
        public DictRelationObj Relation;
        public int JoinMode;      // 0 inner, 1 outer, 2 exists, 3 not exists
        public int FetchMode;
        public int OrderMode;     // 1 group by

        public QbdsObj(QueryObj query, TableDef table, QbdsObj parent)
        {
            Query = query;
            Table = table;
            Parent = parent;
            Fields = new FieldListObj(this);
        }

        public override string ClassName => "QueryBuildDataSource";

        public FieldRef Ref(Axapta ax, TableDef table, object fieldId)
        {
            int id = XValue.Int(fieldId);
            var field = table.Field(id & 0xFFFF);
            if (field == null) throw ax.Session.Error(string.Format("Field id {0} does not exist in table {1}.", fieldId, table.Name));
            return new FieldRef { Field = field, Index = id >> 16 };
        }

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "adddatasource": return Query.Add(ax, this, Arg(args, 0));
                case "addrange":
                    {
                        var range = new QbrObj(Ref(ax, Table, Arg(args, 0)));
                        Ranges.Add(range);
                        return range;
                    }
                case "fields": return Fields;
                case "joinmode":
                    if (args.Length > 0) JoinMode = XValue.Int(args[0]);
                    return JoinMode;
                case "fetchmode":
                    if (args.Length > 0) FetchMode = XValue.Int(args[0]);
                    return FetchMode;
                case "ordermode":
                    if (args.Length > 0) OrderMode = XValue.Int(args[0]);
                    return OrderMode;
                case "addlink":
                    if (Parent == null) throw ax.Session.Error("addLink needs a parent data source.");
                    Links.Add(new KeyValuePair<FieldRef, FieldRef>(Ref(ax, Parent.Table, Arg(args, 0)), Ref(ax, Table, Arg(args, 1))));
                    return null;
                case "addrelation":
                    {
                        var relation = Arg(args, 0) as DictRelationObj;
                        if (relation?.Relation == null) throw ax.Session.Error("addRelation needs a loaded DictRelation.");
                        Relation = relation;
                        return null;
                    }
                case "addsortfield":
                case "addorderbyfield":
                    {
                        var sort = Ref(ax, Table, Arg(args, 0));
                        sort.Descending = args.Length > 1 && XValue.Int(args[1]) == 1;
                        Sorts.Add(sort);
                        return null;
                    }
                case "addgroupbyfield":
                    GroupBys.Add(Ref(ax, Table, Arg(args, 0)));
                    return null;
                // As on Query, a QueryBuildDataSource method that is not listed here throws,
                // although the X++ class offers many more.
                default: throw Unknown(ax, method);
            }
        }

        /// <summary>Whether a row of this data source goes with the given row of the parent.</summary>
        public bool Joins(AxSession s, Row parentRow, Row row)
        {
            foreach (var link in Links)
                if (XValue.Compare(XValue.Read(parentRow, link.Key.Field, link.Key.Index), XValue.Read(row, link.Value.Field, link.Value.Index)) != 0)
                    return false;
            if (Relation != null)
            {
                // The relation belongs to the parent's table (Field there, RelatedField here) or,
                // turned round, to this table.
                bool fromParent = Relation.Table == Parent.Table;
                var ownerRow = fromParent ? parentRow : row;
                var otherRow = fromParent ? row : parentRow;
                var ownerTable = fromParent ? Parent.Table : Table;
                var otherTable = fromParent ? Table : Parent.Table;
                foreach (var line in Relation.Relation.Children)
                {
                    var field = ownerTable.Field(line.Get("Field") ?? string.Empty);
                    var related = otherTable.Field(line.Get("RelatedField") ?? string.Empty);
                    string value = line.Get("Value");
                    if (field != null && related != null && string.IsNullOrEmpty(value))
                    {
                        if (XValue.Compare(XValue.Read(ownerRow, field, 0), XValue.Read(otherRow, related, 0)) != 0) return false;
                    }
                    else if (!string.IsNullOrEmpty(value))
                    {
                        var fixedField = field ?? related;
                        var fixedRow = field != null ? ownerRow : otherRow;
                        if (fixedField != null && XValue.Compare(XValue.Read(fixedRow, fixedField, 0), XValue.ToFieldType(s.Store, fixedField, value)) != 0)
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>The rows of this data source that pass the company filter and its ranges.</summary>
        public IEnumerable<Row> Candidates(AxSession s)
        {
            var byField = Ranges.GroupBy(r => r.Target.Field.Name + "[" + r.Target.Index + "]").ToList();
            return s.Store.RowsOf(Table).Where(row => s.RowInCompany(Table, row, Query.CrossCompany, Query.CompanyRange)
                // Ranges on one field are alternatives; ranges on different fields all apply.
                && byField.All(g => g.All(r => r.Value.Trim().Length == 0)
                                   || g.Any(r => r.Value.Trim().Length > 0 && RangeMatcher.Match(s, r.Target.Field, XValue.Read(row, r.Target.Field, r.Target.Index), r.Value))));
        }
    }

    internal sealed class QbrObj : XObject
    {
        public readonly QbdsObj.FieldRef Target;
        public string Value = string.Empty;
        public QbrObj(QbdsObj.FieldRef target) { Target = target; }
        public override string ClassName => "QueryBuildRange";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "value":
                    if (args.Length > 0) Value = XValue.Str(args[0]);
                    return Value;
                // Only value() is handled; any other QueryBuildRange method throws in this stub.
                default: throw Unknown(ax, method);
            }
        }
    }

    internal static class Aggregate
    {
        // The SelectionField values the services send.
        public const int Avg = 0, Sum = 1, Min = 2, Max = 3, Count = 4, Database = 5;

        public static bool IsAggregate(int function) => function != Database;
    }

    internal sealed class FieldListObj : XObject
    {
        private readonly QbdsObj _owner;
        public readonly List<QbdsObj.FieldRef> Fields = new List<QbdsObj.FieldRef>();
        public FieldListObj(QbdsObj owner) { _owner = owner; }
        public override string ClassName => "QueryBuildFieldList";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            switch (method)
            {
                case "addfield":
                    {
                        var field = _owner.Ref(ax, _owner.Table, Arg(args, 0));
                        if (args.Length > 1) field.Function = XValue.Int(args[1]);
                        Fields.Add(field);
                        return null;
                    }
                default: throw Unknown(ax, method);
            }
        }
    }

    internal sealed class QueryRunObj : XObject
    {
        private readonly QueryObj _query;
        private List<Dictionary<QbdsObj, Row>> _result;
        private int _pos = -1;
        private bool _paging;
        private long _pageStart, _pageCount;

        public QueryRunObj(QueryObj query) { _query = query; }
        public override string ClassName => "QueryRun";

        public override object Invoke(Axapta ax, string method, object[] args)
        {
            var s = ax.Session;
            switch (method)
            {
                case "next":
                    if (_result == null) _result = Run(s);
                    if (_pos < _result.Count) _pos++;
                    return _pos < _result.Count;
                case "get":
                    {
                        int tableId = XValue.Int(Arg(args, 0));
                        int occurrence = args.Length > 1 ? XValue.Int(args[1]) : 1;
                        var ds = _query.DataSources.Where(d => d.Table.Id == tableId).Skip(Math.Max(occurrence, 1) - 1).FirstOrDefault();
                        if (ds == null) throw s.Error(string.Format("Table id {0} (occurrence {1}) is not in the query.", tableId, occurrence));
                        var record = new AxaptaRecord(ax, ds.Table);
                        Row row = null;
                        if (_result != null && _pos >= 0 && _pos < _result.Count) _result[_pos].TryGetValue(ds, out row);
                        record.Load(row, false);
                        return record;
                    }
                case "enablepositionpaging":
                    _paging = args.Length == 0 || XValue.Bool(args[0]);
                    return _paging;
                case "addpagerange":
                    // (starting position counted from 1, number of records)
                    _pageStart = XValue.Long(Arg(args, 0));
                    _pageCount = XValue.Long(Arg(args, 1));
                    return null;
                // Only next, get and the two position-paging calls are handled; any other QueryRun
                // method throws here.
                default: throw Unknown(ax, method);
            }
        }

        private List<Dictionary<QbdsObj, Row>> Run(AxSession s)
        {
            var root = _query.Root;
            if (root == null) throw s.Error("The query has no data source.");
            var tuples = root.Candidates(s).Select(r => new Dictionary<QbdsObj, Row> { { root, r } }).ToList();
            tuples = Expand(s, root, tuples);

            var groupKeys = _query.DataSources.SelectMany(d => (d.OrderMode == 1 ? d.Sorts : new List<QbdsObj.FieldRef>()).Concat(d.GroupBys)
                                                                .Select(f => new KeyValuePair<QbdsObj, QbdsObj.FieldRef>(d, f))).ToList();
            bool aggregates = _query.DataSources.Any(d => d.Fields.Fields.Any(f => Aggregate.IsAggregate(f.Function)));
            if (groupKeys.Count > 0 || aggregates)
                tuples = Group(s, _query.DataSources, tuples, groupKeys);
            else
                tuples = Sort(tuples, _query.DataSources.SelectMany(d => d.Sorts.Select(f => new KeyValuePair<QbdsObj, QbdsObj.FieldRef>(d, f))).ToList());

            if (_paging && _pageCount > 0)
                tuples = tuples.Skip((int)Math.Max(0, _pageStart - 1)).Take((int)_pageCount).ToList();
            return tuples;
        }

        /// <summary>Joins the children of a data source into each tuple, by their join modes.</summary>
        private static List<Dictionary<QbdsObj, Row>> Expand(AxSession s, QbdsObj ds, List<Dictionary<QbdsObj, Row>> tuples)
        {
            foreach (var child in ds.Children)
            {
                var candidates = child.Candidates(s).ToList();
                var next = new List<Dictionary<QbdsObj, Row>>();
                foreach (var tuple in tuples)
                {
                    var parentRow = tuple[ds];
                    var matches = parentRow == null ? new List<Row>() : candidates.Where(r => child.Joins(s, parentRow, r)).ToList();
                    switch (child.JoinMode)
                    {
                        case 2:   // exists join
                            if (matches.Count > 0) next.Add(With(tuple, child, null));
                            break;
                        case 3:   // not exists join
                            if (matches.Count == 0) next.Add(With(tuple, child, null));
                            break;
                        case 1:   // outer join
                            if (matches.Count == 0)
                            {
                                next.AddRange(Expand(s, child, new List<Dictionary<QbdsObj, Row>> { With(tuple, child, null) }));
                                break;
                            }
                            goto default;
                        default:  // inner join
                            foreach (var m in matches)
                                next.AddRange(Expand(s, child, new List<Dictionary<QbdsObj, Row>> { With(tuple, child, m) }));
                            break;
                    }
                }
                tuples = next;
            }
            return tuples;
        }

        private static Dictionary<QbdsObj, Row> With(Dictionary<QbdsObj, Row> tuple, QbdsObj ds, Row row)
        {
            return new Dictionary<QbdsObj, Row>(tuple) { [ds] = row };
        }

        private static object Value(Dictionary<QbdsObj, Row> tuple, QbdsObj ds, QbdsObj.FieldRef f)
        {
            Row row;
            tuple.TryGetValue(ds, out row);
            return XValue.Read(row, f.Field, f.Index);
        }

        private static List<Dictionary<QbdsObj, Row>> Sort(List<Dictionary<QbdsObj, Row>> tuples, List<KeyValuePair<QbdsObj, QbdsObj.FieldRef>> keys)
        {
            if (keys.Count == 0) return tuples;
            var indexed = tuples.Select((t, i) => new { t, i }).ToList();
            indexed.Sort((a, b) =>
            {
                foreach (var k in keys)
                {
                    int c = XValue.Compare(Value(a.t, k.Key, k.Value), Value(b.t, k.Key, k.Value));
                    if (c != 0) return k.Value.Descending ? -c : c;
                }
                return a.i.CompareTo(b.i);
            });
            return indexed.Select(x => x.t).ToList();
        }

        /// <summary>
        /// One tuple per group of equal group-by values. Each data source's row holds its group-by
        /// fields and its aggregated fields; its other fields stay empty.
        /// </summary>
        private static List<Dictionary<QbdsObj, Row>> Group(AxSession s, List<QbdsObj> dataSources, List<Dictionary<QbdsObj, Row>> tuples, List<KeyValuePair<QbdsObj, QbdsObj.FieldRef>> keys)
        {
            var groups = new List<List<Dictionary<QbdsObj, Row>>>();
            foreach (var tuple in Sort(tuples, keys))
            {
                var last = groups.LastOrDefault();
                if (last != null && keys.All(k => XValue.Compare(Value(last[0], k.Key, k.Value), Value(tuple, k.Key, k.Value)) == 0))
                    last.Add(tuple);
                else
                    groups.Add(new List<Dictionary<QbdsObj, Row>> { tuple });
            }
            if (groups.Count == 0 && keys.Count == 0) groups.Add(new List<Dictionary<QbdsObj, Row>>());

            var result = new List<Dictionary<QbdsObj, Row>>();
            foreach (var group in groups)
            {
                var tuple = new Dictionary<QbdsObj, Row>();
                foreach (var ds in dataSources)
                    tuple[ds] = new Row(StringComparer.OrdinalIgnoreCase) { ["RecId"] = 0L };
                foreach (var k in keys)
                    Put(tuple, k.Key, k.Value, group.Count > 0 ? Value(group[0], k.Key, k.Value) : null);
                foreach (var ds in dataSources)
                    foreach (var f in ds.Fields.Fields.Where(f => Aggregate.IsAggregate(f.Function)))
                        Put(tuple, ds, f, Compute(s, group, ds, f));
                result.Add(tuple);
            }
            return result;
        }

        private static void Put(Dictionary<QbdsObj, Row> tuple, QbdsObj ds, QbdsObj.FieldRef f, object value)
        {
            Row row;
            if (!tuple.TryGetValue(ds, out row) || row == null)
                tuple[ds] = row = new Row(StringComparer.OrdinalIgnoreCase) { ["RecId"] = 0L };
            if (value != null) row[f.Index > 1 ? f.Field.Name + "[" + f.Index + "]" : f.Field.Name] = value;
        }

        private static object Compute(AxSession s, List<Dictionary<QbdsObj, Row>> group, QbdsObj ds, QbdsObj.FieldRef f)
        {
            var values = group.Where(t => t.ContainsKey(ds) && t[ds] != null).Select(t => Value(t, ds, f)).ToList();
            switch (f.Function)
            {
                case Aggregate.Count:
                    return XValue.ToFieldType(s.Store, f.Field, (long)values.Count);
                case Aggregate.Min:
                case Aggregate.Max:
                    {
                        if (values.Count == 0) return XValue.Default(f.Field);
                        var best = values[0];
                        foreach (var v in values.Skip(1))
                        {
                            int c = XValue.Compare(v, best);
                            if (f.Function == Aggregate.Min ? c < 0 : c > 0) best = v;
                        }
                        return best;
                    }
                default:   // Sum, Avg
                    {
                        decimal sum = values.Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                        decimal result = f.Function == Aggregate.Avg ? (values.Count == 0 ? 0 : sum / values.Count) : sum;
                        return XValue.ToFieldType(s.Store, f.Field, f.Field.Type == "Integer" || f.Field.Type == "Int64" ? Math.Round(result) : result);
                    }
            }
        }
    }

    /// <summary>
    /// The X++ query range syntax on one field: "a,b" (either), "!a" (not a; several negations
    /// all apply), "a..b", "..b", "a..", "&lt;a", "&gt;a", "&lt;=a", "&gt;=a", wildcards * and ?
    /// on text, and "\"text\"" for a literal. Text compares without regard to case.
    /// </summary>
    internal static class RangeMatcher
    {
        public static bool Match(AxSession s, FieldDef field, object value, string range)
        {
            range = (range ?? string.Empty).Trim();
            if (range.Length == 0) return true;
            if (range.StartsWith("(", StringComparison.Ordinal))
                throw s.Error("Query range '" + range + "': extended (expression) ranges are not supported by the AX stand-in.");
            bool anyPositive = false, positiveHit = false;
            foreach (var part in Split(range))
            {
                string p = part.Trim();
                if (p.Length == 0) continue;
                bool negated = p.StartsWith("!", StringComparison.Ordinal);
                if (negated) p = p.Substring(1).Trim();
                bool hit = MatchOne(s, field, value, p);
                if (negated)
                {
                    if (hit) return false;
                }
                else
                {
                    anyPositive = true;
                    positiveHit |= hit;
                }
            }
            return !anyPositive || positiveHit;
        }

        private static IEnumerable<string> Split(string range)
        {
            var sb = new StringBuilder();
            bool quoted = false;
            foreach (char c in range)
            {
                if (c == '"') quoted = !quoted;
                if (c == ',' && !quoted)
                {
                    yield return sb.ToString();
                    sb.Clear();
                }
                else sb.Append(c);
            }
            yield return sb.ToString();
        }

        private static bool IsText(FieldDef f) => f.Type == "String" || f.Type == "VarString" || f.Type == "RString";

        private static object Literal(AxSession s, FieldDef field, string text)
        {
            return IsText(field) ? text : XValue.ToFieldType(s.Store, field, text);
        }

        private static bool MatchOne(AxSession s, FieldDef field, object value, string p)
        {
            if (p == "*") return true;
            if (p.Length >= 2 && p.StartsWith("\"", StringComparison.Ordinal) && p.EndsWith("\"", StringComparison.Ordinal))
                return XValue.Compare(value, Literal(s, field, p.Substring(1, p.Length - 2))) == 0;
            int dots = p.IndexOf("..", StringComparison.Ordinal);
            if (dots >= 0)
            {
                string from = p.Substring(0, dots).Trim(), to = p.Substring(dots + 2).Trim();
                return (from.Length == 0 || XValue.Compare(value, Literal(s, field, from)) >= 0)
                    && (to.Length == 0 || XValue.Compare(value, Literal(s, field, to)) <= 0);
            }
            foreach (var op in new[] { "<=", ">=", "<", ">" })
            {
                if (!p.StartsWith(op, StringComparison.Ordinal)) continue;
                int c = XValue.Compare(value, Literal(s, field, p.Substring(op.Length).Trim()));
                switch (op)
                {
                    case "<=": return c <= 0;
                    case ">=": return c >= 0;
                    case "<": return c < 0;
                    default: return c > 0;
                }
            }
            if (IsText(field) && (p.IndexOf('*') >= 0 || p.IndexOf('?') >= 0))
            {
                string pattern = "^" + Regex.Escape(p).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                return Regex.IsMatch(XValue.Str(value), pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            return XValue.Compare(value, Literal(s, field, p)) == 0;
        }
    }
}
