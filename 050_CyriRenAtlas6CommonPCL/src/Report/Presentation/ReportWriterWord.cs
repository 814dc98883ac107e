/*
 * Turns report-building callbacks into Word output through IWordReport: titles and group headers
 * become paragraphs, and rows become tables. WriteStartReport must run first, because it fixes the
 * per-column format strings and hyperlink flags that the row and total methods index by position.
 * Heading rows, data rows and table totals are buffered between WriteStartTable and WriteEndTable
 * and inserted as one table. Group totals and grand totals are each inserted at once as a separate
 * one-row table. Open group headers are kept on a stack so that an unlabelled total can name its
 * group, and every cell goes through FormatValue, which replaces newlines with a token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public class ReportWriterWord : ReportWriterBase
    {
        /// <summary>
        /// Set by WriteTableTotals and passed to Word when the buffered table is inserted.
        /// </summary>
        private bool _hasTotal;
        /// <summary>
        /// Per-column format strings and hyperlink flags, both filled in output-column order by
        /// WriteStartReport; WriteDataRow and WriteTableTotals index them by cell position.
        /// </summary>
        private readonly List<string> _columnFormats = new List<string>();
        private readonly List<bool> _columnHyperlinkBitFlags = new List<bool>();
        public ReportWriterWord(IWordReport word, object selection, object context)
        {
            Word = word;
            Selection = selection;
            Context = context;
        }

        private ReportBuilder ReportBuilder
        {
            get;
            set;
        }

        private IWordReport Word
        {
            get;
            set;
        }

        private object Selection
        {
            get;
            set;
        }

        private object Context
        {
            get;
            set;
        }
        public override void WriteStartReport(List<ColumnDefinition> outputColumns)
        {
            this.OutputColumns = outputColumns;
            this._columnFormats.Clear();
            this._columnHyperlinkBitFlags.Clear();
            
            foreach (ColumnDefinition colDef in this.OutputColumns)
            {
                ReportColumn reportCol = colDef.OutputColumn;
                string format = GetColumnFormat(reportCol);
                this._columnFormats.Add(format);

                // Only formula columns can be flagged as hyperlinks; the flag list goes to every
                // InsertTable call.
                bool isHyperlinkFormula = false;
                FormatColumn formatColumn = reportCol.Column as FormatColumn;
                if (formatColumn != null)
                {
                    isHyperlinkFormula = FormulaConstants.IsHyperlinkFormatColumn(formatColumn);
                }
                this._columnHyperlinkBitFlags.Add(isHyperlinkFormula);
            }
        }

        /// <summary>
        /// An explicit FormatString wins; otherwise the computed type picks a format. Date and
        /// DateTime show short dates, Time shows long time, Real shows two decimals, and anything
        /// else is plain. A bare format without braces is wrapped, so N0 becomes {0:N0}, while
        /// {0:C} is kept as it is.
        /// </summary>
        private static string GetColumnFormat(ReportColumn reportColumn)
        {
            string format = reportColumn.FormatString;
            if (String.IsNullOrEmpty(format))
            {
                format = null;
                switch (reportColumn.Column.GetComputedType())
                {
                    case "Date": format = "{0:d}";
                        break;
                    case "DateTime": format = "{0:d}";
                        break;
                    case "Time": format = "{0:T}"; 
                        break;
                    case "Real": format = "{0:N2}"; 
                        break;
                    default: format = "{0}"; break;
                }
            }
            if (!format.Contains("{"))
            {
                format = string.Format("{{0:{0}}}", format);
            }
            return format;
        }

        public override void WriteEndReport()
        {
        }

        private void FormatNumericColumns(object table)
        {
            // Collects the positions of numeric columns and asks Word to format those columns of
            // the inserted table; IndexOf gives the first position of each column object.
            var columns = OutputColumns.Select(col => col.OutputColumn).Select(col => col.Column).ToList();
            var nullAbleColumns = columns.Where(col => col.IsNumeric).Select(col => columns.IndexOf(col));
            foreach(var col in nullAbleColumns.ToList())
            {
                Word.FormatNumericColumn(table,col);
            }
        }
        public override void WriteReportTitle(string title)
        {
            Word.InsertParagraph(Selection, title);
        }

        public override void WriteStartGroup(ReportGroup reportGroup)
        {
        }

        public override void WriteGroupHeader(ReportGroup reportGroup, object[] headerRow, int groupIndex)
        {
            var header = GenerateGroupHeader(reportGroup, headerRow);

            GroupHeaders.Push(header);

            // Nesting depth sets the style: groupIndex 0 uses Heading 1 and groupIndex 1 uses
            // Heading 2. The pushed text lets WriteTableTotals label totals with the innermost
            // group.
            Word.InsertParagraph(Selection, header, "Heading " + (groupIndex + 1));
        }

        /// <summary>
        /// Pushed for each group header and popped in WriteEndGroup, so those calls must pair up.
        /// </summary>
        private Stack<string> GroupHeaders = new Stack<string>();

        /// <summary>
        /// Rows buffered between WriteStartTable and WriteEndTable, including the optional heading
        /// row and the totals row.
        /// </summary>
        private List<object[]> _dataTable = new List<object[]>();
        

        object GetFormattedColumnHeader(ReportColumn column, object data)
        {
            // Null maps to NullTableHeader and the empty string to EmptyTableHeader; the empty
            // check compares references.
            if (data == null)
            {
                return NullTableHeader;
            }
            else if (data == (object)string.Empty)
            {
                return EmptyTableHeader;
            }
            if (!FormulaConstants.IsHyperlinkFormatColumn(column.Column))
            {
                string format = GetColumnHeaderFormat(column);
                return FormatValue(format, data);
            }
            else
            {
                return FormulaConstants.GetHyperlinkLabel(data.ToString());
            }
        }
        /// <summary>
        /// Builds a title joined by " - " from the group's header columns, formatted like data
        /// cells: values North and Retail give North - Retail. headerRow needs at least one entry
        /// per header column; extra entries stay null and join as empty text.
        /// </summary>
        string GenerateGroupHeader(ReportGroup reportGroup, object[] headerRow)
        {
            object[] headers = new object[headerRow.Length];

            for (int i = 0; i < reportGroup.HeaderColumns.Count; i++)
            {
                ReportColumn col= reportGroup.HeaderColumns[i];
                string format = GetColumnFormat(col);
                object rowValue = headerRow[i];
                if (rowValue == null)
                {
                    headers[i] = NullTableHeader;
                }
                else if (rowValue == (object)string.Empty)
                {
                    headers[i] = EmptyTableHeader;
                }
                else
                {
                    object value;
                    if (FormulaConstants.IsHyperlinkFormatColumn(col.Column))
                    {
                        value = FormulaConstants.GetHyperlinkLabel(rowValue.ToString());
                    }
                    else
                    {
                        value = FormatValue(format, rowValue);
                    }
                    headers[i] = value;
                }
            }
            return string.Join(" - ",headers);
        }

        public override void WriteGroupTotal(ReportGroup reportGroup, object[] headerRow, object[] groupTotal, int groupIndex)
        {
            var rowTitle = GenerateGroupHeader(reportGroup, headerRow);

            var columnFormats = OutputColumns.Select(header => GetColumnFormat(header.OutputColumn)).ToArray();
            
            // Apply number formatting to each of the group total cells before writing out the table.

            var formattedGroupTotal = new object[groupTotal.Length];
            // Reads groupTotal by output-column position, so it needs at least one entry per
            // output column.
            for (int i = 0; i < columnFormats.Length; i++)
            {
                string columnFormat = columnFormats[i];
                var value = groupTotal[i];
                formattedGroupTotal[i] = FormatValue(columnFormat, value);
            }

            if(formattedGroupTotal.Length > 0)
            {
                // The first cell is replaced by the group title, for example North Total;
                // remaining nulls become empty strings below.
                formattedGroupTotal[0] = string.Format("{0} Total", rowTitle);
            }

            var data = formattedGroupTotal.Select(n => n ?? "").ToArray();

            var totalRow = new List<object[]> { data };
            // Each group total is inserted at once as its own one-row table, separate from the
            // buffered data table.
            InsertTable(totalRow, WordTableType.SubTotal,false);
        }

        void InsertTable(List<object[]> data, WordTableType tableType, bool hasTotal)
        {
           // The table returned by Word is then used to format its numeric columns.
           object table =  Word.InsertTable(Selection, OutputColumns, tableType, data, Context, hasTotal, ClientQuery.Report.Style.IsShowColumnHeadings, _columnHyperlinkBitFlags);
           FormatNumericColumns(table);
        }
        
        public override void WriteEndGroup(ReportGroup reportGroup)
        {
            GroupHeaders.Pop();
        }

        public override void WriteStartTable()
        {
            _dataTable.Clear();
        }

        public const string NewLineReplacement = "#NL#";

        /// <summary>
        /// Formats one cell with the current culture; for example, {0:N2} with 1234.5 gives
        /// 1,234.50 under an English culture, and newlines become #NL#. An empty format returns the
        /// value unchanged, and a format that throws falls back to the raw value.
        /// </summary>
        object FormatValue(string format, object value)
        {
            try
            {
                if (!String.IsNullOrEmpty(format))
                {
                    // Linefeeds are not supported in Word tables. As a result replace them with the token #NL#.
                    return string.Format(format, value).Replace("\n", NewLineReplacement);
                }
                else
                {
                    return value;
                }
            }
            catch (Exception) { return value; }
        }

        public override void WriteTableColumnHeaders(List<ColumnDefinition> columnHeaders)
        {
            // When headings are shown, the heading row is buffered like a data row, ahead of the
            // rows written after it.
            if (ClientQuery.Report.Style.IsShowColumnHeadings)
            {
                string[] rowData = GenerateColumnHeaders(columnHeaders, this.ReportBuilder, this.GetFormattedColumnHeader);
                _dataTable.Add(rowData.Cast<object>().ToArray());
            }
        }
        string GetColumnHeaderFormat(ReportColumn reportColumn)
        {
            return GetColumnFormat(reportColumn);

        }

        public override void WriteEndTable()
        {
            // The whole buffer goes out as one data table, with _hasTotal telling Word whether
            // WriteTableTotals ran.
            InsertTable(_dataTable, WordTableType.DataTable, _hasTotal);
        }

        public override void WriteDataRow(object[] row)
        {
            var formattedRow = new object[row.Length];
            for(int i = 0; i < row.Length; i++)
            {
                // Uses the precomputed format for each position, so a row longer than the output
                // columns from WriteStartReport throws.
                string format = _columnFormats[i];
                var value = row[i];
                value = FormatValue(format, value);
                formattedRow[i] = value;
            }
            _dataTable.Add(formattedRow);
        }

        public override void WriteTableTotals(object[] totals)
        {
            _hasTotal = true;
            // Nulls become empty strings first. An empty first cell gets a label from the
            // innermost open group, for example North Total, or Total outside any group; a
            // non-empty first cell is formatted like the rest.
            totals = totals.Select(c => c ?? string.Empty).ToArray();
            if (totals.Any())
            {
                for (int i = 0; i < totals.Length; i++)
                {
                    if (i == 0 && string.IsNullOrEmpty(totals[0].ToString()))
                    {
                        totals[0] = GroupHeaders.Any() ? string.Format("{0} Total",GroupHeaders.Peek()) : "Total";
                    }
                    else
                    {
                        string format = _columnFormats[i];
                        var value = totals[i];
                        value = FormatValue(format, value);
                        totals[i] = value;
                    }
                }
            }
            _dataTable.Add(totals);
        }

        protected override void WriteReport(ReportBuilder reportBuilder)
        {
            // Stored before the base call so that WriteTableColumnHeaders can pass it to
            // GenerateColumnHeaders.
            this.ReportBuilder = reportBuilder;
            base.WriteReport(reportBuilder);
        }

        public override void WriteNoData()
        {
            // Needs at least one output column, because the message goes in the first cell.
            var data = Enumerable.Repeat("", OutputColumns.Count).ToArray();
            data[0] = "No data";
            _dataTable.Add(data);
        }

        public override void WriteGrandTotal(ReportGroup topMostGroup, object[] totals)
        {
            // Like WriteGroupTotal, this formats each cell by column and inserts a one-row
            // grand-total table immediately, with Grand total in the first cell; totals needs an
            // entry per output column.
            var headerFormats = (OutputColumns.Select(header => GetColumnFormat(header.OutputColumn))).ToArray();

            // Apply number formatting to each of the total cells before writing out the table.

            var formattedTotals = new object[totals.Length];
            for (int i = 0; i < headerFormats.Length; i++)
            {
                string format = headerFormats[i];
                var value = totals[i];
                formattedTotals[i] = FormatValue(format, value);
            }

            if (formattedTotals.Length > 0)
            {
                formattedTotals[0] = "Grand total";
            }

            var totalRow = new List<object[]> { formattedTotals };
            InsertTable(totalRow, WordTableType.GrandTotal, false);
        }
    }
}
