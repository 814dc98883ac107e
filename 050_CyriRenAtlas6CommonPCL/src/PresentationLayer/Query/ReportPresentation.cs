/*
 * Adds output columns and a report type to the shared group and style data, and reports the
 * combined column set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE, IsReference = true )]
	public class ReportPresentation : ReportPresentationBase
	{
		[DataMember]
		private List<ReportColumn> _outputColumns = new List<ReportColumn>();

		public override List<ReportColumn> GetAllColumns()
		{
			// Group header columns come first, then output columns; nulls are dropped and
			// duplicates are removed by reference while keeping first-seen order. Groups with
			// headers [A, B] and outputs [B, C, null] give A, B, C.
			return Groups.SelectMany( group => group.HeaderColumns )
				.Concat( OutputColumns )
				.Where( column => column != null )
				.GroupBy( column => column )
				.Select( grouping => grouping.Key )
				.ToList();
		}

		public List<ReportColumn> OutputColumns
		{
			get { return _outputColumns; }
		}

		[DataMember]
		public ReportType Type { get; set; }
	}
}
