/*
 * Keeps each Column's ColumnIndex equal to its position in the list by renumbering on every
 * insert, removal and replacement.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    public class ColumnCollection : Collection<Column>
    {
        public ColumnCollection()
        {
        }

        /// <summary>
        /// Collection&lt;T&gt;.Add goes through InsertItem, so the copied columns get indexes 0, 1,
        /// 2 and so on.
        /// </summary>
        public ColumnCollection(IEnumerable<Column> list)
        {
            foreach (Column column in list)
                base.Add(column);
        }

        protected override void InsertItem(int index, Column item)
        {
            item.ColumnIndex = index;
            base.InsertItem(index, item);
            // Items after the new one have shifted right by one: inserting at 1 into three columns
            // renumbers the old items now at positions 2 and 3.
            index++;

            // update the other column items which may be shifted
            UpdateColumnIndex(index);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

            // update the other column items which may be shifted
            UpdateColumnIndex(index);
        }

        protected override void SetItem(int index, Column item)
        {
            item.ColumnIndex = index;
            base.SetItem(index, item);
        }

        private void UpdateColumnIndex(int index)
        {
            for (int i = index; i < this.Count; i++)
            {
                this[i].ColumnIndex = i;
            }
        }
    }
}
