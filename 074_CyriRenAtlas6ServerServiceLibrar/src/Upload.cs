/*
 * Applies a batch of uploaded query results to the database inside one RepeatableRead transaction,
 * returning one TransactionLog per result in input order. UploadData picks the connection style
 * from the session, then runs each result through insert, update, delete or delete-then-insert
 * according to its query type. The helpers share the adapter and write counts and per-row error
 * messages into the result's log. Any exception inside a helper is logged and rethrown, so the
 * caller's catch rolls back the whole batch and zeroes every count while keeping the error
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.AtlasType;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific;
using CyriRen.Atlas.DBGeneratedCode.EntityClasses;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using CyriRen.Atlas.DBGeneratedCode.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using EntityType = CyriRen.Atlas.DBGeneratedCode.EntityType;

namespace CyriRen.Atlas6.ServerServiceLibrary.DB
{
    /// <summary>
    /// Wraps a DbService and uses it to look up sessions, connection strings, table-to-entity name
    /// mappings and entity metadata.
    /// </summary>
    internal class Upload : IUpload
    {
        internal Upload(DbService service)
        {
            Service = service;
        }

        private DbService Service { get; set; }

        /// <summary>
        /// Returns normally even when the batch fails, so callers must inspect the logs: after a
        /// rollback every count is zero and the failing result's log holds the exception message.
        /// </summary>
        public List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            List<TransactionLog> logList = new List<TransactionLog>();
            var session = Service.GetServerSession(sessionId);
            // Decides between running under the session's Windows identity with an
            // empty-credential connection string, or connecting with the session's own username
            // and password.
            var requireImpersonation = DbUtility.RequireImpersonation(session, Service.GetDataPlatform());

            // The same per-result loop is run by both connection branches, so all results share
            // one adapter and one transaction.
            Action<DataAccessAdapter> action = (llblAdapter) =>
            {
                foreach (QueryResult data in dataList)
                {
                    TransactionLog transactionLog = new TransactionLog();
                    // The log is added before processing, so a query type matching no case still
                    // yields an empty log and the list stays aligned with dataList.
                    logList.Add(transactionLog);

                    switch (data.ServerQuery.QueryType)
                    {
                        case QueryType.Add:
                            InsertRecords(session, llblAdapter, data, data.ServerQuery.PrimaryDataSource, transactionLog);
                            break;
                        case QueryType.Merge:
                            // Merge deletes every row matched by the data source filter and then
                            // inserts the uploaded rows, with both steps counted in the same log.
                            DeleteRecords(session, llblAdapter, data, data.ServerQuery.PrimaryDataSource, transactionLog);
                            InsertRecords(session, llblAdapter, data, data.ServerQuery.PrimaryDataSource, transactionLog);
                            break;
                        case QueryType.Upload:
                            UpdateRecords(session, llblAdapter, data, data.ServerQuery.PrimaryDataSource, transactionLog);
                            break;
                        case QueryType.Remove:
                            DeleteRecords(session, llblAdapter, data, data.ServerQuery.PrimaryDataSource, transactionLog);
                            break;
                    }
                }
            };

            if (requireImpersonation)
            {
                // The impersonation scope encloses the adapter, so the connection is opened and
                // used under the session's identity.
                using (new ImpersonationHelper(session.Username, session.Domain, session.Password))
                {
                    using (var adapter = new DataAccessAdapter(Service.ProcessConnectionString(string.Empty, string.Empty)))
                    {
                        adapter.StartTransaction(IsolationLevel.RepeatableRead, "StartTransaction");

                        try
                        {
                            action(adapter);
                            adapter.Commit();
                        }
                        catch (Exception)
                        {
                            // Counts are zeroed because the rollback undoes anything the helpers
                            // already counted, including results processed before the failing one.
                            foreach (var transactionLog in logList)
                            {
                                transactionLog.InsertedRecords = 0;
                                transactionLog.UpdatedRecords = 0;
                                transactionLog.DeletedRecords = 0;
                            }

                            adapter.Rollback();
                        }
                        finally
                        {
                            adapter.Dispose();
                        }
                    }
                }
            }
            else
            {
                using (var adapter = new DataAccessAdapter(Service.ProcessConnectionString(session.Username, session.Password)))
                {
                    adapter.StartTransaction(IsolationLevel.RepeatableRead, "StartTransaction");

                    try
                    {
                        action(adapter);
                        adapter.Commit();
                    }
                    catch (Exception)
                    {
                        foreach (var transactionLog in logList)
                        {
                            transactionLog.InsertedRecords = 0;
                            transactionLog.UpdatedRecords = 0;
                            transactionLog.DeletedRecords = 0;
                        }

                        adapter.Rollback();
                    }
                    finally
                    {
                        adapter.Dispose();
                    }
                }
            }

            return logList;
        }

        /// <summary>
        /// Creates one new entity per uploaded row and saves it immediately; InsertedRecords counts
        /// successful saves before any rollback.
        /// </summary>
        private void InsertRecords(ServerSession session, DataAccessAdapter adapter, IQueryResult data, DataSource dataSource, TransactionLog transactionLog)
        {
            try
            {
                string entityTypeString = Service.TableNameToEntityName[dataSource.Name];
                // Enum.Parse throws if the mapped name is not an EntityType member, which aborts
                // the batch through the rethrow below.
                EntityType entityType = (EntityType)Enum.Parse(typeof(EntityType), entityTypeString);
                // The reader is reset because Merge has already used the same result before this
                // method runs.
                data.InitReader();

                while (data.Read())
                {
                    IEntity2 entity = GeneralEntityFactory.Create(entityType);

                    foreach (string outputField in dataSource.OutputFields.Keys)
                    {
                        // Keys of OutputFields are the result's column names, while the query
                        // field's Name is the entity field name used for the write.
                        FieldOutputField outputQueryField = data.ServerQuery.GetField(outputField);
                        var originalValue = data.GetValue(outputField);
                        // First throws if the entity has no field with that name, which also ends
                        // up rolling back the whole batch.
                        entity.SetNewFieldValue(outputQueryField.Name, ConvertUploadValue(entity.Fields.First(field => field.Name == outputQueryField.Name), originalValue));
                    }

                    adapter.SaveEntity(entity);
                    transactionLog.InsertedRecords++;
                }
            }
            catch (Exception e)
            {
                // The message is recorded against the result's index before rethrowing so it
                // survives the rollback.
                transactionLog.AddErrorMessage(data.Index, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Updates existing rows by matching each uploaded row against the fetched entities on
        /// every output field flagged UniqueField; rows that match zero or several entities are
        /// logged and skipped rather than aborting the batch.
        /// </summary>
        private void UpdateRecords(ServerSession session, DataAccessAdapter adapter, IQueryResult data, DataSource dataSource, TransactionLog transactionLog)
        {
            try
            {
                string entityTypeString = Service.TableNameToEntityName[dataSource.Name];
                EntityType entityType = (EntityType)Enum.Parse(typeof(EntityType), entityTypeString);
                IEntity2 emptyEntity = GeneralEntityFactory.Create(entityType);

                RelationPredicateBucket queryParameters = new RelationPredicateBucket();
                MachineInfo.GenerateHash(dataSource.Key);
                // The fetch uses the same data source filter as deletes, so only rows inside that
                // filter can be matched.
                DbUtility.AddFilterPredicateExpression(dataSource, queryParameters, emptyEntity, null, Service.Entity(session.Id, dataSource.Name, false));

                IEntityCollection2 entityCol = new EntityCollection(emptyEntity.GetEntityFactory());
                adapter.FetchEntityCollection(entityCol, queryParameters);

                List<FieldOutputField> uniqueFieldKeys = new List<FieldOutputField>();

                foreach (var outputField in dataSource.OutputFields.Values)
                {
                    // A field takes part in matching only when its UniqueField attribute parses as
                    // true; a value that is not "True" or "False" makes bool.Parse throw.
                    if (outputField.Attributes.ContainsKey("UniqueField") && bool.Parse(outputField.Attributes["UniqueField"]))
                    {
                        uniqueFieldKeys.Add(outputField);
                    }
                }

                if (uniqueFieldKeys.Count == 0)
                {
                    // With no unique fields nothing is updated and no exception is raised, so the
                    // transaction still commits.
                    transactionLog.AddErrorMessage(data.Index, "At least one unique field is required.");
                }
                else
                {
                    data.InitReader();
                    List<IEntity2> entityList = new List<IEntity2>();

                    // Copies the fetched entities into a list once so each uploaded row can be
                    // matched against all of them; the work grows with uploaded rows times fetched
                    // rows.
                    for (int i = 0; i < entityCol.DefaultView.Count; i++)
                    {
                        entityList.Add(entityCol[i]);
                    }

                    while (data.Read())
                    {
                        List<IEntity2> matchedEntityList =
                            entityList.Where(r => IsmatchedEntity(r, uniqueFieldKeys, data)).ToList();

                        // Exactly one match is required: for example two fetched rows sharing the
                        // uploaded key value produce "More than 1 unique record" and neither is
                        // changed.
                        if (matchedEntityList.Count == 1)
                        {
                            IEntity2 updateEntity = matchedEntityList[0];

                            foreach (var outputField in dataSource.OutputFields)
                            {
                                // Every output field is overwritten, including the unique fields
                                // used for the match, each converted to the target field's type.
                                updateEntity.SetNewFieldValue(outputField.Value.Name,
                                    ConvertUploadValue(
                                        updateEntity.Fields.First(field => field.Name == outputField.Value.Name),
                                        data.GetValue(outputField.Key)));
                            }

                            adapter.SaveEntity(updateEntity);
                            transactionLog.UpdatedRecords++;
                        }
                        else if (matchedEntityList.Count == 0)
                        {
                            transactionLog.AddErrorMessage(data.Index, "No matching record");
                        }
                        else
                        {
                            transactionLog.AddErrorMessage(data.Index, "More than 1 unique record");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                transactionLog.AddErrorMessage(data.Index, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns true only if every filter key matches: the uploaded value is converted to the
        /// entity field's type and compared with Equals on the field's current value, and a null
        /// current value never matches.
        /// </summary>
        private bool IsmatchedEntity(IEntity2 updateEntity, List<FieldOutputField> filterKeys, IQueryResult data)
        {
            bool isMatched = true;
            Dictionary<string, IEntityFieldCore> filterKeyFieldDict = new Dictionary<string, IEntityFieldCore>();

            List<string> filterNameList = filterKeys.Select(r => r.Name).ToList();
            // Collects the entity's fields whose names appear among the filter keys so each key
            // can be looked up by name.
            updateEntity.Fields.ToList().ForEach(entityField =>
            {
                if (filterNameList.Contains(entityField.Name))
                    filterKeyFieldDict.Add(entityField.Name, entityField);
            });

            foreach (FieldOutputField filterKey in filterKeys)
            {
                // A filter key with no entity field of the same name makes this lookup throw
                // KeyNotFoundException.
                var value = ConvertUploadValue(filterKeyFieldDict[filterKey.Name], data.GetValue(filterKey.Key));
                isMatched = isMatched && filterKeyFieldDict[filterKey.Name].CurrentValue != null && filterKeyFieldDict[filterKey.Name].CurrentValue.Equals(value);
            }

            return isMatched;
        }

        /// <summary>
        /// Converts an uploaded value to the CLR type of the target entity field, checking the
        /// non-nullable and nullable form of each type; any other type passes through unchanged.
        /// </summary>
        private object ConvertUploadValue(IEntityFieldCore dbField, object originalValue)
        {
            object uploadValue;

            if (dbField.DataType == typeof(short) || dbField.DataType == typeof(short?))
            {
                // Convert.ToInt16 and the following numeric conversions throw on text that cannot
                // be parsed or that overflows, for example 40000 for a short.
                uploadValue = Convert.ToInt16(originalValue);
            }
            else if (dbField.DataType == typeof(int) || dbField.DataType == typeof(int?))
            {
                uploadValue = Convert.ToInt32(originalValue);
            }
            else if (dbField.DataType == typeof(long) || dbField.DataType == typeof(long?))
            {
                uploadValue = Convert.ToInt64(originalValue);
            }
            else if (dbField.DataType == typeof(double) || dbField.DataType == typeof(double?))
            {
                uploadValue = Convert.ToDouble(originalValue);
            }
            else if (dbField.DataType == typeof(byte) || dbField.DataType == typeof(byte?))
            {
                // The value is taken as a string and passed through int before narrowing, so "200"
                // gives 200 while "300" makes Convert.ToByte throw an OverflowException.
                uploadValue = Convert.ToByte(Convert.ToInt32(originalValue as string));
            }
            else if (dbField.DataType == typeof(Guid) || (dbField.DataType == typeof(Guid?) && originalValue != null))
            {
                uploadValue = new Guid(originalValue as string);
            }
            else if (dbField.DataType == typeof(decimal) || dbField.DataType == typeof(decimal?))
            {
                uploadValue = Convert.ToDecimal(originalValue);
            }
            else if (dbField.DataType == typeof(TimeSpan) || dbField.DataType == typeof(TimeSpan?))
            {
                Time t = originalValue as Time;

                if (t != null)
                {
                    // The Time value is converted to an int count of seconds, so a Time converting
                    // to 90 gives 00:01:30.
                    uploadValue = TimeSpan.FromSeconds((int)t);
                }
                else
                {
                    // Anything that is not a Time, including null, is written as a database null.
                    uploadValue = DBNull.Value;
                }
            }
            else
            {
                uploadValue = originalValue;
            }

            return uploadValue;
        }

        /// <summary>
        /// Deletes every row matched by the data source filter in one statement, independent of the
        /// uploaded rows themselves.
        /// </summary>
        private void DeleteRecords(ServerSession session, DataAccessAdapter adapter, IQueryResult data, DataSource dataSource, TransactionLog transactionLog)
        {
            try
            {
                string entityTypeString = Service.TableNameToEntityName[dataSource.Name];
                EntityType entityType = (EntityType)Enum.Parse(typeof(EntityType), entityTypeString);
                IEntity2 emptyEntity = GeneralEntityFactory.Create(entityType);

                RelationPredicateBucket queryParameters = new RelationPredicateBucket();
                DbUtility.AddFilterPredicateExpression(dataSource, queryParameters, emptyEntity, null, Service.Entity(session.Id, dataSource.Name, false));

                int affectedRecords = adapter.DeleteEntitiesDirectly(entityTypeString, queryParameters);
                // DeletedRecords is assigned rather than added to, so it holds the count from this
                // single statement.
                transactionLog.DeletedRecords = affectedRecords;
            }
            catch (Exception e)
            {
                transactionLog.AddErrorMessage(data.Index, e.Message);
                throw;
            }
        }
    }
}
