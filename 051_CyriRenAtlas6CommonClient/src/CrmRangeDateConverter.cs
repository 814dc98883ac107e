using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CommonClient
{
	public static class CrmRangeDateConverter
	{
		/// <summary>
		/// Matches either "from..to" (either side may be empty) or a single "&gt;" or "&lt;"
		/// followed by a date; anything else is treated as a plain date.
		/// </summary>
		private static readonly Regex _regex = new Regex(@"^(?<FromTo>(?<From>.*?)\.\.(?<To>.*?))$|^(?<Sign>[><])(?<Date>.+)$", RegexOptions.Compiled);

		public static void Conver(IServerQuery query, CultureInfo clientCulture)
		{
			var datefields = new List<FieldString>();

			foreach (FieldString field in query.DataSourcesList.SelectMany(ds => ds.RangeFields.Values))
			{
				string value;
				// Only range fields whose Type attribute is exactly "Date" or "DateTime"
				// (case-sensitive) are rewritten.
				if (field.Attributes.TryGetValue("Type", out value) && !string.IsNullOrEmpty(value))
				{
					if (value.Equals("Date") || value.Equals("DateTime"))
					{
						datefields.Add(field);
					}
				}
			}

			//convert for each date field
			foreach (var field in datefields)
			{
				// Comma-separated values are converted one by one and rejoined, so the field keeps
				// its multi-value form.
				var filterStrings = (field.Value as string ?? string.Empty).Split(new char[] { ',' });

				var context = new List<string>();

				foreach (var item in filterStrings)
				{
					var newItem = item.Trim();
					if (IsContainTime(newItem))
					{
						context.Add(ParseFilterString(newItem, clientCulture, true));
					}
					else
					{
						context.Add(ParseFilterString(newItem, clientCulture, false));
					}
				}

				field.Value = string.Join(",", context);
			}
		}

		private static bool IsContainTime(string str)
		{
			//work vaguely, if lost the HH:mm part, whatever plus or minus, will meet the requirement
			return str.Contains(" ");
		}

		private static string ParseFilterString(string filterValue, CultureInfo clientCulture, bool containTime)
		{
			string returnValue = filterValue;

			// Match the filter value with RegEx and deteremine if its a single filter or "greater/or" and "less/or" operands
			var match = _regex.Match(filterValue);

			// If its a range, parse the from and to dates with client culture and re-convert them to universal time strings.
			if (match.Success)
			{
				if (match.Groups["FromTo"].Success)
				{ 
					var fromDateTime = ParseDateTime(match.Groups["From"].Value, clientCulture, false, false);
					// A "to" date without time is pushed to 23:59:59 so the range includes that
					// whole day.
					var toDateTime = ParseDateTime(match.Groups["To"].Value, clientCulture, false, !IsContainTime(match.Groups["To"].Value));
					returnValue = string.Format("{0}..{1}", fromDateTime, toDateTime);
				}
				else if (match.Groups["Sign"].Success)
				{
					// Only "<" with a date-only value moves to end of day; ">" keeps midnight.
					returnValue = string.Format("{0}{1}", match.Groups["Sign"].Value, ParseDateTime(match.Groups["Date"].Value, clientCulture, false, string.Equals(match.Groups["Sign"].Value, "<") && !IsContainTime(match.Groups["Date"].Value)));
				}
				else
				{
					AtlasEventLog.Write(string.Format("RangeDateConverter.ParseFilterString(): Regex match, but group missing for '{0}'", returnValue));
					returnValue = ParseDateTime(returnValue, clientCulture, false, false);
				}
			}
			// Otherwise, convert the value to a date time object and generate a new range with odata notation
			else
			{
				// A plain date without time becomes a whole-day range, e.g. 5 May in local time
				// becomes "start..end" covering 00:00:00 to 23:59:59 in UTC.
				returnValue = ParseDateTime(returnValue, clientCulture, !containTime, false);
			}

			return returnValue;
		}

		private static string ParseDateTime(string str, CultureInfo clientCulture, bool expendDateRange, bool endofDate)
		{
			//handle quickly for expression in ddMMyy or ddMMyyyy style
			int intValue;
			if (int.TryParse(str, out intValue))
			{
				if (str.Length == 6 || str.Length == 8)
				{
					// Inserts slashes into digit runs: "010520" becomes "01/05/20", "01052020"
					// becomes "01/05/2020"; the culture then decides day/month order.
					str = str.Insert(4, "/").Insert(2, "/");
				}
			}

			DateTime dt;
			// Text that does not parse is returned unchanged, so invalid input passes through to
			// the query.
			if (DateTime.TryParse(str, clientCulture, DateTimeStyles.None, out dt))
			{
				if (expendDateRange)
				{
					var fromDate = DateTime.SpecifyKind(dt.Date, DateTimeKind.Local);
					var toDate = DateTime.SpecifyKind(fromDate.AddDays(1).Subtract(TimeSpan.FromSeconds(1)), DateTimeKind.Local);

					// "u" gives "yyyy-MM-dd HH:mm:ssZ" after conversion from local time to UTC.
					var dtfrom = fromDate.ToUniversalTime().ToString("u");
					var dtto = toDate.ToUniversalTime().ToString("u");

					str = string.Format("{0}..{1}", dtfrom, dtto);
				}
				else
				{
					dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);
					if (endofDate)
					{
						dt = dt.AddDays(1).Subtract(TimeSpan.FromSeconds(1));
					}
					str = dt.ToUniversalTime().ToString("u");
				}
			}
			return str;
		}
	}
}
