/*
 * Worksheet that gives the rectangle for an address, or null, and the rectangles of its list
 * objects.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
	public interface IReportWorksheet : IWorksheet
	{
		RangeRect? GetRangeRect(string address);

		IList<RangeRect> GetListObjectRects();
	}
}
