/*
 * Fills an enum's Aot object from a Business Connector tree node: after the base setup it sets
 * AotObj attributes (name, label, help, configuration key) and adds one AxField per enum element
 * to both Fields and FieldsNameToId, keyed by element name. On the AX4 data platform it parses
 * each node's property text and walks the child nodes by sibling links, resolving "@" label ids
 * through ServerUtility.GetLabel. On other platforms it asks a SysDictEnum object for each element
 * by index. base.GenerateAot is called first, before AotObj and Ax are read.
 */
using System;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Turns one enum tree node into Aot attributes and fields, choosing the extraction path by the
    /// running data platform.
    /// </summary>
    class EnumGenerator : BaseAotGenerator
    {
        /// <summary>
        /// Entry point for an enum node; the results are left in AotObj rather than returned.
        /// </summary>
        public override void GenerateAot(Axapta axapta,
                                         AxaptaObject  aotEnum, Aot aot)
        {
            base.GenerateAot(axapta, aotEnum, aot);

            // The AX4 branch returns early, so exactly one of the two extraction paths runs for
            // each call.
            if (AtlasServerService.Version() == DataPlatform.AX4)
            {
                AX4_ExtractEnumProperties(aotEnum);
                return;
            }

            ExtractEnumProperties(axapta, aotEnum);
        }

        /// <summary>
        /// Reads enum metadata through SysDictEnum instead of parsing property text; the element
        /// loop is driven by index, not by walking child nodes.
        /// </summary>
        private void ExtractEnumProperties(Axapta axapta, AxaptaObject 
                                         aotEnum)
        {
            string aotEnumName = (string)aotEnum.Call("treeNodeName");

            // SysDictEnum is built from the numeric enum id, so the tree node name is first turned
            // into that id with Global.enumName2Id.
            int enumId = (int)axapta.CallStaticClassMethod("Global", "enumName2Id", aotEnumName);

            using (AxaptaObject enumInfo = axapta.CreateAxaptaObject("SysDictEnum", enumId))
            {

                // Name comes from the tree node itself, so it is set even when every later lookup
                // returns nothing.
                AotObj.Attributes["Name"] = aotEnumName;

                // The unresolved label id is kept as RawLabel alongside the resolved Label text,
                // and only when it is non-empty.
                string str = (string)enumInfo.Call("labelLabel");
                if (!string.IsNullOrEmpty(str))
                {
                    AotObj.Attributes.Add("RawLabel", str);
                }
                str = (string)enumInfo.Call("label");
                if (!string.IsNullOrEmpty(str))
                {
                    AotObj.Attributes["Label"] = str;
                }

                str = (string)enumInfo.Call("helpLabelId");
                if (!string.IsNullOrEmpty(str))
                {
                    AotObj.Attributes.Add("RawHelpText", str);
                }
                str = (string)enumInfo.Call("help");
                if (!string.IsNullOrEmpty(str))
                {
                    AotObj.Attributes["Help"] = str;
                }

                // string.Format turns a null result into an empty string, so the emptiness check
                // skips a missing key; any other value is stored as its text form.
                str = string.Format("{0}", enumInfo.Call("configurationKeyId"));
                if (!string.IsNullOrEmpty(str))
                {
                    AotObj.Attributes["ConfigurationKey"] = str;
                }

                // The count of child nodes sets how many indexes 0 to count-1 are passed to the
                // index2* calls below.
                int childdNodeCount = (int)aotEnum.Call("AOTChildNodeCount");
                for (int i = 0; i < childdNodeCount; i++)
                {
                    AxField enumField = new AxField();

                    str = (string)enumInfo.Call("index2Symbol", i);
                    if (!string.IsNullOrEmpty(str))
                    {
                        enumField.Attributes["Name"] = str;
                    }
                    // When the element has label text, its label id is kept as RawLabel only if it
                    // differs from that text, so an element whose label is already plain text gets
                    // no RawLabel.
                    str = (string)enumInfo.Call("index2Label", i);
                    if (!string.IsNullOrEmpty(str))
                    {
                        enumField.Attributes["Label"] = str;
                        string strId = (string)enumInfo.Call("index2LabelId", i);
                        if (!string.IsNullOrEmpty(strId) && strId != str)
                        {
                            enumField.Attributes.Add("RawLabel", strId);
                        }
                    }
                    else
                    {
                        // Without a label, the element's symbol name is reused as its Label.
                        enumField.Attributes["Label"] = enumField.Attributes["Name"];
                    }
                    // The element's stored value becomes both EnumValue and the numeric Id; if
                    // none is returned the position is used instead, so the element at index 2
                    // gets EnumValue "2" and Id 2.
                    str = string.Format("{0}", enumInfo.Call("index2Value", i));
                    if (!string.IsNullOrEmpty(str))
                    {
                        enumField.Attributes["EnumValue"] = str;
                        enumField.Id = int.Parse(str);
                    }
                    else
                    {
                        enumField.Attributes["EnumValue"] = i.ToString();
                        enumField.Id = i;
                    }
                    str = string.Format("{0}", enumInfo.Call("index2ConfigurationKey", i));
                    if (!string.IsNullOrEmpty(str))
                    {
                        enumField.Attributes["ConfigurationKey"] = str;
                    }
                    // Fields is keyed by name and FieldsNameToId maps the same name to the Id
                    // chosen above.
                    AotObj.Fields.Add(enumField.Attributes["Name"], enumField);
                    AotObj.FieldsNameToId.Add(enumField.Attributes["Name"], enumField.Id);

                }

            }
        }

        /// <summary>
        /// AX4 path: parses "name # value" property lines for the enum and then for each child
        /// node, which holds one enum element.
        /// </summary>
        private void AX4_ExtractEnumProperties(AxaptaObject aotEnum)
        {
            //Get properties of the Enum Data Type
            string axEnumPropertiesStr = (string)aotEnum.Call("AOTgetProperties");
            // Lines without '#' are ignored; for "Label # @ABC" the name is the text before the
            // first '#' and the value the text after it, both trimmed.
            string[] axEnumProperties = axEnumPropertiesStr.Split('\n');
            foreach (string axEnumProperty in axEnumProperties)
            {
                if (axEnumProperty.Contains("#"))
                {
                    string[] nameValue = axEnumProperty.Split('#');
                    string name = nameValue[0].Trim();
                    string value = nameValue[1].Trim();
                    // Only names defined in AotEnumProperties are handled; Enum.IsDefined matches
                    // case-sensitively, so any other property line is dropped.
                    if (Enum.IsDefined(typeof(AotEnumProperties), name))
                    {
                        AotEnumProperties enumName = (AotEnumProperties)Enum.Parse(typeof(AotEnumProperties), name);
                        switch (enumName)
                        {
                            case AotEnumProperties.Name:
                                AotObj.Attributes["Name"] = value;
                                break;
                            case AotEnumProperties.Help:
                                // A value starting with '@' is a label id: the id is kept as
                                // RawHelpText and the resolved text is stored as Help.
                                if (value.StartsWith("@"))
                                {
                                    AotObj.Attributes.Add("RawHelpText", value);
                                    value = ServerUtility.GetLabel(value, Ax);
                                }
                                AotObj.Attributes["Help"] = value;
                                break;
                            case AotEnumProperties.Label:
                                if (value.StartsWith("@"))
                                {
                                    AotObj.Attributes.Add("RawLabel", value);
                                    value = ServerUtility.GetLabel(value, Ax);
                                }
                                AotObj.Attributes["Label"] = value;
                                break;
                            case AotEnumProperties.ConfigurationKey:
                                AotObj.Attributes["ConfigurationKey"] = value;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            //Get properties of the sub-levels which are the enum fields
            int childdNodeCount = (int)aotEnum.Call("AOTChildNodeCount");
            // Declared outside the try so the outer finally can dispose whichever node is still
            // held when the loop ends or throws.
            AxaptaObject axSubNode = null;
            try
            {
                // Children are reached by AOTFirstChild and then AOTnextSibling, with the loop
                // bounded by the child count read just above.
                axSubNode = (AxaptaObject)aotEnum.Call("AOTFirstChild");
                AxaptaObject parentSubNode = null;
                for (int i = 0; i < childdNodeCount; i++)
                {
                    // Each pass moves to the sibling and then disposes the node it has just
                    // finished with, so at most two nodes are held at once.
                    try
                    {
                        AxField enumField = new AxField();
                        string axEnumFieldPropertiesStr = (string)axSubNode.Call("AOTgetProperties");
                        string[] axEnumFieldProperties = axEnumFieldPropertiesStr.Split('\n');
                        foreach (string axEnumFieldProperty in axEnumFieldProperties)
                        {
                            if (axEnumFieldProperty.Contains("#"))
                            {
                                string[] nameValue = axEnumFieldProperty.Split('#');
                                string name = nameValue[0].Trim();
                                string value = nameValue[1].Trim();
                                // Element lines are matched against AotFieldProperties, not
                                // AotEnumProperties, so only Name, Label, EnumValue and
                                // ConfigurationKey are kept.
                                if (Enum.IsDefined(typeof(AotFieldProperties), name))
                                {
                                    AotFieldProperties enumName = (AotFieldProperties)Enum.Parse(typeof(AotFieldProperties), name);
                                    switch (enumName)
                                    {
                                        case AotFieldProperties.Name:
                                            enumField.Attributes["Name"] = value;
                                            break;
                                        case AotFieldProperties.Label:
                                            if (value.StartsWith("@"))
                                            {
                                                enumField.Attributes.Add("RawLabel", value);
                                                value = ServerUtility.GetLabel(value, Ax);
                                            }
                                            enumField.Attributes["Label"] = value;
                                            break;
                                        case AotFieldProperties.EnumValue:
                                            enumField.Attributes["EnumValue"] = value;
                                            // EnumValue is parsed into the numeric Id here;
                                            // int.Parse throws on non-numeric text.
                                            enumField.Id = int.Parse(value);
                                            break;
                                        case AotFieldProperties.ConfigurationKey:
                                            enumField.Attributes["ConfigurationKey"] = value;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        // Elements for which ServerUtility.EnumValueNameToId returns 255 are
                        // skipped, but the walk still advances to the next sibling below.
                        if (ServerUtility.EnumValueNameToId(AotObj.Attributes["Name"], enumField.Attributes["Name"], Ax) != 255)
                        {
                            // With no EnumValue property, the element's position becomes its
                            // EnumValue text.
                            if (!enumField.Attributes.ContainsKey("EnumValue"))
                            {
                                enumField.Attributes["EnumValue"] = i.ToString();
                            }
                            if (!enumField.Attributes.ContainsKey("Label"))
                            {
                                // A missing Label is looked up from the enum's value through
                                // ServerUtility.EnumValueToName, falling back to the element name
                                // when that lookup is empty.
                                string labelValue = ServerUtility.EnumValueToName(AotObj.Attributes["Name"], enumField.Attributes["EnumValue"], Ax);
                                if (string.IsNullOrEmpty(labelValue))
                                {
                                    labelValue = enumField.Attributes["Name"];
                                }
                                enumField.Attributes["Label"] = labelValue;
                            }
                            AotObj.Fields.Add(enumField.Attributes["Name"], enumField);
                            AotObj.FieldsNameToId.Add(enumField.Attributes["Name"], enumField.Id);
                        }
                        // Advancing happens even for skipped elements; the finally then disposes
                        // the node that was just read.
                        parentSubNode = axSubNode;
                        axSubNode = (AxaptaObject)parentSubNode.Call("AOTnextSibling");
                    }
                    finally
                    {
                        if (parentSubNode != null)
                            parentSubNode.Dispose();
                    }
                }
            }
            finally
            {
                // Disposes the last node fetched by AOTnextSibling, which the loop never released
                // itself.
                if (axSubNode != null)
                    axSubNode.Dispose();
            }

        }

    }
}
