/*
 * Fluent helpers that read and write metadata entities, fields, field groups and relations through
 * their string Attributes dictionaries, plus helpers for queries whose results go to a local
 * cache. Setters write a fixed key and return the same object so calls chain. Getters use
 * TryGetValue and return null when the key is absent. CreateLocalCacheEntity links the two halves:
 * it reshapes a query's columns to match a cache entity's fields, then describes the reshaped
 * query as a new Entity built with these setters.
 */
using System;
using System.ServiceModel;
using System.Security;
using System.Linq;
using System.ServiceModel.Description;
using System.Collections.Generic;

using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.Extensions;

using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.Extensions
{
    public static class AtlasExtensions
    {
        #region Metadata Extensions 

        public static readonly string AUTO_REPORT = "AutoReport";

        #region Entity extensions
        public static Entity SetName(this Entity entity, string groupName)
        {
            // The indexer overwrites any earlier name, whatever the parameter is called.
            entity.Attributes["Name"] = groupName;
            return entity;
        }

        public static Entity SetDsType(this Entity entity, DataSourceType type)
        {
            entity.DsType = type;
            return entity;
        }

        public static Entity SetLabel(this Entity entity, string name)
        {
            entity.Attributes["Label"] = name;
            return entity;
        }

        public static string GetLabel(this Entity entity)
        {
            string label;
            // TryGetValue leaves label null when the key is missing, so callers cannot tell a
            // missing label from a null one.
            entity.Attributes.TryGetValue("Label", out label);
            return label;
        }

        public static string GetName(this Entity entity)
        {
            string name;
            entity.Attributes.TryGetValue("Name", out name);
            return name;
        }

        /// <summary>
        /// Creates Fields on first use with a case-insensitive comparer, so "Qty" and "QTY"
        /// collide. Add throws ArgumentException on a duplicate name and ArgumentNullException when
        /// the field has no Name attribute.
        /// </summary>
        public static Entity AddField(this Entity entity, EntityField entityField)
        {
            if (entity.Fields == null)
            {
                entity.Fields = new Dictionary<string, EntityField>(StringComparer.OrdinalIgnoreCase);
            }

            entity.Fields.Add(entityField.GetName(), entityField);
            return entity;
        }

        #endregion

        #region EntityField extensions

        public static string GetName(this EntityField entityField)
        {
            string name;
            entityField.Attributes.TryGetValue("Name", out name);
            return name;
        }

        public static string GetLabel(this EntityField entityField)
        {
            string label;
            entityField.Attributes.TryGetValue("Label", out label);
            return label;
        }

        public static string GetFieldType(this EntityField entityField)
        {
            string fieldType;
            entityField.Attributes.TryGetValue("Type", out fieldType);
            return fieldType;
        }


        public static EntityField SetUnique(this EntityField entityField, bool isUnique)
        {
            // Stored as "True" or "False" from bool.ToString(), which GetUnique parses back.
            entityField.Attributes["UniqueField"] = isUnique.ToString();
            return entityField;
        }

        /// <summary>
        /// Returns false when the key is missing or the text is not a boolean. TryParse accepts
        /// "true" or "false" in any letter case.
        /// </summary>
        public static bool GetUnique(this EntityField entityField)
        {
            string uniqueText;
            bool isUnique = false;
            if (entityField.Attributes.TryGetValue("UniqueField", out uniqueText))
            {
                Boolean.TryParse(uniqueText, out isUnique);
            }
            return isUnique;
        }

        public static EntityField SetFieldType(this EntityField entityField, string type)
        {
            entityField.Attributes["Type"] = type;
            return entityField;
        }

        public static EntityField SetName(this EntityField entityField, string groupName)
        {
            entityField.Attributes["Name"] = groupName;
            return entityField;
        }

        public static EntityField SetEnumType(this EntityField entityField, string enumType)
        {
            entityField.Attributes["EnumType"] = enumType;
            return entityField;
        }

        public static EntityField SetLabel(this EntityField entityField, string name)
        {
            entityField.Attributes["Label"] = name;
            return entityField;
        }

        public static EntityField SetHelpText(this EntityField entityField, string helpText)
        {
            entityField.Attributes["HelpText"] = helpText;
            return entityField;
        }

        public static EntityField SetVisible(this EntityField entityField)
        {
            entityField.Attributes["Visible"] = "Yes";
            return entityField;
        }

        public static EntityField SetDataSourceId(this EntityField axField, string dsId)
        {
            axField.Attributes["DataSourceId"] = dsId;
            return axField;
        }
        public static string GetHelpText(this Field outputField)
        {
            string helpText;
            outputField.Attributes.TryGetValue("HelpText", out helpText);
            return helpText;
        }

        public static Field SetFieldType(this Field field, string type)
        {
            field.Attributes["Type"] = type;
            return field;
        }

        public static EntityFieldGroup SetName(this EntityFieldGroup entityFieldGroup, string groupName)
        {
            entityFieldGroup.Attributes["Name"] = groupName;
            return entityFieldGroup;
        }

        /// <summary>
        /// This is not an extension method. It compares the field's Name property, not its
        /// attributes, ignoring case, and Name must be non-null.
        /// </summary>
        public static bool IsDataAreaIdField(Field field)
        {
            return field.Name.Equals("DataAreaId", StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region EntityRelation

        public static EntityRelation SetRelationName(this EntityRelation entityRelation, string relationName)
        {
            entityRelation.Attributes["Name"] = relationName;
            return entityRelation;
        }

        /// <summary>
        /// Uses the indexer, so unlike the other getters this throws KeyNotFoundException when no
        /// name has been set.
        /// </summary>
        public static string GetRelationName(this EntityRelation entityRelation)
        {
            return entityRelation.Attributes["Name"];
        }

        /// <summary>
        /// Returns void, so unlike the other setters it cannot be chained.
        /// </summary>
        public static void SetRelatedTableName(this EntityRelation entityField, string relatedTableName)
        {
            entityField.Attributes["Table"] = relatedTableName;
        }

        #endregion

        #region Local data cache extensions

        /// <summary>
        /// True only when the query presents into a cache and at least one of its server queries
        /// has a local data connection. Any stops at the first match.
        /// </summary>
        public static bool IsLocalCache(this ClientQuery query)
        {
            return query.Presentation is CachePresentation && query.GetServerQueries().Any(server => server.DataConnection.IsLocal);
        }

        /// <summary>
        /// Iterator that flattens each master query's server queries in order. A null query yields
        /// an empty sequence, and nothing is read until the result is enumerated.
        /// </summary>
        public static IEnumerable<IServerQuery> GetServerQueries(this ClientQuery query)
        {
            if (query != null)
            {
                foreach (IServerQuery server in query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
                {
                    yield return server;
                }
            }
        }

        /// <summary>
        /// Flattens the data sources of every server query. A null query yields an empty sequence.
        /// </summary>
        public static IEnumerable<DataSource> GetDataSources(this ClientQuery query)
        {
            if (query != null)
            {
                foreach (DataSource source in query.GetServerQueries().SelectMany(server => server.DataSourcesList))
                {
                    yield return source;
                }
            }
        }

        /// <summary>
        /// The local table name is kept in RefersTo, and GetLocalTable reads the same property
        /// back.
        /// </summary>
        public static DataSource SetLocalTable(this DataSource ds, string listObjectName)
        {
            ds.RefersTo = listObjectName;
            return ds;
        }

        public static string GetLocalTable(this DataSource ds)
        {
            return ds.RefersTo;
        }

        /// <summary>
        /// Returns null when either argument is null. Otherwise the primary master query needs at
        /// least one server query, because First() throws on none, and cacheEntity.Fields must be
        /// set.
        /// </summary>
        public static Entity CreateLocalCacheEntity(this Entity cacheEntity, ClientQuery query)
        {
            if (cacheEntity == null || query == null)
            {
                return null;
            }
            UnionQuery union = query.UnionQuery;
            IMasterQuery masterQuery = union.PrimaryMasterQuery;

            IServerQuery serverQuery = masterQuery.ServerQueries.First();
            DataSource ds = serverQuery.PrimaryDataSource;

            // Only field columns can be matched against cache fields; other column kinds are
            // ignored here and are lost when the union's columns are cleared below.
            List<FieldColumn> unionColumns = union.Columns.OfType<FieldColumn>().ToList();
            List<FieldColumn> newFieldColumns = new List<FieldColumn>();

            foreach (EntityField cacheField in cacheEntity.Fields.Values)
            {
                string fieldName = cacheField.GetName();
                string fieldLabel = cacheField.GetLabel();

                // Matches in this order: column Name equals the field name, then column Name
                // equals the field label, then column Label equals the field name, then column
                // Label equals the field label. All comparisons are case-sensitive. Example: a
                // cache field named Qty with label Quantity takes a column named Quantity before a
                // column labelled Qty.
                FieldColumn column = unionColumns.Find(item => item.Name.Equals(fieldName)) ??
                    unionColumns.Find(item => item.Name.Equals(fieldLabel));

                if (column == null)
                {
                    column = unionColumns.Find(item => item.Label.Equals(fieldName)) ??
                        unionColumns.Find(item => item.Label.Equals(fieldLabel));
                }

                if (column == null) // need to add new field
                {
                    // A cache field with no matching column gets a new output field on the primary
                    // data source and a new column that points to it.
                    FieldOutputField field = FieldOutputField.Create(ds, fieldName, fieldLabel, cacheField.GetFieldType());
                    ds.AddField(field);
                    column = Column.CreateFieldColumn(serverQuery, field, 0);
                }

                // Columns are collected in the order Fields.Values enumerates, and that order
                // becomes the query's column order.
                newFieldColumns.Add(column);
            }

            // Clearing all three lists and then re-adding leaves the union, the master query and
            // the data source holding exactly the matched or new columns. A field added above is
            // removed here and added back only once below.
            union.Columns.Clear();
            masterQuery.Columns.Clear();
            ds.OutputFields.Clear();

            foreach (FieldColumn column in newFieldColumns)
            {
                ds.AddField(column.Field);
                masterQuery.Columns.Add(column);
                union.Columns.Add(column);
            }

            // Describes the reshaped query as a buffered temporary entity, with the label falling
            // back to the data source name.
            Entity queryEntity = new Entity().SetName(ds.Name).SetLabel(ds.Label ?? ds.Name).SetDsType(DataSourceType.BufferedTemporary);

            // Reads serverQuery.Fields after the rebuild, so the entity lists the reshaped fields.
            // The loop variable's type means any field that is not a FieldOutputField throws
            // InvalidCastException.
            foreach (FieldOutputField field in serverQuery.Fields)
            {
                EntityField axField = new EntityField().SetName(field.Name).SetLabel(field.Label ?? field.Name).SetFieldType(field.GetComputedType());
                // This needs new Entity() to leave Fields non-null, because the lazy creation in
                // AddField is bypassed here. A repeated name throws.
                queryEntity.Fields.Add(axField.GetName(), axField);
            }

            return queryEntity;
        }

        #endregion
        #endregion
    }
}
