/*
 * Converts a bool binding value to a Visibility the inverse way: true gives Hidden, which keeps
 * the element's layout space, and false gives Visible; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace BatchInsertDuplicate
{
    public class InvertBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or on any value that is not a bool.
            bool state = (bool)value;
            if (state)
                return Visibility.Hidden;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
