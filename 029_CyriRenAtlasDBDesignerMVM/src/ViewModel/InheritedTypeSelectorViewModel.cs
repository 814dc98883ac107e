/*
 * Backs a modal picker for an inherited type. The constructor requests the available inherited
 * type view models on GetInheritedTypeViewModelList and copies the list a recipient returns into
 * InheritedTypeViewModelList. The view binds its selection to ActiveInheritedType.
 * AddInheritedTypeCommand is enabled only while something is selected; it sends that choice on
 * SendActiveInheritedType and then sends CloseModalWindow.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class InheritedTypeSelectorViewModel : ViewModelBase
    {
        public const string ActiveInheritedTypePropertyName = "ActiveInheritedType";
        private InheritedTypeViewModel _activeInheritedType;
        private readonly ObservableCollection<InheritedTypeViewModel> _inheritedViewModelList = 
            new ObservableCollection<InheritedTypeViewModel>();

        public InheritedTypeSelectorViewModel()
        {
            AddInheritedTypeCommand = 
                new RelayCommand(
                    () =>
                    {
                        Messenger.Default.Send(ActiveInheritedType, Constants.MessageToken.SendActiveInheritedType);
                        Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseModalWindow);
                    }, 
                    () => ActiveInheritedType is not null);

            // Sent from the constructor with a null notification text, so the list is filled as
            // soon as a recipient calls back. If no recipient handles the token, the list stays
            // empty.
            Messenger.Default.Send(
                new NotificationMessageAction<IList<InheritedTypeViewModel>>(
                    null, 
                    inheritedViewModelList => 
                    {
                        foreach (var inheritedTypeViewModel in inheritedViewModelList)
                        {
                            InheritedTypeViewModelList.Add(inheritedTypeViewModel);
                        }
                    }), 
                Constants.MessageToken.GetInheritedTypeViewModelList);
        }

        public ObservableCollection<InheritedTypeViewModel> InheritedTypeViewModelList
        {
            get
            {
                return _inheritedViewModelList;
            }
        }
        public RelayCommand AddInheritedTypeCommand { get; private set; }
        public InheritedTypeViewModel ActiveInheritedType
        {
            get
            {
                return _activeInheritedType;
            }
            set
            {
                // Only assigning a different instance raises the notification; selecting the same
                // one again is ignored.
                if (_activeInheritedType != value)
                {
                    _activeInheritedType = value;
                    RaisePropertyChanged(ActiveInheritedTypePropertyName);
                }
            }
        }
    }
}
