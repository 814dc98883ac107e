using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;



namespace CyriRen.Atlas40.AIExcel
{
    /// <summary>
    /// Keyed by report number, so each number holds at most one report in the collection.
    /// </summary>
    public class Reports
    {
        /// <summary>
        /// List of outstanding reports
        /// </summary>
        private Dictionary<int, Report> _reports = new Dictionary<int, Report>();

        public Reports()
        {
            MaxReportNo = 0;
        }

        /// <summary>
        /// Add to the list of reports when Load- Workbook_Open() event is called
        /// </summary>
        /// <param name="workSheet"></param>
        /// <param name="rangeName"></param>

        public void Load(string workSheet, Excel.Name rangeName)
        {
            // A name that is not in the report naming pattern gives -1 and is ignored.
            int reportNo = Reports.ReportNo(rangeName.Name);
            if (!(reportNo.Equals(-1)) && ThisAddIn.ValidRange(rangeName))
            {
                if (reportNo > MaxReportNo)
                {
                    MaxReportNo = reportNo;
                }
                // The first report seen for a number is kept and later duplicates are dropped, but
                // MaxReportNo is still raised.
                if (!(_reports.ContainsKey(reportNo)))
                {
                    _reports.Add(reportNo, new Report(reportNo, rangeName));
                }
            }
        }


        /// <summary>
        /// Add to the list of reports when Load- Workbook_Open() event is called
        /// </summary>
        /// <param name="workSheet"></param> 
        /// <param name="pivotTable"></param>
        public void Load(string workSheet, Excel.PivotTable pivotTable)
        {
            int reportNo = Reports.ReportNo(pivotTable.Name);
            if (!(reportNo.Equals(-1)))
            {
                if (reportNo > MaxReportNo)
                {
                    MaxReportNo = reportNo;
                }
                // As in the other overloads, the first report seen for a number is kept and later
                // duplicates are dropped.
                if (!(_reports.ContainsKey(reportNo)))
                {
                    _reports.Add(reportNo, new Report(reportNo, pivotTable));
                }
            }
        }

        /// <summary>
        /// Add the specified report to _reports
        /// </summary>
        /// <param name="report"></param>
        public void Load(Report report)
        {
            // MaxReportNo is raised even when the number already exists and the report is not
            // added.
            if (report.ReportNo > MaxReportNo)
            {
                MaxReportNo = report.ReportNo;
            }
            if (!(_reports.ContainsKey(report.ReportNo)))
            {
                _reports.Add(report.ReportNo, report);
            }
        }


        /// <summary>
        /// Returns a report number from a string representing the
        /// report name
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public static int ReportNo(string reportName)
        {
            int reportNumber = -1;
            // Skips any sheet prefix ending in '!'; with no '!' IndexOf gives -1 and the scan
            // starts at 0.
            int position = reportName.IndexOf('!') + 1;
            // The text after the prefix must be non-empty, so "AtlasReport_" alone gives -1.
            if (reportName.Length > position + ("AtlasReport_").Length && reportName.Substring(position, ("AtlasReport_").Length).Equals("AtlasReport_"))
            {
                string reportNo = string.Empty;
                int s = position + ("AtlasReport_").Length;
                // The number runs up to the next underscore, e.g. "Sheet1!AtlasReport_12_A" gives
                // 12.
                int e = reportName.IndexOf('_', s);
                if (e.Equals(-1))
                {
                    reportNo = reportName.Substring(s);
                }
                else
                {
                    reportNo = reportName.Substring(s, e-s);
                }
                // TryParse sets its output to 0 on failure, so -1 has to be restored here.
                if (!(int.TryParse(reportNo, out reportNumber)))
                {
                    reportNumber = -1;
                }
            }
            return reportNumber;
        }

        public Dictionary<int, Report> Report
        {
            get { return _reports; }
        }

        /// <summary>
        /// Get the next report number to use when
        /// crearing a new report in an Atlas workbook
        /// </summary>
        public int NextReportNo
        {
            // Reading this property increments MaxReportNo, so every read uses up a number. With a
            // maximum of 5, reads return 6, then 7.
            get { return (this.MaxReportNo = MaxReportNo + 1); }

        }


        /// <summary>
        /// Gets or sets the maximum number
        /// of reports held in the collection
        /// </summary>
        public int MaxReportNo { get; set; }
    }
}
