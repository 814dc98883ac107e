// Stand-in for the HubSpot legacy endpoints that the HubSpot data service (076) reads with its
// hapikey: the property definitions (properties v1) and the paged record lists of contacts v1
// (vid-offset / has-more), companies v2 (offset / has-more) and deals v1 (offset / hasMore).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace HubSpotApi
{
    internal class LegacyApi
    {
        private readonly DataStore _store;

        public LegacyApi(DataStore store)
        {
            _store = store;
        }

        /// <summary>Routes a GET path; null when no endpoint matches.</summary>
        public Response Route(Request request, string[] s)
        {
            if (request.Method != "GET")
            {
                return null;
            }

            string path = string.Join("/", s);

            // /properties/v1/{objectType}/properties
            if (s.Length == 4 && s[0] == "properties" && s[1] == "v1" && s[3] == "properties")
            {
                var obj = Object(s[2]);
                return Response.Json(new JArray(obj.PropertyDefinitions.Select(Property)));
            }

            if (path == "contacts/v1/lists/all/contacts/all") return ContactsAll(request);
            if (path == "companies/v2/companies/paged") return Paged(request, Object("companies"), "companies", "has-more", "companyId", 250);
            if (path == "deals/v1/deal/paged") return Paged(request, Object("deals"), "deals", "hasMore", "dealId", 250);
            return null;
        }

        private HubObject Object(string name)
        {
            var obj = _store.FindObject(name);
            if (obj == null)
            {
                throw new ApiException(404, "OBJECT_NOT_FOUND", "Unknown object type: " + name);
            }

            return obj;
        }

        /// <summary>Properties asked for with repeated property=/properties= parameters, else the defaults.</summary>
        private static List<string> Asked(Request request, HubObject obj, string parameter)
        {
            var asked = request.QueryList(parameter);
            return asked.Count > 0 ? asked : new List<string>(obj.DefaultProperties);
        }

        /// <summary>
        /// Property values as the legacy endpoints give them: {"name": {"value": "..."}}, dates and
        /// date-times as Unix milliseconds, properties without a value left out.
        /// </summary>
        private static JObject Values(HubObject obj, HubRecord r, IEnumerable<string> names)
        {
            var props = new JObject();
            foreach (var n in names)
            {
                var value = obj.Get(r, n);
                if (value == null)
                {
                    continue;
                }

                string type = obj.PropertyType(n);
                if (type == "date" || type == "datetime")
                {
                    var t = DataStore.ParseTime(value);
                    value = t.HasValue ? DataStore.ToMillis(t.Value).ToString(CultureInfo.InvariantCulture) : value;
                }

                props[n] = new JObject { ["value"] = value };
            }

            return props;
        }

        /// <summary>
        /// All contacts in vid order: count (default 20, at most 100) from the first vid above
        /// vidOffset; "vid-offset" is the last vid given, to pass back for the next page.
        /// </summary>
        private Response ContactsAll(Request request)
        {
            var obj = Object("contacts");
            int count = Math.Min(Math.Max(request.QueryInt("count", 20), 1), 100);
            long vidOffset = request.QueryLong("vidOffset", 0);
            var names = Asked(request, obj, "property");
            var rest = obj.Ordered().Where(r => r.Id > vidOffset).ToList();
            var page = rest.Take(count).ToList();
            return Response.Json(new JObject
            {
                ["contacts"] = new JArray(page.Select(r => new JObject
                {
                    ["vid"] = r.Id,
                    ["canonical-vid"] = r.Id,
                    ["portal-id"] = _store.PortalId,
                    ["is-contact"] = true,
                    ["properties"] = Values(obj, r, names),
                })),
                ["has-more"] = rest.Count > page.Count,
                ["vid-offset"] = page.Count > 0 ? page.Last().Id : vidOffset,
            });
        }

        /// <summary>
        /// Companies v2 / deals v1 paged lists in id order: limit (default 100, at most
        /// maxLimit) from the first id above offset; "offset" is the last id given.
        /// </summary>
        private Response Paged(Request request, HubObject obj, string listName, string hasMoreName, string idName, int maxLimit)
        {
            int limit = Math.Min(Math.Max(request.QueryInt("limit", 100), 1), maxLimit);
            long offset = request.QueryLong("offset", 0);
            var names = Asked(request, obj, "properties");
            var rest = obj.Ordered().Where(r => r.Id > offset).ToList();
            var page = rest.Take(limit).ToList();
            return Response.Json(new JObject
            {
                [listName] = new JArray(page.Select(r => new JObject
                {
                    ["portalId"] = _store.PortalId,
                    [idName] = r.Id,
                    ["isDeleted"] = false,
                    ["properties"] = Values(obj, r, names),
                })),
                [hasMoreName] = rest.Count > page.Count,
                ["offset"] = page.Count > 0 ? page.Last().Id : offset,
            });
        }

        private static JObject Property(JObject def)
        {
            return new JObject
            {
                ["name"] = def["name"],
                ["label"] = def["label"],
                ["description"] = def["description"] ?? "",
                ["groupName"] = def["groupName"],
                ["type"] = def["type"],
                ["fieldType"] = def["fieldType"],
                ["options"] = def["options"] ?? new JArray(),
                ["hidden"] = def["hidden"] ?? false,
                ["deleted"] = false,
            };
        }
    }
}
