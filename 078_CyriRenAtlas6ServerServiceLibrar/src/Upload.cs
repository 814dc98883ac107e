/*
 * Uploads a list of query results to an OData service, taking them in list order as inserts,
 * updates, deletes, delete-then-inserts, keyed inserts or journal-line inserts, and sending the
 * record operations in batches sized by UploadBatchSize. The public UploadData runs the async
 * worker to completion; on a 401 it refreshes the session's authorization token and replays a
 * clone of the input once. The worker stops at the first failure, zeroes the record counts on
 * every log gathered so far, and returns one TransactionLog per query it reached. Keys returned by
 * an InsertWithKeyResult query are kept by list position, so a later
 * JournalLineInsertWithKeyResult query can copy header values into its lines, and the header is
 * re-fetched by those keys into its log.
 */
using Simple.OData.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using System.Net;
using Microsoft.OData;

namespace CyriRen.Atlas6.ServerServiceLibrary.OData
{
	class Upload : CyriRen.Atlas6.Contracts.Contract.IUpload
	{
		/// <summary>
		/// Static, so every Upload instance shares the service passed to the most recent
		/// constructor call; the static AddErrorToLogs also reads it.
		/// </summary>
		private static ODataService _service;

		public Upload(ODataService service)
		{
			_service = service;
		}

		public List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
		{
			// The copy is taken before the first attempt, so a retry works on a list made before
			// that attempt read from the records or added values to them.
			List<QueryResult> dataCopy = dataList.Cast<QueryResult>().ToList().Clone();

			try
			{
				// Blocking on Result wraps any failure of the async worker in an
				// AggregateException, which is why the catch below inspects InnerExceptions.
				return UploadData(sessionId, dataList, isRetry: false).Result;
			}
			catch (AggregateException ex)
			{
				// if it's an unauthorized error (401), try once more after updating the authorization token - if that fails then rethrow
				if (ex.InnerExceptions.Any(e => e.GetType() == typeof(WebRequestException) && ((WebRequestException)e).Code == HttpStatusCode.Unauthorized))
				{
					// Refreshes the token on the server session looked up by id, so the new client
					// built in the retry picks up the new authorization.
					_service.UpdateAuthorizationToken((ODataSession)_service.GetServerSession(sessionId));
					// With isRetry set to true, the worker records a second 401 in the log instead
					// of throwing it.
					return UploadData(sessionId, dataCopy.Cast<IQueryResult>().ToList(), isRetry: true).Result;
				}
				else
				{
					// Any other failure leaves as the original AggregateException.
					throw;
				}
			}
		}

