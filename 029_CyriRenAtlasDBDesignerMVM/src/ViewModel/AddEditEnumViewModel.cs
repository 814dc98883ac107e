/*
 * Backs the modal dialog that creates or edits an enum definition and its values. The constructor
 * builds an empty EnumViewModel, wires the commands and registers for labels. The label selector
 * is opened by a message, and the chosen label returns on SendSelectedLabelItem, where SetLabel
 * applies it to the target the last label command stored. OK either announces a new enum and
 * requests its sequence number or just accepts an edit, then sets Save and closes the window.
 * BeginEdit, EndEdit and CancelEdit snapshot and restore the underlying EnumDefinition.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class AddEditEnumViewModel : ViewModelBase, IEditableObject
    {
        public const string EnumViewModelPropertyName = "EnumViewModel";
        private EnumViewModel _enumViewModel;
        /// <summary>
        /// Target for the next label, stored by the select and clear commands because the chosen
        /// label only arrives later as a message.
        /// </summary>
        private object _viewModelObjSelected;
        /// <summary>
        /// Snapshot from BeginEdit that CancelEdit restores; EndEdit sets it back to null.
        /// </summary>
        private EnumDefinition _enumDefinitionCopy;

        public AddEditEnumViewModel()
        {
            EnumViewModel = new EnumViewModel(new EnumDefinition());

            ClearLabelCommand = new RelayCommand<object>((viewModelObjSelected) =>
                {
                    _viewModelObjSelected = viewModelObjSelected;
                    SetLabel(null, _viewModelObjSelected);
                });

            OkCommand = new RelayCommand(() =>
                                             {
                                                 // Only a new enum is announced on AddNewEnum and
                                                 // then sent a callback on NextEnumNumSequence;
                                                 // whoever answers supplies the number that becomes
                                                 // Id, after the enum has already been announced. An
                                                 // edited enum keeps its Id.
                                                 if (!EditExistingEnum)
                                                 {
                                                     Messenger.Default.Send(_enumViewModel,
                                                                            Constants.MessageToken.AddNewEnum);
                                                     Messenger.Default.Send(new NotificationMessageAction<int>(
                                                                                this, string.Empty,
                                                                                numSeq =>
                                                                                    {
                                                                                        _enumViewModel.Id = numSeq;
                                                                                    }),
                                                                            Constants.MessageToken.NextEnumNumSequence);
                                                 }
                                                 Save = true;
                                                 Messenger.Default.Send(string.Empty,
                                                                        Constants.MessageToken.CloseModalWindow);
                                             }, () => IsValid);

            CancelCommand = new RelayCommand(
                () => { Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseModalWindow); });

            SelectLabelCommand = new RelayCommand<object>((viewModelObjSelected) =>
                {
                    _viewModelObjSelected = viewModelObjSelected;
                    Messenger.Default.Send(GetType(), Constants.MessageToken.CreateLabelSelectorView);
                });
            Messenger.Default.Register<Label>(this, Constants.MessageToken.SendSelectedLabelItem,
                                              label =>
                                                  {
                                                      SetLabel(label, _viewModelObjSelected);
                                                  });
        }

        /// <summary>
        /// Matches exact runtime types, not subclasses: the dialog itself gets the enum's label, an
        /// EnumValueViewModel gets its own label, and any other non-null target appends a new enum
        /// value carrying the label. A null target does nothing.
        /// </summary>
        private void SetLabel(Label label, object viewModel)
        {
            if (viewModel != null)
            {
                if (viewModel.GetType().Equals(typeof (AddEditEnumViewModel)))
                {
                    ((AddEditEnumViewModel) viewModel).EnumViewModel.Label = label;
                }
                else if (viewModel.GetType().Equals(typeof (EnumValueViewModel)))
                {
                    ((EnumValueViewModel) viewModel).Label = label;
                }
                else 
                {
                    // A clear passes a null label, which on this path adds nothing.
                    if (label != null)
                    {
                        EnumViewModel.EnumValuesList.Add(new EnumValueViewModel
                            {
                                Label = label
                            });
                    }
                }
            }
        }

        public RelayCommand<object> ClearLabelCommand { get; private set; }

        public bool EditExistingEnum { get; set; }

        public EnumViewModel EnumViewModel
        {
            get { return _enumViewModel; }
            set
            {
                _enumViewModel = value;
                RaisePropertyChanged(EnumViewModelPropertyName);
            }
        }

        public RelayCommand OkCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public bool Save { get; set; }

        public RelayCommand<object> SelectLabelCommand { get; private set; }

        public override bool IsValid
        {
            get { return ((base.UIValidationErrorCount == 0) && (_enumViewModel.IsValid)); }
        }

        #region IEditableObject

        public void BeginEdit()
        {
            // Only the DataMember content of the definition survives the deep clone.
            _enumDefinitionCopy = Util.DeepClone(_enumViewModel.EnumDef) as EnumDefinition;
        }

        public void EndEdit()
        {
            _enumDefinitionCopy = null;
        }

        public void CancelEdit()
        {
            // Assigns whatever snapshot is held, which is null if BeginEdit was not called or
            // EndEdit already ran.
            EnumViewModel.EnumDef = _enumDefinitionCopy;
        }

        #endregion
    }
}
