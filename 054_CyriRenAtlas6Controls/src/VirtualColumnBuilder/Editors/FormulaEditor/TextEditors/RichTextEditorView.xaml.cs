/*
 * Wraps a rich text box, Rtb, as the view for a FormulaTextEditor taken from the DataContext. The
 * constructor binds the copy, cut, paste, undo and redo commands on Rtb to handlers in this class.
 * Those handlers pass the work to the editor's Actions and Service, and they store formula data on
 * the clipboard under the custom "ATLASFORMULA" format, falling back to plain text when pasting.
 * When the data context changes, the view registers itself as the editor's View. GetSelectionRange
 * and SetSelection convert between Rtb text pointers and integer offsets. The file also holds two
 * other controls that only load their XAML.
 */
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Selection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CyriRen.Atlas6.Controls.VirtualColumnBuilder.Editors.FormulaEditor.TextEditors
{
    /// <summary>
    /// Interaction logic for RichTextEditorView.xaml
    /// </summary>
    public partial class RichTextEditorView : UserControl, IFormulaTextEditorView
    {
        #region Dependency Properties

        // Using a DependencyProperty as the backing store for RichTextBoxStyle.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RichTextBoxStyleProperty =
            DependencyProperty.Register("RichTextBoxStyle", typeof(Style), typeof(RichTextEditorView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region Constructor

        public RichTextEditorView()
        {
            this.InitializeComponent();
            // Command bindings placed on Rtb itself route these five commands, when raised inside
            // the box, to the handlers below.
            Rtb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, new ExecutedRoutedEventHandler(this.OnCopy)));
            Rtb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, new ExecutedRoutedEventHandler(this.OnCut)));
            Rtb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, new ExecutedRoutedEventHandler(this.OnUndo)));
            Rtb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, new ExecutedRoutedEventHandler(this.OnRedo)));
            Rtb.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, new ExecutedRoutedEventHandler(OnPaste)));
            // The editor link is made in this handler and not here, because DataContext is
            // normally set after construction.
            DataContextChanged += OnDataContextChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// This returns null when DataContext is not a FormulaTextEditor. Every caller uses ?., so
        /// in that case commands and focus changes do nothing.
        /// </summary>
        FormulaTextEditor GetEditor()
        {
            return DataContext as FormulaTextEditor;
        }

        /// <summary>
        /// This is the CLR wrapper for RichTextBoxStyleProperty, which defaults to null and is
        /// registered with AffectsRender.
        /// </summary>
        public Style RichTextBoxStyle
        {
            get { return (Style)GetValue(RichTextBoxStyleProperty); }
            set { SetValue(RichTextBoxStyleProperty, value); }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The old editor's View is cleared first, so an editor that has been swapped out no longer
        /// refers to this control. The new editor then receives this view and becomes the target of
        /// Rtb's highlighter.
        /// </summary>
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FormulaTextEditor oldEditor = e.OldValue as FormulaTextEditor;
            FormulaTextEditor newEditor = e.NewValue as FormulaTextEditor;
            if (oldEditor != null)
            {
                oldEditor.View = null;
            }
            if (newEditor != null)
            {
                newEditor.View = this;
                Rtb.Highlighter.Editor = newEditor;
            }
        }

        void OnRedo(object sender, ExecutedRoutedEventArgs e)
        {
            // Undo and redo go through the editor's Service, so the history comes from the
            // editor's own records.
            GetEditor()?.Service.Redo();
        }

        void OnUndo(object sender, ExecutedRoutedEventArgs e)
        {
            GetEditor()?.Service.Undo();
        }

        void OnPaste(object sender, ExecutedRoutedEventArgs e)
        {
            Paste();
        }

        void OnCut(object sender, ExecutedRoutedEventArgs e)
        {
            Cut();
        }

        void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            Copy();
        }

        #endregion

        #region Private Methods

        void Cut()
        {
            // Copy has to run before the selection text is cleared. Cleared first, the selection
            // would be empty and there would be nothing left to copy.
            Copy();
            Rtb.Selection.Text = "";
        }

        void Copy()
        {
            // The editor builds the CopyData. The clipboard is written only when both the object
            // and its Data are non-null; otherwise its earlier contents stay as they were.
            CopyData data = GetEditor()?.Actions.Copy();
            if (data != null && data.Data != null)
            {
                Clipboard.SetData("ATLASFORMULA", data);
            }
        }

        void Paste()
        {
            // The app's own format is tried before plain text. When the clipboard holds neither,
            // nothing happens.
            if (Clipboard.ContainsData("ATLASFORMULA"))
            {
                //from app
                CopyData data = Clipboard.GetData("ATLASFORMULA") as CopyData;
                // The as cast gives null if the stored object is not a CopyData, and that null is
                // passed on to Actions.Paste.
                GetEditor()?.Actions.Paste(data);
            }
            else if (Clipboard.ContainsText())
            {
                //from another app or other source
                string text = Clipboard.GetText();
                GetEditor()?.Actions.PasteText(text);
            }
        }

        #endregion

        #region Public Methods

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base call runs first. The editor is told only when focus enters this control or
            // one of its descendants; losing focus sends nothing.
            base.OnIsKeyboardFocusWithinChanged(e);
            if (this.IsKeyboardFocusWithin)
            {
                GetEditor()?.Actions.OnEditorActivated();
            }
        }

        /// <summary>
        /// The selection's start and end pointers become integer offsets through Rtb. For example,
        /// a selection over characters 3 to 7 gives SelectionRange(3, 7), and a bare caret at 5
        /// gives (5, 5).
        /// </summary>
        public SelectionRange GetSelectionRange()
        {
            var startPointer = Rtb.Selection.Start;
            var endPointer = Rtb.Selection.End;

            int startOffSet = Rtb.GetOffsetAtTextPointer(startPointer);
            int endOffSet = Rtb.GetOffsetAtTextPointer(endPointer);

            var selectedString = Rtb.Text.Substring(startOffSet, endOffSet - startOffSet);

            return new SelectionRange(startOffSet, endOffSet);
        }

        public void SetSelection(SelectionRange range)
        {
            TextPointer start;
            TextPointer end;
            int s = range.Start;
            int e = range.End;
            // An empty range such as (5, 5) places the caret by resolving a single pointer with
            // snapToText true. A range such as (2, 6) resolves the start at 2 with snapToText
            // false and the end at 6 with snapToText true.
            if ((e - s) == 0)
            {
                start = end = Rtb.GetTextPointerAtOffset(e, snapToText: true);
            }
            else
            {
                start = Rtb.GetTextPointerAtOffset(s, snapToText: false);
                end = Rtb.GetTextPointerAtOffset(e, snapToText: true);
            }
            // If either offset fails to resolve to a pointer, the selection and the focus are left
            // unchanged.
            if (start != null && end != null)
            {
                var sel = Rtb.Selection;
                sel.Select(start, end);
                // Focus is given after selecting, so the new selection is the one active in the
                // box.
                Rtb.Focus();
                string text = sel.Text;
            }
        }

        #endregion
    }

    /// <summary>
    /// Interaction logic for ValueFormulaEditorView.xaml
    /// </summary>
    public partial class ValueFormulaEditorView : UserControl
    {
        #region Constructor

        /// <summary>
        /// This is a separate partial control declared in the same namespace; it only loads its
        /// XAML.
        /// </summary>
        public ValueFormulaEditorView()
        {
            this.InitializeComponent();
        }

        #endregion
    }

    /// <summary>
    /// Interaction logic for TextFormulaEditorView.xaml
    /// </summary>
    public partial class TextFormulaEditorView : UserControl
    {
        #region Constructor

        /// <summary>
        /// This is a separate partial control that only loads its XAML.
        /// </summary>
        public TextFormulaEditorView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
