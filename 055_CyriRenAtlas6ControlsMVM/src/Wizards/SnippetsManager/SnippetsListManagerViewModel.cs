/*
 * Lists the snippet files of one folder as SnippetNode2 rows and reloads them whenever Update is
 * called or a row reports a delete, duplicate or rename through ISnippetNode2Events. Each rebuild
 * loads every snippet file again and replaces all rows. After a duplicate, the new copy's row is
 * put straight into rename mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;


namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetsListManagerViewModel : ViewModelBase, IUpdateListener, ISnippetNode2Events, IHelpSource
    {
        private string _title;
        private readonly ObservableCollection<SnippetNode2> _snippets = new ObservableCollection<SnippetNode2>();

        public SnippetsListManagerViewModel(IAtlasController atlas, IWorkspace workspace, DirNode dirNode, ISnippetNode2Callback snippetNodeCallback)
        {
            Atlas = atlas;
            Workspace = workspace;
            DirNode = dirNode;
            SnippetNodeCallback = snippetNodeCallback;

            // Without a controller neither the list nor Help is built; without a workspace or
            // folder only Help is.
            if (Atlas != null)
            {
                if (Workspace != null && DirNode != null)
                {
                    BuildSnippets();
                }

                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.SnippetsManager.Snippets);
            }
        }

        private void BuildSnippets()
        {
            // With no folder or workspace, the rows are cleared and the list ends empty.
            IEnumerable<SnippetNode2> snippetNodes = new SnippetNode2[0];
            if (DirNode != null && Workspace != null)
            {
                Title = DirNode.Name;
                // The Select is lazy, so each LoadSnippet call runs while AddRange enumerates it,
                // after Clear has emptied the list.
                snippetNodes = Workspace.GetSnippets(DirNode.Dir, DirNode.Name).Select(snip => {
                    var snippet = Workspace.LoadSnippet(snip.FileName);
                    SnippetNode node = new SnippetNode(snip, snippet);
                    return new SnippetNode2(Atlas, node, SnippetNodeCallback, this);
                });
            }

            Snippets.Clear();
            Snippets.AddRange(snippetNodes);
        }
        public ObservableCollection<SnippetNode2> Snippets
        {
            get { return _snippets; }
        }
        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }
        private IAtlasController Atlas { get; set; }
        private IWorkspace Workspace { get; set; }
        private DirNode DirNode { get; set; }
        private ISnippetNode2Callback SnippetNodeCallback { get; set; }

        public static SnippetsListManagerViewModel Sample
        {
            get
            {
                SnippetsListManagerViewModel vm = new SnippetsListManagerViewModel(null, null, null, null);
                vm.Title = "Marketing";
                vm.BackCommand = new RelayCommand((() =>
                {
                }));

                // The sample passes itself as the events target, so its rows report back to the
                // sample.
                vm.Snippets.AddRange((SnippetNode.CreateSamples("Development").Select(s => new SnippetNode2(null, s, null, vm))));
                return vm;
            }
        }

        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Each event handler rebuilds the whole list, so the SnippetNode2 that raised the event is
        /// replaced by a new instance.
        /// </summary>
        public void OnSnippetDeleted()
        {
            BuildSnippets();
        }

        public void OnSnippetDuplicated(string duplicatedFileName)
        {
            BuildSnippets();

            // Example: a path ending in Budget - copy.ext gives Budget - copy, which is matched
            // against each row's SnippetNode.Title.
            string fileTitle = Path.GetFileNameWithoutExtension(duplicatedFileName);
            // The comparison is case-sensitive, and FirstOrDefault takes the first match.
            SnippetNode2 duplicatedNode = Snippets.FirstOrDefault(node => node.SnippetNode.Title.Equals(fileTitle));
            // If no title matches, no row enters rename mode.
            if (duplicatedNode != null)
            {
                duplicatedNode.IsInRename = true;
            }
        }

        public void OnSnippetRenamed()
        {
            BuildSnippets();
        }

        public void Update()
        {
            BuildSnippets();
        }

        public HelpViewModel Help { get; set; }
    }
}
