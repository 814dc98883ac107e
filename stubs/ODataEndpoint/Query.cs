// Part of the stand-in for the Dynamics 365 OData endpoint: query options ($select, $expand with nested
// options, $filter) applied to the rows of a set, and rows written as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ODataEndpoint
{
    /// <summary>
    /// Parses OData query options into a QueryOptions tree and applies it to rows. $expand items
    /// are split at top-level commas, and their bracketed options at semicolons outside quotes and
    /// brackets, and each item is parsed recursively. Query.Apply filters rows in their stored
    /// order, Related matches target rows on the navigation's key pairs, and Write builds JSON from
    /// the selected properties, expanding navigations through the same Apply and Write with the
    /// nested options.
    /// </summary>
    internal class QueryOptions
    {
        public List<string> Select;
        public List<KeyValuePair<string, QueryOptions>> Expand = new List<KeyValuePair<string, QueryOptions>>();
        public Expr Filter;

        public static QueryOptions Parse(IEnumerable<KeyValuePair<string, string>> options)
        {
            var result = new QueryOptions();
            foreach (var option in options)
            {
                var value = option.Value;
                switch (option.Key)
                {
                    case "$select":
                        result.Select = SplitTopLevel(value, ',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                        if (result.Select.Contains("*")) result.Select = null;
                        break;
                    case "$expand":
                        foreach (var item in SplitTopLevel(value, ','))
                        {
                            var text = item.Trim();
                            var open = text.IndexOf('(');
                            if (open < 0)
                            {
                                result.Expand.Add(new KeyValuePair<string, QueryOptions>(text, new QueryOptions()));
                                continue;
                            }
                            if (!text.EndsWith(")")) throw new ODataError(400, "Bad $expand item '" + text + "'.");
                            var inner = SplitTopLevel(text.Substring(open + 1, text.Length - open - 2), ';')
                                .Where(o => o.Trim().Length > 0)
                                .Select(o =>
                                {
                                    var eq = o.IndexOf('=');
                                    if (eq < 0) throw new ODataError(400, "Bad $expand option '" + o + "'.");
                                    return new KeyValuePair<string, string>(o.Substring(0, eq).Trim(), o.Substring(eq + 1));
                                });
                            result.Expand.Add(new KeyValuePair<string, QueryOptions>(text.Substring(0, open).Trim(), Parse(inner)));
                        }
                        break;
                    case "$filter":
                        result.Filter = ODataEndpoint.Filter.Parse(value);
                        break;
                    case "$format":
                    // $skiptoken is ignored and Apply never pages, so all matching rows come back
                    // at once, unlike the real endpoint, which can page large results.
                    case "$skiptoken":
                        break;
                    default:
                        // Other system options are refused; custom options (e.g. cross-company=true) are ignored.
                        if (option.Key.StartsWith("$")) throw new ODataError(501, "The query option '" + option.Key + "' is not supported.");
                        break;
                }
            }
            return result;
        }

        public static List<string> SplitTopLevel(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool inString = false;
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\'') inString = !inString;
                else if (inString) continue;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == separator && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }
    }

    internal static class Query
    {
        public static IEnumerable<Dictionary<string, object>> Related(DataStore store, Dictionary<string, object> row, NavigationDef nav)
        {
            var target = store.Set(nav.Target);
            return target.Rows.Where(candidate => nav.On.All(pair =>
            {
                object local, remote;
                row.TryGetValue(pair.Key, out local);
                candidate.TryGetValue(pair.Value, out remote);
                return local != null && remote != null && Filter.Compare(local, remote) == 0;
            }));
        }

        /// <summary>Filtered rows, in the data file's order.</summary>
        public static List<Dictionary<string, object>> Apply(DataStore store, EntitySetDef set, IEnumerable<Dictionary<string, object>> rows, QueryOptions options)
        {
            var result = rows;
            if (options.Filter != null)
            {
                result = result.Where(row => Filter.Truth(options.Filter.Eval(new Context { Store = store, Set = set, Row = row })));
            }
            return result.ToList();
        }

        public static JObject Write(DataStore store, EntitySetDef set, Dictionary<string, object> row, QueryOptions options)
        {
            var json = new JObject();
            if (options.Select != null)
            {
                foreach (var name in options.Select)
                {
                    if (set.Property(name) == null && set.Navigation(name) == null)
                    {
                        throw new ODataError(400, string.Format("Could not find a property named '{0}' on type '{1}.{2}'.", name, store.Namespace, set.EntityType));
                    }
                }
            }
            foreach (var property in set.Properties)
            {
                if (options.Select != null && !options.Select.Contains(property.Name)) continue;
                object value;
                row.TryGetValue(property.Name, out value);
                json[property.Name] = DataStore.ToJson(value);
            }
            foreach (var expand in options.Expand)
            {
                var nav = set.Navigation(expand.Key);
                if (nav == null)
                {
                    throw new ODataError(400, string.Format("Could not find a navigation property named '{0}' on type '{1}.{2}'.", expand.Key, store.Namespace, set.EntityType));
                }
                var target = store.Set(nav.Target);
                var related = Apply(store, target, Related(store, row, nav), expand.Value);
                if (nav.Collection)
                {
                    json[nav.Name] = new JArray(related.Select(r => Write(store, target, r, expand.Value)));
                }
                else
                {
                    var single = related.FirstOrDefault();
                    json[nav.Name] = single == null ? (JToken)JValue.CreateNull() : Write(store, target, single, expand.Value);
                }
            }
            return json;
        }
    }
}
