/*
 * Builds Aot descriptions of tables, views, base enums, extended data types and display, output
 * and action menu items. It finds each item's node in the application object tree through the
 * Business Connector and passes the node to a matching IAotGenerator. Every single-item lookup and
 * every list except the table list reads ServerCache first and stores what it builds. Table and
 * view lookups take a refresh flag that skips the cache read. List methods walk a parent node's
 * children with AOTFirstChild and AOTnextSibling, disposing each Business Connector object once
 * the next one is fetched. AotMainTable combines these: it loads a table, reads a field's extended
 * data type, and follows that type's relations or its Extends chain to the related table.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    internal static class AotFactory
    {
        /// <summary>
        /// Label id used as both RawLabel and RawHelpText of the RecId field that RecID creates;
        /// the Label and HelpText attributes stay the literal "RecId".
        /// </summary>
        const string REC_ID_LABEL = "@SYS98089";
        
        /// <summary>
        /// Returns the Aot for a Data Dictionary table, or null when no node has that name. With
        /// refresh false the cache is tried first. With refresh true the cache read is skipped, the
        /// node is restored and the rebuilt object is passed to AddAotTable again. Any failure is
        /// written to the event log with the table name and then rethrown.
        /// </summary>
        internal static Aot AotTable(Axapta axapta, string tableName, bool refresh)
        {
            Aot result = null;

            try
            {
                if (!refresh)
                {
                    result = ServerCache.Instance.GetAotTable(tableName);        
                }

                if (result == null)
                {    
                    // findNode takes a full tree path such as \Data Dictionary\Tables\MyTable;
                    // using disposes the node even when generation throws, and calls no Dispose
                    // when findNode returned null.
                    using (AxaptaObject aotTable = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\Data Dictionary\Tables\{0}", tableName)))
                    {
                        if (aotTable != null)
                        {
                            if (refresh) aotTable.Call("AOTrestore"); // restore current layer

                            result = new Aot();

                            IAotGenerator generator = new TableGenerator();
                            generator.GenerateAot(axapta, aotTable, result);
                            
                            ServerCache.Instance.AddAotTable(tableName, result);
                            
                            // The generator's output may lack RecId; a RecId field is added in
                            // that case, so every table built here has RecId in Fields.
                            if (!result.Fields.ContainsKey("RecId"))
                            {
                                result.Fields.Add("RecId", RecID(tableName, result, axapta)); 
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                AtlasEventLog.Write(string.Format("AotGenerator.AotTable: {0}", tableName), exc);
                // throw; rethrows the same exception with its stack trace, so logging adds a
                // record without hiding the failure from callers.
                throw;
            }
            return result;
        }

      
        /// <summary>
        /// Same build as AotTable, but for kernel tables under \System Documentation\Tables. There
        /// is no exception logging, and refresh only skips the cache read because AOTrestore is not
        /// called.
        /// </summary>
        internal static Aot AotSystemTable(Axapta axapta, string tableName, bool refresh)
        {
            Aot result = null;

           
            if (!refresh)
            {
                result = ServerCache.Instance.GetAotTable(tableName);
            }

            if (result == null)
            {
                using (AxaptaObject aotTable = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\System Documentation\Tables\{0}", tableName)))
                {
                    if (aotTable != null)
                    {
                        result = new Aot();

                        IAotGenerator generator = new TableGenerator();
                        generator.GenerateAot(axapta, aotTable, result);

                        ServerCache.Instance.AddAotTable(tableName, result);

                        if (!result.Fields.ContainsKey("RecId"))
                        {
                            result.Fields.Add("RecId", RecID(tableName, result, axapta));
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Creates the RecId field description for a table or view whose generated fields lack it.
        /// Id is the server's field number for RecId on that name. DataSourceId and DataSourceKey
        /// copy the owner's Id and Key, so aot.Id must already hold its final value when this runs;
        /// AotView sets it before generation for that reason.
        /// </summary>
        private static AxField RecID(string tableName, Aot aot, Axapta axapta)
        {
            return new AxField()
            {
                Id = ServerUtility.FieldNum(tableName, "RecId", axapta),
                Attributes = {{"Name","RecId"},{"Label","RecId"},{"RawLabel",REC_ID_LABEL},{"HelpText","RecId"},{"RawHelpText",REC_ID_LABEL},{"Type","Int64"},{"DataSourceId", aot.Id.ToString()},{"DataSourceKey", aot.Key}}
            };      
        }

        /// <summary>
        /// Lists non-system, non-map tables from the Dictionary, filling only Id, Name, Label and
        /// DeveloperDocumentation, sorted by Name. Nothing is cached, so each call makes several
        /// server calls per table.
        /// </summary>
        internal static List<Aot> AotTableList(Axapta axapta)
        {
            List<Aot> result = new List<Aot>();

            using (AxaptaObject axdictionary = axapta.CreateAxaptaObject("Dictionary"))
            {               
				// Dictionary table indexes are 1-based, so the loop runs from 1 through tableCnt
				// inclusive: with tableCnt 3 it asks for indexes 1, 2 and 3, and with 0 the list
				// stays empty.
				int tableCnt = (int)axdictionary.Call("tablecnt");				
				for (int i = 1; i < tableCnt+1; i++)
                {
                    int tableId = (int)axdictionary.Call("tableCnt2Id", i);
					using (AxaptaObject dictTable = axapta.CreateAxaptaObject("DictTable", tableId))
					{
						bool isSysId = false;
						// Global::isSysId is unboxed as bool on AX 2012 platforms and as int
						// elsewhere, where any non-zero value means a system id; the unboxing cast
						// has to match the type the server returns.
						if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
						{
							isSysId = (bool)axapta.CallStaticClassMethod("Global", "isSysId", tableId);
						}
						else
						{
							isSysId =  ((int)axapta.CallStaticClassMethod("Global", "isSysId", tableId) == 0 ? false : true );
						}

						if (!isSysId && !(bool)dictTable.Call("isMap"))
						{
							Aot table = new Aot();
							table.Id = tableId;
							table.Attributes.Add("Name", (string)dictTable.Call("name"));
							table.Attributes.Add("Label", (string)dictTable.Call("label"));
                            // Only Ax2009 reads DeveloperDocumentation from the table; other
                            // platforms get an empty string, so the key exists on every listed
                            // table.
                            if (AtlasServerService.Version().Equals(DataPlatform.Ax2009))
                            {
                                table.Attributes.Add("DeveloperDocumentation", (string)dictTable.Call("developerDocumentation"));
                            }
                            else
                            {
                                table.Attributes.Add("DeveloperDocumentation", "");
                            }
							result.Add(table);
						}
					}

                }    			
            }

            // Every entry has a Name from the Add above, so the comparison can index it directly;
            // string.CompareTo orders by the current culture.
            result.Sort(delegate(Aot table1, Aot table2) { return table1.Attributes["Name"].CompareTo(table2.Attributes["Name"]); });

            return result;
        }

        /// <summary>
        /// Returns the base enum with this id, searching by name under \Data Dictionary\Base Enums
        /// and then under \System Documentation\Enums. When neither search finds a node it returns
        /// null, which is not cached, so the next call repeats both searches.
        /// </summary>
        internal static Aot AotEnum(Axapta axapta, int enumId)
        {
            Aot result = ServerCache.Instance.GetAotEnum(enumId);
            if (result == null)
            {
                using (AxaptaObject dictEnum = axapta.CreateAxaptaObject("DictEnum", enumId))
                {
                    // Kept outside a using block because the second search reassigns it when the
                    // first returns null; the finally disposes whichever node was kept.
                    AxaptaObject aotEnum = null;
                    try
                    {
                        aotEnum = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\Data Dictionary\Base Enums\{0}", dictEnum.Call("Name")));
                        if (aotEnum == null)
                        {
                            aotEnum = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\System Documentation\Enums\{0}", dictEnum.Call("Name")));
                        }

                        if (aotEnum != null)
                        {
                            result = new Aot();
                            result.Id = enumId;

                            IAotGenerator generator = new EnumGenerator();
                            generator.GenerateAot(axapta, aotEnum, result);
                            ServerCache.Instance.AddAotEnum(enumId, result);
                        }
                    }
                    finally
                    {
                        if (aotEnum != null) aotEnum.Dispose();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the enums under \Data Dictionary\Base Enums once and then serves them from
        /// ServerCache.EnumsList; System Documentation enums are not listed.
        /// </summary>
        internal static List<Aot> AotEnumList(Axapta axapta)
        {
            
            List<Aot> result = ServerCache.Instance.EnumsList;

            if (result == null)
            {
                result = new List<Aot>();
                using (AxaptaObject aotEnums = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\Data Dictionary\Base Enums"))
                {
                    // The child count bounds the walk, so a count of 0 adds nothing and no node
                    // reaches the generator.
                    int enumsCount = (int)aotEnums.Call("AOTChildNodeCount");
                    AxaptaObject aotEnum = null;
                    try
                    {

                        aotEnum = (AxaptaObject)aotEnums.Call("AOTFirstChild");

                        AxaptaObject aotTemp = null;

                        for (int i = 0; i < enumsCount; i++)
                        {
                            try
                            {
                                Aot enumTable = new Aot();
                                IAotGenerator generator = new EnumGenerator();

                                generator.GenerateAot(axapta, aotEnum, enumTable);
                                result.Add(enumTable);


                                // The current node is kept in aotTemp and disposed in the finally
                                // only after its sibling has been fetched through it.
                                aotTemp = aotEnum;

                                aotEnum = (AxaptaObject)aotEnum.Call("AOTnextSibling");

                            }
                            finally
                            {
                                if (aotTemp != null) aotTemp.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        // After a full walk this holds the sibling fetched past the last child; if
                        // generation threw, it holds the node being built. Either way it is
                        // disposed here.
                        if (aotEnum != null) aotEnum.Dispose();
                    }
                }

                // The list is cached only after the walk completes, so an exception leaves
                // EnumsList unset and the next call starts over.
                ServerCache.Instance.EnumsList = result;
            }

            return result;
        }

        /// <summary>
        /// On a cache miss the id is turned into a name through DictType. The name overload then
        /// checks the cache again under the id it derives from that name, and stores the result.
        /// </summary>
        internal static Aot AotExtendedDataType(Axapta axapta, int edtId, DataPlatform axVersion)
        {
            Aot result = ServerCache.Instance.GetAotExtendedDataType(edtId);
            if (result == null)
            {
                using (AxaptaObject dictType = axapta.CreateAxaptaObject("DictType", edtId))
                {
                    string edtName = dictType.Call("Name").ToString();									
					result = AotExtendedDataType(axapta, edtName, axVersion);
                }
            }

            return result;
        }

		/// <summary>
		/// Builds the extended data type from \Data Dictionary\Extended Data Types when its id from
		/// TypeNameToId is not cached. The relations policy follows the platform passed in: AX 2012
		/// platforms fall back to Table References when Relations is empty, and other platforms
		/// read Relations only.
		/// </summary>
		internal static Aot AotExtendedDataType(Axapta axapta, string edtName, DataPlatform axVersion)
		{
			int edtId = ServerUtility.TypeNameToId(edtName, axapta);
			Aot result = ServerCache.Instance.GetAotExtendedDataType(edtId);

			if (result == null)
			{
				using (AxaptaObject aotEdt = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\Data Dictionary\Extended Data Types\{0}", edtName)))
				{
					if (aotEdt != null)
					{
						result = new Aot();
						AxRelationsPolicy policy;

						if (AtlasCommon.AtlasCommon.DataPlatformAx2012(axVersion))
						{                                
							policy = new Ax2012RelationsPolicy();
						}
						else
						{                                
							policy = new Ax2009RelationsPolicy();
						}

						IAotGenerator generator = new ExtendedDataTypeGenerator(policy);
						generator.GenerateAot(axapta, aotEdt, result);
					}
				}
				// This add sits outside the node check, so it is also called with null when no
				// node was found.
				ServerCache.Instance.AddAotExtendedDataType(edtId, result);
			}

			return result;
		}

        /// <summary>
        /// Builds the types under \Data Dictionary\Extended Data Types once and caches them as
        /// ExtendedDataTypesList. Unlike the single lookup, every entry uses the AX 2012 relations
        /// policy whatever the platform, and it goes through the GenerateAot overload with an extra
        /// true argument.
        /// </summary>
        internal static List<Aot> AotExtendedDataTypesList(Axapta axapta)
        {

            List<Aot> result = ServerCache.Instance.ExtendedDataTypesList; 

            if (result == null)
            {
                result = new List<Aot>();
                using (AxaptaObject aotEdts = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\Data Dictionary\Extended Data Types"))
                {
                    int edtsCount = (int)aotEdts.Call("AOTChildNodeCount");
                    AxaptaObject aotEdt = null;
                    try
                    {

                        aotEdt = (AxaptaObject)aotEdts.Call("AOTFirstChild");

                        AxaptaObject aotTemp = null;

                        for (int i = 0; i < edtsCount; i++)
                        {
                            try
                            {
                                Aot edt = new Aot();
                                AxRelationsPolicy policy;
                                policy = new Ax2012RelationsPolicy();
                                IAotGenerator generator = new ExtendedDataTypeGenerator(policy);

                                generator.GenerateAot(axapta, aotEdt, true, edt);
                                result.Add(edt);


                                aotTemp = aotEdt;

                                aotEdt = (AxaptaObject)aotTemp.Call("AOTnextSibling");

                            }
                            finally
                            {
                                if (aotTemp != null) aotTemp.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        if (aotEdt != null) aotEdt.Dispose();
                    }
                }
				ServerCache.Instance.ExtendedDataTypesList = result; 
			}

            return result;
        }
              
        /// <summary>
        /// Returns the view with this name, or null when no node exists. It follows the AotTable
        /// sequence: cache read, optional restore, generation, cache add, RecId addition and error
        /// logging.
        /// </summary>
        internal static Aot AotView(Axapta axapta, string viewName, bool refresh)
        {
            Aot result = null;

            try
            {
                if (!refresh)
                {
                    result = ServerCache.Instance.GetAotView(viewName);        
                }

                if (result == null)
                {
                    using (AxaptaObject aotView = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\Data Dictionary\Views\{0}", viewName)))
                    {
                        if (aotView != null)
                        {
                            if (refresh) aotView.Call("AOTrestore"); // restore current layer

                            result = new Aot();
                            // The id is set from the view name before RecID runs, so the added
                            // RecId field gets the view's id as DataSourceId.
                            result.Id = ServerUtility.TableName2Id(viewName, axapta);

                            IAotGenerator generator = new ViewGenerator();
                            generator.GenerateAot(axapta, aotView, result);
                            
                            ServerCache.Instance.AddAotView(viewName, result);
                            
                            if (!result.Fields.ContainsKey("RecId"))
                            {
                                result.Fields.Add("RecId", RecID(viewName, result, axapta)); 
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                AtlasEventLog.Write(string.Format("AotGenerator.AotView: {0}", viewName), exc);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Finds the table that a field's extended data type relates to, cached under
        /// "Table.Field"; MyTable and MyField give "MyTable.MyField". Returns null when the table
        /// or field is missing, the field has no ExtendedDataType, or no related table is found.
        /// Only non-null results are cached, so misses redo the lookup on every call.
        /// </summary>
        internal static Aot AotMainTable(Axapta axapta, string tableName, string fieldName)
        {
            Aot result = null;

            string key = string.Format("{0}.{1}", tableName, fieldName);

            result = ServerCache.Instance.GetMainTable(key); 

            if (result == null)
            {
                Aot table = AotTable(axapta, tableName, false);
                AxField field;
                if ((table != null) && (table.Fields.TryGetValue(fieldName, out field)))
                {
                    // A missing ExtendedDataType attribute is treated like an empty one, so the
                    // field yields null.
                    string edtName = field.Attributes.ContainsKey("ExtendedDataType") ? field.Attributes["ExtendedDataType"] : string.Empty;
                    if (edtName.Length > 0)
                    {
                        result = GetMainTableFromEdt(axapta, table, edtName);
                    }
                    
                    if (result != null)
                    {
                        ServerCache.Instance.AddMainTable(key, result);
                    }
                }
            }

            return result;  
        }

        /// <summary>
        /// Resolves an EDT name to a related table. When the type has relations, the first
        /// relation's Table decides. An empty name gives null, and the source table's own name
        /// returns sourceTable. Any other name returns a copy of that table with RelatedField from
        /// relation 0, plus ArrayIndexRelatedField from relation 1 when that relation exists.
        /// Without relations it recurses on the Extends type: B extends A, and A relates to T, so B
        /// yields T. Recursion stops at a type with relations, an empty or absent Extends, or an
        /// unresolved type.
        /// </summary>
        private static Aot GetMainTableFromEdt(Axapta axapta, Aot sourceTable, string edtName)
        {
            Aot result = null;

            Aot edt = AotExtendedDataType(axapta, edtName, AtlasServerService.Version());  

            if (edt != null)
            {
                int relationsCount = edt.Relations.Count;
                if (relationsCount > 0)
                {
                    string relatedTableName = edt.Relations[0].Attributes["Table"];
                    if (string.IsNullOrEmpty(relatedTableName))
                    {
                        result = null;
                    }
                    else
                    {
                        // Equals compares ordinally and case-sensitively with the source table's
                        // Name, so differing casing counts as a different table.
                        if (!relatedTableName.Equals(sourceTable.Attributes["Name"])) 
                        {
                            result = AotTable(axapta, relatedTableName, false);
                            if (result != null)
                            {
                                // These attributes are written onto a copy of the cached table
                                // object, so each lookup keeps its own and later AotTable results
                                // have none.
                                result = result.Clone();
                                result.Attributes["RelatedField"] = edt.Relations[0].Attributes["RelatedField"];
                                if (relationsCount > 1)
                                {
                                    result.Attributes["ArrayIndexRelatedField"] = edt.Relations[1].Attributes["RelatedField"];
                                }
                            }
                        }
                        else 
                        {
                            // A self-relation returns the source table object unchanged, with no
                            // RelatedField set here.
                            result = sourceTable;
                        }
                    }
                }
                else if (edt.Attributes.ContainsKey("Extends") && !edt.Attributes["Extends"].Equals(string.Empty))
                {
                    result = GetMainTableFromEdt(axapta, sourceTable, edt.Attributes["Extends"]);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the items under \Menu Items\Display once and caches them as DisplayMenuItemsList.
        /// Each item is also passed to AddDisplayMenuItem under its generated Name attribute, so
        /// AotDisplayMenuItem can find it in the cache without searching for a node.
        /// </summary>
        internal static List<Aot> AotDisplayMenuItemsList(Axapta axapta)
        {
            List<Aot> result = ServerCache.Instance.DisplayMenuItemsList;
            if (result == null)
            {
                result = new List<Aot>();

                using (AxaptaObject aotMenuItems = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\Menu Items\Display"))
                {
                    int menuItemsCount = (int)aotMenuItems.Call("AOTChildNodeCount");
                    AxaptaObject aotMenuItem = null;

                    try
                    {
                        aotMenuItem = (AxaptaObject)aotMenuItems.Call("AOTFirstChild");

                        Aot dispMenuItem;
                        AxaptaObject aotTemp = null;

                        for (int i = 0; i < menuItemsCount; i++)
                        {
                            try
                            {
                                dispMenuItem = new Aot();
                                IAotGenerator generator = new MenuItemGenerator();

                                generator.GenerateAot(axapta, aotMenuItem, dispMenuItem);
                                result.Add(dispMenuItem);

                                ServerCache.Instance.AddDisplayMenuItem(dispMenuItem.Attributes["Name"], dispMenuItem);

                                aotTemp = aotMenuItem;
                                aotMenuItem = (AxaptaObject)aotTemp.Call("AOTnextSibling");
                            }
                            finally
                            {
                                if (aotTemp != null) aotTemp.Dispose();
                            }
                        }

                    }
                    finally
                    {
                        if (aotMenuItem != null) aotMenuItem.Dispose();
                    }
                }
                ServerCache.Instance.DisplayMenuItemsList = result;
            }
           
            return result;
        }

        /// <summary>
        /// The node is checked for null before generation, like the table and view lookups.
        /// </summary>
        internal static Aot AotDisplayMenuItem(Axapta axapta, string menuItemName)
        {
            Aot result = ServerCache.Instance.GetDisplayMenuItem(menuItemName);
            if (result == null)
            {
                using (AxaptaObject aotMenuItem = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\Menu Items\Display\{0}", menuItemName)))
                {
                    // A missing node returns null without caching, so every request for an unknown
                    // name repeats the search.
                    if (aotMenuItem == null) return null;
                    result = new Aot();

                    IAotGenerator generator = new MenuItemGenerator();
                    generator.GenerateAot(axapta, aotMenuItem, result);

                    // Keyed by the requested name, whereas the list methods key by the generated
                    // Name attribute; the two keys match only when the caller's name equals that
                    // attribute exactly.
                    ServerCache.Instance.AddDisplayMenuItem(menuItemName, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Same walk and caching as AotDisplayMenuItemsList over \Menu Items\Output, filling
        /// OutputMenuItemsList and the output per-name cache.
        /// </summary>
        internal static List<Aot> AotOutputMenuItemsList(Axapta axapta)
        {
            List<Aot> result = ServerCache.Instance.OutputMenuItemsList;
            if (result == null)
            {
                result = new List<Aot>();

                using (AxaptaObject aotMenuItems = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\Menu Items\Output"))
                {
                    int menuItemsCount = (int)aotMenuItems.Call("AOTChildNodeCount");
                    AxaptaObject aotMenuItem = null;

                    try
                    {
                        aotMenuItem = (AxaptaObject)aotMenuItems.Call("AOTFirstChild");

                        Aot dispMenuItem;
                        AxaptaObject aotTemp = null;

                        for (int i = 0; i < menuItemsCount; i++)
                        {
                            try
                            {
                                dispMenuItem = new Aot();
                                IAotGenerator generator = new MenuItemGenerator();

                                generator.GenerateAot(axapta, aotMenuItem, dispMenuItem);
                                result.Add(dispMenuItem);

                                ServerCache.Instance.AddOutputMenuItem(dispMenuItem.Attributes["Name"], dispMenuItem);

                                aotTemp = aotMenuItem;
                                aotMenuItem = (AxaptaObject)aotTemp.Call("AOTnextSibling");
                            }
                            finally
                            {
                                if (aotTemp != null) aotTemp.Dispose();
                            }
                        }

                    }
                    finally
                    {
                        if (aotMenuItem != null) aotMenuItem.Dispose();
                    }
                }
                ServerCache.Instance.OutputMenuItemsList = result;
            }

            return result; 
        }

        /// <summary>
        /// Output counterpart of AotDisplayMenuItem: served by name from the cache, otherwise built
        /// from \Menu Items\Output; returns null, uncached, when no node exists.
        /// </summary>
        internal static Aot AotOutputMenuItem(Axapta axapta, string menuItemName)
        {
            Aot result = ServerCache.Instance.GetOutputMenuItem(menuItemName);

            if (result == null)
            {
                using (AxaptaObject aotMenuItem = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\Menu Items\Output\{0}", menuItemName)))
                {
                    if (aotMenuItem == null) return null;
                    result = new Aot();

                    IAotGenerator generator = new MenuItemGenerator();
                    generator.GenerateAot(axapta, aotMenuItem, result);

                    ServerCache.Instance.AddOutputMenuItem(menuItemName, result);
                }
            }
            return result; 
        }

        /// <summary>
        /// Same walk and caching as AotDisplayMenuItemsList over \Menu Items\Action, filling
        /// ActionMenuItemsList and the action per-name cache.
        /// </summary>
        internal static List<Aot> AotActionMenuItemsList(Axapta axapta)
        {
            List<Aot> result = ServerCache.Instance.ActionMenuItemsList;
            if (result == null)
            {
                result = new List<Aot>();

                using (AxaptaObject aotMenuItems = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", @"\Menu Items\Action"))
                {
                    int menuItemsCount = (int)aotMenuItems.Call("AOTChildNodeCount");
                    AxaptaObject aotMenuItem = null;

                    try
                    {
                        aotMenuItem = (AxaptaObject)aotMenuItems.Call("AOTFirstChild");

                        Aot dispMenuItem;
                        AxaptaObject aotTemp = null;

                        for (int i = 0; i < menuItemsCount; i++)
                        {
                            try
                            {
                                dispMenuItem = new Aot();
                                IAotGenerator generator = new MenuItemGenerator();

                                generator.GenerateAot(axapta, aotMenuItem, dispMenuItem);
                                result.Add(dispMenuItem);

                                ServerCache.Instance.AddActionMenuItem(dispMenuItem.Attributes["Name"], dispMenuItem);

                                aotTemp = aotMenuItem;
                                aotMenuItem = (AxaptaObject)aotTemp.Call("AOTnextSibling");
                            }
                            finally
                            {
                                if (aotTemp != null) aotTemp.Dispose();
                            }
                        }

                    }
                    finally
                    {
                        if (aotMenuItem != null) aotMenuItem.Dispose();
                    }
                }
                ServerCache.Instance.ActionMenuItemsList = result;
            }

           return result; 
        }

        /// <summary>
        /// Action counterpart of AotDisplayMenuItem: served by name from the cache, otherwise built
        /// from \Menu Items\Action; returns null, uncached, when no node exists.
        /// </summary>
        internal static Aot AotActionMenuItem(Axapta axapta, string menuItemName)
        {
            Aot result = ServerCache.Instance.GetActionMenuItem(menuItemName);

            if (result == null)
            {
                using (AxaptaObject aotMenuItem = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\Menu Items\Action\{0}", menuItemName)))
                {
                    if (aotMenuItem == null) return null;
                    result = new Aot();

                    IAotGenerator generator = new MenuItemGenerator();
                    generator.GenerateAot(axapta, aotMenuItem, result);

                    ServerCache.Instance.AddActionMenuItem(menuItemName, result);
                }
            }
            return result; 
        }
    }    
}
