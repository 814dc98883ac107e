/*
 * Receives the workspace and project passed to OnProjectSelected and exposes a source workspace
 * and project.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement
{
    public interface IProjectListingCallback
    {
        void OnProjectSelected(IWorkspace projectWorkspace, Project selectedProject);
        IWorkspace SourceWorkspace { get; }
        Project SourceProject { get; }
    }
}
