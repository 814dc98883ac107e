/*
 * Builds Entity metadata for tables, system tables, views, base enums and extended data types by
 * finding their nodes in the AOT tree through the Business Connector and passing each node to the
 * matching generator. Results are kept in the ServerCache singleton. Lookups by name or id read
 * the cache first (tables and views skip that read when refresh is set), then fall back to
 * TreeNode.findNode. List builders walk the dictionary or the child nodes once and cache the whole
 * list. AotMainTable combines these steps: it loads a table, reads one field's extended data type,
 * and follows that type's relations, or its Extends chain, to the table the field refers to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    internal static class AotFactory
    {
        /// <summary>
        /// Label id stored as both RawLabel and RawHelpText on the RecId field that RecID creates.
        /// </summary>
        private const string REC_ID_LABEL = "@SYS98089";
        /// <summary>
        /// Cache key for AotMainTable, built from the table name and the field name. For example,
        /// table "Orders" and field "Customer" give "Orders.Customer", so each field of a table
        /// gets its own cached result.
        /// </summary>
        private const string MAIN_TABLE_CACHE_KEY_FORMAT = "{0}.{1}";
        /// <summary>
        /// Returns the table's Entity from the cache, or builds it from the \Data Dictionary\Tables
        /// node, or returns null when that node does not exist. With refresh set, the cache read is
        /// skipped, AOTrestore is called on the node before generation, and the rebuilt entity is
        /// added to the cache again.
        /// </summary>
        internal static Entity AotTable(Axapta axapta, string tableName, bool refresh = false)
        {
            Entity table = null;

            try
            {
                if (!refresh)
                {
                    table = ServerCache.Instance.GetEntity(tableName);
                }

                if (table == null)
                {
                    // The node is disposed when the using block ends, after the generator has read
                    // everything it needs from it.
                    using (AxaptaObject obj = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\Data Dictionary\Tables\" + tableName))
                    {
                        if (obj != null)
                        {
                            if (refresh)
                            {
                                obj.Call("AOTrestore");
                            }

                            table = new Entity();
                            // The generator fills the empty entity in place; its Fields dictionary
                            // is then checked for RecId.
                            new TableGenerator().GenerateAot(axapta, obj, table);

                            ServerCache.Instance.AddEntity(tableName, table);

                            //add RecId field if missing
                            if (!table.Fields.ContainsKey("RecId"))
                            {
                                // Creates the RecId field from the table name and the entity's own
                                // Id and Key, so the field's data-source attributes point back at
                                // this entity.
                                table.Fields.Add("RecId", RecID(tableName, table, axapta));
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged together with the table name, and the same exception is
                // rethrown so callers still receive it.
                AtlasEventLog.Write("AotGenerator.AotTable: " + tableName, ex, EventLogEntryType.Error);
                throw;
            }

            return table;
        }

        /// <summary>
        /// Same flow as AotTable but searches \System Documentation\Tables. Here refresh only skips
        /// the cache read: no AOTrestore is called, and exceptions pass through without being
        /// logged.
        /// </summary>
        internal static Entity AotSystemTable(Axapta axapta, string tableName, bool refresh)
        {
            Entity table = null;

            if (!refresh)
            {
                table = ServerCache.Instance.GetEntity(tableName);
            }

            if (table == null)
            {
                using (AxaptaObject obj = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\System Documentation\Tables\" + tableName))
                {
                    if (obj != null)
                    {
                        table = new Entity();
                        new TableGenerator().GenerateAot(axapta, obj, table);

                        ServerCache.Instance.AddEntity(tableName, table);

                        //add RecId field if missing
                        if (!table.Fields.ContainsKey("RecId"))
                        {
                            table.Fields.Add("RecId", RecID(tableName, table, axapta));
                        }

                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Describes RecId as an Int64 field. Its Id is the field number that
        /// ServerUtility.FieldNum reports for the named table. Name, Label and HelpText are the
        /// literal "RecId", and the raw label attributes use REC_ID_LABEL.
        /// </summary>
        private static EntityField RecID(string tableName, Entity entity, Axapta axapta)
        {
            return new EntityField
            {
                Id = ServerUtility.FieldNum(tableName, "RecId", axapta),
                Attributes =
                {
                    {"Name", "RecId"},
                    {"Label", "RecId"},
                    {"RawLabel", REC_ID_LABEL},
                    {"HelpText", "RecId"},
                    {"RawHelpText", REC_ID_LABEL},
                    {"Type", "Int64"},
                    {"DataSourceId", entity.Id.ToString()},
                    {"DataSourceKey", entity.Key}
                }
            };
        }

        /// <summary>
        /// Builds, once, the list of tables that are neither system tables nor maps. Only Id, Name,
        /// Label and DeveloperDocumentation are filled in, unlike the full entities from AotTable.
        /// The check and the build both run under TableListLock, so a concurrent caller waits and
        /// then returns the cached list.
        /// </summary>
        internal static List<Entity> AotTableList(Axapta axapta)
        {
            List<Entity> tableList = null;
            lock (ServerCache.Instance.TableListLock)
            {
                tableList = ServerCache.Instance.TableList;
                if (tableList == null)
                {
                    tableList = new List<Entity>();
                    Entity table;

                    using (AxaptaObject dictionary = axapta.CreateAxaptaObject("Dictionary"))
                    {
                        int numberOfTables = (int)dictionary.Call("tablecnt");

                        // Dictionary positions start at 1. With tablecnt = 3 the loop visits i =
                        // 1, 2, 3, and tableCnt2Id maps each position to a table id.
                        for (int i = 1; i < (numberOfTables + 1); i++)
                        {
                            int tableID = (int)dictionary.Call("tableCnt2Id", i);

                            using (AxaptaObject tableObj = axapta.CreateAxaptaObject("SysDictTable", tableID))
                            {
                                if (!(bool)tableObj.Call("isSystemTable") && !(bool)tableObj.Call("isMap"))
                                {
                                    table = new Entity();
                                    table.Id = tableID;
                                    table.Attributes.Add("Name", (string)tableObj.Call("name"));
                                    // On AX 2012 platforms the label comes from labelDefined; on
                                    // other platforms it comes from labelLabelId.
                                    table.Attributes.Add("Label", (string)tableObj.Call(AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) ? "labelDefined" : "labelLabelId"));
                                    // On Ax2012R2 the attribute is set to null and
                                    // developerDocumentationLabelId is not called.
                                    table.Attributes.Add("DeveloperDocumentation", (AtlasServerService.Version()== DataPlatform.Ax2012R2 ? null : (string)tableObj.Call("developerDocumentationLabelId")));
                                    tableList.Add(table);
                                }
                            }  
                        }
                    }

                    // Sorts by Name with string.CompareTo, which uses the current culture, before
                    // the list is published to the cache.
                    tableList.Sort(delegate (Entity table1, Entity table2) { return table1.Attributes["Name"].CompareTo(table2.Attributes["Name"]); });
                    ServerCache.Instance.TableList = tableList;
                }
                return tableList;
            }
        }

        /// <summary>
        /// Resolves the enum's name through DictEnum, then looks for its node first under Base
        /// Enums and then under System Documentation Enums. When neither node exists it returns
        /// null and caches nothing, so the next call searches again.
        /// </summary>
        internal static Entity AotEnum(Axapta axapta, int enumId)
        {
            Entity entityEnum = ServerCache.Instance.GetEnum(enumId);

            if (entityEnum == null)
            {
                using (AxaptaObject aotEnum = axapta.CreateAxaptaObject("DictEnum", enumId))
                {
                    AxaptaObject treeNode = null;

                    try
                    {

                        treeNode = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode",
                            @"\Data Dictionary\Base Enums\" + aotEnum.Call("Name"));

                        if (treeNode == null)
                        {
                            treeNode = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode",
                            @"\System Documentation\Enums\" + aotEnum.Call("Name"));
                        }

                        if (treeNode != null)
                        {
                            entityEnum = new Entity();
                            entityEnum.Id = enumId;
                            new EnumGenerator().GenerateAot(axapta, treeNode, entityEnum);
                            ServerCache.Instance.AddEnum(enumId, entityEnum);
                        }
                    }
                    finally
                    {
                        // treeNode is not in a using block, so it is disposed here even when
                        // generation throws. The DictEnum object is disposed by the enclosing
                        // using.
                        if (treeNode != null)
                            treeNode.Dispose();
                    }
                }
            }

            return entityEnum;
        }

        /// <summary>
        /// Visits the children of the Base Enums node with AOTFirstChild and AOTnextSibling,
        /// exactly AOTChildNodeCount times, builds one entity per node, and caches the finished
        /// list.
        /// </summary>
        internal static List<Entity> AotEnumList(Axapta axapta)
        {
            List<Entity> enumList = ServerCache.Instance.EnumsList;

            if (enumList == null)
            {
                enumList = new List<Entity>();

                using (AxaptaObject baseEnums = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\Data Dictionary\Base Enums"))
                {
                    int numberOfEnums = (int)baseEnums.Call("AOTChildNodeCount");
                    AxaptaObject currentNode = null;

                    try
                    {
                        currentNode = (AxaptaObject)baseEnums.Call("AOTFirstChild");

                        AxaptaObject prevNode = null;
                        for (int i = 0; i < numberOfEnums; i++)
                        {
                            try
                            {
                                Entity entityEnum = new Entity();
                                new EnumGenerator().GenerateAot(axapta, currentNode, entityEnum);
                                enumList.Add(entityEnum);
                                // The node just processed is kept in prevNode and disposed in the
                                // finally block below, after currentNode has moved on. This means
                                // only one node stays open between iterations.
                                prevNode = currentNode;
                                currentNode = (AxaptaObject)currentNode.Call("AOTnextSibling");
                            }
                            finally
                            {
                                if (prevNode != null)
                                    prevNode.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        // Disposes whatever node the walk ended on, whether it finished normally
                        // or threw.
                        if (currentNode != null)
                            currentNode.Dispose();
                    }
                }

                ServerCache.Instance.EnumsList = enumList;
            }

            return enumList;
        }

        /// <summary>
        /// Checks the cache by id. On a miss it gets the type's name through DictType and delegates
        /// to the name overload, which checks the cache again and stores the result.
        /// </summary>
        internal static Entity AotExtendedDataType(Axapta axapta, int edtId, DataPlatform axVersion)
        {
            Entity edt = ServerCache.Instance.GetExtendedDataType(edtId);

            if (edt == null)
            {
                using (AxaptaObject edtobj = axapta.CreateAxaptaObject("DictType", edtId))
                {
                    string edtName = edtobj.Call("Name").ToString();
                    edt = AotExtendedDataType(axapta, edtName, axVersion);
                }
            }

            return edt;
        }

        internal static Entity AotExtendedDataType(Axapta axapta, string edtName, DataPlatform axVersion)
        {
            // The id from TypeNameToId is the cache key, so both overloads read and write the same
            // cache entries.
            int edtId = ServerUtility.TypeNameToId(edtName, axapta);
            Entity edt = ServerCache.Instance.GetExtendedDataType(edtId);

            if (edt == null)
            {
                using (AxaptaObject treeNode = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode",string.Format(@"\Data Dictionary\Extended Data Types\{0}", edtName)))
                {
                    if (treeNode != null)
                    {
                        edt = new Entity();

                        AxRelationsPolicy relationPolicy;

                        // The relations policy decides which child node the generator reads
                        // relations from, based on the AX version passed in.
                        if (AtlasCommon.DataPlatformAx2012(axVersion))
                        {
                            relationPolicy = new Ax2012RelationsPolicy();
                        }
                        else
                        {
                            relationPolicy = new Ax2009RelationsPolicy();
                        }

                        new ExtendedDataTypeGenerator(relationPolicy).GenerateAot(axapta, treeNode, edt);
                    }
                }

                ServerCache.Instance.AddExtendedDataType(edtId, edt);
            }
            return edt;
        }

        /// <summary>
        /// Uses the same sibling walk as AotEnumList, over the Extended Data Types node. Every node
        /// is generated with the Ax2012 relations policy whatever the platform version, through the
        /// four-argument GenerateAot with true.
        /// </summary>
        internal static List<Entity> AotExtendedDataTypesList(Axapta axapta)
        {
            List<Entity> edtList = ServerCache.Instance.ExtendedDataTypesList;

            if (edtList == null)
            {
                edtList = new List<Entity>();

                using (AxaptaObject edts = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\Data Dictionary\Extended Data Types"))
                {
                    int numberOfEdts = (int)edts.Call("AOTChildNodeCount");
                    AxaptaObject currentEdt = null;
                    try
                    {
                        currentEdt = (AxaptaObject)edts.Call("AOTFirstChild");
                        AxaptaObject prevEdt = null;

                        for (int i = 0; i < numberOfEdts; i++)
                        {
                            try
                            {
                                Entity edt = new Entity();
                                new ExtendedDataTypeGenerator(new Ax2012RelationsPolicy()).GenerateAot(axapta, currentEdt, true, edt);
                                edtList.Add(edt);
                                prevEdt = currentEdt;
                                currentEdt = (AxaptaObject)prevEdt.Call("AOTnextSibling");
                            }
                            finally
                            {
                                if (prevEdt != null)
                                    prevEdt.Dispose();
                            }

                        }
                    }
                    finally
                    {
                        if (currentEdt != null)
                        {
                            currentEdt.Dispose();
                        }
                    }

                    // The list is cached only after the walk finishes, while the parent node is
                    // still open.
                    ServerCache.Instance.ExtendedDataTypesList = edtList;
                }
            }

            return edtList;
        }

        /// <summary>
        /// Works like AotTable for \Data Dictionary\Views. The difference is that the view's Id is
        /// set from TableName2Id before generation, and the result is stored with AddView.
        /// </summary>
        internal static Entity AotView(Axapta axapta, string viewName, bool refresh = false)
        {
            Entity view = null;

            try
            {

                if (!refresh)
                {
                    view = ServerCache.Instance.GetView(viewName);
                }

                if (view == null)
                {
                    using (AxaptaObject obj = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\Data Dictionary\Views\" + viewName))
                    {
                        if (obj != null)
                        {
                            if (refresh)
                            {
                                obj.Call("AOTrestore");
                            }

                            view = new Entity();
                            view.Id = ServerUtility.TableName2Id(viewName, axapta);
                            new ViewGenerator().GenerateAot(axapta, obj, view);
                            ServerCache.Instance.AddView(viewName, view);

                            if (!view.Fields.ContainsKey("RecId"))
                            {
                                view.Fields.Add("RecId", RecID(viewName, view, axapta));
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("AotGenerator.AotView: " + viewName, ex, EventLogEntryType.Error);
                throw;
            }

            return view;
        }

        /// <summary>
        /// Finds the table that a field points to. It loads the source table, reads the field's
        /// ExtendedDataType attribute and resolves it through GetMainTableFromEdt. An unknown table
        /// or field, a field without a type, or an unresolved relation returns null, and nothing is
        /// cached in those cases.
        /// </summary>
        internal static Entity AotMainTable(Axapta axapta, string tableName, string fieldName)
        {
            string cacheKey = string.Format(MAIN_TABLE_CACHE_KEY_FORMAT, tableName, fieldName);
            Entity table = ServerCache.Instance.GetMainTable(cacheKey);

            if (table == null)
            {
                Entity sourceTable = AotTable(axapta, tableName, false);

                EntityField field;
                if (sourceTable != null && sourceTable.Fields.TryGetValue(fieldName, out field))
                {
                    string edtName = field.Attributes.ContainsKey("ExtendedDataType") ? field.Attributes["ExtendedDataType"] : string.Empty;
                    if (edtName.Length > 0)
                    {
                        table = GetMainTableFromEdt(axapta, sourceTable, edtName);
                    }

                    if (table != null)
                    {
                        ServerCache.Instance.AddMainTable(cacheKey, table);
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Reads the first relation's Table attribute. An empty name gives null. A different table
        /// gives a copy carrying RelatedField, plus ArrayIndexRelatedField from the second relation
        /// when there are two or more. A type with no relations recurses into the type it extends,
        /// so a chain such as A extends B extends C is followed until one type has a relation.
        /// </summary>
        private static Entity GetMainTableFromEdt(Axapta axapta, Entity sourceTable, string edtName)
        {
            Entity mainTable = null;

            var edt = AotExtendedDataType(axapta, edtName, AtlasServerService.Version());
            if (edt != null)
            {

                int numRelations = edt.Relations.Count;
                if (numRelations > 0)
                {
                    string mainTableName = edt.Relations[0].Attributes["Table"];

                    if (string.IsNullOrEmpty(mainTableName))
                    {
                        mainTable = null;
                    }
                    else if (!mainTableName.Equals(sourceTable.Attributes["Name"]))
                    {
                        mainTable = AotTable(axapta, mainTableName, false);
                        if (mainTable != null)
                        {
                            // A copy of the cached table entity takes the relation, so each field's
                            // result keeps its own RelatedField and the cached table none.
                            mainTable = mainTable.Clone();
                            mainTable.Attributes["RelatedField"] = edt.Relations[0].Attributes["RelatedField"];
                            if (numRelations > 1)
                            {
                                mainTable.Attributes["ArrayIndexRelatedField"] = edt.Relations[1].Attributes["RelatedField"];
                            }
                        }
                    }
                    else
                    {
                        // When the relation points back at the source table, the source entity
                        // itself is returned, without a RelatedField attribute being set.
                        mainTable = sourceTable;
                    }
                }
                else if (edt.Attributes.ContainsKey("Extends") && !edt.Attributes["Extends"].Equals(string.Empty))
                {
                    mainTable = GetMainTableFromEdt(axapta, sourceTable, edt.Attributes["Extends"]);
                }
            }

            return mainTable;
        }
    }
}
