/*
 * Groups rows of object lists by the value at one column index, and orders tree nodes by that
 * column's sort order. DateTime values are rounded first when the column's field asks for it.
 * GroupData hands each row to GetData as the LINQ GroupBy key, so rows sharing a rounded value
 * land in one group. Order is applied separately to the nodes built from those groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class ColumnGroup
    {
        public GroupType GroupType { get; set; }
        
        public IEnumerable<IGrouping<object,IList<Object>>> GroupData(IEnumerable<IList<Object>> data)
        {
            return GroupDataRecords(data);
        }

        public ColumnGroup(ReportColumn field, int dataIndex)
        {
            _field = field;
            _dataIndex = dataIndex;
        }

        private readonly int _dataIndex;
        private ReportColumn _field;

        public ReportColumn Field
        {
            get { return _field; }
        }
        /// <summary>
        /// Reads the cell at DataIndex; DataIndex must lie within the row. A DateTime under a
        /// FieldColumn whose field's rounding is not None is swapped for TypeUtil.RoundDate's
        /// result, so two dates that round alike share one group key; every other value passes
        /// through as is.
        /// </summary>
        public Object GetData(IList<Object> row)
        {
            var tObject = row[DataIndex];

            var column = Field.Column as FieldColumn;
            if (column != null && tObject is DateTime)
                {
                    var rounding = column.Field.DataRounding;
                    if (rounding != DataRoundingType.None)
                    {
                        var tDate = ((DateTime)tObject);
                        tObject = TypeUtil.RoundDate(rounding, tDate);
                    }
                }


            return tObject;
        }

        protected IEnumerable<IGrouping<object, IList<Object>>> GroupDataRecords(IEnumerable<IList<Object>> data)
        {
            return data.GroupBy(GetData);
        }


        public override string ToString()
        {
            return Field.Name;
        }

        public string ColumnName
        {
            get { return Field.Name; }
        }

        public int DataIndex
        {
            get { return _dataIndex; }
        }

        public IEnumerable<Node> Order(NodeCollection<Node> nodes)
        {
            // Nodes compare by Data with the default comparer, so their values must be mutually
            // comparable. None keeps the incoming order, and any other enum value throws.
            switch (Field.SortOrder)
            {
                case SortOrder.Ascending:
                    return nodes.OrderBy(node => node.Data);
                case SortOrder.Descending:
                    return nodes.OrderByDescending(node => node.Data);
                case SortOrder.None:
                    return nodes;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
