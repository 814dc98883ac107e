/*
 * Builds ordered lists of grouping values for a report column, stepping from value to value with
 * DataRounding.NextValue. DataRoundingValues either fills the gaps between the smallest and
 * largest values present, or, through AllValues, enumerates a whole range from the column's Begin
 * and End attributes or from a parent value. Results are exposed as the internal list, as boxed
 * objects, or wrapped in GroupItem. ListSort and ListContain apply T's ordering and equality to
 * lists of boxed objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.Report;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    public class DataRoundingValues<T>
    {
        private List<T> _values = new List<T>();

        public DataRoundingValues() { }

        /// <summary>
        /// Generates rounding list with missing items
        /// </summary>
        
        public DataRoundingValues(List<object> list, Column.DataRoundingType dataGroupingType, PeriodResult periodResult)
        {
            // Each item must cast to T, and the list must be non-empty. MissingValues takes the
            // first element as the start and the last as the bound, so a list whose first value is
            // not below its last yields only that first value.
            foreach (var item in list)
            {
                _values.Add((T)item);
            }

            MissingValues(dataGroupingType, periodResult);

        }
        /// <summary>
        /// Generates rounding list with missing items
        /// </summary>
        public DataRoundingValues(Column column, DataView validRecords, bool showAll, Object itemValue, Column.DataRoundingType parentDataRoundingType, PeriodResult periodResult)
        {
            //Generate skeleton for all values.
            if ((itemValue != null && showAll) || column.Attributes.ContainsKey(ColumnAttributes.Begin) || column.Attributes.ContainsKey(ColumnAttributes.End))
            {
                // A range is enumerated and validRecords is ignored when the column has a Begin or
                // End attribute, or when showAll is set with a known itemValue.
                AllValues(itemValue, column, parentDataRoundingType, periodResult);
            }
            else
            {

                for (int row = 0; row < validRecords.Count; row++)
                {
                    // DBNull cells become default(T), and duplicates are skipped. The Sort below
                    // needs T to be comparable.
                    T value = (T)(validRecords[row][column.FieldKey].GetType().Equals(typeof(DBNull)) ? default(T) : validRecords[row][column.FieldKey]);

                    if (!_values.Contains(value))
                    {
                        _values.Add(value);
                    }
                }

                _values.Sort();
                if (showAll && !column.DataRounding.Equals(Column.DataRoundingType.None))
                {
                    // The null entry keeps its own group ahead of the others but is no bound of the fill.
                    bool hasNull = _values.Remove(default(T));
                    // If the null entry was the only value, nothing is filled and it is put back
                    // alone. For example, sorted values null, a, c with NextValue stepping a to b
                    // to c become null, a, b, c.
                    if (_values.Count > 0)
                    {
                        MissingValues(column.DataRounding, periodResult);
                    }
                    if (hasNull)
                    {
                        _values.Insert(0, default(T));
                    }
                }
            }
        }
        public List<GroupItem> GroupItemValues
        {
            get
            {
                List<GroupItem> _list = new List<GroupItem>();
                foreach (var item in _values)
                {
                    _list.Add(new GroupItem(item));
                }
                return _list;
            }
        }
        /// <summary>
        /// Returns the internal list itself. The fill methods assign a new list, so a reference
        /// taken earlier keeps the old contents.
        /// </summary>
        public List<T> Values
        {
            get { return _values; }
        }
        public List<object> List
        {
            get
            {
                List<object> _list = new List<object>();
                foreach (var item in _values)
                {
                    _list.Add(item);
                }

                return _list;
            }
        }

        /// <summary>
        /// Steps from the first element while the current value is below the last, then adds the
        /// value that stopped the loop. Existing values off this step sequence are dropped, and an
        /// overshoot leaves the list ending one step past the last value.
        /// </summary>
        private void MissingValues(Column.DataRoundingType dataGroupingType, PeriodResult periodResult)
        {
            List<T> list = new List<T>();
            DataRounding dataRounding = new DataRounding(periodResult);

            T initValue = _values[0];

            while (((IComparable)initValue).CompareTo(_values[_values.Count - 1]) < 0)
            {
                list.Add(initValue);
                initValue = (T)dataRounding.NextValue(initValue, dataGroupingType);
            }

            list.Add(initValue);

            _values = list;

        }

        public void AllValues(Object objectValue, Column column, Column.DataRoundingType parentDataGroupingType, PeriodResult periodResult)
        {

            List<T> list = new List<T>();
            DataRounding dataRounding = new DataRounding(periodResult);

            object begin = objectValue;
            object end;
            Boolean hasEnd = false;
            if (column.Attributes.ContainsKey(ColumnAttributes.Begin))
            {
                begin = dataRounding.RoundValue(Convert.ToDateTime(column.Attributes[ColumnAttributes.Begin]), column.DataRounding);
            }

            // An End attribute gives an inclusive bound, which is why the loop uses <=. Without
            // one, the bound is one parent step past objectValue and is exclusive: a parent
            // stepping from p to q yields values from p up to, but not including, q.
            if (column.Attributes.ContainsKey(ColumnAttributes.End))
            {
                end = dataRounding.RoundValue(Convert.ToDateTime(column.Attributes[ColumnAttributes.End]), column.DataRounding);
                hasEnd = true;
            }
            else
            {
                end = dataRounding.NextValue(objectValue, parentDataGroupingType);
            }

            // With no begin value, the result is an empty list.
            if (begin == null)
            {
                _values = list;
                return;
            }

            T initValue = (T)begin;
            while (hasEnd ? ((IComparable)initValue).CompareTo(end) <= 0 : ((IComparable)initValue).CompareTo(end) < 0)
            {
                list.Add(initValue);
                initValue = (T)dataRounding.NextValue(initValue, column.DataRounding);
            }
            _values = list;
            
        }

    }


    public class ListSort<T>
    {
        /// <summary>
        /// Copies into a typed list so that List&lt;T&gt;.Sort uses T's default comparer. The input
        /// list is left unchanged.
        /// </summary>
        public List<object> Sort(List<object> list)
        {
            List<object> _list = new List<object>();
            List<T> _sortedList = new List<T>();
            foreach (var item in list)
            {
                _sortedList.Add((T)item);
            }

            _sortedList.Sort();

            foreach (var item in _sortedList)
            {
                _list.Add(item);
            }

            return _list;
        }
    }

    public class ListContain<T>
    {
        /// <summary>
        /// Both sides are cast to T, so T's Equals decides rather than reference equality of the
        /// boxes; two separately boxed equal ints match. An empty list gives false.
        /// </summary>
        public bool Contains(List<object> list, object value)
        {
            Boolean isContain = false;
            foreach (var item in list)
            {
                if (((T)item).Equals((T)value))
                {
                    isContain = true;
                    break;
                }
            }

            return isContain;
        }
    }

}
