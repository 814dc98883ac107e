/*
 * Turns a pivot query result into a flat table. The leading columns hold side (row) group values,
 * and every later column holds a list of decimals for a sparkline. Write builds the ReportBuilder
 * tree, derives the schema from the query's PivotPresentation, and then walks the row tree
 * depth-first to emit one row per leaf path. BuildTableSchema records a hyperlink flag for each
 * side column, and BuildRows reads those flags by depth, so the schema must be built before any
 * rows. The flag list and the Result table are kept on the instance, and WriteError replaces
 * Result with a new table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.Report;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class SparkPivotWriter
    {
        private readonly List<bool> _columnHyperlinkBitFlags = new List<bool>();
        private DataTable Result = new DataTable();

        private ReportBuilder Builder { get; set; }

        private static readonly Type HYPERLINK_DATA_TYPE = typeof(List<string>);

        /// <summary>
        /// Turns a hyperlink-formatted cell into a two-item list with the label first and the URL
        /// second, which is the form that hyperlink columns store.
        /// </summary>
        private static List<string> GetHyperlinkCellData(string cellValue)
        {
            HyperlinkData data = FormulaConstants.MatchHyperlink(cellValue);
            return new List<string>
            {
                data.Label,
                data.Url
            };
        }

        public TableContentViewModel Write(IQueryResult result, ClientQuery query)
        {
            // BuildTree must run first, because ValueColumns, SideColumns and ColumnRoot are all
            // read from this Builder.
            Builder = new ReportBuilder();
            Builder.BuildTree(query, result);
            var rowRoot = Builder.RowRoot;

            var dataTable = Result;
            var tableColumns = BuildTableSchema(query, dataTable);

            // One scratch array sized to all schema columns is reused for every row, but BuildRows
            // yields copies, so each DataRow gets its own values.
            foreach (var arr in BuildRows(rowRoot, new object[tableColumns.Count]))
            {
                var dr = dataTable.NewRow();
                dr.ItemArray = arr;
                dataTable.Rows.Add(dr);
            }

            return new TableContentViewModel(dataTable, tableColumns, new List<TableColumnViewModel>());
        }

        private List<TableColumnViewModel> BuildTableSchema(ClientQuery query, DataTable dataTable)
        {
            var list = new List<TableColumnViewModel>();
            var presentation = query.Presentation as PivotPresentation;
            // Only visible side columns get a table column and a flag. BuildRows reads the flags
            // by depth, so their order has to line up with the builder's side columns.
            foreach (var rc in presentation.SideColumns.Where(col => col.IsVisible))
            {
                var newColumn = ReportWriter.CreateTableColumn(rc);
                list.Add(newColumn);

                bool isHyperlinkFormatColumn = FormulaConstants.IsHyperlinkFormatColumn(rc.Column);
                _columnHyperlinkBitFlags.Add(isHyperlinkFormatColumn);

                if (isHyperlinkFormatColumn)
                {
                    newColumn.IsHyperlinkData = true;
                    // Hyperlink columns store List<string> cells instead of values of the column's
                    // own type.
                    newColumn.DataType = HYPERLINK_DATA_TYPE;
                }

                dataTable.Columns.Add(newColumn.Name, newColumn.DataType);

            }
            // Every value column, visible or not, becomes a sparkline column with List<decimal>
            // cells. LastPoint is switched on when the field shows a matrix total column.
            foreach (var rc in presentation.ValueColumns)
            {
                var newColumn = new TableColumnViewModel(rc.Name, rc.Label, TypeUtil.DataType(rc.Column.GetComputedType()))
                {
                    IsVisible = true,
                    IsSparklineData = true,
                    ColumnStyle =
                    {
                        SparklineStyle =
                        {
                            LastPoint = rc.ShowMatrixTotalColumn
                        },
                        TextStyle =
                        {
                            VerticalAlignment = VerticalAlignment.Stretch
                        }
                    }
                };


                list.Add(newColumn);
                dataTable.Columns.Add(newColumn.Name, typeof(List<decimal>));
            }

            return list;
        }

        private ValueColumnGroup[] ValueColumns { get { return Builder.ValueColumns; } }

        private ColumnGroup[] SideColumns { get { return Builder.SideColumns; } }

        /// <summary>
        /// Recursive generator. At each depth below the side-column count it writes one child's
        /// value into row[depth], recurses, and then clears that slot. At the leaf level it fills
        /// in the value columns and yields a copy of the row. For example, with two side columns
        /// and a row tree of A with children x and y, it yields [A, x, …] and then [A, y, …].
        /// </summary>
        private IEnumerable<object[]> BuildRows(Node rowParent, object[] row, int depth = 0)
        {
            if (depth < SideColumns.Length)
            {
                foreach (var node in rowParent.Children)
                {
                    object cellData = node.Data;
                    // Null values stay null, and any other value in a hyperlink column becomes a
                    // label/URL list.
                    if (_columnHyperlinkBitFlags[depth])
                    {
                        if (cellData != null)
                        {
                            cellData = GetHyperlinkCellData(cellData.ToString());
                        }
                    }
                    row[depth] = cellData;

                    foreach (var arr in BuildRows(node, row, depth + 1))
                    {
                        yield return arr.ToArray();
                    }
                    row[depth] = null;
                }
            }
            else
            {
                for (int i = 0; i < ValueColumns.Length; i++)
                {
                    var vcg = ValueColumns[i];
                    var cellData = new List<decimal>();
                    // The list gets one entry per column-tree child, in order, and a column with
                    // no matching cell under this row adds 0, so every row's list has the same
                    // length. For example, three column nodes with data only for the first two
                    // give [v1, v2, 0].
                    foreach (var columnNode in Builder.ColumnRoot.Children)
                    {
                        var node = rowParent.Children.FirstOrDefault(n => n.ColumnNode == columnNode);
						decimal v = node == null ? 0 : vcg.GetValue(node.Values[vcg]);

                        cellData.Add(v);
                    }
                    // When the field shows a matrix total, the sum is appended as a last point, so
                    // [3, 4, 0] becomes [3, 4, 0, 7].
                    if (vcg.Field.ShowMatrixTotalColumn)
                        cellData.Add(cellData.Sum());
                    // At this level depth equals SideColumns.Length, so value column i is written
                    // at that offset plus i.
                    row[depth + i] = cellData;
                }
                // A copy is yielded because the callers keep reusing and clearing row.
                yield return row.ToArray();
            }
        }

        /// <summary>
        /// Gives the same columns as Write but no rows, in a freshly created Result table.
        /// </summary>
        public TableContentViewModel WriteError(ClientQuery query)
        {
            Result = new DataTable();
            var list = BuildTableSchema(query, Result);
            return new TableContentViewModel(Result, list, new List<TableColumnViewModel>());
        }
    }
}
