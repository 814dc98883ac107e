/*
 * Workbook services a control resolver needs: queries at the selection, lookup of parameters and
 * queries, ranges by address and by intersection, lifetime managers, and a reference range that
 * can be set, read and reset.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver
{
	public interface IExcelControlResolverHost
	{
		IEnumerable<ClientQuery> GetQueriesAtSelection();
		DocumentParameter ResolveParameter(string parameterName);
		ClientQuery GetQueryByName(string queryName);
		IControlRange GetSelection();
		IControlRange GetRange(string address);
		IControlRange GetCellsIntersection(IControlRange left, IControlRange right);

		IControlLifeTimeManager CreateLifeTimeManager();
		void ResetReferenceRange();
		void SetReferenceRange(IControlRange range);
		IControlRange GetReferenceRange();
	}
}
