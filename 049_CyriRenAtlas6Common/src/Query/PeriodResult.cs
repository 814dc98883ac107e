/*
 * Builds and searches a list of ledger periods, each with a start date, an end date and a
 * commentary. The static methods build the select query over the ledger period table, and the
 * constructors take either a ready list or a query result read row by row. Each filling
 * constructor then converts the period dates to DateTime.ToBinary longs and records the first
 * start and last end as bounds. GetPeriod checks those bounds before PeriodIndex scans for the
 * period that contains a date, and the bounds assume the periods are in ascending date order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using static CyriRen.Atlas6.Common.PCL.AxConstants;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.Query
{
    /// <summary>
    /// Defines the <see cref="PeriodResult" />.
    /// </summary>
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class PeriodResult
    {
        /// <summary>
        /// Defines the NOT_FOUND.
        /// </summary>
        private const int NOT_FOUND = -1;

        /// <summary>
        /// Defines the _periodList.
        /// </summary>
        [DataMember]
        private readonly List<Period> _periodList;

        /// <summary>
        /// Defines the _startDateList.
        /// </summary>
        [DataMember]
        private List<long> _startDateList;

        /// <summary>
        /// Defines the _endDateList.
        /// </summary>
        [DataMember]
        private List<long> _endDateList;

        /// <summary>
        /// Defines the _minDate.
        /// </summary>
        [DataMember]
        private long _minDate;

        /// <summary>
        /// Defines the _maxDate.
        /// </summary>
        [DataMember]
        private long _maxDate;

        /// <summary>
        /// The CreateLedgerQuery.
        /// </summary>
        /// <param name="connectionName">The connectionName<see cref="string"/>.</param>
        /// <param name="version">The version<see cref="DataPlatform"/>.</param>
        /// <returns>The <see cref="IMasterQuery"/>.</returns>
        public static IMasterQuery CreateLedgerQuery(string connectionName, DataPlatform version)
        {
            // Wraps the ledger server query in a master query and adds one column per output
            // field, each linked back to its server query.
            IServerQuery ledgerQuery = LedgerQuery(connectionName, version);
            var query = new MasterQuery(false);
            query.AddServerQuery(ledgerQuery);

            foreach (IServerQuery serverQuery in query.ServerQueries)
            {
                foreach (FieldOutputField ofield in serverQuery.Fields)
                {
                    FieldColumn columnInfo = Column.CreateFieldColumn(serverQuery, ofield, 0);
                    columnInfo.ServerQuery = serverQuery;
                    query.Columns.Add(columnInfo);
                }
            }

            return query;
        }

        /// <summary>
        /// The LedgerQuery.
        /// </summary>
        /// <param name="connectionName">The connectionName<see cref="string"/>.</param>
        /// <param name="version">The version<see cref="DataPlatform"/>.</param>
        /// <returns>The <see cref="IServerQuery"/>.</returns>
        public static IServerQuery LedgerQuery(string connectionName, DataPlatform version)
        {
            // Selects period start and end as dates and commentaries as a string from the ledger
            // period table for the given platform version, with a string range field on the period
            // code.
            var query = new ServerQuery
                        {
                            QueryType = QueryType.Select,
                            DataConnection = new DataConnection { Name = connectionName }
                        };

            DataSource description = DataSource.Create(DataSourceType.Table, AxLedgerPeriod.LedgerPeriod(version), "");
            query.AddDataSource(description);

            FieldOutputField filler;
            FieldOutputField lid = FieldOutputField.Create(AxLedgerPeriod.Periodstart(version), Aggregation.None, false, "Date", description);
            description.OutputFields.Add(lid.Key, lid);
            filler = FieldOutputField.Create(AxLedgerPeriod.PeriodEnd(version), Aggregation.None, false, "Date", description);
            description.OutputFields.Add(filler.Key, filler);
            filler = FieldOutputField.Create(AxLedgerPeriod.Commentaries(version), Aggregation.None, false, "String", description);
            description.OutputFields.Add(filler.Key, filler);

            Field id = new FieldString(AxLedgerPeriod.PeriodCodeNormal(version), description, AxLedgerPeriod.PeriodCode(version));
            description.RangeFields.Add(id.Key, id);

            return query;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodResult"/> class.
        /// </summary>
        public PeriodResult()
        {
            _periodList = new List<Period>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodResult"/> class.
        /// </summary>
        /// <param name="periodList">The periodList<see cref="List{Period}"/>.</param>
        public PeriodResult(List<Period> periodList)
        {
            // Stores the caller's list by reference, so later changes to it show in PeriodList but
            // not in the cached date longs or bounds.
            _periodList = periodList;

            GenerateLongRepresentaionList(PeriodList);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodResult"/> class.
        /// </summary>
        /// <param name="queryResult">The queryResult<see cref="IQueryResult"/>.</param>
        /// <param name="version">The version<see cref="DataPlatform"/>.</param>
        public PeriodResult(IQueryResult queryResult, DataPlatform version)
        {
            _periodList = new List<Period>();

            // Periods keep row order. A start or end value that is not a DateTime makes the cast
            // throw, and the commentary read defaults to an empty string.
            queryResult.InitReader();
            while (queryResult.Read())
            {
                _periodList.Add(
                                 new Period((DateTime)queryResult.GetValue(AxLedgerPeriod.PeriodStartKey(version)),
                                            (DateTime)queryResult.GetValue(AxLedgerPeriod.PeriodEndKey(version)),
                                            queryResult.GetStringValue(AxLedgerPeriod.CommentariesKey(version),
                                                                       System.Threading.Thread.CurrentThread.CurrentCulture, "")));
            }

            GenerateLongRepresentaionList(PeriodList);
        }

        /// <summary>
        /// Gets the PeriodList.
        /// </summary>
        public List<Period> PeriodList
        {
            get { return _periodList; }
        }

        /// <summary>
        /// The GenerateLongRepresentaionList.
        /// </summary>
        /// <param name="periodList">The periodList<see cref="List{Period}"/>.</param>
        private void GenerateLongRepresentaionList(List<Period> periodList)
        {
            // With no periods, or with the parameterless constructor, the lists stay null and both
            // bounds stay 0. A Utc ToBinary value is always positive, so GetPeriod then returns
            // null before touching the lists.
            if (periodList.Count > 0)
            {
                _startDateList = new List<long>();
                _endDateList = new List<long>();

                foreach (Period period in periodList)
                {
                    _startDateList.Add(period.StartDate.ToBinary());
                    _endDateList.Add(period.EndDate.ToBinary());
                }

                // For example, periods 1 Jan–31 Jan and 1 Feb–28 Feb give bounds of 1 Jan and 28
                // Feb. Input out of date order would give bounds that cut off dates inside valid
                // periods.
                _minDate = _startDateList[0];
                _maxDate = _endDateList[_endDateList.Count - 1];
            }
        }

        /// <summary>
        /// The GetPeriod.
        /// </summary>
        /// <param name="dateTime">The dateTime<see cref="DateTime"/>.</param>
        /// <returns>The <see cref="Period"/>.</returns>
        public Period GetPeriod(DateTime dateTime)
        {
            Period result = null;
            // ToBinary stores Kind in its top bits, so forcing Utc makes the comparisons line up
            // only with stored dates that are also Utc-kind.
            long dateTimeLong = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc).ToBinary();

            // Dates outside the overall bounds return null without scanning.
            if (dateTimeLong >= _minDate && dateTimeLong <= _maxDate)
            {
                int periodIndex = PeriodIndex(dateTimeLong);
                if (!periodIndex.Equals(NOT_FOUND))
                {
                    result = PeriodList[periodIndex];
                }
            }

            return result;
        }

        /// <summary>
        /// The PeriodIndex.
        /// </summary>
        /// <param name="dateTimeLong">The dateTimeLong<see cref="long"/>.</param>
        /// <returns>The <see cref="int"/>.</returns>
        private int PeriodIndex(long dateTimeLong)
        {
            int index = 0;
            bool found = false;
            // Returns the first period whose range contains the date, with both ends inclusive, so
            // a date equal to one period's end and the next one's start matches the earlier
            // period.
            for (; !found && index < _startDateList.Count; index++)
            {
                if (dateTimeLong >= _startDateList[index] && dateTimeLong <= _endDateList[index])
                {
                    found = true;
                    // break leaves the loop before index++ runs, so index is the position of the
                    // match; a date in the second of three periods returns 1. Without the break,
                    // the found test would still stop the loop, but one position too far.
                    break;
                }
            }

            if (!found)
            {
                // NOT_FOUND covers gaps between periods that still lie within the overall bounds.
                return NOT_FOUND;
            }

            return index;
        }
    }
}
