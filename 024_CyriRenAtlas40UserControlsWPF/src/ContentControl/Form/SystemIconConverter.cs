/*
 * WPF one-way value converter that ignores the bound value and turns the converter parameter into
 * a bitmap of the matching System.Drawing.SystemIcons icon.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    [ValueConversion(typeof(string), typeof(System.Windows.Media.Imaging.BitmapSource))]
    public class SystemIconConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, CultureInfo culture)
        {
            try
            {
                // The parameter names a public static property of SystemIcons, such as "Warning".
                // An unknown or null name makes the lookup fail, and the catch below then returns
                // no image.
                System.Drawing.Icon sysicon = (System.Drawing.Icon)(typeof(System.Drawing.SystemIcons).GetProperty(parameter.ToString(), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).GetValue(null, null));
                return Imaging.CreateBitmapSourceFromHIcon(sysicon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type type, object parameter, CultureInfo culture)
        {
            // Only the icon-to-image direction is supported.
            throw new NotSupportedException();
        }
    }
}
