// Stand-in for Infragistics 12.2 (InfragisticsWPF4.Documents.Excel.v12.2): a workbook of named
// worksheets holding cell values, saved as an .xlsx file through ClosedXML.
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Infragistics.Documents.Excel
{
    public enum WorkbookFormat
    {
        Excel97To2003,
        Excel2007
    }

    public class Workbook
    {
        private readonly WorksheetCollection _worksheets = new WorksheetCollection();

        public Workbook(WorkbookFormat format)
        {
            CurrentFormat = format;
        }

        public WorkbookFormat CurrentFormat { get; private set; }

        public WorksheetCollection Worksheets
        {
            get { return _worksheets; }
        }

        /// <summary>
        /// Writes every worksheet's cells to the file.
        /// </summary>
        public void Save(string fileName)
        {
            // The stub ignores CurrentFormat and always writes an .xlsx workbook through
            // ClosedXML, even for a workbook made as Excel97To2003; Infragistics saves in the
            // workbook's CurrentFormat, so that format gives an older binary .xls file there.
            using (var workbook = new XLWorkbook())
            {
                foreach (Worksheet worksheet in _worksheets)
                {
                    IXLWorksheet sheet = workbook.Worksheets.Add(worksheet.Name);
                    foreach (KeyValuePair<int, WorksheetRow> row in worksheet.Rows.Items)
                    {
                        foreach (KeyValuePair<int, WorksheetCell> cell in row.Value.Cells.Items)
                        {
                            sheet.Cell(row.Key + 1, cell.Key + 1).Value = XLCellValue.FromObject(cell.Value.Value);
                        }
                    }
                }
                workbook.SaveAs(fileName);
            }
        }
    }

    public class WorksheetCollection : List<Worksheet>
    {
        public Worksheet Add(string name)
        {
            var worksheet = new Worksheet(name);
            Add(worksheet);
            return worksheet;
        }
    }

    public class Worksheet
    {
        private readonly WorksheetRowCollection _rows = new WorksheetRowCollection();

        public Worksheet(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public WorksheetRowCollection Rows
        {
            get { return _rows; }
        }
    }

    /// <summary>
    /// The rows of a worksheet by zero-based index; a row is made on first use.
    /// </summary>
    public class WorksheetRowCollection
    {
        internal readonly SortedDictionary<int, WorksheetRow> Items = new SortedDictionary<int, WorksheetRow>();

        public WorksheetRow this[int index]
        {
            get
            {
                WorksheetRow row;
                if (!Items.TryGetValue(index, out row))
                {
                    Items[index] = row = new WorksheetRow();
                }
                return row;
            }
        }
    }

    public class WorksheetRow
    {
        private readonly WorksheetCellCollection _cells = new WorksheetCellCollection();

        public WorksheetCellCollection Cells
        {
            get { return _cells; }
        }
    }

    /// <summary>
    /// The cells of a row by zero-based column index; a cell is made on first use.
    /// </summary>
    public class WorksheetCellCollection
    {
        internal readonly SortedDictionary<int, WorksheetCell> Items = new SortedDictionary<int, WorksheetCell>();

        public WorksheetCell this[int index]
        {
            get
            {
                WorksheetCell cell;
                if (!Items.TryGetValue(index, out cell))
                {
                    Items[index] = cell = new WorksheetCell();
                }
                return cell;
            }
        }
    }

    public class WorksheetCell
    {
        public object Value { get; set; }
    }
}
