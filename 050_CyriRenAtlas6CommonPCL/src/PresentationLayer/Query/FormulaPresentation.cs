/*
 * Holds a formula string, its type and a lazily created FormulaStyle. FormulaStyle formats a
 * numeric result by optionally inverting its sign, then applying a .NET custom number format built
 * from the thousand-separator and decimal-place settings.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    #region Enumeration


    #endregion


    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class FormulaPresentation : IPresentation
    {
        [DataMember]
        public string Formula { get; set; }

        [DataMember]
        public FormulaType Type { get; set; }

        [DataMember]
        private FormulaStyle _style;
        public FormulaStyle Style { get { return _style ?? (_style = new FormulaStyle()); } set { _style = value; } }
    }

    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class FormulaStyle
    {
        /// <summary>
        /// Defaults to two decimals for instances created in code; deserialization restores the
        /// stored value.
        /// </summary>
        [DataMember]
        private int _numDecimals = 2;

        public FormulaStyle()
        {
            InsertMethod = FormulaInsertMethod.UDF;
        }

        [DataMember]
        public bool IsInvertSign { get; set; }

        [DataMember]
        public bool IsShowThousandSeparator { get; set; }

        [DataMember]
        public bool IsShowTitle { get; set; }

        public int NumDecimals { get { return _numDecimals; } set { _numDecimals = value; } }

        /// <summary>
        /// Example: separators on, NumDecimals 2, IsInvertSign true and value 1234.5 give format
        /// "#,##0.00" applied to -1234.5, which is "-1,234.50" in a culture with comma grouping and
        /// dot decimals. A NumDecimals of zero or less adds no fraction part.
        /// </summary>
        public string FormatBalance(double value)
        {
            var formatBuilder = new System.Text.StringBuilder();

            var formattedValue = GetValue(value);
            if (IsShowThousandSeparator)
            {
                formatBuilder.Append("#,##0"); 
            }
            else
            {
                formatBuilder.Append("0");
            }
            if (NumDecimals > 0)
            {
                formatBuilder.Append("." + string.Concat(Enumerable.Repeat('0', NumDecimals)));
            }
            return formattedValue.ToString(formatBuilder.ToString());
        }

        public double GetValue(double value)
        {
            return IsInvertSign ? -value : value;
        }

        public FormulaInsertMethod InsertMethod { get; set; }
    }
}
