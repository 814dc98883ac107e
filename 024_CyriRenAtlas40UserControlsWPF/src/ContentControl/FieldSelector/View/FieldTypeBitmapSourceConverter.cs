/*
 * One-way converter that turns a field type string into an image by passing it to
 * ClientUtility.ImageGet.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.View
{
    public class FieldTypeBitmapSourceConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ClientUtility.ImageGet((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Images cannot be mapped back to a type string, so two-way binding is refused.
            throw new NotSupportedException();
        }

        #endregion
    }
}
