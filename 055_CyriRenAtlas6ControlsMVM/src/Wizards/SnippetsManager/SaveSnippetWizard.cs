/*
 * Runs a two-step wizard that saves a snippet: first choose a workspace folder and title, then
 * edit the metadata. ShowSave builds the location selector, preloads it with upload queries that
 * depend on the snippet's client query, and pushes the wizard onto navigation. When the selector
 * completes, the snippet's extra queries are replaced with the user's ticked ones and the metadata
 * step opens. When the metadata step completes, the context and snippet are passed to
 * ISaveSnippetWizardCallback.OnSaveCompleted. An ImportSnippetContext starts with the current
 * workspace and the given title, and its IsSnippetExists flag chooses the metadata step's Save
 * label.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class SaveSnippetWizard : GalaSoft.MvvmLight.ViewModelBase, INavigation
    {
        private const string SnippetMetaDataTitle = "Snippet Metadata";
        private const string SaveSnippetTitle = "Save Snippet";

        /// <summary>
        /// Node built over the snippet with the given title; its Snippet is what the metadata step
        /// edits and what is passed on to be saved.
        /// </summary>
        private readonly Wizards.SnippetsLibrary.SnippetNode _snippetNode;

        /// <summary>
        /// Prompt to browse the Save location and specify the Snippet title
        /// </summary>
        WorkspaceFolderSelectorViewModel SelectSaveLocation;

        public SaveSnippetWizard(IAtlasController atlas, AtlasSnippet snippet, Navigation navigation, ISaveSnippetWizardCallback callback, string snippetTitle)
        {
            Atlas = atlas;
            Snippet = snippet;
            Navigation = navigation;
            Callback = callback;
            Wizard = new Wizard();

            _snippetNode = new Wizards.SnippetsLibrary.SnippetNode(null, snippet)
            {
                Title = snippetTitle
            };
            Context = new ImportSnippetContext
            {
                Workspace = atlas.CurrentWorkspace,
                SnippetTitle = snippetTitle
            };
            System.ComponentModel.PropertyChangedEventManager.AddHandler(Context, OnSnippetExistStateChanged, GetPropertyName(() => Context.IsSnippetExists));
        }

        void OnSnippetExistStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateWizardLabel();
        }

        ImportSnippetContext Context { get; set; }

        private IAtlasController Atlas { get; set; }

        public AtlasSnippet Snippet { get; set; }

        private ISaveSnippetWizardCallback Callback { get; set; }

        private Wizard Wizard { get; set; }

        public Navigation Navigation { get; set; }

        public void ShowSave()
        {
            // The selector must exist before GetDependentQueries runs, because each query node it
            // builds binds to the selector's preview command.
            SelectSaveLocation = new WorkspaceFolderSelectorViewModel(Atlas, Navigation, Context, OnSelectLocationCompleted);
            var dependentQueries = GetDependentQueries();
            SelectSaveLocation.DependentQueries.AddRange(dependentQueries);

            var scene3ItemModel = new WizardItem(Wizard)
            {
                Title = SaveSnippetTitle,
                Content = SelectSaveLocation,
                NextCommand = SelectSaveLocation.NextCommand
            };
            Wizard.NumSteps = 2;
            Wizard.Items.Add(scene3ItemModel);
            Wizard.Active = scene3ItemModel;

            Navigation.ClearForwardHistory();
            // The inner Wizard object, not this class, is pushed onto navigation and made active.
            Navigation.Push(Wizard);
            Navigation.SetActive(Wizard, true);
        }

        /// <summary>
        /// Get all the queries which use entityset defined in clientquery
        /// </summary>
        System.Collections.Generic.List<QueryNode> GetDependentQueries()
        {
            var dependentQueries = new System.Collections.Generic.List<QueryNode>();
            if (Snippet != null)
            {
                // Only the first client query in the snippet is considered; without one, the
                // result is an empty list.
                var clientQuery = Snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
                if (clientQuery != null)
                {
                    foreach (var uploadQuery in Atlas.GetUploadQueries())
                    {
                        // Matches "=" followed by the client query's title, optionally followed by
                        // a dot and more text. Example: for a title Prices, the upload values
                        // "=Prices" and "=Prices.Amount" both match. Because the pattern is
                        // unanchored, "=PricesOld" matches as well. The title is escaped, so regex
                        // characters in it are taken literally. A null title becomes empty, and
                        // then any value containing "=" matches.
                        var hasClientValuesUploadColumns = uploadQuery.UploadTemplates
                            .SelectMany(template => template.Columns)
                            .Any(column => Regex.IsMatch(column.UploadValue ?? string.Empty, string.Format(@"={0}(\..+)?", Regex.Escape(clientQuery.ContentControlTitle ?? string.Empty))));

                        if (hasClientValuesUploadColumns)
                        {
                            var queryItem = new QueryNode(
                                uploadQuery.Title,
                                uploadQuery,
                                this.SelectSaveLocation.OnPreviewQueryCommand);
                            dependentQueries.Add(queryItem);
                        }
                    }
                }
            }
            return dependentQueries;
        }

        void OnSelectLocationCompleted(ImportSnippetContext context)
        {
            // Only the dependent query nodes the user ticked in the selector count.
            var selectedQueries = SelectSaveLocation.DependentQueries.Where(q => q.IsSelected).ToList();
            if (selectedQueries.Any())
            {
                // When any are ticked, every query after the first is replaced by the ticked
                // upload queries. Example: queries [A, B] with U1 ticked become [A, U1]. With none
                // ticked, the snippet's queries are left as they are.
                var currentQueries = Snippet.Queries.Skip(1);
                Snippet.Queries.RemoveRange(currentQueries);
                Snippet.Queries.AddRange(selectedQueries.Select(q => q.Query));
            }

            ShowMetadata();
        }

        WizardItem MetaDataStep { get; set; }
        void ShowMetadata()
        {
            // Forward steps from an earlier pass are cleared before the new metadata step is built
            // and appended.
            Wizard.ClearForwardHistory();
            var metaDataModel = new SnippetMetaDataViewModel(
                Atlas,
                _snippetNode.Snippet,
                (snippet) =>
                {
                    OnMetaDataCompleted();
                });
            var metaDataStep = new WizardItem(Wizard)
            {
                Title = SnippetMetaDataTitle,
                Content = metaDataModel,
                BackCommand = Wizard.PreviousItemCommand,
                NextCommand = metaDataModel.NextCommand
            };

            var step = metaDataStep;

            // Kept so that later IsSnippetExists changes relabel this step between "Save" and
            // "Save and replace".
            MetaDataStep = metaDataStep;
            UpdateWizardLabel();
            Wizard.Items.Add(step);
            Wizard.Active = step;
        }

        void UpdateWizardLabel()
        {
            if (MetaDataStep != null)
            {
                MetaDataStep.NextLabel = Context.IsSnippetExists ? "Save and replace" : "Save";
            }
        }

        void OnMetaDataCompleted()
        {
            try
            {
                // Returns without saving or any message when the title, workspace or directory is
                // missing. Exceptions from the callback are shown as an error rather than thrown.
                if (
                    string.IsNullOrEmpty(Context.SnippetTitle)
                    || Context.Workspace == null
                    || Context.Directory == null)
                {
                    return;
                }
                Callback.OnSaveCompleted(Context, _snippetNode.Snippet);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to save snippet", ex);
            }
        }

        public static SaveSnippetWizard Sample
        {
            get
            {
                var result = new SaveSnippetWizard(null, null, null, null, string.Empty);

                return result;
            }
        }
    }
}
