/*
 * Runs a report query against an OData service and returns it as a flat, row-based query result.
 * RunQuery builds a bound OData query from the query's primary data source, adds $select, $expand
 * and a $filter string built from the query's criterion groups, then fetches every page through
 * RunODataQuery. A 401 response, whether direct or wrapped in an AggregateException, triggers one
 * token refresh and rebuild through RetryRunQuery. ExtractRow then flattens the nested OData
 * records by cross joining child navigation results into one dictionary per output row, keyed by
 * field key. When the query aggregates, rounds dates or sorts, those rows go into an in-memory
 * SQLite table and the final result comes from SQL run there.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.OData.Edm;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.SQLite;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.CacheManager;
using Perceiveit.Data;
using Perceiveit.Data.Query;
using Simple.OData.Client;

namespace CyriRen.Atlas6.ServerServiceLibrary.OData
{
    /// <summary>
    /// Answers report queries over an OData service. Its only state is the service, so each
    /// RunQuery call builds a fresh client and query.
    /// </summary>
    internal class Reporting : IReporting
    {
        /// <summary>
        /// Supplies client settings, session lookup, token refresh, entity metadata and the data
        /// platform. Every OData call and filter conversion here depends on it.
        /// </summary>
        private readonly ODataService _service;

        public Reporting(ODataService service)
        {
            _service = service;
        }

        /// <summary>
        /// Returns the query's rows, flattened and, where needed, aggregated. Exceptions are logged
        /// before they leave. A WebRequestException that escapes the inner handlers is rewrapped as
        /// a plain Exception whose message is the response payload, or the extracted Ax7 error
        /// message. Any other exception is logged and rethrown unchanged.
        /// </summary>
        public IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            try
            {
                // The last settings flag is true only when the query carries a non-empty data area
                // id.
                var oDataClient = new ODataClient(_service.GetODataClientSettings(sessionId, true, !string.IsNullOrEmpty(query.GetDataAreaId())));

                var oDataQuery = GenerateODataQuery(sessionId, query, oDataClient);

                IEnumerable<IDictionary<string, object>> queryResult;

                // Blocking on .Result means failures of the async call can arrive wrapped in an
                // AggregateException, so both a direct WebRequestException and an aggregate are
                // handled below.
                try
                {
                    //Run OData query
                    queryResult = RunODataQuery(oDataQuery, query).Result;
                }
                catch (WebRequestException e1)
                {
                    //Handling expired token issue
                    if (e1.Code == HttpStatusCode.Unauthorized)
                    {
                        // Only one retry is made. If the refreshed call fails again, that
                        // exception is not caught by these inner handlers and goes to the outer
                        // ones.
                        queryResult = RetryRunQuery(sessionId, query);
                    }
                    else
                    {
                        // Rethrowing passes the error to the outer WebRequestException handler,
                        // which logs it and wraps the response text.
                        throw;
                    }
                }
                catch (AggregateException ae)
                {
                    //Handling expired token issue
                    if (ae.InnerExceptions.Any(innerException => innerException is WebRequestException && ((WebRequestException)innerException).Code == HttpStatusCode.Unauthorized))
                    {
                        queryResult = RetryRunQuery(sessionId, query);
                    }
                    else
                    {
                        // Every inner exception is logged on its own before one of them is
                        // rethrown.
                        foreach (var innerEx in ae.InnerExceptions)
                        {
                            //Some Ax services return inner exception of type HttpRequestException. 
                            //Because of this, the web request exception will not be captured in the event viewer log
                            //In following code replace those System.Exception objects for which base excpetion is WebRequestException with WebRequestException.
                            var odataEx = innerEx as WebRequestException;

                            if (odataEx != null)
                            {
                                AtlasEventLog.Write(_service.GetDataPlatform() == DataPlatform.Ax7 ? Util.ExtractAx7ErrorMessage(odataEx) : odataEx.Response, odataEx, EventLogEntryType.Error);
                            }
                            else
                            {
                                AtlasEventLog.Write(innerEx);
                            }
                        }

                        //retrieve first web exception and rethrow it
                        var exc = ae.InnerExceptions.FirstOrDefault(innerException => innerException is WebRequestException);

                        // A WebRequestException thrown here is caught by the outer handler and
                        // wrapped. Without one, the first inner exception is thrown as is.
                        if (exc != null) throw exc;
                        throw ae.InnerExceptions[0];
                    }
                }

                //Extract OData Result into Query Result
                IQueryResult result = ExtractODataResult(sessionId, query, queryResult);

                //Apply Aggregation / ValueMap (SQLite In Memory)

                bool hasAggregation = query.HasAggregation(); //Calculate once only
                // Date rounding counts only for fields whose computed type is a date. These three
                // checks are repeated in RunODataQuery, which drops the record limit when any is
                // true. They must stay identical, or a limit could be skipped when fetching
                // without being applied in SQL.
                bool containsMonthYearRounding = query.Fields.Any(f => f.DataRounding != DataRoundingType.None && f.GetComputedType().IsDate());
                bool hasSortingByTotalField = query.Fields.Any(f => f.SortOrder != SortOrder.None);

                if (hasAggregation || containsMonthYearRounding || hasSortingByTotalField)
                {
                    // RunODataQuery fetched all rows in this case, so the record limit is handed
                    // to the aggregation step whenever the query has one.
                    result = PerformAggregation(query, result as QueryResult, query.RecordLimit.HasValue);
                }

                return result;
            }
            catch (WebRequestException e)
            {
                AtlasEventLog.Write(e.Response, EventLogEntryType.Error);
                //If Ax service call returns an error, its payload will be reflected in odataEx.Response
                if (_service.GetDataPlatform() == DataPlatform.Ax7)
                {
                    // On Ax7 the error detail sits inside the response payload, so the message is
                    // extracted from it. Other platforms use the raw response text.
                    throw new Exception(Util.ExtractAx7ErrorMessage(e), e);
                }
                else
                {
                    throw new Exception(e.Response, e);
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Refreshes the session's authorization token and repeats the whole build and fetch with a
        /// new client created after the refresh. The session is cast to ODataSession, so a session
        /// of another type throws InvalidCastException.
        /// </summary>
        private IEnumerable<IDictionary<string, object>> RetryRunQuery(Guid sessionId, IServerQuery query)
        {
            //Update OData token & run it again
            _service.UpdateAuthorizationToken((ODataSession)_service.GetServerSession(sessionId));

            var oDataClient = new ODataClient(_service.GetODataClientSettings(sessionId, true, !string.IsNullOrEmpty(query.GetDataAreaId())));

            var oDataQuery = GenerateODataQuery(sessionId, query, oDataClient);

            return RunODataQuery(oDataQuery, query).Result;
        }
        
        /// <summary>
        /// Starts a bound query on the primary data source's entity set. It then adds selects and
        /// expands for the whole data source tree before the filter. The returned builder has not
        /// been run yet.
        /// </summary>
        private IBoundClient<IDictionary<string, object>> GenerateODataQuery(Guid sessionId, IServerQuery query, ODataClient client)
        {
            var primaryDataSource = query.PrimaryDataSource;

            //Build query object
            var oDataQuery = client.For(primaryDataSource.Name);

            AddDataSources(query, primaryDataSource, oDataQuery);

            AddFilters(sessionId, query, oDataQuery);

            return oDataQuery;
        }

        /// <summary>
        /// Walks the data source tree depth first. Each child is expanded by its full navigation
        /// path from the root, so a grandchild gets its own expand such as Lines/Product.
        /// </summary>
        private void AddDataSources(IServerQuery query, DataSource dataSource, IBoundClient<IDictionary<string, object>> oDataQuery)
        {
            AddFields(query, dataSource, oDataQuery);

            foreach (var childDataSource in dataSource.ChildDataSources.Values)
            {
                oDataQuery.Expand(BuildDataSourceODataName(query, childDataSource));

                AddDataSources(query, childDataSource, oDataQuery);
            }
        }

        /// <summary>
        /// Maps each range field key to its slash-separated OData path. AtlasQueryBuilder then
        /// produces criterion groups and stores their values in paramsList under parameter names,
        /// and those groups become one $filter string. The identity lambda passes values through
        /// unchanged; ConvertFilterValue does the OData formatting later.
        /// </summary>
        internal void AddFilters(Guid sessionId, IServerQuery query, IBoundClient<IDictionary<string, object>> oDataQuery)
        {
            var fieldKeyToODataFieldNameDict = query.GetRangeFields().ToDictionary(@field => @field.Key, @field => BuildFieldODataName(query, @field));

            var paramsList = new Dictionary<string, string>();

            //Build the where clause in a similar manner to the SqlQuery function as we are going to be using the parameter names.
            //Builds the where clause
            var queryWhere = AtlasQueryBuilder.BuildQueryWhereClause(query, paramsList, entityName => _service.Entity(sessionId, entityName, false), value => value, true);
            
            BuildQueryWhere(queryWhere, oDataQuery, paramsList, fieldKeyToODataFieldNameDict);
        }
        
        private static void AddFields(IServerQuery query, DataSource dataSource, IBoundClient<IDictionary<string, object>> oDataQuery)
        {
            // Fields are selected explicitly only when the query has at most ten fields. With
            // more, no $select is added and the service returns all properties. The count covers
            // all query fields, while the selects come from this data source's output fields.
            if (query.Fields.Count <= 10)
            {
                foreach (var field in dataSource.OutputFields.Values)
                {
                    oDataQuery.Select(BuildFieldODataName(query,field));
                }
            }
        }

        /// <summary>
        /// Each criterion group becomes one clause, and groups are joined with and. Inside a group,
        /// the criterion being added decides the operator: or normally, and when it is negated. For
        /// example, group [A, not B, C] gives ((A and not (B)) or C), and a second group D yields
        /// ((A and not (B)) or C) and D.
        /// </summary>
        private void BuildQueryWhere(IEnumerable<List<Criterion>> queryWhere, IBoundClient<IDictionary<string, object>> oDataQuery, Dictionary<string, string> paramsList, Dictionary<string, string> fieldKeyToODataFieldNameDict)
        {
            // first only tracks whether fullClause has been set yet.
            bool first = false;
            string fullClause = null;

            foreach (List<Criterion> criterionList in queryWhere)
            {
                string clause = null;

                foreach (Criterion criterion in criterionList)
                {
                    var columnWhereClause = GenerateWhereClause(criterion, paramsList, fieldKeyToODataFieldNameDict);

                    // A null clause, from a Like on a non-string field, is skipped entirely, along
                    // with its negation.
                    if (columnWhereClause != null)
                    {
                        bool toNegate = criterion.IsNegate;

                        if (toNegate)
                        {
                            columnWhereClause = string.Format("{0} ({1})", "not", columnWhereClause);
                        }

                        if (clause == null)
                        {
                            clause = columnWhereClause; // If this is the first column of this entity, then do not append the logical operator to the start, just assign it to the clause var.
                        }
                        else
                        {
                            clause = toNegate
                                ? string.Format("({0} {1} {2})", clause, "and", columnWhereClause)
                                : string.Format("({0} {1} {2})", clause, "or", columnWhereClause);
                        }
                    }
                }

                if (clause != null)
                {
                    //we need to complete the filter by filter and parenthesis.
                    if (!first)
                    {
                        fullClause = clause;
                        first = true;
                    }
                    else
                    {
                        fullClause = string.Format("{0} {1} {2}", fullClause, "and", clause);
                    }
                }
            }

            if (fullClause != null)
            {
                // When every group produced nothing, no $filter is added and the service returns
                // unfiltered rows.
                oDataQuery.Filter(fullClause);
            }
        }

        /// <summary>
        /// Translates one criterion into OData filter syntax from the field's OData path and the
        /// value stored under its first parameter name; Between also reads the second. A missing
        /// key in either dictionary throws KeyNotFoundException. Returns null only for Like on a
        /// field whose type is not String.
        /// </summary>
        private string GenerateWhereClause(Criterion criterion, Dictionary<string, string> paramsList, Dictionary<string, string> fieldKeyToODataFieldNameDict)
        {
            //Retrieve fielname from ODataFieldNames array.
            var fieldName = fieldKeyToODataFieldNameDict[criterion.FilterField.Key];

            var parameterValue = paramsList[criterion.ParameterNames[0]];

            string valueToCompare = ConvertFilterValue(criterion.Column, parameterValue);

            string clause = null;

            switch (criterion.Compare)
            {
                case CompareOperation.Equals:
                    clause = string.Format("{0} {1} {2}", fieldName, "eq", valueToCompare);
                    break;
                case CompareOperation.GreaterThan:
                    clause = string.Format("{0} {1} {2}", fieldName, "gt", valueToCompare);
                    break;
                case CompareOperation.GreaterThanEqual:
                    clause = string.Format("{0} {1} {2}", fieldName, "ge", valueToCompare);
                    break;
                case CompareOperation.LessThan:
                    clause = string.Format("{0} {1} {2}", fieldName, "lt", valueToCompare);
                    break;
                case CompareOperation.LessThanEqual:
                    clause = string.Format("{0} {1} {2}", fieldName, "le", valueToCompare);
                    break;
                case CompareOperation.Between:
                    // Between is inclusive at both ends: Amount between 10 and 20 becomes (Amount
                    // ge 10 and Amount le 20).
                    var valueToCompare2 = ConvertFilterValue(criterion.Column, paramsList[criterion.ParameterNames[1]]);

                    clause = string.Format(
                        "({0} {1} {2} {3} {4} {5} {6})", fieldName, "ge",
                        valueToCompare, "and", fieldName, "le", valueToCompare2);
                    break;
                case CompareOperation.Like:
                    if ("String" == criterion.Column.GetFieldType())
                    {
                        //Non-AX datasources like CRM do not support String contains operation
                        if (_service.GetDataPlatform() == DataPlatform.Ax7)
                        {
                            // On Ax7 the converted literal is compared with eq as is, asterisks
                            // included.
                            clause = string.Format("{0} {1} {2}", fieldName, "eq", valueToCompare);
                        }
                        else
                        {
                            // Remove '*' from beginning and end.
                            valueToCompare = valueToCompare.Replace("*", string.Empty);

                            // The function is chosen from the raw value, while every asterisk,
                            // interior ones too, has already been stripped from the literal. So
                            // *abc* gives contains(Name, 'abc'), *abc gives endswith, abc* gives
                            // startswith. A value with no leading or trailing asterisk throws.
                            if (parameterValue.StartsWith("*") && parameterValue.EndsWith("*"))
                            {
                                clause = string.Format("{0}({1}, {2})", "contains", fieldName, valueToCompare);
                            }
                            else if (parameterValue.StartsWith("*"))
                            {
                                clause = string.Format("{0}({1}, {2})", "endswith", fieldName, valueToCompare);
                            }
                            else if (parameterValue.EndsWith("*"))
                            {
                                clause = string.Format("{0}({1}, {2})", "startswith", fieldName, valueToCompare);
                            }
                            else
                            {
                                throw new Exception(string.Format("Unsupported filter: {0}", parameterValue));
                            }
                        }
                    }
                    break;

                default:
                    // Any compare operation not listed above throws.
                    throw new ArgumentOutOfRangeException(string.Format("Unsupported compare method: {0}", criterion.Compare));
            }

            return clause;
        }

        /// <summary>
        /// Formats a raw filter value as an OData literal according to the field's type. Enum
        /// values get the EnumType attribute as a prefix, such as Ns.Color'Red'. Integer, Int64 and
        /// Real values are left unquoted. Any other type becomes a quoted string with its quotes
        /// escaped.
        /// </summary>
        private static string ConvertFilterValue(EntityField field, string rawFilterValue)
        {
            string resultValue;

            string fieldType = field.GetFieldType();

            switch (fieldType)
            {
                case "Enum":
                    resultValue = string.Format("{0}'{1}'", field.Attributes["EnumType"], EscapeFilterLiteral(rawFilterValue));
                    break;
                case "Date":
                case "DateTime":
                    // Values are written in round-trip ISO format with a zero offset, so the
                    // parsed wall-clock time is treated as UTC: 13:45 becomes
                    // T13:45:00.0000000+00:00. An empty value falls back to the fixed 1900 date.
                    // DateTime.Parse uses the current culture.
                    resultValue = string.IsNullOrEmpty(rawFilterValue) ?
                                        new DateTimeOffset(new DateTime(1900, 1, 1), TimeSpan.Zero).ToString("O", CultureInfo.InvariantCulture) :
                                        new DateTimeOffset(DateTime.Parse(rawFilterValue), TimeSpan.Zero).ToString("O", CultureInfo.InvariantCulture);
                    break;
                case "Time":
                    // When the service types the time as Int32, the value is sent as seconds since
                    // midnight, so 01:30:00 gives 5400. Otherwise the raw text is sent unquoted.
                    resultValue = field.Attributes["EdmType"] != EdmPrimitiveTypeKind.Int32.ToString() ?
                        rawFilterValue :
                        DateTime.Parse(rawFilterValue).TimeOfDay.TotalSeconds.ToString(CultureInfo.InvariantCulture);
                    break;
                case "Integer":
                case "Int64":
                case "Real":
                    resultValue = rawFilterValue;
                    break;
                default:
                    resultValue = string.Format("'{0}'", EscapeFilterLiteral(rawFilterValue));
                    break;
            }

            return resultValue;
        }

        /// <summary>
        /// A null input returns null, and O'Brien becomes O''Brien.
        /// </summary>
        private static string EscapeFilterLiteral(string value)
        {
            //Single quotes inside an OData string literal are escaped by doubling them
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a child data source's expand path by prepending each ancestor's ParentFieldName
        /// until it reaches a data source whose ParentFieldName is null. For Product under Lines
        /// under the root, the result is Lines/Product.
        /// </summary>
        private static string BuildDataSourceODataName(IServerQuery query, DataSource dataSource)
        {
            var dataSourceNameParts = new List<string>() { dataSource.ParentFieldName };

            //Get parent data source
            var parent = query.DataSourcesDict[dataSource.ParentFieldDataSourceKey];

            //Traverse up the chain of parent data sources                
            while (parent.ParentFieldName != null) //Chemical SDS has root data source which doesn't have ParentFieldName
            {
                dataSourceNameParts.Insert(0, parent.ParentFieldName);

                //Get parent of parent data source
                parent = query.DataSourcesDict[parent.ParentFieldDataSourceKey];
            }

            return string.Join("/", dataSourceNameParts);
        }

        /// <summary>
        /// Prefixes a field's name with the navigation path of its data source. A root field stays
        /// Name, while one two levels down becomes Lines/Product/Name. Unlike
        /// BuildDataSourceODataName, the walk stops on an empty parent name as well as a null one.
        /// </summary>
        private static string BuildFieldODataName(IServerQuery query, Field field)
        {
            var fieldNameParts = new List<string>() { field.Name };

            //Get the data source of the field
            var dataSource = query.DataSourcesDict[field.DataSourceKey];

            var parentFieldName = dataSource.ParentFieldName;
            while (!string.IsNullOrEmpty(parentFieldName))
            {
                fieldNameParts.Insert(0, parentFieldName);

                dataSource = query.DataSourcesDict[dataSource.ParentFieldDataSourceKey];
                parentFieldName = dataSource.ParentFieldName;
            }

            return string.Join("/", fieldNameParts);
        }

        /// <summary>
        /// Flattens the nested OData records, starting at the primary data source, and wraps the
        /// rows in a QueryResult.
        /// </summary>
        internal IQueryResult ExtractODataResult(Guid sessionId, IServerQuery query, IEnumerable<IDictionary<string, object>> result)
        {
            return new QueryResult(query, ExpandRecords(sessionId, result, query.PrimaryDataSource));
        }

        /// <summary>
        /// Each record may give zero, one or many flat rows. SelectMany joins them lazily, so no
        /// row is built until the sequence is enumerated.
        /// </summary>
        private IEnumerable<IDictionary<string, object>> ExpandRecords(Guid sessionId, IEnumerable<IDictionary<string, object>> recordList, DataSource dataSource)
        {
            return recordList.SelectMany(rec => ExtractRow(sessionId, dataSource, rec));
        }

        /// <summary>
        /// Turns one OData record into flat rows keyed by field key. A data source without children
        /// yields exactly one row with its own fields. Otherwise the rows from each child are cross
        /// joined, and the parent's fields are written into every joined row. An order with two
        /// lines and one customer gives 2 × 1 = 2 rows. An empty child collection adds no rows, so
        /// the parent record then yields none.
        /// </summary>
        private IEnumerable<IDictionary<string, object>> ExtractRow(Guid sessionId, DataSource dataSource, IDictionary<string, object> oDataRecord)
        {

            if (!dataSource.ChildDataSources.Any())
            {
                //Build up for the primary data source
                var row = new Dictionary<string, object>();

                PopulateRecord(dataSource, oDataRecord, row);

                yield return row;
            }
            else
            {
                // The entity metadata tells whether each navigation property is a collection.
                var entity = _service.Entity(sessionId, dataSource.Name, false);

                IEnumerable<IDictionary<string, object>> aggregatedRecordList = null; //It will be a list of rows, which eventually will corresponds with query result

                // A missing or null navigation value is joined as a single empty row. The parent
                // still yields a row, with that child's field keys simply absent.
                foreach (var childDataSource in dataSource.ChildDataSources.Values)
                {
                    //Some OData response leaves out skipped elements from OData result.
                    //In a case below result will have no values, so we will return record with one cell with Null value.
                    if (oDataRecord.ContainsKey(childDataSource.ParentFieldName) && oDataRecord[childDataSource.ParentFieldName] != null)
                    {
                        // First throws if the entity has no relation named like the child's
                        // ParentFieldName. The IsCollection attribute must parse as a boolean.
                        if (bool.Parse(entity.Relations.First(rel => rel.Attributes["Name"].Equals(childDataSource.ParentFieldName)).Attributes["IsCollection"]))
                        {
                            //Expand collection on cross join it
                            aggregatedRecordList = PerformCrossJoin(aggregatedRecordList, ExpandRecords(sessionId, (IEnumerable<IDictionary<string, object>>)oDataRecord[childDataSource.ParentFieldName], childDataSource).ToList());
                        }
                        else
                        {
                            //Move deeper down the collection to the tree data structure
                            aggregatedRecordList = PerformCrossJoin(aggregatedRecordList, ExtractRow(sessionId, childDataSource, (IDictionary<string, object>)oDataRecord[childDataSource.ParentFieldName]).ToList());
                        }
                    }
                    else
                    {
                        //OData query result doesn't contain child data source
                        aggregatedRecordList = PerformCrossJoin(aggregatedRecordList, new List<IDictionary<string, object>>() { new Dictionary<string, object>() });
                    }
                }

                if (aggregatedRecordList != null)
                {
                    foreach (var row in aggregatedRecordList)
                    {
                        // Parent fields are written after the join, into the same dictionary
                        // instances the join produced.
                        PopulateRecord(dataSource, oDataRecord, row);

                        yield return row;
                    }
                }
            }
        }

        /// <summary>
        /// When the left side is null, the right side is returned unchanged, which seeds the join
        /// with the first child. Otherwise every pair is merged into a new dictionary: 2 rows × 3
        /// rows give 6, and an empty side gives none. ToDictionary throws if the two rows share a
        /// key.
        /// </summary>
        private IEnumerable<IDictionary<string, object>> PerformCrossJoin(
            IEnumerable<IDictionary<string, object>> currentResultSet,
            IList<IDictionary<string, object>> resultSetToCrossJoin)
        {
            if (currentResultSet == null)
            {
                currentResultSet = resultSetToCrossJoin;
            }
            else
            {
                //Merge two dictionaries and get cross join of two result sets
                var list = new List<IDictionary<string, object>>();

                foreach (var set1 in currentResultSet)
                {
                    foreach (var set2 in resultSetToCrossJoin)
                    {
                        list.Add(set1.Concat(set2).ToDictionary(x => x.Key, x => x.Value));
                    }
                }

                currentResultSet = list;
            }

            return currentResultSet;
        }

        /// <summary>
        /// Copies this data source's output fields from the OData record into the flat row under
        /// each field's Key, not its Name, so rows from different data sources can be merged. A
        /// property absent from the record is not written at all, so its key stays missing.
        /// </summary>
        private static void PopulateRecord(DataSource dataSource, IDictionary<string, object> oDataRecord, IDictionary<string, object> record)
        {
            foreach (var field in dataSource.OutputFields.Values)
            {
                //Skipped propery will be returned as null
                if (oDataRecord.ContainsKey(field.Name))
                {
                    object value;

                    var fieldType = field.Type;

                    // DateTimeOffset values are converted to UTC: 23:00 at offset -05:00 becomes
                    // 04:00 the next day. Date fields then keep only the UTC date part. Values of
                    // other types pass through unchanged.
                    if (fieldType == "DateTime" && oDataRecord[field.Name] is DateTimeOffset)
                    {
                        value = ((DateTimeOffset)oDataRecord[field.Name]).UtcDateTime;
                    }
                    else if (fieldType == "Date" && oDataRecord[field.Name] is DateTimeOffset)
                    {
                        value = ((DateTimeOffset)oDataRecord[field.Name]).UtcDateTime.Date;
                    }
                    else
                    {
                        value = oDataRecord[field.Name];
                    }
                    record[field.Key] = value;
                }
            }
        }

        /// <summary>
        /// Fetches the query's entries and follows server paging links. The record limit counts
        /// top-level entries. It is dropped when the query aggregates, rounds dates or sorts,
        /// because the limit is then applied in SQL.
        /// </summary>
        internal async Task<IEnumerable<IDictionary<string, object>>> RunODataQuery(IBoundClient<IDictionary<string, object>> oDataQuery, IServerQuery query)
        {
            //There is no point for OData to apply undue restriction on record limit when query involves aggregation or months/year rounding
            bool hasAggregation = query.HasAggregation(); //Calculate once only
            bool containsMonthYearRounding = query.Fields.Any(f => f.DataRounding != DataRoundingType.None && f.GetComputedType().IsDate());
            bool hasSortingByTotalField = query.Fields.Any(f => f.SortOrder != SortOrder.None);

            uint? recordLimit = hasAggregation || containsMonthYearRounding || hasSortingByTotalField ? (uint?)null : query.RecordLimit;

            //Handle OData paging
            var annotations = new ODataFeedAnnotations();

            List<IDictionary<string, object>> result = (await oDataQuery.FindEntriesAsync(annotations)).ToList();

            // Paging stops once no next link remains or enough entries are in hand. With limit 50
            // and pages of 20, three pages give 60 entries, trimmed to 50 below. A limit of 0
            // fetches only the first page.
            while (annotations.NextPageLink != null && (!recordLimit.HasValue || result.Count < recordLimit))
            {
                var eventual = await oDataQuery.FindEntriesAsync(annotations.NextPageLink, annotations);
                result.AddRange(eventual.ToList());
            }

            //Restriction is on the number of rows returned rather than the amount of inner rows that exist.
            if (recordLimit.HasValue && result.Count > recordLimit)
            {
                result = result.Take(Convert.ToInt32(recordLimit)).ToList();
            }

            return result;
        }

        /// <summary>
        /// Method to be used when OData service doesn't provide aggregation or any other features that we need.
        /// IMPORTANT:  EXPAND OPERATION BY CONTAINMENT IS NOT SUPPORTED IN THIS METHOD. ONLY EXPAND BY REFERENCE IS SUPPORTED 
        /// </summary>
        /// <returns></returns>
        private static QueryResult PerformAggregation(IServerQuery query, QueryResult queryResult, bool isApplyRecordLimit)
        {
            // Loads the flattened rows into a temporary in-memory SQLite table named after the
            // primary data source, with one column per query field. It then runs the aggregation
            // SQL built from the query and returns that result as a new QueryResult.
            var tableName = query.PrimaryDataSource.Name;

            using DbConnection inMemoryDatabaseConn = DBHelper.CreateMemoryDbConnection();

            // The in-memory table exists only while the connection is open; the connection is
            // disposed, and the table dropped, once the aggregated result has been read.
            inMemoryDatabaseConn.Open();

            //Create table based on input query
            var createTableStatement = DBQuery.Create.Table(tableName);

            foreach (var rangeField in query.Fields)
            {
                var fieldType = rangeField.Type;

                // Columns are named by field Key, the same keys PopulateRecord uses for row
                // values, and typed from each field's type.
                createTableStatement.Add(rangeField.Key, SQLiteUtility.GetDbType(fieldType), -1, DBColumnFlags.AutoinserValueDelayed);
            }

            using var command = inMemoryDatabaseConn.CreateCommand();
            command.CommandText = SQLiteUtility.ToSQL(createTableStatement);
            command.ExecuteNonQuery();

            //Insert query result records
            new ImportSqlQueryResultWithoutEntity(inMemoryDatabaseConn, tableName, queryResult).ImportData();

            //Aggregate data on the temporary table we just created
            string strSql = new AtlasQueryBuilder(null).BuildODataAggregationQuerySqlStatement(query, isApplyRecordLimit);

            // The statement runs with an empty parameter dictionary.
            queryResult = AtlasCacheManager.RunQuery(inMemoryDatabaseConn, strSql, new Dictionary<string, string>(), query, outputfield => outputfield.Type, true);

            return queryResult;
        }

    }
}
