/*
 * Adds extension helpers. EntityExtension reads named string attributes ("Name", "Label", "Table",
 * "Mandatory") from metadata entities, fields and relations. It turns yes/no/true/false text into
 * bools through TryParseBool. CollectionExtension adds index search, bulk add and remove, moving,
 * padded zipping, lazy appending, flattening of two-dimensional arrays and DataTable row
 * insertion. The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM
{
    public static class EntityExtension
    {
        public static string GetName(this Entity entity)
        {
            string name;
            // The return value of TryGetValue is ignored, so a missing key yields whatever the
            // lookup leaves in the out value.
            entity.Attributes.TryGetValue("Name",out name);
            return name;
        }

        public static string GetLabel(this Entity entity)
        {
            string label;
            entity.Attributes.TryGetValue("Label", out label);
            return label;
        }

        public static string GetName(this EntityField entity)
        {
            string name;
            entity.Attributes.TryGetValue("Name", out name);
            return name;
        }

        public static string GetLabel(this EntityField entity)
        {
            string label;
            entity.Attributes.TryGetValue("Label", out label);
            return label;
        }

        public static string GetRelationName(this EntityRelation relation)
        {
            string name;
            relation.Attributes.TryGetValue("Name", out name);
            return name;
        }

        public static string GetRelationTableName(this EntityRelation relation)
        {
            string name;
            relation.Attributes.TryGetValue("Table", out name);
            return name;
        }

        public static bool GetIsMandatory(this EntityField entity)
        {
            string mandatory;
            var result = false;
            // The result is true only when the attribute exists and parses as true; an absent,
            // empty or unparseable value gives false.
            if (entity.Attributes.TryGetValue("Mandatory", out mandatory) && !TryParseBool(mandatory,out result))
                result = false;
            return result;
        }

        public static bool TryParseBool(string str, out bool value)
        {
            // Empty or null text is reported as a failed parse with value false, before
            // Boolean.TryParse is tried.
            if (string.IsNullOrEmpty(str))
            {
                value = false;
                return false;
            }

            // Boolean.TryParse accepts "true"/"false" in any letter case; only if it fails are
            // "yes"/"no" tried, so "YES" gives true and "maybe" returns false.
            bool result = Boolean.TryParse(str, out value);
            if (!result)
            {
                var stringComparison = StringComparison.InvariantCultureIgnoreCase;
                if ("yes".Equals(str, stringComparison))
                {
                    value = true;
                    result = true;
                }
                else if ("no".Equals(str, stringComparison))
                {
                    value = false;
                    result = true;
                }
            }
            return result;
        }
    }

    public static class CollectionExtension
    {
        public static int IndexOf<T>(this IList<T> list, Predicate<T> match)
        {
            // Returns the first index whose item matches, scanning from 0; -1 when nothing matches
            // or the list is empty.
            for (int i = 0; i < list.Count; i++)
                if (match(list[i]))
                    return i;

            return -1;
        }

        /// <summary>
        /// Runs the action on each item in order (used by 054's PickControlView samples).
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static void AddRange<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
                list.Add(item);
        }

        public static void AddRange<T>(this System.Collections.ObjectModel.ObservableCollection<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
                list.Add(item);
        }

        public static void Move<T>(this IList<T> list, int from, int to)
        {
            // The target index refers to the list after removal: moving from 0 to 2 in [a,b,c,d]
            // gives [b,c,a,d].
            var item = list[from];
            list.RemoveAt(from);
            list.Insert(to, item);
        }

        public static IEnumerable<TResult> Zip2<TFirst, TSecond, TResult>(this IEnumerable<TFirst> list1, IEnumerable<TSecond> list2, Func<TFirst, TSecond, TResult> resultSelector)
		{
            // Both inputs are buffered first, so each is enumerated exactly once.
            var l1 = list1.ToArray();
            var l2 = list2.ToArray();
            // Runs to the longer length and pads the shorter side with default values: [1,2,3]
            // zipped with ["x"] yields (1,"x"), (2,null), (3,null).
            for (int i = 0; i < Math.Max(l1.Length, l2.Length); i++)
            {
                var first = (i < l1.Length) ? l1[i] : default(TFirst);
                var second = (i < l2.Length) ? l2[i] : default(TSecond);
                yield return resultSelector(first, second);
            }
		}

        /// <summary>
        /// Lazy: the source is not read, and the item not emitted, until the result is enumerated.
        /// </summary>
        public static IEnumerable<T> Append<T>(this IEnumerable<T> items, T item)
		{
			foreach(var current in items)
				yield return current;
			yield return item;
		}

        public static IList<T> RemoveRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            // The snapshot lets items be the list itself without breaking the loop; IList.Remove
            // drops only the first equal occurrence of each item.
            foreach (var item in items.ToArray())
                list.Remove(item);
            return list;
        }

        public static IEnumerable<T> AsEnumerable<T>( this T[,] list)
        {
            // Walks row by row, then column by column, starting at each dimension's lower bound,
            // so arrays with non-zero bounds are covered fully.
            var rowStartIndex = list.GetLowerBound(0);
            for (int row = rowStartIndex; row < list.GetLength(0) + rowStartIndex; row++)
            {
                var colstartIndex = list.GetLowerBound(1);
                for (int col = colstartIndex; col < list.GetLength(1) + colstartIndex; col++)
                    yield return list[row, col];
            }
        }

        public static DataTable InsertRow(this DataTable table, object[] row)
        {
            var dataRow = table.NewRow();
            // The row values are assigned positionally to the table's columns before the row is
            // added; the table is returned for chaining.
            dataRow.ItemArray = row;
            table.Rows.Add(dataRow);
            return table;
        }
    }
}
