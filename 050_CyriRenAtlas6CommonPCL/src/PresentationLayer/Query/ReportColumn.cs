/*
 * Wraps a query Column with report-only settings: visibility, total aggregation, grand and matrix
 * totals, format string, context queries and a lookup return location. Instances come only from
 * CreateReportColumn. Name, SortOrder and Label pass straight through to the wrapped Column, so
 * changes through them alter that shared Column. IsReference keeps one instance when the same
 * column appears in several lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.AtlasType;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE, IsReference = true )]
	public class ReportColumn
	{
		/// <summary>
		/// Serialized as a field, because the Column property has no setter.
		/// </summary>
		[DataMember]
		private readonly Column _column;
		[DataMember]
		private List<Dataview> _contextQueries;
		/// <summary>
		/// Not a data member itself; FormatString and LookupReturnLocation are serialized through
		/// their properties.
		/// </summary>
		private string _formatString;
		private string _lookupReturnLocation;
		[DataMember]
		private bool _isVisible = true;
        /// <summary>
        /// Nullable so that a value never set reads as true through ShowGrandTotal, while an
        /// explicit false is kept.
        /// </summary>
        [DataMember]
        private bool? _showGrandTotal;

		public static ReportColumn CreateReportColumn( Column column )
		{
			return new ReportColumn( column );
		}

		/// <summary>
		/// Private, so CreateReportColumn is the only way to build one; it does not check for a
		/// null column, and the pass-through properties would then throw.
		/// </summary>
		private ReportColumn( Column column )
		{
			_column = column;
		}

		/// <summary>
		/// Gets the column.
		/// </summary>
		/// <value>
		/// The column.
		/// </value>
		public Column Column
		{
			get { return _column; }
		}


		public string Name
		{
			get { return Column.Name; }
			set { Column.Name = value; }
		}

		public SortOrder SortOrder
		{
			get { return Column.SortOrder; }
			set { Column.SortOrder = value; }
		}

		public string Label
		{
			get { return Column.Label; }
			set { Column.Label = value; }
		}

		private Aggregation _totalAggregation = Aggregation.None;

		/// <summary>
		/// Gets or sets the type of the aggregation.
		/// </summary>
		/// <value>
		/// The type of the aggregation.
		/// </value>
		[DataMember]
		public Aggregation TotalAggregation
		{
			get { return _totalAggregation; }
			set { _totalAggregation = value; }
		}

        [DataMember]
        public bool ShowMatrixTotalColumn { get; set; }

        [DataMember]
        public bool ShowMatrixTotalRow { get; set; }

        public bool ShowGrandTotal
        {
            get { return _showGrandTotal ?? true; }
            set { _showGrandTotal = value; }
        }

		[DataMember]
		public string FormatString
		{
			// Stores an empty string on first read, so FormatString never returns null.
			get { return _formatString ?? ( _formatString = string.Empty ) ; }
			set { _formatString = value; }
		}

		public List<Dataview> ContextQueries
		{
			get { return _contextQueries ?? ( _contextQueries = new List<Dataview>() ); }
			set { _contextQueries = value; }
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		[DataMember]
		public string LookupReturnLocation
		{
			// Maps null to empty on read without storing it, unlike FormatString.
			get { return _lookupReturnLocation ?? string.Empty; }
			set { _lookupReturnLocation = value; }
		}

		public override string ToString()
		{
			// Returns Label, which may be null.
			return Label;
		}
	}
}
