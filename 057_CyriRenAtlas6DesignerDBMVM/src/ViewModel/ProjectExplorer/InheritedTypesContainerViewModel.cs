using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    /// <summary>
    /// Represents the logical folder in ProjectExplorer that contains the list of inherited type definitions.
    /// </summary>
    public class InheritedTypesContainerViewModel : GenericContainerViewModel
    {
        private string _filterText;
        /// <summary>
        /// The list containing all the inherited type definitions not filtered by the search.
        /// </summary>
        private readonly IList<InheritedTypeViewModel> _allInheritedTypesVmList = new List<InheritedTypeViewModel>();
        /// <summary>
        /// An observable collection containing only inherited-type types definitions that match the current search and therefore must appear in the tree view.<br/>
        /// Changed when the search is modified.
        /// </summary>
        private readonly ObservableCollection<InheritedTypeViewModel> _filteredInheritedTypeVmList = new ObservableCollection<InheritedTypeViewModel>();

        /// <summary>
        /// Messenger registrations are made with this instance as recipient.
        /// </summary>
        public InheritedTypesContainerViewModel() : base()
        {
            Name = "Inherited types";

            // Create a new inherited type
            AddNewInheritedTypeCommand = new RelayCommand(() => Messenger.Default.Send(string.Empty, Constants.MessageToken.OpenInheritedTypeEditor));

            // Messenger to add an inherited type to the tree
            Messenger.Default.Register<InheritedTypeViewModel>(this, Constants.MessageToken.AddToTree, Add);

            // Messenger to delete an inherited type from the tree.
            Messenger.Default.Register<InheritedTypeViewModel>(this, Constants.MessageToken.RemoveFromTree, OnRemoveInheritedType);

            // Change the IsExpanded property of all the inherited type definitions and the InheritedTypesContainer to true
            ExpandNodesCommand = new RelayCommand(() =>
            {
                IsExpanded = true;
                // Iterates the master list, so nodes hidden by the filter are expanded too.
                foreach (var inheritedTypeViewModel in _allInheritedTypesVmList)
                {
                    inheritedTypeViewModel.IsExpanded = true;
                }
            });
        }

        /// <summary>
        /// Sends notifications to remove a <seealso cref="InheritedTypeViewModel"/> from the ProjectExplorer tree.
        /// </summary>
        private void OnRemoveInheritedType(InheritedTypeViewModel inheritedTypeVm)
        {
            var result = WpfMessageBoxHelper.ShowResult(string.Format("Confirm deletion of Inherited type {0}", inheritedTypeVm.Name), "Confirm", MessageBoxButtonEnum.YesNo, MessageBoxImageEnum.Question);
            // Any result other than No proceeds with the deletion.
            if (result == MessageBoxResultEnum.No)
                return;

            // Deselected first so the removed node does not stay selected.
            inheritedTypeVm.IsSelected = false;
            // Removed from both lists. Leaving it in the master list would bring it back on the
            // next FilterOn.
            _allInheritedTypesVmList.Remove(inheritedTypeVm);
            _filteredInheritedTypeVmList.Remove(inheritedTypeVm);

            // Iterates a snapshot, so changes to FieldViewModelList made while fields are unlinked
            // cannot break the loop.
            var removeLinkInheritedTypeRq = new List<FieldViewModel>(inheritedTypeVm.FieldViewModelList);
            foreach (var item in removeLinkInheritedTypeRq)
            {
                item.InheritedType = null;
            }
        }

        /// <summary>
        /// Add a <see cref="InheritedTypeViewModel"/> to the <seealso cref="_allInheritedTypesVmList"/>, processes the current filter.<br/>
        /// </summary>
        public void Add(InheritedTypeViewModel vm)
        {
            // Add any new InheritedTypeViewModel to our master list…
            _allInheritedTypesVmList.Add(vm);

            // … and process our filters. Only update our UI-bound list if it matches the current filter.
            if (VmPassesFilter(vm))
            {
                // There is no duplicate check: adding the same view model twice lists it twice.
                _filteredInheritedTypeVmList.Add(vm);
            }
        }

        /// <summary>
        /// Clears the <see cref="_allInheritedTypesVmList"/> and <see cref="_filteredInheritedTypeVmList"/>.
        /// </summary>
        public void Clear()
        {
            _allInheritedTypesVmList.Clear();
            _filteredInheritedTypeVmList.Clear();
        }

        /// <summary>
        /// Make sure we clean up the MVVM-Light Messenger, release any events, etc.<br/>
        /// Includes cleanup of all children.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            // Cleans every child, including those currently hidden by the filter.
            foreach (var inheritedTypeViewModel in _allInheritedTypesVmList)
            {
                inheritedTypeViewModel.Cleanup();
            }
        }

        /// <summary>
        /// Applies the search filter and rebuilds the <seealso cref="FilteredList"/> so the view sees only the matching nodes.
        /// </summary>
        public void FilterOn(string filterText)
        {
            _filterText = filterText;

            // The filtered list is rebuilt from scratch, so it always follows master-list order.
            _filteredInheritedTypeVmList.Clear();

            IList<InheritedTypeViewModel> filteredList;
            // A blank or whitespace-only filter shows every inherited type.
            if (!string.IsNullOrWhiteSpace(filterText))
            {
                filteredList = _allInheritedTypesVmList.Where(VmPassesFilter).ToList();
            }
            else
            {
                filteredList = _allInheritedTypesVmList;
            }

            foreach (var item in filteredList)
            {
                _filteredInheritedTypeVmList.Add(item);
            }
        }

        /// <summary>
        /// Returns <c>true</c> when no filter is active or when the supplied <paramref name="vm"/>'s name contains the filter text.
        /// </summary>
        private bool VmPassesFilter(InheritedTypeViewModel vm)
        {
            var passes = string.IsNullOrWhiteSpace(_filterText);
            if (!passes)
            {
                // Case-insensitive substring match, so "addr" matches "HomeAddress".
                passes = vm.Name.ToLower().Contains(_filterText.ToLower());
            }
            return passes;
        }

        public RelayCommand AddNewInheritedTypeCommand { get; private set; }
        /// <summary>
        /// Adding through this list bypasses the filter. Use Add so that FilteredList stays in
        /// step.
        /// </summary>
        public IList<InheritedTypeViewModel> InheritedTypeViewModelList => _allInheritedTypesVmList;
        public ObservableCollection<InheritedTypeViewModel> FilteredList => _filteredInheritedTypeVmList;
        public RelayCommand ExpandNodesCommand { get; private set; }
    }
}
