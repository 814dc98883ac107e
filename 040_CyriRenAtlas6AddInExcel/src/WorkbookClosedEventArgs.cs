/*
 * Event data naming the Excel workbook that was closed; only code in this assembly can construct
 * it.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public sealed class WorkbookClosedEventArgs : EventArgs
    {
        internal WorkbookClosedEventArgs( Workbook workbook )
        {
            Workbook = workbook;
        }
        public Workbook Workbook { get; private set; }
    }
}
