/*
 * Captures the font, alignment, number format and column width of an Excel range so they can be
 * applied to another range later. Create reads the values from a source range. ApplyFormat clears
 * the target's formats and then writes every captured value back, while ApplyTotalFormat writes
 * only the alignments and the number format. Each method does nothing for a range that is not an
 * ExcelRange and swallows any exception.
 */
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using Microsoft.Office.Interop.Excel;
using System;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.AddIn.Excel.ReportWriter
{
    public class BasicListColumnFormat
    {
        /// <summary>
        /// Every field is typed object so that whatever value Excel returned is written back
        /// unchanged.
        /// </summary>
        private object FontSize {get;set; }
        private object FontName {get;set; }
        private object HorizontalAlignment {get;set;}
        private object NumberFormat {get;set;}
        private object FontBold {get; set;}
        private object FontItalic { get; set; }
        private object VerticalAlignment { get; set; }
        private object Width { get; set; }

        /// <summary>
        /// A range that is not an ExcelRange, or a failure partway through reading, yields a format
        /// whose unread fields stay null instead of an error.
        /// </summary>
        public static BasicListColumnFormat Create(IReportRange inRange)
        {
            BasicListColumnFormat result = new BasicListColumnFormat();

            try
            {
                if (inRange is ExcelRange)
                {
                    Microsoft.Office.Interop.Excel.Range range = ((ExcelRange)inRange).Range;
                    using (var manager = new ComManager())
                    {
                        Font range_font = manager.Add<Microsoft.Office.Interop.Excel.Font>(range.Font);
                        // Font values are read only when Excel hands back a Font object; the
                        // alignment, number format and width reads below do not depend on it.
                        if (range_font != null)
                        {
                            result.FontBold = range_font.Bold;
                            result.FontItalic = range_font.Italic;
                            result.FontSize = range_font.Size;
                            result.FontName = range_font.Name;                       
                        }

                        result.HorizontalAlignment = range.HorizontalAlignment;
                        result.VerticalAlignment = range.VerticalAlignment;
                        result.NumberFormat = range.NumberFormat;
                        // ColumnWidth is restored by ApplyFormat but not by ApplyTotalFormat.
                        result.Width = range.ColumnWidth;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return result;
        }

        public void ApplyFormat( IReportRange inRange )
        {
            try
            {
                if( inRange is ExcelRange )
                {
                    Microsoft.Office.Interop.Excel.Range range = ( (ExcelRange )inRange).Range;
                    // Existing formats are cleared first, so the target ends up with only the
                    // captured settings; a failure after this line leaves the range cleared but
                    // only partly reformatted.
                    range.ClearFormats();
                    using( var manager = new ComManager() )
                    {
                        Font range_font = manager.Add< Font >( range.Font );
                        if( range_font != null )
                        {
                            // Font values are written only when Excel returns a Font object for
                            // the target.
                            range_font.Bold = FontBold;
                            range_font.Italic = FontItalic;
                            range_font.Size = FontSize;
                            range_font.Name = FontName;
                        }
                        range.VerticalAlignment = VerticalAlignment;
                        range.HorizontalAlignment = HorizontalAlignment;
                        range.NumberFormat = NumberFormat;
                        range.ColumnWidth = Width;
                    }
                }
            }
            catch( Exception )
            {
                // ignored
            }
        }

        public void ApplyTotalFormat(IReportRange inRange)
        {
            try
            {
                if (inRange is ExcelRange)
                {
                    Microsoft.Office.Interop.Excel.Range range = ((ExcelRange)inRange).Range;  
                    // Total rows keep their own font and width: nothing is cleared and only the
                    // alignments and number format are copied.
                    range.VerticalAlignment = VerticalAlignment;
                    range.HorizontalAlignment = HorizontalAlignment;
                    range.NumberFormat = NumberFormat;                                    
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
