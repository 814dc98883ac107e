/*
 * Pivot-table content. It holds the data table as a string and the row, column and aggregate
 * descriptions as TableColumn sequences. It also has switches for the field list, the report
 * layout and grand totals.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class Pivot : ContentBase
    {
        [DataMember]
        public string DataTable { get; set; }

        [DataMember]
        public IEnumerable<TableColumn> RowGroupDescription { get; set; }

        [DataMember]
        public IEnumerable<TableColumn> ColumnGroupDescription { get; set; }

        [DataMember]
        public IEnumerable<TableColumn> AggregateDescription { get; set; }

        [DataMember]
        public bool IsFieldListVisible { get; set; }

        [DataMember]
        public ReportLayout ReportLayout { get; set; }

        [DataMember]
        public bool ShowGrandTotalRows { get; set; }

        [DataMember]
        public bool ShowGrandTotalColumns { get; set; }

        /// <summary>
        /// Clears only the table string. The row, column and aggregate descriptions and the display
        /// switches remain, so the pivot keeps its layout.
        /// </summary>
        public override void ClearData()
        {
            DataTable = null;
        }
    }
}
