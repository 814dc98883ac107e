// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): the records of a data
// presenter (one per item of the grid, group rows), their cells, and the selected records and cells.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Infragistics.Windows.DataPresenter
{
    public class Record
    {
        /// <summary>
        /// The grid showing the record (none for a record made outside a grid).
        /// </summary>
        internal DataPresenterBase Presenter { get; set; }

        public FieldLayout FieldLayout { get; internal set; }

        /// <summary>
        /// Whether this is the grid's active record; setting it makes it so.
        /// </summary>
        public bool IsActive
        {
            get { return Presenter != null && Presenter.ActiveRecord == this; }
            set
            {
                if (Presenter != null && value)
                    Presenter.ActiveRecord = this;
            }
        }

        /// <summary>
        /// Whether the record's row is selected; setting it selects or unselects the row.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                DataRecord record = this as DataRecord;
                return Presenter != null && record != null && Presenter.SelectedDataItems.Cast<object>().Contains(record.DataItem);
            }
            set
            {
                DataRecord record = this as DataRecord;
                if (Presenter == null || record == null || value == IsSelected)
                    return;
                if (value)
                    Presenter.SelectDataItem(record.DataItem);
                else
                    Presenter.UnselectDataItem(record.DataItem);
            }
        }

        public bool IsExpanded { get; set; }

        /// <summary>
        /// Whether the record is the grid's new (add) row.
        /// </summary>
        public bool IsAddRecord { get; internal set; }

        /// <summary>
        /// How deep the record sits under group rows; records of the grid's items sit at the top.
        /// </summary>
        public int NestingDepth { get; internal set; }

        public object Tag { get; set; }

        /// <summary>
        /// The position of the record among the grid's records.
        /// </summary>
        public int Index
        {
            get { return Presenter == null ? -1 : Presenter.Records.IndexOf(this); }
        }
    }

    /// <summary>
    /// A record showing one item of the grid's data source.
    /// </summary>
    public class DataRecord : Record
    {
        public object DataItem { get; set; }

        /// <summary>
        /// One cell per field of the record's layout.
        /// </summary>
        public CellCollection Cells
        {
            get { return new CellCollection(this); }
        }
    }

    /// <summary>
    /// A group row: the records that share a value of the field grouped by.
    /// </summary>
    public class GroupByRecord : Record
    {
        private readonly RecordCollection _childRecords = new RecordCollection(new List<Record>());

        public Field GroupByField { get; internal set; }

        public string Description { get; internal set; }

        public RecordCollection ChildRecords { get { return _childRecords; } }

        public bool HasChildren { get { return _childRecords.Count > 0; } }
    }

    public class RecordCollection : ReadOnlyCollection<Record>
    {
        internal RecordCollection(IList<Record> records)
            : base(records)
        {
        }
    }

    /// <summary>
    /// The value of one field of a record.
    /// </summary>
    public class Cell
    {
        internal Cell(DataRecord record, Field field)
        {
            Record = record;
            Field = field;
        }

        public DataRecord Record { get; private set; }

        public Field Field { get; private set; }

        /// <summary>
        /// The item's property of the field's name.
        /// </summary>
        public object Value
        {
            get
            {
                PropertyDescriptor property = Property();
                return property == null ? null : property.GetValue(Record.DataItem);
            }
            set
            {
                PropertyDescriptor property = Property();
                if (property != null)
                    property.SetValue(Record.DataItem, value);
            }
        }

        /// <summary>
        /// Whether the cell is being edited in its grid.
        /// </summary>
        public bool IsInEditMode
        {
            get { return Record.Presenter != null && Record.Presenter.IsInEditMode(this); }
        }

        private PropertyDescriptor Property()
        {
            return Record.DataItem == null ? null : TypeDescriptor.GetProperties(Record.DataItem)[Field.Name];
        }
    }

    /// <summary>
    /// The cells of a record, by position or by field.
    /// </summary>
    public class CellCollection : ReadOnlyCollection<Cell>
    {
        internal CellCollection(DataRecord record)
            : base(record.FieldLayout == null
                       ? new List<Cell>()
                       : record.FieldLayout.Fields.Select(field => new Cell(record, field)).ToList())
        {
        }

        public Cell this[Field field]
        {
            get { return this.FirstOrDefault(cell => cell.Field == field); }
        }
    }

    /// <summary>
    /// The records of a grid's selected rows; changing the collection selects or unselects rows.
    /// </summary>
    public class SelectedRecordCollection : Collection<Record>
    {
        private readonly DataPresenterBase _presenter;

        internal SelectedRecordCollection(DataPresenterBase presenter)
        {
            _presenter = presenter;
            foreach (object item in presenter.SelectedDataItems)
                base.InsertItem(Count, presenter.RecordFor(item));
        }

        protected override void InsertItem(int index, Record item)
        {
            base.InsertItem(index, item);
            DataRecord record = item as DataRecord;
            if (record != null)
                _presenter.SelectDataItem(record.DataItem);
        }

        protected override void RemoveItem(int index)
        {
            DataRecord record = this[index] as DataRecord;
            base.RemoveItem(index);
            if (record != null)
                _presenter.UnselectDataItem(record.DataItem);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _presenter.UnselectAllRecords();
        }
    }

    /// <summary>
    /// The cells selected on their own in a grid; clearing unselects them.
    /// </summary>
    public class SelectedCellCollection : Collection<Cell>
    {
        private readonly DataPresenterBase _presenter;

        internal SelectedCellCollection(DataPresenterBase presenter)
        {
            _presenter = presenter;
            foreach (Cell cell in presenter.SelectedCells)
                base.InsertItem(Count, cell);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _presenter.UnselectAllCells();
        }
    }
}
