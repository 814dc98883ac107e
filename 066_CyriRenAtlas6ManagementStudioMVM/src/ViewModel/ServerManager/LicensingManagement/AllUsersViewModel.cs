/*
 * Lists every user the management service reports as holding a license, matched against the
 * license pool, and lets the user filter, check, delete and look for shared keys. RefreshPage
 * fetches the pool and hands it to RefreshLicenses, which rebuilds _allUsersList from
 * Proxy.GetAllUsers. Every change then ends in GetFilteredList, which refills the bound
 * FilteredUsersList sorted by user name. The FilterText setter stores lower-cased text and
 * switches on a 400 ms timer. The timer's handler refilters on a timer thread, so the collection
 * update is marshalled to the application dispatcher. Failures are sent as messages with the Error
 * token instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.Shared;
using User = CyriRen.Atlas6.Common.LicensingUtilities.User;


namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class AllUsersViewModel : PropertiesPageViewModelBase
    {
        /// <summary>
        /// Read from ViewModelLocator.MainStatic on every access, so each call uses whatever proxy
        /// is current at that moment.
        /// </summary>
        private IManagementService Proxy => ViewModelLocator.MainStatic.Proxy;

        private readonly AllUsersTreeNodeViewModel _treeNodeVm;
        /// <summary>
        /// The instance bound to the view. Only its contents change, and only inside the dispatcher
        /// call in GetFilteredList.
        /// </summary>
        private readonly ObservableCollection<LicenseUserViewModel> _filteredUsersList = new ObservableCollection<LicenseUserViewModel>();
        /// <summary>
        /// Unfiltered list in the order the server returned it. CanDeleteLicense, DeleteLicense and
        /// DuplicateUserCheck all work on this list, not the filtered one.
        /// </summary>
        private List<LicenseUserViewModel> _allUsersList = new List<LicenseUserViewModel>();
        private Timer _timer;
        private bool _isAllChecked;
        private string _filterText;
        /// <summary>
        /// Trimmed filter text last applied by GetFilteredList. TimerOnElapsed compares it with
        /// _filterText to skip work when nothing changed.
        /// </summary>
        private string _lastFilterText;


        public AllUsersViewModel(AllUsersTreeNodeViewModel treeNodeVm = null)
        {
            _treeNodeVm = treeNodeVm;
            // FilterText switches the timer on and TimerOnElapsed switches it off, so filtering
            // runs on a later tick instead of on every keystroke.
            _timer = new Timer(400);
            _timer.Elapsed += TimerOnElapsed;

            RefreshCommand = new RelayCommand(RefreshPage);
            // Called before the other commands are assigned. RefreshPage only uses Proxy and the
            // lists, so the server is queried as soon as the view model is constructed.
            RefreshPage();
            DuplicateCheckCommand = new RelayCommand(DuplicateUserCheck);
            DeleteCommand = new RelayCommand(DeleteLicense, CanDeleteLicense);
            ClearFilterCommand = new RelayCommand(()=>FilterText = null);
        }


        /// <summary>
        /// CanExecute for DeleteCommand. It looks at the full list, so a row checked and then
        /// hidden by the filter still enables delete.
        /// </summary>
        private bool CanDeleteLicense()
        {
            return _allUsersList.Any(i => i.IsChecked);
        }


        /// <summary>
        /// The pool licenses are fetched first because RefreshLicenses needs them to match keys.
        /// The wait cursor is disposed even when the proxy call throws.
        /// </summary>
        public override void RefreshPage()
        {
            try
            {
                using (new OverrideWaitCursor())
                {
                    List<LicensePoolLicense> allLicensesFromPool = Proxy.GetLicenseKeysFromPool();
                    RefreshLicenses(allLicensesFromPool);
                }
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Unexpected exception"), Constants.MessageToken.Error);
            }
        }


        /// <summary>
        /// Joins users with pool licenses by key. For server licenses the UserName holds a service
        /// ID, which is turned into a service name by searching the services of all servers. The
        /// User is then rebuilt with that name and the parsed Guid.
        /// </summary>
        private void RefreshLicenses(List<LicensePoolLicense> licenses)
        {
            try
            {
                // Cleared before the users are fetched. If GetAllUsers throws, the list is left
                // empty or partly filled, and the filtered list is not refreshed because
                // GetFilteredList is skipped.
                _allUsersList.Clear();
                foreach (User user in Proxy.GetAllUsers())
                {
                    // If no pool license has this key, l is null and the row gets no capabilities
                    // or type. If several pool licenses share the key, the first one wins.
                    LicensePoolLicense l = licenses.FirstOrDefault(i => i.License.LicenseKey == user.LicenseKey);
                    User u = user;
                    if (l != null && l.Server)
                    {
                        //License is of type server. UserName will then be service ID  -> convert to service name
                        string serviceName = u.UserName;
                        // The service list is fetched again for every server-license user. Ids are
                        // compared as strings, ignoring case.
                        CyriRen.Atlas6.Common.PCL.ServiceType.Service s = Proxy.GetServices().SelectMany(server => server.Services).FirstOrDefault(service => service.Id.ToString().Equals(user.UserName, StringComparison.OrdinalIgnoreCase));
                        if (s != null)
                            serviceName = s.Name;
                        // temp stays Guid.Empty when UserName is not a GUID, because TryParse also
                        // sets Guid.Empty on failure.
                        Guid temp = Guid.Empty;
                        Guid.TryParse(user.UserName, out temp);
                        u = new User(serviceName, user.DomainName, user.ServerName, user.ServerPort, user.LoginDateTime, user.LicenseKey,
                            user.ConcurrentUser, user.ClientSessionId, temp, null, user.ExpiryDate);
                    }

                    LicenseUserViewModel vm = new LicenseUserViewModel(u);
                    // A user "jsmith" in domain "CORP" is shown as "jsmith [CORP]". Without a
                    // domain, LicenseUserViewModel falls back to plain UserName.
                    if (!string.IsNullOrWhiteSpace(u.DomainName))
                        vm.DisplayName = $"{u.UserName} [{u.DomainName}]";
                    if (l != null)
                    {
                        // Server licenses format capabilities from the license's own flags. User
                        // licenses format them from the pool entry's Concurrent and Designer
                        // flags.
                        if (l.Server)
                        {
                            vm.LicenseCapabilities = Helpers.GetLicenseCapabilitiesString(l.License.LicenseCapabilities);
                        }
                        else
                        {
                            vm.LicenseCapabilities = Helpers.GetUserLicenseCapabilitiesString(l.Concurrent, l.Designer);
                        }
                        vm.LicenseType = l.License.LicenseType.ToString();
                    }

                    _allUsersList.Add(vm);
                }

                // Reapplies the current filter to the new list; GetFilteredList does the trimming.
                GetFilteredList(_filterText);
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Error while refreshing licenses from server"), Constants.MessageToken.Error);
            }
        }


        /// <summary>
        /// Acts on every checked row in the full list, including rows the filter currently hides.
        /// </summary>
        private void DeleteLicense()
        {
            IList<LicenseUserViewModel> allChecked = _allUsersList.Where(user => user.IsChecked).ToList();
            if (allChecked.Count > 0)
            {
                try
                {
                    using (new OverrideWaitCursor())
                    {
                        List<User> users = new List<User>();
                        foreach (var viewModel in allChecked)
                        {
                            // Guid.Empty marks an ordinary user. Otherwise RefreshLicenses
                            // replaced the UserName with the service name, so a new User carrying
                            // the service ID as its user name is sent instead.
                            if (viewModel.User.ServiceId == Guid.Empty)
                            {
                                users.Add(viewModel.User);
                            }
                            else
                            {
                                //License is for server. User's User name is the service ID while client was expecting the service name
                                users.Add(new User(viewModel.User.ServiceId.ToString(), null, null, null, false, null));
                            }
                        }

                        // The local list is only changed after this call returns. If it throws, no
                        // row is removed and the error is reported.
                        Proxy.DeleteLicenses(users);

                        // Rows are removed by reference. Refiltering afterwards makes the bound
                        // collection drop them as well.
                        foreach (LicenseUserViewModel userViewModel in allChecked)
                            _allUsersList.Remove(userViewModel);
                        GetFilteredList(_filterText);
                    }
                }
                catch (Exception ex)
                {
                    MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Unexpected exception"), Constants.MessageToken.Error);
                }
            }
        }


        /// <summary>
        /// Concurrent users are skipped. The first user seen with each key is recorded, and each
        /// later user with the same key adds one line naming that first holder. For users A, B and
        /// C all on key K, the lines read "A and B share…" and "A and C share…". The result goes
        /// out as an Alert message.
        /// </summary>
        private void DuplicateUserCheck()
        {
            try
            {
                bool isOk = true;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("One or more users share the same key");
                sb.AppendLine();
                Dictionary<string, string> keyUserDict = new Dictionary<string, string>();
                foreach (LicenseUserViewModel viewModel in _allUsersList)
                {
                    if (viewModel.ConcurrentUser)
                        continue;
                    // Dictionary lookups throw on a null key, so a row with no LicenseKey ends in
                    // the catch block below and is reported as an error.
                    if (keyUserDict.ContainsKey(viewModel.LicenseKey))
                    {
                        string message = string.Format("{0} and {1} share the same key: {2}", keyUserDict[viewModel.LicenseKey], viewModel.UserName, viewModel.LicenseKey);
                        sb.Append(new string(' ', 6));
                        sb.AppendLine(message);
                        isOk = false;
                    }
                    else
                    {
                        keyUserDict.Add(viewModel.LicenseKey, viewModel.UserName);
                    }
                }

                MessengerInstance.Send(isOk ? "No users share the same key" : sb.ToString(), Constants.MessageToken.Alert);
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Unexpected exception"), Constants.MessageToken.Error);
            }
        }


        /// <summary>
        /// Runs on a timer thread, not the UI thread. The timer is switched off first so it does
        /// not tick again before the next edit.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            _timer.Enabled = false;
            if (_lastFilterText == _filterText)
                return;

            GetFilteredList(_filterText);
        }


        /// <summary>
        /// The text is trimmed and then stored as the last applied filter. An empty string matches
        /// every row, since Contains("") is true, while null skips the Where entirely. The text is
        /// already lower-case from the setter, so comparing it with lower-cased UserName or
        /// ServerName makes the match case-insensitive.
        /// </summary>
        private void GetFilteredList(string filterText)
        {
            try
            {
                if (filterText != null)
                    filterText = filterText.Trim();
                _lastFilterText = filterText;

                var filteredList = _allUsersList.AsEnumerable();
                if (filterText != null)
                {
                    // The query is deferred; it is only evaluated by OrderBy inside the dispatcher
                    // delegate.
                    filteredList = filteredList.Where(u => (u.UserName != null && u.UserName.ToLower().Contains(filterText)) ||
                                                         (u.ServerName != null && u.ServerName.ToLower().Contains(filterText)));
                }

                // Invoke is synchronous. The bound collection must be changed on the UI thread
                // because this method can be reached from the timer thread.
                MainViewModel.ApplicationDispatcher.Invoke(() =>
                {
                    _filteredUsersList.Clear();
                    foreach (LicenseUserViewModel obj in filteredList.OrderBy(i => i.UserName))
                        _filteredUsersList.Add(obj);
                });
            }
            catch (Exception ex)
            {
                MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Error while filtering list"), Constants.MessageToken.Error);
            }
        }


        public ObservableCollection<LicenseUserViewModel> FilteredUsersList => _filteredUsersList;
        public List<LicenseUserViewModel> AllUsersList => _allUsersList;


        /// <summary>
        /// Checks or unchecks only the visible rows. Rows hidden by the filter keep their state and
        /// are still included by DeleteLicense.
        /// </summary>
        public bool IsAllChecked
        {
            get { return _isAllChecked; }
            set
            {
                if (_isAllChecked != value)
                {
                    _isAllChecked = value;
                    foreach (LicenseUserViewModel obj in _filteredUsersList)
                        obj.IsChecked = _isAllChecked;
                    RaisePropertyChanged(() => IsAllChecked);
                }
            }
        }

        /// <summary>
        /// Null becomes "" and leading spaces are removed, so "  Bob " is stored as "bob ". The
        /// change notification is raised and the timer started only when the stored text differs.
        /// </summary>
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                //Trim from the front so that spaces can be typed only at the end.
                string val = value == null ? "" : value.TrimStart().ToLower();
                if (_filterText != val)
                {
                    _filterText = val;
                    RaisePropertyChanged(()=>FilterText);
                    _timer.Enabled = true;
                }
            }
        }


        public RelayCommand DeleteCommand { get; private set; }
        public RelayCommand DuplicateCheckCommand { get; private set; }
        public RelayCommand RefreshCommand { get; private set; }


        private RelayCommand<string> copyKeyToClipboardCmd;
        /// <summary>
        /// Created on first access. The command parameter is passed straight to Clipboard.SetText.
        /// </summary>
        public RelayCommand<string> CopyKeyToClipboardCommand => copyKeyToClipboardCmd ?? (copyKeyToClipboardCmd = new RelayCommand<string>(Clipboard.SetText));
        /// <summary>
        /// Setting null goes through the FilterText setter, which stores "", so the next filter
        /// shows every row.
        /// </summary>
        public RelayCommand ClearFilterCommand { get; private set; }
    }
}
