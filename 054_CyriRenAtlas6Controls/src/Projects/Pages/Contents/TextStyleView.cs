/*
 * Attached IsBold and IsItalic properties let XAML set font weight and style on any Control
 * through a bool. Each change callback maps true to Bold or Italic and false to Normal. Callbacks
 * do not run for the default false, so the control's own font settings stand until a value is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    public class TextStyleView
    {
        #region IsBold
        public static readonly DependencyProperty IsBoldProperty = DependencyProperty.RegisterAttached("IsBold",
                typeof(bool),
                typeof(TextStyleView),
                new PropertyMetadata(OnIsBoldChanged));

        public static bool GetIsBold(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsBoldProperty);
        }

        public static void SetIsBold(DependencyObject obj, bool value)
        {
            obj.SetValue(IsBoldProperty, value);
        }

        private static void OnIsBoldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The target must be a Control; on any other element this cast throws.
            var control = (Control)d;
            if ((bool)e.NewValue)
                control.FontWeight = System.Windows.FontWeights.Bold;

            else
                control.FontWeight = System.Windows.FontWeights.Normal;


        }
        #endregion IsBold

        #region IsItalic
        public static readonly DependencyProperty IsItalicProperty = DependencyProperty.RegisterAttached("IsItalic",
                typeof(bool),
                typeof(TextStyleView),
                new PropertyMetadata(OnIsItalicChanged));

        public static bool GetIsItalic(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsItalicProperty);
        }

        public static void SetIsItalic(DependencyObject obj, bool value)
        {
            obj.SetValue(IsItalicProperty, value);
        }

        /// <summary>
        /// Follows the same rule as IsBold, acting on FontStyle instead of FontWeight.
        /// </summary>
        private static void OnIsItalicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)d;
            if ((bool)e.NewValue)
                control.FontStyle = System.Windows.FontStyles.Italic;
            else
                control.FontStyle = System.Windows.FontStyles.Normal;
        }
        #endregion IsItalic
    }
}
