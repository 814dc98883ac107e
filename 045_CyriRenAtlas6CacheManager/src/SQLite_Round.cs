/*
 * Registers a scalar SQLite function named round that rounds a date-time value by the
 * DataRoundingType name given first. It returns null unless exactly two arguments are passed.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CacheManager
{
    [SQLiteFunction(Name = NAME, FuncType = FunctionType.Scalar)]
    public class SQLite_Round : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args.Length == 2)
            {
                object roundingTypeArg = args[0];
                object valueArg = args[1];

                DataRoundingType roundingType;
                // The parse result is not checked, so an unknown name leaves roundingType at the
                // enum's default value.
                Enum.TryParse(roundingTypeArg.ToString(), out roundingType);

                DateTime value = DateTime.SpecifyKind(Convert.ToDateTime(valueArg), DateTimeKind.Utc);
                value = TypeUtil.RoundDate(roundingType, value);

                // The rounded value is turned into text with the current culture and parsed back
                // using that same culture.
                return SQLiteConvert.ToDateTime(value.ToString(CultureInfo.CurrentCulture), SQLiteDateFormats.CurrentCulture, DateTimeKind.Unspecified, null);
            }
         
            return null;
        }

        public const string NAME = "round";

    }
}
