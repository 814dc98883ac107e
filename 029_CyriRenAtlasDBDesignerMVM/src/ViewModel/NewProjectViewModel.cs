/*
 * Backs the new-project wizard: three pick commands ask views through Messenger for a file or
 * folder and store the returned path in bindable properties. OK is enabled only when all three
 * paths are non-empty; it then asks for a save location and, inside that dialog's callback, builds
 * a ProjectProperties with entities read from the LlblGen project file. The result goes to
 * MainViewModel under CloseNewProjectView, and MainViewModel's Save command is then run through
 * ViewModelLocator if it can execute.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;


namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class NewProjectViewModel : ViewModelBase
    {
        public NewProjectViewModel()
        {
            // The dialog's callback assigns the chosen path to the property, which notifies
            // bindings.
            SelectLlblGenProjectFileCommand = new RelayCommand(
                () => Messenger.Default.Send(new NotificationMessageAction<string>(null, 
                    filename =>
                    {
                        LlblGenProjectFileName = filename;
                    }), Constants.MessageToken.CreateOpenLlblGenProjectFileDialog));

            SelectLabelLocationCommand = new RelayCommand(
                () => Messenger.Default.Send(new NotificationMessageAction<string>(null,
                    filename =>
                    {
                        LabelsLocation = filename;
                    }), Constants.MessageToken.CreateOpenFileDialog));

            // The project is built only inside the save-dialog callback, using the file name that
            // dialog returns as the Atlas project file.
            OkCommand = new RelayCommand(
                () => Messenger.Default.Send(new NotificationMessageAction<string>(null,
                    filename =>
                    {
                        var projectProperties = new ProjectProperties
                        {
                            LlblGenProjectFileName = LlblGenProjectFileName,
                            AtlasProjectFileName = filename,
                            EntityDefinitionList = DataAccess.GetEntityDefinitions(LlblGenProjectFileName),
                            LabelsLocation = LabelsLocation,
                            GeneratedCodeLocation = GeneratedCodeLocation
                        };

                        // This send must come before the save: it makes this project current in
                        // MainViewModel, and SaveCommand's check tests that current project and
                        // its file name.
                        Messenger.Default.Send(projectProperties, Constants.MessageToken.CloseNewProjectView);

                        if (ViewModelLocator.MainStatic.SaveCommand.CanExecute(null))
                            ViewModelLocator.MainStatic.SaveCommand.Execute(null);
                    }), Constants.MessageToken.CreateSaveFileDialog), 
                () => (!string.IsNullOrEmpty(LlblGenProjectFileName) && 
                        !string.IsNullOrEmpty(LabelsLocation) && 
                        !string.IsNullOrEmpty(GeneratedCodeLocation)));

            SelectGeneratedCodeLocationCommand = new RelayCommand(
                () => Messenger.Default.Send(new NotificationMessageAction<string>(null,
                    folderLocation =>
                    {
                        GeneratedCodeLocation = folderLocation;
                    }), Constants.MessageToken.CreateOpenFolderDialog));
        }

        public RelayCommand SelectLlblGenProjectFileCommand { get; private set; }
        public RelayCommand SelectLabelLocationCommand { get; private set; }
        public RelayCommand OkCommand { get; private set; }
        public RelayCommand SelectGeneratedCodeLocationCommand { get; private set; }

        /// <summary>
        /// Passed to RaisePropertyChanged so bindings can tell which property changed.
        /// </summary>
        public const string LlblGenProjectFileNamePropertyName = "LlblGenProjectFileName";
        /// <summary>
        /// Starts empty, which keeps OK disabled until a file is chosen.
        /// </summary>
        private string _llblGenProjectFileName = string.Empty;

        /// <summary>
        /// The setter raises a change only for a different value.
        /// </summary>
        public string LlblGenProjectFileName
        {
            get
            {
                return _llblGenProjectFileName;
            }
            set
            {
                if (_llblGenProjectFileName != value)
                {
                    _llblGenProjectFileName = value;
                    RaisePropertyChanged(LlblGenProjectFileNamePropertyName);
                }
            }
        }

        public const string LabelsLocationPropertyName = "LabelsLocation";
        private string _labelsLocation = string.Empty;

        /// <summary>
        /// Same pattern as the LlblGen file name; set by the label-location picker.
        /// </summary>
        public string LabelsLocation
        {
            get
            {
                return _labelsLocation;
            }
            set
            {
                if (_labelsLocation != value)
                {
                    _labelsLocation = value;
                    RaisePropertyChanged(LabelsLocationPropertyName);
                }
            }
        }

        public const string GeneratedCodeLocationPropertyName = "GeneratedCodeLocation";
        private string _generatedCodeLocation = string.Empty;

        /// <summary>
        /// Set by the folder picker; the third path OK requires.
        /// </summary>
        public string GeneratedCodeLocation
        {
            get
            {
                return _generatedCodeLocation;
            }
            set
            {
                if (_generatedCodeLocation != value)
                {
                    _generatedCodeLocation = value;
                    RaisePropertyChanged(GeneratedCodeLocationPropertyName);
                }
            }
        }
    }
}
