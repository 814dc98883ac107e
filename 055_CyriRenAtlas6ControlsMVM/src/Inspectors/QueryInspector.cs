/*
 * Decides whether a ClientQuery should be loaded into one InspectorViewModel shown in a task pane,
 * and pushes that inspector onto the pane's navigation when it is. LastQuery holds a
 * NewClientQuery loaded from the last query shown or reported as updated; it is the baseline for
 * spotting unsaved edits and for matching document controls by title. Updates from the inspector
 * reset that baseline and are forwarded with the query that was shown. Merges run through a
 * QueryWizard whose snippet is appended to the query being edited.
 */
using System;
using System.Linq;
using System.Windows;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Wizards;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public class QueryInspector : IInspectorCallback
    {
        public QueryInspector(IAtlasController atlas, AtlasTaskPane pane, string inspectorTitle,
            Action<RunQueryParameter> updateQueryCallback)
        {
            Atlas = atlas;
            Pane = pane;
            InspectorTitle = inspectorTitle;
            UpdateQueryCallback = updateQueryCallback;
            Inspector = new InspectorViewModel(this) {Title = InspectorTitle};
        }

        private InspectorViewModel Inspector { get; set; }
        private string InspectorTitle { get; set; }

        public AtlasTaskPane Pane { get; set; }
        private Action<RunQueryParameter> UpdateQueryCallback { get; set; }
        private ClientQuery PreviousQuery { get; set; }

        #region Handle Query Inspector

        /// <summary>
        /// Set only after a show or an update, and cleared when the inspector is not the active
        /// page; null means nothing is tracked.
        /// </summary>
        private NewClientQuery LastQuery;
        private ShowInspectorOption LastOptions;
        /// <summary>
        /// Blocks ShowInspector from being entered again before the current call returns; reset in
        /// finally so an exception cannot leave it set.
        /// </summary>
        private bool _isShowingInspector;

        public void ShowInspector(ClientQuery query, ShowInspectorOption option)
        {
            if (_isShowingInspector)
            {
                return;
            }
            _isShowingInspector = true;
            // Recorded even when nothing is reloaded, so a later OnUpdated reports this query as
            // the previous one.
            PreviousQuery = query;

            try
            {
                var forceClean = option.ClearNavigation;
                var forceLoadQuery = option.ForceLoadQuery;
                var activeTab = option.ActiveTab;

                // The first matching check decides: a hidden inspector, no tracked query, a
                // snippet shown last, a formula on either side or a missing tracked control all
                // reload; the same control reloads only with ForceLoadQuery; otherwise it reloads
                // if there are no edits or the user agrees to discard them.
                bool show;
                if (!InspectorPaneVisible())
                {
                    LastQuery = null;
                    LastOptions = null;
                    show = true;
                }
                else if (LastQuery == null)
                {
                    show = true;
                }
                else if (LastOptions != null && LastOptions.IsSnippet)
                {
                    show = true;
                }
                else if (IsFormula(query))
                {
                    show = true;
                }
                else if (!IsLastQueryObjectExists())
                {
                    show = true;
                }
                else if (IsSameQueryAsCurrent(query))
                {
                    if (forceLoadQuery) {
                        show = true;
                    }
                    else {
                        show = false;
                    }
                }
                else if (!InspectorHasChanges())
                {
                    show = true;
                }
                else if (PromptDiscardChanges())
                {
                    show = true;
                }
                else
                {
                    show = false;
                    //bring the latest query to view if no update
                    var lastQueryEntry = Atlas.Core.GetDocumentControls().FirstOrDefault(entry => string.Equals(entry.Id, LastQuery.Title));
                    // When no document control has an Id equal to the tracked title, nothing is
                    // selected and the inspector keeps its edits.
                    if (lastQueryEntry != null)
                        Atlas.Core.SelectControl(lastQueryEntry);
                }
                
                // Stored whether or not the query is shown, so IsSnippet from this call affects
                // the next decision.
                LastOptions = option;

                if (show)
                {
                    var clientQueryLoader = NewQueryLoader.Create(Atlas);
                    // The baseline is rebuilt from the incoming query, so InspectorHasChanges
                    // later compares the inspector against this load.
                    LastQuery = clientQueryLoader.Load(query);

                    Pane.GetTaskPane().Visible = true;
                    Inspector.LoadClientQuery(query);
                    // The inspector is pushed only when not already active; with ClearNavigation
                    // the navigation is cleared first.
                    if (Pane.Navigation.Active != Inspector)
                    {
                        if (forceClean)
                        {
                            Pane.Navigation.Clear();
                        }
                        Pane.Navigation.PushActive(Inspector, false);
                    }
                    // With UseLastActiveTab the tab is left as it is; otherwise the options'
                    // ActiveTab is activated, its default value if never assigned.
                    if (!option.UseLastActiveTab) Inspector.ActivateTab(activeTab);
                }
            }
            finally
            {
                _isShowingInspector = false;
            }
        }
        /// <summary>
        /// A formula in either the tracked or the incoming query makes the inspector reload without
        /// prompting.
        /// </summary>
        bool IsFormula(ClientQuery query)
        {
            if (LastQuery?.Presentation is NewFormula) return true;
            if (query.Presentation is FormulaPresentation) return true;
            return false;
        }

        private bool InspectorPaneVisible()
        {
            return Pane.Navigation.Active == Inspector;
        }
        private bool PromptDiscardChanges()
        {
            return Atlas.View.ShowMessage("Inspector contains changes. Discard changes?", "Unsaved changes",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private bool InspectorHasChanges()
        {
            if (LastQuery == null)
            {
                return Inspector.Query != null;
            }

            var queryComparer = new QueryViewModelComparer();
            return !queryComparer.AreEqual(LastQuery, Inspector.Query);
        }

        private bool IsLastQueryObjectExists()
        {
            if (LastQuery == null) return false;

            // A titled query exists only if some document control has that title as its Id; an
            // untitled query counts as existing only when it is a formula.
            if (!string.IsNullOrEmpty(LastQuery.Title))
            {
                return Atlas.Core.GetDocumentControls().Any(item => string.Equals(item.Id, LastQuery.Title));
            }
            if (LastQuery.Presentation is NewFormula) {
                return true;
            }
            return false;
        }

        private bool IsSameQueryAsCurrent(ClientQuery query)
        {
            var lastQueryTitle = LastQuery?.Title;
            // Untitled queries never match; a title "Sales" matches only an incoming
            // ContentControlTitle of exactly "Sales", compared case-sensitively.
            if (!string.IsNullOrEmpty(lastQueryTitle)) {
                return string.Equals(lastQueryTitle, query.ContentControlTitle);
            }

            return false;
        }

        public IAtlasController Atlas { get; set; }

        public InspectorTab ActiveTab => Inspector.GetActiveTab();

        public void ShowPopup(ShowDialogParameter parameter) {
            Pane.ShowPopup(parameter);
        }

        #endregion

        #region Callback

        void IInspectorCallback.OnUpdated(ClientQuery query)
        {
            var clientQueryLoader = NewQueryLoader.Create(Atlas);
            LastQuery = clientQueryLoader.Load(query);

            // Sent as an insert, carrying the query ShowInspector last received as the previous
            // one.
            UpdateQueryCallback.Invoke(new RunQueryParameter(query).SetPreviousQuery(PreviousQuery).SetInsert());
        }

        void IInspectorCallback.OnMergeQuery(ClientQuery query)
        {
            var wizard = new QueryWizard(Atlas, Pane, UpdateQueryCallback, MergeWithSnippet);
            wizard.Merge(query);
        }

        private void MergeWithSnippet(AtlasSnippet snippet, QueryPresentationType type)
        {
            if (snippet == null || Inspector.Query == null) {
                return;
            }

            // Connections of the snippet's queries are verified first; the merge runs inside the
            // callback only when verification succeeds.
            VerifyConnectionViewModel.VerifyConnection(snippet.Queries, verify => {
                if (verify) {
                    try {
                        // Only the first ClientQuery of the snippet is merged; a snippet without
                        // one leaves the current query untouched.
                        var newClientQuery = snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
                        if (newClientQuery != null) {
                            var loader = NewQueryLoader.Create(Atlas);
                            var newQuery = loader.Load(newClientQuery);
                            var currentQuery = Inspector.Query;

                            foreach (var query in newQuery.Queries) {
                                currentQuery.Queries.Add(query);

                                // A sub-query without a relation gets a new one with a single
                                // empty field join, so every appended query has a join to fill in.
                                if (query.Relation == null) {
                                    query.Relation = new NewRelation();
                                    query.Relation.FieldJoins.Add(new NewFieldJoin());
                                }

                                foreach (var join in query.Relation.FieldJoins) {
                                    if (join.SourceField != null) {
                                        // The lambda captures currentQuery, so the index is looked
                                        // up in the merged list when asked for, not fixed now.
                                        join.SourceField.GetSourceIndex = q => currentQuery.Queries.IndexOf(q);
                                    }
                                }
                            }
                            foreach (var field in newQuery.OutputFields) {
                                currentQuery.OnAddOutputField(field);
                            }

                            // The view model is reloaded from the merged query; unlike
                            // ShowInspector, navigation is always cleared before the inspector is
                            // pushed.
                            Inspector.LoadQueryViewModel(currentQuery);
                            Pane.GetTaskPane().Visible = true;
                            if (Pane.Navigation.Active != Inspector) {
                                Pane.Navigation.Clear();
                                Pane.Navigation.PushActive(Inspector, false);
                            }
                        }
                    }
                    catch (Exception ex) {
                        // Failures are reported instead of escaping the verification callback;
                        // sub-queries already appended stay in the current query.
                        Atlas.ShowErrorMessage("Failed to merge snippet", ex);
                    }
                }
                else {
                    Atlas.ShowErrorMessage("One or more invalid connection. Unable to merge query");
                }
            }, Atlas);
        }

        #endregion
    }

    /// <summary>
    /// Options for ShowInspector; the constructor sets only ForceLoadQuery and ClearNavigation, the
    /// rest keep defaults until assigned.
    /// </summary>
    public class ShowInspectorOption
    {
        public bool IsSnippet { get; set; }
        public bool ForceLoadQuery { get; set; }
        public bool ClearNavigation { get; set; }
        public bool UseLastActiveTab { get; set; }
        public InspectorTab ActiveTab { get; set; }

        public ShowInspectorOption(bool forceLoadQuery, bool clearNavigation)
        {
            ForceLoadQuery = forceLoadQuery;
            ClearNavigation = clearNavigation;
        }
    }
}
