/*
 * Holds the row span, headers, totals and total label of one list object within a report.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class ListObjectOffset
    {
        private List<Aggregation> _totals = new List<Aggregation>();

        public int StartRow { get; set; }
        public int EndRow { get; set; }

        public List<Aggregation> Totals
        {
            // If null is assigned, the next read replaces it with an empty list, so the getter
            // never returns null.
            get { return _totals ?? (_totals = new List<Aggregation>()); }
            set { _totals = value; }
        }

        public string TotalLabel { get; set; }

        public bool IsShowHeaders { get; set; }

        public string ListObjectName { get; set; }

        public List<string> Headers { get; set; }
    }
}
