// Stand-in for the Word primary interop assembly: a range (Start..End) of a document's text, which
// moves with edits before and in it as Word's live ranges do, with its paragraphs, tables, style,
// find-and-replace and conversion to a table; and the selection.
// The selection keeps the formatting set on it; the text holds none (the in-memory host lays out nothing, so
// everything is on page 1).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("733F609D-77E8-5E4F-ADC2-EDEA7FF7D6A0")]
    public interface Range
    {
        string Text { get; set; }
        int Start { get; set; }
        int End { get; set; }
        Document Document { get; }
        Range Duplicate { get; }
        dynamic Style { get; set; }
        void set_Style([In] ref object prop);
        Font Font { get; }
        ParagraphFormat ParagraphFormat { get; }
        Tables TopLevelTables { get; }
        Paragraphs Paragraphs { get; }
        Find Find { get; }
        bool SpellingChecked { get; set; }
        bool GrammarChecked { get; set; }

        /// <summary>Word's indexed property Information[Type].</summary>
        IndexedInformation Information { get; }

        void SetRange(int Start, int End);
        void InsertAfter(string Text);
        void PasteAndFormat(WdRecoveryType Type);
        void InsertParagraphAfter();
        void InsertParagraph();
        void Select();
        bool InRange(Range Range);
        int Delete([Optional] ref object Unit, [Optional] ref object Count);
        Table ConvertToTable([Optional] ref object Separator, [Optional] ref object NumRows, [Optional] ref object NumColumns, [Optional] ref object InitialColumnWidth,
            [Optional] ref object Format, [Optional] ref object ApplyBorders, [Optional] ref object ApplyShading, [Optional] ref object ApplyFont, [Optional] ref object ApplyColor,
            [Optional] ref object ApplyHeadingRows, [Optional] ref object ApplyLastRow, [Optional] ref object ApplyFirstColumn, [Optional] ref object ApplyLastColumn,
            [Optional] ref object AutoFit, [Optional] ref object AutoFitBehavior, [Optional] ref object DefaultTableBehavior);
    }

    public interface Paragraphs : IEnumerable
    {
        int Count { get; }
        Paragraph this[int Index] { get; }
    }

    public interface Paragraph
    {
        Range Range { get; }
    }

    public interface ParagraphFormat
    {
        WdParagraphAlignment Alignment { get; set; }
    }

    public interface Font
    {
        int Bold { get; set; }
        int Italic { get; set; }
        dynamic Underline { get; set; }
        dynamic Color { get; set; }
        string Name { get; set; }
        float Size { get; set; }
    }

    [ComImport, Guid("6ADF7982-C77A-5097-869B-EECEDCF99085")]
    public interface Find
    {
        string Text { get; set; }
        Replacement Replacement { get; }
        bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord, [Optional] ref object MatchWildcards,
            [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms, [Optional] ref object Forward, [Optional] ref object Wrap, [Optional] ref object Format,
            [Optional] ref object ReplaceWith, [Optional] ref object Replace, [Optional] ref object MatchKashida, [Optional] ref object MatchDiacritics,
            [Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl);
    }

    public interface Replacement
    {
        string Text { get; set; }
    }

    public interface Selection
    {
        Range Range { get; }
        Tables Tables { get; }
        Rows Rows { get; }
        Cells Cells { get; }
        ContentControl ParentContentControl { get; }
        ParagraphFormat ParagraphFormat { get; }
        Font Font { get; }
        void InsertAfter(string Text);
        void ClearFormatting();
    }

    /// <summary>Stands in for Word's indexed property Range.Information[Type].</summary>
    public sealed class IndexedInformation
    {
        public dynamic this[WdInformation Type]
        {
            get { return 1; }
        }
    }

    public class RangeClass : Range
    {
        private readonly DocumentClass _document;
        private readonly TextSpan _span;

        internal RangeClass(DocumentClass document, int start, int end)
        {
            _document = document;
            _span = document.Track(new TextSpan { Start = start, End = end });
        }

        /// <summary>
        /// Both setters store the value as given, so Start may pass End; Word instead moves End up
        /// to a Start set past it, and Start down to an End set before it.
        /// </summary>
        public int Start { get { return _span.Start; } set { _span.Start = value; } }
        public int End { get { return _span.End; } set { _span.End = value; } }
        public Document Document { get { return _document; } }
        public Range Duplicate { get { return new RangeClass(_document, Start, End); } }
        public bool SpellingChecked { get; set; }
        public bool GrammarChecked { get; set; }
        public IndexedInformation Information { get; } = new IndexedInformation();
        public Find Find { get { return new FindClass(this); } }

        /// <summary>The text; setting it replaces the range's text (a table cell keeps its end mark) and the range then spans the new text.</summary>
        public string Text
        {
            get { return _document.Text(Start, End); }
            set
            {
                int end = _document.Text(End - 2, End) == "\r\a" && _document.Tables.Any(t => t.Start <= Start && End <= t.End) ? End - 2 : End;
                _document.Edit(Start, end, value);
            }
        }

        /// <summary>The style of the paragraphs (by name, or a built-in style); "Normal" until set.</summary>
        public dynamic Style
        {
            get { return _document.StyleAt(Start); }
            // A built-in style is stored under its enum name, so wdStyleNormal reads back as
            // "wdStyleNormal", and the getter gives a string where Word gives a Style object; the
            // style covers just Start..End, not whole paragraphs.
            set { _document.SetStyle(Start, End, value is WdBuiltinStyle ? ((WdBuiltinStyle)value).ToString() : Convert.ToString(value)); }
        }

        public void set_Style([In] ref object prop)
        {
            Style = prop;
        }

        /// <summary>The in-memory host keeps no character or paragraph formatting on the text: a range reports Word's defaults.</summary>
        public Font Font { get { return new FontClass(); } }
        /// <summary>
        /// Each read makes a new object, so an Alignment set through it is dropped; in Word it
        /// aligns the range's paragraphs.
        /// </summary>
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormatClass(); } }

        public Tables TopLevelTables
        {
            get { return new TablesClass(_document.Tables.Where(t => t.Start < Math.Max(End, Start + 1) && t.End > Start).OrderBy(t => t.Start).ToList()); }
        }

        /// <summary>The paragraphs the range touches, each ending with "\r".</summary>
        public Paragraphs Paragraphs
        {
            get
            {
                var paragraphs = new List<Paragraph>();
                int start = Start;
                while (start < Math.Max(End, Start + 1) && start < _document.Length)
                {
                    int mark = _document.Text(start, _document.Length).IndexOf('\r');
                    int end = mark < 0 ? _document.Length : start + mark + 1;
                    paragraphs.Add(new ParagraphClass(new RangeClass(_document, start, end)));
                    start = end;
                }
                return new ParagraphsClass(paragraphs);
            }
        }

        public void SetRange(int Start, int End)
        {
            this.Start = Start;
            this.End = End;
        }

        public void InsertAfter(string Text)
        {
            _document.Edit(End, End, Text);
        }

        /// <summary>
        /// Puts the system clipboard's text (lines as paragraphs) in place of the range, which then
        /// spans it; the document's last paragraph mark stays, as in Word.
        /// </summary>
        public void PasteAndFormat(WdRecoveryType Type)
        {
            // Only the clipboard's plain text is pasted and Type is ignored, where Word pastes the
            // formatted content as Type directs.
            string text = null;
            try
            {
                if (System.Windows.Forms.Clipboard.ContainsText()) text = System.Windows.Forms.Clipboard.GetText();
            }
            catch (Exception)
            {
                // No system clipboard to read (no desktop session).
            }
            if (text == null) throw new COMException("The clipboard is empty.", unchecked((int)0x800A1066));

            text = text.Replace("\r\n", "\r").Replace('\n', '\r');
            int end = Math.Max(Start, Math.Min(End, _document.Length - 1));
            _document.Edit(Start, end, text);
            End = Start + text.Length;
        }

        public void InsertParagraphAfter()
        {
            InsertAfter("\r");
        }

        public void InsertParagraph()
        {
            Text = "\r";
        }

        public void Select()
        {
            _document.SelectionOf.Start = Start;
            _document.SelectionOf.End = End;
        }

        public bool InRange(Range Range)
        {
            return Range.Document == Document && Range.Start <= Start && End <= Range.End;
        }

        public int Delete([Optional] ref object Unit, [Optional] ref object Count)
        {
            // Unit and Count are ignored, and a collapsed range deletes nothing and gives 0; Word
            // then deletes the next character, or Count units.
            int deleted = End - Start;
            Text = string.Empty;
            return deleted;
        }

        /// <summary>
        /// Turns the range's paragraphs into a table: each paragraph's text split into cells by the
        /// separator (tabs by default), wrapped into rows of NumColumns cells (without NumColumns, each
        /// paragraph is a row and the widest gives the columns).
        /// </summary>
        public Table ConvertToTable([Optional] ref object Separator, [Optional] ref object NumRows, [Optional] ref object NumColumns, [Optional] ref object InitialColumnWidth,
            [Optional] ref object Format, [Optional] ref object ApplyBorders, [Optional] ref object ApplyShading, [Optional] ref object ApplyFont, [Optional] ref object ApplyColor,
            [Optional] ref object ApplyHeadingRows, [Optional] ref object ApplyLastRow, [Optional] ref object ApplyFirstColumn, [Optional] ref object ApplyLastColumn,
            [Optional] ref object AutoFit, [Optional] ref object AutoFitBehavior, [Optional] ref object DefaultTableBehavior)
        {
            var separator = DocumentClass.IsMissing(Separator) ? WdTableFieldSeparator.wdSeparateByTabs : (WdTableFieldSeparator)Convert.ToInt32(Separator);
            string text = Text.EndsWith("\r") ? Text.Substring(0, Text.Length - 1) : Text;
            // Only tabs and commas split a paragraph; wdSeparateByDefaultListSeparator leaves it
            // whole, and with wdSeparateByParagraphs three paragraphs and NumColumns 3 give three
            // rows of one filled cell each, where Word puts them in one row.
            var rows = text.Split('\r').Select(line =>
                separator == WdTableFieldSeparator.wdSeparateByTabs ? line.Split('\t') :
                separator == WdTableFieldSeparator.wdSeparateByCommas ? line.Split(',') : new[] { line }).ToList();
            // NumRows, InitialColumnWidth, Format, the AutoFit arguments, DefaultTableBehavior and
            // every Apply flag but ApplyHeadingRows are ignored.
            int columns = DocumentClass.IsMissing(NumColumns) ? rows.Max(r => r.Length) : Convert.ToInt32(NumColumns);
            rows = rows.SelectMany(r => Enumerable.Range(0, Math.Max(1, (r.Length + columns - 1) / columns)).Select(i => r.Skip(i * columns).ToArray())).ToList();
            var table = new StringBuilder();
            foreach (var row in rows)
            {
                for (int c = 0; c < columns; c++) table.Append(c < row.Length ? row[c] : string.Empty).Append("\r\a");
                table.Append("\r\a");
            }
            _document.Edit(Start, End, table.ToString());
            End = Start + table.Length;
            var result = _document.Track(new TableClass(_document, columns) { Start = Start, End = End });
            result.ApplyStyleHeadingRows = DocumentClass.IsMissing(ApplyHeadingRows) || Convert.ToBoolean(ApplyHeadingRows);
            _document.Tables.Add(result);
            return result;
        }
    }

    public class ParagraphsClass : Paragraphs
    {
        private readonly List<Paragraph> _paragraphs;

        internal ParagraphsClass(List<Paragraph> paragraphs)
        {
            _paragraphs = paragraphs;
        }

        public int Count { get { return _paragraphs.Count; } }
        public Paragraph this[int Index] { get { return _paragraphs[Index - 1]; } }

        public IEnumerator GetEnumerator()
        {
            return _paragraphs.GetEnumerator();
        }
    }

    public class ParagraphClass : Paragraph
    {
        internal ParagraphClass(Range range)
        {
            Range = range;
        }

        public Range Range { get; }
    }

    public class FindClass : Find
    {
        private readonly RangeClass _range;

        internal FindClass(RangeClass range)
        {
            _range = range;
        }

        public string Text { get; set; } = string.Empty;
        public Replacement Replacement { get; } = new ReplacementClass();

        /// <summary>
        /// Finds the text in the range (^p is a paragraph mark, ^t a tab) and, with Replace, puts
        /// the replacement in place of the first (wdReplaceOne) or every (wdReplaceAll) match.
        /// </summary>
        public bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord, [Optional] ref object MatchWildcards,
            [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms, [Optional] ref object Forward, [Optional] ref object Wrap, [Optional] ref object Format,
            [Optional] ref object ReplaceWith, [Optional] ref object Replace, [Optional] ref object MatchKashida, [Optional] ref object MatchDiacritics,
            [Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl)
        {
            string what = Special(DocumentClass.IsMissing(FindText) ? Text : Convert.ToString(FindText));
            string with = Special(DocumentClass.IsMissing(ReplaceWith) ? Replacement.Text : Convert.ToString(ReplaceWith));
            var replace = DocumentClass.IsMissing(Replace) ? WdReplace.wdReplaceNone : (WdReplace)Convert.ToInt32(Replace);
            if (string.IsNullOrEmpty(what)) return false;
            // The search is always ordinal and case-sensitive, and MatchCase, MatchWholeWord,
            // MatchWildcards, Forward, Wrap and Format are ignored; Word matches regardless of
            // case unless MatchCase is true.
            int found = _range.Text.IndexOf(what, StringComparison.Ordinal);
            if (found < 0) return false;
            // A find without replacing leaves the range as it was; in Word a successful find moves
            // the range onto the found text.
            if (replace == WdReplace.wdReplaceNone) return true;
            string text = _range.Text;
            _range.Text = replace == WdReplace.wdReplaceAll ? text.Replace(what, with) : text.Substring(0, found) + with + text.Substring(found + what.Length);
            return true;
        }

        private static string Special(string text)
        {
            // Only ^p and ^t are translated; Word's other special codes, such as ^l or ^^, are
            // searched for literally here.
            return (text ?? string.Empty).Replace("^p", "\r").Replace("^t", "\t");
        }
    }

    public class ReplacementClass : Replacement
    {
        public string Text { get; set; } = string.Empty;
    }

    public class ParagraphFormatClass : ParagraphFormat
    {
        public WdParagraphAlignment Alignment { get; set; }
    }

    public class FontClass : Font
    {
        public int Bold { get; set; }
        public int Italic { get; set; }
        public dynamic Underline { get; set; } = 0;
        public dynamic Color { get; set; } = -16777216;
        public string Name { get; set; } = "Calibri";
        public float Size { get; set; } = 11;
    }

    public class SelectionClass : Selection
    {
        private readonly DocumentClass _document;

        internal SelectionClass(DocumentClass document)
        {
            _document = document;
        }

        /// <summary>
        /// Plain numbers, not tracked spans, so the selection stays put when text before it is
        /// edited; Word's selection moves with the text.
        /// </summary>
        internal int Start { get; set; }
        internal int End { get; set; }

        public Range Range { get { return new RangeClass(_document, Start, End); } }
        public Tables Tables { get { return Range.TopLevelTables; } }
        public ParagraphFormat ParagraphFormat { get; private set; } = new ParagraphFormatClass();
        public Font Font { get; private set; } = new FontClass();

        /// <summary>The table cells the selection touches.</summary>
        public Cells Cells
        {
            get
            {
                return new CellsClass(_document.Tables.SelectMany(t => t.AllCells())
                    .Where(c => c.Start < Math.Max(End, Start + 1) && c.End > Start).Cast<Cell>().ToList());
            }
        }

        public Rows Rows
        {
            get
            {
                return new RowsClass(Cells.Cast<CellClass>().Select(c => c.Row).Cast<RowClass>()
                    .GroupBy(r => Tuple.Create(r.Table, r.Index)).Select(g => (Row)g.First()).ToList());
            }
        }

        /// <summary>The innermost content control holding the start of the selection.</summary>
        public ContentControl ParentContentControl
        {
            get
            {
                return _document.ContentControls.Cast<ContentControlClass>()
                    .Where(c => c.Start <= Start && Start <= c.End).OrderBy(c => c.End - c.Start).FirstOrDefault();
            }
        }

        /// <summary>Adds the text after the selection, which then takes it in.</summary>
        public void InsertAfter(string Text)
        {
            _document.Edit(End, End, Text);
            End += Text.Length;
        }

        public void ClearFormatting()
        {
            ParagraphFormat = new ParagraphFormatClass();
            Font = new FontClass();
        }
    }
}
