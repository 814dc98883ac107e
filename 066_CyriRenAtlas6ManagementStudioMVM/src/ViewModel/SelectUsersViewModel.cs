/*
 * Backs a WPF dialog for picking Active Directory users, optionally filtered by domain and a name
 * pattern. The constructor seeds the already-selected users, asks the messenger for user groups,
 * and fills the domain list behind an "[all domains]" entry. FilterAdUserCommand runs
 * FilterAllActiveDirectUser on a background task, which keeps the checked rows, queries each
 * domain through the GetActiveDirectoryUser strategy and merges the results into
 * _filteredUsersList. A continuation on the UI context then copies that list into UsersList. The
 * Show* toggles re-project the same list, and OkCommand hands every checked row to the caller's
 * callback, closing the window when it returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    public class SelectUsersViewModel : ViewModelBase
    {
        #region Attributes

        /// <summary>
        /// The collection the view binds to through UsersList; it is rebuilt from
        /// _filteredUsersList by GetFilteredList and by the search continuation.
        /// </summary>
        private readonly ObservableCollection<UserViewModelWrapper> _obserableFilteredUsersList = new ObservableCollection<UserViewModelWrapper>();

        public List<UserViewModelWrapper> FilteredUsersList
        {
            get { return _filteredUsersList; }
        }

        /// <summary>
        /// Holds the full result of the last search plus the rows that were checked before it;
        /// SaveAndClose reads the checked rows from here, not from the displayed collection.
        /// </summary>
        private List<UserViewModelWrapper> _filteredUsersList = new List<UserViewModelWrapper>();

        /// <summary>
        /// Keyed by UserNameWithDomain and passed to each AD search, so users already selected are
        /// left out of new results.
        /// </summary>
        private Dictionary<string, UserViewModel> _currentSelectionDict;

        private readonly IList<UserViewModel> _doNotDisplayList;

        /// <summary>
        /// Receives the checked users, the context object, the chosen group and the activate-now
        /// flag; its return value decides whether the dialog closes.
        /// </summary>
        private readonly Func<IList<UserViewModel>, object, UserGroupViewModel, bool, bool> _okCallback;

        private object _contextObject;

        private string _currentDomainName;

        private string _filterText;
        private string _lastFilterText;

        private readonly List<UserGroupViewModel> _userGroups;
        private UserGroupViewModel _selectedUserGroup;
        /// <summary>
        /// The three Show flags are kept mutually exclusive by their setters; show-all is the
        /// starting view.
        /// </summary>
        private bool _showAll = true;
        private bool _activateNowChecked;
        private bool _showOnlySelected;
        private bool _showNotSelected;

        private ObservableCollection<AdDomain> _adDomains = new ObservableCollection<AdDomain>();
        private AdDomain _selectedAdDomain;

        #endregion

        #region Constructor

        public SelectUsersViewModel(IList<UserViewModel> currentSelectionList,
            IList<UserViewModel> doNotDisplayList,
            Func<IList<UserViewModel>, object, UserGroupViewModel, bool, bool> okCallback,
            object contextObject,
            GetActiveDirectoryUsersStrategy getActiveDirectory,
            GetDomainListStrategy getDomainList)
        {
            // A null strategy falls back to the static AdUserUtilit method, so callers can inject
            // their own lookups and the four-argument constructor uses the defaults.
            GetActiveDirectoryUser = getActiveDirectory;
            if (GetActiveDirectoryUser == null)
            {
                GetActiveDirectoryUser = new GetActiveDirectoryUsersStrategy(AdUserUtilit.GetActiveDirectoryUsers);
            }

            GetDomainList = getDomainList;
            if (GetDomainList == null)
            {
                GetDomainList = new GetDomainListStrategy(AdUserUtilit.GetAdDomainList);
            }

            FilterButtonEnabled = true;
            _contextObject = contextObject;
            _currentSelectionDict = new Dictionary<string, UserViewModel>();
            if (currentSelectionList != null)
            {
                foreach (var currentUserSelection in currentSelectionList)
                {
                    // Dictionary.Add throws ArgumentException on a duplicate key, so two entries
                    // with the same UserNameWithDomain make construction fail.
                    _currentSelectionDict.Add(currentUserSelection.UserNameWithDomain, currentUserSelection);
                }
            }
            _doNotDisplayList = doNotDisplayList;
            _okCallback = okCallback;
            _showAll = true;

            _userGroups = new List<UserGroupViewModel>();
            // The list is filled only if a recipient registered under GetAvailableUserGroups
            // invokes the callback; otherwise _userGroups stays empty.
            MessengerInstance.Send(new NotificationMessageAction<List<UserGroupTreeNodeViewModel>>(null, availableUserGroups =>
            {
                foreach (var userGroupNode in availableUserGroups)
                {
                    _userGroups.Add(userGroupNode.UserGroupVm);
                }
            }), Constants.MessageToken.GetAvailableUserGroups);

            OkCommand = new RelayCommand(SaveAndClose);
            ClearFilterCommand = new RelayCommand(()=>FilterText = null);

            // The sentinel entry is always first and selected at start; FilterAllActiveDirectUser
            // compares the selected name with this exact string to decide whether to search every
            // domain.
            var adDomainEntry = this.GetAllDomainsEntry();
            _adDomains.Add(adDomainEntry[0]);
            SelectedAdDomain = adDomainEntry[0];

            var domainList = GetDomainList.Invoke(out var hadError, this.MessengerInstance);
            foreach (var adDomain in domainList)
            {
                _adDomains.Add(adDomain);
            }
        }

        public SelectUsersViewModel(IList<UserViewModel> currentSelectionList,
            IList<UserViewModel> doNotDisplayList,
            Func<IList<UserViewModel>, object, UserGroupViewModel, bool, bool> okCallback,
            object contextObject):this(currentSelectionList, doNotDisplayList, okCallback, contextObject, null, null)
        {

        }

        private List<AdDomain> GetAllDomainsEntry()
        {
            return new List<AdDomain>
            {
                new AdDomain
                {
                    Name = "[all domains]"
                }
            };
        }

        #endregion

        private void SaveAndClose()
        {
            // The using block restores the cursor even when the callback throws.
            using (var wc = new WaitCursor(this))
            {
                try
                {
                    // Every checked row in the full result list is returned, whether or not the
                    // current view shows it.
                    var selectedUsers = _filteredUsersList.Where(r => r.IsChecked).Select(r => r.UserVm).ToList();
                    // Returning true sends CloseModalWindow; returning false leaves the dialog
                    // open with the selection intact.
                    var close = _okCallback(selectedUsers,_contextObject, _selectedUserGroup, _activateNowChecked);
                    if (close)
                    {
                        MessengerInstance.Send(close, Constants.MessageToken.CloseModalWindow);
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions are sent to the Error token instead of escaping the command
                    // handler.
                    MessengerInstance.Send(
                        new NotificationMessage<Exception>(exception, "Unexpected exception"), 
                        Constants.MessageToken.Error);
                }
            }
        }

        #region Properties

        public ObservableCollection<UserViewModelWrapper> UsersList
        {
            get { return _obserableFilteredUsersList; }
        }

        public string FilterText
        {
            get { return _filterText; }

            set
            {
                // An empty char array makes TrimStart strip leading whitespace, and the value is
                // lower-cased; for example "  Smi" becomes "smi" and null becomes "". Setting the
                // text does not start a search.
                var newVal = value == null ? "" : value.TrimStart(new char[] { }).ToLower();
                if (_filterText != newVal)
                {
                    _filterText = newVal;
                    RaisePropertyChanged(() => FilterText);
                }
            }
        }

        /// <summary>
        /// Joins the names of every known group whose members include the user (case-insensitive on
        /// UserNameWithDomain), e.g. groups A and B give "A; B". UserGroups stays null when there
        /// is no match, and the license comes from allocationMap only on an exact key match.
        /// </summary>
        private UserViewModelWrapper CreateUserVmWrapper(UserViewModel userVm, Dictionary<string, string> allocationMap)
        {
            var userVmWrapper = new UserViewModelWrapper(userVm);
            StringBuilder sb = null;
            foreach (var userGroup in _userGroups.Where(userGroup => userGroup.UserGroupSettings.UserGroup.Users.Any(user => string.Compare(user.UserNameWithDomain, userVm.UserNameWithDomain, true) == 0)))
            {
                if (sb == null)
                {
                    sb = new StringBuilder();
                }
                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }
                sb.Append(userGroup.Name);
            }
            if (sb != null)
            {
                userVmWrapper.UserGroups = sb.ToString();
            }

            if (allocationMap.ContainsKey(userVm.UserNameWithDomain))
            {
                userVmWrapper.AssignedLicense = allocationMap[userVm.UserNameWithDomain];
            }

            return userVmWrapper;
        }

        /// <summary>
        /// Projects _filteredUsersList into UsersList according to the active Show flag. Only the
        /// show-all view sorts, and ordering by !IsChecked puts checked rows first because false
        /// sorts before true.
        /// </summary>
        private void GetFilteredList()
        {
            try
            {
                // This default applies when no flag is set and matches the show-all ordering.
                IEnumerable<UserViewModelWrapper> list = _filteredUsersList.OrderBy(r => !r.IsChecked).AsEnumerable();


                if (_showOnlySelected)
                {
                    list = _filteredUsersList.AsEnumerable().Where(u => u.IsChecked);
                }
                else if (_showNotSelected)
                {
                    list = _filteredUsersList.AsEnumerable().Where(u => !u.IsChecked);
                }
                else if (_showAll)
                {
                    list = _filteredUsersList.OrderBy(r => !r.IsChecked).AsEnumerable();
                }

                Action populateUserList = () =>
                {
                    _obserableFilteredUsersList.Clear();
                    // The LINQ query is lazy, so IsChecked is read at the moment the action runs,
                    // not when the query is built.
                    foreach (var user in list)
                    {
                        _obserableFilteredUsersList.Add(user);
                    }
                };

                if (MainViewModel.IsRunningUnitTest)
                {
                    populateUserList();
                }
                else
                {
                    // ObservableCollection changes must happen on the UI thread, so the rebuild is
                    // marshalled through the dispatcher; under unit tests it runs inline.
                    MainViewModel.ApplicationDispatcher.Invoke(() => populateUserList());
                }

            }
            catch (Exception exception)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(exception, "Error while filtering list"), Constants.MessageToken.Error);
            }
        }

        public IList<UserGroupViewModel> UserGroups
        {
            get
            {
                return _userGroups;
            }
        }

        public UserGroupViewModel SelectedUserGroup
        {
            get
            {
                return _selectedUserGroup;
            }
            set
            {
                if (value != _selectedUserGroup)
                {
                    _selectedUserGroup = value;
                    RaisePropertyChanged(() => SelectedUserGroup);
                }
            }
        }

        /// <summary>
        /// Setting a Show flag to true clears the other two fields directly, without change
        /// notifications for them, and refreshes the view; setting it to false changes nothing
        /// else.
        /// </summary>
        public bool ShowAll
        {
            get
            {
                return _showAll;
            }
            set
            {
                if (_showAll != value)
                {
                    _showAll = value;
                    RaisePropertyChanged(() => ShowAll);
                    if (_showAll)
                    {
                        _showOnlySelected = _showNotSelected = false;
                        GetFilteredList();
                    }
                }
            }
        }

        public bool ActivateNowChecked
        {
            get
            {
                return _activateNowChecked;
            }
            set
            {
                if (_activateNowChecked != value)
                {
                    _activateNowChecked = value;
                    RaisePropertyChanged(() => ActivateNowChecked);
                }
            }
        }

        public bool ShowOnlySelected
        {
            get
            {
                return _showOnlySelected;
            }
            set
            {
                if (_showOnlySelected != value)
                {
                    _showOnlySelected = value;
                    RaisePropertyChanged(() => ShowOnlySelected);
                    if (_showOnlySelected)
                    {
                        _showAll = _showNotSelected = false;
                        GetFilteredList();
                    }
                }
            }
        }

        public bool ShowNotSelected
        {
            get
            {
                return _showNotSelected;
            }
            set
            {
                if (_showNotSelected != value)
                {
                    _showNotSelected = value;
                    RaisePropertyChanged(() => ShowNotSelected);
                    if (_showNotSelected)
                    {
                        _showOnlySelected = _showAll = false;
                        GetFilteredList();
                    }
                }
            }
        }

        public ObservableCollection<AdDomain> AdDomains
        {
            get { return _adDomains; }
        }

        public AdDomain SelectedAdDomain
        {
            get { return _selectedAdDomain; }
            set
            {
                if (value != _selectedAdDomain)
                {
                    _selectedAdDomain = value;
                    RaisePropertyChanged(() => SelectedAdDomain);
                }

            }
        }

        #endregion

        #region Commands

        public RelayCommand OkCommand { get; set; }
        public RelayCommand RefreshListCommand { get; private set; }
        public RelayCommand ClearFilterCommand { get; private set; }
        public RelayCommand InitialLoadCommand { get; private set; }

        private bool _filterButtonEnabled;
        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public bool FilterButtonEnabled
        {
            get { return _filterButtonEnabled; }
            set
            {
                _filterButtonEnabled = value;
                RaisePropertyChanged(() => FilterButtonEnabled);
            }
        }

        /// <summary>
        /// A new command is built on every get, and its CanExecute reads FilterButtonEnabled. The
        /// button is disabled while a search runs and re-enabled when the returned task finishes,
        /// whatever its outcome.
        /// </summary>
        public RelayCommand FilterAdUserCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    FilterButtonEnabled = false;
                    FilterAllActiveDirectUser().ContinueWith(task=>FilterButtonEnabled = true);
                }, () => SearchButtonEnabled());

            }
        }

        public bool SearchButtonEnabled()
        {
            return FilterButtonEnabled;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Must be called where a synchronization context exists, because the continuation is
        /// scheduled on it. The background part rebuilds _filteredUsersList from the kept rows plus
        /// the search results. The continuation then copies that list into UsersList in list order,
        /// without the checked-first sort, publishes the users and closes the progress dialog.
        /// </summary>
        public Task FilterAllActiveDirectUser()
        {
            // The same token source drives the progress dialog's Stop button and the AD search
            // loops; ct given to Task.Run only prevents the task from starting.
            var tokenSource = new CancellationTokenSource();
            CancellationToken ct = tokenSource.Token;
            _filteredUsersList.Clear();
            var tourAndProgressTask = Task.Run(() =>
                {
                    // Only rows that are both checked and currently displayed survive a new
                    // search. Checked rows hidden by the not-selected view are not in UsersList
                    // and are dropped.
                    var userToKeepInList = UsersList.Where(users => users.IsChecked).ToList();
                    _filteredUsersList.Clear();
                    _filteredUsersList.AddRange(userToKeepInList);

                    var progressVm = ViewModelLocator.ProgressDialogViewModelStatic;
                    // The dialog receives the token source, so pressing Stop sets
                    // IsCancellationRequested for the loops below.
                    progressVm.Init("Refresh List", null, "Downloading Active Directory users...", true, tokenSource);
                    progressVm.CancelBtnText = "Stop";
                    progressVm.ShowDialog(true);

                    if (SelectedAdDomain.Name.Equals("[all domains]"))
                    {
                        foreach (var adDomain in _adDomains)
                        {
                            // Once cancellation is requested, the remaining domains are skipped
                            // rather than queried.
                            if (adDomain.Name.Equals("[all domains]") || tokenSource.IsCancellationRequested) continue;
                            // The filter is wrapped in wildcards, so "smi" searches for "*smi*";
                            // an empty filter leaves the account name unconstrained.
                            var filteredUsers = GetActiveDirectoryUser.Invoke(adDomain.Name, string.IsNullOrEmpty(_filterText) ? string.Empty : "*" + _filterText + "*",_currentSelectionDict, tokenSource);
                            foreach (var filteredUser in filteredUsers)
                            {
                                // Kept rows are already in the list, so a freshly found user with
                                // the same UserNameWithDomain (case-sensitive Equals) is skipped,
                                // and the kept row keeps its checked state.
                                if (_filteredUsersList.Any(r => r.UserVm.UserNameWithDomain.Equals(filteredUser.UserVm.UserNameWithDomain))) continue;
                                _filteredUsersList.Add(filteredUser);
                            }
                        }
                    }
                    else
                    {
                        var filteredUsers = GetActiveDirectoryUser.Invoke(SelectedAdDomain.Name, string.IsNullOrEmpty(_filterText) ? string.Empty : "*" + _filterText + "*",_currentSelectionDict, tokenSource);
                        foreach (var filteredUser in filteredUsers)
                        {
                            if (_filteredUsersList.Any(r => r.UserVm.UserNameWithDomain.Equals(filteredUser.UserVm.UserNameWithDomain))) continue;
                            _filteredUsersList.Add(filteredUser);
                        }
                    }
                },
                ct
            ).ContinueWith(task =>
                {
                    // The continuation runs whether the task completed, faulted or was stopped, so
                    // partial results are still shown.
                    _obserableFilteredUsersList.Clear();
                    foreach (var filteredUser in _filteredUsersList)
                    {
                        _obserableFilteredUsersList.Add(filteredUser);
                    }

                    // Other view models receive the plain UserViewModel list under
                    // UpdateAllocatedAdUsers before the progress dialog is closed.
                    MessengerInstance.Send(_filteredUsersList.Select(r => r.UserVm).ToList(), Constants.MessageToken.UpdateAllocatedAdUsers);
                    MessengerInstance.Send(string.Empty, Constants.MessageToken.CloseProgressDialog);
                },
                CancellationToken.None, 
                TaskContinuationOptions.AttachedToParent,
                TaskScheduler.FromCurrentSynchronizationContext());
            return tourAndProgressTask;
        }

        public GetActiveDirectoryUsersStrategy GetActiveDirectoryUser { get; set; }
        public GetDomainListStrategy GetDomainList { get; set; }

        #endregion
    }

    /// <summary>
    /// A row adapter for the grid. IsChecked is copied from the wrapped view model once, at
    /// construction, and later toggles live only on the wrapper.
    /// </summary>
    public class UserViewModelWrapper
    {
        readonly UserViewModel _userVm;

        public UserViewModelWrapper(UserViewModel userVm)
        {
            _userVm = userVm;
            IsChecked = _userVm.IsChecked;
        }

        public string UserName
        {
            get { return _userVm.UserName; }
        }

        public string DomainName
        {
            get { return _userVm.DomainName; }
        }

        public string DisplayName
        {
            get { return _userVm.DisplayName; }
        }

        public string EmailAddress
        {
            get { return _userVm.EmailAddress; }
        }

        public string UserGroups { get; set; }

        public string AssignedLicense { get; set; }

        public bool IsChecked { get; set; }

        public UserViewModel UserVm
        {
            get { return _userVm; }
        }
    }

    public class UserViewModelWrapperComparer : IComparer<UserViewModelWrapper>
    {
        public int Compare(UserViewModelWrapper x, UserViewModelWrapper y)
        {
            // Orders rows by UserName with a case-insensitive, current-culture comparison.
            return string.Compare(x.UserName, y.UserName, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    public class AdUserUtilit
    {
        /// <summary>
        /// Relies on a recipient of GetActiveDirectoriesList calling the callback during Send. With
        /// no reply, the method returns null and reports hadError as false.
        /// </summary>
        public static List<AdDomain> GetAdDomainList(out bool hadError, IMessenger msgInstance)
        {
            List<AdDomain> adDomainList = null;
            bool tempHadError = false;
            var msg = new AtlasNotificationMessageWithCallback<List<AdDomain>>(
                null,
                null,
                new Action<List<AdDomain>, bool>((pUserMap, pHadError) =>
                {
                    adDomainList = pUserMap;
                    tempHadError = pHadError;
                }));
            msgInstance.Send(msg, Constants.MessageToken.GetActiveDirectoriesList);
            hadError = tempHadError;

            return adDomainList;
        }

        /// <summary>
        /// Runs a query-by-example search with a UserPrincipal in the given domain, or in
        /// Environment.UserDomainName when the domain is empty. Each created user still gets the
        /// domain argument as its DomainName. Disabled accounts, names ending in "$" and users
        /// already in the selection dictionary are skipped.
        /// </summary>
        public static List<UserViewModelWrapper> GetActiveDirectoryUsers(string domain, string nameFilter, Dictionary<string, UserViewModel> _currentSelectionDict, CancellationTokenSource _cancellationTokenSource)
        {
            var filteredUserList = new List<UserViewModelWrapper>();

            try
            {
                var totalUsers = 0;
                //Search for users
                var principal = new UserPrincipal(new PrincipalContext(ContextType.Domain, string.IsNullOrEmpty(domain) ? Environment.UserDomainName : domain));
                if (!string.IsNullOrEmpty(nameFilter))
                    principal.SamAccountName = nameFilter;

                var ps = new PrincipalSearcher(principal);
                foreach (UserPrincipal group in ps.FindAll())
                {
                    // Cancellation stops the enumeration but keeps the users collected so far.
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        break;
                    }

                    // A null Enabled value is treated as enabled, so only accounts explicitly
                    // reporting false are skipped.
                    if (group.Enabled != null && !(bool)group.Enabled)
                        continue;

                    if (!string.IsNullOrEmpty(group.SamAccountName) && group.SamAccountName.EndsWith("$"))
                        continue;

                    if (!string.IsNullOrEmpty(group.Name) && group.Name.EndsWith("$"))
                        continue;

                    var usr = new UserViewModel(new User { UserName = group.SamAccountName, FirstName = group.GivenName, LastName = group.Surname, DisplayName = group.DisplayName, DomainName = domain }) { AccountName = group.Name.Trim(), EmailAddress = group.EmailAddress };

                    if (_currentSelectionDict.ContainsKey(usr.UserNameWithDomain))
                        continue;

                    // If the account has no SamAccountName, the trimmed Name is used as the user
                    // name.
                    if (string.IsNullOrEmpty(usr.UserName))
                    {
                        usr.UserName = usr.AccountName;
                    }

                    // The counter starts at 0 and the test is <= 1000, so entries are added for
                    // counts 0 through 1000, which is 1001 users. The next match shows the message
                    // and clears the list, so the caller receives nothing.
                    if (totalUsers <= 1000)
                    {
                        filteredUserList.Add(new UserViewModelWrapper(usr));
                        totalUsers = totalUsers + 1;
                    }
                    else
                    {
                        WpfMessageBoxHelper.ShowResult("Search returns over 1000 Active Directory Users, please refine the filter.", "Info", MessageBoxButtonEnum.OKCancel, MessageBoxImageEnum.Information, null, false);
                        filteredUserList.Clear();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is written to the event log, and the users gathered before it are
                // still returned.
                AtlasEventLog.Write("Fail to extract " + nameFilter + " in domain: " + domain, ex, System.Diagnostics.EventLogEntryType.Error);
            }
            return filteredUserList;
        }
    }
}
