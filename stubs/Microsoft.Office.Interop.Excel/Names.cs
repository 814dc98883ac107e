// Stand-in for the Excel primary interop assembly: a workbook's defined names, each referring to
// cells by a formula such as "=Sheet1!$A$1:$B$2".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public interface Names : IEnumerable
    {
        int Count { get; }
        Name Item(object Index = null, object IndexLocal = null, object RefersTo = null);
        Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null);
    }

    public interface Name
    {
        string Name { get; set; }
        string NameLocal { get; }
        dynamic RefersTo { get; }
        dynamic RefersToR1C1 { get; set; }
        Range RefersToRange { get; }
        void Delete();
    }

    public class NamesClass : Names
    {
        private readonly WorkbookClass _workbook;
        private readonly List<NameClass> _names = new List<NameClass>();

        internal NamesClass(WorkbookClass workbook)
        {
            _workbook = workbook;
        }

        public int Count { get { return _names.Count; } }

        /// <summary>By 1-based position, or by name.</summary>
        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            // The RefersTo argument is ignored in this stub, whereas Excel can look a name up by
            // what it refers to.
            var name = CellAddress.IsMissing(Index) ? Find(Convert.ToString(IndexLocal)) : Index is string ? Find((string)Index) : _names[Convert.ToInt32(Index) - 1];
            if (name == null) throw new COMException("No such name.", unchecked((int)0x800A03EC));
            return name;
        }

        /// <summary>Defines the name (or redefines it) as referring to a range or to a "=..." reference.</summary>
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            // RefersToR1C1, RefersToR1C1Local, Visible, MacroType, ShortcutKey and the category
            // arguments are ignored in this stub, whereas Excel honors them; for instance, Excel
            // can define the name from an R1C1 reference.
            string text = Convert.ToString(CellAddress.IsMissing(Name) ? NameLocal : Name, CultureInfo.InvariantCulture);
            var range = RefersTo as RangeClass;
            string refersTo = range != null
                ? "=" + CellAddress.SheetPrefix(range.Sheet.Name) + range.get_Address()
                : Convert.ToString(CellAddress.IsMissing(RefersTo) ? RefersToLocal : RefersTo, CultureInfo.InvariantCulture);
            var name = Find(text);
            if (name == null)
            {
                name = new NameClass(_workbook, this, text);
                _names.Add(name);
            }
            name.RefersTo = refersTo;
            return name;
        }

        internal void Remove(NameClass name)
        {
            _names.Remove(name);
        }

        internal NameClass Find(string name)
        {
            return _names.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return _names.GetEnumerator();
        }
    }

    public class NameClass : Name
    {
        private readonly WorkbookClass _workbook;
        private readonly NamesClass _names;

        internal NameClass(WorkbookClass workbook, NamesClass names, string name)
        {
            _workbook = workbook;
            _names = names;
            Name = name;
        }

        public string Name { get; set; }
        public string NameLocal { get { return Name; } }
        public dynamic RefersTo { get; internal set; }

        /// <summary>What the name refers to with its cell references in R1C1 style (all absolute, as a name's are).</summary>
        public dynamic RefersToR1C1
        {
            get { return CellAddress.ToR1C1((string)RefersTo, 1, 1); }
            set { RefersTo = CellAddress.FromR1C1((string)value, 1, 1); }
        }

        public void Delete()
        {
            _names.Remove(this);
        }

        /// <summary>The cells the name refers to; Excel raises an error when it refers to no cells (e.g. "=#REF!").</summary>
        public Range RefersToRange
        {
            get
            {
                var range = TryRange();
                if (range == null) throw new COMException("The name " + Name + " refers to no cells.", unchecked((int)0x800A03EC));
                return range;
            }
        }

        internal RangeClass TryRange()
        {
            string text = (string)RefersTo;
            if (text == null || text.IndexOf('!') < 0) return null;
            try
            {
                return CellAddress.Resolve((WorksheetClass)_workbook.ActiveSheet, text);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
