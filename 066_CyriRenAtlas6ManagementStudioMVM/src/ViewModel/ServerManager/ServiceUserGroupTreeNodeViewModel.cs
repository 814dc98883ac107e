/*
 * Builds the tree-view models for user groups: a root node that owns the group nodes, a node per
 * group that wraps a UserGroup model and its user view models, and a variant shown under a service
 * that links back to the group. The nodes work together only through the MVVM Light messenger.
 * Selecting a node sends a ChangeAdditionalPropertiesView message carrying its properties view
 * model. Handlers for settings changes, user-list updates, directory downloads, service changes
 * and navigation keep the nodes in step. ServicesUsing is rebuilt from the proxy's service list
 * when a group node is created and on each ServiceUserGroupListChanged message.
 */
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using System;
using System.Collections.Generic;
using System.Text;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{
    /// <summary>
    /// Group node placed under a service's node. It lists only the other services that use the same
    /// group. Its navigate command hands off to the root User Groups node through a
    /// NavigateToUserGroup message instead of selecting itself.
    /// </summary>
    public class ServiceUserGroupTreeNodeViewModel : UserGroupTreeNodeViewModel
    {
        /// <summary>
        /// Owning service node. It is still null while the base constructor runs, because it is set
        /// only in this constructor's body.
        /// </summary>
        ServiceUserGroupsTreeNodeViewModel _parentTvNodeVm;

        public ServiceUserGroupTreeNodeViewModel(ServiceUserGroupsTreeNodeViewModel parentTvNodeVm, UserGroup userGroup)
            : base(userGroup, parentTvNodeVm)
        {
            _parentTvNodeVm = parentTvNodeVm;

            NavigateToUserGroupCommand = new RelayCommand(OnNavigateToUserGroupCommand);

            // The base constructor already called the virtual SetServicesUsing. That call landed
            // here before the parent field was set and returned early, so the text is computed
            // now.
            setServicesUsing();
        }

        private void OnNavigateToUserGroupCommand()
        {
            // The UserGroup getter rebuilds the model's Users from the current user items before
            // sending. The root node receives the message and selects its own node of the same
            // name.
            MessengerInstance.Send(UserGroup, Constants.MessageToken.NavigateToUserGroup);
        }

        protected override void SetServicesUsing()
        {
            setServicesUsing();
        }

        private void setServicesUsing()
        {
            // Guards the call made from the base constructor, when the parent is not yet assigned.
            if (_parentTvNodeVm == null)
                return;
            try
            {
                // Takes every service from the proxy, pairs each one with each group id it lists,
                // and keeps the pairs whose id is this group's and whose service is not the
                // parent's own. For example, if A lists [g1, g2], B lists [g1] and the parent is
                // B, the g1 node gets just A. A service that lists g1 twice would appear twice.
                var services = ViewModelLocator.MainStatic.Proxy.GetServices().SelectMany(s => s.Services).Where(s => s.UserGroups != null).ToList().SelectMany(s => s.UserGroups, (s, ug) => new { s, ug })
                    .Where(a => a.ug == UserGroup.Id && _parentTvNodeVm.Service.Id != a.s.Id).Select(a => a.s).ToList();

                var sb = new StringBuilder();
                foreach (var svc in services)
                {
                    if (sb.Length > 0)
                        sb.Append(Environment.NewLine);
                    sb.Append(svc.Name);
                }
                // Names are joined with newlines, so when no service matches the text is an empty
                // string.
                ServicesUsing = sb.ToString();
            }
            catch (Exception ex)
            {
                // If the proxy call or the query fails, the exception is logged and ServicesUsing
                // keeps its previous text.
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Atlas);
            }
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(() => IsSelected);

                    //NOTE: We are using the same viewmodel between the 2 usergroup nodes,
                    //so re-use the change view message. 
                    if (_isSelected)
                        MessengerInstance.Send<NotificationMessage<ViewModelBase>>(new NotificationMessage<ViewModelBase>(
                            this, _userGroupVm, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }
    }

    /// <summary>
    /// Root "User Groups" node. It owns the group nodes and answers the messenger requests for the
    /// group list, for settings changes and for navigation.
    /// </summary>
    public class UserGroupsTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private readonly AdditionalProperties.UserGroupsViewModel _userGroupsVm;
        private readonly System.Collections.ObjectModel.ObservableCollection<UserGroupTreeNodeViewModel> _userGroupVmlList = new System.Collections.ObjectModel.ObservableCollection<UserGroupTreeNodeViewModel>();

        public UserGroupsTreeNodeViewModel()
        {
            Name = "User Groups";

            _userGroupsVm = new AdditionalProperties.UserGroupsViewModel(this);

            AddNewUserGroupCommand = new RelayCommand(() =>
            {
                // Placeholder group with an empty id and an empty name, which the edit dialog
                // fills in.
                var newUserGroup = new UserGroupTreeNodeViewModel(new UserGroup(Guid.Empty){Name = ""}, this);

                var msg = new Shared.ShowDialogWindowMsg<AdditionalProperties.UserGroupViewModel>(new AdditionalProperties.UserGroupViewModel(newUserGroup.UserGroup, newUserGroup));
                // Send delivers synchronously, so by the next line the receiver has shown the
                // dialog and set DialogResult. On any other result the new node is dropped and the
                // list is unchanged.
                MessengerInstance.Send(msg, Constants.MessageToken.ShowEditUserGroupSettingsWindow);
                if (msg.DialogResult == Shared.MessageBoxResultEnum.OK)
                {
                    UserGroupViewModelList.Add(newUserGroup);
                    IsExpanded = true;
                    // Selecting the new node sends its properties view to the details pane.
                    newUserGroup.IsSelected = true;
                    newUserGroup.IsExpanded = true;
                }
            });

            MessengerInstance.Register<NotificationMessageAction<List<UserGroupTreeNodeViewModel>>>(this, Constants.MessageToken.GetAvailableUserGroups, callback =>
            {
                // Hands the requester a copy, so changes to it leave the bound collection alone.
                var list = UserGroupViewModelList.ToList();
                callback.Execute(list);
            });

            MessengerInstance.Register<AdditionalProperties.EditUserGroupSettingsViewModel>(this, Constants.MessageToken.UserGroupSettingsChanged, group =>
            {
                //make a change so view updates
                var vm = UserGroupViewModelList.FirstOrDefault(userGroup => userGroup.UserGroup.Id == group.UserGroupSettings.UserGroup.Id);
                if (vm != null)
                {
                    // Removing and re-inserting at the same index makes the collection raise
                    // change notifications. The bound tree then redraws the item with the new
                    // settings without moving it.
                    var index = UserGroupViewModelList.IndexOf(vm);
                    // Selection is read before removal so it can be restored afterwards.
                    var isSelected = vm.IsSelected;
                    UserGroupViewModelList.Remove(vm);
                    UserGroupViewModelList.Insert(index, vm);

                    if (isSelected)
                    {
                        // Clearing and then setting again passes the setter's change check, so the
                        // properties view for the reselected node is sent again.
                        vm.IsSelected = false;
                        vm.IsSelected = true;
                    }
                }
            });

            MessengerInstance.Register<UserGroup>(this, Constants.MessageToken.NavigateToUserGroup, OnNavigateToUserGroup);
        }

        private void OnNavigateToUserGroup(UserGroup userGroup)
        {
            ExpandToRoot(this);

            //find the group
            var group = UserGroupViewModelList.FirstOrDefault(g => g.Name == userGroup.Name);
            if (group != null)
                group.IsSelected = true;
        }

        public AdditionalProperties.UserGroupsViewModel UserGroupsVm
        {
            get { return _userGroupsVm; }
        }

        public System.Collections.ObjectModel.ObservableCollection<UserGroupTreeNodeViewModel> UserGroupViewModelList
        {
            get { return _userGroupVmlList; }
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);

                    if (_isSelected)
                        MessengerInstance.Send<NotificationMessage<ViewModelBase>>(
                            new NotificationMessage<ViewModelBase>(this, _userGroupsVm, null),
                            Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }

        public RelayCommand AddNewUserGroupCommand { get; private set; }

        public void LoadUserGroups(IList<UserGroup> userGroups)
        {
            // Replaces all nodes with fresh ones built from the given models. A null list would
            // throw after the old nodes are already cleared.
            UserGroupViewModelList.Clear();
            foreach (var userGroup in userGroups)
                UserGroupViewModelList.Add(new UserGroupTreeNodeViewModel(userGroup, this));
        }

        public override void Cleanup()
        {
            // Drops the group nodes before the base cleanup runs.
            UserGroupViewModelList.Clear();
            base.Cleanup();
        }
    }

    /// <summary>
    /// Tree node for one group. It mirrors the model's users as UserViewModel items and fills in
    /// their names and email from a directory user map keyed by UserNameWithDomain. ServicesUsing
    /// lists the services that reference the group.
    /// </summary>
    public class UserGroupTreeNodeViewModel : BaseTreeNodeViewModel
    {        
        protected readonly UserGroup _userGroup;
        protected readonly AdditionalProperties.UserGroupViewModel _userGroupVm;
        private string _servicesUsing;

        public UserGroupTreeNodeViewModel(UserGroup userGroup, BaseTreeNodeViewModel parent = null)
        {
            _userGroup = userGroup;
            ParentViewModel = parent;

            // Guarantees a non-null Users list, because later code clears and refills it without
            // checks.
            if (_userGroup.Users == null)
                _userGroup.Users = new List<User>();

            // _userVmList has a field initializer, so the list already exists here.
            foreach (var user in _userGroup.Users)
            {
                var userVm = new AdditionalProperties.UserViewModel(user);
                _userVmList.Add(userVm);
            }
            
            _userGroupVm = new AdditionalProperties.UserGroupViewModel(userGroup, this);

            // Matched by group name, so every node with this Name takes the update. The node's
            // list and the settings model's Users are both cleared and refilled from the message.
            // A non-empty list is then enriched from the directory map.
            MessengerInstance.Register<Common.Utils.NameValuePair<IList<AdditionalProperties.UserViewModel>>>(this, Constants.MessageToken.UserGroupUserListUpdated, nvp =>
            {
                //check if the name matches this vm
                if (nvp.Name == Name)
                {
                    UserViewModelList.Clear();
                    UserGroupVm.UserGroupSettings.UserGroup.Users.Clear();
                    if (nvp.Value.Any())
                    {
                        foreach (var userVm in nvp.Value)
                        {
                            UserViewModelList.Add(userVm);
                            UserGroupVm.UserGroupSettings.UserGroup.Users.Add(userVm.User);
                        }

                        // Fetches the directory map synchronously. If no receiver answers, the map
                        // is null and nothing is copied.
                        UpdateUserListFromAd(GetAdUserMap());
                    }
                }
            });

            MessengerInstance.Register<Common.PCL.ServiceType.Service>(this, Constants.MessageToken.ServiceUserGroupListChanged, service =>
            {
                // This is a virtual call, so the service-scoped subclass recomputes with its own
                // filter.
                SetServicesUsing();
            });

            // In the service-scoped subclass this dispatches to the override before that
            // subclass's parent field is set.
            SetServicesUsing();

            NavigateToUserGroupCommand = new RelayCommand(OnNavigateToUserGroupCommand);

            // Refreshes the existing user items whenever a new directory user list is downloaded.
            MessengerInstance.Register<Dictionary<string, AdditionalProperties.UserViewModel>>(this, Constants.MessageToken.AdUsersListDownloaded, UpdateUserListFromAd);
        }

        private Dictionary<string, AdditionalProperties.UserViewModel> GetAdUserMap()
        {
            // Stays null unless a receiver of GetActiveDirectoryUsers invokes the callback during
            // Send. The error flag passed to the callback is ignored.
            Dictionary<string, AdditionalProperties.UserViewModel> adUserList = null;
            MessengerInstance.Send(new Shared.AtlasNotificationMessageWithCallback<IDictionary<string, AdditionalProperties.UserViewModel>>(null, null,
                new Action<Dictionary<string, AdditionalProperties.UserViewModel>, bool>((pUserMap, pHadError) =>
                {
                    adUserList = pUserMap;
                })), Constants.MessageToken.GetActiveDirectoryUsers);
            return adUserList;
        }

        private void UpdateUserListFromAd(Dictionary<string, AdditionalProperties.UserViewModel> adUserMap)
        {
            // A null or empty map leaves the user items unchanged.
            if (adUserMap == null || adUserMap.Count == 0)
                return;
            try
            {
                foreach (var userVm in _userVmList)
                {
                    // Only these three fields are copied. Users whose UserNameWithDomain is not a
                    // key keep their current email and names.
                    if(adUserMap.ContainsKey(userVm.UserNameWithDomain))
                    {
                        var adUserVm = adUserMap[userVm.UserNameWithDomain];
                        userVm.EmailAddress = adUserVm.EmailAddress;
                        userVm.FirstName = adUserVm.FirstName;
                        userVm.LastName = adUserVm.LastName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported as an Error message rather than thrown.
                MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Unexpected exception"), Constants.MessageToken.Error);
            }
        }

        protected virtual void SetServicesUsing()
        {
            try
            {
                // Same query as the service-scoped override, but it excludes no service, so every
                // service that references this group id is listed. Reading UserGroup inside the
                // query rebuilds the model's Users on each evaluation.
                var services = ViewModelLocator.MainStatic.Proxy.GetServices().SelectMany(s => s.Services).Where(s => s.UserGroups != null).ToList()
                    .SelectMany(s => s.UserGroups, (s, ug) => new {s, ug}).Where(a => a.ug == UserGroup.Id).Select(a => a.s).ToList();

                var sb = new StringBuilder();
                foreach (var service in services)
                {
                    if (sb.Length > 0)
                        sb.Append(Environment.NewLine);
                    sb.Append(service.Name);
                }
                ServicesUsing = sb.ToString();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Atlas);
            }
        }

        /// <summary>
        /// Shows the group name wherever the node is turned into text.
        /// </summary>
        public override string ToString()
        {
            return _userGroup.Name;
        }

        public string ServicesUsing
        {
            get { return _servicesUsing; }
            set
            {
                // Raises a change only when the text actually differs.
                if (_servicesUsing != value)
                {
                    _servicesUsing = value;
                    RaisePropertyChanged(() => ServicesUsing);
                }
            }
        }

        public AdditionalProperties.UserGroupViewModel UserGroupVm
        {
            get { return _userGroupVm; }
        }

        public UserGroup UserGroup
        {
            get
            {
                // Every read rebuilds the model's Users from UserViewModelList, so the returned
                // object carries the current UI user list. For example, with three user items
                // Users holds exactly those three User objects.
                if (_userGroup.Users == null)
                    _userGroup.Users = new List<User>();
                else
                    _userGroup.Users.Clear();

                foreach (var userVm in UserViewModelList)
                {
                    _userGroup.Users.Add(userVm.User);
                }
                return _userGroup;
            }
        }

        protected readonly System.Collections.ObjectModel.ObservableCollection<AdditionalProperties.UserViewModel> _userVmList = new System.Collections.ObjectModel.ObservableCollection<AdditionalProperties.UserViewModel>();
        public System.Collections.ObjectModel.ObservableCollection<AdditionalProperties.UserViewModel> UserViewModelList
        {
            get { return _userVmList; }
        }

        /// <summary>
        /// The <see cref="Name" /> property's name.
        /// </summary>
        public const string NamePropertyName = "Name";

        public string Name
        {
            get { return _userGroup.Name; }
            set
            {
                // Writes straight into the model and notifies only on a real change.
                if (_userGroup.Name == value)
                    return;

                _userGroup.Name = value;
                RaisePropertyChanged(NamePropertyName);
            }
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);

                    if (_isSelected)
                        MessengerInstance.Send<NotificationMessage<ViewModelBase>>(new NotificationMessage<ViewModelBase>(
                            this, _userGroupVm, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }

        /// <summary>
        /// The <see cref="IsChecked" /> property's name.
        /// </summary>
        public const string IsCheckedPropertyName = "IsChecked";

        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged(IsCheckedPropertyName);
                }
            }
        }

        #region RemoveUserGroupCommand
        private RelayCommand _removeUserGroupCommand;

        public RelayCommand RemoveUserGroupCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _removeUserGroupCommand
                    ?? (_removeUserGroupCommand = new RelayCommand(ExecuteRemoveUserGroupCommand, CanExecuteRemoveUserGroupCommand));
            }
        }

        private void ExecuteRemoveUserGroupCommand()
        {
            try
            {
                // Only nodes directly under the root User Groups node can be removed. For any
                // other parent the command does nothing.
                if (ParentViewModel is UserGroupsTreeNodeViewModel)
                {
                    if (Shared.WpfMessageBoxHelper.ShowResult(string.Format("Confirm delete Usergroup \"{0}\"", Name), "Confirm",
                            Shared.MessageBoxButtonEnum.OKCancel, Shared.MessageBoxImageEnum.Question, null, false) ==
                        Shared.MessageBoxResultEnum.Cancel)
                        return;

                    // The node is deselected before removal. Selecting the parent afterwards sends
                    // the root's list view to the details pane.
                    if (IsSelected)
                        IsSelected = false;

                    ((UserGroupsTreeNodeViewModel)ParentViewModel).UserGroupViewModelList.Remove(this);
                    ParentViewModel.IsSelected = true;

                    //call web service to remove
                    ViewModelLocator.MainStatic.Proxy.RemoveUserGroup(UserGroup);

                    // Sent only after the proxy call. If that call throws, the node is already out
                    // of the list and only the Error message is sent.
                    MessengerInstance.Send(this, Constants.MessageToken.UserGroupRemoved);
                }
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Failed to delete Usergroup"), Constants.MessageToken.Error);
            }
        }

        private bool CanExecuteRemoveUserGroupCommand()
        {
            // Always enabled, because the parent check in the execute method decides.
            return true;
        }
        #endregion

        public RelayCommand NavigateToUserGroupCommand { get; protected set; }

        /// <summary>
        /// Expands the ancestors starting from the parent, then selects this node, which sends its
        /// properties view.
        /// </summary>
        private void OnNavigateToUserGroupCommand()
        {
            ExpandToRoot(ParentViewModel);
            IsSelected = true;
        }
    }
}