		private async Task<List<TransactionLog>> UploadData(Guid sessionId, List<IQueryResult> dataList, bool isRetry)
		{
			// A new client is built on each call from the session's settings, so the retry uses
			// the refreshed token.
			var client = new ODataClient(_service.GetODataClientSettings(sessionId, false, true));
			var logList = new List<TransactionLog>();

			// This list will hold the returned keys when performing an insertion. The keys will be printed for informational users
			List<IDictionary<int, IDictionary<string, object>>> result = new List<IDictionary<int, IDictionary<string, object>>>(dataList.Count);

			int count = 0;
			bool errorOccured = false;
			// Queries after a failing one are never run and get no log.
			while (!errorOccured && count < dataList.Count)
			{
				var log = new TransactionLog();
				try
				{
					// The entry is added before the switch so that result[count] stays aligned
					// with dataList even for query types that never fill it.
					result.Add(new Dictionary<int, IDictionary<string, object>>());

					IQueryResult data = dataList[count];
					IServerQuery serverQuery = data.ServerQuery;

					switch (serverQuery.QueryType)
					{
						case QueryType.Insert:
							await InsertRecords(sessionId, data, log, false, result[count], null, client);
							break;
						case QueryType.Update:
							await UpdateRecords(sessionId, data, client, log);
							break;
						case QueryType.Delete:
							await DeleteRecords(sessionId, data, client, log);
							break;
						case QueryType.DeleteInsert:
							await DeleteRecords(sessionId, data, client, log);
							await InsertRecords(sessionId, data, log, false, result[count], null, client);
							break;
						case QueryType.InsertWithKeyResult:
							await InsertRecords(sessionId, data, log, true, result[count], null, client);
							break;
						case QueryType.JournalLineInsertWithKeyResult:
							// Lines take their parent values from the first InsertWithKeyResult
							// query in the list, so that query must come earlier and have run for
							// its keys to be in result.
							PreProcessJournalLines(serverQuery, result[dataList.FindIndex(d => d.ServerQuery.QueryType == QueryType.InsertWithKeyResult)], data);
							var dimensionDisplayValues = await ResolveDimensionDisplayValues(sessionId, data, client);
							await InsertRecords(sessionId, data, log, false, result[count], dimensionDisplayValues, client);
							break;
						default:
							log.AddErrorMessage(0, "Query type not specified or is invalid for upload");
							break;
					}

					// After a keyed insert, the inserted header is read back by its returned keys
					// and stored in the log.
					if (serverQuery.QueryType == QueryType.InsertWithKeyResult)
					{
						PostProcessJournalHeader(sessionId, serverQuery, result[count], log);
					}

					count = count + 1;
				}
				catch (WebRequestException ex)
				{
					// On the first attempt a 401 leaves the loop at once, without adding this log,
					// so the public method can refresh the token and retry.
					if (!isRetry && ex.Code == HttpStatusCode.Unauthorized)
					{
						throw;
					}
					errorOccured = true;
					AddErrorToLogs(log, ex, logList);
				}
				catch (Exception ex)
				{
					errorOccured = true;
					AddErrorToLogs(log, ex, logList);
				}
				// Added for success and failure alike, so after a failure the failing query's log
				// is the last in the list.
				logList.Add(log);
			}
			return logList;
		}

		/// <summary>
		/// Writes the error into the current log and the event log, then zeroes the counts so the
		/// returned logs report no records for any query of the run, including those that finished
		/// before the failure.
		/// </summary>
		private static void AddErrorToLogs(TransactionLog log, Exception ex, List<TransactionLog> logList)
		{
			var webRequestException = ex as WebRequestException;
			if (webRequestException != null)
			{
				AtlasEventLog.Write(webRequestException.Response);

				// On the Ax7 platform the message is pulled out of the response by Util; on other
				// platforms the whole response text is logged.
				if (_service.GetDataPlatform() == DataPlatform.Ax7)
				{
					// handle weird returning format
					string errorMsg = Util.ExtractAx7ErrorMessage(webRequestException);
					log.AddErrorMessage(0, errorMsg);
				}
				else
				{
					log.AddErrorMessage(0, webRequestException.Response);
				}
			}
			else
			{
				log.AddErrorMessage(0, ex.Message);
				AtlasEventLog.Write(ex);
			}

			// Remove all existing line logs for this query
			foreach (var oldLog in logList)
			{
				oldLog.InsertedRecords = 0;
				oldLog.UpdatedRecords = 0;
				oldLog.DeletedRecords = 0;
			}

			log.InsertedRecords = 0;
			log.UpdatedRecords = 0;
			log.DeletedRecords = 0;
		}

		private static void PreProcessJournalLines(IServerQuery serverQuery, IDictionary<int, IDictionary<string, object>> headerResult, IQueryResult data)
		{
			// Picks the line fields whose DefaultValueFromParent attribute names a field of the
			// parent header result.
			var journalLineFieldWithDefaultFromParentList = serverQuery.Fields.Where(field => field.Attributes.ContainsKey("DefaultValueFromParent") && !string.IsNullOrEmpty(field.Attributes["DefaultValueFromParent"])).ToList();
			if (journalLineFieldWithDefaultFromParentList.Any())
			{
				data.InitReader();
				while (data.Read())
				{
					// extract default field from parent result
					foreach (var field in journalLineFieldWithDefaultFromParentList)
					{
						string journalHeaderFieldName = field.Attributes["DefaultValueFromParent"];

						// Every line record gets the value from the header's record 0 result: a
						// field whose attribute holds X receives headerResult[0][X].
						data.Add(field.Key, headerResult[0][journalHeaderFieldName]);
					}
				}
			}
		}

