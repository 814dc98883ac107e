/*
 * A value column that pairs its column with an aggregation. It can read a row's cell as a decimal,
 * or pick the matching figure from an accumulated result.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class ValueColumnGroup : ColumnGroup
    {
        public ValueColumnGroup(ReportColumn field, Aggregation aggregation, int index) : base(field, index)
        {
            Aggregation = aggregation;
        }

        /// <summary>
        /// GetData is the base class's cell lookup. Convert.ToDecimal turns null into 0. Any other
        /// value that cannot be converted is rethrown with the field name, runtime type and value.
        /// </summary>
        public decimal GetValue(IList<object> row)
        {
            var data = GetData(row);
            try
            {
                return Convert.ToDecimal(data);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Numeric data expected for '{0}'. Got '{1}' ({2})", Field.Name, data.GetType().Name, data), ex);
            }
        }

        public Aggregation Aggregation { get; set; }
        /// <summary>
        /// Count comes back as a decimal. An Aggregation outside the five handled values throws.
        /// </summary>
        public decimal GetValue(ValueResult value)
        {
            switch (Aggregation)
            {
                case Aggregation.Average:
                    return value.Average;
                case Aggregation.Sum:
                    return value.Sum;
                case Aggregation.Minimum:
                    return value.Min;
                case Aggregation.Maximum:
                    return value.Max;
                case Aggregation.Count:
                    return value.Count;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
