/*
 * Builds metadata descriptions of database tables, enums and extended data types from the
 * generated entity classes, the service's project definitions and the cache reached through
 * ServerCache.Instance. An entity lookup returns the cached description unless a refresh is asked
 * for. Otherwise it creates the generated entity and pairs it with its project definition. It then
 * turns each field into typed, labelled metadata, adds static and dynamic relations and an
 * optional AutoReport group, and caches the result. Field labels can come from extended data
 * types, and enum typing needs enum names in the cache. So ExtractEnums and ExtractInheritedTypes
 * must fill the cache before entities are built, or those fields fall back to plain names and
 * numeric types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using SD.LLBLGen.Pro.ORMSupportClasses;
using CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;

namespace CyriRen.Atlas6.ServerServiceLibrary.DB
{
    /// <summary>
    /// Keeps no metadata itself: every built or extracted result is written to and read from the
    /// cache reached through ServerCache.Instance, with DbService supplying sessions, name maps and
    /// project definitions.
    /// </summary>
    class Metadata : Atlas6.Contracts.Contract.IMetadata
    {
        internal Metadata(DbService service)
        {
            Service = service;
        }

        /// <summary>
        /// Source of the session lookup, the TableNameToEntityName map and ProjectProperties, which
        /// hold the entity, enum and inherited type definitions read below.
        /// </summary>
        private DbService Service { get; set; }

        public List<Atlas6.Common.Metadata.Entity> EntityList(Guid sessionId, bool refresh)
        {
            // Called only for its effect; the returned session is not used.
            Service.GetServerSession(sessionId);
            List<Atlas6.Common.Metadata.Entity> entityList = new List<Atlas6.Common.Metadata.Entity>();
            // Produces one entry per member of the generated EntityType enum, with the name
            // converted by DbUtility.ConvertToTableName used as both Name and Label.
            foreach (string entName in System.Enum.GetNames(typeof(Atlas.DBGeneratedCode.EntityType)))
            {
                string tableName = DbUtility.ConvertToTableName(entName);
                Atlas6.Common.Metadata.Entity newEnt = new Atlas6.Common.Metadata.Entity();
                // This list carries only names; fields, relations and labels from the project
                // definitions come from the Entity overloads.
                newEnt.Attributes.Add("Name", tableName);
                newEnt.Attributes.Add("Label", tableName);
                entityList.Add(newEnt);
            }
            return entityList;
        }

        public List<Atlas6.Common.Metadata.Entity> EnumList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public List<Atlas6.Common.Metadata.Entity> ExtendedDataTypesList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Answers from the cache when an entry exists and refresh is false; otherwise it rebuilds,
        /// but only for table names found in TableNameToEntityName, and returns null for any other
        /// name. Example: refresh true with an unknown name gives null even if the cache still
        /// holds an entry.
        /// </summary>
        public Atlas6.Common.Metadata.Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            Service.GetServerSession(sessionId);
            Atlas6.Common.Metadata.Entity returnEntity = null;
            if (Atlas6.CommonServer.ServerCache.Instance.GetEntity(tableName) != null && refresh == false)
            {
                returnEntity = Atlas6.CommonServer.ServerCache.Instance.GetEntity(tableName);
            }
            else
            {
                // This check guards the private overload, whose dictionary indexer would otherwise
                // throw KeyNotFoundException.
                if (Service.TableNameToEntityName.ContainsKey(tableName))
                    returnEntity = Entity(tableName);
            }
            return returnEntity;
        }

        /// <summary>
        /// Builds a full description for a table already known to be in TableNameToEntityName and
        /// leaves it in the cache, so later non-refresh calls reuse it.
        /// </summary>
        private Atlas6.Common.Metadata.Entity Entity(string tableName)
        {
            string entityName = Service.TableNameToEntityName[tableName];
            // Enum.Parse throws ArgumentException if the mapped entity name is not a member of
            // EntityType.
            IEntity2 entity = GeneralEntityFactory.Create((Atlas.DBGeneratedCode.EntityType)System.Enum.Parse(typeof(Atlas.DBGeneratedCode.EntityType), entityName));
            // Matches the definition by table name ignoring case; First throws
            // InvalidOperationException when no definition matches.
            EntityDefinition entDef = Service.ProjectProperties.EntityDefinitionList.First(ent => ent.Name.Equals(tableName, StringComparison.InvariantCultureIgnoreCase));
            Atlas6.Common.Metadata.Entity newEnt = new Atlas6.Common.Metadata.Entity();
            newEnt.Attributes.Add("Name", tableName);
            // Label and RawLabel fall back to the table name when the definition has no label or
            // an empty LabelValue or LabelId, checked separately for each.
            newEnt.Attributes.Add("Label", entDef.Label != null && !string.IsNullOrEmpty(entDef.Label.LabelValue) ? entDef.Label.LabelValue : tableName);
            newEnt.Attributes.Add("RawLabel", entDef.Label != null && !string.IsNullOrEmpty(entDef.Label.LabelId) ? entDef.Label.LabelId : tableName);
            newEnt.DsType = Atlas6.Common.PCL.DataSourceType.DbSource;
            // Filled by ExtractFields with the fields named in the definition's
            // DefaultReportFields, keyed by field name.
            Dictionary<string, Atlas6.Common.Metadata.EntityField> autoReportGroupFields = new Dictionary<string, Atlas6.Common.Metadata.EntityField>();
            ExtractFields(autoReportGroupFields, entDef, entity, newEnt);
            ExtractEntityRelations(entDef, entity, newEnt);
            // The AutoReport group is added only when at least one default report field was found.
            if(autoReportGroupFields.Any())
            {
                Atlas6.Common.Metadata.EntityFieldGroup autoReportGroup = new Atlas6.Common.Metadata.EntityFieldGroup();
                autoReportGroup.Attributes.Add("Name", "AutoReport");
                autoReportGroup.Attributes.Add("Label", "AutoReport");
                // A new dictionary holding the same field objects that were added to
                // newEnt.Fields.
                autoReportGroup.Fields = new Dictionary<string, Atlas6.Common.Metadata.EntityField>(autoReportGroupFields);
                newEnt.Groups.Add("AutoReport", autoReportGroup);
            }
            Atlas6.CommonServer.ServerCache.Instance.AddEntity(tableName, newEnt);
            return newEnt;
        }

        /// <summary>
        /// Walks the generated entity's fields and adds one metadata field each to entity, with
        /// label, help text, type and data source attributes, and copies default report fields into
        /// autoReportGroupFields.
        /// </summary>
        private static void ExtractFields(Dictionary<string, Atlas6.Common.Metadata.EntityField> autoReportGroupFields, EntityDefinition entDef, IEntity2 createdEntity, Atlas6.Common.Metadata.Entity entity)
        {
            foreach (EntityField2 entField in createdEntity.Fields)
            {
                // Finds the definition field by exact, case-sensitive name; First throws if a
                // generated field has no definition.
                Field entityField = entDef.Fields.First(entDefField => entDefField.Name.Equals(entField.Name));
                Atlas6.Common.Metadata.EntityField newEntField = new Atlas6.Common.Metadata.EntityField();
                newEntField.Attributes.Add("Name", entField.Name);

                string fieldLabel = null;
                string fieldLabelRaw = null;
                // Both LabelValue and LabelId must be non-empty to use the field's own label;
                // otherwise the inherited type, if any, supplies labels.
                if (entityField.Label != null && !string.IsNullOrEmpty(entityField.Label.LabelValue) && !string.IsNullOrEmpty(entityField.Label.LabelId))
                {
                    fieldLabel = entityField.Label.LabelValue;
                    fieldLabelRaw = entityField.Label.LabelId;
                }
                else if (!string.IsNullOrEmpty(entityField.InheritedType))
                {
                    if (Atlas6.CommonServer.ServerCache.Instance.GetTypeId(entityField.InheritedType) != null)
                    {
                        // The cached type id is turned into an int through ToString and int.Parse,
                        // then used to fetch the extended data type stored by
                        // ExtractInheritedTypes.
                        int typeId = int.Parse(Atlas6.CommonServer.ServerCache.Instance.GetTypeId(entityField.InheritedType).ToString());
                        Atlas6.Common.Metadata.Entity edt = Atlas6.CommonServer.ServerCache.Instance.GetExtendedDataType(typeId);
                        // ExtractInheritedTypes stores null for missing labels, so these checks
                        // leave the field label null and let the name fallback below apply.
                        if ((edt.Attributes["Label"] != null))
                        {
                            fieldLabel = edt.Attributes["Label"];
                        }
                        if ((edt.Attributes["RawLabel"] != null))
                        {
                            fieldLabelRaw = edt.Attributes["RawLabel"];
                        }
                    }
                }
                // Any label still unset falls back to the field name. Example: a field with no
                // label and no inherited type gets Label and RawLabel equal to its own name.
                if (fieldLabel == null)
                {
                    fieldLabel = entField.Name;
                }
                if (fieldLabelRaw == null)
                {
                    fieldLabelRaw = entField.Name;
                }

                newEntField.Attributes.Add("Label", fieldLabel);
                newEntField.Attributes.Add("RawLabel", fieldLabelRaw);
                newEntField.Attributes.Add("HelpText", entField.Name);
                newEntField.Attributes.Add("RawHelpText", entField.Name);

                // Int and short, nullable or not, become Enum only when EnumType names an enum the
                // cache knows; otherwise Integer for int or Int16 for short. Example: a short?
                // field whose EnumType is not cached gets Int16.
                if (entField.DataType == typeof(int) || entField.DataType == typeof(short) || entField.DataType == typeof(int?) || entField.DataType == typeof(short?))
                {
                    if (!string.IsNullOrEmpty(entityField.EnumType))
                    {
                        if (Atlas6.CommonServer.ServerCache.Instance.GetEnumIdBasedOnEnumName(entityField.EnumType) != null)
                        {
                            newEntField.Attributes.Add("Type", "Enum");
                            newEntField.Attributes.Add("EnumType", entityField.EnumType);
                        }
                        else
                        {
                            newEntField.Attributes.Add("Type", entField.DataType == typeof(int) || entField.DataType == typeof(int?) ? "Integer" : "Int16");
                        }
                    }
                    else
                    {
                        newEntField.Attributes.Add("Type", entField.DataType == typeof(int) || entField.DataType == typeof(int?) ? "Integer" : "Int16");
                    }
                }
                else if (entField.DataType == typeof(long) || entField.DataType == typeof(long?))
                {
                    // Long fields follow the same Enum rule, with Int64 as the fallback type.
                    if (!string.IsNullOrEmpty(entityField.EnumType))
                    {
                        if (Atlas6.CommonServer.ServerCache.Instance.GetEnumIdBasedOnEnumName(entityField.EnumType) != null)
                        {
                            newEntField.Attributes.Add("Type", "Enum");
                            newEntField.Attributes.Add("EnumType", entityField.EnumType);
                        }
                        else
                        {
                            newEntField.Attributes.Add("Type", "Int64");
                        }
                    }
                    else
                    {
                        newEntField.Attributes.Add("Type", "Int64");
                    }
                }
                else if (entField.DataType == typeof(decimal) || entField.DataType == typeof(double) || entField.DataType == typeof(decimal?) || entField.DataType == typeof(double?))
                {
                    // Decimal and double, nullable or not, both map to Real.
                    newEntField.Attributes.Add("Type", "Real");
                }
                else if (entField.DataType == typeof(DateTime) || entField.DataType == typeof(DateTime?))
                {
                    // The .NET type cannot tell a date column from a date-time column, so a
                    // DataAccessAdapter is opened per such field to read the database type name;
                    // only "Date", compared ignoring case, gives Date.
                    using (DataAccessAdapter adapter = new DataAccessAdapter())
                    {
                        string dbDataType = string.Empty;
                        dbDataType = adapter.GetDbTypeName(entField);
                        if (String.Equals("Date", dbDataType, StringComparison.InvariantCultureIgnoreCase))
                        {
                            newEntField.Attributes.Add("Type", "Date");
                        }
                        else
                        {
                            newEntField.Attributes.Add("Type", "DateTime");
                        }
                    }
                }
                else if (entField.DataType == typeof(TimeSpan) || entField.DataType == typeof(TimeSpan?))
                {
                    newEntField.Attributes.Add("Type", "Time");
                }
                else if (entField.DataType == typeof(Guid) || entField.DataType == typeof(Guid?))
                {
                    newEntField.Attributes.Add("Type", "Guid");
                }
                else
                {
                    // Every type not matched above, including string, maps to String.
                    newEntField.Attributes.Add("Type", "String");
                }
                // Relies on Entity(string) having set the entity's Name attribute before this
                // method runs.
                newEntField.Attributes.Add("DataSourceId", entity.Attributes["Name"]);
                newEntField.Attributes.Add("DataSourceKey", entity.Key);
                entity.Fields.Add(newEntField.Attributes["Name"], newEntField);

                // Names are compared case-sensitively; entityField.Name equals entField.Name
                // because of the earlier match.
                if (entDef.DefaultReportFields != null && entDef.DefaultReportFields.Any(defaultField => defaultField.Name.Equals(entityField.Name)))
                {
                    autoReportGroupFields.Add(newEntField.Attributes["Name"], newEntField);
                }
            }
        }

        /// <summary>
        /// Adds relations from the generated entity first, then dynamic ones from the project
        /// definition, each naming the table at its other end.
        /// </summary>
        private static void ExtractEntityRelations(EntityDefinition entDef, IEntity2 createdEntity, Atlas6.Common.Metadata.Entity entity)
        {
            foreach (IEntityRelation relation in createdEntity.GetAllRelations())
            {
                Atlas6.Common.Metadata.EntityRelation newEntRel = new Atlas6.Common.Metadata.EntityRelation();
                newEntRel.Attributes.Add("Name", relation.MappedFieldName);
                // Takes the far side of the relation: the FK side when this entity is the PK side,
                // else the PK side, reading the first field's containing object name.
                string endTable = relation.StartEntityIsPkSide ? relation.GetFKEntityFieldCore(0).ContainingObjectName : relation.GetPKEntityFieldCore(0).ContainingObjectName;
                // Drops the last six characters of the containing object name. Example:
                // "OrderEntity" becomes "Order"; a name shorter than six characters makes Remove
                // throw ArgumentOutOfRangeException.
                newEntRel.Attributes.Add("Table", endTable.Remove(endTable.Length - 6));
                entity.Relations.Add(newEntRel);
            }
            if (entDef.EntityRelationships != null)
            {
                foreach (var relationship in entDef.EntityRelationships)
                {
                    // Relations from the project definition are flagged DynamicRelation and name
                    // their end table directly, with no suffix trimming.
                    Atlas6.Common.Metadata.EntityRelation newEntRel = new Atlas6.Common.Metadata.EntityRelation { DynamicRelation = true };
                    newEntRel.Attributes.Add("Name", relationship.Name);
                    newEntRel.Attributes.Add("Table", relationship.End);
                    entity.Relations.Add(newEntRel);

                    // The list is assigned after the relation was added to entity.Relations, and
                    // the items added below still appear there through the same object.
                    newEntRel.FieldRelationships = new List<Atlas6.Common.Metadata.FieldRelationship>();
                    foreach (var fieldRelations in relationship.FieldRelationships)
                    {
                        Atlas6.Common.Metadata.FieldRelationship newFieldRelationships = new Atlas6.Common.Metadata.FieldRelationship();
                        // A PkField wins over a fixed Value, so Value is copied only when PkField
                        // is empty; FkField is copied independently of both.
                        if (!string.IsNullOrEmpty(fieldRelations.PkField))
                        {
                            newFieldRelationships.PkField = fieldRelations.PkField;
                        }
                        else if (!string.IsNullOrEmpty(fieldRelations.Value))
                        {
                            newFieldRelationships.Value = fieldRelations.Value;
                        }
                        if (!string.IsNullOrEmpty(fieldRelations.FkField))
                        {
                            newFieldRelationships.FkField = fieldRelations.FkField;
                        }
                        newEntRel.FieldRelationships.Add(newFieldRelationships);
                    }
                }
            }
        }

        /// <summary>
        /// Reads only from the cache, so results depend on ExtractEnums having run.
        /// </summary>
        public Atlas6.Common.Metadata.Entity Enum(Guid sessionId, int enumId)
        {
            Service.GetServerSession(sessionId);
            return Atlas6.CommonServer.ServerCache.Instance.GetEnum(enumId);
        }

        public Atlas6.Common.Metadata.Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            throw new NotImplementedException();
        }

        public Atlas6.Common.Metadata.Entity View(Guid sessionId, string viewName, bool refresh)
        {
            throw new NotImplementedException();
        }

        public Atlas6.Common.Metadata.Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            throw new NotImplementedException();
        }

        public int EnumNameToId(Guid sessionId, string enumName)
        {
            // No session lookup here; the cached id is parsed through ToString, so a name the
            // cache does not know produces an exception instead of a number.
            return int.Parse(Atlas6.CommonServer.ServerCache.Instance.GetEnumIdBasedOnEnumName(enumName).ToString());
        }

        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            throw new NotImplementedException();
        }

        public int TypeNameToId(Guid sessionId, string typeName)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads every enum definition into the cache by id and registers a name-to-id entry, which
        /// ExtractFields uses to decide whether a numeric field is typed Enum.
        /// </summary>
        internal void ExtractEnums()
        {
            if (Service.ProjectProperties.EnumDefinitionList != null)
            {
                foreach (var enumDefinition in Service.ProjectProperties.EnumDefinitionList)
                {
                    Atlas6.Common.Metadata.Entity enumEntity = new Atlas6.Common.Metadata.Entity { Id = enumDefinition.Id };
                    enumEntity.Attributes["Name"] = enumDefinition.Name;
                    // Enum and enum value labels fall back to their names, unlike inherited types,
                    // which store null.
                    enumEntity.Attributes["Label"] = enumDefinition.Label != null && !string.IsNullOrEmpty(enumDefinition.Label.LabelValue) ? enumDefinition.Label.LabelValue : enumDefinition.Name;
                    enumEntity.Attributes["RawLabel"] = enumDefinition.Label != null && !string.IsNullOrEmpty(enumDefinition.Label.LabelId) ? enumDefinition.Label.LabelId : enumDefinition.Name;
                    Atlas6.CommonServer.ServerCache.Instance.AddEnum(enumEntity.Id, enumEntity);
                    Atlas6.CommonServer.ServerCache.Instance.AddEnumIdBasedOnEnumName(enumEntity.Attributes["Name"], enumEntity.Id);
                    foreach (var enumValueDefinition in enumDefinition.EnumValues)
                    {
                        Atlas6.Common.Metadata.EntityField enumField = new Atlas6.Common.Metadata.EntityField();
                        enumField.Attributes["Name"] = enumValueDefinition.Name;
                        enumField.Attributes["Label"] = enumValueDefinition.Label != null && !string.IsNullOrEmpty(enumValueDefinition.Label.LabelValue) ? enumValueDefinition.Label.LabelValue : enumValueDefinition.Name;
                        enumField.Attributes["RawLabel"] = enumValueDefinition.Label != null && !string.IsNullOrEmpty(enumValueDefinition.Label.LabelId) ? enumValueDefinition.Label.LabelId : enumValueDefinition.Name;
                        // The numeric value is stored as its string form, since attributes hold
                        // strings.
                        enumField.Attributes["EnumValue"] = enumValueDefinition.EnumValue.ToString();
                        enumEntity.Fields.Add(enumField.Attributes["Name"], enumField);
                    }
                }
            }
        }

        /// <summary>
        /// Caches each inherited type as an extended data type by id and registers its name-to-id
        /// entry; ExtractFields uses both to look up field labels.
        /// </summary>
        internal void ExtractInheritedTypes()
        {
            if (Service.ProjectProperties.InheritedTypeList != null)
            {
                foreach (var inheritedType in Service.ProjectProperties.InheritedTypeList)
                {
                    Atlas6.Common.Metadata.Entity edtEntity = new Atlas6.Common.Metadata.Entity { Id = inheritedType.Id };
                    edtEntity.Attributes["Name"] = inheritedType.Name;
                    // Missing labels are stored as null so that ExtractFields can detect them and
                    // fall back to the field name.
                    edtEntity.Attributes["Label"] = inheritedType.Label != null && !string.IsNullOrEmpty(inheritedType.Label.LabelValue) ? inheritedType.Label.LabelValue : null;
                    edtEntity.Attributes["RawLabel"] = inheritedType.Label != null && !string.IsNullOrEmpty(inheritedType.Label.LabelId) ? inheritedType.Label.LabelId : null;
                    Atlas6.CommonServer.ServerCache.Instance.AddExtendedDataType(edtEntity.Id, edtEntity);
                    Atlas6.CommonServer.ServerCache.Instance.AddTypeId(edtEntity.Attributes["Name"], edtEntity.Id);
                }
            }
        }
    }
}
