// Stands in for Aspose.Cells' Workbook, WorksheetCollection, settings, styles and licence: the
// members the Atlas parts call, over a ClosedXML workbook (.xlsx read and written by ClosedXML).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public enum CalcModeType { Automatic, Manual }

    public enum BuiltinStyleType { Title, Heading1, Heading2, Heading3, Heading4, Total, Normal }

    public class Workbook : IDisposable
    {
        internal XLWorkbook Xl { get; private set; }

        public Workbook(string file)
        {
            Xl = new XLWorkbook(file);
            Worksheets = new WorksheetCollection(this);
            Settings = new WorkbookSettings(this);
        }

        public WorksheetCollection Worksheets { get; }

        public WorkbookSettings Settings { get; }

        /// <summary>The workbook's own named styles; ClosedXML keeps none apart from cell styles.</summary>
        public int CountOfStylesInPool => 0;

        public Style GetStyleInPool(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        /// <summary>A style named as the built-in one (ClosedXML has no named cell styles).</summary>
        public Style CreateBuiltinStyle(BuiltinStyleType type)
        {
            return new Style { Name = type.ToString() };
        }

        /// <summary>
        /// Calculates every formula cell. Formulas ClosedXML can't calculate (#NAME?) go to the
        /// custom function when they are one function call; otherwise they keep their cached values.
        /// </summary>
        public void CalculateFormula(CalculationOptions options)
        {
            foreach (var sheet in Worksheets)
            {
                foreach (var cell in sheet.Cells.FormulaCells().ToList())
                {
                    cell.Calculate(options, null);
                }
            }
        }

        /// <summary>
        /// Formulas changed since their last calculation are calculated first (one ClosedXML can't
        /// calculate keeps its value); every formula is written with its value.
        /// </summary>
        public void Save(string file)
        {
            PrepareSave();
            Xl.SaveAs(file, SaveOptions);
        }

        private static readonly SaveOptions SaveOptions = new SaveOptions { EvaluateFormulasBeforeSaving = true };

        private void PrepareSave()
        {
            foreach (var sheet in Worksheets)
            {
                foreach (var cell in sheet.Cells.FormulaCells().Where(c => c.Xl.NeedsRecalculation).ToList())
                {
                    cell.Calculate(new CalculationOptions(), null);
                }
            }
        }

        public void Dispose()
        {
            Xl?.Dispose();
            Xl = null;
        }
    }

    public class WorkbookSettings
    {
        private readonly Workbook _workbook;

        internal WorkbookSettings(Workbook workbook)
        {
            _workbook = workbook;
        }

        public CalcModeType CalcMode
        {
            get => _workbook.Xl.CalculateMode == XLCalculateMode.Manual ? CalcModeType.Manual : CalcModeType.Automatic;
            set => _workbook.Xl.CalculateMode = value == CalcModeType.Manual ? XLCalculateMode.Manual : XLCalculateMode.Auto;
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook _workbook;
        private readonly Dictionary<IXLWorksheet, Worksheet> _sheets = new Dictionary<IXLWorksheet, Worksheet>();

        internal WorksheetCollection(Workbook workbook)
        {
            _workbook = workbook;
            Names = new NameCollection(workbook);
        }

        /// <summary>One wrapper per sheet, so sheets compare by reference as Aspose's do.</summary>
        internal Worksheet Get(IXLWorksheet sheet)
        {
            if (sheet == null) return null;
            if (!_sheets.TryGetValue(sheet, out var worksheet))
            {
                worksheet = new Worksheet(_workbook, sheet);
                _sheets[sheet] = worksheet;
            }
            return worksheet;
        }

        public NameCollection Names { get; }

        public int Count => _workbook.Xl.Worksheets.Count;

        public Worksheet this[int index] => index >= 0 && index < Count ? Get(_workbook.Xl.Worksheet(index + 1)) : null;

        public Worksheet this[string name] => _workbook.Xl.TryGetWorksheet(name, out var sheet) ? Get(sheet) : null;

        public int ActiveSheetIndex
        {
            get
            {
                var active = _workbook.Xl.Worksheets.FirstOrDefault(s => s.TabActive);
                return active == null ? 0 : active.Position - 1;
            }
            set
            {
                foreach (var sheet in _workbook.Xl.Worksheets)
                {
                    sheet.TabActive = sheet.Position - 1 == value;
                    sheet.TabSelected = sheet.TabActive;
                }
            }
        }

        public Range GetRangeByName(string name)
        {
            return Names[name]?.GetRange();
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return _workbook.Xl.Worksheets.Select(Get).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Stands in for Aspose.Cells.License. There is no key to check and none is needed.</summary>
    public class License
    {
        public void SetLicense(System.IO.Stream stream) { }
    }
}
