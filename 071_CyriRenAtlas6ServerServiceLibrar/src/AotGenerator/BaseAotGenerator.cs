/*
 * Turns Dynamics AX metadata for one AOT object into an Entity with its fields and field groups.
 * GenerateAot must run first: it stores the connection and the target entity and sets the entity
 * Id, which later becomes each field's DataSourceId. ExtractFields is then called per field. It
 * expands array-typed fields into indexed element fields and, on AX 2012, records the names of
 * ledger and default dimension fields by EDT inheritance. The dimension methods turn those
 * recorded names into synthetic per-attribute fields, and ExtractFieldGroup maps group members
 * back to the extracted fields through the shared array-field list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    internal abstract class BaseAotGenerator : IAotGenerator
    {
        /// <summary>
        /// Connection stored by GenerateAot or the Ax setter. ExtractFieldGroup and
        /// PopulateArrayFields use it through Ax, while ExtractFields and the dimension methods use
        /// the connection passed to them.
        /// </summary>
        private Microsoft.Dynamics.BusinessConnectorNet.Axapta _axapta;
        private Entity _entity;
        /// <summary>
        /// Names of base fields whose EDT has an array length above one. Such a base field is kept
        /// here instead of in EntityObj.Fields, which holds only its "Name[i]" elements.
        /// ExtractFieldGroup reads this list to find element 1.
        /// </summary>
        private List<String> _arrayFields = new List<String>();

        /// <summary>
        /// This list and the next two are filled only by ExtractFields on AX 2012. Each name is
        /// stored once, and each stored name later yields one synthetic field per dimension
        /// attribute.
        /// </summary>
        private readonly IList<String> _ledgerDimensionFieldList = new List<String>();
        private readonly IList<String> _defaultDimensionFieldList = new List<String>();
        private readonly IList<String> _ledgerDimFieldWithAdditionalSegment = new List<String>();

        private const String LEDGER_DIMENSION_BASE_EDT = "LedgerDimensionBase";
        private const String DEFAULT_DIMENSION_BASE_EDT = "DimensionDefault";
        /// <summary>
        /// Public attribute keys; only the second is set in this class, to mark synthetic ledger
        /// fields whose source EDT is one of the two account EDTs below.
        /// </summary>
        public const String IS_LEDGER_ACT_TYPE_FIELD = "IsLedgerActTypeField";
        public const String IS_LEDGET_DIMENSION_WITH_SEGMENTS = "IsLedgerDimensionWithSegment";
        /// <summary>
        /// A field whose EDT is, or extends, either of these two EDTs is also recorded in
        /// _ledgerDimFieldWithAdditionalSegment.
        /// </summary>
        private const String DIMENSION_DYNAMIC_ACCOUNT = "DimensionDynamicAccount";
        private const String LEDGER_DIMENSION_ACCOUNT = "LedgerDimensionAccount";
        private const String DIMENSION_FINANCIAL_TAG = "DimensionFinancialTag";
        /// <summary>
        /// Instance method called on a DimensionAttribute record to read its financial tag
        /// category.
        /// </summary>
        private const String DIMENSION_FINANCIAL_TAG_CATEGORY_METHOD = "financialTagCategory";

        /// <summary>
        /// A null aotNode still completes setup but gives the entity Id -1, so fields extracted
        /// afterwards carry DataSourceId "-1".
        /// </summary>
        public virtual void GenerateAot(Axapta axapta, AxaptaObject aotNode, Entity entity)
        {
            _axapta = axapta;
            _entity = entity;
            if (aotNode != null)
            {
                EntityObj.Id = (Int32)aotNode.Call("applObjectId");
            }
            else
            {
                EntityObj.Id = -1;
            }
        }

        /// <summary>
        /// Unlike the other overload, this one requires aotNode to be non-null, because
        /// applObjectId is called on it directly. It also records whether only properties are
        /// wanted.
        /// </summary>
        public virtual void GenerateAot(Axapta axapta, AxaptaObject aotNode, Boolean propertiesOnly, Entity entity)
        {
            _axapta = axapta;
            _entity = entity;
            EntityObj.PropertiesOnly = propertiesOnly;
            EntityObj.Id = (Int32)aotNode.Call("applObjectId");
        }

        /// <summary>
        /// Classifies one field and adds it to the entity. Array expansion and dimension tracking
        /// run only when the field has an ExtendedDataType attribute. The validity check then
        /// decides whether the field is stored at all, and if so, whether it goes into Fields or
        /// into ArrayFields. Callers pass populateArrayFields false to skip array expansion.
        /// </summary>
        protected void ExtractFields(Axapta axapta, EntityField entityField, Boolean populateArrayFields)
        {
            string edtName;
            Boolean isArrayField = false;

            if (entityField.Attributes.ContainsKey("ExtendedDataType"))
            {
                edtName = entityField.Attributes["ExtendedDataType"];

                if (populateArrayFields)
                {
                    // When this returns true, the element fields "Name[1]".."Name[n]" have already
                    // been added to EntityObj.Fields, and the base field is treated as an array
                    // below.
                    isArrayField = PopulateArrayFields(edtName, entityField);
                }

                // Dimension classification depends on the AX 2012 data platform reported by the
                // server version. On other versions the three dimension lists stay empty, and the
                // dimension methods add nothing.
                if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                {
                    if (!String.IsNullOrEmpty(edtName))
                    {
                        Boolean isLedgerDimensionEdt;
                        Boolean isLedgerDimensionFromLedgerDimensionAccountEdt;
                        Boolean isDefaultDimensionEdt;

                        // The EDT is opened by its type id so that its inheritance can be tested.
                        // Each isExtendedFrom result comes back as an object and is read through
                        // its string form.
                        using (AxaptaObject dictType = axapta.CreateAxaptaObject("SysDictType", ServerUtility.TypeNameToId(edtName, axapta)))
                        {
                            // The three tests are independent, so a single field can land in more
                            // than one list. An exact name match also counts, because an EDT is
                            // not reported as extended from itself.
                            isLedgerDimensionEdt = edtName.Equals(LEDGER_DIMENSION_BASE_EDT) || bool.Parse(dictType.Call("isExtendedFrom", LEDGER_DIMENSION_BASE_EDT).ToString());
                            
                            isLedgerDimensionFromLedgerDimensionAccountEdt = edtName.Equals(DIMENSION_DYNAMIC_ACCOUNT) || bool.Parse(dictType.Call("isExtendedFrom", DIMENSION_DYNAMIC_ACCOUNT).ToString())

                            || edtName.Equals(LEDGER_DIMENSION_ACCOUNT) || bool.Parse(dictType.Call("isExtendedFrom", LEDGER_DIMENSION_ACCOUNT).ToString());

                            isDefaultDimensionEdt = edtName.Equals(DEFAULT_DIMENSION_BASE_EDT) || bool.Parse(dictType.Call("isExtendedFrom", DEFAULT_DIMENSION_BASE_EDT).ToString());
                        }
                        
                        // The Contains checks keep the lists free of duplicates if the same field
                        // name is extracted twice.
                        if (isLedgerDimensionEdt && !LedgerDimensionFieldList.Contains(entityField.Attributes["Name"]))
                        {
                            LedgerDimensionFieldList.Add(entityField.Attributes["Name"]);
                        }

                        if (isLedgerDimensionFromLedgerDimensionAccountEdt && !LedgerDimFieldWithAdditionalSegment.Contains(entityField.Attributes["Name"]))
                        {
                            LedgerDimFieldWithAdditionalSegment.Add(entityField.Attributes["Name"]);
                        }

                        if (isDefaultDimensionEdt && !DefaultDimensionFieldList.Contains(entityField.Attributes["Name"]))
                        {
                            DefaultDimensionFieldList.Add(entityField.Attributes["Name"]);
                        }
                    }
                }
            }

            // Only fields that pass IsValidField get the data-source attributes that tie them to
            // this entity's Id and Key.
            if (IsValidField(entityField))
            {
                entityField.Attributes.Add("DataSourceId", EntityObj.Id.ToString());
                entityField.Attributes.Add("DataSourceKey", EntityObj.Key);
                // An array base field is only remembered by name, because its indexed elements
                // already represent it in Fields and FieldsNameToId.
                if (!isArrayField)
                {
                    EntityObj.Fields.Add(entityField.Attributes["Name"], entityField);
                    EntityObj.FieldsNameToId.Add(entityField.Attributes["Name"], entityField.Id);
                }
                else
                {
                    ArrayFields.Add(entityField.Attributes["Name"]);
                }
            }
        }

        protected IList<string> DefaultDimensionFieldList
        {
            get
            {
                return _defaultDimensionFieldList;
            }
        }

        protected IList<string> LedgerDimensionFieldList
        {
            get
            {
                return _ledgerDimensionFieldList;
            }
        }

        protected IList<string> LedgerDimFieldWithAdditionalSegment
        {
            get
            {
                return _ledgerDimFieldWithAdditionalSegment;
            }
        }

        /// <summary>
        /// Must run after ExtractFields has filled LedgerDimensionFieldList. The result is the
        /// cross product of recorded names and dimension attributes. For example, with fields
        /// "LedgerDimension" and "OffsetDimension" and attributes "Department" and "CostCenter",
        /// four String fields are added, such as "LedgerDimension_Department". The attribute list
        /// is fetched outside the try, so an exception from that lookup reaches the caller rather
        /// than the event log.
        /// </summary>
        protected void AddLedgerDimensionFields(Axapta axapta)
        {
            var dimes = Dimension.GetDimensionAttributes(axapta);
            EntityField entityField;
            String entityName = EntityObj.Attributes["Name"];

            try
            {
                foreach (var s in LedgerDimensionFieldList)
                {
                    foreach (var dim in dimes)
                    {
                        entityField = new EntityField();
                        entityField.Attributes.Add("Name", s + "_" + dim.Name);
                        entityField.Attributes.Add("Label", dim.Name);
                        entityField.Attributes.Add("HelpText", dim.Name);
                        entityField.Attributes.Add("Type", "String");
                        entityField.Attributes.Add("DataSourceId", EntityObj.Id.ToString());
                        entityField.Attributes.Add("DataSourceKey", EntityObj.Key);
                        entityField.Attributes.Add("IsLedgerDimensionField", Boolean.TrueString);
                        // Only names whose EDT matched DimensionDynamicAccount or
                        // LedgerDimensionAccount get the segment marker.
                        if (LedgerDimFieldWithAdditionalSegment.Contains(s))
                        {
                            entityField.Attributes.Add(IS_LEDGET_DIMENSION_WITH_SEGMENTS, Boolean.TrueString);
                        }
                        // DimensionFieldName and DimensionAttributeRecId let the synthetic field
                        // be traced back to its real dimension field and attribute.
                        entityField.Attributes.Add("DimensionFieldName", s);
                        entityField.Attributes.Add("DimensionAttributeRecId", dim.RecId);
                        entityField.Attributes.Add("LookupSource", dim.ViewName);
                        // The view-name comparison ignores case. The category is attached only
                        // when it is non-zero, because GetFinancialTagCategory returns 0 when no
                        // DimensionAttribute record is found.
                        if (String.Compare(dim.ViewName, DIMENSION_FINANCIAL_TAG, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            Int64 financialTagCategory = GetFinancialTagCategory(axapta, dim.RecId);
                            if (financialTagCategory != 0)
                            {
                                entityField.Attributes.Add("DimensionFinancialTagCategory", financialTagCategory.ToString());
                            }
                        }
                        entityField.Attributes.Add("AllowEdit", Boolean.TrueString);
                        EntityObj.Fields.Add(entityField.Attributes["Name"], entityField);
                    }    
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the loops and is only logged. Fields added before the failure
                // stay in EntityObj.Fields, so the entity can end up with a partial set.
                AtlasEventLog.Write(String.Format("BaseAotGenerator.AddLedgerDimensionFields failed for {0}.", entityName), ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Same cross product as AddLedgerDimensionFields, but built from DefaultDimensionFieldList
        /// and flagged IsDefaultDimensionField. It never sets the segment marker.
        /// </summary>
        protected void AddDefaultDimensionFields(Axapta axapta)
        {
            var dimes = Dimension.GetDimensionAttributes(axapta);
            EntityField entityField;
            String entityName = EntityObj.Attributes["Name"];

            try
            {
                foreach (var s in DefaultDimensionFieldList)
                {
                    foreach (var dim in dimes)
                    {
                        entityField = new EntityField();
                        entityField.Attributes.Add("Name", s + "_" + dim.Name);
                        entityField.Attributes.Add("Label", dim.Name);
                        entityField.Attributes.Add("HelpText", dim.Name);
                        entityField.Attributes.Add("Type", "String");
                        entityField.Attributes.Add("DataSourceId", EntityObj.Id.ToString());
                        entityField.Attributes.Add("DataSourceKey", EntityObj.Key);
                        entityField.Attributes.Add("IsDefaultDimensionField", Boolean.TrueString);
                        entityField.Attributes.Add("DimensionFieldName", s);
                        entityField.Attributes.Add("DimensionAttributeRecId", dim.RecId);
                        entityField.Attributes.Add("LookupSource", dim.ViewName);
                        if (String.Compare(dim.ViewName, DIMENSION_FINANCIAL_TAG, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            Int64 financialTagCategory = GetFinancialTagCategory(axapta, dim.RecId);
                            if (financialTagCategory != 0)
                            {
                                entityField.Attributes.Add("DimensionFinancialTagCategory", financialTagCategory.ToString());
                            }
                        }
                        entityField.Attributes.Add("AllowEdit", Boolean.TrueString);
                        EntityObj.Fields.Add(entityField.Attributes["Name"], entityField);
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(String.Format("BaseAotGenerator.AddDefaultDimensionFields failed for {0}.", entityName), ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Walks the object's "Field Groups" node. It visits each group through AOTFirstChild and
        /// AOTnextSibling and builds an EntityFieldGroup from the group's Name and Label plus its
        /// member fields. It must run after the fields have been extracted, since members are
        /// looked up in EntityObj.Fields and the array-field list. Each AX node is disposed once
        /// the next sibling has been obtained from it.
        /// </summary>
        protected void ExtractFieldGroup(AxaptaObject aotNode)
        {
            using (AxaptaObject fieldGroups = (AxaptaObject)aotNode.Call("AOTfindChild", "Field Groups"))
            {
                if (fieldGroups != null)
                {
                    // The child count is read up front and bounds the loop, so the walk does not
                    // depend on the sibling call returning null at the end.
                    Int32 count = (Int32)fieldGroups.Call("AOTChildNodeCount");
                    AxaptaObject fieldGroup = null;

                    try
                    {
                        fieldGroup = (AxaptaObject)fieldGroups.Call("AOTFirstChild");
                        // The node being left is held here so the inner finally can dispose it
                        // after the cursor has advanced. The outer finally disposes whatever the
                        // cursor holds last.
                        AxaptaObject fieldGroupOld = null;

                        for (Int32 j = 0; j < count; j++)
                        {
                            try
                            {
                                EntityFieldGroup groupItem = new EntityFieldGroup();
                                // AOTgetProperties returns one "Property # Value" line per
                                // property. Only lines with '#' are parsed, and only Name and
                                // Label are kept, because Enum.IsDefined matches exact member
                                // names. For example, " Label #@ABC1 " yields name "Label" and
                                // value "@ABC1", which GetLabel then resolves to text.
                                foreach (String value in ((String)fieldGroup.Call("AOTgetProperties")).Split('\n'))
                                {
                                    if (value.Contains("#"))
                                    {
                                        String[] split = value.Split('#');
                                        String name = split[0].Trim();
                                        String nativeValue = split[1].Trim();

                                        if (Enum.IsDefined(typeof(EntityFieldProperties), name))
                                        {
                                            switch ((EntityFieldProperties)Enum.Parse(typeof(EntityFieldProperties), name))
                                            {
                                                case EntityFieldProperties.Name:
                                                    groupItem.Attributes.Add("Name", nativeValue);
                                                    break;
                                                case EntityFieldProperties.Label:
                                                    if (nativeValue.StartsWith("@"))
                                                    {
                                                        nativeValue = ServerUtility.GetLabel(nativeValue, Ax);
                                                    }
                                                    groupItem.Attributes.Add("Label", nativeValue);
                                                    break;
                                            }
                                        }
                                    }
                                }

                                // The group's child nodes are its member field references.
                                Int32 sum = (Int32)fieldGroup.Call("AOTChildNodeCount");
                                AxaptaObject fieldItem = null;

                                try
                                {
                                    fieldItem = (AxaptaObject)fieldGroup.Call("AOTFirstChild");
                                    AxaptaObject fieldItemOld = null;
                                    for (Int32 i = 0; i < sum; i++)
                                    {
                                        try
                                        {
                                            String dataField = (String)fieldItem.Call("AOTgetProperty", "DataField");
                                            String key = dataField;

                                            // An array base name is not a key in Fields, so
                                            // presence is tested through its first element. For
                                            // example, "Dimension" becomes "Dimension[1]".
                                            if (_arrayFields.Contains(dataField))
                                            {
                                                key = String.Format("{0}[{1}]", dataField, 1);
                                            }

                                            if (EntityObj.FieldsNameToId.ContainsKey(key))
                                            {
                                                // The group stores the member under its plain
                                                // DataField name, even when the field object is
                                                // element 1 of an array.
                                                EntityField entityField = EntityObj.Fields[key];
                                                if (!groupItem.Fields.ContainsKey(dataField))
                                                {
                                                    groupItem.Fields.Add(dataField, entityField);

                                                    String edt = entityField.Attributes["ExtendedDataType"];
                                                    if (edt.Length > 0)
                                                    {
                                                        Entity edtEntity = AotFactory.AotExtendedDataType(Ax, edt, AtlasServerService.Version());
                                                        if (edtEntity != null)
                                                        {
                                                            Int32 arrayLength = Int32.Parse(edtEntity.Attributes["ArrayLength"]);
                                                            // The remaining elements are added only when the
                                                            // group refers to the whole array rather than one
                                                            // bracketed element. For an EDT with ArrayLength 3
                                                            // and DataField "Dimension", the group gains
                                                            // "Dimension" (element 1), "Dimension[2]" and
                                                            // "Dimension[3]".
                                                            if (arrayLength > 1 && !dataField.Contains("["))
                                                            {
                                                                using (AxaptaObject arrayEnum = Ax.CreateAxaptaObject("DictType", edtEntity.Id))
                                                                {
                                                                    if (arrayEnum != null)
                                                                    {
                                                                        for (int arrayIndex = 2; arrayIndex <= arrayLength; arrayIndex++)
                                                                        {
                                                                            String arrayKey = String.Format("{0}[{1}]", dataField, arrayIndex);
                                                                            groupItem.Fields.Add(arrayKey, EntityObj.Fields[arrayKey]);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // The cursor advances before the finally block
                                            // disposes the node it came from.
                                            fieldItemOld = fieldItem;
                                            fieldItem = (AxaptaObject)fieldItemOld.Call("AOTnextSibling");
                                        }
                                        finally
                                        {
                                            if (fieldItemOld != null)
                                            {
                                                fieldItemOld.Dispose();
                                            }
                                        }
                                    }

                                    // Groups are keyed by their parsed Name property, so a group
                                    // line without Name cannot be stored here.
                                    EntityObj.Groups.Add(groupItem.Attributes["Name"], groupItem);
                                    fieldGroupOld = fieldGroup;
                                    fieldGroup = (AxaptaObject)fieldGroupOld.Call("AOTnextSibling");
                                }
                                finally
                                {
                                    // Disposes the node reached after the last member, which the
                                    // per-item finally never sees.
                                    if (fieldItem != null)
                                    {
                                        fieldItem.Dispose();
                                    }
                                }
                            }
                            finally
                            {
                                if (fieldGroupOld != null)
                                {
                                    fieldGroupOld.Dispose();
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (fieldGroup != null)
                        {
                            fieldGroup.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands a field whose EDT has an ArrayLength above one into element fields named
        /// "Name[1]".."Name[n]". It returns true whenever that expansion applies, even if every
        /// element already existed. Element labels and help texts come from the EDT's per-index
        /// entries, and all other attributes are copied from the base field. An empty edtName, an
        /// unknown EDT or an ArrayLength of 1 returns false and adds nothing.
        /// </summary>
        protected Boolean PopulateArrayFields(String edtName, EntityField entityField)
        {
            Boolean isArrayField = false;

            if (edtName.Length > 0)
            {
                Entity edtEntity = AotFactory.AotExtendedDataType(Ax, edtName, AtlasServerService.Version());
                if (edtEntity != null)
                {
                    Int32 arrayLength = Int32.Parse(edtEntity.Attributes["ArrayLength"]);
                    if (arrayLength > 1)
                    {
                        using (AxaptaObject arrayEnum = Ax.CreateAxaptaObject("SysDictType", edtEntity.Id))
                        {
                            if (arrayEnum != null)
                            {
                                for (int arrayIndex = 1; arrayIndex <= arrayLength; arrayIndex++)
                                {
                                    String value;
                                    // The EDT entity's Fields are keyed by the 1-based index as a
                                    // string, for example "2" for the second element.
                                    EntityField arrayEntityFiled = edtEntity.Fields[String.Format("{0}", arrayIndex)];

                                    EntityField newEntityField = new EntityField();
                                    newEntityField.Attributes.Add("Name", String.Format("{0}[{1}]", entityField.Attributes["Name"], arrayIndex));
                                    // Existing elements are left untouched, so repeated calls for
                                    // the same field add nothing twice.
                                    if (!EntityObj.Fields.ContainsKey(newEntityField.Attributes["Name"]))
                                    {
                                        if (arrayEntityFiled.Attributes.TryGetValue("Label", out value) && value != null)
                                        {
                                            newEntityField.Attributes.Add("Label", value);
                                        }

                                        // Raw label and help text are kept only when they are
                                        // label ids starting with "@".
                                        if (arrayEntityFiled.Attributes.TryGetValue("RawLabel", out value) && value != null && value.StartsWith("@"))
                                        {
                                            newEntityField.Attributes.Add("RawLabel", value);
                                        }

                                        if (arrayEntityFiled.Attributes.TryGetValue("HelpText", out value) && value != null)
                                        {
                                            newEntityField.Attributes.Add("HelpText", value);
                                        }

                                        if (arrayEntityFiled.Attributes.TryGetValue("RawHelpText", out value) && value != null && value.StartsWith("@"))
                                        {
                                            newEntityField.Attributes.Add("RawHelpText", value);
                                        }

                                        // Base attributes fill only the keys still missing, so
                                        // Name and any element-specific label or help text take
                                        // precedence.
                                        foreach (var attr in entityField.Attributes)
                                        {
                                            bool fillAttribute = true;
                                            switch (attr.Key)
                                            {
                                                // A base raw label or raw help text is skipped when
                                                // the element already has its resolved text, or when
                                                // the raw value is not a label id.
                                                case "RawLabel":
                                                    if (newEntityField.Attributes.ContainsKey("Label") || !attr.Value.StartsWith("@"))
                                                    {
                                                        fillAttribute = false;
                                                    }
                                                    break;

                                                case "RawHelpText":
                                                    if (newEntityField.Attributes.ContainsKey("HelpText") || !attr.Value.StartsWith("@"))
                                                    {
                                                        fillAttribute = false;
                                                    }
                                                    break;
                                            }

                                            if (!newEntityField.Attributes.ContainsKey(attr.Key) && fillAttribute)
                                            {
                                                newEntityField.Attributes.Add(attr.Key, attr.Value);
                                            }
                                        }

                                        // These four are overwritten unconditionally. Every
                                        // element therefore shares the base field's Type, this
                                        // entity's Id and Key, and the EDT passed in.
                                        newEntityField.Attributes["Type"] = entityField.Attributes["Type"];
                                        newEntityField.Attributes["DataSourceId"] = EntityObj.Id.ToString();
                                        newEntityField.Attributes["DataSourceKey"] = EntityObj.Key;
                                        newEntityField.Attributes["ExtendedDataType"] = edtName;
                                        EntityObj.Fields.Add(newEntityField.Attributes["Name"], newEntityField);
                                        EntityObj.FieldsNameToId.Add(newEntityField.Attributes["Name"], newEntityField.Id);
                                    }

                                    // This flag is set for each element inside the loop, so once
                                    // any element is processed the base field counts as an array.
                                    isArrayField = true;
                                }
                            }
                        }
                    }
                }
            }

            return isArrayField;
        }

        /// <summary>
        /// A field starts valid and fails if any check fails. A ConfigurationKey beginning with
        /// "SysDeletedObjects" fails it, and so does a Type outside the listed names. A field with
        /// no Type attribute passes the type checks. Unknown types, including Guid, are logged at
        /// Information level. Subclasses can override this to add their own rules.
        /// </summary>
        protected virtual Boolean IsValidField(EntityField entityField)
        {
            Boolean isValid = true;

            if (entityField.Attributes.ContainsKey("ConfigurationKey"))
            {
                isValid &= !entityField.Attributes["ConfigurationKey"].StartsWith("SysDeletedObjects");
            }

            if (entityField.Attributes.ContainsKey("Type"))
            {
                // "Guid" also falls to the default branch below, so it is both rejected here and
                // logged.
                isValid &= !entityField.Attributes["Type"].Equals(typeof(System.Guid).Name);
                switch (entityField.Attributes["Type"])
                {
                    case "Date":
                    case "DateTime":
                    case "Enum":
                    case "Int64":
                    case "Integer":
                    case "Real":
                    case "String":
                    case "Time":
                    case "VarString":
                        break;

                    default:
                        isValid = false;
                        String fieldName;
                        entityField.Attributes.TryGetValue("Name", out fieldName);
                        AtlasEventLog.Write(String.Format("IsValidField: Unknown field type: {0} - {1}", fieldName, entityField.Attributes["Type"]), EventLogEntryType.Information);
                        break;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Settable so that the connection used by ExtractFieldGroup and PopulateArrayFields can be
        /// replaced after GenerateAot has stored it.
        /// </summary>
        internal Microsoft.Dynamics.BusinessConnectorNet.Axapta Ax
        {
            get { return _axapta; }
            set { _axapta = value; }
        }

        /// <summary>
        /// Set only by GenerateAot. Until then it is null, and every member that writes to the
        /// entity depends on it.
        /// </summary>
        internal Entity EntityObj
        {
            get { return _entity; }
        }

        /// <summary>
        /// The setter replaces the list that ExtractFields fills and that ExtractFieldGroup reads
        /// directly through _arrayFields.
        /// </summary>
        protected internal List<String> ArrayFields
        {
            get { return _arrayFields; }
            set { _arrayFields = value; }
        }

        /// <summary>
        /// Finds the DimensionAttribute record by its RecId, passed as a string. It returns the
        /// record's financial tag category, or 0 when find returns no record. Callers treat 0 as
        /// "no category".
        /// </summary>
        internal static Int64 GetFinancialTagCategory(Axapta axapta, String filterRecId)
        {
            Int64 result = 0;
            using (var dimAttr = (AxaptaRecord)axapta.CallStaticRecordMethod("DimensionAttribute", "find", filterRecId))
            {
                if (dimAttr != null)
                {
                    result = (Int64)dimAttr.Call(DIMENSION_FINANCIAL_TAG_CATEGORY_METHOD);
                }
            }
            return result;
        }
    }
}
