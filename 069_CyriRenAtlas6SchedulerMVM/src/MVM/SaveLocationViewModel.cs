using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    /// <summary>
    /// A view model to represent an output location for an ATLAS workbook.
    /// </summary>
    public class SaveLocationViewModel : ViewModelBase
    {
        #region Fields
        
        private string _errorMessage;

        #endregion

        #region Initializers

        /// <summary>
        /// A single shared instance over an empty SaveLocation. Edits made through it affect every
        /// user of Null.
        /// </summary>
        public static SaveLocationViewModel Null { get; } = new SaveLocationViewModel(new SaveLocation());

        #endregion

        #region Accessors

        private SaveLocation Location { get; }

        #endregion

        #region Constructors

        public SaveLocationViewModel(SaveLocation location)
        {
            Location = location;
        }

        #endregion

        #region View Model bindings

        /// <summary>
        /// Folder name in which to save the output file. This will be created if it doesn't exist. 
        /// 
        /// This can contain the following parameters:
        /// 
        /// %atlas.now.yyyy%
        /// %atlas.now.yy%
        /// %atlas.now.MM%
        /// %atlas.now.M%
        /// %atlas.now.dd%
        /// %atlas.now.d%
        /// %atlas.now.hh% // 12-hour
        /// %atlas.now.h%  // 12-hour
        /// %atlas.now.HH% // 24-hour
        /// %atlas.now.H%  // 24-hour
        /// %atlas.now.mm%
        /// %atlas.now.m%
        /// %atlas.now.ss%
        /// %atlas.now.s%
        /// </summary>
        public string OutputFolderName
        {
            get
            {
                // When replacing the input file no folder applies, so this always returns empty,
                // whatever value is stored.
                if (IsReplaceFile == false)
                {
                    switch (FolderNameMode)
                    {
                        case OutputFolderMode.Same:
                            return string.Empty;
                        case OutputFolderMode.Custom:
                            return Location.OutputFolderName;
                        default:
                            // Any mode value other than Same or Custom throws.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                return string.Empty;
            }
            set
            {
                Location.OutputFolderName = value;
                RaisePropertyChanged(() => OutputFolderName);
                ResetErrors();
            }
        }

        /// <summary>
        /// File name to save, optionally leveraging some of the variables from <see cref="OutputFolderName"/>. In addition, remember to include the extension here. For example:
        /// 
        /// Output.*
        /// </summary>
        public string OutputFileName
        {
            get
            {
                if (IsReplaceFile == false)
                {
                    switch (FileNameMode)
                    {
                        case OutputFileMode.Same:
                            return string.Empty;
                        case OutputFileMode.Timestamped:
                            // A fixed template, so a custom file name stored in the model is
                            // hidden in this mode.
                            return @"%name%_%timestamp%.%ext%";
                        case OutputFileMode.Custom:
                            return Location.OutputFileName;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                return string.Empty;
            }
            set
            {
                Location.OutputFileName = value;
                RaisePropertyChanged(() => OutputFileName);
                ResetErrors();
            }
        }

        /// <summary>
        /// Replaces the original input file instead of saving to a new output file. Simpler than setting the output and input folder/file to the same value.
        /// </summary>
        public bool IsReplaceFile
        {
            get => Location.IsReplaceFile;
            set
            {
                Location.IsReplaceFile = value;
                RaisePropertyChanged(() => IsReplaceFile);
                ResetErrors();
            }
        }

        /// <summary>
        /// Whether to write to the same folder as the original entry file, or a custom folder.
        /// </summary>
        public OutputFolderMode FolderNameMode
        {
            get => Location.FolderNameMode;
            set
            {
                Location.FolderNameMode = value;
                RaisePropertyChanged(() => FolderNameMode);
                ResetErrors();
            }
        }

        /// <summary>
        /// Whether to write to the same file as the original entry file, or a custom file, or use an automatically generated name.
        /// </summary>
        public OutputFileMode FileNameMode
        {
            get => Location.FileNameMode;
            set
            {
                Location.FileNameMode = value;
                RaisePropertyChanged(() => FileNameMode);
                ResetErrors();
            }
        }
        #endregion

        public bool AreEqual(SaveLocationViewModel target)
        {
            if (target == null)
            {
                return false;
            }

            // This compares the effective names from the getters, not the stored values, so hidden
            // custom names do not affect equality.
            return string.Equals(OutputFolderName, target.OutputFolderName) &&
                string.Equals(OutputFileName, target.OutputFileName) &&
                IsReplaceFile == target.IsReplaceFile &&
                FolderNameMode == target.FolderNameMode &&
                FileNameMode == target.FileNameMode;
        }

        public void CopyFrom(SaveLocationViewModel location)
        {
            // The names are copied through the source's getters, so an empty effective value
            // overwrites this instance's stored custom name. They are copied before the modes.
            OutputFolderName = location.OutputFolderName;
            OutputFileName = location.OutputFileName;
            IsReplaceFile = location.IsReplaceFile;
            FileNameMode = location.FileNameMode;
            FolderNameMode = location.FolderNameMode;
        }

        #region Commands

        public RelayCommand SetReplaceFileCommand => new RelayCommand(() =>
        {
            IsReplaceFile = true;
        });

        public RelayCommand SetCopyFileCommand => new RelayCommand(() =>
        {
            IsReplaceFile = false;
        });
        
        #endregion

        public override string ToString()
        {
            // The text follows the effective getters, so names are empty when replacing or in Same
            // mode.
            string replaceOrSave = IsReplaceFile ? "Replace" : "Save As";
            return $"{replaceOrSave}: {FolderNameMode}: {OutputFolderName}, {FileNameMode}: {OutputFileName}";
        }

        private void ResetErrors()
        {
            SetError(null);
        }

        public void SetError(string error)
        {
            ErrorMessage = error;
            // Every bound property is raised so the view re-reads each field and updates its error
            // display.
            RaisePropertyChanged(() => IsReplaceFile);
            RaisePropertyChanged(() => FileNameMode);
            RaisePropertyChanged(() => FolderNameMode);
            RaisePropertyChanged(() => OutputFileName);
            RaisePropertyChanged(() => OutputFolderName);
        }

        public string ErrorMessage
        {
            // A null error is reported as empty so bindings never see null.
            get => _errorMessage ?? string.Empty;
            set => Set(() => ErrorMessage, ref _errorMessage, value);
        }
    }
}
