/*
 * Fills an extended data type's Aot object: the node's "name # value" property lines become
 * AotObj.Attributes, and unless PropertiesOnly is set, relations and array-element fields follow.
 * Field "1" is a copy of the type itself carrying its attributes and relations, and its name gets
 * "[1]" when ArrayLength is above 1. Further elements are read from the "Array Elements" child
 * node and keyed "2", "3" and so on. Relation nodes are located through the AxRelationsPolicy
 * passed to the constructor, and "@" label ids are resolved through ServerUtility.GetLabel.
 */
using System;
using System.Collections.Generic;

using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas40.AtlasCommon;

using CyriRen.Atlas40.AtlasCommon.AxType;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Generator for extended data type nodes; relation lookup is delegated to the policy it is
    /// given.
    /// </summary>
    class ExtendedDataTypeGenerator : BaseAotGenerator
    {
        /// <summary>
        /// Decides which node holds an extended data type's relations; ExtractRelations reads its
        /// children.
        /// </summary>
        private AxRelationsPolicy _axAxRelagionPolicy;

        public ExtendedDataTypeGenerator( AxRelationsPolicy axAxRelagionPolicy)
        {
            _axAxRelagionPolicy = axAxRelagionPolicy;
        }

        /// <summary>
        /// Properties are extracted before relations because ExtractAOTRelations copies
        /// AotObj.Attributes and reads Name and ArrayLength from them.
        /// </summary>
        public override void GenerateAot(Axapta axapta, AxaptaObject aotEdt, Aot aot)
        {
            base.GenerateAot(axapta, aotEdt, aot);

            // Replaces the whole attribute dictionary rather than merging into it.
            AotObj.Attributes = ExtractExtendedDataTypeProperties(aotEdt);
            if (!AotObj.PropertiesOnly)
            {
                ExtractAOTRelations(aotEdt);
                ExtractFieldRelations(aotEdt);
            }
        }

        /// <summary>
        /// Same steps as the other overload, but passes propertiesOnly to base, which is expected
        /// to set AotObj.PropertiesOnly before it is checked below.
        /// </summary>
        public override void GenerateAot(Axapta axapta, AxaptaObject aotEdt, bool propertiesOnly, Aot aot)
        {
            base.GenerateAot(axapta, aotEdt, propertiesOnly, aot);

            AotObj.Attributes = ExtractExtendedDataTypeProperties(aotEdt);
            if (!AotObj.PropertiesOnly)
            {
                ExtractAOTRelations(aotEdt);
                ExtractFieldRelations(aotEdt);
            }
        }

        /// <summary>
        /// Builds a fresh dictionary from the property text; only Name, Label, HelpText,
        /// ArrayLength and Extends are kept, and Enum.IsDefined matches names case-sensitively.
        /// </summary>
        private Dictionary<string, string> ExtractExtendedDataTypeProperties(AxaptaObject aotEdt)
        {
            Dictionary<string, string> aotAttributes = new Dictionary<string, string>();

            string axExtendedDataTypeMemberPropertiesStr = (string)aotEdt.Call("AOTgetProperties");
            string[] axExtendedDataTypeMemberProperties = axExtendedDataTypeMemberPropertiesStr.Split('\n');
            foreach (string axAguotProperty in axExtendedDataTypeMemberProperties)
            {
                if (axAguotProperty.Contains("#"))
                {
                    // For "Label # @ABC", name is "Label" and value "@ABC", both taken from the
                    // first two '#'-separated parts and trimmed.
                    string[] nameValue = axAguotProperty.Split('#');
                    string name = nameValue[0].Trim();
                    string value = nameValue[1].Trim();

                    if (Enum.IsDefined(typeof(AotExtendedDataTypeProperties), name))
                    {
                        AotExtendedDataTypeProperties enumName = (AotExtendedDataTypeProperties)Enum.Parse(typeof(AotExtendedDataTypeProperties), name);
                        switch (enumName)
                        {
                            case AotExtendedDataTypeProperties.Name:
                                aotAttributes["Name"] = value;
                                break;
                            case AotExtendedDataTypeProperties.Label:
                                // An empty label falls back to the inherited one for AotObj.Id;
                                // the '@' check below then applies to that inherited value as
                                // well.
                                if (value.Equals(string.Empty))
                                {
                                    value = ServerUtility.GetInheritedLabel(Ax, AotObj.Id);
                                }
                                if (value.StartsWith("@"))
                                {
                                    aotAttributes.Add("RawLabel", value);
                                    value = ServerUtility.GetLabel(value, Ax);
                                }
                                aotAttributes["Label"] = value;
                                break;
                            case AotExtendedDataTypeProperties.HelpText:
                                // Help text follows the same rule as Label: empty values are
                                // inherited first, then '@' ids are resolved while the raw id is
                                // kept as RawHelpText.
                                if (value.Equals(string.Empty))
                                {
                                    value =ServerUtility.GetInheritedHelpText(Ax, AotObj.Id);
                                }
                                if (value.StartsWith("@"))
                                {
                                    aotAttributes.Add("RawHelpText", value);
                                    value = ServerUtility.GetLabel(value, Ax);
                                }
                                aotAttributes["HelpText"] = value;
                                break;
                            // ArrayLength stays text here; ExtractAOTRelations parses it later.
                            case AotExtendedDataTypeProperties.ArrayLength:
                                aotAttributes["ArrayLength"] = value;
                                break;
                            case AotExtendedDataTypeProperties.Extends:
                                aotAttributes["Extends"] = value;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return aotAttributes;
        }

        /// <summary>
        /// Adds the type's relations to AotObj and creates field "1", which stands for the type
        /// itself or for the first element of an array type.
        /// </summary>
        internal void ExtractAOTRelations(AxaptaObject aotEdt)
        {
            List<AxRelation> axRelationList = ExtractRelations(aotEdt);
            AotObj.Relations.AddRange(axRelationList);
            //Do Index for multiple AOTs.
            AxField axArrayElement = new AxField();
            // Attributes are copied one by one, so renaming the field below leaves AotObj's own
            // Name untouched.
            foreach (KeyValuePair<string, string> kvpAttribute in AotObj.Attributes)
            {
                axArrayElement.Attributes.Add(kvpAttribute.Key, kvpAttribute.Value);
            }
            axArrayElement.Relations.AddRange(AotObj.Relations);
            string arrayLength = AotObj.Attributes["ArrayLength"];
            int arrayLengthInt = 0;
            string arrayLengthIndex = string.Empty;
            // Only a numeric ArrayLength above 1 adds an index: with Name "Amount" and ArrayLength
            // "3" the field is named "Amount[1]", while "1" or non-numeric text leaves it as
            // "Amount".
            if (int.TryParse(arrayLength, out arrayLengthInt) && arrayLengthInt > 1)
            {
                arrayLengthIndex = "[1]";
            }
            axArrayElement.Attributes["Name"] = axArrayElement.Attributes["Name"] + arrayLengthIndex;
            AotObj.Fields.Add("1", axArrayElement);
        }

        /// <summary>
        /// Adds one field per node under "Array Elements"; nothing is added when that child node is
        /// not found.
        /// </summary>
        internal void ExtractFieldRelations(AxaptaObject aotEdt)
        {
            using (AxaptaObject axArrayElements = (AxaptaObject)aotEdt.Call("AOTfindChild", "Array Elements"))
            {
                if (axArrayElements != null)
                {
                    string axFieldName = AotObj.Attributes["Name"];
                    AxaptaObject axArrayElement = null;
                    try
                    {
                        axArrayElement = (AxaptaObject)axArrayElements.Call("AOTFirstChild");
                        AxaptaObject parentSubNode = null;
                        // Numbering starts at 2 because key "1" is taken by the field built in
                        // ExtractAOTRelations, so the two keys never collide.
                        int arrayIndex = 2;
                        while (axArrayElement != null)
                        {
                            try
                            {
                                // Each element is parsed with the same property reader; an empty
                                // label there still falls back to the inheritance for AotObj.Id,
                                // the whole type.
                                Dictionary<string, string> fieldProperties = ExtractExtendedDataTypeProperties(axArrayElement);
                                List<AxRelation> relationList = ExtractRelations(axArrayElement);

                                AxField axArrayElementField = new AxField();
                                axArrayElementField.Attributes = fieldProperties;
                                // The parsed Name is overwritten with the type name plus index,
                                // e.g. "Amount[2]" for the first node under "Array Elements".
                                axArrayElementField.Attributes["Name"] = string.Format("{0}[{1}]", axFieldName, arrayIndex);
                                axArrayElementField.Relations = relationList;
                                AotObj.Fields.Add(arrayIndex.ToString(), axArrayElementField);

                                parentSubNode = axArrayElement;
                                // The loop ends when AOTnextSibling returns null; the finally then
                                // disposes the node just handled.
                                axArrayElement = (AxaptaObject)parentSubNode.Call("AOTnextSibling");
                                arrayIndex++;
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
                        // Releases whichever element node is still held if the loop stops early on
                        // an exception.
                        if (axArrayElement != null)
                            axArrayElement.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads every child of the policy-supplied relations node into an AxRelation, keeping only
        /// Table, RelatedField and Value.
        /// </summary>
        private List<AxRelation> ExtractRelations(AxaptaObject aotEdt)
        {
            List<AxRelation> relationList = new List<AxRelation>();

            // The relations node comes from the policy and is disposed here once its children have
            // been read.
            using (AxaptaObject axEdtRelations = _axAxRelagionPolicy.ExtractRelations(aotEdt))
            {
                int childdNodeCount = (int)axEdtRelations.Call("AOTChildNodeCount");
                AxaptaObject axSubNode = null;
                try
                {
                    axSubNode = (AxaptaObject)axEdtRelations.Call("AOTFirstChild");
                    AxaptaObject parentSubNode = null;
                    // Bounded by the child count, with AOTnextSibling giving the next relation
                    // node on each pass.
                    for (int i = 0; i < childdNodeCount; i++)
                    {
                        try
                        {
                            string axRelationPropertiesStr = (string)axSubNode.Call("AOTgetProperties");
                            string[] axRelationProperties = axRelationPropertiesStr.Split('\n');
                            AxRelation axRelation = new AxRelation();
                            foreach (string aotRelationProperty in axRelationProperties)
                            {
                                if (aotRelationProperty.Contains("#"))
                                {
                                    string[] nameValue = aotRelationProperty.Split('#');
                                    string name = nameValue[0].Trim();
                                    string value = nameValue[1].Trim();

                                    if (Enum.IsDefined(typeof(AotRelationProperties), name))
                                    {
                                        AotRelationProperties enumName = (AotRelationProperties)Enum.Parse(typeof(AotRelationProperties), name);
                                        switch (enumName)
                                        {
                                            case AotRelationProperties.Table:
                                                axRelation.Attributes["Table"] = value;
                                                break;
                                            case AotRelationProperties.RelatedField:
                                                axRelation.Attributes["RelatedField"] = value;
                                                break;
                                            case AotRelationProperties.Value:
                                                axRelation.Attributes["Value"] = value;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                            // A relation is added even when none of its properties matched, so the
                            // list has one entry per child node.
                            relationList.Add(axRelation);

                            // Advances first and then lets the finally dispose the node just read,
                            // keeping at most two nodes alive.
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
                    if (axSubNode != null)
                        axSubNode.Dispose();
                }
            }
            return relationList;
        }
    }
}
