/*
 * A text control that shows a read-only TextBlock and swaps it for a TextBox while editing.
 * OnApplyTemplate finds both template parts, and UpdateView shows one or the other according to
 * IsInEditMode. Pressing Return, or leaving the TextBox, commits its contents into Text and then
 * runs SetTextCommand; Escape leaves edit mode without keeping the typed text. Text and
 * IsInEditMode bind two-way by default, so a view model can both drive and observe the mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyriRen.Atlas6.Controls.Common.Controls
{
    [TemplatePart(Name = "PART_TextBlock")]
    [TemplatePart(Name = "PART_TextBox")]
    public class EditBox : Control
    {
        #region Dependency Properties
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditBox), new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (sender, e) => ((EditBox)sender).OnTextChanged(e)));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion
        #region Dependency Properties
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (sender, e) => ((EditBox)sender).OnIsInEditModeChanged(sender, e)));

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }
        private void OnIsInEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateView();
        }
        #endregion
        private TextBlock _textBlock;
        /// <summary>
        /// New Text values go into both parts even during editing, so an outside update replaces
        /// what the user is typing.
        /// </summary>
        private void OnTextChanged(DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue as string;
            if (_textBlock != null)
                _textBlock.Text = newValue;
            if (_textBox != null)
                _textBox.Text = newValue;
        }
        private TextBox _textBox;
        private void UpdateView()
        {
            // Entering edit mode reloads the TextBox from Text and selects all of it, so text left
            // over from a cancelled edit is discarded.
            if (IsInEditMode)
            {
                if (_textBlock != null)
                    _textBlock.Visibility = Visibility.Collapsed;
                if (_textBox != null)
                {
                    _textBox.Visibility = Visibility.Visible;
                    _textBox.Text = Text;
                    _textBox.SelectAll();
                    _textBox.Focus();
                }
            }
            else
            {
                if (_textBlock != null)
                    _textBlock.Visibility = Visibility.Visible;
                if (_textBox != null)
                    _textBox.Visibility = Visibility.Collapsed;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // These casts throw if a part has another type. A missing part gives null, and the
            // null checks elsewhere then skip it.
            _textBlock = (TextBlock)GetTemplateChild("PART_TextBlock");
            _textBox = (TextBox)GetTemplateChild("PART_TextBox");
            if (_textBox != null)
            {
                _textBox.LostFocus += OnTextBoxLostFocus;
                _textBox.KeyDown += OnTextBoxKeyDown;
            }
            // Brings visibility in line with IsInEditMode, which may have been set before the
            // template existed.
            UpdateView();
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode)
            {
                if (e.Key == Key.Escape)
                {
                    CancelEdit();
                }
                else if (e.Key == Key.Return)
                {
                    AcceptEdit();
                }
            }
        }
        /// <summary>
        /// Only leaves edit mode; Text keeps its value, and the typed text is replaced the next
        /// time editing starts.
        /// </summary>
        private void CancelEdit()
        {
            IsInEditMode = false;
            UpdateView();
        }
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode)
            {
                AcceptEdit();
            }
        }
        private void AcceptEdit()
        {
            // Edit mode is cleared first, and OnTextBoxLostFocus checks it, so a focus loss after
            // Return does not commit a second time.
            IsInEditMode = false;
            if (_textBox != null)
            {
                // SetCurrentValue leaves any binding on Text in place, so with the default two-way
                // binding the new text reaches the source. Example: typing "Step 2" and pressing
                // Return sets Text to "Step 2", then calls SetTextCommand.Execute("Step 2") if
                // CanExecute allows it.
                SetCurrentValue(TextProperty, _textBox.Text);
                if (SetTextCommand != null && SetTextCommand.CanExecute(Text))
                {
                    SetTextCommand.Execute(Text);
                }
            }
            UpdateView();
        }

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(EditBox), new PropertyMetadata());
        public Style TextBlockStyle
        {
            get { return (Style)GetValue(TextBlockStyleProperty); }
            set { SetValue(TextBlockStyleProperty, value); }
        }


        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(EditBox), new PropertyMetadata());
        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }


        public static readonly DependencyProperty SetTextCommandProperty =
            DependencyProperty.Register("SetTextCommand", typeof(ICommand), typeof(EditBox), new PropertyMetadata());
        public ICommand SetTextCommand
        {
            get { return (ICommand)GetValue(SetTextCommandProperty); }
            set { SetValue(SetTextCommandProperty, value); }
        }

        static EditBox()
        {
            // Sets the default style key to EditBox, so WPF looks up a theme style keyed by this
            // type rather than by Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditBox), new FrameworkPropertyMetadata(typeof(EditBox)));
        }
    }
}
