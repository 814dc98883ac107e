/*
 * Captures formatting from one PowerPoint table and replays it onto another, matching columns by
 * header text. Copy records the style ID. When the source has a header row and at least one data
 * row, it also stores each column's header title, width, and the font and alignment of its first
 * data cell in closures keyed by title. Apply sets the saved style, resizes columns only when the
 * target has exactly the same labels, and reformats the matched cells of every row. Apply on an
 * instance that was never copied changes no formatting, since both the style ID and the column map
 * are empty.
 */
using CyriRen.Atlas6.Common;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    class TableFormat
    {
        /// <summary>
        /// Keyed by header text, so two source columns with the same title collapse to the last one
        /// read. Apply finds target columns by these keys.
        /// </summary>
        readonly Dictionary<string, ColumnDetails> SourceColumns = new Dictionary<string, ColumnDetails>();
        string TableStyleId { get; set; }

        class ColumnDetails
        {
            internal string Label { get; set; }
            /// <summary>
            /// The bool tells whether the target cell is in a header row; header cells keep their
            /// own font color.
            /// </summary>
            internal Action<bool, Cell> FormatCell { get; set; }
            internal Action<Column> ResizeColumn { get; set; }
        }

        public void Copy(Table table)
        {
            try
            {
                // A table with no style records an empty ID, which Apply treats as nothing to
                // apply.
                TableStyleId = table.Style != null ? table.Style.Id : string.Empty;
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to copy table style's ID", ex);
            }

            // Row 2 supplies the body formatting, so a header-only table copies only the style.
            // Without FirstRow, row 1 counts as data and no columns are recorded.
            if (table.FirstRow && (table.Rows.Count >= 2))
            {
                CellRange headerRow = table.Rows[1].Cells;
                CellRange firstCells = table.Rows[2].Cells;

                // PowerPoint collections are 1-based, so i starting at 0 maps to index i + 1; with
                // 3 header cells, columns 1, 2 and 3 are read.
                for (int i = 0; i < headerRow.Count; i++)
                {
                    try
                    {
                        int index = i + 1;
                        TextRange firstTextRange = firstCells[index].Shape.TextFrame.TextRange;
                        ParagraphFormat paraFormat = firstTextRange.ParagraphFormat;
                        PpParagraphAlignment align = paraFormat.Alignment;
                        string fontName = firstTextRange.Font.Name;
                        MsoTriState italic = firstTextRange.Font.Italic;
                        MsoTriState bold = firstTextRange.Font.Bold;
                        float fontSize = firstTextRange.Font.Size;
                        MsoTriState underline = firstTextRange.Font.Underline;

                        // Each value is read into a local now, so each closure keeps this column's
                        // settings after the loop moves on or the source table changes.
                        int fontColor = firstTextRange.Font.Color.RGB;

                        // The header text becomes the dictionary key, and the width comes from the
                        // source column.
                        string headerTitle = PowerPointCore.GetShapeText(headerRow[index].Shape);
                        Column column = table.Columns[index];
                        float width = column.Width;

                        SourceColumns[headerTitle] = new ColumnDetails()
                        {
                            Label = headerTitle,
                            FormatCell = (bool isHeader, Cell targetCell) =>
                            {
                                try
                                {
                                    TextRange textRange = targetCell.Shape.TextFrame.TextRange;
                                    textRange.ParagraphFormat.Alignment = align;
                                    textRange.Font.Name = fontName;
                                    textRange.Font.Italic = italic;
                                    textRange.Font.Size = fontSize;
                                    textRange.Font.Bold = bold;
                                    textRange.Font.Underline = underline;

                                    // Header cells get alignment, font name, size, bold, italic
                                    // and underline but not color, so the header color set by the
                                    // applied style stays.
                                    if (!isHeader)
                                    {
                                        textRange.Font.Color.RGB = fontColor;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Failed to apply column format: " + ex.Message, ex);
                                }
                            },
                            ResizeColumn = (Column targetColumn) =>
                            {
                                try
                                {
                                    targetColumn.Width = width;
                                }
                                catch(Exception ex)
                                {
                                    throw new Exception("Faield to resize column", ex);
                                }
                            }
                        };
                    }
                    catch(Exception ex)
                    {
                        // A failure stops Copy. Entries already recorded for earlier columns, and
                        // the style ID, remain.
                        throw new Exception("Failed to retain table column format: " + ex.Message, ex);
                    }
                }
            }
        }

        public void Apply(Table targetTable)
        {
            try
            {
                // The style goes on first so that the per-cell font and alignment set below take
                // precedence over it.
                if(!string.IsNullOrEmpty(TableStyleId))
                {
                    targetTable.ApplyStyle(TableStyleId, false);
                }
            }
            catch(Exception ex)
            {
                throw new Exception($"Failed to apply table style '{TableStyleId}'", ex);
            }

            try
            {
                // Labels from PowerPointCore.GetTableColumnLabels have 0-based list positions,
                // turned into 1-based column numbers with + 1 below.
                List<string> sourceColumnLabels = SourceColumns.Keys.ToList();
                List<string> targetColumnLabels = PowerPointCore.GetTableColumnLabels(targetTable).ToList();

                // Each source column is paired with the first target column of the same label, and
                // unmatched source columns are dropped. Example: source A, B, C against target
                // labels B, X, A gives A at 2 and B at 0, and C is skipped.
                List<Tuple<ColumnDetails, int>> targetColumnIndexes = SourceColumns.Select((KeyValuePair<string, ColumnDetails> source) =>
                    {
                        int matchIndex = targetColumnLabels.IndexOf(source.Key);
                        return new { source, matchIndex };
                    }).Where(item => item.matchIndex >= 0)
                    .Select(item => new Tuple<ColumnDetails, int>(item.source.Value, item.matchIndex)).ToList();

                // Widths are copied only when the column counts match and every source label
                // exists in the target, that is, the same labels in any order. Otherwise the cells
                // are still formatted but the widths are left alone.
                if (
                    SourceColumns.Count == targetTable.Columns.Count
                    &&
                    sourceColumnLabels.All(targetColumnLabels.Contains)
                )
                {
                    foreach(Tuple<ColumnDetails, int> item in targetColumnIndexes)
                    {
                        // Item2 is a 0-based label position, so + 1 selects the matching 1-based
                        // table column.
                        item.Item1.ResizeColumn?.Invoke(targetTable.Columns[item.Item2 + 1]);
                    }
                }

                // Only row 1 of a table with FirstRow set counts as a header; every other row is
                // formatted as data, including the font color.
                bool isFirstRow = targetTable.FirstRow;
                for (int i = 1; i <= targetTable.Rows.Count; i++ )
                {
                    Row targetRow = targetTable.Rows[i];
                    bool isHeader = isFirstRow && (i == 1);
                    foreach (Tuple<ColumnDetails, int> item in targetColumnIndexes)
                    {
                        item.Item1.FormatCell.Invoke(isHeader, targetRow.Cells[item.Item2 + 1]);
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure at any step here, even in one cell, aborts the remaining rows and
                // leaves the table partly formatted.
                throw new Exception("Failed to apply table style: " + ex.Message, ex);
            }


        }
    }
}
