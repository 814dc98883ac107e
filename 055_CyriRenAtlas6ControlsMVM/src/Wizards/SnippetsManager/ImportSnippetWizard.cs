/*
 * Drives a three-step import wizard: browse for a snippet file, choose a workspace location, then
 * map the snippet's data sources. Each step's view model reports back through a callback
 * implemented here: OnBrowseCompleted, then the OnSelectLocationCompleted delegate, then
 * OnMapDataSourcesCompleted. The first two each append the next WizardItem and activate it. One
 * ImportSnippetContext carries the file, workspace, directory and title across the steps.
 * ShowImport starts the flow, and the last callback hands the collected values to
 * IImportSnippetWizardCallback.OnImportCompleted. The map step's Next label switches to replace
 * wording whenever the context reports that the snippet already exists.
 */
using System.IO;

using GalaSoft.MvvmLight.Command;

using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class ImportSnippetWizard : GalaSoft.MvvmLight.ViewModelBase, IMapSnippetDataSourcesCallback, IBrowseSnippetCallback, INavigation, IHelpSource
    {
        private const string BrowseSnippetTitle = "Import Snippet";
        private const string SelectLocationTitle = "Select Location";
        private const string MapDataSourcesTitle = "Map Data Sources";

        public ImportSnippetWizard(IAtlasController atlas, IWorkspace workspace, Navigation navigation, IImportSnippetWizardCallback callback)
        {
            Wizard = new Wizard();
            Atlas = atlas;
            Navigation = navigation;
            Callback = callback;
            Help = HelpViewModel.Empty;
            Context = new ImportSnippetContext
            {
                Workspace = workspace
            };
            // Weak event subscription filtered to IsSnippetExists, so the context does not keep
            // this wizard alive and changes to other properties do not trigger relabeling.
            System.ComponentModel.PropertyChangedEventManager.AddHandler(Context, OnSnippetExistStateChanged, GetPropertyName(() => Context.IsSnippetExists));
        }

        void OnSnippetExistStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateWizardStepNextLabels();
        }

        void UpdateWizardStepNextLabels()
        {
            // The map step exists only after ShowMapDataSources has run; before that, changes to
            // the existence flag have nothing to relabel.
            if (MapWizardStep != null)
            {
                MapWizardStep.NextLabel = Context.IsSnippetExists ? "Import and replace" : "Import";
            }
        }

        ImportSnippetContext Context { get; set; }

        private IAtlasController Atlas { get; set; }

        public Navigation Navigation { get; set; }

        private IImportSnippetWizardCallback Callback { get; set; }

        public Wizard Wizard { get; set; }

        /// <summary>
        /// Design-time instance with null atlas, workspace and callback, all three steps prefilled
        /// with sample content and the first one active.
        /// </summary>
        public static ImportSnippetWizard Sample
        {
            get
            {
                var result = new ImportSnippetWizard(null, null, new Navigation(), null);
                result.Wizard.Items.Add(new WizardItem { Title = BrowseSnippetTitle, Content = BrowseSnippetViewModel.Sample });
                result.Wizard.Items.Add(new WizardItem { Title = SelectLocationTitle, Content = WorkspaceFolderSelectorViewModel.Sample });
                result.Wizard.Items.Add(new WizardItem { Title = MapDataSourcesTitle, Content = MapSnippetDataSourcesViewModel.Sample });
                result.Wizard.SetActive(result.Wizard.Items[0], false);
                result.Wizard.NumSteps = 3;
                return result;
            }
        }

        /// <summary>
        /// Resets the wizard to just the browse step and sets NumSteps to 3 up front, because the
        /// later steps are appended only as each one completes. It then pushes this wizard onto
        /// navigation after dropping any forward history.
        /// </summary>
        public void ShowImport()
        {
            var browseModel = new BrowseSnippetViewModel(Atlas, this);
            // The first step's Back leaves the wizard through the outer navigation, while later
            // steps go back with Wizard.PreviousItemCommand.
            var browseItem = new WizardItem(Wizard)
            {
                Title = BrowseSnippetTitle,
                Content = browseModel,
                BackCommand = Navigation.BackCommand,
                NextCommand = browseModel.NextCommand
            };
            Wizard.Items.Clear();
            Wizard.NumSteps = 3;
            Wizard.Items.Add(browseItem);
            Wizard.Active = browseItem;

            Navigation.ClearForwardHistory();
            Navigation.Push(this);
            Navigation.Active = this;
        }

        /// <summary>
        /// Copies workspace, directory and title from the context the selector reports back;
        /// SnippetFile is not copied and stays as OnBrowseCompleted set it.
        /// </summary>
        void OnSelectLocationCompleted(ImportSnippetContext context)
        {
            Context.Workspace = context.Workspace;
            Context.Directory = context.Directory;
            Context.SnippetTitle = context.SnippetTitle;

            ShowMapDataSources();
        }

        /// <summary>
        /// Needs non-null Context.SnippetFile and Context.Workspace: the snippet is loaded through
        /// the workspace from the file's full path and wrapped in a node for the mapping view
        /// model.
        /// </summary>
        void ShowMapDataSources()
        {
            var snippetFile = Context.SnippetFile;
            var snippet = Context.Workspace.LoadSnippet(snippetFile.FullName);
            var snippetNode = SnippetNode.Create(snippetFile.FullName, snippet);

            var mapDataSourcesModel = new MapSnippetDataSourcesViewModel(
                Atlas,
                this,
                snippetNode);
            var mapDataSourcesStep = new WizardItem(Wizard)
                {
                    Title = MapDataSourcesTitle,
                    Content = mapDataSourcesModel,
                    BackCommand = Wizard.PreviousItemCommand,
                    NextCommand = mapDataSourcesModel.NextCommand
                };
            var step = mapDataSourcesStep;
            // Kept so that later IsSnippetExists changes can relabel this step; the call below
            // sets the label for the current state right away.
            MapWizardStep = mapDataSourcesStep;
            UpdateWizardStepNextLabels();
            // Forward steps left from an earlier pass are cleared before this newly built step is
            // appended and made active.
            Wizard.ClearForwardHistory();
            Wizard.Items.Add(step);
            Wizard.Active = step;
        }

        WizardItem MapWizardStep { get; set; }

        #region IMapSnippetDataSourcesCallback Members

        /// <summary>
        /// Final step: passes the mapped snippet along with the workspace, directory and title
        /// gathered in the context; this method does no import itself.
        /// </summary>
        public void OnMapDataSourcesCompleted(AtlasSnippet snippet)
        {
            Callback.OnImportCompleted(
                Context.Workspace,
                Context.Directory,
                snippet,
                Context.SnippetTitle);
        }

        #endregion


        #region IBrowseSnippetCallback Members

        /// <summary>
        /// Setting SnippetFile also resets SnippetTitle to the file's name, replacing a title from
        /// an earlier pass. The location selector is given this same Context and reports back
        /// through OnSelectLocationCompleted.
        /// </summary>
        public void OnBrowseCompleted(FileInfo snippetFile)
        {
            Context.SnippetFile = snippetFile;

            var workspaceSelectorModel = new WorkspaceFolderSelectorViewModel(
                Atlas,
                Navigation,
                Context,
                this.OnSelectLocationCompleted)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.ImportSnippets.WorkspaceSelector)
            };

            var workspaceSelectorStep = new WizardItem(Wizard)
            {
                Title = SelectLocationTitle,
                Content = workspaceSelectorModel,
                BackCommand = Wizard.PreviousItemCommand,
                NextCommand = workspaceSelectorModel.NextCommand
            };
            // On the first pass MapWizardStep is still null, so this has no effect; on a later
            // pass it refreshes the label of the previously built map step.
            UpdateWizardStepNextLabels();
            Wizard.ClearForwardHistory();
            Wizard.Items.Add(workspaceSelectorStep);
            Wizard.Active = workspaceSelectorStep;
        }

        #endregion

        #region IHelpSource Members

        /// <summary>
        /// Starts as HelpViewModel.Empty; the individual steps carry their own feature help.
        /// </summary>
        public HelpViewModel Help { get; set; }

        #endregion
    }
}
