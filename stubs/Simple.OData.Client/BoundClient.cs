// Stand-in for Simple.OData.Client's fluent IBoundClient<T>: For(...) with Filter/Select/Expand/Set/Action,
// then FindEntriesAsync (with server paging), UpdateEntryAsync or ExecuteAsSingleAsync. Like the original,
// the calls change the bound client itself, so their return value may be ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.OData.Edm;
using Newtonsoft.Json.Linq;

namespace Simple.OData.Client
{
    /// <summary>
    /// Only part of Simple.OData.Client's IBoundClient&lt;T&gt; is declared here: members of the
    /// library interface such as Key, Top, Skip, OrderBy, InsertEntryAsync and DeleteEntryAsync are
    /// absent, and only the dictionary-typed client is implemented.
    /// </summary>
    public interface IBoundClient<T> where T : class
    {
        /// <summary>Adds an OData $filter expression; several calls are joined with "and".</summary>
        IBoundClient<T> Filter(string filter);

        /// <summary>Selects properties; "Nav/Prop" selects Prop of the expanded navigation Nav.</summary>
        IBoundClient<T> Select(params string[] columns);

        /// <summary>Expands navigation properties; "A/B" expands B inside A.</summary>
        IBoundClient<T> Expand(params string[] associations);

        /// <summary>Values for UpdateEntryAsync, or parameters for an action.</summary>
        IBoundClient<T> Set(IDictionary<string, object> value);

        /// <summary>Calls the named action bound to the collection.</summary>
        IBoundClient<T> Action(string actionName);

        Task<IEnumerable<T>> FindEntriesAsync(ODataFeedAnnotations annotations);

        Task<IEnumerable<T>> FindEntriesAsync(Uri annotatedUri, ODataFeedAnnotations annotations);

        /// <summary>Updates (PATCH) every entry the filter finds with the values given to Set; gives the last one.</summary>
        Task<T> UpdateEntryAsync();

        Task<T> ExecuteAsSingleAsync();
    }

    internal class BoundClient : IBoundClient<IDictionary<string, object>>
    {
        private readonly ODataClient _client;
        private readonly string _collection;
        private readonly List<string> _filters = new List<string>();
        private readonly List<string> _selects = new List<string>();
        private readonly List<string> _expands = new List<string>();
        private IDictionary<string, object> _values;
        private string _action;

        internal BoundClient(ODataClient client, string collection)
        {
            _client = client;
            _collection = collection;
        }

        public IBoundClient<IDictionary<string, object>> Filter(string filter)
        {
            if (!string.IsNullOrWhiteSpace(filter)) _filters.Add(filter);
            return this;
        }

        public IBoundClient<IDictionary<string, object>> Select(params string[] columns)
        {
            _selects.AddRange(columns.Where(c => !string.IsNullOrEmpty(c) && !_selects.Contains(c)));
            return this;
        }

        public IBoundClient<IDictionary<string, object>> Expand(params string[] associations)
        {
            _expands.AddRange(associations.Where(a => !string.IsNullOrEmpty(a) && !_expands.Contains(a)));
            return this;
        }

        public IBoundClient<IDictionary<string, object>> Set(IDictionary<string, object> value)
        {
            _values = value;
            return this;
        }

        public IBoundClient<IDictionary<string, object>> Action(string actionName)
        {
            _action = actionName;
            return this;
        }

        public async Task<IEnumerable<IDictionary<string, object>>> FindEntriesAsync(ODataFeedAnnotations annotations)
        {
            var model = await _client.GetModelAsync().ConfigureAwait(false);
            return await ReadFeedAsync(BuildQueryUri(model), model, annotations).ConfigureAwait(false);
        }

        public async Task<IEnumerable<IDictionary<string, object>>> FindEntriesAsync(Uri annotatedUri, ODataFeedAnnotations annotations)
        {
            var model = await _client.GetModelAsync().ConfigureAwait(false);
            var uri = annotatedUri.IsAbsoluteUri ? annotatedUri : new Uri(_client.BaseUri, annotatedUri);
            return await ReadFeedAsync(uri, model, annotations).ConfigureAwait(false);
        }

        public async Task<IDictionary<string, object>> UpdateEntryAsync()
        {
            if (_values == null) throw new InvalidOperationException("Set(...) must give the values to update.");
            var model = await _client.GetModelAsync().ConfigureAwait(false);
            var set = ODataClient.RequireEntitySet(model, _collection);

            // Find what the filter matches (following the service's paging), then update each by its key.
            var matches = new List<IDictionary<string, object>>();
            var annotations = new ODataFeedAnnotations();
            matches.AddRange(await ReadFeedAsync(BuildQueryUri(model), model, annotations).ConfigureAwait(false));
            while (annotations.NextPageLink != null)
            {
                matches.AddRange(await ReadFeedAsync(annotations.NextPageLink, model, annotations).ConfigureAwait(false));
            }

            IDictionary<string, object> last = null;
            foreach (var entry in matches)
            {
                last = await _client.PatchAsync(set, entry, _values, true).ConfigureAwait(false);
            }
            return last;
        }

