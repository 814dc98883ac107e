// Stand-in for the Excel primary interop assembly: the open workbooks, each a list of sheets with
// its names, styles, custom document properties and custom XML parts, in memory. A workbook of the
// in-memory host has never been saved to a file: its path is empty and its full name is its name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook this[object Index] { get; }
        Workbook Add(object Template = null);
    }

    public interface _Workbook
    {
        string Name { get; }
        string FullName { get; }
        string FullNameURLEncoded { get; }
        string Path { get; }
        bool Saved { get; set; }
        Application Application { get; }
        dynamic Parent { get; }
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        dynamic ActiveSheet { get; }
        Names Names { get; }
        Styles Styles { get; }
        dynamic CustomDocumentProperties { get; }
        CustomXMLParts CustomXMLParts { get; }
        bool ForceFullCalculation { get; set; }
        void Save();
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }

    public interface Workbook : _Workbook
    {
    }

    public interface Styles : IEnumerable
    {
    }

    public interface Style
    {
        string Name { get; }
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        dynamic this[object Index] { get; }
        dynamic Add(object Before = null, object After = null, object Count = null, object Type = null);
    }

    public class WorkbooksClass : Workbooks
    {
        private readonly ApplicationClass _application;
        private readonly List<Workbook> _workbooks = new List<Workbook>();

        internal WorkbooksClass(ApplicationClass application)
        {
            _application = application;
        }

        internal Workbook Active { get; set; }

        public int Count { get { return _workbooks.Count; } }

        /// <summary>By 1-based position or by name.</summary>
        public Workbook this[object Index]
        {
            get
            {
                var name = Index as string;
                // A position out of range throws ArgumentOutOfRangeException here, not the
                // COMException that Excel throws for a bad index.
                var workbook = name == null
                    ? _workbooks[Convert.ToInt32(Index) - 1]
                    : _workbooks.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
                if (workbook == null) throw new COMException("No open workbook is named " + name, unchecked((int)0x8002000B));
                return workbook;
            }
        }

        /// <summary>A new blank workbook ("BookN", one sheet), which becomes the active one.</summary>
        public Workbook Add(object Template = null)
        {
            // Template is ignored, and the number comes from the count of open workbooks, so a
            // name can recur after a close, unlike Excel's BookN counter, which only grows.
            var workbook = new WorkbookClass(_application, "Book" + (_workbooks.Count + 1));
            _workbooks.Add(workbook);
            Active = workbook;
            _application.OnNewWorkbook(workbook);
            return workbook;
        }

        internal void Remove(Workbook workbook)
        {
            _workbooks.Remove(workbook);
            if (Active == workbook) Active = _workbooks.LastOrDefault();
        }

        public IEnumerator GetEnumerator()
        {
            return _workbooks.GetEnumerator();
        }
    }

    public class WorkbookClass : Workbook
    {
        private readonly ApplicationClass _application;
        private readonly SheetsClass _sheets;

        internal WorkbookClass(ApplicationClass application, string name)
        {
            _application = application;
            Name = name;
            _sheets = new SheetsClass(this);
            Names = new NamesClass(this);
            ActiveSheet = _sheets.Add();
        }

        public string Name { get; }
        public string FullName { get { return Name; } }
        public string FullNameURLEncoded { get { return Uri.EscapeUriString(FullName); } }
        public string Path { get { return string.Empty; } }
        public bool Saved { get; set; } = true;
        public Application Application { get { return _application; } }
        public dynamic Parent { get { return _application; } }
        public Sheets Worksheets { get { return _sheets; } }
        public Sheets Sheets { get { return _sheets; } }
        public dynamic ActiveSheet { get; internal set; }
        public Names Names { get; }
        public dynamic CustomDocumentProperties { get; } = new DocumentPropertiesClass();
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLPartsClass();
        public bool ForceFullCalculation { get; set; }

        /// <summary>Excel's built-in cell styles.</summary>
        public Styles Styles { get; } = new StylesClass("Normal", "Comma", "Comma [0]", "Currency", "Currency [0]", "Percent", "Hyperlink");

        /// <summary>The in-memory host keeps the workbook in memory: saving marks it saved.</summary>
        public void Save()
        {
            if (_application.OnWorkbookBeforeSave(this)) return;
            Saved = true;
        }

        /// <summary>Closes the workbook (what it holds is gone; the in-memory host writes no file).</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            // The arguments are ignored: nothing is saved and nothing is asked, where Excel saves
            // or prompts as SaveChanges directs.
            if (_application.OnWorkbookBeforeClose(this)) return;
            ((WorkbooksClass)_application.Workbooks).Remove(this);
        }

        internal ApplicationClass App { get { return _application; } }

        internal void Activate(WorksheetClass sheet)
        {
            ActiveSheet = sheet;
            ((WorkbooksClass)_application.Workbooks).Active = this;
        }

        internal WorksheetClass FindSheet(string name)
        {
            return _sheets.Cast<WorksheetClass>().FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SheetsClass : Sheets
    {
        private readonly WorkbookClass _workbook;
        private readonly List<WorksheetClass> _sheets = new List<WorksheetClass>();

        internal SheetsClass(WorkbookClass workbook)
        {
            _workbook = workbook;
        }

        public int Count { get { return _sheets.Count; } }

        /// <summary>By 1-based position or by name.</summary>
        public dynamic this[object Index]
        {
            get
            {
                var name = Index as string;
                // A position out of range throws ArgumentOutOfRangeException here, not Excel's
                // COMException.
                var sheet = name == null ? _sheets[Convert.ToInt32(Index) - 1] : _workbook.FindSheet(name);
                if (sheet == null) throw new COMException("No sheet is named " + name, unchecked((int)0x8002000B));
                return sheet;
            }
        }

        /// <summary>A new sheet ("SheetN") after the last one, or before/after the sheet given; it becomes the active sheet.</summary>
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Count and Type are ignored, so each call adds one worksheet. With neither Before nor
            // After, this stub appends at the end, while Excel inserts before the active sheet.
            int number = _sheets.Count + 1;
            while (_workbook.FindSheet("Sheet" + number) != null) number++;
            var sheet = new WorksheetClass(_workbook, "Sheet" + number);
            int index = Before is WorksheetClass ? _sheets.IndexOf((WorksheetClass)Before)
                : After is WorksheetClass ? _sheets.IndexOf((WorksheetClass)After) + 1
                : _sheets.Count;
            _sheets.Insert(index, sheet);
            _workbook.ActiveSheet = sheet;
            return sheet;
        }

        internal int IndexOf(WorksheetClass sheet)
        {
            return _sheets.IndexOf(sheet);
        }

        public IEnumerator GetEnumerator()
        {
            return _sheets.GetEnumerator();
        }
    }

    public class StylesClass : Styles
    {
        private readonly List<Style> _styles;

        internal StylesClass(params string[] names)
        {
            _styles = names.Select(n => (Style)new StyleClass(n)).ToList();
        }

        internal Style Find(string name)
        {
            return _styles.FirstOrDefault(s => s.Name == name);
        }

        public IEnumerator GetEnumerator()
        {
            return _styles.GetEnumerator();
        }
    }

    public class StyleClass : Style
    {
        internal StyleClass(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