		/// <summary>
		/// Builds a Fetch query on the header's entity whose outputs are the returned key names,
		/// runs it through Reporting with those keys as its only record, and stores the result on
		/// the log; only record 0 of the header result is used.
		/// </summary>
		private void PostProcessJournalHeader(Guid sessionId, IServerQuery journalHeaderQuery, IDictionary<int, IDictionary<string, object>> result, TransactionLog log)
		{
			IDictionary<string, object> keyFieldIds = result[0];

			var entity = _service.Entity(sessionId, journalHeaderQuery.PrimaryDataSource.Name);

			var lineQuery = new ServerQuery { QueryType = QueryType.Fetch };
			var lineQueryDataSource = DataSource.Create(DataSourceType.PrimaryTable, journalHeaderQuery.PrimaryDataSource.Name, "");
			lineQuery.AddDataSource(lineQueryDataSource);
			foreach (var fieldName in keyFieldIds.Keys)
			{
				// Names in the returned entry that are not fields of the entity are left out of
				// the fetch.
				if (entity.Fields.ContainsKey(fieldName))

				{
					var field = FieldOutputField.Create(fieldName, Aggregation.None, false, entity.Fields[fieldName].Attributes["Type"], lineQueryDataSource);
					lineQueryDataSource.OutputFields.Add(field.Key, field);
				}
			}

			log.HeaderQueryResult = new Reporting(_service).ExtractODataResult(sessionId, lineQuery, new List<IDictionary<string, object>> { keyFieldIds });
		}

		/// <summary>
		/// Reads each record into a dictionary of entity field names to values, taking only output
		/// fields that exist as data columns, warning on fields whose AllowEditOnCreate is false,
		/// adding any dimension display values, and queuing the insert; the server's returned entry
		/// lands in result[index] when the batch runs.
		/// </summary>
		private async Task InsertRecords(Guid sessionId, IQueryResult data, TransactionLog log, bool resultRequired, IDictionary<int, IDictionary<string, object>> result, Dictionary<string, List<string>> dimensionDisplayValues, ODataClient client)
		{
			var query = data.ServerQuery;
			var dataSource = query.PrimaryDataSource;
			var entity = _service.Entity(sessionId, dataSource.Name);

			// create instance of a batch class which allows you to add queries to be executed all at once, rather than one at a time
			var batch = new ODataBatch(client);
			data.InitReader();
			while (data.Read())
			{
				var record = new Dictionary<string, object>();

				foreach (var key in dataSource.OutputFields.Keys)
				{
					if (data.ColumnNames.Contains(key)) // this lets you optionally add fields to the upload JSON (i.e. add a new field to a table before the app is upgraded to use the new field)
					{
						bool allowEdit = true;
						// The output field key is mapped to its entity field through the output
						// field's Name, which is also the name sent in the record.
						EntityField field = entity.Fields[dataSource.OutputFields[key].Name];
						if (field.Attributes.ContainsKey("AllowEditOnCreate"))
						{
							allowEdit = bool.Parse(field.Attributes["AllowEditOnCreate"]);
						}

						if (allowEdit)
						{
							object value = GetValueFromQueryResult(data, query.GetField(key).Type, key);
							record.Add(dataSource.OutputFields[key].Name, value);
						}
						else
						{
							log.AddWarningMessage(data.Index, string.Format("Attempting to write to a readonly field ({0}).", field.Attributes["Name"]));
						}
					}
				}

				if (dimensionDisplayValues != null)
				{
					foreach (var kvp in dimensionDisplayValues)
					{
						// Each dimension list is read at data.Index, so it must hold one value per
						// record in record order.
						record.Add(kvp.Key, kvp.Value[data.Index]);
					}
				}

				// Copied into a local because the lambda runs later when the batch executes, after
				// the reader may have moved on.
				var index = data.Index;

				// add all queries to the batch
				batch += async c => { result[index] = await c.InsertEntryAsync(dataSource.Name, record, resultRequired); };

				// Counted when the insert is queued, before the batch has been sent.
				log.InsertedRecords++;

				// execute batch if batch size reached or last record
				if ((index != 0 && index % _service.UploadBatchSize == 0) || index + 1 == data.Count())
				{
					await batch.ExecuteAsync();
					batch = new ODataBatch(client);
				}
			}
		}

