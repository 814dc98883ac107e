/*
 * Pivot report layout that keeps side, top and value columns in separate lists and merges them
 * with the base class's group header columns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class PivotPresentation : ReportPresentationBase
    {
        [DataMember]
        private List<ReportColumn> _topColumns = new List<ReportColumn>();

        [DataMember]
        private List<ReportColumn> _sideColumns = new List<ReportColumn>();

        [DataMember]
        private List<ReportColumn> _valueColumns = new List<ReportColumn>();

        [DataMember]
        public PivotType Type { get; set; }

        /// <summary>
        /// Concatenates group headers, side, top and value columns, drops nulls and removes
        /// duplicates by equality, keeping first-occurrence order. For example, side [A,B], top
        /// [B], value [C] and no groups give [A,B,C].
        /// </summary>
        public override List<ReportColumn> GetAllColumns()
        {
            return
                Groups.SelectMany(item => item.HeaderColumns).Concat(SideColumns).Concat(TopColumns).Concat(
                    ValueColumns).Where(column => column != null).GroupBy(column => column).Select(grouping => grouping.Key).
                    ToList();
        }

        public List<ReportColumn> SideColumns { get { return _sideColumns ?? (_sideColumns = new List<ReportColumn>()); } }
        public List<ReportColumn> ValueColumns { get { return _valueColumns ?? (_valueColumns = new List<ReportColumn>()); } }
        public List<ReportColumn> TopColumns { get { return _topColumns ?? (_topColumns = new List<ReportColumn>()); } }
    }
}
