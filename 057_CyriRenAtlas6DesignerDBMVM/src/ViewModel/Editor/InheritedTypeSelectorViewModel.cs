/*
 * Backs a dialog for picking one inherited type. The constructor asks over the messenger for the
 * inherited type list and copies it into InheritedTypeList. The view binds the chosen item to
 * ActiveInheritedType, and either command closes the dialog by sending true under the DIALOG_CLOSE
 * token. Both commands can execute only while a type is selected, so the dialog cannot be
 * confirmed with nothing chosen.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    public class InheritedTypeSelectorViewModel : ViewModelBase
    {
        private InheritedTypeViewModel _activeInheritedType;
        private readonly ObservableCollection<InheritedTypeViewModel> _inheritedViewModelList = new ObservableCollection<InheritedTypeViewModel>();

        public InheritedTypeSelectorViewModel()
        {
            SelectInheritedTypeCommand = new RelayCommand(() => Messenger.Default.Send(true, Constants.MessageToken.DIALOG_CLOSE), () => ActiveInheritedType != null);

            // The list arrives through the callback rather than as a return value. Items are
            // copied one at a time, so the bound ObservableCollection raises an add notification
            // for each.
            Messenger.Default.Send(new NotificationMessageAction<IList<InheritedTypeViewModel>>(null, (inheritedViewModelList) =>
            {
                foreach (var inheritedType in inheritedViewModelList)
                {
                    InheritedTypeList.Add(inheritedType);
                }
            }), Constants.MessageToken.InheritedTypeViewModelList);

            ItemDoubleClickCommand = new RelayCommand(() => MessengerInstance.Send(true, Constants.MessageToken.DIALOG_CLOSE), () => ActiveInheritedType != null);
        }

        public ObservableCollection<InheritedTypeViewModel> InheritedTypeList => _inheritedViewModelList;

        public InheritedTypeViewModel ActiveInheritedType
        {
            get { return _activeInheritedType; }
            set
            {
                if (_activeInheritedType != value)
                {
                    _activeInheritedType = value;
                    RaisePropertyChanged(() => ActiveInheritedType);
                }
            }
        }

        public RelayCommand SelectInheritedTypeCommand { get; private set; }
        public RelayCommand ItemDoubleClickCommand { get; private set; }
    }
}