		/// <summary>
		/// A null or empty value becomes 0 for Enum, Integer and Int64 fields and 0.0 for Real
		/// fields; other types return the value unchanged, and the type names must match in case.
		/// </summary>
		private object GetValueFromQueryResult(IQueryResult data, String fieldType, String fieldKey)
		{
			object value = data.GetValue(fieldKey);
			if (value == null || value.Equals(string.Empty))
			{
				if (fieldType.Equals("Enum") || fieldType.Equals("Integer") || fieldType.Equals("Int64"))
				{
					value = 0;
				}
				else if (fieldType.Equals("Real"))
				{
					value = 0.0;
				}
			}

			return value;
		}

		/// <summary>
		/// For each child data source whose relation names a DimensionFieldName, sends every
		/// record's child field names and string values to a server action and keeps the first
		/// value of each answer, giving a list per dimension field that InsertRecords reads by
		/// record index.
		/// </summary>
		private async Task<Dictionary<string, List<string>>> ResolveDimensionDisplayValues(Guid sessionId, IQueryResult data, ODataClient client)
		{
			var dimensionDisplayValues = new Dictionary<string, List<string>>();
			IServerQuery query = data.ServerQuery;
			DataSource dataSource = query.PrimaryDataSource;
			if (dataSource.ChildDataSources.Any()) // header transfers may have nested Journal lines
			{
				var parentTableEntity = _service.Entity(sessionId, dataSource.Name);
				foreach (var childDataSource in dataSource.ChildDataSources.Values)
				{
					// First throws when no relation of the parent entity is named by the child's
					// ParentFieldName.
					var relationToChild = parentTableEntity.Relations.First(rel => rel.Attributes["Name"].Equals(childDataSource.ParentFieldName));
					if (relationToChild.Attributes.ContainsKey("DimensionFieldName")
						&& !string.IsNullOrEmpty(relationToChild.Attributes["DimensionFieldName"]))
					{
						// The relation's Table attribute picks the action:
						// DimensionCombinations.getCombinationDisplayValue when it equals
						// DimensionCombinations, otherwise DimensionSet.getSetDisplayValue.
						bool isDimensionCombination = relationToChild.Attributes["Table"].Equals("DimensionCombinations");
						string dimensionFieldName = relationToChild.Attributes["DimensionFieldName"];
						dimensionDisplayValues.Add(dimensionFieldName, new List<string>());
						var resultDictionary = new Dictionary<int, IDictionary<string, object>>();
						data.InitReader();
						while (data.Read())
						{
							var index = data.Index;
							var attributeNames = new List<string>();
							var attributeValues = new List<object>();
							foreach (var field in childDataSource.OutputFields)
							{
								attributeNames.Add(field.Value.Name);
								// Values are read as strings in the current thread's culture, with
								// an empty string as the default.
								attributeValues.Add(data.GetStringValue(field.Key, Thread.CurrentThread.CurrentCulture, ""));
							}

							if (isDimensionCombination)
							{
								// The property name is the dimension field name with DisplayValue
								// removed, so ADisplayValue becomes A.
								var parameters = new Dictionary<string, object> {
									{ "_entityName", parentTableEntity.Attributes["SingularEntityName"] },
									{ "_propertyName", dimensionFieldName.Replace("DisplayValue", string.Empty) },
									{ "_attributeNames", attributeNames }, { "_attributeValues", attributeValues }
								};

								FieldOutputField ledgerJournalACTypeField = null;
								if (parentTableEntity.Fields[dimensionFieldName].Attributes.ContainsKey("DimensionTypeProperty"))
								{ // For financial dimensions, the value will come from a property (i.e. Dimension1_RU is of Dimension1_ (LedgerDimension) which contains the enum _LedgerJournalACType)
									// The type field is found among the primary data source's
									// output fields by the name held in DimensionTypeProperty.
									ledgerJournalACTypeField = dataSource.OutputFields.Values.FirstOrDefault(field => field.Name.Equals(parentTableEntity.Fields[dimensionFieldName].Attributes["DimensionTypeProperty"]));
								}

								ODataEnumValue ledgerJournalACType;
								if (ledgerJournalACTypeField == null || string.IsNullOrEmpty(data.GetStringValue(ledgerJournalACTypeField.Key, Thread.CurrentThread.CurrentCulture, "")))
								{ // If there the enum field cannot or isn't specified, use the default value of 0 (indicating that it is for a GL transaction)
									ledgerJournalACType = new ODataEnumValue("0");
								}
								else
								{
									ledgerJournalACType = new ODataEnumValue(data.GetStringValue(ledgerJournalACTypeField.Key, Thread.CurrentThread.CurrentCulture, ""));
								}

								parameters.Add("_ledgerJournalACType", ledgerJournalACType);

								resultDictionary[index] = await client.For("DimensionCombinations").Action("getCombinationDisplayValue").Set(parameters).ExecuteAsSingleAsync();
							}
							else
							{
								resultDictionary[index] = await client.For("DimensionSet").Action("getSetDisplayValue")
									.Set(new Dictionary<string, object> { { "_attributeNames", attributeNames }, { "_attributeValues", attributeValues } })
									.ExecuteAsSingleAsync();
							}
						}

						// extract the display values
						foreach (var result in resultDictionary.Values)
						{
							// Only the first value of each action result is kept, as a string.
							dimensionDisplayValues[dimensionFieldName].Add(result.Values.First().ToString());
						}
					}
				}
			}

			return dimensionDisplayValues;
		}

