// Stand-in for Telerik UI for WPF data (Telerik.Windows.Data): aggregate functions a grid column
// totals its values with (sum, count, min, max), the result written with ResultFormatString.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telerik.Windows.Data
{
    public abstract class AggregateFunction
    {
        public string ResultFormatString { get; set; }

        public abstract object Calculate(IEnumerable<object> values);

        public string FormatResult(object result)
        {
            return string.IsNullOrEmpty(ResultFormatString)
                ? Convert.ToString(result, CultureInfo.CurrentCulture)
                : string.Format(CultureInfo.CurrentCulture, ResultFormatString, result);
        }

        protected static IEnumerable<object> Present(IEnumerable<object> values)
        {
            return values.Where(v => v != null && !(v is DBNull));
        }
    }

    public abstract class EnumerableSelectorAggregateFunction : AggregateFunction
    {
        /// <summary>
        /// SourceField is not read here; callers pass the values already selected, whereas Telerik
        /// selects this member from each item.
        /// </summary>
        public string SourceField { get; set; }

        public Type SourceFieldType { get; set; }
    }

    public class SumFunction : EnumerableSelectorAggregateFunction
    {
        public override object Calculate(IEnumerable<object> values)
        {
            return Present(values).Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
        }
    }

    public class CountFunction : AggregateFunction
    {
        public override object Calculate(IEnumerable<object> values)
        {
            return values.Count();
        }
    }

    public class MinFunction : EnumerableSelectorAggregateFunction
    {
        public override object Calculate(IEnumerable<object> values)
        {
            return Present(values).Min();
        }
    }

    public class MaxFunction : EnumerableSelectorAggregateFunction
    {
        public override object Calculate(IEnumerable<object> values)
        {
            return Present(values).Max();
        }
    }
}
