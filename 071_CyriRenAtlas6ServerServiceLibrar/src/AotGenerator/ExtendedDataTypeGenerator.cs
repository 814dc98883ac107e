/*
 * Reads an extended data type from the AX application object tree into EntityObj: its properties,
 * its relations and one EntityField per array element. GenerateAot first replaces
 * EntityObj.Attributes with the properties parsed from the node's "key # value" text. Unless
 * PropertiesOnly is set, it then adds the type's own relations together with field "1", and
 * afterwards fields "2", "3" and so on for the nodes under "Array Elements". Relations for each
 * node come from the AxRelationsPolicy passed to the constructor. Each relation child is parsed
 * for its Table, RelatedField and Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    class ExtendedDataTypeGenerator : BaseAotGenerator
    {
        /// <summary>
        /// Axapta Relation instance
        /// </summary>
        private AxRelationsPolicy _axAxRelagionPolicy;

        /// <summary>
        /// Initialize a new instance of ExtendedDataTypeGenerator
        /// </summary>
        /// <param name="axAxRelagionPolicy"></param>
        public ExtendedDataTypeGenerator(AxRelationsPolicy axAxRelagionPolicy)
        {
            // The policy is the only source of relation nodes. ExtractRelations calls it for the
            // type itself and for each array element.
            _axAxRelagionPolicy = axAxRelagionPolicy;
        }


        #region FUNCTIONS

        /// <summary>
        /// Override of GenerateAot.
        /// </summary>
        /// <param name="axapta">The axapta object instance</param>
        /// <param name="aotEdt">The aot Extended dataType object instance</param>
        public override void GenerateAot(Axapta axapta, AxaptaObject aotEdt, Entity entity)
        {
            base.GenerateAot(axapta, aotEdt, entity);

            // The whole Attributes collection is replaced by a new dictionary, so attributes that
            // existed before this call are discarded.
            EntityObj.Attributes = ExtractExtendedDataTypeProperties(aotEdt);

            // With PropertiesOnly set, only Attributes are filled. Relations and the fields
            // created from them are skipped.
            if (!EntityObj.PropertiesOnly)
            {
                ExtractAOTRelations(aotEdt);
                ExtractFieldRelations(aotEdt);
            }
        }

        /// <summary>
        /// Generate properties only
        /// </summary>
        /// <param name="axapta"></param>
        /// <param name="aotEdt"></param>
        /// <param name="propertiesOnly"></param>
        public override void GenerateAot(Axapta axapta, AxaptaObject aotEdt, bool propertiesOnly, Entity entity)
        {
            // The propertiesOnly flag goes to the base call, and the PropertiesOnly check below
            // reads it from EntityObj.
            base.GenerateAot(axapta, aotEdt, propertiesOnly, entity);
            EntityObj.Attributes = ExtractExtendedDataTypeProperties(aotEdt);

            if (!EntityObj.PropertiesOnly)
            {
                ExtractAOTRelations(aotEdt);
                ExtractFieldRelations(aotEdt);
            }
        }

        #endregion



        /// <summary>
        /// Function fetching the metadata properties for Extended dataType object.
        /// </summary>
        /// <param name="aotEdt"></param>
        /// <returns></returns>
        private Dictionary<string, string> ExtractExtendedDataTypeProperties(AxaptaObject aotEdt)
        {
            var dict = new Dictionary<string, string>();

            // Each line of the property text is split on '#'. The trimmed first part is matched
            // against ExtendedDataTypeProperties, and the second part becomes the value.
            var tempPros = (string)(aotEdt.Call("AOTgetProperties"));
            foreach (var prop in tempPros.Split('\n'))
            {
                if (prop.Contains("#"))
                {
                    var arry = prop.Split('#');
                    var key = arry[0].Trim();
                    var value = arry[1].Trim();

                    if (Enum.IsDefined(typeof(ExtendedDataTypeProperties), key))
                    {
                        switch ((ExtendedDataTypeProperties)Enum.Parse(typeof(ExtendedDataTypeProperties), key))
                        {
                            case ExtendedDataTypeProperties.Name:
                                dict["Name"] = value;
                                break;
                            case ExtendedDataTypeProperties.Label:
                                // An empty Label is replaced by the inherited label for
                                // EntityObj.Id. For array elements, that id is still the parent
                                // type's id.
                                if (value.Equals(string.Empty))
                                {
                                    value = ServerUtility.GetInheritedLabel(Ax, EntityObj.Id);
                                }

                                if (value.StartsWith("@"))
                                {
                                    // RawLabel is added with Add, which fails on a duplicate key.
                                    // Label and HelpText, by contrast, are written with the
                                    // indexer.
                                    dict.Add("RawLabel", value);
                                    value = ServerUtility.GetLabel(value, Ax);
                                }
                                dict["Label"] = value;
                                break;
                            case ExtendedDataTypeProperties.HelpText:

                                if (value.Equals(string.Empty))
                                {
                                    // An empty HelpText falls back to the inherited help text in
                                    // the same way as Label, and is then resolved if it is an "@"
                                    // reference.
                                    value = ServerUtility.GetInheritedHelpText(Ax, EntityObj.Id);
                                }

                                if (value.StartsWith("@"))
                                {
                                    dict.Add("RawHelpText", value);
                                    value = ServerUtility.GetLabel(value, Ax);
                                }
                                
                                dict["HelpText"] = value;
                                break;
                            case ExtendedDataTypeProperties.Extends:
                                dict["Extends"] = value;
                                break;
                            case ExtendedDataTypeProperties.ArrayLength:
                                // ArrayLength is kept as text and parsed later by
                                // ExtractAOTRelations.
                                dict["ArrayLength"] = value;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return dict;
        }

        #region AOT_Relations


        /// <summary>
        /// Function getting the relation nodes
        /// </summary>
        /// <param name="aotEdt">The AOT Extended dataType object.</param>
        internal void ExtractAOTRelations(AxaptaObject aotEdt)
        {
            // The type's relations are appended to EntityObj.Relations, and field "1" below
            // receives everything that list then holds.
            var relations = ExtractRelations(aotEdt);

            //Add relations 
            EntityObj.Relations.AddRange(relations);

            var field = new EntityField();
            foreach (var att in EntityObj.Attributes)
            {
                // Field "1" gets a copy of every attribute of the type itself.
                field.Attributes.Add(att.Key,att.Value);
            }
            field.Relations.AddRange(EntityObj.Relations);

            // The indexer needs an ArrayLength entry in Attributes, which this Dictionary does not
            // supply when the key is missing. For example, ArrayLength "3" with Name "Dimension"
            // gives the field name "Dimension[1]", while "1" or text that does not parse leaves
            // the name unchanged.
            var arrayLength = EntityObj.Attributes["ArrayLength"];
            int length;
            string array = string.Empty;
            if (int.TryParse(arrayLength, out length) && length > 1)
            {
                array = "[1]";
            }
            field.Attributes["Name"] = field.Attributes["Name"] + array;
            // Field "1" stands for the first array element, or for the whole value when the type
            // is not an array.
            EntityObj.Fields.Add("1", field);

        }

        /// <summary>
        /// Extract array element relations
        /// </summary>
        /// <param name="aotEdt"></param>
        internal void ExtractFieldRelations(AxaptaObject aotEdt)
        {
            // The "Array Elements" child holds the elements after the first. When that child is
            // absent, no further fields are added.
            using (var arrayElements = (AxaptaObject)aotEdt.Call("AOTfindChild", "Array Elements"))
            {
                if (arrayElements == null) return;

                var name = EntityObj.Attributes["Name"];

                AxaptaObject eleObj = null;
                try
                {
                    eleObj = (AxaptaObject)arrayElements.Call("AOTFirstChild");
                    AxaptaObject axaptaObj = null;
                    // Numbering starts at 2 because field "1" was already added by
                    // ExtractAOTRelations. That is why ExtractAOTRelations must run first.
                    var index = 2;
                    while (eleObj != null)
                    {
                        try
                        {
                            // Each element node is parsed with the same property reader, so its
                            // Label and HelpText can fall back to the parent type's inherited
                            // text.
                            var fieldAttributes = ExtractExtendedDataTypeProperties(eleObj);
                            var relations = ExtractRelations(eleObj);
                            var field = new EntityField();
                            field.Attributes = fieldAttributes;
                            // The element's own Name property is overwritten with the parent name
                            // plus its index. For example, the third element node gets
                            // "Dimension[4]".
                            field.Attributes["Name"] = string.Format("{0}[{1}]", name, index);
                            field.Relations = relations;
                            EntityObj.Fields.Add(index.ToString(), field);

                            // The processed node is handed to axaptaObj for disposal before the
                            // loop advances. The loop ends when AOTnextSibling returns null.
                            axaptaObj = eleObj;
                            eleObj = (AxaptaObject)axaptaObj.Call("AOTnextSibling");
                            index++;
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
                    if (eleObj != null)
                    {
                        eleObj.Dispose();
                    }
                }
            }
        }

        private List<EntityRelation> ExtractRelations(AxaptaObject aotEdt)
        {
            var relations = new List<EntityRelation>();
            // The relation container node returned by the policy is disposed when this method
            // returns.
            using (var relationNodes = _axAxRelagionPolicy.ExtractRelations(aotEdt))
            {
                var childCount = (int)relationNodes.Call("AOTChildNodeCount");
                AxaptaObject relation = null;
                try
                {
                    relation = (AxaptaObject)relationNodes.Call("AOTFirstChild");
                    AxaptaObject axaptaObj = null;
                    for (int i = 0; i < childCount; i++)
                    {
                        try
                        {
                            // Each relation child's properties are parsed, keeping only Table,
                            // RelatedField and Value.
                            var childProperties = ((string)(relation.Call("AOTgetProperties"))).Split('\n');
                            var entityRelation = new EntityRelation();
                            foreach (var p in childProperties)
                            {
                                if (p.Contains("#"))
                                {
                                    var strArry = p.Split('#');
                                    var key = strArry[0].Trim();
                                    var value = strArry[1].Trim();

                                    if (Enum.IsDefined(typeof(RelationProperties), key))
                                    {
                                        switch ((RelationProperties)Enum.Parse(typeof(RelationProperties), key))
                                        {
                                            case RelationProperties.Table:
                                                entityRelation.Attributes["Table"] = value;
                                                break;
                                            case RelationProperties.RelatedField:
                                                entityRelation.Attributes["RelatedField"] = value;
                                                break;
                                            case RelationProperties.Value:
                                                entityRelation.Attributes["Value"] = value;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }

                            // A relation is added even when none of its keys match, and then it
                            // has no attributes.
                            relations.Add(entityRelation);
                            axaptaObj = relation;
                            relation = (AxaptaObject)axaptaObj.Call("AOTnextSibling");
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
                    if (relation != null)
                    {
                        relation.Dispose();
                    }
                }
            }

            // The caller owns the returned list. The AX objects used to build it have been
            // disposed by this point.
            return relations;
        }

        #endregion
    }
}
