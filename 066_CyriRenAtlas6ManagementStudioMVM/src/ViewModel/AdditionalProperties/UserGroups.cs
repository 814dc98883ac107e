/*
 * View models for user groups: a page listing all groups, a modal dialog that edits one group's
 * settings, a dialog that chooses which groups a service uses, and a page showing one service's
 * groups. They talk through the MVVM Light messenger. The list page answers GetUserGroups
 * requests, which the edit dialog uses for its name checks. The selection dialog fetches groups
 * with GetAvailableUserGroups and hands the checked ones to
 * ServiceUserGroupsViewModel.SetUserGroups, which compares them by Id and calls the proxy. Each
 * dialog closes itself by sending CloseModalWindow.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Designer.DB.MVM;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementStudio.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    /// <summary>
    /// Properties page for all user groups; it holds no list of its own and reads everything from
    /// the tree node it was built with.
    /// </summary>
    public class UserGroupsViewModel : PropertiesPageViewModelBase
    {
        private readonly UserGroupsTreeNodeViewModel _treeNodeVm;

        public UserGroupsViewModel(UserGroupsTreeNodeViewModel treeNodeVm)
        {
            _treeNodeVm = treeNodeVm;

            AddNewUserGroupCommand = new RelayCommand(()=>
            {
                _treeNodeVm.AddNewUserGroupCommand.Execute(null);
            });

            // While registered, this answers every GetUserGroups request with a new List holding
            // the same view model objects, so the caller can enumerate it even if the tree node's
            // collection changes later.
            MessengerInstance.Register<NotificationMessageAction<List<UserGroupTreeNodeViewModel>>>(this, Constants.MessageToken.GetUserGroups, callback =>
            {
                callback.Execute(UserGroups.ToList());
            });
        }

        /// <summary>
        /// The setter discards the assigned value and only raises PropertyChanged, so an assignment
        /// just makes bindings re-read the tree node's collection.
        /// </summary>
        public ObservableCollection<UserGroupTreeNodeViewModel> UserGroups
        {
            get
            {
                return _treeNodeVm.UserGroupViewModelList;
            }
            set
            {
                RaisePropertyChanged(() => UserGroups);
            }
        }

        public string PageTitle
        {
            get
            {
                return "All User Groups";
            }
        }

        internal UserGroupsTreeNodeViewModel TreeNodeViewModel
        {
            get
            {
                return _treeNodeVm;
            }
        }

        public RelayCommand AddNewUserGroupCommand { get; set; }
    }

    /// <summary>
    /// Edits a copy of the group's settings; the source view model changes only when SaveSettings
    /// is called from SaveAndClose.
    /// </summary>
    public class EditUserGroupSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// True when no group in the GetUserGroups snapshot has this name, or when no snapshot was
        /// returned; it decides whether SaveAndClose checks uniqueness.
        /// </summary>
        private readonly bool _isNewGroup;
        private readonly UserGroupViewModel _userGroupVm;

        public EditUserGroupSettingsViewModel(UserGroupViewModel userGroupVm)
        {
            _userGroupVm = userGroupVm;

            var sourceUserGroup = userGroupVm.UserGroupSettings.UserGroup;

            var allUserGroups = GetUserGroups();
            if(allUserGroups != null)
            {
                // Editing an existing group named "Sales" finds itself in the list, so _isNewGroup
                // is false.
                var ug = allUserGroups.FirstOrDefault(g => g.Name == userGroupVm.Name);
                _isNewGroup = ug == null;
            }
            else
            {
                _isNewGroup = true;
            }
            
            
            // The copy keeps the source Id; with copyUsers false its Users refers to the same list
            // object as the source.
            var userGroupCopy = new UserGroup(sourceUserGroup.Id);
            CopyUserGroupSettings(sourceUserGroup, userGroupCopy, false);

            UserGroupSettings = new AtlasUserGroupViewModel(userGroupCopy, null);

            OkCommand = new RelayCommand(SaveAndClose, CanSave);
        }

        public AtlasUserGroupViewModel UserGroupSettings { get; private set; }

        public RelayCommand OkCommand { get; set; }

        /// <summary>
        /// Drives OkCommand's enabled state: a name of only spaces trims to "" and disables the
        /// button.
        /// </summary>
        private bool CanSave()
        {
            return !String.IsNullOrEmpty(UserGroupSettings.UserGroup.Name.Trim());
        }

        /// <summary>
        /// Copies the name, the user list and five flags. With copyUsers true and a non-null source
        /// list, dest gets a new list of the same User objects, so adding or removing there leaves
        /// src's list unchanged; otherwise both share one list.
        /// </summary>
        internal static void CopyUserGroupSettings(UserGroup src, UserGroup dest, bool copyUsers)
        {
            dest.Name = src.Name;
            dest.Users = src.Users;
            dest.Upload = src.Upload;
            dest.Excel = src.Excel;
            dest.Word = src.Word;
            dest.PowerPoint = src.PowerPoint;
            dest.Outlook = src.Outlook;

            if (copyUsers && src.Users != null)
            {
                dest.Users = new List<User>(src.Users.Count);
                foreach(var user in src.Users)
                {
                    dest.Users.Add(user);
                }
            }
        }

        private void SaveAndClose()
        {
            // Trims only when the last character is a space: "Sales " becomes "Sales", while "
            // Sales" keeps its leading space because the check fails.
            if (UserGroupSettings.Name.Length > 0 && UserGroupSettings.Name[UserGroupSettings.Name.Length - 1] == ' ')
            {
                UserGroupSettings.Name = UserGroupSettings.Name.Trim().ToString();
            }

            if (String.IsNullOrEmpty(UserGroupSettings.Name))
            {
                WpfMessageBoxHelper.Show("You must provide a name for the user group", "Input required", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information);
                return;
            }

            // Uniqueness is checked for new groups and for renamed groups. The comparison is exact and
            // case-sensitive, so "sales" and "Sales" are both accepted.
            if (_isNewGroup || UserGroupSettings.Name != _userGroupVm.Name)
            {
                var userGroups = GetUserGroups();
                if (userGroups != null)
                {
                    var group = userGroups.FirstOrDefault(g => g.Name == UserGroupSettings.Name);
                    if (group != null)
                    {
                        WpfMessageBoxHelper.Show("This user group name already exists - you must provide a unique name", "Input required", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information);
                        return;
                    }
                }
            }
            
            // Saving comes first so listeners of UserGroupSettingsChanged, which receive this view
            // model, see the saved values before the dialog is closed.
            _userGroupVm.SaveSettings(UserGroupSettings);
            MessengerInstance.Send(this, Constants.MessageToken.UserGroupSettingsChanged);
            MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow);
        }


        /// <summary>
        /// MVVM Light delivers messages synchronously, so the callback has run by the time Send
        /// returns; if no recipient is registered for the token, the callback never runs and null
        /// is returned.
        /// </summary>
        private IList<UserGroupTreeNodeViewModel> GetUserGroups()
        {
            IList<UserGroupTreeNodeViewModel> userGroups = null;
            MessengerInstance.Send(new NotificationMessageAction<List<UserGroupTreeNodeViewModel>>(null, s =>
            {
                userGroups = s;
            }), Constants.MessageToken.GetUserGroups);

            return userGroups;
        }
    }

    /// <summary>
    /// Builds its own tree node view models for the available groups, so checking boxes here leaves
    /// the originals untouched until OK is pressed.
    /// </summary>
    public class SelectUserGroupsViewModel : ViewModelBase
    {
        private readonly List<UserGroupTreeNodeViewModel> _availableUserGroups = new List<UserGroupTreeNodeViewModel>();
        private bool _showOnlySelected;
        private ServiceUserGroupsViewModel _serviceUserGroupsVm;

        public SelectUserGroupsViewModel(ServiceUserGroupsViewModel serviceUserGroupsVm)
        {
            _serviceUserGroupsVm = serviceUserGroupsVm;

            // The reply arrives during construction. Example: service groups with Ids {1, 3} and
            // available Ids {1, 2, 3} start with 1 and 3 checked. With no responder the list stays
            // empty and HasUserGroups is false.
            MessengerInstance.Send(new NotificationMessageAction<List<UserGroupTreeNodeViewModel>>(null, availableUserGroups =>
            {
                foreach (var ug in availableUserGroups)
                {
                    var userGroupVmCopy = new UserGroupTreeNodeViewModel(ug.UserGroup, ug.ParentViewModel);

                    _availableUserGroups.Add(userGroupVmCopy);

                    if (_serviceUserGroupsVm.UserGroups.Any(serviceUserGroupVm => userGroupVmCopy.UserGroup.Id == serviceUserGroupVm.UserGroup.Id))
                    {
                        userGroupVmCopy.IsChecked = true;
                    }
                }

                
            }), Constants.MessageToken.GetAvailableUserGroups);

            OkCommand = new RelayCommand(SaveAndClose);
        }



        private void SaveAndClose()
        {
            // Only the UserGroup models are handed back; the copied view models are discarded with
            // the dialog.
            var userGroupsSelected = _availableUserGroups.Where(g => g.IsChecked).Select(g => g.UserGroup).ToList();

            _serviceUserGroupsVm.SetUserGroups(userGroupsSelected);
            MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow);
        }



        

        /// <summary>
        /// The filter is a deferred Where, so each enumeration reflects the current IsChecked
        /// values. The setter ignores its value and only raises a refresh.
        /// </summary>
        public IEnumerable<UserGroupTreeNodeViewModel> AvailableUserGroups
        {
            get
            {
                if(!ShowOnlySelected)
                    return _availableUserGroups;
                else
                    return _availableUserGroups.Where(g=> g.IsChecked);

            }
            set
            {
                RaisePropertyChanged(()=>AvailableUserGroups);
            }
        }

        public bool ShowOnlySelected
        {
            get { return _showOnlySelected; }
            // Notifies AvailableUserGroups rather than this property, so the bound list
            // re-enumerates with the new filter.
            set
            {
                _showOnlySelected = value;
                RaisePropertyChanged(()=>AvailableUserGroups);
            }
        }

        /// <summary>
        /// Counts the unfiltered list, which is filled only in the constructor, so the value does
        /// not change afterwards.
        /// </summary>
        public bool HasUserGroups
        {
            get
            {
                return _availableUserGroups.Count > 0;
            }
        }

        public RelayCommand OkCommand { get; set; }
    }

    /// <summary>
    /// Properties page for one service's user groups, backed by the service's tree node.
    /// </summary>
    public class ServiceUserGroupsViewModel : PropertiesPageViewModelBase
    {
        private readonly ServiceUserGroupsTreeNodeViewModel _treeNodeVm;

        public ServiceUserGroupsViewModel(ServiceUserGroupsTreeNodeViewModel treeNodeVm)
        {
            _treeNodeVm = treeNodeVm;
            

            AddRemoveCommand = new RelayCommand(() =>
            {
                // Passes itself in the message so the selection dialog can call SetUserGroups on
                // this instance.
                MessengerInstance.Send(new ShowDialogWindowMsg<ServiceUserGroupsViewModel> (this), Constants.MessageToken.ShowSelectUserGroupsWindow);
            });
        }


        /// <summary>
        /// Compares the chosen groups with the current ones by Id. Example: current {1, 2} and
        /// chosen {2, 3} give groupsToAdd [3] and groupsToRemove [2]. Each proxy call is made only
        /// when its list is not empty.
        /// </summary>
        public void SetUserGroups(List<UserGroup> userGroups)
        {
            var groupsToAdd = new List<UserGroup>(); // new groups

            var groupsToRemove = new List<ServiceUserGroupTreeNodeViewModel>(); // removed groups

            // look for groups to add
            foreach (var userGroup in userGroups)
            {
                if (!UserGroups.Any(g => g.UserGroup.Id == userGroup.Id))
                {
                    groupsToAdd.Add(userGroup);
                }
            }

            // look for groups to remove
            foreach (var userGroup in UserGroups)
            {
                if (!userGroups.Any(g => g.Id == userGroup.UserGroup.Id))
                {
                    groupsToRemove.Add(userGroup);
                }
            }

            var service = TreeNodeViewModel.Service;
            var proxy = ViewModelLocator.MainStatic.Proxy;
            // call the service
            if (groupsToAdd.Count > 0)
            {
                var newGroupIds = groupsToAdd.Select(userGroup => userGroup.Id).ToList();

                proxy.AddUserGroupsToService(service, newGroupIds);
            }

            if (groupsToRemove.Count > 0)
            {
                var removedGroupIds = groupsToRemove.Select(userGroup => userGroup.UserGroup.Id).ToList();

                proxy.RemoveUserGroupsFromService(service, removedGroupIds);
            }



            // Nothing is broadcast when the selection is unchanged. Otherwise the services are
            // fetched again from the proxy and the first one across all servers with the same Id
            // is sent; it is null when none matches. UserGroups itself is not changed here.
            if (groupsToAdd.Count > 0 || groupsToRemove.Count > 0)
            {
                var serverService = proxy.GetServices().SelectMany(svr => svr.Services.Where(svc =>svc.Id == service.Id)).FirstOrDefault();
                MessengerInstance.Send(serverService, Constants.MessageToken.ServiceUserGroupListChanged);
            }
        }

        public ObservableCollection<ServiceUserGroupTreeNodeViewModel> UserGroups
        {
            get
            {
                return _treeNodeVm.UserGroupViewModelList;
            }
            set
            {
                RaisePropertyChanged(() => UserGroups);
            }
        }

        /// <summary>
        /// Shows server and service, for example "SRV01 / Reports". The setter ignores its value
        /// and only raises a refresh.
        /// </summary>
        public string PageTitle
        {
            get
            {
                return String.Format("{0} / {1}", _treeNodeVm.Service.Server.ServerName, _treeNodeVm.Service.Name);
            }
            set
            {
                RaisePropertyChanged(()=> PageTitle);
            }
        }

        internal ServiceUserGroupsTreeNodeViewModel TreeNodeViewModel
        {
            get
            {
                return _treeNodeVm;
            }
        }

        public RelayCommand AddRemoveCommand { get; set; }
    }
}
