/*
 * Turns Microsoft CRM entity metadata into Atlas metadata entities and serves part of the
 * IMetadata contract for a CRM data source. CRMEntityToAtlasEntity names and labels the entity,
 * then ExtractFields maps each readable attribute to a typed Atlas field and ExtractRelation
 * copies the many-to-one relationships, and the finished entity is stored in the shared
 * ServerCache. Enum definitions for booleans and option sets are built by addBoolean and
 * addEnumulation and registered in ServerCache both by id and by name, and EnumNameToId reads that
 * name index back. The instance methods either delegate to the CrmService property or throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Contracts.Contract;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using CyriRen.Atlas6.Common.PCL;

using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Metadata;
using Entity = CyriRen.Atlas6.Common.Metadata.Entity;


namespace CyriRen.Atlas6.ServerServiceLibrary.CRM
{
    class MetaData : IMetadata
    {
        /// <summary>
        /// The CrmService that EntityList, EnumList and Entity forward to; those methods need it to
        /// be set before they are called.
        /// </summary>
        CrmService Service { get; set; }

        /// <summary>
        /// List of all entities in Crm from metaData cache
        /// </summary>
        public List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            // The refresh flag is passed through unchanged, so any cache handling happens inside
            // CrmService.EntityList.
            return Service.EntityList(sessionId, refresh); 
        }

        /// <summary>
        /// We handle EnumList as user defined enum since its possible to have synonim in CRM
        /// </summary>
        public List<Common.Metadata.Entity> EnumList(Guid sessionId)
        {
            // Returns the same list as EntityList with refresh forced to false, so enums are
            // served as the cached entity list.
            return Service.EntityList(sessionId, false);
        }


        public List<Common.Metadata.Entity> ExtendedDataTypesList(Guid sessionId)
        {
            // Throws on every call; this provider offers no extended data types.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Entity based on entity name. (It can be either real atlas entity or virtual entity)
        /// </summary>
        public Common.Metadata.Entity Entity(Guid sessionId, string tableName, Boolean refresh)
        {
            // Forwards the name and the refresh flag unchanged to CrmService.Entity.
            return Service.Entity(sessionId, tableName, refresh);
        }





        /// <summary>
        /// Builds the Atlas entity in a fixed order: name and label, data source type, fields,
        /// relations, and then it is stored in ServerCache under the CRM logical name. The same
        /// instance is cached and returned, so later changes by the caller are visible through the
        /// cache.
        /// </summary>
        public static CyriRen.Atlas6.Common.Metadata.Entity CRMEntityToAtlasEntity(Microsoft.Xrm.Sdk.Metadata.EntityMetadata crmEntity)
        {
            var atlasEntity = new Entity();

            atlasEntity.Attributes.Add("Name", crmEntity.LogicalName);
            // The first localized display label is used when one exists, otherwise the logical
            // name, e.g. an entity with no labels gets Label equal to its logical name.
            atlasEntity.Attributes.Add("Label", (crmEntity.DisplayName.LocalizedLabels.Count() > 0) ? crmEntity.DisplayName.LocalizedLabels[0].Label : crmEntity.LogicalName);
            atlasEntity.DsType = Common.PCL.DataSourceType.CRM;
            ExtractFields(crmEntity, atlasEntity);
            ExtractRelation(crmEntity, atlasEntity);
            CyriRen.Atlas6.CommonServer.ServerCache.Instance.AddEntity(crmEntity.LogicalName, atlasEntity);

            return atlasEntity;
        }

        /// <summary>
        /// Produces light summary copies carrying only Id, Name and Label, without fields or
        /// relations, in the same order as the input list.
        /// </summary>
        public static List<Common.Metadata.Entity> AtlasEntityListToTableList(List<Common.Metadata.Entity> AtlasEnties)
        {
            var atlasEntities = new List<Common.Metadata.Entity>();
            foreach (var tableItem in AtlasEnties)
            {
                Common.Metadata.Entity m_tableAtlasEntity = new Entity();
                m_tableAtlasEntity.Id = tableItem.Id;
                m_tableAtlasEntity.Attributes.Add("Name", tableItem.Attributes["Name"]);
                m_tableAtlasEntity.Attributes.Add("Label", tableItem.Attributes["Label"]);
                atlasEntities.Add(m_tableAtlasEntity);
            }
            return atlasEntities;
        }


        static void ExtractFields(Microsoft.Xrm.Sdk.Metadata.EntityMetadata crmEntity, Common.Metadata.Entity atlasEntity)
        {
            // Virtual attributes are filtered out here, and the rest are handled alphabetically by
            // logical name, so the order of Fields follows the logical names.
            foreach (Microsoft.Xrm.Sdk.Metadata.AttributeMetadata attribute in crmEntity.Attributes.Where(r => r.AttributeType != AttributeTypeCode.Virtual).OrderBy(r => r.LogicalName))
            {

                // A null IsValidForRead counts as false, so attributes with unknown readability
                // are left out.
                if (attribute.IsValidForRead.GetValueOrDefault())
                {
                    var atlasField = new Common.Metadata.EntityField();
                    if (attribute.AttributeType != null)
                    {
                        AttributeTypeCode? type = attribute.AttributeType;
                        // A continue inside this switch applies to the foreach loop, so the
                        // skipped types listed first never reach the common attributes below and
                        // produce no field at all.
                        switch (type)
                        {
                            case AttributeTypeCode.Customer:
                                continue;
                            case AttributeTypeCode.Owner:
                                continue;
                            case AttributeTypeCode.PartyList:
                                continue;
                            case AttributeTypeCode.CalendarRules:
                                continue;
                            case AttributeTypeCode.Virtual:
                                continue;
                            case AttributeTypeCode.ManagedProperty:
                                continue;
                            case AttributeTypeCode.EntityName:
                                continue;
                            case AttributeTypeCode.Integer:
                                atlasField.Attributes.Add("Type", "Integer");
                                break;
                            case AttributeTypeCode.BigInt:
                                atlasField.Attributes.Add("Type", "Int64");
                                break;
                            case AttributeTypeCode.Boolean:
                                atlasField.Attributes.Add("Type", "Enum");
                                atlasField.Attributes.Add("EnumType", "Boolean");
                                // The first boolean attribute met registers the shared Boolean
                                // enum; its return value is not used here.
                                addBoolean(attribute as BooleanAttributeMetadata);                               
                                break;
                            case AttributeTypeCode.DateTime:
                                atlasField.Attributes.Add("Type", "DateTime");
                                break;
                            case AttributeTypeCode.Lookup:
                            case AttributeTypeCode.Uniqueidentifier:
                                atlasField.Attributes.Add("Type", "Guid");
                                if (attribute.AttributeType == AttributeTypeCode.Lookup)
                                {
                                    // A lookup keeps the logical name of its first target entity.
                                    var lookupTargets = (attribute as LookupAttributeMetadata).Targets;
                                    // Only the first target entity is recorded; with no targets
                                    // the EntityReference attribute is still added, holding null.
                                    atlasField.Attributes.Add("EntityReference", lookupTargets != null && lookupTargets.Length > 0 ? lookupTargets[0] : null);
                                }
                                break;
                            case AttributeTypeCode.String:
                                atlasField.Attributes.Add("Type", "String");
                                break;
                            case AttributeTypeCode.Decimal:
                            case AttributeTypeCode.Double:
                            case AttributeTypeCode.Money:
                                atlasField.Attributes.Add("Type", "Real");
                                if (attribute.AttributeType == AttributeTypeCode.Money)
                                {
                                    // Money keeps the Atlas type Real, and the extra CrmType tag
                                    // is what tells money fields apart from decimals and doubles.
                                    atlasField.Attributes.Add("CrmType", "Money");
                                }
                                break;
                            case AttributeTypeCode.Memo:
                                atlasField.Attributes.Add("Type", "VarString");
                                break;
                            case AttributeTypeCode.Picklist:
                            case AttributeTypeCode.State:
                            case AttributeTypeCode.Status:
                                atlasField.Attributes.Add("Type", "Enum");
                                // The enum is referred to by the option set name, matching the
                                // Name that addEnumulation registers in ServerCache.
                                atlasField.Attributes.Add("EnumType", (attribute as EnumAttributeMetadata).OptionSet.Name);
                                break;
                            default:
                                //unsupported type!?
                                break;
                        }
                    }
                    // These attributes are added for every kept attribute, including those with a
                    // null AttributeType or a type hitting the default branch, which therefore
                    // have no Type attribute.
                    atlasField.Attributes.Add("Name", attribute.LogicalName);
                    atlasField.Attributes.Add("Label", attribute.DisplayName.LocalizedLabels.Count() == 0 ? attribute.LogicalName : attribute.DisplayName.LocalizedLabels[0].Label);
                    atlasField.Attributes.Add("HelpText", attribute.LogicalName);
                    // DataSourceId and DataSourceKey both hold the owning entity's logical name.
                    atlasField.Attributes.Add("DataSourceId", crmEntity.LogicalName);
                    atlasField.Attributes.Add("DataSourceKey", crmEntity.LogicalName);
                    // Stored as the string form of a bool, so a null IsValidForUpdate gives
                    // "False".
                    atlasField.Attributes.Add("AllowEdit",attribute.IsValidForUpdate.GetValueOrDefault().ToString());
                    atlasEntity.Fields.Add(atlasField.Attributes["Name"], atlasField);
                }
            }
        }

        /// <summary>
        /// Creates the shared Boolean enum only when no enum named Boolean is registered yet, and
        /// returns it; when it already exists nothing is built and null is returned. Its labels and
        /// values come from whichever boolean attribute triggers the first call.
        /// </summary>
        internal static CyriRen.Atlas6.Common.Metadata.Entity addBoolean(BooleanAttributeMetadata booleanAttribute)
        {          
            Common.Metadata.Entity atlasEnumEntity=null; 
            if(ServerCache.Instance.GetEnumIdBasedOnEnumName("Boolean")== null)
            {
                atlasEnumEntity = new Entity();
                // Every boolean field points at this one enum under the fixed id 1.
                atlasEnumEntity.Id = 1; //const id for  boolean
                atlasEnumEntity.Attributes["Name"] = "Boolean";
                atlasEnumEntity.Attributes["Label"] = "Boolean";
                // The enum is registered both by id and by name; the name check above relies on
                // the name entry to stop a second registration.
                ServerCache.Instance.AddEnum(atlasEnumEntity.Id, atlasEnumEntity);             
                ServerCache.Instance.AddEnumIdBasedOnEnumName(atlasEnumEntity.Attributes["Name"], atlasEnumEntity.Id);

                var booleanOptionSet = booleanAttribute.OptionSet;
                var atlasField = new Common.Metadata.EntityField();
                // Options are keyed and named by the user-localized label, and EnumValue holds the
                // option's integer value as a string; the True option is added before the False
                // option.
                atlasField.Attributes["Name"] = booleanOptionSet.TrueOption.Label.UserLocalizedLabel.Label;
                atlasField.Attributes["Label"] = booleanOptionSet.TrueOption.Label.UserLocalizedLabel.Label;
                atlasField.Attributes["EnumValue"] = booleanOptionSet.TrueOption.Value.Value.ToString();
                atlasEnumEntity.Fields.Add(atlasField.Attributes["Name"], atlasField);

                atlasField = new Common.Metadata.EntityField();
                atlasField.Attributes["Name"] = booleanOptionSet.FalseOption.Label.UserLocalizedLabel.Label;
                atlasField.Attributes["Label"] = booleanOptionSet.FalseOption.Label.UserLocalizedLabel.Label;
                atlasField.Attributes["EnumValue"] = booleanOptionSet.FalseOption.Value.Value.ToString();
                atlasEnumEntity.Fields.Add(atlasField.Attributes["Name"], atlasField);

            }
            return atlasEnumEntity;         
        }


        /// <summary>
        /// Registers an option set as an Atlas enum under the given id, unless an enum with the
        /// same name already exists, in which case nothing happens.
        /// </summary>
        internal static void addEnumulation(OptionSetMetadataBase enumOptionSet, int id)
        {
            if (!(enumOptionSet is BooleanOptionSetMetadata || enumOptionSet is OptionSetMetadata))
                return; //only data collcections that can be represent as atlas Enum not state nor status

            if(ServerCache.Instance.GetEnumIdBasedOnEnumName(enumOptionSet.Name)== null) //not added already
            {
                var atlasEnumEntity = new Entity();
                atlasEnumEntity.Id = id;
                atlasEnumEntity.Attributes["Name"] = enumOptionSet.Name;
                // Label falls back to the option set name when it has no localized display label.
                atlasEnumEntity.Attributes["Label"] = enumOptionSet.DisplayName.LocalizedLabels.Count() == 0 ? enumOptionSet.Name : enumOptionSet.DisplayName.LocalizedLabels[0].Label;
                ServerCache.Instance.AddEnum(atlasEnumEntity.Id, atlasEnumEntity);             
                ServerCache.Instance.AddEnumIdBasedOnEnumName(atlasEnumEntity.Attributes["Name"], atlasEnumEntity.Id);
                // atlasFields add items
                System.Collections.Generic.Dictionary<int, string> options = null;
                if (enumOptionSet is BooleanOptionSetMetadata)
                {
                    BooleanOptionSetMetadata bOptions = enumOptionSet as BooleanOptionSetMetadata;
                    options = new Dictionary<int, string>();
                    // Boolean option sets list False before True, so the Fields order differs from
                    // addBoolean.
                    options.Add(bOptions.FalseOption.Value.Value, bOptions.FalseOption.Label.UserLocalizedLabel.Label);
                    options.Add(bOptions.TrueOption.Value.Value, bOptions.TrueOption.Label.UserLocalizedLabel.Label);
                }
                else
                    if (enumOptionSet is OptionSetMetadata)
                    {
                        // Ordinary option sets are sorted by value and keyed by it, using each
                        // option's user-localized label as the text.
                        options = (enumOptionSet as OptionSetMetadata).Options.ToList().OrderBy(r => r.Value).ToDictionary(key => key.Value.Value, option => option.Label.UserLocalizedLabel.Label);
                    }
                
                foreach(var option in options)
                    {
                        var atlasField = new Common.Metadata.EntityField();
                        atlasField.Attributes["Name"] = option.Value;
                        atlasField.Attributes["Label"] = option.Value;
                        atlasField.Attributes["EnumValue"] = option.Key.ToString();
                        // Labels become keys, so a repeated label gets its value prefixed instead:
                        // with options 3 "Other" and 7 "Other", the second is stored under
                        // "7.Other", while its Name attribute stays "Other".
                        if (atlasEnumEntity.Fields.ContainsKey(option.Value))
                            atlasEnumEntity.Fields.Add(option.Key.ToString() + "." + option.Value, atlasField);
                        else
                            atlasEnumEntity.Fields.Add(option.Value, atlasField);
                    }
            }
        }

        /// <summary>
        /// Extract the relations from the entity metadata and add them to the atlasEntity that is returned to the client.
        /// </summary>
        /// <param name="crmEntity"></param>
        static void ExtractRelation(Microsoft.Xrm.Sdk.Metadata.EntityMetadata crmEntity, Common.Metadata.Entity atlasEntity)
        {
            //order relations by SchemaName
            foreach (OneToManyRelationshipMetadata otoRelation in crmEntity.ManyToOneRelationships.OrderBy(r => r.SchemaName))
            {
                // A relationship is dropped only when it joins an entity to itself on the same
                // attribute; all others are kept, in SchemaName order.
                if (!otoRelation.ReferencingEntity.Equals(otoRelation.ReferencedEntity) ||
                    !otoRelation.ReferencingAttribute.Equals(otoRelation.ReferencedAttribute))
                {
                    var atlasRelation = new Common.Metadata.EntityRelation();
                    // Field is the referencing attribute on this entity, while Table and
                    // RelatedField name the referenced entity and its attribute.
                    atlasRelation.Attributes.Add("Name", otoRelation.SchemaName);
                    atlasRelation.Attributes.Add("Field", otoRelation.ReferencingAttribute);
                    atlasRelation.Attributes.Add("Table", otoRelation.ReferencedEntity);
                    atlasRelation.Attributes.Add("RelatedField", otoRelation.ReferencedAttribute);
                    atlasEntity.Relations.Add(atlasRelation);
                }
            }
        }

        /// <summary>
        /// Enum
        /// </summary>
        public Common.Metadata.Entity Enum(Guid sessionId, int enumId)
        {
            // Throws on every call; single enums cannot be fetched by id from this provider.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Extended data type
        /// </summary>
        public Common.Metadata.Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// View
        /// </summary>
        public Common.Metadata.Entity View(Guid sessionId, string viewName, bool refresh)
        {
            // Throws on every call; views are not offered for CRM.
            throw new NotSupportedException();
        }

        /// <summary>
        /// We will get Main only based on EntityName.
        /// </summary>
        public Common.Metadata.Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enum name To id
        /// </summary>
        /// <param name="sessionId">ServerSession identifier</param>
        /// <param name="enumName">Enum name</param>
        /// <returns>id</returns>
        public int EnumNameToId(Guid sessionId, string enumName)
        {            
            // The name must already be registered through addBoolean or addEnumulation; the cached
            // id is turned into text and parsed back to an int.
            return int.Parse(ServerCache.Instance.GetEnumIdBasedOnEnumName(enumName).ToString());                        
        }

        /// <summary>
        /// Get id for an enum value name
        /// </summary>
        /// <param name="sessionId">ServerSession identifier</param>
        /// <param name="enumName">Enum name</param>
        /// <param name="enumValueName">Enum value string</param>
        /// <returns>id</returns>
        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            // Throws on every call, like the other unsupported lookups below.
            throw new NotSupportedException();
        }

        public int TypeNameToId(Guid sessionId, string typeName)
        {
            throw new NotSupportedException();
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            throw new NotSupportedException();
        }
    }


}
