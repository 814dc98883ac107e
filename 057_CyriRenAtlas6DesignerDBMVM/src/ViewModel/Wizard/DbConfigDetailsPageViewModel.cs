/*
 * Runs the wizard page where the user picks or creates the main project file and sees its linked
 * LLBLGen project, labels file and generated-code location. Picking a file sends a
 * save-file-dialog request over the MVVM Light Messenger. The callback loads the file through
 * FileIO, copies its paths into bound properties and gives the loaded ProjectProperties to the
 * owning DbConfigWizardViewModel so later pages can read it. Creating a project sends a dialog
 * request with a fresh ProjectProperties and copies its paths back only if the result is still OK.
 * IsValid needs only non-blank paths; Validate also needs both files to exist.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    public class DbConfigDetailsPageViewModel : WizardPageViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Backing fields. The setters write them, and the visibility getters and IsValid read them
        /// directly.
        /// </summary>
        private string _atlasProjectFilename;
        private string _llblGenProjectFilename;
        private string _atlasLabelsFilename;
        private string _generatedCodeLocation;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Wires the three commands to their handlers. The page's work starts only when the view
        /// runs one of them.
        /// </summary>
        public DbConfigDetailsPageViewModel(WizardViewModelBase wizardVm)
            : base(wizardVm)
        {
            SelectAtlasProjectLocationCommand = new RelayCommand(OnSelectAtlasProjectLocation);
            CreateNewAtlasProjectCommand = new RelayCommand(OnCreateNewAtlasProjectCommand);

            LaunchLlblGenCommand = new RelayCommand(OnLaunchLlblGenCommand);
        }

        private void OnLaunchLlblGenCommand()
        {
            // The payload is empty. The launch is done by whatever recipient is registered for
            // this token.
            Messenger.Default.Send(string.Empty, Constants.MessageToken.CMD_LAUNCH_LLBLGEN);
        }

        private void OnCreateNewAtlasProjectCommand()
        {
            var projectProperties = new ProjectProperties();
            // The result is preset to OK before sending. A recipient that leaves it unchanged
            // therefore counts as confirmed, and one that sets another value skips the copy below.
            var dlg = new ShowDialogWindowMsg<ProjectProperties>(projectProperties);
            dlg.DialogResult = MessageBoxResultEnum.OK;
            // MVVM Light's Send runs recipients synchronously, so the dialog has finished and any
            // change to DialogResult is visible by the check that follows.
            Messenger.Default.Send(dlg, Constants.MessageToken.SHOW_NEW_PROJECT_WIZARD);

            if (dlg.DialogResult == MessageBoxResultEnum.OK)
            {
                (WizardVm as DbConfigWizardViewModel).ProjectProperties = projectProperties;

                // Assigning through the setters, not the fields, raises change notifications for
                // the paths and their visibility flags.
                AtlasProjectFilename = projectProperties.AtlasProjectFileName;
                LlblGenProjectFilename = projectProperties.LlblGenProjectFileName;
                AtlasLabelsFilename = projectProperties.LabelsLocation;
                GeneratedCodeLocation = projectProperties.GeneratedCodeLocation;
            }
        }


        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Opens the dialog in the folder of the current project file, if there is one.
        /// </summary>
        private void OnSelectAtlasProjectLocation()
        {
            var existingFilename = AtlasProjectFilename;
            // For example, "C:\p\a.atlasproj" gives "C:\p". A blank or null filename gives null,
            // so the dialog chooses its own start folder.
            var initialDir = string.IsNullOrWhiteSpace(existingFilename) ? null : Path.GetDirectoryName(existingFilename);

            // CheckFileExists is false so the user can name a file that does not exist yet.
            // LoadAtlasProject then treats that file as a new project.
            var fileSelectMsg = new FileDialogSettings
            {
                Title = "Open Atlas project file",
                DefaultExt = ".atlasproj",
                InitialDirectory = initialDir,
                CheckFileExists = false,
                CheckPathExists = false,
                Filter = "Atlas project files (.atlasproj)|*.atlasproj"
            };
            // The recipient shows the dialog and calls OnAtlasProjectLocationSelected with the
            // settings the user confirmed.
            Messenger.Default.Send(
                new AtlasNotificationMessageAction<FileDialogSettings, FileDialogSettings>(fileSelectMsg, null, OnAtlasProjectLocationSelected), Constants.MessageToken.SHOW_SAVE_FILE_DIALOG);
        }

        /// <summary>
        /// A missing file counts as a new project, and so does an existing zero-byte file, such as
        /// one just created empty.
        /// </summary>
        private bool isNewAtlasProject(string fileName)
        {
            return !File.Exists(fileName) || new FileInfo(fileName).Length == 0;
        }

        /// <summary>
        /// Every chosen path goes straight to LoadAtlasProject.
        /// </summary>
        private void OnAtlasProjectLocationSelected(FileDialogSettings settings)
        {
            LoadAtlasProject(settings.FileName);
        }

        /// <summary>
        /// Refreshes the labels and generated-code paths from the shared properties, because other
        /// pages can change LabelsLocation. When no properties are shared, which LoadAtlasProject
        /// causes for a new file, the current values stay.
        /// </summary>
        internal override void PageActivated()
        {
            var projectProperties = (WizardVm as DbConfigWizardViewModel).ProjectProperties;
            if (projectProperties == null)
            {
                return;
            }
            AtlasLabelsFilename = projectProperties.LabelsLocation;
            GeneratedCodeLocation = projectProperties.GeneratedCodeLocation;
        }

        /// <summary>
        /// Loads an existing project and fills the page from it. For a new or empty file it only
        /// clears the wizard's shared ProjectProperties.
        /// </summary>
        private void LoadAtlasProject(string filename)
        {
            // Set first so ProjectDetailsVisibility updates even when the file is new or loading
            // fails.
            AtlasProjectFilename = filename;

            // Prefill existing details:

            if (!isNewAtlasProject(filename))
            {
                try
                {
                    // Load what we can - there might be missing properties, we'll do our best 

                    IList<string> loadMessages;
                    // The load can succeed with gaps. Non-fatal problems come back in loadMessages
                    // and are shown as warnings below.
                    var projectProperties = FileIO.LoadProjectProperties(filename, out loadMessages);
                    // Replaces the stored file name with the path the user actually chose.
                    projectProperties.AtlasProjectFileName = filename;

                    LlblGenProjectFilename = projectProperties.LlblGenProjectFileName;
                    AtlasLabelsFilename = projectProperties.LabelsLocation;
                    GeneratedCodeLocation = projectProperties.GeneratedCodeLocation;

                    // Pass on this project to the wizard - so other tabs can access the filenames etc
                    (WizardVm as DbConfigWizardViewModel).ProjectProperties = projectProperties;

                    // Joins the warnings with a blank line between them, with no separator before
                    // the first. For example, "a" and "b" give "a\r\n\r\nb".
                    if (loadMessages != null && loadMessages.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var message in loadMessages)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append("\r\n\r\n");
                            }
                            sb.Append(message);
                        }
                        WpfMessageBoxHelper.Show(sb.ToString(), "Warnings", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Warning, null);
                    }
                }
                catch (Exception exc)
                {
                    // Any exception during the load is shown as an error. AtlasProjectFilename and
                    // any fields copied before the failure keep their new values.
                    WpfMessageBoxHelper.Show(exc.Message, "Error", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null);
                }
            }
            else
            {
                (WizardVm as DbConfigWizardViewModel).ProjectProperties = null;
            }
        }

        #endregion Private Methods

        #region Main Logic

        /// <summary>
        /// Validate does the full check and shows a message box for a missing file. IsValid does
        /// only the quiet non-blank check.
        /// </summary>
        internal override bool Validate()
        {
            return IsValid(true);
        }

        internal override bool IsValid()
        {
            return IsValid(false);
        }

        private bool IsValid(bool fullValidate)
        {
            var retVal = false;

            // Both paths must be non-blank in either mode, and the full check runs only if this
            // passes.
            retVal = !string.IsNullOrWhiteSpace(_atlasProjectFilename) && !string.IsNullOrWhiteSpace(_llblGenProjectFilename);

            if (retVal && fullValidate)
            {
                // The files are checked in order. The first one missing shows its message, and the
                // LLBLGen file is checked only when the project file exists.
                retVal = File.Exists(_atlasProjectFilename);
                if (!retVal)
                {
                    WpfMessageBoxHelper.Show(string.Format("The {0} project filename does not exist - you must provide a valid filename", "Atlas"), "Input required", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null);
                }
                else
                {
                    retVal = File.Exists(_llblGenProjectFilename);
                    if (!retVal)
                    {
                        WpfMessageBoxHelper.Show(string.Format("The {0} project filename does not exist - you must provide a valid filename", "LLBGEN"), "Input required", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null);
                    }
                }
            }
            return retVal;
        }

        #endregion Main Logic

        #region Public Fields

        public override string DisplayName
        {
            get { return "Project Files"; }
        }

        /// <summary>
        /// Returns the page itself for binding. The setter ignores the value and only raises a
        /// change notification.
        /// </summary>
        public new DbConfigDetailsPageViewModel ViewModel
        {
            get { return this; }
            set
            {
                RaisePropertyChanged<DbConfigDetailsPageViewModel>(() => this.ViewModel);
            }
        }

        /// <summary>
        /// The three visibility flags are computed from the backing fields. Their setters only
        /// notify, and the path setters raise them when a path changes.
        /// </summary>
        public bool ProjectDetailsVisibility
        {
            get { return !String.IsNullOrWhiteSpace(_atlasProjectFilename); }
            set
            {
                RaisePropertyChanged<bool>(() => this.ProjectDetailsVisibility);
            }
        }

        public bool LabelsFileFieldsVisibility
        {
            get { return !String.IsNullOrWhiteSpace(_atlasLabelsFilename); }
            set
            {
                RaisePropertyChanged<bool>(() => this.LabelsFileFieldsVisibility);
            }
        }
        public bool GeneratedCodeLocFieldsVisibility
        {
            get { return !String.IsNullOrWhiteSpace(_generatedCodeLocation); }
            set
            {
                RaisePropertyChanged<bool>(() => this.GeneratedCodeLocFieldsVisibility);
            }
        }

        /// <summary>
        /// Also notifies ProjectDetailsVisibility, which depends on this path.
        /// </summary>
        public string AtlasProjectFilename
        {
            get { return _atlasProjectFilename; }
            set
            {
                _atlasProjectFilename = value;
                this.RaisePropertyChanged(() => this.AtlasProjectFilename);
                this.RaisePropertyChanged(() => this.ProjectDetailsVisibility);
            }
        }

        /// <summary>
        /// No visibility flag depends on this path, so only its own change is raised.
        /// </summary>
        public string LlblGenProjectFilename
        {
            get { return _llblGenProjectFilename; }
            set
            {
                _llblGenProjectFilename = value;
                this.RaisePropertyChanged(() => this.LlblGenProjectFilename);
            }
        }

        /// <summary>
        /// Also notifies LabelsFileFieldsVisibility.
        /// </summary>
        public string AtlasLabelsFilename
        {
            get { return _atlasLabelsFilename; }
            set
            {
                _atlasLabelsFilename = value;
                this.RaisePropertyChanged(() => this.AtlasLabelsFilename);
                this.RaisePropertyChanged(() => this.LabelsFileFieldsVisibility);
            }
        }

        /// <summary>
        /// Also notifies GeneratedCodeLocFieldsVisibility.
        /// </summary>
        public string GeneratedCodeLocation
        {
            get { return _generatedCodeLocation; }
            set
            {
                _generatedCodeLocation = value;
                this.RaisePropertyChanged(() => this.GeneratedCodeLocation);
                this.RaisePropertyChanged(() => this.GeneratedCodeLocFieldsVisibility);
            }
        }

        public RelayCommand CreateNewAtlasProjectCommand
        {
            get;
            set;
        }

        public RelayCommand SelectAtlasProjectLocationCommand
        {
            get;
            set;
        }

        public RelayCommand LaunchLlblGenCommand
        {
            get;
            set;
        }

        #endregion Public Fields     
    }
}
