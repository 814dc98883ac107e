/*
 * Delegate that picks a Formatter for a report column, depending on whether output values, a group
 * header or the table header are being formatted.
 */
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
	public delegate Formatter GetColumnFormatterDelegate(ReportColumn reportColumn, FormatterType formatterType);
	public enum FormatterType
	{
		OutputColumn,
		GroupHeader,
		TableHeader,
	}
}
