/*
 * Truncates DateTime values to the start of their day, week, month, quarter, year or period, and
 * steps a value forward by one such interval. Round walks every row of a query result and passes
 * one field's value through RoundValue. RoundValue and NextValue branch on the runtime type name,
 * so only DateTime values change and every other value comes back as given. The Period cases ask
 * the PeriodResult supplied at construction for the period that contains the value.
 */
using System;
using System.Data;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.Query;

namespace CyriRen.Atlas6.Common
{
    public class DataRounding
    {

        /// <summary>
        /// Only the Period cases read this. A null PeriodResult throws NullReferenceException
        /// there, but only when Period rounding is asked for.
        /// </summary>
        private CyriRen.Atlas6.Common.Query.PeriodResult _periodResult;

        public DataRounding(CyriRen.Atlas6.Common.Query.PeriodResult periodResult)
        {
            _periodResult = periodResult;
        }

        public IQueryResult Round(IQueryResult queryResult, string fieldKey, DataRoundingType dataRoundingType)
        {
            // Prepares the result for the Read loop below. The same result object is returned, so
            // the caller sees whatever Add changed.
            queryResult.InitReader();

            while (queryResult.Read())
            {
                queryResult.Add(fieldKey, RoundValue(queryResult.GetValue(fieldKey), dataRoundingType));
            }

            return queryResult; 
        }

        public Object RoundValue(object value, DataRoundingType dataRounding)
        {
            object reply = value;

            // A null value is returned as null.
            if (value != null)
            {
                // A boxed Nullable<DateTime> boxes as a DateTime or as null, so nullable dates
                // match here too. Types such as DateTimeOffset or strings fall through unchanged.
                string typeOfValue = value.GetType().ToString();

                switch (typeOfValue)
                {
                    case "System.DateTime":
                        reply=RoundValueDateTime(value, dataRounding, reply);
                        break;
                }
            }
            return reply;
        }

        private Object RoundValueDateTime(object value, DataRoundingType dataRounding, object reply)
        {
            DateTime dt;
            switch (dataRounding)
            {
                case DataRoundingType.Day:
                    //reset to midnight
                    dt = (DateTime) value;
                    // Subtracting TimeOfDay keeps the date and gives midnight, so a Wednesday at
                    // 14:30 becomes that Wednesday at 00:00.
                    reply = dt.Subtract(((DateTime) value).TimeOfDay);

                    break;
                case DataRoundingType.Week:

                    //get start of the week (ie: previous Sunday )
                    dt = (DateTime) value;
                    dt = dt.Subtract(((DateTime) value).TimeOfDay);
                    // DayOfWeek runs from 0 for Sunday to 6 for Saturday, so this lands on the
                    // Sunday on or before the date. A Wednesday (3) goes back 3 days, and a Sunday
                    // stays put.
                    reply = dt.AddDays((Int32) ((DateTime) value).DayOfWeek*-1);

                    break;
                case DataRoundingType.Month:

                    //set to first of the month
                    dt = (DateTime) value;
                    dt = dt.Subtract(((DateTime) value).TimeOfDay);
                    // Moving back Day minus 1 days reaches the 1st, so the 17th goes back 16 days.
                    reply = dt.AddDays(((DateTime) value).Day*-1 + 1);

                    break;
                case DataRoundingType.Quarter:

                    reply = RoundValueDateTimeQuarter(value, reply);

                    break;
                case DataRoundingType.Year:

                    //set to jan 1
                    dt = (DateTime) value;
                    dt = dt.Subtract(((DateTime) value).TimeOfDay);
                    // Same method with DayOfYear: day 60 goes back 59 days to the first day of the
                    // year.
                    reply = dt.AddDays(((DateTime) value).DayOfYear*-1 + 1);

                    break;
                case DataRoundingType.Period:

                    // The period's StartDate is returned exactly as GetPeriod gives it, with no
                    // time-of-day stripping here.
                    reply = _periodResult.GetPeriod((DateTime)value).StartDate;
                        
                    break;
            }
            return reply;
        }

