/*
 * Merges one or more report output columns into a single column for a compact Excel layout. The
 * header comes from the first column definition only, and each cell is read from a row array at
 * the indices in OutputColumnIndices, joined with " - " when there are several. Header text and
 * string cell values gain a leading apostrophe so Excel keeps them as text. OutputColumnIndices
 * must be set before GetCellValue is called, because the constructor leaves it null.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class CompactReportColumn
    {
        private const string CELL_VALUES_SEPARATOR = " - ";
        public readonly List<ColumnDefinition> Columns = new List<ColumnDefinition>();

        public CompactReportColumn(IEnumerable<ColumnDefinition> columns)
        {
            // -1 means there is no hyperlink column; HasHyperlink tests for an index of zero or
            // more.
            HyperlinkOutputColumnIndex = -1;

            foreach (var column in columns)
            {
                Columns.Add(column);
            }
        }

        public bool HasHyperlink
        {
            get { return HyperlinkOutputColumnIndex >= 0; }
        }

        public int HyperlinkOutputColumnIndex { get; set; }
        public bool IsIncludeValueColumnLabelInHeader { get; set; }
        public List<int> OutputColumnIndices { get; set; }

        public string GetHeaderLabel()
        {
            // Only the first definition shapes the header; its parts are then joined with spaces.
            var headerParts = ReportWriterHelper.FormatColumnHeaderData(
                Columns.First(),
                IsIncludeValueColumnLabelInHeader,
                ReportWriterExcelCompact.FormatHeaderValue);

            var label = string.Join(" ", headerParts);

            // Make sure header starts with ' to prevent formatting issues with headers starting with a number, eg "1M"
            if (!label.StartsWith("'"))
            {
                return "'" + label;
            }

            return label;
        }

        public object GetCellValue(object[] row)
        {
            object value;

            if (OutputColumnIndices.Count == 1)
            {
                var outputColumnIndex = OutputColumnIndices[0];
                // A single index returns the cell unchanged, so numbers and dates keep their type.
                value = row[outputColumnIndex];
            }
            else // Composite column
            {
                // Null cells are skipped, so values "A", null, 5 give "A - 5"; with no indices the
                // result is "", which then becomes "'".
                value = string.Join(CELL_VALUES_SEPARATOR,
                             OutputColumnIndices.Select(i => row[i])
                                                .Where(item => item != null));
            }

            // Make sure value starts with ' to prevent formatting issues with string values starting with a number, eg "1M"
            if (value is string && !((string)value).StartsWith("'"))
            {
                value = "'" + value;
            }

            return value;
        }
    }
}
