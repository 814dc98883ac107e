/*
 * Shows the workspace's snippets folder and its immediate subfolders as DirNode rows and handles
 * creating, deleting, selecting and importing. BuildDirectories fills Directories and runs again
 * after each change and on Update. Each DirNode sends its delete and select commands back here
 * through IDirNodeCallback, while Select and import are forwarded to the selector callback. New
 * folders are named on a page pushed onto the callback's navigation stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.CommonClient;
using System.Collections.ObjectModel;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;


namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetsDirectorySelectorViewModel : ViewModelBase, IDirNodeCallback, IUpdateListener, IHelpSource
    {
        private string _workspaceTitle;
        private readonly ObservableCollection<DirNode> _directories = new ObservableCollection<DirNode>();



        public SnippetsDirectorySelectorViewModel(IAtlasController atlas, ISnippetsDirectorySelectorCallback callback, IWorkspace workspace)
        {
            Atlas = atlas;
            // Help stays null without a controller, as in the design-time Sample.
            if(Atlas!=null)
            Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.SnippetsManager.Folders);

            Callback = callback;
            Workspace = workspace;

            BuildDirectories();
        }

        /// <summary>
        /// Example: a snippets folder with subfolders Sales and Marketing gives the rows [workspace
        /// title, Sales, Marketing], and the first row points at the snippets folder itself.
        /// </summary>
        private void BuildDirectories()
        {
            if (Workspace != null)
            {
                WorkspaceTitle = Workspace.Title;

                // If the folder is null or missing, the current list is left as it is rather than
                // cleared.
                if (Workspace.SnippetsDirectory != null && Workspace.SnippetsDirectory.Exists)
                {
                    // Only top-level subdirectories are listed; deeper folders do not get their
                    // own rows.
                    List<DirNode> dirNodes = Workspace.SnippetsDirectory.GetDirectories()
                        .Select(dir => new DirNode(dir, dir.Name, this))
                        .ToList();

                    dirNodes.Insert(0, new DirNode(Workspace.SnippetsDirectory, Workspace.Title, this));

                    // The same collection is cleared and refilled, since Directories is a get-only
                    // property over a readonly field.
                    Directories.Clear();
                    Directories.AddRange(dirNodes);
                }
            }
        }

        public IAtlasController Atlas { get; set; }
        public ISnippetsDirectorySelectorCallback Callback { get; set; }
        public IWorkspace Workspace { get; set; }

        public static SnippetsDirectorySelectorViewModel Sample
        {
            get
            {
                SnippetsDirectorySelectorViewModel vm = new SnippetsDirectorySelectorViewModel(null, null, null);
                vm.WorkspaceTitle = "Production";
                vm.Directories.AddRange((new[]{"Production", "Sales", "Marketing"}).Select(name => new DirNode(null, name, null)));
                return vm;
            }
        }

        public string WorkspaceTitle
        {
            get { return _workspaceTitle; }
            set { Set(() => WorkspaceTitle, ref _workspaceTitle, value); }
        }

        public ObservableCollection<DirNode> Directories
        {
            get { return _directories; }
        }

        public RelayCommand NewFolderCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The navigation object is captured once so the folder-name callback can
                        // go back on the same stack later.
                        CyriRen.Atlas6.Controls.MVM.Common.Navigation nav = Callback.Navigation;
                        NewSnippetFolderViewModel vm = new NewSnippetFolderViewModel(delegate(string newTitle)
                        {
                            try
                            {
                                // A name is accepted only if it is non-empty and contains no
                                // character from Path.GetInvalidFileNameChars; otherwise nothing
                                // happens and the page stays open.
                                if (!string.IsNullOrEmpty(newTitle) && 
                                    System.IO.Path.GetInvalidFileNameChars().All(c => newTitle.IndexOf(c) < 0))
                                {
                                    Workspace.SnippetsDirectory.CreateSubdirectory(newTitle);
                                    nav.GoBack();
                                    // The list is rebuilt after going back so the new folder shows
                                    // as a row.
                                    BuildDirectories();
                                }

                            }
                            catch (Exception ex)
                            {
                                Atlas.ShowErrorMessage("Failed to create new folder", ex);
                            }
                        })
                        {
                            BackCommand = nav.BackCommand
                        };

                        // Forward history is cleared before the page is pushed and made active.
                        nav.ClearForwardHistory();
                        nav.Push(vm);
                        nav.SetActive(vm, true);
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when creating a new folder", ex);
                    }
                });
            }
        }

        public RelayCommand ImportCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnImportSnippet();
                });
            }
        }

        public HelpViewModel Help { get; set; }

        /// <summary>
        /// Invoked by DirNode.DeleteCommand through IDirNodeCallback.
        /// </summary>
        public void Delete(DirNode dirNode)
        {
            try
            {
                DirectoryInfo dir = dirNode.Dir;
                if (dir != null && dir.Exists)
                {
                    // Files in the folder and all its subfolders are counted.
                    int count = dir.GetFiles("*", SearchOption.AllDirectories).Length;
                    bool delete = false;
                    // An empty folder, counting files in all nested folders, is deleted without
                    // asking.
                    if (count > 0)
                    {
                        // The flag is true only when the user answers No, and the directory is
                        // removed only while it is false, so answering Yes or having an empty
                        // folder leads to deletion.
                        delete = Atlas.View.ShowMessage(
                            $"The directory '{dirNode.Name}' is not empty ({count} files). Delete?", "Confirm delete",
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;

                    }

                    if (!delete)
                    {
                        // Passing true deletes the folder together with all its files and
                        // subfolders.
                        dir.Delete(true);
                        BuildDirectories();
                    }
                }


            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to delete directory", ex);
            }
        }

        public void Select(DirNode dirNode)
        {
            Callback.ShowSnippetsFolder(Workspace, dirNode);
        }

        /// <summary>
        /// IUpdateListener hook that reloads the folder list from disk.
        /// </summary>
        public void Update()
        {
            BuildDirectories();
        }
    }

    public class DirNode : ViewModelBase
    {
        public DirNode(DirectoryInfo dir, string name, IDirNodeCallback callback)
        {
            Dir = dir;
            Name = name;
            Callback = callback;
        }

        public DirectoryInfo Dir { get; set; }
        public string Name { get; set; }
        public IDirNodeCallback Callback { get; set; }

        /// <summary>
        /// Can execute only with a callback, so the callback-less rows from Sample cannot be
        /// deleted; SelectCommand has no such check.
        /// </summary>
        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand((() =>
                {
                    Callback.Delete(this);
                }), (() => { return Callback != null; }));
            }
        }

        public RelayCommand SelectCommand
        {
            get
            {
                return new RelayCommand((() =>
                {
                    Callback.Select(this);
                }));
            }
        }
    }
}
