/*
 * Holds the relationships under an entity definition in the project tree. A full list and a
 * filtered ObservableCollection are kept in step the same way as in the fields container. Adding a
 * relationship is delegated: the command sends this container on a messenger token, and the
 * receiver of that token does the work. Deletion arrives as a messenger broadcast, which this
 * container acts on only for relationships it holds, and only after a Yes/No confirmation.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer {
    /// <summary>
    /// Relations container view model class definition
    /// </summary>

    public class RelationsContainerViewModel:GenericContainerViewModel
    {
        #region "Fields"

        private string _filterText;
        readonly IList<EntityRelationshipViewModel> _allEntityVmList = new List<EntityRelationshipViewModel>();
        readonly ObservableCollection<EntityRelationshipViewModel> _filteredEntityRelationshipVmList = new ObservableCollection<EntityRelationshipViewModel>();

        #endregion

        #region "Construction"

        /// <summary>
        /// Initializes a new instance of the RelationsContainerViewModel class
        /// </summary>
        /// <param name="entityDefinitionViewModel"></param>
        
        public RelationsContainerViewModel(EntityDefinitionViewModel entityDefinitionViewModel)
        {
            Name = "Relations";
            this.EntityDefinitionViewModel = entityDefinitionViewModel;
            AddNewRelationshipCommand = new RelayCommand(AddRelationship);
            // Registration uses this instance as the recipient, so every container receives every
            // delete request sent on the token, and OnRemoveRelationship sorts out which ones
            // apply.
            Messenger.Default.Register<EntityRelationshipViewModel>(this,
                Constants.MessageToken.EntityDef_Delete_Relationship_Requested, OnRemoveRelationship);
            ExpandNodesCommand = new RelayCommand(ExpandNodes);
        }

        #endregion
        #region "Logic"

        private void OnRemoveRelationship(EntityRelationshipViewModel entityRelationshipVm)
        {
            // Requests for relationships this container does not hold are ignored, so only the
            // holder asks for confirmation.
            if (!_allEntityVmList.Contains(entityRelationshipVm)) return;
            var result = WpfMessageBoxHelper.ShowResult(
                string.Format("Confirm deletion of Relationship {0}", entityRelationshipVm.Name), "Confirm",
                MessageBoxButtonEnum.YesNo,
                MessageBoxImageEnum.Question);
            // Only a No result stops the deletion; any other result goes on to remove the
            // relationship.
            if (result == MessageBoxResultEnum.No) return;
            // The relationship is deselected, then dropped from both lists, so it leaves the tree
            // whether or not the current filter was showing it.
            entityRelationshipVm.IsSelected = false;
            _allEntityVmList.Remove(entityRelationshipVm);
            _filteredEntityRelationshipVmList.Remove(entityRelationshipVm);
        }

        #endregion

        #region "Commands"

        private void AddRelationship()
        {
            // Sends this container itself, so the handler receives the container it is to work
            // with.
            Messenger.Default.Send(this,Constants.MessageToken.EntityDef_Add_Relationship_Requested);
        }

        public RelayCommand AddNewRelationshipCommand { get; private set; }

        private void ExpandNodes()
        {
            IsExpanded = true;
        }

        public RelayCommand ExpandNodesCommand { get; private set; }
        #endregion

        #region "Properties"

        public IList<EntityRelationshipViewModel> EntityRelationshipViewModelList
        {
            get { return _allEntityVmList; }
        }

        public ObservableCollection<EntityRelationshipViewModel> FilteredList
        {
            get { return _filteredEntityRelationshipVmList; }
        }

        public EntityDefinitionViewModel EntityDefinitionViewModel { get; set; }

        #endregion

        #region "Methods"

        public void Add(EntityRelationshipViewModel vm)
        {
            _allEntityVmList.Add(vm);
            // Only items that match the current filter text enter the filtered list; the full list
            // takes every item.
            if (VmPassesFilter(vm))
            {
                _filteredEntityRelationshipVmList.Add(vm);
            }
        }

        public void Clear()
        {
            _allEntityVmList.Clear();
            _filteredEntityRelationshipVmList.Clear();
        }

        public void FilterOn(string filterText)
        {
            // Set before the rebuild because VmPassesFilter reads the stored text.
            _filterText = filterText;
            _filteredEntityRelationshipVmList.Clear();
            // Whitespace-only text counts as no filter and restores the full list in its original
            // order.
            IList<EntityRelationshipViewModel> items = string.IsNullOrWhiteSpace(filterText)
                ? _allEntityVmList
                : _allEntityVmList.Where(VmPassesFilter).ToList();
            foreach (var item in items)
            {
                _filteredEntityRelationshipVmList.Add(item);
            }
        }

        private bool VmPassesFilter(EntityRelationshipViewModel vm)
        {
            var result = string.IsNullOrWhiteSpace(_filterText);
            if (!result)
            {
                // Case-insensitive substring match on Name; for example, the filter "ord" keeps
                // "CustomerOrders".
                result = vm.Name.ToLower().Contains(_filterText.ToLower());
            }
            return result;
        }

        #endregion
    }
}
