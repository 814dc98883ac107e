/*
 * Backs the preferences dialog. A project arriving under BroadcastProjectProperties is held, and
 * its label and generated-code locations are copied into editable properties. The pick commands
 * fill those properties through dialog callbacks, and the held project is left untouched until OK.
 * OK writes both locations back into the held project and sends it under ClosePreferencesView,
 * where MainViewModel reloads its labels.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class PreferencesViewModel : ViewModelBase
    {
        public PreferencesViewModel()
        {
            SelectLabelLocationCommand = new RelayCommand(
                () => Messenger.Default.Send(new NotificationMessageAction<string>(null,
                    filename =>
                    {
                        LabelsLocation = filename;
                    }), Constants.MessageToken.CreateOpenFileDialog));

            // OK writes into the held ProjectProperties, so a project must have been broadcast
            // before it runs; it is enabled only when both locations are non-empty.
            OkCommand = new RelayCommand(
                () =>
                    {
                        ProjectProperties.LabelsLocation = LabelsLocation;
                        ProjectProperties.GeneratedCodeLocation = GeneratedCodeLocation;
                        Messenger.Default.Send(ProjectProperties, Constants.MessageToken.ClosePreferencesView);
                    }, 
                () => !string.IsNullOrEmpty(LabelsLocation) && !string.IsNullOrEmpty(GeneratedCodeLocation));

            SelectGeneratedCodeLocationCommand = new RelayCommand(
                () => Messenger.Default.Send(new NotificationMessageAction<string>(null,
                    folderLocation =>
                    {
                        GeneratedCodeLocation = folderLocation;
                    }), Constants.MessageToken.CreateOpenFolderDialog));

            // Copying the two locations out lets the dialog edit them without changing the project
            // until OK writes them back.
            Messenger.Default.Register<ProjectProperties>(this, Constants.MessageToken.BroadcastProjectProperties,
                projectProperties =>
                {
                    ProjectProperties = projectProperties;
                    LabelsLocation = ProjectProperties.LabelsLocation;
                    GeneratedCodeLocation = ProjectProperties.GeneratedCodeLocation;
                });
        }

        public RelayCommand SelectLabelLocationCommand { get; private set; }
        public RelayCommand OkCommand { get; private set; }
        public RelayCommand SelectGeneratedCodeLocationCommand { get; private set; }

        public const string ProjectPropertiesPropertyName = "ProjectProperties";
        private ProjectProperties _projectProperties;

        /// <summary>
        /// Holds the project received by broadcast; OK writes into this same object rather than a
        /// new one.
        /// </summary>
        public ProjectProperties ProjectProperties
        {
            get
            {
                return _projectProperties;
            }
            set
            {
                if (_projectProperties != value)
                {
                    _projectProperties = value;
                    RaisePropertyChanged(ProjectPropertiesPropertyName);
                }
            }
        }

        public const string LabelsLocationPropertyName = "LabelsLocation";
        /// <summary>
        /// Starts empty, so OK stays disabled until a broadcast or the picker sets it.
        /// </summary>
        private string _labelsLocation = string.Empty;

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
        /// <summary>
        /// Starts empty for the same reason; filled by the broadcast or the folder picker.
        /// </summary>
        private string _generatedCodeLocation = string.Empty;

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
