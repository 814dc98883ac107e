/*
 * Shows a label that switches to an in-place text editor: IsInEditMode drives the switch,
 * EditLabel holds the committed text and EditText holds the draft. Turning edit mode on copies
 * EditLabel into EditText, and the templated PART_TextBox selects all its text and takes focus
 * when it is shown. Enter or losing focus commits: it runs AcceptCommand with the draft, writes
 * the draft to EditLabel and leaves edit mode. Escape only leaves edit mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyriRen.Atlas6.Controls.Common.Controls
{
    public class EditBox2 : Control
    {
        public static readonly DependencyProperty DisplayLabelProperty =
            DependencyProperty.Register("DisplayLabel", typeof(string), typeof(EditBox2),
                new PropertyMetadata());

        public string DisplayLabel
        {
            get { return (string)GetValue(DisplayLabelProperty); }
            set { SetValue(DisplayLabelProperty, value); }
        }

        /// <summary>
        /// Two-way by default, so a commit made in AcceptEdit reaches the bound source even when
        /// the binding does not ask for two-way mode.
        /// </summary>
        public static readonly DependencyProperty EditLabelProperty =
            DependencyProperty.Register("EditLabel", typeof(string), typeof(EditBox2),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string EditLabel
        {
            get { return (string)GetValue(EditLabelProperty); }
            set { SetValue(EditLabelProperty, value); }
        }

        public static readonly DependencyProperty EditTextProperty =
            DependencyProperty.Register("EditText", typeof(string), typeof(EditBox2),
                new PropertyMetadata());

        public string EditText
        {
            get { return (string)GetValue(EditTextProperty); }
            set { SetValue(EditTextProperty, value); }
        }

        /// <summary>
        /// Two-way by default, so a caller can start an edit and see it end; each change runs
        /// OnEditModeChanged on the instance.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof (bool), typeof (EditBox2),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (sender, e) => ((EditBox2) sender).OnEditModeChanged(sender, e)));

        public bool IsInEditMode
        {
            get { return (bool) GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(EditBox2),
                new PropertyMetadata());

        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(EditBox2),
                new PropertyMetadata());

        public Style TextBlockStyle
        {
            get { return (Style)GetValue(TextBlockStyleProperty); }
            set { SetValue(TextBlockStyleProperty, value); }
        }

        public static readonly DependencyProperty AcceptCommandProperty =
            DependencyProperty.Register("AcceptCommand", typeof(ICommand), typeof(EditBox2),
                new PropertyMetadata());

        public ICommand AcceptCommand
        {
            get { return (ICommand)GetValue(AcceptCommandProperty);}
            set { SetValue(AcceptCommandProperty, value);}
        }

        private TextBox _textBox;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A template without a TextBox named PART_TextBox still renders, but Enter, Escape,
            // focus loss and auto-select then do nothing, because no handlers get attached.
            _textBox = this.GetTemplateChild("PART_TextBox") as TextBox;
            if(_textBox != null)
            {
                _textBox.LostFocus += OnTextBoxLostFocus;
                _textBox.KeyDown += OnTextBoxKeyDown;
                _textBox.IsVisibleChanged += OnTextBoxVisible;
            }
        }

        private void OnTextBoxVisible(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged also fires when the box is hidden, so only the shown case selects
            // all the text and moves keyboard focus into the box.
            if (_textBox.Visibility== Visibility.Visible)
            {
                _textBox.SelectAll();
                _textBox.Focus();
            }
        }

        static EditBox2()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditBox2),
                new FrameworkPropertyMetadata(typeof(EditBox2)));
        }

        private void OnEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only entering edit mode seeds the draft; leaving edit mode does nothing here, so
            // EditLabel changes only through AcceptEdit or its binding.
            if ((bool)e.NewValue)
            {
                EditText = EditLabel;
            }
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

        private void AcceptEdit()
        {
            if (AcceptCommand != null)
            {
                // The command runs before EditLabel is written, so it receives the new text as its
                // parameter while EditLabel still holds the old value; a null command is skipped
                // and the text is still committed.
                AcceptCommand.Execute(EditText);
            }
            SetValue(EditLabelProperty, EditText);
            // Edit mode is cleared last, so a LostFocus raised afterwards finds IsInEditMode false
            // and does not commit a second time.
            SetValue(IsInEditModeProperty, false);

        }

        private void CancelEdit()
        {
            // Cancelling only leaves edit mode; EditText keeps the abandoned draft until the next
            // edit overwrites it from EditLabel.
            SetValue(IsInEditModeProperty, false);
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if(IsInEditMode)
                AcceptEdit();
        }
    }
}
