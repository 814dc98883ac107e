/*
 * Splits an upload statement's query results into one SplitTemplate per distinct value of a chosen
 * split column, grouped case-insensitively. SplitTask dispatches: plain queries group the rows of
 * the first result, while journal queries need exactly a header and a line template and group by
 * whichever of them holds the column. Each group gets a cloned UploadQuery, its own rebuilt query
 * results and a title with the key. When the return location's content count equals the row count,
 * its return address is rewritten to the group's row ranges through the two delegates. The
 * enumeration is lazy until SplitTask materialises it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class UploadTaskSplitter
    {
        public UploadTaskSplitter() { }

        /// <summary>
        /// Both delegates are optional. With the parameterless constructor the content count is
        /// taken as 1, and return addresses are never rewritten.
        /// </summary>
        public UploadTaskSplitter(Func<string, int> getContentCount, Func<string, int, int, string> getSubContentAddress)
        {
            this.GetContentCount = getContentCount;
            this.GetSubContentAddress = getSubContentAddress;
        }

        protected Func<string,int> GetContentCount { get; set; }

        protected Func<string, int, int, string> GetSubContentAddress { get; set; }

        private IEnumerable<Dictionary<string, object>> Enumerate(IQueryResult result)
        {
            // Runs only when enumeration starts, not when Enumerate is called. Each row becomes a
            // new dictionary keyed by every column name.
            result.InitReader();
            while (result.Read())
            {
                var item = new Dictionary<string, object>();
                foreach (var column in result.ColumnNames)
                    item[column] = result.GetValue(column);
                yield return item;
            }
        }        

        public SplitResult SplitTask(UploadStatement task, List<IQueryResult> dataList)
        {
            var subTasks = InternalSplit(task, dataList);
            // ToList forces the whole lazy chain here, so the template-count, split-column and
            // record-count exceptions are thrown from this call.
            return new SplitResult { SplitItems = subTasks.ToList() };
        }

        IEnumerable<SplitTemplate> InternalSplit(UploadStatement task, List<IQueryResult> dataList)
        {
            UploadQuery uploadQuery = task.UploadQuery;

            foreach (var template in SplitByColumn(task, dataList, uploadQuery))
                yield return template;
        }

        IEnumerable<SplitTemplate> SplitByColumn(UploadStatement task, List<IQueryResult> dataList, UploadQuery uploadQuery)
        {
            string splitColumnKey = task.SplitByColumnFieldKey;

            // Journal and proposed-journal queries take the two-result header/line path; anything
            // else is split on the first result alone.
            if (IsJournal(uploadQuery))
            {
                foreach (var template in SplitByColumnJournal(dataList, uploadQuery, splitColumnKey))
                    yield return template;
            }
            else
            {
                foreach (var template in SplitByColumnMainTable(dataList, uploadQuery, splitColumnKey))
                    yield return template;
            }
        }

        IEnumerable<SplitTemplate> SplitByColumnMainTable(List<IQueryResult> dataList, UploadQuery uploadQuery, string splitColumnKey)
        {
            // Each row keeps its zero-based position as Index; that position later drives the
            // return-address ranges and the range-field trimming.
            var pairs = from rowIndex in Enumerate(dataList[0]).Select((row, index) => new { Index = index, Row = row })
                        select new GroupResult(rowIndex.Index, GetRecordCellValue(rowIndex.Row, splitColumnKey), data:rowIndex.Row);

            foreach (var template in CreateSubTemplates(uploadQuery, dataList[0], pairs))
                yield return template;
        }

        IEnumerable<SplitTemplate> SplitByColumnJournal(List<IQueryResult> dataList, UploadQuery uploadQuery, string splitColumnKey)
        {
            // Header is template 0 with data 0, and line is template 1 with data 1; any other
            // template count is rejected.
            if (uploadQuery.UploadTemplates.Count != 2)
            {
                var sb = new StringBuilder();
                sb.AppendLine("Journal uploads must have a header and line");
                sb.AppendLine(string.Format("Number of templates: {0}", uploadQuery.UploadTemplates.Count));
                throw new Exception(sb.ToString());

            }

            var template0 = uploadQuery.UploadTemplates[0];
            var data0 = dataList[0];
            var template1 = uploadQuery.UploadTemplates[1];
            var data1 = dataList[1];

            var headerSplitColumn = template0.GetColumn(splitColumnKey);
            var lineSplitColumn = template1.GetColumn(splitColumnKey);

            // The header is checked first, so if both templates contain the column, the split
            // follows header values.
            if (headerSplitColumn != null)
            {
                foreach(var template in SplitByColumnJournalHeader(uploadQuery, splitColumnKey, data0, data1))
                    yield return template;
            }                  
            else if (lineSplitColumn != null)
            {
                foreach (var template in SplitByColumnJournalLine(uploadQuery, splitColumnKey, data0, data1))
                    yield return template;
            }                
            else
            {
                var sb = new StringBuilder();
                sb.Append(string.Format("Split column not found in header nor lines: {0}", splitColumnKey));
                throw new Exception(sb.ToString());
            }

        }

        private IEnumerable<SplitTemplate> SplitByColumnJournalLine(UploadQuery uploadQuery, string splitColumnKey, IQueryResult headerData, IQueryResult lineData)
        {
            // A single header is shared by every line and the lines are grouped by their own
            // value. Otherwise headers and lines must pair one-to-one by position.
            if (headerData.Count() == 1)
            {
                var header = Enumerate(headerData).First();

                var pairs = from rowIndex in Enumerate(lineData).Select((row, index) => new { Index = index, Row = row })
                            select new GroupResult(rowIndex.Index, GetRecordCellValue(rowIndex.Row, splitColumnKey), header, rowIndex.Row);

                // The last argument is not used by CreateSubJournalTemplate.
                foreach (var template in CreateSubJournalTemplate(pairs, uploadQuery, lineData.Count()))
                    yield return template;
            }
            else if(headerData.Count() == lineData.Count())
            {
                var data = Enumerate(headerData).Select((header, index) => new { Index = index, HeaderRow = header })
                           .Zip(Enumerate(lineData), (item, line) => new GroupResult(item.Index, GetRecordCellValue(line, splitColumnKey), item.HeaderRow, line));

                foreach (var template in CreateSubJournalTemplate(data, uploadQuery, headerData.Count()))
                    yield return template;
            }
            else
            {
                var sb = new StringBuilder();                
                sb.AppendLine("Number of Header and Lines records do not match");
                sb.AppendLine(string.Format("Header records: {0}", headerData.Count()));
                sb.AppendLine(string.Format("Line records: {0}", lineData.Count()));
                throw new Exception(sb.ToString());
            }

        }

        IEnumerable<SplitTemplate> SplitByColumnJournalHeader(UploadQuery uploadQuery, string splitColumnKey, IQueryResult headerData, IQueryResult lineData)
        {
            // With a single header there is only one split value, so the whole upload is returned
            // as one template keyed on it, without a Title.
            if (headerData.Count() == 1)
            {
                var defaultGroup = uploadQuery.Clone();
                var header = Enumerate(headerData).First();
                var splitByValue = GetRecordCellValue(header, splitColumnKey);
                // A null header value becomes an empty key.
                yield return new SplitTemplate(defaultGroup, (splitByValue ?? "").ToString(), new List<IQueryResult> { headerData, lineData })
                {
                    UploadQuery = defaultGroup,
                    UploadData = new List<IQueryResult> { headerData, lineData }
                };
            }
            else if (headerData.Count() == lineData.Count())
            {
                var data = Enumerate(headerData).Select((header, index) => new { Index = index, HeaderRow = header })
                            .Zip(Enumerate(lineData), (item, line) => new GroupResult(item.Index, GetRecordCellValue(item.HeaderRow, splitColumnKey), item.HeaderRow, line));

                foreach (var template in CreateSubJournalTemplate(data, uploadQuery, lineData.Count()))
                    yield return template;
            }
            else
            {
                var sb = new StringBuilder();
                sb.AppendLine("Number of Header and Lines records do not match");
                sb.AppendLine(string.Format("Header records: {0}", headerData.Count()));
                sb.AppendLine(string.Format("Line records: {0}", lineData.Count()));
                throw new Exception(sb.ToString());
            }
        }

        /// <summary>
        /// Groups by Split By
        /// </summary>
        static SplitTemplate CreateJournalSplitTemplate(IQueryResult groupHeaderData, IQueryResult groupLineData, UploadQuery groupMaster, IGrouping<string, GroupResult> groupItem)
        {
            return new SplitTemplate(groupMaster, groupItem.Key, (new[] { groupHeaderData, groupLineData }).ToList())
            {
                // The key goes in front of the query title: title "Sales" and key "East" give
                // "(East) Sales".
                Title = string.Format("({1}) {0}", groupMaster.Title, groupItem.Key)
            };
        }

        static object GetRecordCellValue(Dictionary<string, object> record, string columnKey)
        {
            // The Dictionary indexer throws KeyNotFoundException when the column is absent from
            // the row.
            return record[columnKey];
        }

        static IQueryResult CreateQueryResult(IServerQuery serverQuery, IEnumerable<Dictionary<string, object>> resultSet, UploadQuery template)
        {
            return new QueryResult(serverQuery, resultSet);
        }

        IEnumerable<SplitTemplate> CreateSubJournalTemplate(IEnumerable<GroupResult> data, UploadQuery uploadQuery, int rows)
        {
            // Buffered so that the grouping and the Count call below read the pairs only once.
            var pairs = data.ToList();
            

            // Case-insensitive grouping merges "East" and "EAST" into one group, keyed by the
            // first spelling met. Null values were already turned into "".
            var groups = pairs.GroupBy(pair => pair.GroupByValue, StringComparer.InvariantCultureIgnoreCase);

            foreach (var subContent in groups)
            {
                var newGroup = uploadQuery
                    .Clone();

                List<int> indices = subContent.Select(item => item.Index).ToList();

                var template0 = newGroup.UploadTemplates[0];
                var template1 = newGroup.UploadTemplates[1];
                // Only the first header of the group is kept, while every line in the group is
                // kept.
                var groupHeaderData = CreateQueryResult(template0.Query, subContent.Select(g => g.Header).Take(1), newGroup);
                var groupLineData = CreateQueryResult(template1.Query, subContent.Select(g => g.Line), newGroup);

                var returnAddress = GetReturnAddress(uploadQuery);

                // Unlike the main-table path, the content count is compared with the number of
                // header/line pairs.
                bool isSplitReturn = (GetContentCount != null ? GetContentCount(returnAddress) : 1) == pairs.Count();

                if (GetSubContentAddress != null)
                {
                    if (isSplitReturn)
                        SplitReturn(indices, returnAddress, newGroup);
                }

                yield return CreateJournalSplitTemplate(groupHeaderData, groupLineData, newGroup, subContent);
            }
        }

        /// <summary>
        /// For a plain query: groups the rows, then gives each group a cloned query with its own
        /// return address, trimmed range-field values and rows.
        /// </summary>
        IEnumerable<SplitTemplate> CreateSubTemplates(UploadQuery uploadQuery, IQueryResult data, IEnumerable<GroupResult> pairs)
        {
            var returnAddress = GetReturnAddress(uploadQuery);

            var contentCount = GetContentCount != null ? GetContentCount(returnAddress) : 1;

            // The return address is split only if the location holds exactly one entry per data
            // row. Without GetContentCount this needs a one-row result.
            bool isSplitReturn = contentCount == data.Count();

            var groups = pairs.GroupBy(pair => pair.GroupByValue, StringComparer.InvariantCultureIgnoreCase);

            foreach (var subContent in groups)
            {
                var newGroup = uploadQuery
                    .Clone();

                var template0 = newGroup.UploadTemplates[0];

                List<int> indices = subContent.Select(item => item.Index).ToList();

                if (GetSubContentAddress != null)
                {
                    if (isSplitReturn)
                        SplitReturn(indices, returnAddress, newGroup);
                }

                // Range fields are read from newGroup, the clone for this group, across all its
                // templates.
                foreach (var rangeField in GetRangeFields(newGroup))
                {
                    var field = (rangeField.Value ?? string.Empty).ToString();
                    var criterion = field.Split(',');

                    // A comma list with one entry per row is cut down to this group's rows:
                    // "a,b,c,d" over 4 rows with indices [1,3] becomes "b,d". Lists of any other
                    // length are left unchanged.
                    if (criterion.Length == data.Count())
                        rangeField.Value = string.Join(",", indices.Select(ind => criterion[ind]));
                }

                var groupData = CreateQueryResult(template0.Query, subContent.Select(row => row.Data), newGroup);

                var queryResults = new List<IQueryResult> { groupData };
                yield return new SplitTemplate(newGroup, subContent.Key, queryResults)
                {
                    Title = string.Format("({1}) {0}", newGroup.Title, subContent.Key)
                };
            }
        }

        /// <summary>
        /// Merges the group's row indices into runs of consecutive numbers and builds an address
        /// from them. The indices arrive ascending because GroupBy keeps source order.
        /// </summary>
        void SplitReturn(List<int> indices, string returnAddress, UploadQuery groupMaster)
        {
            Pair lastPair = null;
            List<Pair> pairs = new List<Pair>();

            for (int i = 0; i < indices.Count; i++)
            {
                int index = indices[i];

                // For indices [0,1,2,5,7,8] the runs are 0-2, 5-5 and 7-8; a gap starts a new run.
                if (lastPair == null)
                    lastPair = new Pair(index, index);
                else if (lastPair.End + 1 == index)
                    lastPair.End = index;
                else
                {
                    pairs.Add(lastPair);
                    lastPair = new Pair(index, index);
                }
            }

            // The last open run is added here; with no indices nothing is added.
            if (lastPair != null)
                pairs.Add(lastPair);

            // Each run is turned into an address by GetSubContentAddress and the results are
            // joined with commas behind a leading "=", for example "=" plus the addresses of 0-2,
            // 5-5 and 7-8.
            string address = "=" + string.Join(",", pairs.Select(item => GetSubContentAddress(returnAddress, item.Start, item.End)));
            SetReturnAddress(groupMaster, address);
        }

        /// <summary>
        /// An inclusive range of row indices; End is extended in place as consecutive indices
        /// arrive.
        /// </summary>
        class Pair
        {
            public int Start, End;
            public Pair(int start, int end)
            {
                this.Start = start;
                this.End = end;
            }
        }

        static bool IsJournal(UploadQuery uploadQuery)
        {
            return uploadQuery.QueryType == QueryType.Journals || uploadQuery.QueryType == QueryType.ProposedJournals;
        }

        static IEnumerable<FieldString> GetRangeFields(UploadQuery uploadQuery)
        {
            return uploadQuery
                .UploadTemplates
                .SelectMany(template => template
                    .Query
                    .GetRangeFields());
        }

        /// <summary>
        /// Given an upload query, get its ReturnFieldAddress
        /// </summary>
        static string GetReturnAddress(UploadQuery uploadQuery)
        {
            // A missing location is treated as an empty address, so GetContentCount never receives
            // null from here.
            return uploadQuery.ReturnFieldInsertLocation ?? string.Empty;
        }

        /// <summary>
        /// Given an upload query, set its ReturnFieldAddress to a given address
        /// </summary>
        void SetReturnAddress(UploadQuery uploadQuery, string address)
        {
            uploadQuery.ReturnFieldInsertLocation = address;
        }
    }

    public class SplitResult
    {
        public List<SplitTemplate> SplitItems { get; set; }
    }

    public class SplitTemplate
    {
        public UploadQuery UploadQuery { get; set; }

        public string Title { get; set; }

        public string SplitByValue { get; set; }

        public List<IQueryResult> UploadData { get; set; }

        public SplitTemplate(UploadQuery uploadQuery, string splitByValue, List<IQueryResult> uploadData)
        {
            this.UploadQuery = uploadQuery;
            this.SplitByValue = splitByValue;
            this.UploadData = uploadData;
        }
    }

    /// <summary>
    /// One row or header/line pair together with its original position and its grouping key.
    /// </summary>
    public class GroupResult
    {
        public string GroupByValue { get; set; }

        public Dictionary<string, object> Header { get; set; }

        public Dictionary<string, object> Line { get; set; }

        public Dictionary<string, object> Data { get; set; }

        public int Index { get; set; }

        public GroupResult(int index, object groupByValue, Dictionary<string, object> header, Dictionary<string, object> line) : this(index, groupByValue)
        {
            Header = header;
            Line = line;
        }

        public GroupResult(int index, object groupByValue, Dictionary<string, object> data) : this(index, groupByValue)
        {
            Data = data;
        }

        private GroupResult(int index, object groupByValue)
        {
            Index = index;
            // Null split values become "", so null and empty cells fall into the same group.
            GroupByValue = (groupByValue ?? string.Empty).ToString();
        }
    }
}
