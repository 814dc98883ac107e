// Stand-in for Telerik UI for WPF rich text editor (Telerik.Windows.Documents.RichTextBoxCommands):
// the editor's commands. Each runs WPF's editing command of the same job on the editor; the toggle,
// font and alignment commands report when the selection's formatting changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.UI.Extensibility;

namespace Telerik.Windows.Documents.RichTextBoxCommands
{
    public class RichTextBoxCommandBase : ICommand
    {
        private readonly Action _execute;

        public RichTextBoxCommandBase(RadRichTextBox owner, Action execute)
        {
            Owner = owner;
            _execute = execute;
            Enabled = true;
        }

        public event EventHandler CanExecuteChanged;

        protected RadRichTextBox Owner { get; private set; }

        public bool Enabled { get; set; }

        public bool CanExecute(object parameter)
        {
            return Enabled && _execute != null;
        }

        public void Execute()
        {
            Execute(null);
        }

        /// <summary>
        /// The parameter is ignored in this stub, while Telerik's commands take it as their
        /// argument, such as the new size for the font size command.
        /// </summary>
        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
                Owner.Commands.UpdateStates();
            }
        }
    }

    public class ToggleCommandBase : RichTextBoxCommandBase
    {
        private readonly Func<bool> _read;
        private bool _state;

        public ToggleCommandBase(RadRichTextBox owner, RoutedCommand command, Func<bool> read)
            : base(owner, () => command.Execute(null, owner))
        {
            _read = read;
        }

        public event EventHandler<StylePropertyChangedEventArgs<bool>> ToggleStateChanged;

        internal void Update()
        {
            var state = _read();
            if (state == _state)
                return;
            _state = state;
            var handler = ToggleStateChanged;
            if (handler != null)
                handler(this, new StylePropertyChangedEventArgs<bool>(state));
        }
    }

    public class ChangeFontFamilyCommand : RichTextBoxCommandBase
    {
        private FontFamily _value;

        /// <summary>
        /// This stub builds the command with no action, so CanExecute stays false and Execute does
        /// nothing, whereas Telerik's command applies the font family passed to it to the
        /// selection.
        /// </summary>
        public ChangeFontFamilyCommand(RadRichTextBox owner)
            : base(owner, null)
        {
        }

        public event EventHandler<StylePropertyChangedEventArgs<FontFamily>> FontFamilyChanged;

        internal void Update(FontFamily value)
        {
            if (value == null || Equals(value, _value))
                return;
            _value = value;
            var handler = FontFamilyChanged;
            if (handler != null)
                handler(this, new StylePropertyChangedEventArgs<FontFamily>(value));
        }
    }

    public class ChangeFontSizeCommand : RichTextBoxCommandBase
    {
        private double _value;

        /// <summary>
        /// Executing this does nothing here either, where Telerik's command sets the selection to
        /// the given font size.
        /// </summary>
        public ChangeFontSizeCommand(RadRichTextBox owner)
            : base(owner, null)
        {
        }

        public event EventHandler<StylePropertyChangedEventArgs<double>> FontSizeChanged;

        internal void Update(double? value)
        {
            if (!value.HasValue || value.Value == _value)
                return;
            _value = value.Value;
            var handler = FontSizeChanged;
            if (handler != null)
                handler(this, new StylePropertyChangedEventArgs<double>(_value));
        }
    }

    public class ChangeTextAlignmentCommand : RichTextBoxCommandBase
    {
        private RadTextAlignment? _value;

        /// <summary>
        /// Executing this does nothing in this stub, where Telerik's command applies the given
        /// alignment to the selection's paragraphs.
        /// </summary>
        public ChangeTextAlignmentCommand(RadRichTextBox owner)
            : base(owner, null)
        {
        }

        public event EventHandler<StylePropertyChangedEventArgs<RadTextAlignment?>> TextAlignmentChanged;

        internal void Update(RadTextAlignment? value)
        {
            if (value == _value)
                return;
            _value = value;
            var handler = TextAlignmentChanged;
            if (handler != null)
                handler(this, new StylePropertyChangedEventArgs<RadTextAlignment?>(value));
        }
    }

    public class CommandsCollection
    {
        private readonly RadRichTextBox _owner;

        public CommandsCollection(RadRichTextBox owner)
        {
            _owner = owner;
            SaveCommand = new RichTextBoxCommandBase(owner, () => ApplicationCommands.Save.Execute(null, owner));
            PrintCommand = new RichTextBoxCommandBase(owner, () => ApplicationCommands.Print.Execute(null, owner));
            PrintPreviewCommand = new RichTextBoxCommandBase(owner, () => ApplicationCommands.PrintPreview.Execute(null, owner));
            ToggleBoldCommand = new ToggleCommandBase(owner, EditingCommands.ToggleBold,
                () => Equals(Selected(TextElement.FontWeightProperty), FontWeights.Bold));
            ToggleItalicCommand = new ToggleCommandBase(owner, EditingCommands.ToggleItalic,
                () => Equals(Selected(TextElement.FontStyleProperty), FontStyles.Italic));
            ToggleUnderlineCommand = new ToggleCommandBase(owner, EditingCommands.ToggleUnderline,
                () => Selected(Inline.TextDecorationsProperty) is TextDecorationCollection decorations && decorations.Any(d => d.Location == TextDecorationLocation.Underline));
            ToggleBulletsCommand = new ToggleCommandBase(owner, EditingCommands.ToggleBullets, () => ListMarker() == TextMarkerStyle.Disc);
            ToggleNumberedCommand = new ToggleCommandBase(owner, EditingCommands.ToggleNumbering, () => ListMarker() == TextMarkerStyle.Decimal);
            ChangeFontFamilyCommand = new ChangeFontFamilyCommand(owner);
            ChangeFontSizeCommand = new ChangeFontSizeCommand(owner);
            ChangeTextAlignmentCommand = new ChangeTextAlignmentCommand(owner);
            ShowInsertHyperlinkDialogCommand = new RichTextBoxCommandBase(owner, ShowInsertHyperlinkDialog);
            // With no action this command does nothing here, whereas Telerik's opens its bookmark
            // management dialog.
            ShowManageBookmarksDialogCommand = new RichTextBoxCommandBase(owner, null);
        }

        public RichTextBoxCommandBase SaveCommand { get; private set; }

        public RichTextBoxCommandBase PrintCommand { get; private set; }

        public RichTextBoxCommandBase PrintPreviewCommand { get; private set; }

        public ToggleCommandBase ToggleBoldCommand { get; private set; }

        public ToggleCommandBase ToggleItalicCommand { get; private set; }

        public ToggleCommandBase ToggleUnderlineCommand { get; private set; }

        public ToggleCommandBase ToggleBulletsCommand { get; private set; }

        public ToggleCommandBase ToggleNumberedCommand { get; private set; }

        public ChangeFontFamilyCommand ChangeFontFamilyCommand { get; private set; }

        public ChangeFontSizeCommand ChangeFontSizeCommand { get; private set; }

        public ChangeTextAlignmentCommand ChangeTextAlignmentCommand { get; private set; }

        public RichTextBoxCommandBase ShowInsertHyperlinkDialogCommand { get; private set; }

        public RichTextBoxCommandBase ShowManageBookmarksDialogCommand { get; private set; }

        internal void UpdateStates()
        {
            ToggleBoldCommand.Update();
            ToggleItalicCommand.Update();
            ToggleUnderlineCommand.Update();
            ToggleBulletsCommand.Update();
            ToggleNumberedCommand.Update();
            ChangeFontFamilyCommand.Update(Selected(TextElement.FontFamilyProperty) as FontFamily);
            ChangeFontSizeCommand.Update(Selected(TextElement.FontSizeProperty) as double?);
            var alignment = Selected(Block.TextAlignmentProperty);
            RadTextAlignment parsed;
            ChangeTextAlignmentCommand.Update(alignment is TextAlignment && Enum.TryParse(alignment.ToString(), out parsed) ? parsed : (RadTextAlignment?)null);
        }

        private object Selected(DependencyProperty property)
        {
            return _owner.Selection.GetPropertyValue(property);
        }

        private TextMarkerStyle? ListMarker()
        {
            var paragraph = _owner.Selection.Start.Paragraph;
            var item = paragraph == null ? null : paragraph.Parent as ListItem;
            var list = item == null ? null : item.Parent as List;
            return list == null ? (TextMarkerStyle?)null : list.MarkerStyle;
        }

        private void ShowInsertHyperlinkDialog()
        {
            var dialogType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => typeof(IInsertHyperlinkDialog).IsAssignableFrom(t) && t.IsDefined(typeof(CustomInsertHyperlinkAttribute), false));
            // If no loaded class carries CustomInsertHyperlink, this stub shows nothing, while
            // Telerik falls back to its built-in insert-hyperlink dialog.
            if (dialogType == null)
                return;

            var selection = _owner.Selection;
            var current = selection.Start.Parent as TextElement;
            while (current != null && !(current is Hyperlink))
                current = current.Parent as TextElement;
            var hyperlink = current as Hyperlink;
            var info = hyperlink == null || hyperlink.NavigateUri == null
                ? null
                : new HyperlinkInfo { NavigateUri = hyperlink.NavigateUri.OriginalString, IsAnchor = hyperlink.NavigateUri.OriginalString.StartsWith("#", StringComparison.Ordinal) };

            var dialog = (IInsertHyperlinkDialog)Activator.CreateInstance(dialogType);
            // This stub passes no bookmark names to the dialog, whereas Telerik lists the
            // document's bookmarks.
            dialog.ShowDialog(selection.Text, info, new List<string>(), (text, link) =>
            {
                selection.Text = string.Empty;
                new Hyperlink(new Run(text), selection.Start)
                {
                    NavigateUri = new Uri(link.IsAnchor && !link.NavigateUri.StartsWith("#", StringComparison.Ordinal) ? "#" + link.NavigateUri : link.NavigateUri, UriKind.RelativeOrAbsolute)
                };
            }, () => { }, _owner);
        }
    }
}
