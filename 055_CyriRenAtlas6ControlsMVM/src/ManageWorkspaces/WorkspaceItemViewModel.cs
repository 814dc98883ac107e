/*
 * Wraps one IWorkspace as a row in the workspace management list, caching its title and counts.
 * Edits to Title and the delete and duplicate commands all go through the Parent view model, which
 * must be set before any of them is used.
 */
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.ManageWorkspaces
{
    public class WorkspaceItemViewModel : ViewModelBase
    {
        private string _title;

        public WorkspaceItemViewModel(IWorkspace workspace)
        {  
            Workspace = workspace;
            // The title is copied once. After a rename the parent rebuilds all rows rather than
            // updating this one.
            _title = workspace.Title;
        }

        private WorkspaceItemViewModel()
        {
        }

        public int NumPresentations { get; set; }

        public int NumSnippets { get; set; }

        public ManageWorkspacesViewModel Parent { get; set; }

        public string Title
        {
            get
            {                
                return _title;
            }
            set
            {
                // The new value is kept only if the parent's rename succeeds. The notification is
                // raised either way, so a bound editor shows the stored title again after a
                // refusal.
                if (Parent.OnRenameWorkspace(this, value))
                {
                    _title = value;
                }
                
                RaisePropertyChanged(() => Title);
            }
        }

        public IWorkspace Workspace { get; private set; }

        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand(
                    () => Parent.OnDeleteWorkspace(this),
                    () => Parent != null && Parent.CanDeleteWorkspace(this)
                );
            }
        }

        public RelayCommand DuplicateCommand
        {
            get
            {
                return new RelayCommand(
                    () => Parent.OnDuplicateWorkspace(this),
                    () => Parent != null
                );
            }
        }

        public static WorkspaceItemViewModel CreateSample(string title, int numSnippets, int numPresentations)
        {
            // The argument order matters: Sample passes ('Local', 12, 34), which gives 12 snippets
            // and 34 presentations.
            return new WorkspaceItemViewModel {
                _title = title,
                NumPresentations = numPresentations,
                NumSnippets = numSnippets
            };
        }
    }
}
