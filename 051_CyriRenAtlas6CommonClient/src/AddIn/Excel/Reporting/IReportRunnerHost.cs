/*
 * Workbook services a report runner uses. They cover finding queries at a selection or saved in
 * the document, saving and deleting report queries, and getting ranges, sheets and selections.
 * They also cover deleting named ranges, and supplying styles for group headers and group totals
 * by level, for the grand total and for compact headers. The rest post-process hyperlinks from
 * per-column flags and create backups and a formatter provider.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
	public interface IReportRunnerHost
	{
		List<ClientQuery> GetQueriesAtSelection(IReportRange range);
		List<ClientQuery> GetSavedQueries();
		void DeleteReportQuery(ClientQuery query);
		ClientQuery GetQueryByName(string queryName);
		void SaveQueryInDocument(ClientQuery query);
		ClientQuery GetReportQueryAtSelection();
		IReportRange GetActiveSelectionRange();
		IReportRange GetExcelRange(string address);
		IReportWorksheet GetSheet(IReportRange range);
		void DeleteNamedRange(string name);
		void SelectRange(IReportWorksheet activeSheet, IList<RangeRect> rangeRects);

		object GetGroupHeaderStyle(int groupLevel);
		object GetGroupTotalStyle(int groupLevel);
		object GetGrandTotalStyle();
		object GetCompactGroupHeaderStyle();
        void PostProcessHyperlinks(List<bool> columnHyperlinkBitFlags, List<IReportListObject> listObjects, IReportWorksheet worksheet);
        IReportNamedRangeBackup CreateNamedRangeBackup();
		IReportManagedColumnsBackup CreateManagedColumnsBackup();
		FormatterProvider GetFormatterProvider();

	}
}
