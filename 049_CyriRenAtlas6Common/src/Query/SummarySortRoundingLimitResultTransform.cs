using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.Query;

namespace CyriRen.Atlas6.Common.Query
{
    /// <summary>
    /// Defines the <see cref="SummarySortRoundingLimitResultTransform" />.
    /// </summary>
    public class SummarySortRoundingLimitResultTransform
    {
        /// <summary>
        /// Defines the <see cref="QueryResultTransformOptions" />.
        /// </summary>
        private class QueryResultTransformOptions
        {
            /// <summary>
            /// Gets or sets a value indicating whether IsRoundDate.
            /// </summary>
            public bool IsRoundDate { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether IsAggregate.
            /// </summary>
            public bool IsAggregate { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether IsSort.
            /// </summary>
            public bool IsSort { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether IsApplyRecordLimit.
            /// </summary>
            public bool IsApplyRecordLimit { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="QueryResultTransformOptions"/> class.
            /// </summary>
            public QueryResultTransformOptions()
            {
            }
        }

        /// <summary>
        /// Defines the <see cref="SortProperty" />.
        /// </summary>
        internal class SortProperty
        {
            /// <summary>
            /// Gets or sets the SortOrder.
            /// </summary>
            public string SortOrder { get; set; }

            /// <summary>
            /// Gets or sets the Key.
            /// </summary>
            public string Key { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="SortProperty"/> class.
            /// </summary>
            public SortProperty()
            {
            }
        }

        /// <summary>
        /// Gets or sets the Options.
        /// </summary>
        private QueryResultTransformOptions Options { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SummarySortRoundingLimitResultTransform"/> class.
        /// </summary>
        /// <param name="query">The query<see cref="IServerQuery"/>.</param>
        public SummarySortRoundingLimitResultTransform(IServerQuery query, bool isClassicAx)
        {
            // Must be set before CheckQuery below, which reads it to choose the client-side steps.
            IsClassicAx = isClassicAx;

            this.Query = query;
            this.HasAggregation = this.Query.HasAggregation();
            this.HasSort = this.Query.Fields.Any(field => field.SortOrder != SortOrder.None);
            this.HasDateRounding = this.Query.Fields.Any(field => field.DataRounding != DataRoundingType.None);
            this.HasRecordLimit = this.Query.RecordLimit.HasValue;

            this.Options = CheckQuery(query);
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsClassicAx.
        /// </summary>
        private bool IsClassicAx { get; set; }

        /// <summary>
        /// The CheckQuery.
        /// </summary>
        /// <param name="query">The query<see cref="IServerQuery"/>.</param>
        /// <returns>The <see cref="QueryResultTransformOptions"/>.</returns>
        private QueryResultTransformOptions CheckQuery(IServerQuery query)
        {
            // Decides which steps Transform runs on the client; date rounding always runs when any
            // field has it. Example: a non-Classic query with rounding and a sort but no summary
            // gets aggregate and sort; under Classic AX the same query only rounds.
            var hasDateRounding = query.Fields.Any(f => f.DataRounding != DataRoundingType.None);
            var hasAggregation = query.HasAggregation();
            var hasSort = query.Fields.Any(f => f.SortOrder != SortOrder.None);
            var hasRecordLimit = query.RecordLimit.HasValue;

            var isRoundDate = hasDateRounding;
            var isAggregate = false;
            var isSort = false;
            var isApplyRecordLimit = false;

            // For Classic AX we will push sorting and record limiting to the database and do the rest on the client
            if (IsClassicAx)
            {
                // IsAggregate : If we're summarising and rounding dates or sorting then we need to aggregate on client
                isAggregate = (hasAggregation && hasSort) || (hasAggregation && hasDateRounding);

                // IsSort : If we are aggregating then we need to resort after grouping
                // Sorting should be done in the database normally
                isSort = hasSort && isAggregate;

                // Apply record limit if we are aggregating otherwise its done in the db
                isApplyRecordLimit = hasRecordLimit && isAggregate;
            }
            else
            {
                // Rounding alone turns on grouping here, so rows whose dates round alike are
                // merged; sort and limit must then be redone on the grouped rows.
                isAggregate = hasDateRounding || hasAggregation;
                isSort = hasSort && isAggregate;
                isApplyRecordLimit = hasRecordLimit && isAggregate;
            }


            return new QueryResultTransformOptions
            {
                IsRoundDate = isRoundDate,
                IsAggregate = isAggregate,
                IsApplyRecordLimit = isApplyRecordLimit,
                IsSort = isSort
            };
        }

        /// <summary>
        /// The Transform.
        /// </summary>
        /// <param name="queryResult">The queryResult<see cref="IQueryResult"/>.</param>
        /// <returns>The <see cref="IQueryResult"/>.</returns>
        public IQueryResult Transform(IQueryResult queryResult)
        {
            // Order matters: rounding before grouping so rounded dates group together, grouping
            // before sorting because it rebuilds the rows, and the limit last so it cuts the
            // sorted rows.
            bool isRoundDate = this.Options.IsRoundDate;
            bool isAggregate = this.Options.IsAggregate;
            bool isSort = this.Options.IsSort;
            bool isApplyRecordLimit = this.Options.IsApplyRecordLimit;

            if (isRoundDate)
            {
                ApplyDateRounding(queryResult, this.Query);
            }
            if (isAggregate)
            {
                // AggregateResult returns a new result, so the reference is replaced and the later
                // steps work on the grouped rows.
                queryResult = AggregateResult(queryResult, this.Query);
            }
            if (isSort)
            {
                SortResult(queryResult, this.Query);
            }
            if (isApplyRecordLimit)
            {
                ApplyRecordLimit(queryResult, this.Query);
            }

            return queryResult;
        }

        /// <summary>
        /// True when Transform trims the rows itself.
        /// </summary>
        public bool IsApplyRecordLimitAfterPostProcess { get { return Options.IsApplyRecordLimit; } }

        /// <summary>
        /// Gets or sets a value indicating whether HasRecordLimit.
        /// </summary>
        private bool HasRecordLimit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether HasDateRounding.
        /// </summary>
        private bool HasDateRounding { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether HasSort.
        /// </summary>
        private bool HasSort { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether HasAggregation.
        /// </summary>
        private bool HasAggregation { get; set; }

        /// <summary>
        /// Gets or sets the Query.
        /// </summary>
        private IServerQuery Query { get; set; }

        /// <summary>
        /// The ApplyRecordLimit.
        /// </summary>
        /// <param name="queryResult">The queryResult<see cref="IQueryResult"/>.</param>
        /// <param name="query">The query<see cref="IServerQuery"/>.</param>
        private static void ApplyRecordLimit(IQueryResult queryResult, IServerQuery query)
        {
            string strRecordLimit, strStartRecord, strEndRecord;
            int startRecord, endRecord;
            // RecordLimit is the number of rows to keep. Example: 100 rows with limit 25 gives
            // RemoveRange(25, 75); with 25 or fewer rows nothing is removed.
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.RecordLimit, out strRecordLimit) &&
                int.TryParse(strRecordLimit, out startRecord))
            {
                endRecord = queryResult.Count() - startRecord;
                if (endRecord > 0)
                {
                    queryResult.RemoveRange(startRecord, endRecord);
                }
            }


            int start, end;
            int skip;

            // Paging runs after the record limit, on the rows it left, and only when both NextX
            // and Offset parse.
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.NextX, out strEndRecord) &&
                int.TryParse(strEndRecord, out end) &&
                query.Attributes.TryGetValue(AtlasQueryAttributeName.Offset, out strStartRecord) &&
                int.TryParse(strStartRecord, out skip)
            )
            {
                // Offset is 1-based and expected to be at least 1. Example: Offset 11, NextX 10,
                // 100 rows: the first 10 are removed, then everything from index 10 of the
                // remaining 90, leaving original rows 11 to 20.
                skip = skip - 1;


                //take less the number skipped
                queryResult.RemoveRange(0, Math.Min(skip, queryResult.Count()));
                start = end;
                endRecord = queryResult.Count() - start;
                if (endRecord > 0)
                    queryResult.RemoveRange(start, endRecord);
            }
        }


        /// <summary>
        /// The SortResult.
        /// </summary>
        /// <param name="queryResult">The queryResult<see cref="IQueryResult"/>.</param>
        /// <param name="query">The query<see cref="IServerQuery"/>.</param>
        private static void SortResult(IQueryResult queryResult, IServerQuery query)
        {
            // Sorting goes through a DataTable so DataView can order by several columns at once;
            // field order in the query sets the priority.
            List<SortProperty> sortColumns = ExtractSortProperties(query);
            if (sortColumns.Count > 0)
            {
                DataTable summary = QueryResultOperations.ToDataTable(queryResult, query);

                String sortExpression = string.Empty;
                int sortColumnCount = 0;
                foreach (SortProperty sortColumn in sortColumns)
                {
                    // Any order other than Ascending sorts descending.
                    var sortDirection = sortColumn.SortOrder.Equals(SortOrder.Ascending.ToString()) ? "ASC" : "DESC";
                    // Example: keys A ascending then B descending give " A ASC, B DESC".
                    sortExpression = string.Format("{0} {1} {2}", sortExpression, sortColumn.Key, sortDirection);

                    sortColumnCount++;
                    if (sortColumnCount < sortColumns.Count)
                        sortExpression += ",";
                }

                summary.DefaultView.Sort = sortExpression;
                DataTable temp = summary.DefaultView.ToTable();

                // Cleared and refilled rather than replaced, so the caller's result object holds
                // the sorted rows.
                queryResult.Clear();

                QueryResultOperations.CopyFromDataTable(queryResult, temp);
            }
        }

        /// <summary>
        /// The ExtractSortProperties.
        /// </summary>
        /// <param name="query">The query<see cref="IServerQuery"/>.</param>
        /// <returns>The <see cref="List{SortProperty}"/>.</returns>
        private static List<SortProperty> ExtractSortProperties(IServerQuery query)
        {
            SortProperty sortProperty;
            var result = new List<SortProperty>();
            foreach (FieldOutputField field in query.Fields)
            {
                if (field.SortOrder != SortOrder.None)
                {
                    sortProperty = new SortProperty();
                    sortProperty.Key = field.Key;
                    sortProperty.SortOrder = field.SortOrder.ToString();
                    result.Add(sortProperty);
                }
            }

            return result;
        }


        /// <summary>
        /// The AggregateResult.
        /// </summary>
        /// <param name="queryResult">The queryResult<see cref="IQueryResult"/>.</param>
        /// <param name="query">The query<see cref="IServerQuery"/>.</param>
        /// <returns>The <see cref="IQueryResult"/>.</returns>
        public static IQueryResult AggregateResult(IQueryResult queryResult, IServerQuery query)
        {
            // Groups rows on every field that is not Sum or Count and adds up the Sum and Count
            // columns; Count columns are summed, not counted again.
            DataSource dataSource = query.PrimaryDataSource;
            List<string> groupByColumnKeys = new List<string>();

            foreach (var field in query.Fields)
            {
                if (!groupByColumnKeys.Contains(field.Key) && field.Aggregation != Aggregation.Sum && field.Aggregation != Aggregation.Count)
                {
                    groupByColumnKeys.Add(field.Key);
                }
            }

            List<string> sumColumnKeys = new List<string>();
            // Sum columns come from the primary data source's output fields only, while grouping
            // uses all query fields.
            foreach (var field in dataSource.OutputFields.Values)
            {
                if (field.Aggregation == Aggregation.Sum || field.Aggregation == Aggregation.Count)
                {
                    sumColumnKeys.Add(field.Key);
                }
            }

            var summaryResults = new Dictionary<String, Dictionary<String, object>>();
            queryResult.InitReader();
            while (queryResult.Read())
            {
                StringBuilder groupKeyBuilder = new StringBuilder();
                foreach (string groupByColumnKey in groupByColumnKeys)
                {
                    // The group key is each group value formatted invariantly and followed by a
                    // dot: values X and 7 give "X.7.".
                    groupKeyBuilder.Append(queryResult.GetStringValue(groupByColumnKey, CultureInfo.InvariantCulture, ""));
                    groupKeyBuilder.Append(".");
                }

                string groupKey = groupKeyBuilder.ToString();


                if (summaryResults.ContainsKey(groupKey))
                {
                    Dictionary<string, object> summary = summaryResults[groupKey];
                    foreach (var sumColumnKey in sumColumnKeys)
                    {
                        var summaryValue = summary[sumColumnKey];

                        // Decimal and double totals are kept as decimal, so a double column
                        // becomes decimal once a second row joins the group. Int and long use
                        // unboxing casts, so the row value must have the same boxed type; other
                        // types keep the first row's value.
                        if (summaryValue is decimal || summaryValue is double)
                        {
                            decimal sum = Convert.ToDecimal(queryResult.GetValue(sumColumnKey));
                            summary[sumColumnKey] = Convert.ToDecimal(summaryValue) + sum;
                        }
                        else if (summaryValue is int)
                        {
                            summary[sumColumnKey] = (int)summaryValue + (int)queryResult.GetValue(sumColumnKey);
                        }
                        else if (summaryValue is long)
                        {
                            summary[sumColumnKey] = (long)summaryValue + (long)queryResult.GetValue(sumColumnKey);
                        }
                    }
                }
                else
                {
                    // The first row of a group is copied whole; later rows only add to the sum
                    // columns, so other columns keep the first row's values.
                    Dictionary<string, object> summary = new Dictionary<string, object>();
                    foreach (string columnName in queryResult.ColumnNames)
                    {
                        summary.Add(columnName, queryResult.GetValue(columnName));
                    }

                    summaryResults.Add(groupKey, summary);
                }
            }

            // Groups come out in dictionary enumeration order, which is not a documented order, so
            // a sort is needed afterwards for ordered output.
            return new QueryResult(queryResult.ServerQuery, summaryResults.Values);
        }

        private static void ApplyDateRounding(IQueryResult queryResult, IServerQuery query)
        {
            DataRounding dateRounding = null;

            foreach (var field in query.PrimaryDataSource.OutputFields.Values)
            {
                DataRoundingType type = DataRoundingType.None;
                foreach (var queryField in query.Fields)
                {
                    // Only rounding values ordered below None are picked up; when several query
                    // fields share the key the lowest wins.
                    if (field.Key.Equals(queryField.Key) && queryField.DataRounding < type)
                    {
                        type = queryField.DataRounding;
                    }
                }

                if (!type.Equals(DataRoundingType.None))
                {
                    if (dateRounding == null)
                    {
                        // One instance, built lazily on an empty PeriodResult, is shared by every
                        // rounded field.
                        dateRounding = new DataRounding(new PeriodResult());
                    }

                    queryResult = dateRounding.Round(queryResult, field.Key, type);
                }
            }
        }
    }
}
