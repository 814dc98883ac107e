/*
 * Exposes the add-in's query manager and Excel application through IDirtyQueriesFinderHost. Query
 * lookups are passed straight to the add-in's query manager. Each CreateResolverHost call builds a
 * new control resolver host over the add-in and its application. The application and manager are
 * read from the add-in on every access, not stored.
 */
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System.Collections.Generic;


namespace CyriRen.Atlas6.AddIn.Excel;

public class DirtyQueriesFinderHost : IDirtyQueriesFinderHost
{
    public DirtyQueriesFinderHost(ThisAddIn addIn)
    {
        AddIn = addIn;
    }

    public IExcelControlResolverHost CreateResolverHost()
    {
        return new ExcelControlResolverHost(AddIn, Application);
    }

    public ClientQuery? GetQueryById(string queryId)
    {
        return AddInQueryManager.GetQuery(queryId);
    }

    public IEnumerable<QueryDetails> GetQueryDetailsOnly()
    {
        return AddInQueryManager.GetQueryDetailsOnly();
    }

    private ThisAddIn AddIn { get; }

    private Microsoft.Office.Interop.Excel.Application Application => AddIn.Application;

    private AddinQueryManager AddInQueryManager => AddIn.AddInQueryManager;

    /// <summary>
    /// True only while Excel reports an active workbook at the moment of the read.
    /// </summary>
    public bool HasActiveWorkbook => Application.ActiveWorkbook != null;
}
