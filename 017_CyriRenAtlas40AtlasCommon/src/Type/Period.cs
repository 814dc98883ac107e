namespace CyriRen.Atlas40.AtlasCommon.Type
{
    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class represents a period in a ledger
    /// </summary>
    [DataContract]
    public class Period
    {
        [DataMember] private readonly DateTime _startDate;
        [DataMember] private readonly DateTime _endDate;
        [DataMember] private readonly string _periodLabel;

        /// <summary>
        /// Empty Constructor
        /// </summary>
        public Period()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="startDate"> Start date of a period</param>
        /// <param name="endDate">End date of a period</param>
        /// <param name="periodLabel">Period lebel or commentary for the period</param>
        public Period(DateTime startDate, DateTime endDate, string periodLabel)
        {
            // Both dates are stamped as UTC without shifting the clock value, so GetPeriod can
            // stamp its argument the same way and compare the ToBinary values directly; the Kind
            // bits are part of ToBinary, so mixed kinds would not compare.
            _startDate = DateTime.SpecifyKind(startDate, DateTimeKind.Utc);
            _endDate = DateTime.SpecifyKind(endDate, DateTimeKind.Utc);
            _periodLabel = periodLabel;
        }

        /// <summary>
        /// Start date of a period
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
        }

        /// <summary>
        /// End date of a period
        /// </summary>
        public DateTime EndDate
        {
            get { return _endDate; }
        }

        /// <summary>
        /// Period lebel or commentary for the period
        /// </summary>
        public string PeriodLabel
        {
            get { return _periodLabel; }
        }

        public override string ToString()
        {
            // An empty or null label falls back to a date range, e.g. "01/01/2024..31/01/2024"
            // under a day-first culture.
            return PeriodLabel == null || PeriodLabel.Equals(String.Empty)
                       ? String.Format("{0}..{1}", StartDate.ToShortDateString(), EndDate.ToShortDateString())
                       : PeriodLabel;
        }
    }

    /// <summary>
    /// Repository of all periods in Ledger
    /// </summary>
    [DataContract]
    public class PeriodResult
    {
        /// <summary>
        /// Returned by PeriodIndex when no period contains the date.
        /// </summary>
        private const int NOT_FOUND = -1;
        [DataMember] private readonly List<Period> _periodList;
        /// <summary>
        /// Filled in parallel with _periodList: index i in both lists holds the ToBinary start and
        /// end of period i.
        /// </summary>
        [DataMember] private List<long> _startDateList;
        [DataMember] private List<long> _endDateList;
        /// <summary>
        /// Taken from the earliest start and the latest end, so this bound holds in any list
        /// order.
        /// </summary>
        [DataMember] private long _minDate;
        [DataMember] private long _maxDate;

        /// <summary>
        /// Generate Query to retrive values from Ledger Period Table
        /// </summary>
        public static Query LedgerQuery(string connectionName, DataPlatform version)
        {
            Query query = new QueryImpl();
            query.QueryType = QueryType.LedgerPeriod;
            query.DataConnection = new DataConnection {Name = connectionName
                                                      }
                ;
            DataSource ledgerPeriodDataSource = new DataSource(DataSourceType.Table,
                                                               AxConstants.AxLedgerPeriod.LedgerPeriod(version)
                );
            query.AddDataSource(ledgerPeriodDataSource);

            var outputField = new FieldOutputField(AxConstants.AxLedgerPeriod.Periodstart(version), Aggregation.None, false,
                                                   "Date",
                                                   ledgerPeriodDataSource);
            ledgerPeriodDataSource.OutputFields.Add(outputField.Key, outputField);

            outputField = new FieldOutputField(AxConstants.AxLedgerPeriod.PeriodEnd(version), Aggregation.None, false, "Date",
                                               ledgerPeriodDataSource);
            ledgerPeriodDataSource.OutputFields.Add(outputField.Key, outputField);

            outputField = new FieldOutputField(AxConstants.AxLedgerPeriod.Commentaries(version), Aggregation.None, false,
                                               "String",
                                               ledgerPeriodDataSource);
            ledgerPeriodDataSource.OutputFields.Add(outputField.Key, outputField);

            // Restricts the read to rows whose period code equals the normal-period code.
            Field rangeStart = new FieldString(AxConstants.AxLedgerPeriod.PeriodCodeNormal(version), ledgerPeriodDataSource,
                                               AxConstants.AxLedgerPeriod.PeriodCode(version)
                );
            ledgerPeriodDataSource.RangeFields.Add(rangeStart.Key, rangeStart);

            return query;
        }

        /// <summary>
        /// Empty Constructor
        /// </summary>
        public PeriodResult()
        {
            _periodList = new List<Period>();
        }

        /// <summary>
        /// Constructor to wrap existing _periodList
        /// </summary>
        /// <param name="periodList"> periodList</param>
        public PeriodResult(List<Period> periodList)
        {
            _periodList = periodList;
            // On an empty list the bound lists stay null and the min and max dates stay zero.
            GenerateLongRepresentaionList(PeriodList);
        }

        /// <summary>
        /// Constructor to retrive data from queryResult.
        /// </summary>
        /// <param name="queryResult"> Query result for LedgerData</param>
        /// <param name="version"> Data platform</param>
        public PeriodResult(IQueryResult queryResult, DataPlatform version)
        {
            _periodList = new List<Period>();
            // Each row becomes one Period in read order; GetPeriod's range check does not rely on
            // that order being chronological.
            queryResult.InitReader();
            while (queryResult.Read())
            {
                // The start and end casts throw InvalidCastException if either column comes back
                // as anything other than DateTime, such as DBNull.
                _periodList.Add(new Period((DateTime) queryResult.GetValue(AxConstants.AxLedgerPeriod.PeriodStartKey(version)),
                                           (DateTime) queryResult.GetValue(AxConstants.AxLedgerPeriod.PeriodEndKey(version)),
                                           queryResult.GetStringValue(AxConstants.AxLedgerPeriod.CommentariesKey(version))
                                )
                    );
            }

            GenerateLongRepresentaionList(PeriodList);
        }

        /// <summary>
        /// Property to get PeriodList
        /// </summary>
        public List<Period> PeriodList
        {
            get { return _periodList; }
        }

        /// <summary>
        /// Make List of long equalent value DateTime of a period from array of Period
        /// </summary>
        /// <param name="periodList"></param>
        private void GenerateLongRepresentaionList(List<Period> periodList)
        {
            // With no periods nothing is built, so _startDateList and _endDateList remain null.
            if (periodList.Count > 0)
            {
                _startDateList = new List<long>();
                _endDateList = new List<long>();

                foreach (Period period in periodList)
                {
                    _startDateList.Add(period.StartDate.ToBinary());
                    _endDateList.Add(period.EndDate.ToBinary());
                }

                _minDate = _startDateList.Min();
                _maxDate = _endDateList.Max();
            }
        }

        /// <summary>
        /// Return the temporal information of a date along with bounded _periodList index
        /// </summary>
        /// <param name="dateTime"> DateTime</param>
        /// <returns></returns>
        public Period GetPeriod(DateTime dateTime)
        {
            Period period = null;
            // Stamped as UTC to match the stored dates, which were stamped the same way without
            // conversion.
            long numericDateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc).ToBinary();

            // This quick range check lets dates outside all periods return null without a scan. On
            // an empty result both bounds are zero, so only a binary value of zero passes;
            // PeriodIndex then finds no period because the list is empty.
            if (numericDateTime >= _minDate && numericDateTime <= _maxDate)
            {
                var index = PeriodIndex(numericDateTime);
                if (!index.Equals(NOT_FOUND))
                {
                    period = PeriodList[index];
                }
            }

            // Null when the date lies outside every period, including any gap between periods.
            return period;
        }

        /// <summary>
        /// Return index of date in _periodList
        /// </summary>
        /// <param name="dateTimeLong"></param>
        /// <returns></returns>
        private int PeriodIndex(long dateTimeLong)
        {
            // Linear scan with both ends inclusive; where periods overlap, the earliest-listed
            // match wins.
            var i = 0;
            var found = false;

            while (found == false && i < _periodList.Count)
            {
                if (dateTimeLong >= _startDateList[i] && dateTimeLong <= _endDateList[i])
                {
                    found = true;
                    break;
                }
                i++;
            }
            return found ? i : NOT_FOUND;
        }
    }
}
