/*
 * XAML converter that turns a ListViewMode into its display label by looking it up through
 * ListViewModeViewModel.GetValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class ListViewModeToLabelConvertor : MarkupExtension, IValueConverter
    {
        private static ListViewModeToLabelConvertor _instance;
        /// <summary>
        /// Every markup use gets the same instance, created lazily on first use and then held in
        /// the static field.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new ListViewModeToLabelConvertor());
        }

        /// <summary>
        /// value must be a boxed ListViewMode; anything else fails the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ListViewModeViewModel.GetValue((Tabs.ListViewMode)value).Label;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
