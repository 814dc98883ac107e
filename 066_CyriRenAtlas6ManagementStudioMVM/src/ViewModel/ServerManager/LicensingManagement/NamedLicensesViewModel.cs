/*
 * Presents the server's named licenses (those neither concurrent nor server) as two observable
 * pools, designer and standard, and lets the user allocate, activate and clear them for Active
 * Directory users. UpdateLicensePool rebuilds both pools from the management service proxy. It
 * runs at construction, on every OnLicensePoolChange message, and through RefreshPage on the
 * application dispatcher. Allocation opens a select-users dialog whose callback rewrites the
 * service's map of user to key and saves the whole map back. Activation resolves each holder to a
 * directory account, usually on a background task, calls ActivateLicense, and reports failures as
 * error notifications through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.Shared;
using UserViewModel = CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties.UserViewModel;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class NamedLicensesViewModel : LicensesViewModelBase
    {
        #region Private fields

        private NamedLicensesTreeNodeViewModel _treeNodeVm;

        /// <summary>
        /// Designer license pool
        /// </summary>
        private readonly ObservableCollection<LicenseViewModel> _designerLicensePool = new ObservableCollection<LicenseViewModel>();

        /// <summary>
        /// Run time license pool
        /// </summary>
        private readonly ObservableCollection<LicenseViewModel> _runtimeLicensePool = new ObservableCollection<LicenseViewModel>();

        /// <summary>
        /// Set while a mass activation task for that pool is running. The CanMassActivate
        /// predicates read them, so the matching command stays disabled until the task's
        /// continuation clears the flag.
        /// </summary>
        private bool _massDesignerActivationClicked;
        private bool _massRunTimeActivationClicked;
        private RelayCommand<string> _copyKeyToClipboardCmd;

        #endregion

        #region Public properties
        /// <summary>
        /// Indicates whether mass activation for designer licenses is being used
        /// </summary>
        public bool MassDesignerActivationClicked 
        { 
            get { return _massDesignerActivationClicked; } 
            // Raising the change notification lets bound views and command states see the new
            // value as soon as mass activation starts or ends.
            set 
            { 
                _massDesignerActivationClicked = value;
                RaisePropertyChanged(() => MassDesignerActivationClicked);
            } 
        }

        /// <summary>
        /// Indicates whether mass activation for runtime licenses is being used
        /// </summary>
        public bool MassRunTimeActivationClicked
        {
            get { return _massRunTimeActivationClicked; }
            set
            {
                _massRunTimeActivationClicked = value;
                RaisePropertyChanged(() => MassRunTimeActivationClicked);
            }
        }
        #endregion

        #region Constructor

        public NamedLicensesViewModel(NamedLicensesTreeNodeViewModel treeNodeVm = null) 
        {
            _treeNodeVm = treeNodeVm;

            // The pool is loaded synchronously from the service during construction, so both
            // collections are filled before any view binds to them.
            UpdateLicensePool(Proxy.GetLicenseKeysFromPool());
            // Every later change to the server's license pool arrives here as a full list, and
            // UpdateLicensePool rebuilds both collections from it.
            MessengerInstance.Register<List<LicensePoolLicense>>(this, Constants.MessageToken.OnLicensePoolChange, UpdateLicensePool);

            RefreshCommand = new RelayCommand(RefreshPage);
            RetrieveLicensesCommand = new RelayCommand(() => RetrieveLicenses(Proxy));
            MassAllocateDesignerLicensesCommand = new RelayCommand(MassAllocateDesignerLicenses, CanMassAllocateDesignerLicenses);
            MassAllocateStandardLicensesCommand = new RelayCommand(MassAllocateStandardLicenses, CanMassAllocateStandardLicenses);
            MassActivateDesignerLicensesCommand = new RelayCommand(MassActivateDesignerLicenses, CanMassActivateDesignerLicenses);
            MassActivateStandardLicensesCommand = new RelayCommand(MassActivateStandardLicenses, CanMassActivateStandardLicenses);
            ManualAssignmentCommand = new RelayCommand(ManuallyAssignLicenseKey);
            // The per-row commands take an object parameter and cast it to LicenseViewModel. A
            // null parameter reaches the Can methods, which return false for it.
            AllocateSingleLicenseCommand = new RelayCommand<object>(obj => AllocateSingleLicense((LicenseViewModel)obj), 
                obj => CanAllocateSingleLicense((LicenseViewModel)obj));
            ActivateSingleLicenseCommand = new RelayCommand<object>(obj => ActivateSingleLicense((LicenseViewModel)obj), 
                obj => CanActivateSingleLicense((LicenseViewModel)obj));
            ClearSingleLicenseCommand = new RelayCommand<object>(obj => ClearSingleLicense((LicenseViewModel)obj), 
                obj => CanClearSingleLicense((LicenseViewModel)obj));
        }

        private bool CanMassAllocateDesignerLicenses()
        {
            // Allocation is possible while at least one license in the pool has no holder. With an
            // empty pool, Any is false and the command is disabled.
            return DesignerLicensePool.Any(l => l.Allocated == false);
        }

        private bool CanMassAllocateStandardLicenses()
        {
            return StandardLicensePool.Any(l => l.Allocated == false);
        }

        private bool CanMassActivateDesignerLicenses()
        {
            // A license is counted only when it is allocated and IsActivated is null or false. The
            // flag test inside the lambda also makes the whole result false while a designer mass
            // activation is running.
            return DesignerLicensePool.Any(l => l.Allocated && (l.IsActivated ?? false) == false && MassDesignerActivationClicked == false);
        }

        private bool CanMassActivateStandardLicenses()
        {
            return StandardLicensePool.Any(l => l.Allocated && (l.IsActivated ?? false) == false && MassRunTimeActivationClicked == false);
        }

        private void MassAllocateDesignerLicenses()
        {
            // The pre-checked user list comes from the current designer holders. The final true
            // becomes the callback's contextObject and tells MassAllocateLicensesCallback to draw
            // designer keys.
            MessengerInstance.Send(new ShowDialogWindowMsg<SelectUsersViewModel>(
                                        new SelectUsersViewModel(null, GetDesignerNamedLicenseUserList(),
                                        MassAllocateLicensesCallback, true)), Constants.MessageToken.ShowSelectUsersWindow);
        }

        private void MassAllocateStandardLicenses()
        {
            // Same dialog as the designer case. Passing false as context makes the callback draw
            // standard keys.
            MessengerInstance.Send(new ShowDialogWindowMsg<SelectUsersViewModel>(
                                        new SelectUsersViewModel(null, GetStandardNamedLicenseUserList(),
                                        MassAllocateLicensesCallback, false)), Constants.MessageToken.ShowSelectUsersWindow);
        }

        /// <summary>
        /// Hands one free license key to each selected user, taken from a stack of unallocated
        /// named keys of the requested kind. When the stack empties, the remaining users are
        /// skipped and an info box is shown. For example, with 3 users and 2 free keys, the first
        /// two users processed get keys and the third gets none. The method returns true whenever
        /// no exception occurred, even if some users went without a key.
        /// </summary>
        private bool MassAllocateLicensesCallback(IList<UserViewModel> userVmList, object contextObject, UserGroupViewModel selectedUserGroup, bool activateNow)
        {
            var successfullyAllocate = false;

            try
            {
                // contextObject is the bool that MassAllocateDesignerLicenses or
                // MassAllocateStandardLicenses passed to the dialog; true selects designer keys.
                bool isDesigner = (bool)contextObject;

                // fully populate the available license pool with designer or standard licenses 
                // depending upon what we're doing at the moment
                var availableLicenses = new Stack<LicensePoolLicense>(Proxy.GetLicenseKeysFromPool().Where(l => !l.Server && !l.Concurrent).Where(l => isDesigner ? l.Designer : l.Standard).ToList().Where(l => !l.Allocated).ToList());
                // Maps each user@domain to the key they hold. New entries are written into this
                // same map, which is then saved as a whole, so existing allocations are kept.
                var existingLicenses = Proxy.GetAllocatedLicenseKeys();
                bool successfull = true;
                var licenseAllocationList = new List<string>();
                var updatedUsers = new List<CyriRen.Atlas6.Common.LicensingUtilities.User>();
                var successfulAssignedUser = new List<UserViewModel>();
                foreach (var userVm in userVmList)
                {
                    // we've used all the licenses that are available so stop looping
                    if (availableLicenses.Count == 0)
                    {
                        successfull = false;
                        break;
                    }

                    // Pop takes keys from the end of the filtered list first, so users receive
                    // keys in reverse pool order.
                    var license = availableLicenses.Pop();

                    // if there's a key for the user already then it'll be a valid license for someone else who has been assigned already so remove it
                    // (later on when we allocate the new keys to the users we do a dictionary replace not an add)
                    if (existingLicenses.ContainsKey(userVm.UserNameWithDomain))
                        updatedUsers.Add(new CyriRen.Atlas6.Common.LicensingUtilities.User(userVm.UserName, userVm.DomainName));
                    
                    // The indexer assignment replaces a user's previous key rather than throwing
                    // on a duplicate key, as Add would.
                    existingLicenses[userVm.UserNameWithDomain] = license.License.LicenseKey;

                    licenseAllocationList.Add(license.License.LicenseKey);
                    successfulAssignedUser.Add(userVm);

                }

                // Users who already held a key have their old licenses deleted on the service
                // before the new map is saved.
                if(updatedUsers.Any())
                {
                    // Clear the current licences before we reassign
                    Proxy.DeleteLicenses(updatedUsers);
                }

                //save the allocations
                Proxy.AllocateLicenseKeys(existingLicenses);

                // save the users to the group if one is selected
                if (selectedUserGroup != null)
                {
                    // Only users who actually received a key are added to the chosen group. Users
                    // skipped for lack of keys are left out.
                    selectedUserGroup.AddUsersToGroup(successfulAssignedUser);
                }
                
                // Activate the licence from mass licence activation
                if (activateNow)
                {
                    // refresh page to reflect current assignment
                    RefreshPage();

                    // After the refresh, the pool collections hold fresh view models. The newly
                    // allocated keys are found again here by key string so that activation sees
                    // their current state.
                    var licenses = isDesigner ? DesignerLicensePool.Where(l => licenseAllocationList.Contains(l.LicenseKey)).ToList() : StandardLicensePool.Where(l => licenseAllocationList.Contains(l.LicenseKey)).ToList();

                    // The returned task is not awaited, so activation continues in the background
                    // after the callback returns.
                    MassActivateLicenses1(licenses);
                }

                if (!successfull)
                {
                    WpfMessageBoxHelper.Show("There were not enough licenses to allocate to the selected users"
                                           , "Info"
                                           , MessageBoxButtonEnum.OK
                                           , MessageBoxImageEnum.Information);
                }

                successfullyAllocate = true;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.UI);
                MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to allocate license(s)"), Constants.MessageToken.Error);
            }

            return successfullyAllocate;
        }

        #region Activate many licenses

        /// <summary>
        /// Turns license holders into user view models. It looks in the directory map first and
        /// otherwise builds one from the user@domain text and confirms it in Active Directory.
        /// Licenses with no holder, or whose holder is not found, produce no entry. Newly confirmed
        /// users are added to adUserMap, so later lookups in MassActivateLicenses2 find them.
        /// </summary>
        private IList<UserViewModel> GetUserVmsForLicenseVMs(IList<LicenseViewModel> licenseVMs, IDictionary<string, UserViewModel> adUserMap)
        {
            List<UserViewModel> userVms = new List<UserViewModel>(licenseVMs.Count);

            foreach (var licenseVm in licenseVMs)
            {
                if (licenseVm.AllocatedTo != null && adUserMap.ContainsKey(licenseVm.AllocatedTo))
                {
                    var userVm = adUserMap[licenseVm.AllocatedTo];
                    userVms.Add(userVm);
                }
                else if (licenseVm.AllocatedTo != null)
                {
                    // Splits at the first '@': "user1@sales" gives UserName "user1" and DomainName
                    // "sales". FirstName is seeded with the user part until ValideUserFromAd
                    // overwrites it from the directory.
                    var userVm = new UserViewModel
                    {
                        UserName = licenseVm.AllocatedTo.Substring(0, licenseVm.AllocatedTo.IndexOf('@')),
                        DomainName = licenseVm.AllocatedTo.Substring(licenseVm.AllocatedTo.IndexOf('@') + 1, licenseVm.AllocatedTo.Length - licenseVm.AllocatedTo.IndexOf('@') - 1),
                        FirstName = licenseVm.AllocatedTo.Substring(0, licenseVm.AllocatedTo.IndexOf('@'))
                    };

                    if (ValideUserFromAd(userVm))
                    {
                        userVms.Add(userVm);
                        adUserMap.Add(licenseVm.AllocatedTo, userVm);
                    }
                }
            }

            return userVms;
        }

        private void MassActivateDesignerLicenses()
        {
            // The flag is set before the task starts, so the command disables itself at once and a
            // second click cannot start a parallel run.
            MassDesignerActivationClicked = true;
            // ToList takes a snapshot, because MassActivateLicenses1 removes entries from the list
            // it receives and the bound collection must not change.
            var unactivatedLicenses = DesignerLicensePool.Where(l => l.Allocated && (l.IsActivated ?? false) == false).ToList();

            Task task = MassActivateLicenses1(unactivatedLicenses);
            // The continuation runs however the task ends, including after an exception, so the
            // command becomes available again.
            task.ContinueWith(t => MassDesignerActivationClicked = false);
        }

        private void MassActivateStandardLicenses()
        {
            MassRunTimeActivationClicked = true;
            var unactivatedLicenses = StandardLicensePool.Where(l => l.Allocated && (l.IsActivated ?? false) == false).ToList();

            Task task = MassActivateLicenses1(unactivatedLicenses);
            task.ContinueWith(t => MassRunTimeActivationClicked = false);
        }

        /// <summary>
        /// Runs activation on a started background task and returns that task so callers can attach
        /// continuations. Nothing is activated unless ValidateUserEmails accepts the resolved users
        /// and at least one of them has an email address. Licenses whose holders have no email are
        /// then removed from the list before MassActivateLicenses2 runs.
        /// </summary>
        private Task MassActivateLicenses1(IList<LicenseViewModel> unactivatedLicenses)
        {
            Task task = new Task(() =>
            {
                IDictionary<string, UserViewModel> adUserMap = GetAdUserMap();
                IList<UserViewModel> userVmList = GetUserVmsForLicenseVMs(unactivatedLicenses, adUserMap);
                if (ValidateUserEmails(userVmList))
                {
                    if (userVmList.Any(vm=>!string.IsNullOrWhiteSpace(vm.EmailAddress)))
                    {
                        List<UserViewModel> unAuthorisingUserVms = userVmList.Where(vm=>string.IsNullOrWhiteSpace(vm.EmailAddress)).ToList();
                        if(unAuthorisingUserVms.Count > 0)
                        {                            
                            foreach(var userVm in unAuthorisingUserVms)
                            {
                                // Holder names are compared ignoring case, and only the first
                                // matching license per user is removed.
                                LicenseViewModel targetLicenseVm = unactivatedLicenses.FirstOrDefault(vm =>
                                                            string.Compare(vm.AllocatedTo, userVm.UserNameWithDomain, StringComparison.OrdinalIgnoreCase) == 0);
                                if(targetLicenseVm != null)
                                { 
                                    unactivatedLicenses.Remove(targetLicenseVm);                                
                                }                                                             
                            }
                        }
                        MassActivateLicenses2(unactivatedLicenses, adUserMap);
                    }
                 }
                 // Clears the selection mark on every resolved user, whether or not activation was
                 // attempted.
                 foreach (var vm in userVmList)
                 {
                     vm.IsChecked = false;
                 }
            }
            );
            task.Start();
            return task;
        }

        /// <summary>
        /// Activates each license in turn behind a cancellable progress dialog and gathers
        /// per-license errors into one message. Licenses whose holder is missing from adUserMap are
        /// reported and skipped. Cancelling stops the loop after the current license. The final box
        /// reports the success count, for example "2 license(s) successfully activated". If any
        /// error occurred, it is sent instead as an error notification that carries the same count.
        /// </summary>
        private void MassActivateLicenses2(IList<LicenseViewModel> unactivatedLicenses, IDictionary<string, UserViewModel> adUserMap)
        {
            // A null map is filled in here, so the method also works for callers that have no map
            // yet.
            if (adUserMap == null)
            {
                adUserMap = GetAdUserMap();
            }
            var waitCursor = new WaitCursor(ViewModelLocator.MainStatic);
            try
            {
                var errorMessages = new StringBuilder();

                var successfulActivations = 0;

                var progressVm = ViewModelLocator.ProgressDialogViewModelStatic;

                progressVm.Init("Activating licenses...", null, "", true, new CancellationTokenSource());
                progressVm.ShowDialog(true);
                try
                {
                    List<UserViewModel> allocatedADUserVmList = new List<UserViewModel>();
                    foreach (var licenseVm in unactivatedLicenses)
                    {
                        progressVm.ProgressMessage = "for user " + licenseVm.AllocatedTo;

                        if (!adUserMap.ContainsKey(licenseVm.AllocatedTo))
                        {
                            if (errorMessages.Length > 0)
                                errorMessages.Append(Environment.NewLine + Environment.NewLine);

                            errorMessages.Append($"Could not find username '{licenseVm.AllocatedTo}' in the Active Directory list");
                        }
                        else
                        { 
                            var allocatedUserVm = adUserMap[licenseVm.AllocatedTo];
                            // The result from ActivateLicense is stored on the row's view model,
                            // so the grid reflects each outcome before the page is reloaded.
                            licenseVm.IsActivated = ActivateLicense(allocatedUserVm, licenseVm.LicenseKey, Proxy, errorMessages);
                            if (licenseVm.IsActivated == true)
                            {
                                successfulActivations++;
                                allocatedADUserVmList.Add(allocatedUserVm);
                            }
                        }

                        if (progressVm.IsCancelled)
                            break;
                    }
                    // Only users whose activation returned true are broadcast, and only when there
                    // is at least one.
                    if (allocatedADUserVmList.Any())
                        MessengerInstance.Send(allocatedADUserVmList, Constants.MessageToken.UpdateAllocatedAdUsers);
                }
                finally
                {
                    // The finally block closes the progress dialog even if an activation throws.
                    // The outer catch then reports that exception.
                    progressVm.Close();
                }

                if (successfulActivations > 1)
                {
                    //refresh page to reflect current assignment
                    RefreshPage();
                }

                var successMessage = $"{successfulActivations} license(s) successfully activated";

                // list the activation error messages...
                if (errorMessages.Length > 0)
                {
                    MessengerInstance.Send(new NotificationMessage<Exception>(new Exception(errorMessages.ToString()), "One or more errors encountered activating licenses - " + successMessage), Constants.MessageToken.Error);
                }
                else
                {
                    WpfMessageBoxHelper.Show(successMessage
                                           , "Info"
                                           , MessageBoxButtonEnum.OK
                                           , MessageBoxImageEnum.Information);

                }

                // The wait cursor is disposed on the normal path here and again inside the catch
                // block, because there is no finally block at this level.
                waitCursor.Dispose();
            }
            catch (Exception e)
            {
                waitCursor.Dispose();
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.UI);
                MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to activate license(s)"), Constants.MessageToken.Error);
            }
        }
        #endregion Activate many licenses
             
        /// <summary>
        /// Reloads both pools through the application dispatcher, because the pools are bound
        /// observable collections and this method is called from background tasks. Invoke blocks
        /// the caller until the reload finishes.
        /// </summary>
        public override void RefreshPage()
        {
            MainViewModel.ApplicationDispatcher.Invoke(() => UpdateLicensePool(Proxy.GetLicenseKeysFromPool()));
        }

        private void ManuallyAssignLicenseKey()
        {
            WpfMessageBoxHelper.Show("Not currently used", "Error", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error);
        }

        #region Clear Single License

        private bool CanClearSingleLicense(LicenseViewModel licenseVm)
        {
            // Clearing requires a license that has a holder.
            return licenseVm != null && String.IsNullOrEmpty(licenseVm.AllocatedTo) == false;
        }

        /// <summary>
        /// After confirmation, removes the holder's entry from the allocation map, saves the map,
        /// deletes the holder's licenses on the service and broadcasts the released user. It then
        /// strips the holder from every user group they belong to. If the holder is not a key in
        /// the map, nothing changes and no message is sent.
        /// </summary>
        public void ClearSingleLicense(LicenseViewModel licenseVm)
        {
            if (WpfMessageBoxHelper.ShowResult("Are you sure you want to deallocate this license?",
                                               "Confirm",
                                               MessageBoxButtonEnum.OKCancel,
                                               MessageBoxImageEnum.Question) == MessageBoxResultEnum.Cancel)
                return;

            try
            {
                // get the license map
                Dictionary<string, string> existingLicenses = Proxy.GetAllocatedLicenseKeys();

                // get the key
                if (existingLicenses.ContainsKey(licenseVm.AllocatedTo))
                {
                    // remove the key
                    existingLicenses.Remove(licenseVm.AllocatedTo);

                    // save changes 
                    Proxy.AllocateLicenseKeys(existingLicenses);

                    // The service delete takes user and domain separately, so the license view
                    // model's UserName and DomainName are used rather than the combined
                    // AllocatedTo text.
                    var user = new CyriRen.Atlas6.Common.LicensingUtilities.User(licenseVm.UserName, licenseVm.DomainName);
                    Proxy.DeleteLicenses(new List<CyriRen.Atlas6.Common.LicensingUtilities.User>() { user });

                    UserViewModel releasedUser = new UserViewModel(new ManagementServiceLibrary.Shared.User() { UserName = licenseVm.UserName, DomainName = licenseVm.DomainName });
                    MessengerInstance.Send<UserViewModel>(releasedUser, Constants.MessageToken.RemoveAllocateLicense);

                    // remove user from its user groups
                    var userGroups = Proxy.GetUserGroupsForUser(licenseVm.AllocatedTo, null);
                    // Group membership is matched on user@domain, ignoring case under the current
                    // culture, and a user listed twice in a group is removed entirely.
                    if (userGroups.Count > 0)
                    {
                        bool userListUpdated = false;
                        foreach (var userGroup in userGroups)
                        {
                            // remove the user from the existing list
                            int matchingEntriesRemoved =
                               userGroup.Users.RemoveAll(r => r.UserNameWithDomain.Equals(licenseVm.AllocatedTo, StringComparison.CurrentCultureIgnoreCase));
                            userListUpdated = userListUpdated || matchingEntriesRemoved > 0;
                        }

                        // Groups are saved and broadcast only if at least one of them actually
                        // lost a member, which avoids needless writes.
                        if (userListUpdated)
                        {
                            Proxy.AddUpdateUserGroup(userGroups);

                            userGroups.ForEach(userGroup =>
                                MessengerInstance.Send(userGroup, Constants.MessageToken.UserGroupUserListUpdated));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.UI);
                MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to allocate license(s)"), Constants.MessageToken.Error);
            }
        }
        #endregion

        #region Allocate Single License

        private bool CanAllocateSingleLicense(LicenseViewModel licenseVm)
        {
            // Allocation is offered only for a license with no holder, whether null or empty.
            return licenseVm != null && String.IsNullOrEmpty(licenseVm.AllocatedTo);
        }

        public void AllocateSingleLicense(LicenseViewModel licenseVm)
        {
            // The dialog is pre-filled with the current holders of the same license kind, and the
            // license itself travels as the callback's context object.
            IList<UserViewModel> userVms = licenseVm.License.Designer ? GetDesignerNamedLicenseUserList() : GetStandardNamedLicenseUserList();

            MessengerInstance.Send(new ShowDialogWindowMsg<SelectUsersViewModel>(
                new SelectUsersViewModel(null, userVms,
                    AllocateSingleLicenseCallback, licenseVm)), Constants.MessageToken.ShowSelectUsersWindow);
        }

        /// <summary>
        /// Gives the license in contextObject to exactly one selected user and returns true only
        /// when the map was saved without error. When activateNow is set, the user's email must
        /// pass ValidateUserEmail before anything changes. A user who already held another key has
        /// that license deleted and a RemoveAllocateLicense message sent, so the user ends up with
        /// only the new key.
        /// </summary>
        public bool AllocateSingleLicenseCallback(IList<UserViewModel> userVmList, object contextObject, UserGroupViewModel selectedUserGroup, bool activateNow)
        {
            bool successfullyAllocated = false;
            try
            {
                if (userVmList.Count == 0)
                {
                    WpfMessageBoxHelper.Show("There are no users selected"
                                           , "Input required"
                                           , MessageBoxButtonEnum.OK
                                           , MessageBoxImageEnum.Information);

                    return successfullyAllocated;
                }

                if (userVmList.Count > 1)
                {
                    WpfMessageBoxHelper.Show("More than one user selected"
                                           , "Input required"
                                           , MessageBoxButtonEnum.OK
                                           , MessageBoxImageEnum.Information);

                    return successfullyAllocated;
                }

                var userVm = userVmList[0];

                if (activateNow && ValidateUserEmail(userVm) == false)
                {
                    return successfullyAllocated;
                }

                LicenseViewModel licenseVm = (LicenseViewModel)contextObject;

                // get the license map
                Dictionary<string, string> existingLicenses = Proxy.GetAllocatedLicenseKeys();

                // if there's a key for the user already then it'll be a valid license for someone else who has been assigned already so remove it
                // (later on when we allocate the new keys to the users we do a dictionary replace not an add)
                if (existingLicenses.ContainsValue(licenseVm.LicenseKey))
                    existingLicenses.Remove(licenseVm.AllocatedTo);

                if (existingLicenses.ContainsKey(userVm.UserNameWithDomain))
                {
                    var user = new CyriRen.Atlas6.Common.LicensingUtilities.User(userVm.UserName, userVm.DomainName);
                    Proxy.DeleteLicenses(new List<CyriRen.Atlas6.Common.LicensingUtilities.User>() { user });
                    MessengerInstance.Send(userVm, Constants.MessageToken.RemoveAllocateLicense);
                }

                // The indexer overwrites any entry left for this user, so the map ends with
                // exactly one key for them.
                existingLicenses[userVm.UserNameWithDomain] = licenseVm.LicenseKey;

                //save it
                Proxy.AllocateLicenseKeys(existingLicenses);

                // save the users to the group if one is selected
                if (selectedUserGroup != null)
                {
                    selectedUserGroup.AddUsersToGroup(userVmList);
                }

                // Activate the licence from mass licence activation
                if (activateNow)
                {
                    // The local view model is updated by hand because the page has not been
                    // reloaded yet, and activation reads AllocatedTo when it reports errors.
                    licenseVm.Allocated = true;
                    licenseVm.AllocatedTo = userVm.UserNameWithDomain;

                    // Unlike the command path, this activation runs synchronously on the calling
                    // thread.
                    ActivateSingleLicense(licenseVm, userVm);
                }

                successfullyAllocated = true;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.UI);
                MessengerInstance.Send(new NotificationMessage<Exception>(e, "Failed to allocate license(s)"), Constants.MessageToken.Error);
            }

            return successfullyAllocated;
        }
        #endregion

        #region Activate Single License
        private bool CanActivateSingleLicense(LicenseViewModel licenseVm)
        {
            // Activation needs a holder and an IsActivated value of null or false, so a license
            // already marked activated is excluded.
            return licenseVm != null && String.IsNullOrEmpty(licenseVm.AllocatedTo) == false && (licenseVm.IsActivated ?? false) == false;
        }

        /// <summary>
        /// Resolves the holder and activates on a background task so the UI stays responsive. A
        /// holder that cannot be resolved, or whose email fails ValidateUserEmail, produces a
        /// single error notification instead.
        /// </summary>
        private void ActivateSingleLicense(LicenseViewModel licenseVm)
        {
            Task task = new Task(() =>
            {
                UserViewModel userVm = GenUserViewModel(licenseVm.AllocatedTo);
                if (userVm != null && ValidateUserEmail(userVm))
                { 
                    ActivateSingleLicense(licenseVm, userVm);
                    // Only a user whose IsChecked is set is broadcast as an updated allocated
                    // user.
                    if (userVm.IsChecked)
                        MessengerInstance.Send(new List<UserViewModel>() { userVm }, Constants.MessageToken.UpdateAllocatedAdUsers);
                }
                else
                {
                    StringBuilder errorMessages = new StringBuilder();
                    // The message uses the resolved user's name when one exists and falls back to
                    // the raw AllocatedTo text.
                    errorMessages.Append($"Could not find username '{userVm?.UserNameWithDomain ?? licenseVm.AllocatedTo}' in the ActiveDirectory list");
                    MessengerInstance.Send(new NotificationMessage<Exception>(new Exception(errorMessages.ToString()), "Error activating license"), Constants.MessageToken.Error);
                }
            });
            task.Start();

        }

        /// <summary>
        /// Searches the user's domain for accounts whose SAM account name equals UserName. Exactly
        /// one match counts as found, and its name, given name, surname, display name and email are
        /// then copied onto userVm. With zero or several matches it returns false and leaves userVm
        /// unchanged.
        /// </summary>
        private static bool ValideUserFromAd(UserViewModel userVm)
        {
            var pc = new PrincipalContext(ContextType.Domain, userVm.DomainName);

            // Load user
            var adUserPrincipal = new UserPrincipal(pc);
            adUserPrincipal.SamAccountName = userVm.UserName;
            

            PrincipalSearcher ps = new PrincipalSearcher(adUserPrincipal);
            var searchResult = ps.FindAll();
            // Count() enumerates the whole result set, so several matches for one name are
            // detected rather than the first being taken.
            var adUserFound = searchResult.Count() == 1;

            if(adUserFound)
            {
                var result = searchResult.First() as UserPrincipal;
            
                userVm.UserName = result.SamAccountName;
                userVm.FirstName = result.GivenName;
                userVm.LastName = result.Surname;
                userVm.AccountName = result.Name.Trim();
                userVm.EmailAddress = result.EmailAddress;                
            }
            
            return adUserFound;
        }

        /// <summary>
        /// Returns the directory map entry for a user@domain string when the map has one. Otherwise
        /// it builds a user view model from the text and keeps it only if ValideUserFromAd confirms
        /// it. Null means the account could not be resolved.
        /// </summary>
        private  UserViewModel GenUserViewModel(string adUserAccount)
        {
            var adUserMap = GetAdUserMap();
            UserViewModel userVm;
            // An empty or null map falls through to a direct directory lookup, the same as a name
            // missing from the map.
            if (adUserMap != null && adUserMap.Count > 0)
            {
                if (adUserMap.ContainsKey(adUserAccount))
                    userVm = adUserMap[adUserAccount];
                else
                {
                    userVm = new UserViewModel
                    {
                        UserName = adUserAccount.Substring(0, adUserAccount.IndexOf('@')),
                        DomainName = adUserAccount.Substring(adUserAccount.IndexOf('@') + 1, adUserAccount.Length - adUserAccount.IndexOf('@') - 1),
                        FirstName = adUserAccount.Substring(0, adUserAccount.IndexOf('@'))
                    };

                    if (!ValideUserFromAd(userVm))
                    {
                        userVm = null;
                    }
                }
            }
            else
            {
                userVm = new UserViewModel
                {
                    UserName = adUserAccount.Substring(0, adUserAccount.IndexOf('@')),
                    DomainName = adUserAccount.Substring(adUserAccount.IndexOf('@') + 1, adUserAccount.Length - adUserAccount.IndexOf('@') - 1),
                    FirstName = adUserAccount.Substring(0, adUserAccount.IndexOf('@'))
                };

                if (!ValideUserFromAd(userVm))
                {
                    userVm = null;
                }
            }

            return userVm;
        }

        /// <summary>
        /// Calls ActivateLicense and stores its result on the license, then reloads the page. Any
        /// exception is logged and turned into a "could not find username" entry. All collected
        /// errors go out as one notification after the wait cursor is released.
        /// </summary>
        private void ActivateSingleLicense(LicenseViewModel licenseVm, UserViewModel userVm)
        {
            var waitCursor = new WaitCursor(ViewModelLocator.MainStatic);
            var errorMessages = new StringBuilder();
            try
            {
                // ActivateLicense can append its own errors to errorMessages even when it does not
                // throw, so the check after the finally block covers both cases.
                licenseVm.IsActivated = ActivateLicense(userVm, licenseVm.LicenseKey, Proxy, errorMessages);
                RefreshPage();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.UI);

                if (errorMessages.Length > 0)
                    errorMessages.Append(Environment.NewLine + Environment.NewLine);

                errorMessages.Append($"Could not find username '{licenseVm.AllocatedTo}' in the Active Directory list");
            }
            finally
            {
                waitCursor.Dispose();
            }

            // list the activation error messages...
            if (errorMessages.Length > 0)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(new Exception(errorMessages.ToString()), "Error activating license"), Constants.MessageToken.Error);
            }
        }

        #endregion

        private IList<UserViewModel> GetDesignerNamedLicenseUserList()
        {
            return GetLisenseUserList(_designerLicensePool);
        }

        private IList<UserViewModel> GetStandardNamedLicenseUserList()
        {
            return GetLisenseUserList(_runtimeLicensePool);
        }

        /// <summary>
        /// Builds the pre-checked list for the select-users dialog from every allocated license.
        /// UserName holds the whole AllocatedTo text, and no domain is set.
        /// </summary>
        private IList<UserViewModel> GetLisenseUserList(IEnumerable<LicenseViewModel> licenses)
        {
            List<UserViewModel> userVms = new List<UserViewModel>();

            foreach (LicenseViewModel licenseVm in licenses)
            {
                if (licenseVm.Allocated)
                {
                    userVms.Add(new UserViewModel(new ManagementServiceLibrary.Shared.User() { UserName = licenseVm.AllocatedTo }) { IsChecked = true });
                }
            }

            return userVms;
        }

        /// <summary>
        /// Rebuilds both pools from scratch, skipping concurrent and server licenses. IsActivated
        /// has three states: null when the license has no holder, true when the holder's stored key
        /// equals this license's key, and false otherwise. For example, a license with key K1
        /// allocated to a user whose stored key is K2 shows false. Licenses that are neither
        /// designer nor standard are not added to either pool.
        /// </summary>
        private void UpdateLicensePool(List<LicensePoolLicense> licensePool)
        {
            // clear any existing licenses from the lists
            DesignerLicensePool.Clear();
            StandardLicensePool.Clear();

            // All users are fetched once per rebuild, rather than once per license, and matched in
            // memory.
            var users = Proxy.GetAllUsers();

            // add the existing licenses, cast to the VM and mark whether each license has been activated yet or not.
            foreach (var namedUserLicense in licensePool.Where(license => !license.Concurrent && !license.Server))
            {
                var licenseVm = new LicenseViewModel(namedUserLicense);
                // Matching ignores case and skips users with a blank user@domain. An empty
                // AllocatedTo skips the search entirely.
                var user = string.IsNullOrWhiteSpace(namedUserLicense.AllocatedTo)? null: users.FirstOrDefault(u => string.IsNullOrWhiteSpace(u.UserNameWithDomain) == false && u.UserNameWithDomain.Equals(namedUserLicense.AllocatedTo, StringComparison.OrdinalIgnoreCase));
                if (user != null)
                {
                    licenseVm.IsActivated = user.LicenseKey == namedUserLicense.License.LicenseKey;
                }
                else
                {
                    licenseVm.IsActivated = string.IsNullOrEmpty(namedUserLicense.AllocatedTo) ? (bool?)null : false;
                }

                if (namedUserLicense.Designer)
                {
                    DesignerLicensePool.Add(licenseVm);
                }
                else if (namedUserLicense.Standard)
                {
                    StandardLicensePool.Add(licenseVm);
                }
                // LicenseType is set after the view model has been added, so bound rows receive it
                // through change notification if the view model raises one.
                licenseVm.LicenseType = namedUserLicense.License.LicenseType.ToString();
            }
        }
        #endregion

        #region Public properties

        #region Collections
        /// <summary>
        /// Both pools are readonly and exposed without a setter. Views keep the same collection
        /// instances, and UpdateLicensePool refills them in place.
        /// </summary>
        public ObservableCollection<LicenseViewModel> DesignerLicensePool
        {
            get { return _designerLicensePool; }
        }

        public ObservableCollection<LicenseViewModel> StandardLicensePool
        {
            get { return _runtimeLicensePool; }
        }
        #endregion

        #region Commands

        public RelayCommand RefreshCommand { get; private set; }

        public RelayCommand RetrieveLicensesCommand { get; set; }

        public RelayCommand MassAllocateDesignerLicensesCommand { get; set; }

        public RelayCommand MassAllocateStandardLicensesCommand { get; set; }

        public RelayCommand MassActivateDesignerLicensesCommand { get; set; }

        public RelayCommand MassActivateStandardLicensesCommand { get; set; }

        public RelayCommand<Object> AllocateSingleLicenseCommand { get; set; }

        public RelayCommand<Object> ActivateSingleLicenseCommand { get; set; }

        public RelayCommand<Object> ClearSingleLicenseCommand { get; set; }

        public RelayCommand ManualAssignmentCommand { get; set; }

        public RelayCommand<string> CopyKeyToClipboardCommand
        {
            get
            {
                if (_copyKeyToClipboardCmd == null)
                {
                    // Created on first access and reused afterwards. The command parameter is the
                    // key text put on the clipboard.
                    _copyKeyToClipboardCmd = new RelayCommand<string>(key => Clipboard.SetText(key));
                }
                return _copyKeyToClipboardCmd;
            }
        }
        #endregion             
        #endregion

        #region Private properties
        /// <summary>
        /// The proxy is read from the main view model on every access, so calls always use whatever
        /// proxy is current there.
        /// </summary>
        private ManagementServiceLibrary.Shared.Contract.IManagementService Proxy { get { return ViewModelLocator.MainStatic.Proxy; } }
        #endregion
    }
}
