/*
 * Serializable display settings for a report. Column headings default to shown, including after
 * deserialization. The insert method is normalized to Rows or Columns when read through
 * GetReportInsertMethod.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE, IsReference = true )]
	public class ReportStyle
	{
		[DataMember]
		public bool ShowReportTitle { get; set; }

		[DataMember]
		public bool IsInteractive { get; set; }

		[DataMember]
		public ReportLayout Layout { get; set; }

		/// <summary>
		/// Nullable, so "not set" stays apart from false.
		/// </summary>
		[DataMember]
		public bool? IsRetainFullFormat { get; set; }

        /// <summary>
        /// Gets or sets the report insert method.
        /// </summary>
        [DataMember]
        public ReportInsertType? ReportInsertMethod { get; set; }

	    private bool _isShowColumnHeadings = true;

        /// <summary>
        /// Runs before members are read, since the serializer skips the true initializer; data
        /// without this member then still shows headings.
        /// </summary>
        [OnDeserializing]
	    internal void OnDeserializing(StreamingContext context)
	    {
            IsShowColumnHeadings = true;
	    }

        [DataMember]
	    public bool IsShowColumnHeadings
        {
            get { return _isShowColumnHeadings; }
            set { _isShowColumnHeadings = value; }
        }

        public ReportInsertType GetReportInsertMethod()
        {
            // A null insert method, or any value other than Rows or Columns, becomes Rows.
            ReportInsertType reportInsertType = (ReportInsertType?)ReportInsertMethod ?? ReportInsertType.Rows;

            if (reportInsertType != ReportInsertType.Rows && reportInsertType != ReportInsertType.Columns)
            {
                reportInsertType = ReportInsertType.Rows;
                // Writes the fallback back, so ReportInsertMethod holds Rows from then on.
                this.ReportInsertMethod = reportInsertType;
            }
            return reportInsertType;
        }
	}
}
