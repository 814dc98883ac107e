/*
 * A TextBox that edits a text content item, where formatting applies to the whole box rather than
 * to a selection. The constructor maps Ctrl+B, I, U, L, R and E to the standard editing commands.
 * It binds those commands, plus the font size commands, to handlers that flip or set control
 * properties. Dependency properties such as IsBold, IsItalic, IsUnderline, ForegroundColor,
 * IsShowBorder, TextVerticalAlignment and IsWrapText each turn a simple value into the matching
 * TextBox property through a change callback. Focus, taken on any mouse press, is reported to the
 * bound TextContentViewModel.
 */
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    public partial class TextContentView : TextBox
    {
        public TextContentView()
        {
            InitializeComponent();
            
            // Black is set up front because ForegroundColor's callback runs only once that
            // property changes.
            Foreground = Brushes.Black;

            // Only these six commands get keys here. The font size commands bound below have no
            // key and need another command source.
            InputBindings.Add(new KeyBinding(EditingCommands.ToggleBold, Key.B, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(EditingCommands.ToggleItalic, Key.I, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(EditingCommands.ToggleUnderline, Key.U, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(EditingCommands.AlignLeft, Key.L, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(EditingCommands.AlignRight, Key.R, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(EditingCommands.AlignCenter, Key.E, ModifierKeys.Control));

            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleBold, (d, e) =>
            {
                // Flipping IsBold already runs OnBoldChanged, so the explicit UpdateBold call
                // applies the same weight again.
                IsBold = ! IsBold;
                UpdateBold();
            }));

            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleItalic, (d, e) =>
            {
                IsItalic = !IsItalic;
                UpdateItalic();
            }));

            this.CommandBindings.Add(new CommandBinding(EditingCommands.AlignLeft, (d, e) =>
            {
                TextAlignment = System.Windows.TextAlignment.Left;
            }));

            this.CommandBindings.Add(new CommandBinding(EditingCommands.AlignRight, (d, e) =>
            {
                TextAlignment = System.Windows.TextAlignment.Right;
            }));

            this.CommandBindings.Add(new CommandBinding(EditingCommands.AlignCenter, (d, e) =>
            {
                TextAlignment = System.Windows.TextAlignment.Center;
            }));

            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleUnderline, (d, e) =>
            {
                IsUnderline = !IsUnderline;
                UpdateUnderline();
            }));

            this.CommandBindings.Add(new CommandBinding(EditingCommands.IncreaseFontSize, (d, e) =>
            {
                // There is no upper limit; each use adds 2 device-independent units.
                FontSize += 2;

            }));

            this.CommandBindings.Add(new CommandBinding(EditingCommands.DecreaseFontSize, (d, e) =>
            {
                FontSize -= 2;

            }, (sender, e) =>
            {
                // Blocks a step that would reach zero or below, so the size stays positive. From 3
                // it can go to 1; from 2 it cannot go lower.
                e.CanExecute = FontSize - 2 > 0;
            }));


            this.PreviewMouseDown += (d, e) =>
            {
                // Clicking anywhere in the box focuses it, which leads to OnGotFocus and the view
                // model notification.
                this.Focus();
            };
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Until TextContent is bound, focus is not reported to anything.
            if (TextContent != null)
            {
                TextContent.GotFocused();
            }
        }


        /// <summary>
        /// Defaults to false; the callback turns the bool into FontWeight Bold or Normal.
        /// </summary>
        public static readonly DependencyProperty IsBoldProperty = DependencyProperty.Register(
            "IsBold",
            typeof(bool),
            typeof(TextContentView),
            new PropertyMetadata(OnBoldChanged));

        public bool IsBold
        {
            get { return (bool)GetValue(IsBoldProperty); }
            set { SetValue(IsBoldProperty, value); }
        }

        private static void OnBoldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextContentView)d).UpdateBold();
        }

        private void UpdateBold()
        {
            if (IsBold)
                FontWeight = FontWeights.Bold;
            else
                FontWeight = FontWeights.Normal;
        }

        /// <summary>
        /// Has no change callback; it is read only when focus arrives.
        /// </summary>
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register(
            "TextContent",
            typeof(TextContentViewModel),
            typeof(TextContentView),
            new PropertyMetadata());

        public TextContentViewModel TextContent
        {
            get { return (TextContentViewModel)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        public static readonly DependencyProperty IsItalicProperty = DependencyProperty.Register(
            "IsItalic",
            typeof(bool),
            typeof(TextContentView),
            new PropertyMetadata(OnIsItalicChanged));

        public bool IsItalic
        {
            get { return (bool)GetValue(IsItalicProperty); }
            set { SetValue(IsItalicProperty, value); }
        }

        private static void OnIsItalicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextContentView)d).UpdateItalic();
        }

        private void UpdateItalic()
        {
            if (IsItalic)
                FontStyle = FontStyles.Italic;
            else
                FontStyle = FontStyles.Normal;
        }

        public static readonly DependencyProperty IsUnderlineProperty = DependencyProperty.Register(
            "IsUnderline",
            typeof(bool),
            typeof(TextContentView),
            new PropertyMetadata(OnIsUnderlineChanged));

        public bool IsUnderline
        {
            get { return (bool)GetValue(IsUnderlineProperty); }
            set { SetValue(IsUnderlineProperty, value); }
        }

        private static void OnIsUnderlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextContentView)d).UpdateUnderline();
        }

        private void UpdateUnderline()
        {
            // Edits the TextBox's existing TextDecorations collection in place rather than
            // assigning a new one.
            TextDecorations.Clear();
            if (IsUnderline)
            {
                TextDecorations.Add(System.Windows.TextDecorations.Underline);
            }
        }

        public static readonly DependencyProperty ForegroundColorProperty = DependencyProperty.Register(
            "ForegroundColor",
            typeof(Color),
            typeof(TextContentView),
            new PropertyMetadata(OnForegroundColorChanged));

        public Color ForegroundColor
        {
            get { return (Color)GetValue(ForegroundColorProperty); }
            set { SetValue(ForegroundColorProperty, value); }
        }

        private static void OnForegroundColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextContentView)d).UpdateForeground();
        }


        private void UpdateForeground()
        {
            // Keeps the current brush when it is a SolidColorBrush of the same color. Any other
            // kind of brush is replaced.
            if (Foreground is SolidColorBrush)
            {
                if (( (SolidColorBrush) Foreground).Color.Equals(ForegroundColor))
                {
                    return;
                }
            }
            Foreground = new SolidColorBrush( ForegroundColor);

        }


        /// <summary>
        /// Defaults to true, but change callbacks do not run for the default. The border from style
        /// or XAML stays until the value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsShowBorderProperty = DependencyProperty.Register(
            "IsShowBorder",
            typeof(bool),
            typeof(TextContentView),
            new PropertyMetadata(true, OnIsShowBorderChanged));

        public bool IsShowBorder
        {
            get { return (bool)GetValue(IsShowBorderProperty); }
            set { SetValue(IsShowBorderProperty, value); }
        }

        private static void OnIsShowBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextContentView)d).UpdateBorder();
        }

        private void UpdateBorder()
        {
            // Produces only a thickness of 1 or 0, so a width set elsewhere is overwritten on each
            // change.
            if (IsShowBorder)
            {
                this.BorderThickness = new Thickness(1);
            }
            else
            {
                BorderThickness = new Thickness(0);
            }
        }


        public static readonly DependencyProperty TextVerticalAlignmentProperty = DependencyProperty.Register(
            "TextVerticalAlignment",
            typeof(VerticalAlignment),
            typeof(TextContentView),
            new PropertyMetadata(OnTextVerticalAlignmentChanged));

        public VerticalAlignment TextVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(TextVerticalAlignmentProperty); }
            set { SetValue(TextVerticalAlignmentProperty, value); }
        }

        private static void OnTextVerticalAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextContentView tc = (TextContentView)d;
            VerticalAlignment va = (VerticalAlignment)e.NewValue;

            // Maps onto VerticalContentAlignment, which places the text inside the box rather than
            // the box inside its parent.
            tc.VerticalContentAlignment = va;
        }


        /// <summary>
        /// The default false runs no callback, so wrapping keeps its current TextWrapping until
        /// this value changes.
        /// </summary>
        public static readonly DependencyProperty IsWrapTextProperty = DependencyProperty.Register(
            "IsWrapText",
            typeof(bool),
            typeof(TextContentView),
            new PropertyMetadata(false, OnIsWrapTextChanged));

        public bool IsWrapText
        {
            get { return (bool)GetValue(IsWrapTextProperty); }
            set { SetValue(IsWrapTextProperty, value); }
        }

        private static void OnIsWrapTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The type test guards the unboxing; a value that is not a bool leaves TextWrapping
            // unchanged.
            if (e.NewValue is bool)
                ((TextContentView)d).TextWrapping = (bool)e.NewValue ? TextWrapping.Wrap : TextWrapping.NoWrap;

        }
    }
}
