/*
 * Tab for one opened project. It offers page sort options, navigates to a page and reorders pages
 * by drag. ShowPageCommand is built once and cached, while MovePageCommand is rebuilt on each
 * read. Both go through MainViewModel, which is resolved from Ioc on each access. Navigation calls
 * Main.NavigateToPage. A move calls Project.MovePages and then Main.BuildTabPages under a busy
 * cursor, and failures are reported through Main.AddInView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs
{
    public class LoadedProjectViewModel : TabViewModel
    {
        private RelayCommand<PageViewModel> _showPageCommand;

        public LoadedProjectViewModel(ISimpleIoc ioc, ProjectViewModel project)
        {
            Ioc = ioc;
            Project = project;
            // The title is copied once; later project title changes do not reach the tab.
            Title = project.Title;
        }

        public static LoadedProjectViewModel SampleProject
        {
            get
            {
                try
                {
                    var projectViewModel = ProjectViewModel.CreateSample("Project Title");
                    // Design-time instance with no container, so Main cannot be resolved from it.
                    return new LoadedProjectViewModel(null, projectViewModel);
                }
                catch (Exception exception)
                {
                    // The stack trace goes into the message, and the original exception is kept as
                    // the inner exception.
                    throw new Exception("Failed to create sample: " + exception.StackTrace, exception);
                }
            }
        }
        public ISimpleIoc Ioc { get; set; }

        public ProjectViewModel Project { get; private set; }

        #region Commands

        public RelayCommand<PageViewModel> ShowPageCommand
        {
            get
            {
                // Cached so each read returns the same command instance; a null page is ignored.
                return _showPageCommand ?? (
                    _showPageCommand = new RelayCommand<PageViewModel>(pageViewModel =>
                    {
                        if (pageViewModel != null)
                        {
                            Main.NavigateToPage(Project, pageViewModel);
                        }
                    })
                    );
            }
        }

        #endregion

        #region Sortable properties

        private List<PageSortPropertyViewModel> _sortByTypes;

        public List<PageSortPropertyViewModel> SortByTypes
        {
            get
            {
                // Built on first read; the first entry, page number, is the default sort.
                return _sortByTypes ?? (
                    _sortByTypes = new List<PageSortPropertyViewModel>
                        {
                            new PageSortPropertyViewModel(PageSortProperty.PageNumber, "Page number"),
                            new PageSortPropertyViewModel(PageSortProperty.Name, "Name"),
                        }
                    );
            }
            set { _sortByTypes = value; }
        }

        private PageSortPropertyViewModel _selectedSortBy;
        public PageSortPropertyViewModel SelectedSortBy
        {
            get { return _selectedSortBy ?? (_selectedSortBy = SortByTypes.First()); }
            // Equality uses Value, so an equal option raises no change.
            set { Set(() => SelectedSortBy, ref _selectedSortBy, value); }
        }

        private SortOrder _sortOrder;
        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { Set(() => SortOrder, ref _sortOrder, value); }
        }

        #endregion

        public MainViewModel Main
        {
            // Resolved through Ioc on every read, so Ioc must be set.
            get { return Ioc.GetInstance<MainViewModel>(); }
        }

        public RelayCommand<DragMoveParameter> MovePageCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter>(move =>
                    {
                        try
                        {
                            // The busy cursor ends when the using block exits, including on an
                            // exception.
                            using (new BusyCursor())
                            {
                                // From and To are passed through unchanged; a null move throws
                                // here and is reported below.
                                Project.MovePages(move.From, move.To);

                                // Tab pages are rebuilt only if MovePages succeeded.
                                Main.BuildTabPages();
                            }
                        }
                        catch (Exception exception)
                        {
                            // The user sees a fixed message; the detail travels in the exception.
                            Main.AddInView.ShowErrorMessage("Failed to move page", exception);
                        }
                    }
                    );
            }
        }
    }
}
