// Stand-in for the Word primary interop assembly: a document's content controls, each a titled
// span of the document's text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("6DB90BDF-2648-54A0-B30E-2B0FB98A6E8F")]
    public interface ContentControls : IEnumerable
    {
        int Count { get; }
        ContentControl Item([In] ref object Index);
        ContentControl Add([Optional] WdContentControlType Type, [Optional] ref object Range);
    }

    [ComImport, Guid("6F5C7C95-0C40-5DF0-8D04-CD53C0853F21")]
    public interface ContentControl
    {
        Range Range { get; }
        string Title { get; set; }
        string Tag { get; set; }
        bool LockContents { get; set; }
        WdContentControlType Type { get; }
        void SetPlaceholderText([Optional] object BuildingBlock, [Optional] object Range, [Optional] object Text);
        void Delete(bool DeleteContents = false);
    }

    public class ContentControlsClass : ContentControls
    {
        private readonly DocumentClass _document;
        private readonly List<ContentControlClass> _controls = new List<ContentControlClass>();

        internal ContentControlsClass(DocumentClass document)
        {
            _document = document;
        }

        private List<ContentControlClass> InOrder { get { return _controls.OrderBy(c => c.Start).ToList(); } }

        public int Count { get { return _controls.Count; } }

        /// <summary>By 1-based position in the document, or by ID.</summary>
        public ContentControl Item([In] ref object Index)
        {
            var id = Index as string;
            var control = id == null ? InOrder[Convert.ToInt32(Index) - 1] : _controls.FirstOrDefault(c => c.ID == id);
            if (control == null) throw new COMException("The requested member of the collection does not exist.", unchecked((int)0x800A1735));
            return control;
        }

        /// <summary>A content control over the range (the selection when none is given).</summary>
        public ContentControl Add([Optional] WdContentControlType Type, [Optional] ref object Range)
        {
            var range = (RangeClass)(DocumentClass.IsMissing(Range) ? _document.SelectionOf.Range : Range);
            var control = _document.Track(new ContentControlClass(_document, this, Type) { Start = range.Start, End = range.End });
            _controls.Add(control);
            _document.OnContentControlAfterAdd(control);
            return control;
        }

        internal void Remove(ContentControlClass control)
        {
            _controls.Remove(control);
            _document.Forget(control);
        }

        public IEnumerator GetEnumerator()
        {
            return InOrder.GetEnumerator();
        }
    }

    public class ContentControlClass : TextSpan, ContentControl
    {
        private static int _lastId = 1000;
        private readonly DocumentClass _document;
        private readonly ContentControlsClass _owner;

        internal ContentControlClass(DocumentClass document, ContentControlsClass owner, WdContentControlType type)
        {
            _document = document;
            _owner = owner;
            Type = type;
            ID = (++_lastId).ToString();
        }

        internal string ID { get; }
        internal string PlaceholderText { get; private set; }

        public Range Range { get { return new RangeClass(_document, Start, End); } }
        public string Title { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// The flag is only stored: edits to the control's text still go through, where Word blocks
        /// editing the contents while it is true.
        /// </summary>
        public bool LockContents { get; set; }
        public WdContentControlType Type { get; }

        /// <summary>The text the control shows while it is empty.</summary>
        public void SetPlaceholderText([Optional] object BuildingBlock, [Optional] object Range, [Optional] object Text)
        {
            // BuildingBlock and Range are ignored and only Text is kept, where Word can also take
            // the placeholder from a building block or a range.
            PlaceholderText = DocumentClass.IsMissing(Text) ? null : Convert.ToString(Text);
        }

        /// <summary>Removes the control, and its text too when DeleteContents.</summary>
        public void Delete(bool DeleteContents = false)
        {
            if (DeleteContents) _document.Edit(Start, End, string.Empty);
            _owner.Remove(this);
        }
    }
}
