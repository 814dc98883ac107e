/*
 * Turns a FieldType enum value into a display label for one-way WPF data binding. The static
 * constructor fetches six labels in one AtlasLabelResource.GetLabels call, keyed by the label ids
 * held in the string fields. It then copies them into a FieldType-keyed dictionary once per
 * application domain, so Convert only does a dictionary lookup and every bound value must be one
 * of those six members.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasCommon;
using System.Windows;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class FieldTypeConverter : IValueConverter
    {
        private static readonly string STR_DEFAULTVALUE_ID = "@LBL161";
        private static readonly string STR_INCREMENTAL_ID = "@LBL255";
        private static readonly string STR_CALCULATED_ID = "@LBL391";
        private static readonly string STR_CHILDFIELDLIST_ID = "@LBL311";
        private static readonly string STR_PARENTFIELDLIST_ID = "@LBL312";
        private static readonly string STR_NUMBEROFCOLUMNS_ID = "@LBL99";
        /// <summary>
        /// Filled only by the static constructor and afterwards only read by Convert.
        /// </summary>
        private static readonly Dictionary<FieldType, string> _enumLabels = new Dictionary<FieldType, string>();

        /// <summary>
        /// Runs once before first use; if the returned dictionary lacks any of the six ids, its
        /// indexer throws KeyNotFoundException, which surfaces as a TypeInitializationException on
        /// every later use of the type.
        /// </summary>
        static FieldTypeConverter()
        {
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(new List<string>(){
                                                                                                STR_DEFAULTVALUE_ID,
                                                                                                STR_INCREMENTAL_ID,
                                                                                                STR_CALCULATED_ID,
                                                                                                STR_CHILDFIELDLIST_ID,
                                                                                                STR_PARENTFIELDLIST_ID,
                                                                                                STR_NUMBEROFCOLUMNS_ID});
            _enumLabels[FieldType.DefaultValue]     = labels[STR_DEFAULTVALUE_ID];
            _enumLabels[FieldType.Incremental]      = labels[STR_INCREMENTAL_ID];
            _enumLabels[FieldType.Calculated]       = labels[STR_CALCULATED_ID];
            _enumLabels[FieldType.ChildFieldList]   = labels[STR_CHILDFIELDLIST_ID];
            _enumLabels[FieldType.ParentFieldList]  = labels[STR_PARENTFIELDLIST_ID];
            _enumLabels[FieldType.NumberOfColumns]  = labels[STR_NUMBEROFCOLUMNS_ID];
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value fails the unboxing cast, and a FieldType member other than the six
            // mapped ones throws KeyNotFoundException; targetType, parameter and culture are
            // ignored.
            return _enumLabels[(FieldType)value];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Labels are never mapped back to FieldType values, so this converter suits only
            // OneWay or OneTime bindings.
            throw new NotImplementedException();
        }
    }
}
