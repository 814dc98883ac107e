/*
 * Shows and manages the users holding the two concurrent license keys, designer and runtime, and
 * lets an operator allocate, activate or remove those licenses through the management service
 * proxy. UpdateLicensePool reloads everything from the proxy. It rebuilds one master list of
 * UserViewModel rows plus designer and runtime subsets that share the same instances, enriches
 * them with Active Directory details and republishes the filtered list that the view binds to.
 * Allocation goes through a user-selection dialog whose callback rewrites the server's user-to-key
 * map. Activation runs on background Tasks that report through progress dialogs and messenger
 * errors, then call RefreshPage to reload the whole pool.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using User = CyriRen.Atlas6.Common.LicensingUtilities.User;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
  public class ConcurrentLicensesViewModel : LicensesViewModelBase
  {
    /// <summary>
    /// Filter choices for the member list; Standard selects rows holding the runtime key.
    /// </summary>
    private enum ListFilterEnum
    {
      All,
      Designer,
      Standard
    }

    /// <summary>
    /// Holds a row for every allocation of either concurrent key. The designer and runtime lists
    /// below hold the same instances split by key, so an edit made through one list shows in the
    /// others.
    /// </summary>
    private readonly List<UserViewModel> _allMembersList = new List<UserViewModel>();
    /// <summary>
    /// The instance the view binds to. SetFilteredList refills it in place instead of replacing it,
    /// so the binding keeps seeing the same collection.
    /// </summary>
    private readonly ObservableCollection<UserViewModel> _filteredMembersList = new ObservableCollection<UserViewModel>();    
    
    private readonly List<UserViewModel> _designerMembersList = new List<UserViewModel>();
    private readonly List<UserViewModel> _runtimeMembersList = new List<UserViewModel>();

    public delegate void ConcurrentLicensesFilteredUserListChangedHandler(ConcurrentLicensesViewModel sender);
    public event ConcurrentLicensesFilteredUserListChangedHandler FilteredUserListChanged;

    #region Private Fields
    private string _designerConcurrentKey;
    private string _runtimeConcurrentKey;

    private int _designerMaxConcurrentUsers;
    private int _designerConcurrentUserCount;

    private int _runtimeMaxConcurrentUsers;
    private int _runtimeConcurrentUserCount;

    private ConcurrentLicensesTreeNodeViewModel _treeNodeVm;


    /// <summary>
    /// Upload and automation flags are copied from the pool license whose key matches the current
    /// concurrent key, and are false when no pool entry matches.
    /// </summary>
    private bool _designerDisableUpload;
    private bool _runtimeDisableUpload;
    private bool _designerDisableAutomation;
    private bool _runtimeDisableAutomation;

    /// <summary>
    /// Starts true because the first load applies the All filter.
    /// </summary>
    private bool _isAllUsersChecked = true;
    private bool _isDesignerUsersChecked;
    private bool _isStandardUsersChecked;

    private RelayCommand<UserViewModel> _activateSingleLicenseCmd; 
    /// <summary>
    /// Set only while the synchronous part of a mass activation runs. The CanExecute checks read
    /// it. It is cleared when MassActivateLicenses1 returns, which happens before the background
    /// activation task finishes.
    /// </summary>
    private bool _massDesignerActivationClicked;
    private bool _massRunTimeActivationClicked;
    private RelayCommand<UserViewModel> _removeSingleLicenseCmd;
    private RelayCommand<string> _copyKeyToClipboardCmd;
    #endregion //Private Fields

    #region Constructors

    /// <summary>
    /// Calls the proxy straight away through UpdateLicensePool, so
    /// ViewModelLocator.MainStatic.Proxy must be usable before this view model is built. A
    /// pool-change message triggers a full reload, while the count and limit messages below update
    /// single properties without reloading.
    /// </summary>
    public ConcurrentLicensesViewModel(ConcurrentLicensesTreeNodeViewModel treeNodeVm = null)
    {
      _treeNodeVm = treeNodeVm;     
      UpdateLicensePool(null);

      // register messages...
      MessengerInstance.Register<List<LicensePoolLicense>>(this, Constants.MessageToken.OnLicensePoolChange, UpdateLicensePool);

      // The allocate commands pass true for designer and false for runtime. The same flag later
      // travels through the selection dialog as its context object.
      RefreshCommand = new RelayCommand(RefreshPage);

      RetrieveLicensesCommand = new RelayCommand(() =>
      {
        RetrieveLicenses(Proxy);
      });

      AllocateDesignerLicensesCommand = new RelayCommand(() =>
      {
        MassAllocateLicenses(true);
      });

      AllocateRuntimeLicensesCommand = new RelayCommand(() =>
      {
        MassAllocateLicenses(false);
      });

      MassActivateDesignerLicensesCommand = new RelayCommand(MassActivateDesignerLicenses, CanMassActivateDesignerLicenses);
      MassActivateRuntimeLicensesCommand = new RelayCommand(MassActivateRuntimeLicenses, CanMassActivateRuntimeLicenses);

      // These handlers only overwrite the displayed counters. The member lists are not touched
      // until the next reload.
      MessengerInstance.Register<int>(this, Constants.MessageToken.OnDesignerConcurrentUserCountChange, (count) => DesignerConcurrentUserCount = count);
      MessengerInstance.Register<int>(this, Constants.MessageToken.OnDesignerMaxConcurrentUserLimitChange, (max) => DesignerMaxConcurrentUsers = max);
      MessengerInstance.Register<int>(this, Constants.MessageToken.OnRuntimeConcurrentUserCountChange, (count) => RuntimeConcurrentUserCount = count);
      MessengerInstance.Register<int>(this, Constants.MessageToken.OnRuntimeMaxConcurrentUserLimitChange, (max) => RuntimeMaxConcurrentUsers = max);

      // An Active Directory download broadcast refreshes names and emails of the rows already
      // loaded. It does not add or remove any row.
      MessengerInstance.Register<Dictionary<string, UserViewModel>>(this, Constants.MessageToken.AdUsersListDownloaded,
                                                                    UpdateUserListFromAd);
    }
    #endregion //Constructors

    #region Public Properties
    
    public string DesignerConcurrentKey
    {
      get { return _designerConcurrentKey; }
      set
      {
        if (_designerConcurrentKey != value)
        {
          _designerConcurrentKey = value;
          RaisePropertyChanged(() => DesignerConcurrentKey);
        }
      }
    }
    /// <summary>
    /// Searches the user's domain for an account whose SamAccountName equals UserName. Only when
    /// exactly one principal matches does it copy the account name, given name, surname, trimmed
    /// display name and email onto userVm and return true. With zero or several matches it returns
    /// false and leaves userVm unchanged.
    /// </summary>
    private static bool ValideUserFromAd(UserViewModel userVm)
    {
      var cx = new PrincipalContext(ContextType.Domain, userVm.DomainName);
      var userPrincipal = new UserPrincipal(cx);
      userPrincipal.SamAccountName = userVm.UserName;
      PrincipalSearcher adSearcher = new PrincipalSearcher(userPrincipal);
      var principalSearchResult = adSearcher.FindAll();
      var foundUser = principalSearchResult.Count() == 1;
      if (foundUser)
      {
        var found = principalSearchResult.First() as UserPrincipal;
        userVm.UserName = found.SamAccountName;
        userVm.FirstName = found.GivenName;
        userVm.LastName = found.Surname;
        userVm.AccountName = found.Name.Trim();
        userVm.EmailAddress = found.EmailAddress;
      }
      return foundUser;
    }
    public int DesignerMaxConcurrentUsers
    {
      get { return _designerMaxConcurrentUsers; }
      set 
      { 
        if (_designerMaxConcurrentUsers != value)
        {
          _designerMaxConcurrentUsers = value;
          RaisePropertyChanged(() => DesignerMaxConcurrentUsers);
        }
      }
    }

    public int DesignerConcurrentUserCount
    {
      get { return _designerConcurrentUserCount; }
      set 
      { 
        if (_designerConcurrentUserCount != value)
        {
          _designerConcurrentUserCount = value;
          RaisePropertyChanged(() => DesignerConcurrentUserCount);
        }
      }
    }

    public string RuntimeConcurrentKey
    {
      get { return _runtimeConcurrentKey; }
      set 
      { 
        if (_runtimeConcurrentKey != value)
        {
          _runtimeConcurrentKey = value;
          RaisePropertyChanged(() => RuntimeConcurrentKey);
        }
      }
    }

    public int RuntimeMaxConcurrentUsers
    {
      get { return _runtimeMaxConcurrentUsers; }
      set 
      { 
        if (_runtimeMaxConcurrentUsers != value)
        {
          _runtimeMaxConcurrentUsers = value;
          RaisePropertyChanged(() => RuntimeMaxConcurrentUsers);
        }
      }
    }

    public int RuntimeConcurrentUserCount
    {
      get { return _runtimeConcurrentUserCount; }
      set 
      { 
        if (_runtimeConcurrentUserCount != value)
        {
          _runtimeConcurrentUserCount = value;
          RaisePropertyChanged(() => RuntimeConcurrentUserCount);
        }
      }
    }

    /// <summary>
    /// The getter counts the designer list. The setter ignores its value and only raises the change
    /// notification, which is how UpdateTotalUsersCounts makes the view re-read the count after a
    /// reload.
    /// </summary>
    public int DesignerTotalConcurrentUsers
    {
      get { return _designerMembersList.Count; }
      set { RaisePropertyChanged(() => DesignerTotalConcurrentUsers); }
    }

    public bool DesignerDisableUpload
    {
      get { return _designerDisableUpload; }
      set 
      { 
        if (_designerDisableUpload != value)
        {
          _designerDisableUpload = value;
          RaisePropertyChanged(() => DesignerDisableUpload);
        }
      }
    }

    public bool DesignerDisableAutomation
    {
      get { return _designerDisableAutomation; }
      set 
      { 
        if (_designerDisableAutomation != value)
        {
          _designerDisableAutomation = value;
          RaisePropertyChanged(() => DesignerDisableAutomation);
        }
      }
    }

    public bool RuntimeDisableUpload
    {
      get { return _runtimeDisableUpload; }
      set 
      { 
        if (_runtimeDisableUpload != value)
        {
          _runtimeDisableUpload = value;
          RaisePropertyChanged(() => RuntimeDisableUpload);
        }
      }
    }

    public bool RuntimeDisableAutomation
    {
      get { return _runtimeDisableAutomation; }
      set 
      { 
        if (_runtimeDisableAutomation != value)
        {
          _runtimeDisableAutomation = value;
          RaisePropertyChanged(() => RuntimeDisableAutomation);
        }
      }
    }

    public int RuntimeTotalConcurrentUsers
    {
      get { return _runtimeMembersList.Count; }
      set { RaisePropertyChanged(() => RuntimeTotalConcurrentUsers); }
    }

    /// <summary>
    /// Read-only; the view receives the same collection instance for the lifetime of this view
    /// model.
    /// </summary>
    public ObservableCollection<UserViewModel> FilteredMembersList
    {
      get { return _filteredMembersList; }
    }

    /// <summary>
    /// Only a transition to true refilters the list. Turning the flag off does nothing else, and
    /// the other two filter flags are not cleared here.
    /// </summary>
    public bool IsAllUsersChecked
    {
      get { return _isAllUsersChecked; }
      set
      {
        if (_isAllUsersChecked != value)
        {
          _isAllUsersChecked = value;
          if (_isAllUsersChecked)
          {
            SetFilteredList(ListFilterEnum.All);
          }
          RaisePropertyChanged(() => IsAllUsersChecked);
        }
      }
    }

    public bool IsDesignerUsersChecked
    {
      get { return _isDesignerUsersChecked; }
      set
      {
        if (_isDesignerUsersChecked != value)
        {
          _isDesignerUsersChecked = value;
          if (_isDesignerUsersChecked)
          {
            SetFilteredList(ListFilterEnum.Designer);
          }
          RaisePropertyChanged(() => IsDesignerUsersChecked);
        }
      }
    }

    public bool IsStandardUsersChecked
    {
      get { return _isStandardUsersChecked; }
      set
      {
        if (_isStandardUsersChecked != value)
        {
          _isStandardUsersChecked = value;
          if (_isStandardUsersChecked)
          {
            SetFilteredList(ListFilterEnum.Standard);
          }
          RaisePropertyChanged(() => IsStandardUsersChecked);
        }
      }
    }

    public RelayCommand RefreshCommand { get; private set; }

    public RelayCommand RetrieveLicensesCommand { get; set; }

    public RelayCommand AllocateDesignerLicensesCommand { get; set; }

    public RelayCommand AllocateRuntimeLicensesCommand { get; set; }

    public RelayCommand MassActivateDesignerLicensesCommand { get; set; }

    public RelayCommand MassActivateRuntimeLicensesCommand { get; set; }

    /// <summary>
    /// This setter raises a notification on every assignment, even when the value is unchanged.
    /// </summary>
    public bool MassDesignerActivationClicked
    {
      get { return _massDesignerActivationClicked; }
      set
      {
        _massDesignerActivationClicked = value;
        RaisePropertyChanged(() => MassDesignerActivationClicked);
      }
    }

    public bool MassRunTimeActivationClicked
    {
      get { return _massRunTimeActivationClicked; }
      set
      {
        _massRunTimeActivationClicked = value;
        RaisePropertyChanged(() => MassRunTimeActivationClicked);
      }
    }

    /// <summary>
    /// Both single-row commands are created lazily on first access and then cached. The row's
    /// UserViewModel is passed as the command parameter.
    /// </summary>
    public RelayCommand<UserViewModel> ActivateSingleLicenseCommand
    {
      get
      {
        return _activateSingleLicenseCmd ??
               (_activateSingleLicenseCmd = new RelayCommand<UserViewModel>(
                                              ActivateSingleLicense,
                                              CanActivateSingleLicense));
      }
    }

    public RelayCommand<UserViewModel> RemoveSingleLicenseCommand
    {
      get
      {
        return _removeSingleLicenseCmd ??
               (_removeSingleLicenseCmd = new RelayCommand<UserViewModel>(
                                            RemoveSingleLincense));
      }
    }

    /// <summary>
    /// Looks the row up first in the designer list and then in the runtime list, comparing
    /// domain-qualified names case-insensitively. The matching list instance, not the argument, is
    /// passed on. A user in neither list is ignored.
    /// </summary>
    private void RemoveSingleLincense(UserViewModel userVm)
    {
      bool isDesigner = true;
      var userLicense = _designerMembersList.FirstOrDefault(u => u.UserNameWithDomain.Equals(userVm.UserNameWithDomain, System.StringComparison.OrdinalIgnoreCase));
      if (userLicense == null)
      {
        userLicense = _runtimeMembersList.FirstOrDefault(u => u.UserNameWithDomain.Equals(userVm.UserNameWithDomain, System.StringComparison.OrdinalIgnoreCase));
        if (userLicense != null)
        {
          isDesigner = false;
        }
      }
      if (userLicense != null)
      {
        RemoveAllocatedLicense(userLicense);
      }
    }


    /// <summary>
    /// The command parameter is passed straight to Clipboard.SetText, so the view supplies the key
    /// text to copy.
    /// </summary>
    public RelayCommand<string> CopyKeyToClipboardCommand
    {
      get
      {
        return _copyKeyToClipboardCmd ??
               (_copyKeyToClipboardCmd = new RelayCommand<string>(
                                            Clipboard.SetText));
      }
    }    
    #endregion //Public Properties

    #region Commands's Methods
    /// <summary>
    /// True when either key is present, so the guards that use it let an action through even when
    /// only the other kind of key has been retrieved.
    /// </summary>
    private bool HasAnyLicenseKey()
    {
      return !string.IsNullOrEmpty(_designerConcurrentKey) || !string.IsNullOrEmpty(_runtimeConcurrentKey);
    }

    /// <summary>
    /// Opens the selection dialog seeded with the current members of the chosen kind. isDesigner is
    /// passed as the dialog's context object, and MassAllocateLicensesCallback later casts it back
    /// to bool.
    /// </summary>
    private void MassAllocateLicenses(bool isDesigner)
    {
      if (!HasAnyLicenseKey())
      {
        WpfMessageBoxHelper.Show("You must first retrieve your licenses via the 'retrieve online' button at the top of the page", "Alert",
          MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information);
        return;
      }

      MessengerInstance.Send(
        new ShowDialogWindowMsg<SelectUsersViewModel>(
          new SelectUsersViewModel(
            isDesigner ? GetDesignerLicenseUserList() : GetRuntimeLicenseUserList(),
            null,
            MassAllocateLicensesCallback,
            isDesigner)
        ),
        Constants.MessageToken.ShowSelectUsersWindow
      );
    }

    /// <summary>
    /// Makes copies with the UserViewModel copy constructor, so later changes to IsChecked do not
    /// reach the rows shown in the grid. A null override keeps each copy's own IsChecked.
    /// </summary>
    private List<UserViewModel> CloneUserVms(IEnumerable<UserViewModel> userVmList, bool? isCheckedOverride)
    {
      var cloneList = new List<UserViewModel>();
      foreach (var user in userVmList)
      {
        var userClone = new UserViewModel(user);
        if (isCheckedOverride != null)
        {
          userClone.IsChecked = isCheckedOverride.Value;
        }
        cloneList.Add(userClone);
      }
      return cloneList;
    }

    /// <summary>
    /// Works on the designer list, which holds rows with the designer key. The flag is raised
    /// around the call so that CanMassActivateDesignerLicenses returns false while the call is
    /// running.
    /// </summary>
    private void MassActivateDesignerLicenses()
    {
      MassDesignerActivationClicked = true;
      MassActivateLicenses1(_designerMembersList, _designerConcurrentKey);
      MassDesignerActivationClicked = false;
    }

    /// <summary>
    /// Enabled only when the designer key is present, at least one designer member is unchecked
    /// (not yet activated), and no mass designer activation is in progress. An empty designer list
    /// therefore disables it.
    /// </summary>
    private bool CanMassActivateDesignerLicenses()
    {
      return !(string.IsNullOrEmpty(_designerConcurrentKey) ||
              !_designerMembersList.Any(l => l.IsChecked == false)
              || MassDesignerActivationClicked);
    }

    private void MassActivateRuntimeLicenses()
    {
      MassRunTimeActivationClicked = true;
      MassActivateLicenses1(_runtimeMembersList, _runtimeConcurrentKey);
      MassRunTimeActivationClicked = false;
    }


    private bool CanMassActivateRuntimeLicenses()
    {
      return !(string.IsNullOrEmpty(_runtimeConcurrentKey) ||
             !_runtimeMembersList.Any(l => l.IsChecked == false)
             || MassRunTimeActivationClicked);

    }

    /// <summary>
    /// A null row is never executable. A row found in the designer list needs the designer key, and
    /// any other row, including one in neither list, needs the runtime key.
    /// </summary>
    private bool CanActivateSingleLicense(UserViewModel userVm)
    {
      bool canExecute = true;
      bool isDesigner = userVm != null && IsDesignerMember(userVm);

      if ((isDesigner && string.IsNullOrEmpty(_designerConcurrentKey)) ||
          (!isDesigner && string.IsNullOrEmpty(_runtimeConcurrentKey)))
      {
        canExecute = false;
      }
      return canExecute && userVm != null;
    }
    #endregion //Commands's Methods

    #region Public Methods
    #endregion //Public Methods

    #region Private Methods

    /// <summary>
    /// Runs the reload through the application dispatcher. This matters because the Task bodies of
    /// the activation methods call RefreshPage, and the reload clears and refills the bound
    /// ObservableCollection.
    /// </summary>
    public override void RefreshPage()
    {
      MainViewModel.ApplicationDispatcher.Invoke(() =>
      {
        UpdateLicensePool(null);
      });
    }

    /// <summary>
    /// The licensePool argument is not read; every value is fetched again from the proxy. Both keys
    /// must be set before the loop below, because rows are sorted by comparing each allocation's
    /// value with them.
    /// </summary>
    private void UpdateLicensePool(List<LicensePoolLicense> licensePool)
    {
      DesignerConcurrentKey = Proxy.GetDesignerConcurrentKey();
      DesignerMaxConcurrentUsers = Proxy.GetDesignerMaxConcurrentUserLimit();
      DesignerConcurrentUserCount = Proxy.GetDesignerConcurrentUserCount();
      // The pool entry's flags apply only when its LicenseKey equals the retrieved designer key
      // exactly, using ordinal string equality.
      var designerLic = Proxy.GetLicenseKeysFromPool().FirstOrDefault(lic => string.Equals(lic.License.LicenseKey, DesignerConcurrentKey));
      DesignerDisableUpload = designerLic != null && designerLic.License.DisableUpload;
      DesignerDisableAutomation = designerLic != null && designerLic.License.DisableAutomation;
      
      RuntimeConcurrentKey = Proxy.GetRuntimeConcurrentKey();
      RuntimeMaxConcurrentUsers = Proxy.GetRuntimeMaxConcurrentUserLimit();
      RuntimeConcurrentUserCount = Proxy.GetRuntimeConcurrentUserCount();
      var runtimeLic = Proxy.GetLicenseKeysFromPool().FirstOrDefault(lic => string.Equals(lic.License.LicenseKey, RuntimeConcurrentKey));
      RuntimeDisableUpload = runtimeLic != null && runtimeLic.License.DisableUpload;
      RuntimeDisableAutomation = runtimeLic != null && runtimeLic.License.DisableAutomation;

      //Retrieve all concurrent licenses that been allocated
      var licAllocList = Proxy.GetAllocatedLicenseKeys();
      // Get All existing users
      var userList = Proxy.GetAllUsers();

      // All four lists are emptied before they are refilled, so rows from an earlier load never
      // stay alongside new ones.
      _allMembersList.Clear();
      _filteredMembersList.Clear();
      _runtimeMembersList.Clear();
      _designerMembersList.Clear();


      // The allocation map is keyed by domain-qualified user name and holds the allocated key as
      // its value. Allocations of any other key are skipped.
      foreach (var licAlloc in licAllocList.Where(l => l.Value == DesignerConcurrentKey || l.Value == RuntimeConcurrentKey))
      {
        bool isChecked = false;

        // The row is built from the allocation key alone. Names and email are filled in later from
        // Active Directory by UpdateUserListFromAd.
        var userVm = new UserViewModel(new CyriRen.Atlas6.ManagementServiceLibrary.Shared.User() { UserName = licAlloc.Key });

        // A row counts as activated (IsChecked) only when a server user with this name exists and
        // that user's LicenseKey equals the allocated key. An allocated but not yet activated user
        // stays unchecked.
        var createdUser = userList.FirstOrDefault(u => string.Compare(u.UserNameWithDomain, licAlloc.Key, true) == 0);
        if (createdUser != null)
        {
          if ((licAlloc.Value == DesignerConcurrentKey && createdUser.LicenseKey == DesignerConcurrentKey) ||
              (licAlloc.Value == RuntimeConcurrentKey && createdUser.LicenseKey == RuntimeConcurrentKey))
          {
            isChecked = true;
          }
          userVm.IsChecked = isChecked;
        }

        userVm.LicenseKey = licAlloc.Value;
        // Any row not holding the designer key is labelled Standard and is placed in the runtime
        // list below.
        userVm.LicenseCabability = licAlloc.Value == DesignerConcurrentKey ? "Designer" : "Standard";
        userVm.DisableUpload = licAlloc.Value == DesignerConcurrentKey ? DesignerDisableUpload : RuntimeDisableUpload;
        userVm.DisableAutomation = licAlloc.Value == DesignerConcurrentKey ? DesignerDisableAutomation : RuntimeDisableAutomation;
        userVm.LicenseType = "";

        _allMembersList.Add(userVm);

        if (licAlloc.Value == DesignerConcurrentKey)
        {
          _designerMembersList.Add(userVm);
        }
        else
        {
          _runtimeMembersList.Add(userVm);
        }
      }

      // Raises the total-count notifications now that the designer and runtime lists have been
      // rebuilt.
      UpdateTotalUsersCounts();

      bool hadError;
      // The error flag is not used here; an empty or null map leaves the rows without Active
      // Directory details.
      var adUserMap = GetAdUserMap(out hadError);
      UpdateUserListFromAd(adUserMap);

      // Every reload resets the visible list to All.
      SetFilteredList(ListFilterEnum.All);
    }

    /// <summary>
    /// The Designer and Standard cases build new lists filtered by key, while All uses the master
    /// list directly. Subscribers to FilteredUserListChanged are notified only after the bound
    /// collection has been refilled.
    /// </summary>
    private void SetFilteredList(ListFilterEnum filter)
    {
      IList<UserViewModel> sourceList;
      switch (filter)
      {
        case ListFilterEnum.Designer:
          sourceList = _allMembersList.Where(vm => vm.LicenseKey == DesignerConcurrentKey).ToList();
          break;

        case ListFilterEnum.Standard:
          sourceList = _allMembersList.Where(vm => vm.LicenseKey == RuntimeConcurrentKey).ToList();
          break;

        default:
          sourceList = _allMembersList;
          break;
      }
     
      _filteredMembersList.Clear();
      foreach (var userViewModel in sourceList)
      {
        _filteredMembersList.Add(userViewModel);
      }
      
      if(FilteredUserListChanged != null)
      {
        FilteredUserListChanged(this);
      }
    }

    /// <summary>
    /// Updates rows in place for every name the map contains, matched by UserNameWithDomain using
    /// the map's own key comparer. Only the account name, first name, last name and email are
    /// copied, and a null or empty map changes nothing.
    /// </summary>
    private void UpdateUserListFromAd(IDictionary<string, UserViewModel> adUserMap)
    {
      if (adUserMap != null && adUserMap.Count > 0)
      {       
        foreach (var userVm in _allMembersList)
        {
          if (adUserMap.ContainsKey(userVm.UserNameWithDomain))
          {
            var user = adUserMap[userVm.UserNameWithDomain];
            userVm.AccountName = user.AccountName;
            userVm.FirstName = user.FirstName;
            userVm.LastName = user.LastName;
            userVm.EmailAddress = user.EmailAddress;
          }
        }    
      }
    }

    /// <summary>
    /// contextObject is the isDesigner flag that MassAllocateLicenses(bool) handed to the dialog.
    /// The return value tells the dialog whether allocation succeeded.
    /// </summary>
    private bool MassAllocateLicensesCallback(IList<UserViewModel> userVmList, object contextObject, UserGroupViewModel selectedUserGroup, bool activateNow)
    {
      return MassAllocateLicenses(userVmList, (bool) contextObject, selectedUserGroup, activateNow);
    }

    /// <summary>
    /// The allocation is removed from the server map and the map is written back before the user's
    /// license is deleted and the removal is broadcast. Group cleanup below runs whether or not an
    /// allocation existed. Any failure is only written to the event log.
    /// </summary>
    private void RemoveAllocatedLicense(UserViewModel userVm)
    {
      try
      {
        var licAllocList = Proxy.GetAllocatedLicenseKeys();
        if (licAllocList.ContainsKey(userVm.UserNameWithDomain))
        {
          licAllocList.Remove(userVm.UserNameWithDomain);
          Proxy.AllocateLicenseKeys(licAllocList);

          var licToDelete = new User(userVm.User.UserName, userVm.User.DomainName);
          Proxy.DeleteLicenses(new List<User>() { licToDelete });

          MessengerInstance.Send(userVm, Constants.MessageToken.RemoveAllocateLicense);
        }

        #region Remove the user from its all user groups
        // Every group containing the user is rewritten without that user, using a current-culture
        // case-insensitive name comparison. Groups are saved, and a change message is sent for
        // each group, only if at least one entry was actually removed.
        var userGroups = Proxy.GetUserGroupsForUser(userVm.UserNameWithDomain, null);
        if (userGroups.Count > 0)
        {
          bool isUpdated = false;
          foreach (var userGroup in userGroups)
          {
            int removedCount = userGroup.Users.RemoveAll(
                          r => r.UserNameWithDomain.Equals(userVm.UserNameWithDomain,
                            StringComparison.CurrentCultureIgnoreCase));
            isUpdated = isUpdated || (removedCount > 0);
          }
          if (isUpdated)
          {
            Proxy.AddUpdateUserGroup(userGroups);
            userGroups.ForEach(userGroup => MessengerInstance.Send(userGroup, Constants.MessageToken.UserGroupUserListUpdated));
          }
        }
        #endregion //Remove the user from its all user groups

      }
      catch (Exception ex)
      {
        AtlasEventLog.Write(String.Format("Fail to unallocate {0} from {1}", userVm.LicenseKey, userVm.UserNameWithDomain),ex, EventLogEntryType.Error);
      }
    }

    /// <summary>
    /// Rebuilds the whole user-to-key map. Example: existing {a: D, b: R} and allocating runtime
    /// key R to [a, c]. The map starts as {a: D} (entries without R). For a, its old license is
    /// queued for deletion and a is set to R. c is set to R. Then b: R is carried over, and {a: R,
    /// c: R, b: R} is saved. Returns false after logging and broadcasting any exception.
    /// </summary>
    private bool MassAllocateLicenses(IList<UserViewModel> userVmList, bool isDesigner, UserGroupViewModel selectedUserGroup, bool activateNow)
    {
      bool ret = false;
      try
      {
        //Assign license
        var licAllocList = Proxy.GetAllocatedLicenseKeys();

        //1. Remove previous license for these users 
        var cloneOfList = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        string licenseKey = isDesigner ? _designerConcurrentKey : _runtimeConcurrentKey;
        // Copies only allocations of other keys first, so any user being assigned this key who
        // already holds a different one can be detected and have that license deleted.
        foreach (var kvp in licAllocList.Where(a => a.Value != licenseKey))
        {
          cloneOfList.Add(kvp.Key, kvp.Value);
        }

        

        var licToDelete = new List<User>();
        foreach(var member in userVmList)
        {
          if (cloneOfList.ContainsKey(member.UserNameWithDomain))
          {
            //Remove the old license for this user
            licToDelete.Add(new User(member.UserName, member.DomainName));
          }
          // Setting through the indexer, rather than Add, overwrites an existing entry, and the
          // map compares names case-insensitively.
          cloneOfList[member.UserNameWithDomain] = licenseKey;
        }
        if(licToDelete.Any())
        {
          Proxy.DeleteLicenses(licToDelete);
        }

        //2. Retrain the rest of old licenses
        foreach (var kvp in licAllocList.Where(a => a.Value == licenseKey))
        {
          // Users already holding this key are carried over unless the loop above has just written
          // them.
          if (cloneOfList.ContainsKey(kvp.Key) == false)
          {
            cloneOfList.Add(kvp.Key, kvp.Value);
          }
        }
        // Sends the complete map, so allocations missing from it are dropped on the server.
        Proxy.AllocateLicenseKeys(cloneOfList);

        #region Update any user groups
        if (selectedUserGroup != null)
        {
          selectedUserGroup.AddUsersToGroup(userVmList);
        }
        #endregion //Update any user groups


        // Activation uses the selected users as the dialog returned them. It goes through the same
        // validation and background path as the mass activate buttons.
        if (activateNow)
        {
          MassActivateLicenses1(userVmList, licenseKey);
        }
        ret = true;
      }
      catch(Exception ex)
      {
        AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Server);
        MessengerInstance.Send(
         new NotificationMessage<Exception>(
           ex,
           "Failed to allocate license(s)"
         ),
         Constants.MessageToken.Error
       );
      }
      return ret;
    }

    /// <summary>
    /// Both setters ignore the value and only raise notifications; the counts come from the member
    /// lists.
    /// </summary>
    private void UpdateTotalUsersCounts()
    {
      DesignerTotalConcurrentUsers = 0; //Not used
      RuntimeTotalConcurrentUsers = 0; // Not used
    }

    /// <summary>
    /// First clears IsChecked on every given row, then sets it only where the server user exists,
    /// that user's allocation (matched case-insensitively) carries licenseKey, and the user's own
    /// LicenseKey is also licenseKey. A missing allocation yields a default pair whose null Value
    /// does not match a non-empty key.
    /// </summary>
    private void SetLicenseActivationStatusForLicenseKey(IEnumerable<UserViewModel> userVmList, string licenseKey)
    {
      //Retrieve all concurrent licenses that been allocated
      var licAllocList = Proxy.GetAllocatedLicenseKeys().Where(
        l => l.Value == licenseKey).ToList();

      // Get All existing users
      var userList = Proxy.GetAllUsers();


      foreach (UserViewModel userVm in userVmList)
      {
        userVm.IsChecked = false;
        var user = userList.FirstOrDefault(
          u => string.Compare(u.UserNameWithDomain, userVm.UserNameWithDomain, StringComparison.InvariantCultureIgnoreCase) == 0);
        if (user != null)
        {
          var licenseCaseInsensitive = licAllocList.FirstOrDefault(
            u => string.Compare(u.Key, user.UserNameWithDomain, StringComparison.InvariantCultureIgnoreCase) == 0);

          if (userVm != null)
            userVm.IsChecked = (licenseCaseInsensitive.Value == licenseKey) && (user.LicenseKey == licenseKey);
        }
      }
    }   

    /// <summary>
    /// Works on clones so the grid rows are not changed. Users already activated with this key are
    /// dropped. Those with an email address are marked before ValidateUserEmails runs, and the rest
    /// are handed to the background activation. Returns true when no key is present (after
    /// alerting) or when email validation passes, and false when validation fails.
    /// </summary>
    private bool MassActivateLicenses1(IList<UserViewModel> userVmList, string licenseKey)
    {
      if (!HasAnyLicenseKey())
      {
        WpfMessageBoxHelper.Show("You must first retrieve your licenses via the 'retrieve online' button at the top of the page", "Alert",
          MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information);
        return true;
      }
      bool ret = false;
      //1st clear all the allocated check marks to avoid double alert message
      userVmList = CloneUserVms(userVmList, false);
      // After this call IsChecked means already activated, which the filter below relies on.
      SetLicenseActivationStatusForLicenseKey(userVmList, licenseKey);

      //Filter out all already allocated users
      var userVmList2 = userVmList.Where(vm => vm.IsChecked == false).ToList();   

      // Marks users who have an email address before ValidateUserEmails is called on the list.
      foreach (var user in userVmList2)
      {
        if (!string.IsNullOrWhiteSpace(user.EmailAddress))
        {
          user.IsChecked = true;
        }
      }
      // Users missing from the downloaded map are looked up in Active Directory one by one, and
      // those found are added to the map that MassActivateLicenses2 checks.
      var userAdMap = GetAdUserMap();
      //Fill in any missing UserViewModel, if Active Dir error already reported, no need to do it here
      //Only to check user exists or not
      foreach (var user in userVmList2)
      {
        if (!userAdMap.ContainsKey(user.UserNameWithDomain) && ValideUserFromAd(user))
        {
          userAdMap[user.UserNameWithDomain] = user;
        }
      }

      // When validation fails nothing is activated and false is returned. Users without an email
      // address are never sent for activation.
      if (ValidateUserEmails(userVmList2))
      {
        ret = true;
        var userVmFiltered = userVmList2.Where(vm => string.IsNullOrWhiteSpace(vm.EmailAddress) == false).ToList();
        if (userVmFiltered.Count > 0)
        {
          //Need to clear the IsChecked so that no further validation processes the IsChecked of users failed the email check
          foreach (var userVm in userVmList)
          {
            userVm.IsChecked = false;
          }
          MassActivateLicenses2(userVmFiltered, licenseKey, userAdMap);
        }
        else
        {
          WpfMessageBoxHelper.Show("There were no user licenses requiring activation", "Alert",
            MessageBoxButtonEnum.OK,
            MessageBoxImageEnum.Information);
        }
      }     
      return ret;
    }

    /// <summary>
    /// Runs on a separate Task with a cancellable progress dialog. Each user missing from adUserMap
    /// adds an error paragraph; the others are activated from their Active Directory entry.
    /// Example: three users with one missing gives "2 license(s) activated" inside the error
    /// notification, provided both others succeed.
    /// </summary>
    private void MassActivateLicenses2(IList<UserViewModel> userVmList, string licenseKey, IDictionary<string, UserViewModel> adUserMap)
    {
      Task task = new Task(() =>
      {
        var waitCursor = new WaitCursor(ViewModelLocator.MainStatic);
        try
        {
          StringBuilder errorMessages = new StringBuilder();
          int activatedCount = 0;

          var progressDialogViewModel = ViewModelLocator.ProgressDialogViewModelStatic;
          progressDialogViewModel.Init("Activating licenses...", null, "",
           true, new CancellationTokenSource());
          progressDialogViewModel.ShowDialog(true);
          List<UserViewModel> activatedUserList = new List<UserViewModel>();
          try
          {
            foreach (UserViewModel member in userVmList)
            {
              progressDialogViewModel.ProgressMessage = "for user " + member.UserName;
              // Paragraphs are separated by a blank line. The separator is added only before the
              // second and later messages.
              if (!adUserMap.ContainsKey(member.UserNameWithDomain))
              {
                if (errorMessages.Length > 0)
                {
                  errorMessages.Append(Environment.NewLine + Environment.NewLine);
                }
                errorMessages.Append(
                  string.Format("Could not find username '{0}' in the ActiveDirectory list",
                    member.UserNameWithDomain));
              }
              else
              {
                var adUser = adUserMap[member.UserNameWithDomain];
                // The Active Directory entry is the one activated, so a blank email there is
                // filled from the selected row before the call.
                if (string.IsNullOrWhiteSpace(adUser.EmailAddress))
                {
                  adUser.EmailAddress = member.EmailAddress;
                }
                if(ActivateLicense(adUser, licenseKey, Proxy, errorMessages))
                {
                  activatedCount++;
                  activatedUserList.Add(member);
                }
              }
              // Cancellation is checked after each user, so the current user always finishes
              // before the loop stops.
              if (progressDialogViewModel.IsCancelled)
              {
                break;
              }
            }
          }
          finally
          {
            // Users activated so far are broadcast and the dialog is closed even when the loop
            // throws or is cancelled.
            if (activatedUserList.Any())
            {
              MessengerInstance.Send(activatedUserList, Constants.MessageToken.UpdateAllocatedAdUsers);
            }
            progressDialogViewModel.Close();
          }
          // Reloads the pool so the activated rows show as checked.
          RefreshPage();

          var msg = string.Format("{0} license(s) activated", activatedCount);
          if (errorMessages.Length > 0)
          {
            MessengerInstance.Send(
              new NotificationMessage<Exception>(
                new Exception(errorMessages.ToString()),
                string.Format("One or more errors were encountered activating licenses - {0}", msg)
                ),
                Constants.MessageToken.Error
            );
          }
          else
          {
            WpfMessageBoxHelper.Show(msg, "Info",
              MessageBoxButtonEnum.OK,
              MessageBoxImageEnum.Information);
          }
          waitCursor.Dispose();
        }
        catch (Exception ex)
        {
          waitCursor.Dispose();
          AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Server);
          MessengerInstance.Send(
            new NotificationMessage<Exception>(
              ex,
              "Failed to activate license(s)"
            ),
            Constants.MessageToken.Error
          );
        }
      });
      task.Start();
    }

    /// <summary>
    /// The key check runs on the calling thread, and the rest runs on a Task. Activation needs a
    /// non-empty Active Directory map. The key is chosen by whether the row is in the designer
    /// list, and a row in neither list gets the runtime key.
    /// </summary>
    private void ActivateSingleLicense(UserViewModel userVm)
    {
      if (!HasAnyLicenseKey())
      {
        WpfMessageBoxHelper.Show("You must first retrieve your licenses via the 'retrieve online' button at the top of the page", "Alert",
          MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information);
        return;
      }
      Task task = new Task(() =>
      {
        var userAdMap = GetAdUserMap();
        if (userAdMap == null || userAdMap.Count == 0)
        {
          WpfMessageBoxHelper.Show("There are no Active Directory users loaded - license activation requires information from Active Directory", "Alert", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information);
          return;
        }
        try
        {
          var waitCursor = new WaitCursor(ViewModelLocator.MainStatic);

          StringBuilder errorMessages = new StringBuilder();

          string licenseKey = null;
          // Exact, case-sensitive name match through IsDesignerMember.
          if (IsDesignerMember(userVm))
          {
            licenseKey = _designerConcurrentKey;
          }
          else
          {
            licenseKey = _runtimeConcurrentKey;
          }

          try
          {
            // A user missing from the map gets one direct directory lookup. If that lookup finds
            // the account, the row itself is updated with the directory details and used for
            // activation.
            if (!userAdMap.ContainsKey(userVm.UserNameWithDomain) && !ValideUserFromAd(userVm))
            {
              if (errorMessages.Length > 0)
              {
                errorMessages.Append(Environment.NewLine + Environment.NewLine);
              }
              errorMessages.Append(
                string.Format("Could not find username '{0}' in the ActiveDirectory list",
                  userVm.UserNameWithDomain));
            }
            else
            {
              // When the map has the user, its entry replaces the row, so IsChecked below is set
              // on the map's instance.
              if (userAdMap.ContainsKey(userVm.UserNameWithDomain))
              {
                userVm = userAdMap[userVm.UserNameWithDomain];
              }
              if (ValidateUserEmail(userVm))
              {
                userVm.IsChecked = ActivateLicense(userVm,
                  licenseKey, Proxy, errorMessages);
              }
              // Only a successful activation is broadcast. A failure that added no error text
              // skips the refresh.
              if (userVm.IsChecked)
              {
                MessengerInstance.Send(new List<UserViewModel>() { userVm }, Constants.MessageToken.UpdateAllocatedAdUsers);
              }
              else if (errorMessages.Length == 0)
              {
                // Returning here still disposes the wait cursor through the finally block. It
                // skips the refresh when there is no error text to report.
                return;
              }
            }
          }
          finally
          {
            waitCursor.Dispose();
          }

          // Runs after the wait cursor is disposed, whether activation succeeded or failed with
          // error text.
          RefreshPage();
          if (errorMessages.Length > 0)
          {
            MessengerInstance.Send(
              new NotificationMessage<Exception>(
                new Exception(errorMessages.ToString()),
                "Error activating license"
              ),
              Constants.MessageToken.Error
            );
          }
        }
        catch (Exception ex)
        {
          AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Server);
          MessengerInstance.Send(
            new NotificationMessage<Exception>(
              ex,
              "Failed to activate license(s)"
            ),
            Constants.MessageToken.Error
          );
        }
      });
      task.Start();
    }

    /// <summary>
    /// Uses a case-sensitive comparison on UserNameWithDomain.
    /// </summary>
    private bool IsDesignerMember(UserViewModel userVm)
    {
      return _designerMembersList.Any(m => m.UserNameWithDomain == userVm.UserNameWithDomain);
    }

    /// <summary>
    /// Returns the live member list, not a copy, so the selection dialog receives the same list
    /// instance.
    /// </summary>
    private IList<UserViewModel> GetDesignerLicenseUserList()
    {
      return _designerMembersList;
    }

    private IList<UserViewModel> GetRuntimeLicenseUserList()
    {
      return _runtimeMembersList;
    }
    #endregion //Private Methods

    /// <summary>
    /// Read on every access, so each call uses whatever proxy the main view model currently holds.
    /// </summary>
    private IManagementService Proxy
    {
      get { return ViewModelLocator.MainStatic.Proxy; }
    }

  }
}
