// Stand-in for the HubSpot CRM v3 API: /crm/v3/objects (list with limit/after paging, read,
// search with filterGroups/sorts, create, update, archive), /crm/v3/properties and /crm/v3/schemas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace HubSpotApi
{
    internal class V3Api
    {
        private readonly DataStore _store;

        public V3Api(DataStore store)
        {
            _store = store;
        }

        /// <summary>Routes what follows /crm/v3; null when no endpoint matches.</summary>
        public Response Route(Request request, string[] s)
        {
            if (s.Length == 0)
            {
                return null;
            }

            string m = request.Method;
            switch (s[0])
            {
                case "objects":
                    if (s.Length == 2 && m == "GET") return List(request, Object(s[1]));
                    if (s.Length == 2 && m == "POST") return Create(request, Object(s[1]));
                    if (s.Length == 3 && s[2] == "search" && m == "POST") return Search(request, Object(s[1]));
                    if (s.Length == 3 && m == "GET") return Read(request, Object(s[1]), s[2]);
                    if (s.Length == 3 && m == "PATCH") return Update(request, Object(s[1]), s[2]);
                    if (s.Length == 3 && m == "DELETE") return Archive(Object(s[1]), s[2]);
                    return null;
                case "properties":
                    if (s.Length == 2 && m == "GET")
                    {
                        var obj = Object(s[1]);
                        return Response.Json(new JObject { ["results"] = new JArray(obj.PropertyDefinitions.Select(p => Property(obj, p))) });
                    }

                    if (s.Length == 3 && m == "GET")
                    {
                        var obj = Object(s[1]);
                        var def = obj.FindProperty(s[2]);
                        if (def == null)
                        {
                            throw new ApiException(404, "OBJECT_NOT_FOUND", "Unable to find property " + s[2] + " for object type " + obj.ObjectTypeId);
                        }

                        return Response.Json(Property(obj, def));
                    }

                    return null;
                case "schemas":
                    if (s.Length == 1 && m == "GET")
                    {
                        // Like HubSpot, the list holds the portal's custom object types only.
                        return Response.Json(new JObject { ["results"] = new JArray(_store.Objects.Where(o => o.Custom).Select(Schema)) });
                    }

                    if (s.Length == 2 && m == "GET") return Response.Json(Schema(Object(s[1])));
                    return null;
            }

            return null;
        }

        private HubObject Object(string key)
        {
            var obj = _store.FindObject(key);
            if (obj == null)
            {
                throw new ApiException(400, "VALIDATION_ERROR", "Unable to infer object type from: " + key);
            }

            return obj;
        }

        private static long ParseId(string text)
        {
            if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long id))
            {
                throw new ApiException(404, "OBJECT_NOT_FOUND", "Object not found. objectId are usually numeric.");
            }

            return id;
        }

        private static int Limit(int limit, int max)
        {
            if (limit < 1 || limit > max)
            {
                throw new ApiException(400, "VALIDATION_ERROR", "limit must be between 1 and " + max + ", was " + limit);
            }

            return limit;
        }

        private static int After(string after)
        {
            if (string.IsNullOrEmpty(after))
            {
                return 0;
            }

            if (!int.TryParse(after, NumberStyles.Integer, CultureInfo.InvariantCulture, out int start) || start < 0)
            {
                throw new ApiException(400, "VALIDATION_ERROR", "Invalid paging cursor after=" + after);
            }

            return start;
        }

        /// <summary>
        /// Properties of a record in the answer: those asked for (null when the record has no
        /// value), else the type's default ones; the create/modify dates and hs_object_id always.
        /// </summary>
        private static List<string> Selected(HubObject obj, List<string> asked)
        {
            var names = asked.Count > 0 ? asked.Where(n => obj.FindProperty(n) != null).ToList() : new List<string>(obj.DefaultProperties);
            foreach (var n in new[] { obj.CreatedProperty, obj.ModifiedProperty, "hs_object_id" })
            {
                if (!names.Contains(n))
                {
                    names.Add(n);
                }
            }

            return names;
        }

        public static JObject Record(HubObject obj, HubRecord r, List<string> names)
        {
            var props = new JObject();
            foreach (var n in names)
            {
                props[n] = obj.Get(r, n);
            }

            var json = new JObject
            {
                ["id"] = r.Id.ToString(CultureInfo.InvariantCulture),
                ["properties"] = props,
                ["createdAt"] = DataStore.Iso(obj.Created(r)),
                ["updatedAt"] = DataStore.Iso(obj.Modified(r)),
                ["archived"] = r.Archived,
            };
            if (r.Archived && r.ArchivedAt.HasValue)
            {
                json["archivedAt"] = DataStore.Iso(r.ArchivedAt.Value);
            }

            return json;
        }

        private static JObject Page(Request request, HubObject obj, List<HubRecord> matches, int start, int limit, List<string> names, bool withTotal)
        {
            var page = matches.Skip(start).Take(limit).ToList();
            var json = new JObject();
            if (withTotal)
            {
                json["total"] = matches.Count;
            }

            json["results"] = new JArray(page.Select(r => Record(obj, r, names)));
            if (start + page.Count < matches.Count)
            {
                string next = (start + page.Count).ToString(CultureInfo.InvariantCulture);
                var nextJson = new JObject { ["after"] = next };
                if (!withTotal)
                {
                    nextJson["link"] = request.LinkWith("after", next);
                }

                json["paging"] = new JObject { ["next"] = nextJson };
            }

            return json;
        }

        private Response List(Request request, HubObject obj)
        {
            int limit = Limit(request.QueryInt("limit", 10), 100);
            int start = After(request.Query("after"));
            var names = Selected(obj, request.QueryList("properties"));
            var records = obj.Ordered(request.QueryBool("archived"));
            return Response.Json(Page(request, obj, records, start, limit, names, false));
        }

        private Response Read(Request request, HubObject obj, string idText)
        {
            var record = obj.FindRecord(ParseId(idText), request.QueryBool("archived"));
            if (record == null)
            {
                throw new ApiException(404, "OBJECT_NOT_FOUND", "resource not found");
            }

            return Response.Json(Record(obj, record, Selected(obj, request.QueryList("properties"))));
        }

        private static IEnumerable<KeyValuePair<string, string>> BodyProperties(Request request)
        {
            var props = request.Body()["properties"] as JObject;
            if (props == null)
            {
                throw new ApiException(400, "VALIDATION_ERROR", "Invalid input JSON: \"properties\" is required");
            }

            return props.Properties().Select(p => new KeyValuePair<string, string>(p.Name, p.Value.Type == JTokenType.Null ? null : p.Value.ToString()));
        }

        private Response Create(Request request, HubObject obj)
        {
            var values = Values.Validate(obj, BodyProperties(request));
            var missing = obj.RequiredProperties.Where(n => !values.ContainsKey(n) || values[n] == null).ToList();
            if (missing.Count > 0)
            {
                throw new ApiException(400, "VALIDATION_ERROR", "Missing required properties: " + string.Join(", ", missing));
            }

            var record = new HubRecord { Id = obj.Records.Count == 0 ? 1 : obj.Records.Max(r => r.Id) + 1 };
            record.Properties[obj.CreatedProperty] = DataStore.Iso(DateTime.UtcNow);
            Values.Apply(obj, record, values);
            obj.Records.Add(record);
            return Response.Json(Record(obj, record, Selected(obj, values.Keys.ToList())), 201);
        }

        private Response Update(Request request, HubObject obj, string idText)
        {
            var record = obj.FindRecord(ParseId(idText), false);
            if (record == null)
            {
                throw new ApiException(404, "OBJECT_NOT_FOUND", "resource not found");
            }

            var values = Values.Validate(obj, BodyProperties(request));
            Values.Apply(obj, record, values);
            return Response.Json(Record(obj, record, Selected(obj, values.Keys.ToList())));
        }

        private Response Archive(HubObject obj, string idText)
        {
            // Archiving a record that is not there (or is archived already) also answers 204.
            var record = obj.FindRecord(ParseId(idText), false);
            if (record != null)
            {
                record.Archived = true;
                record.ArchivedAt = DateTime.UtcNow;
            }

            return Response.NoContent();
        }

        /// <summary>
        /// POST .../search: filterGroups are ORed, the filters inside one group ANDed; "query" looks
        /// for the text in the default properties; sorts order the matches, else by id.
        /// </summary>
        private Response Search(Request request, HubObject obj)
        {
            var body = request.Body();
            int limit = Limit((int?)body["limit"] ?? 10, 200);
            int start = After((string)body["after"]);
            var asked = ((body["properties"] as JArray) ?? new JArray()).Select(t => (string)t).ToList();
            var names = Selected(obj, asked);

            var groups = ((body["filterGroups"] as JArray) ?? new JArray()).Cast<JObject>().ToList();
            string query = (string)body["query"];
            var matches = obj.Ordered(false).Where(r =>
                (groups.Count == 0 || groups.Any(g => ((g["filters"] as JArray) ?? new JArray()).Cast<JObject>().All(f => Matches(obj, r, f))))
                && (string.IsNullOrEmpty(query) || obj.DefaultProperties.Any(n => (obj.Get(r, n) ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)))
                .ToList();

            var sorts = (body["sorts"] as JArray) ?? new JArray();
            if (sorts.Count > 0)
            {
                matches.Sort((a, b) =>
                {
                    foreach (var sort in sorts)
                    {
                        string name;
                        bool descending;
                        if (sort.Type == JTokenType.String)
                        {
                            name = ((string)sort).TrimStart('-');
                            descending = ((string)sort).StartsWith("-", StringComparison.Ordinal);
                        }
                        else
                        {
                            name = (string)sort["propertyName"];
                            descending = string.Equals((string)sort["direction"], "DESCENDING", StringComparison.OrdinalIgnoreCase);
                        }

                        string va = obj.Get(a, name), vb = obj.Get(b, name);
                        int c;
                        if (string.IsNullOrEmpty(va) || string.IsNullOrEmpty(vb))
                        {
                            // Records without a value come last in either direction.
                            c = string.IsNullOrEmpty(va) == string.IsNullOrEmpty(vb) ? 0 : (string.IsNullOrEmpty(va) ? 1 : -1);
                        }
                        else
                        {
                            c = (Values.Compare(obj.PropertyType(name), va, vb) ?? 0) * (descending ? -1 : 1);
                        }

                        if (c != 0)
                        {
                            return c;
                        }
                    }

                    return a.Id.CompareTo(b.Id);
                });
            }

            return Response.Json(Page(request, obj, matches, start, limit, names, true));
        }

        private static bool Matches(HubObject obj, HubRecord r, JObject filter)
        {
            string name = (string)filter["propertyName"];
            string op = ((string)filter["operator"] ?? "EQ").ToUpperInvariant();
            string type = obj.PropertyType(name);
            string actual = obj.Get(r, name);
            string value = (string)filter["value"];
            bool has = !string.IsNullOrEmpty(actual);
            switch (op)
            {
                case "EQ": return has && Values.Compare(type, actual, value) == 0;
                case "NEQ": return !has || Values.Compare(type, actual, value) != 0;
                case "LT": return Values.Compare(type, actual, value) < 0;
                case "LTE": return Values.Compare(type, actual, value) <= 0;
                case "GT": return Values.Compare(type, actual, value) > 0;
                case "GTE": return Values.Compare(type, actual, value) >= 0;
                case "BETWEEN":
                    return Values.Compare(type, actual, value) >= 0 && Values.Compare(type, actual, (string)filter["highValue"]) <= 0;
                case "IN":
                case "NOT_IN":
                    var list = ((filter["values"] as JArray) ?? new JArray()).Select(t => (string)t);
                    bool inList = has && list.Any(v => Values.Compare(type, actual, v) == 0);
                    return op == "IN" ? inList : !inList;
                case "HAS_PROPERTY": return has;
                case "NOT_HAS_PROPERTY": return !has;
                case "CONTAINS_TOKEN":
                case "NOT_CONTAINS_TOKEN":
                    // A token is a word of the value; '*' in the filter value matches any characters.
                    var pattern = new Regex("^" + Regex.Escape(value ?? "").Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
                    bool contains = has && (pattern.IsMatch(actual) || Regex.Split(actual, @"[^\p{L}\p{N}_@.-]+").Any(t => pattern.IsMatch(t)));
                    return op == "CONTAINS_TOKEN" ? contains : !contains;
                default:
                    throw new ApiException(400, "VALIDATION_ERROR", "Unknown filter operator: " + op);
            }
        }

        public static JObject Property(HubObject obj, JObject def)
        {
            var json = new JObject
            {
                ["name"] = def["name"],
                ["label"] = def["label"],
                ["type"] = def["type"],
                ["fieldType"] = def["fieldType"],
                ["description"] = def["description"] ?? "",
                ["groupName"] = def["groupName"],
                ["options"] = def["options"] ?? new JArray(),
                ["displayOrder"] = def["displayOrder"] ?? -1,
                ["calculated"] = false,
                ["externalOptions"] = false,
                ["hasUniqueValue"] = def["hasUniqueValue"] ?? false,
                ["hidden"] = def["hidden"] ?? false,
                ["hubspotDefined"] = !obj.Custom,
                ["modificationMetadata"] = new JObject
                {
                    ["archivable"] = true,
                    ["readOnlyDefinition"] = !obj.Custom,
                    ["readOnlyValue"] = def["readOnly"] ?? false,
                },
                ["formField"] = !((bool?)def["readOnly"] ?? false),
                ["archived"] = false,
            };
            return json;
        }

        private JObject Schema(HubObject obj)
        {
            var first = obj.Records.Count == 0 ? DateTime.UtcNow : obj.Records.Min(r => obj.Created(r));
            return new JObject
            {
                ["id"] = obj.ObjectTypeId.Contains("-") ? obj.ObjectTypeId.Substring(obj.ObjectTypeId.IndexOf('-') + 1) : obj.ObjectTypeId,
                ["objectTypeId"] = obj.ObjectTypeId,
                ["name"] = obj.Name,
                ["fullyQualifiedName"] = obj.FullyQualifiedName,
                ["labels"] = new JObject { ["singular"] = obj.Singular, ["plural"] = obj.Plural },
                ["primaryDisplayProperty"] = obj.PrimaryDisplayProperty,
                ["requiredProperties"] = new JArray(obj.RequiredProperties),
                ["searchableProperties"] = new JArray(obj.DefaultProperties),
                ["secondaryDisplayProperties"] = new JArray(),
                ["properties"] = new JArray(obj.PropertyDefinitions.Select(p => Property(obj, p))),
                ["associations"] = new JArray(),
                ["metaType"] = obj.Custom ? "PORTAL_SPECIFIC" : "HUBSPOT",
                ["createdAt"] = DataStore.Iso(first),
                ["updatedAt"] = DataStore.Iso(first),
                ["archived"] = false,
            };
        }
    }
}
