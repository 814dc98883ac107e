/*
 * Holds a time of day as a serializable TimeSpan that can be built from a count of seconds, a
 * parsed date-time string or a DateTime, and turned back into whole seconds, a DateTime or
 * short-time text. Equality, hashing and the comparison methods all work from that one span, and a
 * string is turned into a Time before it is compared.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.AtlasType
{
	[DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
	public class Time : IComparable<string>, IComparable<Time>, IComparable, IFormattable
	{
		public Time()
		{
		}

		[DataMember]
		public TimeSpan _time { get; set; }

		/// <summary>
		/// Fractional seconds are cut off, so a span of 90.7 seconds converts to 90.
		/// </summary>
		public static implicit operator Int32(Time time)
		{
			return (int)time._time.TotalSeconds;
		}

		public static implicit operator UInt32(Time time)
		{
			return (uint)time._time.TotalSeconds;
		}

		public static implicit operator Int64(Time time)
		{
			return (long)time._time.TotalSeconds;
		}

		/// <summary>
		/// TimeSpan carries surplus seconds into minutes and hours, so 3725 becomes 1:02:05.
		/// </summary>
		public Time(int seconds)
		{
			_time = new TimeSpan(0, 0, seconds);
		}

		public Time(string dateTimeString)
		{
			try
			{
				// The date part and any fraction of a second are dropped, so "2020-05-01
				// 14:30:15.9" keeps only 14:30:15.
				var d = DateTime.Parse(dateTimeString);
				_time = new TimeSpan(d.Hour, d.Minute, d.Second);
			}
			catch (Exception ex)
			{
				// Wraps any parse failure so that the message shows the text that failed.
				throw new Exception($"Failed to construct Time from '{dateTimeString}'", ex);
			}
		}

		public Time(DateTime dateTime)
		{
			_time = new TimeSpan(dateTime.Hour, dateTime.Minute, dateTime.Second);
		}

		public string ToString(CultureInfo culture)
		{
			// Ticks are counted from midnight of 1 January year 1, so the DateTime carries the
			// span as its time of day.
			var dt = new DateTime(_time.Ticks);
			return dt.ToString(culture.DateTimeFormat.ShortTimePattern);
		}

		public int CompareTo(string timeString)
		{
			// Gives the difference in whole seconds, so 10:00 compared with "09:30" returns 36000
			// - 34200 = 1800.
			return (int)this - (int)new Time(timeString);
		}

		public override string ToString()
		{
			return new DateTime(_time.Ticks).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			var dt = new DateTime(_time.Ticks);

			// A null or empty format falls back to the current culture's short time pattern.
			if (String.IsNullOrEmpty(format))
				return ToString();

			return dt.ToString(format, formatProvider);
		}

		public DateTime ToDateTime()
		{
			return new DateTime(_time.Ticks);
		}
		/// <summary>
		/// Hashes total seconds, so two Times whose spans are equal get the same hash code.
		/// </summary>
		public override int GetHashCode()
		{
			return _time.TotalSeconds.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Time))
				return false;
			return ((Time) obj)._time.Equals(_time);
		}

		/// <summary>
		/// Lets an integer count of seconds be used wherever a Time is expected.
		/// </summary>
		public static implicit operator Time(int val)
		{
			return new Time(val);
		}

		public int CompareTo(Time other)
		{
			return _time.CompareTo(other._time);
		}

		/// <summary>
		/// A Time goes to the TimeSpan comparison and a string to the seconds difference.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is Time)
			{
				return CompareTo((Time)obj);
			}

			if (obj is string)
			{
				return CompareTo((string)obj);
			}

			return 0;
		}
	}
}
