// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): the data presenter
// base's selection holder, field layouts and records.
using System.Collections.Generic;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Base of the data presenters; here only its selection holder (XamDataGrid is the plain WPF
    /// DataGrid, so no WPF type is needed to name a selection).
    /// </summary>
    public abstract class DataPresenterBase
    {
        /// <summary>
        /// The selected records of a grid.
        /// </summary>
        public class SelectedItemHolder
        {
            private readonly List<Record> _records = new List<Record>();

            public IList<Record> Records { get { return _records; } }
        }
    }

    /// <summary>
    /// The layout of the fields of a record.
    /// </summary>
    public class FieldLayout
    {
    }

    public class Record
    {
    }

    /// <summary>
    /// A record showing one item of the grid's data source.
    /// </summary>
    public class DataRecord : Record
    {
        public object DataItem { get; set; }
    }
}
