/*
 * Holds the fields shown under a tree node. Every added FieldViewModel goes into a plain list, and
 * a filtered ObservableCollection is exposed for binding. FilterOn stores the filter text and
 * rebuilds the filtered collection. Add applies the current filter to each new item, so the two
 * lists stay in step without a full rebuild.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{

    /// <summary>
    /// Fields container view model class definition
    /// </summary>
    public class FieldsContainerViewModel : GenericContainerViewModel
    {
        #region "Fields"

        private string _filterText;
        /// <summary>
        /// Master list of all fields; filtering never changes it.
        /// </summary>
        readonly IList<FieldViewModel> _allFieldVmList = new List<FieldViewModel>();
        /// <summary>
        /// The subset shown in the tree; it changes only through Add, Clear and FilterOn.
        /// </summary>
        readonly ObservableCollection<FieldViewModel> _filteredFieldVmList = new ObservableCollection<FieldViewModel>();

        #endregion

        #region "Construction"

        public FieldsContainerViewModel()
        {
            Name = "Fields";

            ExpandNodesCommand = new RelayCommand(ExpandNodes);
        }

        #endregion

        #region "Commands"

        private void ExpandNodes()
        {
            IsExpanded = true;
        }

        public RelayCommand ExpandNodesCommand { get; private set; }

        #endregion

        #region "Properties"

        public IList<FieldViewModel> FieldViewModelList
        {
            get { return _allFieldVmList; }
        }

        public ObservableCollection<FieldViewModel> FilteredList
        {
            get { return _filteredFieldVmList; }
        }

        #endregion

        #region "Methods"

        public void Add(FieldViewModel vm)
        {
            _allFieldVmList.Add(vm);
            // Uses the filter text already stored, so a field added while a filter is active
            // appears only if it matches.
            if (VmPassesFilter(vm))
            {
                _filteredFieldVmList.Add(vm);
            }
        }

        public void Clear()
        {
            _allFieldVmList.Clear();
            _filteredFieldVmList.Clear();
        }

        public void FilterOn(string filterText)
        {
            // Stored first because VmPassesFilter reads this field, not the argument.
            _filterText = filterText;
            _filteredFieldVmList.Clear();
            // Blank or whitespace text takes every field in order. Otherwise matching ignores
            // case, so the filter "ID" keeps a field named "CustomerId".
            IList<FieldViewModel> items = string.IsNullOrWhiteSpace(filterText)
                ? _allFieldVmList
                : _allFieldVmList.Where(VmPassesFilter).ToList();
            foreach (var item in items)
            {
                _filteredFieldVmList.Add(item);
            }
        }

        private bool VmPassesFilter(FieldViewModel vm)
        {
            // Null, empty or whitespace filter text lets every field through.
            var result = string.IsNullOrWhiteSpace(_filterText);
            if (!result)
            {
              result  = vm.Name.ToLower().Contains(_filterText.ToLower());
            }
            return result;
        }

        #endregion
    }
}
