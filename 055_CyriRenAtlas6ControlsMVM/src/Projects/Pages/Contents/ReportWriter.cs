/*
 * Builds a flat DataTable and column view models from a report by serving as the callback target
 * of a ReportTreeWalker. WriteReport creates the walker and walks the report tree. During the
 * walk, WriteStartReport lays out one column per report group followed by the output columns.
 * WriteGroupHeader, WriteDataRow and WriteEndGroup follow as groups open and close. A stack of
 * current group values is prepended to each data row, so a row's first cells are its enclosing
 * group values. Hyperlink columns hold a two-item string list of label and URL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.AtlasType;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Report;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class ReportWriter : ReportWriterBase
    {
        private List<TableColumnViewModel> _groups = new List<TableColumnViewModel>();
        private List<TableColumnViewModel> _allColumns = new List<TableColumnViewModel>();
        private List<TableColumnViewModel> _reportColumns = new List<TableColumnViewModel>();
        /// <summary>
        /// Entry k is true when DataTable column k holds hyperlink data; group columns come first,
        /// then output columns, the same order as the cells built in WriteDataRow.
        /// </summary>
        private readonly List<bool> ColumnHyperlinkBitFlags = new List<bool>();
        /// <summary>
        /// Current group values, innermost on top; WriteGroupHeader pushes and WriteEndGroup pops,
        /// so those calls must pair or Pop throws on an empty stack.
        /// </summary>
        private Stack<object> _groupValues = new Stack<object>();

        private DataTable _dataTable;
        /// <summary>
        /// Assigned in WriteReport before the walk; WriteStartReport adds group columns only when
        /// it is set.
        /// </summary>
        private ReportTreeWalker _walker;

        /// <summary>
        /// The two-item list, label then URL, is the value stored in a column typed
        /// List&lt;string&gt;.
        /// </summary>
        private static List<string> GetHyperlinkCellData(string cellValue)
        {
            // ATLAS-21234: Each URL hyperlink column generate 2 output data columns : [Label] + [Url]
            HyperlinkData strItems = FormulaConstants.MatchHyperlink(cellValue);
            return new List<string>(new[] { strItems.Label, strItems.Url });
        }

        /// <summary>
        /// Clears every column list so each report starts from an empty layout, then creates the
        /// DataTable that WriteDataRow fills; it must run before WriteDataRow, since DataTable is
        /// null until then.
        /// </summary>
        public override void WriteStartReport(List<ColumnDefinition> outputColumns)
        {
            // Build the column
            AllColumns.Clear();
            Groups.Clear();
            ReportColumns.Clear();
            ColumnHyperlinkBitFlags.Clear();

            // This column array accumulate all columns are potentially visible in the UI at this moment
            var allColumns = new List<TableColumnViewModel>();

            // Side columns, for pivot only
            var sideCols = new List<TableColumnViewModel>();

            if (_walker != null)
            {
                foreach (var group in _walker.Query.Report.Groups)
                {

                    // We don't really need the column definitions for the header columns here since we don't create any columns in the datatable for them
                    var column = group.HeaderColumns[0];
                    var columnViewModel = CreateTableColumn(column);
                    sideCols.Add(columnViewModel);
                    allColumns.Add(columnViewModel);

                    // hyperlink check
                    bool isHyperlink = FormulaConstants.IsHyperlinkFormatColumn(column.Column);
                    ColumnHyperlinkBitFlags.Add(isHyperlink);

                    columnViewModel.IsHyperlinkData = isHyperlink;
                    if (isHyperlink) {
                        columnViewModel.DataType = HYPERLINK_DATA_TYPE;
                    }
                }
            }

            // Pivot and report ends up here
            var outputCols = new List<TableColumnViewModel>();
            foreach (var outputColumn in outputColumns)
            {
                // We don't really need the column definitions for the header columns here since we don't create any columns in the datatable for them
                var column = outputColumn.OutputColumn;
                {
                    var columnViewModel = CreateTableColumn(column);
                    outputCols.Add(columnViewModel);
                    allColumns.Add(columnViewModel);

                    // hyperlink check
                    bool isHyperlink = FormulaConstants.IsHyperlinkFormatColumn(column.Column);
                    ColumnHyperlinkBitFlags.Add(isHyperlink);

                    columnViewModel.IsHyperlinkData = isHyperlink;
                    if (isHyperlink) {
                        columnViewModel.DataType = HYPERLINK_DATA_TYPE;
                    }
                        
                }
            }

            // Add to column collections
            ReportColumns.AddRange(outputCols);
            Groups.AddRange(sideCols);

            // Strips ( ) / . [ ] and adds _1, _2… until the name is unique among those already
            // placed, e.g. 'Qty' twice gives 'Qty' and 'Qty_1'; unlike
            // GenerateValidUniqueColumnNameList, suffixes are not stacked.
            foreach (var tableColumn in allColumns)
            {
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

            _dataTable = new DataTable();
            foreach (var column in AllColumns)
            {
                // The value columns are defined as fixed, so no need to worry about the group (i.e. dimension) columns changing
                _dataTable.Columns.Add(column.Name, column.DataType);
            }
        }

        /// <summary>
        /// Hyperlink columns store the List&lt;string&gt; from GetHyperlinkCellData rather than
        /// plain text.
        /// </summary>
        private static readonly Type HYPERLINK_DATA_TYPE = typeof(List<string>);

        public static TableColumnViewModel CreateTableColumn(ReportColumn column)
        {
            // Replace is case-sensitive and changes every occurrence, e.g. 'RowCount' becomes
            // 'RankCount'.
            var columnName = column.Name.Replace("Row", "Rank");
            string label = column.Label;
            // Time is shown as DateTime; WriteDataRow converts Time cells to match this column
            // type.
            var type = TypeUtil.DataType(column.Column.GetComputedType());
            bool isTime = type == typeof(Time);
            if (isTime)
                type = typeof(DateTime);

            var alignment = TextAlignment.Left;

            string formatString = column.FormatString;
            // Defaults apply only when no format is set: double and decimal get 'N2' and right
            // alignment (1234.5 shows as 1,234.50 under en-US), Time gets short time 't', other
            // DateTime short date 'd'. A column with its own format stays left-aligned.
            if (String.IsNullOrEmpty(formatString))
            {
                if (type == typeof(double) || type == typeof(decimal))
                {
                    formatString = "N2";
                    alignment = TextAlignment.Right;
                }
                else if (type == typeof(DateTime))
                {
                    if (isTime)
                    {
                        formatString = "t";
                    }
                    else
                    {
                        formatString = "d";
                    }
                }
            }

            var sortOrder = column.SortOrder;

            // ColumnStyle = { ... } sets TextAlignment on the style the constructor created
            // instead of replacing it. The FormatString setter tests the string against DataType
            // and ignores one that fails, leaving FormatString empty.
            return new TableColumnViewModel(columnName, label, type)
                   {
                       IsVisible = column.IsVisible,
                       FormatString = formatString,
                       TotalAggregation = column.TotalAggregation,
                       SortOrder = sortOrder,
                       ColumnBinding = column,
                       ColumnStyle =
                       {
                           TextStyle =
                           {
                               TextAlignment = alignment
                           }
                       }
                   };
        }

        public override void WriteEndReport()
        {
        }

        /// <summary>
        /// _walker is assigned before WalkTree so that WriteStartReport, called during the walk,
        /// can read the query's groups.
        /// </summary>
        protected override void WriteReport(ReportBuilder reportBuilder)
        {
            _walker = new ReportTreeWalker()
                        {
                            IsBuildTopColumns = false,
                            IsShowAllColumns = true
                        };
            _walker.WalkTree(reportBuilder, this);
        }

        public override void WriteReportTitle(string title)
        {
        }

        public override void WriteStartGroup(ReportGroup reportGroup)
        {
        }

        public override void WriteGroupHeader(ReportGroup reportGroup, object[] headerRow, int groupIndex)
        {
            // Only the first header cell is kept; null becomes DBNull.Value for the DataTable, and
            // hyperlink values are reduced to their label.
            var groupValue = headerRow[0];
            if (groupValue == null)
                groupValue = DBNull.Value;        
            else if (FormulaConstants.IsHyperlinkFormatColumn(reportGroup.HeaderColumns.First().Column))
            {
                groupValue = FormulaConstants.GetHyperlinkLabel(groupValue.ToString());
            }            
            _groupValues.Push(groupValue);
        }

        public override void WriteGroupTotal(ReportGroup reportGroup, object[] headerRow, object[] total, int groupIndex)
        {
        }

        public override void WriteEndGroup(ReportGroup reportGroup)
        {
            // Drops this group's value so later rows no longer carry it.
            _groupValues.Pop();
        }

        public override void WriteStartTable()
        {
        }

        public override void WriteTableColumnHeaders(List<ColumnDefinition> columnHeaders)
        {
        }

        public override void WriteEndTable()
        {
        }

        public override void WriteDataRow(object[] row)
        {
            var dataRow = DataTable.NewRow();
            // Stack enumeration yields innermost first; Reverse puts the outermost group first,
            // matching column order. E.g. groups Country then City with 'FR','Paris' and row [10,
            // 2.5] give ['FR','Paris',10,2.5].
            var groupHeaders = _groupValues.Reverse();

            // Index i is the position in the combined row, so the flags need one entry per group
            // and output column. Time cells are parsed into DateTime through their string form and
            // nulls become DBNull.Value. More items than table columns makes ItemArray throw
            // ArgumentException.
            dataRow.ItemArray = groupHeaders.Concat(row).Select((cell, i) =>
                                                                {
                                                                    if (cell is Time)
                                                                    {
                                                                        return DateTime.Parse(((Time)cell).ToString());
                                                                    }
                                                                    if (cell == null)
                                                                        return DBNull.Value;

                                                                    if (ColumnHyperlinkBitFlags[i])
                                                                    {
                                                                        // UI: url column have 2 columns : [Hyperlink(Label)] + DisplayMemberPath="Url"
                                                                        cell = GetHyperlinkCellData(cell.ToString());
                                                                    }
                                                                    return cell;
                                                                }).ToArray();
            
            DataTable.Rows.Add(dataRow);

        }

        /// <summary>
        /// Totals are not written; the table holds data rows only.
        /// </summary>
        public override void WriteTableTotals(object[] total)
        {
        }

        /// <summary>
        /// Null until WriteStartReport runs; replaced for each report.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
        }

        public List<TableColumnViewModel> AllColumns
        {
            get { return _allColumns; }
        }

        public List<TableColumnViewModel> Groups
        {
            get { return _groups; }
        }

        public List<TableColumnViewModel> ReportColumns
        {
            get { return _reportColumns; }
        }

        public override void WriteGrandTotal(ReportGroup topMostGroup, object[] totals)
        {
        }

        /// <summary>
        /// Strips ( ) / . [ ] and appends suffixes cumulatively to a repeated name: 'A','A','A'
        /// gives 'A', 'A_0', 'A_0_1', because the third 'A' first becomes 'A_0', which is taken,
        /// and then gets '_1' added.
        /// </summary>
        internal static List<string> GenerateValidUniqueColumnNameList(IEnumerable<string> columnHeaders)
        {
            var outputColumnNames = new List<string>();

            // Make sure the names are unique, Mantis 1408:MD/Pivot: Pivot report fails to run with a 'Column name already part of data table' error
            foreach (var outputColumn in columnHeaders)
            {
                var outputColumnName = outputColumn;
                // Remove forbidden chars
                outputColumnName = Regex.Replace(outputColumnName, @"[()/\.[\]]", string.Empty);

                if (outputColumnNames.Contains(outputColumnName))
                {
                    int i = 0;
                    while (outputColumnNames.Contains(outputColumnName))
                    {
                        outputColumnName = outputColumnName + "_" + i;
                        ++i;
                    }
                }
                outputColumnNames.Add(outputColumnName);
            }
            return outputColumnNames;
        }
    }
}
