/*
 * Publishes a project into one folder per user group under a publish location. The constructor
 * gets the user groups and the mobile publish location from ClientService, using the client's
 * application and client configs, and wraps each group in a selectable UserGroupViewModel.
 * PublishCommand is enabled only when the target path is non-empty and at least one group is
 * ticked. When it runs, it creates the target and a "Presentations" folder for each ticked group,
 * calls SaveAction once per group, and then raises CloseRequest. An exception stops the loop and
 * is shown through the add-in view, and the dialog stays open.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog
{
    public class PublishProjectViewModel : ViewModelBase, IViewModelDialog
    {
        #region Private fields

        private readonly Project _project;
        private readonly IAddInView _addInView;
        #endregion

        #region public properties
        /// <summary>
        /// Called with the project and one group's Presentations folder per ticked group; the
        /// setter lets it be replaced after construction.
        /// </summary>
        public Action<Project, string> SaveAction { get; set; }

        public event Action CloseRequest;
        #endregion

        public PublishProjectViewModel(Project project, IAtlasClientService client, IAddInView addInView, Action<Project, string> saveAction)
        {
            SaveAction = saveAction;
            _project = project;
            _addInView = addInView;

            // Groups are read only once, here; the list is not refreshed later.
            foreach (var userGroup in ClientService.GetUserGroups(client.GetApplicationConfig(), client.GetClientConfig()))
            {
                UserGroupsList.Add(new UserGroupViewModel(userGroup));
            }

            // TargetPath is set only here and raises no change notification, so whether Publish
            // can run depends on this value from the start.
            TargetPath = ClientService.GetMobilePublishLocation(client.GetApplicationConfig(), client.GetClientConfig());
        }
        private readonly ObservableCollection<UserGroupViewModel> _userGroupsList = new ObservableCollection<UserGroupViewModel>();
        public ObservableCollection<UserGroupViewModel> UserGroupsList
        {
            get { return _userGroupsList; }
        }

        public string TargetPath { get; private set; }

        public RelayCommand PublishCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            #region Check the validity of the Target Path; if it's not, create it

                            // CreateDirectory also creates any missing parent folders.
                            if (!Directory.Exists(TargetPath))
                            {
                                Directory.CreateDirectory(TargetPath);
                            }

                            #endregion
                            // Only ticked groups are visited, in list order. With TargetPath "P"
                            // and group "Sales", the folder is P\Sales\Presentations.
                            foreach (var userGroup in UserGroupsList.Where(userGroup => userGroup.IsSelected))
                            {
                                //Create the userGroup folder on the target, if it doesn't exist
                                var targetUserGroupFolder = Path.Combine(TargetPath, userGroup.Name, "Presentations");
                                if (!Directory.Exists(targetUserGroupFolder))
                                {
                                    Directory.CreateDirectory(targetUserGroupFolder);
                                }

                                //Copy presentation to the userGroups folders
                                SaveAction(_project, targetUserGroupFolder);
                            }


                            //Close the Dialog uppon completion
                            if (CloseRequest != null)
                                CloseRequest();


                        }
                        catch (Exception ex)
                        {
                            // Groups saved before the failure stay saved, and CloseRequest is not
                            // raised.
                            _addInView.ShowErrorMessage(ex.Message, ex);
                        }
                    },
                    () =>
                        !(string.IsNullOrEmpty(TargetPath)) &&
                        UserGroupsList.Any(userGroup => userGroup.IsSelected)
                    );
            }
        }


        /// <summary>
        /// Sample instance built from ClientService.Client() with a fixed project name and no
        /// add-in view or save action.
        /// </summary>
        public static PublishProjectViewModel SampleData
        {
            get
            {
                return new PublishProjectViewModel(new Project()
                    {
                        Name = "Project Title"
                    },ClientService.Client(),null,null);
            }
        }
    }

    /// <summary>
    /// Checkbox row for one user group: it keeps only the group's name and a selection flag.
    /// </summary>
    public class UserGroupViewModel : ViewModelBase
    {
        private bool _isSelected;


        public UserGroupViewModel(UserGroup userGroup)
        {
            Name = userGroup.Name;
        }

        public string Name { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value twice
                // notifies once.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }
    }
}
