using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    /// <summary>
    /// A grouped value with optional child items and per-field totals keyed by field name.
    /// </summary>
    public class GroupItem
    {
        public GroupItem(object value)
        {
            _value = value;
        }
        private string _label;
        private object _value;
        private List<GroupItem> _items;
        private System.Collections.Generic.Dictionary<string, double> _total;

        public object Value
        {
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// Comparison delegate for sorting GroupItems by Value, such as with List.Sort.
        /// </summary>
        public static System.Comparison<GroupItem> GroupItemComparison = new System.Comparison<GroupItem>(GroupItemCompare);

        public List<GroupItem> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
            }
        }
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }
        public System.Collections.Generic.Dictionary<string, double> Total
        {
            get
            {
                return _total;
            }
            set
            {
                _total = value;
            }
        }
        /// <summary>
        /// Lazy Calculation of Totals for items
        /// Requests all the child - totals and calculates them , they are not stored at the moment
        /// </summary>
        /// <param name="fieldKey"></param>
        /// <returns></returns>
        public Double ItemsTotal(string fieldKey)
        {
            // Sums the children's stored totals each time it is called; it throws if Items is null
            // or a child lacks the key, and an empty list gives 0.
            Double tTotal = 0;
            foreach (GroupItem tItem in _items)
            {
                tTotal += tItem.Total[fieldKey];
            }
            return tTotal;
        }

        /// <summary>
        /// A null y sorts a non-null x after it and two nulls compare equal; a null x with a non-null y sorts x first. Both values must
        /// have the same runtime type or the cast throws, and an unlisted type always returns -1.
        /// </summary>
        private static int GroupItemCompare(GroupItem x, GroupItem y)
        {
            var tReturn = -1;
            if (y.Value == null)
            {
                tReturn = x.Value == null ? 0 : 1;
            }
            else if (x.Value != null)
            {
                switch (((x.Value).GetType()).ToString())
                {
                    case "System.String": tReturn = ((String)x.Value).CompareTo((String)y.Value); break;
                    case "System.DateTime": tReturn = ((DateTime)x.Value).CompareTo((DateTime)y.Value); break;
                    case "System.Double": tReturn = ((Double)x.Value).CompareTo((Double)y.Value); break;
                    case "System.Int64": tReturn = ((Int64)x.Value).CompareTo((Int64)y.Value); break;
                    case "System.Int32": tReturn = ((Int32)x.Value).CompareTo((Int32)y.Value); break;
                    default: break;
                }
            }
            return tReturn;
        }
    }
}
