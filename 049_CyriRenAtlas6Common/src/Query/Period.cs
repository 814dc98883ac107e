/*
 * Holds an immutable, data-contract serialized date range with an optional label. Both dates are
 * marked as UTC. ToString shows the label, or the two short dates joined by ".." when the label is
 * null or empty.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.Query
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class Period
    {
        [DataMember]
        private readonly DateTime _startDate;

        [DataMember]
        private readonly DateTime _endDate;

        [DataMember]
        private readonly string _periodLabel;

        public Period()
        { }

        public Period(DateTime startDate, DateTime endDate, string periodLabel)
        {
            // SpecifyKind only relabels the kind without converting, so a local 09:00 stays 09:00,
            // now marked UTC.
            _startDate = DateTime.SpecifyKind(startDate, DateTimeKind.Utc);
            _endDate = DateTime.SpecifyKind(endDate, DateTimeKind.Utc);
            _periodLabel = periodLabel;
        }

        public DateTime StartDate
        {
            get { return _startDate; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
        }

        public string PeriodLabel
        {
            get { return _periodLabel; }
        }

        public override string ToString()
        {
            return _periodLabel == null || _periodLabel.Equals(String.Empty) ? String.Format("{0}..{1}", StartDate.ToShortDateString(), EndDate.ToShortDateString()) : _periodLabel;
        }
    }
}
