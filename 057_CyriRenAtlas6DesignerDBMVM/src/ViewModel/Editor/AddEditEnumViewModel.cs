/*
 * Backs a dialog that creates or edits an enum definition. It wraps an EnumViewModel that the
 * bound view edits, and it reaches the rest of the designer only through the default MVVM Light
 * messenger. Picking a label sends a request that carries a callback, and SetLabel routes the
 * returned label to the enum itself, to one of its values, or into a new value. OK and Cancel both
 * ask for the window to close, passing true or false. When EditExistingEnum is false, OK first
 * announces the new enum and requests an id for it. BeginEdit, EndEdit and CancelEdit keep a
 * cloned EnumDefinition so edits can be rolled back.
 */
using System;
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
    /// Add edit enum view model class definition
    /// </summary>
    public class AddEditEnumViewModel : ViewModelBase, IEditableObject
    {
        #region "Fields"

        private EnumViewModel _enumViewModel;
        /// <summary>
        /// Holds the target of a pending label selection or clear between OnSelectLabel and the
        /// OnLabelSelected callback. A later selection overwrites it.
        /// </summary>
        private object _vmObjSelected;
        /// <summary>
        /// Snapshot taken by BeginEdit and restored by CancelEdit; it is null after EndEdit.
        /// </summary>
        private EnumDefinition _enumDefinitionCopy;

        #endregion

        #region "Construction"

        public AddEditEnumViewModel()
        {
            EnumViewModel = new EnumViewModel(new EnumDefinition());
            ClearLabelCommand = new RelayCommand<object>(OnClearLabel);
            OkCommand = new RelayCommand(OnOk, CanOk);
            CancelCommand = new RelayCommand(OnCancel);
            SelectLabelCommand = new RelayCommand<object>(OnSelectLabel);
        }

        private void OnClearLabel(object viewModelObjSelected)
        {
            _vmObjSelected = viewModelObjSelected;
            SetLabel(null, _vmObjSelected);
        }

        private void OnSelectLabel(object vmObjSelected)
        {
            _vmObjSelected = vmObjSelected;
            // The message carries OnLabelSelected as its callback, so the receiver of the
            // SelectLabel token delivers the chosen label through it rather than as a return
            // value.
            Messenger.Default.Send(new AtlasNotificationMessageAction<object, Label>(null,null, OnLabelSelected
            ),
                Constants.MessageToken.SelectLabel);
        }

        private void OnLabelSelected(Label label)
        {
            SetLabel(label, _vmObjSelected);
            
        }

        /// <summary>
        /// The type tests use GetType().Equals, so only exact types match, not subclasses, and a
        /// null viewModel does nothing. Passing this dialog sets the enum's own label, passing an
        /// EnumValueViewModel sets that value's label, and any other object appends a new
        /// EnumValueViewModel carrying the label.
        /// </summary>
        public void SetLabel(Label label, object viewModel)
        {
            if (viewModel != null)
            {
                if (viewModel.GetType().Equals(typeof(AddEditEnumViewModel))) 
                    ((AddEditEnumViewModel)viewModel).EnumViewModel.Label = label;
                else if (viewModel.GetType().Equals(typeof(EnumValueViewModel))) 
                    ((EnumValueViewModel) viewModel).Label = label;
                else
                {
                    // A clear (label null) aimed at an object of any other type adds nothing, so
                    // it has no effect.
                    if (label != null)
                    {
                        EnumViewModel.EnumValuesList.Add(new EnumValueViewModel() { Label = label });
                    }
                }
                
            }
        }
        #endregion
        #region "Commands"

        /// <summary>
        /// Clears the label.
        /// </summary>
        public RelayCommand<object> ClearLabelCommand { get; private set; }
        
        #endregion

        #region "Properties"

        /// <summary>
        /// Gets or sets a value indicating whether [edit existing enum].
        /// </summary>
        public bool EditExistingEnum { get; set; }

        /// <summary>
        /// Gets or sets the enumerate view model.
        /// </summary>
        public EnumViewModel EnumViewModel
        {
            get
            {
                return _enumViewModel;
            }
            set
            {
                _enumViewModel = value;
                RaisePropertyChanged(EnumViewModelPropertyName);
            }
        }

        public const string EnumViewModelPropertyName = "EnumViewModel";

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
        /// Gets or sets a value indicating whether [save].
        /// </summary>
        /// <value><c>true</c> if [save]; otherwise, <c>false</c>.</value>

        public bool Save { get; set; }

        /// <summary>
        /// Gets the select label command.
        /// </summary>
        /// <value>The select label command.</value>

        public RelayCommand<object> SelectLabelCommand { get; private set; }
        
        #endregion

        #region "Conditions"

        /// <summary>
        /// CanOk returns this value, so OK stays disabled while the view reports binding errors or
        /// the enum itself is invalid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return UIValidationErrorCount == 0 && _enumViewModel.IsValid;
            }
        }

        #endregion
        #region "Logic"
        private void OnOk()
        {
            // Only a new enum is announced and given an id; an edited enum skips both messages and
            // only closes.
            if (!EditExistingEnum)
            {
                Messenger.Default.Send(_enumViewModel,
                           Constants.MessageToken.AddEnumViewModel);
                // The id arrives through the numSeq callback, which assigns it to the enum view
                // model sent just above.
                Messenger.Default.Send(
                              new NotificationMessageAction<int>(this, string.Empty,
                                  numSeq => { _enumViewModel.Id = numSeq; }), Constants.MessageToken.GenerateEnumIdentityRequested);
            }
            // Save is set before the close request goes out, so it is already true when a close
            // handler runs.
            Save = true;
            // Sending true marks the close as accepted; OnCancel sends false on the same token.
            Messenger.Default.Send(true, Constants.MessageToken.Close_Window_Requested);
        }

        private bool CanOk()
        {
            return IsValid;
        }

        private void OnCancel()
        {
            Messenger.Default.Send(false,
                Constants.MessageToken.Close_Window_Requested);
        }
        #endregion

        #region "Methods"
        public void BeginEdit()
        {
            // Clone produces a separate snapshot for CancelEdit to restore, while the live EnumDef
            // keeps taking edits.
            _enumDefinitionCopy = _enumViewModel.EnumDef.Clone<EnumDefinition>();
        }

        public void EndEdit()
        {
            _enumDefinitionCopy = null;
        }

        public void CancelEdit()
        {
            // Restores the definition by swapping the snapshot in as the live object rather than
            // copying values back.
            EnumViewModel.EnumDef = _enumDefinitionCopy;
        }
        #endregion
    }
}
