/*
 * Builds view metadata on the shared EntityObj from an AOT view node read through a Business
 * Connector session. GenerateAot runs the base generator and marks the entity as a view data
 * source. It then copies view-level properties, may add a company field, reads each view field,
 * and finally adds ledger and default dimension fields. Properties arrive as newline-separated
 * key#value text, and only keys known to the PCL property enums are copied. Label ids beginning
 * with '@' are resolved to text, with the raw id kept alongside, and each field node object is
 * disposed once the walk moves past it.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    using Metadata = CyriRen.Atlas6.Common.Metadata;
    using PCL = CyriRen.Atlas6.Common.PCL;

    using Microsoft.Dynamics.BusinessConnectorNet;

    /// <summary>
    /// Only the view-specific steps live here; EntityObj, Ax, the dimension field lists and the
    /// three-argument ExtractFields come from BaseAotGenerator.
    /// </summary>
    internal class ViewGenerator : BaseAotGenerator
    {
        /// <summary>
        /// Label id used for both the label and the help text of the added DataAreaId field; it is
        /// resolved through GetLabel and also stored raw.
        /// </summary>
        private const string COMPANY_CODE_LABEL = "@SYS10499";
        /// <summary>
        /// Compared case-insensitively with the view's SaveDataPerCompany value, so "yes" and "YES"
        /// also match.
        /// </summary>
        private const string YES = "Yes";

        public override void GenerateAot(Axapta axapta, AxaptaObject aotView, CyriRen.Atlas6.Common.Metadata.Entity entity)
        {
            // The base pass runs first; every step after it reads or writes EntityObj.
            base.GenerateAot(axapta, aotView, entity);

            this.EntityObj.DsType = PCL.DataSourceType.View;

            // Must come before AddDefaultFields, which reads the SaveDataPerCompany attribute that
            // this call stores.
            this.ExtractViewProperties(aotView);
            // Runs before ExtractFields, so DataAreaId is inserted ahead of every view field.
            this.AddDefaultFields();
            this.ExtractFields(axapta, aotView);
            this.ExtractFieldGroup(aotView);

            // LedgerDimension must be added after ExtractFields
            if (this.LedgerDimensionFieldList.Count > 0)
            {
                this.AddLedgerDimensionFields(axapta);
            }

            // DefaultDimension must be added after LedgerDimension
            if (this.DefaultDimensionFieldList.Count > 0)
            {
                this.AddDefaultDimensionFields(axapta);
            }
        }

        private void AddDefaultFields()
        {
            string saveDataPerCompany;
            // Defaults to true, so a view with no SaveDataPerCompany property still gets the
            // company field.
            bool saveDataPerCompanyResult = true;

            if (this.EntityObj.Attributes.TryGetValue("SaveDataPerCompany", out saveDataPerCompany))
            {
                // Any value other than Yes, such as No, turns the company field off.
                saveDataPerCompanyResult = saveDataPerCompany.Equals(YES, System.StringComparison.InvariantCultureIgnoreCase);
            }

            if (saveDataPerCompanyResult)
            {
                // Id 0 is fixed for this added field, where view fields take their Id from the
                // node's applObjectId.
                Metadata.EntityField dataAreaIdField = new Metadata.EntityField() { Id = 0 };

                string label = ServerUtility.GetLabel(COMPANY_CODE_LABEL, this.Ax);
                dataAreaIdField.Attributes.Add("Name", "DataAreaId");
                dataAreaIdField.Attributes.Add("Label", label);
                dataAreaIdField.Attributes.Add("RawLabel", COMPANY_CODE_LABEL);
                dataAreaIdField.Attributes.Add("HelpText", label);
                dataAreaIdField.Attributes.Add("RawHelpText", COMPANY_CODE_LABEL);
                dataAreaIdField.Attributes.Add("Type", "String");

                // Ties the field to this entity by the entity's Id, converted to text, and its
                // Key.
                dataAreaIdField.Attributes.Add("DataSourceId", this.EntityObj.Id.ToString());
                dataAreaIdField.Attributes.Add("DataSourceKey", this.EntityObj.Key);

                // Keyed by its Name attribute, DataAreaId.
                this.EntityObj.Fields.Add(dataAreaIdField.Attributes["Name"], dataAreaIdField);
            }
        }

        private void ExtractViewProperties(AxaptaObject aotView)
        {
            // AOTgetProperties returns one property per line in key#value form; splitting on
            // newlines yields the candidate lines, and the Trim calls below also strip any
            // trailing carriage return.
            var propList = ((string)aotView.Call("AOTgetProperties")).Split('\n');

            foreach (var prop in propList)
            {
                // Lines without a '#' separator carry no property and are skipped.
                if (prop.Contains("#"))
                {
                    // Only the first two parts are used: "  Name  #MyView" yields key Name and
                    // value MyView, and text after a second '#' is dropped.
                    string[] keyValue = prop.Split('#');

                    var key = keyValue[0].Trim();

                    // Keys not named in PCL.ViewProperties are ignored, and the match is
                    // case-sensitive; defined keys with no case in the switch are ignored as well.
                    if (System.Enum.IsDefined(typeof(PCL.ViewProperties), key))
                    {
                        PCL.ViewProperties axProp = (PCL.ViewProperties)System.Enum.Parse(typeof(PCL.ViewProperties), key);
                        string value = keyValue[1].Trim();

                        switch (axProp)
                        {
                            case PCL.ViewProperties.Name:
                                this.EntityObj.Attributes["Name"] = value;
                                break;

                            case PCL.ViewProperties.PrimaryIndex:
                                this.EntityObj.Attributes["PrimaryIndex"] = value;
                                break;

                            case PCL.ViewProperties.SecurityKey:
                                this.EntityObj.Attributes["SecurityKey"] = value;
                                break;

                            case PCL.ViewProperties.Label:
                                // A value starting with '@' is a label id, so it is kept as
                                // RawLabel and replaced by its resolved text; any other value is
                                // stored as written.
                                if (value.StartsWith("@"))
                                {
                                    this.EntityObj.Attributes.Add("RawLabel", value);
                                    value = ServerUtility.GetLabel(value, this.Ax);
                                }

                                this.EntityObj.Attributes["Label"] = value;
                                break;

                            case PCL.ViewProperties.TableGroup:
                                this.EntityObj.Attributes["TableGroup"] = value;
                                break;

                            case PCL.ViewProperties.TitleField1:
                                this.EntityObj.Attributes["TitleField1"] = value;
                                break;

                            case PCL.ViewProperties.TitleField2:
                                this.EntityObj.Attributes["TitleField2"] = value;
                                break;

                            case PCL.ViewProperties.SaveDataPerCompany:
                                this.EntityObj.Attributes["SaveDataPerCompany"] = value;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the view's Fields node child by child, builds one EntityField per node from its
        /// property text, and hands each field to the three-argument ExtractFields overload.
        /// </summary>
        private void ExtractFields(Axapta axapta, AxaptaObject aotView)
        {
            // The using block releases the Fields node itself; the child nodes are released by the
            // finally blocks below.
            using (AxaptaObject axFields = (AxaptaObject)aotView.Call("AOTfindChild", "Fields"))
            {
                // The count bounds the loop, while the walk itself follows AOTnextSibling instead
                // of indexing children.
                int fieldsCount = (int)axFields.Call("AOTChildNodeCount");
                AxaptaObject axChildField = null;

                try
                {
                    axChildField = (AxaptaObject)axFields.Call("AOTFirstChild");
                    // Holds the node just processed, so it can be disposed once the cursor has
                    // moved on to its sibling.
                    AxaptaObject axOldChildField = null;

                    for (int i = 0; i < fieldsCount; i++)
                    {
                        try
                        {
                            Metadata.EntityField entityField = new Metadata.EntityField();
                            // Set before the properties are read, because the inherited label and
                            // help-text lookups below depend on this Id.
                            entityField.Id = (int)axChildField.Call("applObjectId");

                            var propList = ((string)axChildField.Call("AOTgetProperties")).Split('\n');

                            foreach (var prop in propList)
                            {
                                if (prop.Contains("#"))
                                {
                                    string[] keyValue = prop.Split('#');

                                    var key = keyValue[0].Trim();
                                    var value = keyValue[1].Trim();

                                    if (System.Enum.IsDefined(typeof(PCL.EntityFieldProperties), key))
                                    {
                                        PCL.EntityFieldProperties axProp = (PCL.EntityFieldProperties)System.Enum.Parse(typeof(PCL.EntityFieldProperties), key);

                                        switch (axProp)
                                        {
                                            case PCL.EntityFieldProperties.ExtendedDataType:
                                                entityField.Attributes["ExtendedDataType"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.Name:
                                                entityField.Attributes["Name"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.Label:
                                                // An empty label falls back to the one inherited
                                                // from the view's data source, looked up by field Id
                                                // and view Id, and the result then goes through the
                                                // same '@' resolution.
                                                if (value.Equals(string.Empty))
                                                {
                                                    // Inherit from dataSources
                                                    value = ServerUtility.GetInheritedLabel(this.Ax, entityField.Id, this.EntityObj.Id);
                                                }

                                                if (value.StartsWith("@"))
                                                {
                                                    entityField.Attributes.Add("RawLabel", value);
                                                    value = ServerUtility.GetLabel(value, this.Ax);
                                                }

                                                entityField.Attributes["Label"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.HelpText:
                                                // Help text follows the same inherit-then-resolve
                                                // steps as Label and stores the raw id as
                                                // RawHelpText.
                                                if (value.Equals(string.Empty))
                                                {
                                                    // Inherit from dataSources
                                                    value = ServerUtility.GetInheritedHelpText(this.Ax, entityField.Id, this.EntityObj.Id);
                                                }

                                                if (value.StartsWith("@"))
                                                {
                                                    entityField.Attributes.Add("RawHelpText", value);
                                                    value = ServerUtility.GetLabel(value, this.Ax);
                                                }

                                                entityField.Attributes["HelpText"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.EnumType:
                                                entityField.Attributes["EnumType"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.DataSource:
                                                entityField.Attributes["DataSource"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.DataField:
                                                entityField.Attributes["DataField"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.ConfigurationKey:
                                                entityField.Attributes["ConfigurationKey"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.StringSize:
                                                entityField.Attributes["StringSize"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.Mandatory:
                                                entityField.Attributes.Add("Mandatory", value);
                                                break;

                                            case PCL.EntityFieldProperties.Type:
                                                entityField.Attributes["Type"] = value;
                                                break;

                                            case PCL.EntityFieldProperties.Visible:
                                                entityField.Attributes["Visible"] = value;
                                                break;
                                        }
                                    }
                                }
                            }

                            // Runs after every property has been copied, so the base overload sees
                            // this field's complete attribute set.
                            this.ExtractFields(axapta, entityField, true);

                            axOldChildField = axChildField;
                            // Advances to the next node before the finally disposes the one just
                            // read. With fields A and B, iteration 0 reads A, moves to B and
                            // disposes A. Iteration 1 reads B, moves past it and disposes B, and
                            // the outer finally disposes whatever the last move returned.
                            axChildField = (AxaptaObject)axOldChildField.Call("AOTnextSibling");
                        }
                        finally
                        {
                            if (axOldChildField != null)
                            {
                                axOldChildField.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    // Disposes the node the cursor stopped on, including a node still being
                    // processed when an exception leaves the loop.
                    if (axChildField != null)
                    {
                        axChildField.Dispose();
                    }
                }
            }
        }
    }
}
