// Stand-in for the Dynamics 365 OData endpoint that part 078 (CyriRen.Atlas6.ServerServiceLibrary.OData)
// reads and writes through Simple.OData.Client. An OData v4 JSON service on loopback:
//   ODataEndpoint.exe [port, default 5078] [data file, default odata-data.json beside the exe] [bearer token]
// Service root: http://localhost:PORT/ (also answered under /data/, the Dynamics 365 F&O root).
//   GET    $metadata                          EDMX/CSDL from the data file's model
//   GET    Set?$filter&$select&$expand        server paging: @odata.nextLink with $skiptoken
//   POST   Set                                create (Prefer: return=minimal gives 204, else 201 with the entity)
//   PATCH  Set(key)                           update (204, or 200 with Prefer: return=representation)
//   DELETE Set(key)                           delete (204)
// Errors come as {"error":{"code","message","innererror":{"message","type","stacktrace"}}}. When a token is
// given, a request without "Authorization: Bearer TOKEN" gets 401. Changes live in memory until the process ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ODataEndpoint
{
    /// <summary>
    /// Loads the data file and renders $metadata once at start, then serves HttpListener requests
    /// strictly one at a time on a single loop. Handle checks the optional bearer token, strips an
    /// optional data/ prefix, decodes the query, and dispatches on the path: $metadata, a bound
    /// action POSTed to Set/Action, a feed GET or create POST on a set, or PATCH, MERGE or DELETE
    /// on Set(key). Handlers throw ODataError for client errors; Main turns those, and any other
    /// exception as a 500, into the JSON error body and always closes the response. The rows and
    /// the model sit in static fields shared by every request.
    /// </summary>
    internal static class Program
    {
        private static DataStore _store;
        private static string _metadata;
        private static string _token;

        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5078;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "odata-data.json");
            _token = args.Length > 2 ? args[2] : null;

            _store = DataStore.Load(dataFile);
            _metadata = Metadata.Write(_store);

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("ODataEndpoint listening on http://localhost:{0}/ ({1} entity sets from {2})", port, _store.Sets.Count, dataFile);

            while (listener.IsListening)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (ODataError error)
                {
                    WriteError(context.Response, error.Status, error.Message, "ODataEndpoint.ODataError");
                }
                catch (Exception ex)
                {
                    WriteError(context.Response, 500, ex.Message, ex.GetType().FullName);
                }
                finally
                {
                    try { context.Response.Close(); } catch (Exception) { }
                }
            }
            return 0;
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            response.Headers["OData-Version"] = "4.0";

            // Any request whose header equals this exact string passes, whereas the Dynamics 365
            // service validates a bearer token issued by Microsoft Entra ID.
            if (_token != null && request.Headers["Authorization"] != "Bearer " + _token)
            {
                response.Headers["WWW-Authenticate"] = "Bearer";
                throw new ODataError(401, "Authorization has been denied for this request.");
            }

            var raw = request.RawUrl;
            var question = raw.IndexOf('?');
            var rawPath = (question < 0 ? raw : raw.Substring(0, question)).TrimStart('/');
            var rawQuery = question < 0 ? string.Empty : raw.Substring(question + 1);
            var servicePath = "/";
            if (rawPath == "data" || rawPath.StartsWith("data/"))
            {
                servicePath = "/data/";
                rawPath = rawPath.Length > 5 ? rawPath.Substring(5) : string.Empty;
            }
            var baseUrl = "http://" + request.Url.Authority + servicePath;
            var resource = Uri.UnescapeDataString(rawPath);
            var query = rawQuery.Split('&').Where(p => p.Length > 0).Select(p =>
            {
                var eq = p.IndexOf('=');
                // Query strings are form-encoded: '+' is a space, a literal '+' comes as %2B.
                p = p.Replace('+', ' ');
                return eq < 0
                    ? new KeyValuePair<string, string>(Uri.UnescapeDataString(p), string.Empty)
                    : new KeyValuePair<string, string>(Uri.UnescapeDataString(p.Substring(0, eq)), Uri.UnescapeDataString(p.Substring(eq + 1)));
            }).ToList();
            var prefer = (request.Headers["Prefer"] ?? string.Empty).Split(',').Select(p => p.Trim()).ToList();

            if (resource == "$metadata")
            {
                RequireMethod(request, "GET");
                WriteText(response, 200, "application/xml", _metadata);
                return;
            }

            // Set, Set(key), Set/Action
            var open = resource.IndexOf('(');
            var slash = resource.IndexOf('/');
            var nameEnd = new[] { open, slash, resource.Length }.Where(i => i >= 0).Min();
            var set = _store.Set(resource.Substring(0, nameEnd));
            // An empty path, which an OData service answers with its service document, and
            // segments such as $batch find no set here and get 404.
            if (set == null) throw new ODataError(404, "Resource not found for the segment '" + resource.Substring(0, nameEnd) + "'.");
            var rest = resource.Substring(nameEnd);
            string keyText = null;
            if (rest.StartsWith("("))
            {
                var close = rest.LastIndexOf(')');
                if (close < 0) throw new ODataError(400, "Bad key predicate in '" + resource + "'.");
                keyText = rest.Substring(1, close - 1);
                rest = rest.Substring(close + 1);
            }
            if (rest.StartsWith("/") && keyText == null && request.HttpMethod == "POST")
            {
                var actionName = rest.Substring(1);
                if (actionName.StartsWith(_store.Namespace + ".")) actionName = actionName.Substring(_store.Namespace.Length + 1);
                var action = _store.Actions.FirstOrDefault(a => a.Name == actionName && a.BoundTo == set.Name);
                if (action != null)
                {
                    InvokeAction(response, baseUrl, action, ReadBody(request));
                    return;
                }
            }
            // Paths that go on past the set or key, such as Set/$count or Set(key)/Navigation, get
            // 404 here, though OData defines both.
            if (rest.Length > 0)
            {
                throw new ODataError(404, "Resource not found for the segment '" + rest.TrimStart('/') + "'.");
            }

            if (keyText == null)
            {
                switch (request.HttpMethod)
                {
                    case "GET":
                        var options = QueryOptions.Parse(query);
                        var rows = Query.Apply(_store, set, set.Rows, options);
                        WriteFeed(response, baseUrl, resource, query, set, rows, options, prefer);
                        return;
                    case "POST":
                        Create(response, baseUrl, set, ReadBody(request), prefer);
                        return;
                    default:
                        throw new ODataError(405, "The HTTP method '" + request.HttpMethod + "' is not allowed on an entity set.");
                }
            }

            var row = FindByKey(set, keyText);
            switch (request.HttpMethod)
            {
                case "PATCH":
                case "MERGE":
                    var changes = _store.ReadRow(set, ReadBody(request), false);
                    foreach (var key in set.Key)
                    {
                        if (changes.ContainsKey(key) && Filter.Compare(changes[key] ?? string.Empty, row[key] ?? string.Empty) != 0)
                        {
                            throw new ODataError(400, "The key property '" + key + "' cannot be changed.");
                        }
                    }
                    foreach (var change in changes) row[change.Key] = change.Value;
                    if (prefer.Contains("return=representation"))
                    {
                        var updated = Query.Write(_store, set, row, new QueryOptions());
                        updated.AddFirst(new JProperty("@odata.context", baseUrl + "$metadata#" + set.Name + "/$entity"));
                        response.Headers["Preference-Applied"] = "return=representation";
                        WriteJson(response, 200, updated);
                    }
                    else
                    {
                        response.StatusCode = 204;
                    }
                    return;
                case "DELETE":
                    set.Rows.Remove(row);
                    response.StatusCode = 204;
                    return;
                // GET of Set(key) and PUT reach this branch and get 405, while OData services
                // return the entity for such a GET and define PUT as a full replacement.
                default:
                    throw new ODataError(405, "The HTTP method '" + request.HttpMethod + "' is not allowed on an entity.");
            }
        }

        private static void RequireMethod(HttpListenerRequest request, string method)
        {
            if (request.HttpMethod != method) throw new ODataError(405, "The HTTP method '" + request.HttpMethod + "' is not allowed here.");
        }

        private static void WriteFeed(HttpListenerResponse response, string baseUrl, string resource, List<KeyValuePair<string, string>> query,
            EntitySetDef set, List<Dictionary<string, object>> rows, QueryOptions options, List<string> prefer)
        {
            var selected = rows;

            // Server-driven paging: $skiptoken is the offset into the filtered rows.
            int offset = 0;
            var token = query.FirstOrDefault(q => q.Key == "$skiptoken").Value;
            if (token != null && (!int.TryParse(token, out offset) || offset < 0)) throw new ODataError(400, "Invalid $skiptoken '" + token + "'.");
            int pageSize = _store.MaxPageSize;

            var feed = new JObject();
            var context = baseUrl + "$metadata#" + set.Name;
            if (options.Select != null) context += "(" + string.Join(",", options.Select) + ")";
            feed["@odata.context"] = context;
            feed["value"] = new JArray(selected.Skip(offset).Take(pageSize).Select(r => Query.Write(_store, set, r, options)));
            if (offset + pageSize < selected.Count)
            {
                var kept = query.Where(q => q.Key != "$skiptoken")
                    .Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value)).ToList();
                kept.Add("$skiptoken=" + (offset + pageSize).ToString(CultureInfo.InvariantCulture));
                feed["@odata.nextLink"] = baseUrl + Uri.EscapeDataString(resource) + "?" + string.Join("&", kept);
            }
            WriteJson(response, 200, feed);
        }

        private static void Create(HttpListenerResponse response, string baseUrl, EntitySetDef set, JObject body, List<string> prefer)
        {
            var row = _store.ReadRow(set, body, true);
            foreach (var key in set.Key)
            {
                if (row[key] != null && !(row[key] is string && (string)row[key] == string.Empty && !body.ContainsKey(key))) continue;
                var type = set.Property(key).Type;
                if (type == "Edm.Guid") row[key] = Guid.NewGuid();
                else if (type.StartsWith("Edm.Int")) row[key] = set.Rows.Select(r => r[key] as long? ?? 0).DefaultIfEmpty(0).Max() + 1;
                else throw new ODataError(400, "The key property '" + key + "' of '" + set.Name + "' must be given.");
            }
            if (set.Rows.Any(existing => set.Key.All(k => Filter.Compare(existing[k], row[k]) == 0)))
            {
                throw new ODataError(409, "A record with the key " + KeyPredicate(set, row) + " already exists in '" + set.Name + "'.");
            }
            set.Rows.Add(row);

            var location = baseUrl + Uri.EscapeDataString(set.Name) + "(" + EscapeKey(KeyPredicate(set, row)) + ")";
            response.Headers["Location"] = location;
            response.Headers["OData-EntityId"] = location;
            if (prefer.Contains("return=minimal"))
            {
                response.Headers["Preference-Applied"] = "return=minimal";
                response.StatusCode = 204;
                return;
            }
            var entity = Query.Write(_store, set, row, new QueryOptions());
            entity.AddFirst(new JProperty("@odata.context", baseUrl + "$metadata#" + set.Name + "/$entity"));
            WriteJson(response, 201, entity);
        }

        private static void InvokeAction(HttpListenerResponse response, string baseUrl, ActionDef action, JObject body)
        {
            foreach (var given in body.Properties())
            {
                if (!action.Parameters.Any(p => p.Key == given.Name))
                {
                    throw new ODataError(400, "The parameter '" + given.Name + "' is not a parameter of action '" + action.Name + "'.");
                }
            }
            foreach (var parameter in action.Parameters)
            {
                JToken value;
                if (!body.TryGetValue(parameter.Key, out value)) throw new ODataError(400, "The parameter '" + parameter.Key + "' of action '" + action.Name + "' is missing.");
                var type = parameter.Value.StartsWith("Collection(") ? parameter.Value.Substring(11, parameter.Value.Length - 12) : parameter.Value;
                var items = parameter.Value.StartsWith("Collection(") ? (value as JArray ?? throw new ODataError(400, "The parameter '" + parameter.Key + "' must be an array.")).ToList() : new List<JToken> { value };
                foreach (var item in items)
                {
                    // Each value must convert to the declared type (enum members by name or number).
                    _store.FromJson(item, new PropertyDef { Name = parameter.Key, Type = type });
                }
            }

            var values = ((JArray)body[action.Join]).Select(v => v.Type == JTokenType.Null ? string.Empty : (string)v).Where(v => !string.IsNullOrEmpty(v));
            WriteJson(response, 200, new JObject
            {
                ["@odata.context"] = baseUrl + "$metadata#" + action.ReturnType,
                ["value"] = string.Join(action.Separator, values),
            });
        }

        private static Dictionary<string, object> FindByKey(EntitySetDef set, string keyText)
        {
            var parts = Filter.ParseKey(keyText);
            var wanted = new Dictionary<string, object>();
            if (parts.Count == 1 && parts[0].Key == null && set.Key.Count == 1)
            {
                wanted[set.Key[0]] = parts[0].Value;
            }
            else
            {
                foreach (var part in parts)
                {
                    if (part.Key == null || !set.Key.Contains(part.Key)) throw new ODataError(400, "Bad key predicate '" + keyText + "' for '" + set.Name + "'.");
                    wanted[part.Key] = part.Value;
                }
            }
            if (wanted.Count != set.Key.Count) throw new ODataError(400, "The key predicate '" + keyText + "' does not give every key property of '" + set.Name + "'.");

            var row = set.Rows.FirstOrDefault(r => wanted.All(w => r[w.Key] != null && w.Value != null && Filter.Compare(r[w.Key], w.Value) == 0));
            if (row == null) throw new ODataError(404, "No record in '" + set.Name + "' has the key (" + keyText + ").");
            return row;
        }

        private static string KeyPredicate(EntitySetDef set, Dictionary<string, object> row)
        {
            return string.Join(",", set.Key.Select(k =>
            {
                var value = row[k];
                string literal;
                if (value is string)
                {
                    var type = set.Property(k).Type;
                    var quoted = "'" + ((string)value).Replace("'", "''") + "'";
                    literal = type == "Edm.String" ? quoted : _store.Namespace + "." + type.Substring(type.LastIndexOf('.') + 1) + quoted;
                }
                else
                {
                    literal = ((JValue)DataStore.ToJson(value)).ToString(CultureInfo.InvariantCulture).ToLowerInvariantIfBool(value);
                }
                return set.Key.Count == 1 ? literal : k + "=" + literal;
            }));
        }

        /// <summary>Escapes a key predicate for a URL path, keeping its = , ' readable.</summary>
        private static string EscapeKey(string predicate)
        {
            return Uri.EscapeDataString(predicate).Replace("%3D", "=").Replace("%2C", ",").Replace("%27", "'");
        }

        private static string ToLowerInvariantIfBool(this string text, object value)
        {
            return value is bool ? text.ToLowerInvariant() : text;
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            string text;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            try
            {
                using (var json = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                {
                    var body = JToken.ReadFrom(json) as JObject;
                    if (body == null) throw new ODataError(400, "The request body must be a JSON object.");
                    return body;
                }
            }
            catch (JsonException ex)
            {
                throw new ODataError(400, "The request body is not valid JSON: " + ex.Message);
            }
        }

        private static void WriteJson(HttpListenerResponse response, int status, JObject body)
        {
            WriteText(response, status, "application/json; odata.metadata=minimal; charset=utf-8", body.ToString(Formatting.None));
        }

        private static void WriteText(HttpListenerResponse response, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteError(HttpListenerResponse response, int status, string message, string type)
        {
            try
            {
                WriteJson(response, status, new JObject
                {
                    ["error"] = new JObject
                    {
                        ["code"] = status.ToString(CultureInfo.InvariantCulture),
                        ["message"] = message,
                        ["innererror"] = new JObject { ["message"] = message, ["type"] = type, ["stacktrace"] = string.Empty },
                    },
                });
            }
            catch (Exception)
            {
                // The client has gone; nothing more can be said to it.
            }
        }
    }
}
