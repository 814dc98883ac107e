/*
 * One-way binding converter that shows a filter as "=" followed by its field name, or "..." when
 * the bound value is null; converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class InsertFilterNameConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // Any non-null value must be a FilterItem or the cast throws; e.g. a filter on a
                // field named Region displays as =Region.
                FilterItem filter = (FilterItem)value;
                return string.Format("={0}", filter.FilterField.Name);
            }
            return "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
