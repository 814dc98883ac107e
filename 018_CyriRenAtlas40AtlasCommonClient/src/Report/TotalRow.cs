/*
 * Describes one total line of a report: its kind of total, its line number, a reference built from
 * an integer array, and label text per column. All of these except the labels are fixed at
 * construction.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class TotalRow
    {
        private ReportData.TotalType _totalType;
        private Reference _reference;
        private int _lineNo;
        private Dictionary<Column, string> _columnLabels;

        public TotalRow(ReportData.TotalType totalType, int lineNo, int[] reference)
        {
            _totalType = totalType;
            _lineNo = lineNo;
            _reference = new Reference(reference);
        }

        public ReportData.TotalType TotalType
        {
            get { return _totalType; }
        }

        public int LineNo
        {
            get { return _lineNo; }
        }

        public string Reference
        {
            // Returns the Reference object's string form rather than the object itself, so each
            // read calls ToString again.
            get { return _reference.ToString(); }
        }

        public Dictionary<Column, string> ColumnLabels
        {
            get { return _columnLabels; }
            set { _columnLabels = value; }
        }
    }
}
