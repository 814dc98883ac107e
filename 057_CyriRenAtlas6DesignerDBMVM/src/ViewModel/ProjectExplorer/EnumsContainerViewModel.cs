/*
 * Holds every enum view model of the project together with a filtered collection shown in the
 * explorer, and keeps the two in step on add, remove, clear and filter. New enums arrive as
 * EnumViewModel messages under AddEnumViewModel, and removals arrive under RemoveEnumViewModel.
 * AddNewEnumCommand only sends a NewEnum request carrying an empty string. Filtering is a
 * case-insensitive substring match on the name, and the filter is remembered so later additions
 * are filtered the same way.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using static CyriRen.Atlas6.Designer.DB.MVM.Constants;


namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    public class EnumsContainerViewModel : GenericContainerViewModel
    {
        private string _filterText;
        /// <summary>
        /// Master list of all enums; FilteredList is a subset of it shaped by _filterText.
        /// </summary>
        private readonly IList<EnumViewModel> _allEnumsVmList = new List<EnumViewModel>();
        private readonly ObservableCollection<EnumViewModel> _filteredEnumVmList = new ObservableCollection<EnumViewModel>();

        public EnumsContainerViewModel()
        {
            Name = "Enums";

            this.AddNewEnumCommand = new RelayCommand(() =>
            {
#pragma warning disable 618
                Messenger.Default.Send(string.Empty, MessageToken.NewEnum);
#pragma warning restore 618
            });
#pragma warning disable 618
            // Messages under these tokens that carry an EnumViewModel are routed to Add and
            // OnRemoveEnum.
            Messenger.Default.Register<EnumViewModel>(this, MessageToken.AddEnumViewModel, Add);
            Messenger.Default.Register<EnumViewModel>(this, MessageToken.RemoveEnumViewModel, this.OnRemoveEnum);
#pragma warning restore 618

            this.ExpandNodesCommand = new RelayCommand(() =>
            {
                this.IsExpanded = true;
                foreach (var enumViewModel in _allEnumsVmList)
                {
                    enumViewModel.IsExpanded = true;
                }
            });
        }

        private void OnRemoveEnum(EnumViewModel enumVm)
        {
            var result = WpfMessageBoxHelper.ShowResult(string.Format("Confirm deletion of Enum type {0}", enumVm.Name), "Confirm",
                MessageBoxButtonEnum.YesNo, MessageBoxImageEnum.Question, null, false);
            // Answering No leaves the enum untouched.
            if (result == MessageBoxResultEnum.No)
            {
                return;
            }

            // The enum is deselected before it is taken out of both lists.
            enumVm.IsSelected = false;
            _allEnumsVmList.Remove(enumVm);
            _filteredEnumVmList.Remove(enumVm);
            // Iterates a copy so the loop is unaffected if resetting EnumType changes
            // FieldViewModelList. Each field that used the enum ends up with no enum type.
            foreach (var fieldVm in new List<FieldViewModel>(enumVm.FieldViewModelList))
            {
                fieldVm.EnumType = null;
            }
        }

        public RelayCommand AddNewEnumCommand { get; private set; }

        public void Add(EnumViewModel vm)
        {
            this._allEnumsVmList.Add(vm);
            // Uses the remembered filter, so an enum added while filtering on "col" appears only
            // if its name contains it.
            if (VmPassesFilter(vm))
            {
                this._filteredEnumVmList.Add(vm);
            }
        }

        public void Clear()
        {
            this._allEnumsVmList.Clear();
            this._filteredEnumVmList.Clear();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Cleans up each enum and each of its values as well.
            foreach (var enumViewModel in this._allEnumsVmList)
            {
                enumViewModel.Cleanup();
                foreach (var enumValueViewModel in enumViewModel.EnumValuesList)
                {
                    enumValueViewModel.Cleanup();
                }
            }
        }

        public IList<EnumViewModel> EnumViewModelList
        {
            get
            {
                return this._allEnumsVmList;
            }
        }

        public ObservableCollection<EnumViewModel> FilteredList
        {
            get
            {
                return _filteredEnumVmList;
            }
        }

        public void FilterOn(string filterText)
        {
            this._filterText = filterText;
            this._filteredEnumVmList.Clear();
            // Blank or whitespace text shows all enums; otherwise matching uses the same test as
            // Add. For example, the filter "Col" keeps "Color" and "TextColor".
            var items = string.IsNullOrWhiteSpace(filterText) ? this._allEnumsVmList : this._allEnumsVmList.Where(VmPassesFilter).ToList();
            foreach (var item in items)
            {
                this._filteredEnumVmList.Add(item);
            }
        }

        private bool VmPassesFilter(EnumViewModel vm)
        {
            var result = string.IsNullOrWhiteSpace(this._filterText);
            if (!result)
            {
                // Both sides are lower-cased, so the match ignores case.
                result = vm.Name.ToLower().Contains(this._filterText.ToLower());
            }

            return result;
        }

        public RelayCommand ExpandNodesCommand { get; private set; }
    }
}
