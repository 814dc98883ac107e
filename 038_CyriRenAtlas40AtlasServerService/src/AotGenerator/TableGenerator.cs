/*
 * Builds the in-memory description of one Dynamics AX table by reading its AOT node through the
 * Business Connector and copying its properties, fields, methods, indexes and relations into the
 * inherited AotObj. GenerateAot runs the steps in a fixed order. Table properties come first,
 * because later steps read Name, SaveDataPerCompany and the created/modified flags from
 * AotObj.Attributes. Synthetic default fields follow, then the real fields by one of two paths
 * chosen by platform version, then field groups, methods, indexes and relations. Most steps parse
 * the text from AOTgetProperties, one "name #value" pair per line, and walk child nodes by count
 * and AOTnextSibling, disposing each node once the next is fetched. A failing field or relation is
 * logged and skipped, while an index failure is logged and rethrown.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator;
using Microsoft.Dynamics.BusinessConnectorNet;

#endregion

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Generate AOT information for a table
    /// </summary>
    internal class TableGenerator : BaseAotGenerator
    {
        #region Constants

        /// <summary>
        /// Literal compared against property values: exactly (case-sensitive) in AddDefaultFields
        /// and the pre-2012 AllowEdit/AllowEditOnCreate conversion, but case-insensitively in
        /// IsRemoveDataAreaId.
        /// </summary>
        private const string YES = "Yes";
        /// <summary>
        /// Label ids for the synthetic fields: DataAreaId resolves its id through
        /// ServerUtility.GetLabel, while OptionalField only stores the id as RawLabel/RawHelpText.
        /// </summary>
        private const string COMPANY_CODE_LABEL = "@SYS10499";
        private const string MODIFIED_BY_LABEL = "@SYS109191";
        private const string MODIFIED_TRANSACTION_ID_LABEL = "@SYS125869";
        private const string MODIFIED_DATETIME_LABEL = "@SYS77141";
        private const string CREATED_BY_LABEL = "@SYS2192";
        private const string CREATED_DATETIME_LABEL = "@SYS59617";
        private const string MODIFIED_DATE_LABEL = "@SYS77141";
        private const string MODIFIED_TIME_LABEL = "@SYS77144";
        private const string CREATED_DATE_LABEL = "@SYS59617";
        private const string CREATED_TIME_LABEL = "@SYS100025";
        /// <summary>
        /// Name passed to Global::enumName2Id in the Ax2012 field path; a field whose enumId equals
        /// the returned id gets IsLedgerActTypeField = True.
        /// </summary>
        private const string DEFAULT_LEDGER_ACT_TYPE_EDT = "LedgerJournalACType";

        #endregion

        #region Public Methods

        /// <summary>
        /// Generate an XML AOT Table
        /// </summary>
        /// <param name="axapta"></param>
        /// <param name="aotTable"></param>
        /// <param name="aot"></param>   
        public override void GenerateAot(Axapta axapta, AxaptaObject aotTable, Aot aot)
        {   
            // The base call runs first; every later step reads or fills AotObj, and DsType is then
            // forced to Table for this generator.
            base.GenerateAot(axapta, aotTable, aot); 
            
            AotObj.DsType = DataSourceType.Table;
          
            // Runs even when PropertiesOnly is set, so callers that want only the table's
            // attributes still get Name, Label, PrimaryIndex and the rest.
            ExtractTableProperties(aotTable);

            // With PropertiesOnly set, nothing below runs: AotObj keeps its attributes but gets no
            // fields, methods, indexes or relations.
            if (!AotObj.PropertiesOnly)
            {
                // Adds DataAreaId (and, before Ax2012, the tracked created/modified fields) before
                // the real fields are read. The Ax2012 path skips any field whose name is already
                // in AotObj.Fields, so these synthetic entries are kept.
                AddDefaultFields();

                // Ax2012 reads fields through SysDictTable and its enumerator. Older versions walk
                // the Fields child node of the AOT table and parse its property text.
                if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                {
                    ExtractFields(axapta);
                }
                else
                {
                    ExtractFields(axapta, aotTable);
                }
            
                ExtractFieldGroup(aotTable);
                ExtractMethods(aotTable);
                ExtractIndexes(aotTable);
                ExtractRelations(axapta, aotTable);

                // These inherited lists are checked only after fields, groups, methods, indexes
                // and relations have all been extracted; the dimension fields are added only when
                // a list is non-empty.
                if (LedgerDimensionFieldList.Count > 0)
                {
                    AddLedgerDimensionFields(axapta);
                }

                if (DefaultDimensionFieldList.Count > 0)
                {
                    AddDefaultDimensionFields(axapta);
                }

                // Runs last, so DataAreaId is removed even though AddDefaultFields always added
                // it, and even after the dimension fields were appended.
                if (IsRemoveDataAreaId())
                {
                    AotObj.Fields.Remove("DataAreaId");
                }
            }

        }

        /// <summary>
        /// Decides whether DataAreaId is dropped. This is true only when the table does not save
        /// data per company and is not one of the four names listed below.
        /// </summary>
        private bool IsRemoveDataAreaId()
        {
            string saveDataPerCompany;
            // Defaults to true: a table whose properties carry no SaveDataPerCompany entry is
            // treated as per-company and keeps DataAreaId.
            bool newSaveDataPerCompany = true;
            if (AotObj.Attributes.TryGetValue("SaveDataPerCompany", out saveDataPerCompany))
            {
                newSaveDataPerCompany = saveDataPerCompany.Equals(YES,StringComparison.InvariantCultureIgnoreCase);
            }

            // Read with the indexer, so it relies on ExtractTableProperties having stored a Name
            // attribute first.
            string name = AotObj.Attributes["Name"];
            bool isSpecialCase =
                name.Equals("GeneralJournalAccountEntry", StringComparison.InvariantCultureIgnoreCase) ||
                name.Equals("GeneralJournalEntry", StringComparison.InvariantCultureIgnoreCase) ||
                name.Equals("DimensionFocusBalance", StringComparison.InvariantCultureIgnoreCase) ||
                name.Equals("BudgetTransactionHeader", StringComparison.InvariantCultureIgnoreCase);

            // Example: SaveDataPerCompany "No" on table "CustTable" gives !false && !false = true,
            // so DataAreaId is removed. The same value on "GeneralJournalEntry" gives false, so
            // DataAreaId is kept.
            return !newSaveDataPerCompany && !isSpecialCase;
        }

        /// <summary>
        /// Fills AotObj.Indexes, mapping each index name to its DataField names in AOT order. Any
        /// exception is logged and rethrown, which aborts GenerateAot.
        /// </summary>
        private void ExtractIndexes(AxaptaObject aotTable)
        {
            bool dispose = true;
            // When no Indexes child exists, the table node itself is walked and dispose is cleared
            // so the caller-owned aotTable is not disposed in the outer finally.
            AxaptaObject indexesFolder = (AxaptaObject)aotTable.Call("AOTfindChild", "Indexes");
            try
            {
                if (indexesFolder == null)
                {
                    indexesFolder = aotTable;
                    dispose = false;
                }
                // The count is taken once up front and bounds the sibling walk, so the loop visits
                // exactly that many nodes starting at AOTFirstChild.
                var childrenCount = (int)indexesFolder.Call("AOTChildNodeCount");

                AxaptaObject index = null;
                try
                {
                    index = (AxaptaObject) indexesFolder.Call("AOTFirstChild");
                    AxaptaObject sibling = null;
                    for (int i = 0; i < childrenCount; i++)
                    {
                        try
                        {
                            // This list is stored in AotObj.Indexes before its fields are read.
                            // The DataField names added further down land in that same list
                            // object, so the dictionary entry sees them.
                            var fields = new List<string>();

                            //set the index name
                            var props = ((string) index.Call("AOTgetProperties"));
                            var splitProps = props.Split('\n');

                            foreach (var propValue in splitProps)
                            {
                                var propValueDef = propValue.Split('#');
                                if (propValueDef.Length > 1)
                                {
                                    var propName = propValueDef[0].Trim();
                                    if (propName.Equals("Name"))
                                    {
                                        var propValueString = propValueDef[1].Trim();
                                        // On a duplicate name only a log entry is written: the
                                        // first index keeps its entry, and this index's fields go
                                        // into a list that nothing keeps.
                                        if (!AotObj.Indexes.ContainsKey(propValueString))
                                        {
                                            AotObj.Indexes.Add(propValueString, fields);
                                        }
                                        else
                                        {
                                            // Customized Tables can have Indecies that collide with Standard Tables
                                            AtlasEventLog.Write(string.Format("Extract Index: {0} already exists.",propValueString));
                                        }
                                    }
                                }
                            }

                            //get the data fields in this index
                            int indexChildCount = (int)index.Call("AOTChildNodeCount");
                            AxaptaObject indexField = null;
                            try
                            {
                                // Walks the index's child nodes the same way as the outer loop:
                                // the count first, then first child and next sibling, disposing
                                // each node after moving on.
                                indexField = (AxaptaObject) index.Call("AOTFirstChild");
                                AxaptaObject fieldSibling = null;
                                for (int j = 0; j < indexChildCount; j++)
                                {
                                    try
                                    {
                                        var indexFieldProps = ((string) indexField.Call("AOTgetProperties"));
                                        var splitIndexData = indexFieldProps.Split('\n');

                                        foreach (var propValue in splitIndexData)
                                        {
                                            var propValueDef = propValue.Split('#');
                                            if (propValueDef.Length > 1)
                                            {
                                                var propName = propValueDef[0].Trim();
                                                // Only DataField lines are kept. Example: a child
                                                // whose properties contain "DataField #AccountNum"
                                                // adds "AccountNum" to the index's list.
                                                if (propName.Equals("DataField"))
                                                {
                                                    var propValueString = propValueDef[1].Trim();
                                                    fields.Add(propValueString);
                                                }
                                            }
                                        }

                                        // The current node is kept in fieldSibling so the finally
                                        // can dispose it once the next sibling has been fetched.
                                        // After the last one, indexField holds whatever
                                        // AOTnextSibling returned, and the outer finally disposes
                                        // it.
                                        fieldSibling = indexField;
                                        indexField = (AxaptaObject) fieldSibling.Call("AOTnextSibling");
                                    }
                                    finally
                                    {
                                        if (fieldSibling != null) fieldSibling.Dispose();
                                    }
                                }
                            }
                            finally
                            {
                                if (indexField != null) indexField.Dispose();
                            }

                            // Same hand-off as for index fields: the finally disposes the index
                            // just read, and index moves on to the next sibling.
                            sibling = index;
                            index = (AxaptaObject) sibling.Call("AOTnextSibling");
                        }
                        finally
                        {
                            if (sibling != null) sibling.Dispose();
                        }
                    }
                }
                finally
                {
                    if (index != null) index.Dispose();
                }
            }
            catch (Exception e)
            {
                // Unlike the field and relation extractors, index failures are rethrown after
                // logging, so one unreadable index stops the whole table.
                AtlasEventLog.Write(string.Format("ExtractIndexes failed: {0}", e.Message), e);
                throw;
            }
            finally
            {
                // Disposes the Indexes folder only when this method obtained it from AOTfindChild,
                // never the aotTable passed in.
                if (dispose && indexesFolder != null) indexesFolder.Dispose();
            }
        }

        /// <summary>
        /// Collects the Name of every child under the table's Methods node into AotObj.Methods.
        /// There is no catch here, so a failure propagates to GenerateAot after the finally blocks
        /// dispose the nodes.
        /// </summary>
        private void ExtractMethods(AxaptaObject aotTable)
        {
            bool dispose = true;
            AxaptaObject methodsFolder = (AxaptaObject) aotTable.Call("AOTfindChild", "Methods");
            try
            {
                if (methodsFolder == null)
                {
                    methodsFolder = aotTable;
                    dispose = false;
                }

                var childrenCount = (int) methodsFolder.Call("AOTChildNodeCount");

                AxaptaObject method = null;
                try
                {
                    method = (AxaptaObject) methodsFolder.Call("AOTFirstChild");
                    AxaptaObject sibling = null;
                    for (int i = 0; i < childrenCount; i++)
                    {
                        try
                        {
                            var props = ((string) method.Call("AOTgetProperties"));
                            var splitProps = props.Split('\n');

                            foreach (var propValue in splitProps)
                            {
                                var propValueDef = propValue.Split('#');
                                if (propValueDef.Length > 1)
                                {
                                    var propName = propValueDef[0].Trim();
                                    if (propName.Equals("Name"))
                                    {
                                        var propValueString = propValueDef[1].Trim();
                                        // Only the text between the first and second '#' is kept.
                                        // Example: "Name #validateWrite" adds "validateWrite".
                                        AotObj.Methods.Add(propValueString);
                                    }
                                }
                            }

                            sibling = method;
                            method = (AxaptaObject) sibling.Call("AOTnextSibling");
                        }
                        finally
                        {
                            if (sibling != null) sibling.Dispose();
                        }
                    }
                }
                finally
                {
                    // Disposes the node left after the loop, the result of the last
                    // AOTnextSibling, if any.
                    if (method != null) method.Dispose();
                }
            }
            finally
            {
                // As with indexes, the folder is disposed only when it is not the caller's
                // aotTable.
                if (dispose && methodsFolder != null) methodsFolder.Dispose();
            }
        }

        /// <summary>
        /// Copies table-level AOT properties into AotObj.Attributes. Only properties named in
        /// AotTableProperties and handled by the switch are stored; any other line is ignored.
        /// </summary>
        private void ExtractTableProperties(AxaptaObject aotTable)
        {
            var props = ((string) aotTable.Call("AOTgetProperties"));
            string[] splitProps = props.Split('\n');
            foreach (var propValue in splitProps)
            {
                // Lines without '#' are skipped. Example: "    TableGroup     #Main" becomes
                // propName "TableGroup" and value "Main" after trimming.
                if (propValue.Contains("#"))
                {
                    var propValueDef = propValue.Split('#');
                    var propName = propValueDef[0].Trim();
                    var propValueString = propValueDef[1].Trim();

                    // Enum.IsDefined matches the exact, case-sensitive member name, so the
                    // property name must match an AotTableProperties member letter for letter
                    // before Enum.Parse is reached.
                    if (Enum.IsDefined(typeof (AotTableProperties), propName))
                    {
                        AotTableProperties tableprop =
                            (AotTableProperties) Enum.Parse(typeof (AotTableProperties), propName);

                        switch (tableprop)
                        {
                            case AotTableProperties.Name:
                                AotObj.Attributes.Add("Name", propValueString);
                                break;
                            case AotTableProperties.PrimaryIndex:
                                AotObj.Attributes.Add("PrimaryIndex", propValueString);
                                break;
                            case AotTableProperties.SecurityKey:
                                AotObj.Attributes.Add("SecurityKey", propValueString);
                                break;
                            case AotTableProperties.Label:
                                // A value starting with '@' is a label id: the id is kept as
                                // RawLabel and the resolved text as Label. Plain text is stored as
                                // Label with no RawLabel.
                                if (propValueString.StartsWith("@"))
                                {
                                    AotObj.Attributes.Add("RawLabel", propValueString);
                                    propValueString = ServerUtility.GetLabel(propValueString, Ax);
                                }
                                AotObj.Attributes.Add("Label", propValueString);

                                break;
                            case AotTableProperties.TableGroup:
                                AotObj.Attributes.Add("TableGroup", propValueString);
                                break;
                            case AotTableProperties.TitleField1:
                                AotObj.Attributes.Add("TitleField1", propValueString);
                                break;
                            case AotTableProperties.TitleField2:
                                AotObj.Attributes.Add("TitleField2", propValueString);
                                break;
                            case AotTableProperties.ModifiedDateTime:
                                AotObj.Attributes.Add("ModifiedDateTime", propValueString);
                                break;
                            case AotTableProperties.ModifiedDate:
                                AotObj.Attributes.Add("ModifiedDate", propValueString);
                                break;
                            case AotTableProperties.ModifiedTime:
                                AotObj.Attributes.Add("ModifiedTime", propValueString);
                                break;
                            case AotTableProperties.ModifiedBy:
                                AotObj.Attributes.Add("ModifiedBy", propValueString);
                                break;
                            case AotTableProperties.ModifiedTransactionId:
                                AotObj.Attributes.Add("ModifiedTransactionId", propValueString);
                                break;
                            case AotTableProperties.CreatedDateTime:
                                AotObj.Attributes.Add("CreatedDateTime", propValueString);
                                break;
                            case AotTableProperties.CreatedDate:
                                AotObj.Attributes.Add("CreatedDate", propValueString);
                                break;
                            case AotTableProperties.CreatedTime:
                                AotObj.Attributes.Add("CreatedTime", propValueString);
                                break;
                            case AotTableProperties.SaveDataPerCompany:
                                AotObj.Attributes.Add("SaveDataPerCompany", propValueString);
                                break;
                            case AotTableProperties.CreatedBy:
                                // Guarded by ContainsKey, so if CreatedBy appears more than once
                                // only the first value is stored; the other cases use Add without
                                // a guard.
                                if (!AotObj.Attributes.ContainsKey("CreatedBy"))
                                {
                                    AotObj.Attributes.Add("CreatedBy", propValueString);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a synthetic field with Id 0 for one of the created/modified tracking columns. It
        /// stores the field name itself as Label and HelpText, and the label id only as RawLabel
        /// and RawHelpText.
        /// </summary>
        private AxField OptionalField(string attributeName, string rawLabel)
        {
            var fieldToAdd = new AxField();
            fieldToAdd.Id = 0;
            fieldToAdd.Attributes.Add("Name", attributeName);
            fieldToAdd.Attributes.Add("Label", attributeName);
            fieldToAdd.Attributes.Add("RawLabel", rawLabel);
            fieldToAdd.Attributes.Add("HelpText", attributeName);
            fieldToAdd.Attributes.Add("RawHelpText", rawLabel);
            // The Type is chosen from the name. Example: "CreatedDate" gives "Date",
            // "ModifiedDateTime" gives "DateTime", "CreatedTime" gives "Time", and "ModifiedBy" or
            // "ModifiedTransactionId" falls through to "String".
            if (attributeName == "ModifiedDate" || attributeName == "ModifiedDate" ||
                attributeName == "CreatedDate")
            {
                fieldToAdd.Attributes.Add("Type", "Date");
            }
            else if (attributeName == "ModifiedDateTime" || attributeName == "CreatedDateTime")
            {
                fieldToAdd.Attributes.Add("Type", "DateTime");
            }
            else if (attributeName == "ModifiedTime" || attributeName == "CreatedTime")
            {
                fieldToAdd.Attributes.Add("Type", "Time");
            }
            else
            {
                fieldToAdd.Attributes.Add("Type", "String");
            }
            // Ties the synthetic field to this table through AotObj.Id and AotObj.Key, as
            // AddDefaultFields does for DataAreaId.
            fieldToAdd.Attributes.Add("DataSourceId", AotObj.Id.ToString());
            fieldToAdd.Attributes.Add("DataSourceKey", AotObj.Key);
            return fieldToAdd;
        }

        /// <summary>
        /// Ax2012 field path: builds a SysDictTable from AotObj.Id and enumerates its Fields(true,
        /// true) collection, reading each field's metadata through method calls rather than
        /// property text.
        /// </summary>
        private void ExtractFields(Axapta axapta)
        {
            // The stacked using blocks dispose the enumerator, the field collection and the
            // SysDictTable in reverse order, even when the loop throws.
            using (var sysDictTable = axapta.CreateAxaptaObject("SysDictTable", AotObj.Id))
            using (var fields = (AxaptaObject)sysDictTable.Call("Fields", true, true))
            using (var enumerator = (AxaptaObject) fields.Call("getEnumerator"))
            {
                var tableName = (string)sysDictTable.Call("Name");
                
                // moveNext comes back as an object, so it is turned into a string and parsed as a
                // Boolean to drive the loop.
                while (Boolean.Parse(enumerator.Call("moveNext").ToString()))
                {
                    using (var current = (AxaptaObject)enumerator.Call("current"))
                    {
                        var fieldName = string.Empty;
                        try
                        {
                            AxField axField = new AxField();
                            
                            fieldName = current.Call("Name").ToString();
                            axField.Attributes.Add("Name", fieldName); //Need this first for other methods.

                            // A field whose name is already in AotObj.Fields is skipped entirely;
                            // this keeps the synthetic DataAreaId from AddDefaultFields.
                            if (!AotObj.Fields.ContainsKey(axField.Attributes["Name"]))
                            {
                                axField.Id = Int32.Parse(current.Call("id").ToString());

                                // RawLabel and RawHelpText are added only when the label id is
                                // non-empty, while Label and HelpText are always added with the
                                // resolved text.
                                var labelLabel = current.Call("labelLabel").ToString();
                                if (!string.IsNullOrEmpty(labelLabel))
                                {
                                    axField.Attributes.Add("RawLabel", labelLabel);
                                }

                                axField.Attributes.Add("Label", current.Call("label").ToString());

                                var helpTextRaw = current.Call("helpLabelId").ToString();
                                if (!string.IsNullOrEmpty(helpTextRaw))
                                {
                                    axField.Attributes.Add("RawHelpText", helpTextRaw);
                                }

                                axField.Attributes.Add("HelpText", current.Call("help").ToString());

                                // An enumId of 0 means the field has no enum, so EnumType is added
                                // only for non-zero ids, converted to a name by
                                // ServerUtility.EnumIdToName.
                                var enumType = Int32.Parse(current.Call("enumId").ToString());
                                if (enumType != 0)
                                {
                                    axField.Attributes.Add("EnumType", ServerUtility.EnumIdToName(enumType, axapta));
    
                                }

                                // Global::enumName2Id is called once for every field, and the id
                                // it returns is compared with this field's enumId.
                                if (enumType ==
                                 (int)axapta.CallStaticClassMethod("Global", "enumName2Id", DEFAULT_LEDGER_ACT_TYPE_EDT))
                                {
                                    axField.Attributes.Add("IsLedgerActTypeField", bool.TrueString);    
                                }

                                // A configuration key id of 0 means none, so the attribute is
                                // added only for non-zero ids.
                                var configurationKey = Int32.Parse(current.Call("configurationKeyId").ToString());
                                if (configurationKey != 0)
                                {
                                    axField.Attributes.Add("ConfigurationKey",
                                                           ServerUtility.ConfigurationKeyNameToId(configurationKey, axapta));
                                }

                               
                                // The numeric baseType is turned into a type name. This is always
                                // added, so the isTypeTime override further down always finds a
                                // Type to replace.
                                axField.Attributes.Add("Type",
                                                       ServerUtility.DataTypeIdToName(Int32.Parse(current.Call("baseType").ToString())));

                                // Visible, Mandatory and AllowEdit are stored as the call returns
                                // them and only when non-empty; AllowEditOnCreate is always
                                // stored.
                                var visible = current.Call("visible").ToString();
                                if (!string.IsNullOrEmpty(visible))
                                {
                                    axField.Attributes.Add("Visible", visible);
                                }

                                var mandatory = current.Call("Mandatory").ToString();
                                if (!string.IsNullOrEmpty(mandatory))
                                {
                                    axField.Attributes.Add("Mandatory", mandatory);
                                }

                                var allowEdit = current.Call("allowEdit").ToString();
                                if (!string.IsNullOrEmpty(allowEdit))
                                {
                                    axField.Attributes.Add("AllowEdit", allowEdit);
                                }

                                var allowEditOnCreate = current.Call("allowEditOnCreate").ToString();
                                axField.Attributes.Add("AllowEditOnCreate", allowEditOnCreate);

                                // A typeId of 0 means no extended data type, so ExtendedDataType
                                // is an empty string in that case and the EDT name otherwise.
                                var typeId = Int32.Parse(current.Call("typeId").ToString());
                                axField.Attributes.Add("ExtendedDataType",
                                                       typeId != 0 ? ServerUtility.TypeIdToName(typeId, axapta) : string.Empty);
                                
                                // Special (fake) case for DateTime (rendered client-side as time only).  
                                if ((bool)axapta.CallStaticClassMethod("Global", "isTypeTime", axField.Attributes["ExtendedDataType"]))
                                {
                                    // When Global::isTypeTime accepts the EDT name, the base-type
                                    // name is replaced with AxFieldType.Time.
                                    if (axField.Attributes.ContainsKey("Type")) axField.Attributes["Type"] = AxFieldType.Time.ToString(); // Force Time View
                                }

                                // The field is handed to the base extractor only after all its
                                // attributes are set; a field whose lookup threw never gets here.
                                base.ExtractFields(axapta, axField);
                            }
                        }
                        catch (Exception e)
                        {
                            // Logs the failure with the field name read so far and the table name,
                            // if stored, then the loop moves on to the next field.
                            string name;
                            AotObj.Attributes.TryGetValue("Name", out name);
                            AtlasEventLog.Write(string.Format("Skipping field '{0}' in table '{1}'", fieldName ?? "[Unset]", name ?? "[Unset]"), e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pre-2012 field path: walks the Fields child of the AOT table and parses each field
        /// node's property text, converting some values on the way.
        /// </summary>
        private void ExtractFields(Axapta axapta, AxaptaObject aotTable)
        {
            bool dispose = true;
            // Same fallback as the other walkers: without a Fields child the table node itself is
            // walked and is not disposed here.
            AxaptaObject fieldsFolder = (AxaptaObject) aotTable.Call("AOTfindChild", "Fields");
            try
            {
                if (fieldsFolder == null)
                {
                    fieldsFolder = aotTable;
                    dispose = false;
                }

                var childrenCount = (int) fieldsFolder.Call("AOTChildNodeCount");

                AxaptaObject appField = null;
                try
                {
                    appField = (AxaptaObject) fieldsFolder.Call("AOTFirstChild");
                    for (int i = 0; i < childrenCount; i++)
                    {
                        string fieldName = null;
                        try
                        {
                            try
                            {
                                var axField = new AxField();

                                // The Id is read before the properties because the empty-Label and
                                // empty-HelpText cases pass it to the inherited-label lookups.
                                axField.Id = (Int32) appField.Call("applObjectId");

                                var props = ((string) appField.Call("AOTgetProperties"));
                                string[] splitProps = props.Split('\n');
                                for (int j = 0; j < splitProps.Length; j++)
                                {
                                    var propValue = splitProps[j];
                                    if (propValue.Contains("#"))
                                    {
                                        var propValueDef = propValue.Split('#');
                                        var propName = propValueDef[0].Trim();
                                        // Only the text between the first and second '#' is used
                                        // as the value, trimmed of surrounding whitespace.
                                        var propValueString = propValueDef[1].Trim();

                                        if (Enum.IsDefined(typeof (AotFieldProperties), propName))
                                        {
                                            var fieldProp =
                                                (AotFieldProperties)
                                                Enum.Parse(typeof (AotFieldProperties), propName);

                                            try
                                            {
                                                switch (fieldProp)
                                                {
                                                    case AotFieldProperties.Name:
                                                        // Also kept in fieldName so the skip message below
                                                        // can name the field even if a later property fails.
                                                        fieldName = propValueString;
                                                        axField.Attributes.Add("Name", propValueString);
                                                        break;
                                                    case AotFieldProperties.Label:
                                                        // An empty Label is replaced by
                                                        // ServerUtility.GetInheritedLabel for this field and
                                                        // table id. If that result is a label id starting
                                                        // with '@', it is resolved like a literal one.
                                                        if (propValueString.Equals(string.Empty))
                                                        {
                                                            propValueString = ServerUtility.GetInheritedLabel(Ax, axField.Id, AotObj.Id);
                                                        }
                                                        if (propValueString.StartsWith("@"))
                                                        {
                                                            axField.Attributes.Add("RawLabel", propValueString);
                                                            propValueString = ServerUtility.GetLabel(propValueString, Ax);
                                                        }
                                                        axField.Attributes.Add("Label", propValueString);
                                                        break;
                                                    case AotFieldProperties.HelpText:
                                                        // HelpText follows the same steps as Label: an
                                                        // inherited value when empty, then label-id
                                                        // resolution with the raw id kept as RawHelpText.
                                                        if (propValueString.Equals(string.Empty))
                                                        {
                                                            propValueString = ServerUtility.GetInheritedHelpText(Ax, axField.Id, AotObj.Id);
                                                        }
                                                        if (propValueString.StartsWith("@"))
                                                        {
                                                            axField.Attributes.Add("RawHelpText", propValueString);
                                                            propValueString = ServerUtility.GetLabel(propValueString, Ax);
                                                        }
                                                        axField.Attributes.Add("HelpText", propValueString);

                                                        break;
                                                    case AotFieldProperties.EnumType:
                                                        axField.Attributes.Add("EnumType", propValueString);
                                                        break;
                                                    case AotFieldProperties.ConfigurationKey:
                                                        axField.Attributes.Add("ConfigurationKey", propValueString);
                                                        break;
                                                    case AotFieldProperties.StringSize:
                                                        axField.Attributes.Add("StringSize", propValueString);
                                                        break;
                                                    case AotFieldProperties.Type:
                                                        axField.Attributes.Add("Type", propValueString);
                                                        break;
                                                    case AotFieldProperties.Visible:
                                                        axField.Attributes.Add("Visible", propValueString);
                                                        break;
                                                    case AotFieldProperties.Mandatory:
                                                        axField.Attributes.Add("Mandatory", propValueString);
                                                        break;
                                                    // Converted to Boolean text. Example: "Yes" gives
                                                    // "True", while "No" or any other spelling,
                                                    // including "yes", gives "False". The Ax2012 path
                                                    // stores the raw call result instead.
                                                    case AotFieldProperties.AllowEditOnCreate:
                                                        axField.Attributes.Add("AllowEditOnCreate",
                                                                               propValueString.Equals(YES)
                                                                                   ? Boolean.TrueString
                                                                                   : Boolean.FalseString);
                                                        break;

                                                    case AotFieldProperties.AllowEdit:
                                                        axField.Attributes.Add("AllowEdit",
                                                                               propValueString.Equals(YES)
                                                                                   ? Boolean.TrueString
                                                                                   : Boolean.FalseString);
                                                        break;
                                                    case AotFieldProperties.ExtendedDataType:
                                                        axField.Attributes.Add("ExtendedDataType", propValueString);
                                                        break;
                                                }   
                                            }
                                            catch (Exception e)
                                            {
                                                // The property, its value and the field id are
                                                // logged, then the exception is rethrown to the
                                                // outer catch, which skips the whole field.
                                                AtlasEventLog.Write(string.Format(
                                                    "TableGenerator.ExtractFields Failed\r\n" +
                                                    "\tField {0} ='{1}'.\r\n" +
                                                    "\tExtracting property '{2}' ", axField.Id, propValueString, fieldProp), e);
                                                throw;
                                            }

                                        }
                                    }
                                    else if (Enum.IsDefined(typeof(AotFieldProperties), propValue.Trim()))
                                    {
                                        // Handles a line that holds a bare AotFieldProperties name
                                        // with no '#'. Only ExtendedDataType is acted on: its
                                        // value is taken from the line two places further on, with
                                        // every '#' removed and the text trimmed.
                                        var fieldProp = (AotFieldProperties)Enum.Parse(typeof(AotFieldProperties), propValue.Trim());
                                        
                                        //Workaround: No ExtendedDataType specified.
                                        if (fieldProp == AotFieldProperties.ExtendedDataType)
                                            axField.Attributes.Add("ExtendedDataType", splitProps[j + 2].Replace("#","").Trim());
                                    }
                                }
                                
                                // Reached only when every property parsed; the field is then
                                // passed to the base extractor with its attributes complete.
                                base.ExtractFields(axapta, axField);
                            }
                            catch (Exception e)
                            {
                                string name;
                                AotObj.Attributes.TryGetValue("Name", out name);
                                // Field failures do not stop the table: the error is logged with
                                // the field and table names and the walk continues.
                                AtlasEventLog.Write(string.Format("Skipping field '{0}' in table '{1}'", fieldName ?? "[Unset]", name ?? "[Unset]"), e);
                            }
                        }
                        finally
                        {
                            // Runs even after a skipped field, so the walk always advances to the
                            // next sibling and disposes the node just processed.
                            AxaptaObject sibling = appField;
                            appField = (AxaptaObject) sibling.Call("AOTnextSibling");
                            if (sibling != null) sibling.Dispose();
                        }
                    }
                }
                finally
                {
                    if (appField != null) appField.Dispose();
                }
            }
            finally
            {
                if (dispose && fieldsFolder != null) fieldsFolder.Dispose();
            }
        }

        /// <summary>
        /// Adds DataAreaId, always, and before Ax2012 the created/modified tracking fields whose
        /// table property is set. It relies on ExtractTableProperties having filled
        /// AotObj.Attributes first.
        /// </summary>
        private void AddDefaultFields()
        {
            // DataAreaId has Id 0, uses the COMPANY_CODE_LABEL text for both Label and HelpText,
            // and is typed String; GenerateAot may remove it later through IsRemoveDataAreaId.
            var dataAreaField = new AxField {Id = 0};
            var dataAreaLabel = ServerUtility.GetLabel(COMPANY_CODE_LABEL, Ax);
            dataAreaField.Attributes.Add("Name", "DataAreaId");
            dataAreaField.Attributes.Add("Label", dataAreaLabel);
            dataAreaField.Attributes.Add("RawLabel", COMPANY_CODE_LABEL);
            dataAreaField.Attributes.Add("HelpText", dataAreaLabel);
            dataAreaField.Attributes.Add("RawHelpText", COMPANY_CODE_LABEL);
            dataAreaField.Attributes.Add("Type", "String");
            dataAreaField.Attributes.Add("DataSourceId", AotObj.Id.ToString());
            dataAreaField.Attributes.Add("DataSourceKey", AotObj.Key);
            AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);

            string optionalField;

            // Only versions before Ax2012 add the tracking fields here. On Ax2012 this method adds
            // DataAreaId alone.
            if (!AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                // The test is exact and case-sensitive: a property value of "Yes" adds the field,
                // and "No", "yes" or a missing property adds nothing.
                if (AotObj.Attributes.TryGetValue("ModifiedDateTime", out optionalField)
                    && optionalField == YES)
                {
                    dataAreaField = OptionalField("ModifiedDateTime", MODIFIED_DATETIME_LABEL);
                    AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);
                }

                if (AotObj.Attributes.TryGetValue("ModifiedDate", out optionalField)
                    && optionalField == YES)
                {
                    dataAreaField = OptionalField("ModifiedDate", MODIFIED_DATE_LABEL);
                    AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);
                }

                if (AotObj.Attributes.TryGetValue("ModifiedTime", out optionalField)
                    && optionalField == YES)
                {
                    dataAreaField = OptionalField("ModifiedTime", MODIFIED_TIME_LABEL);
                    AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);
                }

                if (AotObj.Attributes.TryGetValue("ModifiedBy", out optionalField)
                    && optionalField == YES)
                {
                    dataAreaField = OptionalField("ModifiedBy", MODIFIED_BY_LABEL);
                    AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);
                }

                if (AotObj.Attributes.TryGetValue("ModifiedTransactionId", out optionalField)
                    && optionalField == YES)
                {
                    dataAreaField = OptionalField("ModifiedTransactionId", MODIFIED_TRANSACTION_ID_LABEL);
                    AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);
                }

                if (AotObj.Attributes.TryGetValue("CreatedBy", out optionalField)
                    && optionalField == YES)
                {
                    dataAreaField = OptionalField("CreatedBy", CREATED_BY_LABEL);
                    AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);
                }

                if (AotObj.Attributes.TryGetValue("CreatedDateTime", out optionalField)
                    && optionalField == YES)
                {
                    dataAreaField = OptionalField("CreatedDateTime", CREATED_DATETIME_LABEL);
                    AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);
                }

                if (AotObj.Attributes.TryGetValue("CreatedDate", out optionalField)
                    && optionalField == YES)
                {
                    dataAreaField = OptionalField("CreatedDate", CREATED_DATE_LABEL);
                    AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);
                }

                if (AotObj.Attributes.TryGetValue("CreatedTime", out optionalField)
                    && optionalField == YES)
                {
                    dataAreaField = OptionalField("CreatedTime", CREATED_TIME_LABEL);
                    AotObj.Fields.Add(dataAreaField.Attributes["Name"], dataAreaField);
                }
            }
        }

        /// <summary>
        /// Reads each child of the table's Relations node into an AxRelation. A relation is added
        /// to AotObj.Relations only when it targets another table or view that the AOT can find.
        /// </summary>
        private void ExtractRelations(Axapta axapta, AxaptaObject aotTable)
        {
            bool dispose = true;
            AxaptaObject relationsFolder = (AxaptaObject) aotTable.Call("AOTfindChild", "Relations");
            try
            {
                if (relationsFolder == null)
                {
                    relationsFolder = aotTable;
                    dispose = false;
                }
                var childrenCount = (int) relationsFolder.Call("AOTChildNodeCount");

                string relationName = string.Empty;
                // Read with the indexer, so a stored Name attribute is required; it is compared
                // with each relation's target table.
                string tableName = AotObj.Attributes["Name"];

                AxaptaObject relation = null;
                try
                {
                    relation = (AxaptaObject) relationsFolder.Call("AOTFirstChild");
                    for (int i = 0; i < childrenCount; i++)
                    {
                        try
                        {
                            var axRelation = new AxRelation();

                            try
                            {
                                // Reads the Name and Table properties one at a time with
                                // AOTgetProperty instead of parsing the full property text.
                                relationName = ((string) relation.Call("AOTgetProperty", "Name"));
                                axRelation.Attributes.Add("Name", relationName);

                                //Name of the table that this relation points to
                                var relatedTableName = ((string) relation.Call("AOTgetProperty", "Table"));
                                axRelation.Attributes.Add("Table", relatedTableName);

                                // A relation pointing back at this same table is never added to
                                // AotObj.Relations, though its field pairs are still read below.
                                if (!relatedTableName.Equals(tableName))
                                {
                                    // TreeNode::findNode is given an AOT path such as "\Data
                                    // Dictionary\Tables\CustTable". A null result means no such
                                    // table, and the Views folder is tried next.
                                    using (var crossReferenceTable = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format("\\Data Dictionary\\Tables\\{0}", relatedTableName)))
                                    {
                                        if (crossReferenceTable != null)
                                        {
                                            AotObj.Relations.Add(axRelation);
                                        }
                                        else
                                        {
                                            using (var cronssReferenceView = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format("\\Data Dictionary\\Views\\{0}", relatedTableName)))
                                            {
                                                if (cronssReferenceView != null)
                                                {
                                                    AotObj.Relations.Add(axRelation);
                                                }
                                            }
                                        }
                                    }
                                }

                                // The relation object may already be in AotObj.Relations; its
                                // field pairs are filled into it here, so the stored entry
                                // receives them.
                                ExtractFieldRelationships(relation, axRelation);
                            }
                            catch (Exception e)
                            {
                                AtlasEventLog.Write(string.Format("TableGenerator.ExtractRelations failed for {0}.", relationName), e);
                                // Logs the relation name and rethrows to the surrounding catch,
                                // which logs again and lets the loop continue with the next
                                // relation.
                                throw;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed relation is skipped rather than aborting the table.
                            AtlasEventLog.Write(string.Format("Skipping field '{0}' in table '{1}'", relationName, tableName ?? "[Unset]"), e);
                        }
                        finally
                        {
                            // Always advances to the next relation and disposes the current one,
                            // whether or not it was read successfully.
                            AxaptaObject sibling = relation;
                            relation = (AxaptaObject) sibling.Call("AOTnextSibling");
                            if (sibling != null) sibling.Dispose();
                        }
                    }
                }
                finally
                {
                    if (relation != null) relation.Dispose();
                }
            }
            finally
            {
                if (dispose && relationsFolder != null) relationsFolder.Dispose();
            }
        }

        /// <summary>
        /// Replaces axRelation.FieldRelationships with a new list and adds one FieldRelationship
        /// for each child node of the relation. There is no catch, so errors reach the caller's
        /// handler.
        /// </summary>
        private static void ExtractFieldRelationships(AxaptaObject relation, AxRelation axRelation)
        {
            var relationFieldChildrenCount = (int) relation.Call("AOTChildNodeCount");
            AxaptaObject relationField = null;
            try
            {
                relationField = (AxaptaObject) relation.Call("AOTFirstChild");
                axRelation.FieldRelationships = new List<FieldRelationship>();
                for (int j = 0; j < relationFieldChildrenCount; j++)
                {
                    try
                    {
                        var relationFieldProps = ((string) relationField.Call("AOTgetProperties"));
                        var splitRelationData = relationFieldProps.Split('\n');

                        // Only lines containing '#' are used. They are grouped by trimmed key,
                        // ignoring case, so "Field" and "field" fall into the same group.
                        IEnumerable<string> relationshipValuePairs = splitRelationData.Where(prop => prop.Contains("#"));
                        ILookup<string, string> lookup = relationshipValuePairs.ToLookup(prop => prop.Split('#')[0].Trim(),
                                                                                         prop =>
                                                                                         prop.Split('#')[1].Trim(),
                                                                                         StringComparer.OrdinalIgnoreCase);
                        string pkFieldName = null;
                        string value = null;
                        string fkFieldName = null;
                        // Field maps to PkField, RelatedField to FkField and Value to Value; a
                        // missing key leaves the member null, and a repeated key keeps its first
                        // value. Example: "Field #AccountNum" and "RelatedField #CustAccount" give
                        // PkField "AccountNum", FkField "CustAccount", Value null.
                        if (lookup.Contains("Field"))
                        {
                            pkFieldName = lookup["Field"].FirstOrDefault();
                        }
                        if (lookup.Contains("RelatedField"))
                        {
                            fkFieldName = lookup["RelatedField"].FirstOrDefault();
                        }
                        if (lookup.Contains("Value"))
                        {
                            value = lookup["Value"].FirstOrDefault();
                        }

                        // One entry is added per child node, even when none of the three keys was
                        // found.
                        axRelation.FieldRelationships.Add(new FieldRelationship
                                                              {
                                                                  PkField = pkFieldName,
                                                                  FkField = fkFieldName,
                                                                  Value = value
                                                              });
                    }
                    finally
                    {
                        // Advances to the next child and disposes the one just read, even if
                        // reading its properties threw.
                        AxaptaObject sibling = relationField;
                        relationField = (AxaptaObject) sibling.Call("AOTnextSibling");
                        if (sibling != null) sibling.Dispose();
                    }
                }
            }
            finally
            {
                if (relationField != null) relationField.Dispose();
            }
        }

        #endregion
    }
}
