/*
 * Disposable format that applies a query's formatting to a report list object and to a totals
 * range.
 */
using System;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
	public interface IListObjectFormat : IDisposable
	{
		void ApplyFormat(ClientQuery currentQuery, IReportListObject target);
		void ApplyTotalFormat(ClientQuery currentQuery, IReportRange range);
	}
}
