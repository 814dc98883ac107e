/*
 * Captures the look of a report table inside a Word content control, deletes the old content, and
 * replays that look on newly inserted report tables. TableFormat.RetainFormat samples the first
 * top-level table's style, style-option flags, and per-column font, alignment and width into
 * closures, then clears the control's range. TableFormat.ApplyFormat sets the style on every new
 * table and matches columns by comparing ReportOutputColumnInfo lists built from the previous and
 * current queries. InsertReportContext wraps one TableFormat, exposes the NewTables list the
 * caller fills, and saves and restores the selection by character positions. RetainTableFormat
 * must run before ApplyTableFormat, because only RetainFormat creates the lists that ApplyFormat
 * reads.
 */
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using System.Windows.Forms;

namespace CyriRen.Atlas6.AddIn.Word
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// HasHeader and HasTotal on OffsetInfo drive heading-row and total-row styling in
    /// ApplyTableStyle.
    /// </summary>
    public class TableEntry
    {
        public Word.Table Table { get; set; }

        public WordTableRangeOffset OffsetInfo { get; set; }
    }

    /// <summary>
    /// Replayable formatting for one column, built by RetainFormat from a column of the old table.
    /// </summary>
    public class ReportOutputColumnFormat
    {
        public string Label { get; set; }

        public Action FormatHeaderAction { get; set; }

        public Action FormatDataAction { get; set; }

        public Action<Word.Column> ApplyWidth { get; set; }

        /// <summary>
        /// Works through the Selection: the whole column is formatted with the data format first,
        /// then the first cell is reselected and given the header format, so the header overrides
        /// the data format in that cell. FormatDataAction is called without a null check;
        /// RetainFormat always assigns one.
        /// </summary>
        public void ApplyFormat(bool targetTableHasHeaders, Word.Column targetColumn)
        {
            if (targetColumn != null)
            {
                targetColumn.Select();
                FormatDataAction();

                if (targetColumn.Cells.Count > 0)
                {
                    if (targetTableHasHeaders)
                    {
                        if (FormatHeaderAction != null)
                        {
                            targetColumn.Cells[1].Select();
                            FormatHeaderAction();
                        }
                        else
                        {
                            // With no retained header format, the header cell is stripped of the
                            // data formatting just applied to the whole column.
                            targetColumn.Cells[1].Select();
                            targetColumn.Application.Selection.ClearFormatting();
                        }
                    }
                }
            }
        }
    }

    public class TableFormat
    {
        /// <summary>
        /// Held as object because it is either the built-in style enum default or whatever the
        /// source table's Style returned.
        /// </summary>
        private object TableStyle { get; set; }

        private Word.Application Application { get; set; }

        private Word.ContentControl ContentControl { get; set; }

        private List<ReportOutputColumnFormat> SourceColumnFormats { get; set; }

        private List<ReportOutputColumnInfo> SourceColumns { get; set; }

        private Action<Word.Table> ApplyTableFormat { get; set; }

        private bool HasHeader { get; set; }

        public TableFormat(Word.Application application, Word.ContentControl contentControl)
        {
            // Used when RetainFormat finds no table to copy from.
            TableStyle = Word.WdBuiltinStyle.wdStyleTableMediumShading1Accent1;
            Application = application;
            ContentControl = contentControl;
        }

        /// <summary>
        /// Resets both lists first; if the control holds no table, they stay empty, the default
        /// style is kept and nothing is deleted.
        /// </summary>
        public void RetainFormat(ClientQuery previousQuery)
        {
            SourceColumnFormats = new List<ReportOutputColumnFormat>();
            SourceColumns = new List<ReportOutputColumnInfo>();

            if (ContentControl.Range.TopLevelTables.Count > 0)
            {
                // All top-level tables are collected for deletion, but only the first is sampled.
                var sourceTables = ContentControl.Range.TopLevelTables.Cast<Word.Table>().ToArray();
                var sourceTable = sourceTables.FirstOrDefault();

                if (sourceTable != null)
                {
                    // Index-aligned with SourceColumnFormats, so a match found in SourceColumns
                    // gives the format at the same index.
                    SourceColumns = ReportOutputColumnInfo.GenerateOutputColumns(previousQuery, sourceTable.Columns.Count, false);

                    TableStyle = sourceTable.Style;
                    HasHeader = sourceTable.ApplyStyleHeadingRows;

                    // preserve important table properties
                    var hasApplyStyleFirstColumn = sourceTable.ApplyStyleFirstColumn;
                    var hasApplyStyleLastColumn = sourceTable.ApplyStyleLastColumn;
                    var hasApplyStyleColumnBands = sourceTable.ApplyStyleColumnBands;
                    var hasApplyStyleRowBands = sourceTable.ApplyStyleRowBands;

                    // The flags are copied into locals so the closure keeps plain values after the
                    // source table is deleted at the end of this method.
                    ApplyTableFormat = (Word.Table target) =>
                    {
                        target.ApplyStyleFirstColumn = hasApplyStyleFirstColumn;
                        target.ApplyStyleLastColumn = hasApplyStyleLastColumn;
                        target.ApplyStyleColumnBands = hasApplyStyleColumnBands;
                        target.ApplyStyleRowBands = hasApplyStyleRowBands;
                    };

                    // Word columns are 1-based, hence x + 1.
                    for (var x = 0; x < sourceTable.Columns.Count; x++)
                    {
                        var column = sourceTable.Columns[x + 1];

                        Action headerActionFormat = null;
                        Action dataActionFormat = null;

                        // Width is read now, because the column is gone by the time ApplyWidth
                        // runs.
                        var width = column.Width;

                        // With a heading row, row 1 is the header and row 2 is the first data row,
                        // so row 2 is read only when it exists. Without one, row 1 holds
                        // data.
                        if (HasHeader)
                        {
                            headerActionFormat = CreateCellFormatAction(column.Cells[1]);
                            dataActionFormat = column.Cells.Count > 1 ? CreateCellFormatAction(column.Cells[2]) : () => { };
                        }
                        else
                        {
                            dataActionFormat = CreateCellFormatAction(column.Cells[1]);
                        }

                        var request = new ReportOutputColumnFormat
                        {
                            Label = WordCore.GetTableColumnLabel(column),
                            FormatHeaderAction = headerActionFormat,
                            FormatDataAction = dataActionFormat,
                            ApplyWidth = (Word.Column targetColumn) =>
                            {
                                targetColumn.Width = width;
                            }
                        };

                        SourceColumnFormats.Add(request);
                    }

                    // Runs only after every column has been sampled, since sampling reads the
                    // tables being deleted.
                    ClearRange(ContentControl.Range, sourceTables);
                }
            }
        }

        /// <summary>
        /// Reads font and alignment now and returns an action that applies them to whatever the
        /// Selection is when it runs, so callers must select the target cells first.
        /// </summary>
        private Action CreateCellFormatAction(Word.Cell cell)
        {
            var font = cell.Range.Font;
            var size = font.Size;
            var bold = font.Bold;
            var italic = font.Italic;
            var underLine = font.Underline;
            var name = font.Name;
            var color = font.Color;
            var paragraphAlignment = cell.Range.ParagraphFormat.Alignment;

            return () =>
            {
                var selection = Application.Selection; // an explicit copy must be made such that the closure behaves deterministically when called

                selection.Font.Name = name;
                selection.Font.Size = size;
                selection.Font.Bold = bold;
                selection.Font.Italic = italic;
                selection.Font.Underline = underLine;
                selection.Font.Color = color;
                selection.ParagraphFormat.Alignment = paragraphAlignment;
            };
        }

        private void ClearRange(Word.Range range, IList<Word.Table> tables)
        {
            // MUST delete tables first, otherwise deleting the range will cause the tables to corrupt
            foreach (var table in tables)
            {
                table.Delete();
            }

            object missing = Type.Missing;
            // Type.Missing fills both optional arguments, deleting the whole range with default
            // unit and count.
            range.Delete(ref missing, ref missing);
        }

        /// <summary>
        /// Matches each column of the new tables to a retained source column and replays its format
        /// and, when counts allow, its width.
        /// </summary>
        private void ApplyTableColumnFormatting(IList<TableEntry> tables, ClientQuery query)
        {
            // ApplyFormat passes NewTables directly, so the caller must have added at least one
            // table.
            if (tables.Count == 0)
                throw new Exception("There must be at least 1 table for applying column formats");

            List<ReportOutputColumnInfo> targetColumns = new List<ReportOutputColumnInfo>();

            var hasHeader = false;

            var firstTable = tables.First();
            // The first table's header flag is the default; a ReportPresentationBase query
            // overrides it below.
            hasHeader = firstTable.OffsetInfo.HasHeader;

            var table = firstTable.Table;

            if (query != null)
            {
                // Column positions come from the first table only, and the same index x is used on
                // every table.
                targetColumns = ReportOutputColumnInfo.GenerateOutputColumns(query, table.Columns.Count, false);

                // if the target report is non ReportPresentation, then assume flat table
                var reportPresentation = query.Presentation as ReportPresentationBase;

                if (reportPresentation != null)
                {
                    hasHeader = reportPresentation.Style.IsShowColumnHeadings; // this is setting should be preferred rather than reporting what's in the table as the user can dynamically save all this settings during the report run time so why not use that?
                }
            }

            foreach (var tableEntry in tables)
            {
                var tableInResult = tableEntry.Table;

                // Null when RetainFormat found no source table.
                if (ApplyTableFormat != null)
                    ApplyTableFormat(tableInResult); // apply the retained table style options (first/last column, column/row bands)
            }

            // only apply if columns are identical, if not user must save the settings first
            if (SourceColumnFormats.Count == SourceColumns.Count)
            {
                // With no source table both lists are empty and equal, so the loop runs but
                // FindIndex never matches and nothing is formatted.
                for (var x = 0; x < targetColumns.Count; x++)
                {
                    // iterate through the target but not source because source might have more columns and this linq gives exception

                    var targetOutputColumn = targetColumns[x];

                    // FindIndex returns the first equal source column, or -1 when the column did
                    // not exist before, leaving that target column unformatted.
                    var sourceColumnFormatIndex = SourceColumns.FindIndex((output) => output.IsEqual(targetOutputColumn));

                    if (sourceColumnFormatIndex >= 0)
                    {
                        var sourceColumnFormat = SourceColumnFormats[sourceColumnFormatIndex];

                        foreach (var tableEntry in tables)
                        {

                            var tableInResult = tableEntry.Table;

                            // A null result is tolerated, since
                            // ReportOutputColumnFormat.ApplyFormat skips null columns.
                            var targetColumn = tableInResult.GetTableColumnByIndex(x);

                            sourceColumnFormat.ApplyFormat(hasHeader, targetColumn);

                            // Example: 5 retained formats and a result table of 6 columns gives
                            // formats but no widths, and the table keeps its own widths.
                            if (SourceColumnFormats.Count == tableInResult.Columns.Count) // for multiple row labels is very dificult as there's odd colspan row reporting
                                sourceColumnFormat.ApplyWidth(targetColumn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// HasTotal only ever sets ApplyStyleLastRow to true and never clears it.
        /// </summary>
        private void ApplyTableStyle(object tableStyle, IEnumerable<TableEntry> tables)
        {
            foreach (var tableEntry in tables)
            {
                var table = tableEntry.Table;

                table.Style = tableStyle;

                if (tableEntry.OffsetInfo.HasTotal)
                {
                    table.ApplyStyleLastRow = true;
                }

                // Heading rows follow the offset info here, while column formatting may use the
                // presentation's header setting instead.
                table.ApplyStyleHeadingRows = tableEntry.OffsetInfo.HasHeader;
            }
        }

        /// <summary>
        /// The style goes on first and column formatting second, so per-column fonts and widths are
        /// applied on top of the table style.
        /// </summary>
        public void ApplyFormat(List<TableEntry> targetTables, ClientQuery query)
        {
            var retainTables = targetTables;

            ApplyTableStyle(TableStyle, retainTables);
            ApplyTableColumnFormatting(retainTables, query);
        }
    }

    /// <summary>
    /// One instance per report insertion: holds the retained format, the tables inserted for the
    /// new result, and a saved selection.
    /// </summary>
    public class InsertReportContext
    {
        private TableFormat Format { get; set; }

        /// <summary>
        /// Filled by the caller with the inserted tables before ApplyTableFormat; read-only
        /// reference, but the list itself is mutable.
        /// </summary>
        private readonly List<TableEntry> _newTables = new List<TableEntry>();
        public List<TableEntry> NewTables { get { return _newTables; } }

        private Int32 OldSelectionStart { get; set; }

        private Int32 OldSelectionEnd { get; set; }

        public InsertReportContext(Word.Application application, Word.ContentControl contentControl)
        {
            Format = new TableFormat(application, contentControl);
        }

        /// <summary>
        /// Hands each table to a ComManager that is disposed at the end of the block, then empties
        /// the list so the context can be reused.
        /// </summary>
        public void Cleanup()
        {
            using (var com = new ComManager())
            {
                foreach (var tableEntry in NewTables)
                    com.Add(tableEntry.Table);
            }

            NewTables.Clear();
        }

        public void RetainTableFormat(ClientQuery previousQuery)
        {
            Format.RetainFormat(previousQuery);
        }

        public void ApplyTableFormat(ClientQuery query)
        {
            Format.ApplyFormat(NewTables, query);
        }

        /// <summary>
        /// Stores integer positions rather than a Range, so the saved selection survives edits as
        /// plain offsets.
        /// </summary>
        public void BackupSelection(Word.Selection selection)
        {
            var range = selection.Range;
            OldSelectionStart = range.Start;
            OldSelectionEnd = range.End;
        }

        public void RevertSelection(Word.Selection selection)
        {
            using (var com = new ComManager())
            {
                // Duplicate gives a separate Range, so SetRange moves only the copy; the copy is
                // registered with the ComManager for disposal.
                var range = com.Add(selection.Range.Duplicate);

                try
                {
                    range.SetRange(OldSelectionStart, OldSelectionEnd);
                    // Selecting the adjusted copy is what restores the user's visible selection.
                    range.Select();
                }
                catch
                {
                    // squash exception, the backed up selection range might no longer be valid
                }
            }
        }
    }    
}
