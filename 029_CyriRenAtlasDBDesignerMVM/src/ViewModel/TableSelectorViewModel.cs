/*
 * Lets the user pick one entity definition and pass it on through the default messenger. On
 * construction it asks, by message, for the entity definition view models and copies whatever the
 * reply callback hands over into an observable list for binding. ActiveEntity holds the pick, and
 * AddEntityCommand sends it and then a message to close the modal window.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;
using System.Collections.Generic;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    /// <summary>
    /// View model for selecting an entity definition from the current project.
    /// </summary>
    public class TableSelectorViewModel : ViewModelBase 
    {
        public const string ActiveEntityPropertyName = "ActiveEntity";
        private readonly ObservableCollection<EntityDefinitionViewModel> _entityDefViewModelList;

        private EntityDefinitionViewModel _activeEntity;

        //Constructor
        public TableSelectorViewModel()
        {
            // Execute sends the selection only when one exists, then always asks the modal window
            // to close; CanExecute is false while nothing is selected.
            AddEntityCommand = new RelayCommand(() =>
                                                    {
                                                        // if adding entity relationship
                                                        if (ActiveEntity != null)
                                                        {
                                                            Messenger.Default.Send(ActiveEntity, Constants.MessageToken.SendActiveEntity);
                                                        }

                                                        Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseModalWindow);
                                                    }, () => (ActiveEntity != null));


            // The list is created before the request below because its reply callback may run
            // during Send and adds to this field.
            _entityDefViewModelList = new ObservableCollection<EntityDefinitionViewModel>();

            // The list fills only when a recipient runs the callback: with no recipient it stays
            // empty, and each further run appends the items again.
            Messenger.Default.Send(new NotificationMessageAction<IList<EntityDefinitionViewModel>>(string.Empty,
                (entityDefinitionViewModelList) =>
                {
                    foreach (var entityDefinitionViewModel in entityDefinitionViewModelList)
                    {
                        _entityDefViewModelList.Add(entityDefinitionViewModel);
                    }
                }), Constants.MessageToken.GetEntityDefinitonViewModelList);
        }

        public ObservableCollection<EntityDefinitionViewModel> EntityDefViewModelList
        {
            get { return _entityDefViewModelList; }
        }

        public EntityDefinitionViewModel ActiveEntity
        {
            get { return _activeEntity; }
            set
            {
                // Raises no notification when the same instance is assigned again.
                if (_activeEntity != value)
                {
                    _activeEntity = value;
                    RaisePropertyChanged(ActiveEntityPropertyName);
                }
            }
        }

        public RelayCommand AddEntityCommand { get; set; }
    }
}
