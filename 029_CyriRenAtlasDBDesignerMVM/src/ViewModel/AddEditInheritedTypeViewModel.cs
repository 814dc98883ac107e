/*
 * Backs the modal dialog that creates or edits an inherited type, following the enum dialog's
 * pattern but with a single label target. The constructor starts from an empty InheritedType,
 * wires the commands and registers for labels sent on SendSelectedLabelItem, which always land on
 * the inherited type's Label. OK either announces a new type and requests its sequence number or
 * just accepts an edit, then sets Save and closes. BeginEdit, EndEdit and CancelEdit snapshot and
 * restore the underlying InheritedType.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class AddEditInheritedTypeViewModel : ViewModelBase, IEditableObject
    {
        public const string InheritedTypeViewModelPropertyName = "InheritedTypeViewModel";
        private InheritedTypeViewModel _inheritedTypeViewModel;
        /// <summary>
        /// Deep-cloned snapshot from BeginEdit; null outside an edit.
        /// </summary>
        private InheritedType _inheritedTypeCopy;

        public AddEditInheritedTypeViewModel()
        {
            InheritedTypeViewModel = new InheritedTypeViewModel(new InheritedType());

            // Clears the label directly, without a round trip through the label selector.
            ClearLabelCommand = new RelayCommand(() => { _inheritedTypeViewModel.Label = null; });

            OkCommand = new RelayCommand(() =>
                                             {
                                                 // A new type is sent on AddNewInheritedType first,
                                                 // and its Id is filled in afterwards by the callback
                                                 // answering NextInheritedTypeNumSequence; an edited
                                                 // type keeps its Id.
                                                 if (!EditExistingInheritedType)
                                                 {
                                                     Messenger.Default.Send(_inheritedTypeViewModel,
                                                                            Constants.MessageToken.AddNewInheritedType);
                                                     Messenger.Default.Send(new NotificationMessageAction<int>(
                                                                                this, string.Empty,
                                                                                numSeq =>
                                                                                    {
                                                                                        _inheritedTypeViewModel.Id = numSeq;
                                                                                    }),
                                                                            Constants.MessageToken
                                                                                .NextInheritedTypeNumSequence);
                                                 }
                                                 // Save marks that the dialog ended through OK;
                                                 // Cancel leaves it as it was.
                                                 Save = true;
                                                 Messenger.Default.Send(string.Empty,
                                                                        Constants.MessageToken.CloseModalWindow);
                                             }, () => IsValid);

            CancelCommand = new RelayCommand(
                () => { Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseModalWindow); });

            // Sends this dialog's type on CreateLabelSelectorView; the picked label comes back
            // through the handler registered below.
            SelectLabelCommand = new RelayCommand(
                () => { Messenger.Default.Send(GetType(), Constants.MessageToken.CreateLabelSelectorView); });
            Messenger.Default.Register<Label>(this, Constants.MessageToken.SendSelectedLabelItem,
                                              label =>
                                                  {
                                                      InheritedTypeViewModel.Label = label;
                                                  });
        }

        public InheritedTypeViewModel InheritedTypeViewModel
        {
            get { return _inheritedTypeViewModel; }
            set
            {
                _inheritedTypeViewModel = value;
                RaisePropertyChanged(InheritedTypeViewModelPropertyName);
            }
        }

        public RelayCommand OkCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public RelayCommand SelectLabelCommand { get; private set; }

        public RelayCommand ClearLabelCommand { get; private set; }

        public RelayCommand SelectEnumTypeCommand { get; private set; }

        public RelayCommand ClearEnumTypeCommand { get; private set; }

        public bool EditExistingInheritedType { get; set; }


        public bool Save { get; set; }

        /// <summary>
        /// Valid only with no UI validation errors and a valid InheritedTypeViewModel; this also
        /// decides whether OK can run.
        /// </summary>
        public override bool IsValid
        {
            get { return ((base.UIValidationErrorCount == 0) && (_inheritedTypeViewModel.IsValid)); }
        }

        #region IEditableObject

        public void BeginEdit()
        {
            // Only DataMember content survives the clone.
            _inheritedTypeCopy = Util.DeepClone(_inheritedTypeViewModel.InheritedType) as InheritedType;
        }

        public void EndEdit()
        {
            _inheritedTypeCopy = null;
        }

        public void CancelEdit()
        {
            // Restores the snapshot, or assigns null if no edit is in progress.
            InheritedTypeViewModel.InheritedType = _inheritedTypeCopy;
        }

        #endregion
    }
}
