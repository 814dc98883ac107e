/*
 * Runs the labels page: choosing or creating the labels file, editing it, and opening the data
 * adapter designer. Selecting a location sends a save-file-dialog request; the callback creates an
 * empty file if needed, stores the path in the wizard's shared ProjectProperties and saves the
 * project through FileIO. HasValidLabelsFile, meaning non-blank and present on disk, gates the
 * designer and edit commands. PageActivated reloads the path from the shared properties. A
 * successful Validate also sends the designer request, so leaving the page opens the designer.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.IO;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using GalaSoft.MvvmLight.Messaging;
using System.Diagnostics;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    public class DbLabelsPageViewModel : WizardPageViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Backing field read by the dialog setup, IsValid and HasValidLabelsFile.
        /// </summary>
        private string _atlasLabelsFilename;

        #endregion Private Fields

        #region Constructors

        public DbLabelsPageViewModel(WizardViewModelBase wizardVm)
            : base(wizardVm)
        {
            SelectLabelLocationCommand = new RelayCommand(
                () =>
                {
                    // The dialog starts from the current labels path when there is one. For
                    // example, "C:\p\labels\a.lbl" gives the folder "C:\p\labels" and the file
                    // name "a.lbl". A null path leaves both null. CheckPathExists is true, so the
                    // chosen folder must already exist.
                    Messenger.Default.Send(
                        new AtlasNotificationMessageAction<FileDialogSettings, FileDialogSettings>(
                            new FileDialogSettings { 
                                Title = "Select existing Atlas Labels file or provide a new filename", DefaultExt = ".lbl", 
                                Filter = "Atlas label files (.lbl)|*.lbl" ,
                                InitialDirectory = _atlasLabelsFilename != null ? Path.GetDirectoryName(_atlasLabelsFilename) : null,
                                FileName = _atlasLabelsFilename != null ? Path.GetFileName(_atlasLabelsFilename) : null,
                                CheckFileExists = false, CheckPathExists = true
                            }, 
                            null, 
                            OnSelectLabelLocation), 
                            Constants.MessageToken.SHOW_SAVE_FILE_DIALOG);
                });

            // Sends the wizard's shared ProjectProperties to the designer recipient. The command
            // is enabled only while HasValidLabelsFile is true.
            OpenDbDesignerCommand = new RelayCommand(() =>
                {
                    Messenger.Default.Send<ProjectProperties>((WizardVm as DbConfigWizardViewModel).ProjectProperties, Constants.MessageToken.SHOW_DATAADAPTER_DESIGNER);
                },
                () =>
                {
                    return this.HasValidLabelsFile;
                });

            EditLabelsCommand = new RelayCommand(OnEditLabels, () => this.HasValidLabelsFile);
        }

        /// <summary>
        /// The steps run in order: create the file if missing, update the page, record it in the
        /// shared properties, then save the project. If a step throws, the error is shown and the
        /// earlier steps stay done.
        /// </summary>
        private void OnSelectLabelLocation(FileDialogSettings settings)
        {
            try
            {
                // Save it to project properties. This will then be persisted when project is saved or dataAdapterdesigner is launched

                if (!File.Exists(settings.FileName))
                {
                    // The stream is disposed at once, which leaves an empty file that is not held
                    // open.
                    using (File.Create(settings.FileName)) { }
                }

                AtlasLabelsFilename = settings.FileName;
                (WizardVm as DbConfigWizardViewModel).ProjectProperties.LabelsLocation = settings.FileName;

                // Persist Atlas file contents
                FileIO.SaveProjectProperties((WizardVm as DbConfigWizardViewModel).ProjectProperties);
            }
            catch (Exception exc)
            {
                WpfMessageBoxHelper.Show(exc.Message, "Error", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null);
            }
        }

        /// <summary>
        /// Picks up the path from the shared properties, so a labels file set elsewhere in the
        /// wizard, such as one made by the new-project dialog, shows here.
        /// </summary>
        internal override void PageActivated()
        {
            AtlasLabelsFilename = (WizardVm as DbConfigWizardViewModel).ProjectProperties.LabelsLocation;
        }

        /// <summary>
        /// On success it also opens the designer with the shared properties before reporting the
        /// page valid.
        /// </summary>
        internal override bool Validate()
        {
            var isValid = IsValid(true);
            if (isValid)
            {
                Messenger.Default.Send<ProjectProperties>((WizardVm as DbConfigWizardViewModel).ProjectProperties, Constants.MessageToken.SHOW_DATAADAPTER_DESIGNER);            
            }
            return isValid;
        }

        internal override bool IsValid()
        {
            return IsValid(false);
        }

        /// <summary>
        /// The quick check needs a non-blank path. The full check replaces that result with
        /// File.Exists, which is false for null or blank paths anyway, and shows a message when the
        /// file is missing.
        /// </summary>
        private bool IsValid(bool fullValidate)
        {
            var retVal = false;

            retVal = !string.IsNullOrWhiteSpace(_atlasLabelsFilename);

            if (fullValidate)
            {
                retVal = File.Exists(_atlasLabelsFilename);
                if (!retVal)
                {
                    WpfMessageBoxHelper.Show("The Labels filename does not exist - you must provide a valid filename", "Input required", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null);
                }
            }
            return retVal;
        }

        private void OnEditLabels()
        {
            // Does nothing during unit-test runs, so tests never start an external process.
            if (this.HasValidLabelsFile && !DbConfigWizardViewModel.IsRunningUnitTest)
            {
                // Passes the labels file path to Process.Start.
                Process.Start(AtlasLabelsFilename);
            }
        }

        #endregion Private Methods

        #region Public Methods

        public override string DisplayName
        {
            get { return "Labels"; }
        }

        public new DbLabelsPageViewModel ViewModel
        {
            get { return this; }
            set
            {
                RaisePropertyChanged<DbLabelsPageViewModel>(() => this.ViewModel);
            }
        }

        /// <summary>
        /// Also notifies HasValidLabelsFile, which both command CanExecute checks read.
        /// </summary>
        public string AtlasLabelsFilename
        {
            get { return _atlasLabelsFilename; }
            set
            {
                _atlasLabelsFilename = value;
                this.RaisePropertyChanged(() => this.AtlasLabelsFilename);
                this.RaisePropertyChanged(() => this.HasValidLabelsFile);
            }
        }

        /// <summary>
        /// Checks the disk on every read, so the result follows files created or deleted outside
        /// this page.
        /// </summary>
        public bool HasValidLabelsFile
        {
            get 
            {
                return !string.IsNullOrWhiteSpace(_atlasLabelsFilename) && File.Exists(_atlasLabelsFilename);
            }
        }

        public RelayCommand SelectLabelLocationCommand
        {
            get;
            set;
        }

        public RelayCommand OpenDbDesignerCommand
        {
            get;
            set;
        }


        public RelayCommand EditLabelsCommand
        {
            get;
            set;
        }
        #endregion Public Methods
    }
}
