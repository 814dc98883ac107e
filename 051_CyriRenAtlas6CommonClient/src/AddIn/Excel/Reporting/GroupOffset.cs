/*
 * Describes one group of a laid-out report as a node in a tree. Each node holds its header, total
 * and end offsets, its ranges and its total aggregations.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class GroupOffset
    {
        private readonly List<GroupOffset> _groups = new List<GroupOffset>();
        private readonly List<Aggregation> _totalAggregations = new List<Aggregation>();

        public GroupOffset()
        {
            // Every offset starts at -1 and stays at -1 until a caller sets it.
            TotalOffset = -1;
            HeaderOffset = -1;
            GroupEndOffset = -1;
        }

        public int HeaderOffset { get; set; }
        /// <summary>
        /// Adding a child to this list does not set the child's ParentGroup; that link is set
        /// separately.
        /// </summary>
        public List<GroupOffset> Groups => _groups;

        public GroupOffset ParentGroup { get; set; }

        public int TotalOffset { get; set; }

        public string Label { get; set; }

        public ListObjectOffset ListObject { get; set; }

        public IReportRange HeaderRange { get; set; }
        public IReportRange TotalRange { get; set; }
        public IReportRange GroupBody { get; set; }

        public List<Aggregation> TotalAggregations => _totalAggregations;

        public int GroupEndOffset { get; set; }

        /// <summary>
        /// Shows the label followed by the header and total offsets, for example "Region (4, 9)".
        /// </summary>
        public override string ToString()
        {
            return $"{Label} ({HeaderOffset}, {TotalOffset})";
        }
    }
}
