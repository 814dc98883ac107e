/*
 * Captures an Excel table's style and its four first-column, last-column and stripe flags, so that
 * they can be put back onto a table later. Create reads these values from one table, and
 * ApplyStyle writes them onto another. Both methods swallow every exception, so a failure partway
 * through leaves the values read or written up to that point.
 */
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel.ReportWriter
{
    /// <summary>
    /// Table Formatting
    /// </summary>
    public class TableFormatStyle
    {
        private object Style { get; set; }

        private bool ShowTableStyleLastColumn { get; set; }

        private bool ShowTableStyleRowStripes { get; set; }

        private bool ShowTableStyleFirstColumn { get; set; }

        private bool ShowTableStyleColumnStripes { get; set; }

        /// <summary>
        /// Creates an instance of TableFormatStyle
        /// </summary>
        /// <param name="listObject">Excel ListObject</param>
        /// <returns>An instance of <see cref="TableFormatStyle"/></returns>
        public static TableFormatStyle Create(ListObject listObject)
        {
            // A null table gives an instance with a null Style and all four flags false.
            var style = new TableFormatStyle();
            try
            {
                if (listObject != null)
                {
                    // TableStyle is kept as a plain object and written back as-is.
                    style.Style = listObject.TableStyle;
                    style.ShowTableStyleFirstColumn = listObject.ShowTableStyleFirstColumn;
                    style.ShowTableStyleColumnStripes = listObject.ShowTableStyleColumnStripes;
                    style.ShowTableStyleLastColumn = listObject.ShowTableStyleLastColumn;
                    style.ShowTableStyleRowStripes = listObject.ShowTableStyleRowStripes;
                }
            }
            catch
            {
            }

            return style;
        }

        /// <summary>
        /// Applies table formatting to a listobject
        /// </summary>
        /// <param name="listObject">Excel ListObject</param>
        public void ApplyStyle(ListObject listObject)
        {
            // A failure on any assignment skips the ones after it.
            try
            {
                // A null Style is written as an empty string instead.
                listObject.TableStyle = Style != null ? Style : string.Empty;
                listObject.ShowTableStyleFirstColumn = this.ShowTableStyleFirstColumn;
                listObject.ShowTableStyleColumnStripes = this.ShowTableStyleColumnStripes;
                listObject.ShowTableStyleLastColumn = this.ShowTableStyleLastColumn;
                listObject.ShowTableStyleRowStripes = this.ShowTableStyleRowStripes;
            }
            catch
            {
            }
        }
    }
}
