/*
 * Hosts a Telerik rich text editor (rtb) and keeps its formatting in two-way sync with the
 * SelectionStyle of an RtfContentViewModel. When the user changes bold, italic, underline, font,
 * size, alignment or lists in the editor, command events write the new value into the view model.
 * When those view model properties change, weak property-changed handlers apply the change back to
 * the editor. Every handler runs through SetStyle, whose flag drops a call made while another is
 * running, so a change echoed from the other side does not bounce back. Handlers are attached on
 * Loaded and on RtfContent changes and detached on Unloaded.
 */
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.RichTextBoxCommands;
using Telerik.Windows.Documents.UI;
using Telerik.Windows.Documents.UI.Extensibility;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    /// <summary>
    /// Interaction logic for RtfContentView.xaml
    /// </summary>
    public partial class RtfContentView : UserControl, IRtfContentView
    {
        #region Private Variables

        /// <summary>
        /// Static counter shared by all instances; each new view takes its current value and then
        /// increments it, so the first view gets 0 and the second gets 1.
        /// </summary>
        private static int i = 0;
        #endregion
        #region Public Properties

        public int Id { get; set; }
        #endregion
        #region Constructor

        public RtfContentView()
        {
            this.Id = i++;
            // Creates rtb from the XAML, so it must run before the lines below that disable the
            // editor's Save, Print and PrintPreview commands.
            this.InitializeComponent();
            // Attaches both sync directions each time the view loads. RegisterContentEvents
            // removes its handlers before adding them, so a view that is loaded again does not get
            // duplicate view model handlers.
            this.Loaded += (object d, RoutedEventArgs e) =>
            {
                RegisterContentEvents(this.RtfContent);
                RegisterViewEvents();
            };
            // Detaches from both the view model's style and the editor commands, so a view that is
            // no longer shown stops reacting to either side.
            this.Unloaded += (object d, RoutedEventArgs e) =>
            {
                UnregisterContentEvents(this.RtfContent);
                UnregisterViewEvents();
            };
            // The preview event fires before the editor handles the click, so the view model's
            // GotFocus runs on every left click inside the view; nothing happens when no content
            // is bound.
            this.PreviewMouseLeftButtonDown += (object d, MouseButtonEventArgs e) =>
            {
                if (this.RtfContent == null)
                    return;

                this.RtfContent.GotFocus();
            };

            ((RichTextBoxCommandBase)this.rtb.Commands.SaveCommand).Enabled = false;
            ((RichTextBoxCommandBase)this.rtb.Commands.PrintCommand).Enabled = false;
            ((RichTextBoxCommandBase)this.rtb.Commands.PrintPreviewCommand).Enabled = false;
        }
        #endregion
        #region Public Dependency Properties

        /// <summary>
        /// Registered with default metadata and no change callback, so setting Xaml triggers
        /// nothing in this class.
        /// </summary>
        public static readonly DependencyProperty XamlProperty =
            DependencyProperty.Register("Xaml", typeof(String), typeof(RtfContentView), new PropertyMetadata());
        public string Xaml
        {
            get { return (string)GetValue(XamlProperty); }
            set { SetValue(XamlProperty, value); }
        }

        /// <summary>
        /// View model whose SelectionStyle is mirrored by the editor; assigning it runs
        /// OnContentChanged through the property's metadata callback.
        /// </summary>
        public RtfContentViewModel RtfContent
        {
            get { return (RtfContentViewModel)this.GetValue(RtfContentProperty); }
            set { this.SetValue(RtfContentProperty, value); }
        }
        /// <summary>
        /// The metadata callback is static, so it casts the sender back to the view and forwards to
        /// the instance method.
        /// </summary>
        public static readonly DependencyProperty RtfContentProperty =
           DependencyProperty.Register("RtfContent", typeof(RtfContentViewModel), typeof(RtfContentView), new PropertyMetadata((sender, e) =>
           {
               ((RtfContentView)sender).OnContentChanged(sender, e);
           }));
        /// <summary>
        /// Detaches from the old view model before attaching to the new one, so only one view model
        /// at a time drives this editor.
        /// </summary>
        private void OnContentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVm = e.OldValue as RtfContentViewModel;
            UnregisterContentEvents(oldVm);

            var newVm = e.NewValue as RtfContentViewModel;
            RegisterContentEvents(newVm);

            // When the new value is null, the editor keeps whatever read-only settings it had
            // before.
            if (newVm != null)
            {
                // A read-only view model turns off the selection and image mini toolbars and the
                // context menu and lets hyperlinks open on a plain click; an editable one requires
                // Ctrl+Click.
                this.rtb.IsSelectionMiniToolBarEnabled = !newVm.IsReadOnly;
                this.rtb.IsImageMiniToolBarEnabled = !newVm.IsReadOnly;
                this.rtb.HyperlinkNavigationMode = newVm.IsReadOnly ? HyperlinkNavigationMode.Click : HyperlinkNavigationMode.CtrlClick;
                this.rtb.IsReadOnly = newVm.IsReadOnly;
                this.rtb.IsContextMenuEnabled = !newVm.IsReadOnly;
            }
        }
        #endregion

        #region View Events

        /// <summary>
        /// Mirrors RegisterViewEvents handler for handler; removing a delegate that was never added
        /// is a no-op, so calling this twice is harmless.
        /// </summary>
        private void UnregisterViewEvents()
        {
            ((ToggleCommandBase)this.rtb.Commands.ToggleBoldCommand).ToggleStateChanged -= this.OnSetBold;
            ((ToggleCommandBase)this.rtb.Commands.ToggleItalicCommand).ToggleStateChanged -= this.OnSetItalic;
            ((ToggleCommandBase)this.rtb.Commands.ToggleUnderlineCommand).ToggleStateChanged -= this.OnSetUnderline;
            this.rtb.Commands.ChangeFontFamilyCommand.FontFamilyChanged -= this.OnFontChanged;
            this.rtb.Commands.ChangeFontSizeCommand.FontSizeChanged -= this.OnFontSizeChanged;
            this.rtb.Commands.ChangeTextAlignmentCommand.TextAlignmentChanged -= this.OnTextAlignmentChanged;
            ((ToggleCommandBase)this.rtb.Commands.ToggleBulletsCommand).ToggleStateChanged -= this.OnToggleBulletsChanged;
            ((ToggleCommandBase)this.rtb.Commands.ToggleNumberedCommand).ToggleStateChanged -= this.OnToggleNumberedChanged;
        }

        /// <summary>
        /// Editor-to-view-model direction: each editor command's state-change event is routed to a
        /// handler that writes into RtfContent.SelectionStyle.
        /// </summary>
        private void RegisterViewEvents()
        {
            ((ToggleCommandBase)this.rtb.Commands.ToggleBoldCommand).ToggleStateChanged += this.OnSetBold;
            ((ToggleCommandBase)this.rtb.Commands.ToggleItalicCommand).ToggleStateChanged += this.OnSetItalic;
            ((ToggleCommandBase)this.rtb.Commands.ToggleUnderlineCommand).ToggleStateChanged += this.OnSetUnderline;
            this.rtb.Commands.ChangeFontFamilyCommand.FontFamilyChanged += this.OnFontChanged;
            this.rtb.Commands.ChangeFontSizeCommand.FontSizeChanged += this.OnFontSizeChanged;
            this.rtb.Commands.ChangeTextAlignmentCommand.TextAlignmentChanged += this.OnTextAlignmentChanged;
            ((ToggleCommandBase)this.rtb.Commands.ToggleBulletsCommand).ToggleStateChanged += this.OnToggleBulletsChanged;
            ((ToggleCommandBase)this.rtb.Commands.ToggleNumberedCommand).ToggleStateChanged += this.OnToggleNumberedChanged;
        }

        /// <summary>
        /// Writes the new value into the view model inside SetStyle. That write raises
        /// PropertyChanged and reaches OnVmIsNumberedChanged, which SetStyle drops because the flag
        /// is still set, so the list is not toggled a second time.
        /// </summary>
        private void OnToggleNumberedChanged(object sender, StylePropertyChangedEventArgs<bool> e)
        {
            this.SetStyle(() =>
            {
                this.RtfContent.SelectionStyle.IsNumbered = e.NewValue;
            });
        }

        private void OnToggleBulletsChanged(object sender, StylePropertyChangedEventArgs<bool> e)
        {
            this.SetStyle(() =>
            {
                this.RtfContent.SelectionStyle.IsBullet = e.NewValue;
            });
        }

        /// <summary>
        /// Converts between the two alignment enums by member name. For example, a RadTextAlignment
        /// of Center becomes the string "Center" and then TextAlignment.Center; a name with no
        /// match falls back to Left.
        /// </summary>
        private void OnTextAlignmentChanged(object sender, StylePropertyChangedEventArgs<RadTextAlignment?> e)
        {

            this.SetStyle(() =>
            {
                // A null alignment leaves the view model's value unchanged.
                if (e.NewValue.HasValue)
                {
                    TextAlignment textAlignment;
                    if (!Enum.TryParse<TextAlignment>(e.NewValue.Value.ToString(), out textAlignment))
                    {
                        textAlignment = TextAlignment.Left;
                    }
                    this.RtfContent.SelectionStyle.TextAlignment = textAlignment;
                }
            });
        }

        private void OnFontSizeChanged(object sender, StylePropertyChangedEventArgs<double> e)
        {
            this.SetStyle(() =>
            {
                this.RtfContent.SelectionStyle.FontSize = e.NewValue;
            });
        }

        /// <summary>
        /// Stores the family in its string form; a null family is ignored.
        /// </summary>
        private void OnFontChanged(object sender, StylePropertyChangedEventArgs<FontFamily> e)
        {
            this.SetStyle(() =>
            {
                if (e.NewValue != null)
                {
                    this.RtfContent.SelectionStyle.FontFamily = e.NewValue.ToString();
                }
            });
        }

        private void OnSetUnderline(object sender, StylePropertyChangedEventArgs<bool> e)
        {
            this.SetStyle(() =>
            {
                this.RtfContent.SelectionStyle.IsUnderline = e.NewValue;
            });
        }

        private void OnSetItalic(object sender, StylePropertyChangedEventArgs<bool> e)
        {
            this.SetStyle(() =>
            {
                this.RtfContent.SelectionStyle.IsItalic = e.NewValue;
            });
        }

        private void OnSetBold(object sender, StylePropertyChangedEventArgs<bool> e)
        {
            this.SetStyle(() =>
            {
                this.RtfContent.SelectionStyle.IsBold = e.NewValue;
            });
        }

        #endregion

        #region ViewModel Events

        /// <summary>
        /// View-model-to-editor direction for one view model; a null view model is ignored.
        /// </summary>
        private void RegisterContentEvents(RtfContentViewModel content)
        {
            if (content != null)
            {
                // Removing first makes repeated calls from Loaded and OnContentChanged leave
                // exactly one handler per property.
                this.UnregisterContentEvents(content);
                var style = content.SelectionStyle;
                // Gives the view model and its style a back reference to this view.
                content.RtfView = this;
                style.RtfView = this;
                // PropertyChangedEventManager holds the handler weakly and filters by name, so
                // only a PropertyChanged for "IsBold" reaches OnVmBoldChanged.
                PropertyChangedEventManager.AddHandler(style, OnVmBoldChanged, GetPropertyName(() => style.IsBold));
                PropertyChangedEventManager.AddHandler(style, OnVmItalicChanged, GetPropertyName(() => style.IsItalic));
                PropertyChangedEventManager.AddHandler(style, OnVmUnderlineChanged, GetPropertyName(() => style.IsUnderline));
                PropertyChangedEventManager.AddHandler(style, OnVmFontFamilyChanged, GetPropertyName(() => style.FontFamily));
                PropertyChangedEventManager.AddHandler(style, OnVmFontSizeChanged, GetPropertyName(() => style.FontSize));
                PropertyChangedEventManager.AddHandler(style, OnVmTextAlignmentChanged, GetPropertyName(() => style.TextAlignment));
                PropertyChangedEventManager.AddHandler(style, OnVmForegroundChanged, GetPropertyName(() => style.Foreground));
                PropertyChangedEventManager.AddHandler(style, OnVmBulletChanged, GetPropertyName(() => style.IsBullet));
                PropertyChangedEventManager.AddHandler(style, OnVmIsNumberedChanged, GetPropertyName(() => style.IsNumbered));
            }
        }

        /// <summary>
        /// Property names must match those used in RegisterContentEvents, or the weak handlers stay
        /// attached.
        /// </summary>
        private void UnregisterContentEvents(RtfContentViewModel content)
        {
            if (content != null)
            {
                var style = content.SelectionStyle;
                PropertyChangedEventManager.RemoveHandler(style, OnVmBoldChanged, GetPropertyName(() => style.IsBold));
                PropertyChangedEventManager.RemoveHandler(style, OnVmItalicChanged, GetPropertyName(() => style.IsItalic));
                PropertyChangedEventManager.RemoveHandler(style, OnVmUnderlineChanged, GetPropertyName(() => style.IsUnderline));
                PropertyChangedEventManager.RemoveHandler(style, OnVmFontFamilyChanged, GetPropertyName(() => style.FontFamily));
                PropertyChangedEventManager.RemoveHandler(style, OnVmFontSizeChanged, GetPropertyName(() => style.FontSize));
                PropertyChangedEventManager.RemoveHandler(style, OnVmTextAlignmentChanged, GetPropertyName(() => style.TextAlignment));
                PropertyChangedEventManager.RemoveHandler(style, OnVmForegroundChanged, GetPropertyName(() => style.Foreground));
                PropertyChangedEventManager.RemoveHandler(style, OnVmBulletChanged, GetPropertyName(() => style.IsBullet));
                PropertyChangedEventManager.RemoveHandler(style, OnVmIsNumberedChanged, GetPropertyName(() => style.IsNumbered));
            }
        }

        /// <summary>
        /// Runs the editor's numbered-list toggle only when it can execute. The handler never reads
        /// IsNumbered; the command flips the current list state.
        /// </summary>
        private void OnVmIsNumberedChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetStyle(() =>
            {
                if (((RichTextBoxCommandBase)this.rtb.Commands.ToggleNumberedCommand).CanExecute(null))
                {
                    ((RichTextBoxCommandBase)this.rtb.Commands.ToggleNumberedCommand).Execute();
                }
            });
        }

        private void OnVmBulletChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetStyle(() =>
            {
                if (((RichTextBoxCommandBase)this.rtb.Commands.ToggleBulletsCommand).CanExecute(null))
                {
                    ((RichTextBoxCommandBase)this.rtb.Commands.ToggleBulletsCommand).Execute();
                }
            });
        }

        /// <summary>
        /// Applies the view model's colour directly rather than toggling.
        /// </summary>
        private void OnVmForegroundChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetStyle(() =>
            {
                this.rtb.ChangeTextForeColor(this.RtfContent.SelectionStyle.Foreground);

            });
        }

        /// <summary>
        /// Toggles underline in the editor instead of applying IsUnderline, so each change
        /// notification flips the editor's current state once.
        /// </summary>
        private void OnVmUnderlineChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetStyle(() =>
            {
                this.rtb.ToggleUnderline();
            });
        }

        /// <summary>
        /// Reverse of OnTextAlignmentChanged: the view model's alignment is matched to a
        /// RadTextAlignment by name, with Left when no name matches.
        /// </summary>
        private void OnVmTextAlignmentChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetStyle(() =>
            {
                RadTextAlignment textAlignment;
                if (!Enum.TryParse<RadTextAlignment>(this.RtfContent.SelectionStyle.TextAlignment.ToString(), out textAlignment))
                {
                    textAlignment = RadTextAlignment.Left;
                }
                this.rtb.ChangeTextAlignment(textAlignment);
            });
        }

        private void OnVmFontSizeChanged(object sender, PropertyChangedEventArgs e)
        {

            this.SetStyle(() =>
            {
                this.rtb.ChangeFontSize(this.RtfContent.SelectionStyle.FontSize);
            });
        }

        /// <summary>
        /// Parses the stored family string back into a FontFamily; a result that is not a
        /// FontFamily is ignored and the editor keeps its font.
        /// </summary>
        private void OnVmFontFamilyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetStyle(() =>
            {
                var fcvt = new FontFamilyConverter();
                var fontFamily = fcvt.ConvertFromString(this.RtfContent.SelectionStyle.FontFamily) as FontFamily;
                if (fontFamily != null)
                {
                    this.rtb.ChangeFontFamily(fontFamily);
                }
            });
        }

        /// <summary>
        /// Flips italic in the editor rather than setting it from IsItalic.
        /// </summary>
        private void OnVmItalicChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetStyle(() =>
            {
                this.rtb.ToggleItalic();
            });
        }

        /// <summary>
        /// Flips bold in the editor rather than setting it from IsBold.
        /// </summary>
        private void OnVmBoldChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetStyle(() =>
            {
                this.rtb.ToggleBold();
            });
        }

        /// <summary>
        /// Reads the member name from a lambda: () =&gt; style.IsBold yields "IsBold". The lambda
        /// body must be a member access, or the cast throws InvalidCastException.
        /// </summary>
        private static string GetPropertyName<T>(Expression<Func<T>> exp)
        {
            return ((MemberExpression)exp.Body).Member.Name;
        }

        #endregion

        #region Style Events

        /// <summary>
        /// True only while a SetStyle action is running; shared by every sync handler in both
        /// directions.
        /// </summary>
        private bool _isSettingStyle = false;
        /// <summary>
        /// Runs the action unless another SetStyle action is already running, in which case the
        /// call is dropped, not queued. Because it is public, outside callers go through the same
        /// flag.
        /// </summary>
        public void SetStyle(Action action, [CallerMemberName]string propName = "")
        {
            if (_isSettingStyle)
                return;

            _isSettingStyle = true;

            action.Invoke();

            _isSettingStyle = false;
        }

        /// <summary>
        /// Exposes the editor's own bookmark dialog command for binding.
        /// </summary>
        public ICommand ManageBookmarksCommand => this.rtb.Commands.ShowManageBookmarksDialogCommand;
        /// <summary>
        /// Asks the user for a JPG or PNG file and inserts it at the editor's caret.
        /// </summary>
        public void InsertImage()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Image files (*.jpg;*.png)|*.jpg;*.png";
            // ShowDialog returns a nullable bool; only an explicit true (OK) inserts an image.
            if (dlg.ShowDialog() == true)
            {
                var fi = new FileInfo(dlg.FileName);
                // The extension includes the leading dot, for example ".png", and is passed with
                // an open read stream on the file.
                this.rtb.InsertImage(fi.OpenRead(), fi.Extension);
            }
        }

        /// <summary>
        /// Exposes the editor's own hyperlink dialog command for binding.
        /// </summary>
        public ICommand InsertHyperlinkCommand => this.rtb.Commands.ShowInsertHyperlinkDialogCommand;
        /// <summary>
        /// Runs inside SetStyle, so style events the editor raises during the indent do not reach
        /// the view model; if a style change is already running, the indent is skipped.
        /// </summary>
        public void Indent()
        {
            this.SetStyle(() => { this.rtb.IncrementParagraphLeftIndent(); });
        }

        /// <summary>
        /// Same guard as Indent, decreasing the left indent of the current paragraph.
        /// </summary>
        public void Unindent()
        {
            this.SetStyle(() => { this.rtb.DecrementParagraphLeftIndent(); });
        }
        #endregion

    }
}
