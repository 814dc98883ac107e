/*
 * Carries the query, column and series of a drill-down, plus a list of name contexts that starts
 * empty rather than null.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class DrillDownContext
    {
        public DrillDownContext()
        {
            Names = new List<NameContext>();
        }
        public ClientQuery Query { get; set; }
        public ReportColumn Column { get; set; }
        public Series Series { get; set; }

        public List<NameContext> Names { get; set; }
    }
}
