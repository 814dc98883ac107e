/*
 * Backs the workspace management dialog: it lists the workspaces that Atlas.IO loads and lets the
 * user create, rename, duplicate and delete them. Update, from IUpdateListener, must run first,
 * because it loads the list and sets the root folder that the browse command needs. Each change
 * goes through Atlas.IO; OnWorkspaceChanged then sets IsWorkspacesChanged and rebuilds every row,
 * so the old WorkspaceItemViewModel objects are replaced and the selection is found again by
 * title. Rows call back into this class through their Parent for rename, delete and duplicate, and
 * CloseCommand raises CloseRequest for the host.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.ManageWorkspaces
{
    public class ManageWorkspacesViewModel : ViewModelBase, IUpdateListener, IViewModelDialog
    {
        /// <summary>
        /// LoadWorkspaces rebuilds the rows in place and never replaces this instance, so bindings
        /// to Workspaces stay attached.
        /// </summary>
        private readonly ObservableCollection<WorkspaceItemViewModel> _workspaces = new ObservableCollection<WorkspaceItemViewModel>();
        private string _newWorkspaceTitle;

        private DirectoryInfo _rootDir;
        private WorkspaceItemViewModel _selectedWorkspace;
        /// <summary>
        /// Static, so all instances share it and every constructor refills it. It holds the invalid
        /// path characters followed by the invalid file-name characters; the duplicates make no
        /// difference to IndexOfAny.
        /// </summary>
        private static char[] InvalidTitleCharacters;

        /// <param name="activeWorkspace">Must not be null</param>
        public ManageWorkspacesViewModel(IAtlasController atlas, IWorkspace activeWorkspace)
        {
            ActiveWorkspace = activeWorkspace;
            Atlas = atlas;
            InvalidTitleCharacters = System.IO.Path.GetInvalidPathChars().Concat(System.IO.Path.GetInvalidFileNameChars()).ToArray();
        }

        public ShowDialogParameter CreateDialogParameter()
        {
            // Sets a minimum size of 500 by 450, a maximum height of 800 with null for the maximum
            // width, and a starting width of 500.
            var param = new ShowDialogParameter(this)
                            .SetTitle("MANAGE WORKSPACES")
                            .SetMinSize(500, 450)
                            .SetMaxSize(null, 800)
                            .SetWidth(500);

            return param;
        }

        private IAtlasController Atlas { get; set; }
        public string NewWorkspaceTitle
        {
            // Never returns null. That way IsValidWorkspaceTitle, which calls IndexOfAny before
            // its emptiness check, and the Equals calls in NewWorkspaceCommand always get a
            // string.
            get { return _newWorkspaceTitle ?? String.Empty; }
            set { Set(() => NewWorkspaceTitle, ref _newWorkspaceTitle, value); }
        }

        public static ManageWorkspacesViewModel Sample
        {
            get
            {
                try
                {
                    // Design-time data: the null controller and workspace are only stored. The
                    // sample rows have no Workspace or Parent, so their delete and duplicate
                    // commands stay disabled.
                    var ret = new ManageWorkspacesViewModel(null, null)
                    {
                        Workspaces = {
                            WorkspaceItemViewModel.CreateSample("Local",12,34),
                            WorkspaceItemViewModel.CreateSample("Production",5,6),
                            WorkspaceItemViewModel.CreateSample("Development",7,8)
                        }
                    };
                    return ret;
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        /// <summary>
        /// List of <see cref="IWorkspace"/> in the user's documents folder
        /// </summary>
        public ObservableCollection<WorkspaceItemViewModel> Workspaces
        {
            get { return _workspaces; }
        }

        /// <summary>
        /// Indicates whether the list of workspaces (NOT the workspace contents) has changed
        /// </summary>
        public bool IsWorkspacesChanged { get; set; }

        /// <summary>
        /// A new RelayCommand is built on each read. It is enabled only after LoadWorkspaces has
        /// set _rootDir, and only while that folder exists.
        /// </summary>
        public RelayCommand BrowseWorkspacesRootCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    BrowseToPath(_rootDir.FullName);
                }, () => _rootDir != null && _rootDir.Exists);
            }
        }


        public RelayCommand CloseCommand
        {
            get { return new RelayCommand(OnCloseRequest); }
        }

        public RelayCommand NewWorkspaceCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    CreateNewWorkspace(NewWorkspaceTitle);
                    // Clearing the box also disables the command until a new title is typed.
                    NewWorkspaceTitle = String.Empty;
                }, () =>
                {
                    // Enabled when the title is non-empty, has no invalid path or file-name
                    // characters, and differs by ordinal comparison from every listed title. For
                    // example, with 'Local' listed, 'Local' is refused but 'local' passes this
                    // check.
                    return IsValidWorkspaceTitle(NewWorkspaceTitle)
                            && Workspaces.All(ws => !ws.Title.Equals(NewWorkspaceTitle));
                });
            }
        }

        #region Interface implementations

        public void Update()
        {
            LoadWorkspaces();
        }

        public event Action CloseRequest;

        #endregion

        private static void BrowseToPath(string path)
        {
            System.Diagnostics.Process.Start(path);
        }

        public void OnDeleteWorkspace(WorkspaceItemViewModel workspace)
        {
            // Same rule as CanDeleteWorkspace, checked again here before the user is asked.
            if (Workspaces.Count == 1)
            {
                Atlas.View.ShowErrorMessage("Cannot delete the only workspace");
                return;
            }

            var msg = new StringBuilder();
            msg.AppendLine(String.Format("Are you sure you want to delete '{0}'?", workspace.Title));
            msg.AppendLine();
            msg.AppendLine("Workspace details:");
            msg.AppendLine(String.Format(" - Number of presentations: {0}", workspace.NumPresentations));
            msg.AppendLine(String.Format(" - Number of snippets: {0}", workspace.NumSnippets));
            msg.AppendLine();
            msg.AppendLine("This workspace will be deleted immediately.");
            msg.AppendLine("You can't undo this action.");

            var result = Atlas.View.ShowMessage(
                msg.ToString(),
                "Deleting workspace",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // Only an explicit Yes deletes; any other result leaves the workspace untouched.
            if (result == MessageBoxResult.Yes)
            {
                var ws = workspace.Workspace;
                try
                {
                    Atlas.IO.DeleteWorkspace(ws);
                    // The list is reloaded only after a successful delete; on failure it is left
                    // as it was.
                    OnWorkspaceChanged();
                }
                catch (UnauthorizedAccessException ex)
                {
                    // UnauthorizedAccessException is caught before the general handler, so locked
                    // or read-only files get their own message.
                    var err = new StringBuilder();
                    err.AppendLine("Failed to delete workspace.");
                    err.AppendLine("One or more files may be in-use, or is read-only");
                    Atlas.View.ShowErrorMessage(err.ToString(), ex);
                }
                catch (Exception ex)
                {
                    Atlas.View.ShowErrorMessage("Failed to delete workspace", ex);
                }
            }
        }

        public void OnDuplicateWorkspace(WorkspaceItemViewModel workspace)
        {
            try
            {
                var duplicate = Atlas.IO.DuplicateWorkspace(workspace.Workspace);
                OnWorkspaceChanged();
                // The reload replaced every row, so the new copy is found by the title Atlas.IO
                // gave it. The selection becomes null if no row has exactly that title.
                SelectedWorkspace = Workspaces.FirstOrDefault(item => item.Title == duplicate.Title);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to duplicate workspace", ex);
            }
        }

        /// <summary>
        /// Renames a workspace with the <paramref name="newTitle"/>.
        /// </summary>
        /// <param name="workspace"></param>
        /// <param name="newTitle"></param>
        /// <returns>True if the workspace was successfully renamed, otherwise false.</returns>
        public bool OnRenameWorkspace(WorkspaceItemViewModel workspace, string newTitle)
        {
            try
            {

                // A title equal to the current one ignoring case, such as 'Local' to 'LOCAL',
                // counts as no change. Nothing is renamed, and returning false makes the row's
                // Title setter keep its old value.
                if (workspace.Workspace.Title.Equals(newTitle, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                if (!IsValidWorkspaceTitle(newTitle))
                {
                    Atlas.View.ShowErrorMessage(String.Format("'{0}' is an invalid workspace title", newTitle));
                    return false;
                }
                
                //Checks with the user first if they are sure they want to rename the *currently open* workspace if thats 
                //what the user is trying to do.
                bool shouldShowErrorWarning = false;

                // ActiveWorkspace must be set. The active workspace is matched by title, ignoring
                // case.
                if (workspace.Title.Equals(ActiveWorkspace.Title, StringComparison.InvariantCultureIgnoreCase))
                {
                    StringBuilder renameActiveWorkspaceWarningMessage = new StringBuilder();
                    renameActiveWorkspaceWarningMessage.AppendLine(String.Format("You are about to rename the active workspace '{0}'", workspace.Title));
                    renameActiveWorkspaceWarningMessage.AppendLine("Any unsaved changes will be lost.");
                    renameActiveWorkspaceWarningMessage.AppendLine("Are you sure you want to continue?");

                    // The flag becomes true once the warning is shown, and only a Yes answer
                    // clears it. So No, or closing the box, skips the rename and returns false.
                    shouldShowErrorWarning = true;

                    var result = Atlas.View.ShowMessage(
                    renameActiveWorkspaceWarningMessage.ToString(),
                    "Renaming active workspace",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        shouldShowErrorWarning = false;
                    }
                }

                if (!shouldShowErrorWarning)
                {
                    var ws = workspace.Workspace;

                    Atlas.IO.RenameWorkspace(ws, newTitle);
                    OnWorkspaceChanged();
                    // Reselects by the exact new title, because the reload replaced the row that
                    // was edited.
                    SelectedWorkspace = Workspaces.FirstOrDefault(item => item.Title == newTitle);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any failure from the checks, the dialog or Atlas.IO is reported here, and the
                // method falls through to return false.
                Atlas.View.ShowErrorMessage("Failed to rename workspace", ex);
            }

            return false;
        }

        private static bool IsValidWorkspaceTitle(string title)
        {
            // The title must not be null, because IndexOfAny runs before the IsNullOrEmpty check.
            return title.IndexOfAny(InvalidTitleCharacters) < 0 &&
                    !string.IsNullOrEmpty(title);
        }

        private void CreateNewWorkspace(string title)
        {
            try
            {
                Atlas.IO.CreateWorkspace(title);
                OnWorkspaceChanged();
                SelectedWorkspace = Workspaces.FirstOrDefault(ws => ws.Title == title);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to create new workspace", ex);
            }
        }

        private void LoadWorkspaces()
        {
            // Refreshed on every load, so the browse command's enabled state follows the current
            // root folder.
            _rootDir = Atlas.IO.GetWorkspaceRootDirectory();

            // Cleared before the try block. A failed load therefore leaves the list empty, or
            // holding only the rows added before the error.
            Workspaces.Clear();
            try
            {
                var workspaces = Atlas.IO.LoadWorkspaces();
                // Rows are sorted by title with the default string comparer.
                foreach (var ws in workspaces.OrderBy(item => item.Title))
                {
                    // Parent lets the row's Title setter and its commands call back into this view
                    // model.
                    var item = new WorkspaceItemViewModel(ws) {Parent = this};
                    Workspaces.Add(item);

                    // The counts are set after the row is added, and each needs a full enumeration
                    // of the workspace's snippets or presentations.
                    item.NumSnippets = ws.GetSnippets().Count();
                    item.NumPresentations = ws.GetPresentations().Count();
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Unexpeted exception while loading workspaces", ex);
            }
        }

        private IWorkspace ActiveWorkspace { get; set; }

        public WorkspaceItemViewModel SelectedWorkspace
        {
            get { return _selectedWorkspace; }
            set { Set(() => SelectedWorkspace, ref _selectedWorkspace, value); }
        }

        private void OnCloseRequest()
        {
            // Copying the delegate to a local means the null check and the call use the same
            // delegate.
            var handler = CloseRequest;
            if (handler != null)
                handler();
        }

        private void OnWorkspaceChanged()
        {
            // IsWorkspacesChanged is set here, and nothing in this class resets it.
            IsWorkspacesChanged = true;
            LoadWorkspaces();
        }

        public bool CanDeleteWorkspace(WorkspaceItemViewModel workspace)
        {
            // Depends only on the list size; which row is asked about makes no difference.
            return Workspaces.Count > 1;
        }

    }
}
