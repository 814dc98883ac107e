/*
 * Keeps the list of workspaces and the current selection. User selections, through the property or
 * LoadWorkspaceCommand, are forwarded to Main.OnSelectedWorkspaceChanged. Main can set the
 * selection without being called back by passing false to SetSelectedWorkspace. IWorkspace
 * instances are matched to entries by Title with String.Equals, which is ordinal and
 * case-sensitive, so every entry needs a non-null Title.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.DesktopClient.MVM.AddInImpl;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class WorkspacesNavigationViewModel : ViewModelBase
    {
        public WorkspacesNavigationViewModel(MainViewModel main)
        {
            Main = main;
        }

        /// <summary>
        /// Readonly reference whose contents can still change. The Sample initializer adds items
        /// into this same instance.
        /// </summary>
        private readonly ObservableCollection<WorkspaceViewModel> _workSpaces = new ObservableCollection<WorkspaceViewModel>();

        private WorkspaceViewModel _selectedWorkspace;

        public ObservableCollection<WorkspaceViewModel> WorkSpaces
        {
            get
            {
                return _workSpaces;
            }
        }

        private WorkspacesNavigationViewModel()
        {
        }

        public MainViewModel Main { get; set; }

        public WorkspaceViewModel SelectedWorkspace
        {
            get { return _selectedWorkspace; }
            // The setter always forwards a changed selection to Main.
            set { SetSelectedWorkspace(value, true); }
        }

        public void SetSelectedWorkspace(WorkspaceViewModel value, bool isUpdateMain)
        {
            // Set returns false for the same reference, so reselecting the current workspace does
            // not call Main. Main must be non-null when isUpdateMain is true, and it is null in
            // the sample instance.
            if (Set(() => SelectedWorkspace, ref _selectedWorkspace, value))
            {
                if (isUpdateMain)
                {
                    Main.OnSelectedWorkspaceChanged(value);
                }
            }
        }

        public static WorkspacesNavigationViewModel Sample
        {
            get
            {
                try
                {
                    // The collection initializer calls Add on the existing WorkSpaces collection
                    // rather than assigning a new one.
                    return new WorkspacesNavigationViewModel()
                    {
                        WorkSpaces =
                        {
                            WorkspaceViewModel.CreateSample("Production"),
                            WorkspaceViewModel.CreateSample("Development"),
                            WorkspaceViewModel.CreateSample("Customers"),
                            WorkspaceViewModel.CreateSample("Sales")
                        }
                    };
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public RelayCommand<WorkspaceViewModel> LoadWorkspaceCommand
        {
            get
            {
                // The can-execute check rejects null, so the command never clears the selection.
                // Selection goes through the property, so Main is notified.
                return new RelayCommand<WorkspaceViewModel>((workspace) =>
                    {
                        SelectedWorkspace = workspace;
                    }
                , (workspace) =>
                {
                    return workspace != null;
                });
            }
        }

        /// <summary>
        /// Goes through the SelectedWorkspace setter, so Main is notified when the result differs.
        /// If the list is empty and nothing was selected, the selection stays null. The workspace
        /// argument must be non-null.
        /// </summary>
        public void SetSelectedWorkspace(IWorkspace workspace)
        {
            //Set selected workspace.  If no workspace found, keep previous selected workspace, if any, or select first if no previous workspace selected.
            SelectedWorkspace = WorkSpaces.FirstOrDefault(w => w.Title.Equals(workspace.Title)) ?? SelectedWorkspace ?? WorkSpaces.FirstOrDefault();
        }

        /// <summary>
        /// Same title match as above, but the selection is left unchanged. Returns null when no
        /// entry matches.
        /// </summary>
        public WorkspaceViewModel GetWorkspace(IWorkspace workspace)
        {
            return WorkSpaces.FirstOrDefault(ws => ws.Title.Equals(workspace.Title));
        }
    }
}
