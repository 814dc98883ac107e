// Stand-in for Telerik UI for WPF rich text editor (Telerik.Windows.Controls.RichTextBox): the editor
// on WPF's RichTextBox. Formatting calls apply to the selection through WPF's editing commands and
// TextSelection; the commands report the formatting of each new selection.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.RichTextBoxCommands;
using Telerik.Windows.Documents.UI;

namespace Telerik.Windows.Controls
{
    public class RadRichTextBox : RichTextBox
    {
        public RadRichTextBox()
        {
            Commands = new CommandsCollection(this);
            IsDocumentEnabled = true;
        }

        public CommandsCollection Commands { get; private set; }

        /// <summary>
        /// These three flags are only stored here and show no mini toolbar or context menu, unlike
        /// Telerik's editor.
        /// </summary>
        public bool IsSelectionMiniToolBarEnabled { get; set; }

        public bool IsImageMiniToolBarEnabled { get; set; }

        public bool IsContextMenuEnabled { get; set; }

        /// <summary>
        /// Never read in this stub, so it does not govern how hyperlinks are followed as it does in
        /// Telerik.
        /// </summary>
        public HyperlinkNavigationMode HyperlinkNavigationMode { get; set; }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Commands.UpdateStates();
        }

        public void ToggleBold()
        {
            Commands.ToggleBoldCommand.Execute();
        }

        public void ToggleItalic()
        {
            Commands.ToggleItalicCommand.Execute();
        }

        public void ToggleUnderline()
        {
            Commands.ToggleUnderlineCommand.Execute();
        }

        public void ChangeTextForeColor(Color color)
        {
            Selection.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(color));
        }

        public void ChangeFontSize(double size)
        {
            Selection.ApplyPropertyValue(TextElement.FontSizeProperty, size);
            Commands.UpdateStates();
        }

        public void ChangeFontFamily(FontFamily fontFamily)
        {
            Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, fontFamily);
            Commands.UpdateStates();
        }

        public void ChangeTextAlignment(RadTextAlignment alignment)
        {
            Selection.ApplyPropertyValue(Block.TextAlignmentProperty, (TextAlignment)Enum.Parse(typeof(TextAlignment), alignment.ToString()));
            Commands.UpdateStates();
        }

        public void IncrementParagraphLeftIndent()
        {
            EditingCommands.IncreaseIndentation.Execute(null, this);
        }

        public void DecrementParagraphLeftIndent()
        {
            EditingCommands.DecreaseIndentation.Execute(null, this);
        }

        public void InsertImage(Stream imageStream, string extension)
        {
            var bitmap = new BitmapImage();
            using (imageStream)
            {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = imageStream;
                bitmap.EndInit();
            }
            new InlineUIContainer(new Image { Source = bitmap, Width = bitmap.Width, Height = bitmap.Height }, CaretPosition);
        }
    }
}
