// Stand-in for Simple.OData.Client's ODataClient/IODataClient: an OData v4 client over HttpClient that
// reads the service's $metadata (CSDL, through Microsoft.OData.Edm's CsdlReader) to type the values it
// reads and writes and to find entity keys.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Simple.OData.Client
{
    /// <summary>
    /// Sends OData v4 requests over one shared HttpClient and loads the service's CSDL model once
    /// per base URI into a static cache. EdmJson uses that model to type request and response
    /// bodies, and the client uses it to build keyed entity URLs. Insert posts to the set, update
    /// sends PATCH to the entity URL, and delete sends DELETE to it; each of these first awaits the
    /// cached model. A metadata load that is found failed is removed from the cache, so a later
    /// call asks the service again. Non-success responses throw WebRequestException, except for an
    /// allowed not-found, which gives an empty response.
    /// </summary>
    public interface IODataClient
    {
        /// <summary>
        /// This interface declares only five members, while the library's IODataClient declares
        /// many more, such as the generic For&lt;T&gt; and the FindEntries and FindEntry methods.
        /// </summary>
        IBoundClient<IDictionary<string, object>> For(string collectionName);

        Task<IDictionary<string, object>> InsertEntryAsync(string collection, IDictionary<string, object> entryData, bool resultRequired = true);

        Task<IDictionary<string, object>> UpdateEntryAsync(string collection, IDictionary<string, object> entryKey, IDictionary<string, object> entryData, bool resultRequired = true);

        Task DeleteEntryAsync(string collection, IDictionary<string, object> entryKey);

        Task<T> GetMetadataAsync<T>();
    }

    public class ODataClient : IODataClient
    {
        private static readonly HttpClient SharedHttp = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private static readonly ConcurrentDictionary<string, Task<MetadataEntry>> MetadataCache = new ConcurrentDictionary<string, Task<MetadataEntry>>();

        public ODataClient(ODataClientSettings settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            if (settings.BaseUri == null) throw new ArgumentException("ODataClientSettings.BaseUri is not set.", "settings");
            Settings = settings;
            var root = settings.BaseUri.AbsoluteUri;
            BaseUri = new Uri(root.EndsWith("/") ? root : root + "/");
        }

        internal ODataClientSettings Settings { get; private set; }

        internal Uri BaseUri { get; private set; }

        public IBoundClient<IDictionary<string, object>> For(string collectionName)
        {
            return new BoundClient(this, collectionName);
        }

        public async Task<IDictionary<string, object>> InsertEntryAsync(string collection, IDictionary<string, object> entryData, bool resultRequired = true)
        {
            var model = await GetModelAsync().ConfigureAwait(false);
            var set = EdmJson.FindEntitySet(model, collection);
            var body = EdmJson.WriteEntry(entryData, set == null ? null : set.EntityType());
            var response = await SendAsync(HttpMethod.Post, new Uri(BaseUri, EntitySetSegment(set, collection)), body,
                resultRequired ? "return=representation" : "return=minimal").ConfigureAwait(false);

            if (!resultRequired) return null;
            if (response.Body != null) return EdmJson.ReadEntry((JObject)response.Body, set == null ? null : set.EntityType());
            return new Dictionary<string, object>(entryData);
        }

        public async Task<IDictionary<string, object>> UpdateEntryAsync(string collection, IDictionary<string, object> entryKey, IDictionary<string, object> entryData, bool resultRequired = true)
        {
            var model = await GetModelAsync().ConfigureAwait(false);
            var set = RequireEntitySet(model, collection);
            return await PatchAsync(set, entryKey, entryData, resultRequired).ConfigureAwait(false);
        }

        public async Task DeleteEntryAsync(string collection, IDictionary<string, object> entryKey)
        {
            var model = await GetModelAsync().ConfigureAwait(false);
            var set = RequireEntitySet(model, collection);
            await SendAsync(HttpMethod.Delete, EntityUri(set, entryKey), null, null).ConfigureAwait(false);
        }

        /// <summary>T is IEdmModel: the parsed CSDL.</summary>
        public async Task<T> GetMetadataAsync<T>()
        {
            var entry = await GetMetadataEntryAsync().ConfigureAwait(false);
            if (typeof(T).IsAssignableFrom(typeof(IEdmModel)) && typeof(T) != typeof(object)) return (T)entry.Model;
            throw new NotSupportedException("Metadata is available as IEdmModel, not " + typeof(T).FullName + ".");
        }

        internal async Task<IDictionary<string, object>> PatchAsync(IEdmEntitySet set, IDictionary<string, object> entryKey, IDictionary<string, object> entryData, bool resultRequired)
        {
            var body = EdmJson.WriteEntry(entryData, set.EntityType());
            var response = await SendAsync(new HttpMethod("PATCH"), EntityUri(set, entryKey), body,
                resultRequired ? "return=representation" : "return=minimal").ConfigureAwait(false);
            if (!resultRequired) return null;
            if (response.Body != null) return EdmJson.ReadEntry((JObject)response.Body, set.EntityType());
            var merged = new Dictionary<string, object>(entryKey);
            foreach (var kvp in entryData) merged[kvp.Key] = kvp.Value;
            return merged;
        }

        internal Uri EntityUri(IEdmEntitySet set, IDictionary<string, object> entry)
        {
            var keys = set.EntityType().Key().ToList();
            if (keys.Count == 0) throw new InvalidOperationException("Entity set " + set.Name + " has no key in the service metadata.");
            var parts = new List<string>();
            foreach (var key in keys)
            {
                object value;
                if (!TryGetValue(entry, key.Name, out value))
                {
                    throw new InvalidOperationException("No value for key property " + key.Name + " of entity set " + set.Name + ".");
                }
                parts.Add(keys.Count == 1 ? EdmJson.FormatLiteral(value, key.Type) : key.Name + "=" + EdmJson.FormatLiteral(value, key.Type));
            }
            return new Uri(BaseUri, Uri.EscapeDataString(set.Name) + "(" + Uri.EscapeDataString(string.Join(",", parts)).Replace("%3D", "=").Replace("%2C", ",").Replace("%27", "'") + ")");
        }

        private static bool TryGetValue(IDictionary<string, object> entry, string name, out object value)
        {
            if (entry.TryGetValue(name, out value)) return true;
            foreach (var kvp in entry)
            {
                if (string.Equals(kvp.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = kvp.Value;
                    return true;
                }
            }
            return false;
        }

        internal static string EntitySetSegment(IEdmEntitySet set, string collection)
        {
            return Uri.EscapeDataString(set == null ? collection : set.Name);
        }

        internal static IEdmEntitySet RequireEntitySet(IEdmModel model, string collection)
        {
            var set = EdmJson.FindEntitySet(model, collection);
            if (set == null) throw new InvalidOperationException("Entity set " + collection + " is not in the service metadata.");
            return set;
        }

        internal async Task<IEdmModel> GetModelAsync()
        {
            return (await GetMetadataEntryAsync().ConfigureAwait(false)).Model;
        }

        private Task<MetadataEntry> GetMetadataEntryAsync()
        {
            var key = BaseUri.AbsoluteUri;
            var task = MetadataCache.GetOrAdd(key, k => LoadMetadataAsync());
            if (task.IsFaulted || task.IsCanceled)
            {
                // A failed load is not kept: the next call asks the service again.
                ((ICollection<KeyValuePair<string, Task<MetadataEntry>>>)MetadataCache).Remove(new KeyValuePair<string, Task<MetadataEntry>>(key, task));
                task = MetadataCache.GetOrAdd(key, k => LoadMetadataAsync());
            }
            return task;
        }

        private async Task<MetadataEntry> LoadMetadataAsync()
        {
            var response = await SendAsync(HttpMethod.Get, new Uri(BaseUri, "$metadata"), null, null, "application/xml").ConfigureAwait(false);
            IEdmModel model;
            using (var reader = XmlReader.Create(new StringReader(response.Text)))
            {
                model = CsdlReader.Parse(reader);
            }
            return new MetadataEntry { Model = model };
        }

        internal async Task<ODataResponse> SendAsync(HttpMethod method, Uri uri, JToken body, string prefer, string accept = "application/json;odata.metadata=minimal", bool notFoundIsEmpty = false)
        {
            using (var request = new HttpRequestMessage(method, uri))
            {
                request.Headers.TryAddWithoutValidation("Accept", accept);
                request.Headers.TryAddWithoutValidation("OData-Version", "4.0");
                request.Headers.TryAddWithoutValidation("OData-MaxVersion", "4.0");
                if (prefer != null) request.Headers.TryAddWithoutValidation("Prefer", prefer);
                if (body != null)
                {
                    request.Content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
                }
                if (Settings.BeforeRequest != null) Settings.BeforeRequest(request);

                using (var cts = new CancellationTokenSource(Settings.RequestTimeout))
                using (var response = await SharedHttp.SendAsync(request, cts.Token).ConfigureAwait(false))
                {
                    var text = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        if (notFoundIsEmpty && response.StatusCode == HttpStatusCode.NotFound && Settings.IgnoreResourceNotFoundException)
                        {
                            return new ODataResponse { Status = response.StatusCode, Text = text };
                        }
                        throw new WebRequestException(response.ReasonPhrase, response.StatusCode, text, uri);
                    }

                    var result = new ODataResponse { Status = response.StatusCode, Text = text };
                    if (accept.StartsWith("application/json") && !string.IsNullOrWhiteSpace(text))
                    {
                        result.Body = EdmJson.Parse(text);
                    }
                    return result;
                }
            }
        }

        internal class ODataResponse
        {
            public HttpStatusCode Status;
            public string Text;
            public JToken Body;
        }

        private class MetadataEntry
        {
            public IEdmModel Model;
        }
    }
}