        private object RoundValueDateTimeQuarter(object value, object reply)
        {
            DateTime dt;
            dt = (DateTime) value;
            dt = dt.Subtract(((DateTime) value).TimeOfDay);

            //set to first of the month
            dt = dt.AddDays(((DateTime) value).Day*-1 + 1);

            // dt is already the 1st of its month at midnight. The first month of each quarter (1,
            // 4, 7, 10) stays, the second goes back one month and the third goes back two. For
            // example, a date in August becomes the 1st of July.
            switch (dt.Month)
            {
                case 1:

                    reply = dt;
                    break;
                case 2:

                    reply = dt.AddMonths(-1);
                    break;
                case 3:

                    reply = dt.AddMonths(-2);
                    break;
                case 4:

                    reply = dt;
                    break;
                case 5:

                    reply = dt.AddMonths(-1);
                    break;
                case 6:
                    reply = dt.AddMonths(-2);
                    break;
                case 7:

                    reply = dt;
                    break;
                case 8:

                    reply = dt.AddMonths(-1);
                    break;
                case 9:

                    reply = dt.AddMonths(-2);
                    break;
                case 10:

                    reply = dt;
                    break;
                case 11:

                    reply = dt.AddMonths(-1);
                    break;
                case 12:

                    reply = dt.AddMonths(-2);
                    break;
            }

            return reply;
        }

        public Object NextValue(object value, DataRoundingType dataRounding)
        {
            object reply = value;

            // Unlike RoundValue, this has no null check, so a null value throws
            // NullReferenceException at GetType.
            string typeOfValue = value.GetType().ToString();

            switch (typeOfValue)
            {
                case "System.DateTime":
                    reply=NextValueDateTime(value, dataRounding, reply);
                    break;
            }
            return reply;
        }

        private object NextValueDateTime(object value, DataRoundingType dataRounding, object reply)
        {
            switch (dataRounding)
            {
                case DataRoundingType.Day:
                    // Adds one interval to the value as given, without rounding it first. The
                    // guard returns DateTime.MaxValue instead of adding when the result would pass
                    // the top of the range, so the Add call never throws
                    // ArgumentOutOfRangeException.
                    reply = (DateTime) value < DateTime.MaxValue.AddDays(-1) ? ((DateTime) value).AddDays(1) : DateTime.MaxValue;
                    break;
                case DataRoundingType.Week:
                    reply = (DateTime) value < DateTime.MaxValue.AddDays(-7) ? ((DateTime) value).AddDays(7) : DateTime.MaxValue;
                    break;
                case DataRoundingType.Month:
                    // AddMonths clamps the day to the length of the target month, so the 31st
                    // becomes the 30th in a 30-day month. A value rounded to the 1st is not
                    // affected.
                    reply = (DateTime) value < DateTime.MaxValue.AddMonths(-1) ? ((DateTime) value).AddMonths(1)  : DateTime.MaxValue;
                    break;
                case DataRoundingType.Quarter:

                    reply = (DateTime) value < DateTime.MaxValue.AddMonths(-3) ? ((DateTime) value).AddMonths(3)  : DateTime.MaxValue;
                    break;

                case DataRoundingType.Year:

                    reply = (DateTime) value < DateTime.MaxValue.AddYears(-1) ? ((DateTime) value).AddYears(1)  : DateTime.MaxValue;
                    break;

                case DataRoundingType.Period:

                    // Returns the day after the current period's EndDate, or MaxValue when that
                    // end is near the top of the range.
                    reply = _periodResult.GetPeriod((DateTime)value).EndDate < DateTime.MaxValue.AddDays(-1) ? _periodResult.GetPeriod((DateTime)value).EndDate.AddDays(1) : DateTime.MaxValue;

                    break;
            }
            return reply;
        }
    }
}
