/*
 * Exercises the page wizards and the new-page command against a DesktopParts set rooted in the
 * folder of the collection-wide DesktopHost. Each wizard test saves or builds presentations and
 * constructs a wizard view model. That view model gets a completion callback that captures the
 * resulting Project, plus the static Save as its save delegate. CheckAllAndApply then ticks every
 * top-level node on the active contents step and executes Next. Assertions read the captured
 * project, the wizard's node tree, or a presentation reloaded from the workspace's file list. The
 * new-page test instead assembles MainViewModel by hand with reflection and a recording
 * IDialogService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.DesktopClient.MVM;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement;
using Xunit;

namespace DesktopClient.Tests
{
    /// <summary>
    /// The page wizards MainViewModel's page commands open (DuplicatePageCommand, CopyToCommand,
    /// ImportPagesCommand), run on the controller as the desktop client builds it. The save given to
    /// them is MainViewModel's SaveProjectWorkspace less its thumbnail (rendered by the view).
    /// </summary>
    [Collection(DesktopHost.Collection)]
    public class PageTests
    {
        /// <summary>
        /// Shared by every test in the DesktopHost collection; only its Folder is used, as the root
        /// each test's DesktopParts is built on.
        /// </summary>
        private readonly DesktopHost _host;

        public PageTests(DesktopHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Matches the wizards' save delegate (workspace, project) and writes the presentation into
        /// that workspace, so the files the tests reload are the ones the wizards produced.
        /// </summary>
        private static void Save(IWorkspace workspace, Project project)
        {
            workspace.SavePresentation(project);
        }

        /// <summary>
        /// Precondition: the active wizard step shows a ContentsToCopyViewModel, otherwise the cast
        /// throws InvalidCastException. Only the top-level nodes of NodeList are set here;
        /// executing Next then advances the wizard, and in the tests that check it, the completion
        /// callback has run by the time this returns.
        /// </summary>
        private static void CheckAllAndApply(WizardViewModelBase wizard)
        {
            var contents = (ContentsToCopyViewModel)wizard.Wizard.Active.Content;
            foreach (var node in contents.NodeList)
            {
                node.IsChecked = true;
            }
            wizard.Wizard.NextCommand.Execute(null);
        }

        [Fact]
        public void NewPageFromTheMenuOpensTheNewPageDialogOnTheLoadedPresentation()
        {
            // Under Mono neither MainViewModel's constructor (it installs a DispatcherSynchronizationContext,
            // which Mono's WindowsBase doesn't implement, before it takes the dialog service from the
            // container) nor ProjectViewModel's (its thumbnail holds a PresentationCore ImageSource) can run:
            // the bare MainViewModel is given the service as that constructor sets it, and the project is
            // loaded and linked as LoadProjectViewModel does.
            var project = (ProjectViewModel)FormatterServices.GetUninitializedObject(typeof(ProjectViewModel));
            // Records the project handed to ShowNewPageDialog; every other dialog member throws
            // NotSupportedException, so a command taking any other dialog path fails the test.
            var dialogs = new Dialogs();
            var main = new MainViewModel { LoadedProject = project };
            // DialogService is looked up as a non-public instance property; if it were renamed,
            // GetProperty would return null and SetValue would throw NullReferenceException.
            typeof(MainViewModel).GetProperty("DialogService", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, dialogs);
            NodeHelper.LinkLogicalParent(project, main);
            // Marks a project as loaded. If ApplicationNewCommand took the new-project path
            // instead, the Dialogs double's ShowNewProjectDialog would throw.
            main.ViewState = ViewState.LoadedProject;

            main.ApplicationNewCommand.Execute(null);

            // Same checks reference identity: the dialog must receive exactly the uninitialized
            // view model set as LoadedProject.
            Assert.Same(project, dialogs.NewPageProject);
        }

        [Fact]
        public void DuplicatingAPageAddsACopyWithItsReportUnderFreeNamesAndSavesTheProject()
        {
            var parts = new DesktopParts(_host.Folder);
            var project = DesktopParts.SalesProject("Quarter");
            // Saving first gives the workspace exactly one presentation file, which the Single()
            // on the reload below depends on.
            parts.Workspace.SavePresentation(project);
            Project completed = null;

            // The source page is Pages[0] ("Sales"); the callback stores the project the wizard
            // completes with.
            var duplicate = new DuplicatePageViewModel(parts.Controller, parts.Workspace, project, project.Pages[0], (w, p) => completed = p, Save);
            CheckAllAndApply(duplicate);

            Assert.NotNull(completed);
            // The copy goes before the original and takes the "_Copy" suffix: "Sales" becomes
            // "Sales_Copy", listed ahead of "Sales".
            Assert.Equal(new[] { "Sales_Copy", "Sales" }, completed.Pages.Select(p => p.Title));
            var copiedContent = completed.Pages[0].Layout.GetContents().Single().Title;
            // The copied content's title differs from the original report's "Vouchers", and the
            // presentation's query dictionary must hold an entry keyed by that new title.
            Assert.NotEqual("Vouchers", copiedContent);
            Assert.Equal(copiedContent, completed.ContentIdToPresentationQueryDict[copiedContent].ContentControlTitle);
            // Still a single file: duplicating writes into the same presentation rather than
            // adding one, and the reload shows both pages were saved.
            var saved = Workspace.LoadPresentation(parts.Workspace.GetPresentationFileList().Single().FileName);
            Assert.Equal(2, saved.Pages.Count);
            // The project passed in keeps its one page, so the completed project is a separate
            // instance.
            Assert.Single(project.Pages);
        }
    
        [Fact]
        public void CopyingAPageToAnotherPresentationPutsItFirstWithItsReportAndSavesThatPresentation()
        {
            var parts = new DesktopParts(_host.Folder);
            var source = DesktopParts.SalesProject("North");
            var target = DesktopParts.SalesProject("South");
            parts.Workspace.SavePresentation(source);
            parts.Workspace.SavePresentation(target);
            Project completed = null;

            // Unlike DuplicatePageViewModel, this wizard also takes the add-in core and the Ioc
            // container, and starts on a listing of target presentations.
            var copy = new CopyPageWizardViewModel(parts.Controller, parts.AddInCore, parts.Workspace, source, source.Pages[0], (w, p) => completed = p, parts.Ioc, Save);
            var listing = (ProjectListingViewModel)copy.Wizard.Active.Content;
            // The listing offers the other saved presentation only; the source "North" is left
            // out.
            Assert.Equal(new[] { "South" }, listing.ProjectViewModels.Select(p => p.Name));
            listing.SelectedItem = listing.ProjectViewModels.Single();
            // Next moves from the listing to the contents step that CheckAllAndApply casts to.
            copy.Wizard.NextCommand.Execute(null);
            CheckAllAndApply(copy);

            Assert.Equal("South", completed.Name);
            Assert.Equal(new[] { "Sales_Copy", "Sales" }, completed.Pages.Select(p => p.Title));
            // With two files in the workspace, the target is picked by its name without extension.
            var saved = Workspace.LoadPresentation(parts.Workspace.GetPresentationFileList().Single(f => System.IO.Path.GetFileNameWithoutExtension(f.FileName) == "South").FileName);
            // Two entries: the target's own report plus the copied page's.
            Assert.Equal(2, saved.ContentIdToPresentationQueryDict.Count);
        }

        [Fact]
        public void ImportingPagesCopiesTheChosenPagesOfAnExportedPresentationIntoTheLoadedOne()
        {
            var parts = new DesktopParts(_host.Folder);
            var exported = DesktopParts.SalesProject("Exported");
            // Renaming the exported page separates it from the loaded project's own "Sales" page:
            // it arrives as "Costs_Copy", ahead of "Sales".
            exported.Pages[0].Title = "Costs";
            // The loaded project is never saved here, so the file existence check below shows the
            // import itself wrote it.
            var loaded = DesktopParts.SalesProject("Loaded");
            Project completed = null;

            var import = new ImportPagesViewModel(parts.Controller, parts.AddInCore, exported, parts.Workspace, loaded, (w, p) => completed = p, Save);
            // The import passes through two contents steps, each of which CheckAllAndApply ticks
            // and advances.
            CheckAllAndApply(import);
            CheckAllAndApply(import);

            // The import completes with the loaded instance itself, modified in place, unlike the
            // duplicate wizard, which completes with another project.
            Assert.Same(loaded, completed);
            Assert.Equal(new[] { "Costs_Copy", "Sales" }, loaded.Pages.Select(p => p.Title));
            Assert.True(parts.Workspace.IsProjectFileExists("Loaded"));
        }

        [Fact]
        public void ImportingTwoPagesListsUnderEachPageOnlyTheReportOfItsOwnContent()
        {
            var parts = new DesktopParts(_host.Folder);
            var exported = DesktopParts.SalesProject("Exported");
            var canvas = new Canvas();
            // A second page whose canvas holds one table content titled "Payments", with a query
            // registered under that title, so each page has exactly one report of its own.
            canvas.DiagramNodes.Add(new DiagramNode { Content = new TableContent { Title = "Payments" }, Width = 200, Height = 100 });
            exported.Pages.Add(new Page { Title = "Costs", Layout = canvas, IsVisible = true });
            exported.ContentIdToPresentationQueryDict["Payments"] = DesktopParts.Vouchers("Payments", "C-200");
            var loaded = DesktopParts.SalesProject("Loaded");

            var import = new ImportPagesViewModel(parts.Controller, parts.AddInCore, exported, parts.Workspace, loaded, (w, p) => { }, Save);
            // Only one step is applied, so the assertions read the contents step active after it.
            CheckAllAndApply(import);

            // Page nodes are found by their Content type; under each, the child named REPORTS_NODE
            // lists the reports, giving strings such as "Sales: Vouchers".
            var pages = ((ContentsToCopyViewModel)import.Wizard.Active.Content).NodeList.Where(node => node.Content is Page);
            Assert.Equal(new[] { "Sales: Vouchers", "Costs: Payments" },
                pages.Select(page => page.Name + ": " + string.Join(", ", page.Children.Single(node => node.Name == WizardViewModelBase.REPORTS_NODE).Children.Select(report => report.Name))));
        }

        [Fact]
        public void ImportingFromAPresentationWithoutPagesListsItsParametersUnchecked()
        {
            var parts = new DesktopParts(_host.Folder);
            // A presentation with no pages and a single parameter, "Account".
            var exported = new Project { Name = "Empty", ProjectType = ProjectType.Presentation };
            exported.Parameters["Account"] = new DocumentParameter { Name = "Account", Value = "C-100" };
            var loaded = DesktopParts.SalesProject("Loaded");

            var import = new ImportPagesViewModel(parts.Controller, parts.AddInCore, exported, parts.Workspace, loaded, (w, p) => { }, Save);
            CheckAllAndApply(import);

            var parameters = ((ContentsToCopyViewModel)import.Wizard.Active.Content).NodeList.Single(node => node.Name == WizardViewModelBase.PARAMETERS_NODE);
            Assert.Equal(new[] { "Account" }, parameters.Children.Select(node => node.Name));
            // The parameter node is listed but left unchecked after the step.
            Assert.False(parameters.Children.Single().IsChecked);
        }

        /// <summary>The desktop client's dialogs as far as the new page needs them: the project its dialog opens on.</summary>
        private sealed class Dialogs : IDialogService
        {
            /// <summary>
            /// Set only by ShowNewPageDialog; null until the command opens that dialog.
            /// </summary>
            public ProjectViewModel NewPageProject { get; private set; }
            public void ShowNewPageDialog(ProjectViewModel projectViewModel) => NewPageProject = projectViewModel;
            public void CloseModalWindow() => throw new NotSupportedException();
            public void ShowErrorMessage(string error, Exception exception = null) => throw new NotSupportedException();
            public void ShowNewProjectDialog(IWorkspace currentWorkspace) => throw new NotSupportedException();
            public string ShowFolderBrowserDialog() => throw new NotSupportedException();
            public string ShowOpenFileDialog() => throw new NotSupportedException();
            public void ShowErrorMessageAndExit(string error) => throw new NotSupportedException();
            public void StartDesktopClient(DesktopClientStartOptions options) => throw new NotSupportedException();
            public void ShowSaveAsDialog(ProjectSaveAsViewModel saveAs) => throw new NotSupportedException();
            public void ShowPublishDialog(PublishProjectViewModel publishProjectViewModel) => throw new NotSupportedException();
            public void ShowRenameDialog(RenameProjectViewModel viewModel) => throw new NotSupportedException();
            public void ShowNewProjectVersionDialog(Action<NewProjectVersionViewModel> applyCallback) => throw new NotSupportedException();
            public void ShowRevertToVersionDialog(IEnumerable<ProjectVersion> projectVersions, Action<ProjectVersion> applyCallback) => throw new NotSupportedException();
            public void ShowManageVersionsDialog(IEnumerable<ProjectVersion> projectVersions, Action<IEnumerable<ProjectVersion>> applyCallback, Action<ProjectVersion> exportCallback) => throw new NotSupportedException();
            public void ShowCopyPageDialog(CopyPageWizardViewModel copyPageWizardViewModel) => throw new NotSupportedException();
            public void ShowExportPagesDialog(ExportPagesViewModel exportPagesViewModel) => throw new NotSupportedException();
            public void ShowImportPagesDialog(ImportPagesViewModel importPagesViewModel) => throw new NotSupportedException();
            public void ShowDuplicatePageDialog(DuplicatePageViewModel duplicatePageViewModel) => throw new NotSupportedException();
            public void ShowDialog(object viewModel, ShowDialogInfo info) => throw new NotSupportedException();
        }
    }
}
