/*
 * Holds a calculation query's chosen table, output field and filters, raising property change for
 * the table and output field. Filters is a BindingList also exposed through its default collection
 * view, so both bind to the same items. Choosing a different table refreshes it from its Aot and
 * empties the filters.
 */
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using System.ComponentModel;
using System.Windows.Data;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class CalculationQueryViewModel : ViewModelBase
    {
        private UploadAotViewModel _selectedTable;
        private UploadFieldViewModel _selectedOutputField;
        private readonly ICollectionView _filtersBindingSource;
        private readonly BindingList<UploadFilterViewModel> _filters = new BindingList<UploadFilterViewModel>();

        public CalculationQueryViewModel()
        {
            // Default view of _filters, so bindings through FiltersBindingSource and Filters share
            // the same items and current position.
            _filtersBindingSource = CollectionViewSource.GetDefaultView(_filters);
        }

        public UploadAotViewModel SelectedTable
        {
            get { return _selectedTable; }
            set
            {
                // Setting the same instance again does nothing, so its filters are kept.
                if (!ReferenceEquals(_selectedTable, value))
                {
                    _selectedTable = value;
                    RaisePropertyChanged("SelectedTable");
                    if (SelectedTable != null)
                    {
                        // The new table is refreshed right after the change notice; a null table
                        // skips this.
                        SelectedTable.RefreshFromAot();
                    }
                    // Filters belong to the old table and are cleared on every change, including a
                    // change to null.
                    Filters.Clear();
                }
            }
        }

        public UploadFieldViewModel SelectedOutputField
        {
            get { return _selectedOutputField; }
            set
            {
                // Unlike SelectedTable, this raises the change notice on every set, even for the
                // same value.
                _selectedOutputField = value;
                RaisePropertyChanged("SelectedOutputField");
            }
        }

        public BindingList<UploadFilterViewModel> Filters
        {
            get { return _filters; }
        }

        public ICollectionView FiltersBindingSource
        {
            get { return _filtersBindingSource; }
        }
    }
}
