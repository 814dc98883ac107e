// Stand-in for the HubSpot REST API: the portal's data (object types, their properties, records
// and the accepted API keys), loaded from the stand-in's JSON data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace HubSpotApi
{
    internal class HubRecord
    {
        public long Id;
        public bool Archived;
        /// <summary>Property values as HubSpot keeps them: strings, or null for no value.</summary>
        public Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.Ordinal);
    }

    internal class HubObject
    {
        public string Name;
        public List<string> DefaultProperties = new List<string>();
        public List<JObject> PropertyDefinitions = new List<JObject>();
        public List<HubRecord> Records = new List<HubRecord>();

        public JObject FindProperty(string name)
        {
            return PropertyDefinitions.FirstOrDefault(p => (string)p["name"] == name);
        }

        public string PropertyType(string name)
        {
            var p = FindProperty(name);
            return p == null ? "string" : ((string)p["type"] ?? "string");
        }

        /// <summary>Records that are not archived, in id order, the order list paging walks.</summary>
        public List<HubRecord> Ordered()
        {
            return Records.Where(r => !r.Archived).OrderBy(r => r.Id).ToList();
        }

        public string Get(HubRecord r, string property)
        {
            if (property == "hs_object_id")
            {
                return r.Id.ToString(CultureInfo.InvariantCulture);
            }

            return property != null && r.Properties.TryGetValue(property, out string v) ? v : null;
        }
    }

    internal class DataStore
    {
        public readonly object Lock = new object();
        public long PortalId;
        public HashSet<string> ApiKeys = new HashSet<string>(StringComparer.Ordinal);
        public List<HubObject> Objects = new List<HubObject>();

        public static DataStore Load(string path)
        {
            var root = ParseJson(File.ReadAllText(path));
            var store = new DataStore { PortalId = (long?)root["portalId"] ?? 0 };
            foreach (var k in (JArray)root["apiKeys"] ?? new JArray())
            {
                store.ApiKeys.Add((string)k);
            }

            foreach (JObject o in (JArray)root["objects"])
            {
                var obj = new HubObject { Name = (string)o["name"] };
                obj.DefaultProperties.AddRange(((JArray)o["defaultProperties"] ?? new JArray()).Select(t => (string)t));
                obj.PropertyDefinitions.AddRange(((JArray)o["properties"] ?? new JArray()).Cast<JObject>());
                foreach (JObject r in (JArray)o["records"] ?? new JArray())
                {
                    var rec = new HubRecord
                    {
                        Id = long.Parse((string)r["id"], CultureInfo.InvariantCulture),
                        Archived = (bool?)r["archived"] ?? false,
                    };
                    foreach (var p in ((JObject)r["properties"] ?? new JObject()).Properties())
                    {
                        rec.Properties[p.Name] = p.Value.Type == JTokenType.Null ? null : p.Value.ToString();
                    }

                    obj.Records.Add(rec);
                }

                store.Objects.Add(obj);
            }

            return store;
        }

        /// <summary>An object type by its name ("contacts").</summary>
        public HubObject FindObject(string key)
        {
            return Objects.FirstOrDefault(o => string.Equals(o.Name, key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Reads an ISO 8601 date/time or a Unix time in milliseconds (HubSpot's two forms).</summary>
        public static DateTime? ParseTime(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long ms))
            {
                return Epoch.AddMilliseconds(ms);
            }

            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime d))
            {
                return d;
            }

            return null;
        }

        /// <summary>Parses JSON keeping date-like strings as the strings they are.</summary>
        public static JObject ParseJson(string text)
        {
            using (var reader = new Newtonsoft.Json.JsonTextReader(new StringReader(text)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ToMillis(DateTime utc)
        {
            return (long)(utc - Epoch).TotalMilliseconds;
        }

    }
}
