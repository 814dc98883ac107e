/*
 * Pairs caller-supplied insert and delete actions on a report range with a ReuseExisting flag.
 */
using System;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class InsertMethod
    {
        public Action<IReportRange> Insert { get; set; }

        public Action<IReportRange> Delete { get; set; }

        public bool ReuseExisting { get; set; }
    }
}
