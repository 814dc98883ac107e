// Stand-in for Excel-DNA's ExcelDna.Integration: the Excel application the add-in is loaded in, one
// in-memory application per process.
using Microsoft.Office.Interop.Excel;

namespace ExcelDna.Integration
{
    public static class Integration
    {
        private static readonly Application _application = new Application();

        public static Application ExcelApplication()
        {
            return _application;
        }
    }
}
