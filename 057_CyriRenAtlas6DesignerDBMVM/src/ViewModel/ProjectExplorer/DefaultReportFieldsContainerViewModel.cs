/*
 * Keeps the field view models of an entity's default report fields in two lists: the full list and
 * an observable subset whose names contain the current filter text, ignoring case. Add and
 * FilterOn keep the subset in step with the full list. The last filter text is stored, so later
 * additions and replacements are filtered the same way. Editing goes out as a message carrying a
 * copy of the full list, and the callback replaces both lists and applies the stored filter again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    public class DefaultReportFieldsContainerViewModel : GenericContainerViewModel
    {
        private string _filterText;
        private readonly IList<FieldViewModel> _allFieldVmList = new List<FieldViewModel>();
        private readonly ObservableCollection<FieldViewModel> _filteredFieldVmList = new ObservableCollection<FieldViewModel>();


        public DefaultReportFieldsContainerViewModel(EntityDefinitionViewModel entityDefinitionViewModel)
        {
            EntityDefinitionViewModel = entityDefinitionViewModel;

            Name = "Default report fields";
            AddRemoveFieldsCommand = new RelayCommand(OnAddRemoveFields);
            ExpandNodesCommand = new RelayCommand(() => IsExpanded = true);
        }


        private void OnAddRemoveFields()
        {
            // A copy of every field is sent for editing. The entity name goes in Tag so the
            // receiver knows which entity it belongs to.
            Messenger.Default.Send(
                new AtlasNotificationMessageAction<IList<FieldViewModel>, IList<FieldViewModel>>(
                    _allFieldVmList.ToList(), null, OnSetSelectedFields) {Tag = EntityDefinitionViewModel.Name},
                Constants.MessageToken.AddRemoveDefaultReportFields);
        }

        /// <summary>
        /// Callback for the add/remove message: the returned list replaces the old contents, and
        /// FilterOn rebuilds the visible subset from it.
        /// </summary>
        private void OnSetSelectedFields(IList<FieldViewModel> fieldList)
        {
            _allFieldVmList.Clear();
            _filteredFieldVmList.Clear();

            foreach (var fieldViewModel in fieldList)
                _allFieldVmList.Add(fieldViewModel);
            FilterOn(_filterText);
        }

        public void Add(FieldViewModel vm)
        {
            _allFieldVmList.Add(vm);
            if (VmPassesFilter(vm)) _filteredFieldVmList.Add(vm);
        }

        public void Clear()
        {
            _allFieldVmList.Clear();
            _filteredFieldVmList.Clear();
        }

        public void FilterOn(string filterText)
        {
            _filterText = filterText;
            _filteredFieldVmList.Clear();
            // A null or whitespace filter copies every field. Otherwise only matches are added:
            // for example, the filter "ID" keeps "CustomerId" because both sides are lower-cased.
            foreach (var reportFieldViewModel in (string.IsNullOrWhiteSpace(filterText)
                ? _allFieldVmList.ToList()
                : _allFieldVmList.Where(VmPassesFilter).ToList()))
                _filteredFieldVmList.Add(reportFieldViewModel);
        }

        private bool VmPassesFilter(FieldViewModel vm)
        {
            // A null, empty or whitespace filter passes every field, so Add called before any
            // FilterOn puts the field into both lists.
            var result = string.IsNullOrWhiteSpace(_filterText);
            if (!result) result = vm.Name.ToLower().Contains(_filterText.ToLower());

            return result;
        }

        /// <summary>
        /// Returns the backing list itself, so changes made through it do not reach FilteredList.
        /// </summary>
        public IList<FieldViewModel> FieldViewModelList
        {
            get { return _allFieldVmList; }
        }

        public ObservableCollection<FieldViewModel> FilteredList
        {
            get { return _filteredFieldVmList; }
        }

        public RelayCommand AddRemoveFieldsCommand { get; private set; }
        public EntityDefinitionViewModel EntityDefinitionViewModel { get; set; }
        public RelayCommand ExpandNodesCommand { get; private set; }
    }
}
