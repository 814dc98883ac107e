/*
 * Two one-way converters test whether a bound value is a non-empty string, and a value that is not
 * a string counts as empty. HasTextConverter yields a bool and HasTextVisibilityConverter yields a
 * Visibility. Each is a markup extension that hands every XAML use the same lazily created
 * instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CyriRen.Atlas6.CommonClient.Common.Converters
{
    public class HasTextConverter : MarkupExtension, IValueConverter
    {
        private static HasTextConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new HasTextConverter());
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !String.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, because any update back to the
            // source throws.
            throw new NotImplementedException();
        }
    }

    public class HasTextVisibilityConverter : MarkupExtension, IValueConverter
    {
        private static HasTextVisibilityConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new HasTextVisibilityConverter());
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The element is Visible when there is no text and Collapsed when there is: "" or null
            // shows it, while "abc" hides it.
            return String.IsNullOrEmpty(value as string) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
