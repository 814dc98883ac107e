/*
 * Rich text box that keeps a plain string Text dependency property in step with its document in
 * both directions. Edits to the document rebuild Text from every paragraph, using run text and,
 * for embedded UI elements, the Tag of their content control. Setting Text replaces the whole
 * document with that string. The shared IsUpdating flag stops each direction from triggering the
 * other.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CyriRen.Atlas6.Controls.Wizards.FieldPropertiesEditor
{
    public class RichTextBox2 : RichTextBox
    {
        /// <summary>
        /// Each paragraph ends with a newline, so paragraphs "a" and "b" give "a", newline, "b",
        /// newline. Blocks other than paragraphs, and inlines other than runs or UI containers, are
        /// skipped.
        /// </summary>
        private static string GetInlineText(RichTextBox rtb)
        {
            var sb = new StringBuilder();
            foreach (Block block in rtb.Document.Blocks)
            {
                if (block is Paragraph)
                {
                    foreach (Inline inline in ((Paragraph)block).Inlines)
                    {
                        if (inline is InlineUIContainer)
                        {
                            var container = (InlineUIContainer)inline;
                            // Each inline UI container is cast to a ContentControl, and its Tag
                            // supplies the text that stands for the element.
                            var element = (ContentControl)container.Child;
                            var text = element.Tag;
                            sb.Append(text);
                        }
                        else if (inline is Run)
                        {
                            var run = (Run)inline;
                            sb.Append(run.Text);
                        }
                    }
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (IsUpdating) return;
            IsUpdating = true;
            SetValue(TextProperty, GetInlineText(this));
            IsUpdating = false;
        }

        #region appropriation
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        //appropriation plain text
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(RichTextBox2),
                new PropertyMetadata((Sender, e) => ((RichTextBox2)Sender).OnPlainTextChanged(Sender, e)));
        #endregion
        //<<prevent recursion>>
        //set true, when program is in the midst of internal property manipulation
        public bool IsUpdating { get; set; }

        private void OnPlainTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsUpdating) return;
            IsUpdating = true;
            // Setting Text on a range spanning the whole document replaces all content with plain
            // text, and a null value becomes an empty string.
            var textRange = new TextRange(Document.ContentStart, Document.ContentEnd) { Text = e.NewValue as string ?? "" };
            IsUpdating = false;
        }
    }
}