		/// <summary>
		/// Splits the query fields into unique fields and the fields to update, then per record
		/// either updates by a key dictionary, when the unique fields match the entity's unique
		/// fields exactly, or filters the table on the unique values and updates through that
		/// query.
		/// </summary>
		private async Task UpdateRecords(Guid sessionId, IQueryResult data, IODataClient client, TransactionLog log)
		{
			var query = data.ServerQuery;
			var dataSource = query.PrimaryDataSource;
			var batch = new ODataBatch(client);

			// Extract the unique fields from the data source
			var uniqueFieldKeysToFieldDict = ExtractUniqueFieldKeys(dataSource);
			// Fields to update are every query field that is not marked unique.
			var outputFieldsList = query.Fields.Where(field => !uniqueFieldKeysToFieldDict.ContainsKey(field.Key)).ToList(); // all fields that are not a unique field

			if (uniqueFieldKeysToFieldDict.Count == 0)
			{
				log.AddErrorMessage(data.Index, "At least one unique field is required.");
				return;
			}

			bool useEntityKeyMethod = ContainsAllKeys(sessionId, dataSource, uniqueFieldKeysToFieldDict.Values.ToList());
			data.InitReader();
			while (data.Read())
			{
				// Outputs and ranges are cleared on each record so the range filters added below
				// for the previous record do not pile up; the field lists used here were copied
				// out beforehand.
				query.ClearAllOutputFields();
				query.ClearAllRangeFields();
				// Keys are entity field names, with numeric fields defaulted by
				// GetValueFromQueryResult.
				var valuesToUpdateDict = outputFieldsList.ToDictionary(field => field.Name, field => GetValueFromQueryResult(data, field.Type, field.Key));
				if (useEntityKeyMethod)
				{
					// much faster, but can only be used when all keys are specified
					var fieldNameToFieldValueDict = uniqueFieldKeysToFieldDict.Values.ToDictionary(field => field.Name, field => GetValueFromQueryResult(data, field.Type, field.Key));

					batch += c => c.UpdateEntryAsync(dataSource.Name, fieldNameToFieldValueDict, valuesToUpdateDict);
				}
				else
				{
					// Need to query table by the unique columns - slower, but no other option.
					var oDataQuery = client.For(dataSource.Name);
					foreach (var kvp in uniqueFieldKeysToFieldDict)
					{
						// Each unique value becomes a range on its field, which AddFilters turns
						// into the OData filter for this record.
						dataSource.RangeFields.Add(kvp.Key, new FieldString(GetValueFromQueryResult(data, kvp.Value.Type, kvp.Key), dataSource, kvp.Value.Name));
					}
					new Reporting(_service).AddFilters(sessionId, query, oDataQuery);

					oDataQuery.Set(valuesToUpdateDict);
					batch += c => oDataQuery.UpdateEntryAsync();
				}

				log.UpdatedRecords++;

				// execute batch if batch size reached or last record
				if ((data.Index != 0 && data.Index % _service.UploadBatchSize == 0) || (data.Index + 1 == data.Count()))
				{
					await batch.ExecuteAsync();
					batch = new ODataBatch(client);
				}
			}
		}

