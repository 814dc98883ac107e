/*
 * Search fills two match lists from the owner: tables of the active list whose name or label
 * contains the text, and tables of the whole connection that match but are not in that list,
 * loading the connection's tables on first need. UpdateViewState then sets ViewState from which of
 * these two lists and Snippets have items; this class never fills Snippets itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector
{
    /// <summary>
    /// The search view of the data source pane: tables of the active list that match, and tables
    /// of the connection that match but are not in the list.
    /// </summary>
    public class SearchResultViewModel : ViewModelBase
    {
        private SearchRelatedViewState _viewState;

        public SearchResultViewModel(DataSourceBuilderViewModel owner)
        {
            Owner = owner;
            LocalMatches = new ObservableCollection<TableNodeViewModel>();
            ServerMatches = new ObservableCollection<TableNodeViewModel>();
            Snippets = new ObservableCollection<SnippetNode>();
        }

        public DataSourceBuilderViewModel Owner { get; private set; }

        public string SearchText { get; set; }

        public ObservableCollection<TableNodeViewModel> LocalMatches { get; private set; }

        public ObservableCollection<TableNodeViewModel> ServerMatches { get; private set; }

        public ObservableCollection<SnippetNode> Snippets { get; private set; }

        public SearchRelatedViewState ViewState
        {
            get { return _viewState; }
            set { Set(() => ViewState, ref _viewState, value); }
        }

        public void Search(string text)
        {
            SearchText = text;
            // Both lists are cleared first, so empty text or no active list ends with no matches,
            // while Snippets keeps its items.
            LocalMatches.Clear();
            ServerMatches.Clear();
            if (!string.IsNullOrEmpty(text) && Owner.ActiveList != null)
            {
                foreach (var node in Owner.ActiveList.TableNodes.Where(node => IsMatch(node, text)))
                {
                    LocalMatches.Add(node);
                }

                if (!Owner.IsEntitiesLoaded)
                {
                    Owner.LoadAllEntities();
                }
                // Tables named in the active list are skipped here, so no name shows in both
                // lists.
                foreach (var node in Owner.AllEntities.Where(node => IsMatch(node, text) && !Owner.ActiveList.ContainsTableNode(node.Name)))
                {
                    ServerMatches.Add(node);
                }
            }
            UpdateViewState();
        }

        private static bool IsMatch(TableNodeViewModel node, string text)
        {
            // A null name or label counts as empty, and the text is matched as a substring
            // ignoring case, so ord matches a label such as Sales orders.
            return (node.Name ?? string.Empty).IndexOf(text, StringComparison.InvariantCultureIgnoreCase) >= 0
                   || (node.Label ?? string.Empty).IndexOf(text, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        public void UpdateViewState()
        {
            var parts = new[] { LocalMatches.Any(), ServerMatches.Any(), Snippets.Any() }.Count(found => found);
            // None when nothing matched, Multiple when two or three collections have items; with
            // exactly one, Snippet if it is Snippets, else Server, which also covers the case
            // where only LocalMatches has items.
            if (parts == 0)
                ViewState = SearchRelatedViewState.None;
            else if (parts > 1)
                ViewState = SearchRelatedViewState.Multiple;
            else if (Snippets.Any())
                ViewState = SearchRelatedViewState.Snippet;
            else
                ViewState = SearchRelatedViewState.Server;
        }
    }
}
