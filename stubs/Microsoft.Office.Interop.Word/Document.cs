// Stand-in for the Word primary interop assembly: a document. Its text (the main story) is held in
// memory as one string, with "\r" ending each paragraph; content controls, tables, hyperlinks and
// ranges are spans of that text, which move with every edit before them. A table's text is its cells,
// each ending with "\r\a", and each row ends with a further "\r\a", as Word gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("DD62B6AD-51A7-57FE-8A6C-4239DF7D4BB0")]
    public interface _Document
    {
        string Name { get; }
        Application Application { get; }
        ContentControls ContentControls { get; }
        Hyperlinks Hyperlinks { get; }
        CustomXMLParts CustomXMLParts { get; }
        Characters Characters { get; }
        Range Range([Optional] ref object Start, [Optional] ref object End);
    }

    public interface Document : _Document, DocumentEvents2_Event
    {
    }

    [ComImport, Guid("B7BD7D8F-76E5-557D-95CD-718D5392270E")]
    public interface Hyperlinks
    {
        int Count { get; }
        Hyperlink Add(object Anchor, [Optional] ref object Address, [Optional] ref object SubAddress, [Optional] ref object ScreenTip, [Optional] ref object TextToDisplay, [Optional] ref object Target);
    }

    public interface Hyperlink
    {
        string Address { get; }
        Range Range { get; }
    }

    public interface Characters
    {
        int Count { get; }
    }

    public class CharactersClass : Characters
    {
        private readonly DocumentClass _document;

        internal CharactersClass(DocumentClass document)
        {
            _document = document;
        }

        /// <summary>The characters of the main story, its last paragraph mark included (1 for a blank document).</summary>
        public int Count { get { return _document.Length; } }
    }

    /// <summary>The in-memory host's span of a document's text, which moves with edits before it.</summary>
    public class TextSpan
    {
        internal TextSpan()
        {
        }

        internal int Start, End;
    }

    public partial class DocumentClass : Document
    {
        private readonly StringBuilder _story = new StringBuilder("\r");
        private readonly List<TextSpan> _spans = new List<TextSpan>();

        internal DocumentClass(ApplicationClass application, string name)
        {
            App = application;
            Name = name;
            ContentControls = new ContentControlsClass(this);
            Hyperlinks = new HyperlinksClass(this);
            SelectionOf = new SelectionClass(this);
        }

        internal ApplicationClass App { get; }
        internal SelectionClass SelectionOf { get; }
        internal List<TableClass> Tables { get; } = new List<TableClass>();

        public string Name { get; }
        public Application Application { get { return App; } }
        public ContentControls ContentControls { get; }
        public Hyperlinks Hyperlinks { get; }
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLPartsClass();
        public Characters Characters { get { return new CharactersClass(this); } }

        /// <summary>The text from Start to End (the whole story when they are left out).</summary>
        public Range Range([Optional] ref object Start, [Optional] ref object End)
        {
            int start = IsMissing(Start) ? 0 : Convert.ToInt32(Start);
            int end = IsMissing(End) ? _story.Length : Convert.ToInt32(End);
            return new RangeClass(this, start, end);
        }

        internal int Length { get { return _story.Length; } }

        internal string Text(int start, int end)
        {
            start = Math.Max(0, Math.Min(start, _story.Length));
            end = Math.Max(start, Math.Min(end, _story.Length));
            return _story.ToString(start, end - start);
        }

        /// <summary>Puts text in place of start..end; spans after the edit move, a span ending at it grows or shrinks.</summary>
        internal void Edit(int start, int end, string text)
        {
            _story.Remove(start, end - start).Insert(start, text ?? string.Empty);
            int delta = (text ?? string.Empty).Length - (end - start);
            foreach (var span in _spans)
            {
                if (span.Start >= end && span.Start > start) span.Start += delta;
                else if (span.Start > start) span.Start = start;
                if (span.End >= end) span.End += delta;
                else if (span.End > start) span.End = start + (text ?? string.Empty).Length;
            }
        }

        internal T Track<T>(T span) where T : TextSpan
        {
            _spans.Add(span);
            return span;
        }

        internal void Forget(TextSpan span)
        {
            _spans.Remove(span);
        }

        private readonly List<KeyValuePair<TextSpan, string>> _styles = new List<KeyValuePair<TextSpan, string>>();

        internal string StyleAt(int position)
        {
            var styled = _styles.LastOrDefault(s => s.Key.Start <= position && position < Math.Max(s.Key.End, s.Key.Start + 1));
            return styled.Key == null ? "Normal" : styled.Value;
        }

        internal void SetStyle(int start, int end, string style)
        {
            _styles.Add(new KeyValuePair<TextSpan, string>(Track(new TextSpan { Start = start, End = end }), style));
        }

        internal static bool IsMissing(object value)
        {
            return value == null || value is System.Reflection.Missing;
        }
    }

    public class HyperlinksClass : Hyperlinks
    {
        private readonly DocumentClass _document;
        private readonly List<HyperlinkClass> _links = new List<HyperlinkClass>();

        internal HyperlinksClass(DocumentClass document)
        {
            _document = document;
        }

        public int Count { get { return _links.Count; } }

        /// <summary>Links the anchor's text (replaced by TextToDisplay when given) to the address.</summary>
        public Hyperlink Add(object Anchor, [Optional] ref object Address, [Optional] ref object SubAddress, [Optional] ref object ScreenTip, [Optional] ref object TextToDisplay, [Optional] ref object Target)
        {
            var range = (RangeClass)Anchor;
            if (!DocumentClass.IsMissing(TextToDisplay)) range.Text = Convert.ToString(TextToDisplay);
            var link = _document.Track(new HyperlinkClass(_document, Convert.ToString(Address)) { Start = range.Start, End = range.End });
            _links.Add(link);
            return link;
        }
    }

    public class HyperlinkClass : TextSpan, Hyperlink
    {
        private readonly DocumentClass _document;

        internal HyperlinkClass(DocumentClass document, string address)
        {
            _document = document;
            Address = address;
        }

        public string Address { get; }
        public Range Range { get { return new RangeClass(_document, Start, End); } }
    }
}
