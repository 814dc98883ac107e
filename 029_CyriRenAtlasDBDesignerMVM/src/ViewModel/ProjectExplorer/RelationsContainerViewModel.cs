/*
 * Holds the EntityRelationshipViewModel list for one entity under a tree node named "Relations",
 * with a command that requests the add/edit relationship view. It listens on RemoveRelationship
 * and drops the sent relationship from its own list. Every container registers for that token, so
 * each removal message reaches all of them.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public class RelationsContainerViewModel : GenericContainerViewModel
    {
        /// <summary>
        /// Initializes a new instance of the RelationsContainerViewModel class.
        /// </summary>
        public RelationsContainerViewModel(EntityDefinitionViewModel entityDefinitionViewModel)
        {
            Name = "Relations";
            EntityDefinitionViewModel = entityDefinitionViewModel;

            #region AddNewRelationshipCommand Definition
            AddNewRelationshipCommand = new RelayCommand (
                () =>
                {
                    // Sends the container itself, whereas an existing relationship's edit command
                    // sends the relationship on this same token.
                    Messenger.Default.Send (this, Constants.MessageToken.CreateAddEditRelationshipView);
                });

            #endregion

            Messenger.Default.Register<EntityRelationshipViewModel> (
                this,
                Constants.MessageToken.RemoveRelationship,
                (entityRelationshipViewModel) =>
                {
                    // The Contains check limits the change to the container that actually lists
                    // the relationship.
                    if( _entityRelationshipViewModelList.Contains(entityRelationshipViewModel))
                    _entityRelationshipViewModelList.Remove (entityRelationshipViewModel);   
                });
        }

        #region Fields
        /// <summary>
        /// The entityRelationsList field
        /// </summary>
        private readonly ObservableCollection<EntityRelationshipViewModel> _entityRelationshipViewModelList = new ObservableCollection<EntityRelationshipViewModel>();
        #endregion
        #region Properties
        /// <summary>
        /// Gets the entityRelationsList field
        /// </summary>
        public ObservableCollection<EntityRelationshipViewModel> EntityRelationshipViewModelList
        {
            get { return _entityRelationshipViewModelList; }
        }
        #endregion
        #region AddNewRelationshipCommand

        public RelayCommand AddNewRelationshipCommand
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// The entity this container was constructed with; it has a public setter, so it can be
        /// reassigned afterwards.
        /// </summary>
        public EntityDefinitionViewModel EntityDefinitionViewModel
        {
            get; set;
        }
    }
}
