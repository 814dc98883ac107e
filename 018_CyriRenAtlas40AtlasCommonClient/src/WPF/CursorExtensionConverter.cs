/*
 * Turns a boolean binding into a cursor: true gives the wait cursor, while false or null gives the
 * arrow, and converting back is not supported. As a markup extension it returns one shared static
 * instance, so XAML can name it inline without declaring a resource.
 */
using System;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasCommonClient.WPF
{
    /// <summary>
    /// CursorExtensionConverter
    /// </summary>
    /// <example>
    /// <code>
    /// Cursor="{Binding IsBusy, Converter={x:CursorExtensionConverter}}"
    /// </code>
    /// </example>
    public class CursorExtensionConverter : MarkupExtension, IValueConverter
    {
        private static CursorExtensionConverter instance = new CursorExtensionConverter();

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-null value that is not a bool makes the cast throw.
            if (value != null && ((bool)value))
                return Cursors.Wait;
            return Cursors.Arrow;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return instance;
        }
    }
}
