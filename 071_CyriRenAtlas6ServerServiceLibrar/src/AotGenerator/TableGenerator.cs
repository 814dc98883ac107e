/*
 * Reads one table's definition from the AOT into EntityObj through Business Connector node calls.
 * GenerateAot sets the order of work: table properties go into EntityObj.Attributes first, then
 * the synthetic DataAreaId and system fields, then fields, field groups, methods, indexes and
 * relations, and last the DataAreaId removal check. Fields come from two paths: on AX2012 they are
 * read by enumerating a SysDictTable, and elsewhere by walking the table's Fields node. Each node
 * walk takes the child count once, starts at AOTFirstChild, moves on with AOTnextSibling and
 * disposes each node once it has been read. Property text is split into lines, and each line into
 * a name and a value at '#'.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    internal class TableGenerator : BaseAotGenerator
    {
        /// <summary>
        /// Compared case-insensitively in IsRemoveDataAreaId but with exact, case-sensitive Equals
        /// when AllowEdit and AllowEditOnCreate are converted in the AOT field path, so "yes"
        /// counts there as False.
        /// </summary>
        private const string YES = "Yes";

        /// <summary>
        /// Label id of the DataAreaId field built in AddDefaultFields; it is resolved once and the
        /// result serves as both Label and HelpText, while the id itself is kept in RawLabel and
        /// RawHelpText.
        /// </summary>
        private const string COMPANY_CODE_LABEL = "@SYS10499";

        /// <summary>
        /// The label ids from here down are passed to OptionalField, which stores them unresolved
        /// as RawLabel and RawHelpText and sets Label and HelpText to the plain field name.
        /// </summary>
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
        /// Name passed to Global::enumName2Id in the AX2012 ExtractFields; each field whose enumId
        /// equals the returned id is flagged with IS_LEDGER_ACT_TYPE_FIELD.
        /// </summary>
        private const string DEFAULT_LEDGER_ACT_TYPE_EDT = "LedgerJournalACType";

        /// <summary>
        /// Generates AOT object for Table type.
        /// </summary>
        public override void GenerateAot(Axapta axapta, AxaptaObject aotTable, Entity entity)
        {
            // Every step below writes into EntityObj, so the base call that receives the entity
            // comes first.
            base.GenerateAot(axapta, aotTable, entity);

            #region Fields generation

            EntityObj.DsType = DataSourceType.Table;
            ExtractTableProperties(aotTable); // properties generation
            // When PropertiesOnly is set, only the table attributes are filled in; no fields,
            // methods, indexes or relations are read, and DataAreaId is never added or removed.
            if (!EntityObj.PropertiesOnly)
            {
                // Runs before field extraction, so DataAreaId is already in Fields when the AX2012
                // path checks ContainsKey, and that path then skips any dictionary field with the
                // same name.
                AddDefaultFields();
                //Get all the fields in the table up to the inheritance chain.
                if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                {
                    // Walks the dictionary field list for the table id instead of the AOT Fields
                    // node.
                    ExtractFields(axapta);
                }
                else
                {
                    // Walks the Fields child node of aotTable and parses each field's property
                    // text.
                    ExtractFields(axapta, aotTable);
                }
                ExtractFieldGroup(aotTable);

                // Methods, indexes and relations each look up their own child node of aotTable and
                // fall back to aotTable itself when it is missing.
                ExtractMethods(aotTable);
                // index generation
                ExtractIndexes(aotTable);
                // relation generation
                ExtractRelations(axapta, aotTable);

                // Add display methods for Ledger Dimensions.
                if (LedgerDimensionFieldList.Count > 0)
                {
                    // Runs only after all fields have been extracted, and only when the list has
                    // entries.
                    AddLedgerDimensionFields(axapta);
                }
                // Add later to override LedgerDimension fields
                if (DefaultDimensionFieldList.Count > 0)
                {
                    AddDefaultDimensionFields(axapta);
                }

                // Checked last, after every other step has had the DataAreaId entry that
                // AddDefaultFields put in place.
                if (IsRemoveDataAreaId())
                {
                    EntityObj.Fields.Remove("DataAreaId");
                }
            }
            #endregion Fields generation
        }

        /// <summary>
        /// Returns true only when SaveDataPerCompany is present and is not "Yes" (any case) and the
        /// table name is not one of the five listed. Reading Attributes["Name"] requires
        /// ExtractTableProperties to have stored a Name.
        /// </summary>
        private bool IsRemoveDataAreaId()
        {
            //Always remove DataAreaId field in case SaveDataPerCompanyProperty is NO.
            string saveDataPerCompany;
            // Starts as true, so a table without a SaveDataPerCompany property keeps its
            // DataAreaId field.
            bool isApplicationSharedTable = true;
            if (EntityObj.Attributes.TryGetValue("SaveDataPerCompany", out saveDataPerCompany))
            {
                // Example: a value of "No" gives false here, and the table becomes a candidate for
                // removal; "YES" or "yes" gives true.
                isApplicationSharedTable = saveDataPerCompany.Equals(YES, StringComparison.InvariantCultureIgnoreCase);
            }

            //For certain tables, remove DataAreaId. Ignore DataPerCompanyProperty
            var name = EntityObj.Attributes["Name"];
            // Ignores case, so "generaljournalentry" also matches.
            var isSpecialTable = name.Equals("GeneralJournalAccountEntry", StringComparison.InvariantCultureIgnoreCase)
                                 || name.Equals("GeneralJournalEntry", StringComparison.InvariantCultureIgnoreCase)
                                 || name.Equals("DimensionFocusBalance", StringComparison.InvariantCultureIgnoreCase)
                                 || name.Equals("BudgetTransactionHeader", StringComparison.InvariantCultureIgnoreCase)
                                 || name.Equals("BudgetTransactionLine", StringComparison.InvariantCultureIgnoreCase);

            // Example: SaveDataPerCompany "No" with an unlisted name gives true and DataAreaId is
            // removed; the same value on GeneralJournalEntry gives false and DataAreaId stays, as
            // it does for every table saved per company.
            return !isApplicationSharedTable && !isSpecialTable;
        }

        /// <summary>
        /// Extracts indexes from AOT.
        /// </summary>
        private void ExtractIndexes(AxaptaObject aotTable)
        {
            // Tracks whether this method owns the node it disposes. When the Indexes child is
            // missing, aotTable, which belongs to the caller, is walked in its place and must not
            // be disposed here.
            bool releaseIndexesAotObject = true;
            // AOTfindChild gives null when no child has that name, which is what the fallback
            // below tests for.
            AxaptaObject tableIndexesAotObject = (AxaptaObject)aotTable.Call("AOTfindChild", "Indexes");
            try
            {
                if (tableIndexesAotObject == null) // Some tables, like SrsReportViewMenu_RU , misses Indexes child node
                {
                    tableIndexesAotObject = aotTable;
                    releaseIndexesAotObject = false;
                }

                // The child count is read once and alone decides how many times the loop runs; the
                // loop does not test for a null sibling.
                int indexesNodeChildCount = (int)tableIndexesAotObject.Call("AOTChildNodeCount");
                AxaptaObject tableIndexesChildNodeAotObject = null;
                try
                {
                    tableIndexesChildNodeAotObject = (AxaptaObject)tableIndexesAotObject.Call("AOTFirstChild");
                    AxaptaObject last = null;
                    // Each pass reads the current index node, moves the cursor to its next sibling
                    // and disposes the node just read in the finally.
                    for (int indexesChild = 0; indexesChild < indexesNodeChildCount; indexesChild++)
                    {
                        try
                        {
                            // This list is stored in Indexes by reference as soon as the name is
                            // seen, so the field names appended below appear in that entry.
                            // Example: an index named IdxA with two children whose DataField
                            // values are ItemId and DataAreaId ends up as Indexes["IdxA"] =
                            // [ItemId, DataAreaId].
                            var indexFields = new List<string>();
                            // Extract Index name
                            string[] indexProperties = ((string)tableIndexesChildNodeAotObject.Call("AOTgetProperties")).Split('\n');
                            foreach (string indexProperty in indexProperties)
                            {
                                // Lines without '#' give a single part and are skipped. A value
                                // that itself holds a '#' is cut off at that character, because
                                // only parts[1] is used.
                                string[] parts = indexProperty.Split('#');
                                if ((parts.Length > 1) && (parts[0].Trim().Equals("Name")))
                                {
                                    string indexName = parts[1].Trim();
                                    // For a duplicate index name the first entry is kept; this
                                    // pass's field list is still filled in below but is not stored
                                    // anywhere.
                                    if (!EntityObj.Indexes.ContainsKey(indexName))
                                    {
                                        EntityObj.Indexes.Add(indexName, indexFields);
                                    }
                                    else
                                    {
                                        AtlasEventLog.Write(string.Format("Extract Index: {0} already exists.", indexName));
                                    }
                                }
                            }

                            // Extract Index fields.
                            int indexChildNodeAot = (int)tableIndexesChildNodeAotObject.Call("AOTChildNodeCount");
                            // Cursor over the index's field children, walked the same way as the
                            // index nodes: read, step to the sibling, dispose.
                            AxaptaObject indexChildItemAot = null;
                            try
                            {
                                indexChildItemAot = (AxaptaObject)tableIndexesChildNodeAotObject.Call("AOTFirstChild");
                                AxaptaObject t = null;
                                for (int indexItemIdx = 0; indexItemIdx < indexChildNodeAot; indexItemIdx++)
                                {
                                    try
                                    {
                                        string[] indexChildItemAotProperties = ((string)indexChildItemAot.Call("AOTgetProperties")).Split('\n');
                                        foreach (string childItem in indexChildItemAotProperties)
                                        {
                                            string[] parts = childItem.Split('#');
                                            // Only DataField lines give field names, and they are
                                            // added in child order, which keeps the index's column
                                            // order.
                                            if ((parts.Length > 1) && (parts[0].Trim().Equals("DataField")))
                                            {
                                                string fieldName = parts[1].Trim();
                                                indexFields.Add(fieldName);
                                            }
                                        }
                                        // The sibling is fetched before the node just read is
                                        // disposed, because the sibling call needs that node.
                                        t = indexChildItemAot;
                                        indexChildItemAot = (AxaptaObject)t.Call("AOTnextSibling");
                                    }
                                    finally
                                    {
                                        if (t != null)
                                        {
                                            t.Dispose();
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // After the loop the cursor holds whatever the last AOTnextSibling
                                // call returned, and that object is released here.
                                if (indexChildItemAot != null)
                                {
                                    indexChildItemAot.Dispose();
                                }
                            }

                            last = tableIndexesChildNodeAotObject;
                            tableIndexesChildNodeAotObject = (AxaptaObject)last.Call("AOTnextSibling");
                        }
                        finally
                        {
                            if (last != null)
                            {
                                last.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    // Releases the object the last sibling call returned, which the loop itself
                    // never disposes.
                    if (tableIndexesChildNodeAotObject != null)
                    {
                        tableIndexesChildNodeAotObject.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure is logged and rethrown, so a bad index stops the whole GenerateAot
                // run, whereas the field and relation walks log and skip the single item.
                AtlasEventLog.Write(string.Format("ExtractIndexes failed: {0}", exc.Message), exc, EventLogEntryType.Error);
                throw;
            }
            finally
            {
                // Only disposes the Indexes node that this method looked up, never the caller's
                // aotTable used as a fallback.
                if (releaseIndexesAotObject
                    && tableIndexesAotObject != null)
                {
                    tableIndexesAotObject.Dispose();
                }
            }
        }

        /// <summary>
        /// Extracts methods from AOT.
        /// </summary>
        private void ExtractMethods(AxaptaObject aotTable)
        {
            // True only when the Methods node was found here; when it is missing, the fallback
            // aotTable must stay undisposed.
            bool doneWithMethodsAotObject = true;
            AxaptaObject methodsAotObject = (AxaptaObject)aotTable.Call("AOTfindChild", "Methods");
            try
            {
                if (methodsAotObject == null)
                {
                    methodsAotObject = aotTable;
                    doneWithMethodsAotObject = false;
                }

                int methodsNodeChildCount = (int)methodsAotObject.Call("AOTChildNodeCount");
                AxaptaObject methodsChildNodeAotObject = null;
                try
                {
                    methodsChildNodeAotObject = (AxaptaObject)methodsAotObject.Call("AOTFirstChild");
                    AxaptaObject last = null;
                    // Same walk as for indexes: read the current method node, step to its sibling,
                    // dispose the node just read.
                    for (int methodsChild = 0; methodsChild < methodsNodeChildCount; methodsChild++)
                    {
                        try
                        {
                            // Extract method name.
                            string aotProperties = (string)methodsChildNodeAotObject.Call("AOTgetProperties");
                            string[] methodProperties = aotProperties.Split('\n');
                            foreach (string methodProperty in methodProperties)
                            {
                                string[] parts = methodProperty.Split('#');
                                if ((parts.Length > 1) && (parts[0].Trim().Equals("Name")))
                                {
                                    string methodName = parts[1].Trim();
                                    // Names are appended with no duplicate check, in node order.
                                    EntityObj.Methods.Add(methodName);
                                }
                            }
                            last = methodsChildNodeAotObject;
                            methodsChildNodeAotObject = (AxaptaObject)last.Call("AOTnextSibling");
                        }
                        finally
                        {
                            if (last != null)
                            {
                                last.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    // Releases the object from the final sibling call.
                    if (methodsChildNodeAotObject != null)
                    {
                        methodsChildNodeAotObject.Dispose();
                    }
                }
            }
            finally
            {
                if (doneWithMethodsAotObject
                     && methodsAotObject != null)
                {
                    methodsAotObject.Dispose();
                }
            }
        }

        /// <summary>
        /// Parses the table's property text. Only names that match a member of EntityProperties are
        /// considered, and each recognised one is copied into Attributes under the same key, with
        /// Label resolved as well.
        /// </summary>
        private void ExtractTableProperties(AxaptaObject aotTable)
        {
            string aotProperties = (string)aotTable.Call("AOTgetProperties");
            string[] properties = aotProperties.Split('\n');
            foreach (string property in properties)
            {
                // Lines without '#' carry no value and are skipped; the name is whatever comes
                // before the first '#', trimmed.
                if (property.Contains("#"))
                {
                    string[] parts = property.Split('#');
                    string propName = parts[0].Trim();
                    string propValue = parts[1].Trim();

                    // Enum.IsDefined with a string matches member names exactly and
                    // case-sensitively, so other spellings and unknown properties are ignored. A
                    // defined member with no case below is also ignored.
                    if (Enum.IsDefined(typeof(EntityProperties), propName))
                    {
                        switch ((EntityProperties)Enum.Parse(typeof(EntityProperties), propName))
                        {
                            case EntityProperties.Name:
                                EntityObj.Attributes.Add("Name", propValue);
                                break;

                            case EntityProperties.PrimaryIndex:
                                EntityObj.Attributes.Add("PrimaryIndex", propValue);
                                break;

                            case EntityProperties.SecurityKey:
                                EntityObj.Attributes.Add("SecurityKey", propValue);
                                break;

                            case EntityProperties.Label:
                                // An id starting with "@" is kept as RawLabel and replaced by the
                                // text from ServerUtility.GetLabel; literal label text is stored
                                // as it is, with no RawLabel.
                                if (propValue.StartsWith("@"))
                                {
                                    EntityObj.Attributes.Add("RawLabel", propValue);
                                    propValue = ServerUtility.GetLabel(propValue, Ax);
                                }
                                EntityObj.Attributes.Add("Label", propValue);
                                break;

                            case EntityProperties.TableGroup:
                                EntityObj.Attributes.Add("TableGroup", propValue);
                                break;

                            case EntityProperties.TitleField1:
                                EntityObj.Attributes.Add("TitleField1", propValue);
                                break;

                            case EntityProperties.TitleField2:
                                EntityObj.Attributes.Add("TitleField2", propValue);
                                break;

                            case EntityProperties.ModifiedDateTime:
                                EntityObj.Attributes.Add("ModifiedDateTime", propValue);
                                break;

                            case EntityProperties.ModifiedDate:
                                EntityObj.Attributes.Add("ModifiedDate", propValue);
                                break;

                            case EntityProperties.ModifiedTime:
                                EntityObj.Attributes.Add("ModifiedTime", propValue);
                                break;

                            case EntityProperties.ModifiedBy:
                                EntityObj.Attributes.Add("ModifiedBy", propValue);
                                break;

                            case EntityProperties.ModifiedTransactionId:
                                EntityObj.Attributes.Add("ModifiedTransactionId", propValue);
                                break;

                            case EntityProperties.CreatedDateTime:
                                EntityObj.Attributes.Add("CreatedDateTime", propValue);
                                break;

                            case EntityProperties.CreatedDate:
                                EntityObj.Attributes.Add("CreatedDate", propValue);
                                break;

                            case EntityProperties.CreatedTime:
                                EntityObj.Attributes.Add("CreatedTime", propValue);
                                break;

                            case EntityProperties.CreatedBy:
                                // Only the first CreatedBy line is kept; later ones are dropped
                                // instead of being added again.
                                if (!EntityObj.Attributes.ContainsKey("CreatedBy"))
                                {
                                    EntityObj.Attributes.Add("CreatedBy", propValue);
                                }
                                break;

                            // Read by IsRemoveDataAreaId when it decides whether to drop
                            // DataAreaId.
                            case EntityProperties.SaveDataPerCompany:
                                EntityObj.Attributes.Add("SaveDataPerCompany", propValue);
                                break;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a synthetic system field with Id 0 whose Label and HelpText are just its name,
        /// with the label id kept in the Raw entries. The type comes from the name: dates,
        /// date-times and times get their own types, and every other name is typed String.
        /// </summary>
        private EntityField OptionalField(string attributeName, string rawLabel)
        {
            var field = new EntityField();
            field.Id = 0;
            field.Attributes.Add("Name", attributeName);
            field.Attributes.Add("Label", attributeName);
            field.Attributes.Add("RawLabel", rawLabel);
            field.Attributes.Add("HelpText", attributeName);
            field.Attributes.Add("RawHelpText", rawLabel);
            // The name checks are exact, case-sensitive string comparisons; ModifiedBy, CreatedBy
            // and ModifiedTransactionId fall through to String.
            if (attributeName == ("ModifiedDate") || attributeName == ("ModifiedDate") || attributeName == ("CreatedDate"))
            {
                field.Attributes.Add("Type", "Date");
            }
            else if (attributeName == "ModifiedDateTime" || attributeName == "CreatedDateTime")
            {
                field.Attributes.Add("Type", "DateTime");
            }
            else if (attributeName == ("ModifiedTime") || attributeName == ("CreatedTime"))
            {
                field.Attributes.Add("Type", "Time");
            }
            else
            {
                field.Attributes.Add("Type", "String");
            }

            // Links the synthetic field to the table it was built for, through both the table id
            // and its key.
            field.Attributes.Add("DataSourceId", EntityObj.Id.ToString());
            field.Attributes.Add("DataSourceKey", EntityObj.Key);

            return field;
        }

        /// <summary>
        /// Better to make use of SysDictTable.Fields [includeBaseFields = true, includeSubTableFields = true] to extract fields. 
        /// In AX2012, this approach is a must.
        /// </summary>
        private void ExtractFields(Axapta axapta)
        {
            //Group of ids.
            int ledgerJournalEdt = (int)axapta.CallStaticClassMethod("Global", "enumName2Id", DEFAULT_LEDGER_ACT_TYPE_EDT);
            // The using blocks release the dictionary table, the field list and the enumerator
            // even when an exception leaves the loop.
            using (AxaptaObject dictTable = axapta.CreateAxaptaObject("SysDictTable", EntityObj.Id))
            {
                using (AxaptaObject retFields = (AxaptaObject)dictTable.Call("Fields", true, true))
                {
                    using (AxaptaObject retFieldEnumerator = (AxaptaObject)retFields.Call("getEnumerator"))
                    {
                        //Use instantiated enumerator
                        while (bool.Parse(retFieldEnumerator.Call("moveNext").ToString()))
                        {
                            // Each enumerated field object is disposed at the end of its own
                            // iteration.
                            using (AxaptaObject sysDictField = (AxaptaObject)retFieldEnumerator.Call("current"))
                            {
                                string fieldName = string.Empty;
                                try
                                {
                                    var attribute = new EntityField();
                                    fieldName = sysDictField.Call("Name").ToString();
                                    attribute.Attributes.Add("Name", fieldName);

                                    // A name already in Fields is skipped, so the DataAreaId built
                                    // by AddDefaultFields and the first entry of any repeated name
                                    // are kept.
                                    if (!EntityObj.Fields.ContainsKey(attribute.Attributes["Name"]))
                                    {
                                        // The id is read only for new names and comes from the
                                        // text form of the call's result.
                                        attribute.Id = int.Parse(sysDictField.Call("id").ToString());

                                        //Get label
                                        string labelLabelId = sysDictField.Call("labelLabel").ToString();
                                        // RawLabel is added only for a label id that starts with
                                        // "@"; Label is filled in every time from the resolved
                                        // text of the label call.
                                        if (!string.IsNullOrEmpty(labelLabelId) && labelLabelId.StartsWith("@"))
                                            attribute.Attributes.Add("RawLabel", labelLabelId);

                                        attribute.Attributes.Add("Label", sysDictField.Call("label").ToString());

                                        //Get help text
                                        labelLabelId = sysDictField.Call("helpLabelId").ToString();
                                        if (!string.IsNullOrEmpty(labelLabelId) && labelLabelId.StartsWith("@"))
                                            attribute.Attributes.Add("RawHelpText", labelLabelId);

                                        attribute.Attributes.Add("HelpText", sysDictField.Call("help").ToString());

                                        // An enumId of 0 adds no EnumType; any other id is turned
                                        // into a name through ServerUtility.EnumIdToName.
                                        int enumId = int.Parse(sysDictField.Call("enumId").ToString());
                                        if (enumId != 0)
                                            attribute.Attributes.Add("EnumType", ServerUtility.EnumIdToName(enumId, axapta));

                                        // Compares against the id looked up from
                                        // DEFAULT_LEDGER_ACT_TYPE_EDT at the start of this method.
                                        if (enumId == ledgerJournalEdt)
                                            attribute.Attributes.Add(IS_LEDGER_ACT_TYPE_FIELD, bool.TrueString);

                                        int configKeyId = int.Parse(sysDictField.Call("configurationKeyId").ToString());
                                        // A configuration key id of 0 adds no ConfigurationKey
                                        // attribute.
                                        if (configKeyId != 0)
                                            attribute.Attributes.Add("ConfigurationKey", ServerUtility.ConfigurationKeyNameToId(configKeyId, axapta));

                                        //DataType stuff
                                        attribute.Attributes.Add("Type", ServerUtility.DataTypeIdToName(int.Parse(sysDictField.Call("baseType").ToString())));
                                        // StringSize is recorded only when the mapped base type is
                                        // exactly "String".
                                        if (attribute.Attributes["Type"].Equals("String"))
                                            attribute.Attributes.Add("StringSize", sysDictField.Call("fieldSize").ToString());

                                        // Visible, Mandatory and AllowEdit are added only when
                                        // their text is non-empty, while AllowEditOnCreate below
                                        // is added even when empty.
                                        string @ref = sysDictField.Call("visible").ToString();
                                        if (!string.IsNullOrEmpty(@ref))
                                            attribute.Attributes.Add("Visible", @ref);

                                        @ref = sysDictField.Call("Mandatory").ToString();
                                        if (!string.IsNullOrEmpty(@ref))
                                            attribute.Attributes.Add("Mandatory", @ref);

                                        @ref = sysDictField.Call("allowEdit").ToString();
                                        if (!string.IsNullOrEmpty(@ref))
                                            attribute.Attributes.Add("AllowEdit", @ref);

                                        @ref = sysDictField.Call("allowEditOnCreate").ToString();
                                        attribute.Attributes.Add("AllowEditOnCreate", @ref);


                                        int eDTypeId = int.Parse(sysDictField.Call("typeId").ToString());
                                        // ExtendedDataType is always present after this line,
                                        // holding an empty string when typeId is 0, so the
                                        // isTypeTime lookup below always gets a key.
                                        attribute.Attributes.Add("ExtendedDataType", eDTypeId != 0 ? ServerUtility.TypeIdToName(eDTypeId, axapta) : string.Empty);

                                        //Need to get the DataType as Time because we get it by default as a UtcDateTime.
                                        if ((bool)axapta.CallStaticClassMethod(@"Global", @"isTypeTime", attribute.Attributes["ExtendedDataType"]) && attribute.Attributes.ContainsKey("Type"))
                                        {
                                            // Replaces the Type value set above; Type was already
                                            // added, so the ContainsKey test in the condition
                                            // holds.
                                            attribute.Attributes["Type"] = ("Time").ToString();
                                        }

                                        // Hands the built field to the three-argument
                                        // ExtractFields with false; the AOT path passes true.
                                        ExtractFields(axapta, attribute, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The table name is looked up with TryGetValue, so logging a
                                    // skipped field cannot itself throw; the field is dropped and
                                    // the enumeration goes on.
                                    string tableName;
                                    EntityObj.Attributes.TryGetValue("Name", out tableName);
                                    AtlasEventLog.Write(string.Format("Skipping field '{0}' in table '{1}'", fieldName ?? "[Unset]", tableName ?? "[Unset]"), ex, EventLogEntryType.Error);
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ExtractFields(Axapta axapta, AxaptaObject aotTable)
        {
            // True only when this method found the Fields node itself; with the fallback the
            // caller's aotTable is walked and left undisposed.
            bool releaseFieldsAotObject = true;
            AxaptaObject fieldsAotObject = (AxaptaObject)aotTable.Call("AOTfindChild", "Fields");
            try
            {
                if (fieldsAotObject == null) // Some tables, like SrsReportViewMenu_RU , misses Fields child node
                {
                    fieldsAotObject = aotTable;
                    releaseFieldsAotObject = false;
                }

                int fieldsNodeChildCount = (int)fieldsAotObject.Call("AOTChildNodeCount");
                EntityField attribute;
                AxaptaObject fieldsChildNodeAotObject = null;
                try
                {
                    fieldsChildNodeAotObject = (AxaptaObject)fieldsAotObject.Call("AOTFirstChild");
                    for (int fieldChild = 0; fieldChild < fieldsNodeChildCount; fieldChild++)
                    {
                        // Reset for each field so that the skip message names this field, or
                        // "[Unset]" if its Name line was not reached.
                        string aotName = null;
                        try
                        {
                            attribute = new EntityField();

                            // The id is set before the properties are read, because an empty Label
                            // or HelpText is looked up by this field id and the table id.
                            attribute.Id = (int)fieldsChildNodeAotObject.Call("applObjectId");

                            // Extracts field properties.
                            string[] fieldProperties = ((string)fieldsChildNodeAotObject.Call("AOTgetProperties")).Split('\n');
                            // Uses an index loop, not foreach, because a bare ExtendedDataType
                            // line takes its value from the line two below it.
                            for (int fieldProperty = 0; fieldProperty < fieldProperties.Length; fieldProperty++)
                            {
                                string attributes = fieldProperties[fieldProperty];
                                if (attributes.Contains("#"))
                                {
                                    string[] parts = attributes.Split('#');
                                    string attributeName = parts[0].Trim();
                                    string attributeValue = parts[1].Trim();

                                    // Only names defined in EntityFieldProperties are handled,
                                    // matched case-sensitively; all other lines are ignored.
                                    if (Enum.IsDefined(typeof(EntityFieldProperties), attributeName))
                                    {
                                        EntityFieldProperties attr = (EntityFieldProperties)Enum.Parse(typeof(EntityFieldProperties), attributeName);
                                        // Logs the field id, the value and the property that
                                        // failed, then rethrows to the outer catch, which logs
                                        // again and skips the whole field.
                                        try
                                        {
                                            switch (attr)
                                            {
                                                case EntityFieldProperties.Name:
                                                    aotName = attributeValue;
                                                    attribute.Attributes.Add("Name", attributeValue);
                                                    break;

                                                case EntityFieldProperties.Label:
                                                    // An empty label is filled from
                                                    // ServerUtility.GetInheritedLabel; the "@" test
                                                    // below then applies to the inherited value too.
                                                    if (attributeValue.Equals(string.Empty))
                                                    {
                                                        attributeValue = ServerUtility.GetInheritedLabel(Ax, attribute.Id, EntityObj.Id);
                                                    }
                                                    if (attributeValue.StartsWith("@"))
                                                    {
                                                        attribute.Attributes.Add("RawLabel", attributeValue);
                                                        attributeValue = ServerUtility.GetLabel(attributeValue, Ax);
                                                    }
                                                    attribute.Attributes.Add("Label", attributeValue);
                                                    break;

                                                case EntityFieldProperties.HelpText:
                                                    // Same as Label: an empty help text is filled from
                                                    // the inherited one before the "@" test.
                                                    if (attributeValue.Equals(string.Empty))
                                                    {
                                                        attributeValue = ServerUtility.GetInheritedHelpText(Ax, attribute.Id, EntityObj.Id);
                                                    }
                                                    if (attributeValue.StartsWith("@"))
                                                    {
                                                        attribute.Attributes.Add("RawHelpText", attributeValue);
                                                        attributeValue = ServerUtility.GetLabel(attributeValue, Ax);
                                                    }
                                                    attribute.Attributes.Add("HelpText", attributeValue);
                                                    break;

                                                case EntityFieldProperties.EnumType:
                                                    attribute.Attributes.Add("EnumType", attributeValue);
                                                    break;

                                                case EntityFieldProperties.ConfigurationKey:
                                                    attribute.Attributes.Add("ConfigurationKey", attributeValue);
                                                    break;

                                                case EntityFieldProperties.StringSize:
                                                    attribute.Attributes.Add("StringSize", attributeValue);
                                                    break;

                                                case EntityFieldProperties.Type:
                                                    attribute.Attributes.Add("Type", attributeValue);
                                                    break;

                                                case EntityFieldProperties.Visible:
                                                    attribute.Attributes.Add("Visible", attributeValue);
                                                    break;

                                                case EntityFieldProperties.Mandatory:
                                                    attribute.Attributes.Add("Mandatory", attributeValue);
                                                    break;

                                                // Example: "Yes" becomes "True"; "No", "yes" or an
                                                // empty value becomes "False". Visible and Mandatory
                                                // above are stored as the raw text.
                                                case EntityFieldProperties.AllowEditOnCreate:
                                                    attribute.Attributes.Add("AllowEditOnCreate", attributeValue.Equals(YES) ? bool.TrueString : bool.FalseString);
                                                    break;
                                                case EntityFieldProperties.AllowEdit:
                                                    attribute.Attributes.Add("AllowEdit", attributeValue.Equals(YES) ? bool.TrueString : bool.FalseString);
                                                    break;

                                                case EntityFieldProperties.ExtendedDataType:
                                                    attribute.Attributes.Add("ExtendedDataType", attributeValue);
                                                    break;
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            AtlasEventLog.Write(string.Format("TableGenerator.ExtractFields Failed\r\n\tField {0} ='{1}'.\r\n\tExtracting property '{2}' ", attribute.Id, attributeValue, attr), exc, EventLogEntryType.Error);
                                            throw;
                                        }
                                    }
                                }
                                else if (Enum.IsDefined(typeof(EntityFieldProperties), fieldProperties[fieldProperty].Trim()))
                                {
                                    EntityFieldProperties fieldProp = (EntityFieldProperties)Enum.Parse(typeof(EntityFieldProperties), fieldProperties[fieldProperty].Trim());
                                    if (fieldProp == EntityFieldProperties.ExtendedDataType)
                                    {
                                        // The value is taken from the line two below, with every
                                        // '#' removed and trimmed. If fewer than two lines follow,
                                        // the index throws and the outer catch skips the field.
                                        attribute.Attributes.Add("ExtendedDataType", fieldProperties[fieldProperty + 2].Replace("#", "").Trim());
                                    }
                                }
                            }
                            // Each field parsed from the AOT goes to the three-argument
                            // ExtractFields with true.
                            ExtractFields(axapta, attribute, true);
                        }
                        catch (Exception ex)
                        {
                            string tableName;
                            EntityObj.Attributes.TryGetValue("Name", out tableName);
                            AtlasEventLog.Write(string.Format("Skipping field '{0}' in table '{1}'", aotName ?? "[Unset]", tableName ?? "[Unset]"), ex, EventLogEntryType.Error);
                            continue;
                        }
                        finally
                        {
                            // Runs even for a skipped field, so the cursor still moves to the next
                            // sibling and the node just read is disposed.
                            var last = fieldsChildNodeAotObject;
                            fieldsChildNodeAotObject = (AxaptaObject)last.Call("AOTnextSibling");
                            if (last != null)
                            {
                                last.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    // Releases the object from the final sibling call.
                    if (fieldsChildNodeAotObject != null)
                    {
                        fieldsChildNodeAotObject.Dispose();
                    }
                }
            }
            finally
            {
                // Disposes only a Fields node found by this method.
                if (releaseFieldsAotObject
                    && fieldsAotObject != null)
                {
                    fieldsAotObject.Dispose();
                }
            }
        }

        /// <summary>
        /// Add default/hardcoded fields to the structure only when the table actually has these fields, in AX2012, they are overwritten or new ones are created where some are MANDATORY and should always be included.
        /// </summary>
        private void AddDefaultFields()
        {
            // DataAreaId is added with Id 0 whenever this method runs; IsRemoveDataAreaId may take
            // it out again at the end of GenerateAot.
            EntityField field = new EntityField { Id = 0 };
            // Resolved once; the same text is used for both Label and HelpText.
            string label = ServerUtility.GetLabel(COMPANY_CODE_LABEL, Ax);
            field.Attributes.Add("Name", "DataAreaId");
            field.Attributes.Add("Label", label);
            field.Attributes.Add("RawLabel", COMPANY_CODE_LABEL);
            field.Attributes.Add("HelpText", label);
            field.Attributes.Add("RawHelpText", COMPANY_CODE_LABEL);
            field.Attributes.Add("Type", "String");
            field.Attributes.Add("DataSourceId", EntityObj.Id.ToString());
            field.Attributes.Add("DataSourceKey", EntityObj.Key);
            EntityObj.Fields.Add(field.Attributes["Name"], field);

            // On AX2012 only DataAreaId is added here; on other platforms each system field below
            // is added when its table property stored by ExtractTableProperties is exactly "Yes".
            if (!(CyriRen.Atlas6.Common.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version())))
            {
                string propertyValue;
                // Example: a ModifiedDateTime property of "Yes" adds a DateTime field named
                // ModifiedDateTime; "No", "yes" or a missing property adds nothing.
                if (EntityObj.Attributes.TryGetValue("ModifiedDateTime", out propertyValue) && propertyValue == ("Yes"))
                {
                    field = OptionalField("ModifiedDateTime", MODIFIED_DATETIME_LABEL);
                    EntityObj.Fields.Add(field.Attributes["Name"], field);
                }

                if (EntityObj.Attributes.TryGetValue("ModifiedDate", out propertyValue) && propertyValue == ("Yes"))
                {
                    field = OptionalField("ModifiedDate", MODIFIED_DATE_LABEL);
                    EntityObj.Fields.Add(field.Attributes["Name"], field);
                }

                if (EntityObj.Attributes.TryGetValue("ModifiedTime", out propertyValue) && propertyValue == ("Yes"))
                {
                    field = OptionalField("ModifiedTime", MODIFIED_TIME_LABEL);
                    EntityObj.Fields.Add(field.Attributes["Name"], field);
                }

                // ModifiedBy, ModifiedTransactionId and CreatedBy get the String type from
                // OptionalField.
                if (EntityObj.Attributes.TryGetValue("ModifiedBy", out propertyValue) && propertyValue == ("Yes"))
                {
                    field = OptionalField("ModifiedBy", MODIFIED_BY_LABEL);
                    EntityObj.Fields.Add(field.Attributes["Name"], field);
                }


                if (EntityObj.Attributes.TryGetValue("ModifiedTransactionId", out propertyValue) && propertyValue == ("Yes"))
                {
                    field = OptionalField("ModifiedTransactionId", MODIFIED_TRANSACTION_ID_LABEL);
                    EntityObj.Fields.Add(field.Attributes["Name"], field);
                }

                if (EntityObj.Attributes.TryGetValue("CreatedBy", out propertyValue) && propertyValue == ("Yes"))
                {
                    field = OptionalField("CreatedBy", CREATED_BY_LABEL);
                    EntityObj.Fields.Add(field.Attributes["Name"], field);
                }

                if (EntityObj.Attributes.TryGetValue("CreatedDateTime", out propertyValue) && propertyValue == ("Yes"))
                {
                    field = OptionalField("CreatedDateTime", CREATED_DATETIME_LABEL);
                    EntityObj.Fields.Add(field.Attributes["Name"], field);
                }

                if (EntityObj.Attributes.TryGetValue("CreatedDate", out propertyValue) && propertyValue == ("Yes"))
                {
                    field = OptionalField("CreatedDate", CREATED_DATE_LABEL);
                    EntityObj.Fields.Add(field.Attributes["Name"], field);
                }

                if (EntityObj.Attributes.TryGetValue("CreatedTime", out propertyValue) && propertyValue == ("Yes"))
                {
                    field = OptionalField("CreatedTime", CREATED_TIME_LABEL);
                    EntityObj.Fields.Add(field.Attributes["Name"], field);
                }
            }
        }

        /// <summary>
        /// For each relation node, reads Name and Table and then its field pairs. The relation is
        /// added to Relations only when the related table differs from this table and is found as a
        /// table node or, failing that, a view node.
        /// </summary>
        private void ExtractRelations(Axapta axapta, AxaptaObject aotTable)
        {
            // True only when the Relations node was found here; with the fallback, aotTable is the
            // caller's and stays undisposed.
            bool doneWithRelationsAotObject = true;
            AxaptaObject relationsAotObject = (AxaptaObject)aotTable.Call("AOTfindChild", "Relations");
            try
            {
                if (relationsAotObject == null)
                {
                    relationsAotObject = aotTable;
                    doneWithRelationsAotObject = false;
                }

                // Extract relations
                int relationsNodeChildCount = (int)relationsAotObject.Call("AOTChildNodeCount");
                EntityRelation attribute;
                AxaptaObject relationsChildNodeAotObject = null;
                string relationName = string.Empty;
                // Read once, before the loop, and used both for the self-reference test and for
                // the skip messages; the indexer needs a Name attribute to exist.
                string tableName = EntityObj.Attributes["Name"];
                try
                {
                    relationsChildNodeAotObject = (AxaptaObject)relationsAotObject.Call("AOTFirstChild");
                    for (int relationsChild = 0; relationsChild < relationsNodeChildCount; relationsChild++)
                    {
                        try
                        {
                            attribute = new EntityRelation();

                            try
                            {
                                // AOTgetProperty reads single named properties, not the whole
                                // property text parsed elsewhere.
                                relationName = (string)relationsChildNodeAotObject.Call("AOTgetProperty", "Name");
                                attribute.Attributes.Add("Name", relationName);

                                string relatedTableName = (string)relationsChildNodeAotObject.Call("AOTgetProperty", "Table");
                                attribute.Attributes.Add("Table", relatedTableName);

                                /*
                                 * Self-references (when the related table is the same as the source table) are allowed by AX database engine. 
                                 * As a problem, this is actually affecting Odata API support in Atlas.
                                 */
                                if (!relatedTableName.Equals(tableName))
                                {
                                    //Avoids duplicatedRelations, which breaks OData
                                    using (AxaptaObject relatedAotObj = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\Data Dictionary\Tables\{0}", relatedTableName)))
                                    {
                                        // Tables are checked first; the view lookup runs only when
                                        // no table node of that name exists, and the relation is
                                        // added at most once.
                                        if (relatedAotObj != null)
                                        {
                                            EntityObj.Relations.Add(attribute);
                                        }
                                        else
                                        {
                                            using (AxaptaObject relatedAotObj2 = (AxaptaObject)axapta.CallStaticClassMethod("TreeNode", "findNode", string.Format(@"\Data Dictionary\Views\{0}", relatedTableName)))
                                            {
                                                if (relatedAotObj2 != null)
                                                {
                                                    EntityObj.Relations.Add(attribute);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Runs whether or not the relation was added. The relation object
                                // is shared by reference, so pairs filled in after the Add still
                                // appear on the stored relation.
                                ExtractFieldRelationships(relationsChildNodeAotObject, attribute);

                            }
                            catch (Exception exc)
                            {
                                // Logs the relation name, then rethrows to the outer catch, which
                                // logs again and skips this relation.
                                AtlasEventLog.Write(string.Format("TableGenerator.ExtractRelations failed for {0}.", relationName), exc, EventLogEntryType.Error);

                                throw;
                            }
                        }
                        catch (Exception ex)
                        {
                            AtlasEventLog.Write(string.Format("Skipping field '{0}' in table '{1}'", relationName, tableName ?? "[Unset]"), ex, EventLogEntryType.Error);
                            continue;
                        }
                        finally
                        {
                            // Runs for skipped relations as well, so the walk always steps to the
                            // next sibling and disposes the node just read.
                            AxaptaObject last = relationsChildNodeAotObject;
                            relationsChildNodeAotObject = (AxaptaObject)last.Call("AOTnextSibling");
                            if (last != null)
                            {
                                last.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    // Releases the object from the final sibling call.
                    if (relationsChildNodeAotObject != null)
                    {
                        relationsChildNodeAotObject.Dispose();
                    }
                }
            }
            finally
            {
                // Disposes only a Relations node found by this method.
                if (doneWithRelationsAotObject
                    && relationsAotObject != null)
                {
                    relationsAotObject.Dispose();
                }
            }
        }

        /// <summary>
        /// Replaces the relation's FieldRelationships with a new list holding one entry per child
        /// node of the relation, in node order.
        /// </summary>
        private static void ExtractFieldRelationships(AxaptaObject relation, EntityRelation entityRelation)
        {
            int fieldRelationsCount = (int)relation.Call("AOTChildNodeCount");
            AxaptaObject fieldRelationsNode = null;
            try
            {
                // Unlike the other walks, this method has no catch, so an exception here goes on
                // to ExtractRelations' handlers.
                fieldRelationsNode = (AxaptaObject)relation.Call("AOTFirstChild");
                entityRelation.FieldRelationships = new List<FieldRelationship>();
                AxaptaObject last;
                for (int i = 0; i < fieldRelationsCount; i++)
                {
                    try
                    {
                        // Only lines containing '#' pass, so the Split('#')[1] used below always
                        // has a second part.
                        var fieldRelationshipProperties = from prop in ((string)fieldRelationsNode.Call("AOTgetProperties")).Split('\n')
                                                          where prop.Contains("#")
                                                          select prop;
                        // Keys ignore case, so "field" and "Field" fall into the same group; a
                        // repeated key keeps all its values, and FirstOrDefault below takes the
                        // first.
                        var nameValues = fieldRelationshipProperties.ToLookup(prop => prop.Split('#')[0].Trim(),
                            prop => prop.Split('#')[1].Trim(),
                            StringComparer.OrdinalIgnoreCase);
                        string fieldName = null;
                        string value = null;
                        string relatedFieldName = null;
                        if (nameValues.Contains("Field"))
                            fieldName = nameValues["Field"].FirstOrDefault();
                        if (nameValues.Contains("RelatedField"))
                            relatedFieldName = nameValues["RelatedField"].FirstOrDefault();
                        if (nameValues.Contains("Value"))
                        {
                            value = nameValues["Value"].FirstOrDefault();
                        }
                        // Example: a node with Field ItemId and RelatedField RefItemId and no
                        // Value line gives PkField ItemId, FkField RefItemId and Value null; any
                        // missing key leaves its member null.
                        entityRelation.FieldRelationships.Add(new FieldRelationship
                        {
                            PkField = fieldName,
                            FkField = relatedFieldName,
                            Value = value
                        });
                    }
                    finally
                    {
                        // The sibling is taken from the node just read before that node is
                        // disposed.
                        last = fieldRelationsNode;
                        fieldRelationsNode = (AxaptaObject)last.Call("AOTnextSibling");
                        if (last != null)
                        {
                            last.Dispose();
                        }
                    }
                }
            }
            finally
            {
                // Releases the object from the final sibling call.
                if (fieldRelationsNode != null)
                {
                    fieldRelationsNode.Dispose();
                }
            }
        }
    }
}
