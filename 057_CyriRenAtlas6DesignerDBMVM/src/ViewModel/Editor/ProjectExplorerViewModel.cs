/*
 * A tab view model for the project explorer tree. It keeps three fixed root containers, for
 * entities, enums and inherited types, and answers messenger requests from other view models with
 * lists taken from them. The constructor registers the handlers first and then, if given project
 * properties, fills the containers. The first Load call builds all three roots; later Load calls
 * empty and refill only their own container. Switching tabs saves and restores the tree's
 * selection, while filtering, label clearing and cleanup walk all three containers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    public class ProjectExplorerViewModel : TabViewModelBase
    {
        /// <summary>
        /// Read-only, so the collection bound to the tree never changes. InitRootNodeList fills it,
        /// and the typed accessors below depend on the order of its three items.
        /// </summary>
        private readonly ObservableCollection<GenericContainerViewModel> _rootNodeList = new ObservableCollection<GenericContainerViewModel>();

        public ProjectExplorerViewModel(ProjectProperties projectProperties = null)
        {
            // Each handler replies only once the root nodes exist; before any Load call,
            // msg.Execute is never invoked, so the sender's callback does not run. This handler
            // and the other Build handlers pass a new List of model objects, so changes to that
            // list do not reach the tree.
            MessengerInstance.Register<NotificationMessageAction<IList<EntityDefinition>>>(this, Constants.MessageToken.BuildEntityDefinitionList, msg =>
            {
                if (RootNodeList.Count > 0)
                {
                    msg.Execute(EntityContainerViewModel.EntDefViewModelList.Select(entDefViewModel => entDefViewModel.EntDef).ToList());
                }
            });

            // Unlike the Build handlers, this passes the live view-model collection itself, so the
            // receiver sees later additions and removals.
            MessengerInstance.Register<NotificationMessageAction<IList<EntityDefinitionViewModel>>>(this, Constants.MessageToken.EntityDefinitionViewModelList, msg =>
            {
                if (RootNodeList.Count > 0)
                {
                    msg.Execute(EntityContainerViewModel.EntDefViewModelList);
                }
            });

            MessengerInstance.Register<NotificationMessageAction<IList<FieldViewModel>>>(this, Constants.MessageToken.FieldViewModelList, msg =>
            {
                if (RootNodeList.Count > 0)
                {
                    // With no entities loaded, the reply is an empty array. Otherwise the entity
                    // whose Name equals msg.Notification supplies its field list; if no entity
                    // matches, First throws InvalidOperationException.
                    var fieldViewModelList = EntityContainerViewModel.EntDefViewModelList.Count == 0 ? (IList<FieldViewModel>)new FieldViewModel[0] : EntityContainerViewModel.EntDefViewModelList.First(entDefViewModel => entDefViewModel.Name == msg.Notification).FieldsContainerViewModel.FieldViewModelList;
                    msg.Execute(fieldViewModelList);
                }
            });

            MessengerInstance.Register<NotificationMessageAction<IList<EnumViewModel>>>(this, Constants.MessageToken.EnumViewModelList, msg =>
            {
                if (RootNodeList.Count > 0)
                {
                    msg.Execute(EnumsContainerViewModel.EnumViewModelList);
                }
            });

            MessengerInstance.Register<NotificationMessageAction<IList<EnumDefinition>>>(this, Constants.MessageToken.BuildEnumDefinitionList, msg =>
            {
                if (RootNodeList.Count > 0)
                {
                    msg.Execute(EnumsContainerViewModel.EnumViewModelList.Select(enumDefViewModel => enumDefViewModel.EnumDef).ToList());
                }
            });

            MessengerInstance.Register<NotificationMessageAction<IList<InheritedType>>>(this, Constants.MessageToken.BuildInheritedTypeList, msg =>
            {
                if (RootNodeList.Count > 0)
                {
                    msg.Execute(InheritedTypesContainerViewModel.InheritedTypeViewModelList.Select(inheritedTypeViewModel => inheritedTypeViewModel.InheritedType).ToList());
                }
            });

            MessengerInstance.Register<NotificationMessageAction<IList<InheritedTypeViewModel>>>(this, Constants.MessageToken.InheritedTypeViewModelList, msg =>
            {
                if (RootNodeList.Count > 0)
                {
                    msg.Execute(InheritedTypesContainerViewModel.InheritedTypeViewModelList);
                }
            });

            // With null, only the handlers are registered and the tree stays empty until a Load
            // method is called. The first of these calls creates the three root containers.
            if (projectProperties != null)
            {
                LoadEnumList(projectProperties.EnumDefinitionList);
                LoadInheritedTypeList(projectProperties.InheritedTypeList);
                LoadEntityList(projectProperties.EntityDefinitionList);
            }
        }

        /// <summary>
        /// Replaces the entity nodes. On the first call of any Load method this builds all three
        /// roots; on later calls it clears only the entity list. A null argument still clears, so
        /// after loading 3 entities, calling this with null leaves 0 entities but keeps the roots.
        /// </summary>
        public void LoadEntityList(IList<EntityDefinition> entityDefinitionList)
        {
            if (RootNodeList.Count == 0)
            {
                InitRootNodeList();
            }
            else
            {
                EntityContainerViewModel.EntDefViewModelList.Clear();
            }
            if (entityDefinitionList != null)
            {
                var entDefViewModelList = EntityContainerViewModel.EntDefViewModelList;
                foreach (var entityDefinition in entityDefinitionList)
                {
                    entDefViewModelList.Add(new EntityDefinitionViewModel(entityDefinition));
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadEntityList, but it clears and adds through the enums container's own
        /// Clear and Add rather than through its list.
        /// </summary>
        public void LoadEnumList(IList<EnumDefinition> enumDefinitionList)
        {
            if (RootNodeList.Count == 0)
            {
                InitRootNodeList();
            }
            else
            {
                EnumsContainerViewModel.Clear();
            }
            if (enumDefinitionList != null)
            {
                var enumsContainer = EnumsContainerViewModel;
                foreach (var enumDefinition in enumDefinitionList)
                {
                    enumsContainer.Add(new EnumViewModel(enumDefinition));
                }
            }
        }

        /// <summary>
        /// Same pattern for inherited types: create the roots on first use, otherwise clear this
        /// container, then add one view model per item if the list is not null.
        /// </summary>
        public void LoadInheritedTypeList(IList<InheritedType> inheritedTypeList)
        {
            if (RootNodeList.Count == 0)
            {
                InitRootNodeList();
            }
            else
            {
                InheritedTypesContainerViewModel.Clear();
            }
            if (inheritedTypeList != null)
            {
                var inheritedTypesContainer = InheritedTypesContainerViewModel;
                foreach (var inheritedType in inheritedTypeList)
                {
                    var inheritedTypeViewModel = new InheritedTypeViewModel(inheritedType);
                    inheritedTypesContainer.Add(inheritedTypeViewModel);
                }
            }
        }

        /// <summary>
        /// Called only when RootNodeList is empty. The adding order fixes indexes 0, 1 and 2, which
        /// the three accessors below cast to.
        /// </summary>
        private void InitRootNodeList()
        {
            RootNodeList.Add(new EntityContainerViewModel());
            RootNodeList.Add(new EnumsContainerViewModel());
            RootNodeList.Add(new InheritedTypesContainerViewModel());
        }

        public ObservableCollection<GenericContainerViewModel> RootNodeList
        {
            get
            {
                return _rootNodeList;
            }
        }

        /// <summary>
        /// Casts the item at index 0. Before any Load call the collection is empty and indexing
        /// throws ArgumentOutOfRangeException; SetFilterText, ClearAllLabels, Cleanup and
        /// TabDeactivated use these accessors without checking the count.
        /// </summary>
        public EntityContainerViewModel EntityContainerViewModel
        {
            get
            {
                return (EntityContainerViewModel)RootNodeList[0];
            }
        }

        public EnumsContainerViewModel EnumsContainerViewModel
        {
            get
            {
                return (EnumsContainerViewModel)RootNodeList[1];
            }
        }

        public InheritedTypesContainerViewModel InheritedTypesContainerViewModel
        {
            get
            {
                return (InheritedTypesContainerViewModel)RootNodeList[2];
            }
        }

        /// <summary>
        /// Within each entity, the filter goes to its fields, relations and default report fields;
        /// the entity list itself gets no filter. The enum and inherited-type containers are
        /// filtered as wholes.
        /// </summary>
        internal override void SetFilterText(string filterText)
        {
            foreach (var entDefViewModel in EntityContainerViewModel.EntDefViewModelList)
            {
                entDefViewModel.FieldsContainerViewModel.FilterOn(filterText);
                entDefViewModel.RelationsContainerViewModel.FilterOn(filterText);
                entDefViewModel.DefaultReportFieldsContainerViewModel.FilterOn(filterText);
            }
            EnumsContainerViewModel.FilterOn(filterText);
            InheritedTypesContainerViewModel.FilterOn(filterText);
        }

        /// <summary>
        /// Snapshot of the nodes that were selected when the tab was last deactivated.
        /// ReselectItems does not clear it, so activating the tab again reselects the same nodes.
        /// </summary>
        private IList<BaseTreeNodeViewModel> _selItems = new List<BaseTreeNodeViewModel>();

        /// <summary>
        /// Restores the selection saved at deactivation, so each tab keeps its own highlighted
        /// nodes.
        /// </summary>
        internal override void TabActivated()
        {
            ReselectItems();
        }

        /// <summary>
        /// Saves, then clears, this tab's selection when another tab takes focus.
        /// </summary>
        internal override void TabDeactivated()
        {
            DeselectItems();
        }

        private void ReselectItems()
        {
            foreach (var item in _selItems)
            {
                item.IsSelected = true;
            }
        }

        private void DeselectItems()
        {
            // The snapshot has to come before the flags are reset; otherwise no node would still
            // be selected and the saved list would be empty.
            GetSelectedItems();

            foreach (var selItem in _selItems)
            {
                selItem.IsSelected = false;
            }

        }

        private void GetSelectedItems()
        {
            // Starts from an empty list, so each deactivation saves only the current selection and
            // not earlier ones.
            _selItems.Clear();

            // Entity nodes are not collected themselves; only their selected fields, relations and
            // default report fields are.
            foreach (var entityDef in EntityContainerViewModel.EntDefViewModelList)
            {
                foreach (var field in entityDef.FieldsContainerViewModel.FieldViewModelList.Where(i => i.IsSelected))
                {
                    _selItems.Add(field);
                }
                foreach (var relation in entityDef.RelationsContainerViewModel.EntityRelationshipViewModelList.Where(i => i.IsSelected))
                {
                    _selItems.Add(relation);
                }
                foreach (var defField in entityDef.DefaultReportFieldsContainerViewModel.FieldViewModelList.Where(i => i.IsSelected))
                {
                    _selItems.Add(defField);
                }
            }

            foreach (var enumType in EnumsContainerViewModel.EnumViewModelList)
            {
                // An enum type and each of its values are checked separately, so a selected type
                // and a selected value under it are both saved.
                if (enumType.IsSelected)
                {
                    _selItems.Add(enumType);
                }

                foreach (
                    var enumValue in enumType.EnumValuesList.Where(i => i.IsSelected))
                {
                    _selItems.Add(enumValue);
                }
            }

            // Inherited types are checked only at the top level, since no child nodes are visited
            // for them.
            foreach (var inheritedType in InheritedTypesContainerViewModel.InheritedTypeViewModelList.Where(i => i.IsSelected))
            {
                _selItems.Add(inheritedType);
            }
        }

        /// <summary>
        /// Sets Label to null on every enum, enum value, inherited type, relation and field. For
        /// each entity's own fields it also drops the EnumType and InheritedType references;
        /// default report fields lose only their Label.
        /// </summary>
        public void ClearAllLabels()
        {
            foreach (var enumDef in EnumsContainerViewModel.EnumViewModelList)
            {
                enumDef.Label = null;

                foreach (var enumValue in enumDef.EnumValuesList)
                {
                    enumValue.Label = null;
                }
            }

            foreach (var inheritedType in InheritedTypesContainerViewModel.InheritedTypeViewModelList)
            {
                inheritedType.Label = null;
            }

            foreach (var entityDef in EntityContainerViewModel.EntDefViewModelList)
            {
                foreach (var field in entityDef.FieldsContainerViewModel.FieldViewModelList)
                {
                    field.Label = null;
                    field.EnumType = null;
                    field.InheritedType = null;
                }
                foreach (var relation in entityDef.RelationsContainerViewModel.EntityRelationshipViewModelList)
                {
                    relation.Label = null;
                }
                foreach (var field in entityDef.DefaultReportFieldsContainerViewModel.FieldViewModelList)
                {
                    field.Label = null;
                }
            }
        }

        /// <summary>
        /// Runs base cleanup first, then cleans the containers in the reverse of the order
        /// InitRootNodeList created them.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            InheritedTypesContainerViewModel.Cleanup();
            EnumsContainerViewModel.Cleanup();
            EntityContainerViewModel.Cleanup();
        }
    }
}
