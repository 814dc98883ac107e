/*
 * Range operations a report writer needs: naming, styling, writing data and formulas, converting
 * to a list object, and offsetting or resizing. It also covers inserting, deleting, grouping and
 * indenting rows or columns. DeleteRange and ResizeRange take a callback that receives a range,
 * and both return a range.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
	public interface IReportRange : IRange
	{
		void CreateName(string name);
		IReportListObject GetListObject();
		object Style { set; }
		string GetAddress();
		IReportRange DeleteRange(string name, System.Action<IReportRange> deleteAction);
		IReportRange ResizeRange(int numRows, int numColumns, System.Action<IReportRange> resizeAction);
		void SetData(object[,] data);
		IReportListObject ConvertToListObject(string listObjectName, int startRow, int endRow);
		IReportRange OffsetResize(int? rowIndex = null, int? columnIndex = null, int? rowCount = null, int? columnCount = null);
		IReportRange GetOffsetCell(int? rowIndex = null, int? columnIndex = null);
		RangeRect GetRangeRect();
		string Formula { set; }
		void InsertEntireColumn();
		void InsertEntireRow();
		void DeleteEntireColumn();
		void DeleteEntireRow();
		void GroupRows();
		void IndentFirstColumn(int indent);
	}
}
