/*
 * Runs a wizard that duplicates one page. The constructor takes the target project from
 * ObjectCopier.Clone of the source, clones the page, and opens the contents-to-copy wizard for
 * that single page. When the user picks nodes, they are copied into the target project in the
 * workspace given at construction. Queries are saved against that target, and the completion
 * callback is passed on to the copy step.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement
{
	public class DuplicatePageViewModel : WizardViewModelBase
	{
		private readonly Action<IWorkspace, Project> _onCompletedCallback;
		private readonly Project _targetProject;
		private IWorkspace _targetProjectWorkspace;

		public DuplicatePageViewModel(IAtlasController atlas, IWorkspace projectWorkspace, Project sourceProject, Page pageToDuplicate, Action<IWorkspace, Project> onCompletedCallback, Action<IWorkspace, Project> saveProject) :
			base(atlas, sourceProject, saveProject)
		{
			_targetProjectWorkspace = projectWorkspace;
			_onCompletedCallback = onCompletedCallback;
			_targetProject = ObjectCopier.Clone(SourceProject);

			pageToDuplicate = ClonePage(pageToDuplicate);
			ShowContentsToCopyWizard(new List<Page> { pageToDuplicate }, OnContentsSelectedCallback, "Duplicate selected contents...");
		}

		private void OnContentsSelectedCallback(IList<NodeViewModel> nodeViewModels)
		{
			CopyPagesIntoProject(nodeViewModels, _targetProjectWorkspace, _targetProject, SaveQuery, _onCompletedCallback);
		}

		private void SaveQuery(string id, ClientQuery clientQuery)
		{
			SaveQuery(id, clientQuery, _targetProject);
		}

		/// <summary>
		/// Content ids gathered from the pages are used by both steps, so upload and batch-task
		/// nodes are generated after the page nodes and from the same ids.
		/// </summary>
		protected override IEnumerable<NodeViewModel> GenerateNodeViewModels(IList<Page> pagesToCopy)
		{
			var nodeViewModels = new List<NodeViewModel>();
			var copiedContentIds = GetContentIds(pagesToCopy);

			GenerateNodesForPages(pagesToCopy, nodeViewModels, copiedContentIds);
			GenerateNodesForUploadAndBatchTask(nodeViewModels, copiedContentIds);
			return nodeViewModels;
		}
	}
}
