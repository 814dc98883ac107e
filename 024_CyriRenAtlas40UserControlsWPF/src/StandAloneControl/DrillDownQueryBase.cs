/*
 * Holds one drill-down query, its paging attributes and its last result table, and runs the query
 * through the client on demand. Changing the query or its paging only sets
 * RequireQueryResultUpdate; UpdateQueryResult then runs the query once and clears the flag.
 * RunQuery works on a clone, so reference resolution and the extra-row paging probe never alter
 * the stored Query. Values of a selected result row are kept in SelectedRowValue, where a child
 * query that has this one as parent reads them to fill its RefersTo range fields. The events
 * raised here are subscribed by the constructor from the delegates passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon.Type;
using System.Data;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon;
using System.Diagnostics;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public abstract class DrillDownQueryBase
    {        
        /// <summary>
        /// The page start index counts from 1, which is why HasPreviousPage treats any start above
        /// 1 as having an earlier page.
        /// </summary>
        private const int DEFAULT_PAGING_STARTING_INDEX = 1;
        private const int DEFAULT_PAGING_NUMBER_OF_RECORDS = 20;

        #region private member variables
        
        /// <summary>
        /// Field name to value for the selected result row; read by child queries in
        /// ResolveReferences.
        /// </summary>
        private Dictionary<string, string> _selectedRowValue = new Dictionary<string, string>();
        private DrillDownQueryBase _parent;
        protected ClientServiceResilientProxy _client;

        #endregion        

        #region Getters/Setters
        public Query Query { get; set; }

        public string Header { get; set; }
        /// <summary>
        /// Set only by RunQuery, and only when both paging attributes are present; an unpaginated
        /// run leaves the last value in place.
        /// </summary>
        public bool HasNextPage { get; private set; }

        /// <summary>
        /// True only when PageStartIndex parses to a number above 1; a missing or non-numeric
        /// attribute gives false.
        /// </summary>
        public bool HasPreviousPage
        {
            get 
            {
                string startingIndex;
                if (Query.Attributes.TryGetValue(AtlasQueryAttributeName.PageStartIndex, out startingIndex))
                {
                    int startingIndexNumber;
                    if( int.TryParse(startingIndex, out startingIndexNumber) )
                    {
                        return (startingIndexNumber > 1);
                    }
                }
                return false;
            }
        }

        public DataTable QueryResult { get; set; }        

        public bool RequireQueryResultUpdate { get; set; }

        public Dictionary<string, string> SelectedRowValue
        {
            get 
            {
                return _selectedRowValue;
            }
        }

        #endregion Getter/Setters

        #region Events
        public event DrillDownQueryChangedEvent NotifyDrillDownExecutedEvent;
        public event DrillDownHeaderChangedEvent NotifyHeaderModifiedEvent;
        public event DrillDownErrorEvent NotifyDrillDownErrorEvent;

        #endregion Events

        #region Constructor
        protected DrillDownQueryBase(Query query, ClientServiceResilientProxy client,
            DrillDownQueryChangedEvent drillDownExecuted, DrillDownHeaderChangedEvent drillDownHeaderChanged,             
            DrillDownErrorEvent drillDownError, DrillDownQueryBase parent)
        {
            _client = client;
            _parent = parent;
            // QueryResult must exist before UpdateQuery runs, because UpdateQuery clears it.
            Query = null;
            QueryResult = new DataTable();
            Header = string.Empty;
            UpdateQuery(query);
            // Each new query starts on page 1 with 20 rows per page.
            PaginateQuery(DEFAULT_PAGING_STARTING_INDEX, DEFAULT_PAGING_NUMBER_OF_RECORDS);

            // The events are subscribed only after UpdateQuery and PaginateQuery have run, so the
            // header notification raised during construction reaches no handler.
            NotifyDrillDownExecutedEvent += drillDownExecuted;
            NotifyHeaderModifiedEvent += drillDownHeaderChanged;
            NotifyDrillDownErrorEvent += drillDownError;
        }
        #endregion Constructor

        public abstract string GetName();

        #region Methods
        public void RunQuery()
        {
            // Working on a clone keeps the stored Query unchanged, so every run starts from the
            // same unresolved query and page size.
            Query newQuery = ObjectCopier.Clone<Query>(Query);

            bool resolved = ResolveReferences(newQuery);

            if (resolved)
            {
                string limitString, startString;
                bool hasStart = newQuery.Attributes.TryGetValue(AtlasQueryAttributeName.PageStartIndex, out startString);
                bool hasLimit = newQuery.Attributes.TryGetValue(AtlasQueryAttributeName.PageLimit, out limitString);
                // Paging applies only when both the start index and the limit are present.
                bool hasPaging = hasStart && hasLimit;
                int start = -1;
                int limit = -1;
                if (hasPaging)
                {
                    start = int.Parse(startString);
                    limit = int.Parse(limitString);
                    // One extra row is requested as a probe: with a limit of 20 the request asks
                    // for 21, and a 21st returned row means another page exists.
                    newQuery.Attributes[AtlasQueryAttributeName.PageLimit] = (limit + 1).ToString();
                    System.Diagnostics.Trace.WriteLine(start + " for limit of " + limit);
                }

                try
                {
                    QueryResult queryResult = _client.QueryGet(newQuery);
                    StoreQueryResult(queryResult);

                    if (hasPaging)
                    {
                        int rowsReturned = QueryResult.Rows.Count;
                        // With a limit of 20, 21 returned rows set HasNextPage and the 21st row is
                        // removed, while 15 rows leave HasNextPage false.
                        HasNextPage = rowsReturned > limit;

                        //remove the extra row used for checking if there is any additional record
                        if (HasNextPage)
                        {
                            QueryResult.Rows.RemoveAt(QueryResult.Rows.Count - 1);
                        }
                    }
                }
                catch(Exception e)
                {
                    AtlasEventLog.Write("Drill down run query", e);
                    string messageTitle = "CyriRen - Atlas 5.0";

                    string errorMessage;
                    // The message text is chosen by looking for that phrase in the exception
                    // message.
                    if (e.Message.Contains("Paging is not supported"))
                    {
                        errorMessage = string.Format("Query too complicated to drill down.{0}{0}{1}",Environment.NewLine,e.Message);
                    }
                    else
                    {
                        errorMessage = string.Format("Drill down failed.{0}{0}{1}", Environment.NewLine, e.Message);
                    }
        
                    // Showing the box from a pool thread lets RunQuery carry on without waiting
                    // for the user to close it.
                    System.Threading.ThreadPool.QueueUserWorkItem(state =>
                    {
                        System.Windows.MessageBox.Show(errorMessage, messageTitle,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    });                            
                                        
                }
                // The executed event is raised after a success and after a caught failure alike.
                NotifyDrillDownExecutedEvent(this);
            }
            else
            {                
                // When references cannot be resolved, no query is sent and only the error event is
                // raised.
                NotifyDrillDownErrorEvent(this, new DrillDownError(DrillDownError.DrillDownErrorType.ReferenceError));
            }
            System.Diagnostics.Trace.WriteLine("Query Executed");
        }

        /// <summary>
        /// Writes the paging into the stored Query and marks it for a rerun without running it.
        /// </summary>
        public void PaginateQuery(int startIndex, int pageLimit)
        {
            //Pagination
            Query.Attributes[AtlasQueryAttributeName.PageStartIndex] = startIndex.ToString();
            Query.Attributes[AtlasQueryAttributeName.PageLimit] = pageLimit.ToString();
            System.Diagnostics.Trace.WriteLine("Pagination:: " + startIndex + " for limit of " + pageLimit);
            RequireQueryResultUpdate = true;
            
        }

        /// <summary>
        /// Advances only when the current result fills a whole page: start 1 with limit 20 and 20
        /// rows moves to start 21. Because RunQuery removes the probe row, a last page of exactly
        /// limit rows also passes this check.
        /// </summary>
        public void NextPage()
        {
            Trace.WriteLine("Next page");
            string limitString;
            if (Query.Attributes.TryGetValue(AtlasQueryAttributeName.PageLimit, out limitString))
            {
                int limit = int.Parse(limitString);

                //Check Query Results number of rows, if < limit, hide next button
                if (QueryResult.Rows.Count == limit)
                {
                    int currentStart = int.Parse(Query.Attributes[AtlasQueryAttributeName.PageStartIndex]);
                    int start = currentStart + limit;
                    PaginateQuery(start, limit);
                }
            }
        }

        /// <summary>
        /// Both paging attributes must be present, or the indexer throws. From start 21 with limit
        /// 20 the new start is 1, and from start 1 the result of -19 is rejected and the page
        /// stays.
        /// </summary>
        public void PreviousPage()
        {
            Trace.WriteLine("Previous page");
            int limit = int.Parse(Query.Attributes[AtlasQueryAttributeName.PageLimit]);
            int currentStart = int.Parse(Query.Attributes[AtlasQueryAttributeName.PageStartIndex]);
            int start = currentStart - limit;
            if (start >= 0)
            {
                PaginateQuery(start, limit);
            }
        }

        /// <summary>
        /// Removes both paging attributes, so the next run fetches every row and leaves HasNextPage
        /// at its last value.
        /// </summary>
        public void UnpaginateQuery()
        {
            Trace.WriteLine("Unpaginate Query");
            Query.Attributes.Remove(AtlasQueryAttributeName.PageStartIndex);
            Query.Attributes.Remove(AtlasQueryAttributeName.PageLimit);
            RequireQueryResultUpdate = true;
        }

        /// <summary>
        /// The old table is emptied in place before QueryResult is replaced by a new table, so
        /// anything still holding the old table sees it cleared.
        /// </summary>
        private void StoreQueryResult(QueryResult queryResult)
        {
            QueryResult.Clear();
            QueryResult.Columns.Clear();
            RebuildDataTableSchema(queryResult);
        }

        /// <summary>
        /// A result column is kept only when some query column's first field key equals its name,
        /// and it takes that column's Label as its caption. Unmatched columns are collected first
        /// and removed after the loop, because removing them from Columns while enumerating it
        /// would break the enumeration.
        /// </summary>
        private void RebuildDataTableSchema(QueryResult queryResult)
        {
            QueryResult = queryResult.ToDataTable();
            //Remove columns without label            
            List<DataColumn> columnsWithoutLabel = new List<DataColumn>();
            bool columnWithHeaderExist;
            foreach (DataColumn column in QueryResult.Columns)
            {
                columnWithHeaderExist = false;
                foreach (Column queryColumn in queryResult.Query.Columns)
                {
                    // Query columns with no fields can never match.
                    if (queryColumn.Fields.Count > 0 && queryColumn.Fields[0].Key.Equals(column.ColumnName))
                    {
                        
                        columnWithHeaderExist = true;
                        column.Caption = queryColumn.Label;
                        break;
                    }
                }
                if (!columnWithHeaderExist)
                {
                    columnsWithoutLabel.Add(column);
                }
            }
            foreach (DataColumn column in columnsWithoutLabel)
            {
                QueryResult.Columns.Remove(column);
            }
        }

        /// <summary>
        /// The flag is cleared after RunQuery returns, even after a caught failure or a reference
        /// error, so later calls do nothing until something marks the query again.
        /// </summary>
        public void UpdateQueryResult()
        {
            if (RequireQueryResultUpdate)
            {
                RunQuery();
            }
            RequireQueryResultUpdate = false;
        }

        /// <summary>
        /// Clearing keeps the columns but drops the rows, so stale data never shows against the new
        /// query before it runs.
        /// </summary>
        public virtual void UpdateQuery(Query query)
        {
            Query = query;
            RequireQueryResultUpdate = true;
            QueryResult.Clear();
            UpdateHeader();
            NotifyHeaderModified();
        }

        public void ResetSelectedRowValues()
        {
            SelectedRowValue.Clear();
        }

        public void SetSelectedRowValues(string fieldName, string value)
        {
            // Setting a field that is already present overwrites its value.
            SelectedRowValue[fieldName] = value;
        }

        public void NotifyHeaderModified()
        {
            if (NotifyHeaderModifiedEvent != null)
            {
                NotifyHeaderModifiedEvent(GetName(), this);
            }
        }

        public abstract void UpdateHeader();
     
        /// <summary>
        /// Resolution runs in two stages: first the parent's selected row values replace RefersTo
        /// range fields, then ClientUtility resolves the remaining attribute and range references.
        /// Only the result of the range resolution decides success.
        /// </summary>
        public virtual bool ResolveReferences(Query query)
        {
            if (_parent != null && _parent.SelectedRowValue.Count > 0)
            {
                List<FieldString> rangeFields = query.GetRangeFields();
                string referenceName, value;
                foreach (FieldString field in rangeFields)
                {
                    if (field.Attributes.TryGetValue("RefersTo", out referenceName))
                    {
                        // The first character of the RefersTo value is dropped, and the rest is
                        // looked up as a field name in the parent's selected row.
                        referenceName = referenceName.Substring(1);
                        if( _parent.SelectedRowValue.TryGetValue(referenceName, out value ))
                        {
                            // The attribute is removed only when a value was substituted;
                            // unmatched references keep it and are left to the ClientUtility calls
                            // below.
                            field.Attributes.Remove("RefersTo");
                            field.Value = value;            
                        }
                    }
                }
            }
            
            CyriRen.Atlas40.AtlasCommonClient.ClientUtility.ResolveAttributeReference(query, true);
            List<FieldString> brokenRanges;
            return CyriRen.Atlas40.AtlasCommonClient.ClientUtility.ResolveRangeReference(query, true, out brokenRanges, _client.FieldNameToLabel);
         
        }
        #endregion Methods
    }
}
