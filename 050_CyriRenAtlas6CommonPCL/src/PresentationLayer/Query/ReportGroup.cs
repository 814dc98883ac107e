/*
 * Describes one report grouping level as its header columns plus per-column total settings. Both
 * lists are created lazily so they are never null after deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE, IsReference = true )]
	public class ReportGroup
	{
		[DataMember]
		private List<ReportColumn> _headerColumns = new List<ReportColumn>();
		[DataMember]
		private List<GroupColumnTotal> _columnTotals;

		public List<ReportColumn> HeaderColumns
		{
			// No setter: callers change the header columns by editing this list in place.
			get { return _headerColumns ?? ( _headerColumns = new List<ReportColumn>() ); }
		}

		public List<GroupColumnTotal> ColumnTotals
		{
			get { return _columnTotals ?? ( _columnTotals = new List<GroupColumnTotal>() ); }
			set { _columnTotals = value; }
		}
	}

	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE, IsReference = true )]
	public class GroupColumnTotal
	{
		/// <summary>
		/// Ties a total to a ReportColumn; IsShowTotal starts false until it is set.
		/// </summary>
		public GroupColumnTotal( ReportColumn column )
		{
			Column = column;
		}
		[DataMember]
		public bool IsShowTotal { get; set; }

		[DataMember]
		public ReportColumn Column { get; set; }
	}
}
