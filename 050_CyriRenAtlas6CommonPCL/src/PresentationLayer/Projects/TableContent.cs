/*
 * Table content: the data table string, group and output columns, a style, and a ReportBinding.
 * The KnownType attributes let the serializer resolve that binding to a ReportPresentation or a
 * PivotPresentation.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    [KnownType(typeof(ReportPresentation))]
    [KnownType(typeof(PivotPresentation))]
    public class TableContent : ContentBase
    {
        [DataMember]
        public string DataTable { get; set; }

        [DataMember]
        public List<TableColumn> GroupColumns { get; set; }

        [DataMember]
        public List<TableColumn> OutputColumns { get; set; }

        [DataMember]
        public TableContentStyle TableStyle { get; set; }

        [DataMember]
        public ReportPresentationBase ReportBinding { get; set; }

        /// <summary>
        /// Drops only the data string. Columns, style and binding stay, so the table keeps its
        /// shape and can be filled again.
        /// </summary>
        public override void ClearData()
        {
            DataTable = null;
        }
    }
}
