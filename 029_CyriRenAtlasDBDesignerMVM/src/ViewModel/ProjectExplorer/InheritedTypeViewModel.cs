/*
 * Wraps an InheritedType model for the project tree. Id, Name and Label read and write the model
 * directly, so edits change the wrapped model object. Name and Label also notify DisplayedLabel,
 * which is derived from them. The edit and remove commands send this instance on messenger tokens,
 * and InheritedTypesContainerViewModel handles RemoveInheritedType. Selection changes are sent on
 * LoadInheritedTypeProperties. Validation through IDataErrorInfo records errors in the base Errors
 * store, which IsValid consults.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public class InheritedTypeViewModel : BaseTreeNodeViewModel, IDataErrorInfo
    {
        #region Fields

        public const string IdPropertyName = "Id";
        public const string NamePropertyName = "Name";
        public const string LabelPropertyName = "Label";
        public const string DisplayedLabelPropertyName = "DisplayedLabel";
        private InheritedType _inheritedType;
        private bool _isSelected;

        /// <summary>
        /// Fields linked to this type, held as a plain list that is filled elsewhere. The container
        /// reads it when this type is removed, so each field can be detached.
        /// </summary>
        private readonly IList<FieldViewModel> _fieldViewModelList = 
            new List<FieldViewModel>();

        #endregion // Fields

        #region C'tor

        public InheritedTypeViewModel(InheritedType inheritedType)
        {
            _inheritedType = inheritedType;
            // Edit and add share the CreateAddEditInheritedTypeView token. Edit sends this
            // instance, while the container's add command sends an empty string instead.
            EditInheritedTypeCommand =
                new RelayCommand(() => Messenger.Default.Send(this, Constants.MessageToken.CreateAddEditInheritedTypeView));
            RemoveInheritedTypeCommand =
                new RelayCommand(() => Messenger.Default.Send(this, Constants.MessageToken.RemoveInheritedType));
        }
        #endregion // C'tor

        #region Properties / Commands

        public int Id
        {
            get
            {
                return _inheritedType.Id;
            }
            set
            {
                if (_inheritedType.Id != value)
                {
                    _inheritedType.Id = value;
                    RaisePropertyChanged(IdPropertyName);
                }
            }
        }
        public string Name
        {
            get
            {
                return _inheritedType.Name;
            }
            set
            {
                if (_inheritedType.Name != value)
                {
                    // DisplayedLabel is raised as well because it falls back to Name when there is
                    // no label.
                    _inheritedType.Name = value;
                    RaisePropertyChanged(NamePropertyName);
                    RaisePropertyChanged(DisplayedLabelPropertyName);
                }
            }
        }
        public CyriRen.Atlas.DBDesigner.MVM.Model.Label Label
        {
            get 
            { 
                return _inheritedType.Label; 
            }
            set 
            {
                if (_inheritedType.Label != value)
                {
                    _inheritedType.Label = value;
                    RaisePropertyChanged(LabelPropertyName);
                    RaisePropertyChanged(DisplayedLabelPropertyName);
                }
            }
        }
        public string DisplayedLabel
        {
            get
            {
                // Example: with Label null and Name "Person", this yields "Person". Once a label
                // is set, its LabelValue is shown instead, even if that value is empty.
                return Label is null ? Name : Label.LabelValue;
            }
        }
        public InheritedType InheritedType
        {
            get
            {
                return _inheritedType;
            }
            set
            {
                // Replaces the wrapped model without an equality check. It raises only Name and
                // Label, even when the same instance is assigned.
                _inheritedType = value;
                RaisePropertyChanged(NamePropertyName);
                RaisePropertyChanged(LabelPropertyName);
            }
        }
        public IList<FieldViewModel> FieldViewModelList
        {
            get
            {
                return _fieldViewModelList;
            }
        }
        public RelayCommand EditInheritedTypeCommand { get; private set; }
        public RelayCommand RemoveInheritedTypeCommand { get; private set; }

        #endregion // Properties / Commands

        #region Base overrides

        public override bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    // The message goes out on every real change, deselection included. Receivers
                    // therefore get this instance both when it becomes selected and when it stops
                    // being selected.
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                    Messenger.Default.Send(this, Constants.MessageToken.LoadInheritedTypeProperties);
                }
            }
        }

        #endregion // Base overrides

        #region Data Validation

        public string this[string columnName]
        {
            // The binding engine calls this per property name. The old entry is removed first, so
            // a corrected value clears its error. Only Name is checked; any other column returns
            // an empty string and leaves no entry. Example: Name "" returns the required-name
            // message and stores it under "Name".
            get
            {
                string error = string.Empty;

                // Clear the error for this property
                Errors.Remove(columnName);

                switch (columnName)
                {
                    case NamePropertyName:
                        if (string.IsNullOrEmpty(Name))
                            error = "Inherited type name is required.";
                        break;
                }

                // Add a new error
                if (!string.IsNullOrEmpty(error))
                    Errors.Add(columnName, error);

                return error;
            }
        }
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        public override bool IsValid
        {
            get
            {
                // Both counts must be zero. Errors is updated only when the indexer runs, so the
                // result reflects the last validation pass rather than a fresh check.
                return UIValidationErrorCount == 0 && Errors.Values.Count == 0;
            }
        }

        #endregion
    }
}
