/*
 * Builds an in-memory description of an AX AOT object (its fields, synthetic dimension fields and
 * field groups) by querying a live Business Connector session. GenerateAot must run first, because
 * it stores the session and the target Aot object that every other member reads through Ax and
 * AotObj. ExtractFields is then called per field: it fills AotObj.Fields, expands AX2009 array
 * fields into numbered elements, and collects ledger and default dimension field names into the
 * three lists. Add*DimensionFields turn those lists into synthetic per-attribute fields, and
 * ExtractFieldGroup relies on the fields and ArrayFields already gathered to resolve each group's
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Shared base for AOT generators; it holds no generation loop of its own, only the session,
    /// the target object and helpers that fill that object.
    /// </summary>
    abstract class BaseAotGenerator : IAotGenerator
    {
        #region Private Members
        /// <summary>
        /// Business Connector session set by GenerateAot or the Ax setter; the helpers that use Ax
        /// instead of a passed-in session depend on it being set.
        /// </summary>
        private Axapta _axapta;
        /// <summary>
        /// Target object that all extracted fields and groups are written into; it has no setter,
        /// so only GenerateAot can assign it.
        /// </summary>
        private CyriRen.Atlas40.AtlasCommon.AxType.Aot _aot;

        /// <summary>
        /// Base names of fields that were expanded into "Name[1]".."Name[n]" elements;
        /// ExtractFieldGroup uses it to map a group's plain data field name onto its first element.
        /// </summary>
        private List<String> _arrayFields = new List<string>();
        protected internal List<String> ArrayFields
        {
            get { return _arrayFields; }
            set { _arrayFields = value; }
        }

        /// <summary>
        /// Names of fields whose EDT is or extends LedgerDimensionBase; these fields get one
        /// synthetic field per dimension attribute in AddLedgerDimensionFields.
        /// </summary>
        private readonly IList<string> _ledgerDimensionFieldList = new List<string>();
        /// <summary>
        /// Subset of ledger dimension names whose EDT is or extends DimensionDynamicAccount or
        /// LedgerDimensionAccount; these generated fields are flagged IsLedgerDimensionWithSegment.
        /// </summary>
        private readonly IList<string> _ledgerDimFieldWithAdditionalSegment = new List<string>();
        /// <summary>
        /// Names of fields whose EDT is or extends DimensionDefault; they are expanded by
        /// AddDefaultDimensionFields.
        /// </summary>
        private readonly IList<string> _defaultDimensionFieldList = new List<string>();
        #endregion

        #region Constants
        /// <summary>
        /// Ledger dimension extended data type (EDT) name
        /// </summary>
        private const string LEDGER_DIMENSION_BASE_EDT = "LedgerDimensionBase";
        /// <summary>
        /// DimensionDynamicAccount extended data type (EDT) name
        /// </summary>
        private const string DIMENSION_DYNAMIC_ACCOUNT = "DimensionDynamicAccount";
        /// <summary>
        /// LedgerDimensionAccount extended data type (EDT) name
        /// </summary>
        private const string LEDGER_DIMENSION_ACCOUNT = "LedgerDimensionAccount";
        /// <summary>
        /// Default dimension extended data type (EDT) name
        /// </summary>
        private const string DEFAULT_DIMENSION_BASE_EDT = "DimensionDefault";
        #endregion

        
        #region Public Methods

        /// <summary>
        /// Main method to generate Aot object on server.
        /// </summary>
        /// <param name="aotNode">A reference of AOT node.</param>
        public virtual void GenerateAot(Axapta axapta, AxaptaObject aotNode, CyriRen.Atlas40.AtlasCommon.AxType.Aot aot)
        {
            // Both values must be stored before AotObj is used below, because AotObj only reads
            // _aot.
            this._axapta = axapta;
            this._aot = aot;

            // A null node is allowed here and yields Id -1, so the object can still be described
            // without an AOT counterpart.
            if (aotNode != null)
            {
                // The node's application object id becomes the object's Id, which is later stamped
                // on every field as DataSourceId.
                AotObj.Id = (int)aotNode.Call("applObjectId");
            }
            else
            {
                AotObj.Id = -1;
            }
            
        }

        /// <summary>
        /// Generate aot info for Aot objects, only properties are populated.
        /// </summary>
        /// <param name="aotNode">A reference of AOT node.</param>
        /// <param name="propertiesOnly">A flag indicating whether to include aot children nodes such as index, relations, fields, etc.</param>
        public virtual void GenerateAot(Axapta axapta, AxaptaObject aotNode, bool propertiesOnly, CyriRen.Atlas40.AtlasCommon.AxType.Aot aot)
        {
            this._axapta = axapta;
            this._aot = aot;
            // PropertiesOnly is recorded on the target object so that later steps can tell whether
            // child nodes such as fields and indexes are wanted.
            AotObj.PropertiesOnly = propertiesOnly;
            // Unlike the other overload, this one calls into aotNode without a null branch, so it
            // expects a real node.
            AotObj.Id = (int)aotNode.Call("applObjectId");
        }
        #endregion

        

        #region Protected Methods

        /// <summary>
        /// Classifies one field, registers it by dimension type on AX2012 or expands it as an array
        /// on AX2009, and adds it to AotObj when IsValidField accepts it. Array fields are added
        /// only as their numbered elements, never under the bare name.
        /// </summary>
        protected void ExtractFields(Axapta axapta, AxField axField)
        {
            // Stays false on AX2012 and for non-array EDTs, so the field is then added under its
            // own name.
            bool hasArrayFields = false;
            if (axField.Attributes.ContainsKey("ExtendedDataType"))
            {
                string edtName = axField.Attributes["ExtendedDataType"];

                // Only AX2009 supports Array fields
                if (!AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                {
                    // Returns true only when the EDT has ArrayLength above 1 and its elements have
                    // been created in AotObj.Fields.
                    hasArrayFields = PopulateArrayFields(edtName, axField);
                }

                // Checks if field is a ledger dimension field or a default dimension field
                if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) && !string.IsNullOrEmpty(edtName))
                {
                    // Each flag combines an exact EDT name match, which covers the base type
                    // itself, with an isExtendedFrom check, which covers types derived from it.
                    bool isLedgerDim, isLedgerDimWithSegment, isDefaultDim;
                    // SysDictType is built from the numeric type id of the EDT and disposed right
                    // after the three checks.
                    using (AxaptaObject sysDictType = axapta.CreateAxaptaObject("SysDictType", ServerUtility.TypeNameToId(edtName, axapta)))
                    {
                        // The Business Connector returns an object, so the result goes through
                        // ToString and bool.Parse; because of the short-circuit ||, isExtendedFrom
                        // is not called when the name already matches.
                        isLedgerDim = edtName.Equals(LEDGER_DIMENSION_BASE_EDT) || bool.Parse(sysDictType.Call("isExtendedFrom", LEDGER_DIMENSION_BASE_EDT).ToString());
                        // Either of two EDT hierarchies marks a ledger dimension whose generated
                        // fields carry an additional segment flag.
                        isLedgerDimWithSegment = edtName.Equals(DIMENSION_DYNAMIC_ACCOUNT) || bool.Parse(sysDictType.Call("isExtendedFrom", DIMENSION_DYNAMIC_ACCOUNT).ToString())
                            || edtName.Equals(LEDGER_DIMENSION_ACCOUNT) || bool.Parse(sysDictType.Call("isExtendedFrom", LEDGER_DIMENSION_ACCOUNT).ToString());
                        isDefaultDim = edtName.Equals(DEFAULT_DIMENSION_BASE_EDT) || bool.Parse(sysDictType.Call("isExtendedFrom", DEFAULT_DIMENSION_BASE_EDT).ToString());
                    }
                    // The Contains check keeps each field name in the list once, even if the same
                    // field is extracted again.
                    if (isLedgerDim && !LedgerDimensionFieldList.Contains(axField.Attributes["Name"]))
                    {
                        LedgerDimensionFieldList.Add(axField.Attributes["Name"]);
                    }
                    if (isLedgerDimWithSegment && !LedgerDimFieldWithAdditionalSegment.Contains(axField.Attributes["Name"]))
                    {
                        LedgerDimFieldWithAdditionalSegment.Add(axField.Attributes["Name"]);
                    }
                    if (isDefaultDim && !DefaultDimensionFieldList.Contains(axField.Attributes["Name"]))
                    {
                        DefaultDimensionFieldList.Add(axField.Attributes["Name"]);
                    }
                }
            }
            // Invalid fields are dropped here, but their dimension registration above has already
            // happened.
            if (IsValidField(axField))
            {
                // DataSourceId and DataSourceKey tie the field to the object being generated.
                axField.Attributes.Add("DataSourceId", AotObj.Id.ToString());
                axField.Attributes.Add("DataSourceKey", AotObj.Key);
                // For an array field, the element fields already exist from PopulateArrayFields;
                // only the base name is remembered in ArrayFields.
                if (!hasArrayFields)
                {
                    // Fields holds the field description and FieldsNameToId its id, both keyed by
                    // the field name; ExtractFieldGroup checks membership through FieldsNameToId.
                    AotObj.Fields.Add(axField.Attributes["Name"], axField);
                    AotObj.FieldsNameToId.Add(axField.Attributes["Name"], axField.Id);
                }
                else
                {
                    ArrayFields.Add(axField.Attributes["Name"]);
                }
            }
        }

        /// <summary>
        /// Filled by ExtractFields and read by AddDefaultDimensionFields; only the list is exposed,
        /// not a setter.
        /// </summary>
        protected IList<string> DefaultDimensionFieldList
        {
            get { return _defaultDimensionFieldList; }
        }

        protected IList<string> LedgerDimensionFieldList
        {
            get { return _ledgerDimensionFieldList; }
        }

        protected IList<string> LedgerDimFieldWithAdditionalSegment
        {
            get { return _ledgerDimFieldWithAdditionalSegment; }
        }

        /// <summary>
        /// Add ledger dimension fields for each supported dimension attribute
        /// </summary>
        /// <param name="axapta"></param>
        protected void AddLedgerDimensionFields(Axapta axapta)
        {
            // Dimension attributes are fetched once per call and combined with every registered
            // ledger dimension field.
            IList<DimensionAttribute> dimAttributes = Dimension.GetDimensionAttributes(axapta);
            AxField ledgerDimField;
            string aotName = AotObj.Attributes["Name"];

            try
            {
                // The result is the cross product of fields and attributes: 2 ledger fields and 3
                // attributes give 6 generated fields.
                foreach (string dimFieldName in this.LedgerDimensionFieldList)
                {
                    foreach (DimensionAttribute dimAttr in dimAttributes)
                    {
                        ledgerDimField = new AxField();
                        // Generated names join the source field and attribute, so a field
                        // LedgerDimension and an attribute Department give
                        // "LedgerDimension_Department".
                        ledgerDimField.Attributes.Add("Name", dimFieldName + "_" + dimAttr.Name);
                        ledgerDimField.Attributes.Add("Label", dimAttr.Name);
                        ledgerDimField.Attributes.Add("HelpText", dimAttr.Name);
                        ledgerDimField.Attributes.Add("Type", "String");
                        ledgerDimField.Attributes.Add("DataSourceId", AotObj.Id.ToString());
                        ledgerDimField.Attributes.Add("DataSourceKey", AotObj.Key);
                        ledgerDimField.Attributes.Add("IsLedgerDimensionField", bool.TrueString);
                        // Only fields registered in the segment list carry this flag; others omit
                        // the attribute entirely rather than setting it to false.
                        if (LedgerDimFieldWithAdditionalSegment.Contains(dimFieldName))
                        {
                            ledgerDimField.Attributes.Add("IsLedgerDimensionWithSegment", bool.TrueString);
                        }
                        // DimensionFieldName and DimensionAttributeRecId record which source field
                        // and which attribute the generated field stands for.
                        ledgerDimField.Attributes.Add("DimensionFieldName", dimFieldName);
                        ledgerDimField.Attributes.Add("DimensionAttributeRecId", dimAttr.RecId);
                        ledgerDimField.Attributes.Add("LookupSource", dimAttr.ViewName);
                        ledgerDimField.Attributes.Add("AllowEdit", bool.TrueString);

                        // Generated fields go into Fields only, not FieldsNameToId, so
                        // ExtractFieldGroup's membership check does not find them.
                        AotObj.Fields.Add(ledgerDimField.Attributes["Name"], ledgerDimField);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with the object name and swallowed; fields added before
                // the failure stay in AotObj.
                AtlasEventLog.Write(string.Format("BaseAotGenerator.AddLedgerDimensionFields failed for {0}.", aotName), ex);
            }
        }

        /// <summary>
        /// Add dimension fields for each supported dimension attribute
        /// </summary>
        /// <param name="axapta"></param>
        protected void AddDefaultDimensionFields(Axapta axapta)
        {
            // Same expansion as the ledger version, but driven by DefaultDimensionFieldList and
            // without a segment flag.
            IList<DimensionAttribute> dimAttributes = Dimension.GetDimensionAttributes(axapta);
            AxField dimField;
            // Read before the try block, so a missing Name attribute is not covered by the catch
            // below.
            string aotName = AotObj.Attributes["Name"];

            try
            {
                foreach (string dimFieldName in this.DefaultDimensionFieldList)
                {
                    foreach (DimensionAttribute dimAttr in dimAttributes)
                    {
                        dimField = new AxField();
                        dimField.Attributes.Add("Name", dimFieldName + "_" + dimAttr.Name);
                        dimField.Attributes.Add("Label", dimAttr.Name);
                        dimField.Attributes.Add("HelpText", dimAttr.Name);
                        dimField.Attributes.Add("Type", "String");
                        dimField.Attributes.Add("DataSourceId", AotObj.Id.ToString());
                        dimField.Attributes.Add("DataSourceKey", AotObj.Key);
                        // This flag marks default dimension fields, in contrast to
                        // IsLedgerDimensionField on the ledger variant.
                        dimField.Attributes.Add("IsDefaultDimensionField", bool.TrueString);
                        dimField.Attributes.Add("DimensionFieldName", dimFieldName);
                        dimField.Attributes.Add("DimensionAttributeRecId", dimAttr.RecId);
                        dimField.Attributes.Add("LookupSource", dimAttr.ViewName);
                        dimField.Attributes.Add("AllowEdit", bool.TrueString);

                        AotObj.Fields.Add(dimField.Attributes["Name"], dimField);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, leaving a partial set of generated fields.
                AtlasEventLog.Write(string.Format("BaseAotGenerator.AddDefaultDimensionFields failed for {0}.", aotName), ex);
            }
        }

        /// <summary>
        /// Walks the "Field Groups" child node, builds an AxGroup for each group from its Name and
        /// Label properties, and attaches the fields already in AotObj that the group lists. It
        /// needs ExtractFields to have run first.
        /// </summary>
        protected void ExtractFieldGroup(AxaptaObject aotNode)
        {
            // The container node is disposed at the end of the using block; when it is absent, no
            // groups are added.
            using (AxaptaObject FieldGroupsNode = (AxaptaObject)aotNode.Call("AOTfindChild", "Field Groups"))
            {
                if (FieldGroupsNode != null)
                {
                    // The child count bounds the sibling walk instead of testing for a null next
                    // sibling.
                    int numFieldGroups = (int)FieldGroupsNode.Call("AOTChildNodeCount");
                    AxaptaObject fieldGroupNode = null;
                    try
                    {
                        // The walk starts at the first child and then follows AOTnextSibling; each
                        // previous node is disposed in the inner finally.
                        fieldGroupNode = (AxaptaObject)FieldGroupsNode.Call("AOTFirstChild");
                        AxaptaObject lastFieldGroupNode = null; ;

                        AxGroup axGroup ;

                        for (int i = 0; i < numFieldGroups; i++)
                        {
                            try
                            {
                                axGroup = new AxGroup();

                                // AOTgetProperties returns one property per line, each written as
                                // a name and a value separated by '#'.
                                string properties = (string)fieldGroupNode.Call("AOTgetProperties");

                                string[] props = properties.Split('\n');
                                foreach (string prop in props)
                                {
                                    if (prop.Contains("#"))
                                    {
                                        // Only the first two pieces are used: the trimmed name and
                                        // value.
                                        string[] fieldGroupProps = prop.Split('#');
                                        string propName = fieldGroupProps[0].Trim();
                                        string propValue = fieldGroupProps[1].Trim();
                                        // Names absent from AotFieldProperties are ignored, and of
                                        // the defined ones only Name and Label are stored on the
                                        // group.
                                        if (Enum.IsDefined(typeof(AotFieldProperties), propName))
                                        {
                                            AotFieldProperties aotFieldProp = (AotFieldProperties)Enum.Parse(typeof(AotFieldProperties), propName);
                                            switch (aotFieldProp)
                                            {
                                                case AotFieldProperties.Name:
                                                    axGroup.Attributes.Add("Name", propValue);
                                                    break;
                                                case AotFieldProperties.Label:
                                                    // A value starting with "@" is a label id and is
                                                    // replaced by its text through
                                                    // ServerUtility.GetLabel.
                                                    if(propValue.StartsWith("@"))
                                                    {
                                                        propValue = ServerUtility.GetLabel(propValue, this.Ax);
                                                    }
                                                    axGroup.Attributes.Add("Label", propValue);
                                                    break;
                                            }
                                        }
                                    }
                                }

                                // Each group node's children are its data field entries, walked
                                // the same way as the groups.
                                int numFields = (int)fieldGroupNode.Call("AOTChildNodeCount");
                                AxaptaObject datafieldNode = null;
                                try
                                {
                                    datafieldNode = (AxaptaObject)fieldGroupNode.Call("AOTFirstChild");
                                    AxaptaObject lastDatafieldNode = null;
                                    for (int j = 0; j < numFields; j++)
                                    {
                                        try
                                        {
                                            // DataField holds the name of the table field that the
                                            // group entry refers to.
                                            string dataField = (string)datafieldNode.Call("AOTgetProperty", "DataField");
                                            string key = dataField;
                                            // Array fields exist only as elements, so a group
                                            // entry "Dimension" is looked up as "Dimension[1]".
                                            if (_arrayFields.Contains(dataField))
                                            {
                                                key = string.Format("{0}[1]", dataField);
                                            }
                                            // Entries whose field was rejected by IsValidField, or
                                            // never extracted, are skipped silently.
                                            if (AotObj.FieldsNameToId.ContainsKey(key))
                                            {
                                                AxField axField = AotObj.Fields[key];
                                                // The group entry uses the plain data field name as
                                                // key, even when the value is array element [1].
                                                if (!axGroup.Fields.ContainsKey(dataField))
                                                {
                                                    // This is an array field, add all the array fields
                                                    axGroup.Fields.Add(dataField, axField);
                                                    // For an array field, the rest of the elements are
                                                    // added too, so the group covers the whole array.
                                                    string edtName = axField.Attributes["ExtendedDataType"];
                                                    if (edtName.Length > 0)
                                                    {
                                                        CyriRen.Atlas40.AtlasCommon.AxType.Aot edtAot = AotFactory.AotExtendedDataType(this.Ax, edtName, AtlasServerService.Version());
                                                        if (edtAot != null)
                                                        {
                                                            // ArrayLength comes from the EDT description; a
                                                            // length of 1 means the field is not an array.
                                                            int arrayLength = int.Parse(edtAot.Attributes["ArrayLength"]);

                                                            // The "[" check skips entries that already name a
                                                            // single element.
                                                            if (arrayLength > 1 && !dataField.Contains("["))
                                                            {
                                                                using (AxaptaObject sysDictType = this.Ax.CreateAxaptaObject("DictType", edtAot.Id))
                                                                {
                                                                    if (sysDictType != null)
                                                                    {
                                                                        // Elements start at 2 because element 1 is already
                                                                        // stored under the plain name: a length of 3 adds
                                                                        // "Dimension[2]" and "Dimension[3]".
                                                                        for (int i1 = 2; i1 <= arrayLength; i1++)
                                                                        {
                                                                            string arrayElementName = string.Format("{0}[{1}]", dataField, i1);
                                                                            axGroup.Fields.Add(arrayElementName, AotObj.Fields[arrayElementName]);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // The current node is moved to lastDatafieldNode
                                            // before stepping on, so the finally disposes it while
                                            // the walk continues on its sibling.
                                            lastDatafieldNode = datafieldNode;
                                            datafieldNode = (AxaptaObject)lastDatafieldNode.Call("AOTnextSibling");
                                        }
                                        finally
                                        {
                                            if (lastDatafieldNode != null)
                                            {
                                                lastDatafieldNode.Dispose();
                                            }
                                        }
                                    }

                                    // Groups are keyed by their Name attribute, which comes from
                                    // the property parse above.
                                    AotObj.Groups.Add(axGroup.Attributes["Name"], axGroup);

                                    // Stepping to the next group follows the same pattern as the
                                    // field walk, and the finally below disposes the old node.
                                    lastFieldGroupNode = fieldGroupNode;
                                    fieldGroupNode = (AxaptaObject)lastFieldGroupNode.Call("AOTnextSibling");
                                }
                                finally
                                {
                                    // After the loop this holds the node reached past the last
                                    // field, which is still undisposed.
                                    if (datafieldNode != null)
                                    {
                                        datafieldNode.Dispose();
                                    }
                                }

                            }
                            finally
                            {
                                // Disposes the group node just left behind.
                                if (lastFieldGroupNode != null)
                                {
                                    lastFieldGroupNode.Dispose();
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Releases the last node reached by the group walk.
                        if (fieldGroupNode != null)
                        {
                            fieldGroupNode.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Populates array fields for AX 2009. There is no support for array fields on AX2012
        /// </summary>
        /// <param name="edtName">Extended data type name</param>
        /// <param name="axField">Ax field</param>
        /// <returns>Returns true if the field is an array field and array fields have been successfully populated.</returns>
        protected bool PopulateArrayFields(string edtName, AxField axField)
        {
            // Creates one AxField per element of an AX2009 array EDT, named "Field[1]" to
            // "Field[n]", and adds each to AotObj. Returns false for empty EDT names, unknown
            // EDTs, or an ArrayLength of 1.
            bool hasArrayFields = false;
            if (edtName.Length > 0)
            {
                CyriRen.Atlas40.AtlasCommon.AxType.Aot edtAot = AotFactory.AotExtendedDataType(this.Ax, edtName, AtlasServerService.Version());
                if (edtAot != null)
                {
                    // ArrayLength decides the element count: a length of 4 yields elements 1 to 4.
                    int arrayLength = int.Parse(edtAot.Attributes["ArrayLength"]);

                    if (arrayLength > 1)
                    {
                        // The SysDictType object only gates the loop on a non-null result; the
                        // element data itself comes from edtAot.
                        using (AxaptaObject sysDictType = this.Ax.CreateAxaptaObject("SysDictType", edtAot.Id))
                        {
                            if (sysDictType != null)
                            {
                                // Element indexes are 1-based, matching the "[1]" key used in
                                // ExtractFieldGroup.
                                for (int index = 1; index <= arrayLength; index++)
                                {
                                    // The EDT's own fields are keyed by the element number as a
                                    // string and carry per-element labels and help texts.
                                    AxField fieldElement = edtAot.Fields[string.Format("{0}", index)];
                                    AxField arrayField = new AxField();
                                    arrayField.Attributes.Add("Name", string.Format("{0}[{1}]", axField.Attributes["Name"], index));
                                    // An element already present is left untouched, but
                                    // hasArrayFields is still set, so the base field is not added
                                    // under its bare name.
                                    if (!AotObj.Fields.ContainsKey(arrayField.Attributes["Name"]))
                                    {
                                        string fieldElementAttributeValue;
                                        // Element-specific label and help text values come first;
                                        // null values are not copied.
                                        if (fieldElement.Attributes.TryGetValue("Label", out fieldElementAttributeValue) && fieldElementAttributeValue != null)
                                        {
                                            arrayField.Attributes.Add("Label", fieldElementAttributeValue);
                                        }
                                        if (fieldElement.Attributes.TryGetValue("RawLabel", out fieldElementAttributeValue) && fieldElementAttributeValue != null)
                                        {
                                            arrayField.Attributes.Add("RawLabel", fieldElementAttributeValue);
                                        }
                                        if (fieldElement.Attributes.TryGetValue("HelpText", out fieldElementAttributeValue) && fieldElementAttributeValue != null)
                                        {
                                            arrayField.Attributes.Add("HelpText", fieldElementAttributeValue);
                                        }
                                        if (fieldElement.Attributes.TryGetValue("RawHelpText", out fieldElementAttributeValue) && fieldElementAttributeValue != null)
                                        {
                                            arrayField.Attributes.Add("RawHelpText", fieldElementAttributeValue);
                                        }

                                        // The rest of the attributes are copied from the base
                                        // field, without overwriting anything set from the
                                        // element.
                                        foreach (KeyValuePair<string, string> axFieldAttribute in axField.Attributes)
                                        {
                                            bool addAttribute = true;
                                            switch (axFieldAttribute.Key)
                                            {
                                                // The base field's raw label is dropped when the
                                                // element provided a label, so the label and raw
                                                // label keep coming from the same source.
                                                case "RawLabel":
                                                    if (arrayField.Attributes.ContainsKey("Label"))
                                                    {
                                                        addAttribute = false;
                                                    }
                                                    break;
                                                case "RawHelpText":
                                                    if (arrayField.Attributes.ContainsKey("HelpText"))
                                                    {
                                                        addAttribute = false;
                                                    }
                                                    break;
                                            }
                                            if (!arrayField.Attributes.ContainsKey(axFieldAttribute.Key))
                                            {
                                                if (addAttribute)
                                                {
                                                    arrayField.Attributes.Add(axFieldAttribute.Key, axFieldAttribute.Value);
                                                }
                                            }
                                        }

                                        // These four values are forced from the base field and
                                        // object after copying, so they hold whatever the element
                                        // or the copy loop set before.
                                        arrayField.Attributes["Type"] = axField.Attributes["Type"];
                                        arrayField.Attributes["DataSourceId"] = AotObj.Id.ToString();
                                        arrayField.Attributes["DataSourceKey"] = AotObj.Key;
                                        arrayField.Attributes["ExtendedDataType"] = edtName;
                                        AotObj.Fields.Add(arrayField.Attributes["Name"], arrayField);
                                        // Elements also go into FieldsNameToId, which lets
                                        // ExtractFieldGroup find "Name[1]".
                                        AotObj.FieldsNameToId.Add(arrayField.Attributes["Name"], arrayField.Id);
                                    }
                                    hasArrayFields = true;
                                }
                            }
                        }
                    }
                }
            }
            return hasArrayFields;
        }

        /// <summary>
        /// A field is rejected when its configuration key starts with SysDeletedObjects, when its
        /// type is Guid, or when its type is outside the listed set; fields with no Type attribute
        /// pass the type checks.
        /// </summary>
        protected virtual bool IsValidField(AxField axField)
        {
            bool isValid = true;
            if (axField.Attributes.ContainsKey("ConfigurationKey"))
            {
                // The &= lets each check only clear the result, never restore it.
                isValid &= !(axField.Attributes["ConfigurationKey"].StartsWith("SysDeletedObjects"));
            }
            if (axField.Attributes.ContainsKey("Type"))
            {
                // typeof(Guid).Name is "Guid", so GUID-typed fields are excluded.
                isValid &= !(axField.Attributes["Type"].Equals(typeof(Guid).Name));

                string fieldName;
                // Unlisted types make the field invalid and are written to the event log with the
                // field name.
                switch (axField.Attributes["Type"])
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
                        // TryGetValue leaves fieldName null when the field has no Name, so logging
                        // does not fail on such a field.
                        axField.Attributes.TryGetValue("Name", out fieldName);
                        AtlasEventLog.Write(string.Format("IsValidField: Unknown field type: {0} - {1}", fieldName, axField.Attributes["Type"]));
                        break;
                }
            }

            return isValid;
        }

        #endregion

        #region Class Properties

        /// <summary>
        /// Session used by ExtractFieldGroup and PopulateArrayFields; GenerateAot sets it, and the
        /// setter allows it to be replaced.
        /// </summary>
        internal Axapta Ax
        {
            get { return _axapta; }
            set { _axapta = value; }
        }

        /// <summary>
        /// Read-only view of the target object; it stays null until GenerateAot has run.
        /// </summary>
        internal CyriRen.Atlas40.AtlasCommon.AxType.Aot AotObj
        {
            get { return _aot; }
        }

        #endregion

    }
}
