/*
 * Hosts two tabs, existing projects and a snippets library, for choosing the project a drill down
 * opens. Apply and Design both set IsApply and then run the active tab's own command. Both tabs
 * report back through OnProjectSelected, which stamps ProjectName on the project and then either
 * applies it through the callback or opens the designer with apply wired to its completion. A
 * snippet first goes through connection checks and is then turned into a project with one page and
 * one pane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public class DrillDownSelectorContainerViewModel : ViewModelBase, ISnippetsLibraryManagerCallback
    {
        private string _selectedContextLabel;
        private int _activeTabIndex;
        public DrillDownSelectorContainerViewModel(IAtlasController atlas, IDrillDownSelector callback)
        {
            Callback = callback;
            Atlas = atlas;
            ProjectSelector = new ProjectSelectorViewModel(Atlas, OnProjectSelected);
            // The filter accepts every snippet and only reporting types are offered. This object
            // is passed as the library's callback so that its popups reach ShowPopup.
            SnippetsLibrary = new SnippetsLibrarySelectorViewModel(Atlas, snippet => true, this, OnSnippetSelected);
            SnippetsLibrary.CanBrowseAndLoadSnippet = true;
            SnippetsLibrary.IsSnippetsManagementEnabled = false;
            SnippetsLibrary.SupportedSnippetTypes = SnippetsLibrarySelectorViewModel.ReportingTypes.ToList();
            SnippetsLibrary.LoadSnippets();
        }

        private IAtlasController Atlas { get; set; }

        public ProjectSelectorViewModel ProjectSelector { get; set; }

        public SnippetsLibrarySelectorViewModel SnippetsLibrary { get; set; }

        private IDrillDownSelector Callback { get; set; }

        public string SelectedContextLabel
        {
            get { return _selectedContextLabel; }
            set { Set(() => SelectedContextLabel, ref _selectedContextLabel, value); }
        }

        /// <summary>
        /// Connection checks run first. If a data source needs fixing, the fix dialog is shown. A
        /// project is built only when the connections are reported valid, and a snippet with no
        /// ClientQuery yields no project, so nothing further happens.
        /// </summary>
        private void OnSnippetSelected(AtlasSnippet snippet)
        {
            var vm = new VerifyConnectionViewModel(Atlas);
            var param = new VerifyConnectionParameter(snippet.Queries)
                .OnNeedToFixConnection(ShowVerifyConnectionDialog)
                .OnConnectionsVerified(isValid =>
                {
                    if (isValid)
                    {
                        var project = CreateProjectFromSnippet(snippet);
                        if (project != null)
                        {
                            OnProjectSelected(project);
                        }
                    }
                });
            vm.VerifyConnections(param);
        }

        public int ActiveTabIndex
        {
            get {return _activeTabIndex;}
            set
            {
                // Besides the index, ActiveItem change is announced and WPF is told to re-query
                // CanExecute, so Apply and Design re-enable according to the newly active tab.
                Set(() => ActiveTabIndex, ref _activeTabIndex, value);
                RaisePropertyChanged(() => ActiveItem);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void ShowVerifyConnectionDialog(VerifyConnectionViewModel vm)
        {
            var connectionErrorTitle = AtlasLabel.Instance.FixDataSource;
            var connectionErrorMessage = AtlasLabel.Instance.OneOrMoreInvalidDataSources;
            Atlas.ShowVerifyConnectionDialog(vm, connectionErrorTitle, connectionErrorMessage);
        }

        private void OnProjectSelected(Project project)
        {
            // Overwrites whatever name the project carried with ProjectName, which may still be
            // null if it was never set.
            project.Name = ProjectName;
            if (IsApply)
            {
                Callback.Apply(project);
            }
            else
            {
                Callback.ShowDesigner(project, OnDesignerApply);
            }
        }

        private void OnDesignerApply(Project project)
        {
            Callback.Apply(project);
        }

        /// <summary>
        /// Uses only the first ClientQuery of the snippet. An empty title falls back to the
        /// snippet's file name without extension, so "Sales.xml" gives "Sales". The default
        /// project's pages are cleared so the drill down page is its only page.
        /// </summary>
        private static Project CreateProjectFromSnippet(AtlasSnippet snippet)
        {
            var query = snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
            if (query != null)
            {
                if (string.IsNullOrEmpty(query.ContentControlTitle))
                {
                    query.ContentControlTitle = System.IO.Path.GetFileNameWithoutExtension(snippet.LastFileName);
                }
                var project = ProjectSelectorViewModel.CreateDefaultProject();
                project.Pages.Clear();
                AddQueryAsDrillDownPage(project, query);
                return project;
            }
            return null;
        }

        /// <summary>
        /// Adds a visible, vertical, one-panel page whose dashboard has a single pane, then picks
        /// content that matches the query's presentation type.
        /// </summary>
        private static void AddQueryAsDrillDownPage(Project project, ClientQuery query)
        {
            var page = new Page { IsVisible = true };
            project.Pages.Add(page);
            page.PageLayout = PageLayout.OnePanel;
            page.Orientation = PageOrientation.Vertical;
            var dashboard = new Dashboard { DashboardPanes = new List<DashboardPane>() };
            page.Layout = dashboard;
            var pane = new DashboardPane();
            dashboard.DashboardPanes.Add(pane);

            var dict = project.ContentIdToPresentationQueryDict;

            var name = query.ContentControlTitle;
            var i = 1;
            // Makes the content id unique by appending a counter to the original title. For
            // example, if "Sales" is taken the loop tries "Sales1", then "Sales2", and so on.
            while (dict.ContainsKey(name))
            {
                name = query.ContentControlTitle + (i++);
            }
            query.ContentControlTitle = name;
            dict.Add(query.ContentControlTitle, query);
            page.Title = name;
            ContentBase content;
            if (query.GetPresentationType() == typeof(ReportPresentation))
            {
                content = new TableContent { TableStyle = new TableContentStyle() };
            }
            else if (query.GetPresentationType() == typeof(PivotPresentation))
            {
                content = new Pivot();
            }
            else if (query.GetPresentationType() == typeof(FormulaPresentation))
            {
                content = new TextContent();
            }
            else if (query.GetPresentationType() == typeof(ChartPresentation))
            {
                content = new ChartContent();
            }
            else
            {
                // By this point the page and the dictionary entry have already been added to the
                // project.
                throw new NotSupportedException(string.Format("Unsupported content type: '{0}'", query.GetPresentationType()));
            }
            content.Title = name;
            pane.Content = content;
        }

        /// <summary>
        /// Design-time instance with a null controller and callback; the constructor still loads
        /// snippets.
        /// </summary>
        public static DrillDownSelectorContainerViewModel Sample
        {
            get
            {
                try
                {
                    return new DrillDownSelectorContainerViewModel(null, null) { BackCommand = new RelayCommand(() => { }) };
                }
                catch (Exception ex)
                {
                    throw new Exception("Sample exception : " + ex.ToString());
                }
            }
        }

        private ViewModelBase ActiveItem
        {
            // Tab index 0 is the project selector; every other index means the snippets library.
            get { return ActiveTabIndex == 0 ? ProjectSelector as ViewModelBase : SnippetsLibrary; }
        }

        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Built fresh on each read. Whether it is enabled mirrors the active tab's own command.
        /// IsApply is set before that command runs because OnProjectSelected reads it to decide
        /// between applying and designing.
        /// </summary>
        public RelayCommand ApplyCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        IsApply = true;
                        if (ActiveItem == SnippetsLibrary)
                        {
                            SnippetsLibrary.LoadSnippetCommand.Execute(null);
                        }
                        else if (ActiveItem == ProjectSelector)
                        {
                            ProjectSelector.ActionCommand.Execute(null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Failed to apply", ex);
                    }
                }, () =>
                    ActiveItem == SnippetsLibrary ?
                        SnippetsLibrary.LoadSnippetCommand.CanExecute(null)
                        : ActiveItem == ProjectSelector && ProjectSelector.ActionCommand.CanExecute(null));
            }
        }

        /// <summary>
        /// Same path as Apply, but with IsApply false, so the selected project opens in the
        /// designer and is applied only when the designer calls OnDesignerApply.
        /// </summary>
        public RelayCommand DesignCommand
        {
            get { return new RelayCommand(() =>
            {
                try
                {
                    IsApply = false;
                    if (ActiveItem == SnippetsLibrary)
                    {
                        SnippetsLibrary.LoadSnippetCommand.Execute(null);
                    }
                    else if (ActiveItem == ProjectSelector)
                    {
                        ProjectSelector.ActionCommand.Execute(null);
                    }
                }
                catch (Exception ex)
                {
                    Atlas.View.ShowErrorMessage("Failed to design", ex);
                }
                    }, () => ActiveItem == SnippetsLibrary ?SnippetsLibrary.LoadSnippetCommand.CanExecute(null)
                        : ActiveItem == ProjectSelector && ProjectSelector.ActionCommand.CanExecute(null));
            }
        }

        /// <summary>
        /// Read when a tab reports its selection, so it holds whichever of Apply or Design ran
        /// last.
        /// </summary>
        private bool IsApply { get; set; }

        public string ProjectName { get; set; }
         
        /// <summary>
        /// Forwards popups requested by the snippets library to the drill down selector callback.
        /// </summary>
        public void ShowPopup(ShowDialogParameter parameter)
        {
            Callback.ShowPopup(parameter);
        }
    }
}
