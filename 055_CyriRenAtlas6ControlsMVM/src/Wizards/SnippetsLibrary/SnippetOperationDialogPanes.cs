/*
 * Opens snippet operations (editing metadata, sharing, and moving or copying) as panes in one wide
 * modal popup. Each On method clears the shared Navigation stack, pushes a single view model,
 * makes it active and passes the reused DialogParameters to ShowPopup under a new title. When an
 * operation finishes, its completion delegate or callback calls Close, which closes that same
 * dialog. Managing connections and saving a moved or copied snippet are handed to
 * SnippetOperations.
 */
using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    public class SnippetOperationDialogPanes : ViewModelBase, ISnippetNode2Callback,
                                          IMoveCopySnippetWizardCallback, INavigation
    {

        /// <summary>
        /// Every operation uses this one stack, and the dialog parameters are built around it in
        /// the constructor.
        /// </summary>
        private readonly Navigation _navigation;
        public Navigation Navigation
        {
            get { return _navigation; }
        }
        public IAtlasController Atlas { get; set; }
        public Action<ShowDialogParameter> ShowPopup { get; set; }
        /// <summary>
        /// Created once and only retitled for each popup, so Close always acts on the dialog that
        /// is currently showing.
        /// </summary>
        private ShowDialogParameter DialogParameters { get; set; }

        public Action SnippetsChangedAction { get; set; }

        public SnippetOperationDialogPanes(IAtlasController atlas, Action<ShowDialogParameter> showPopup)
        {
            this.Atlas = atlas;
            this.ShowPopup = showPopup;
            this._navigation = new Navigation();
            this.DialogParameters = ShowDialogParameter.CreateWidePaneModal(this.Navigation);
        }

        public void OnEditSnippet(SnippetNode snippet)
        {
            // Clearing first removes the panes of any earlier operation, so the popup opens on
            // this pane alone.
            Navigation.Clear();
            var metadataViewModel = new SnippetMetaDataContainerViewModel(this.Atlas, snippet.Snippet, delegate(AtlasSnippet edited)
            {
                try
                {
                    var workspaceName = snippet.Workspace;
                    var parentDir = snippet.DirectoryName;
                    // A snippet directly under a workspace reports the workspace name as its
                    // directory, so the empty string is used to save it at the root.
                    if (parentDir.Equals(workspaceName))
                    {
                        parentDir = string.Empty;  // Root
                    }
                    // The workspace title is matched ignoring case; if no workspace matches, the
                    // catch below reports it by name and nothing is saved.
                    var workspace = Atlas.Workspaces.Find(ws => ws.Title.Equals(workspaceName, StringComparison.InvariantCultureIgnoreCase));
                    if (workspace == null)
                    {
                        throw new InvalidOperationException(string.Format("Snippet's workspace '{0}' not found", workspaceName));
                    }
                    // The edited content is saved under the snippet's existing title in its
                    // original directory.
                    workspace.SaveSnippet(edited, parentDir, snippet.Title, true);

                    // The popup closes before listeners are told of the change; if the save
                    // throws, neither step runs.
                    Close();

                    if ((SnippetsChangedAction != null))
                    {
                        SnippetsChangedAction();
                    }
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Unexpected exception when editing snippet", ex); 
                }
            });
            // Going back from the pane uses the shared stack's back command.
            metadataViewModel.BackCommand = this.Navigation.BackCommand;
            Navigation.Push(metadataViewModel);
            Navigation.SetActive(metadataViewModel, true);
            ShowPopup(DialogParameters.SetTitle("Snippet Metadata"));
        }

        public void OnShareSnippet(SnippetNode snippet)
        {

            Navigation.Clear();
            // The share pane gets only a delegate that closes the popup.
            var vm = new ShareSnippetViewModel(Atlas, snippet, delegate
            {
                Close();
            });
            vm.BackCommand = this.Navigation.BackCommand;
            Navigation.Push(vm);
            Navigation.SetActive(vm, true);
            ShowPopup(DialogParameters.SetTitle("Share Snippet"));
        }

        private void Close()
        {
            DialogParameters.Close();
        }

        public void OnMoveCopySnippet(SnippetNode snippet)
        {
            Navigation.Clear();
            // The wizard starts from the current workspace and takes this object as its callback,
            // so its saves and its completion come back through the members below.
            var moveCopyWizard = new MoveCopySnippetWizard(Atlas, Atlas.CurrentWorkspace, snippet, this);
            Navigation.Push(moveCopyWizard);
            Navigation.SetActive(moveCopyWizard, true);
            ShowPopup(DialogParameters.SetTitle("Move/Copy Snippet"));
        }

        public bool AreSnippetOperationsEnabled { get; set; }

        #region callbacks
        void ISnippetNode2Callback.OnManageSnippetConnection(SnippetNode snippet)
        {
            SnippetOperations.ManageSnippetConnections(Atlas, snippet); 
        }

        /// <summary>
        /// Reachable only through the wizard callback interface.
        /// </summary>
        void IMoveCopySnippetWizardCallback.SaveSnippet(IWorkspace workspace, ImportDirNode directory, AtlasSnippet snippet, string title)
        {
            SnippetOperations.SaveSnippet(workspace, directory, snippet, title);
        }

        /// <summary>
        /// Called by the move/copy wizard when it finishes, to close the popup.
        /// </summary>
        public void OnMoveCompleted()
        {
            Close(); 
        }

        #endregion

    }
}
