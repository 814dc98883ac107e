/*
 * Adds an Atlas project file to the database connection settings inherited from
 * ServiceConfigDataViewModel. The select command asks for an open-file dialog through the
 * MvvmLight messenger. The chosen file is accepted only if its project properties point to
 * generated code; otherwise the user is told and the project name is cleared. The Service getter
 * combines the server, database and project into a new DbService. Validity adds one rule to the
 * base rules: the project path must exist on disk.
 */
using System.IO;
using System.Windows;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Designer.DB.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using FileIO = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.FileIO;
using DialogFilter = CyriRen.Atlas6.ManagementStudio.Shared.FileDialogSettings;
using ServiceType = CyriRen.Atlas6.Common.PCL.ServiceType.Service;
using DbService = CyriRen.Atlas6.Common.PCL.ServiceType.DbService;


namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public class ServiceConfigDBViewModel : CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig.ServiceConfigDataViewModel, IServiceConfigDBViewModel
    {
        public ServiceConfigDBViewModel(IServiceConfigDB serviceConfig, ServiceViewModel serviceViewModel = null)
            : base(serviceConfig, serviceViewModel)
        {
            ServiceConfig = serviceConfig;
            // The command has no can-execute condition, so the dialog can be requested at any
            // time.
            SelectAtlasProjectFileCommand = new RelayCommand(OnSelectAtlasProjectLocation);
        }

        public IServiceConfigDB ServiceConfig { get; private set; }
        public RelayCommand SelectAtlasProjectFileCommand { get; set; }

        public override ServiceType Service
        {
            get
            {
                var service = new DbService();
                service.BackendServerName = DBServerName;
                service.BackendDatabaseName = DatabaseName;
                service.AtlasProjectName = AtlasProjectName;
                return service;
            }
        }

        public void AssignFrom(IServiceConfigDBViewModel assignFrom)
        {
            base.AssignFrom(assignFrom);
            AtlasProjectName = assignFrom.AtlasProjectName;
        }

        public override bool IsServiceDetailsValid
        {
            get
            {
                // File.Exists runs on every evaluation, so a project file deleted after selection
                // makes the details invalid. The empty check before it skips the disk call when
                // the name is blank.
                return base.IsServiceDetailsValid && !string.IsNullOrEmpty(AtlasProjectName) && File.Exists(AtlasProjectName);
            }
        }

        public string AtlasProjectName
        {
            get { return ServiceConfig.AtlasProjectName; }
            set
            {
                ServiceConfig.AtlasProjectName = value;
                RaisePropertyChanged(() => AtlasProjectName);
            }
        }

        private void OnSelectAtlasProjectLocation()
        {
            var path = ServiceConfig.AtlasProjectName;
            // A blank stored path leaves the initial directory null. Otherwise the dialog starts
            // in the folder of the current project, so C:\Proj\a.atlasproj gives C:\Proj.
            var directory = string.IsNullOrWhiteSpace(path) ? null : Path.GetDirectoryName(path);

            var dialogFilter = new DialogFilter
            {
                Title = "Open Atlas project file",
                DefaultExt = ".atlasproj",
                InitialDirectory = directory,
                CheckFileExists = false,
                CheckPathExists = true,
                Filter = "Atlas project files (.atlasproj)|*.atlasproj"
            };

            // The settings and the callback travel together in the message to whichever receiver
            // is registered for the ShowOpenFileDialog token. The callback reads FileName from the
            // DialogFilter it receives as the chosen file.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                new AtlasNotificationMessageAction<DialogFilter, DialogFilter>(dialogFilter, null, OnAtlasProjectLocationSelected),
                Constants.MessageToken.ShowOpenFileDialog);
        }

        private void OnAtlasProjectLocationSelected(DialogFilter settings)
        {
            // The chosen file is loaded to read its GeneratedCodeLocation, and
            // DataAccess.IsProjectGenerated decides from that location whether the project can be
            // used.
            if (DataAccess.IsProjectGenerated(FileIO.LoadProjectProperties(settings.FileName).GeneratedCodeLocation))
            {
                AtlasProjectName = settings.FileName;
            }
            else
            {
                WpfMessageBoxHelper.Show("Please generate the assemblies for the Atlas Project before selecting it.", null, MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information, null);
                // The name is cleared rather than left at an earlier choice, so
                // IsServiceDetailsValid stays false until a generated project is picked.
                AtlasProjectName = null;
            }
        }
    }
}
