/*
 * Tells whether a bound control is the first element of its container, so XAML can style the
 * leading item differently. Convert first searches the visual tree for an ItemsControl and asks
 * its generator for the control's index. Failing that, it checks whether the control is the first
 * child of a parent Panel.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace CyriRen.Atlas6.CommonClient.Common.Converters
{
    public class FirstItemConverter : MarkupExtension, IValueConverter
    {
        private static FirstItemConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new FirstItemConverter());
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var control = value as Control;
            if (control != null)
            {
                var parent = control.VisualParentOfType<ItemsControl>();
                if (parent != null)
                {
                    // IndexFromContainer gives -1 when the control is not a generated container,
                    // which yields false. The search starts at the control itself.
                    return parent.ItemContainerGenerator.IndexFromContainer(control) == 0;
                }
                var panel = control.Parent as Panel;
                if (panel != null)
                {
                    if (panel.Children.OfType<object>().FirstOrDefault() == control)
                    {
                        return true;
                    }
                    return false;
                }
            }
            // A value that is not a control, or a control with neither kind of parent, passes
            // through unchanged rather than as a bool.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
