/*
 * Turns one batch upload task into several, one per distinct value of a split column, each
 * carrying only the rows for that value. SplitTask takes the company path when the split column is
 * the DataAreaId field, and then reads the values from the template's comma-separated DataAreaId.
 * Otherwise it reads the values from the query results themselves. Both paths group positions with
 * SplitDataToRanges. For each group they copy rows from every QueryResult, clone its query with a
 * prefixed title, narrowed filters and a DataAreaId address, and append a new UploadTask to the
 * caller's list. A failure returns false and leaves a message on the original task's status.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace CyriRen.Atlas40.AIBase.BatchTasks
{
    /// <summary>
    /// Split BatchUpload Upload task to several Upload task.
    /// Use to upload data with different column.
    /// </summary>
    public class UploadTaskSplitter
    {
        /// <summary>
        /// Source task: it supplies SplitByColumn and Template, and it receives the status message
        /// on any failure.
        /// </summary>
        private readonly UploadTask _uploadTask;
        /// <summary>
        /// Query whose DataAreaId and DataAreaId attribute drive company splitting and range
        /// addresses, and whose ReportTitle is prefixed for each group.
        /// </summary>
        private readonly Query _template;
        /// <summary>
        /// Results to split; each one yields one new result per group, in this list's order.
        /// </summary>
        private readonly List<QueryResult> _dataList;
        /// <summary>
        /// Caller-owned output list; tasks are only appended, so tasks added for earlier groups
        /// stay in it when a later group fails.
        /// </summary>
        private readonly List<UploadTask> _splitUploadTasks;
        /// <summary>
        /// Optional; given the DataAreaId attribute, returns a count that must equal the number of
        /// split values before per-group addresses are built.
        /// </summary>
        private readonly Func<string, int> _getContentCount;
        /// <summary>
        /// Optional; given that attribute and an inclusive start and end index, returns the address
        /// of that sub-range.
        /// </summary>
        private readonly Func<string, int, int, string> _getSubContentAddress;

        /// <summary>
        /// Both callbacks must be supplied for addresses to be narrowed; without them every split
        /// task keeps the template's DataAreaId attribute.
        /// </summary>
        public static UploadTaskSplitter Create(UploadTask uploadTask,
            Query template,
            List<QueryResult> dataList,
            List<UploadTask> splitUploadTasks,
            Func<string, int> getContentSubRangeCount = null,
            Func<string, int, int, string> getContentSubRange = null)
        {
            return new UploadTaskSplitter(uploadTask, template, dataList, splitUploadTasks, getContentSubRangeCount, getContentSubRange);
        }

        private UploadTaskSplitter(UploadTask uploadTask,
            Query template,
            List<QueryResult> dataList,
            List<UploadTask> splitUploadTasks,
            Func<string, int> getContentCount,
            Func<string, int, int, string> getSubContentAddress)
        {
            _uploadTask = uploadTask;
            _template = template;
            _dataList = dataList;
            _splitUploadTasks = splitUploadTasks;
            _getContentCount = getContentCount;
            _getSubContentAddress = getSubContentAddress;
        }

        /// <summary>
        /// Returns true when split tasks were appended; each call appends again to the output list.
        /// </summary>
        public bool SplitTask()
        {
            if (IsSplitByCompany(_uploadTask))
                return SplitUploadTemplateByCompany();
            else
                return SplitUploadTemplateByColumn();
        }

        /// <summary>
        /// Splits by the values GetSplitData reads from the results, so groups follow the row order
        /// of the data.
        /// </summary>
        private bool SplitUploadTemplateByColumn()
        {
            var splitData = GetSplitData();
            // No column, no matching results or a single value means there is nothing to split, so
            // one task with the template and all the data is added.
            if (splitData == null || splitData.Length <= 1)
            {
                var newTemplate = new UploadTask(_template)
                    {
                        UploadData = _dataList
                    };
                _splitUploadTasks.Add(newTemplate);
                return true;
            }

            string dataAreaId;
            _template.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId, out dataAreaId);
            var rangeAddress = dataAreaId;
            var isQuerySupportsGetRange = false;
            // Sub-addresses are used only when the address holds exactly one item per split value,
            // so index i in the data maps to item i of the address.
            if (_getContentCount != null && _getSubContentAddress != null && !string.IsNullOrEmpty(dataAreaId))
            {
                var rangeContentCount = _getContentCount(dataAreaId);
                isQuerySupportsGetRange = rangeContentCount == splitData.Length;
            }

            if (splitData.Length > 0)
            {
                // Total number of split values; company and filter lists are indexed by position
                // only when their length equals it.
                var totalDataList = splitData.Length;
                // Example: values A,A,B,A give group A with runs 0-1 and 3-3 and group B with run
                // 2-2, so two tasks are made.
                var splitDataList = SplitDataToRanges(splitData);
                try
                {
                    foreach (var range in splitDataList)
                    {
                        var enumerable = new List<QueryResult>();
                        if (isQuerySupportsGetRange)
                        {
                            var list = new List<string>();
                            foreach (var row in range.Ranges)
                            {
                                list.Add(_getSubContentAddress(dataAreaId, row.Start, row.End));
                            }
                            // Runs 0-1 and 3-3 join two sub-addresses behind one "="; without
                            // range support, rangeAddress keeps the template's attribute for every
                            // group.
                            rangeAddress = string.Format("={0}", string.Join(",", list));
                        }

                        var dataValue = range.DataValue;

                        foreach (var queryResult in _dataList)
                        {
                            var query = queryResult.Query;
                            var resultTable = new List<Dictionary<string, object>>();
                            switch (query.QueryType)
                            {
                                // Header results: with one row per split value, the group's first
                                // row is used; a single row is shared by every group; any other
                                // count fails the split.
                                case QueryType.ReadingLog:
                                    if (queryResult.Count() == splitData.Length)
                                        ReadFirstRowInRange(range, queryResult, resultTable);
                                    else
                                    {
                                        if (queryResult.Count() == 1)
                                        {
                                            ReadFirstRowOnly(queryResult, resultTable);
                                        }
                                        else
                                        {
                                            _uploadTask.TaskStatus.StatusMessage = string.Format("Failed to match header rows {0} with line rows {1}",
                                                                                                 queryResult.Count(), splitData.Length);
                                            return false;
                                        }
                                    }
                                    break;
                                case QueryType.Standard:
                                case QueryType.Snapshot:
                                case QueryType.Ledger:
                                case QueryType.FixedAssetVoucher:
                                    // Line results: none gives an empty table, one row is copied
                                    // to every group, and more rows must match the split count one
                                    // to one so that the group's runs can index them.
                                    if (queryResult.Count() != 0)
                                    {
                                        if (queryResult.Count() == 1)
                                        {
                                            ReadFirstRowOnly(queryResult, resultTable);
                                        }
                                        else
                                        {
                                            if (splitData.Length != queryResult.Count())
                                            {
                                                _uploadTask.TaskStatus.StatusMessage = string.Format("Company does not match records {0} =/= {1}",
                                                                                                     splitData.Length, queryResult.Count());
                                                return false;
                                            }
                                            ReadEveryRowInRange(range, queryResult, resultTable);
                                        }
                                    }
                                    break;
                            }

                            var splitQuery = ObjectCopier.Clone<Query>(query);
                            // The title becomes "(value) : template title", so group B of a
                            // template titled Sales reads "(B) : Sales".
                            splitQuery.ReportTitle = string.Format("({0}) : {1}", dataValue, _template.ReportTitle);
                            // Every result in one task gets the same group address.
                            splitQuery.Attributes[AtlasQueryAttributeName.DataAreaId] = rangeAddress;
                            // company
                            SplitQueryCompany(splitQuery, range, totalDataList);
                            // filter
                            SplitQueryFilters(splitQuery, range, totalDataList);

                            var newResult = new QueryResultImpl(splitQuery, resultTable);
                            enumerable.Add(newResult);
                        }

                        Query temp;
                        // The task's own query is the first result's split query; with no results,
                        // a template clone gets the prefixed title instead.
                        if (enumerable.Count > 0)
                            temp = enumerable[0].Query;
                        else
                        {
                            temp = ObjectCopier.Clone<Query>(_template);
                            temp.ReportTitle = string.Format("({0}) : {1}", dataValue, temp.ReportTitle);
                        }
                        // Also gives the fallback clone the group's address.
                        temp.Attributes[AtlasQueryAttributeName.DataAreaId] = rangeAddress;
                        var newUploadTask = new UploadTask(temp)
                            {
                                UploadData = enumerable
                            };
                        _splitUploadTasks.Add(newUploadTask);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from reading or from the callbacks end the split; tasks already
                    // appended stay in the output list.
                    _uploadTask.TaskStatus.StatusMessage = string.Format("Split failed: {0}\r\n{1}", ex.Message, ex.StackTrace);
                    return false;
                }
            }
            else
            {
                _uploadTask.TaskStatus.StatusMessage = string.Format("Company does not match records {0} =/= {1}", splitData.Length, _dataList[0].Count());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the split column's value for each row, or null when the column is not found or
        /// no result of the matching kind exists.
        /// </summary>
        private string[] GetSplitData()
        {
            var splitColumnName = _uploadTask.SplitByColumn;
            var uploadDataColumns = _uploadTask.Template;
            // A journal header column matches case-insensitively and is read only from ReadingLog
            // results; otherwise the column is looked up among the template's columns and read
            // from every non-ReadingLog result.
            var column = uploadDataColumns.JournalHeaderColumns.Find(delegate(Column col)
                {
                    return !string.IsNullOrEmpty(col.FieldKey) && col.FieldKey.Equals(splitColumnName, StringComparison.InvariantCultureIgnoreCase);
                });
            var isJournalColumn = true;
            if (column == null)
            {
                column = uploadDataColumns.ColumnGetByFieldKey(splitColumnName);
                isJournalColumn = false;
            }
            if (column != null)
            {
                // One list is shared across results, so values from several matching results are
                // concatenated in _dataList order.
                var list = new List<string>();
                string[] headerList = null;
                foreach (var result in _dataList)
                {
                    var queryType = result.Query.QueryType;
                    if (queryType == QueryType.ReadingLog)
                    {
                        if (isJournalColumn)
                        {
                            result.InitReader();
                            while (result.Read())
                            {
                                list.Add(result.GetStringValue(splitColumnName));
                            }
                            headerList = list.ToArray();
                        }
                    }
                    else if (!isJournalColumn)
                    {
                        result.InitReader();
                        while (result.Read())
                        {
                            list.Add(result.GetStringValue(splitColumnName));
                        }
                        headerList = list.ToArray();
                    }
                }
                return headerList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True when SplitByColumn equals the key of a DataAreaId field built on the template's
        /// primary data source.
        /// </summary>
        private static bool IsSplitByCompany(UploadTask uploadTask)
        {
            var template = uploadTask.Template;
            var columnField = new FieldOutputField(null, "DataAreaId", "DataAreaId", template.PrimaryDataSource, "String");

            return uploadTask.SplitByColumn.Equals(columnField.Key);
        }

        /// <summary>
        /// Splits by the template's comma-separated DataAreaId, using each company's position as
        /// the row index in every result; "C1,C2,C1" gives C1 runs 0-0 and 2-2 and C2 run 1-1.
        /// </summary>
        private bool SplitUploadTemplateByCompany()
        {
            // A null DataAreaId becomes empty, which splits into one entry and so yields a single
            // unsplit task.
            var dataAreaId = _template.DataAreaId ?? string.Empty;
            var company = dataAreaId.Split(',');
            if (company.Length <= 1)
            {
                var newTemplate = new UploadTask(_template)
                    {
                        UploadData = _dataList
                    };
                _splitUploadTasks.Add(newTemplate);
                return true;
            }

            string dataAreaIdRange;
            _template.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId, out dataAreaIdRange);
            var rangeAddress = dataAreaIdRange;
            var isAbleToGetRange = false;
            if (_getContentCount != null && _getSubContentAddress != null && !string.IsNullOrEmpty(dataAreaIdRange))
            {
                var rangeContentCount = _getContentCount(dataAreaIdRange);
                // Same rule as the column path: the address must hold one item per company.
                isAbleToGetRange = rangeContentCount == company.Length;
            }

            if (company.Length > 0)
            {
                var totalDataList = company.Length;
                var splitData = SplitDataToRanges(company);
                try
                {
                    foreach (var range in splitData)
                    {
                        var enumerable = new List<QueryResult>();
                        if (isAbleToGetRange)
                        {
                            var list = new List<string>();
                            foreach (var row in range.Ranges)
                            {
                                list.Add(_getSubContentAddress(dataAreaIdRange, row.Start, row.End));
                            }
                            rangeAddress = string.Format("={0}", string.Join(",", list));
                        }

                        var dataValue = range.DataValue;

                        foreach (var queryResult in _dataList)
                        {
                            var query = queryResult.Query;
                            var resultTable = new List<Dictionary<string, object>>();
                            switch (query.QueryType)
                            {
                                case QueryType.ReadingLog:
                                    if (queryResult.Count() == company.Length)
                                        ReadFirstRowInRange(range, queryResult, resultTable);
                                    else
                                    {
                                        if (queryResult.Count() == 1)
                                            ReadFirstRowOnly(queryResult, resultTable);
                                        else
                                        {
                                            _uploadTask.TaskStatus.StatusMessage = string.Format("Failed to match header rows {0} with line rows {1}",
                                                                                                 queryResult.Count(), company.Length);
                                            return false;
                                        }
                                    }
                                    break;
                                case QueryType.Standard:
                                case QueryType.Snapshot:
                                case QueryType.Ledger:
                                case QueryType.FixedAssetVoucher:
                                    if (queryResult.Count() != 0)
                                    {
                                        if (queryResult.Count() == 1)
                                            ReadFirstRowOnly(queryResult, resultTable);
                                        else
                                        {
                                            if (company.Length != queryResult.Count())
                                            {
                                                _uploadTask.TaskStatus.StatusMessage = string.Format("Company does not match records {0} =/= {1}",
                                                                                                     company.Length, queryResult.Count());
                                                return false;
                                            }
                                            ReadEveryRowInRange(range, queryResult, resultTable);
                                        }
                                    }
                                    break;
                            }

                            // This sets DataAreaId on the query held in _dataList itself before
                            // cloning, so after the loop each source query carries the last
                            // group's company.
                            query.DataAreaId = dataValue;
                            var splitQuery = ObjectCopier.Clone<Query>(query);
                            splitQuery.ReportTitle = string.Format("({0}) : {1}", dataValue, _template.ReportTitle);
                            splitQuery.Attributes[AtlasQueryAttributeName.DataAreaId] = rangeAddress;
                            // filter
                            SplitQueryFilters(splitQuery, range, totalDataList);
                            var newResult = new QueryResultImpl(splitQuery, resultTable);
                            enumerable.Add(newResult);
                        }

                        Query temp;
                        if (enumerable.Count > 0)
                            temp = enumerable[0].Query;
                        else
                        {
                            temp = ObjectCopier.Clone<Query>(_template);
                            temp.ReportTitle = string.Format("({0}) : {1}", dataValue, temp.ReportTitle);
                        }
                        temp.Attributes[AtlasQueryAttributeName.DataAreaId] = rangeAddress;
                        var newUploadTask = new UploadTask(temp)
                            {
                                UploadData = enumerable
                            };
                        _splitUploadTasks.Add(newUploadTask);
                    }
                }
                catch (Exception ex)
                {
                    _uploadTask.TaskStatus.StatusMessage = string.Format("Split failed: {0}\r\n{1}", ex.Message, ex.StackTrace);
                    return false;
                }
            }
            else
            {
                _uploadTask.TaskStatus.StatusMessage = string.Format("Company does not match records {0} =/= {1}", company.Length, _dataList[0].Count());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies every row of each run; a run 3-5 reads three rows. Before reading, the reader is
        /// set with InitReader for a run starting at row 0 and with MoveTo(Start - 1) otherwise.
        /// </summary>
        private static void ReadEveryRowInRange(ParseRangeData range, QueryResult result, List<Dictionary<string, object>> resultTable)
        {
            foreach (var value in range.Ranges)
            {
                if (value.Start == 0)
                {
                    result.InitReader();
                }
                else
                {
                    result.MoveTo(value.Start - 1);
                }
                // Bounds are inclusive, giving End - Start + 1 reads per run.
                for (int i= 0; i <= (value.End - value.Start); i++)
                {
                    ReadQueryResultRow(result, resultTable);
                }
            }
        }

        /// <summary>
        /// Used when one row stands for every group.
        /// </summary>
        private static void ReadFirstRowOnly(QueryResult result, List<Dictionary<string, object>> resultTable)
        {
            result.InitReader();
            ReadQueryResultRow(result, resultTable);
        }

        /// <summary>
        /// Uses only the group's first run and reads only its first row; the break ends the loop
        /// after one pass.
        /// </summary>
        private static void ReadFirstRowInRange(ParseRangeData range, QueryResult result, List<Dictionary<string, object>> resultTable)
        {
            foreach (var value in range.Ranges)
            {
                if (value.Start == 0)
                {
                    result.InitReader();
                }
                else
                {
                    result.MoveTo(value.Start - 1);
                }
                ReadQueryResultRow(result, resultTable);
                break;
            }
        }

        /// <summary>
        /// Narrows DataAreaId only when it lists exactly one company per split value, taking the
        /// one at the group's first start index. "C1,C2,C3" with run 1-1 gives C2; any other list
        /// is left as it is.
        /// </summary>
        private static void SplitQueryCompany(Query queryTemplate, ParseRangeData parseRange, int totalNumRows)
        {
            foreach (var value in parseRange.Ranges)
            {
                var company = queryTemplate.DataAreaId;
                if (!string.IsNullOrEmpty(company))
                {
                    var companies = new List<string>(company.Split(','));
                    if (companies.Count == totalNumRows)
                    {
                        queryTemplate.DataAreaId = companies[value.Start];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Narrows each range field whose comma list holds one entry per split value to the entries
        /// at the group's indexes. "x,y,z,w" with runs 0-1 and 3-3 becomes "x,y,w"; other fields
        /// keep their value.
        /// </summary>
        private static void SplitQueryFilters(Query queryTemplate, ParseRangeData range, int totalNumRows)
        {
            var rangeFields = queryTemplate.GetRangeFields();
            foreach (var field in rangeFields)
            {
                if (field != null)
                {
                    // A null value becomes an empty string, which splits into one entry and so
                    // never matches the two or more split values that reach this method.
                    var filterData = (field.Value ?? string.Empty).ToString();
                    var filters = filterData.Split(',');
                    if (filters.Length.Equals(totalNumRows))
                    {
                        var list = new List<string>();
                        foreach (var value in range.Ranges)
                        {
                            for (int i = value.Start; i <= value.End; i++)
                            {
                                list.Add(filters[i]);
                            }
                        }
                        field.Value = string.Join(",", list);
                    }
                }
            }
        }

        /// <summary>
        /// Advances the reader once and copies every field of the current row into a new dictionary
        /// appended to the table.
        /// </summary>
        private static void ReadQueryResultRow(QueryResult result, List<Dictionary<string, object>> resultTable)
        {
            result.Read();
            var d = new Dictionary<string, object>();
            foreach (string key in result.FieldKeys)
            {
                d[key] = result.GetValue(key);
            }
            resultTable.Add(d);
        }

        /// <summary>
        /// Groups positions by value, ignoring case. Each run of equal neighbours becomes one
        /// ParseRange, and a value that appears again later gets another range on its existing
        /// group, so groups are ordered by first appearance.
        /// </summary>
        private static List<ParseRangeData> SplitDataToRanges(string[] dataList)
        {
            var dataRange = new List<ParseRangeData>();
            if (dataList.Length > 0)
            {
                var lastDataValue = dataList[0];
                var lastIndex = 0;
                for (int i = 1; i < dataList.Length; i++)
                {
                    // Null entries after the first compare as empty strings.
                    var dataValue = dataList[i] ?? string.Empty;
                    if (!dataValue.Equals(lastDataValue, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A linear search runs at each change of value, so the cost grows with
                        // runs times groups.
                        var result = dataRange.Find(item => item.DataValue.Equals(lastDataValue, StringComparison.InvariantCultureIgnoreCase));
                        if (result == null)
                        {
                            result = new ParseRangeData(lastDataValue, lastIndex, i - 1);
                            dataRange.Add(result);
                        }
                        else
                        {
                            result.AddRange(lastIndex, i - 1);
                        }

                        lastIndex = i;
                        lastDataValue = dataValue;
                    }
                }
                // Closes the final run, which the loop never ends itself; this holds for any
                // non-empty input because lastIndex is at most Length - 1.
                if (lastIndex < dataList.Length)
                {
                    var result = dataRange.Find(item => item.DataValue.Equals(lastDataValue, StringComparison.InvariantCultureIgnoreCase));
                    if (result == null)
                    {
                        result = new ParseRangeData(lastDataValue, lastIndex, dataList.Length - 1);
                        dataRange.Add(result);
                    }
                    else
                    {
                        result.AddRange(lastIndex, dataList.Length - 1);
                    }
                }
            }
            return dataRange;
        }

        /// <summary>
        /// One distinct split value with every run of indexes where it appears; DataValue keeps the
        /// spelling of its first run.
        /// </summary>
        private class ParseRangeData
        {
            private readonly List<ParseRange> _range;

            public string DataValue { get; private set; }

            public ParseRangeData(string dataValue, int start, int end)
            {
                DataValue = dataValue;
                _range = new List<ParseRange>();
                AddRange(start, end);
            }

            public void AddRange(int start, int end)
            {
                _range.Add(new ParseRange(start, end));
            }

            public IEnumerable<ParseRange> Ranges
            {
                get { return _range; }
            }
        }

        /// <summary>
        /// Inclusive start and end indexes into the split value list, which are also row indexes
        /// into the results.
        /// </summary>
        private class ParseRange
        {
            public int Start { get; private set; }
            public int End { get; private set; }

            public ParseRange(int start, int end)
            {
                Start = start;
                End = end;
            }
        }
    }
}
