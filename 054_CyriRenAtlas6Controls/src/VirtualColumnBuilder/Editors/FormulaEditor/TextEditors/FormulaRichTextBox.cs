using System.Windows.Documents;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.Wizards.FieldPropertiesEditor;

namespace CyriRen.Atlas6.Controls.VirtualColumnBuilder.Editors.FormulaEditor.TextEditors
{
    /// <summary>
    /// The formula text box of a formula editor view: plain text (RichTextBox2's Text) with
    /// positions counted in characters of that text, and the highlighter that knows which editor
    /// the text belongs to.
    /// </summary>
    public class FormulaRichTextBox : RichTextBox2
    {
        public FormulaRichTextBox()
        {
            Highlighter = new FormulaHighlighter();
        }

        public FormulaHighlighter Highlighter { get; private set; }

        /// <summary>
        /// The number of text characters before the pointer.
        /// </summary>
        public int GetOffsetAtTextPointer(TextPointer pointer)
        {
            var offset = 0;
            var position = Document.ContentStart;
            while (position != null && position.CompareTo(pointer) < 0)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    var length = position.GetTextRunLength(LogicalDirection.Forward);
                    var end = position.GetPositionAtOffset(length);
                    if (end.CompareTo(pointer) >= 0)
                        return offset + position.GetOffsetToPosition(pointer);
                    offset += length;
                }
                position = position.GetNextContextPosition(LogicalDirection.Forward);
            }
            return offset;
        }

        /// <summary>
        /// The pointer after the given number of text characters; past the text it is the end of
        /// the text when snapping to text, else null.
        /// </summary>
        public TextPointer GetTextPointerAtOffset(int offset, bool snapToText)
        {
            var count = 0;
            TextPointer last = null;
            var position = Document.ContentStart;
            while (position != null)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    var length = position.GetTextRunLength(LogicalDirection.Forward);
                    if (count + length >= offset)
                        return position.GetPositionAtOffset(offset - count);
                    count += length;
                    last = position.GetPositionAtOffset(length);
                }
                position = position.GetNextContextPosition(LogicalDirection.Forward);
            }
            return snapToText ? (last ?? Document.ContentStart.GetInsertionPosition(LogicalDirection.Forward)) : null;
        }
    }

    /// <summary>
    /// Holds the formula editor whose text the box shows.
    /// </summary>
    public class FormulaHighlighter
    {
        public FormulaTextEditor Editor { get; set; }
    }
}
