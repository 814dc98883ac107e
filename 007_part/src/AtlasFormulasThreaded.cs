/*
 * Exposes a COM-visible class holding a shared client proxy and Excel application object, both set
 * once when the type first loads.
 */
using System.Runtime.InteropServices;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasClientServiceAppShared;

using ExcelDna.Integration;
using EDI = ExcelDna.Integration;

using Microsoft.Office.Interop.Excel;

[ComVisible(true)]
[ClassInterface(ClassInterfaceType.AutoDual)]

public class AtlasFormulasThreaded
{
    private static ClientServiceResilientProxy _client = ClientService.Client(true);
    private static Application _excelApplication = null;

    /// <summary>
    /// Runs once, after the field initializers, so it replaces the null default.
    /// </summary>
    static AtlasFormulasThreaded()
    {
        _excelApplication = Integration.ExcelApplication();
    }
}
