/*
 * Converts in both directions between a DataSourceJoinMode value and its JoinModeItem so a binding
 * can show the titled item while the source keeps the enum. It can be used directly in XAML as a
 * markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.MergeFields
{
    public class JoinModeItemConverter : MarkupExtension, IValueConverter
    {
        static JoinModeItemConverter _instance;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every XAML use shares one converter instance, created on first use; the converter
            // has no state, so sharing it is harmless.
            return _instance ?? (_instance = new JoinModeItemConverter());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DataSourceJoinMode)
            {
                return JoinModeItem.GetItem((DataSourceJoinMode) value);
            }
            // Input that is not a join mode, including null, returns Binding.DoNothing, so the
            // target keeps its current value.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is JoinModeItem)
            {
                return ((JoinModeItem)value).Join;
            }
            // A selection that is not a JoinModeItem leaves the source property unchanged.
            return Binding.DoNothing;
        }
    }
}
