/*
 * Pairs each NumberSequenceCondition value with a display label for binding, and supplies a
 * converter that maps a condition to that label. The three static instances are created when the
 * type is first used, and Values and GetValue hand out those same instances, so reference
 * comparison in a selector works. The converter is a markup extension that hands XAML one shared
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class NumberSequenceConditionViewModel
    {
        public NumberSequenceConditionViewModel(NumberSequenceCondition value, string label)
        {
            Value = value;
            Label = label;
        }

        public NumberSequenceCondition Value { get; set; }
        public string Label { get; set; }

        public static NumberSequenceConditionViewModel OnceOnlyModel = new NumberSequenceConditionViewModel(NumberSequenceCondition.OnceOnly, AtlasLabel.Instance.OnceOnly);
        public static NumberSequenceConditionViewModel InConnectionWithBalance = new NumberSequenceConditionViewModel(NumberSequenceCondition.InConnectionWithBalance, AtlasLabel.Instance.InConnectionWithBalance);
        public static NumberSequenceConditionViewModel EveryLine = new NumberSequenceConditionViewModel(NumberSequenceCondition.EveryLine, AtlasLabel.Instance.PerLine);

        public static List<NumberSequenceConditionViewModel> Values
        {
            get
            {
                // A new list is built on each read, so one caller changing it does not affect
                // another; the entries are still the shared static instances.
                return new List<NumberSequenceConditionViewModel>(new[]
                {
                    OnceOnlyModel,
                    InConnectionWithBalance,
                    EveryLine
                });
            }
        }


        public static NumberSequenceConditionViewModel GetValue(NumberSequenceCondition numSeqCondition)
        {
            // First throws InvalidOperationException when the condition is not one of the three
            // listed instances.
            return Values.First(r => r.Value.Equals(numSeqCondition));
        }
    }

    public class NumberSequenceConditionToLabelConverter : MarkupExtension, System.Windows.Data.IValueConverter
    {
        private static NumberSequenceConditionToLabelConverter _instance;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a NumberSequenceCondition, including null, converts to null.
            if (value is NumberSequenceCondition)
            {
                return NumberSequenceConditionViewModel.GetValue((NumberSequenceCondition)value).Label;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The converter instance is created on first use and reused for every later XAML
            // reference.
            return _instance ?? (_instance = new NumberSequenceConditionToLabelConverter());
        }
    }
}
