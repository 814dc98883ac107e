/*
 * Builds a flat list of every labelled item in the model: fields, relations, default report
 * fields, enums and enum values, and inherited types. A refresh sends three messenger requests
 * whose callbacks fill the base class's _allItems and _filteredItems. An item goes into the
 * filtered list only if VmPassesFilter accepts it. Each FlatListItem carries a group name and an
 * order number for display grouping. Activating the tab triggers a refresh, and a filter change
 * rebuilds the lists from scratch.
 */
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    public class LabelsListViewModel : FlatListViewModel
    {
        public LabelsListViewModel()
        {
        }

        internal override void TabActivated()
        {
            RefreshItems();
        }

        internal override void TabDeactivated()
        {
            DeselectItems();
        }

        /// <summary>
        /// Instead of refiltering in place, a filter change re-requests all the data and rebuilds
        /// both lists.
        /// </summary>
        internal override void SetFilterText(string filterText)
        {
            base.SetFilterText(filterText);
            InternalRefreshItems();
        }

        public override void RefreshItems()
        {
            InternalRefreshItems();
        }

        private void InternalRefreshItems()
        {
            // LoadEntities is the only callback that clears the lists, so the entity request is
            // sent first. The enum and inherited-type callbacks only append.
            MessengerInstance.Send(new NotificationMessageAction<IList<EntityDefinitionViewModel>>(string.Empty, LoadEntities), Constants.MessageToken.EntityDefinitionViewModelList);
            MessengerInstance.Send(new NotificationMessageAction<IList<EnumViewModel>>(string.Empty, LoadEnums), Constants.MessageToken.EnumViewModelList);
            MessengerInstance.Send(new NotificationMessageAction<IList<InheritedTypeViewModel>>(string.Empty, LoadInheritedTypes), Constants.MessageToken.InheritedTypeViewModelList);
        }

        private void LoadEntities(IList<EntityDefinitionViewModel> entityDefinitionViewModelList)
        {
            _allItems.Clear();
            _filteredItems.Clear();
            // Three separate passes over the entities put every entity's fields before any
            // relation and every relation before any report field. Within one entity, items are
            // sorted by Name, while entities keep the order they arrived in.
            foreach (var entityViewModel in entityDefinitionViewModelList)
            {
                // Only members with a non-null Label are listed, and the owning entity's name goes
                // along as the second argument.
                foreach (var fieldViewModel in entityViewModel.FieldsContainerViewModel.FieldViewModelList.Where(i => i.Label != null).OrderBy(i => i.Name))
                {
                    var item = new FlatListItem(fieldViewModel, entityViewModel.Name) { Group = "Fields", Order = 1 };
                    _allItems.Add(item);
                    if (VmPassesFilter(item))
                    {
                        _filteredItems.Add(item);
                    }
                }
            }

            foreach (var entityViewModel in entityDefinitionViewModelList)
            {
                foreach (var relationViewModel in entityViewModel.RelationsContainerViewModel.EntityRelationshipViewModelList.Where(i => i.Label != null).OrderBy(i => i.Name))
                {
                    var item = new FlatListItem(relationViewModel, entityViewModel.Name) { Group = "Relations", Order = 2 };
                    _allItems.Add(item);
                    if (VmPassesFilter(item))
                    {
                        _filteredItems.Add(item);
                    }
                }
            }

            foreach (var entityViewModel in entityDefinitionViewModelList)
            {
                foreach (var fieldViewModel in entityViewModel.DefaultReportFieldsContainerViewModel.FieldViewModelList.Where(i => i.Label != null).OrderBy(i => i.Name))
                {
                    var item = new FlatListItem(fieldViewModel, entityViewModel.Name) { Group = "Report Fields", Order = 3 };
                    _allItems.Add(item);
                    if (VmPassesFilter(item))
                    {
                        _filteredItems.Add(item);
                    }
                }
            }
        }

        private void LoadEnums(IList<EnumViewModel> list)
        {
            // An enum is visited if it or any of its values has a label. For example, an
            // unlabelled enum Color with a labelled value Red yields only the Red item, carrying
            // Color as its second argument.
            foreach (var enumViewModel in list.Where(i => i.Label != null || i.EnumValuesList.Any(v => v.Label != null)).OrderBy(i => i.Name))
            {
                if (enumViewModel.Label != null)
                {
                    // The enum itself gets null as the second argument, unlike its values, which
                    // carry the enum name. Both share group Enums and order 4.
                    var item = new FlatListItem(enumViewModel, null) { Group = "Enums", Order = 4 };
                    _allItems.Add(item);
                    if (VmPassesFilter(item))
                    {
                        _filteredItems.Add(item);
                    }
                }

                foreach (var e in enumViewModel.EnumValuesList.Where(i => i.Label != null).OrderBy(i => i.Name))
                {
                    var item = new FlatListItem(e, enumViewModel.Name) { Group = "Enums", Order = 4 };
                    _allItems.Add(item);
                    if (VmPassesFilter(item))
                    {
                        _filteredItems.Add(item);
                    }
                }
            }
        }

        private void LoadInheritedTypes(IList<InheritedTypeViewModel> list)
        {
            foreach (var inheritedTypeViewModel in list.Where(i => i.Label != null).OrderBy(i => i.Name))
            {
                // Inherited types use order 6, after the enums at 4, and like enums they pass no
                // parent name.
                var item = new FlatListItem(inheritedTypeViewModel, null) { Group = "InheritedTypes", Order = 6 };
                _allItems.Add(item);
                if (VmPassesFilter(item))
                {
                    _filteredItems.Add(item);
                }
            }
        }
    }
}
