/*
 * Backs the dialog that creates a new label, enabling Create only when both the ID and value hold
 * non-whitespace text. On Create it trims both, rejects an ID already present in the supplied
 * labels with an error box, and otherwise sends the close-window message.
 */
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using static CyriRen.Atlas6.Designer.DB.MVM.Constants;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    /// <summary>
    /// A view model used to create new label for an entity definition. It has access to the existing labels list
    /// and ensures that when a new label is created, the label's Id is not a duplicate. 
    /// </summary>
    public class CreateNewLabelViewModel : ViewModelBase
    {
        IEnumerable<Label> _existingLabels;
        private Label _newLabel;

        public CreateNewLabelViewModel(IEnumerable<Label> existingLabels)
        {
            _newLabel = new Label();
            // The sequence is kept as given and is enumerated again on every Create.
            _existingLabels = existingLabels;
            CreateNewLabelCommand = new RelayCommand(OnCreateNewLabel, () => !string.IsNullOrWhiteSpace(NewLabel.LabelId) && !string.IsNullOrWhiteSpace(NewLabel.LabelValue));
        }

        private void OnCreateNewLabel()
        {
            this.NewLabel.LabelId = this.NewLabel.LabelId.Trim();
            this.NewLabel.LabelValue = this.NewLabel.LabelValue.Trim();

            // IDs are compared after trimming, with ordinal, case-sensitive string equality, so "
            // A " matches an existing "A" but not "a".
            var matchedLabel = _existingLabels.FirstOrDefault(l => l.LabelId == _newLabel.LabelId);
            if (matchedLabel != null)
            {                
                WpfMessageBoxHelper.Show("A label with this ID already exists", "Info",
                    MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error);
                return;
            }

            // The window is asked to close only when the ID is unique; a duplicate leaves it open
            // for correction.
            Messenger.Default.Send(true, MessageToken.CloseCreateNewLabeldWindow);
        }

        public Label NewLabel
        {
            get
            {
                return _newLabel;
            }
            set
            {
                if (_newLabel != value)
                {
                    _newLabel = value;
                    RaisePropertyChanged(() => NewLabel);
                }
            }
        }

        #region Commands

        public RelayCommand CreateNewLabelCommand { get; private set; }

        #endregion Commands
    }
}
