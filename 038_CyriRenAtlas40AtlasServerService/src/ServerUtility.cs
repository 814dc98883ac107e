/*
Description :-

         Provides overall  server side helper methods.

*/
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections;
    using CyriRen.Atlas40.AtlasCommon.AxType;
    using CyriRen.Atlas40.AtlasCommon.Type;
    using Microsoft.Dynamics.BusinessConnectorNet;
    using CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator;

    internal static class ServerUtility
    {
        /// <summary>
        /// Composite cache key format shared by FieldNum and EnumValueNameToId; for example
        /// tableName "T" and fieldName "F" give the key "T.F".
        /// </summary>
        private const string KEY2 = "{0}.{1}";

        #region Enums

        /// <summary>
        /// Resolves a field's numeric id from its table and field names, reading ServerCache first
        /// and asking the AOS only on a miss, so each name pair is looked up remotely until it has
        /// been cached.
        /// </summary>
        internal static int FieldNum(string tableName, string fieldName, Axapta oAX)
        {
            string key = string.Format(KEY2, tableName, fieldName);
            int? fieldId = ServerCache.Instance.GetFieldId(key);
            // A null from the cache means the pair has not been resolved yet; a cached id of any
            // value, zero included, is returned without a remote call.
            if (fieldId == null)
            {
                // DictTable needs the table id, so this goes through TableName2Id, which may
                // itself make and cache a separate Dictionary call.
                using (AxaptaObject tableObj = oAX.CreateAxaptaObject("DictTable", TableName2Id(tableName, oAX)))
                {
                    // The remote result is unboxed to int, so a non-integer return throws
                    // InvalidCastException before anything is cached.
                    fieldId = (int)tableObj.Call("fieldName2Id", fieldName);
                    ServerCache.Instance.AddFieldId(key, (int)fieldId);
                }
            }
            return (int)fieldId;
        }

        /// <summary>
        /// Turns an enum name and one of its element names into the element's integer value, cached
        /// under a key such as "E.V" for enum "E" and element "V".
        /// </summary>
        internal static int EnumValueNameToId(string enumName, string enumValueName, Axapta oAX)
        {
            int retVal;
            string key = string.Format(KEY2, enumName, enumValueName);
            int? storedEnumId = ServerCache.Instance.GetEnumIdBasedOnEnumValue(key);
            if (storedEnumId == null)
            {
                // The DictEnum instance is built from the enum id, resolved and cached by
                // EnumName2Id.
                using (AxaptaObject dictionary = oAX.CreateAxaptaObject("DictEnum", EnumName2Id(enumName, oAX)))
                {
                    // symbol2Value maps the element's symbol to its stored integer; the result is
                    // cached before the AxaptaObject is disposed.
                    storedEnumId = (int)dictionary.Call("symbol2Value", enumValueName);
                    ServerCache.Instance.AddEnumIdBasedOnEnumValue(key, (int)storedEnumId);
                }
            }
            retVal = (int)storedEnumId;

            return retVal;
        }

        /// <summary>
        /// Reverse of EnumValueNameToId, but uncached: every call creates a DictEnum on the AOS and
        /// passes the value through as a string argument to value2Name.
        /// </summary>
        internal static string EnumValueToName(string enumName, string enumValue, Axapta oAX)
        {
            string enumString;
            using (AxaptaObject dictionary = oAX.CreateAxaptaObject("DictEnum", EnumName2Id(enumName, oAX)))
            {
                // The cast yields null rather than throwing if the remote call returns null.
                enumString = (string)dictionary.Call("value2Name", enumValue);
            }
            return enumString;
        }

        /// <summary>
        /// Maps an enum name to its id through the global Dictionary class, caching the result by
        /// name; EnumValueNameToId and EnumValueToName both depend on it.
        /// </summary>
        internal static int EnumName2Id(string enumName, Axapta oAX)
        {
            // Only a null result counts as a miss here, so a cached id is reused whatever its
            // value.
            int? retVal = ServerCache.Instance.GetEnumIdBasedOnEnumName(enumName);
            if (retVal == null)
            {
                using (AxaptaObject dictionary = oAX.CreateAxaptaObject("Dictionary"))
                {
                    retVal = (int)dictionary.Call("enumName2Id", enumName);
                    ServerCache.Instance.AddEnumIdBasedOnEnumName(enumName, (int)retVal);
                }
            }
            return (int)retVal;
        }

        /// <summary>
        /// Maps an enum id back to its name; a cached null or empty string counts as a miss and
        /// triggers the remote call.
        /// </summary>
        internal static string EnumIdToName(int enumId, Axapta axapta)
        {
            string retValue = ServerCache.Instance.GetEnumNameBasedOnEnumId(enumId);
            if (string.IsNullOrEmpty(retValue))
            {
                using (AxaptaObject dictionary = axapta.CreateAxaptaObject("Dictionary"))
                {
                    // ToString throws NullReferenceException if the remote call returns null.
                    retValue = dictionary.Call("enumName", enumId).ToString();
                    // The result is recorded through the name-to-id cache method, the same store
                    // EnumName2Id reads, keyed by the returned name.
                    ServerCache.Instance.AddEnumIdBasedOnEnumName(retValue, enumId);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Maps a table name to its id, cached by name; used by FieldNum and by ResolveIDs for
        /// every data source.
        /// </summary>
        internal static int TableName2Id(string table, Axapta oAX)
        {
            int? tableId = ServerCache.Instance.GetTableId(table);
            if (tableId == null)
            {
                using (AxaptaObject dictionary = oAX.CreateAxaptaObject("Dictionary"))
                {
                    tableId = (int)dictionary.Call("tableName2Id", table);
                    ServerCache.Instance.AddTableId(table, (int)tableId);
                }
            }
            return (int)tableId;
        }

        /// <summary>
        /// Same cached name-to-id pattern as TableName2Id, applied to extended data types through
        /// Dictionary.typeName2Id.
        /// </summary>
        internal static int TypeNameToId(string typeName, Axapta oAX)
        {
            int? typeId = ServerCache.Instance.GetTypeId(typeName);
            if (typeId == null)
            {
                using (AxaptaObject dictionary = oAX.CreateAxaptaObject("Dictionary"))
                {
                    typeId = (int)dictionary.Call("typeName2Id", typeName);
                    ServerCache.Instance.AddTypeId(typeName, (int)typeId);
                }
            }
            return (int)typeId;
        }

        /// <summary>
        /// Maps a type id to its name; as in EnumIdToName, a null or empty cached name is treated
        /// as absent.
        /// </summary>
        internal static string TypeIdToName(int typeId, Axapta axapta)
        {
            string retValue = ServerCache.Instance.GetTypeName(typeId);
            if (string.IsNullOrEmpty(retValue))
            {
                using (AxaptaObject dictionary = axapta.CreateAxaptaObject("Dictionary"))
                {
                    retValue = dictionary.Call("typeName", typeId).ToString();
                    // The pair is stored through AddTypeId with the returned name as key, the
                    // store TypeNameToId reads.
                    ServerCache.Instance.AddTypeId(retValue, typeId);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Despite the argument being an id, this returns the configuration key's name from
        /// Dictionary.configurationKeyName, with no caching, so each call costs a remote round
        /// trip.
        /// </summary>
        internal static string ConfigurationKeyNameToId(int configurationKeyId, Axapta axapta)
        {
            string retValue;
            using (AxaptaObject dictionary = axapta.CreateAxaptaObject("Dictionary"))
            {
                retValue = dictionary.Call("configurationKeyName", configurationKeyId).ToString();
            }
            return retValue;
        }

        /// <summary>
        /// Maps a numeric data type id to a display name using a fixed table of 19 cases, 0 through
        /// 18; for example 6 gives "DateTime" and 15 gives "Guid".
        /// </summary>
        internal static string DataTypeIdToName(int dataTypeId)
        {
            string name = string.Empty;
            switch (dataTypeId)
            {
                case 0:
                    name = "String";
                    break;
                case 1:
                    name = "Integer";
                    break;
                case 2:
                    name = "Real";
                    break;
                case 3:
                    name = "Date";
                    break;
                case 4:
                    name = "Enum";
                    break;
                case 5:
                    name = "RString";
                    break;
                case 6:
                    name = "DateTime";
                    break;
                case 7:
                    name = "Container";
                    break;
                case 8:
                    name = "VarString";
                    break;
                case 9:
                    name = "Record";
                    break;
                case 10:
                    name = "Class";
                    break;
                case 11:
                    name = "UserType";
                    break;
                case 12:
                    name = "AnyType";
                    break;
                case 13:
                    name = "BLOB";
                    break;
                case 14:
                    name = "void";
                    break;
                case 15:
                    name = "Guid";
                    break;
                case 16:
                    name = "Int64";
                    break;
                case 17:
                    name = "Time";
                    break;
                case 18:
                    name = "VarArg";
                    break;
            }
            // Any id outside 0 to 18, including negatives, falls through the switch and returns
            // string.Empty.
            return name;
        }
        #endregion

        #region Queries

        /// <summary>
        /// Every non-null input returns 0, whether or not it matches "innerjoin"; a null input
        /// throws NullReferenceException at ToLower.
        /// </summary>
        internal static int ConvertJoinModeToNum(string inJoinMode)
        {
            int joinModeNum = 0; // JoinMode.InnerJoin
            switch (inJoinMode.ToLower())
            {
                case "innerjoin":
                    joinModeNum = 0;
                    break;
            }

            return joinModeNum;
        }

        /// <summary>
        /// Case-insensitive: "Descending" or "DESCENDING" give 1, and every other non-null string,
        /// including unrecognised ones, gives 0 as if ascending.
        /// </summary>
        internal static int ConvertSortModeToNum(string inSortMode)
        {
            int sortModeNum = 0; // SortOrder.Ascending
            switch (inSortMode.ToLower())
            {
                case "ascending":
                    sortModeNum = 0;
                    break;

                case "descending":
                    sortModeNum = 1;
                    break;
            }

            return sortModeNum;
        }

        /// <summary>
        /// Matching is on the upper-cased input, so "sum" and "Sum" both give 1; an unrecognised
        /// name keeps the initial 0 and is indistinguishable from "AVG".
        /// </summary>
        internal static int ConvertAggregationToNum(string inAggregationMode)
        {
            int aggregationNum = 0; // Aggregation.Avg;

            switch (inAggregationMode.ToUpper())
            {
                case "AVG":
                    aggregationNum = 0;
                    break;
                case "SUM":
                    aggregationNum = 1;
                    break;
                case "MIN":
                    aggregationNum = 2;
                    break;
                case "MAX":
                    aggregationNum = 3;
                    break;
                case "COUNT":
                    aggregationNum = 4;
                    break;
                case "DATABASE":
                    aggregationNum = 5;
                    break;
            }

            return aggregationNum;
        }

        /// <summary>
        /// Converts a lower-case function word to its aggregation code, for example "average"
        /// becomes "AVG"; the inverse is ConvertAggregationToFunction, so the two round-trip for
        /// the six listed values.
        /// </summary>
        internal static string ConvertFunctionToAggregation(string function)
        {
            string Aggregation = null;

            switch (function.ToLower())
            {
                case "sum":
                    Aggregation = "SUM";
                    break;
                case "average":
                    Aggregation = "AVG";
                    break;
                case "min":
                    Aggregation = "MIN";
                    break;
                case "max":
                    Aggregation = "MAX";
                    break;
                case "count":
                    Aggregation = "COUNT";
                    break;
                case "database":
                    Aggregation = "DATABASE";
                    break;
                // Unrecognised function names, including an empty string, become "SUM" rather than
                // failing.
                default:
                    Aggregation = "SUM";
                    break;

            }
            return Aggregation;
        }

        /// <summary>
        /// Inverse of ConvertFunctionToAggregation: "AVG" becomes "average", while other codes are
        /// lower-cased, and any unknown code becomes "sum".
        /// </summary>
        internal static string ConvertAggregationToFunction(string function)
        {
            string Aggregation = null;

            switch (function.ToUpper())
            {
                case "SUM":
                    Aggregation = "sum";
                    break;
                case "AVG":
                    Aggregation = "average";
                    break;
                case "MIN":
                    Aggregation = "min";
                    break;
                case "MAX":
                    Aggregation = "max";
                    break;
                case "COUNT":
                    Aggregation = "count";
                    break;
                case "DATABASE":
                    Aggregation = "database";
                    break;
                default:
                    Aggregation = "sum";
                    break;

            }
            return Aggregation;
        }

        #endregion

        #region Labels

        /// <summary>
        /// Gets a field/EDT label string.
        /// </summary>
        /// <param name="ax">Axapta object.</param>
        /// <param name="fieldId">Field ID.</param>
        /// <param name="tableId">Table ID.</param>
        /// <returns>Label string.</returns>
        internal static string GetInheritedLabel(Axapta ax, int fieldId, int tableId)
        {
            string retVal = string.Empty;
            // SysDictField takes the table id first and the field id second, the reverse of this
            // method's parameter order.
            using (AxaptaObject Axthelper = ax.CreateAxaptaObject("SysDictField", tableId, fieldId))
            {
                if (Axthelper != null)
                {
                    retVal = (string)Axthelper.Call("labelLabel");
                    // labelLabel is tried first; only when it returns an empty string does the
                    // method fall back to label, and a null from either call is not handled here.
                    if (retVal.Equals(string.Empty))
                    {
                        retVal = (string)Axthelper.Call("label");
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets a field/EDT label string.
        /// </summary>
        /// <param name="ax">Axapta object.</param>
        /// <param name="edtId">EDT ID.</param>
        /// <returns>Label string.</returns>
        internal static string GetInheritedLabel(Axapta ax, int edtId)
        {
            string retVal = string.Empty;
            // Same fallback as the field overload, but built from an extended data type id through
            // SysDictType.
            using (AxaptaObject Axthelper = ax.CreateAxaptaObject("SysDictType", edtId))
            {
                if (Axthelper != null)
                {
                    retVal = (string)Axthelper.Call("labelLabel");
                    if (retVal.Equals(string.Empty))
                    {
                        retVal = (string)Axthelper.Call("label");
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets a field/EDT help text string.
        /// </summary>
        /// <param name="ax">Axapta object.</param>
        /// <param name="fieldId">Field ID.</param>
        /// <param name="tableId">Table ID.</param>
        /// <returns>Help text string.</returns>
        internal static string GetInheritedHelpText(Axapta ax, int fieldId, int tableId)
        {
            string retVal = string.Empty;
            // Builds SysDictField from table id then field id, as in GetInheritedLabel.
            using (AxaptaObject Axthelper = ax.CreateAxaptaObject("SysDictField", tableId, fieldId))
            {
                if (Axthelper != null)
                {
                    // helpLabelId is read first, and help is used only when that returns an empty
                    // string.
                    retVal = (string)Axthelper.Call("helpLabelId");
                    if (retVal.Equals(string.Empty))
                    {
                        retVal = (string)Axthelper.Call("help");
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets a field/EDT help text string.
        /// </summary>
        /// <param name="ax">Axapta object.</param>
        /// <param name="edtId">EDT ID.</param>
        /// <returns>Help text string.</returns>
        internal static string GetInheritedHelpText(Axapta ax, int edtId)
        {
            string retVal = string.Empty;
            // The help text counterpart of the EDT label overload, reading helpLabelId and then
            // help from SysDictType.
            using (AxaptaObject Axthelper = ax.CreateAxaptaObject("SysDictType", edtId))
            {
                if (Axthelper != null)
                {
                    retVal = (string)Axthelper.Call("helpLabelId");
                    if (retVal.Equals(string.Empty))
                    {
                        retVal = (string)Axthelper.Call("help");
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets a label string.
        /// </summary>
        /// <param name="labelId">Label ID.</param>
        /// <param name="ax">Axapta object.</param>
        /// <returns>Label string.</returns>
        internal static string GetLabel(string labelId, Axapta ax)
        {
            // Passing null as the language makes the three-argument overload use the session's
            // interface language.
            return GetLabel(ax, labelId, null);
        }

        /// <summary>
        /// Gets a label string.
        /// </summary>
        /// <param name="ax">Axapta object.</param>
        /// <param name="labelId">Label ID.</param>
        /// <param name="language">Language code.</param>
        /// <returns>Label string.</returns>
        internal static string GetLabel(Axapta ax, string labelId, string language)
        {
            // Null or empty language falls back to the user's interface language, which
            // GetUserLanguageCode returns already upper-cased.
            if (language == null || language.Equals(string.Empty))
            {
                language = GetUserLanguageCode(ax);
            }
            else
            {
                // Upper-casing makes cache keys from explicit languages agree with those from
                // GetUserLanguageCode; for example "en-us" and "EN-US" share one cache entry.
                language = language.ToUpper();
            }

            // Only null is a miss here, so a cached empty label string is returned without calling
            // the AOS again.
            string retVal = ServerCache.Instance.GetLabel(language, labelId);
            if (retVal == null)
            {
                // The label is resolved by the static sysLabel.labelId2String method for the
                // chosen language and then cached under that language and label id.
                retVal = ax.CallStaticClassMethod("sysLabel", "labelId2String", labelId, language).ToString();
                ServerCache.Instance.AddLabel(language, labelId, retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Gets our language code.
        /// </summary>
        /// <param name="ax">Axapta object.</param>
        /// <returns>Language code.</returns>
        internal static string GetUserLanguageCode(Axapta ax)
        {
            string lang;
            using (AxaptaObject xSessionHandle = ax.CreateAxaptaObject("xSession"))
            {
                // The interface language is upper-cased so that it matches the form GetLabel uses
                // for cache keys.
                lang = xSessionHandle.Call("interfaceLanguage").ToString().ToUpper();
            }
            return lang;
        }

        #endregion

        #region Company

        /// <summary>
        /// Returns the current company id from Global.curExt2dataareaid; the cast gives null if the
        /// call returns null.
        /// </summary>
        internal static string CompanyDefaultGet(Axapta ax)
        {
            return (string)ax.CallStaticClassMethod("Global", "curExt2dataareaid", 1394);//this 1394 is int type for AX system function (USR_MODE_NONE_SILENT)
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Initialize all the ids and name ids mapping using the AOT.
        /// </summary>
        /// <param name="query">The IQuery.</param>
        /// <param name="axapta">The Axapta OLEComobject.</param>
        public static void ResolveIDs(IQuery query, Axapta axapta)
        {
            // Populates the Id of every data source, and of each non-dimension output and range
            // field, in place on the query's objects.
            List<Field> dimensionFields;
            foreach (DataSource dataSource in query.DataSources)
            {
                // Every data source id is resolved first, even when the data source has no fields.
                dataSource.Id = TableName2Id(dataSource.Name, axapta);
                // Handling dimension field separately because the dimension field has lazy loading 
                // which will cause the call of FieldNum() to be very expensive
                dimensionFields = ExtractDimensionFields(axapta, dataSource, ((IEnumerable)dataSource.OutputFields.Values).Cast<Field>().ToList());
                // The cast to FieldOutputField inside the loop assumes every output field value is
                // of that type; any other type throws InvalidCastException.
                foreach (FieldOutputField outputField in dataSource.OutputFields.Values)
                {
                    // Dimension fields are skipped and keep whatever Id they already had; on
                    // platforms other than AX 2012 the dimension list is empty, so every field is
                    // resolved.
                    if (!dimensionFields.Contains(outputField))
                    {
                        outputField.Id = FieldNum(dataSource.Name, outputField.Name, axapta);
                    }
                }

                // Handling dimension field separately because the dimension field has lazy loading 
                // which will cause the call of FieldNum() to be very expensive
                dimensionFields = ExtractDimensionFields(axapta, dataSource, dataSource.RangeFields.Values.ToList<Field>());
                // Range fields are treated the same way, with their own dimension list, and each
                // must be a FieldString.
                foreach (FieldString rangeField in dataSource.RangeFields.Values)
                {
                    if (!dimensionFields.Contains(rangeField))
                    {
                        rangeField.Id = FieldNum(dataSource.Name, rangeField.Name, axapta);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the subset of fields whose AOT metadata marks them as ledger dimension fields;
        /// on platforms other than AX 2012, or when the table or view metadata is not found, the
        /// list is empty.
        /// </summary>
        internal static List<Field> ExtractLedgerDimensionFields(
            Axapta axapta,
            DataSource dataSource,
            List<Field> fields)
        {
            var retursList = new List<Field>();
            if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                // Any data source type other than Table is loaded as a view.
                var currentTable = dataSource.DataSourceType == DataSourceType.Table ?
                        AotFactory.AotTable(axapta, dataSource.Name, false) : AotFactory.AotView(axapta, dataSource.Name, false);
                if (currentTable != null)
                {
                    // A field qualifies only if it exists in the AOT field list, carries
                    // IsLedgerDimensionField, and that attribute parses as true; bool.Parse throws
                    // FormatException for anything but "True" or "False" in any letter case.
                    retursList.AddRange(fields.Where(field => currentTable.Fields.ContainsKey(field.Name) &&
                                                            currentTable.Fields[field.Name].Attributes
                                                            .ContainsKey("IsLedgerDimensionField") &&
                                                            bool.Parse(currentTable.Fields[field.Name].Attributes["IsLedgerDimensionField"])));

                }
            }
            return retursList;
        }

        /// <summary>
        /// Same filter as ExtractLedgerDimensionFields, with the matches grouped by their
        /// DimensionFieldName attribute; for example fields A and B, both naming "D", give one
        /// entry "D" holding A and B.
        /// </summary>
        internal static Dictionary<string, List<Field>> ExtractLedgerDimensionFieldsByLedgerDimFieldName(
            Axapta axapta,
            DataSource dataSource,
            List<Field> fields)
        {
            Dictionary<string, List<Field>> retursList = new Dictionary<string, List<Field>>();
            if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                var currentTable = dataSource.DataSourceType == DataSourceType.Table ?
                        AotFactory.AotTable(axapta, dataSource.Name, false) : AotFactory.AotView(axapta, dataSource.Name, false);
                if (currentTable != null)
                {
                    // A qualifying field without a DimensionFieldName attribute makes the grouping
                    // throw KeyNotFoundException.
                    retursList = fields.Where(field => currentTable.Fields.ContainsKey(field.Name) &&
                                                       currentTable.Fields[field.Name].Attributes
                                                        .ContainsKey("IsLedgerDimensionField") &&
                                                        bool.Parse(currentTable.Fields[field.Name].Attributes["IsLedgerDimensionField"]))
                                         .GroupBy(
                                            field => currentTable.Fields[field.Name]
                                            .Attributes["DimensionFieldName"])
                                         .ToDictionary(
                                            group => group.Key,
                                            group => group.ToList());
                }
            }
            return retursList;
        }

        /// <summary>
        /// Same structure as ExtractLedgerDimensionFields but tests the IsDefaultDimensionField
        /// attribute.
        /// </summary>
        internal static List<Field> ExtractDefaultDimensionFields(
            Axapta axapta,
            DataSource dataSource,
            List<Field> fields)
        {
            var retursList = new List<Field>();
            if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                var currentTable = dataSource.DataSourceType == DataSourceType.Table ?
                        AotFactory.AotTable(axapta, dataSource.Name, false) : AotFactory.AotView(axapta, dataSource.Name, false);

                if (currentTable != null)
                {
                    // The attribute must be present and parse as true; a field missing from the
                    // AOT metadata is silently excluded.
                    retursList.AddRange(fields.Where(field => currentTable.Fields.ContainsKey(field.Name) &&
                                                            currentTable.Fields[field.Name].Attributes
                                                            .ContainsKey("IsDefaultDimensionField") &&
                                                            bool.Parse(currentTable.Fields[field.Name].Attributes[
                                                            "IsDefaultDimensionField"])));
                }
            }
            return retursList;
        }

        /// <summary>
        /// Loads the AOT metadata for a data source, using the view loader for every type other
        /// than Table.
        /// </summary>
        internal static Aot DataSourceAot(Axapta axapta, DataSource dataSource)
        {
            var table = dataSource.DataSourceType == DataSourceType.Table ?
                    AotFactory.AotTable(axapta, dataSource.Name, false) : AotFactory.AotView(axapta, dataSource.Name, false);
            return table;
        } 

        /// <summary>
        /// Default dimension counterpart of ExtractLedgerDimensionFieldsByLedgerDimFieldName, keyed
        /// by DimensionFieldName.
        /// </summary>
        internal static Dictionary<string, List<Field>> ExtractDefaultDimensionFieldsByDefaultDimFieldName(
            Axapta axapta,
            DataSource dataSource,
            List<Field> fields)
        {
            Dictionary<string, List<Field>> retursList = new Dictionary<string, List<Field>>();
            if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                var currentTable = dataSource.DataSourceType == DataSourceType.Table ?
                        AotFactory.AotTable(axapta, dataSource.Name, false) : AotFactory.AotView(axapta, dataSource.Name, false);
                if (currentTable != null)
                {
                    // As with the ledger version, missing DimensionFieldName on a qualifying field
                    // throws during grouping.
                    retursList = fields.Where(field => currentTable.Fields.ContainsKey(field.Name) &&
                                                       currentTable.Fields[field.Name].Attributes
                                                        .ContainsKey("IsDefaultDimensionField") &&
                                                        bool.Parse(currentTable.Fields[field.Name].Attributes["IsDefaultDimensionField"]))
                                         .GroupBy(
                                            field => currentTable.Fields[field.Name]
                                            .Attributes["DimensionFieldName"])
                                         .ToDictionary(
                                            group => group.Key,
                                            group => group.ToList());
                }
            }
            return retursList;
        }

        /// <summary>
        /// Combines ledger and default dimension fields into one list, ledger ones first; a field
        /// flagged as both appears twice.
        /// </summary>
        internal static List<Field> ExtractDimensionFields(
            Axapta axapta,
            DataSource dataSource,
            List<Field> fields)
        {
            // The ledger method returns a new list on every call, so appending to it here does not
            // alter any shared state.
            List<Field> retursList = ServerUtility.ExtractLedgerDimensionFields(axapta, dataSource, fields);
            // This loads the same table or view metadata a second time, through the default
            // dimension extraction.
            retursList.AddRange(ServerUtility.ExtractDefaultDimensionFields(axapta, dataSource, fields));
            return retursList;
        }

        /// <summary>
        /// Adds Joining Fields to Query if not already present
        /// </summary>
        /// <param name="axapta">The Axapta object.</param>
        /// <param name="query">The query.</param>
        internal static void AddJoiningFieldsToQuery(Axapta axapta, IQuery query)
        {
            // Indexes data sources by key so parents can be found by ParentFieldDataSourceKey;
            // duplicate keys make ToDictionary throw ArgumentException.
            Dictionary<string, DataSource> dataSources = query.DataSources.ToDictionary(ds => ds.Key, ds => ds);
            Aot currentTable;

            foreach (DataSource dataSource in query.DataSources)
            {
                // Loaded up front because the dimension pass at the end of each iteration needs it
                // even when the data source has no parent.
                currentTable = dataSource.DataSourceType == DataSourceType.Table ?
                        AotFactory.AotTable(axapta, dataSource.Name, false) : AotFactory.AotView(axapta, dataSource.Name, false);
                // Only joined data sources have a parent field key; root data sources skip
                // straight to the dimension pass.
                if (dataSource.ParentFieldKey != null)
                {
                    // A relation join adds both sides of every field pair in the named AOT
                    // relation, whereas the other branch adds only the single parent field.
                    if (dataSource.IsRelationJoin)
                    {
                        DataSource parentDataSource = dataSources[dataSource.ParentFieldDataSourceKey];
                        Aot parentTable = parentDataSource.DataSourceType == DataSourceType.Table ?
                        AotFactory.AotTable(axapta, parentDataSource.Name, false) : AotFactory.AotView(axapta, parentDataSource.Name, false);
                        Aot currentDataSourceTable = dataSource.DataSourceType == DataSourceType.Table ?
                        AotFactory.AotTable(axapta, dataSource.Name, false) : AotFactory.AotView(axapta, dataSource.Name, false);
                        String relationName = dataSource.ParentFieldName;
                        // The relation is looked up on the parent table by an exact,
                        // case-sensitive match of its Name attribute; the first match wins, and no
                        // match means nothing is added.
                        AxRelation requiredRelation = parentTable.Relations.
                            Where(rel => rel.Attributes["Name"].Equals(relationName)).
                            FirstOrDefault();

                        // Add joining fields if this relation exists in Ax
                        if (requiredRelation != null)
                        {
                            foreach (FieldRelationship fieldRelationship in requiredRelation.FieldRelationships)
                            {
                                // Pk fields
                                if (!string.IsNullOrEmpty(fieldRelationship.PkField))
                                {
                                    // Existing output fields are detected by the key data source
                                    // key, dot, field name, so with parent key "p" and primary key
                                    // field "F" the check is for "p.F".
                                    var pkKey = parentDataSource.Key + "." + fieldRelationship.PkField;
                                    if (!parentDataSource.OutputFields.ContainsKey(pkKey))
                                    {
                                        var field = parentTable.Fields[fieldRelationship.PkField];
                                        var outputField = new FieldOutputField(field.Attributes["Name"], Aggregation.None, false, field.Attributes["Type"], field.Attributes["Label"], parentDataSource);
                                        // Fields added only to support the join are flagged with
                                        // EXCLUDE_AS_SORT_FIELD set to "True".
                                        outputField.Attributes[AxConstants.AxFieldAttributeName.EXCLUDE_AS_SORT_FIELD] = bool.TrueString;
                                        parentDataSource.OutputFields.Add(outputField.Key, outputField);
                                    }
                                }

                                // Fk fields
                                if (!string.IsNullOrEmpty(fieldRelationship.FkField))
                                {
                                    // The foreign key side is checked and added on the child data
                                    // source, using the child's AOT metadata.
                                    var fkKey = dataSource.Key + "." + fieldRelationship.FkField;
                                    if (!dataSource.OutputFields.ContainsKey(fkKey))
                                    {
                                        var field = currentDataSourceTable.Fields[fieldRelationship.FkField];
                                        var outputField = new FieldOutputField(field.Attributes["Name"], Aggregation.None, false,
                                        field.Attributes["Type"], field.Attributes["Label"], dataSource);
                                        outputField.Attributes[AxConstants.AxFieldAttributeName.EXCLUDE_AS_SORT_FIELD] = bool.TrueString;
                                        dataSource.OutputFields.Add(outputField.Key, outputField);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // For a plain field join, the parent field is added to the parent data
                        // source only if the ParentFieldKey output field is absent and the AOT
                        // parent has a field named ParentFieldName.
                        if (!dataSources[dataSource.ParentFieldDataSourceKey].OutputFields.ContainsKey(dataSource.ParentFieldKey))
                        {
                            DataSource parentDataSource = dataSources[dataSource.ParentFieldDataSourceKey];
                            Aot parentTable = parentDataSource.DataSourceType == DataSourceType.Table ?
                            AotFactory.AotTable(axapta, parentDataSource.Name, false) :AotFactory.AotView(axapta, parentDataSource.Name, false);

                            if (parentTable.Fields.ContainsKey(dataSource.ParentFieldName))
                            {
                                var field = parentTable.Fields[dataSource.ParentFieldName];
                                var outputField = new FieldOutputField(field.Attributes["Name"], Aggregation.None, false, field.Attributes["Type"], field.Attributes["Label"], parentDataSource);
                                outputField.Attributes[AxConstants.AxFieldAttributeName.EXCLUDE_AS_SORT_FIELD] = bool.TrueString;
                                parentDataSource.OutputFields.Add(outputField.Key, outputField);
                            }
                        }
                    }
                }

                // On AX 2012, every ledger or default dimension output field also needs its
                // related DimensionFieldName field in the output.
                if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) && currentTable != null)
                {
                    // New fields are collected here and added after the loop, because adding to
                    // OutputFields while enumerating its values would throw
                    // InvalidOperationException.
                    List<FieldOutputField> dimensionFieldsToAdd = new List<FieldOutputField>();
                    foreach (FieldOutputField outputField in dataSource.OutputFields.Values)
                    {
                        // Indexing Fields by the output field name throws KeyNotFoundException if
                        // an output field, including a join field just added, is not in the AOT
                        // metadata.
                        if ((currentTable.Fields[outputField.Name].Attributes.ContainsKey("IsLedgerDimensionField") &&
                            bool.Parse(currentTable.Fields[outputField.Name].Attributes["IsLedgerDimensionField"]))
                            ||
                            (currentTable.Fields[outputField.Name].Attributes.ContainsKey("IsDefaultDimensionField") &&
                            bool.Parse(currentTable.Fields[outputField.Name].Attributes["IsDefaultDimensionField"])))
                        {
                            string dimensionFieldNameToAdd = currentTable.Fields[outputField.Name].Attributes["DimensionFieldName"];
                            // The dimension field is added only if neither the existing output
                            // fields nor the pending list already holds that name, so two
                            // dimension fields sharing one DimensionFieldName add it once.
                            if ((dataSource.OutputFields.Values.Where(existingField => existingField.Name.Equals(dimensionFieldNameToAdd))).Count() == 0 &&
                                (dimensionFieldsToAdd.Where(existingField => existingField.Name.Equals(dimensionFieldNameToAdd))).Count() == 0)
                            {
                                FieldOutputField dimensionFieldToAdd = new FieldOutputField(dimensionFieldNameToAdd, Aggregation.None, false,
                                currentTable.Fields[dimensionFieldNameToAdd].Attributes["Type"],
                                currentTable.Fields[dimensionFieldNameToAdd].Attributes["Label"], dataSource);
                                dimensionFieldToAdd.Attributes[AxConstants.AxFieldAttributeName.EXCLUDE_AS_SORT_FIELD] = bool.TrueString;
                                dimensionFieldsToAdd.Add(dimensionFieldToAdd);
                            }
                        }
                    }
                    // Pending fields are added under their own Key; a key already present in
                    // OutputFields makes Add throw ArgumentException.
                    foreach (FieldOutputField field in dimensionFieldsToAdd)
                    {
                        dataSource.OutputFields.Add(field.Key, field);
                    }
                }
            }
        }
        #endregion
    }
}
