/*
 * Builds and serves the project explorer tree: three root containers for tables, enums and
 * inherited types, filled from model lists broadcast through the MVVM Light messenger. The
 * constructor only registers handlers. Load tokens carry model lists that are wrapped in view
 * models. Get tokens carry NotificationMessageAction requests, answered by invoking their callback
 * with either the view model lists or model objects projected from them. The first Load message of
 * any kind creates all three containers, and the typed accessors then find each container by its
 * position. Until then, every Get request goes unanswered.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class ProjectExplorerViewModel : ViewModelBase
    {
        #region Data Properties

        /// <summary>
        /// Holds the root containers in the fixed order entities, enums, inherited types; the
        /// accessors at the end cast by index, so this order must not change. The list is empty
        /// until the first Load message arrives.
        /// </summary>
        private readonly ObservableCollection<ViewModel.ProjectExplorer.GenericContainerViewModel> _rootNodeList =
            new ObservableCollection<ViewModel.ProjectExplorer.GenericContainerViewModel>();

        #endregion

        #region Constructors

        public ProjectExplorerViewModel()
        {
            // Answers with model EntityDefinitions. Reading EntDef first copies each view model's
            // state back into its model, so the reply reflects current edits. ToList builds a new
            // list on every request, so the caller gets a snapshot of which entities exist at that
            // moment.
            Messenger.Default.Register<NotificationMessageAction<IList<EntityDefinition>>>(this,
                Constants.MessageToken.GetEntityDefinitionList, msg =>
                                                                    {
                                                                        // The container accessors index RootNodeList and
                                                                        // would throw on an empty list, so before any Load
                                                                        // message the callback is simply not run.
                                                                        if (RootNodeList.Count > 0)
                                                                        {
                                                                            msg.Execute(EntityContainerViewModel.EntDefViewModelList
                                                                                            .Select(
                                                                                                entDefViewModel =>
                                                                                                entDefViewModel.EntDef)
                                                                                            .ToList());
                                                                        }
                                                                    });

            // Unlike the previous handler, this passes the tree's own ObservableCollection rather
            // than a new list, so changes made through it show up in the explorer.
            Messenger.Default.Register<NotificationMessageAction<IList<ViewModel.ProjectExplorer.EntityDefinitionViewModel>>>(this,
                Constants.MessageToken.GetEntityDefinitonViewModelList, msg =>
                                                                            {
                                                                                if (RootNodeList.Count > 0)
                                                                                {
                                                                                    msg.Execute(
                                                                                        EntityContainerViewModel.
                                                                                            EntDefViewModelList);
                                                                                }
                                                                            });

            // msg.Notification carries an entity name, and the first entity view model whose Name
            // equals it supplies its field view model list. The comparison is case-sensitive
            // string equality, and First throws InvalidOperationException when no entity matches.
            // Example: a notification of "Orders" returns the fields container list of the view
            // model whose Name is "Orders".
            Messenger.Default.Register<NotificationMessageAction<IList<ViewModel.ProjectExplorer.FieldViewModel>>>(this,
                Constants.MessageToken.GetFieldViewModelList, msg =>
                                                                  {
                                                                      if (RootNodeList.Count > 0)
                                                                      {
                                                                          msg.Execute(EntityContainerViewModel.
                                                                                          EntDefViewModelList.Where(
                                                                                              entDefViewModel =>
                                                                                              entDefViewModel.Name ==
                                                                                              msg.Notification).First().
                                                                                          FieldsContainerViewModel.
                                                                                          FieldViewModelList);
                                                                      }
                                                                  });

            // Hands over the live enum view model collection, not a copy.
            Messenger.Default.Register<NotificationMessageAction<IList<ViewModel.ProjectExplorer.EnumViewModel>>>(this,
                Constants.MessageToken.GetEnumViewModelList, msg =>
                                                                 {
                                                                     if (RootNodeList.Count > 0)
                                                                     {
                                                                         msg.Execute(EnumsContainerViewModel.
                                                                                         EnumViewModelList);
                                                                     }
                                                                 });

            // Projects each enum view model to its model EnumDefinition through EnumDef and
            // returns the results in a fresh list.
            Messenger.Default.Register<NotificationMessageAction<IList<EnumDefinition>>>(this,
                                                                                         Constants.MessageToken.
                                                                                             GetEnumList, msg =>
                                                                                                              {
                                                                                                                  if (RootNodeList.Count > 0)
                                                                                                                  {
                                                                                                                      msg.Execute
                                                                                                                          (
                                                                                                                              EnumsContainerViewModel.
                                                                                                                                  EnumViewModelList.
                                                                                                                                  Select
                                                                                                                                  (
                                                                                                                                      enumDefViewModel
                                                                                                                                      =>
                                                                                                                                      enumDefViewModel.
                                                                                                                                          EnumDef).
                                                                                                                                  ToList());
                                                                                                                  }
                                                                                                              }
                );

            // Returns the InheritedType model objects held by each inherited type view model,
            // gathered into a fresh list.
            Messenger.Default.Register<NotificationMessageAction<IList<InheritedType>>>(this,
                                                                                         Constants.MessageToken.
                                                                                             GetInheritedTypeList, msg =>
                                                                                                                   {
                                                                                                                       if (RootNodeList.Count >0 )
                                                                                                                       {
                                                                                                                           msg.Execute
                                                                                                                               (
                                                                                                                                   InheritedTypesContainerViewModel.InheritedTypeViewModelList.Select(inheritedTypeViewModel => inheritedTypeViewModel.InheritedType).ToList());
                                                                                                                       }
                                                                                                                   }
                );

            // Passes the live inherited type view model collection itself, mirroring the enum and
            // entity view model handlers.
            Messenger.Default.Register<NotificationMessageAction<IList<ViewModel.ProjectExplorer.InheritedTypeViewModel>>
                >(this, Constants.MessageToken.GetInheritedTypeViewModelList,
                  msg =>
                      {
                          if (RootNodeList.Count > 0)
                          {
                              msg.Execute(
                                  InheritedTypesContainerViewModel.InheritedTypeViewModelList);
                          }
                      }
                );

            // Each Load handler replaces one container's contents. If the tree does not exist yet,
            // it is created with all three containers empty, so nothing needs clearing. Otherwise
            // only this container is emptied and the other two keep their items. Example:
            // LoadEntityList followed by LoadEnumList leaves the tables from the first message in
            // place.
            Messenger.Default.Register<IList<EntityDefinition>>(this, Constants.MessageToken.LoadEntityList,
                                                                entityDefinitionList =>
                                                                    {
                                                                        if (RootNodeList.Count == 0)
                                                                        {
                                                                            InitRootNodeList();
                                                                        }
                                                                        else
                                                                        {
                                                                            EntityContainerViewModel.EntDefViewModelList.Clear();
                                                                        }

                                                                        // A null list leaves the container empty instead of
                                                                        // failing, so sending null clears the tables.
                                                                        if (entityDefinitionList != null)
                                                                        {
                                                                            foreach (
                                                                                CyriRen.Atlas.DBDesigner.MVM.
                                                                                    Model.EntityDefinition entityDefinition
                                                                                    in entityDefinitionList)
                                                                            {
                                                                                // Each EntityDefinitionViewModel builds its own
                                                                                // fields, relations and default report field
                                                                                // children from the model in its constructor. A
                                                                                // model with null Fields makes that constructor
                                                                                // throw partway through the list.
                                                                                EntityContainerViewModel.
                                                                                    EntDefViewModelList.
                                                                                    Add(
                                                                                        new
                                                                                        ViewModel.ProjectExplorer.
                                                                                            EntityDefinitionViewModel(
                                                                                            entityDefinition));
                                                                            }
                                                                        }
                                                                    });

            // Enums follow the same pattern: create the tree on first use, otherwise clear only
            // the enum container, then wrap each definition.
            Messenger.Default.Register<IList<EnumDefinition>>(this, Constants.MessageToken.LoadEnumList,
                                                              enumDefinitionList =>
                                                                  {
                                                                      if (RootNodeList.Count == 0)
                                                                      {
                                                                          InitRootNodeList();
                                                                      }
                                                                      else
                                                                      {
                                                                          EnumsContainerViewModel.EnumViewModelList.Clear();
                                                                      }

                                                                      // A null enum list leaves the enum container empty.
                                                                      if (enumDefinitionList != null)
                                                                      {
                                                                          foreach (
                                                                              CyriRen.Atlas.DBDesigner.MVM.Model.
                                                                                  EnumDefinition enumDefinition in
                                                                                  enumDefinitionList)
                                                                          {
                                                                              EnumsContainerViewModel.EnumViewModelList.
                                                                                  Add(new ViewModel.ProjectExplorer.
                                                                                          EnumViewModel(enumDefinition));
                                                                          }
                                                                      }
                                                                  });

            // Inherited types are loaded the same way, with the reused local variable holding each
            // new view model only until it is added.
            Messenger.Default.Register<IList<InheritedType>>(this, Constants.MessageToken.LoadInheritedTypeList,
                                                             inheritedTypeList =>
                                                             {
                                                                 if (RootNodeList.Count == 0)
                                                                 {
                                                                     InitRootNodeList();
                                                                 }
                                                                 else
                                                                 {
                                                                     InheritedTypesContainerViewModel.
                                                                         InheritedTypeViewModelList.Clear();
                                                                 }

                                                                 // A null inherited type list leaves that container
                                                                 // empty.
                                                                 if (inheritedTypeList != null)
                                                                 {
                                                                     ViewModel.ProjectExplorer.InheritedTypeViewModel
                                                                         inheritedTypeViewModel;
                                                                     foreach (
                                                                         InheritedType inheritedType in inheritedTypeList)
                                                                     {
                                                                         inheritedTypeViewModel =
                                                                             new ViewModel.ProjectExplorer.
                                                                                 InheritedTypeViewModel(inheritedType);
                                                                         InheritedTypesContainerViewModel.
                                                                             InheritedTypeViewModelList.
                                                                             Add(inheritedTypeViewModel);
                                                                     }
                                                                 }
                                                             });
        }

        #endregion

        #region Core Methods

        /// <summary>
        /// Containers must be added in exactly this order, because the accessors read indexes 0, 1
        /// and 2. The method runs only while RootNodeList is empty, so the tree never holds more
        /// than three containers.
        /// </summary>
        private void InitRootNodeList()
        {
            RootNodeList.Add(new ViewModel.ProjectExplorer.EntityContainerViewModel());
            RootNodeList.Add(new ViewModel.ProjectExplorer.EnumsContainerViewModel());
            RootNodeList.Add(new ViewModel.ProjectExplorer.InheritedTypesContainerViewModel());
        }

        #endregion

        #region Helper Properties

        /// <summary>
        /// Bound as the tree's top level. The same instance is kept for the object's lifetime, and
        /// only its contents change.
        /// </summary>
        public ObservableCollection<ViewModel.ProjectExplorer.GenericContainerViewModel> RootNodeList { get { return _rootNodeList; } }

        /// <summary>
        /// Casts the item at position 0, and throws ArgumentOutOfRangeException if read before
        /// InitRootNodeList has run. That is why every handler checks Count first.
        /// </summary>
        public ViewModel.ProjectExplorer.EntityContainerViewModel EntityContainerViewModel
        {
            get { return (ViewModel.ProjectExplorer.EntityContainerViewModel)RootNodeList[0]; }
        }

        /// <summary>
        /// Position 1, created second by InitRootNodeList.
        /// </summary>
        public ViewModel.ProjectExplorer.EnumsContainerViewModel EnumsContainerViewModel
        {
            get { return (ViewModel.ProjectExplorer.EnumsContainerViewModel)RootNodeList[1]; }
        }

        /// <summary>
        /// Position 2, the last container InitRootNodeList adds.
        /// </summary>
        public ViewModel.ProjectExplorer.InheritedTypesContainerViewModel InheritedTypesContainerViewModel
        {
            get { return (ViewModel.ProjectExplorer.InheritedTypesContainerViewModel)RootNodeList[2]; }
        }

        #endregion
    }
}
