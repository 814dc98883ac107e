/*
 * Rewrites the range filters of a query's Date and DateTime fields from the client's date notation
 * into the target culture's pattern. Convert sorts the range fields by their Type attribute,
 * splits each value on commas and rewrites every piece. A piece that matches a ledger period code
 * in the interval result for the default data area becomes that period's From..To dates. Any other
 * piece goes through ParseFilterString, which keeps the ".." range and the ">"/"<" forms and
 * reformats each date with ParseDateTime. DateTime pieces that contain a space are converted to
 * UTC and written with the date-time pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using CyriRen.Atlas40.AtlasCommon.Type;
using System.Data;
using CyriRen.Atlas40.AtlasCommonClient.Report;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    public static class RangeDateConverter
    {
        /// <summary>
        /// Matches either a range "from..to", with both sides captured lazily and possibly empty as
        /// in "..31/12/2024", or a single date prefixed by &gt; or &lt;. A plain date does not
        /// match.
        /// </summary>
        private static readonly Regex _regex = new Regex(
            @"^(?<FromTo>(?<From>.*?)\.\.(?<To>.*?))$|^(?<Sign>[><])(?<Date>.+)$",
            RegexOptions.Compiled);

        /// <summary>
        /// Modifies the fields' Value in place. Every range field must be a FieldString or Cast
        /// throws. dateIntervals must hold a result keyed by dataAreaIdDefault, or
        /// KeyNotFoundException is thrown even when no date fields exist.
        /// </summary>
        public static void Convert(IQuery query, Dictionary<string, IQueryResult> dateIntervals, string shortDatePattern, string dateTimePattern, System.Globalization.CultureInfo clientCulture, string dataAreaIdDefault, System.Globalization.CultureInfo targetCulture)
        {
            List<FieldString> dateTimeFields = new List<FieldString>();
            List<FieldString> dateFields = new List<FieldString>();
            foreach (FieldString field in query.DataSources.SelectMany(ds => ds.RangeFields.Values).Cast<FieldString>())
            {
                string fieldType;
                if (field.Attributes.TryGetValue("Type", out fieldType) && !String.IsNullOrEmpty(fieldType))
                {
                    if (fieldType.Equals("Date"))
                    {
                        dateFields.Add(field);
                    }
                    else if (fieldType.Equals("DateTime"))
                    {
                        dateTimeFields.Add(field);
                    }
                }
            }

            IQueryResult dateInterval;
            if (!dateIntervals.TryGetValue(dataAreaIdDefault, out dateInterval))
            {
                throw new KeyNotFoundException(string.Format("Date interval not found for company '{0}'", dataAreaIdDefault));
            }

            foreach(FieldString field in dateFields)
            {
                // A null or non-string Value is treated as empty. An empty value splits into one
                // empty piece that parses to "", so the field ends as an empty string.
                string filterString = field.Value as string ?? string.Empty;
                string[] dateFilters = filterString.Split(',');

                List<string> filters = new List<string>();
                foreach (string filter in dateFilters)
                {
                    string subFilter = filter;
                    string trimmedFilter = subFilter.Trim();
                    // Period codes are checked before date parsing, so a piece equal to a code
                    // (compared case-insensitively) is expanded rather than parsed.
                    bool isDateInterval = CheckIsDateInterval(trimmedFilter, dateInterval);
                    if (isDateInterval)
                    {
                        // ExpandDateInterval reads the reader's current row, so this depends on
                        // CheckIsDateInterval having just stopped on the matching row.
                        filters.Add(ExpandDateInterval(dateInterval, shortDatePattern, targetCulture));
                    }
                    else
                    {
                        filters.Add(ParseFilterString(trimmedFilter, clientCulture, targetCulture, shortDatePattern, false));
                    }
                }

                field.Value = string.Join(",", filters);
            }

            foreach (FieldString field in dateTimeFields)
            {
                string filterString = field.Value as string ?? string.Empty;
                string[] dateFilters = filterString.Split(',');

                List<string> filters = new List<string>();
                foreach (string filter in dateFilters)
                {
                    string subFilter = filter;
                    string trimmedFilter = subFilter.Trim();
                    bool isDateInterval = CheckIsDateInterval(trimmedFilter, dateInterval);
                    if (isDateInterval)
                    {
                        // Period expansions use the short date pattern even for DateTime fields.
                        filters.Add(ExpandDateInterval(dateInterval, shortDatePattern, targetCulture));
                    }
                    else
                    {
                        // Any space counts as a time part, so a range written with spaces, such as
                        // "1/1/2024 .. 2/1/2024", also takes the date-time path.
                        if (IsContainTime(trimmedFilter))
                        {
                            filters.Add(ParseFilterString(trimmedFilter, clientCulture, targetCulture, dateTimePattern, true));
                        }
                        else
                        {
                            filters.Add(ParseFilterString(trimmedFilter, clientCulture, targetCulture, shortDatePattern, false));
                        }
                    }
                }

                field.Value = string.Join(",", filters);
            }

        }

        private static bool CheckIsDateInterval(string dateIntervalCode,IQueryResult dateInterval)
        {
            // Resets the reader and scans rows until a Code matches, leaving the reader positioned
            // on that row. A false result means every row was read without a match.
            dateInterval.InitReader();

            while (dateInterval.Read())
            {
                var code = dateInterval.GetStringValue("Table.LedgerPeriodCode.Code");
                if (code.Equals(dateIntervalCode, StringComparison.InvariantCultureIgnoreCase)) return true;
                
            }
            return false;
        }

        private static bool IsContainTime(string str)
        {
            return str.Contains(" ");
        }

        private static string ParseFilterString(string filterValue, System.Globalization.CultureInfo clientCulture, System.Globalization.CultureInfo targetCulture, string outputDatePattern, bool isConvertToUtc)
        {
            string output = filterValue;

            Match match = _regex.Match(filterValue);
            if (match.Success)
            {
                if (match.Groups["FromTo"].Success)
                {
                    string tryGetFrom = ParseDateTime(match.Groups["From"].Value, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
                    string tryGetTo = ParseDateTime(match.Groups["To"].Value, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
                    output = String.Format("{0}..{1}", tryGetFrom, tryGetTo);
                }
                else if (match.Groups["Sign"].Success)
                {
                    output = String.Format("{0}{1}", match.Groups["Sign"].Value, ParseDateTime(match.Groups["Date"].Value, clientCulture, targetCulture, outputDatePattern, isConvertToUtc));
                }
                else
                {
                    AtlasCommon.AtlasEventLog.Write(string.Format("RangeDateConverter.ParseFilterString(): Regex match, but group missing for '{0}'", output));
                    output = ParseDateTime(output, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
                }
            }
            else
            {
                output = ParseDateTime(output, clientCulture, targetCulture, outputDatePattern, isConvertToUtc);
            }

            return output;
        }

        private static string ParseDateTime(string str, System.Globalization.CultureInfo clientCulture, System.Globalization.CultureInfo targetCulture, string outputPattern, bool isConvertToUtc)
        {
            int convert;

            if (Int32.TryParse(str, out convert))
            {
                // Six- or eight-digit numbers get slashes after the second and fourth digits
                // before parsing: "311224" becomes "31/12/24" and "31122024" becomes "31/12/2024".
                // The client culture then decides which part is the day and which the month.
                if (str.Length == 6 || str.Length == 8) str = str.Insert(4, "/").Insert(2, "/");
            }

            DateTime date;

            // Text that does not parse in the client culture is returned unchanged, apart from any
            // slashes inserted above.
            if (DateTime.TryParse(str, clientCulture, System.Globalization.DateTimeStyles.None, out date))
            {
                if (isConvertToUtc == true)
                {
                    // The parsed time is taken as machine local time and shifted to UTC, so the
                    // written value can fall on a different date from the one typed.
                    date = DateTime.SpecifyKind(date, DateTimeKind.Local);
                    date = date.ToUniversalTime();
                }
                str = date.ToString(outputPattern, targetCulture);
            }

            return str;
        }

        /// <summary>
        /// Formats the current row's FromDate and ToDate as "from..to". A null column leaves that
        /// side empty, giving an open range such as "..31/12/2024".
        /// </summary>
        private static string ExpandDateInterval(IQueryResult dateIntervals, string shortDatePattern, System.Globalization.CultureInfo targetCulture)
        {
            string ToDate = string.Empty;
            object ToDateObject = dateIntervals.GetValue("Table.LedgerPeriodCode.ToDate");
            if (ToDateObject != null)
            {
                ToDate = ((DateTime)ToDateObject).ToString(shortDatePattern, targetCulture);
            }

            string FromDate = string.Empty;
            object FromDateObject = dateIntervals.GetValue("Table.LedgerPeriodCode.FromDate");
            if (FromDateObject != null)
            {
                FromDate = ((DateTime)FromDateObject).ToString(shortDatePattern, targetCulture);
            }

            return string.Format("{0}{1}{2}", FromDate, "..", ToDate);
        }
    }
}
