/*
 * Backs a modal picker for one field of a named entity. Setting EntityName clears
 * FieldViewModelList, sends a GetFieldViewModelList request carrying the new name, and appends
 * whatever list a recipient returns. The list therefore stays empty until EntityName is set. The
 * view binds its selection to ActiveField. AddFieldCommand sends that field on SendActiveField and
 * then asks for the modal window to close.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class FieldSelectorViewModel : ViewModelBase
    {
        public const string ActiveFieldPropertyName = "ActiveField";
        private string _entityName;
        private FieldViewModel _activeField;
        private readonly ObservableCollection<FieldViewModel> _fieldViewModelList = 
            new ObservableCollection<FieldViewModel>();

        public ObservableCollection<FieldViewModel> FieldViewModelList
        {
            get
            {
                return _fieldViewModelList;
            }
        }

        public string EntityName
        {
            get
            {
                return _entityName;
            }
            set
            {
                // Assigning the same name again does nothing, so the list is not reloaded.
                // Changing the name to null still clears the list and sends a request whose text
                // is null.
                if(_entityName != value)
                {
                    _entityName = value;
                    // The list is cleared first, so switching to another entity shows only its own
                    // fields.
                    FieldViewModelList.Clear();
                    // The entity name travels as the notification text of the request. The
                    // callback only appends and relies on the clear above to drop the previous
                    // entity's fields.
                    Messenger.Default.Send(
                        new NotificationMessageAction<IList<FieldViewModel>>(
                            _entityName,
                            fieldViewModelList =>
                            {
                                foreach (var fieldViewModel in fieldViewModelList)
                                {
                                    FieldViewModelList.Add(fieldViewModel);
                                }
                            }),
                        Constants.MessageToken.GetFieldViewModelList);
                }
            }
        }

        public FieldSelectorViewModel()
        {
            // Enabled only while a field is selected. Unlike the enum and label pickers, this
            // command does not branch on a source type: the result always goes out on
            // SendActiveField, followed by the close request.
            AddFieldCommand = new RelayCommand(
                () =>
                    {
                        Messenger.Default.Send(ActiveField, Constants.MessageToken.SendActiveField);
                        Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseModalWindow);
                    }, () => ActiveField is not null);
        }

        public FieldViewModel ActiveField
        {
            get
            {
                return _activeField;
            }
            set
            {
                if (_activeField != value)
                {
                    _activeField = value;
                    RaisePropertyChanged(ActiveFieldPropertyName);
                }
            }
        }

        public RelayCommand AddFieldCommand { get; private set; }
    }
}
