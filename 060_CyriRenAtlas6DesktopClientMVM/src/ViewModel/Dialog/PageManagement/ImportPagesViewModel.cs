/*
 * Copies pages and contents picked in two wizard steps from a source project into an existing
 * target project. The constructor opens the page step, whose callback opens the contents step, and
 * the last callback hands the selection to CopyPagesIntoProject with the target workspace, the
 * target project, a query-saving delegate and the completion callback.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.DesktopClient.MVM.AddInImpl;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement
{
    public class ImportPagesViewModel : WizardViewModelBase
    {
        private readonly AddInCore _addInCore;
        private readonly Project _targetProject;
        private readonly Action<IWorkspace, Project> _onCompletedCallback;

        private IWorkspace _targetProjectWorkspace;


        public ImportPagesViewModel(IAtlasController atlas, AddInCore addInCore, Project sourceProject, IWorkspace targetProjectWorkspace, Project targetProject, Action<IWorkspace, Project> onCompletedCallback, Action<IWorkspace, Project> saveProject) : base(atlas, sourceProject, saveProject)
        {
            _targetProjectWorkspace = targetProjectWorkspace;
            _addInCore = addInCore;
            _targetProject = targetProject;
            _onCompletedCallback = onCompletedCallback;
            ShowPagesToCopyWizard("Pages to import...", OnPagesSelectedCallback);
        }

        private void OnPagesSelectedCallback(IList<NodeViewModel> nodeViewModels)
        {
            ShowContentsToCopyWizard(nodeViewModels, OnContentsSelectedCallback);
        }

        private void OnContentsSelectedCallback(IList<NodeViewModel> nodeViewModels)
        {
            CopyPagesIntoProject(nodeViewModels, _targetProjectWorkspace, _targetProject, SaveQuery, _onCompletedCallback);
        }

        /// <summary>
        /// Binds the base SaveQuery to _targetProject, so each query saved while copying goes into
        /// the target rather than the source project.
        /// </summary>
        private void SaveQuery(string id, ClientQuery clientQuery)
        {
            SaveQuery(id, clientQuery, _targetProject);
        }
    }
}
