/*
 * Builds a temporary entity schema that describes the columns of a union query, so that a cache
 * table can be created or checked against it. BuildEntityFromQuery flattens the server queries of
 * all master queries and takes the connection and label from the first one. It then turns each
 * column into an entity field. Field columns take their name and label from the source field or
 * from the looked-up source entity field, and the five format column types fall back to fixed
 * names. Names are cleaned and made unique ignoring case. IsCacheQueryEntityIdentical fills the
 * entity map through a delegate, rebuilds the schema and compares it with an existing cache
 * entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.Query
{
    public static class CacheEntityBuilder
    {
        /// <summary>
        /// Matches any single character that is not an ASCII letter, digit or underscore, so "Sales
        /// Amount($)" becomes "SalesAmount".
        /// </summary>
        private static readonly Regex _invalidCharRegex = new Regex("[^a-zA-Z0-9_]",
                                      RegexOptions.Compiled);

        /// <summary>
        /// remove field unaccepted chars from database
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string RemoveInvalidFieldChars(string name)
        {
            // A name with no accepted characters comes back as an empty string.
            return _invalidCharRegex.Replace(name, string.Empty);
        }

        /// <summary>
        /// Attribute key under which the built entity stores the connection name of the first
        /// server query.
        /// </summary>
        private const string ConnectionKey = "Connection";

        /// <summary>
        /// Expects entities keyed first by connection name, then by data source name; a referenced
        /// connection, entity or field that is missing throws KeyNotFoundException.
        /// </summary>
        public static Entity BuildEntityFromQuery(string tableName, IUnionQuery query, Dictionary<string, Dictionary<string, Entity>> entities)
        {
            // Server queries are kept in master order, and the first one decides the entity's
            // connection and label.
            var serverQueries = query.MasterQueries.SelectMany(master => master.ServerQueries).ToList();
            var firstQuery = serverQueries.FirstOrDefault();
            if (firstQuery == null)
            {
                throw new NullReferenceException("Cache query must have at least 1 server query");
            }

            var connectionName = firstQuery.DataConnection.Name;
            // The label of the primary data source's entity is used, and the table name only when
            // that label is null; the lookup itself throws if the entity is absent.
            var entityLabel = (LookupEntity(entities, firstQuery.DataConnection.Name, firstQuery.PrimaryDataSource.Name).GetLabel()) ?? tableName;

            var resultEntity = new Entity();
            resultEntity.DsType = DataSourceType.Temporary;
            resultEntity.SetName(tableName);
            resultEntity.SetLabel(entityLabel);

            var resultFields = new List<EntityField>();

            var columns = query.Columns;

            // Ties each field used by a field column to the connection of the first server query
            // that lists it, which is needed later to look up labels for fields that lack one.
            var fieldToConnection = new Dictionary<FieldOutputField, string>();

            var fieldColumns = columns.OfType<FieldColumn>();
            foreach (var column in fieldColumns)
            {
                // A field shared by several server queries gets the connection of the first one.
                var serverQuery = serverQueries.FirstOrDefault(item => item.Fields.Contains(column.Field));
                if (serverQuery == null)
                {
                    throw new Exception(string.Format("Field column '{0}' is used but not added in query", column.Field.Key));
                }
                fieldToConnection[column.Field] = serverQuery.DataConnection.Name;
            }

            var formatColumnNames = GetFormatColumnNames();

            foreach (var column in columns)
            {
                string name;
                string label;
                string computedType = column.GetComputedType();
                bool unique = false;

                if (column is FieldColumn)
                {
                    var fieldColumn = (FieldColumn)column;
                    var field = fieldColumn.Field;

                    var fieldName = RemoveInvalidFieldChars(field.Name);

                    name = fieldName;

                    label = field.Label;

                    // The source entity is consulted only when the field carries no label of its
                    // own.
                    if (String.IsNullOrEmpty(label))
                    {
                        string fieldConnectionName;
                        if (!fieldToConnection.TryGetValue(field, out fieldConnectionName))
                        {
                            throw new KeyNotFoundException(string.Format("Connection for field column '{0}' not found", field.Key));
                        }
                        label = GetEntityField(LookupEntity(entities, fieldConnectionName, field.DsName), field.Name).GetLabel();
                    }

                    // A field grouped by is flagged unique; every other column stays non-unique.
                    unique = field.Aggregation == PCL.KnownMemberName.GroupBy;

                    // If field is already present, add alias generated for this query
                    if (IsEntityFieldExists(resultFields, name))
                    {
                        // Prefixes the data source name so the same field from two sources stays
                        // apart, e.g. a second "Id" from data source "Orders" becomes "Orders_Id".
                        name = field.DsName + "_" + fieldName;
                    }
                }
                else if (formatColumnNames.ContainsKey(column.GetType()))
                {
                    // A format column keeps its own name when set, else the default for its exact
                    // type, since the lookup compares exact types and not subclasses.
                    name = column.Name;
                    label = column.Label;
                    if (string.IsNullOrEmpty(name))
                    {
                        name = formatColumnNames[column.GetType()];
                    }
                }
                else
                {
                    // Any other column kind stops the whole build.
                    throw new Exception("Unsupported column type: " + column);
                }

                var baseName = name;
                var idx = 1;
                // Appends a counter starting at 2 until the name is free ignoring case: with "Row"
                // and "Row2" already present, another "Row" becomes "Row3".
                while (IsEntityFieldExists(resultFields, name))
                {
                    name = baseName + (++idx);
                }

                // The label falls back to the final unique name.
                label = string.IsNullOrEmpty(label) ? name : label;

                var ef = new EntityField()
                    .SetName(name)
                    .SetLabel(label)
                    .SetFieldType(computedType)
                    .SetUnique(unique)
                    .SetVisible()
                    .SetHelpText(string.Empty);

                resultFields.Add(ef);

            }

            // Fields are added in column order only after all names are settled.
            foreach (var field in resultFields)
            {
                var fieldName = field.GetName();
                resultEntity.Fields.Add(fieldName, field);
            }

            // Each field also goes into one group under the auto-report name, replacing any group
            // already stored under that name.
            var group = new EntityFieldGroup();
            group.SetName(AtlasExtensions.AUTO_REPORT);
            foreach (var field in resultFields)
            {
                group.Fields.Add(field.GetName(), field);
            }
            resultEntity.Groups[AtlasExtensions.AUTO_REPORT] = group;
            resultEntity.Attributes[ConnectionKey] = connectionName;
            return resultEntity;
        }

        private static bool IsEntityFieldExists(List<EntityField> fields, string name)
        {
            // Compares ignoring case, so "ID" and "Id" count as the same name.
            return fields.Any(f => string.Equals(f.GetName(), name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Throws when the connection is missing, or when its map is null or lacks the data source,
        /// so it never returns null.
        /// </summary>
        private static Entity LookupEntity(Dictionary<string, Dictionary<string, Entity>> entities, string connectionName,
                                           string name)
        {
            Entity entityMap = null;
            Dictionary<string, Entity> entitiesForConnection;
            if (!entities.TryGetValue(connectionName, out entitiesForConnection))
            {
                throw new KeyNotFoundException(string.Format("Connection '{0}' not found", connectionName));
            }
            if (entitiesForConnection != null)
            {
                entitiesForConnection.TryGetValue(name, out entityMap);
            }
            if (entityMap == null)
            {
                throw new KeyNotFoundException(string.Format("Entity '{0}' not found", name));
            }
            return entityMap;
        }

        /// <summary>
        /// Throws KeyNotFoundException instead of returning null when the field is missing or
        /// stored as null.
        /// </summary>
        public static EntityField GetEntityField(Entity entity, string fieldName)
        {
            EntityField fieldMap = null;
            entity.Fields.TryGetValue(fieldName, out fieldMap);
            if (fieldMap == null)
            {
                throw new KeyNotFoundException(string.Format("Field '{0}' not found in table '{1}'", fieldName, entity.GetName()));
            }
            return fieldMap;
        }

        /// <summary>
        /// Built fresh on each call; maps an exact column type to the name used when a format
        /// column has none.
        /// </summary>
        private static Dictionary<Type, string> GetFormatColumnNames()
        {
            return new Dictionary<Type, string>()
            {
                {typeof (FormatColumn), "Calculation"},
                {typeof (RankColumn), "Row"},
                {typeof (PercentageColumn), "Percentage"},
                {typeof (RunningBalanceColumn), "Balance"},
                {typeof (ManagedColumn), "Managed"}
            };
        }

        /// <summary>
        /// Supplies the source entity for a connection name and a data source name.
        /// </summary>
        public delegate Entity GetEntityByNameDelegate(string connectionName, string tableName);

        /// <summary>
        /// True only when the rebuilt entity has the same name, field count, field names and field
        /// types as the cache entity; labels, uniqueness and groups are not compared.
        /// </summary>
        public static bool IsCacheQueryEntityIdentical(IUnionQuery query, Entity cacheEntity, GetEntityByNameDelegate getEntityByName)
        {
            var tableName = cacheEntity.GetName();

            var serverQueries = query.MasterQueries.SelectMany(master => master.ServerQueries).ToList();
            var entities = new Dictionary<string, Dictionary<string, Entity>>();

            foreach (var serverQuery in serverQueries)
            {
                var connectionName = serverQuery.DataConnection.Name;

                Dictionary<string, Entity> map;
                // A connection seen before reuses its map, so each data source is fetched once per
                // connection.
                entities.TryGetValue(connectionName, out map);

                if (map == null)
                {
                    map = new Dictionary<string, Entity>();
                    entities[connectionName] = map;
                }

                foreach (var dataSource in serverQuery.DataSourcesList)
                {
                    var tName = dataSource.Name;
                    if (!map.ContainsKey(tName))
                    {
                        // Whatever the delegate returns is stored, and a null entity makes a later
                        // lookup of that data source throw.
                        var e = getEntityByName(connectionName, tName);
                        map[tName] = e;
                    }
                }
            }
            // Uses the cache entity's own name as the table name of the rebuilt schema.
            var cacheEntityFromQuery = BuildEntityFromQuery(tableName, query, entities);
            return CompareEntitySchemas(cacheEntity, cacheEntityFromQuery);
        }

        /// <summary>
        /// Matches fields by dictionary key: with equal counts, finding every key of the first
        /// entity in the second means both hold the same keys.
        /// </summary>
        private static bool CompareEntitySchemas(Entity entity1, Entity entity2)
        {
            if (!Equals(entity1.GetName(), entity2.GetName()))
            {
                return false;
            }
            if (!Equals(entity1.Fields.Count, entity2.Fields.Count))
            {
                return false;
            }
            foreach (var fieldPair in entity1.Fields)
            {
                var fieldName = fieldPair.Key;
                var field1 = fieldPair.Value;
                EntityField field2;
                entity2.Fields.TryGetValue(fieldName, out field2);
                if (field2 == null)
                {
                    return false; // no such field
                }
                if (!Equals(field1.GetName(), field2.GetName()))
                {
                    return false;
                }
                if (!Equals(field1.GetFieldType(), field2.GetFieldType()))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
