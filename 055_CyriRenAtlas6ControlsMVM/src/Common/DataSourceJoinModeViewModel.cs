/*
 * Wraps DataSourceJoinMode values in view models that carry a display label, for WPF selectors
 * bound to a join mode. Inner and Outer are the only shared instances, and Values and GetValue
 * return them. Equality and hashing rest only on Value, so Label plays no part in matching. The
 * converter turns an enum into its shared view model and turns a selected view model back into the
 * enum, with Inner as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class DataSourceJoinModeViewModel
    {
        public static DataSourceJoinModeViewModel Inner = new DataSourceJoinModeViewModel(DataSourceJoinMode.Inner,"Inner");
        public static DataSourceJoinModeViewModel Outer = new DataSourceJoinModeViewModel(DataSourceJoinMode.Outer,"Outer");

        public DataSourceJoinModeViewModel(DataSourceJoinMode value, string label)
        {
            Value = value;
            Label = label;
        }

        public static List<DataSourceJoinModeViewModel> Values
        {
            get
            {
                // A new list is built on every get, but it holds the same two shared instances.
                return new List<DataSourceJoinModeViewModel>
                    {
                         Inner, Outer
                    };
            }
        }

        /// <summary>
        /// Equals and GetHashCode depend on this setter-backed value, so it should not change while
        /// the instance is used as a hash key.
        /// </summary>
        public DataSourceJoinMode Value { get; set; }
        public string Label { get; set; }

        public override int GetHashCode()
        {
            return (Value.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            // Equal when obj is a view model with the same Value.
            var other = obj as DataSourceJoinModeViewModel;
            return other != null && other.Value.Equals(Value);
        }

        /// <summary>
        /// Returns the enum name, not the display label.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Throws InvalidOperationException if the mode is neither Inner nor Outer.
        /// </summary>
        public static DataSourceJoinModeViewModel GetValue(DataSourceJoinMode sort)
        {
            return Values.First(val => val.Value.Equals(sort));
        }
    }
    
    public class DataSourceJoinModeViewModelConverter : MarkupExtension, IValueConverter
    {
        private static DataSourceJoinModeViewModelConverter _instance;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is DataSourceJoinMode)
            {
                return DataSourceJoinModeViewModel.GetValue((DataSourceJoinMode) value);
            }
            // Any input other than a DataSourceJoinMode, null included, yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (value is DataSourceJoinModeViewModel)
            {
                return (value as DataSourceJoinModeViewModel).Value;
            }
            // Null or any other non-view-model input maps back to Inner.
            return DataSourceJoinMode.Inner;
        }

        #endregion

        #region MarkupExtension members

        /// <summary>
        /// Creates the converter on first use, then returns that same static instance for every
        /// later use.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new DataSourceJoinModeViewModelConverter());
        }

        #endregion
    }
}
