/*
 * Describes one table column. Name, label and data type are given at construction; the rest covers
 * visibility, format, style, total aggregation, sort order, the bound report column, and flags
 * marking sparkline or hyperlink data.
 */
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class TableColumn
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string DataType { get; set; }

        [DataMember]
        public bool IsVisible { get; set; }

        [DataMember]
        public string FormatString { get; set; }

        [DataMember]
        public TableColumnStyle ColumnStyle { get; set; }

        [DataMember]
        public Aggregation TotalAggregation { get; set; }

        /// <summary>
        /// Set to SortOrder.None when the object is built through the constructor. The serializer
        /// bypasses initializers and sets the field from the data instead.
        /// </summary>
        private SortOrder _sortOrder = SortOrder.None;
        [DataMember]
        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        [DataMember]
        public ReportColumn ColumnBinding { get; set; }

        [DataMember]
        public bool IsSparklineData { get; set; }

        [DataMember]
        public bool IsHyperlinkData { get; set; }

        /// <summary>
        /// The only constructor requires name, label and data type. IsVisible starts false, so a
        /// new column is hidden until it is set.
        /// </summary>
        public TableColumn(string name, string label, string dataType)
        {
            Name = name;
            Label = label;
            DataType = dataType;
        }
    }
}
