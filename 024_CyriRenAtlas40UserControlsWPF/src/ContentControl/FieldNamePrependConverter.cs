/*
 * Converts a bound UploadColumnNode into its Name with "=" in front, one way only: ConvertBack
 * always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class FieldNamePrependConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast throws InvalidCastException for any other value type, and a null
            // value fails at item.Name.
            var item = (UploadColumnNode)value;
            return "=" + item.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
