/*
 * Wraps the SortOrder enum in a labelled view model and converts between the two in WPF bindings.
 * Three shared static instances carry labels read from AtlasLabel.Instance when the class is first
 * initialized. Values and ValuesWithoutNone build a new list of those same instances on every
 * access. Equality and hashing use only Value, so a newly constructed wrapper equals the shared
 * one with the same SortOrder. The converter maps SortOrder to its wrapper through GetValue and
 * back again, and as a markup extension it hands out a single shared instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class SortOrderViewModel
    {
        public static SortOrderViewModel None = new SortOrderViewModel(SortOrder.None, AtlasLabel.Instance.None);
        public static SortOrderViewModel Ascending = new SortOrderViewModel(SortOrder.Ascending, AtlasLabel.Instance.Ascending);
        public static SortOrderViewModel Descending = new SortOrderViewModel(SortOrder.Descending, AtlasLabel.Instance.Descending);

        public SortOrder Value { get; set; }
        public string Label { get; set; }
        public SortOrderViewModel(SortOrder value, string label)
        {
            Value = value;
            Label = label;
        }

        public static List<SortOrderViewModel> Values => new List<SortOrderViewModel> { None, Ascending, Descending };
        public static List<SortOrderViewModel> ValuesWithoutNone => new List<SortOrderViewModel> { Ascending, Descending };

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Equal when obj is a view model with the same Value.
            var other = obj as SortOrderViewModel;
            return other != null && other.Value.Equals(Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static SortOrderViewModel GetValue(SortOrder sort)
        {
            // Matches through Equals on Value. First throws InvalidOperationException when no
            // entry matches, for example for an integer cast to SortOrder outside the three
            // values.
            return Values.First(val => val.Value.Equals(sort));
        }
    }

    public class SortOrderViewModelConverter : MarkupExtension, IValueConverter
    {
        private static SortOrderViewModelConverter _instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not a SortOrder, null included, converts to null.
            if (value is SortOrder)
            {
                return SortOrderViewModel.GetValue((SortOrder)value);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SortOrderViewModel)
            {
                return (value as SortOrderViewModel).Value;
            }

            // Any input that is not a wrapper, null included, converts back to SortOrder.None.
            return SortOrder.None;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Creates the converter on first use and returns that same instance on every later
            // call.
            return _instance ?? (_instance = new SortOrderViewModelConverter());
        }
    }
}
