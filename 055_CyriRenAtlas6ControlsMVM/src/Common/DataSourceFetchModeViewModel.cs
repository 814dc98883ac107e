/*
 * Pairs each DataSourceFetchMode with a short display label, so a WPF list can offer the two modes
 * and bind the choice to an enum property. The two shared instances are handed out by Values and
 * GetValue. Equality and hashing use only Value, so any instance holding the same mode matches a
 * shared one. The converter maps the enum to its shared view model and back, and as a markup
 * extension it supplies one static converter object.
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
    public class DataSourceFetchModeViewModel
    {
        public static DataSourceFetchModeViewModel OneToOne = new DataSourceFetchModeViewModel(DataSourceFetchMode.OneToOne,"1-1");
        public static DataSourceFetchModeViewModel OneToMany = new DataSourceFetchModeViewModel(DataSourceFetchMode.OneToMany, "1-n");

        public DataSourceFetchModeViewModel(DataSourceFetchMode value, string label)
        {
            Value = value;
            Label = label;
        }

        /// <summary>
        /// Each get builds a new list around the same two instances, so changing the list does not
        /// affect later calls.
        /// </summary>
        public static List<DataSourceFetchModeViewModel> Values
        {
            get
            {
                return new List<DataSourceFetchModeViewModel>
                    {
                        OneToOne,
                        OneToMany
                    };
            }
        }

        /// <summary>
        /// Equals and GetHashCode read Value, so changing it after the instance is put in a hashed
        /// collection would make the collection lose track of it.
        /// </summary>
        public DataSourceFetchMode Value { get; set; }
        public string Label { get; set; }

        public override int GetHashCode()
        {
            return (Value.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            // Equal when obj is a view model with the same Value.
            var other = obj as DataSourceFetchModeViewModel;
            return other != null && other.Value.Equals(Value);
        }

        /// <summary>
        /// Returns the enum name, not Label.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// First throws InvalidOperationException for a mode that is neither OneToOne nor
        /// OneToMany, such as an undefined value cast to the enum.
        /// </summary>
        public static DataSourceFetchModeViewModel GetValue(DataSourceFetchMode sort)
        {
            return Values.First(val => val.Value.Equals(sort));
        }
    }

    public class DataSourceFetchModeViewModelConverter : MarkupExtension, IValueConverter
    {
        private static DataSourceFetchModeViewModelConverter _instance;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is DataSourceFetchMode)
            {
                return DataSourceFetchModeViewModel.GetValue((DataSourceFetchMode) value);
            }
            // Anything that is not a DataSourceFetchMode, null included, converts to null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (value is DataSourceFetchModeViewModel)
            {
                return (value as DataSourceFetchModeViewModel).Value;
            }
            // A value that is not a view model, such as null when nothing is selected, is written
            // back as OneToOne.
            return DataSourceFetchMode.OneToOne;
        }

        #endregion

        #region MarkupExtension members

        /// <summary>
        /// The first call creates the converter, and every later markup use gets that same object.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new DataSourceFetchModeViewModelConverter());
        }

        #endregion
    }
}
