// Stand-in for Telerik UI for WPF charting (Telerik.Windows.Controls.Chart): turns a palette name
// into the built-in palette of that name (null when there is none).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Telerik.Windows.Controls.ChartView
{
    public class ChartPaletteConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var name = value as string;
            if (name == null)
                return base.ConvertFrom(context, culture, value);
            var property = typeof(ChartPalettes).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return property == null ? null : property.GetValue(null);
        }
    }
}
