// Stand-in for the MDX engine of SQL Server Analysis Services: parses and evaluates the MDX subset
// the Atlas OLAP service generates (SELECT ... ON COLUMNS/ROWS, NON EMPTY, sets, crossjoin "*",
// Order, Filter, sub-selects in FROM, CurrentMember.Name, .Value, InStr/Left/Right, comparisons)
// against the cube model, and writes the result as an XMLA cell set (Format Multidimensional) or
// as the flattened rowset (Format Tabular).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SsasXmla
{
    /// <summary>A member: a measure, the All member of a dimension, or a dimension member by name.</summary>
    internal sealed class MemberRef
    {
        public string Hierarchy;      // "[Measures]" or "[Dim].[Dim]"
        public DimensionDef Dimension;  // null for measures
        public MeasureDef Measure;      // set for measures
        public string Name;             // member name, null for the All member

        public bool IsAll { get { return Measure == null && Name == null; } }
        public string UniqueName { get { return Measure != null ? Measure.UniqueName : Name == null ? Dimension.AllMemberUniqueName : Dimension.MemberUniqueName(Name); } }
        public string Caption { get { return Measure != null ? Measure.Name : Name ?? "All"; } }
        public string LevelName { get { return Measure != null ? "[Measures].[MeasuresLevel]" : Name == null ? Dimension.AllLevelUniqueName : Dimension.LevelUniqueName; } }
        public int LevelNumber { get { return Measure != null || Name == null ? 0 : 1; } }
        public bool Same(MemberRef o) { return o != null && Hierarchy == o.Hierarchy && string.Equals(UniqueName, o.UniqueName, StringComparison.OrdinalIgnoreCase); }
    }

    internal sealed class TupleRef
    {
        public readonly List<MemberRef> Members = new List<MemberRef>();
        public TupleRef() { }
        public TupleRef(IEnumerable<MemberRef> members) { Members.AddRange(members); }
        public MemberRef Get(string hierarchy) { return Members.FirstOrDefault(m => m.Hierarchy == hierarchy); }
    }

    internal sealed class LevelRef { public DimensionDef Dimension; public bool All; }
    internal sealed class HierarchyRef { public DimensionDef Dimension; public bool Measures; }
    internal sealed class Keyword { public string Word; }

    /// <summary>A restriction of the cube space made by a sub-select: the facts and members inside the set.</summary>
    internal sealed class SubCube
    {
        public readonly List<List<TupleRef>> Sets = new List<List<TupleRef>>();

        public bool Fact(Dictionary<string, string> fact)
        {
            foreach (var set in Sets)
                if (!set.Any(t => t.Members.All(m => m.Measure != null || m.IsAll || (fact.ContainsKey(m.Dimension.Name) && string.Equals(fact[m.Dimension.Name], m.Name, StringComparison.OrdinalIgnoreCase)))))
                    return false;
            return true;
        }

        public bool Member(MemberRef member)
        {
            foreach (var set in Sets)
            {
                var onHierarchy = set.Select(t => t.Get(member.Hierarchy)).ToList();
                if (onHierarchy.All(m => m == null)) continue;
                if (!onHierarchy.Any(m => m != null && (m.IsAll || m.Same(member)))) return false;
            }
            return true;
        }
    }

    internal sealed class Node
    {
        public string Kind;   // set, tuple, call, chain, number, string, binary, unary, word
        public string Text;
        public List<Node> Items = new List<Node>();
        public List<string> Parts;
    }

    internal sealed class MdxQuery
    {
        public List<KeyValuePair<Node, bool>> Axes = new List<KeyValuePair<Node, bool>>();  // set, NON EMPTY
        public string CubeName;
        public MdxQuery Inner;
    }

    internal sealed class Parser
    {
        private readonly List<string> _t = new List<string>();
        private int _p;

        public Parser(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '[' || (c == '&' && i + 1 < text.Length && text[i + 1] == '['))
                {
                    var sb = new StringBuilder();
                    if (c == '&') { sb.Append('&'); i++; }
                    i++;
                    while (i < text.Length && !(text[i] == ']' && (i + 1 >= text.Length || text[i + 1] != ']')))
                    {
                        if (text[i] == ']') i++;
                        sb.Append(text[i]); i++;
                    }
                    i++;
                    _t.Add("[" + sb);
                    continue;
                }
                if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < text.Length && !(text[i] == c && (i + 1 >= text.Length || text[i + 1] != c)))
                    {
                        if (text[i] == c) i++;
                        sb.Append(text[i]); i++;
                    }
                    i++;
                    _t.Add("'" + sb);
                    continue;
                }
                if (char.IsDigit(c))
                {
                    int s = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                    _t.Add("#" + text.Substring(s, i - s));
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int s = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                    _t.Add(text.Substring(s, i - s));
                    continue;
                }
                if ((c == '<' || c == '>') && i + 1 < text.Length && (text[i + 1] == '=' || (c == '<' && text[i + 1] == '>')))
                {
                    _t.Add(text.Substring(i, 2)); i += 2; continue;
                }
                _t.Add(c.ToString()); i++;
            }
        }

        private string Peek(int o = 0) { return _p + o < _t.Count ? _t[_p + o] : ""; }
        private bool Is(string word, int o = 0) { return string.Equals(Peek(o), word, StringComparison.OrdinalIgnoreCase); }
        private string Next() { return _t[_p++]; }
        private void Expect(string word)
        {
            if (!Is(word)) throw new XmlaException(string.Format("Query (MDX): syntax error, '{0}' expected near '{1}'.", word, Peek().TrimStart('[', '#', '\'')));
            _p++;
        }

        public MdxQuery Query()
        {
            var q = ParseQuery();
            if (Is(";")) _p++;
            if (_p < _t.Count) throw new XmlaException("Query (MDX): syntax error near '" + Peek().TrimStart('[', '#', '\'') + "'.");
            return q;
        }

        private MdxQuery ParseQuery()
        {
            var q = new MdxQuery();
            Expect("SELECT");
            while (!Is("FROM"))
            {
                bool nonEmpty = false;
                if (Is("NON") && Is("EMPTY", 1)) { _p += 2; nonEmpty = true; }
                var set = Expr();
                Expect("ON");
                // The axis name is skipped, so axes are numbered in the order they are written,
                // and ON ROWS before ON COLUMNS makes the rows axis 0; in MDX the name fixes the
                // axis, and AXIS(n) is allowed, which here leaves the bracketed number behind and
                // fails with a syntax error.
                Next(); // COLUMNS / ROWS / 0 / 1
                q.Axes.Add(new KeyValuePair<Node, bool>(set, nonEmpty));
                if (Is(",")) _p++;
            }
            // No clause follows the cube name: a WHERE slicer ends in a syntax error in Query, as
            // a WITH section before SELECT does in Expect, where MDX accepts both.
            Expect("FROM");
            if (Is("("))
            {
                _p++;
                q.Inner = ParseQuery();
                Expect(")");
            }
            else
            {
                string cube = Next();
                if (!cube.StartsWith("[")) throw new XmlaException("Query (MDX): syntax error, cube name expected.");
                q.CubeName = cube.Substring(1);
            }
            return q;
        }

        /// <summary>
        /// The grammar knows only AND, the six comparisons, '*' and unary minus; '+', binary '-',
        /// '/' and ':' ranges end in a syntax error, and OR, NOT and XOR are read as bare words,
        /// not operators, though MDX has all of them.
        /// </summary>
        private Node Expr() { return And(); }

        private Node And()
        {
            var n = Compare();
            while (Is("AND")) { _p++; n = Bin("AND", n, Compare()); }
            return n;
        }

        private Node Compare()
        {
            var n = Multiplicative();
            while (new[] { "=", "<>", "<", ">", "<=", ">=" }.Contains(Peek())) { string op = Next(); n = Bin(op, n, Multiplicative()); }
            return n;
        }

        private Node Multiplicative()
        {
            var n = Unary();
            while (Is("*")) { string op = Next(); n = Bin(op, n, Unary()); }
            return n;
        }

        private Node Unary()
        {
            if (Is("-")) { _p++; return new Node { Kind = "unary", Text = "-", Items = { Unary() } }; }
            return Primary();
        }

        private static Node Bin(string op, Node a, Node b) { return new Node { Kind = "binary", Text = op, Items = { a, b } }; }

        private Node Primary()
        {
            string t = Peek();
            Node n;
            if (t == "{")
            {
                _p++;
                n = new Node { Kind = "set" };
                while (!Is("}")) { n.Items.Add(Expr()); if (Is(",")) _p++; }
                _p++;
            }
            else if (t == "(")
            {
                _p++;
                n = new Node { Kind = "tuple" };
                while (!Is(")")) { n.Items.Add(Expr()); if (Is(",")) _p++; }
                _p++;
                if (n.Items.Count == 1) n = n.Items[0];
            }
            else if (t.StartsWith("#")) { _p++; n = new Node { Kind = "number", Text = t.Substring(1) }; }
            else if (t.StartsWith("'")) { _p++; n = new Node { Kind = "string", Text = t.Substring(1) }; }
            else if (t.StartsWith("["))
            {
                n = new Node { Kind = "chain", Parts = new List<string> { Next() } };
            }
            else if (t.Length > 0 && (char.IsLetter(t[0]) || t[0] == '_'))
            {
                _p++;
                if (Is("("))
                {
                    _p++;
                    n = new Node { Kind = "call", Text = t.ToUpperInvariant() };
                    while (!Is(")")) { n.Items.Add(Expr()); if (Is(",")) _p++; }
                    _p++;
                }
                else n = new Node { Kind = "word", Text = t };
            }
            else throw new XmlaException("Query (MDX): syntax error near '" + t + "'.");

            // Member access: .[part], .&[key], .Word
            while (Is(".") && (Peek(1).StartsWith("[") || (Peek(1).Length > 0 && char.IsLetter(Peek(1)[0]))))
            {
                _p++;
                string part = Next();
                if (n.Kind == "chain" && part.StartsWith("[")) n.Parts.Add(part);
                else n = new Node { Kind = "call", Text = "." + part.ToUpperInvariant(), Items = { n } };
            }
            return n;
        }
    }

    internal sealed class Evaluator
    {
        private readonly CubeDef _cube;
        private readonly SubCube _sub;

        public Evaluator(CubeDef cube, SubCube sub) { _cube = cube; _sub = sub; }

        public object Eval(Node n, TupleRef context)
        {
            switch (n.Kind)
            {
                case "number": return double.Parse(n.Text, CultureInfo.InvariantCulture);
                case "string": return n.Text;
                case "word": return new Keyword { Word = n.Text.ToUpperInvariant() };
                case "chain": return Resolve(n.Parts);
                case "set":
                    {
                        var result = new List<TupleRef>();
                        foreach (var item in n.Items) result.AddRange(AsSet(Eval(item, context)));
                        return result;
                    }
                case "tuple":
                    {
                        var tuple = new TupleRef();
                        foreach (var item in n.Items) tuple.Members.AddRange(AsSet(Eval(item, context)).Single().Members);
                        return tuple;
                    }
                case "unary":
                    {
                        var v = Eval(n.Items[0], context);
                        return -Number(Scalar(v, context));
                    }
                case "binary": return Binary(n, context);
                case "call": return Call(n, context);
            }
            throw new XmlaException("Query (MDX): unsupported expression.");
        }

        private object Binary(Node n, TupleRef context)
        {
            if (n.Text == "AND") return Truth(Scalar(Eval(n.Items[0], context), context)) && Truth(Scalar(Eval(n.Items[1], context), context));
            var a = Eval(n.Items[0], context);
            var b = Eval(n.Items[1], context);
            if (n.Text == "*" && IsSetLike(a) && IsSetLike(b)) return CrossJoin(AsSet(a), AsSet(b));
            var x = Scalar(a, context);
            var y = Scalar(b, context);
            if (n.Text == "*") return Number(x) * Number(y);
            int cmp;
            if (x == null || y == null)
            {
                // An empty cell compares as 0 or as the empty string.
                if (x == null) x = y is string ? (object)"" : 0.0;
                if (y == null) y = x is string ? (object)"" : 0.0;
            }
            if (x is string || y is string) cmp = string.Compare(Text(x), Text(y), StringComparison.InvariantCultureIgnoreCase);
            else cmp = Number(x).CompareTo(Number(y));
            switch (n.Text)
            {
                case "=": return cmp == 0;
                case "<>": return cmp != 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                default: return cmp >= 0;
            }
        }

        private object Call(Node n, TupleRef context)
        {
            switch (n.Text)
            {
                case ".CURRENTMEMBER":
                    {
                        var h = Eval(n.Items[0], context) as HierarchyRef;
                        if (h == null) throw new XmlaException("Query (MDX): CurrentMember needs a hierarchy.");
                        string uname = h.Measures ? "[Measures]" : h.Dimension.HierarchyUniqueName;
                        return context.Get(uname) ?? Default(h);
                    }
                case ".NAME":
                    return AsMember(Eval(n.Items[0], context)).Caption;
                case ".VALUE":
                    return Scalar(Eval(n.Items[0], context), context);
                case "ORDER":
                    {
                        var set = AsSet(Eval(n.Items[0], context));
                        bool desc = n.Items.Count > 2 && Eval(n.Items[2], context) is Keyword && ((Keyword)Eval(n.Items[2], context)).Word.EndsWith("DESC");
                        var keyed = set.Select((t, i) => new { t, i, k = Scalar(Eval(n.Items[1], Merge(context, t)), context) }).ToList();
                        keyed.Sort((a, b) =>
                        {
                            int c = CompareValues(a.k, b.k);
                            if (desc) c = -c;
                            return c != 0 ? c : a.i.CompareTo(b.i);
                        });
                        return keyed.Select(k => k.t).ToList();
                    }
                case "FILTER":
                    {
                        var set = AsSet(Eval(n.Items[0], context));
                        return set.Where(t => Truth(Scalar(Eval(n.Items[1], Merge(context, t)), Merge(context, t)))).ToList();
                    }
                case "INSTR":
                    {
                        var args = n.Items.Select(i => Text(Scalar(Eval(i, context), context))).ToList();
                        int start = 1;
                        if (args.Count == 3) { start = (int)Number(args[0]); args.RemoveAt(0); }
                        int idx = args[0].IndexOf(args[1], start - 1, StringComparison.InvariantCultureIgnoreCase);
                        return (double)(idx + 1);
                    }
                case "LEFT":
                    {
                        string s = Text(Scalar(Eval(n.Items[0], context), context));
                        int len = (int)Number(Scalar(Eval(n.Items[1], context), context));
                        return s.Substring(0, Math.Min(len, s.Length));
                    }
                case "RIGHT":
                    {
                        string s = Text(Scalar(Eval(n.Items[0], context), context));
                        int len = (int)Number(Scalar(Eval(n.Items[1], context), context));
                        return s.Substring(Math.Max(0, s.Length - len));
                    }
            }
            // Only CurrentMember, Name, Value, Order, Filter, InStr, Left and Right exist here;
            // any other MDX function or property, such as Members, Children or CrossJoin, reaches
            // this error, though Analysis Services has them.
            throw new XmlaException("Query (MDX): the '" + n.Text.TrimStart('.') + "' function does not exist.");
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null && b == null) return 0;
            if (a == null) return -1;
            if (b == null) return 1;
            if (a is double && b is double) return ((double)a).CompareTo((double)b);
            return string.Compare(Text(a), Text(b), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>Resolves [Measures], [Measures].[M], [Dim], [Dim].[Hier], [Dim].[Hier].[Level],
        /// [Dim].[Hier].(&amp;)[member], [Dim].[Hier].[Level].(&amp;)[member].</summary>
        private object Resolve(List<string> parts)
        {
            var names = parts.Select(p => p.Substring(1)).ToList();
            string Fail() { throw new XmlaException("Query (MDX): the '" + string.Join(".", names.Select(x => "[" + x.TrimStart('&') + "]")) + "' member, level or hierarchy was not found in the cube."); }
            if (string.Equals(names[0], "Measures", StringComparison.OrdinalIgnoreCase))
            {
                if (names.Count == 1) return new HierarchyRef { Measures = true };
                var m = _cube.Measure(names[names.Count - 1].TrimStart('&'));
                if (m == null) Fail();
                return new MemberRef { Hierarchy = "[Measures]", Measure = m };
            }
            var dim = _cube.Dimension(names[0]);
            if (dim == null) Fail();
            int i = 1;
            if (names.Count > i && string.Equals(names[i], dim.Name, StringComparison.OrdinalIgnoreCase) && !names[i].StartsWith("&")) i++;
            if (names.Count == i) return new HierarchyRef { Dimension = dim };
            string part = names[i];
            if (names.Count == i + 1)
            {
                if (part == "(All)") return new LevelRef { Dimension = dim, All = true };
                if (string.Equals(part, dim.Name, StringComparison.OrdinalIgnoreCase)) return new LevelRef { Dimension = dim };
                if (string.Equals(part, "All", StringComparison.OrdinalIgnoreCase)) return new MemberRef { Hierarchy = dim.HierarchyUniqueName, Dimension = dim };
            }
            else if (names.Count == i + 2 && string.Equals(part, dim.Name, StringComparison.OrdinalIgnoreCase))
            {
                part = names[i + 1];
            }
            else Fail();
            // A key reference &[x] is matched against member names, as members here have only a
            // name; in Analysis Services &[...] names the member by its key, which can differ from
            // its name.
            string member = dim.Members.FirstOrDefault(x => string.Equals(x, part.TrimStart('&'), StringComparison.OrdinalIgnoreCase));
            if (member == null) Fail();
            return new MemberRef { Hierarchy = dim.HierarchyUniqueName, Dimension = dim, Name = member };
        }

        private MemberRef Default(HierarchyRef h)
        {
            if (h.Measures) return new MemberRef { Hierarchy = "[Measures]", Measure = _cube.Measures.First() };
            return new MemberRef { Hierarchy = h.Dimension.HierarchyUniqueName, Dimension = h.Dimension };
        }

        private List<TupleRef> LevelMembers(LevelRef level)
        {
            if (level.All) return new List<TupleRef> { Tuple(new MemberRef { Hierarchy = level.Dimension.HierarchyUniqueName, Dimension = level.Dimension }) };
            return level.Dimension.Members
                .Select(m => new MemberRef { Hierarchy = level.Dimension.HierarchyUniqueName, Dimension = level.Dimension, Name = m })
                .Where(_sub.Member).Select(Tuple).ToList();
        }

        private static TupleRef Tuple(MemberRef m) { return new TupleRef(new[] { m }); }

        private bool IsSetLike(object v) { return v is List<TupleRef> || v is TupleRef || v is MemberRef || v is LevelRef || v is HierarchyRef; }

        public List<TupleRef> AsSet(object v)
        {
            if (v is List<TupleRef>) return (List<TupleRef>)v;
            if (v is TupleRef) return new List<TupleRef> { (TupleRef)v };
            if (v is MemberRef) return new List<TupleRef> { Tuple((MemberRef)v) };
            if (v is LevelRef) return LevelMembers((LevelRef)v);
            if (v is HierarchyRef) return new List<TupleRef> { Tuple(Default((HierarchyRef)v)) };
            throw new XmlaException("Query (MDX): a set was expected.");
        }

        private static MemberRef AsMember(object v)
        {
            if (v is MemberRef) return (MemberRef)v;
            if (v is TupleRef && ((TupleRef)v).Members.Count == 1) return ((TupleRef)v).Members[0];
            throw new XmlaException("Query (MDX): a member was expected.");
        }

        private static List<TupleRef> CrossJoin(List<TupleRef> a, List<TupleRef> b)
        {
            return a.SelectMany(x => b.Select(y => new TupleRef(x.Members.Concat(y.Members)))).ToList();
        }

        public static TupleRef Merge(TupleRef context, TupleRef with)
        {
            var t = new TupleRef(context.Members.Where(m => with.Get(m.Hierarchy) == null));
            t.Members.AddRange(with.Members);
            return t;
        }

        /// <summary>A member or tuple in a scalar place is the cell at that coordinate.</summary>
        private object Scalar(object v, TupleRef context)
        {
            if (v is MemberRef || v is TupleRef) return CellValue(Merge(context, AsSet(v).Single()));
            if (v is Keyword) return ((Keyword)v).Word;
            if (v is List<TupleRef> || v is LevelRef || v is HierarchyRef) throw new XmlaException("Query (MDX): a value was expected, a set was found.");
            return v;
        }

        /// <summary>The sum of the tuple's measure (or the first measure) over the facts at its coordinates.</summary>
        public object CellValue(TupleRef tuple)
        {
            var measure = tuple.Get("[Measures]");
            var m = measure != null ? measure.Measure : _cube.Measures.First();
            var coordinates = tuple.Members.Where(x => x.Measure == null && !x.IsAll).ToDictionary(x => x.Dimension.Name, x => x.Name);
            if (coordinates.Count < tuple.Members.Count(x => x.Measure == null && !x.IsAll)) return null;
            return _cube.Aggregate(m, coordinates, _sub.Fact);
        }

        private static bool Truth(object v)
        {
            if (v == null) return false;
            if (v is bool) return (bool)v;
            if (v is double) return (double)v != 0;
            return !string.IsNullOrEmpty(v.ToString());
        }

        private static double Number(object v)
        {
            if (v == null) return 0;
            if (v is double) return (double)v;
            if (v is bool) return (bool)v ? 1 : 0;
            double d;
            return double.TryParse(v.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        private static string Text(object v)
        {
            if (v == null) return "";
            if (v is double) return ((double)v).ToString(CultureInfo.InvariantCulture);
            return v.ToString();
        }
    }

    internal static class Mdx
    {
        public static CellSetResult Execute(Catalog catalog, string statement, bool tabular)
        {
            var query = new Parser(statement).Query();
            var sub = new SubCube();
            var result = Run(catalog, query, sub);
            result.Tabular = tabular;
            return result;
        }

        private static CellSetResult Run(Catalog catalog, MdxQuery query, SubCube sub)
        {
            CubeDef cube;
            if (query.Inner != null)
            {
                // The sub-select is evaluated first; its axes restrict the space of the outer query.
                var inner = Run(catalog, query.Inner, sub);
                cube = inner.Cube;
                foreach (var axis in inner.Axes) sub.Sets.Add(axis);
            }
            else
            {
                cube = catalog.Cube(query.CubeName);
                if (cube == null)
                    throw new XmlaException("Query (MDX): the cube '" + query.CubeName + "' cannot be found.");
            }
            var evaluator = new Evaluator(cube, sub);
            var slicer = new TupleRef();
            var result = new CellSetResult { Cube = cube, Evaluator = evaluator, Slicer = slicer };
            foreach (var axis in query.Axes)
                result.Axes.Add(evaluator.AsSet(evaluator.Eval(axis.Key, slicer)));

            // NON EMPTY drops the positions whose cells across the other axes are all empty.
            for (int a = 0; a < query.Axes.Count; a++)
            {
                if (!query.Axes[a].Value) continue;
                var others = new List<TupleRef> { new TupleRef() };
                for (int o = 0; o < result.Axes.Count; o++)
                    if (o != a) others = others.SelectMany(x => result.Axes[o].Select(y => new TupleRef(x.Members.Concat(y.Members)))).ToList();
                result.Axes[a] = result.Axes[a].Where(t => others.Any(o => evaluator.CellValue(Evaluator.Merge(Evaluator.Merge(slicer, t), o)) != null)).ToList();
            }
            return result;
        }
    }
}
