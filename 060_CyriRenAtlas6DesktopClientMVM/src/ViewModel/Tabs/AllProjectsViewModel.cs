/*
 * Tab listing all projects. It offers sort and group choices, tracks the selected project file,
 * and opens a project through the main view model. The sort and group option lists are built on
 * first read, and each selected option defaults to its list's first entry, "None". MainViewModel
 * and IAddInView are resolved from the SimpleIoc container on each use, so Ioc must be set before
 * Main or the load command is used.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs
{

    public class AllProjectsViewModel : TabViewModel
    {
        public ISimpleIoc Ioc { get; set; }

        /// <summary>
        /// Leaves Ioc and Title unset; Ioc has to be assigned before Main is read.
        /// </summary>
        public AllProjectsViewModel()
        {
        }

        public AllProjectsViewModel(ISimpleIoc ioc)
        {
            Ioc = ioc;
            Title = AtlasLabel.Instance.AllPresentations;
        }

        #region Commands

        public RelayCommand<ProjectFileViewModel> LoadSelectedProjectCommand
        {
            get
            {
                // A new command is built on each read; a null parameter does nothing.
                return new RelayCommand<ProjectFileViewModel>(projectViewModel =>
                    {
                        try
                        {
                            if (projectViewModel != null)
                            {
                                Main.ImportProjectFile(projectViewModel.FileName, true);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            // The error path also resolves through Ioc, so it needs the container
                            // too.
                            Ioc.GetInstance<IAddInView>().ShowErrorMessage(exception.Message, exception);
                        }
                    }
                    );
            }
        }

        #endregion

        #region Sortable properties

        private List<ProjectSortPropertyViewModel> _projectSortByTypes;

        public List<ProjectSortPropertyViewModel> ProjectSortByTypes
        {
            get
            {
                // Built once on first read. Sort labels are literal strings, while group labels
                // come from AtlasLabel.
                return _projectSortByTypes ?? (
                    _projectSortByTypes = new List<ProjectSortPropertyViewModel>
                    {
                        new ProjectSortPropertyViewModel(ProjectSortProperty.None, "None"),
                        new ProjectSortPropertyViewModel(ProjectSortProperty.Name, "Name"),
                        new ProjectSortPropertyViewModel(ProjectSortProperty.DateModified, "Date modified"),
                        new ProjectSortPropertyViewModel(ProjectSortProperty.DateCreated, "Date created"), 
                    }
                    );
            }
            // Assigning raises no notification and does not reset SelectedSortBy.
            set { _projectSortByTypes = value; }
        }

        private ProjectSortPropertyViewModel _selectedSortBy;
        public ProjectSortPropertyViewModel SelectedSortBy
        {
            // Defaults to the first option; if an empty list was assigned, First() throws
            // InvalidOperationException.
            get { return _selectedSortBy ?? (_selectedSortBy = ProjectSortByTypes.First()); }
            // Set compares through the Value-based Equals, so a new instance with the same Value
            // raises no change.
            set { Set(() => SelectedSortBy, ref _selectedSortBy, value); }
        }

        /// <summary>
        /// Starts at the enum's zero value.
        /// </summary>
        private SortOrder _sortOrder;
        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { Set(() => SortOrder, ref _sortOrder, value); }
        }

        #endregion

        #region Groupable properties

        private List<ProjectGroupPropertyViewModel> _projectGroupByTypes;

        public List<ProjectGroupPropertyViewModel> ProjectGroupByTypes
        {
            get
            {
                return _projectGroupByTypes ?? (
                    _projectGroupByTypes = new List<ProjectGroupPropertyViewModel>
                    {
                        new ProjectGroupPropertyViewModel(ProjectGroupProperty.None, AtlasLabel.Instance.None),
                        new ProjectGroupPropertyViewModel(ProjectGroupProperty.ProjectType, AtlasLabel.Instance.PresentationType),
                        new ProjectGroupPropertyViewModel(ProjectGroupProperty.DateModified, AtlasLabel.Instance.DateModified),
                        new ProjectGroupPropertyViewModel(ProjectGroupProperty.DateCreated, AtlasLabel.Instance.DateCreated), 
                    }
                    );
            }
            set { _projectGroupByTypes = value; }
        }

        private ProjectGroupPropertyViewModel _selectedGroupBy;
        public ProjectGroupPropertyViewModel SelectedGroupBy
        {
            // Same defaulting as SelectedSortBy, using the group list.
            get { return _selectedGroupBy ?? (_selectedGroupBy = ProjectGroupByTypes.First()); }
            set { Set(() => SelectedGroupBy, ref _selectedGroupBy, value); }
        }

        #endregion

        public MainViewModel Main
        {
            // Resolved again on every read; nothing is cached.
            get { return Ioc.GetInstance<MainViewModel>(); }
        }

        private ProjectFileViewModel _selectItem;
        public ProjectFileViewModel SelectedItem
        {
            get { return _selectItem; }
            set
            {
                // Notifies only when a different item is assigned.
                if (_selectItem != value)
                {
                    _selectItem = value;
                    RaisePropertyChanged(() => SelectedItem);
                }
            }
        }
    }
}
