// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): field summaries
// (sum, average, maximum, minimum, count of a field's values) and where the grid shows them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Computes a summary over the values of a field; one shared instance per kind.
    /// </summary>
    public abstract class SummaryCalculator
    {
        public static readonly SummaryCalculator Sum = new Calculator(values => values.Sum());
        public static readonly SummaryCalculator Average = new Calculator(values => values.Count == 0 ? 0 : values.Average());
        public static readonly SummaryCalculator Maximum = new Calculator(values => values.Count == 0 ? 0 : values.Max());
        public static readonly SummaryCalculator Minimum = new Calculator(values => values.Count == 0 ? 0 : values.Min());
        public static readonly SummaryCalculator Count = new Calculator(values => values.Count);

        public abstract decimal Calculate(IEnumerable<decimal> values);

        private sealed class Calculator : SummaryCalculator
        {
            private readonly System.Func<List<decimal>, decimal> _calculate;

            public Calculator(System.Func<List<decimal>, decimal> calculate)
            {
                _calculate = calculate;
            }

            public override decimal Calculate(IEnumerable<decimal> values)
            {
                return _calculate(values.ToList());
            }
        }
    }

    /// <summary>
    /// A summary of one field: the calculator and the format of its result.
    /// </summary>
    public class SummaryDefinition
    {
        public string Key { get; set; }

        public string SourceFieldName { get; set; }

        public SummaryCalculator Calculator { get; set; }

        public string StringFormat { get; set; }
    }

    public class SummaryDefinitionCollection : ObservableCollection<SummaryDefinition>
    {
    }

    /// <summary>
    /// Which fields the user may add summaries to.
    /// </summary>
    public enum SummaryUIType
    {
        MultiSelectForNumericsOnly,
        MultiSelect
    }

    /// <summary>
    /// Where summaries are shown.
    /// </summary>
    public enum SummaryDisplayAreas
    {
        BottomFixed
    }
}
