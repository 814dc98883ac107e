using System;
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.ComponentModel;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    /// <summary>
    /// Wraps a <see cref="InheritedType"/> object, used by the <see cref="InheritedTypesContainerViewModel"/>.
    /// </summary>
    public class InheritedTypeViewModel : EntityBaseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// The wrapped inherited type instance.
        /// </summary>
        private InheritedType _inheritedType;
        /// <summary>
        /// Must match the Name property. It is used both for change notification and in the
        /// validation indexer.
        /// </summary>
        public const string NamePropertyName = "Name";
        /// <summary>
        /// All the <see cref="FieldViewModel"/> for the Inherited type.
        /// </summary>
        private readonly IList<FieldViewModel> _fieldViewModelList = new List<FieldViewModel>();

        public RelayCommand EditInheritedTypeCommand { get; private set; }

        public RelayCommand RemoveInheritedTypeCommand { get; private set; }

        /// <summary>
        /// inheritedType must not be null, since every property reads it directly.
        /// </summary>
        public InheritedTypeViewModel(InheritedType inheritedType)
        {
            _inheritedType = inheritedType;
            // The message carries this view model, so the editor works on the same instance.
            EditInheritedTypeCommand = new RelayCommand(() => Messenger.Default.Send(this, Constants.MessageToken.OpenInheritedTypeEditor));

            // Remove inherited type
            RemoveInheritedTypeCommand = new RelayCommand(() => Messenger.Default.Send(this, Constants.MessageToken.RemoveFromTree));

            SelectLabelCommand = new RelayCommand(() =>
            {
                // The chosen label goes through the Label setter, so DisplayedLabel is raised as
                // well.
                Messenger.Default.Send(new AtlasNotificationMessageAction<object, Label>(null, null, label => Label = label), Constants.MessageToken.SelectLabel);
            });

            ClearLabelCommand = new RelayCommand(() =>
            {
                Label = null;
            }, () => Label != null);
        }

        public int? Id
        {
            get
            {
                // An Id of 0 in the model is exposed as null, and a null written back is stored as
                // 0.
                return _inheritedType.Id == 0 ? (int?)null : _inheritedType.Id;
            }
            set
            {
                if (_inheritedType.Id != value)
                {
                    _inheritedType.Id = value ?? 0;
                    RaisePropertyChanged(() => Id);
                }
            }
        }

        public override string Name
        {
            get
            {
                return _inheritedType.Name;
            }
            set
            {
                // Equality is tested before trimming. Setting " A " over "A" stores "A" again and
                // still raises change.
                if (_inheritedType.Name != value)
                {
                    _inheritedType.Name = value?.Trim();
                    RaisePropertyChanged(NamePropertyName);
                    // DisplayedLabel falls back to Name while there is no Label, so it changes
                    // with Name.
                    RaisePropertyChanged(() => DisplayedLabel);
                }
            }
        }

        public override Label Label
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
                    RaisePropertyChanged(() => Label);
                    RaisePropertyChanged(() => DisplayedLabel);
                }
            }
        }

        public override string DisplayedLabel
        {
            get
            {
                return Label == null ? Name : Label.LabelValue;
            }
        }

        public InheritedType InheritedType
        {
            get { return _inheritedType; }
            set
            {
                // Swaps only the wrapped model. FieldViewModelList and the commands are left as
                // they are.
                _inheritedType = value;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Label);
            }
        }

        /// <summary>
        /// Get the collection of all the fields for the Inherited type.
        /// </summary>
        public IList<FieldViewModel> FieldViewModelList
        {
            get { return _fieldViewModelList; }
        }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                var result = string.Empty;
                // The previous entry is removed first, so a fixed error disappears and a repeated
                // one is never added twice.
                Errors.Remove(columnName);
                if (columnName == NamePropertyName)
                {
                    // Name is trimmed on set, so a name made only of spaces becomes empty and
                    // fails here.
                    if (string.IsNullOrEmpty(Name))
                    {
                        result = "Inherited type name is required.";
                    }
                }
                if (!string.IsNullOrEmpty(result))
                {
                    Errors.Add(columnName, result);
                }
                return result;
            }
        }

        public string Error
        {
            // Object-level errors are never reported; validation is per property only.
            get { return null; }
        }

        #endregion IDataErrorInfo Members

        /// <summary>
        /// Exposes if the current <see cref="InheritedTypeViewModel"/>, and therefore the <see cref="InheritedType"/>,
        /// should be considered valid.<br/>
        /// Validation is done comparing the current UI count of errors with this ViewModel list of errors, (Errors)<br/>
        /// if both are 0 this means that there are no errors displayed in the screen for all the fields that require
        /// screen validation.<br/>
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // UIValidationErrorCount ( This value is added upon error found and removed upon error validation in the screen)
                // Errors (Add/Remove of this element is the result of validating the rules for each field ( somehow the same as ValidationErrorCount))
                // Errors are validated first at this class level, and that value set to UIValidationErrorCount, which means
                // fields should be red in the UI when this value is not 0.
                // Only when both counts are 0 the element can be considered valid,(basically means no errors reported by
                // the rule validation mechanism nor the UI base mechanism)
                return UIValidationErrorCount == 0 && Errors.Values.Count == 0;
            }
        }

        public RelayCommand ClearLabelCommand { get; private set; }
        public RelayCommand SelectLabelCommand { get; private set; }
    }
}
