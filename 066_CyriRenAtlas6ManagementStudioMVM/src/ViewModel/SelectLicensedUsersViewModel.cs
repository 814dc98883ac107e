/*
 * Backs a dialog for picking licensed users, each shown with its Active Directory details and
 * user-group membership. InitialLoadCommand runs LoadUsers on a background task. LoadUsers polls
 * the messenger for the AD user map while a progress dialog is shown, then builds, sorts and hands
 * the wrapped rows to the UI thread. The filter text and the three show-mode flags narrow
 * _allUsersList into the bound _filteredUsersList; text changes wait for a 400 ms timer before
 * filtering. OkCommand passes the checked allocations, the caller's context object and the chosen
 * group to the caller's callback, whose return value decides whether the modal window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
    #region SelectLicensedUsersViewModel
    public class SelectLicensedUsersViewModel : ViewModelBase
    {
        #region Member variables

        /// <summary>
        /// Waits 400 ms after the FilterText setter enables it, then TimerOnElapsed switches it off
        /// and runs the filter on a thread-pool thread.
        /// </summary>
        private System.Timers.Timer _timer;
        private readonly List<UserLicenseAllocationViewModelWrapper> _allUsersList = new List<UserLicenseAllocationViewModelWrapper>(); // main user list
        private readonly ObservableCollection<UserLicenseAllocationViewModelWrapper> _filteredUsersList = new ObservableCollection<UserLicenseAllocationViewModelWrapper>(); // list that is bound to the datagrid
        /// <summary>
        /// Allocations passed in by the caller; LoadUsers wraps every entry except those matched in
        /// _doNotDisplayList.
        /// </summary>
        private readonly IList<UserLicenseAllocationViewModel> _userList;
        /// <summary>
        /// Users matched here start out checked; names are compared to AllocatedTo ignoring case.
        /// </summary>
        private readonly IList<UserViewModel> _currentSelectionList;
        private readonly IList<UserViewModel> _doNotDisplayList;
        /// <summary>
        /// Receives the checked allocations, _contextObject and _selectedUserGroup; returning true
        /// closes the modal window.
        /// </summary>
        private readonly Func<IList<UserLicenseAllocationViewModel>, object, UserGroupViewModel, bool> _okCallback;
        private readonly object _contextObject;

        private bool _canSave;
        private string _filterText = null;
        /// <summary>
        /// Trimmed text the filter last ran with; TimerOnElapsed compares against it, and the
        /// show-mode setters reuse it.
        /// </summary>
        private string _lastFilterText = null;

        private readonly List<UserGroupViewModel> _userGroups;
        private UserGroupViewModel _selectedUserGroup;

        private bool _showAll;
        private bool _showOnlySelected;
        private bool _showNotSelected;
        private readonly bool _showAddToUserGroup = true; // this property will be used if the dialog can also assign users to a user group 

        #endregion

        #region Constructors

        public SelectLicensedUsersViewModel(IList<UserLicenseAllocationViewModel> userList, IList<UserViewModel> currentSelectionList, IList<UserViewModel> doNotDisplayList, bool showAddToUserGroup, Func<IList<UserLicenseAllocationViewModel>, object, UserGroupViewModel, bool> okCallback, object contextObject)
        {
            _contextObject = contextObject;
            _userList = userList;
            _currentSelectionList = currentSelectionList;
            _showAddToUserGroup = showAddToUserGroup;
            _doNotDisplayList = doNotDisplayList;
            _okCallback = okCallback;

            // Elapsed is raised on a thread-pool thread, which is why GetFilteredList marshals its
            // collection update to the dispatcher.
            _timer = new System.Timers.Timer(400);
            _timer.Elapsed += TimerOnElapsed;

            _showAll = true;
            _canSave = false;

            _userGroups = new List<UserGroupViewModel>();
            // Asks for the available user-group tree nodes and keeps each node's UserGroupVm. If
            // no recipient calls back, _userGroups stays empty, and no row gets group names in
            // CreateUserVmWrapper.
            MessengerInstance.Send(new NotificationMessageAction<List<UserGroupTreeNodeViewModel>>(
                    null
                    , (availableUserGroups) =>
                    {
                        foreach (UserGroupTreeNodeViewModel userGroupVm in availableUserGroups)
                        {
                            _userGroups.Add(userGroupVm.UserGroupVm);
                        }
                    }
                    )
                , Constants.MessageToken.GetAvailableUserGroups);

            // Save is only allowed after LoadUsers has received an AD user map.
            OkCommand = new RelayCommand(SaveAndClose, () => _canSave);
            ClearFilterCommand = new RelayCommand(() => { FilterText = null;});
            InitialLoadCommand = new RelayCommand(() =>
            {
                // Loads only while the list is empty, so repeated execution does not reload. If
                // LoadUsers returns early because _userList is empty, a later execution will try
                // again.
                if (_allUsersList.Count == 0)
                {
                    var thread = new Task(LoadUsers);
                    thread.Start();
                }
            });
        }

        #endregion

        /// <summary>
        /// Reads checked rows from _allUsersList, not the filtered view, so checked users hidden by
        /// the current filter are still passed on. The wait cursor is disposed on both the success
        /// and the exception path.
        /// </summary>
        private void SaveAndClose()
        {
            var waitCursor = new WaitCursor(this);
            try
            {
                var selectedUserLicenseAllocationsVm = _allUsersList.Where(u => u.IsChecked).Select(u => u.UserVm).ToList();
                bool close = _okCallback.Invoke(selectedUserLicenseAllocationsVm, _contextObject, _selectedUserGroup);
                if (close)
                {
                    MessengerInstance.Send(close, Constants.MessageToken.CloseModalWindow);
                }

                waitCursor.Dispose();
            }
            catch (Exception err1)
            {
                waitCursor.Dispose();
                MessengerInstance.Send(new NotificationMessage<Exception>(err1, "Unexpected exception"), Constants.MessageToken.Error);
            }
        }

        #region LoadUsers
        /// <summary>
        /// Runs on a worker thread. Each pass of the loop sends a request whose callback sets
        /// adUserMap and the error flag; the code reads both straight after Send, so a callback
        /// that has not run leaves the map null. A null map means the download is still in
        /// progress: the first time, the progress dialog is shown; after that, Progress goes up by
        /// one and the thread sleeps a second before asking again. An error or a cancel ends the
        /// loop with adUserMap possibly still null.
        /// </summary>
        public void LoadUsers()
        {
            try
            {
                // With no allocations there is nothing to show; _allUsersList stays empty and
                // _canSave is left unchanged.
                if (_userList.Count == 0)
                {
                    return;
                }
                var userLicenseAllocationsVm = new List<UserLicenseAllocationViewModelWrapper>();

                const string title = "Refresh List";
                const string message = "Downloading Active Directory users...";
                bool hasDisplayProgressDialog = false;
                ProgressDialogViewModel progressDialogVm = ViewModelLocator.ProgressDialogViewModelStatic;
                progressDialogVm.Init(title, null, message, true, new CancellationTokenSource());
                bool hasRetrievedAdUserList = false; // stay in loop until we get users from AD or we cancel
                IDictionary<string, UserViewModel> adUserMap = null;
                while (!hasRetrievedAdUserList)
                {
                    bool hadErrGettingAdUserList = false;
                    MessengerInstance.Send(
                      new AtlasNotificationMessageWithCallback<IDictionary<string, UserViewModel>>(null, null,
                          new Action<IDictionary<string, UserViewModel>, bool>((users, hadError) =>
                          {
                              adUserMap = users;
                              hadErrGettingAdUserList = hadError;
                          }))
                      , Constants.MessageToken.GetActiveDirectoryUsers);

                    if (hadErrGettingAdUserList)
                    {
                        break; // break the loop; errors should have been handled
                    }

                    if (adUserMap != null)
                    {
                        hasRetrievedAdUserList = true;
                    }
                    else // user list is still being downloaded; display progress dialog
                    {
                        if (!hasDisplayProgressDialog)
                        {
                            progressDialogVm.ShowDialog(true);
                            hasDisplayProgressDialog = true;
                        }
                        else
                        {
                            ++progressDialogVm.Progress;
                        }
                        Thread.Sleep(1000);
                    }

                    // Checked on every pass, including the one that got the map, so a cancel that
                    // lands there still counts as cancelled below.
                    if (progressDialogVm.IsCancelled)
                    {
                        break;
                    }
                }

                // check if the progress dialog has to be closed manually (this occurs if the user cancels mid-download)
                bool wasProgressCancelled = false;
                // The dialog is only closed here when it was shown, and only then can
                // wasProgressCancelled be true.
                if (hasDisplayProgressDialog)
                {
                    wasProgressCancelled = progressDialogVm.IsCancelled;
                    MessengerInstance.Send(String.Empty, Constants.MessageToken.CloseProgressDialog);
                }

                // if we cancelled out of the download and already have some data loaded, keep what we have
                if (!wasProgressCancelled || _allUsersList.Count == 0)
                {
                    // Rows are rebuilt unless a cancelled download would replace rows already
                    // loaded. If adUserMap is null (error or cancel), every row gets a null userVm
                    // and is shown red and cannot be checked afterwards.
                    foreach (UserLicenseAllocationViewModel userLicAllocVm in _userList)
                    {
                        // remove users that are already assigned to the current user group
                        if (_doNotDisplayList != null && _doNotDisplayList.Any(u => String.Compare(u.UserNameWithDomain, userLicAllocVm.AllocatedTo, StringComparison.CurrentCultureIgnoreCase) == 0))
                        {
                            continue;
                        }

                        // Computed whether or not an AD entry exists; the wrapper constructor
                        // stores it directly, so the IsChecked setter's rule only limits later
                        // changes.
                        bool isChecked = _currentSelectionList != null && _currentSelectionList.Any(u => String.Compare(u.UserNameWithDomain, userLicAllocVm.AllocatedTo, StringComparison.CurrentCultureIgnoreCase) == 0);
                        UserViewModel userVm = null;
                        UserLicenseAllocationViewModelWrapper userLicAllocVmWrapper;
                        if (adUserMap != null && userLicAllocVm.AllocatedTo != null)
                        {
                            if (adUserMap.ContainsKey(userLicAllocVm.AllocatedTo))
                            {
                                userVm = adUserMap[userLicAllocVm.AllocatedTo];
                                userLicAllocVm.FirstName = userVm.FirstName; // set this initially to names in AD; might be overwritten by previous user licensing names
                                userLicAllocVm.LastName = userVm.LastName;
                                userLicAllocVm.DisplayName = userVm.DisplayName;
                            }
                            else
                            {
                                // A user missing from AD still gets a placeholder UserViewModel
                                // built from the allocation, so the row counts as having an AD
                                // entry: normal text colour, and it can be checked. DisplayName is
                                // not set on this path.
                                userVm = new UserViewModel
                                {
                                    UserName = userLicAllocVm.AllocatedTo,
                                    DomainName = userLicAllocVm.DomainName
                                };

                                // the user is not listed in AD; try the user's licensing information
                                var license = ViewModelLocator.MainStatic.Proxy.GetLicense(userLicAllocVm.AllocatedTo, userLicAllocVm.DomainName);
                                // With no license found, the allocation keeps whatever names it
                                // already had.
                                if (license != null)
                                {
                                    userLicAllocVm.FirstName = license.FirstName;
                                    userLicAllocVm.LastName = license.LastName;
                                }
                            }
                        }

                        userLicAllocVmWrapper = CreateUserVmWrapper(userLicAllocVm, isChecked, userVm);
                        userLicenseAllocationsVm.Add(userLicAllocVmWrapper);
                    }

                    if (userLicenseAllocationsVm.Count > 0)
                    {
                        userLicenseAllocationsVm.Sort(new UserLicenseAllocationViewModelWrapperComparer());
                    }

                    SetUserListInMainThread(userLicenseAllocationsVm);
                }

                // Once true it stays true across later loads, even when a later load gets no map.
                _canSave = _canSave || (adUserMap != null); // if we haven't aborted, we can save
            }
            catch (Exception err)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(err, "Error retrieving users from the Active Directory"), Constants.MessageToken.Error);
            }
        }
        #endregion

        /// <summary>
        /// Dispatcher.Invoke blocks the worker until the list has been replaced and refiltered on
        /// the UI thread.
        /// </summary>
        private void SetUserListInMainThread(IList<UserLicenseAllocationViewModelWrapper> userList)
        {
            // set the results in the main application thread, rather than the current worker thread
            MainViewModel.ApplicationDispatcher.Invoke(new Action(() =>
            {
                _allUsersList.Clear();
                _allUsersList.AddRange(userList);
                GetFilteredList();
            })); 
        }

        /// <summary>
        /// Joins, in _userGroups order, the names of every group whose Users contain this
        /// allocation (case-insensitive, current culture), for example "Sales; Admins". With no
        /// match, UserGroups on the allocation is left unchanged. The text is written to the
        /// allocation view model, which the wrapper's UserVm returns.
        /// </summary>
        private UserLicenseAllocationViewModelWrapper CreateUserVmWrapper(UserLicenseAllocationViewModel userLicAllocVm, bool isChecked, UserViewModel userVm)
        {
            var userVmWrapper = new UserLicenseAllocationViewModelWrapper(userLicAllocVm, isChecked, userVm);

            StringBuilder sb = null;

            // build a list of UserGroup names to which this user belongs
            foreach (UserGroupViewModel userGroupVm in _userGroups.Where(userGroup => userGroup.UserGroupSettings.UserGroup.Users.Any(u => String.Compare(u.UserNameWithDomain, userLicAllocVm.AllocatedTo, StringComparison.CurrentCultureIgnoreCase) == 0)))
            {
                if (sb == null)
                {
                    sb = new StringBuilder();
                }

                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }

                sb.Append(userGroupVm.Name);
            }

            if (sb != null)
            {
                userVmWrapper.UserVm.UserGroups = sb.ToString();
            }

            return userVmWrapper;
        }

        #region GetFilteredList

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // Turning the timer off makes each enable fire only once.
            _timer.Enabled = false;
            // Skips work when the text equals the last one applied. Because _filterText is trimmed
            // only at its start while _lastFilterText is fully trimmed, "john " after "john" still
            // refilters.
            if (_lastFilterText == _filterText)
            {
                return;
            }
            GetFilteredList(_filterText);
        }

        private void GetFilteredList()
        {
            GetFilteredList(_filterText);
        }
        /// <summary>
        /// Builds a lazy query over _allUsersList that is enumerated only inside the action, so it
        /// runs on the UI thread. Order of _allUsersList, which is sorted by AllocatedTo, is kept.
        /// </summary>
        private void GetFilteredList(string filterText)
        {
            try
            {
                if (filterText != null)
                {
                    filterText = filterText.Trim();
                }

                _lastFilterText = filterText;
                IEnumerable<UserLicenseAllocationViewModelWrapper> returnList = _allUsersList.AsEnumerable();
                if (filterText != null)
                {
                    // Case-insensitive substring match, because the filter text is already lower
                    // case. An empty filter (after ClearFilterCommand) still applies this Where,
                    // which drops rows with a null AllocatedTo; only a null filter keeps them.
                    returnList = returnList.Where(u => u.UserVm.AllocatedTo != null && u.UserVm.AllocatedTo.ToLower().Contains(filterText));
                }

                // Only-selected wins when both flags are set; with neither set (ShowAll), no
                // check-state filter is applied.
                if (_showOnlySelected)
                {
                    returnList = returnList.Where(u => u.IsChecked);
                }
                else if (_showNotSelected)
                {
                    returnList = returnList.Where(u => !u.IsChecked);
                }

                Action action = () =>
                {
                    _filteredUsersList.Clear();
                    foreach (UserLicenseAllocationViewModelWrapper userLicenseAllocationViewModelWrapper in returnList)
                    {
                        _filteredUsersList.Add(userLicenseAllocationViewModelWrapper);
                    }
                };
                // Under unit tests there is no dispatcher to marshal to, so the update runs
                // inline.
                if (MainViewModel.IsRunningUnitTest)
                {
                    action();
                }
                else
                {
                    MainViewModel.ApplicationDispatcher.Invoke(action);
                }
            }
            catch (Exception err)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(err, "Error while filtering list"), Constants.MessageToken.Error);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Full, unfiltered list; it is replaced only on the UI thread in SetUserListInMainThread.
        /// </summary>
        public List<UserLicenseAllocationViewModelWrapper> AllUsersList
        {
            get { return _allUsersList;}
        }

        public ObservableCollection<UserLicenseAllocationViewModelWrapper> UsersList
        {
            get
            {
                return _filteredUsersList;
            }
        }

        public string FilterText
        {
            get { return _filterText; }
            set
            {
                // Normalises the text: null becomes "", leading spaces are removed and the text is
                // lowered; "  JoHn " becomes "john ". The trailing space is trimmed later, in
                // GetFilteredList.
                var filterText = (value == null ? "" : value.TrimStart()).ToLower();
                if (_filterText != filterText)
                {
                    _filterText = filterText; 
                    RaisePropertyChanged(() => FilterText);
                    // Filtering is not run here; it waits for the timer so that fast typing does
                    // not refilter on every key.
                    _timer.Enabled = true;
                }
            }
        }

        public RelayCommand OkCommand { get; set; }
        public RelayCommand ClearFilterCommand { get; private set; }
        public RelayCommand InitialLoadCommand { get; private set; }

        public IList<UserGroupViewModel> UserGroups
        {
            get { return _userGroups; }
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
        /// ShowAll, ShowOnlySelected and ShowNotSelected act like radio buttons. Setting one to
        /// true clears the other two fields without raising PropertyChanged for them and refilters
        /// with the last applied text. Setting one to false changes nothing else and does not
        /// refilter.
        /// </summary>
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                if (_showAll != value)
                {
                    _showAll = value;
                    RaisePropertyChanged(() => ShowAll);

                    if (_showAll)
                    {
                        _showOnlySelected = _showNotSelected = false;
                        GetFilteredList(_lastFilterText);
                    }
                }
            }
        }

        public bool ShowOnlySelected
        {
            get { return _showOnlySelected; }
            set
            {
                if (_showOnlySelected != value)
                {
                    _showOnlySelected = value;
                    RaisePropertyChanged(() => ShowOnlySelected);

                    if (_showOnlySelected)
                    {
                        _showAll = _showNotSelected = false;
                        GetFilteredList(_lastFilterText);
                    }
                }
            }
        }

        public bool ShowNotSelected
        {
            get { return _showNotSelected; }
            set
            {
                if (_showNotSelected != value)
                {
                    _showNotSelected = value;
                    RaisePropertyChanged(() => ShowNotSelected);

                    if (_showNotSelected)
                    {
                        _showOnlySelected = _showAll = false;
                        GetFilteredList(_lastFilterText);
                    }
                }
            }
        }
     
        public bool ShowAddToUserGroup
        {
            get { return _showAddToUserGroup; }
        }
        #endregion
    }
    #endregion

    #region UserLicenseAllocationViewModelWrapper
    /// <summary>
    /// Pairs an allocation with its check state and its AD user; a null AD user marks the row as
    /// having no Active Directory listing.
    /// </summary>
    public class UserLicenseAllocationViewModelWrapper
    {
        private readonly UserLicenseAllocationViewModel _userLicAllocVm;
        private readonly UserViewModel _userVm;
        private bool _isChecked;

        public UserLicenseAllocationViewModelWrapper(UserLicenseAllocationViewModel userLicAllocVm, bool isChecked, UserViewModel userVm)
        {
            _userLicAllocVm = userLicAllocVm;
            _isChecked = isChecked;
            _userVm = userVm;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            // Unchecking is always allowed. Checking is ignored when there is no AD user, so such
            // a row can only become checked through the constructor.
            set
            {
                // _userVm is not loaded due to the Active Directory being unreachable; don't allow checking in this case
                if (_userVm != null || !value)
                {
                    _isChecked = value;        
                }
            }
        }

        /// <summary>
        /// Returns the allocation, not the AD user, despite its name; SaveAndClose, the filter and
        /// the comparer all read AllocatedTo through it.
        /// </summary>
        public UserLicenseAllocationViewModel UserVm
        {
            get { return _userLicAllocVm; }
        }

        public string Domain
        {
            // Null when the row has no AD user, including placeholder-free rows built while the AD
            // map was unavailable.
            get { return _userVm != null ? _userVm.DomainName : null;}
        }

        public string DisplayName
        {
            get { return _userLicAllocVm.DisplayName;}
        }

        public string ForegroundColor
        {
            get
            {
                // Red marks rows without an AD user; other rows use the system window-text colour.
                return _userVm == null ? Colors.Red.ToString() : SystemColors.WindowTextColor.ToString();
            }
        }

        public string ToolTip
        {
            get
            {
                return _userVm == null ? "there is no ActiveDirectory listing for this Username" : null;
            }
        }
    }
    #endregion

    #region UserLicenseAllocationViewModelWrapperComparer
    /// <summary>
    /// Orders rows by AllocatedTo, ignoring case under the current culture; String.Compare puts a
    /// null name before any string.
    /// </summary>
    public class UserLicenseAllocationViewModelWrapperComparer : IComparer<UserLicenseAllocationViewModelWrapper>
    {
        public int Compare(UserLicenseAllocationViewModelWrapper x, UserLicenseAllocationViewModelWrapper y)
        {
            return String.Compare(x.UserVm.AllocatedTo, y.UserVm.AllocatedTo, StringComparison.CurrentCultureIgnoreCase);
        }
    }
    #endregion
}
