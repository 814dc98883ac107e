// Part of the stand-in for the Dynamics 365 OData endpoint: the entity model and rows read from the data
// file, with values held as typed CLR values (string, long, decimal, double, bool, DateTimeOffset, DateTime
// for Edm.Date, Guid, TimeSpan; enum values as member names).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ODataEndpoint
{
    /// <summary>
    /// Load reads the data file in this order: optional settings, enum types, entity sets with
    /// their keys, properties and navigations, then actions, each of which must name a known set,
    /// then every set's rows. A property is nullable unless the file says otherwise or it is part
    /// of the key. ReadRow turns each JSON property through FromJson and Convert into the CLR value
    /// held for its EDM type, and with fillDefaults gives absent properties null or a type default.
    /// Unknown properties, nulls in non-nullable properties and unconvertible values raise
    /// ODataError with status 400, and ToJson writes held values back as JSON.
    /// </summary>
    internal class PropertyDef
    {
        public string Name;
        public string Type;
        public bool Nullable = true;
        public JObject Annotations;
    }

    internal class NavigationDef
    {
        public string Name;
        public string Target;
        public bool Collection;
        /// <summary>Local property name to target property name; related rows match on all pairs.</summary>
        public List<KeyValuePair<string, string>> On = new List<KeyValuePair<string, string>>();
    }

    internal class EntitySetDef
    {
        public string Name;
        public string EntityType;
        public List<string> Key = new List<string>();
        public JObject Annotations;
        public List<PropertyDef> Properties = new List<PropertyDef>();
        public List<NavigationDef> Navigations = new List<NavigationDef>();
        public List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();

        public PropertyDef Property(string name)
        {
            return Properties.FirstOrDefault(p => p.Name == name);
        }

        public NavigationDef Navigation(string name)
        {
            return Navigations.FirstOrDefault(n => n.Name == name);
        }
    }

    internal class EnumDef
    {
        public string Name;
        public List<KeyValuePair<string, long>> Members = new List<KeyValuePair<string, long>>();
    }

    /// <summary>
    /// An action bound to a collection of an entity set whose answer is computed from its parameters: the
    /// non-empty values of the collection parameter named by Join, joined by Separator (as a dimension
    /// display value joins its segment values).
    /// </summary>
    internal class ActionDef
    {
        public string Name;
        public string BoundTo;
        public List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
        public string ReturnType = "Edm.String";
        public string Join;
        public string Separator = "-";
    }

    internal class DataStore
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public string Namespace = "Microsoft.Dynamics.DataEntities";
        public string ContainerName = "Resources";
        public int MaxPageSize = 1000;
        public readonly List<EnumDef> Enums = new List<EnumDef>();
        public readonly List<EntitySetDef> Sets = new List<EntitySetDef>();
        public readonly List<ActionDef> Actions = new List<ActionDef>();

        public static DataStore Load(string path)
        {
            JObject root;
            using (var reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            {
                root = JObject.Load(reader);
            }

            var store = new DataStore();
            store.Namespace = (string)root["namespace"] ?? store.Namespace;
            store.ContainerName = (string)root["containerName"] ?? store.ContainerName;
            store.MaxPageSize = (int?)root["maxPageSize"] ?? store.MaxPageSize;

            foreach (JObject e in (JArray)root["enumTypes"] ?? new JArray())
            {
                var def = new EnumDef { Name = (string)e["name"] };
                foreach (var member in ((JObject)e["members"]).Properties())
                {
                    def.Members.Add(new KeyValuePair<string, long>(member.Name, (long)member.Value));
                }
                store.Enums.Add(def);
            }

            foreach (JObject s in (JArray)root["entitySets"])
            {
                var set = new EntitySetDef
                {
                    Name = (string)s["name"],
                    EntityType = (string)s["entityType"] ?? (string)s["name"],
                    Annotations = s["annotations"] as JObject,
                };
                set.Key.AddRange(((JArray)s["key"]).Select(k => (string)k));
                foreach (JObject p in (JArray)s["properties"])
                {
                    set.Properties.Add(new PropertyDef
                    {
                        Name = (string)p["name"],
                        Type = (string)p["type"] ?? "Edm.String",
                        Nullable = (bool?)p["nullable"] ?? !set.Key.Contains((string)p["name"]),
                        Annotations = p["annotations"] as JObject,
                    });
                }
                foreach (JObject n in (JArray)s["navigations"] ?? new JArray())
                {
                    var nav = new NavigationDef { Name = (string)n["name"], Target = (string)n["target"], Collection = (bool?)n["collection"] ?? false };
                    foreach (var pair in ((JObject)n["on"]).Properties())
                    {
                        nav.On.Add(new KeyValuePair<string, string>(pair.Name, (string)pair.Value));
                    }
                    set.Navigations.Add(nav);
                }
                store.Sets.Add(set);
            }

            foreach (JObject a in (JArray)root["actions"] ?? new JArray())
            {
                var action = new ActionDef
                {
                    Name = (string)a["name"],
                    BoundTo = (string)a["boundTo"],
                    ReturnType = (string)a["returnType"] ?? "Edm.String",
                    Join = (string)a["join"],
                    Separator = (string)a["separator"] ?? "-",
                };
                foreach (var parameter in ((JObject)a["parameters"] ?? new JObject()).Properties())
                {
                    action.Parameters.Add(new KeyValuePair<string, string>(parameter.Name, (string)parameter.Value));
                }
                if (store.Set(action.BoundTo) == null) throw new InvalidDataException("Action " + action.Name + " is bound to an unknown entity set " + action.BoundTo + ".");
                store.Actions.Add(action);
            }

            // Rows are read once every set is known, so values are typed by their declared property type.
            foreach (JObject s in (JArray)root["entitySets"])
            {
                var set = store.Set((string)s["name"]);
                foreach (JObject row in (JArray)s["rows"] ?? new JArray())
                {
                    set.Rows.Add(store.ReadRow(set, row, true));
                }
            }
            return store;
        }

        public EntitySetDef Set(string name)
        {
            return Sets.FirstOrDefault(s => s.Name == name);
        }

        public EnumDef Enum(string typeName)
        {
            var name = typeName.StartsWith(Namespace + ".") ? typeName.Substring(Namespace.Length + 1) : typeName;
            return Enums.FirstOrDefault(e => e.Name == name);
        }

        /// <summary>Typed row from a JSON object; unknown properties are an error (400).</summary>
        public Dictionary<string, object> ReadRow(EntitySetDef set, JObject json, bool fillDefaults)
        {
            var row = new Dictionary<string, object>();
            foreach (var property in json.Properties())
            {
                if (property.Name.Contains("@")) continue;
                var def = set.Property(property.Name);
                if (def == null)
                {
                    throw new ODataError(400, string.Format("The property '{0}' does not exist on type '{1}.{2}'.", property.Name, Namespace, set.EntityType));
                }
                row[def.Name] = FromJson(property.Value, def);
            }
            if (fillDefaults)
            {
                foreach (var def in set.Properties.Where(p => !row.ContainsKey(p.Name)))
                {
                    row[def.Name] = def.Nullable ? null : DefaultValue(def);
                }
            }
            return row;
        }

        public object FromJson(JToken token, PropertyDef def)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                if (!def.Nullable) throw new ODataError(400, string.Format("The property '{0}' cannot be null.", def.Name));
                return null;
            }
            try
            {
                return Convert(((JValue)token).Value, def.Type);
            }
            catch (Exception ex) when (!(ex is ODataError))
            {
                throw new ODataError(400, string.Format("Cannot convert the value '{0}' of property '{1}' to {2}.", token, def.Name, def.Type));
            }
        }

        /// <summary>Converts a JSON or literal value to the CLR form the store holds for an EDM type.</summary>
        public object Convert(object value, string type)
        {
            if (value == null) return null;
            var text = System.Convert.ToString(value, Inv);
            switch (type)
            {
                case "Edm.String": return text;
                case "Edm.Boolean": return value is bool ? value : bool.Parse(text);
                // Byte, SByte, Int16 and Int32 values are parsed as long with no range check, so
                // 300 passes for an Edm.Byte property, which an OData service refuses as out of
                // range.
                case "Edm.Byte":
                case "Edm.SByte":
                case "Edm.Int16":
                case "Edm.Int32":
                case "Edm.Int64": return long.Parse(text, NumberStyles.Integer, Inv);
                case "Edm.Decimal": return decimal.Parse(text, NumberStyles.Float, Inv);
                case "Edm.Double":
                case "Edm.Single": return double.Parse(text, NumberStyles.Float, Inv);
                case "Edm.Guid": return Guid.Parse(text);
                case "Edm.DateTimeOffset": return value is DateTimeOffset ? value : DateTimeOffset.Parse(text, Inv, DateTimeStyles.AssumeUniversal);
                case "Edm.Date": return DateTime.ParseExact(text.Length > 10 ? text.Substring(0, 10) : text, "yyyy-MM-dd", Inv);
                case "Edm.TimeOfDay": return TimeSpan.Parse(text, Inv);
                default:
                    var enumDef = Enum(type);
                    if (enumDef == null) return value;
                    long number;
                    if (long.TryParse(text, NumberStyles.Integer, Inv, out number) && enumDef.Members.Any(m => m.Value == number))
                    {
                        return enumDef.Members.First(m => m.Value == number).Key;
                    }
                    if (enumDef.Members.Any(m => m.Key == text)) return text;
                    throw new ODataError(400, string.Format("The value '{0}' is not a member of enum type '{1}'.", text, type));
            }
        }

        private object DefaultValue(PropertyDef def)
        {
            switch (def.Type)
            {
                case "Edm.String": return string.Empty;
                case "Edm.Boolean": return false;
                case "Edm.Decimal": return 0m;
                case "Edm.Double":
                case "Edm.Single": return 0d;
                case "Edm.Guid": return Guid.Empty;
                case "Edm.DateTimeOffset": return new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero);
                case "Edm.Date": return new DateTime(1900, 1, 1);
                case "Edm.TimeOfDay": return TimeSpan.Zero;
                default:
                    if (def.Type.StartsWith("Edm.")) return 0L;
                    var enumDef = Enum(def.Type);
                    return enumDef == null || enumDef.Members.Count == 0 ? null : enumDef.Members[0].Key;
            }
        }

        public static JToken ToJson(object value)
        {
            if (value == null) return JValue.CreateNull();
            if (value is DateTimeOffset)
            {
                var dto = (DateTimeOffset)value;
                return new JValue(dto.Offset == TimeSpan.Zero
                    ? dto.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", Inv) + "Z"
                    : dto.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", Inv));
            }
            if (value is DateTime) return new JValue(((DateTime)value).ToString("yyyy-MM-dd", Inv));
            if (value is Guid) return new JValue(((Guid)value).ToString("D"));
            if (value is TimeSpan) return new JValue(((TimeSpan)value).ToString("c", Inv));
            return new JValue(value);
        }
    }

    /// <summary>An error answered as an OData error payload with the given HTTP status.</summary>
    internal class ODataError : Exception
    {
        public ODataError(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; private set; }
    }
}
