/*
 * Builds a description of a view from its AOT node through the Business Connector, filling the
 * inherited AotObj with view attributes, a company field and one AxField per view field.
 * GenerateAot runs the steps in a fixed order: the base setup, marking the source as a view,
 * reading the view properties, adding the company field, reading the fields and field groups, and
 * adding dimension fields last. The view properties must be read before the default fields because
 * AddDefaultFields decides from the SaveDataPerCompany attribute they set. Each property string is
 * parsed the same way, as newline-separated "name#value" pairs filtered through an enum of known
 * names.
 */
using System;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    internal class ViewGenerator : BaseAotGenerator
    {
        /// <summary>
        /// The same label id serves as both the label and the help text of the company field, and
        /// the raw id is kept next to the resolved text.
        /// </summary>
        private const string COMPANY_CODE_LABEL = "@SYS10499";
        private const string YES = "Yes";

        /// <summary>
        /// Base setup runs first so AotObj exists before the data source type and attributes are
        /// written to it.
        /// </summary>
        public override void GenerateAot(Axapta axapta, AxaptaObject aotView, Aot aot)
        {
            base.GenerateAot(axapta, aotView, aot);
            AotObj.DsType = DataSourceType.View;
            ExtractViewProperties(aotView);
            AddDefaultFields();
            ExtractFields(axapta, aotView);
            ExtractFieldGroup(aotView);

            // Dimension fields are added only when the inherited ledger or default dimension lists
            // hold entries after the fields have been extracted.
            if (LedgerDimensionFieldList.Count > 0)
            {
                AddLedgerDimensionFields(axapta);
            }

            if (DefaultDimensionFieldList.Count > 0)
            {
                AddDefaultDimensionFields(axapta);
            }
        }

        /// <summary>
        /// Adds a DataAreaId field unless the view says otherwise. With no SaveDataPerCompany
        /// attribute the field is added. "Yes" or "yes" adds it, since the comparison ignores case,
        /// and any other value such as "No" skips it.
        /// </summary>
        private void AddDefaultFields()
        {
            string saveDataPerCompany;
            bool addCompanyField = true;
            if (AotObj.Attributes.TryGetValue("SaveDataPerCompany", out saveDataPerCompany))
            {
                addCompanyField = saveDataPerCompany.Equals(YES, StringComparison.InvariantCultureIgnoreCase);
            }

            if (addCompanyField)
            {
                // The company field gets id 0 rather than an id read from the AOT.
                var dataAreaId = new AxField {Id = 0};
                string label = ServerUtility.GetLabel(COMPANY_CODE_LABEL, Ax);

                dataAreaId.Attributes.Add("Name", "DataAreaId");
                dataAreaId.Attributes.Add("Label", label);
                dataAreaId.Attributes.Add("RawLabel", COMPANY_CODE_LABEL);
                dataAreaId.Attributes.Add("HelpText", label);
                dataAreaId.Attributes.Add("RawHelpText", COMPANY_CODE_LABEL);
                dataAreaId.Attributes.Add("Type", "String");
                // Links the field back to its owning view by the view's id and key.
                dataAreaId.Attributes.Add("DataSourceId", AotObj.Id.ToString());
                dataAreaId.Attributes.Add("DataSourceKey", AotObj.Key);
                // The field is keyed by its Name attribute and is added before ExtractFields runs,
                // so it comes ahead of the view's own fields.
                AotObj.Fields.Add(dataAreaId.Attributes["Name"], dataAreaId);
            }
        }

        private void ExtractViewProperties(AxaptaObject aotView)
        {
            string aotViewProps = (string)aotView.Call("AOTgetProperties");
            string[] props = aotViewProps.Split('\n');
            foreach (string prop in props)
            {
                if (prop.Contains("#"))
                {
                    string[] propPair = prop.Split('#');
                    string propName = propPair[0].Trim();
                    // The IsDefined check keeps Enum.Parse from throwing on property names the
                    // enum does not list. Both calls match names case-sensitively.
                    if (Enum.IsDefined(typeof (AotViewProperties), propName))
                    {
                        AotViewProperties option = (AotViewProperties) Enum.Parse(typeof (AotViewProperties), propName);
                        string propValue = propPair[1].Trim();
                        switch (option)
                        {
                            case AotViewProperties.Name:
                                AotObj.Attributes["Name"] = propValue;
                                break;
                            case AotViewProperties.PrimaryIndex:
                                AotObj.Attributes["PrimaryIndex"] = propValue;
                                break;
                            case AotViewProperties.SecurityKey:
                                AotObj.Attributes["SecurityKey"] = propValue;
                                break;
                            case AotViewProperties.Label:
                                // A value starting with '@' is a label id. The id is kept as
                                // RawLabel and the resolved text is stored as Label; a plain text
                                // label is stored unchanged.
                                if (propValue.StartsWith("@"))
                                {
                                    AotObj.Attributes.Add("RawLabel", propValue);
                                    propValue = ServerUtility.GetLabel(propValue, Ax);
                                }
                                AotObj.Attributes["Label"] = propValue;
                                break;
                            case AotViewProperties.TableGroup:
                                AotObj.Attributes["TableGroup"] = propValue;
                                break;
                            case AotViewProperties.TitleField1:
                                AotObj.Attributes["TitleField1"] = propValue;
                                break;
                            case AotViewProperties.TitleField2:
                                AotObj.Attributes["TitleField2"] = propValue;
                                break;
                            case AotViewProperties.SaveDataPerCompany:
                                AotObj.Attributes["SaveDataPerCompany"] = propValue;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the children of the view's Fields node, starting at AOTFirstChild, moving with
        /// AOTnextSibling and stopping after AOTChildNodeCount nodes. Each child becomes an AxField
        /// that is handed to the base class.
        /// </summary>
        private void ExtractFields(Axapta axapta, AxaptaObject aotView)
        {
            using (var fieldsNode = (AxaptaObject)aotView.Call("AOTfindChild", "Fields"))
            {
                var count = (int)fieldsNode.Call("AOTChildNodeCount");
                AxaptaObject fieldsFirstChild = null;
                try
                {
                    // fieldsFirstChild works as a cursor over the current child node, not only the
                    // first one.
                    fieldsFirstChild = (AxaptaObject)fieldsNode.Call("AOTFirstChild");
                    AxaptaObject previousChild = null;
                    {

                        for (int i = 0; i < count; i++)
                        {
                            AxField field;
                            try
                            {
                                field = new AxField();
                                // The id must be set before the properties are read because the
                                // Label and HelpText cases use it to look up inherited text.
                                field.Id = (int) fieldsFirstChild.Call("applObjectId");

                                string propString = (string) fieldsFirstChild.Call("AOTgetProperties");

                                string[] propList = propString.Split('\n');
                                foreach (var prop in propList)
                                {
                                    if (prop.Contains("#"))
                                    {
                                        string[] propPair = prop.Split('#');
                                        string propName = propPair[0].Trim();
                                        // Here the value is split out before the enum check, so
                                        // every line containing '#' must have a second element.
                                        string propValue = propPair[1].Trim();

                                        if (Enum.IsDefined(typeof (AotFieldProperties), propName))
                                        {
                                            AotFieldProperties option = (AotFieldProperties) Enum.Parse(typeof (AotFieldProperties), propName);

                                            switch (option)
                                            {
                                                case AotFieldProperties.EDT:
                                                    field.Attributes["ExtendedDataType"] = propValue;
                                                    break;
                                                case AotFieldProperties.Name:
                                                    field.Attributes["Name"] = propValue;
                                                    break;
                                                case AotFieldProperties.Label:
                                                    // An empty label falls back to the inherited label
                                                    // for this field id in this view. If that result is
                                                    // a label id starting with '@', it is resolved in
                                                    // turn and the id is stored as RawLabel.
                                                    if (propValue.Equals(string.Empty))
                                                    {
                                                        propValue = ServerUtility.GetInheritedLabel(Ax, field.Id, AotObj.Id);
                                                    }
                                                    if (propValue.StartsWith("@"))
                                                    {
                                                        field.Attributes.Add("RawLabel", propValue);
                                                        propValue = ServerUtility.GetLabel(propValue, Ax);
                                                    }

                                                    field.Attributes["Label"] = propValue;
                                                    break;
                                                case AotFieldProperties.HelpText:
                                                    // Help text follows the same fallback as the label:
                                                    // empty text is replaced by the inherited help text,
                                                    // and an '@' id is resolved with the raw id kept.
                                                    if (propValue.Equals(string.Empty))
                                                    {
                                                        propValue = ServerUtility.GetInheritedHelpText(Ax, field.Id, AotObj.Id);
                                                    }
                                                    if (propValue.StartsWith("@"))
                                                    {
                                                        field.Attributes.Add("RawHelpText", propValue);
                                                        propValue = ServerUtility.GetLabel(propValue, Ax);
                                                    }
                                                    field.Attributes["HelpText"] = propValue;
                                                    break;
                                                case AotFieldProperties.EnumType:
                                                    field.Attributes["EnumType"] = propValue;
                                                    break;
                                                case AotFieldProperties.DataSource:
                                                    field.Attributes["DataSource"] = propValue;
                                                    break;
                                                case AotFieldProperties.DataField:
                                                    field.Attributes["DataField"] = propValue;
                                                    break;
                                                case AotFieldProperties.ConfigurationKey:
                                                    field.Attributes["ConfigurationKey"] = propValue;
                                                    break;
                                                case AotFieldProperties.ExtendedStringSize:
                                                    // The ExtendedStringSize property is stored under
                                                    // the attribute name "StringSize".
                                                    field.Attributes["StringSize"] = propValue;
                                                    break;
                                                case AotFieldProperties.Mandatory:
                                                    field.Attributes.Add("Mandatory", propValue);
                                                    break;
                                                case AotFieldProperties.Type:
                                                    field.Attributes["Type"] = propValue;
                                                    break;
                                                case AotFieldProperties.Visible:
                                                    field.Attributes["Visible"] = propValue;
                                                    break;
                                            }
                                        }
                                    }
                                }

                                // The base class gets the filled field to finish processing it.
                                base.ExtractFields(axapta, field);

                                // The cursor moves to the next sibling before the current node is
                                // released, so the sibling is fetched from a live node.
                                previousChild = fieldsFirstChild;
                                fieldsFirstChild = (AxaptaObject) fieldsFirstChild.Call("AOTnextSibling");
                            }
                            finally
                            {
                                // Releases the node just processed once the cursor has moved past
                                // it, keeping only one child node open between iterations.
                                if (previousChild != null)
                                {
                                    previousChild.Dispose();
                                }
                            }
                
                        }
                    }
                }
                finally
                {
                    // Releases whatever node the cursor still holds when the loop ends or fails:
                    // the sibling fetched after the last field, or the node being processed when
                    // an exception was thrown.
                    if (fieldsFirstChild != null)
                    {
                        fieldsFirstChild.Dispose();
                    }
                }
            }
        }       
    }
}
