#if ATLASAX6SERVICE

using CyriRen.Atlas6.CommonServer;
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.Query;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    /// <summary>
    /// Utility klasse
    /// </summary>
    static class ServerUtility
    {
        private const string TABLE_CACHE_KEY_FORMAT = "{0}.{1}"; //Tablename.fieldname
        private const string ENUM_CACHE_KEY_FORMAT = "{0}.{1}"; //Enumname.symbol

        /// <summary>
        /// Ermittelt den Index eines Spaltenname eine gegebene Tabelle
        /// </summary>
        /// <param name="tableName">Tabellenname</param>
        /// <param name="fieldName">Spaltenname</param>
        /// <param name="oAX">AX Connector</param>
        /// <returns>Index der Spalte</returns>
        internal static int FieldNum(string tableName, string fieldName, Axapta oAX)
        {
            string cacheSchema = string.Format(TABLE_CACHE_KEY_FORMAT, tableName, fieldName);
            int? retval = ServerCache.Instance.GetFieldId(cacheSchema);
            if (!retval.HasValue)
            {
                using (AxaptaObject dictTable = oAX.CreateAxaptaObject("DictTable", TableName2Id(tableName, oAX)))
                {
                    retval = (int)dictTable.Call("fieldName2Id", fieldName);                    
                    ServerCache.Instance.AddFieldId(cacheSchema, retval.Value);
                }
            }
            return retval.Value;
        }

        

        /// <summary>
        /// Ermittelt den Wert der EnumId für den übergebenen EnumNamen und EnumValue
        /// </summary>
        /// <param name="enumName">Der Name des Enums für welchen der Wert ermittelt werden soll</param>
        /// <param name="enumValueName">Der Wert des Enum Eintrags, welcher ermittelt werden soll.</param>
        /// <param name="oAX">Der Axapta Connector</param>
        /// <returns>Den Wert der EnumId</returns>
        internal static int EnumValueNameToId(string enumName, string enumValueName, Axapta oAX)
        {
            string cacheKey = String.Format("{0}.{1}", enumName, enumValueName);
            int? retval = ServerCache.Instance.GetEnumIdBasedOnEnumValue(cacheKey);
            if (retval == null)
            {
                using (AxaptaObject dictEnum = oAX.CreateAxaptaObject("DictEnum", EnumName2Id(enumName, oAX)))
                {
                    retval = (int)dictEnum.Call("symbol2Value", enumValueName); //EnumValueName in EnumValueId
                    ServerCache.Instance.AddEnumIdBasedOnEnumValue(cacheKey, retval.Value);
                }                
            }
            return retval.Value;
        }

        
        /// <summary>
        /// Gibt zu einem enum Name und einem enum Wert den Text aus
        /// </summary>
        /// <param name="enumName">Der enumName</param>
        /// <param name="enumValue">Der enumWert</param>
        /// <param name="oAX">Axapta Connector</param>
        /// <returns>Gibt einen String aus</returns>
        internal static string EnumValueToName(string enumName, string enumValue, Axapta oAX)
        {
            string retStr;
            using (AxaptaObject dictEnum = oAX.CreateAxaptaObject("DictEnum", EnumName2Id(enumName, oAX)))
            {
                retStr = (string)dictEnum.Call("value2Name", enumValue);
            }
            return retStr;
        }

        /// <summary>
        /// Ermittelt den Id wert eines übergebenen Enums.
        /// </summary>
        /// <param name="enumName">Der Name des enums für welchen die Id geholt werden soll.</param>
        /// <param name="oAX">Der Axapta Connector</param>
        /// <returns>Gibt den Id des enums zurück</returns>
        internal static int EnumName2Id(string enumName, Axapta oAX)
        {
            int? retval = ServerCache.Instance.GetEnumIdBasedOnEnumName(enumName);
            if (retval == null)
            {
                using (AxaptaObject axd = oAX.CreateAxaptaObject("Dictionary"))
                {
                    retval = (int)axd.Call("enumName2Id", enumName);
                    ServerCache.Instance.AddEnumIdBasedOnEnumName(enumName, retval.Value);
                }
            }
            return retval.Value;
        }

        /// <summary>
        /// ermittelt zu einer Enum_id den enum Namen
        /// </summary>
        /// <param name="enumId">Der Enum Id</param>
        /// <param name="axapta">Der Axapta Connector</param>
        /// <returns>An sich immer den richtigen Enum Wert</returns>
        /// <remarks>Es kann aber vorkommen, dass man mit der falschen Id bzw. beim falschen
        /// Axapta Geräte sonstwas zurückbekommt.</remarks>
        internal static string EnumIdToName(int enumId, Axapta axapta)
        {
            string retval = ServerCache.Instance.GetEnumNameBasedOnEnumId(enumId);
            if (string.IsNullOrEmpty(retval))
            {
                using (var axd = axapta.CreateAxaptaObject("Dictionary"))
                {
                    retval = axd.Call("enumName", enumId).ToString();
                    ServerCache.Instance.AddEnumIdBasedOnEnumName(retval, enumId);
                }                
            }
            return retval;
        }

        /// <summary>
        /// Gibt zu einem Tabellen Namen die ID aus
        /// </summary>
        /// <param name="table">Name der Tabelle</param>
        /// <param name="oAX">Axapta Connector</param>
        /// <returns>int mit der Tabellen ID</returns>
        internal static int TableName2Id(string table, Axapta oAX)
        {
            int? retval = ServerCache.Instance.GetEntityId(table);
            if (!retval.HasValue)
            {
                using (AxaptaObject axd = oAX.CreateAxaptaObject("Dictionary"))
                {
                    retval = (int) axd.Call("tableName2Id", table);
                    ServerCache.Instance.AddEntityId(table, retval.Value);
                }                
            }
            return retval.Value;
        }

        /// <summary>
        /// Gibt zu einem typeName den Id aus.
        /// </summary>
        /// <param name="typeName">Der typeName für wenchen die Id ermittelt werden soll</param>
        /// <param name="oAX">Der Axapta Connector</param>
        /// <returns>Gibt die typeId zurück</returns>
        internal static int TypeNameToId(string typeName,Axapta oAX)
        {
            int? retValue = ServerCache.Instance.GetTypeId(typeName);
            if (retValue == null)
            {
                using (var axd = oAX.CreateAxaptaObject("Dictionary"))
                {
                    retValue = (int)axd.Call("typeName2Id", typeName);
                    ServerCache.Instance.AddTypeId(typeName, retValue.Value);
                }                    
            }
            return retValue.Value;

        }

        /// <summary>
        /// Versucht anhand eine TypeId den TypeName ausfindig zu machen.
        /// </summary>
        /// <param name="typeId">Die typeId für welche der TypeName gesucht wird.</param>
        /// <param name="axapta">Der Axapta Connector</param>
        /// <returns>Den name des Types für die Übergebene TypeId</returns>
        internal static string TypeIdToName( int typeId, Axapta axapta)
        {
            string retVal = ServerCache.Instance.GetTypeName(typeId);
            if (string.IsNullOrEmpty(retVal))
            {
                using (AxaptaObject axd = axapta.CreateAxaptaObject("Dictionary"))
                {
                    retVal = axd.Call("typeName", typeId).ToString();
                    ServerCache.Instance.AddTypeId(retVal, typeId);
                }                
            }
               
            return retVal;
        }
        /// <summary>
        /// Gibt anhand eine configurationKeyId den configurationKeyName zurück.
        /// </summary>
        /// <param name="configurationKeyId">Die configurationKeyId für welche der ConfigkeyName zurück gegeben werden soll.</param>
        /// <param name="axapta">Der Axapta Connector</param>
        /// <returns>Gibt den Name des ConfigKeys zurück</returns>
        internal static string ConfigurationKeyNameToId(int configurationKeyId, Axapta axapta)
        {
            string retVal;
            using (AxaptaObject axd = axapta.CreateAxaptaObject("Dictionary"))
            {
                retVal = axd.Call("configurationKeyName", configurationKeyId).ToString();
            }                
            return retVal;
        }


        internal static string DataTypeIdToName(int dataTypeId)
        {
            string retVal = string.Empty;

            switch (dataTypeId)
            {
                case 0:
                    retVal = "String";
                    break;
                case 1:
                    retVal = "Integer";
                    break;
                case 2:
                    retVal = "Real";
                    break;
                case 3:
                    retVal = "Date";
                    break;
                case 4:
                    retVal = "Enum";
                    break;
                case 5:
                    retVal = "RString";
                    break;
                case 6:
                    retVal = "DateTime";
                    break;
                case 7:
                    retVal = "Container";
                    break;
                case 8:
                    retVal = "VarString";
                    break;
                case 9:
                    retVal = "Record";
                    break;
                case 10:
                    retVal = "Class";
                    break;
                case 11:
                    retVal = "UserType";
                    break;
                case 12:
                    retVal = "AnyType";
                    break;
                case 13:
                    retVal = "BLOB";
                    break;
                case 14:
                    retVal = "void";
                    break;
                case 15:
                    retVal = "Guid";
                    break;
                case 16:
                    retVal = "Int64";
                    break;
                case 17:
                    retVal = "Time";
                    break;
                case 18:
                    retVal = "VarArg";
                    break;
                default:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Methode welche den Text für das inJoinMode in den entsprechenden
        /// Integer Wert wandelt.
        /// </summary>
        /// <param name="inJoinMode">Der String welcher in eine Wert umgewandelt werden soll</param>
        /// <returns>Gibt den Integer Wert für den Text zurück</returns>
        /// <remarks>Im Falle des Ranges sollte man auf der KV Seite einmal den mgl.suchen
        /// Parameter suchen, dann auf das Enum konvertieren und danach mit dieser Methode auf den
        /// Integer umwandeln.</remarks>
        internal static int ConvertJoinModeToNum(String inJoinMode)
        {
            int retVal = 0;
            switch (inJoinMode.ToLower())
            {
                case "innerjoin":
                    retVal = 0;
                    break;
                case "outerjoin":
                    retVal = 1;
                    break;
                default:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Methode welche den Text für das inSortMode in den entsprechenden
        /// Integer Wert wandelt.
        /// </summary>
        /// <param name="inSortMode">Der String welcher in eine Wert umgewandelt werden soll</param>
        /// <returns>Gibt den Integer Wert für den Text zurück</returns>
        /// <remarks>Im Falle des Ranges sollte man auf der KV Seite einmal den mgl.suchen
        /// Parameter suchen, dann auf das Enum konvertieren und danach mit dieser Methode auf den
        /// Integer umwandeln.</remarks>
        internal static int ConvertSortModeToNum(String inSortMode)
        {
            int retVal = 0;
            switch (inSortMode.ToLower())
            {
                case "ascending":
                    retVal = 0;
                    break;
                case "descending":
                    retVal = 1;
                    break;
                default:
                    break;
            }
            return retVal;
        }

        internal static int ConvertAggregationToNum(string inAggregationMode)
        {
            int retVal = 0;

            switch (inAggregationMode.ToUpper())
            {
                case "SUM":
                    retVal = 1;
                    break;
                case "MIN":
                    retVal = 2;
                    break;
                case "MAX":
                    retVal = 3;
                    break;
                case "COUNT":
                    retVal = 4;
                    break;
                case "DATABASE":
                    retVal = 5;
                    break;
                case "AVG":
                    break;
                default:
                    break;
            }

            return retVal;
        }

        internal static string ConvertFunctionToAggregation(string function)
        {
            string retVal = null;

            switch (function.ToLower())
            {
                case "sum":
                    retVal = "SUM";
                    break;
                case "average":
                    retVal = "AVG";
                    break;
                case "min":
                    retVal = "MIN";
                    break;
                case "max":
                    retVal = "MAX";
                    break;
                case "count":
                    retVal = "COUNT";
                    break;
                case "database":
                    retVal = "DATABASE";
                    break;
                default:
                    retVal = "SUM";
                    break;
            }

            return retVal;
        }

        internal static string ConvertAggregationToFunction(string function)
        {
            string retVal = null;

            switch (function.ToUpper())
            {
                case "SUM":
                    retVal = "sum";
                    break;
                case "AVG":
                    retVal = "average";
                    break;
                case "MIN":
                    retVal = "min";
                    break;
                case "MAX":
                    retVal = "max";
                    break;
                case "COUNT":
                    retVal = "count";
                    break;
                case "DATABASE":
                    retVal = "database";
                    break;
                default:
                    retVal = "sum";
                    break;
            }

            return retVal;
        }


        internal static string GetInheritedLabel(Axapta ax, int fieldId, int tableId)
        {
            string label = string.Empty;
            using (AxaptaObject dictField = ax.CreateAxaptaObject("SysDictField", tableId, fieldId))
            {
                if (dictField != null)
                {
                    label = (string)dictField.Call("labelLabel");
                    if (label.Equals(string.Empty))
                    {
                        label = (string)dictField.Call("label");
                    }
                }
            }
            return label;
        }

        internal static string GetInheritedLabel(Axapta ax, int edtId)
        {
            string label = string.Empty;
            using (AxaptaObject dictType = ax.CreateAxaptaObject("SysDictType", edtId))
            {
                if (dictType != null)
                {
                    label = (string)dictType.Call("labelLabel");
                    if (label.Equals(string.Empty))
                    {
                        label = (string)dictType.Call("label");
                    }
                }
            }
            return label;
        }

        internal static string GetInheritedHelpText(Axapta ax, int fieldId, int tableId)
        {
            string text = string.Empty;
            using (AxaptaObject dictField = ax.CreateAxaptaObject("SysDictField", tableId, fieldId))
            {
                if (dictField != null)
                {
                    text = (string)dictField.Call("helpLabelId");
                    if (text.Equals(string.Empty))
                    {
                        text = (string)dictField.Call("help");
                    }
                }
            }
            return text;
        }

        internal static string GetInheritedHelpText(Axapta ax, int edtId)
        {
            string text = string.Empty;
            using (AxaptaObject dictType = ax.CreateAxaptaObject("SysDictType", edtId))
            {
                if (dictType != null)
                {
                    text = (string)dictType.Call("helpLabelId");
                    if (text.Equals(string.Empty))
                    {
                        text = (string)dictType.Call("help");
                    }
                }
            }
            return text;
        }

        internal static string GetLabel(String labelId, Axapta ax)
        { 
            return ServerUtility.GetLabel(ax, labelId, null);
        }

        internal static string GetLabel(Axapta ax, string labelId, string language)
        {
            if (language == null || language.Equals(string.Empty))
                language = GetUserLanguageCode(ax);
            else
                language = language.ToUpper();

            string labelString = ServerCache.Instance.GetLabel(language, labelId);
            if (labelString == null)
            {
                //das wird sekundenlang aufgerufen - daher betoniert hier Caching
                labelString = ax.CallStaticClassMethod("sysLabel", "labelId2String", labelId, language).ToString();
                ServerCache.Instance.AddLabel(language, labelId, labelString);
            }

            return labelString;
        }

        internal static string GetUserLanguageCode(Axapta ax)
        {
            string result;
            using (AxaptaObject xSession = ax.CreateAxaptaObject("xSession"))
            {
                result = xSession.Call("interfaceLanguage").ToString().ToUpper();
            }
            return result;
        }


        internal static string CompanyDefaultGet(Axapta ax)
        {
            // 1394 = curExt = "extended"
            return (string)ax.CallStaticClassMethod("Global", "curExt2dataareaid", 1394);
        }

        // Resolves the IDs of all data sources and fields as part of the processing of a query
        public static void ResolveIDs(IServerQuery query, Axapta axapta)
        {
            foreach (var dataSource in query.DataSourcesList)
            {
                // resolve table ids
                dataSource.Id = TableName2Id(dataSource.Name, axapta); // This call to TableName2Id shouldn't be necessary, but the query returned from the client lacks an Id.
                var dimensionFields = ServerUtility.ExtractDimensionFields(axapta, dataSource, dataSource.OutputFields.Values.Cast<Field>().ToList());
                // resolve field ids for output fields
                foreach (FieldOutputField field in dataSource.OutputFields.Values)
                {
                    if (!dimensionFields.Contains(field))
                    {
                        field.Id = ServerUtility.FieldNum(dataSource.Name, field.Name, axapta);
                    }
                }
                // resolve field ids for filter fields
                var filterFieldsExceptDataAreaId = CompanyOperations.GetFiltersExceptDataAreaId(dataSource).OfType<Field>().ToList();
                dimensionFields = ServerUtility.ExtractDimensionFields(axapta, dataSource, filterFieldsExceptDataAreaId);
                foreach (var filter in filterFieldsExceptDataAreaId)
                {
                    if (!dimensionFields.Contains(filter))
                    {
                        filter.Id = ServerUtility.FieldNum(dataSource.Name, filter.Name, axapta);
                    }
                }
            }
        }

        // Analyzes the list of fields and extracts the ones belonging to ledger dimensions based on the field's attributes        
        internal static List<Field> ExtractLedgerDimensionFields(Axapta axapta, DataSource dataSource, List<Field> fields)
        {
            List<Field> result = new List<Field>();
            if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                Entity currentTable = dataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, dataSource.Name) : AotFactory.AotView(axapta, dataSource.Name);
                if (currentTable != null)
                {
                    result.AddRange(fields.Where(field => currentTable.Fields.ContainsKey(field.Name) && currentTable.Fields[field.Name].Attributes.ContainsKey("IsLedgerDimensionField") && bool.Parse(currentTable.Fields[field.Name].Attributes["IsLedgerDimensionField"])));
                }
            }
            return result;
        }

        // Analyzes the list of fields and extracts the ones belonging to ledger dimensions based on the field's attributes, returns a dictionary of lists of fields by their DimensionFieldName
        internal static Dictionary<string, List<Field>> ExtractLedgerDimensionFieldsByLedgerDimFieldName(Axapta axapta, DataSource dataSource, List<Field> fields)
        {
            Dictionary<string, List<Field>> result = new Dictionary<string, List<Field>>();
            if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                Entity currentTable = dataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, dataSource.Name) : AotFactory.AotView(axapta, dataSource.Name);
                if (currentTable != null)
                {
                    result = fields.Where(field => currentTable.Fields.ContainsKey(field.Name) && currentTable.Fields[field.Name].Attributes.ContainsKey("IsLedgerDimensionField") && bool.Parse(currentTable.Fields[field.Name].Attributes["IsLedgerDimensionField"])).GroupBy(field => currentTable.Fields[field.Name].Attributes["DimensionFieldName"]).ToDictionary(group => group.Key, group => group.ToList());
                }
            }
            return result;
        }

        // Analyzes the list of fields and extracts the ones belonging to default dimensions based on the field's attributes        
        internal static List<Field> ExtractDefaultDimensionFields(Axapta axapta, DataSource dataSource, List<Field> fields)
        {
            List<Field> result = new List<Field>();
            if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                Entity currentTable = dataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, dataSource.Name) : AotFactory.AotView(axapta, dataSource.Name);
                if (currentTable != null)
                {
                    result.AddRange(fields.Where(field => currentTable.Fields.ContainsKey(field.Name) && currentTable.Fields[field.Name].Attributes.ContainsKey("IsDefaultDimensionField") && bool.Parse(currentTable.Fields[field.Name].Attributes["IsDefaultDimensionField"])));
                }
            }
            return result;
        }

        internal static Entity DataSourceAot(Axapta axapta, DataSource dataSource)
        {
            return dataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, dataSource.Name) : AotFactory.AotView(axapta, dataSource.Name);
        }

        internal static Dictionary<string, List<Field>> ExtractDefaultDimensionFieldsByDefaultDimFieldName(Axapta axapta, DataSource dataSource, List<Field> fields)
        {
            Dictionary<string, List<Field>> result = new Dictionary<string, List<Field>>();
            if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                Entity currentTable = dataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, dataSource.Name) : AotFactory.AotView(axapta, dataSource.Name);
                if (currentTable != null)
                {
                    result = fields.Where(field => currentTable.Fields.ContainsKey(field.Name) && currentTable.Fields[field.Name].Attributes.ContainsKey("IsDefaultDimensionField") && bool.Parse(currentTable.Fields[field.Name].Attributes["IsDefaultDimensionField"])).GroupBy(field => currentTable.Fields[field.Name].Attributes["DimensionFieldName"]).ToDictionary(group => group.Key, group => group.ToList());
                }
            }
            return result;
        }

        // Analyzes the list of fields and extracts the ones belonging to ledger and default dimensions based on the field's attributes
        internal static List<Field> ExtractDimensionFields(Axapta axapta, DataSource dataSource, List<Field> fields)
        {
            var result = ExtractLedgerDimensionFields(axapta, dataSource, fields);
            result.AddRange(ExtractDefaultDimensionFields(axapta, dataSource, fields));
            return result;
        }

        // We need to add fields needed to perform joins that might not be output fields.
        internal static void AddJoiningFieldsToQuery(Axapta axapta, IServerQuery query)
        {
            var dataSources = query.DataSourcesList.ToDictionary(ds => ds.Key, ds => ds);
            // Iterate over the data sources to see if we join any of them - if we do we need to include the same fields in both outputs
            foreach (var dataSource in query.DataSourcesList)
            {
                Entity ledgerDimForDataArea = dataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, dataSource.Name) : AotFactory.AotView(axapta, dataSource.Name);
                if (dataSource.ParentFieldKey != null)
                {
                    //Incorporate fields keys from the relation joined to as instructed by the relation itself, e.g., types "Relation" and "Composite Relation"
                    if (dataSource.IsRelationJoin)
                    {
                        var parentDataSource = dataSources[dataSource.ParentFieldDataSourceKey];
                        Entity parentEntity = parentDataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, parentDataSource.Name) : AotFactory.AotView(axapta, parentDataSource.Name);
                        Entity currentEntity = dataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, dataSource.Name) : AotFactory.AotView(axapta, dataSource.Name);
                        string relationName = dataSource.ParentFieldName;
                        var relation = parentEntity.Relations.Where(rel => rel.Attributes["Name"].Equals(relationName)).FirstOrDefault();
                        if (relation != null)
                        {
                            foreach (FieldRelationship relationship in relation.FieldRelationships)
                            {
                                if (!string.IsNullOrEmpty(relationship.PkField))
                                {
                                    string joinPrimaryFieldKey = CyriRen.Atlas6.Common.PCL.Query.Field.CreateFieldKey(relationship.PkField, parentDataSource);
                                    if (!parentDataSource.OutputFields.ContainsKey(joinPrimaryFieldKey))
                                    {
                                        EntityField entityField = parentEntity.Fields[relationship.PkField];
                                        FieldOutputField joinFieldOutPutField = CyriRen.Atlas6.Common.PCL.Query.FieldOutputField.Create(entityField.Attributes["Name"], Aggregation.None, false, entityField.Attributes["Type"], entityField.Attributes["Label"], parentDataSource);
                                        joinFieldOutPutField.Attributes["ExcludeAsSortFields"] = bool.TrueString;
                                        parentDataSource.OutputFields.Add(joinFieldOutPutField.Key, joinFieldOutPutField);
                                    }
                                }

                                if (!string.IsNullOrEmpty(relationship.FkField))
                                {
                                    string joinSecondaryFieldKey = CyriRen.Atlas6.Common.PCL.Query.Field.CreateFieldKey(relationship.FkField, dataSource);
                                    if (!dataSource.OutputFields.ContainsKey(joinSecondaryFieldKey))
                                    {
                                        EntityField entityField = currentEntity.Fields[relationship.FkField];
                                        FieldOutputField joinFieldOutPutField = CyriRen.Atlas6.Common.PCL.Query.FieldOutputField.Create(entityField.Attributes["Name"], Aggregation.None, false, entityField.Attributes["Type"], entityField.Attributes["Label"], dataSource);
                                        joinFieldOutPutField.Attributes["ExcludeAsSortFields"] = bool.TrueString;
                                        dataSource.OutputFields.Add(joinFieldOutPutField.Key, joinFieldOutPutField);
                                    }
                                }
                            }
                        }
                    }
                    else // assume the join is relied on the joining fields as defined in the data model, e.g., type "Standard"
                    {
                        var dataSourceToFieldKeyMap = dataSources[dataSource.ParentFieldDataSourceKey];
                        if (!dataSourceToFieldKeyMap.OutputFields.ContainsKey(dataSource.ParentFieldKey))
                        {
                            var dataSourceToFieldKeyMapEntity = dataSourceToFieldKeyMap.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, dataSourceToFieldKeyMap.Name) : AotFactory.AotView(axapta, dataSourceToFieldKeyMap.Name);
                            if (dataSourceToFieldKeyMapEntity.Fields.ContainsKey(dataSource.ParentFieldName))
                            {
                                EntityField entityField = dataSourceToFieldKeyMapEntity.Fields[dataSource.ParentFieldName];
                                FieldOutputField joinFieldOutPutField = CyriRen.Atlas6.Common.PCL.Query.FieldOutputField.Create(entityField.Attributes["Name"], Aggregation.None, false, entityField.Attributes["Type"], entityField.Attributes["Label"], dataSourceToFieldKeyMap);
                                joinFieldOutPutField.Attributes["ExcludeAsSortFields"] = bool.TrueString;
                                dataSourceToFieldKeyMap.OutputFields.Add(joinFieldOutPutField.Key, joinFieldOutPutField);
                            }
                        }
                    }
                }

                if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) && ledgerDimForDataArea != null)
                {
                    // extract the necessary ledger dimension fields (used for reporting purposes) to include in the query - AX has table-specific proprietary logic for constructing dimension fields based on templates, which we try to reconstruct here
                    IList<FieldOutputField> ldFieldOutputFields = new List<FieldOutputField>();
                    foreach (FieldOutputField field in dataSource.OutputFields.Values)
                    {
                        if ((ledgerDimForDataArea.Fields[field.Name].Attributes.ContainsKey("IsLedgerDimensionField") && bool.Parse(ledgerDimForDataArea.Fields[field.Name].Attributes["IsLedgerDimensionField"])) || (ledgerDimForDataArea.Fields[field.Name].Attributes.ContainsKey("IsDefaultDimensionField") && bool.Parse(ledgerDimForDataArea.Fields[field.Name].Attributes["IsDefaultDimensionField"])))
                        {
                            string dimensionFieldNameToAdd = ledgerDimForDataArea.Fields[field.Name].Attributes["DimensionFieldName"];
                            if (dataSource.OutputFields.Values.Where(outputField => outputField.Name.Equals(dimensionFieldNameToAdd)).Count() == 0
                                && ldFieldOutputFields.Where(outputField => outputField.Name.Equals(dimensionFieldNameToAdd)).Count() == 0)
                            {
                                FieldOutputField dimensionFieldOutputField = CyriRen.Atlas6.Common.PCL.Query.FieldOutputField.Create(dimensionFieldNameToAdd, Aggregation.None, false, ledgerDimForDataArea.Fields[dimensionFieldNameToAdd].Attributes["Type"], ledgerDimForDataArea.Fields[dimensionFieldNameToAdd].Attributes["Label"], dataSource);
                                dimensionFieldOutputField.Attributes["ExcludeAsSortFields"] = bool.TrueString;
                                ldFieldOutputFields.Add(dimensionFieldOutputField);
                            }
                        }
                    }
                    foreach (FieldOutputField field in ldFieldOutputFields)
                    {
                        dataSource.OutputFields.Add(field.Key, field);
                    }
                }
            }
        }

        public static bool IsDimensionField(EntityField field)
        {
            bool isDimension = false;

            if (field != null)
            {
                var isLdf = field.Attributes.ContainsKey("IsLedgerDimensionField") && bool.Parse(field.Attributes["IsLedgerDimensionField"]);
                var isDdf = field.Attributes.ContainsKey("IsDefaultDimensionField") && bool.Parse(field.Attributes["IsDefaultDimensionField"]);
                isDimension = isLdf || isDdf;
            }

            return isDimension;
        }

    }
}
#endif
