/*
 * Holds the observable state that the import, move/copy and save wizards share across their steps:
 * the target workspace, the destination directory node, the chosen snippet file, the snippet title
 * and whether a snippet with that title already exists. Each setter goes through MvvmLight's Set,
 * which stores the value and raises PropertyChanged only when it differs from the old one. The
 * wizards listen for IsSnippetExists to relabel their final step. Setting SnippetFile also derives
 * the title from the file.
 */
using System;
using System.Linq.Expressions;

using CyriRen.Atlas6.Controls.MVM.Common;
using System.IO;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class ImportSnippetContext : GalaSoft.MvvmLight.ViewModelBase
    {
        private FileInfo _snippetFile;
        private IWorkspace _workspace;
        private ImportDirNode _directory;
        private string _snippetTitle;
        private bool _isSnippetExists;

        public IWorkspace Workspace
        {
            get
            {
                return _workspace;
            }
            set
            {
                Set(() => Workspace, ref _workspace, value);
            }
        }

        public ImportDirNode Directory
        {
            get
            {
                return _directory;
            }
            set
            {
                Set(() => Directory, ref _directory, value);
            }
        }
        
        public FileInfo SnippetFile
        {
            get
            {
                return _snippetFile;
            }
            set
            {
                // Set returns true only when the file actually changed, so reassigning the same
                // file keeps any title the user has typed since.
                if (Set(() => SnippetFile, ref _snippetFile, value))
                {
                    _snippetFile = value;
                    if (value != null)
                    {
                        // Example: a file named Sales.xml gives the title Sales; only the last
                        // extension is stripped.
                        SnippetTitle = Path.GetFileNameWithoutExtension(value.Name);
                    }
                    else
                    {
                        // A null file clears the title to an empty string rather than null.
                        SnippetTitle = String.Empty;
                    }
                }
            }
        }

        public string SnippetTitle
        {
            get
            {
                return _snippetTitle;
            }
            set
            {
                Set(() => SnippetTitle, ref _snippetTitle, value);
            }
        }

        public bool IsSnippetExists
        {
            get
            {
                return _isSnippetExists;
            }
            set
            {
                Set(() => IsSnippetExists, ref _isSnippetExists, value);
            }
        }
    }
}
