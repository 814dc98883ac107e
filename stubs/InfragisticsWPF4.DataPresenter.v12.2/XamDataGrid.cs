// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): the data grid, the
// plain WPF DataGrid.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public class XamDataGrid : DataGrid
    {
        private readonly ObservableCollection<FieldLayout> _fieldLayouts = new ObservableCollection<FieldLayout>();

        /// <summary>
        /// The records shown: the grid's items source.
        /// </summary>
        public IEnumerable DataSource
        {
            get { return ItemsSource; }
            set { ItemsSource = value; }
        }

        public ObservableCollection<FieldLayout> FieldLayouts { get { return _fieldLayouts; } }
    }
}
