/*
 * Maps a data type, given as a Type or as a string resolved by TypeUtil.DataType, to a list of
 * label and format-string pairs. DateTime gets eight date and time formats; int, long, decimal and
 * double get seven number formats; anything else gets an empty list. The class works as a one-way
 * XAML value converter available through markup-extension syntax, and StringFormatComboBox also
 * calls the static GetFormatTypes directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.Common.Controls
{
    [ValueConversion(typeof(Type),typeof(StringFormat[]))]
    public class StringFormatListConverter : MarkupExtension, IValueConverter
    {
        private static StringFormatListConverter _instance;

        /// <summary>
        /// Every use as a markup extension returns the same shared instance, so XAML can write the
        /// converter inline without a resource entry.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new StringFormatListConverter());
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // targetType, parameter and culture are ignored; only the bound value chooses the
            // list.
            return GetFormatTypes(value);
        }

        public static IEnumerable<StringFormat> GetFormatTypes(object value)
        {
            if (IsDateTime(value))
            {
                return new []
                {
                    new StringFormat("Short date", "d"),
                    new StringFormat("Long date", "D"),
                    new StringFormat("Short time", "t"),
                    new StringFormat("Long time", "T"),
                    new StringFormat("Full short date time", "f"),
                    new StringFormat("Full long date time", "F"),
                    new StringFormat("General short date time", "g"),
                    new StringFormat("General long date time", "G"),
                };
            }
            if (IsNumeric(value))
            {
                return new[]
                {
                    new StringFormat("Currency","C"),
                    new StringFormat("Percent","P"),
                    new StringFormat("General","G"),
                    new StringFormat("Number","N"),
                    new StringFormat("2 decimal points","N2"),
                    new StringFormat("3 decimal points","N3"),
                    new StringFormat("4 decimal points","N4"),
                };
            }

            // Any other type, a null, or a value that is neither a string nor a Type falls through
            // to a new empty array, so callers get an empty list rather than null.
            return new StringFormat[0];
        }

        private static bool IsNumeric(object value)
        {
            Type type;
            if (value is string)
            {
                type = TypeUtil.DataType((string)value);
            }
            else if (value is Type)
            {
                type = (Type)value;
            }
            else
            {
                return false;
            }
            // Only these four types count; float, short or byte, for example, get the empty list.
            return type == typeof(int) || type == typeof(long) || type == typeof(decimal) || type == typeof(double);
        }

        private static bool IsDateTime(object value)
        {
            Type type;
            if (value is string)
            {
                type = TypeUtil.DataType((string) value);
            }
            else if (value is Type)
            {
                type = (Type)value;
            }
            else
            {
                return false;
            }
            return type == typeof (DateTime);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported, so a binding that writes back through this
            // converter throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// One choice in the list: Label is the text to show and Format is a standard .NET format
    /// specifier, such as N2 for two decimals.
    /// </summary>
    public class StringFormat
    {
        public string Label { get; set; }

        public string Format{ get; set; }

        public StringFormat(string label, string format)
        {
            Label = label;
            Format = format;
        }
    }

}
