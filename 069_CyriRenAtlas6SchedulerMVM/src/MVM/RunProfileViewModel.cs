using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    /// <summary>
    /// A view model implementation for a run profile, which customizes the execution of an ATLAS workbook for data.
    /// </summary>
    public class RunProfileViewModel : ViewModelBase  , IDataErrorInfo
    {
        #region Fields
        
        private bool _isNew;

        private bool _isModified;

        #endregion

        #region Static methods

        /// <summary>
        /// Load <see cref="RunProfileViewModel"/> from <see cref="RunProfile"/>.
        /// </summary>
        /// <param name="profile">The run profile model, if present.</param>
        /// <returns>A run profile view model, or null if the profile is null.</returns>
        public static RunProfileViewModel Load(RunProfile profile)
        {
            // A null profile yields null rather than a default view model.
            if (profile != null)
            {
                return new RunProfileViewModel()
                {
                    Profile = profile,
                    Location = new SaveLocationViewModel(profile.Location)
                };
            }

            return null;
        }

        #endregion

        #region IProfileViewModel

        public RunProfileViewModel()
        {
            Profile = new RunProfile();
            Location = new SaveLocationViewModel(Profile.Location);
        }

        /// <summary>
        /// The data-bound model represented by this view model.
        /// </summary>
        public RunProfile Profile { get; set; }
        
        /// <summary>
        /// The output location of this run profile.
        /// </summary>
        public SaveLocationViewModel Location { get; set; }
        
        /// <summary>
        /// This run profile's internal UID, assigned as long as the profile has been saved at least once.
        /// </summary>
        public string Id
        {
            get => Profile.Id;
            set
            {
                Profile.Id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        /// This run profile's user-supplied title.
        /// </summary>
        public string Title
        {
            get => Profile.Title;
            set
            {
                Profile.Title = value;
                RaisePropertyChanged(() => Title);
                // Any change to the title clears the previous title validation error.
                SetTitleError(string.Empty);
            }
        }

        /// <summary>
        /// The profile is a "new" instance that has never been saved to disk, until the user tell us it's time to do so.
        /// </summary>
        public bool IsNew
        {
            get => _isNew;
            set => Set(() => IsNew, ref _isNew, value);
        }

        /// <summary>
        /// The inner value is still the same, but doesn't equate to the run profile's persisted state, so we need to offer an undo capability.
        /// </summary>
        public bool IsModified
        {
            get => _isModified;
            set => Set(() => IsModified, ref _isModified, value);
        }

        /// <summary>
        /// Copy all values from the input profile view model.
        /// </summary>
        /// <param name="profile">The profile view value model to read data from.</param>
        public void CopyFrom(RunProfileViewModel profile)
        {
            // Title is copied through its setter, which also clears the title error.
            Id = profile.Id;
            Title = profile.Title;
            IsNew = profile.IsNew;
            IsModified = profile.IsModified;
            IsCalculateWorkbook = profile.IsCalculateWorkbook;
            IsConvertToNativeFormula = profile.IsConvertToNativeFormula;
            IsConvertToUDFFormula = profile.IsConvertToUDFFormula;
            IsForceManualCalculation = profile.IsForceManualCalculation;
            IsConvertQueriesToWebExtensions = profile.IsConvertQueriesToWebExtensions;
            IsRemoveAtlas = profile.IsRemoveAtlas;
            IsRefreshAtlas = profile.IsRefreshAtlas;
            // Location is updated in place rather than replaced, so bindings to Location keep
            // working.
            Location.CopyFrom(profile.Location);
        }

        /// <summary>
        /// Test whether this view modle is equal to the provided target.
        /// </summary>
        /// <param name="target">The target view model to compare to.</param>
        /// <returns>True if every value between this view model and <paramref name="target"/> are the same, and the target is not null; otherwise false.</returns>
        public bool AreEqual(RunProfileViewModel target)
        {
            if (target == null)
            {
                return false;
            }


            // Id, IsNew and IsModified are left out, so two profiles count as equal when only
            // their saved state differs.
            return string.Equals(Title, target.Title) &&

                   IsCalculateWorkbook == target.IsCalculateWorkbook &&
                   IsConvertToNativeFormula == target.IsConvertToNativeFormula &&
                   IsConvertToUDFFormula == target.IsConvertToUDFFormula &&
                   IsForceManualCalculation == target.IsForceManualCalculation &&
                   IsConvertQueriesToWebExtensions == target.IsConvertQueriesToWebExtensions &&
                   IsRemoveAtlas == target.IsRemoveAtlas &&
                   IsRefreshAtlas == target.IsRefreshAtlas &&
                   Location.AreEqual(target.Location);
        }

        #endregion

        #region Sample instance

        public static RunProfileViewModel Sample => new RunProfileViewModel() { Title = "Profile title" };

        #endregion

        #region Low-level interface properties

        #region Processing

        /// <summary>
        /// Which way we should mutate ATLAS function references.
        /// </summary>
        public bool IsConvertToNativeFormula
        {
            get => Profile.IsConvertToNativeFormula;
            set
            {
                // The equality guard stops the mutual reset with IsConvertToUDFFormula from
                // recursing.
                if (Profile.IsConvertToNativeFormula != value)
                {
                    Profile.IsConvertToNativeFormula = value;
                    RaisePropertyChanged(() => IsConvertToNativeFormula);

                    // The two conversions are mutually exclusive: turning this on switches the UDF
                    // conversion off. Turning it off leaves the other as it is.
                    if (value)
                    {
                        IsConvertToUDFFormula = false;
                    }
                }
            }
        }

        /// <summary>
        /// Which way we should mutate ATLAS function references.
        /// </summary>
        public bool IsConvertToUDFFormula
        {
            get => Profile.IsConvertToUDFFormula;
            set
            {
                if (Profile.IsConvertToUDFFormula != value)
                {
                    Profile.IsConvertToUDFFormula = value;
                    RaisePropertyChanged(() => IsConvertToUDFFormula);

                    // Turning this on switches the native conversion off. The guard above ends the
                    // recursion.
                    if (value)
                    {
                        IsConvertToNativeFormula = false;
                    }
                }
            }
        }

        /// <summary>
        /// Whether or not we should disable all automatic calculation and force the full workbook to calculate before saving.
        /// </summary>
        public bool IsForceManualCalculation
        {
            get => Profile.IsForceManualCalculation;
            set
            {
                Profile.IsForceManualCalculation = value;
                RaisePropertyChanged(() => IsForceManualCalculation);
            }
        }

        /// <summary>
        /// Whether or not we should convert queries to web extensions and convert them in-line so that all non-native functions are removed. Incompatible with <see cref="IsRemoveAtlas"/>.
        /// </summary>
        public bool IsConvertQueriesToWebExtensions
        {
            get => Profile.IsConvertQueriesToWebExtensions;
            set
            {
                Profile.IsConvertQueriesToWebExtensions = value;
                RaisePropertyChanged(() => IsConvertQueriesToWebExtensions);
            }
        }

        /// <summary>
        /// This property removes all data and removes all references. Every cell that uses Atlas functionality will be replace with its internal value. This option is incompatible with <see cref="IsConvertQueriesToWebExtensions"/>, and is as close as we get to "converting" the original workbook to 
        /// a "normal" workbook if the user deletes the ATLAS entirely, and always disables <see cref="IsRefreshAtlas"/>.
        /// </summary>
        public bool IsRemoveAtlas
        {
            get => Profile.IsRemoveAtlas;
            set
            {
                Profile.IsRemoveAtlas = value;
                RaisePropertyChanged(() => IsRemoveAtlas);
            }
        }

        /// <summary>
        /// Whether or not we should enable the ATLAS post-processing step to refresh every cell after the workbook has been calculated. This is ignored if <see cref="IsRemoveAtlas"/> is set.
        /// </summary>
        public bool IsRefreshAtlas
        {
            get => Profile.IsRefreshAtlas;
            set
            {
                Profile.IsRefreshAtlas = value;
                RaisePropertyChanged(() => IsRefreshAtlas);
            }
        }

        /// <summary>
        /// Whether or not we should generally re-calculate the full workbook.
        /// </summary>
        public bool IsCalculateWorkbook
        {
            get => Profile.IsCalculateWorkbook;
            set
            {
                Profile.IsCalculateWorkbook = value;
                RaisePropertyChanged(() => IsCalculateWorkbook);
            }
        }
        #endregion

        #endregion

        #region Validation

        private System.Collections.Generic.Dictionary<string, string> Errors { get; } = new System.Collections.Generic.Dictionary<string, string>();

        public string this[string columnName]
        {
            get
            {
                // A missing key leaves error null, which means "no error" to the binding.
                Errors.TryGetValue(columnName, out var error);
                return error;
            }
        }

        /// <summary>
        /// Always returns null, because we don't report an error for the argument itself.
        /// </summary>
        public string Error { get; }

        public void SetTitleError(string errorMessage)
        {
            Errors[nameof(Title)] = errorMessage;
            // Raising Title makes the binding query the indexer again and show the new message.
            RaisePropertyChanged(() => Title);
        }

        #endregion
    }
}
