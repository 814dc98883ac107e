/*
 * Holds a ReportColumn together with a result column name, both freely settable.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class BuilderColumnInfo
    {
        public ReportColumn ReportColumn { get; set; }
        public string ResultColumnName { get; set; }
    }
}
