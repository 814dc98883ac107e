using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    /// <summary>
    /// Represents the logical folder in ProjectExplorer that contains the list of Entity Definitions.
    /// </summary>
    public class EntityContainerViewModel : GenericContainerViewModel
    {
        /// <summary>
        /// The list containing all the entity definitions.
        /// </summary>
        private readonly ObservableCollection<EntityDefinitionViewModel> _entDefViewModelList = new ObservableCollection<EntityDefinitionViewModel>();

        /// <summary>
        /// Root folder for entity definitions, shown in the tree under the name "Tables".
        /// </summary>
        public EntityContainerViewModel()
        {
            Name = "Tables";

            // Change the IsExpanded property of all the EntityDefinitions,
            // FieldsContainers, and RelationsContainers to true.
            ExpandNodesCommand = new RelayCommand(() =>
            {
                IsExpanded = true;
                // Only the entity definitions and their three child containers are expanded.
                // Individual fields and relations keep their current state.
                foreach (var item in _entDefViewModelList)
                {
                    item.IsExpanded = true;
                    item.FieldsContainerViewModel.IsExpanded = true;
                    item.RelationsContainerViewModel.IsExpanded = true;
                    item.DefaultReportFieldsContainerViewModel.IsExpanded = true;
                }
            });
        }

        /// <summary>
        /// Make sure we clean up the MVVM-Light Messenger, release any events, etc.<br/>
        /// Includes cleanup of all individual Entity Definitions too.
        /// </summary>
        public override void Cleanup() {
            // Base cleanup runs first. Then, for each entity, the children are cleaned before the
            // container that holds them.
            base.Cleanup();
            foreach (var entityDefinitionViewModel in _entDefViewModelList)
            {
                foreach (var fieldViewModel in entityDefinitionViewModel.FieldsContainerViewModel.FieldViewModelList)
                {
                    fieldViewModel.Cleanup();
                    // Enum and inherited types are reached through the fields that use them. A
                    // type referenced by several fields therefore gets Cleanup once per
                    // referencing field.
                    if (fieldViewModel.EnumType != null)
                    {
                        fieldViewModel.EnumType.Cleanup();
                    }
                    if (fieldViewModel.InheritedType != null)
                    {
                        fieldViewModel.InheritedType.Cleanup();
                    }
                }
                entityDefinitionViewModel.FieldsContainerViewModel.Cleanup();
                foreach (var item in entityDefinitionViewModel.RelationsContainerViewModel.EntityRelationshipViewModelList)
                {
                    item.Cleanup();
                }
                entityDefinitionViewModel.RelationsContainerViewModel.Cleanup();
                foreach (var item in entityDefinitionViewModel.DefaultReportFieldsContainerViewModel.FieldViewModelList)
                {
                    item.Cleanup();
                }
                entityDefinitionViewModel.DefaultReportFieldsContainerViewModel.Cleanup();
            }
        }

        /// <summary>
        /// The backing list is readonly and never replaced, so bindings to it stay attached.
        /// </summary>
        public ObservableCollection<EntityDefinitionViewModel> EntDefViewModelList => _entDefViewModelList;
        public RelayCommand ExpandNodesCommand { get; private set; }
    }
}
