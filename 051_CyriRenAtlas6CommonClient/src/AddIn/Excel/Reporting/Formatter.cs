/*
 * Applies one of three value conversions behind GetValue: a .NET composite format string, turning
 * Time values into OLE Automation dates (the serial numbers Excel uses for dates), or passing the
 * value through. Each factory method creates an instance and binds InnerGetValue to the matching
 * instance method; the factories are the only shown way to set that delegate.
 */
using System;
using CyriRen.Atlas6.Common.PCL.AtlasType;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class Formatter
    {
        private string NetFormat { get; set; }
        private Func<object, object> InnerGetValue { get; set; }

        public object GetValue(object value)
        {
            return InnerGetValue(value);
        }

        private static object FormatValue(string format, object value)
        {
            try
            {
                // A null or empty format returns the value as it is, and a format string that
                // throws returns the raw value instead of failing the row.
                return !string.IsNullOrEmpty(format) ? string.Format(format, value) : value;
            }
            catch (Exception)
            {
                return value;
            }
        }

        private object GetStringFormattedValue(object value)
        {
            return FormatValue(NetFormat, value);
        }

        private object GetTimeOLEValue(object value)
        {
            // Values that are not Time, including null, pass through unchanged.
            if (value is Time)
            {
                return ((Time)value).ToDateTime().ToOADate();
            }
            return value;
        }

        private object GetRawValue(object value)
        {
            return value;
        }

        public static Formatter CreateStringFormat(string format)
        {
            var formatter = new Formatter { NetFormat = format };
            formatter.InnerGetValue = formatter.GetStringFormattedValue;
            return formatter;
        }

        public static Formatter CreateTimeFormatter()
        {
            var formatter = new Formatter();
            formatter.InnerGetValue = formatter.GetTimeOLEValue;
            return formatter;
        }

        public static Formatter CreateRawValue()
        {
            var formatter = new Formatter();
            formatter.InnerGetValue = formatter.GetRawValue;
            return formatter;
        }
    }
}
