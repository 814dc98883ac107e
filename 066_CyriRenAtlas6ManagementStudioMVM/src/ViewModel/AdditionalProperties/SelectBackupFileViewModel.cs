/*
 * Lets the user pick an existing backup file set from a list or type a new filename, for either a
 * backup or a restore. SelectedFile and SelectedFilename are kept in step: picking a set fills in
 * its filename, and typing a name selects the listed set with exactly that filename or clears the
 * selection. OK is enabled once a non-blank name is present. For a backup, OK turns a new name
 * into a new file set or asks before overwriting an existing one; in every case that is not
 * cancelled, it then closes the modal window.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementStudio.Shared;
using System.IO;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class SelectBackupFileViewModel : ViewModelBase
    {
        private readonly IList<ArchiveFileSet> _existingBackupFiles;
        private ArchiveFileSet _selectedFile;
        private string _selectedFilename;

        public SelectBackupFileViewModel(IList<ArchiveFileSet> existingBackupFiles, bool isRestore)
        {
            _existingBackupFiles = existingBackupFiles;
            IsRestore = isRestore;
            SelectFolderCommand = new RelayCommand(OnSelectFolder);
            OkCommand = new RelayCommand(OnOk, CanOk);
        }

        private void OnSelectFolder()
        {
            var settings = new FolderBrowserDialogSettings();
            settings.SelectedPath = GetBackupPath();
            // The dialog request goes out on the default messenger, with OnFolderSelected as the
            // callback for the chosen settings.
            Messenger.Default.Send(new AtlasNotificationMessageAction<FolderBrowserDialogSettings, FolderBrowserDialogSettings>(settings, null, OnFolderSelected), Constants.MessageToken.ShowFolderBrowserDialog);
        }

        private string GetBackupPath()
        {
            return "";
        }

        private void OnFolderSelected(FolderBrowserDialogSettings settings)
        {
        }

        #region Properties

        public RelayCommand SelectFolderCommand { get; set; }

        public RelayCommand OkCommand { get; set; }

        private bool CanOk()
        {
            return !string.IsNullOrWhiteSpace(_selectedFilename);
        }

        private void OnOk()
        {
            if (!IsRestore)
            {
                if (_selectedFile == null)
                {
                    // A new name without an extension gets .zip; a name that already has one, such
                    // as nightly.tar, is kept as typed.
                    if (!Path.HasExtension(_selectedFilename))
                    {
                        SelectedFilename = _selectedFilename + ".zip";
                    }
                }
                // Checked again because appending .zip runs the SelectedFilename setter, which may
                // now match a listed file: typing nightly when nightly.zip exists selects that set
                // and leads to the overwrite prompt.
                if (_selectedFile == null)
                {
                    // The new set's filename equals the current one, so the SelectedFilename
                    // assignment inside the setter changes nothing and this new set stays
                    // selected.
                    SelectedFile = new ArchiveFileSet(_selectedFilename);
                }
                else if (WpfMessageBoxHelper.ShowResult("The existing backup file will be overwritten...are you sure you want to select this file?",
                    "Confirm", MessageBoxButtonEnum.YesNo, MessageBoxImageEnum.Question, null, false) == MessageBoxResultEnum.No)
                {
                    return;
                }
            }

            // A restore closes straight away with whatever set is selected; only the backup path
            // can stop here, when the user answers No.
            MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow);
        }

        public bool IsRestore { get; set; }

        public ArchiveFileSet SelectedFile
        {
            get
            {
                return _selectedFile;
            }
            set
            {
                if (_selectedFile != value)
                {
                    _selectedFile = value;
                    SelectedFilename = _selectedFile != null ? _selectedFile.Filename : null;
                    RaisePropertyChanged(() => SelectedFile);
                }
            }
        }

        public string SelectedFilename
        {
            get
            {
                return _selectedFilename;
            }

            set
            {
                if (_selectedFilename != value)
                {
                    _selectedFilename = value;

                    // The selected file is set through its field, so its setter does not write
                    // the filename back and the typed name is kept.
                    var selectedFile = _existingBackupFiles.FirstOrDefault(f => f.Filename == _selectedFilename);
                    if (_selectedFile != selectedFile)
                    {
                        _selectedFile = selectedFile;
                        RaisePropertyChanged(() => SelectedFile);
                    }

                    RaisePropertyChanged(() => SelectedFilename);
                }
            }
        }

        public IList<ArchiveFileSet> ExistingBackupFiles
        {
            get { return _existingBackupFiles; }
        }

        #endregion
    }
}
