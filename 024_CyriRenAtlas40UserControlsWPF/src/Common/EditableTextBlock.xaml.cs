/*
 * Implements a control that shows text and switches to an inner TextBox for editing. Pressing F2
 * on the text block enters edit mode. Return or losing focus pushes the TextBox value to its
 * binding source and leaves edit mode, while Escape re-reads the source before leaving. On
 * leaving, the TextBox text is compared with the value captured on entry, and TextChanged is
 * raised when they differ. Changes to IsInEditMode, whether from code or from a binding, go
 * through the CLR setter, which holds the visibility, focus and snapshot logic.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    /// <summary>
    /// Interaction logic for EditableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Defaults to true and binds two-way, so a bound view model sees edit mode flip back to
        /// false after Return, Escape or lost focus. The callback forwards binding-driven changes
        /// into the CLR setter, because WPF writes dependency properties through SetValue and would
        /// otherwise skip the setter's side effects.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(IsInEditModeCallback)));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock));

        /// <summary>
        /// Text of the TextBox when edit mode was last entered or TextChanged was last raised; the
        /// baseline for detecting an edit.
        /// </summary>
        private string _oldValue;
        private static void IsInEditModeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableTextBlock etb = d as EditableTextBlock;
            if (etb != null && e.NewValue is bool)
            {
                // Re-entering the setter calls SetValue with the unchanged value, so no further
                // callback fires. When code sets IsInEditMode, the setter body runs once here and
                // once more after its own SetValue returns; the second pass finds _oldValue
                // already matching when a handler is attached.
                etb.IsInEditMode = (bool)e.NewValue;
            }
        }
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
                // Only sets made through this wrapper raise PropertyChanged, since bindings call
                // SetValue directly.
                NotifyPropertyChanged("Text");
            }
        }
        public bool IsInEditMode
        {
            get
            {
                return (bool)GetValue(IsInEditModeProperty);
            }
            set
            {
                SetValue(IsInEditModeProperty, value);
                var val = txtEdit.Text;
                if (!value)
                {
                    txtEdit.Visibility = Visibility.Collapsed;
                    // For example, entering with "a" and leaving with "ab" raises TextChanged with
                    // new "ab" and old "a". _oldValue moves forward only when a handler is
                    // attached.
                    if (!val.Equals(_oldValue))
                    {
                        if (TextChanged != null)
                        {
                            TextChanged(this, new ValueChangedEventArgs<string>(val, _oldValue));
                            _oldValue = val;
                        }
                    }
                }
                else
                {
                    _oldValue = val;
                    txtEdit.Visibility = Visibility.Visible;
                    txtEdit.Focus();
                    
                    // Selecting all lets the first keystroke replace the whole value.
                    txtEdit.SelectAll();
                }
                
                NotifyPropertyChanged("IsInEditMode");
            }
        }
        #endregion
        public EditableTextBlock()
        {
            InitializeComponent();
        }

        #region event handlers
        private void txtEdit_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Commits the edited text to the binding source before the box is hidden.
                    UpdateSource();
                    IsInEditMode = false;
                    break;
                case Key.Escape:
                    // Reloads the TextBox from the binding source, discarding the edit, so the
                    // exit comparison normally matches the snapshot and raises no TextChanged.
                    UpdateTarget();
                    IsInEditMode = false;
                    break;
            }
        }

       /// <summary>
       /// Moving focus away commits the edit, the same way Return does.
       /// </summary>
       private void txtEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateSource();
            IsInEditMode = false;
        }

        private void TextBlock_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
                IsInEditMode = true;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string prop)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(prop));
            }
        }

        private void UpdateTarget()
        {
            // Both helpers do nothing when the TextBox Text has no binding.
            BindingExpression expr = txtEdit.GetBindingExpression(TextBox.TextProperty);
            if (expr != null)
            {
                expr.UpdateTarget();
            }
        }

        private void UpdateSource()
        {
            BindingExpression expr = txtEdit.GetBindingExpression(TextBox.TextProperty);
            if (expr != null)
            {
                expr.UpdateSource();
            }
        }
        public event EventHandler<ValueChangedEventArgs<string>> TextChanged;
        /// <summary>
        /// Carries the text after and before an edit session.
        /// </summary>
        public class ValueChangedEventArgs<T> : EventArgs
        {
            public T NewValue { get; set; }
            public T OldValue { get; set; }
            public ValueChangedEventArgs(T newValue, T oldValue)
            {
                this.NewValue = newValue;
                this.OldValue = oldValue;
            }
        }
    } //end of class
}  //end of namespace