		/// <summary>
		/// Collects output fields whose UniqueField attribute parses as true, keyed by field key;
		/// bool.Parse throws on text other than true or false.
		/// </summary>
		private static Dictionary<string, FieldOutputField> ExtractUniqueFieldKeys(DataSource dataSource)
		{
			var uniqueFields = new Dictionary<string, FieldOutputField>();
			foreach (var field in dataSource.OutputFields.Values)
			{
				if (field.Attributes.ContainsKey("UniqueField") && bool.Parse(field.Attributes["UniqueField"]))
				{
					uniqueFields.Add(field.Key, field);
				}
			}

			return uniqueFields;
		}

		/// <summary>
		/// Runs the query with its filters to fetch the matching records, then deletes each fetched
		/// record in batches; no match means no request is sent.
		/// </summary>
		private async Task DeleteRecords(Guid sessionId, IQueryResult data, ODataClient client, TransactionLog log)
		{
			var query = data.ServerQuery;
			var dataSource = query.PrimaryDataSource;

			var oDataQuery = client.For(dataSource.Name);
			var reporting = new Reporting(_service);
			reporting.AddFilters(sessionId, query, oDataQuery);

			var results = (await reporting.RunODataQuery(oDataQuery, query)).ToList();

			var batch = new ODataBatch(client);
			for (int i = 0; i < results.Count; i++)
			{
				var currentRecord = results[i];
				// currentRecord is a new local on each pass, so each queued delete keeps its own
				// record.
				batch += c => c.DeleteEntryAsync(dataSource.Name, currentRecord);

				// run batch if batch size reached or last item
				if ((i != 0 && i % _service.UploadBatchSize == 0) || i + 1 == results.Count)
				{
					await batch.ExecuteAsync();
					batch = new ODataBatch(client);
				}
			}
		}

		/// <summary>
		/// True only when the unique output fields match the entity's unique fields one for one by
		/// name: with entity keys A and B, outputs A and B give true, A alone gives false, and A
		/// and C give false because B is unmatched.
		/// </summary>
		private bool ContainsAllKeys(Guid sessionId, DataSource dataSource, IList<FieldOutputField> uniqueOutputFields)
		{
			bool containsAllKeys = false;

			// Get all entity fields for unique fields
			var uniqueEntityFields = _service.Entity(sessionId, dataSource.Name).GetUniqueFields();

			if (uniqueOutputFields.Count() == uniqueEntityFields.Count
				&& uniqueEntityFields.Count(entityField => uniqueOutputFields.Any(outputField => outputField.Name == entityField.Attributes["Name"])) == uniqueEntityFields.Count())
			{
				containsAllKeys = true;
			}

			return containsAllKeys;
		}
	}
}
