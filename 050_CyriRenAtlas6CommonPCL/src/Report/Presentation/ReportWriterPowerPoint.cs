/*
 * Collects report output into an in-memory table of at most 24 rows and, at the end, hands it to
 * an IPowerPointReport to insert as one table at the given selection. WriteStartReport records,
 * for each output column, a format string, a computed type and a hyperlink flag, stored in column
 * order. Header, data and total rows are formatted with these and appended to the table.
 * WriteEndReport converts the table to a two-dimensional array and passes it on with the report
 * title and a flag saying whether totals were written. Group-level callbacks produce nothing in
 * this format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;


namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
	/// <summary>
	/// Used to stream the output of a report to powerpoint.
	/// </summary>
    public class ReportWriterPowerPoint : ReportWriterBase
	{
		private object _selection;
		private IPowerPointReport _powerPoint;
		/// <summary>
		/// Makes sure the header row is added only once, even if the walker sends headers more than
		/// once.
		/// </summary>
		private bool _isColumnsHeaderWriten = false;
		/// <summary>
		/// Set once a totals row fits into the table, so the inserted table can treat its last row
		/// as totals.
		/// </summary>
		private bool _hasTotals = false;
		
        private readonly List<string> _columnTypes = new List<string>();
        private readonly List<bool> _columnHyperlinkBitFlags = new List<bool>();

        /// <summary>
        /// The limit counts every row, header included. Rows that arrive after it is reached are
        /// dropped without notice.
        /// </summary>
        private const int MaxTableRowCount = 24;
        /// <summary>
        /// Each entry is one output row: a header, data, totals or the "No data" placeholder.
        /// </summary>
        private List<object[]> _table = new List<object[]>();
        private readonly List<string> _columnFormats = new List<string>();
        public ReportWriterPowerPoint(IPowerPointReport power, object selection)
        {
            _powerPoint = power;
            _selection = selection;
        }

    	#region ReportGenerator implementation
    	
		public override void WriteStartReport(List<ColumnDefinition> outputColumns)
		{
            // These three lists are cleared and rebuilt together, so index i in each refers to
            // output column i.
            OutputColumns = outputColumns;
            _columnFormats.Clear();
            _columnTypes.Clear();
            _columnHyperlinkBitFlags.Clear();
            foreach (var columnDefinition in OutputColumns)
            {
                var reportColumn = columnDefinition.OutputColumn;
                // Each column type determines which value renderer function should be applied
                string format = GetColumnFormat(reportColumn);
                _columnFormats.Add(format);
                _columnTypes.Add(reportColumn.Column.GetComputedType());

                var formatColumn = reportColumn.Column as FormatColumn;
                bool isHyperlink = false;
                // Determine if is a hyperlink format column, then we want to treat it as a hyperlink
                if (formatColumn != null)
                {
                    isHyperlink = FormulaConstants.IsHyperlinkFormatColumn(formatColumn);
                }
                _columnHyperlinkBitFlags.Add(isHyperlink);
            }
		}

	public override void WriteEndReport()
		{
			// Build array (can't use ToArray on a list is list of object[])
			var data = GetData();
            // Writing report details here and then build the report from within office.cs
            // This is a bit iffy as they should live together as per the chart
            string title = ClientQuery.ContentControlTitle;
            // The title comes from the ClientQuery that the base class set before the walk began.
            _powerPoint.InsertTable(_selection, title, data, _hasTotals, _columnTypes, _columnHyperlinkBitFlags);
		}

	    #region Unsupported Writer Methods
        public override void WriteReportTitle(string title)
	    {
	    }

	    public override void WriteStartGroup(ReportGroup reportGroup)
	    {
	    }

        public override void WriteGroupHeader(ReportGroup reportGroup, object[] headerRow, int groupIndex)
	    {
	    }

        public override void WriteGroupTotal(ReportGroup reportGroup, object[] headerRow, object[] total, int groupIndex)
	    {
	    }

	    public override void WriteEndGroup(ReportGroup reportGroup)
	    {
	    }

        public override void WriteNoData()
        {
            if (_table.Count < MaxTableRowCount)
            {
                // A single-cell row. GetData leaves the rest of that row's cells null.
                _table.Add(new string[] { "No data" });
            }
        }
        public override void WriteGrandTotal(ReportGroup topMostGroup, object[] totals)
        {
        }
        #endregion

        public override void WriteStartTable()
		{
		}

        //For the power point report, this method is overridden
        protected override void WriteReport(ReportBuilder reportBuilder)
        {
            // Stored so header generation can check the query for several value columns.
            this.ReportBuilder = reportBuilder;
            base.WriteReport(reportBuilder);
        }

        public ReportBuilder ReportBuilder { get; set; }
        public override void WriteTableColumnHeaders(List<ColumnDefinition> columnHeaders)
		{
			// This check runs before the header row is added, so the header is placed in the table
			// ahead of any data row.
			if (!_isColumnsHeaderWriten)
			{
                var columns = GenerateColumnHeaders(columnHeaders, ReportBuilder, GetFormattedColumnHeader);
			    // Added without checking the row limit, since it is at most one row.
			    _table.Add(columns.Cast<object>().ToArray());
			}

            _isColumnsHeaderWriten = true;
		}

        protected virtual object GetFormattedColumnHeader(ReportColumn column, object data)
        {
            // Null and empty header values get visible placeholder text so the header cell is not
            // blank.
            if (data == null)
            {
                return NullTableHeader;
            }
            if (data == string.Empty)
            {
                return EmptyTableHeader;
            }

            // If is a hyperlink, don't format and don't apply the format string
            if (FormulaConstants.IsHyperlinkFormatColumn(column.Column))
            {
                // Hyperlink columns show the link's label rather than a formatted value.
                return FormulaConstants.GetHyperlinkLabel(data.ToString());
            }


            string format = GetColumnHeaderFormat(column);
            return FormatValue(format, data);
        }

        public override void WriteEndTable()
        {
        }

		public override void WriteDataRow(object[] row)
		{
		    if (_table.Count < MaxTableRowCount)
		    {
                // Pairs each cell with its column's format by position. Zip stops at the shorter
                // of the row and the format list.
                object[] formatted = row.Zip(_columnFormats, (cell, format) => new { cell, format }).Select(pair => FormatValue(pair.format, pair.cell)).ToArray();
                _table.Add(formatted);
            }
		}

        protected object FormatValue(string format, object value)
        {
            return ReportWriterHelper.FormatValue(format, value);
        }

        public override void WriteTableTotals(object[] total)
        {
            if (_table.Count < MaxTableRowCount)
            {
                object[] formatted = total.Zip(_columnFormats, (cell, format) => new { cell, format }).Select(pair => FormatValue(pair.format, pair.cell)).ToArray();
                _table.Add(formatted);
                // Only marked when the row was actually added, so a totals row dropped by the
                // limit is not reported as present.
                _hasTotals = true;
            }
		}

		public object[,] GetData()
		{
			int rowCount = _table.Count;
			// The width is the number of output columns. Shorter rows leave their trailing cells
			// null.
			var tableData = new object[rowCount, OutputColumns.Count];
			for (int i = 0; i < rowCount; i++)
			{
				var row = this._table[i];
				for (int j = 0; j < row.Length; j++)
				{   
					tableData[i, j] = row[j];
				}
			}
			return tableData;
		}
        #endregion

        #region Column Header Presentation Formatting
        private string GetColumnHeaderFormat(ReportColumn col)
        {
            return GetColumnFormat(col);
        }
        #endregion

        #region Column Whole Data Presentation formatting
        private static string GetColumnFormat(ReportColumn reportColumn)
        {
            // A column's own format string wins. Otherwise a default is chosen from its computed
            // type.
            string retVal = reportColumn.FormatString;
            if (string.IsNullOrEmpty(retVal))
            {
                retVal = null;
                switch (reportColumn.Column.GetComputedType())
                {
                    case "Date":
                        retVal = "{0:d}";
                        break;
                    case "DateTime":
                        retVal = "{0:d}";
                        break;
                    case "Time":
                        retVal = "{0:T}";
                        break;
                    case "Real":
                        retVal = "{0:N2}";
                        break;
                    default:
                        // Any other type is shown as plain text.
                        retVal = "{0}";
                        break;
                }
            }
            else
            {
                if (!retVal.Contains("{"))
                {
                    // A bare format such as "N2" is wrapped into the composite form "{0:N2}", so
                    // it can be passed to string.Format.
                    retVal = string.Format("{{0:{0}}}", retVal);
                }
            }

            return retVal;
        }
        #endregion
    }

    /// <summary>
    /// A plain holder for a table's start and end range, its type, its range object, and whether it
    /// has a header and totals row.
    /// </summary>
    public class WordTableRangeOffset
    {
        public int StartRange { get; set; }
        public int EndRange { get; set; }

        public WordTableRangeOffset(int startRange,int endRange)
        {
            StartRange = startRange;
            EndRange = endRange;            
        }

        public WordTableType TableType { get; set; }
        public bool HasTotal { get; set; }
        public object Range { get; set; }
        public bool HasHeader { get; set; }
    }
}
