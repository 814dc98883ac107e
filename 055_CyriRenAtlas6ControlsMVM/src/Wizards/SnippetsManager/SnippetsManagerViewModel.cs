/*
 * Drives the snippets manager by putting panels onto one shared Navigation stack: the directory
 * selector, a folder list, the edit, share and move/copy panels, and the import and save wizards.
 * Child panels get this object as their callback and report back through the interface methods,
 * which save the snippet into a workspace and then navigate or close. Most screen changes run in
 * the same order: clear forward history, push the panel, then make it active. Every save path
 * turns a directory named like its workspace into an empty directory name, so the top-level folder
 * saves at the workspace root.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using System.IO;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    /// <summary>
    /// Workspace stays null until ShowDirectorySelector runs, so the import and move/copy callbacks
    /// that read it depend on that call having happened first.
    /// </summary>
    public class SnippetsManagerViewModel : ViewModelBase, ISnippetFolderGroupCallback, IImportSnippetWizardCallback, INavigation, ISnippetsDirectorySelectorCallback, ISnippetNode2Callback, IMoveCopySnippetWizardCallback, IViewModelDialog, ISaveSnippetWizardCallback
    {
        #region Properties

        public IAtlasController Atlas
        {
            get;
            set;
        }

        public IWorkspace Workspace
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public SnippetsManagerViewModel(IAtlasController atlas)
        {
            Atlas = atlas;
            Navigation = new CyriRen.Atlas6.Controls.MVM.Common.Navigation();
        }

        /// <summary>
        /// Clearing forward history before the push drops panels the user backed out of, so Forward
        /// cannot return to a panel from an older flow.
        /// </summary>
        public void ShowDirectorySelector(IWorkspace workspace)
        {
            Workspace = workspace;
            var directorySelector = new SnippetsDirectorySelectorViewModel(Atlas, this, workspace);
            Navigation.ClearForwardHistory();
            Navigation.Push(directorySelector);
            Navigation.SetActive(directorySelector, true);
        }

        #endregion

        #region Navigation

        public Navigation Navigation
        {
            get;
            set;
        }

        #endregion Navigation

        #region Commands

        public SnippetNode2 SelectedSnippet
        {
            get;
            set;
        }

        public GalaSoft.MvvmLight.Command.RelayCommand LoadSnippetCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(
                () =>
                {
                },
                () =>
                {
                    return false;
                });
            }
        }

        #endregion

        #region Sample data

        /// <summary>
        /// Design-time instance: the real selector pushed by ShowDirectorySelector(null) is cleared
        /// and replaced by the selector's own sample panel.
        /// </summary>
        public static SnippetsManagerViewModel Sample
        {
            get
            {
                var viewModel = new SnippetsManagerViewModel(null);
                viewModel.ShowDirectorySelector(null);
                viewModel.Navigation.Clear();
                var panel = SnippetsDirectorySelectorViewModel.Sample;
                viewModel.Navigation.Push(panel);
                viewModel.Navigation.SetActive(panel, true);
                
                return viewModel;
            }
        }

        #endregion

        #region ISnippetNode2Callback Members

        /// <summary>
        /// The wizard gets the shared Navigation and drives its own panels, then reports back
        /// through OnImportCompleted.
        /// </summary>
        public void OnImportSnippet()
        {
            var importWizard = new ImportSnippetWizard(Atlas, Workspace, Navigation, this);
            importWizard.ShowImport();
        }

        /// <summary>
        /// Passing the shared BackCommand lets the folder list return to whatever panel was active
        /// before it.
        /// </summary>
        public void ShowSnippetsFolder(IWorkspace workspace, DirNode directory)
        {
            var folderViewModel = new SnippetsListManagerViewModel(Atlas, workspace, directory, this)
            {
                BackCommand = Navigation.BackCommand
            };
            Navigation.ClearForwardHistory();
            Navigation.Push(folderViewModel);
            Navigation.SetActive(folderViewModel, true);
        }

        /// <summary>
        /// The wizard reports through IMoveCopySnippetWizardCallback; OnMoveCompleted then pops
        /// back to the panel that opened it.
        /// </summary>
        void ISnippetNode2Callback.OnMoveCopySnippet(SnippetNode snippet)
        {
            var wizard = new MoveCopySnippetWizard(Atlas, Workspace, snippet, this);
            
            Navigation.ClearForwardHistory();
            Navigation.Push(wizard);
            Navigation.SetActive(wizard, true);
        }

        public bool AreSnippetOperationsEnabled
        {
            get
            {
                return true;
            }
        }
        #endregion


        void ISnippetNode2Callback.OnManageSnippetConnection(SnippetNode snippet)
        {
            SnippetOperations.ManageSnippetConnections(Atlas, snippet);
        }

        void ISnippetNode2Callback.OnEditSnippet(SnippetNode snippet)
        {
            // The callback runs with the edited snippet and saves it under the node's original
            // title and directory, so editing never renames or moves it.
            SnippetMetaDataContainerViewModel viewModel = new SnippetMetaDataContainerViewModel(Atlas, snippet.Snippet, (AtlasSnippet edited) =>
            {
                string workspaceName = snippet.Workspace;
                string dirName = snippet.DirectoryName;
                // Example: a snippet in workspace "Sales" whose directory is also "Sales" sits in
                // the top-level folder, so dirName becomes "" and it saves at the workspace root.
                if (dirName.Equals(workspaceName)) { dirName = string.Empty; }
                // Workspace lookup ignores case; Find returns null when no title matches, and
                // like the SnippetOperations path this one reports that instead of saving.
                IWorkspace workspace = Atlas.Workspaces.Find(ws => ws.Title.Equals(workspaceName, StringComparison.InvariantCultureIgnoreCase));
                if (workspace == null)
                {
                    Atlas.ShowErrorMessage("Failed to save snippet", new InvalidOperationException(string.Format("Snippet's workspace '{0}' not found", workspaceName)));
                    return;
                }
                workspace.SaveSnippet(edited, dirName, snippet.Title, true);
            });
            viewModel.BackCommand = this.Navigation.BackCommand;
            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(viewModel);
            this.Navigation.SetActive(viewModel, true);
        }

        void ISnippetNode2Callback.OnShareSnippet(SnippetNode snippet)
        {
            // When sharing finishes, a fresh directory selector for the current Workspace is
            // pushed rather than popping back to this panel.
            var viewModel = new ShareSnippetViewModel(Atlas, snippet, () => ShowDirectorySelector(Workspace));
            viewModel.BackCommand = this.Navigation.BackCommand;
            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(viewModel);
            this.Navigation.SetActive(viewModel, true);
        }

        /// <summary>
        /// The save happens first; then the selector and the folder list are pushed in that order,
        /// so Back from the folder list lands on the selector.
        /// </summary>
        public void OnImportCompleted(IWorkspace workspace, ImportDirNode directory, AtlasSnippet snippet, string title)
        {
            SnippetOperations.SaveSnippet(workspace, directory, snippet, title);
            
            ShowDirectorySelector(workspace);
            ShowSnippetsFolder(workspace, directory); // Directory of snippet
        }



        void IMoveCopySnippetWizardCallback.OnMoveCompleted()
        {
            Navigation.GoBack();
        }

        void IMoveCopySnippetWizardCallback.SaveSnippet(IWorkspace workspace, ImportDirNode directory, AtlasSnippet snippet, string title)
        {
            SnippetOperations.SaveSnippet(workspace, directory, snippet, title);
        }

        public void ShowSave(string snippetTitle, AtlasSnippet snippet)
        {
            var saveWizard = new SaveSnippetWizard(Atlas, snippet, Navigation, this, snippetTitle);
            saveWizard.ShowSave();
        }

        /// <summary>
        /// Writes into the workspace and folder the save wizard stored in the context, using the
        /// same top-level-folder mapping as the other save paths.
        /// </summary>
        public void OnSaveCompleted(ImportSnippetContext context, AtlasSnippet snippet)
        {
            var importDir = context.Directory;
            var workspace = context.Workspace;
            var dirName = importDir.Name;
            var snippetTitle = context.SnippetTitle;
            if (importDir.Name.Equals(workspace.Title)) { dirName = string.Empty; }
            workspace.SaveSnippet(snippet, dirName, snippetTitle, true);
            // Call Close instead of GoBack()
            // As snippet manger may is used as popup, from an editor to save current snippet state
            Close();
        }

        public void ShowShare(string snippetTitle, AtlasSnippet snippet)
        {
            // The in-memory snippet is wrapped in a SnippetNode so the share panel can use it;
            // when sharing finishes, the whole manager closes instead of returning to the
            // selector.
            var node = new SnippetNode(null, snippet) { Title = snippetTitle };
            var viewModel = new ShareSnippetViewModel(Atlas, node, () => { Close(); });
            Navigation.ClearForwardHistory();
            Navigation.Push(viewModel);
            Navigation.SetActive(viewModel, true);
        }


        /// <summary>
        /// Close raises this event; if nothing has subscribed, Close does nothing.
        /// </summary>
        public event Action CloseRequest;

        public void Close()
        {
            if(CloseRequest != null)
            {
                CloseRequest();
            }
        }
    }

    /// <summary>
    /// Shared save and connection-management steps, used both by the manager and by its move/copy
    /// callback.
    /// </summary>
    public static class SnippetOperations
    {
        /// <summary>
        /// Example: directory "Marketing" in workspace "Marketing" is the top-level folder, so the
        /// snippet saves with an empty directory name.
        /// </summary>
        public static void SaveSnippet(IWorkspace workspace, ImportDirNode directory, AtlasSnippet snippet, string title)
        {
            var dirName = directory.Name;
            if (directory.Name.Equals(workspace.Title))
            {
                dirName = string.Empty;
            }
            SaveSnippet(workspace, snippet, title, dirName);
        }

        /// <summary>
        /// Finds the workspace by title, ignoring case. If none matches it throws, and the caller
        /// in ManageSnippetConnections turns that into an error message.
        /// </summary>
        static void SaveSnippet(IAtlasController atlas, SnippetNode snippetNode)
        {
            var dirName = snippetNode.DirectoryName;
            var title = snippetNode.Title;
            var snippet = snippetNode.Snippet;
            var workspace = atlas.Workspaces.Find(ws => string.Equals(ws.Title, snippetNode.Workspace, StringComparison.InvariantCultureIgnoreCase));
            if (workspace == null)
            {
                throw new NullReferenceException(string.Format("Snippet's workspace '{0}' not found", snippetNode.Workspace));
            }
            // This compares with the found workspace's own title, so the top-level mapping is
            // case-sensitive even though the lookup above is not.
            if (dirName.Equals(workspace.Title)) { dirName = string.Empty; }
            SaveSnippet(workspace, snippet, title, dirName);
        }

        static void SaveSnippet(IWorkspace workspace, AtlasSnippet snippet, string title, string dirName)
        {
            workspace.SaveSnippet(snippet, dirName, title, true);
        }

        /// <summary>
        /// Sets up the verification with fluent callbacks. The dialog is always shown, and a
        /// confirmed replacement saves the snippet back to its own workspace and directory.
        /// </summary>
        public static void ManageSnippetConnections(IAtlasController atlas, SnippetNode snippetNode)
        {
            var viewModel = new VerifyConnectionViewModel(atlas);

            var parameter = new VerifyConnectionParameter(snippetNode.Snippet.Queries)
                .OnNeedToFixConnection(verifyViewModel =>
                {
                    atlas.ShowVerifyConnectionDialog(verifyViewModel,
                        "Snippet Data Sources",
                        "Manage the data sources in the snippet");
                })
                .OnConnectionsReplaced(replacements =>
                {
                    // Save snippet in workspace: snippet directory
                    try
                    {
                        // The save runs before the message is built, so a failed save reports the
                        // error and the update message is never shown.
                        SaveSnippet(atlas, snippetNode);

                        // Show message to user that connections replaced
                        var strDiff = string.Join("\r\n", replacements
                            .Select(con => string.Format("'{0}' = '{1}'", con.OldName, con.NewName))
                            .Distinct());


                        var errMsg = string.Format("Data source(s) updated:\r\n{0}", strDiff);
                        atlas.View.ShowInfoMessage(errMsg);

                    }
                    catch (Exception e)
                    {
                        atlas.ShowErrorMessage("Failed to save snippet", e);
                    }

                })
                .AlwaysShowDialog(true);

            viewModel.VerifyConnections(parameter);
            
        }
    }
}
