/*
 * Registers a scalar SQLite function named datefmt that formats a date string with a .NET format
 * string. Its arguments are the format, a flag where 1 means local time, and the date text, which
 * Convert.ToDateTime parses with the current culture.
 */
using System;
using System.Data.SQLite;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CacheManager
{
    [SQLiteFunction(Name = NAME, FuncType = FunctionType.Scalar)]
    public class SQLite_NetDateFormat : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            string format = args[0].ToString();
            bool isLocalTime = Convert.ToInt32(args[1]) == 1;
            string dateString = (string)args[2];
            DateTime inputDateTime = Convert.ToDateTime(dateString);

            // A trailing Z, in either letter case, selects the first branch. There, with the flag
            // set, the parsed value is formatted as it is; otherwise ToUniversalTime is applied
            // first. Any other input has ToLocalTime applied only when the flag is set.
            if (dateString.EndsWith("Z", StringComparison.CurrentCultureIgnoreCase))
            {
                // input UTC
                var utcDateTime = DateTime.SpecifyKind(inputDateTime, DateTimeKind.Local);
                if (isLocalTime)
                {
                    return utcDateTime.ToString(format);
                }
                
                var localDateTime = utcDateTime.ToUniversalTime();               
                return localDateTime.ToString(format);
            }
            else
            {
                // input Local
                var localDateTime = DateTime.SpecifyKind(inputDateTime, DateTimeKind.Utc);
                if (isLocalTime)
                {
                    var utcDateTime = localDateTime.ToLocalTime();
                    return utcDateTime.ToString(format);
                }

                return localDateTime.ToString(format);
            }
        }

        public const string NAME = "datefmt";
    }
}
