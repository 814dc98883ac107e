// Stand-in for Telerik UI for WPF grid (Telerik.Windows.Controls.GridView): reads a column width
// written by GridViewLength.ToString.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
                return base.ConvertFrom(context, culture, value);

            text = text.Trim();
            if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
                return GridViewLength.Auto;
            if (text.EndsWith("*", StringComparison.Ordinal))
            {
                var factor = text.Length == 1 ? 1.0 : double.Parse(text.Substring(0, text.Length - 1), culture);
                return new GridViewLength(factor, GridViewLengthUnitType.Star);
            }
            // Any other word, such as SizeToCells or SizeToHeader, which Telerik's converter
            // accepts, makes double.Parse throw a FormatException here.
            return new GridViewLength(double.Parse(text, culture), GridViewLengthUnitType.Pixel);
        }
    }
}
