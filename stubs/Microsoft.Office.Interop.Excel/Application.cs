// Stand-in for the Excel primary interop assembly: the application. It starts as Excel does when a
// user opens it, with one blank workbook ("Book1", one sheet "Sheet1"); cells are addressed A1-style
// on the active sheet, or "Sheet!A1", or by a workbook name. It has no calculation engine and no
// windows or dialogs: cells keep the values and formulas they are given.
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : AppEvents_Event
    {
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        dynamic ActiveSheet { get; }
        Range ActiveCell { get; }
        dynamic Selection { get; }
        dynamic ActiveWindow { get; }
        Names Names { get; }
        LanguageSettings LanguageSettings { get; }
        XlCalculation Calculation { get; set; }
        bool Interactive { get; set; }
        bool EnableEvents { get; set; }
        bool DisplayAlerts { get; set; }
        bool UserControl { get; set; }
        bool ShowWindowsInTaskbar { get; set; }
        bool ScreenUpdating { get; set; }
        bool EditDirectlyInCell { get; set; }
        bool Visible { get; set; }
        bool Ready { get; }
        int Hwnd { get; }
        string Version { get; }
        XlMousePointer Cursor { get; set; }
        dynamic StatusBar { get; set; }
        AutoCorrect AutoCorrect { get; }

        /// <summary>Excel's indexed property Range[Cell1, Cell2].</summary>
        IndexedRange Range { get; }

        /// <summary>A cell ("B2") or a block of cells ("A1:B3") of the active sheet, or on a named sheet ("Sheet1!A1").</summary>
        Range get_Range(object Cell1, object Cell2 = null);

        Range Intersect(Range Arg1, Range Arg2);
        Range Union(Range Arg1, Range Arg2);
        dynamic Evaluate(object Name);
        dynamic InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null);
        dynamic ConvertFormula(object Formula, XlReferenceStyle FromReferenceStyle, object ToReferenceStyle = null, object ToAbsolute = null, object RelativeTo = null);
        void CalculateFull();
        void CalculateFullRebuild();
    }

    public interface AutoCorrect
    {
        bool AutoFillFormulasInLists { get; set; }
    }

    public class AutoCorrectClass : AutoCorrect
    {
        public bool AutoFillFormulasInLists { get; set; } = true;
    }

    public partial class ApplicationClass : Application
    {
        private readonly WorkbooksClass _workbooks;
        private Range _selection;

        public ApplicationClass()
        {
            _workbooks = new WorkbooksClass(this);
            _workbooks.Add();
            Range = new IndexedRange(get_Range);
            Calculation = XlCalculation.xlCalculationAutomatic;
            Interactive = true;
            EnableEvents = true;
            DisplayAlerts = true;
            UserControl = true;
            ShowWindowsInTaskbar = true;
            ScreenUpdating = true;
            EditDirectlyInCell = true;
            Cursor = XlMousePointer.xlDefault;
        }

        public Workbooks Workbooks { get { return _workbooks; } }

        public Workbook ActiveWorkbook { get { return _workbooks.Active; } }

        public dynamic ActiveSheet { get { return ActiveWorkbook == null ? null : ActiveWorkbook.ActiveSheet; } }

        /// <summary>The first cell of the selection, or A1 of the active sheet when nothing is selected there.</summary>
        public Range ActiveCell
        {
            get
            {
                var sheet = ActiveSheet as WorksheetClass;
                if (sheet == null) return null;
                var selection = _selection as RangeClass;
                return selection != null && selection.Sheet == sheet ? selection[1] : sheet.get_Range("A1");
            }
        }

        public dynamic Selection { get { return _selection ?? ActiveCell; } }

        /// <summary>The in-memory host shows no windows.</summary>
        public dynamic ActiveWindow { get { return null; } }

        public Names Names { get { return ActiveWorkbook == null ? null : ActiveWorkbook.Names; } }

        public LanguageSettings LanguageSettings { get; } = new LanguageSettingsClass();

        public XlCalculation Calculation { get; set; }
        public bool Interactive { get; set; }
        public bool EnableEvents { get; set; }
        public bool DisplayAlerts { get; set; }
        public bool UserControl { get; set; }
        public bool ShowWindowsInTaskbar { get; set; }
        public bool ScreenUpdating { get; set; }
        public bool EditDirectlyInCell { get; set; }
        public XlMousePointer Cursor { get; set; }

        /// <summary>Whether the user can see the application; the in-memory host only keeps the setting.</summary>
        public bool Visible { get; set; }

        /// <summary>The status bar text, or false when Excel shows its own.</summary>
        public dynamic StatusBar { get; set; } = false;

        public AutoCorrect AutoCorrect { get; } = new AutoCorrectClass();

        /// <summary>The in-memory host is never busy with a dialog or an edit.</summary>
        public bool Ready { get { return true; } }

        /// <summary>The in-memory host has no window: its handle is 0.</summary>
        public int Hwnd { get { return 0; } }

        public string Version { get { return "16.0"; } }

        public IndexedRange Range { get; }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            var sheet = ActiveSheet as WorksheetClass;
            if (sheet == null) throw new COMException("No sheet is active.", unchecked((int)0x800A03EC));
            return sheet.get_Range(Cell1, Cell2);
        }

        public Range Intersect(Range Arg1, Range Arg2)
        {
            return RangeClass.Intersect((RangeClass)Arg1, (RangeClass)Arg2);
        }

        public Range Union(Range Arg1, Range Arg2)
        {
            return RangeClass.Union((RangeClass)Arg1, (RangeClass)Arg2);
        }

        /// <summary>
        /// The cells an address or name refers to, a number, or text in quotes; anything else is
        /// Excel's #NAME? error value (the in-memory host evaluates no formulas).
        /// </summary>
        public dynamic Evaluate(object Name)
        {
            string text = Convert.ToString(Name, System.Globalization.CultureInfo.InvariantCulture).Trim();
            if (text.StartsWith("=")) text = text.Substring(1);
            double number;
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number)) return number;
            if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"")) return text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
            try
            {
                return get_Range(text);
            }
            catch (ArgumentException)
            {
                return -2146826259;
            }
        }

        /// <summary>The in-memory host has no one to answer: the box is cancelled, which Excel reports as false.</summary>
        public dynamic InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null, object HelpFile = null, object HelpContextID = null, object Type = null)
        {
            return false;
        }

        /// <summary>Converts the absolute cell references of a formula between R1C1 and A1 style.</summary>
        public dynamic ConvertFormula(object Formula, XlReferenceStyle FromReferenceStyle, object ToReferenceStyle = null, object ToAbsolute = null, object RelativeTo = null)
        {
            string formula = (string)Formula;
            if (FromReferenceStyle == XlReferenceStyle.xlR1C1)
            {
                return Regex.Replace(formula, @"R(\d+)C(\d+)", m => "$" + CellAddress.ColumnName(int.Parse(m.Groups[2].Value)) + "$" + m.Groups[1].Value);
            }
            return Regex.Replace(formula, @"\$?([A-Z]+)\$?(\d+)", m => "R" + m.Groups[2].Value + "C" + CellAddress.ColumnNumber(m.Groups[1].Value));
        }

        /// <summary>The in-memory host has no calculation engine: cells keep the values they were given.</summary>
        public void CalculateFull()
        {
        }

        public void CalculateFullRebuild()
        {
        }

        /// <summary>The cells copied last (Range.Copy), which PasteSpecial pastes.</summary>
        internal RangeClass Clipboard { get; set; }

        /// <summary>What the last Find looked for; FindNext looks for it again.</summary>
        internal string LastFind { get; set; }

        internal void Select(Range range)
        {
            _selection = range;
        }
    }

    /// <summary>
    /// Excel's indexed properties (Application.Range[Cell1, Cell2], Worksheet.Range[...]) can't be
    /// declared in C#; this accessor stands in for them, so callers' "x.Range[...]" reads as in Excel.
    /// </summary>
    public sealed class IndexedRange
    {
        private readonly Func<object, object, Range> _get;

        internal IndexedRange(Func<object, object, Range> get)
        {
            _get = get;
        }

        public Range this[object Cell1, object Cell2 = null]
        {
            get { return _get(Cell1, Cell2); }
        }
    }
}
