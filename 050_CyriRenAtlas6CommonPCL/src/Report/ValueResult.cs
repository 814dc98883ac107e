/*
 * A running total of sum, count, minimum and maximum, merged by Aggregate.
 */
using System;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    public struct ValueResult
    {
        public decimal Sum;
        public decimal Count;
        public decimal Min;
        public decimal Max;

        public ValueResult(decimal sum, decimal count, decimal min, decimal max)
        {
            Sum = sum;
            Count = count;
            Min = min;
            Max = max;
        }

        public ValueResult(ValueResult other)
        {
            Sum = other.Sum;
            Count = other.Count;
            Min = other.Min;
            Max = other.Max;
        }

        /// <summary>
        /// Yields 0 for an empty result instead of dividing by zero.
        /// </summary>
        public decimal Average { get { return Count != 0 ? Sum / Count : 0; } }

        /// <summary>
        /// Returns a new merged value and leaves both operands unchanged. Count here is the
        /// original count, since r.Count has already grown. For example, {10,2,3,7} merged with
        /// {5,1,5,5} gives {15,3,3,7}, with Average 5.
        /// </summary>
        public ValueResult Aggregate(ValueResult other)
        {
            ValueResult r = new ValueResult(this);
            r.Sum += other.Sum;
            r.Count += other.Count;
            // An all-zero default has Min and Max of 0 but a Count of 0, so its Min and Max are
            // skipped when merging.
            r.Min = Count == 0 ? other.Min : other.Count == 0 ? r.Min : Math.Min(r.Min, other.Min);
            r.Max = Count == 0 ? other.Max : other.Count == 0 ? r.Max : Math.Max(r.Max, other.Max);

            return r;
        }
    }
}
