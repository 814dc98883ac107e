/*
 * Report table operations: setting totals under a label, getting and applying formats from the
 * previous and current query, and reading headers. It can also toggle headers, clear column
 * filters, move or resize itself from a start range, and replace header and data rows given as
 * two-dimensional arrays. It also reports its bounding rectangle.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
	public interface IReportListObject : IListObject
	{
		void SetTotals(string totalLabel, IList<Aggregation> totals);
		void ApplyFormat(IListObjectFormat format, ClientQuery query, bool isInteractive);
		List<object> GetListObjectHeaders();
		bool ShowHeaders { get; set; }
		string Name { get; }

		IListObjectFormat GetFormat(ClientQuery previousQuery, ClientQuery query, bool isCompactReport);
		void ClearColumnFilters();
        void Transform(IReportRange startRange, int numRows, int numColumns, int rowOffset);
        void UpdateData(object[,] headerRow, object[,] dataRows);
        RangeRect GetRangeRect();
    }
}
