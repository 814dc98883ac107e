/*
 * Maps a MultiColumnPeriod value to a display label for WPF bindings: five labels are fetched
 * together by id from AtlasLabelResource in the static constructor and cached in a dictionary that
 * Convert then indexes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasCommon;
using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class PeriodEnumLabelConverter : IValueConverter
    {
        private static readonly string STR_DAY_ID = "@LBL380";
        private static readonly string STR_WEEK_ID = "@LBL381";
        private static readonly string STR_MONTH_ID = "@LBL382";
        private static readonly string STR_QUARTER_ID = "@LBL32";
        private static readonly string STR_YEAR_ID = "@LBL120";
        /// <summary>
        /// Filled once in the static constructor with one label per period; Convert only reads it.
        /// </summary>
        private static readonly Dictionary<MultiColumnPeriod, string> _enumLabels = new Dictionary<MultiColumnPeriod, string>();

        /// <summary>
        /// An id missing from the returned dictionary throws during type initialization, so the
        /// converter fails on first use rather than per value.
        /// </summary>
        static PeriodEnumLabelConverter()
        {
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(new List<string>(){
                                                                                                STR_DAY_ID,
                                                                                                STR_WEEK_ID,
                                                                                                STR_MONTH_ID,
                                                                                                STR_QUARTER_ID,
                                                                                                STR_YEAR_ID});
            _enumLabels[MultiColumnPeriod.Day]      = labels[STR_DAY_ID];
            _enumLabels[MultiColumnPeriod.Week]     = labels[STR_WEEK_ID];
            _enumLabels[MultiColumnPeriod.Month]    = labels[STR_MONTH_ID];
            _enumLabels[MultiColumnPeriod.Year]     = labels[STR_YEAR_ID];
            _enumLabels[MultiColumnPeriod.Quarter]  = labels[STR_QUARTER_ID];
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed MultiColumnPeriod among the five mapped members; anything
            // else, including null, throws instead of returning a fallback.
            return _enumLabels[(MultiColumnPeriod)value];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way conversion is supported.
            throw new NotImplementedException();
        }
    }
}
