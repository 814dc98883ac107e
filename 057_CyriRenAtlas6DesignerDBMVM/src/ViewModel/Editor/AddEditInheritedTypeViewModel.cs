/*
 * Backs a dialog that creates or edits an inherited type, following the same pattern as the enum
 * dialog. It wraps an InheritedTypeViewModel, exchanges messages with the rest of the designer
 * through the default MVVM Light messenger, and closes its window by sending true on OK or false
 * on Cancel. On OK, a new inherited type is sent to the tree and given an id, while an existing
 * one is only marked saved. Label picking sets the label directly in a callback. The
 * IEditableObject methods keep a cloned InheritedType for rollback.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    /// <summary>
    /// Add edit inherited type view model class definition
    /// </summary>
    public class AddEditInheritedTypeViewModel : ViewModelBase, IEditableObject
    {
        #region "Fields"

        private InheritedTypeViewModel _inheritedTypeViewModel;
        /// <summary>
        /// Snapshot made by BeginEdit and swapped back in by CancelEdit; EndEdit clears it.
        /// </summary>
        private InheritedType _inheritedTypeCopy;

        public AddEditInheritedTypeViewModel()
        {
            InheritedTypeViewModel = new InheritedTypeViewModel(new InheritedType());
            // CanClearLabel ties the command's enabled state to a label being present.
            ClearLabelCommand = new RelayCommand(OnClearLabel, CanClearLabel);
            OkCommand = new RelayCommand(OnOk, CanOk);
            CancelCommand = new RelayCommand(OnCancel);
            SelectLabelCommand = new RelayCommand(OnSelectLabel); 
        }
        #endregion
        #region "Properties"

        public InheritedTypeViewModel InheritedTypeViewModel
        {
            get
            {
                return _inheritedTypeViewModel;
            }
            set
            {
                _inheritedTypeViewModel = value;
                RaisePropertyChanged(InheritedTypeViewModelPropertyName);
            }
        }

        public const string InheritedTypeViewModelPropertyName = "InheritedTypeViewModel";

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        /// <value>The OK command.</value>

        public RelayCommand OkCommand { get; private set; }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>

        public RelayCommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets the select label command.
        /// </summary>
        /// <value>The select label command.</value>

        public RelayCommand SelectLabelCommand { get; private set; }

        /// <summary>
        /// Gets the clear label command.
        /// </summary>
        /// <value>The clear label command.</value>

        public RelayCommand ClearLabelCommand { get; private set; }

        /// <summary>
        /// Gets the select enum type command.
        /// </summary>
        /// <value>The select enum type command.</value>

        public RelayCommand SelectEnumTypeCommand { get; private set; }

        /// <summary>
        /// Gets the clear enum type command.
        /// </summary>
        /// <value>The clear enum type command.</value>

        public RelayCommand ClearEnumTypeCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [edit existing inherited type].
        /// </summary>
        public bool EditExistingInheritedType { get; set; }

        /// <summary>
        /// OnOk sets this to true just before the close request; nothing here resets it.
        /// </summary>
        public bool Save { get; set; }

        #endregion

        #region "Conditions"

        /// <summary>
        /// Both the view's binding-error count and the wrapped inherited type's own validation must
        /// pass; CanOk returns this value.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return UIValidationErrorCount == 0 && _inheritedTypeViewModel.IsValid;
            }
        }

        #endregion
        #region "Logic"
        private void OnSelectLabel()
        {
            // The callback writes the chosen label straight onto the inherited type view model,
            // so, unlike the enum dialog, no target has to be remembered between request and
            // reply.
            Messenger.Default.Send(new AtlasNotificationMessageAction<object, Label>(null,null, label =>
            {
                InheritedTypeViewModel.Label = label;
            }
            ),Constants.MessageToken.SelectLabel);
        }

        private void OnCancel()
        {
            Messenger.Default.Send(false, Constants.MessageToken.Close_Window_Requested);         
        }

        private bool CanOk()
        {
            return IsValid;
        }

        private void OnOk()
        {
            // Only a new inherited type is added to the tree and assigned an id; editing an
            // existing one skips both messages.
            if (!EditExistingInheritedType)
            {
                Messenger.Default.Send(_inheritedTypeViewModel,
                    Constants.MessageToken.AddToTree);
                // The numSeq callback stores the generated id on the same view model just sent
                // with AddToTree.
                Messenger.Default.Send(
                              new NotificationMessageAction<int>(this, string.Empty,
                                  numSeq => { _inheritedTypeViewModel.Id = numSeq; }), Constants.MessageToken.GenerateInheritedTypeIdentityRequested);
            }
            Save = true;
            Messenger.Default.Send(true, Constants.MessageToken.Close_Window_Requested);
        }

        private void OnClearLabel()
        {
            _inheritedTypeViewModel.Label = null;
        }

        /// <summary>
        /// Returns false when no label is set, which keeps Clear disabled when there is nothing to
        /// clear.
        /// </summary>
        private bool CanClearLabel()
        {
            return _inheritedTypeViewModel.Label != null;
        }
        #endregion

        #region "Methods"
        public void BeginEdit()
        {
            // Clone gives a separate snapshot, so edits to the live InheritedType do not reach it.
            _inheritedTypeCopy = _inheritedTypeViewModel.InheritedType.Clone<InheritedType>();
        }

        public void EndEdit()
        {
            _inheritedTypeCopy = null;
        }

        public void CancelEdit()
        {
            // Assigns the snapshot back as the live object.
            InheritedTypeViewModel.InheritedType = _inheritedTypeCopy;
        }
        #endregion
    }
}
