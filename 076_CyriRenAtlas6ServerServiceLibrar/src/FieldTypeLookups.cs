namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    using System;

    using CyriRen.Atlas6.Common;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Entry point for the HubSpot Engagement Adapter field lookups.
    /// </summary>
    internal class FieldTypeLookups : LookupsBase
    {
        private static FieldTypeLookups s_theInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldTypeLookups"/> class.
        /// </summary>
        private FieldTypeLookups()
        {
            // The value in each file line is a type name that is read case-insensitively by
            // ConvertToType.
            this.LoadFromFile("field_types.txt");
        }

        /// <summary>
        /// Gets The HubSpot Engagement Adapter EntityFieldNameLookups instance.
        /// </summary>
        internal static FieldTypeLookups Instance
        {
            get
            {
                // Lazy creation with no lock, so this is not thread-safe.
                if (s_theInstance == null)
                {
                    s_theInstance = new FieldTypeLookups();
                }

                return s_theInstance;
            }
        }

        /// <summary>
        /// Check whether the specified entity and field are in the field type lookup table
        /// </summary>
        /// <param name="entityName">
        /// The name of the entity
        /// </param>
        /// <param name="fieldName">
        /// The name of the field
        /// </param>
        /// <returns>
        /// True if the entity/field is in the table, false otherwise
        /// </returns>
        internal bool ContainsEntityField(string entityName, string fieldName)
        {
            return this.GetTypeName(entityName, fieldName) != null;
        }

        /// <summary>
        /// Get the associated type name for the specified Entity and Field
        /// </summary>
        /// <param name="entityName">
        /// The name of the entity (can be null)
        /// </param>
        /// <param name="fieldName">
        /// The name of the field
        /// </param>
        /// <returns>
        /// The type name or null if not found in the lookups
        /// </returns>
        private string GetTypeName(string entityName, string fieldName)
        {
            string typeName = null;
            // When the entity is null the key becomes ".field", which cannot match a loaded key
            // because keys must start with a letter or underscore; the lookup then falls back to
            // the bare field.
            string name = entityName + '.' + fieldName;

            // Try 'entityName.fieldName' first
            if (this.ContainsKey(name))
            {
                typeName = this[name];
            }
            else
            {
                // Try 'fieldName' (only)
                if (this.ContainsKey(fieldName))
                {
                    typeName = this[fieldName];
                }
            }

            return typeName;
        }

        /// <summary>
        /// Convert the specified downloaded value using type info for the specified Entity and Field
        /// </summary>
        /// <param name="entityName">
        /// The name of the entity (can be null)
        /// </param>
        /// <param name="fieldName">
        /// The name of the field
        /// </param>
        /// <param name="value">
        /// The raw, downloaded value
        /// </param>
        /// <param name="tokenType">
        /// The associated JTokenType (out)
        /// </param>
        /// <param name="valueType">
        /// The associated value type name (out)
        /// </param>
        /// <returns>
        /// The correctly type converted value
        /// </returns>
        internal object ConvertToType(string entityName, string fieldName, object value, ref JTokenType tokenType, ref string valueType)
        {
            string typeName = this.GetTypeName(entityName, fieldName);
            if (typeName == null)
            {
                // A field with no listed type is returned unchanged, and the ref outputs are left
                // as they were.
                return value;
            }

            return ConvertToType(value, typeName, ref tokenType, ref valueType);
        }

        internal object ConvertToType(object value, string typeName, ref JTokenType tokenType, ref string valueType)
        {
            // Treats empty strings as NULL, unless the type is String
            if ((!typeName.Equals("string", StringComparison.OrdinalIgnoreCase)) && (value is string) && (string.IsNullOrEmpty((string)value)))
            {
                value = null;
            }

            object result = value;

            try
            {
                // An unrecognised type name reaches the default case, which returns the value
                // unchanged and leaves the ref outputs untouched.
                string tVal = typeName.ToLower();
                switch (tVal)
                {
                    case "date":
                    case "datetime":
                    case "timestamp":

                        if (value != null)
                        {
                            string valueAsString = value.ToString();

                            DateTime? resultDate = null;

                            DateTime sourceDateValue;
                            // DateTime.TryParse uses the current culture, so text dates are read
                            // according to the server's locale.
                            if(DateTime.TryParse(valueAsString, out sourceDateValue))
                            {
                                resultDate = sourceDateValue;
                            }
                            else
                            {
                                // A value that is not text is read as Unix time, with a fractional
                                // number truncated first; for example "1.5E9" becomes 1500000000.
                                if (!long.TryParse(valueAsString, out long dateAsNum))
                                {
                                    try
                                    {
                                        dateAsNum = (long)Convert.ToDouble(valueAsString);
                                    }
                                    catch (Exception ex)
                                    {
                                        result = null;
                                        this.LogConversionErrMsg(typeName, value, ex);
                                    }
                                }

                                // A failed numeric parse sets result to null, which skips the
                                // conversion; resultDate stays empty, so null is returned.
                                if (result != null)
                                {
                                    resultDate = Extensions.UnixTimeStampToDateTime(dateAsNum);
                                }
                            }

                            if (resultDate.HasValue)
                            {
                                if (tVal == "date")
                                {
                                    // For "date" the time of day is removed and the calendar day
                                    // is kept as it is, with no shift to local time.
                                    result = DateTime.SpecifyKind(resultDate.Value.Date, DateTimeKind.Unspecified);
                                }
                                else
                                {
                                    result = resultDate.Value.ToLocalTime();
                                }
                            }
                        }

                        // The token and value types are set even when the value is null or could
                        // not be converted.
                        tokenType = JTokenType.Date;
                        if (tVal == "date")
                        {
                            valueType = "Date";
                        }
                        else
                        {
                            valueType = "DateTime";
                        }
                        break;

                    case "bool":
                    case "boolean":
                        if (value != null)
                        {
                            string valueAsString = value.ToString();

                            // Accepts "true"/"false" and also yes/no, 1/0 and T/F, all
                            // case-insensitively; any other text becomes null.
                            if (bool.TryParse(valueAsString, out bool boolValue))
                            {
                                result = boolValue;
                            }
                            else if (valueAsString.Equals("yes", StringComparison.OrdinalIgnoreCase) || valueAsString.Equals("1", StringComparison.OrdinalIgnoreCase) || valueAsString.Equals("T", StringComparison.OrdinalIgnoreCase))
                            {
                                result = true;
                            }
                            else if (valueAsString.Equals("no", StringComparison.OrdinalIgnoreCase) || valueAsString.Equals("0", StringComparison.OrdinalIgnoreCase) || valueAsString.Equals("F", StringComparison.OrdinalIgnoreCase))
                            {
                                result = false;
                            }
                            else
                            {
                                result = null;
                                this.LogConversionErrMsg(typeName, value, null);
                            }
                        }

                        tokenType = JTokenType.Boolean;
                        // The value type for booleans is "String", not a boolean name.
                        valueType = "String";
                        break;

                    case "integer":
                        if (value != null)
                        {
                            string valueAsString = value.ToString();
                            
                            // Text that is not an integer is parsed as a double and truncated
                            // toward zero, so "12.9" becomes 12.
                            if (long.TryParse(valueAsString, out long intValue))
                            {
                                result = intValue;
                            }
                            else
                            {
                                try
                                {
                                    result = (long)Convert.ToDouble(valueAsString);
                                }
                                catch (Exception ex)
                                {
                                    result = null;
                                    this.LogConversionErrMsg(typeName, value, ex);
                                }
                            }
                        }

                        tokenType = JTokenType.Integer;
                        valueType = "Int64";
                        break;

                    case "number":
                    case "float":
                    case "double":
                    case "decimal":
                        if (value != null)
                        {
                            string valueAsString = value.ToString();
                            // This uses the current culture, so the decimal separator depends on
                            // the server's locale.
                            if (decimal.TryParse(value.ToString(), out decimal decimalValue))
                            {
                                result = decimalValue;
                            }
                            else
                            {
                                try
                                {
                                    // A second attempt through Convert, whose error is logged
                                    // before the value becomes null.
                                    result = Convert.ToDecimal(valueAsString);
                                }
                                catch (Exception ex)
                                {
                                    result = null;
                                    this.LogConversionErrMsg(typeName, value, ex);
                                }
                            }
                        }

                        tokenType = JTokenType.Float;
                        valueType = "Real";
                        break;

                    case "string":
                    case "enumeration":
                        if (value != null)
                        {
                            // Any non-null value, including numbers and booleans, is turned into
                            // its text form.
                            result = value.ToString();
                        }

                        tokenType = JTokenType.String;
                        valueType = "String";
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // An unexpected error keeps result at its starting value, which is the raw value
                // or null after the empty-string rule.
                this.LogConversionErrMsg(typeName, value, ex);
            }

            return result;
        }

        private void LogConversionErrMsg(string typeName, object value, Exception ex)
        {
            string msg = $"Error processing downloaded data in ConvertToType - could not convert value with typeName = {typeName} and value = {value}";
            if (ex != null)
            {
                msg = msg + "    " + ex.Message;
            }

            // Conversion failures are logged as Information and do not stop processing.
            AtlasEventLog.Write(msg, System.Diagnostics.EventLogEntryType.Information, AtlasEventLog.EventSource.ServerService);
        }
    }
}
