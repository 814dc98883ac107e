/*
 * Backs the properties page of one Atlas user group. It holds the UserGroup, an
 * AtlasUserGroupViewModel of its settings and, optionally, the tree node that lists its users.
 * Commands open the licensed-user picker and the permissions dialog through the messenger, remove
 * the group through the tree node, or fetch the group again by name from the server proxy. The
 * picker callback and AddUsersToGroup build a new UserGroup, save it through SaveSettings and then
 * broadcast the new user list under the group name. SaveSettings writes to the server first. Only
 * if that works does it rename the group's mobile publishing folder when the name changed and
 * apply the result to the held settings view model with AssignFrom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement;
using GalaSoft.MvvmLight.Messaging;
using Constants = CyriRen.Atlas6.ManagementStudio.MVM.Constants;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Utils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class UserGroupViewModel: PropertiesPageViewModelBase
    {
        /// <summary>
        /// May be null. The remove and refresh commands skip their tree work when it is absent.
        /// </summary>
        private readonly UserGroupTreeNodeViewModel _userGroupTreeNodeVm;
        private UserGroup _userGroup;
        /// <summary>
        /// Created once from the initial group. SaveSettings applies saved changes to it with
        /// AssignFrom rather than replacing it, and UserGroupSettings exposes it.
        /// </summary>
        private readonly AtlasUserGroupViewModel _userGroupSettingsVm;

        public UserGroupViewModel(UserGroup userGroup, UserGroupTreeNodeViewModel userGroupTreeNodeVm = null)
        {
            _userGroup = userGroup;
            _userGroupTreeNodeVm = userGroupTreeNodeVm;
            // Without a tree node, null is passed as the user list.
            _userGroupSettingsVm = new AtlasUserGroupViewModel(_userGroup, _userGroupTreeNodeVm?.UserViewModelList);
            SelectUsersCommand = new RelayCommand(OnSelectUsersCommand);
            EditPermissionsCommand = new RelayCommand(() => MessengerInstance.Send(new ShowDialogWindowMsg<UserGroupViewModel>(this), Constants.MessageToken.ShowEditUserGroupSettingsWindow));
            // Does nothing when no tree node was given.
            RemoveUserGroupCommand = new RelayCommand(() => _userGroupTreeNodeVm?.RemoveUserGroupCommand.Execute(null));
            RefreshUserGroupCommand = new RelayCommand(() =>
                {
                    // Fetches every group and picks the first whose name matches the current one
                    // ignoring case, so "sales" finds "Sales". When the list is null or empty, or
                    // no name matches, nothing changes.
                    var userGroups = ViewModelLocator.MainStatic.Proxy.GetUserGroups();
                    if (userGroups != null && userGroups.Count > 0)
                    {
                        var theUserGroup = userGroups.Where(r => r.Name.Equals(_userGroup.Name, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                        if (theUserGroup != null)
                        {
                            // Name and PageTitle read this field, so they follow the refreshed
                            // group from here on.
                            _userGroup = theUserGroup;
                            // The tree node is optional, so its user list is only rebuilt when a node exists.
                            if (_userGroupTreeNodeVm != null)
                            {
                                _userGroupTreeNodeVm.UserViewModelList.Clear();
                                foreach (var user in _userGroup.Users)
                                {
                                    _userGroupTreeNodeVm.UserViewModelList.Add(new UserViewModel(user));
                                }
                            }
                        }
                    }
                });
        }
        public override string ToString()
        {
            return _userGroup.Name;
        }

        /// <summary>
        /// The picker receives the rows from GetLicensedUsers, the group's current user view models
        /// and SaveUserSelectionCallback. Whatever handles the ShowSelectLicensedUsersWindow token
        /// shows the dialog.
        /// </summary>
        private void OnSelectUsersCommand()
        {
            var dialogMsg = new ShowDialogWindowMsg<SelectLicensedUsersViewModel>(new SelectLicensedUsersViewModel(GetLicensedUsers(), 
                UserGroupSettings.UserViewModelList, null, false, SaveUserSelectionCallback, null));

            MessengerInstance.Send(dialogMsg, Constants.MessageToken.ShowSelectLicensedUsersWindow);
        }

        /// <summary>
        /// Builds one row per license allocation whose key is in the non-server license pool, and
        /// drops any other allocation. Each row gets the allocated-to name, the key, the concurrent
        /// flag and a capability string. A row is marked activated when the user matched on the
        /// license's AllocatedTo holds that same key. All proxy data is fetched once, before the
        /// loop.
        /// </summary>
        private IList<UserLicenseAllocationViewModel> GetLicensedUsers()
        {
            var proxy = ViewModelLocator.MainStatic.Proxy;
            var licenses = proxy.GetLicenseKeysFromPool();
            var allocatedLicenses = proxy.GetAllocatedLicenseKeys();
            var allUsers = proxy.GetAllUsers();
            var licensesPool = licenses.Where(license => !license.Server);
            var userGroups = proxy.GetUserGroups();

            var licenseVmList = new List<UserLicenseAllocationViewModel>();
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var alloc in allocatedLicenses)
            {
                // Each allocation pair maps the allocated-to name (Key) to a license key (Value).
                var lic = licensesPool.FirstOrDefault(l => l.License.LicenseKey == alloc.Value);
                if (lic != null)
                {
                    var licenseVm = new UserLicenseAllocationViewModel
                    {
                        AllocatedTo = alloc.Key,
                        LicenseKey = lic.License.LicenseKey,
                        IsConcurrent = lic.Concurrent,
                        LicenseCapabilities = Helpers.GetUserLicenseCapabilitiesString(lic.Concurrent, lic.Designer)
                    };
                    var theUser = allUsers.FirstOrDefault(u => string.Compare(u.UserNameWithDomain, lic.AllocatedTo, StringComparison.InvariantCultureIgnoreCase) == 0);
                    if (theUser != null)
                    {
                        if (theUser.LicenseKey == lic.License.LicenseKey)
                        {
                            licenseVm.IsActivated = true;
                        }
                    }

                    // The builder is reused across allocations, so it is emptied before each row's
                    // group names are collected.
                    stringBuilder.Length = 0;
                    foreach (var group in userGroups.Where(g => g.Users.Any(u => String.Compare(u.UserNameWithDomain, licenseVm.AllocatedTo, StringComparison.InvariantCultureIgnoreCase) == 0)))
                    {
                        // The separator goes only between names. Two groups give "Sales; Support",
                        // one gives "Sales" and none gives an empty string.
                        if (stringBuilder.Length > 0) stringBuilder.Append("; ");
                        stringBuilder.Append(group.Name);
                    }
                    licenseVm.UserGroups = stringBuilder.ToString();
                    licenseVmList.Add(licenseVm);
                }
            }
            return licenseVmList;
        }

        // Callback that is invoked when the user adds and saves new users and their licenses in the SelectLicensedUsersWindow.
        public bool SaveUserSelectionCallback(IList<UserLicenseAllocationViewModel> userLicAllocVmList, object contextObject, UserGroupViewModel selectedUserGroup)
        {
            // The Id, name and five application flags are kept, but the users are replaced by
            // exactly the selected list and not merged, so any user left unselected leaves the
            // group.
            var currUg = UserGroupSettings.UserGroup;
            var modifiedUg = new UserGroup(currUg.Id)
            {
                Name = currUg.Name, 
                Upload = currUg.Upload, 
                Excel = currUg.Excel, 
                Word = currUg.Word, 
                PowerPoint = currUg.PowerPoint, 
                Outlook = currUg.Outlook, 
                Users = new List<User>()
            };

            foreach (var userLicAllocVm in userLicAllocVmList)
            {
                // Only the five name fields are carried over from each selection; no license data
                // goes into the User.
                var newUser = new User
                {
                    UserName = userLicAllocVm.UserName,
                    DisplayName = userLicAllocVm.DisplayName,
                    FirstName = userLicAllocVm.FirstName,
                    LastName = userLicAllocVm.LastName,
                    DomainName = userLicAllocVm.DomainName
                };
                modifiedUg.Users.Add(newUser);
            }

            var modifiedUgVm = new AtlasUserGroupViewModel(modifiedUg, null);
            SaveSettings(modifiedUgVm);
            var pair = new NameValuePair<IList<UserViewModel>>(Name, modifiedUgVm.UserViewModelList);
            // Sent even when the server save failed, because SaveSettings reports its own errors
            // and returns nothing. The callback likewise always returns true.
            MessengerInstance.Send(pair, Constants.MessageToken.UserGroupUserListUpdated);

            return true;
        }

        /// <summary>
        /// Merges rather than replaces: current members are kept, and each given user is added
        /// unless a member with the same UserNameWithDomain already exists. The check runs only
        /// against the original members, so a user repeated in userVmList is added once per
        /// occurrence.
        /// </summary>
        public void AddUsersToGroup(IList<UserViewModel> userVmList)
        {
            var currUg = UserGroupSettings.UserGroup;
            var modifiedUg = new UserGroup(currUg.Id)
            {
                Name = currUg.Name,
                Upload = currUg.Upload,
                Excel = currUg.Excel,
                Word = currUg.Word,
                PowerPoint = currUg.PowerPoint,
                Outlook = currUg.Outlook,
                Users = new List<User>()
            };

            // A null Users list on the held group is replaced with an empty one so that the copy
            // and the membership check below can run.
            if (currUg.Users == null)
            {
                currUg.Users = new List<User>();
            }
            foreach (var user in currUg.Users)
            {
                modifiedUg.Users.Add(user);
            }

            foreach (var userVm in userVmList)
            {
                if (currUg.Users.All(u => u.UserNameWithDomain != userVm.UserNameWithDomain))
                {
                    modifiedUg.Users.Add(userVm.User);
                }
            }

            var modifiedUgVm = new AtlasUserGroupViewModel(modifiedUg, null);
            SaveSettings(modifiedUgVm);
            var pair = new NameValuePair<IList<UserViewModel>>(Name, modifiedUgVm.UserViewModelList);
            MessengerInstance.Send(pair, Constants.MessageToken.UserGroupUserListUpdated);
        }

        /// <summary>
        /// The server call comes first. The mobile folder rename and the update of the held
        /// settings view model only happen after AddUpdateUserGroup succeeds.
        /// </summary>
        public void SaveSettings(AtlasUserGroupViewModel userGroupSettingsVm)
        {
            try
            {
                ViewModelLocator.MainStatic.Proxy.AddUpdateUserGroup(new List<UserGroup> { userGroupSettingsVm.UserGroup });
            }
            catch (Exception exc)
            {
                // A failed save is reported and skips the folder rename and the local update
                // below.
                MessengerInstance.Send(new NotificationMessage<Exception>(exc, "Error saving settings to the server"), Constants.MessageToken.Error);
                return;
            }
            // may be null if running in the unit tests
            if (!MainViewModel.IsRunningUnitTest)
            {
                var mobileLocation = ViewModelLocator.ConnectionDetailsViewModelStatic.MobilePublishLocation;
                // Renames only when a publish location is set, the held name is not blank and the
                // new name differs. For example, changing "Sales" to "Sales EU" moves the Sales
                // folder under the location to Sales EU.
                if (mobileLocation != null && !string.IsNullOrWhiteSpace(_userGroupSettingsVm.Name) && _userGroupSettingsVm.Name != userGroupSettingsVm.Name)
                {
                    var oldUserGroupPath = System.IO.Path.Combine(mobileLocation, _userGroupSettingsVm.Name);
                    var newUserGroupPath = System.IO.Path.Combine(mobileLocation, userGroupSettingsVm.Name);
                    // A missing old folder is skipped without error. A failed move is reported
                    // with both paths so it can be renamed by hand, and the local update below
                    // still runs.
                    try
                    {
                        if (System.IO.Directory.Exists(oldUserGroupPath))
                        {
                            System.IO.Directory.Move(oldUserGroupPath, newUserGroupPath);
                        }
                    }
                    catch (Exception exc)
                    {
                        var errorMessage = $"Error renaming the Mobile Presentation Publishing location sub-folder corresponding to this usergroup.  These folder names must be kept in sync with the usergroup names else the mobile users won't see the presentations for this usergroup.  You will need to manually rename the folder:" +
                            $"{Environment.NewLine}{Environment.NewLine}    {oldUserGroupPath}" +
                            $"{Environment.NewLine}{Environment.NewLine}To:" +
                            $"{Environment.NewLine}{Environment.NewLine}    {newUserGroupPath}";
                        MessengerInstance.Send(new NotificationMessage<Exception>(exc, errorMessage), Constants.MessageToken.Error);
                    }
                }
            }
            // When the caller passed UserGroupSettings itself, it already holds the saved values,
            // so nothing is copied.
            if (!ReferenceEquals(_userGroupSettingsVm, userGroupSettingsVm))
            {
                _userGroupSettingsVm.AssignFrom(userGroupSettingsVm);
            }
        }

        /// <summary>
        /// Name and PageTitle read the current _userGroup, which RefreshUserGroupCommand can
        /// replace, and not the settings view model.
        /// </summary>
        public string Name => _userGroup.Name;
        public string PageTitle => _userGroup.Name;
        public AtlasUserGroupViewModel UserGroupSettings => _userGroupSettingsVm;
        public RelayCommand EditPermissionsCommand { get; private set; }
        public RelayCommand RemoveUserGroupCommand { get; private set; }
        public RelayCommand RefreshUserGroupCommand { get; private set; }
        public RelayCommand SelectUsersCommand { get; private set; }
    }
}
