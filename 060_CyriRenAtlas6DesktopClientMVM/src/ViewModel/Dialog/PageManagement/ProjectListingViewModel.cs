/*
 * Lists the presentations in a workspace that a page can be copied into, and reports the user's
 * pick. Construction reads the callback's source project and source workspace, limits project
 * types to those allowed for the source, starts on the source workspace and loads its list. A
 * workspace change reported by WorkspaceSession reloads the list. NextCommand hands the current
 * workspace and the selected project back to the callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement
{
    public class ProjectListingViewModel : ViewModelBase
    {
        public WorkspaceSessionViewModel WorkspaceSession { get; set; }

        private IList<ProjectType> AllowedProjectTypes { get; set; }
        private IProjectListingCallback Callback { get; set; }
        private readonly ObservableCollection<Project> _projectViewModelList = new ObservableCollection<Project>();
        private Project _selectedItem;
        private ISimpleIoc Ioc { get; set; }
        
        public ProjectListingViewModel(IProjectListingCallback callback, IAtlasController atlas, ISimpleIoc ioc)
        {
            Callback = callback;
            // For a presentation switch, filter all presentations based on the one already open
            AllowedProjectTypes = ProjectDefaultConstants.SwitchTargetProjectTypes(callback.SourceProject.ProjectType);
            Ioc = ioc;
            WorkspaceSession = new WorkspaceSessionViewModel(atlas, OnSelectedWorkspaceChanged);
            // This must happen before LoadWorkspaceProjects, which reads CurrentWorkspace.
            WorkspaceSession.CurrentWorkspace = Callback.SourceWorkspace;
            LoadWorkspaceProjects();
        }

        private void LoadWorkspaceProjects()
        {
            // Clearing keeps the same collection instance bound to the view, so a reload only
            // changes its contents.
            _projectViewModelList.Clear();
            // A presentation is kept when its type is allowed and its name differs from the source
            // project's name, ignoring case. Because only names are compared, a source named
            // "Sales" also hides "SALES" in any other workspace.
            foreach (var project in WorkspaceSession.CurrentWorkspace.GetPresentations()
                .Where(presentation => AllowedProjectTypes.Contains(presentation.Presentation.ProjectType))
                .Where(presentation => !presentation.Presentation.Name.Equals(Callback.SourceProject.Name, StringComparison.InvariantCultureIgnoreCase))
                .Select(presentation => presentation.Presentation))
            {
                _projectViewModelList.Add(project);
            }
        }

        /// <summary>
        /// Passed to WorkspaceSessionViewModel in the constructor as its workspace-change handler.
        /// </summary>
        private void OnSelectedWorkspaceChanged()
        {
            LoadWorkspaceProjects();
        }

        public ObservableCollection<Project> ProjectViewModels { get { return _projectViewModelList; } }

        public Project SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    RaisePropertyChanged(() => SelectedItem);
                }
            }
        }
        
        public RelayCommand NextCommand
        {
            get
            {
                // A new command is built on every get, and the wizard item stores the instance it
                // read at construction.
                return new RelayCommand(() =>
                {
                    Callback.OnProjectSelected(WorkspaceSession.CurrentWorkspace, SelectedItem);
                },
                () =>
                {
                    // Next stays disabled until a project is selected, so the callback never
                    // receives a null project from this command.
                    return SelectedItem != null;
                });
            }
        }
    }
}
