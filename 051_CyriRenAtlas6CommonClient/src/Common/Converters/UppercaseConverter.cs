/*
 * Upper-cases bound strings by invariant culture rules for one-way XAML bindings and passes any
 * other value through untouched; one shared instance serves every use.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace CyriRen.Atlas6.CommonClient.Common.Converters
{
    public class UppercaseConverter : MarkupExtension, IValueConverter
    {
        private static UppercaseConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new UppercaseConverter());
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                // Invariant rules keep the result independent of the user's culture, so "title"
                // becomes "TITLE" even where Turkish casing would differ.
                return ((string)value).ToUpperInvariant();
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