        public async Task<IDictionary<string, object>> ExecuteAsSingleAsync()
        {
            var model = await _client.GetModelAsync().ConfigureAwait(false);
            if (_action == null) throw new InvalidOperationException("Action(...) must name the action to run.");

            var set = EdmJson.FindEntitySet(model, _collection);
            var action = FindAction(model, set);
            var segment = ODataClient.EntitySetSegment(set, _collection) + "/" +
                          Uri.EscapeDataString(action == null ? _action : action.FullName());
            var body = new JObject();
            if (_values != null)
            {
                foreach (var kvp in _values)
                {
                    var parameter = action == null ? null : action.FindParameter(kvp.Key);
                    body[kvp.Key] = EdmJson.ToJson(kvp.Value, parameter == null ? null : parameter.Type);
                }
            }

            var response = await _client.SendAsync(HttpMethod.Post, new Uri(_client.BaseUri, segment), body, null).ConfigureAwait(false);
            var result = response.Body as JObject;
            if (result == null) return null;

            IEdmStructuredType returnType = null;
            if (action != null && action.ReturnType != null)
            {
                var definition = action.ReturnType.Definition;
                var collection = definition as IEdmCollectionType;
                returnType = (collection != null ? collection.ElementType.Definition : definition) as IEdmStructuredType;
            }

            JToken value;
            if (result.TryGetValue("value", out value))
            {
                if (value is JArray)
                {
                    var first = ((JArray)value).FirstOrDefault() as JObject;
                    return first == null ? null : EdmJson.ReadEntry(first, returnType);
                }
                // A primitive result comes back as the single value of the dictionary.
                var primitive = action == null || action.ReturnType == null ? null : action.ReturnType;
                return new Dictionary<string, object> { { "value", EdmJson.ReadValue(value, primitive) } };
            }
            return EdmJson.ReadEntry(result, returnType);
        }

        private IEdmAction FindAction(IEdmModel model, IEdmEntitySet set)
        {
            var actions = model.SchemaElements.OfType<IEdmAction>().Where(a => a.Name == _action).ToList();
            if (set != null)
            {
                var bound = actions.FirstOrDefault(a => a.IsBound && a.Parameters.Any() &&
                    a.Parameters.First().Type.IsCollection() &&
                    a.Parameters.First().Type.AsCollection().ElementType().Definition.IsOrInheritsFrom(set.EntityType()));
                if (bound != null) return bound;
            }
            return actions.FirstOrDefault();
        }

        private async Task<IEnumerable<IDictionary<string, object>>> ReadFeedAsync(Uri uri, IEdmModel model, ODataFeedAnnotations annotations)
        {
            var set = EdmJson.FindEntitySet(model, _collection);
            var response = await _client.SendAsync(HttpMethod.Get, uri, null, null, notFoundIsEmpty: true).ConfigureAwait(false);
            var feed = response.Body as JObject;

            annotations.NextPageLink = null;
            var entries = new List<IDictionary<string, object>>();
            if (feed == null) return entries;

            JToken next;
            if (feed.TryGetValue("@odata.nextLink", out next) && next.Type == JTokenType.String)
            {
                var link = new Uri((string)next, UriKind.RelativeOrAbsolute);
                annotations.NextPageLink = link.IsAbsoluteUri ? link : new Uri(_client.BaseUri, link);
            }

            JToken value;
            if (feed.TryGetValue("value", out value) && value is JArray)
            {
                foreach (var item in (JArray)value)
                {
                    entries.Add(EdmJson.ReadEntry((JObject)item, set == null ? null : set.EntityType()));
                }
            }
            else
            {
                // A single entity (e.g. a key lookup) is one entry.
                entries.Add(EdmJson.ReadEntry(feed, set == null ? null : set.EntityType()));
            }
            return entries;
        }

        private Uri BuildQueryUri(IEdmModel model)
        {
            var set = EdmJson.FindEntitySet(model, _collection);
            var options = new List<string>();
            if (_filters.Count > 0)
            {
                var filter = _filters.Count == 1 ? _filters[0] : string.Join(" and ", _filters.Select(f => "(" + f + ")"));
                options.Add("$filter=" + Uri.EscapeDataString(filter));
            }

            // Paths become nested options: Select("A/x") with Expand("A/B") gives $expand=A($select=x;$expand=B).
            var root = new ExpandNode();
            foreach (var expand in _expands)
            {
                var node = root;
                foreach (var segment in expand.Split('/')) node = node.Child(segment);
            }
            foreach (var select in _selects)
            {
                var parts = select.Split('/');
                var node = root;
                for (int i = 0; i < parts.Length - 1; i++) node = node.Child(parts[i]);
                if (!node.Selects.Contains(parts[parts.Length - 1])) node.Selects.Add(parts[parts.Length - 1]);
            }
            if (root.Selects.Count > 0) options.Add("$select=" + Uri.EscapeDataString(string.Join(",", root.Selects)));
            if (root.Children.Count > 0) options.Add("$expand=" + Uri.EscapeDataString(root.FormatChildren()));

            var text = ODataClient.EntitySetSegment(set, _collection);
            if (options.Count > 0) text += "?" + string.Join("&", options);
            return new Uri(_client.BaseUri, text);
        }

        private class ExpandNode
        {
            public readonly List<string> Selects = new List<string>();
            public readonly List<KeyValuePair<string, ExpandNode>> Children = new List<KeyValuePair<string, ExpandNode>>();

            public ExpandNode Child(string name)
            {
                foreach (var child in Children)
                {
                    if (child.Key == name) return child.Value;
                }
                var node = new ExpandNode();
                Children.Add(new KeyValuePair<string, ExpandNode>(name, node));
                return node;
            }

            public string FormatChildren()
            {
                return string.Join(",", Children.Select(c =>
                {
                    var inner = new List<string>();
                    if (c.Value.Selects.Count > 0) inner.Add("$select=" + string.Join(",", c.Value.Selects));
                    if (c.Value.Children.Count > 0) inner.Add("$expand=" + c.Value.FormatChildren());
                    return inner.Count == 0 ? c.Key : c.Key + "(" + string.Join(";", inner) + ")";
                }));
            }
        }
    }
}
