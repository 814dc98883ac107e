/*
 * Backs the new-project dialog. The user picks a target project path, which may not exist yet, and
 * an existing LLBLGen project. OK is enabled once both are non-blank. Validate checks the folder
 * and file, reads entity definitions from the LLBLGen project, and writes a new project file
 * through FileIO. It then fills the ProjectProperties passed to the constructor, creates an empty
 * labels file in a "labels" subfolder and records that file's path. On success OnOk sends the
 * dialog-close message; on failure the dialog stays open after showing an error.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using System;
using System.IO;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    public class NewAtlasProjectViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// The caller's object, filled in place only after the new project file has been saved.
        /// </summary>
        private ProjectProperties _projectProperties;
        private string _atlasProjectFilename;
        private string _llblGenProjectFilename;

        #endregion Private Fields

        #region Constuctors
        public NewAtlasProjectViewModel(ProjectProperties projectProperties)
        {
            _projectProperties = projectProperties;

            // Wires the file pickers and OK. OK's CanExecute is IsSemiValid.
            SelectAtlasProjectFileCommand = new RelayCommand(OnSelectAtlasProjectLocation);
            SelectLlblGenProjectFileCommand = new RelayCommand(() =>
            {
                // CheckFileExists is true, so only an existing LLBLGen project can be chosen. The
                // callback stores the path through the notifying setter.
                Messenger.Default.Send(
                    new AtlasNotificationMessageAction<FileDialogSettings, FileDialogSettings>(
                        new FileDialogSettings { 
                            Title = "Open LLBLGen project file", DefaultExt = ".llblgenproj", 
                            Filter = "LLBLGen project files (.llblgenproj)|*.llblgenproj" ,
                            InitialDirectory = _llblGenProjectFilename != null ? Path.GetDirectoryName(_llblGenProjectFilename) : null,
                            FileName = _llblGenProjectFilename,
                            CheckFileExists = true, CheckPathExists = true
                        }, 
                        null, 
                        (settings) =>
                        {
                            LlblGenProjectFilename = settings.FileName;
                        }), 
                        Constants.MessageToken.SHOW_SAVE_FILE_DIALOG);
            });

            OkCommand = new RelayCommand(OnOk, () => this.IsSemiValid());
        }

        #endregion Constuctors

        #region Command Handlers

        /// <summary>
        /// Unlike the details page, this sets CheckPathExists to true, so the target folder must
        /// exist when chosen in the dialog.
        /// </summary>
        private void OnSelectAtlasProjectLocation()
        {
            var existingFilename = AtlasProjectFilename;
            var initialDir = string.IsNullOrWhiteSpace(existingFilename) ? null : Path.GetDirectoryName(existingFilename);

            var fileSelectMsg = new FileDialogSettings
            {
                Title = "Open Atlas project file",
                DefaultExt = ".atlasproj",
                InitialDirectory = initialDir,
                CheckFileExists = false,
                CheckPathExists = true,
                Filter = "Atlas project files (.atlasproj)|*.atlasproj"
            };
            Messenger.Default.Send(
                new AtlasNotificationMessageAction<FileDialogSettings, FileDialogSettings>(fileSelectMsg, null, OnAtlasProjectLocationSelected), Constants.MessageToken.SHOW_SAVE_FILE_DIALOG);
        }

        private void OnAtlasProjectLocationSelected(FileDialogSettings settings)
        {
            // An existing file only triggers a warning. The path is still accepted, and Validate
            // later saves over it.
            if (File.Exists(settings.FileName))
            {
                WpfMessageBoxHelper.Show("The file you selected already exists and will be overwritten", "Warning", MessageBoxButtonEnum.OK, MessageBoxImageEnum.None, null);
            }

            AtlasProjectFilename = settings.FileName;
        }

        /// <summary>
        /// The dialog closes only after Validate has done all its writes. Any failure leaves the
        /// dialog open with the values entered.
        /// </summary>
        private void OnOk()
        {
            if (Validate())
            {
                Messenger.Default.Send<bool>(true, Constants.MessageToken.DIALOG_CLOSE);
            }
        }

        #endregion Command Handlers

        #region Main Logic

        /// <summary>
        /// Tests if the view model is valid - as in all mandatory fields have value in them.
        /// </summary>
        /// <returns></returns>
        private bool IsSemiValid()
        {
            return !string.IsNullOrWhiteSpace(_atlasProjectFilename) && !string.IsNullOrWhiteSpace(_llblGenProjectFilename);
        }

        /// <summary>
        /// Each check failure shows a message and returns false. The file writes happen only after
        /// both checks pass.
        /// </summary>
        private bool Validate()
        {
            bool retVal = false;

            if (this.IsSemiValid())
            {
                try
                {
                    // Only the folder has to exist here, because the project file itself is
                    // created by the save below.
                    if (!Directory.Exists(Path.GetDirectoryName(_atlasProjectFilename)))
                    {
                        WpfMessageBoxHelper.Show("The folder for Atlas project filename does not exist - you must provide a valid path", "Input required", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null);
                        return false;
                    }
                    else if (!File.Exists(_llblGenProjectFilename))
                    {
                        WpfMessageBoxHelper.Show("The LLBGEN filename does not exist - you must provide a valid filename", "Input required", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null);
                        return false;
                    }

                    // It's ok - user could have typed the filename by hand, need to find out Entity defs

                    var entityDefs = FileIO.GetEntityDefinitions(_llblGenProjectFilename);

                    // Save this to new atlas project file

                    FileIO.SaveProjectProperties(new ProjectProperties()
                    {
                        AtlasProjectFileName = _atlasProjectFilename,
                        LlblGenProjectFileName = _llblGenProjectFilename,
                        EntityDefinitionList = entityDefs
                    });

                    // The same three values written to the new file are copied into the caller's
                    // object.
                    _projectProperties.AtlasProjectFileName = _atlasProjectFilename;
                    _projectProperties.LlblGenProjectFileName = _llblGenProjectFilename;
                    _projectProperties.EntityDefinitionList = entityDefs;

                    // Since this is a new project, where is no labels file, we'll create one, for our own convenience

                    var labelsRootLocation = Path.Combine(Path.GetDirectoryName(_atlasProjectFilename), "labels");
                    // For example, "C:\p\shop.atlasproj" gives "C:\p\labels\shop.lbl".
                    var labelsLocation = Path.Combine(labelsRootLocation,
                        Path.GetFileNameWithoutExtension(_atlasProjectFilename) + ".lbl");

                    // CreateDirectory does nothing if the folder already exists.
                    Directory.CreateDirectory(labelsRootLocation);
                    // File.CreateText creates the file or truncates an existing one. The writer is
                    // disposed at once, which leaves an empty labels file.
                    using (File.CreateText(labelsLocation)) { }

                    // Set only after the file exists, so the labels page finds a file at this
                    // path.
                    _projectProperties.LabelsLocation = labelsLocation;

                    retVal = true;
                }
                catch (Exception exc)
                {
                    // Any exception is shown and Validate returns false. Earlier writes, such as
                    // the saved project file or the copied properties, are kept.
                    WpfMessageBoxHelper.Show(exc.Message, "Error", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null);
                }
            }

            return retVal;
        }

        #endregion Main Logic

        #region Public Fields

        /// <summary>
        /// These setters notify only their own property. IsSemiValid reads the same fields to
        /// decide whether OK is enabled.
        /// </summary>
        public string AtlasProjectFilename
        {
            get { return _atlasProjectFilename; }
            set
            {
                _atlasProjectFilename = value;
                this.RaisePropertyChanged(() => this.AtlasProjectFilename);
            }
        }

        public string LlblGenProjectFilename
        {
            get { return _llblGenProjectFilename; }
            set
            {
                _llblGenProjectFilename = value;
                this.RaisePropertyChanged(() => this.LlblGenProjectFilename);
            }
        }

        public RelayCommand OkCommand
        {
            get;
            set;
        }

        public RelayCommand SelectAtlasProjectFileCommand
        {
            get;
            set;
        }

        public RelayCommand SelectLlblGenProjectFileCommand
        {
            get;
            set;
        }

        #endregion Public Fields
    }
}
