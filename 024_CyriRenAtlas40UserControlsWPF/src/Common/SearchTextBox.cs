using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    /// <summary>
    /// A search box: a text box with a prompt (EmptyText) for when it holds no text and an optional
    /// search icon.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly DependencyProperty EmptyTextProperty =
            DependencyProperty.Register("EmptyText", typeof(string), typeof(SearchTextBox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsShowIconProperty =
            DependencyProperty.Register("IsShowIcon", typeof(bool), typeof(SearchTextBox), new PropertyMetadata(true));

        public string EmptyText
        {
            get { return (string)GetValue(EmptyTextProperty); }
            set { SetValue(EmptyTextProperty, value); }
        }

        public bool IsShowIcon
        {
            get { return (bool)GetValue(IsShowIconProperty); }
            set { SetValue(IsShowIconProperty, value); }
        }
    }
}
