/*
 * Applies a batch of query results to a Dynamics CRM organization service as inserts, updates or
 * deletes, returning one TransactionLog per result. UploadData resolves the session's
 * OrganizationServiceProxy and dispatches each result on its query type. If an exception escapes,
 * it logs it, disposes the proxy for non-Active-Directory authentication and rethrows. Inserts
 * build an Entity from the data source's output fields. Updates fetch the CRM records for the same
 * query, pair them with incoming rows by the unique-key fields through DataTable.Select filter
 * strings, and on failure try to write back deep clones taken before each update. Attribute values
 * are converted to SDK types using the "Type" entry of the field metadata held in ServerCache.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.Query;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Contracts.Contract;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Entity = Microsoft.Xrm.Sdk.Entity;

namespace CyriRen.Atlas6.ServerServiceLibrary.CRM
{
     /// <summary>
     /// Uses CrmService both to resolve sessions and to retrieve the CRM records that updates and
     /// deletes work on.
     /// </summary>
     internal class Upload : IUpload
     {
          /// <summary>
          /// Issued from ConvertCrmAttributeValue whenever a field has no metadata or no "Type"
          /// entry, with the attribute name filling the placeholder.
          /// </summary>
          private const string WRITING_TO_READONLY_FIELD_WARNING = "Attempting to write to a readonly field ({0}).";
          public CrmService CrmServiceService { get; set; }

          internal string ServerDateFormat { get; set; }

          public Upload(CrmService crmServerService)
          {
               this.CrmServiceService = crmServerService;
               // The date format is copied once here, so this property keeps the value the service
               // had at construction.
               this.ServerDateFormat = crmServerService.ServerDateFormat;
          }

          public List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
          {
               List<TransactionLog> resultLogList = new List<TransactionLog>();
               // The cast happens before the try block, so a session of another type throws here
               // and the proxy-dispose path below does not run.
               CRMServerSession crmServerSession = (CRMServerSession)CrmServiceService.GetServerSession(sessionId);
               OrganizationServiceProxy crmOrgProxy = crmServerSession.CrmOrganizationObject;

               try
               {
                    // We process the data, iterating through the result
                    foreach (QueryResult data in dataList)
                    {

                         // One log is created per input item and added even for unhandled query
                         // types, so the returned list lines up index for index with dataList
                         // unless an exception escapes.
                         TransactionLog log = new TransactionLog();
                         
                         switch (data.ServerQuery.QueryType)
                         {
                              case QueryType.Insert:
                                   // Each branch passes true for atomicTransaction, which only the
                                   // update path reads to decide on rollback.
                                   IterateInsertQuery(crmOrgProxy, data, log, true);
                                   break;
                              case QueryType.Update:
                                   updateRecord(crmOrgProxy, data, data.ServerQuery.PrimaryDataSource, CrmServiceService, log,true);
                                   break;
                              case QueryType.Delete:
                                   DeleteRecords(crmOrgProxy, data, data.ServerQuery.PrimaryDataSource, CrmServiceService, log,true);
                                   break;
                              default:
                                   break;
                         }
                         resultLogList.Add(log);
                    }
               }
               catch (Exception e)
               {
                    AtlasEventLog.Write(e, AtlasEventLog.EventSource.CRMService);
                    // Rethrowing discards the logs gathered so far; the proxy is disposed only
                    // when the session does not use Active Directory authentication.
                    if (crmServerSession.CrmAuthType != AuthenticationProviderType.ActiveDirectory && crmOrgProxy != null)
                    {
                         crmOrgProxy.Dispose();
                         AtlasEventLog.Write("Dispose CrmOnline OrgProxy Object", EventLogEntryType.Error, AtlasEventLog.EventSource.CRMService);
                    }
                    throw;
               }
               return resultLogList;
          }

          private void DeleteRecords(OrganizationServiceProxy orgProxy, IQueryResult data, DataSource dataSource, CrmService crmService, TransactionLog log, bool atomicTransaction)
          {
               // Retrieval sits outside the try, so a failed query propagates to UploadData's
               // handler instead of being logged here.
               EntityCollection sourceRecord = crmService.RetrieveCrmRecords(orgProxy, data.ServerQuery);
               try
               {
                    // Deletion stops at the first failure; records already deleted stay deleted
                    // and DeletedRecords counts only the successful calls, with the error logged
                    // at index 0.
                    foreach (Entity entity in sourceRecord.Entities)
                    {
                         orgProxy.Delete(entity.LogicalName, entity.Id);
                         log.DeletedRecords++;
                    }
               }
               catch (Exception e)
               {
                    log.AddErrorMessage(0, e.ToString());
                    AtlasEventLog.Write(e, AtlasEventLog.EventSource.CRMService);
               }
          }

          /// <summary>
          /// Each row has its own try so one failing row does not stop the rest; inserts that
          /// succeeded before a failure are not undone.
          /// </summary>
          private void IterateInsertQuery(OrganizationServiceProxy orgProxy, IQueryResult data, TransactionLog log, bool atomicTransaction)
          {
               List<Guid> insertedRecords = new List<Guid>();
               try
               {
                    // The reader must be initialised before the Read loop; a failure in InitReader
                    // or Read lands in the outer catch and ends the loop.
                    data.InitReader();
                    while (data.Read())
                    {
                         try
                         {
                              Guid rslt = InsertRecord(orgProxy, data, data.ServerQuery.PrimaryDataSource, log);
                              // A Guid.Empty result is neither kept nor counted as inserted.
                              if (rslt != Guid.Empty)
                              {
                                   insertedRecords.Add(rslt);
                                   log.InsertedRecords++;
                              }
                         }
                         catch (Exception e)
                         {
                              log.AddErrorMessage(data.Index, e.ToString());
                              AtlasEventLog.Write(e, AtlasEventLog.EventSource.CRMService);
                         }
                    }
               }
               catch (Exception e)
               {
                    log.AddErrorMessage(data.Index, e.ToString());
               }
          }

          private Guid InsertRecord(OrganizationServiceProxy orgProxy, IQueryResult data, DataSource dataSource, TransactionLog log)
          {
               Entity entity = null;
               // Add any missing unique fields
               foreach (FieldOutputField uniqueField in dataSource.OutputFields.Values)
               {
                    bool isUnique = false;
                    if (uniqueField.Attributes.ContainsKey("UniqueField"))
                         isUnique = bool.Parse(uniqueField.Attributes["UniqueField"]);
                    if (isUnique)
                    {
                         Field tmp = new FieldString(data.GetStringValue(uniqueField.Key, System.Threading.Thread.CurrentThread.CurrentCulture, "") ?? string.Empty, dataSource, uniqueField.Name);
                         tmp.Id = uniqueField.Id;
                         dataSource.RangeFields[uniqueField.Key] = tmp;
                    }
               }
               Guid rec;
               try
               {
                    entity = new Entity(dataSource.Name);
                    foreach (string key in dataSource.OutputFields.Keys)
                    {
                         string keyFieldName = dataSource.OutputFields[key].Name;
                         // The attribute name comes from CrmUtility.GetFieldName(key) while
                         // metadata is looked up by the field's Name; a null from the converter is
                         // still written, so the attribute is sent explicitly empty.
                         entity[CrmUtility.GetFieldName(key)] = ConvertCrmAttributeValue(data.GetValue(key), dataSource.Name, keyFieldName, log);
                    }
                    rec = orgProxy.Create(entity);
               }
               catch (Exception e)
               {
                    // The message is logged here and the exception rethrown, so
                    // IterateInsertQuery's per-row catch adds a second entry for the same row
                    // index.
                    log.AddErrorMessage(data.Index, e.Message);
                    throw e;
               }
               return rec;
          }

          private void updateRecord(OrganizationServiceProxy orgProxy, IQueryResult data, DataSource dataSource, CrmService crmService, TransactionLog log, bool atomicTransaction)
          {
               var orig = new List<Entity>();
               var updt = new List<Entity>();

               // Compute and select the matching records
               DataTable dt = QueryResultOperations.ToDataTable(data, data.ServerQuery);
               List<string> uniqueKey = CrmUtility.ExtractUniqueFieldKeys(dataSource);
               EntityCollection ec = crmService.RetrieveCrmRecords(orgProxy, data.ServerQuery);
               DataTable crmEntityTable = EntityCollectionUniqueKeyToDataTable(ec, uniqueKey);
               // If any incoming row matches more than one CRM record on the unique key, nothing
               // is updated and a single error is logged.
               if (this.isCollectionUnique(dt, crmEntityTable, uniqueKey))
               {
                    try
                    {
                         foreach (Entity resultEntity in ec.Entities)
                         {
                              string strSearch = generateDataTableSearchStr(resultEntity, uniqueKey);
                              DataRow[] foundRows = dt.Select(strSearch);
                              // A CRM record is updated only when exactly one incoming row matches
                              // it; records with zero or several matches are skipped without a log
                              // entry.
                              if (foundRows.Count() == 1)
                              {
                                   // If the rows are identical, we update
                                   Entity realInitialEntity;
                                   CyriRen.Atlas6.Common.Metadata.Entity entityMetadata = ServerCache.Instance.GetEntity(dataSource.Name);
                                   // We will need to revert the current entity later on, so compute it now.
                                   realInitialEntity = CrmUtility.DeepClone(resultEntity);
                                   foreach (string columnKey in dataSource.OutputFields.Keys)
                                   {
                                        EntityField entityField = entityMetadata.Fields[CrmUtility.GetFieldName(columnKey)];
                                        // Only fields whose metadata has AllowEdit equal to "True"
                                        // are copied, and a null converted value leaves the
                                        // existing attribute unchanged, unlike inserts which write
                                        // null.
                                        if (entityField.Attributes.ContainsKey("AllowEdit") && entityField.Attributes["AllowEdit"].Equals(bool.TrueString))
                                        {
                                             object attrNewValue = ConvertCrmAttributeValue(foundRows[0][columnKey], resultEntity.LogicalName, CrmUtility.GetFieldName(columnKey), log);
                                             if (attrNewValue != null)
                                                  resultEntity.Attributes[CrmUtility.GetFieldName(columnKey)] = attrNewValue;
                                        }
                                   }
                                   // Each update is committed immediately, so a later failure
                                   // leaves earlier updates live until the rollback below reverts
                                   // them.
                                   orgProxy.Update(resultEntity);
                                   // A clone of the state just written is kept so the rollback can
                                   // check the record still holds it before reverting.
                                   updt.Add(CrmUtility.DeepClone(resultEntity));
                                   orig.Add(realInitialEntity);
                                   log.UpdatedRecords++;
                              }
                         }

                    }
                    catch (Exception e)
                    {
                         log.AddErrorMessage(data.Index, e.Message);
                         // Rollback runs only for atomic calls after at least one update
                         // succeeded; updatedNumber counts down as records are reverted.
                         if (atomicTransaction == true && log.UpdatedRecords > 0)
                         {
                              int updatedNumber = log.UpdatedRecords;
                              // We make a Copy collection of updated 'orig'inals and will remove the succesfully rolled back entities 
                              List<Entity> failedRollbackEntities = new List<Entity>(orig);
                              try
                              {
                                   foreach (Entity origEntity in orig)
                                   {
                                        // Default Checking in case Rollback does not function as intended.
                                        Entity currentEntity = updt.Where(r => r.Id.Equals(origEntity.Id)).FirstOrDefault();
                                        // A record is written back only when
                                        // CrmUtility.IdenticalEntityRecord accepts the clone saved
                                        // after its update; any other record stays in
                                        // failedRollbackEntities.
                                        if (CrmUtility.IdenticalEntityRecord(orgProxy, currentEntity, log))
                                        {
                                             orgProxy.Update(origEntity);
                                             failedRollbackEntities.Remove(origEntity);
                                             updatedNumber--;
                                        }
                                   }
                                   // Example: three records updated and two reverted leaves
                                   // updatedNumber at 1, so the remaining entity gets its own
                                   // error entry instead of "All records were reverted".
                                   if (updatedNumber == 0)
                                   {
                                        log.AddErrorMessage(data.Index, "All records were reverted");
                                   }
                                   else
                                   {
                                        foreach (Entity failedRollbackEntity in failedRollbackEntities)
                                        {
                                             log.AddErrorMessage(data.Index, string.Format("Vale of Entity {0} had been modified and is not reverted", failedRollbackEntity.Id));
                                        }
                                   }
                              }
                              catch (Exception) // Modifying the transaction log with the original exception
                              {
                                   // If a revert call throws, the original exception text is
                                   // logged again, plus one entry per entity not yet reverted,
                                   // including those never attempted.
                                   log.AddErrorMessage(data.Index, e.ToString());
                                   foreach (Entity failedRollbackEntity in failedRollbackEntities)
                                   {
                                        log.AddErrorMessage(data.Index, string.Format("Unable to revert record - unique key {0}", uniqueKeyValue(failedRollbackEntity, uniqueKey)));
                                   }
                              }
                         }
                    }
               }
               else
               {
                    log.AddErrorMessage(data.Index, "\"Is Unique\" fields Combination are not unique");
               }
          }

          #region UpdateMethodHelpers
          /// <summary>
          /// Columns are added without a type, so they are string columns; each CRM entity becomes
          /// one row, and an attribute missing from the entity leaves its cell unset.
          /// </summary>
          private DataTable EntityCollectionUniqueKeyToDataTable(EntityCollection entityCollection, List<string> uniqueFieldList)
          {
               DataTable result = new DataTable();
               foreach (string uniqueFieldName in uniqueFieldList)
               {
                    result.Columns.Add(uniqueFieldName);
               }
               foreach (Entity resultEntity in entityCollection.Entities)
               {
                    DataRow newRow = result.NewRow();
                    uniqueFieldList.ForEach(r =>
                    {
                         object QueryResult = null;
                         if (resultEntity.Attributes.ContainsKey(CrmUtility.GetFieldName(r)))
                         {
                              QueryResult = CrmUtility.ConvertQueryResult(resultEntity[CrmUtility.GetFieldName(r)]);
                         }
                         newRow[r] = (QueryResult != null) ? QueryResult : null;
                    });
                    result.Rows.Add(newRow);
               }
               return result;
          }
          /// <summary>
          /// Returns false as soon as one incoming row matches more than one CRM row; an empty
          /// incoming table gives true.
          /// </summary>
          private bool isCollectionUnique(DataTable valueTable, DataTable crmEntityTable, List<string> uniqueKey)
          {
               bool isUnique = true;
               foreach (DataRow uniqueRow in valueTable.Rows)
               {
                    DataRow[] ResultAfterSelect = crmEntityTable.Select(generateDataTableSearchStr(uniqueRow, uniqueKey));
                    if (ResultAfterSelect.Count() > 1)
                    {
                         isUnique = false;
                         break;
                    }
               }
               return isUnique;
          }

          /// <summary>
          /// Returns null without a warning when the entity is not in the server cache, and null
          /// with a warning when the field or its "Type" entry is missing.
          /// </summary>
          private object ConvertCrmAttributeValue(object dataRowValue, string TableName, string AttributeName, TransactionLog log)
          {
               CyriRen.Atlas6.Common.Metadata.Entity entity = ServerCache.Instance.GetEntity(TableName);
               if (entity == null) return null;
               EntityField entityField = entity.Fields[AttributeName];
               object CrmAttributeValue = null;
               if (entityField == null || !entityField.Attributes.ContainsKey("Type"))
               {
                    log.AddWarningMessage(0, string.Format(WRITING_TO_READONLY_FIELD_WARNING, AttributeName));
                    return CrmAttributeValue;
               }
               string typeKey = entityField.Attributes["Type"];
               switch (typeKey)
               {
                    // Empty text yields null. With an "EntityReference" entry the value becomes a
                    // reference to that logical name; text that is not a Guid makes Guid.Parse
                    // throw.
                    case "Guid":
                         string guidText = Convert.ToString(dataRowValue);
                         if (string.IsNullOrEmpty(guidText)) break;
                         if (entityField.Attributes.ContainsKey("EntityReference"))
                         {
                              // dataRowValue must be a Guid or a Guid string. The EntityReference attribute
                              // gives the logical name of the target entity.
                              CrmAttributeValue = new Microsoft.Xrm.Sdk.EntityReference(entityField.Attributes["EntityReference"], Guid.Parse(guidText));
                         }
                         else
                         {
                              CrmAttributeValue = Guid.Parse(guidText);
                         }
                         break;
                    // An int or numeric string is accepted; anything else throws. For the
                    // "Boolean" option set, 1 maps to true and any other number to false, while
                    // "2" on another set becomes OptionSetValue 2. A value of -1 yields null, and
                    // a missing EnumType throws.
                    case "Enum":
                         string OptionSetName = null;
                         entityField.Attributes.TryGetValue("EnumType", out OptionSetName);
                         if (!String.IsNullOrEmpty(OptionSetName))
                         {
                              int optionSetIntValue = -1;
                              if (dataRowValue is int)
                              {
                                   optionSetIntValue = (int)dataRowValue;
                              }
                              else if (dataRowValue is string && int.TryParse(dataRowValue as string, out optionSetIntValue))
                              { }
                              else
                              {
                                   optionSetIntValue = -1;
                                   throw new Exception(string.Format("Invalid valid {0} for Option set {1}", dataRowValue, OptionSetName));
                              }
                              if (optionSetIntValue != -1)
                              {
                                   if (String.Equals(OptionSetName, "Boolean", StringComparison.CurrentCultureIgnoreCase))
                                   {
                                        CrmAttributeValue = optionSetIntValue == 1 ? true : false;
                                   }
                                   else
                                   {
                                        OptionSetValue optionSetValueObject = new OptionSetValue { Value = optionSetIntValue };
                                        CrmAttributeValue = optionSetValueObject;
                                   }
                              }
                         }
                         else
                         {
                              throw new Exception(string.Format("Option set {0} not found in Cache.", OptionSetName));
                         }
                         break;
                    // A Money field is built through Convert.ToDecimal, so a null value becomes
                    // Money of 0; other Real values pass through unchanged.
                    case "Real":
                         if (entityField.Attributes.ContainsKey("CrmType") &&
                                  string.Compare(entityField.Attributes["CrmType"], "Money", StringComparison.InvariantCultureIgnoreCase) == 0)
                         {
                              CrmAttributeValue = new Microsoft.Xrm.Sdk.Money(Convert.ToDecimal(dataRowValue));
                         }
                         else
                         {
                              CrmAttributeValue = dataRowValue;
                         }
                         break;
                    // Only DateTime values are converted, and their Kind is relabelled Utc without
                    // shifting the clock time; strings and other types yield null.
                    case "DateTime":
                         if (dataRowValue is DateTime)
                         {
                              CrmAttributeValue = DateTime.SpecifyKind((DateTime)dataRowValue, DateTimeKind.Utc);
                         }
                         break;
                    // Types without a case, such as strings and integers, pass through unchanged.
                    default:
                         CrmAttributeValue = dataRowValue;
                         break;
               }
               return CrmAttributeValue;
          }
          #endregion

          /// <summary>
          /// Builds a DataTable.Select filter joining one equality per unique field with AND,
          /// doubling single quotes; for key name and value O'Neil it gives name = 'O''Neil'. A
          /// missing attribute compares against an empty string.
          /// </summary>
          private static string generateDataTableSearchStr(Entity resultEntity, List<string> uniqueFieldList)
          {
               string tempStr = "";
               int i = 0;
               foreach (string uniqueFieldName in uniqueFieldList)
               {
                    if (i > 0)
                    {
                         tempStr += " AND ";
                    }
                    object QueryResult = null;
                    if (resultEntity.Attributes.ContainsKey(CrmUtility.GetFieldName(uniqueFieldName)))
                    {
                         QueryResult = CrmUtility.ConvertQueryResult(resultEntity.Attributes[CrmUtility.GetFieldName(uniqueFieldName)]);
                    }
                    tempStr += string.Format("{0} = '{1}'", uniqueFieldName, Convert.ToString(QueryResult).Replace("'", "''"));
                    i++;
               }
               return tempStr;
          }

          /// <summary>
          /// Same filter built from a DataRow; isCollectionUnique runs it against the string-typed
          /// CRM table, so values are matched as text.
          /// </summary>
          private static string generateDataTableSearchStr(DataRow row, List<string> uniqueFieldList)
          {
               string tempStr = "";
               int i = 0;
               foreach (string uniqueFieldName in uniqueFieldList)
               {
                    if (i > 0)
                    {
                         tempStr += " AND ";
                    }
                    object tempValue = CrmUtility.ConvertQueryResult(row[uniqueFieldName]);
                    tempStr += string.Format("{0} = '{1}'", uniqueFieldName, Convert.ToString(tempValue).Replace("'", "''"));
                    i++;
               }
               return tempStr;
          }

          /// <summary>
          /// Joins the unique-key values with commas for error messages, reading each attribute
          /// directly without the presence check the filter builders make.
          /// </summary>
          private static string uniqueKeyValue(Entity resultEntity, List<string> uniqueFieldList)
          {
               string tempStr = "";
               int i = 0;
               foreach (string uniqueFieldName in uniqueFieldList)
               {
                    if (i > 0)
                    {
                         tempStr += ",";
                    }
                    object QueryResult = CrmUtility.ConvertQueryResult(resultEntity.Attributes[CrmUtility.GetFieldName(uniqueFieldName)]);
                    tempStr += string.Format("{0}", QueryResult);
                    i++;
               }
               return tempStr;
          }

          /// <summary>
          /// Numeric types are formatted with the current culture and date types with the service's
          /// current server date format; a date value that is not a DateTime makes the cast throw,
          /// and other types give an empty string.
          /// </summary>
          private string fieldValueToString(FieldOutputField field, IQueryResult data)
          {
               string strValue = "";
               switch (field.Type)
               {
                    case "Integer":
                    case "Int64":
                    case "Real":
                         strValue = data.GetStringValue(field.Key, System.Threading.Thread.CurrentThread.CurrentCulture, "");
                         break;
                    case "Date":
                    case "DateTime":
                         strValue = ((DateTime)data.GetValue(field.Key)).ToString(CrmServiceService.ServerDateFormat);
                         break;
                    default:
                         break;
               }
               return strValue;
          }
     }

     #region Structs
     /// <summary>
     /// Pairs an attribute's value before a change with its value after it.
     /// </summary>
     internal struct AttributeOrigNewValueStruct
     {
          public object OriginalValue { get; set; }
          public object NewValue { get; set; }
     }
     #endregion
}
