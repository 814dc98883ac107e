/*
 * Wraps a comparable value with a composite format string, so pivot group names sort and compare
 * by the raw value but display through the format.
 */
using System;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    public class FormatObject : IComparable, IComparable<FormatObject>, IEquatable<FormatObject>
    {
        public IComparable Value { get; set; }
        public string Format { get; set; }

        /// <summary>
        /// A bare specifier is wrapped into a placeholder, so "d" becomes "{0:d}". A null or empty
        /// format becomes "{0}", and a string that already contains "{0" is used as it is.
        /// </summary>
        public FormatObject(IComparable value, string format = "d")
        {
            Value = value;
            if (string.IsNullOrEmpty(format))
            {
                format = "{0}";
            }
            else
            {
                if (!format.Contains("{0"))
                {
                    format = string.Format("{{0:{0}}}", format);
                }
            }
            Format = format;
        }

        #region IComparable

        public int CompareTo(object obj)
        {
            var formattedObj = obj as FormatObject;

            if (formattedObj != null)
            {
                return Value.CompareTo(formattedObj.Value);
            }
            else
            {
                // Comparing with anything that is not a FormatObject, including null, throws
                // instead of giving an order.
                throw new Exception("Cannot compare " + obj);
            }
        }
        #endregion

        #region Overrides

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public int CompareTo(FormatObject other)
        {
            return Value.CompareTo(other.Value);
        }

        public bool Equals(FormatObject other)
        {
            return Value.Equals(other.Value);
        }

        public override bool Equals(object obj)
        {
            // Equality and the hash code depend only on Value, so two objects with equal values
            // but different formats count as equal.
            return (obj is FormatObject && ((FormatObject)obj).Value.Equals(Value));
        }
        #endregion

        public override string ToString()
        {
            return string.Format(Format, Value);
        }
    }
}
