using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    /// <summary>
    /// One workspace in the snippets library, with its snippet folders and the folder shown.
    /// </summary>
    public class WorkspaceNode : ViewModelBase
    {
        private readonly List<SnippetFolderGroup> _groups = new List<SnippetFolderGroup>();
        private SnippetFolderGroup _activeFolder;

        public WorkspaceNode(IWorkspace workspace)
        {
            Workspace = workspace;
        }

        public IWorkspace Workspace { get; private set; }

        public string Title
        {
            get { return Workspace.Title; }
        }

        public List<SnippetFolderGroup> Groups
        {
            get { return _groups; }
        }

        public SnippetFolderGroup ActiveFolder
        {
            get { return _activeFolder; }
            set { Set(() => ActiveFolder, ref _activeFolder, value); }
        }

        /// <summary>
        /// Workspaces are told apart by title, ignoring case.
        /// </summary>
        public bool IsEqual(IWorkspace workspace)
        {
            return workspace != null && string.Equals(Title, workspace.Title, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
