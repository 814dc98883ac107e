/*
 * Wraps one snippet file as a list row and carries out the file operations on it. Delete,
 * duplicate and rename act directly on the snippet's file and, on success, report through Events
 * so the owning list can rebuild. Edit, share, move/copy and connection management are handed to
 * Callback with the SnippetNode. IsInRename switches the row into rename mode, and RenameCommand
 * takes the new name and ends that mode.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetNode2 : ViewModelBase
    {
        private bool _isInRename;

        public SnippetNode2(IAtlasController atlas, SnippetNode snippetNode, ISnippetNode2Callback callback, ISnippetNode2Events events)
        {
            Atlas = atlas;
            SnippetNode = snippetNode;
            Callback = callback;
            Events = events;
        }

        public SnippetNode SnippetNode { get; set; }
        public ISnippetNode2Callback Callback { get; set; }
        public ISnippetNode2Events Events { get; set; }
        public IAtlasController Atlas { get; set; }

        /// <summary>
        /// Each command getter builds a new RelayCommand on every read.
        /// </summary>
        public RelayCommand DeleteCommand
        {
            get { return new RelayCommand(OnDelete); }
        }

        public RelayCommand DuplicateCommand
        {
            get { return new RelayCommand(OnDuplicate); }
        }

        public RelayCommand BeginRenameCommand
        {
            get { return new RelayCommand((() =>
            {
                IsInRename = true;
            })); }
        }

        public RelayCommand EditCommand
        {
            get { return new RelayCommand(() => Callback.OnEditSnippet(SnippetNode)); }
        }

        public RelayCommand ShareCommand
        {
            get { return new RelayCommand(() =>  Callback.OnShareSnippet(SnippetNode)); }
        }

        public RelayCommand MoveCopyCommand
        {
            get { return new RelayCommand(() => Callback.OnMoveCopySnippet(SnippetNode)); }
        }

        public RelayCommand ManageConnectionCommand
        {
            get { return new RelayCommand(() =>  Callback.OnManageSnippetConnection(SnippetNode)); }
        }

        public RelayCommand<string> RenameCommand
        {
            get { return new RelayCommand<string>(OnRename); }
        }

        private void OnDelete()
        {
            // The file is removed only after the user answers Yes; any other answer does nothing.
            if (Atlas.View.ShowMessage(
                    $"Are you sure you want to delete '{SnippetNode.Title}'?", "Confirm delete",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    // OnSnippetDeleted is raised only after the delete succeeds; a failure goes to
                    // the error message instead.
                    File.Delete(SnippetNode.File.FileName);
                    Events.OnSnippetDeleted();
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Failed to delete sinppet", ex);
                }
            }
        }

        private void OnDuplicate()
        {
            try
            {
                // retrieve the original file name
                string oldFile = SnippetNode.File.FileName;
                string partialFileName = Path.GetFileNameWithoutExtension(oldFile);

                // setup copy suffix
                string copySuffix = " - copy";
                int copyIndex = 1;

                // is this file a copy? if so, increment copy's suffix number by one
                Match match = Regex.Match(partialFileName, @"(?<prefix>.+) - copy( (?<suffix>\d))?");
                if (match.Success)
                {
                    partialFileName = match.Groups["prefix"].Value;
                    if (match.Groups["suffix"].Success) copyIndex = int.Parse(match.Groups["suffix"].Value);
                }

                string dir = Path.GetDirectoryName(oldFile);
                // Path.GetDirectoryName returns null for a root path; in that case nothing is
                // copied and no event is raised.
                if (dir != null)
                {
                    // get file extension
                    string fileExt = Path.GetExtension(oldFile);

                    // build unique file for new file
                    string postfix = string.Format("{0}{1}", partialFileName, copySuffix);
                    string fileNameWithoutDirAndExt = string.Format("{0}{1}", postfix, fileExt);
                    string newFile = Path.Combine(dir, fileNameWithoutDirAndExt);

                    // First tries "<prefix> - copy", and while that name exists tries " - copy N"
                    // counting up from copyIndex. For Budget the names tried are Budget - copy,
                    // then Budget - copy 1, then Budget - copy 2.
                    while (File.Exists(newFile))
                    {
                        copySuffix = string.Format(" - copy {0}", copyIndex++);
                        postfix = string.Format("{0}{1}", partialFileName, copySuffix);
                        fileNameWithoutDirAndExt = string.Format("{0}{1}", postfix, fileExt);
                        newFile = Path.Combine(dir, fileNameWithoutDirAndExt);
                    }

                    // create new copy
                    File.Copy(oldFile, newFile);

                    // raise event
                    Events.OnSnippetDuplicated(newFile);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to duplicate snippet", ex);
            }
        }
        /// <summary>
        /// Bound to the row's rename mode; the list view model also sets it on a freshly duplicated
        /// row.
        /// </summary>
        public bool IsInRename
        {
            get { return _isInRename; }
            set { Set(() => IsInRename, ref _isInRename, value); }
        }

        private void OnRename(string name)
        {
            try
            {
                // An empty or null name is ignored and leaves the row in rename mode.
                if (!string.IsNullOrEmpty(name))
                {
                    // Rename mode ends before the name check, so even a name clash closes the
                    // editor.
                    IsInRename = false;

                    string oldFile = SnippetNode.File.FileName;
                    // The new name keeps the old directory and extension; for example, dir\A.ext
                    // renamed to B becomes dir\B.ext.
                    string newFile = Path.Combine(Path.GetDirectoryName(oldFile),
                        $"{name}{Path.GetExtension(oldFile)}");

                    // An existing file with that name is not overwritten: the user is told and
                    // nothing moves.
                    if (File.Exists(newFile))
                    {
                        Atlas.View.ShowInfoMessage(string.Format("There's already a snippet named '{0}'", name));
                        return;
                    }

                    File.Move(oldFile, newFile);

                    Events.OnSnippetRenamed();
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to rename snippet", ex);
            }
        }
    }
}
