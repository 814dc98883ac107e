/*
 * Converts between the type names in Constants.SupportedTypes and CLR types, gives a default value
 * for each type name, rounds dates down to a period start, and picks the result type for
 * aggregated fields. The two DataType overloads are not exact inverses: "Real" maps to decimal,
 * but both double and decimal map back to "Real", and "Date" maps to DateTime, which maps back to
 * "DateTime". Unknown or null type names fall back to string in DataType and to a null default in
 * GetDefaultValue.
 */
using System;
using System.Globalization;
using CyriRen.Atlas6.Common.PCL.AtlasType;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL
{
  public static class TypeUtil
  {
    public static System.Type DataType(this string type)
    {
      System.Type dataType = typeof(string);

      // A null type matches no case and goes to default; so do "String", "Enum", "Guid",
      // "VarString" and any misspelling, all giving string.
      switch (type)
      {
        case Constants.SupportedTypes.REAL:
          //Use decimal type for all real values
          dataType = typeof(decimal);
          break;
        case Constants.SupportedTypes.INT64:
          dataType = typeof(long);
          break;
        case Constants.SupportedTypes.INT16:
          dataType = typeof(short);
          break;
        case Constants.SupportedTypes.DATE:
        case Constants.SupportedTypes.DATETIME:
          dataType = typeof(DateTime);
          break;
        case Constants.SupportedTypes.TIME:
          dataType = typeof(Time);
          break;
        case Constants.SupportedTypes.INTEGER:
          dataType = typeof(int);
          break;
        default:
          dataType = typeof(string);
          break;
      }

      return dataType;
    }

    /// <summary>
    /// Checks run in order and stop at the first match. Types not listed, such as bool or Guid, and
    /// a null type all give "String".
    /// </summary>
    public static string DataType(System.Type type)
    {
      if (type == typeof(string))
        return Constants.SupportedTypes.STRING;
      else if (type == typeof(double) || type == typeof(decimal))
        return Constants.SupportedTypes.REAL;
      else if (type == typeof(int))
        return Constants.SupportedTypes.INTEGER;
      else if (type == typeof(long))
        return Constants.SupportedTypes.INT64;
      else if (type == typeof(short))
        return Constants.SupportedTypes.INT16;
      else if (type == typeof(DateTime))
        return Constants.SupportedTypes.DATETIME;
      else if (type == typeof(Time))
        return Constants.SupportedTypes.TIME;

      return Constants.SupportedTypes.STRING;
    }

    /// <summary>
    /// Each numeric name gives a zero boxed in the same CLR type that DataType returns, for example
    /// "Int16" gives a boxed short. Dates, times, strings and unknown names give null.
    /// </summary>
    public static object GetDefaultValue(this string type)
    {
      object defaultValue;

      switch (type)
      {
        case Constants.SupportedTypes.REAL:
          //Use decimal type for all real values
          defaultValue = decimal.Zero;
          break;
        case Constants.SupportedTypes.INT64:
          defaultValue = (long)0;
          break;
        case Constants.SupportedTypes.INT16:
          defaultValue = (Int16)0;
          break;
        case Constants.SupportedTypes.DATE:
        case Constants.SupportedTypes.DATETIME:
          defaultValue = null;
          break;
        case Constants.SupportedTypes.TIME:
          defaultValue = null;
          break;
        case Constants.SupportedTypes.INTEGER:
          defaultValue = (int)0;
          break;
        default:
          defaultValue = null;
          break;
      }

      return defaultValue;
    }

    /// <summary>
    /// Rounds down to the start of the period. Day, Month, Quarter and Year build a new DateTime,
    /// so the result's Kind is Unspecified. Week uses date.Date, which keeps the input's Kind.
    /// </summary>
    public static DateTime RoundDate(DataRoundingType type, DateTime date)
    {
      switch (type)
      {
        case DataRoundingType.Day:
          date = new DateTime(date.Year, date.Month, date.Day);
          break;
        case DataRoundingType.Week:
          // The week start comes from the current thread's culture, so the same date can round to
          // a different day under another culture.
          var firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
          // Steps back to the culture's first day of the week, e.g. Sunday with a Monday first day
          // moves back six days. The time of day is dropped.
          date = date.Date.AddDays(-((7 + (int)date.DayOfWeek - (int)firstDay) % 7));
          break;
        case DataRoundingType.Month:
          date = new DateTime(date.Year, date.Month, 1);
          break;
        case DataRoundingType.Quarter:
          // quarter runs from 0 to 3: month 8 gives (8 - 1) / 3 = 2, so the result starts in month
          // 7.
          var quarter = (date.Month - 1)/3;
          date = new DateTime(date.Year, 1 + quarter*3, 1);
          break;
        case DataRoundingType.Year:
          date = new DateTime(date.Year, 1, 1);
          break;
        default:
          // DataRoundingType.None also reaches this branch and throws, so callers must handle None
          // before calling.
          throw new NotSupportedException(string.Format("Unsupported data rounding: {0}", type));
      }

      return date;
    }

    public static bool IsNumeric(this string type)
    {
      if (string.IsNullOrEmpty(type))
        return false;

      // The comparisons are exact and case-sensitive, so "real" and "Enum" are not numeric.
      return type.Equals(Constants.SupportedTypes.REAL) || type.Equals(Constants.SupportedTypes.INTEGER) ||
             type.Equals(Constants.SupportedTypes.INT64) || type.Equals(Constants.SupportedTypes.INT16);
    }

    public static bool IsDate(this string type)
    {
      if (string.IsNullOrEmpty(type))
        return false;

      // "Time" is not counted as a date.
      return type.Equals(Constants.SupportedTypes.DATE) || type.Equals(Constants.SupportedTypes.DATETIME);
    }

    /// <summary>
    /// Count takes precedence, so counting a DateTime field gives "Integer". Otherwise, rounding a
    /// "Date" or "DateTime" field gives "Date". Any other field keeps its type, even when a
    /// rounding is set.
    /// </summary>
    public static string ComputeType(string fieldType, Aggregation aggregation, DataRoundingType dataRoundingType)
    {
      if (aggregation == Aggregation.Count)
      {
        return Constants.SupportedTypes.INTEGER;
      }

      if (dataRoundingType != DataRoundingType.None && IsDate(fieldType))
      {
        return Constants.SupportedTypes.DATE;
      }

      return fieldType;
    }
  }
}
