// Stand-in for Telerik UI for WPF pivot engine (Telerik.Pivot.Core): the descriptions a pivot
// groups rows and columns by (a property of the item, sorted) and the aggregates it totals.
using System;
using System.ComponentModel;

namespace Telerik.Pivot.Core
{
    public enum SortOrder
    {
        Ascending,
        Descending,
        None
    }

    public abstract class Cloneable
    {
        public Cloneable Clone()
        {
            var copy = CreateInstanceCore();
            copy.CloneOverride(this);
            return copy;
        }

        protected abstract Cloneable CreateInstanceCore();

        protected abstract void CloneOverride(Cloneable source);
    }

    public abstract class PropertyGroupDescriptionBase : Cloneable
    {
        protected PropertyGroupDescriptionBase()
        {
            SortOrder = SortOrder.Ascending;
        }

        public string PropertyName { get; set; }

        public SortOrder SortOrder { get; set; }

        public object GetGroupName(object item, int level)
        {
            return GroupNameFromItem(item, level);
        }

        protected virtual object GroupNameFromItem(object item, int level)
        {
            return PropertyValue(item, PropertyName);
        }

        internal static object PropertyValue(object item, string name)
        {
            var rowView = item as System.Data.DataRowView;
            var row = rowView != null ? rowView.Row : item as System.Data.DataRow;
            if (row != null)
                return row[name];
            var property = item == null ? null : TypeDescriptor.GetProperties(item).Find(name, false);
            return property == null ? null : property.GetValue(item);
        }
    }

    /// <summary>
    /// This stub has no aggregate function and the provider always sums, while Telerik's class lets
    /// the aggregate function be chosen, with Sum as the default.
    /// </summary>
    public class PropertyAggregateDescription
    {
        public string PropertyName { get; set; }

        public string StringFormat { get; set; }
    }
}
