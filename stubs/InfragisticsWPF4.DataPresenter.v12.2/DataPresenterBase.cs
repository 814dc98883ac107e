// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): the base of the data
// presenters (what a grid's presenter reaches, and its selection holder) and the field layout.
using System.Collections;
using System.Collections.Generic;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Base of the data presenters. XamDataGrid is the plain WPF DataGrid, so this base names no WPF
    /// type (a selection can be named where WPF is absent); a grid converts to its presenter, which
    /// reaches the grid's layout, records and selection.
    /// </summary>
    public abstract class DataPresenterBase
    {
        public abstract FieldLayout DefaultFieldLayout { get; set; }

        internal abstract DataRecord RecordFor(object item);

        internal abstract Record ActiveRecord { get; set; }

        internal abstract RecordCollection Records { get; }

        internal abstract bool IsInEditMode(Cell cell);

        /// <summary>
        /// The items of the selected rows; selecting and unselecting one, or all.
        /// </summary>
        internal abstract IEnumerable SelectedDataItems { get; }

        internal abstract void SelectDataItem(object item);

        internal abstract void UnselectDataItem(object item);

        internal abstract void UnselectAllRecords();

        /// <summary>
        /// The cells selected on their own (none when whole rows are selected); unselecting them.
        /// </summary>
        internal abstract IEnumerable<Cell> SelectedCells { get; }

        internal abstract void UnselectAllCells();

        /// <summary>
        /// The selected records and cells of a grid.
        /// </summary>
        public class SelectedItemHolder : IEnumerable
        {
            private readonly DataPresenterBase _presenter;

            internal SelectedItemHolder(DataPresenterBase presenter)
            {
                _presenter = presenter;
            }

            /// <summary>
            /// The records of the selected rows; adding, removing or clearing selects or unselects rows.
            /// </summary>
            public SelectedRecordCollection Records { get { return new SelectedRecordCollection(_presenter); } }

            /// <summary>
            /// The cells selected on their own (none when whole rows are selected); clearing unselects them.
            /// </summary>
            public SelectedCellCollection Cells { get { return new SelectedCellCollection(_presenter); } }

            /// <summary>
            /// The items of the selected rows.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return _presenter.SelectedDataItems.GetEnumerator();
            }
        }
    }

    /// <summary>
    /// The layout of the fields of a record.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Fields")]
    public class FieldLayout
    {
        private readonly FieldCollection _fields;
        private readonly FieldSortDescriptionCollection _sortedFields = new FieldSortDescriptionCollection();
        private readonly SummaryDefinitionCollection _summaryDefinitions = new SummaryDefinitionCollection();
        private readonly FieldSettings _fieldSettings = new FieldSettings();
        private readonly FieldLayoutSettings _settings = new FieldLayoutSettings();

        public FieldLayout()
        {
            _fields = new FieldCollection(this);
        }

        public FieldCollection Fields { get { return _fields; } }

        public FieldSortDescriptionCollection SortedFields { get { return _sortedFields; } }

        public SummaryDefinitionCollection SummaryDefinitions { get { return _summaryDefinitions; } }

        /// <summary>
        /// The settings every field of the layout starts from.
        /// </summary>
        public FieldSettings FieldSettings { get { return _fieldSettings; } }

        public FieldLayoutSettings Settings { get { return _settings; } }
    }
}
