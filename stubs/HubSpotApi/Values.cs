// Stand-in for the HubSpot REST API: property values by HubSpot property type (string,
// enumeration, number, bool, date, datetime) - comparing, checking written values, and the
// millisecond form the legacy endpoints answer with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace HubSpotApi
{
    internal static class Values
    {
        /// <summary>Compares two values by the property's type; null when either is missing or unreadable.</summary>
        public static int? Compare(string type, string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
            {
                return null;
            }

            switch (type)
            {
                case "number":
                    if (decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal da)
                        && decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal db))
                    {
                        return da.CompareTo(db);
                    }

                    return null;
                case "date":
                case "datetime":
                    var ta = DataStore.ParseTime(a);
                    var tb = DataStore.ParseTime(b);
                    if (ta.HasValue && tb.HasValue)
                    {
                        return ta.Value.CompareTo(tb.Value);
                    }

                    return null;
                default:
                    return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>The value as the legacy (v1/v2) endpoints give it: dates as Unix milliseconds.</summary>
        public static string Legacy(string type, string value)
        {
            if (string.IsNullOrEmpty(value) || (type != "date" && type != "datetime"))
            {
                return value;
            }

            var t = DataStore.ParseTime(value);
            return t.HasValue ? DataStore.ToMillis(t.Value).ToString(CultureInfo.InvariantCulture) : value;
        }

        /// <summary>
        /// Checks values a caller writes and turns them into the stored form; collects HubSpot's
        /// validation results and throws a 400 when any is invalid.
        /// </summary>
        public static Dictionary<string, string> Validate(HubObject obj, IEnumerable<KeyValuePair<string, string>> values)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            var errors = new JArray();
            foreach (var kv in values)
            {
                var def = obj.FindProperty(kv.Key);
                string error = null;
                string stored = kv.Value;
                if (def == null)
                {
                    error = "PROPERTY_DOESNT_EXIST";
                }
                else if ((bool?)def["readOnly"] ?? false)
                {
                    error = "READ_ONLY_VALUE";
                }
                else if (!string.IsNullOrEmpty(kv.Value))
                {
                    switch ((string)def["type"])
                    {
                        case "number":
                            if (!decimal.TryParse(kv.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                            {
                                error = "INVALID_NUMBER";
                            }

                            break;
                        case "bool":
                            if (!bool.TryParse(kv.Value, out bool b))
                            {
                                error = "INVALID_BOOLEAN";
                            }
                            else
                            {
                                stored = b ? "true" : "false";
                            }

                            break;
                        case "enumeration":
                            var allowed = ((JArray)def["options"] ?? new JArray()).Select(o => (string)o["value"]);
                            if (kv.Value.Split(';').Any(v => !allowed.Contains(v)))
                            {
                                error = "INVALID_OPTION";
                            }

                            break;
                        case "date":
                            var d = DataStore.ParseTime(kv.Value);
                            if (!d.HasValue || d.Value.TimeOfDay != TimeSpan.Zero)
                            {
                                error = "INVALID_DATE";
                            }
                            else
                            {
                                stored = d.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                            }

                            break;
                        case "datetime":
                            var dt = DataStore.ParseTime(kv.Value);
                            if (!dt.HasValue)
                            {
                                error = "INVALID_DATE";
                            }
                            else
                            {
                                stored = DataStore.Iso(dt.Value);
                            }

                            break;
                    }
                }

                if (error != null)
                {
                    errors.Add(new JObject
                    {
                        ["isValid"] = false,
                        ["message"] = error == "PROPERTY_DOESNT_EXIST"
                            ? "Property \"" + kv.Key + "\" does not exist"
                            : kv.Value + " is not a valid value for property " + kv.Key,
                        ["error"] = error,
                        ["name"] = kv.Key,
                    });
                }
                else
                {
                    result[kv.Key] = string.IsNullOrEmpty(stored) ? null : stored;
                }
            }

            if (errors.Count > 0)
            {
                throw new ApiException(400, "VALIDATION_ERROR", "Property values were not valid: " + errors.ToString(Newtonsoft.Json.Formatting.None), errors);
            }

            return result;
        }

        /// <summary>Stores checked values and stamps the record's last-modified property.</summary>
        public static void Apply(HubObject obj, HubRecord record, Dictionary<string, string> values)
        {
            foreach (var kv in values)
            {
                record.Properties[kv.Key] = kv.Value;
            }

            record.Properties[obj.ModifiedProperty] = DataStore.Iso(DateTime.UtcNow);
        }
    }
}
