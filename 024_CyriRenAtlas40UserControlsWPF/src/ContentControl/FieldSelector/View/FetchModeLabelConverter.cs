/*
 * Two-way WPF value converter between DataSourceFetchMode values and the display labels "1-to-1"
 * and "1-to-many".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.View
{
    public class FetchModeLabelConverter : IValueConverter
    {
        private const string STR_ONE_TO_ONE = "1-to-1";
        private const string STR_ONE_TO_MANY = "1-to-many";

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes the value, so a null or non-enum value throws before the switch runs. Any
            // other enum member throws ArgumentOutOfRangeException, with the value's name as the
            // parameter name.
            switch ((DataSourceFetchMode)value)
            {
                case DataSourceFetchMode.OneToOne:
                    return STR_ONE_TO_ONE;
                case DataSourceFetchMode.OneToMany:
                    return STR_ONE_TO_MANY;
                default:
                    throw new ArgumentOutOfRangeException(value.ToString());
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A label other than the two constants, or a null string, falls to default and returns
            // null instead of an enum.
            switch ((string)value)
            {
                case STR_ONE_TO_ONE:
                    return DataSourceFetchMode.OneToOne;
                case STR_ONE_TO_MANY:
                    return DataSourceFetchMode.OneToMany;
                default:
                    return null;
            }
        }
        #endregion
    }
}
