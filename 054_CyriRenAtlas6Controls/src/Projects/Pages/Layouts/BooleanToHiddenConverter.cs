/*
 * Converts a bool to Visibility for one-way bindings, using Hidden so the element keeps its layout
 * space. As a markup extension it hands out one shared converter instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Layouts {
    public class BooleanToHiddenConverter : MarkupExtension, IValueConverter {
        private static BooleanToHiddenConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider) {
            // The instance is created lazily on first use and reused for every later XAML
            // reference.
            return _instance ?? (_instance = new BooleanToHiddenConverter());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any non-bool value, including null, maps to Hidden rather than Collapsed.
            if (value is bool) {
                return (bool)value ? Visibility.Visible : Visibility.Hidden;
            }
            return Visibility.Hidden;
        }

        /// <summary>
        /// Throws, so the converter supports only one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
