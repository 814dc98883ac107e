/*
 * Drives the wizard page where the user picks the folder for generated code and builds the
 * assembly there. When the page activates, the folder comes from the project properties, or else
 * from the directory of the LlblGen project file. Every chosen folder is written back to the
 * properties and saved. The build runs on a background task, sends its start message to the
 * console output token and any error to the error token, and sets EventCompleted in both cases.
 * Moving on requires the folder to exist and DataAccess.IsProjectGenerated to report that the
 * generated files are present.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Designer.DB.MVM.Utils;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using CyriRen.Atlas6.ManagementStudio.Shared;
using Environment = System.Environment;
using MvmSharedLib = CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    public partial class GenerateCodePageViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// Backing field for GeneratedCodeLocation. The validation checks read this field directly.
        /// </summary>
        private string _generatedCodeLocation;

        public GenerateCodePageViewModel(WizardViewModelBase wizardVm) : base(wizardVm)
        {
            // Sends the folder dialog settings by message, and the chosen folder comes back
            // through OnSelectGeneratedCodeLocation. The current location is given as the starting
            // path once one has been set.
            SelectGeneratedCodeLocationCommand = new RelayCommand(() =>
            {
                Messenger.Default.Send(new AtlasNotificationMessageAction<
                    FolderBrowserDialogSettings, FolderBrowserDialogSettings>(
                    new FolderBrowserDialogSettings()
                    {
                        Description = "Select generated code folder location",
                        SelectedPath = _generatedCodeLocation == null ? null : GeneratedCodeLocation,
                        ShowNewFolderButton = true
                    }, null, OnSelectGeneratedCodeLocation), Constants.MessageToken.SelectFolder);
            });
            // A build is allowed only when the location is non-blank and IsSdkInstalled is true.
            GenerateAssemblyCommand = new RelayCommand(GenerateAssembly, () => 
                !string.IsNullOrWhiteSpace(GeneratedCodeLocation) && IsSdkInstalled);
        }

        /// <summary>
        /// Shows the SDK install prompt only when IsSdkInstalled is false.
        /// </summary>
        public Visibility VisibilityInstallSdk => IsSdkInstalled ? Visibility.Collapsed : Visibility.Visible;

        public string SdkUrl => @"http://msdn.microsoft.com/en-us/windows/desktop/hh852363.aspx";
        /// <summary>
        /// Requires both the Is64BitOperatingSystem flag and at least one supported reference
        /// assembly folder.
        /// </summary>
        private static bool IsSdkInstalled => CyriRen.Atlas6.ServerServiceLibrary.Resources.Install.Is64BitOperatingSystem && ReferenceAssembliesExits;

        private static readonly string[] ReferenceAssembliesVersionsSupported =
            new[] { "4.5", "4.5.1", "4.6.1" };

        /// <summary>
        /// True if any listed version has a folder such as Reference
        /// Assemblies\Microsoft\Framework\.NETFramework\v4.5 under the ProgramFilesX86 special
        /// folder. The file system is checked on every read.
        /// </summary>
        public static bool ReferenceAssembliesExits =>
            ReferenceAssembliesVersionsSupported.Any(version => 
                Directory.Exists(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    $@"Reference Assemblies\Microsoft\Framework\.NETFramework\v{version}")));

        private void GenerateAssembly()
        {
            // Passes GenerateAssemblyCallback to the receiver on the Alert token instead of
            // building here. The build starts only when that receiver invokes the delegate.
            Messenger.Default.Send(new Action(GenerateAssemblyCallback),
                Constants.MessageToken.Alert);
        }

        private void GenerateAssemblyCallback()
        {
            // EventCompleted is reset before the task starts and set on both success and failure,
            // so code waiting on it is not left blocked when the build throws.
            EventCompleted.Reset();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var message = string.Format("Generating assembly for project '{0}' started {1}{2}{3}", ProjectProperties.AtlasProjectFileName,
                        DateTime.Now, Environment.NewLine, Environment.NewLine);
                    MessengerInstance.Send(message, Constants.MessageToken.ConsoleOutput);
                    // The build uses the location stored in ProjectProperties, not the page's
                    // GeneratedCodeLocation. The selection callback and PageActivated keep the two
                    // equal.
                    DataAccess.ProjectBuild(ProjectProperties.GeneratedCodeLocation);
                    Messenger.Default.Send((String)null, Constants.MessageToken.ConsoleOutput);
                    EventCompleted.Set();
                }
                catch (Exception ex)
                {
                    EventCompleted.Set();

                    // Notify the user something went wrong
                    Messenger.Default.Send(
                        new NotificationMessage<Exception>(ex, "Error generating assemblies"),
                        Constants.MessageToken.AtlasError);
                }
            });
        }

        private void OnSelectGeneratedCodeLocation(FolderBrowserDialogSettings settings)
        {
            try
            {
                // Both the page value and the project properties take the new path before saving,
                // so if the save fails they still hold it in memory.
                GeneratedCodeLocation = settings.SelectedPath;
                ProjectProperties.GeneratedCodeLocation = settings.SelectedPath;
                FileIO.SaveProjectProperties(ProjectProperties);
            }
            catch (Exception ex)
            {
                WpfMessageBoxHelper.Show(ex.Message, "Error", MessageBoxButtonEnum.OK,
                MessageBoxImageEnum.Error);
            }
        }

        internal override void PageActivated()
        {
            // When no location is stored, the LlblGen project file's folder is used and saved; for
            // example, C:\Proj\Model.llblgenproj gives C:\Proj. If neither value is set, the page
            // keeps its current value.
            if (string.IsNullOrWhiteSpace(ProjectProperties.GeneratedCodeLocation))
            {
                if (!string.IsNullOrWhiteSpace(ProjectProperties.LlblGenProjectFileName))
                {
                    GeneratedCodeLocation = Path.GetDirectoryName(ProjectProperties.LlblGenProjectFileName);
                    ProjectProperties.GeneratedCodeLocation = GeneratedCodeLocation;
                    FileIO.SaveProjectProperties(ProjectProperties);
                }
            }
            else GeneratedCodeLocation = ProjectProperties.GeneratedCodeLocation;
        }

        internal override bool Validate()
        {
            return IsValid(true);

        }

        internal override bool IsValid()
        {
            return IsValid(false);
        }

        /// <summary>
        /// With fullValidate false, the method only checks that the location is non-blank, which is
        /// what CanMoveToNextPage relies on. With it true, the method also checks that the folder
        /// exists and that the generated files are present, showing a message box for each failure.
        /// </summary>
        private bool IsValid(bool fullValidate)
        {
            var valid = false;
            try
            {
                valid = !string.IsNullOrWhiteSpace(_generatedCodeLocation);
                if (fullValidate)
                {
                    // Directory.Exists returns false for a null or blank path, so replacing the
                    // earlier result loses nothing.
                    valid = Directory.Exists(_generatedCodeLocation);
                    if (!valid)
                    {
                        WpfMessageBoxHelper.Show("The Generated Code Location folder does not exist - you must provide a valid path", "Input required", MessageBoxButtonEnum.OK,
                            MessageBoxImageEnum.Error);
                    }
                    if (valid)
                    {
                        // This checks the path held in ProjectProperties, while the existence
                        // check above used the page field.
                        var allgenerated = DataAccess.IsProjectGenerated(ProjectProperties.GeneratedCodeLocation);
                        if (allgenerated == false)
                        {
                            WpfMessageBoxHelper.Show("Some required generated code files do not exist - be sure to click the Generate Assemblies button before proceeding", "Cannot proceed", MessageBoxButtonEnum.OK,
                                MessageBoxImageEnum.Error);
                            valid = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown by the checks or the message boxes counts as invalid.
                valid = false;

                // Notify the user something went wrong
                WpfMessageBoxHelper.Show(ex.Message, "Error", MessageBoxButtonEnum.OK,
                    MessageBoxImageEnum.Error);
            }
            return valid;
        }

        public override string DisplayName
        {
            get { return "Generate Code"; }
        }

        /// <summary>
        /// Returns the page itself. The setter ignores its value and only raises a change
        /// notification for ViewModel.
        /// </summary>
        public GenerateCodePageViewModel ViewModel
        {
            get { return this; }
            set { RaisePropertyChanged(() => ViewModel); }
        }

        public string GeneratedCodeLocation
        {
            get
            {
                return _generatedCodeLocation;
            }
            set
            {
                _generatedCodeLocation = value;
                RaisePropertyChanged(() => GeneratedCodeLocation);
            }
        }

        /// <summary>
        /// Casts the owning wizard, so this page works only inside a DbConfigWizardViewModel. Any
        /// other wizard type throws InvalidCastException on the first read.
        /// </summary>
        public ProjectProperties ProjectProperties => ((DbConfigWizardViewModel)WizardVm).ProjectProperties;
        
        public RelayCommand SelectGeneratedCodeLocationCommand { get; set; }

        public RelayCommand GenerateAssemblyCommand { get; set; }
    }
}
