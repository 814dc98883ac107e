// Stand-in for HubSpot's legacy endpoints that take the hapikey: properties v1/v2, contacts v1
// (vid-offset / has-more paging), companies v2 and deals v1 (offset / has-more paging), their
// recently-modified lists, single-record reads, updates (POST/PUT) and deletes.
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

        /// <summary>Routes a legacy path; null when no endpoint matches.</summary>
        public Response Route(Request request, string[] s)
        {
            string m = request.Method;
            string path = string.Join("/", s);

            // /properties/v1|v2/{objectType}/properties[/named/{name}]
            if (s.Length >= 4 && s[0] == "properties" && (s[1] == "v1" || s[1] == "v2") && s[3] == "properties" && m == "GET")
            {
                var obj = Object(s[2]);
                if (s.Length == 4)
                {
                    return Response.Json(new JArray(obj.PropertyDefinitions.Select(p => Property(obj, p))));
                }

                if (s.Length == 6 && s[4] == "named")
                {
                    var def = obj.FindProperty(s[5]);
                    if (def == null)
                    {
                        throw new ApiException(404, "OBJECT_NOT_FOUND", "Property " + s[5] + " does not exist");
                    }

                    return Response.Json(Property(obj, def));
                }

                return null;
            }

            if (path == "contacts/v1/lists/all/contacts/all" && m == "GET") return ContactsAll(request);
            if (path == "contacts/v1/lists/recently_updated/contacts/recent" && m == "GET") return ContactsRecent(request);
            if (s.Length >= 4 && s[0] == "contacts" && s[1] == "v1" && s[2] == "contact" && s[3] == "vid")
            {
                var contacts = Object("contacts");
                if (s.Length == 6 && s[5] == "profile" && m == "GET") return Response.Json(Contact(contacts, Find(contacts, s[4], "contact"), null, true));
                if (s.Length == 6 && s[5] == "profile" && m == "POST")
                {
                    var record = Find(contacts, s[4], "contact");
                    Values.Apply(contacts, record, Values.Validate(contacts, BodyProperties(request, "property")));
                    return Response.NoContent();
                }

                if (s.Length == 5 && m == "DELETE")
                {
                    var record = Find(contacts, s[4], "contact");
                    Delete(record);
                    return Response.Json(new JObject { ["vid"] = record.Id, ["deleted"] = true, ["reason"] = "OK" });
                }

                return null;
            }

            if (s.Length >= 3 && s[0] == "companies" && s[1] == "v2" && s[2] == "companies")
            {
                var companies = Object("companies");
                if (s.Length == 4 && s[3] == "paged" && m == "GET") return Paged(request, companies, "companies", "has-more", "companyId", 250);
                if (s.Length == 5 && s[3] == "recent" && s[4] == "modified" && m == "GET") return Recent(request, companies, "companyId");
                if (s.Length == 4) return Single(request, companies, s[3], "companyId", "company", "companyId");
                return null;
            }

            if (s.Length >= 3 && s[0] == "deals" && s[1] == "v1" && s[2] == "deal")
            {
                var deals = Object("deals");
                if (s.Length == 4 && s[3] == "paged" && m == "GET") return Paged(request, deals, "deals", "hasMore", "dealId", 250);
                if (s.Length == 5 && s[3] == "recent" && s[4] == "modified" && m == "GET") return Recent(request, deals, "dealId");
                if (s.Length == 4) return Single(request, deals, s[3], "dealId", "deal", null);
                return null;
            }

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

        private static HubRecord Find(HubObject obj, string idText, string what)
        {
            HubRecord record = null;
            if (long.TryParse(idText, NumberStyles.Integer, CultureInfo.InvariantCulture, out long id))
            {
                record = obj.FindRecord(id, false);
            }

            if (record == null)
            {
                throw new ApiException(404, "OBJECT_NOT_FOUND", what + " does not exist");
            }

            return record;
        }

        private static void Delete(HubRecord record)
        {
            record.Archived = true;
            record.ArchivedAt = DateTime.UtcNow;
        }

        /// <summary>Update bodies: {"properties":[{"property"|"name": ..., "value": ...}]}.</summary>
        private static IEnumerable<KeyValuePair<string, string>> BodyProperties(Request request, string nameKey)
        {
            var list = request.Body()["properties"] as JArray;
            if (list == null)
            {
                throw new ApiException(400, "VALIDATION_ERROR", "Invalid input JSON: \"properties\" must be a list");
            }

            return list.Cast<JObject>().Select(p => new KeyValuePair<string, string>(
                (string)p[nameKey] ?? (string)p["name"] ?? (string)p["property"],
                p["value"] == null || p["value"].Type == JTokenType.Null ? null : p["value"].ToString()));
        }

        /// <summary>Properties asked for with repeated property=/properties= parameters, else the defaults.</summary>
        private static List<string> Asked(Request request, HubObject obj, string parameter)
        {
            var asked = request.QueryList(parameter);
            return asked.Count > 0 ? asked : new List<string>(obj.DefaultProperties);
        }

        private static JObject Values1(HubObject obj, HubRecord r, IEnumerable<string> names, bool withMeta)
        {
            var props = new JObject();
            long modified = DataStore.ToMillis(obj.Modified(r));
            foreach (var n in names)
            {
                var value = obj.Get(r, n);
                if (value == null)
                {
                    // The legacy endpoints leave out properties that have no value.
                    continue;
                }

                var legacyValue = Values.Legacy(obj.PropertyType(n), value);
                var entry = new JObject { ["value"] = legacyValue };
                if (withMeta)
                {
                    entry["timestamp"] = modified;
                    entry["source"] = "API";
                    entry["sourceId"] = null;
                    entry["versions"] = new JArray(new JObject { ["name"] = n, ["value"] = legacyValue, ["timestamp"] = modified, ["source"] = "API", ["sourceVids"] = new JArray() });
                }

                props[n] = entry;
            }

            return props;
        }

        private static IEnumerable<string> AllNames(HubObject obj)
        {
            return obj.PropertyDefinitions.Select(p => (string)p["name"]);
        }

        private JObject Contact(HubObject obj, HubRecord r, List<string> names, bool full)
        {
            var json = new JObject
            {
                ["addedAt"] = DataStore.ToMillis(obj.Created(r)),
                ["vid"] = r.Id,
                ["canonical-vid"] = r.Id,
                ["merged-vids"] = new JArray(),
                ["portal-id"] = _store.PortalId,
                ["is-contact"] = true,
                ["properties"] = Values1(obj, r, full ? AllNames(obj) : names, false),
            };
            string email = obj.Get(r, "email");
            json["identity-profiles"] = new JArray(new JObject
            {
                ["vid"] = r.Id,
                ["saved-at-timestamp"] = DataStore.ToMillis(obj.Modified(r)),
                ["deleted-changed-timestamp"] = 0,
                ["identities"] = email == null ? new JArray() : new JArray(new JObject { ["type"] = "EMAIL", ["value"] = email, ["timestamp"] = DataStore.ToMillis(obj.Created(r)), ["is-primary"] = true }),
            });
            return json;
        }

        private JObject Legacy(HubObject obj, HubRecord r, IEnumerable<string> names, string idName, bool associations)
        {
            var json = new JObject
            {
                ["portalId"] = _store.PortalId,
                [idName] = r.Id,
                ["isDeleted"] = r.Archived,
                ["properties"] = Values1(obj, r, names, true),
            };
            if (associations)
            {
                var company = obj.Get(r, "associatedcompanyid");
                json["associations"] = new JObject
                {
                    ["associatedVids"] = new JArray(),
                    ["associatedCompanyIds"] = company == null ? new JArray() : new JArray(long.Parse(company, CultureInfo.InvariantCulture)),
                    ["associatedDealIds"] = new JArray(),
                    ["associatedTicketIds"] = new JArray(),
                };
            }

            return json;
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
            var rest = obj.Ordered(false).Where(r => r.Id > vidOffset).ToList();
            var page = rest.Take(count).ToList();
            return Response.Json(new JObject
            {
                ["contacts"] = new JArray(page.Select(r => Contact(obj, r, names, false))),
                ["has-more"] = rest.Count > page.Count,
                ["vid-offset"] = page.Count > 0 ? page.Last().Id : vidOffset,
            });
        }

        /// <summary>
        /// Recently updated contacts, newest first: paged by the (timeOffset, vidOffset) pair of
        /// the last contact of the page before.
        /// </summary>
        private Response ContactsRecent(Request request)
        {
            var obj = Object("contacts");
            int count = Math.Min(Math.Max(request.QueryInt("count", 20), 1), 100);
            long timeOffset = request.QueryLong("timeOffset", long.MaxValue);
            long vidOffset = request.QueryLong("vidOffset", long.MaxValue);
            var names = Asked(request, obj, "property");
            var rest = obj.Ordered(false)
                .Select(r => new { r, t = DataStore.ToMillis(obj.Modified(r)) })
                .Where(x => x.t < timeOffset || (x.t == timeOffset && x.r.Id < vidOffset))
                .OrderByDescending(x => x.t).ThenByDescending(x => x.r.Id)
                .ToList();
            var page = rest.Take(count).ToList();
            return Response.Json(new JObject
            {
                ["contacts"] = new JArray(page.Select(x =>
                {
                    var c = Contact(obj, x.r, names, false);
                    c["addedAt"] = x.t;
                    return c;
                })),
                ["has-more"] = rest.Count > page.Count,
                ["vid-offset"] = page.Count > 0 ? page.Last().r.Id : 0,
                ["time-offset"] = page.Count > 0 ? page.Last().t : 0,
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
            var rest = obj.Ordered(false).Where(r => r.Id > offset).ToList();
            var page = rest.Take(limit).ToList();
            bool associations = request.QueryBool("includeAssociations");
            return Response.Json(new JObject
            {
                [listName] = new JArray(page.Select(r => Legacy(obj, r, names, idName, associations))),
                [hasMoreName] = rest.Count > page.Count,
                ["offset"] = page.Count > 0 ? page.Last().Id : offset,
            });
        }

        /// <summary>
        /// Recently modified companies/deals, newest first, optionally only those modified at or
        /// after "since" (Unix ms): count (default 20, at most 100) from position offset.
        /// </summary>
        private Response Recent(Request request, HubObject obj, string idName)
        {
            int count = Math.Min(Math.Max(request.QueryInt("count", 20), 1), 100);
            int offset = Math.Max(request.QueryInt("offset", 0), 0);
            long since = request.QueryLong("since", long.MinValue);
            var matches = obj.Ordered(false)
                .Where(r => DataStore.ToMillis(obj.Modified(r)) >= since)
                .OrderByDescending(r => obj.Modified(r)).ThenByDescending(r => r.Id)
                .ToList();
            var page = matches.Skip(offset).Take(count).ToList();
            return Response.Json(new JObject
            {
                ["results"] = new JArray(page.Select(r => Legacy(obj, r, AllNames(obj), idName, true))),
                ["hasMore"] = offset + page.Count < matches.Count,
                ["offset"] = offset + page.Count,
                ["total"] = matches.Count,
            });
        }

        /// <summary>GET/PUT/DELETE of one company (v2) or deal (v1).</summary>
        private Response Single(Request request, HubObject obj, string idText, string idName, string what, string deletedIdName)
        {
            var record = Find(obj, idText, what);
            switch (request.Method)
            {
                case "GET":
                    return Response.Json(Legacy(obj, record, AllNames(obj), idName, true));
                case "PUT":
                    Values.Apply(obj, record, Values.Validate(obj, BodyProperties(request, "name")));
                    return Response.Json(Legacy(obj, record, AllNames(obj), idName, true));
                case "DELETE":
                    Delete(record);
                    if (deletedIdName == null)
                    {
                        return Response.NoContent();
                    }

                    return Response.Json(new JObject { [deletedIdName] = record.Id, ["deleted"] = true });
            }

            return null;
        }

        private static JObject Property(HubObject obj, JObject def)
        {
            bool readOnly = (bool?)def["readOnly"] ?? false;
            return new JObject
            {
                ["name"] = def["name"],
                ["label"] = def["label"],
                ["description"] = def["description"] ?? "",
                ["groupName"] = def["groupName"],
                ["type"] = def["type"],
                ["fieldType"] = def["fieldType"],
                ["options"] = new JArray(((JArray)def["options"] ?? new JArray()).Cast<JObject>().Select(o => new JObject
                {
                    ["label"] = o["label"],
                    ["value"] = o["value"],
                    ["displayOrder"] = o["displayOrder"] ?? -1,
                    ["hidden"] = o["hidden"] ?? false,
                    ["description"] = o["description"],
                    ["readOnly"] = false,
                })),
                ["displayOrder"] = def["displayOrder"] ?? -1,
                ["hidden"] = def["hidden"] ?? false,
                ["readOnlyValue"] = readOnly,
                ["readOnlyDefinition"] = !obj.Custom,
                ["calculated"] = false,
                ["externalOptions"] = false,
                ["deleted"] = false,
                ["formField"] = !readOnly,
                ["hubspotDefined"] = !obj.Custom,
                ["favorited"] = false,
            };
        }
    }
}
