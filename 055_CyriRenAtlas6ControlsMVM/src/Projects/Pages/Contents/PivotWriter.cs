/*
 * Turns a pivot query's result into a DataTable and the column view models the grid binds to.
 * BuildColumnsAndDataTable first clears the column state. It makes one table column per visible
 * report column and sorts those into side, top and value lists. It then gives each column a unique
 * name and creates an empty DataTable to match. It returns each visible column's index in the
 * union query's columns. Write uses those indexes to copy each result row into a new table row,
 * and WriteError runs only the column step. Each call replaces DataTable, so earlier rows are
 * discarded.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class PivotWriter
    {
        private readonly List<TableColumnViewModel> _allColumns = new List<TableColumnViewModel>();
        /// <summary>
        /// Entry k is true when visible column k uses hyperlink formatting; Write reads it by the
        /// same position.
        /// </summary>
        private readonly List<bool> ColumnsHyperlinkBitFlags = new List<bool>();

        public List<TableColumnViewModel> AllColumns
        {
            get { return _allColumns; }
        }

        public void Write(ClientQuery query, IQueryResult result)
        {
            var presentationColumns = BuildColumnsAndDataTable(query);

            // Write the data to the data table
            using (var enumerator = result.AsEnumerable().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var row = enumerator.Current;
                    var dataRow = DataTable.NewRow();
                    // Position index matches the DataTable column order, since AllColumns, the
                    // flags and presentationColumns all follow visiblePivotColumns in the same
                    // order. Non-null hyperlink cells become their label text.
                    var rowData = presentationColumns.Select((dataColumnIndex, index) =>
                                                             {
                                                                 object cell = row[dataColumnIndex];
                                                                 if (cell != null && ColumnsHyperlinkBitFlags[index])
                                                                     cell = FormulaConstants.GetHyperlinkLabel(cell.ToString());
                                                                 return cell;
                                                             }).ToArray();
                    dataRow.ItemArray = rowData;
                    DataTable.Rows.Add(dataRow);
                }
            }
        }


        private List<int> BuildColumnsAndDataTable(ClientQuery query)
        {
            // Build the column
            AllColumns.Clear();
            ColumnsHyperlinkBitFlags.Clear();
            // All visible columns
            var visiblePivotColumns = query.Report.GetAllColumns().Where(column => column.IsVisible).ToArray();
            // Each visible column's position in the union query's columns; Write reads row cells
            // by this position.
            var presentationColumns =
                visiblePivotColumns.Select(output => query.UnionQuery.Columns.IndexOf(output.Column)).ToList();
            // Convert it into UI
            var allColumns = visiblePivotColumns.Select(ReportWriter.CreateTableColumn).ToArray();
            // ToDictionary throws on a repeated report column, and the side, top and value lookups
            // below throw KeyNotFoundException for any column not in the visible set.
            var reportColumnToTableColumn =
                visiblePivotColumns.Zip(allColumns,
                                        (rep, tab) => new { rep, tab }).ToDictionary(p => p.rep, p => p.tab);
            var pivot = (PivotPresentation)query.Report;
            // Group header columns come first, taken without a visibility filter, then the visible
            // side columns.
            var sideColumns =
                pivot.Groups.SelectMany(@group => @group.HeaderColumns).Concat(pivot.SideColumns.Where(column => column.IsVisible))
                     .Select(
                         s => reportColumnToTableColumn[s])
                     .ToList();
            var topColumns =
                pivot.TopColumns.Select(s => reportColumnToTableColumn[s]).ToList();
            var valueColumns =
                pivot.ValueColumns.Select(s => reportColumnToTableColumn[s]).ToList();

            // Set the columns
            SideColumns = sideColumns;
            TopColumns = topColumns;
            ValueColumns = valueColumns;


            // Present the column
            foreach (var tableColumn in allColumns)
            {
                // Removes ( ) / . [ ] and appends _1, _2… until no earlier column has the name,
                // e.g. two 'Sales (USD)' columns become 'Sales USD' and 'Sales USD_1'. Renaming
                // the shared object also renames it in SideColumns, TopColumns and ValueColumns.
                string nameClean = Regex.Replace(tableColumn.Name, @"[()/\.[\]]", string.Empty);
                // make sure it is a valid column identifier
                string finalName = nameClean;
                int i = 1;
                while (AllColumns.Any(c => c.Name.Equals(finalName)))
                {
                    finalName = nameClean + "_" + (i++);
                }
                tableColumn.Name = finalName;
                AllColumns.Add(tableColumn);
            }

            foreach (var presentationColumn in visiblePivotColumns)
            {
                // True if this column should be viewed as Hyperlink type.
                ColumnsHyperlinkBitFlags.Add(FormulaConstants.IsHyperlinkFormatColumn(presentationColumn.Column));
            }

            // Construct the data table based on all columns
            DataTable = new DataTable();
            foreach (var column in AllColumns)
            {
                // The value columns are defined as fixed, so no need to worry about the group (i.e. dimension) columns changing
                DataTable.Columns.Add(column.Name, column.DataType);
            }
            return presentationColumns;
        }

        public DataTable DataTable { get; set; }

        public List<TableColumnViewModel> SideColumns { get; set; }
        public List<TableColumnViewModel> TopColumns { get; set; }
        public List<TableColumnViewModel> ValueColumns { get; set; }

        /// <summary>
        /// Builds the columns and an empty table, so headers exist without any rows.
        /// </summary>
        public void WriteError(ClientQuery query)
        {
            BuildColumnsAndDataTable(query);
        }
    }
}
