/*
 * Builds a new project from pages and contents picked in two wizard steps, then saves it to a
 * folder picked in a save dialog. The constructor opens the page step, whose callback opens the
 * contents step, whose callback asks for the file, fills the project from the node list and closes
 * the view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement
{
    public class ExportPagesViewModel : WizardViewModelBase
    {
        private readonly IAddInView _addInView;
        public Action<Project, string> SaveProjectPath { get; set; }

        public ExportPagesViewModel(IAtlasController atlas, IAddInView addInView, Project sourceProject, Action<IWorkspace, Project> saveProject, Action<Project, string> saveProjectPath) : base(atlas, sourceProject, saveProject)
        {
            SaveProjectPath = saveProjectPath;
            _addInView = addInView;
            ShowPagesToCopyWizard("Pages to export...", OnPagesSelectedCallback);
        }

        private void OnPagesSelectedCallback(IList<NodeViewModel> nodeViewModels)
        {
            ShowContentsToCopyWizard(nodeViewModels, OnContentsSelectedCallback);
        }

        private void OnContentsSelectedCallback(IList<NodeViewModel> nodeViewModels)
        {
            // A null result means no file was chosen, so nothing is built or saved and
            // OnCloseRequest is not called.
            var file = _addInView.ShowSaveDialog("Save File As", "Atlas 6 Projects (*.atlas6proj)|*.atlas6proj");
            if (file != null)
            {
                // For a chosen file Sales.atlas6proj the project is named Sales, and its type is
                // copied from the source project.
                Project project = new Project {Name = Path.GetFileNameWithoutExtension(file.Name), ProjectType=SourceProject.ProjectType};
                IList<Page> pages = GetPages(nodeViewModels);
                IList<ClientQuery> reports = GetReportQueries(nodeViewModels);
                project.Pages.AddRange(pages);

                IList<UploadQuery> uploads;
                IList<ClientQuery> imports;
                IList<BatchTask> batchTasks;
                IList<DocumentParameter> parameters;
                
                // The helper fills all four lists from the same node list that the report queries
                // came from.
                ExtractContentsFromNodeList(nodeViewModels, out uploads, out imports, out batchTasks, out parameters);

                SaveContentsIntoProject(project, reports, uploads, imports, batchTasks, parameters);

                // Only the folder goes to SaveProjectPath, and the file's stem lives on as the
                // project name.
                var theProjectPath = file.DirectoryName;
                SaveProjectPath(project, theProjectPath);
                OnCloseRequest();
            }
        }
    }
}
