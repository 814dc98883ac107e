/*
 * Ties one Excel workbook to the shared task pane collection; Cleanup removes that workbook's
 * panes and logs, rather than throws, any failure.
 */
using System;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.AddIn.Base;
using excel = Microsoft.Office.Interop.Excel;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Contract;
using Microsoft.Office.Tools;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public class ExcelDocumentWrapper : DocumentWrapperBase
    {
        private excel.Workbook Workbook { get; set; }

        public ExcelDocumentWrapper(excel.Workbook workbook, CustomTaskPaneCollection taskPanes) : base(taskPanes)
        {
            Workbook = workbook;
        }

        public void Cleanup()
        {
            try
            {
                RemovePanes();
            }
            catch (Exception x)
            {
                AtlasEventLog.Write("Exception while cleaning up after workbook has closed.", x, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
