/*
 * Wraps an IWorkspace for display, copying its Title once at construction and tracking IsActive
 * with change notification. CreateSample sets only a title and leaves Workspace null, so
 * PresentationsCount must not be read on such an instance.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.CommonClient;
using System.Linq;

namespace CyriRen.Atlas6.DesktopClient.MVM.AddInImpl
{
    public class WorkspaceViewModel : ViewModelBase
    {
        private ISimpleIoc Ioc { get; set; }

        private bool _isActive;

        public WorkspaceViewModel(IWorkspace workspace, ISimpleIoc ioc)
        {
            this.Ioc = ioc;
            this.Workspace = workspace;
            Title = Workspace.Title;
        }

        private WorkspaceViewModel()
        {
        }

        public IWorkspace Workspace { get; private set; }

        public string Title { get; set; }

        /// <summary>
        /// Counted anew on every read by enumerating the workspace's presentation file list.
        /// </summary>
        public int PresentationsCount => Workspace.GetPresentationFileList().Count();

        public static WorkspaceViewModel CreateSample(string title)
        {
            return new WorkspaceViewModel {Title = title};
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { Set(() => IsActive, ref _isActive, value); }
        }
    }
}
