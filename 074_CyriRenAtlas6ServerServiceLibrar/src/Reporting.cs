/*
 * Runs a report query as one typed-list fetch and returns its rows. The primary data source and
 * its nested child data sources are each mapped from table name to an entity type. Every output
 * field becomes a result column, defined depth-first from the root, and each child is left-joined
 * to its parent. `RunQuery` builds the columns, filters, group-by and sort, and runs the fetch
 * under impersonation or with session credentials. The recursion shares `keyToAlias` and
 * `fieldKeyToEntityField`, whose insertion order is the column index later used to read each row
 * back into the `QueryResult`.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;
using EntityType = CyriRen.Atlas.DBGeneratedCode.EntityType;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific;
using CyriRen.Atlas.DBGeneratedCode.EntityClasses;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using CyriRen.Atlas.DBGeneratedCode.RelationClasses;


namespace CyriRen.Atlas6.ServerServiceLibrary.DB
{
    internal class Reporting : IReporting
    {
        /// <summary>
        /// The owning service supplies sessions, table-to-entity mapping, metadata and connection
        /// strings for every query.
        /// </summary>
        internal Reporting(DbService service)
        {
            Service = service;
        }

        DbService Service { get; set; }

        /// <summary>
        /// If the primary data source's name has no entity mapping, the empty `QueryResult` built
        /// from the query is returned without touching the database.
        /// </summary>
        public IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            ServerSession serverSession = Service.GetServerSession(sessionId);

            // This implementation assumes that only one data source is defined, 
            // and it must be the primary data source.
            DataSource dataSource = query.PrimaryDataSource;

            QueryResult queryResult = new QueryResult(query);
            if (Service.TableNameToEntityName.ContainsKey(dataSource.Name))
            {
                string entityName = Service.TableNameToEntityName[dataSource.Name];
                // `Enum.Parse` throws if the mapped entity name is not a member of `EntityType`.
                EntityType entityType = (EntityType)Enum.Parse(typeof(EntityType), entityName);

                IEntity2 entity = GeneralEntityFactory.Create(entityType);

                Dictionary<string, string> keyToAlias = new Dictionary<string, string>();

                // Assume only one data source, and it has to be at root level
                // Use the hash of the data source key as the object alias.
                if (!keyToAlias.ContainsKey(dataSource.Key))
                {
                    // Aliases are the hash of the data source or field key, cached here so a key
                    // gets one alias. That alias is reused when the same key appears again.
                    keyToAlias.Add(dataSource.Key, CyriRen.Atlas6.Common.LicensingUtilities.MachineInfo.GenerateHash(dataSource.Key));
                }
                string objectAlias = keyToAlias[dataSource.Key];


                // Assume there is no self-reference

                Dictionary<string, IEntityField2> fieldKeyToEntityField = new Dictionary<string,IEntityField2>();

                // The column count covers the root's output fields plus every descendant's. For
                // example, 3 root fields, a child with 2 and a grandchild with 1 give 3 + (2 + 1)
                // = 6.
                ResultsetFields fields = new ResultsetFields(dataSource.OutputFields.Count + OutputFieldsCount(dataSource));

                // The group-by collection exists only when the query aggregates, so every `Add` to
                // it is guarded by `aggregation`.
                IGroupByCollection groupByClause = null;
                bool aggregation = query.HasAggregation();
                if (aggregation)
                {
                    groupByClause = new GroupByCollection();
                }
                foreach (FieldOutputField field in dataSource.OutputFields.Values)
                {
                    IEntityField2 entityField = entity.Fields[field.Name];
                    if (!keyToAlias.ContainsKey(field.Key))
                    {
                        keyToAlias.Add(field.Key, CyriRen.Atlas6.Common.LicensingUtilities.MachineInfo.GenerateHash(field.Key));
                    }
                    string fieldAlias = keyToAlias[field.Key];
                    if (field.Aggregation == Aggregation.Count)
                    {
                        // The current dictionary count is the next free column index, so each
                        // field lands at the position it was added in.
                        fields.DefineField(entityField, fieldKeyToEntityField.Count, fieldAlias, objectAlias, AggregateFunction.CountAll);
                    }
                    else if (field.Aggregation == Aggregation.Sum)
                    {
                        fields.DefineField(entityField, fieldKeyToEntityField.Count, fieldAlias, objectAlias, AggregateFunction.Sum);
                    }
                    else
                    {
                        // Without Count or Sum, the field is a plain column and must join the
                        // group-by when other columns aggregate.
                        fields.DefineField(entityField, fieldKeyToEntityField.Count, fieldAlias, objectAlias);
                        if (aggregation)
                        {
                            groupByClause.Add(entityField);
                        }
                    }

                    // Adding a field key that is already present throws, so field keys must be
                    // unique across all data sources in the tree.
                    fieldKeyToEntityField.Add(field.Key, entityField);
                }

                RelationPredicateBucket filter = new RelationPredicateBucket();

                // The root's own filter conditions go into the same bucket that will later carry
                // the child joins and their filters.
                DbUtility.AddFilterPredicateExpression(dataSource, filter, entity, objectAlias, Service.Entity(sessionId, dataSource.Name, false));

                // This recursion appends every child's columns after the root's, adds its joins
                // and filters, and extends the shared dictionaries.
                AddChildDataSourceToQuery(sessionId, entity, entityType, fields, filter, dataSource, fieldKeyToEntityField, aggregation, groupByClause, keyToAlias);

                ISortExpression sorter = new SortExpression();

                if (query.Fields != null && query.Fields.Count() > 0)
                {
                    // Fields carrying `ExcludeAsSortFields` are skipped. A field with neither
                    // ascending nor descending order adds no sort clause. Every remaining key must
                    // already have a defined column, or the lookup throws.
                    foreach (var field in query.Fields.Where(outputField => !outputField.Attributes.ContainsKey("ExcludeAsSortFields")))
                    {
                        if (field.SortOrder.Equals(SortOrder.Ascending))
                        {
                            sorter.Add((EntityField2)fieldKeyToEntityField[field.Key] | SortOperator.Ascending);
                        }
                        else if (field.SortOrder.Equals(SortOrder.Descending))
                        {
                            sorter.Add((EntityField2)fieldKeyToEntityField[field.Key] | SortOperator.Descending);
                        }
                    }
                }

                // The fetch is wrapped in a delegate so the same code can run either inside an
                // impersonation scope or with explicit credentials.
                Action<string, string> performQuery = (userName, password) =>
                {
                    using (DataAccessAdapter adapter = new DataAccessAdapter(Service.ProcessConnectionString(userName, password)))
                    {
                        DataTable dataTable = new DataTable();
                        // A limit of 0 fetches all rows and duplicates are allowed, with the
                        // group-by applied when one was built.
                        adapter.FetchTypedList(fields, dataTable, filter, 0, sorter, true, groupByClause);

                        foreach (DataRow row in dataTable.Rows)
                        {
                            queryResult.Next();
                            int index = 0;

                            // Row columns are paired with keys by position, in the dictionary's
                            // enumeration order, which must match the index each field was defined
                            // at.
                            foreach (string key in fieldKeyToEntityField.Keys)
                            {
                                object value = row[index];
                                if (value is Guid)
                                {
                                    // Guids are returned as hyphenated "D" strings.
                                    value = ((Guid)value).ToString("D");
                                }
                                // Database nulls are handed to the result as plain null.
                                if (value.Equals(DBNull.Value))
                                {
                                    value = null;
                                }
                                queryResult.Add(key, value);
                                index++;
                            }
                        }
                    }
                };

                try
                {
                    // Under impersonation the connection string gets empty credentials and the
                    // impersonated Windows identity is used. Otherwise the session's user name and
                    // password go into it.
                    if (DbUtility.RequireImpersonation(serverSession, Service.GetDataPlatform()))
                    {
                        using (new ImpersonationHelper(serverSession.Username, serverSession.Domain, serverSession.Password))
                        {
                            performQuery(string.Empty, string.Empty);
                        }
                    }
                    else
                    {
                        performQuery(serverSession.Username, serverSession.Password);
                    }

                }
                catch (Exception ex)
                {
                    // The failure is logged and rethrown with its original stack trace.
                    AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Core);
                    throw;
                }
            }

            return queryResult;
        }

        /// <summary>
        /// Recursively counts the output fields of every descendant data source, but not those of
        /// `dataSource` itself.
        /// </summary>
        private static int OutputFieldsCount(DataSource dataSource)
        {
            return dataSource.ChildDataSources.Values.Sum(childDataSource => childDataSource.OutputFields.Count + OutputFieldsCount(childDataSource));
        }

        /// <summary>
        /// Adds each child of `parentDataSource` as a left join aliased off the parent. The child's
        /// columns and filters are then added, and the method recurses into the child's own
        /// children. The parent's key must already have an alias in `keyToAlias`.
        /// </summary>
        private void AddChildDataSourceToQuery(Guid sessionId, IEntity2 parentEntity, EntityType parentEntityType, ResultsetFields fields, RelationPredicateBucket filter,
            DataSource parentDataSource, Dictionary<string, IEntityField2> fieldKeyToEntityField, bool aggregation, IGroupByCollection groupByClause, Dictionary<string, string> keyToAlias)
        {
            // Fast mapping
            var entityRelationDictionary = (from entityRelation in parentEntity.GetAllRelations()
                        select entityRelation).ToDictionary(entityRelation => entityRelation.MappedFieldName);
            // `ToDictionary` throws if two relations share a mapped field name.
            string parentAlias = keyToAlias[parentDataSource.Key];
            foreach (var childDataSource in parentDataSource.ChildDataSources.Values)
            {
                if (!keyToAlias.ContainsKey(childDataSource.Key))
                {
                    keyToAlias.Add(childDataSource.Key, CyriRen.Atlas6.Common.LicensingUtilities.MachineInfo.GenerateHash(childDataSource.Key));
                }
                string objectAlias = keyToAlias[childDataSource.Key];

                string entityName = Service.TableNameToEntityName[childDataSource.Name];
                EntityType entityType = (EntityType)Enum.Parse(typeof(EntityType), entityName);
                IEntity2 entity = GeneralEntityFactory.Create(entityType);
                string navigationName = childDataSource.ParentFieldName;

                // A child whose parent field name matches a declared relation joins through that
                // relation between the two aliases.
                if (entityRelationDictionary.ContainsKey(navigationName))
                {
                    filter.Relations.Add(entityRelationDictionary[navigationName], parentAlias, objectAlias, JoinHint.Left);
                }
                else
                {
                    // When navigation name is not found, we need to infer what DynamicRelation to use from EntityRelationships
                    CyriRen.Atlas6.Common.Metadata.EntityRelation entityRelation = Service.Entity(sessionId, parentDataSource.Name, false).Relations.First(e => e.DynamicRelation && (e.Attributes["Name"] as string) == navigationName);
                    var joinPredicate = new PredicateExpression();
                    foreach (var fieldRelationship in entityRelation.FieldRelationships)
                    {
                        IPredicate predicate;
                        // A relationship with both PK and FK compares the parent field to the
                        // child field. A PK-only one compares the parent field to a constant
                        // value. An FK-only one compares the child field to that value.
                        if (!string.IsNullOrEmpty(fieldRelationship.PkField))
                        {
                            EntityField2 entityField = parentEntity.Fields[fieldRelationship.PkField].SetObjectAlias(parentAlias);
                            if (!string.IsNullOrEmpty(fieldRelationship.FkField))
                            {
                                predicate = entityField == entity.Fields[fieldRelationship.FkField].SetObjectAlias(objectAlias);
                            }
                            else
                            {
                                // The constant is typed by the parent field's metadata `Type`
                                // attribute.
                                predicate = DbUtility.ConstructJoinPredicateWithValueType(entityField,
                                    Service.Entity(sessionId, parentDataSource.Name, false).Fields[fieldRelationship.PkField].Attributes["Type"], fieldRelationship.Value);
                            }
                        }
                        else
                        {
                            // Here the constant is typed by the child field's metadata `Type`
                            // attribute.
                            predicate = DbUtility.ConstructJoinPredicateWithValueType(entity.Fields[fieldRelationship.FkField].SetObjectAlias(objectAlias),
                                    Service.Entity(sessionId, childDataSource.Name, false).Fields[fieldRelationship.FkField].Attributes["Type"], fieldRelationship.Value);
                        }

                        // All field conditions of one relationship must hold together for the join
                        // to match.
                        joinPredicate.AddWithAnd(predicate);
                    }
                    filter.Relations.Add(new DynamicRelation(parentEntityType, JoinHint.Left, entityType, parentAlias, objectAlias, joinPredicate));

                }

                foreach (FieldOutputField field in childDataSource.OutputFields.Values)
                {
                    IEntityField2 entityField = entity.Fields[field.Name];
                    if (!keyToAlias.ContainsKey(field.Key))
                    {
                        keyToAlias.Add(field.Key, CyriRen.Atlas6.Common.LicensingUtilities.MachineInfo.GenerateHash(field.Key));
                    }
                    string alias = keyToAlias[field.Key];
                    // Child fields are never aggregated. When the query aggregates, each one is
                    // added to the group-by.
                    fields.DefineField(entityField, fieldKeyToEntityField.Count, alias, objectAlias);
                    if (aggregation)
                    {
                        groupByClause.Add(entityField);
                    }
                    fieldKeyToEntityField.Add(field.Key, entityField);
                }

                // The child's filters use its own alias, so they apply to the joined rows.
                DbUtility.AddFilterPredicateExpression(childDataSource, filter, entity, objectAlias, Service.Entity(sessionId, childDataSource.Name, false));

                // Recursing before the next sibling keeps the column order depth-first, so a
                // child's descendants come before its next sibling.
                AddChildDataSourceToQuery(sessionId, entity, entityType, fields, filter, childDataSource, fieldKeyToEntityField, aggregation, groupByClause, keyToAlias);
            }
        }
    }
}
