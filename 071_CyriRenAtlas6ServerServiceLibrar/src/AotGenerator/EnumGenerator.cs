/*
 * Reads one enum's metadata from the AX application object tree into EntityObj: the enum's name,
 * labels, help and configuration key go into its Attributes, and each enum value becomes an
 * EntityField. GenerateAot runs the base step and then picks one of two extraction paths based on
 * the platform version. The SysDictEnum path asks the dictionary API for each property and value
 * by position. The AX4 path parses the "key # value" text from AOTgetProperties and walks the
 * child nodes one sibling at a time. Both paths register every value in Fields and in
 * FieldsNameToId under the value's Name.
 */
using System;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    class EnumGenerator : BaseAotGenerator
    {
        /// <summary>
        /// Generate Enum 
        /// </summary>
        /// <param name="axapta"></param>
        /// <param name="aotEnum"></param>
        public override void GenerateAot(Axapta axapta, AxaptaObject aotEnum, Entity entity)
        {
            base.GenerateAot(axapta, aotEnum, entity);

            // The AX_Metadata platform reads raw AOT property text; every other platform uses the
            // SysDictEnum dictionary class.
            if (AtlasServerService.Version() == DataPlatform.AX_Metadata)
                AX4_ExtractEnumProperties(aotEnum);
            else
                ExtractEnumProperties(axapta, aotEnum);
        }

        #region Enum

        private void ExtractEnumProperties(Axapta axapta, AxaptaObject aotEnum)
        {
            // The enum's numeric id is looked up from its tree node name, and that id is needed to
            // construct SysDictEnum.
            var aotName = (string)aotEnum.Call("treeNodeName");
            var enumNumber = (int)axapta.CallStaticClassMethod("Global", "enumName2Id", aotName);

            // The using block disposes the SysDictEnum proxy after all values are read, so every
            // call that needs it must stay inside the block.
            using (var axENum = axapta.CreateAxaptaObject("SysDictEnum", enumNumber))
            {
                EntityObj.Attributes["Name"] = aotName;

                // RawLabel keeps the unresolved label reference and is stored only when labelLabel
                // returns an "@" reference. Label below holds the text that label() returns.
                var tempObj = (string)axENum.Call("labelLabel");
                if (!string.IsNullOrEmpty(tempObj) && tempObj.StartsWith("@"))
                {
                    EntityObj.Attributes.Add("RawLabel", tempObj);
                }

                tempObj = (string)axENum.Call("label");
                if (!string.IsNullOrEmpty(tempObj))
                {
                    EntityObj.Attributes["Label"] = tempObj;
                }

                tempObj = (string)axENum.Call("helpLabelId");
                if (!string.IsNullOrEmpty(tempObj) && tempObj.StartsWith("@"))
                {
                    EntityObj.Attributes.Add("RawHelpText", tempObj);
                }

                tempObj = (string)axENum.Call("help");
                if (!string.IsNullOrEmpty(tempObj))
                {
                    EntityObj.Attributes["Help"] = tempObj;
                }

                // The configuration key id is stored as its decimal string, so a key id of 0 is
                // stored as "0".
                tempObj = string.Format("{0}", (int)axENum.Call("configurationKeyId"));
                if (!string.IsNullOrEmpty(tempObj))
                {
                    EntityObj.Attributes["ConfigurationKey"] = tempObj;
                }

                /******************* Read Enum field's properties **************************/
                int childCount = (int)aotEnum.Call("AOTChildNodeCount");
                // The loop count comes from the AOT node's child count, and each position from 0
                // to childCount - 1 is passed as the index to the SysDictEnum index2 calls.
                for (int index = 0; index < childCount; index++)
                {
                    var enumField = new EntityField();

                    tempObj = (string)axENum.Call("index2Symbol", index);
                    if (!string.IsNullOrEmpty(tempObj))
                    {
                        enumField.Attributes["Name"] = tempObj;
                    }

                    tempObj = (string)axENum.Call("index2Label", index);
                    if (!string.IsNullOrEmpty(tempObj))
                    {
                        enumField.Attributes["Label"] = tempObj;

                        tempObj = (string)axENum.Call("index2LabelId", index);
                        // A raw label id is kept only when it is an "@" reference that differs
                        // from the label text already resolved for this value.
                        if (!string.IsNullOrEmpty(tempObj) && tempObj != enumField.Attributes["Label"] && tempObj.StartsWith("@"))
                        {
                            enumField.Attributes.Add("RawLabel", tempObj);
                        }
                    }
                    else
                    {
                        // Without label text, the value's Name is also used as its Label.
                        enumField.Attributes["Label"] = enumField.Attributes["Name"];
                    }

                    // EnumValue holds the value that index2Value returns, which can differ from
                    // its position. For example, position 2 may carry value 10, and then both
                    // EnumValue and Id are 10.
                    tempObj = string.Format("{0}", (int)axENum.Call("index2Value", index));
                    if (!string.IsNullOrEmpty(tempObj))
                    {
                        enumField.Attributes["EnumValue"] = tempObj;
                        enumField.Id = int.Parse(tempObj);
                    }
                    else
                    {
                        enumField.Attributes["EnumValue"] = index.ToString();
                        enumField.Id = index;
                    }

                    tempObj = string.Format("{0}", (int)axENum.Call("index2ConfigurationKey", index));
                    if (!string.IsNullOrEmpty(tempObj))
                    {
                        enumField.Attributes["ConfigurationKey"] = tempObj;
                    }

                    // Both collections are keyed by the value's Name, and FieldsNameToId maps that
                    // name to the numeric Id set above.
                    EntityObj.Fields.Add(enumField.Attributes["Name"], enumField);
                    EntityObj.FieldsNameToId.Add(enumField.Attributes["Name"], enumField.Id);
                }
            }
        }

        private void AX4_ExtractEnumProperties(AxaptaObject aotEnum)
        {
            #region Enum Properties

            // Each property line has the form "Key # Value". For example, "  Label   #  Open "
            // gives the key "Label" and the value "Open". Lines without '#' are skipped, and any
            // text after a second '#' is dropped.
            var enumProperties = (string)(aotEnum.Call("AOTgetProperties"));
            foreach (var p in enumProperties.Split('\n'))
            {
                if (p.Contains("#"))
                {
                    var strArry = p.Split('#');
                    var key = strArry[0].Trim();
                    var value = strArry[1].Trim();

                    // Only keys that exactly match an AotEnumProperties member are handled.
                    // Enum.IsDefined compares names case-sensitively, so other lines are ignored.
                    if (Enum.IsDefined(typeof(AotEnumProperties), key))
                    {
                        switch ((AotEnumProperties)Enum.Parse(typeof(AotEnumProperties), key))
                        {
                            case AotEnumProperties.Name:
                                EntityObj.Attributes["Name"] = value;
                                break;
                            case AotEnumProperties.Label:
                                // An "@" label reference is kept as RawLabel and is resolved to
                                // text through ServerUtility.GetLabel before it is stored as
                                // Label.
                                if (value.StartsWith("@"))
                                {
                                    EntityObj.Attributes.Add("RawLabel", value);
                                    value = ServerUtility.GetLabel(value, Ax);
                                }

                                EntityObj.Attributes["Label"] = value;
                                break;
                            case AotEnumProperties.Help:
                                if (value.StartsWith("@"))
                                {
                                    EntityObj.Attributes.Add("RawHelpText", value);
                                    value = ServerUtility.GetLabel(value, Ax);
                                }

                                EntityObj.Attributes["Help"] = value;
                                break;
                            case AotEnumProperties.ConfigurationKey:
                                EntityObj.Attributes["ConfigurationKey"] = value;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            #endregion

            #region Enum Value Properties

            // The child count fixes how many siblings are visited. Because the enum's own
            // properties are parsed first, the Name that the value lookups below depend on is
            // already set.
            var childCount = (int)aotEnum.Call("AOTChildNodeCount");
            AxaptaObject eNumField = null;
            try
            {
                eNumField = (AxaptaObject)aotEnum.Call("AOTFirstChild");
                AxaptaObject axaptaObj = null;
                for (var i = 0; i < childCount; i++)
                {
                    try
                    {
                        var enumField = new EntityField();
                        var childProperties = (string)eNumField.Call("AOTgetProperties");
                        foreach (var p in childProperties.Split('\n'))
                        {
                            if (p.Contains("#"))
                            {
                                var strArry = p.Split('#');
                                var key = strArry[0].Trim();
                                var value = strArry[1].Trim();

                                if (Enum.IsDefined(typeof(AotFieldProperties), key))
                                {
                                    switch ((AotFieldProperties)Enum.Parse(typeof(AotFieldProperties), key))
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

                        // Values whose name lookup against the enum's Name returns byte.MaxValue
                        // are left out of Fields and FieldsNameToId.
                        if (ServerUtility.EnumValueNameToId(EntityObj.Attributes["Name"], enumField.Attributes["Name"], Ax) != byte.MaxValue)
                        {
                            if (!enumField.Attributes.ContainsKey("EnumValue"))
                            {
                                // Without an explicit EnumValue the position is used for both
                                // EnumValue and Id.
                                enumField.Attributes["EnumValue"] = i.ToString();
                                enumField.Id = i;
                            }

                            // When the properties give no Label, the text is looked up from the
                            // enum name and EnumValue. If that lookup is empty, the value's Name
                            // is used.
                            if (!enumField.Attributes.ContainsKey("Label"))
                            {
                                var tempLabel = ServerUtility.EnumValueToName(EntityObj.Attributes["Name"], enumField.Attributes["EnumValue"], Ax);
                                if (string.IsNullOrEmpty(tempLabel))
                                {
                                    tempLabel = enumField.Attributes["Name"];
                                }

                                enumField.Attributes["Label"] = tempLabel;
                            }

                            EntityObj.Fields.Add(enumField.Attributes["Name"], enumField);
                            EntityObj.FieldsNameToId.Add(enumField.Attributes["Name"], enumField.Id);
                        }

                        // The current node is moved into axaptaObj before advancing, so the inner
                        // finally disposes the node just processed while eNumField holds the next
                        // sibling.
                        axaptaObj = eNumField;
                        eNumField = (AxaptaObject)axaptaObj.Call("AOTnextSibling");
                    }
                    finally
                    {
                        if (axaptaObj != null)
                        {
                            axaptaObj.Dispose();
                        }
                    }
                }
            }
            finally
            {
                // Disposes whichever node eNumField still holds when the loop ends or an exception
                // leaves it.
                if (eNumField != null)
                {
                    eNumField.Dispose();
                }
            }

            #endregion
        }

        #endregion
    }
}
