/*
 * Rounds DateTime values down to the start of a day, week, month, quarter, year or ledger period,
 * and steps a value forward by one such unit. Round walks a query result from its first row and
 * replaces one field in each row with its rounded value. RoundValue and NextValue choose their
 * branch by runtime type, so values that are not DateTime are returned unchanged. Ledger periods
 * come from the PeriodResult given to the constructor, which both rounding and stepping consult.
 */
using CyriRen.Atlas40.AtlasCommon.Type;
using static CyriRen.Atlas40.AtlasCommon.Type.Column;
using System;
using System.Security.Cryptography;

namespace CyriRen.Atlas40.AtlasCommon
{
    public class DataRounding
    {
        /// <summary>
        /// Only the LedgerPeriod cases read this field, so the other rounding types never touch it.
        /// </summary>
        private PeriodResult _periodResult;
        public DataRounding(PeriodResult periodResult)
        {
            this._periodResult = periodResult;
        }


        public IQueryResult Round(IQueryResult queryResult, string fieldKey, DataRoundingType dataRoundingType)
        {
            // InitReader is called first so the loop starts from the first row; the same
            // queryResult instance is returned after each row's field has been written back under
            // the same key.
            queryResult.InitReader();
            while (queryResult.Read())
            {
                queryResult.Add(fieldKey, this.RoundValue(queryResult.GetValue(fieldKey), dataRoundingType));
            }
            return queryResult;
        }

        public object RoundValue(object value, DataRoundingType dataRounding)
        {
            object reply = value;
            if (value != null)
            {
                // Matches on the full type name, so only a boxed DateTime is rounded; a null value
                // or any other type is returned as given.
                switch (value.GetType().ToString())
                {
                    case "System.DateTime":
                        reply = this.RoundValueDateTime(value, dataRounding, reply);
                        break;
                }
            }
            return reply;
        }

        private object RoundValueDateTime(object value, DataRoundingType dataRounding, object reply)
        {
            switch (dataRounding)
            {
                case DataRoundingType.Day:
                    // Subtracting TimeOfDay yields midnight of the same day, so the 17th at 14:30
                    // becomes the 17th at 00:00.
                    reply = ((DateTime)value).Subtract(((DateTime)value).TimeOfDay);
                    break;
                case DataRoundingType.Week:
                    reply = ((DateTime)value).Subtract(((DateTime)value).TimeOfDay);
                    // DayOfWeek counts Sunday as 0, so the result is the preceding Sunday at
                    // midnight: a Wednesday (3) moves back 3 days, and a Sunday stays put.
                    reply = ((DateTime)reply).AddDays((int)((DateTime)value).DayOfWeek * -1);
                    break;
                case DataRoundingType.Month:
                    reply = ((DateTime)value).Subtract(((DateTime)value).TimeOfDay);
                    // Moving back Day - 1 days lands on the 1st, so the 17th moves back 16 days.
                    reply = ((DateTime)reply).AddDays(((DateTime)value).Day * -1 + 1);
                    break;
                case DataRoundingType.Quarter:
                    reply = RoundValueDateTimeQuarter(value, reply);
                    break;
                case DataRoundingType.Year:
                    reply = ((DateTime)value).Subtract(((DateTime)value).TimeOfDay);
                    // Moving back DayOfYear - 1 days lands on 1 January of the same year.
                    reply = ((DateTime)reply).AddDays(((DateTime)value).DayOfYear * -1 + 1);
                    break;
                case DataRoundingType.LedgerPeriod:
                    // Uses the start date of whichever period GetPeriod returns for this value.
                    reply = this._periodResult.GetPeriod((DateTime)value).StartDate;
                    break;
            }
            return reply;
        }

        private object RoundValueDateTimeQuarter(object value, object reply)
        {
            // First rounds to the 1st of the month as the Month case does. The switch then moves
            // the second and third month of each quarter back one or two months, so the result is
            // the 1st of January, April, July or October; for example, the 20th of August becomes
            // the 1st of August and then the 1st of July.
            reply = ((DateTime)value).Subtract(((DateTime)value).TimeOfDay);
            reply = ((DateTime)reply).AddDays(((DateTime)value).Day * -1 + 1);
            switch (((DateTime)reply).Month)
            {
                case 1:
                    reply = ((DateTime)reply);
                    break;
                case 2:
                    reply = ((DateTime)reply).AddMonths(-1);
                    break;
                case 3:
                    reply = ((DateTime)reply).AddMonths(-2);
                    break;
                case 4:
                    reply = ((DateTime)reply);
                    break;
                case 5:
                    reply = ((DateTime)reply).AddMonths(-1);
                    break;
                case 6:
                    reply = ((DateTime)reply).AddMonths(-2);
                    break;
                case 7:
                    reply = ((DateTime)reply);
                    break;
                case 8:
                    reply = ((DateTime)reply).AddMonths(-1);
                    break;
                case 9:
                    reply = ((DateTime)reply).AddMonths(-2);
                    break;
                case 10:
                    reply = ((DateTime)reply);
                    break;
                case 11:
                    reply = ((DateTime)reply).AddMonths(-1);
                    break;
                case 12:
                    reply = ((DateTime)reply).AddMonths(-2);
                    break;
            }
            return reply;
        }

        /// <summary>
        /// Unlike RoundValue, there is no null check before GetType is called.
        /// </summary>
        public object NextValue(object value, DataRoundingType dataRounding)
        {
            object reply = value;
            switch (value.GetType().ToString())
            {
                case "System.DateTime":
                    reply = this.NextValueDateTime(value, dataRounding, reply);
                    break;
            }
            return reply;
        }

        private object NextValueDateTime(object value, DataRoundingType dataRounding, object reply)
        {
            switch (dataRounding)
            {
                case DataRoundingType.Day:
                    // Each case adds one unit but clamps to DateTime.MaxValue near the top of the
                    // range instead of overflowing; starting from the 1st of March, Month gives
                    // the 1st of April.
                    reply = ((DateTime)value) < DateTime.MaxValue.AddDays(-1) ? (((DateTime)value).AddDays(1)) : DateTime.MaxValue;
                    break;
                case DataRoundingType.Week:
                    reply = ((DateTime)value) < DateTime.MaxValue.AddDays(-7) ? (((DateTime)value).AddDays(7)) : DateTime.MaxValue;
                    break;
                case DataRoundingType.Month:
                    reply = ((DateTime)value) < DateTime.MaxValue.AddMonths(-1) ? (((DateTime)value).AddMonths(1)) : DateTime.MaxValue;
                    break;
                case DataRoundingType.Quarter:
                    reply = ((DateTime)value) < DateTime.MaxValue.AddMonths(-3) ? (((DateTime)value).AddMonths(3)) : DateTime.MaxValue;
                    break;
                case DataRoundingType.Year:
                    reply = ((DateTime)value) < DateTime.MaxValue.AddYears(-1) ? (((DateTime)value).AddYears(1)) : DateTime.MaxValue;
                    break;
                case DataRoundingType.LedgerPeriod:
                    // Returns one day after the EndDate of the period holding value, or
                    // DateTime.MaxValue when that EndDate is near the top of the range.
                    reply = this._periodResult.GetPeriod((DateTime)value).EndDate < DateTime.MaxValue.AddDays(-1) ? (this._periodResult.GetPeriod((DateTime)value).EndDate.AddDays(1)) : DateTime.MaxValue;
                    break;
            }
            return reply;
        }
    }
}
