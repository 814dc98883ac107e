// Part of the Simple.OData.Client stand-in: turns OData v4 JSON into typed CLR values (and back) using the
// property types of the service's $metadata, and writes key literals for entity URLs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.OData.Edm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Simple.OData.Client
{
    /// <summary>
    /// Converts OData JSON payloads into dictionaries of typed CLR values and back, using the
    /// property types that the EDM model declares to pick each conversion. Parse reads text while
    /// keeping dates as strings and numbers as decimals. ReadEntry and ReadValue then walk objects,
    /// collections and primitives recursively, and WriteEntry and ToJson follow the same path for
    /// outgoing bodies. FindEntitySet matches a set by exact name, then case-insensitively, then by
    /// entity type name. FormatLiteral builds key literals for URLs from ToJson's text, doubling
    /// single quotes inside quoted strings and enum member names.
    /// </summary>
    internal static class EdmJson
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static JToken Parse(string text)
        {
            // Dates stay strings and decimals stay exact; the metadata decides their CLR type.
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            {
                return JToken.ReadFrom(reader);
            }
        }

        internal static IEdmEntitySet FindEntitySet(IEdmModel model, string name)
        {
            if (model == null || model.EntityContainer == null || name == null) return null;
            var sets = model.EntityContainer.EntitySets().ToList();
            return sets.FirstOrDefault(s => s.Name == name)
                ?? sets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? sets.FirstOrDefault(s => string.Equals(s.EntityType().Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static IDictionary<string, object> ReadEntry(JObject json, IEdmStructuredType type)
        {
            var entry = new Dictionary<string, object>();
            foreach (var property in json.Properties())
            {
                // Instance and property annotations (@odata.etag, Name@odata.type...) are not data.
                if (property.Name.Contains("@")) continue;

                var edmProperty = type == null ? null : type.FindProperty(property.Name);
                entry[property.Name] = ReadValue(property.Value, edmProperty == null ? null : edmProperty.Type);
            }
            return entry;
        }

        internal static object ReadValue(JToken token, IEdmTypeReference type)
        {
            if (token == null || token.Type == JTokenType.Null) return null;

            if (type != null && type.IsCollection())
            {
                var elementType = type.AsCollection().ElementType();
                var array = token as JArray ?? new JArray();
                if (elementType.IsStructured())
                {
                    return array.Select(item => ReadEntry((JObject)item, (IEdmStructuredType)elementType.Definition)).ToList();
                }
                return array.Select(item => ReadValue(item, elementType)).ToList();
            }

            if (type != null && type.IsStructured())
            {
                return ReadEntry((JObject)token, (IEdmStructuredType)type.Definition);
            }

            if (token is JObject) return ReadEntry((JObject)token, null);
            if (token is JArray)
            {
                return ((JArray)token).Select(item => item is JObject ? (object)ReadEntry((JObject)item, null) : ReadValue(item, null)).ToList();
            }

            var raw = ((JValue)token).Value;
            if (type == null) return raw;
            if (type.IsEnum()) return Convert.ToString(raw, Inv);
            if (!type.IsPrimitive()) return raw;

            var text = Convert.ToString(raw, Inv);
            switch (type.AsPrimitive().PrimitiveKind())
            {
                case EdmPrimitiveTypeKind.String: return text;
                case EdmPrimitiveTypeKind.Boolean: return raw is bool ? raw : bool.Parse(text);
                case EdmPrimitiveTypeKind.Byte: return byte.Parse(text, Inv);
                case EdmPrimitiveTypeKind.SByte: return sbyte.Parse(text, Inv);
                case EdmPrimitiveTypeKind.Int16: return short.Parse(text, Inv);
                case EdmPrimitiveTypeKind.Int32: return int.Parse(text, Inv);
                case EdmPrimitiveTypeKind.Int64: return long.Parse(text, Inv);
                case EdmPrimitiveTypeKind.Decimal: return decimal.Parse(text, NumberStyles.Float, Inv);
                case EdmPrimitiveTypeKind.Double: return ParseDouble(text);
                case EdmPrimitiveTypeKind.Single: return (float)ParseDouble(text);
                case EdmPrimitiveTypeKind.Guid: return Guid.Parse(text);
                case EdmPrimitiveTypeKind.DateTimeOffset: return DateTimeOffset.Parse(text, Inv, DateTimeStyles.AssumeUniversal);
                case EdmPrimitiveTypeKind.Date: return DateTime.ParseExact(text, "yyyy-MM-dd", Inv);
                case EdmPrimitiveTypeKind.TimeOfDay: return TimeSpan.Parse(text, Inv);
                case EdmPrimitiveTypeKind.Duration: return XmlConvert.ToTimeSpan(text);
                case EdmPrimitiveTypeKind.Binary: return Convert.FromBase64String(text);
                default: return raw;
            }
        }

        private static double ParseDouble(string text)
        {
            switch (text)
            {
                case "INF": return double.PositiveInfinity;
                case "-INF": return double.NegativeInfinity;
                case "NaN": return double.NaN;
                default: return double.Parse(text, NumberStyles.Float, Inv);
            }
        }

        internal static JObject WriteEntry(IDictionary<string, object> data, IEdmStructuredType type)
        {
            var json = new JObject();
            foreach (var kvp in data)
            {
                var property = type == null ? null : type.FindProperty(kvp.Key);
                json[kvp.Key] = ToJson(kvp.Value, property == null ? null : property.Type);
            }
            return json;
        }

        internal static JToken ToJson(object value, IEdmTypeReference type)
        {
            if (value == null || value is DBNull) return JValue.CreateNull();

            // Microsoft.OData's ODataEnumValue (used for enum action parameters) is sent as its value.
            if (value.GetType().Name == "ODataEnumValue")
            {
                value = Convert.ToString(value.GetType().GetProperty("Value").GetValue(value, null), Inv);
            }

            if (type != null && type.IsCollection())
            {
                var elementType = type.AsCollection().ElementType();
                return new JArray(((IEnumerable)value).Cast<object>().Select(item => ToJson(item, elementType)));
            }
            if (type != null && type.IsStructured() && value is IDictionary<string, object>)
            {
                return WriteEntry((IDictionary<string, object>)value, (IEdmStructuredType)type.Definition);
            }
            if (type != null && type.IsEnum())
            {
                return new JValue(EnumMemberName(value, (IEdmEnumType)type.Definition));
            }
            if (type == null || !type.IsPrimitive())
            {
                if (value is IDictionary<string, object>) return WriteEntry((IDictionary<string, object>)value, null);
                if (value is DateTime) return new JValue(ToDateTimeOffset(value).ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", Inv));
                if (value is DateTimeOffset) return new JValue(((DateTimeOffset)value).ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", Inv));
                if (value is string == false && value is IEnumerable) return new JArray(((IEnumerable)value).Cast<object>().Select(item => ToJson(item, null)));
                return JToken.FromObject(value);
            }

            switch (type.AsPrimitive().PrimitiveKind())
            {
                case EdmPrimitiveTypeKind.String: return new JValue(Convert.ToString(value, Inv));
                case EdmPrimitiveTypeKind.Boolean:
                    if (value is bool) return new JValue((bool)value);
                    var text = Convert.ToString(value, Inv).Trim();
                    return new JValue(text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase));
                case EdmPrimitiveTypeKind.Byte:
                case EdmPrimitiveTypeKind.SByte:
                case EdmPrimitiveTypeKind.Int16:
                case EdmPrimitiveTypeKind.Int32:
                case EdmPrimitiveTypeKind.Int64: return new JValue(Convert.ToInt64(value, Inv));
                case EdmPrimitiveTypeKind.Decimal: return new JValue(Convert.ToDecimal(value, Inv));
                case EdmPrimitiveTypeKind.Double:
                case EdmPrimitiveTypeKind.Single: return new JValue(Convert.ToDouble(value, Inv));
                case EdmPrimitiveTypeKind.Guid: return new JValue((value is Guid ? (Guid)value : Guid.Parse(value.ToString())).ToString("D"));
                case EdmPrimitiveTypeKind.DateTimeOffset: return new JValue(ToDateTimeOffset(value).ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", Inv));
                case EdmPrimitiveTypeKind.Date: return new JValue(ToDateTimeOffset(value).ToString("yyyy-MM-dd", Inv));
                case EdmPrimitiveTypeKind.TimeOfDay: return new JValue((value is TimeSpan ? (TimeSpan)value : TimeSpan.Parse(value.ToString(), Inv)).ToString("c", Inv));
                case EdmPrimitiveTypeKind.Duration: return new JValue(XmlConvert.ToString(value is TimeSpan ? (TimeSpan)value : TimeSpan.Parse(value.ToString(), Inv)));
                case EdmPrimitiveTypeKind.Binary: return new JValue(value is byte[] ? Convert.ToBase64String((byte[])value) : value.ToString());
                default: return JToken.FromObject(value);
            }
        }

        /// <summary>A DateTime of unspecified kind is taken as UTC.</summary>
        private static DateTimeOffset ToDateTimeOffset(object value)
        {
            if (value is DateTimeOffset) return (DateTimeOffset)value;
            if (value is DateTime)
            {
                var dateTime = (DateTime)value;
                return dateTime.Kind == DateTimeKind.Local ? new DateTimeOffset(dateTime) : new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc));
            }
            return DateTimeOffset.Parse(Convert.ToString(value, Inv), Inv, DateTimeStyles.AssumeUniversal);
        }

        private static string EnumMemberName(object value, IEdmEnumType enumType)
        {
            long number;
            var text = Convert.ToString(value is Enum ? Convert.ToInt64(value, Inv) : value, Inv);
            if (long.TryParse(text, NumberStyles.Integer, Inv, out number))
            {
                var member = enumType.Members.FirstOrDefault(m => m.Value.Value == number);
                if (member != null) return member.Name;
            }
            return text;
        }

        /// <summary>OData URL literal of a key value, e.g. 'O''Neil', 42, a GUID or Ns.Enum'Member'.</summary>
        internal static string FormatLiteral(object value, IEdmTypeReference type)
        {
            if (value == null) return "null";
            if (type != null && type.IsEnum())
            {
                return type.Definition.FullTypeName() + "'" + EnumMemberName(value, (IEdmEnumType)type.Definition).Replace("'", "''") + "'";
            }
            var kind = type != null && type.IsPrimitive() ? type.AsPrimitive().PrimitiveKind() : EdmPrimitiveTypeKind.None;
            if (kind == EdmPrimitiveTypeKind.None)
            {
                if (value is string) kind = EdmPrimitiveTypeKind.String;
                else if (value is Guid) kind = EdmPrimitiveTypeKind.Guid;
                else if (value is DateTime || value is DateTimeOffset) kind = EdmPrimitiveTypeKind.DateTimeOffset;
                else if (value is bool) kind = EdmPrimitiveTypeKind.Boolean;
            }
            switch (kind)
            {
                case EdmPrimitiveTypeKind.String: return "'" + Convert.ToString(value, Inv).Replace("'", "''") + "'";
                case EdmPrimitiveTypeKind.Guid:
                case EdmPrimitiveTypeKind.DateTimeOffset:
                case EdmPrimitiveTypeKind.Date:
                case EdmPrimitiveTypeKind.TimeOfDay:
                case EdmPrimitiveTypeKind.Boolean:
                case EdmPrimitiveTypeKind.Decimal:
                case EdmPrimitiveTypeKind.Double:
                case EdmPrimitiveTypeKind.Single:
                case EdmPrimitiveTypeKind.Int64:
                case EdmPrimitiveTypeKind.Int32:
                case EdmPrimitiveTypeKind.Int16:
                case EdmPrimitiveTypeKind.Byte:
                case EdmPrimitiveTypeKind.SByte:
                    return ((JValue)ToJson(value, type ?? EdmCoreModel.Instance.GetPrimitive(kind, false))).ToString(Newtonsoft.Json.Formatting.None).Trim('"').ToLowerInvariantIfBool(kind);
                default: return Convert.ToString(value, Inv);
            }
        }

        private static string ToLowerInvariantIfBool(this string text, EdmPrimitiveTypeKind kind)
        {
            return kind == EdmPrimitiveTypeKind.Boolean ? text.ToLowerInvariant() : text;
        }
    }
}
