/*
 * Tree node for one service's "User Groups" folder, which keeps child nodes in step with the
 * service's list of group ids. At construction it asks over the messenger for all available groups
 * and adds a child node for each one whose id is in the service's list. Messenger registrations
 * then keep the children and the id list in step when a group is removed, when the service's group
 * list changes, or when a group's settings are edited. AddRemoveCommand opens the group selection
 * dialog bound to the owned ServiceUserGroupsViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{  
    public class ServiceUserGroupsTreeNodeViewModel : BaseTreeNodeViewModel
    {
        private Service _service;
        private readonly ServiceUserGroupsViewModel _serviceUserGroupsVm;
        private readonly ObservableCollection<ServiceUserGroupTreeNodeViewModel> _userGroupViewModelList = new ObservableCollection<ServiceUserGroupTreeNodeViewModel>();

        public ServiceUserGroupsTreeNodeViewModel(BaseTreeNodeViewModel serviceTreeNodeViewModel, Service service)
        {
            Name = "User Groups";
            ParentViewModel = serviceTreeNodeViewModel;
            _service = service;
            // Guarantees a non-null id list, which the removal handler and
            // OnServiceUserGroupListChanged rely on; the service itself must not be null.
            if (_service.UserGroups == null)
            {
                _service.UserGroups = new List<Guid>();
            }
            _serviceUserGroupsVm = new ServiceUserGroupsViewModel(this);

            // The recipient of GetAvailableUserGroups answers by invoking this callback with its
            // list of all groups.
            Messenger.Default.Send(new NotificationMessageAction<List<UserGroupTreeNodeViewModel>>(null, 
                (availableUserGroups =>
                    {
                        IList<Guid> existingUserGroup = service.UserGroups;
                        if (existingUserGroup != null)
                        {
                            // Children follow the order of the available-groups list, not the
                            // order of the ids; an id with no matching available group gets no
                            // child.
                            foreach (var g in availableUserGroups.Where(userGroup => existingUserGroup.Contains(userGroup.UserGroup.Id)))
                            {
                                _userGroupViewModelList.Add(new ServiceUserGroupTreeNodeViewModel(this, g.UserGroup));
                            }
                        }
                    })), Constants.MessageToken.GetAvailableUserGroups);
            
            Messenger.Default.Register<UserGroupTreeNodeViewModel>(this, Constants.MessageToken.UserGroupRemoved, group =>
            {
                // Matches by group Id, not by instance, since the removed node belongs to a
                // different tree.
                ServiceUserGroupTreeNodeViewModel userGroupToBeRemoved = _userGroupViewModelList.FirstOrDefault(userGroup => userGroup.UserGroup.Id == group.UserGroup.Id);
                if (userGroupToBeRemoved != null)
                {
                    _userGroupViewModelList.Remove(userGroupToBeRemoved);
                    // Removes the matching id from the service as well, so the service and the
                    // child list stay in agreement.
                    Guid groupId = _service.UserGroups.FirstOrDefault(id => id == userGroupToBeRemoved.UserGroup.Id);
                    _service.UserGroups.Remove(groupId);
                }                                
            });

            Messenger.Default.Register<Service>(this, Constants.MessageToken.ServiceUserGroupListChanged, OnServiceUserGroupListChanged);

            Messenger.Default.Register<EditUserGroupSettingsViewModel>(this, Constants.MessageToken.UserGroupSettingsChanged, group =>
            {
                ServiceUserGroupTreeNodeViewModel oldGroup = _userGroupViewModelList.FirstOrDefault(userGroup => userGroup.UserGroup.Id == group.UserGroupSettings.UserGroup.Id);
                if (oldGroup != null)
                {
                    // Removing and reinserting the same node at its old index makes the
                    // ObservableCollection raise Remove and Add, so bound views redraw that entry
                    // with its new settings without changing its position.
                    int index = _userGroupViewModelList.IndexOf(oldGroup);
                    _userGroupViewModelList.Remove(oldGroup);
                    _userGroupViewModelList.Insert(index, oldGroup);
                    // Raising IsSelected again lets listeners bound to this node refresh while it
                    // is selected; the setter itself is not run.
                    if (IsSelected) RaisePropertyChanged(() => IsSelected);
                }
            });

            // Opens the selection dialog on the owned ServiceUserGroupsViewModel; the resulting
            // list presumably comes back through ServiceUserGroupListChanged.
            AddRemoveCommand = new RelayCommand(() => Messenger.Default.Send(new ShowDialogWindowMsg<ServiceUserGroupsViewModel>(_serviceUserGroupsVm), Constants.MessageToken.ShowSelectUserGroupsWindow));
        }

        /// <summary>
        /// Reconciles the child nodes with the ids in the incoming service, and ignores messages
        /// for services with a different Id.
        /// </summary>
        private void OnServiceUserGroupListChanged(Service service)
        {
            if (_service.Id != service.Id)
            {
                return;
            }
            IList<UserGroupTreeNodeViewModel> allUserGroups = null;
            // Messenger sends are synchronous, so allUserGroups is set by the callback before the
            // loops below run; it is only dereferenced when a new id has no child yet.
            Messenger.Default.Send(new NotificationMessageAction<List<UserGroupTreeNodeViewModel>>(null,
                    (availableUserGroups =>
                    {
                        allUserGroups = availableUserGroups;
                    })), Constants.MessageToken.GetAvailableUserGroups);
            // Changes are collected first and applied afterwards, because adding to or removing
            // from UserGroupViewModelList while enumerating it would throw; for example, children
            // A,B with ids B,C give add C and remove A, leaving B,C.
            var groupsToAdd = new List<UserGroupTreeNodeViewModel>();
            var groupsToRemove = new List<ServiceUserGroupTreeNodeViewModel>();
            foreach (var newGroupId in service.UserGroups)
            {

                if (!UserGroupViewModelList.Any(g => g.UserGroup.Id == newGroupId))
                {
                    var group = allUserGroups.FirstOrDefault(g => g.UserGroup.Id == newGroupId);
                    if (group != null)
                    {
                        groupsToAdd.Add(group);
                    }
                }
            }
            foreach (var oldGroup in UserGroupViewModelList)
            {
                if (!service.UserGroups.Any(id => id == oldGroup.UserGroup.Id))
                {
                    groupsToRemove.Add(oldGroup);
                }
            }
            foreach (var group in groupsToAdd)
            {
                ServiceUserGroupTreeNodeViewModel newGroup = new ServiceUserGroupTreeNodeViewModel(this, group.UserGroup);
                UserGroupViewModelList.Add(newGroup);
            }
            foreach (var group in groupsToRemove)
            {
                UserGroupViewModelList.Remove(group);
            }
            // Reference comparison: when the message carries a different Service object, its ids
            // are copied into the owned one, and when it carries the same object, Clear is
            // skipped, since clearing would wipe the very list being copied.
            if (_service != service)
            {
                _service.UserGroups.Clear();
                if (service.UserGroups != null && service.UserGroups.Count > 0)
                {
                    _service.UserGroups.AddRange(service.UserGroups);
                }
            }
        }

        #region User Group List
        public ObservableCollection<ServiceUserGroupTreeNodeViewModel> UserGroupViewModelList
        {
            get { return _userGroupViewModelList; }
        }
        #endregion

        #region IsSelected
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
                    {
                        Messenger.Default.Send(new NotificationMessage<ViewModelBase>(this, _serviceUserGroupsVm, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                    }
                }
            }
        }
        #endregion // IsSelected

        #region Service
        /// <summary>
        /// Exposes the owned service, whose UserGroups list this node edits in place.
        /// </summary>
        internal Service Service
        {
            get { return _service; }
        }
        #endregion // Service
        #region User Groups View Model
        public ServiceUserGroupsViewModel ServiceUserGroupsVm
        {
            get { return _serviceUserGroupsVm; }
        }
        #endregion
        #region Add/Remove user groups command
        public RelayCommand AddRemoveCommand { get; set; }
        #endregion
    }
}
