/*
 * Drives WordEvents over an Application of the in-memory Word. Adding a content control to the
 * active document fires ContentControlAdded with that same control instance. For an edit,
 * UpdateSelection must first record the control's text; RaiseValueChanged then reports that
 * recorded text as the old value and the current text as the new one.
 */
using CyriRen.Atlas6.AddIn.Word;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace AddIns.Tests
{
    /// <summary>
    /// The Word add-in's event wrapper (043's WordEvents) on the in-memory Word: it follows the
    /// content controls of the active document and reports edits made in them.
    /// </summary>
    public class WordEventsTests
    {
        private readonly Application _word = new Application();

        [Fact]
        public void AContentControlAddedToTheActiveDocumentIsReported()
        {
            var events = new WordEvents(_word);
            ContentControl added = null;
            events.ContentControlAdded += (control, inUndoRedo) => added = control;

            object range = _word.ActiveDocument.Range();
            var control = _word.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlRichText, ref range);

            Assert.Same(control, added);
        }

        [Fact]
        public void AnEditOfAContentControlIsReportedWithTheTextBeforeAndAfter()
        {
            var events = new WordEvents(_word);
            object range = _word.ActiveDocument.Range();
            var control = _word.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlRichText, ref range);
            control.Range.Text = "Before";
            // This snapshot must be taken before the edit, since the old value reported later is
            // the text seen here, "Before".
            events.UpdateSelection(control);
            string oldText = null, newText = null;
            events.ValueChanged += (content, oldValue, newValue) => { oldText = oldValue; newText = newValue; };

            control.Range.Text = "After";
            // Raised explicitly after the text is set, so the handler gets both the recorded and
            // the current text.
            events.RaiseValueChanged(control);

            Assert.Equal("Before", oldText);
            Assert.Equal("After", newText);
        }
    }
}
