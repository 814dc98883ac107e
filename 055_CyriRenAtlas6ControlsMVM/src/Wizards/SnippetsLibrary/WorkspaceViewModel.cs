/*
 * Wraps a workspace for display, copying its title once at construction; Title raises no change
 * notification.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    public class WorkspaceViewModel: ViewModelBase
    {
        public IWorkspace Workspace { get; set; }
        public string Title { get; set; }

        public WorkspaceViewModel(IWorkspace workspace)
        {
            Workspace = workspace;

            // A null workspace leaves Title null, so the sample factory sets Title itself
            // afterwards; later changes to the workspace title are not reflected here.
            if (Workspace != null)
            {
                Title = Workspace.Title;
            }
        }

        public static WorkspaceViewModel CreateSample(string workspace)
        {
            return new WorkspaceViewModel(null)
                       {
                           Title = workspace,
                       };
        }
    }
}
