/*
 * Adapts an interop worksheet to the reporting interfaces, turning addresses and RangeRect values
 * into range wrappers and measuring the sheet's tables as rectangles.
 */
using System.Collections.Generic;
using AtlasFormulas;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using Microsoft.Office.Interop.Excel;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;

namespace CyriRen.Atlas6.AddIn.Excel.Common
{
    public class ExcelWorksheet : IReportWorksheet, IWorksheet
    {
        public static ExcelWorksheet Create(Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            if (worksheet != null)
            {
                return new ExcelWorksheet() { Worksheet = worksheet };
            }

            return null;
        }

        public Microsoft.Office.Interop.Excel.Worksheet Worksheet { get; set; }

        private IReportRange GetRange(string address)
        {
            return ExcelRange.Create(ExcelCore.GetRange(address, Worksheet));
        }        

        /// <summary>
        /// Cells is 1-based: Top 2, Left 3, RowCount 4, ColumnCount 1 anchors at C2 and resizes to
        /// C2:C5.
        /// </summary>
        public IReportRange GetRangeFromRect(RangeRect rect)
        {
            return ExcelRange.Create(Worksheet.Cells[rect.Top, rect.Left].Resize[rect.RowCount, rect.ColumnCount]);
        }

        public IList<RangeRect> GetListObjectRects()
        {
            IList<RangeRect> rects = new List<RangeRect>();

            // Tables whose wrapper comes back null are skipped, so the list can hold fewer
            // rectangles than the sheet has tables, or none.
            foreach (var o in Worksheet.ListObjects)
            {
                var excelListObject = ExcelListObject.Create((ListObject) o);

                if (excelListObject != null)
                {
                    rects.Add(excelListObject.GetRangeRect());
                }
            }

            return rects;
        }

        /// <summary>
        /// Null means the address gave no range; otherwise the rectangle comes from the wrapper.
        /// </summary>
        public RangeRect? GetRangeRect(string address)
        {
            var range = this.GetRange(address);

            if (range != null)
            {
                return range.GetRangeRect();
            }

            return null;
        }
    }    
}
