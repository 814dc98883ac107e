/*
 * Time of day stored as a TimeSpan at whole-second precision. It can be built from a number of
 * seconds or from a string, and it converts implicitly to and from int and string. Strings are
 * read either as an OLE Automation date number or as date/time text, and only the hour, minute and
 * second are kept. Formatting uses the short time pattern, and equality and hashing use the
 * TimeSpan. IConvertible supports only integer targets; the other conversions throw
 * NotSupportedException.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    [DataContract]
    [Serializable]
    public class Time : IComparable<string>, IConvertible
    {
        [DataMember]
        private TimeSpan _time;

        /// <summary>
        /// Truncates TotalSeconds, so 13:30:15 gives 46800 + 1800 + 15 = 48615.
        /// </summary>
        public static implicit operator int(Time time)
        {
            return (int)time._time.TotalSeconds;
        }
        public static implicit operator uint(Time time)
        {
            return (uint)time._time.TotalSeconds;
        }
        public static implicit operator long(Time time)
        {
            return (long)time._time.TotalSeconds;
        }

        public Time(int seconds)
        {
            // The seconds are not wrapped into one day: 90000 gives 1.01:00:00, and negative
            // values give negative spans.
            _time = new TimeSpan(0, 0, seconds);
        }

        public Time(string str)
        {
            try
            {
                double doubleTime;
                DateTime dt;
                // Numbers are parsed with the current culture. "0.5" is half a day and gives
                // 12:00:00. "13" also parses as a number, lands on a whole day, and gives
                // 00:00:00. Text such as "14:30" fails the number parse and goes to
                // DateTime.Parse.
                if (double.TryParse(str, out doubleTime))
                    dt = DateTime.FromOADate(doubleTime);
                else
                    //time string supposed to follow short time format(based operating system regional settings)
                    dt = DateTime.Parse(str);
                // The date part and any milliseconds are dropped.
                _time = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
            }
            catch (Exception e)
            {
                // Every parse failure, including a null string, is rethrown as a plain Exception
                // that quotes the input and keeps the original as the inner exception.
                throw new Exception(String.Format("Failed to construct Time from '{0}'", str), e);
            }
        }

        public string ToString(CultureInfo culture)
        {
            // The span becomes an offset from 0001-01-01 and is shown with the culture's short
            // time pattern. Under en-US, 13:30:15 becomes "1:30 PM", and the seconds are not
            // shown.
            return new DateTime(_time.Ticks).ToString(culture.DateTimeFormat.ShortTimePattern);
        }

        public int CompareTo(string timeString)
        {
            // Difference in seconds, positive when this time is later: 10:00 compared with "09:30"
            // gives 1800. The string is parsed with the same rules as the constructor.
            return (int)this - (int)new Time(timeString);
        }

        public override string ToString()
        {
            return new DateTime(_time.Ticks).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
        }

        public override int GetHashCode()
        {
            // Agrees with Equals, because equal TimeSpans have equal TotalSeconds.
            return _time.TotalSeconds.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Time))
                return false;
            else
                return ((Time)obj)._time.Equals(this._time);
        }

        public static implicit operator Time(int val)
        {
            return new Time(val);
        }

        public static implicit operator Time(string val)
        {
            // Parsing failures surface here as the wrapped Exception from the string constructor.
            return new Time(val);
        }

        #region IConvertible Members

        public TypeCode GetTypeCode()
        {
            throw new NotSupportedException();
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public char ToChar(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public byte ToByte(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public short ToInt16(IFormatProvider provider)
        {
            // Unchecked narrowing: 48615 seconds becomes 48615 − 65536 = −16921 as a short.
            return (short)(int)this;
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            // Every time within one day, at most 86399 seconds, exceeds ushort only above 65535,
            // so 18:12:16 and later wrap.
            return (ushort)(int)this;
        }

        public int ToInt32(IFormatProvider provider)
        {
            return (int)this;
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return (uint)(int)this;
        }

        public long ToInt64(IFormatProvider provider)
        {
            return (int)this;
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return (uint)this;
        }

        public float ToSingle(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public double ToDouble(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public string ToString(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public object ToType(System.Type conversionType, IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
