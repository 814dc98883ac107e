/*
 * Lets the user tick several fields of an entity for its default report. Assigning
 * DefaultReportFieldsContainerViewModel requests the entity's fields by name and wraps a new
 * FieldViewModel for each in a FieldViewModelWrapper. It then pre-ticks the wrappers whose names
 * match fields already in the container. OkCommand writes the ticked fields back to the container
 * as a new list and closes the modal window. The wrapper pairs a field with the check state shown
 * in the view.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class MultiFieldSelectorViewModel : ViewModelBase
    {
        private readonly ObservableCollection<FieldViewModelWrapper> _fieldViewModelList =
            new ObservableCollection<FieldViewModelWrapper>();
        private DefaultReportFieldsContainerViewModel _defaultReportFieldsContainerViewModel;

        public MultiFieldSelectorViewModel()
        {
            // Enabled only while at least one wrapper is ticked. The result keeps the display
            // order of FieldViewModelList: with Id, Name and Date shown and Id and Date ticked,
            // the container receives [Id, Date]. Because a new list is assigned, the container's
            // setter sees a different reference and raises its change notification.
            OkCommand =
                new RelayCommand(
                    () =>
                    {
                        _defaultReportFieldsContainerViewModel.FieldViewModelList = FieldViewModelList
                            .Where(fieldViewModel => fieldViewModel.IsChecked)
                            .Select(fieldViewModel => fieldViewModel.FieldViewModel)
                            .ToList();

                        Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseModalWindow);
                    },
                    () => FieldViewModelList.Where(fieldViewModel => fieldViewModel.IsChecked).Count() > 0);
        }

        public DefaultReportFieldsContainerViewModel DefaultReportFieldsContainerViewModel
        {
            get
            {
                return _defaultReportFieldsContainerViewModel;
            }
            set
            {
                // The value must not be null, because the entity name is read from it right after
                // the assignment.
                if (_defaultReportFieldsContainerViewModel != value)
                {
                    _defaultReportFieldsContainerViewModel = value;
                    Messenger.Default.Send(
                        new NotificationMessageAction<IList<FieldViewModel>>(
                            _defaultReportFieldsContainerViewModel.EntityDefinitionViewModel.Name,
                            fieldViewModelList =>
                            {
                                foreach (var fieldViewModel in fieldViewModelList)
                                {
                                    // Each returned field is copied into a fresh FieldViewModel
                                    // built from its entity and field model. The container
                                    // therefore ends up holding these copies rather than the
                                    // recipient's instances.
                                    FieldViewModelList.Add(
                                        new FieldViewModelWrapper(
                                            new FieldViewModel(
                                                fieldViewModel.EntityDefViewModel, 
                                                fieldViewModel.Field)));
                                }
                            }),
                        Constants.MessageToken.GetFieldViewModelList);
                    // Pre-ticking matches by exact, case-sensitive Name, taking the first match.
                    // It can only find wrappers already added by the request callback above.
                    // Example: the container holds Id and Name and the entity offers Id, Name and
                    // Date; Id and Name start ticked and Date does not.
                    foreach (var fieldViewModel in _defaultReportFieldsContainerViewModel.FieldViewModelList)
                    {
                        var fieldName = fieldViewModel.Name;
                        var existingFieldViewModelWrapper = FieldViewModelList
                            .Where(fieldViewModelWrapper => fieldViewModelWrapper.FieldViewModel.Name.Equals(fieldName))
                            .FirstOrDefault();
                        if (existingFieldViewModelWrapper is not null)
                        {
                            existingFieldViewModelWrapper.IsChecked = true;
                        }
                    }
                }
            }
        }

        public ObservableCollection<FieldViewModelWrapper> FieldViewModelList 
        {
            get { return _fieldViewModelList; }
        }
        public RelayCommand OkCommand { get; private set; }
    }

    /// <summary>
    /// The field reference is fixed at construction. Only IsChecked changes, and it raises a
    /// notification on each real change.
    /// </summary>
    public class FieldViewModelWrapper : ViewModelBase
    {
        public const string IsCheckedPropertyName = "IsChecked";
        private readonly FieldViewModel _fieldViewModel;
        private bool _isChecked;

        public FieldViewModelWrapper(FieldViewModel fieldViewModel)
        {
            _fieldViewModel = fieldViewModel;
        }

        public FieldViewModel FieldViewModel
        {
            get
            {
                return _fieldViewModel;
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged(IsCheckedPropertyName);
                }
            }
        }
    }
}
