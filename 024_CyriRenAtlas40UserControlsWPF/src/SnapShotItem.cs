/*
 * Holds a query taken from a data view, together with its snapshot location and any extra range
 * filters the data view carried, so that the composite can rebuild the query, encode it as a
 * compact formula string or compare it with another snapshot. FromDataView is the usual entry
 * point: it uses the data view's own query or fetches one, and the private constructor then turns
 * the data view's range filters into labelled FieldStrings through the static Client proxy.
 * GetQuery always starts from ObjectCopier.Clone of the stored query and merges the extra ranges
 * into that clone when asked. toFormulaString and GenerateDataView turn the snapshot back into a
 * data view.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace CyriRen.Atlas40.UserControlsWPF
{
    // this class has a function of transferring the objects from server to the composite
    public class SnapShotItem
    {
        #region Static members
        /// <summary>
        /// Must be assigned before FromDataView builds an item from a data view, and before
        /// SnapShotItemTVI.UpdateTreeViewItem runs, because both look up field labels, types or
        /// metadata through it.
        /// </summary>
        public static ClientServiceResilientProxy Client; // Note ww need to inject this unites we create this snapshot object within client server aplication
        #endregion


        /// <summary>
        /// GetQuery reads this through ObjectCopier.Clone rather than handing it out, while
        /// IsEqual, SnapShotTitle and toFormulaString read its attributes directly.
        /// </summary>
        private Query _snapshotQuery;
        private Dataview.SnapshotLocation _snapshotLocation;
        /// <summary>
        /// Filled only by the private constructor from the data view's range filters; the public
        /// constructor leaves it empty. It is merged into the query only by GetQuery(true).
        /// </summary>
        private List<FieldString> _additionalRanges = new List<FieldString>();
        #region Constructor
        /// <summary>
        /// Reached only through FromDataView, so the query here is never null; it needs Client to
        /// be set, because PopulateAdditionalFilters calls it.
        /// </summary>
        private SnapShotItem(Query query, Dataview dataview)
        {
            _snapshotQuery = query;
            _snapshotLocation = dataview.Location;
            PopulateAdditionalFilters(dataview);
        }
        /// <summary>
        /// Builds an item with no additional ranges and makes no call to Client.
        /// </summary>
        public SnapShotItem(Query query, Dataview.SnapshotLocation location)
        {
            _snapshotQuery = query;
            _snapshotLocation = location;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Each key and value pair becomes one FieldString on the primary data source, named by the
        /// key and holding the value, with its Label and Type looked up through Client by the
        /// connection name. Clearing first means a repeated call replaces the ranges rather than
        /// adding duplicates.
        /// </summary>
        private void PopulateAdditionalFilters(Dataview dataview)
        {
            Dictionary<string, string> dvRangeFilters = dataview.GetRangeFilters();
            DataSource ds = _snapshotQuery.PrimaryDataSource;
            AdditionalRanges.Clear();
            foreach (var clearrange in dvRangeFilters)
            {
                string fieldName = clearrange.Key;
                string value = clearrange.Value;

                FieldString range = new FieldString(value, ds, fieldName);
                range.Attributes["Label"] = Client.FieldNameToLabel(_snapshotQuery.DataConnection.Name, ds, fieldName);
                range.Attributes["Type"] = Client.FieldNameToType(_snapshotQuery.DataConnection.Name, ds, fieldName);
                this.AdditionalRanges.Add(range);


            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Reads the data sources of an unfiltered clone and returns them in a new list, so adding
        /// to or removing from the result leaves the query's collection unchanged.
        /// </summary>
        public List<DataSource> GetDataSources()
        {
            Query query = GetQuery(false);
            return new List<DataSource>(query.DataSources);
        }

        /// <summary>
        /// Returns null when neither the data view nor AtlasUserControlIO yields a query, and also
        /// when any step throws; the exception is logged rather than rethrown, so callers must
        /// check for null.
        /// </summary>
        public static SnapShotItem FromDataView(Dataview dataview, DataConnection connection)
        {
            SnapShotItem ret = null;
            try
            {
                
                Query retQuery = null;
                if (dataview.Query == null)
                {
                    retQuery = AtlasUserControlIO.GetSnapshotQuery(dataview, connection);
                }
                else
                {
                    retQuery = dataview.Query;
                }

                if (retQuery != null)
                {
                    ret = new SnapShotItem(retQuery, dataview);
                }
            }
            catch (Exception err)
            {
                CyriRen.Atlas40.AtlasCommon.AtlasEventLog.Write(err);
            }
            return (ret);
        }

        /// <summary>
        /// Builds the data view from the formula string, which keeps the location code, the view
        /// name and the additional ranges but not the query object itself.
        /// </summary>
        public Dataview GenerateDataView()
        {
            Dataview ret = new Dataview(toFormulaString());
            return (ret);
        }

        /// <summary>
        /// Produces "num|name", or "num|name|fields|values" with ';'-separated lists. Example: a
        /// Local Report with ranges CustId=A and Region=B gives "12|Sales|CustId;Region|A;B".
        /// </summary>
        public string toFormulaString()
        {
            StringBuilder snapshotViewParameter = new StringBuilder();
            // Local starts at 10 and any other location at 20. ListPage and BudgetModel add 0,
            // Tree adds the same 2 as Report, and unlisted types add 9.
            int num = _snapshotLocation == Dataview.SnapshotLocation.Local ? 10 : 20;
            // For example, a non-Local TableCrosstab gives 20 + 3 = 23, and a Local query of an
            // unlisted type gives 10 + 9 = 19.
            switch (_snapshotQuery.QueryType)
            {
                case QueryType.ListPage:
                    break;
                case QueryType.SimpleListPage:
                    num += 1;
                    break;
                case QueryType.Report:
                    num += 2;
                    break;
                case QueryType.TableCrosstab:
                    num += 3;
                    break;
                case QueryType.BudgetModel:
                    break;
                case QueryType.Tree:
                    num += 2;
                    break;
                default:
                    num += 9;
                    break;
            }

            //range
            StringBuilder sbRangeName = new StringBuilder();
            StringBuilder sbRangeFilter = new StringBuilder();
            // Every range appends its name and its value, each followed by ';', so two ranges give
            // "CustId;Region;" and "A;B;"; the trailing ';' is cut off below.
            foreach (var item in _additionalRanges)
            {
                sbRangeName.AppendFormat("{0};", item.Name);
                sbRangeFilter.AppendFormat("{0};", item.Value);
            }

            // The query must carry DataViewName, because the indexer throws otherwise.
            string query = _snapshotQuery.Attributes[AtlasQueryAttributeName.DataViewName];
            string sbRange = ";";
            string sbRangeVal = ";";
            // Only the name list decides the long form; with no additional ranges the result is
            // just "num|name".
            if (sbRangeName.Length > 0)
            {
                sbRange = sbRangeName.ToString();
                sbRangeVal = sbRangeFilter.ToString();

                // Substring drops the last character, which is the trailing ';' that the loop
                // above added.
                snapshotViewParameter.AppendFormat("{0}|{1}|{2}|{3}", num, query, sbRange.Substring(0, sbRange.Length-1), sbRangeVal.Substring(0, sbRangeVal.Length-1));
            }
            else
            {
                snapshotViewParameter.AppendFormat("{0}|{1}", num, query);
            }
            
            return snapshotViewParameter.ToString();
        }

        public Query GetSnapshotQuery()
        {
            return GetQuery(false);
        }

        public Query GetFinalQuery()
        {
            return GetQuery(true);
        }

        /// <summary>
        /// When isIncludeAdditionalFilter is true, each additional range is merged into the clone's
        /// data source with the same key. If that data source already has a range on the same
        /// field, the values are joined with a comma, so an existing "A" plus a new "B" becomes
        /// "A,B"; otherwise the additional FieldString itself is stored under its key.
        /// </summary>
        public Query GetQuery(bool isIncludeAdditionalFilter)
        {
            Query ret = ObjectCopier.Clone(_snapshotQuery);
            if (isIncludeAdditionalFilter)
            {
                foreach (var newRange in AdditionalRanges)
                {
                    var ds = ret.GetDataSource(newRange.DataSourceKey);
                    if (ds.RangeFields.ContainsKey(newRange.Key))
                    {
                        var oldRange = ds.RangeFields[newRange.Key];
                        oldRange.Value = String.Concat(oldRange.Value, ",", newRange.Value);
                    }
                    else
                    {
                        ds.RangeFields[newRange.Key] = newRange;
                    }
                }
            }
            return ret;
        }
        #endregion

        #region Properties
        public Dataview.SnapshotLocation Location
        {
            get { return _snapshotLocation; }
        }
        /// <summary>
        /// Uses TryGetValue, so unlike toFormulaString a missing DataViewName does not throw here;
        /// the out value is returned as it comes.
        /// </summary>
        public string SnapShotTitle
        {
            get
            {
                string ret;
                _snapshotQuery.Attributes.TryGetValue(AtlasQueryAttributeName.DataViewName, out ret);
                return ret;
            }
        }

        /// <summary>
        /// Two items count as equal only when the view name, the query type and the location all
        /// match. The name comparison uses string.Equals, which is case-sensitive, and the other
        /// item's values are read from a fresh GetQuery(false) clone.
        /// </summary>
        public bool IsEqual(SnapShotItem snapShotItem)
        {
            string currTitle;
            this._snapshotQuery.Attributes.TryGetValue(AtlasQueryAttributeName.DataViewName, out currTitle);

            string compTitle;
            snapShotItem.GetQuery(false).Attributes.TryGetValue(AtlasQueryAttributeName.DataViewName, out compTitle);

            bool isEqualName = currTitle.Equals(compTitle);

            QueryType currQueryType = this._snapshotQuery.QueryType;
            QueryType compQueryType = snapShotItem.GetQuery(false).QueryType;
            bool isEqualQueryType = currQueryType.Equals(compQueryType);

            Dataview.SnapshotLocation currSnapshotLocation = this.Location;
            Dataview.SnapshotLocation compSnapshotLocation = snapShotItem.Location;
            bool isEqualLocation = currSnapshotLocation.Equals(compSnapshotLocation);

            if (isEqualName)
            {
                if (isEqualQueryType)
                {
                    return isEqualLocation;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers show up in the next
        /// GetQuery(true) and toFormulaString.
        /// </summary>
        public List<FieldString> AdditionalRanges
        {
            get { return _additionalRanges; }
        }
        /// <summary>
        /// Only the query's own ranges: it is read from a fresh clone on each access, and the
        /// additional ranges are never merged in.
        /// </summary>
        public List<FieldString> PredefinedRanges
        {
            get
            {
                return GetQuery(false).GetRangeFields();
            }
        }

        #endregion

    }
}
