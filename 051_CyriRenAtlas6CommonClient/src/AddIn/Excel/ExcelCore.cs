/*
 * Shared option characters and a filter prefix for the Excel add-in. Also defines the host
 * contract used to create resolver hosts, find a query by id, list query details only, and check
 * whether a workbook is active.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel
{
	public static class ExcelCoreConstants
	{
		/// <summary>
		/// Internal, so only this assembly can read this prefix.
		/// </summary>
		internal const string PASSTHROUGH_FILTER_PREFIX = "#p#";
		public const char INVERT_FORMULA_OPTION = 'i';
		public const char OPTIONS_SEPARATOR = '#';
	}

	public interface IDirtyQueriesFinderHost
	{
		IExcelControlResolverHost CreateResolverHost();
		ClientQuery GetQueryById(string queryId);
		IEnumerable<QueryDetails> GetQueryDetailsOnly();
        bool HasActiveWorkbook { get; }
    }    
}
