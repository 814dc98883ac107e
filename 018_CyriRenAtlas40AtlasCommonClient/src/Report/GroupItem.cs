using System;
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    /// <summary>
    /// One node of a grouped report: a group value, per-field totals and optional child groups.
    /// </summary>
    public class GroupItem
    {
        private string _label;

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        private Dictionary<string, double> _total;

        public Dictionary<string, double> Total
        {
            get { return _total; }
            set { _total = value; }
        }

        private object _value;

        /// <summary>
        /// Sums the fieldKey total of every direct child. Items must be set and every child's Total
        /// must hold fieldKey, or the lookup throws. An empty Items gives 0.
        /// </summary>
        public double ItemsTotal(string fieldKey)
        {
            double total = 0;

            foreach (GroupItem gi in _items)
            {
                total += gi.Total[fieldKey];
            }

            return total;
        }

        public object Value
        {
            get { return _value; }
        }

        private List<GroupItem> _items;

        public List<GroupItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        /// <summary>
        /// Ascending order. A null y sorts x after it (1), or level with it (0) when x is also null. A null
        /// x with a non-null y sorts first (-1).
        /// </summary>
        public static int GroupItemCompare(GroupItem x, GroupItem y)
        {
            int breakdown = x.Value == null ? -1 : 0;

            if (y.Value == null)
            {
                breakdown = x.Value == null ? 0 : 1;
            }
            else if (x.Value != null)
            {
                // Both values are cast to x's runtime type, so x and y must hold the same type or
                // the cast throws. Any type not listed leaves the result at 0.
                switch (x.Value.GetType().ToString())
                {
                    case "System.String":
                        breakdown = ((string)x.Value).CompareTo((string)y.Value);
                        break;
                    case "System.DateTime":
                        breakdown = ((DateTime)x.Value).CompareTo((DateTime)y.Value);
                        break;
                    case "System.Double":
                        breakdown = ((Double)x.Value).CompareTo((Double)y.Value);
                        break;
                    case "System.Int64":
                        breakdown = ((Int64)x.Value).CompareTo((Int64)y.Value);
                        break;
                    case "System.Int32":
                        breakdown = ((Int32)x.Value).CompareTo((Int32)y.Value);
                        break;
                }
            }
            return breakdown;
        }

        /// <summary>
        /// Descending order, done by swapping the roles of x and y. A null x sorts last (1), or level
        /// with a null y (0). The switch uses y's runtime type; any type not listed gives 0.
        /// </summary>
        public static int GroupItemCompareDesc(GroupItem x, GroupItem y)
        {
            int breakdown = y.Value == null ? -1 : 0;

            if (x.Value == null)
            {
                breakdown = y.Value == null ? 0 : 1;
            }
            else if (y.Value != null)
            {
                switch (y.Value.GetType().ToString())
                {
                    case "System.String":
                        breakdown = ((string)y.Value).CompareTo((string)x.Value);
                        break;
                    case "System.DateTime":
                        breakdown = ((DateTime)y.Value).CompareTo((DateTime)x.Value);
                        break;
                    case "System.Double":
                        breakdown = ((Double)y.Value).CompareTo((Double)x.Value);
                        break;
                    case "System.Int64":
                        breakdown = ((Int64)y.Value).CompareTo((Int64)x.Value);
                        break;
                    case "System.Int32":
                        breakdown = ((Int32)y.Value).CompareTo((Int32)x.Value);
                        break;
                }
            }
            return breakdown;
        }

        /// <summary>
        /// Only the ascending comparer is exposed as a ready-made delegate.
        /// </summary>
        public static Comparison<GroupItem> GroupItemComparison = new Comparison<GroupItem>(GroupItemCompare);

        public GroupItem(object value)
        {
            _value = value;
        }
    }
}
