/*
 * Base for list-object formatters: the public ApplyFormat unwraps an ExcelListObject into its
 * Excel ListObject and hands it to the subclass's protected overload, and subclasses also supply
 * disposal and total-row formatting.
 */
using System;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using Microsoft.Office.Interop.Excel;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.AddIn.Excel.ReportWriter
{
    public abstract class ListObjectFormatBase : IListObjectFormat, IDisposable
    {
        public void ApplyFormat(ClientQuery currentQuery, IReportListObject inTarget)
        {
            // Any other IReportListObject, or null, reaches the subclass as a null target.
            var target = (inTarget as Common.ExcelListObject)?.ListObject;
            ApplyFormat( currentQuery, target);
        }

        public abstract void Dispose();
        protected abstract void ApplyFormat( ClientQuery currentQuery, ListObject target );
        public abstract void ApplyTotalFormat(ClientQuery currentQuery, IReportRange range);
       
    }
}
