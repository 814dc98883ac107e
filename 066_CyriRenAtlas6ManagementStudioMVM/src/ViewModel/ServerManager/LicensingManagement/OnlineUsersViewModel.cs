/*
 * Shows the users currently online, one LicenseUserViewModel per user, and can end the sessions of
 * the checked rows. The list is filled in three ways: from pushed change messages, from a callback
 * request sent on the GetOnlineUsers token, and from direct pulls from the management service
 * proxy at construction and refresh. Each fill rebuilds the whole collection. For every user it
 * looks up the matching service to set a service name and a capabilities string. Ending sessions
 * runs on a background task and is bracketed by EventCompleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using User = CyriRen.Atlas6.Common.LicensingUtilities.User;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class OnlineUsersViewModel : PropertiesPageViewModelBase
    {       
        private readonly OnlineUsersTreeNodeViewModel _treeNodeVm;

        /// <summary>
        /// Set only through IsAllChecked, so it can disagree with the rows after a single row is
        /// toggled or the list is rebuilt.
        /// </summary>
        private bool _isAllChecked = false;
        private string _filterText;
        private string _lastFilterText;
        private readonly ObservableCollection<LicenseUserViewModel> _onlineUsersVmList = new ObservableCollection<LicenseUserViewModel>();

        public OnlineUsersViewModel(OnlineUsersTreeNodeViewModel treeNodeVm = null)
        {
            _treeNodeVm = treeNodeVm;

            RefreshCommand = new RelayCommand(RefreshPage);
            EndSessionCommand = new RelayCommand(EndSession);
            
            // Registers for pushed updates before the initial load so a change sent during
            // construction is not missed.
            MessengerInstance.Register<List<User>>(this, Constants.MessageToken.OnOnlineUserListChanged, OnlineUserListChanged);
            // The request carries UpdateUserList as its callback, so whoever handles
            // GetOnlineUsers can answer with a list, which may fill the collection a second time.
            MessengerInstance.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<List<User>>(string.Empty, UpdateUserList), Constants.MessageToken.GetOnlineUsers);
            PopulateOnlineUsersList(Proxy.GetOnlineUsers());
        }

        public override void RefreshPage()
        {
            PopulateOnlineUsersList(Proxy.GetOnlineUsers());
        }

        private void OnlineUserListChanged(List<User> userList)
        {
            UpdateUserList(userList);
        }

        private void UpdateUserList(IList<User> userList)
        {
            PopulateOnlineUsersList(userList);
        }

        /// <summary>
        /// The whole collection is cleared and rebuilt on each call; userList must not be null, and
        /// an empty list leaves the collection empty without calling the service.
        /// </summary>
        private void PopulateOnlineUsersList(IList<User> userList)
        {
            lock (_onlineUsersVmList)
            {
                _onlineUsersVmList.Clear();

                if (userList.Count > 0)
                {                  
                    // Servers and pool licenses are fetched once per rebuild rather than once per
                    // user.
                    var serverList = Proxy.GetServices();
                    List<LicensePoolLicense> licensePoolLicensesList = Proxy.GetLicenseKeysFromPool();

                    foreach (var user in userList)
                    {
                        var vm = new LicenseUserViewModel(user);

                        IEnumerable<Service> services = serverList.SelectMany(server => server.Services);
                        // When no service has the user's ServiceId, the row keeps only what the
                        // LicenseUserViewModel constructor set from the user.
                        Service service = services.FirstOrDefault(s => s.Id == user.ServiceId);
                        if (service != null)
                        {
                            int serverPort;
                            // A port that does not parse leaves serverPort at 0, so it only
                            // matches services whose Port is 0.
                            int.TryParse(user.ServerPort, out serverPort);
                            if (service.DataPlatform == DataPlatform.LocalDesigner)
                            {
                                string serviceName = service.Name;

                                // The server-name comparison here is case-sensitive, while the
                                // search below ignores case. For example, if the service is on
                                // "host" port 9090 and the user is on "HOST" port 8080, the code
                                // searches for a service on host:8080 and uses that service's name
                                // when one is found.
                                if ((service.Server.ServerName != user.ServerName) || (service.Port != serverPort))
                                {
                                    var matchingService = services.FirstOrDefault(s => string.Compare(s.Server.ServerName, user.ServerName, StringComparison.OrdinalIgnoreCase) == 0 && s.Port == serverPort);
                                    if (matchingService != null)
                                    {
                                        serviceName = matchingService.Name;
                                    }
                                }

                                vm.ServiceName = serviceName;                                
                                vm.LicenseCapabilities = "Mobile";
                            }
                            else
                            {
                                vm.ServiceName = service.Name;
                                bool isDesigner = false;
                                // A key that is not in the pool counts as not a designer license.
                                var licensePoolLicense = licensePoolLicensesList.FirstOrDefault(l => l.License.LicenseKey == user.LicenseKey);
                                if (licensePoolLicense != null)
                                {
                                    isDesigner = licensePoolLicense.Designer;
                                }
                                
                                vm.LicenseCapabilities = Helpers.GetUserLicenseCapabilitiesString(user.ConcurrentUser, isDesigner);
                            }
                        }

                        _onlineUsersVmList.Add(vm);
                    }
                }
            }

            // Raised after the lock is released, announcing the rebuilt collection as a whole.
            RaisePropertyChanged(() => OnlineUsersList);
        }

        private void EndSession()
        {
            // This is a deferred query, so it is evaluated by Any() and by the Select above
            // against the same rows.
            IEnumerable<LicenseUserViewModel> checkedUsers = OnlineUsersList.Where(user => user.IsChecked == true);
            // Distinct sends each session id once even when several checked rows share it.
            List<Guid> clientSessionIds = checkedUsers.Select(user => user.ClientSessionId).Distinct().ToList();

            if (checkedUsers.Any())
            {
                // EventCompleted is reset before the background call and set in finally, so it
                // signals completion whether the removal succeeds or throws. The list is not
                // refreshed here.
                EventCompleted.Reset();
                Task.Factory.StartNew(() =>
                {
                    try
                    {                       
                        Proxy.RemoveUsersAndMarkInvalid(clientSessionIds);
                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementStudio);
                        // The failure is both logged and published on the Error token so the UI
                        // can report it.
                        MessengerInstance.Send(new NotificationMessage<Exception>(ex, ex.Message), Constants.MessageToken.Error);
                    }
                    finally
                    {
                        EventCompleted.Set();
                    }
                });
            }
        }

        public ObservableCollection<LicenseUserViewModel> OnlineUsersList
        {
            get
            {
                return _onlineUsersVmList;
            }
        }

        private static IManagementService Proxy
        {
            get
            {
                // Read on each access so calls always go through the proxy currently held by the
                // main view model.
                return ViewModelLocator.MainStatic.Proxy;
            }
        }       

        public bool IsAllChecked
        {
            get
            {
                return _isAllChecked;
            }
            set
            {
                // Setting the flag pushes the value to every row currently in the list; checking
                // rows one at a time does not change this flag.
                if (_isAllChecked != value)
                {
                    _isAllChecked = value;
                    foreach (LicenseUserViewModel onlineUserVm in OnlineUsersList)
                    {
                        onlineUserVm.IsChecked = _isAllChecked;
                    }
                    RaisePropertyChanged(() => IsAllChecked);
                }
            }
        }

        public RelayCommand EndSessionCommand { get;  private set; }
        public RelayCommand RefreshCommand { get; private set; }
    }
}
