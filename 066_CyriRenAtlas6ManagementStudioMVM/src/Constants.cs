/*
 * Holds the shared vocabulary of the management studio view models as compile-time constants.
 * MessageToken names the channels used with the MVVM Light messenger, and Strings gathers dialog
 * texts, labels, format templates and stored-settings names. ServiceUtil, for example, sends a
 * service failure as a NotificationMessage<Exception> on MessageToken.Error, with a Strings text
 * as the notification. Templates containing {0}, {1} or {2} follow String.Format placeholder
 * syntax, so formatting one with fewer arguments than its highest index plus one throws
 * FormatException. Nothing here has behaviour; what a maintainer must keep intact is the numeric
 * order of the enum and the placeholders in the templates.
 */
using CyriRen.Atlas6.ManagementStudio.MVM.Properties;

namespace CyriRen.Atlas6.ManagementStudio.MVM
{
    /// <summary>
    /// Serves as a scope for MessageToken, so code refers to tokens as Constants.MessageToken.X.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Members use default enum numbering, starting at 0 and rising by one in declaration
        /// order: Alert is 0, Error 1, Info 2, ShowProgressDialog 3. Adding or removing a member
        /// anywhere but the end shifts the value of every later member, which matters to anything
        /// that stores or compares tokens as integers. A messenger token matches by value, so
        /// sender and receiver must use the same member.
        /// </summary>
        public enum MessageToken
        {
            #region Dialogs

            /// <summary>
            /// Dialog tokens; Error is the token ServiceUtil uses to publish service start and stop
            /// failures together with the exception.
            /// </summary>
            Alert,
            Error,
            Info,
            ShowProgressDialog,
            CloseProgressDialog,

            #endregion

            #region User Actions
            /// <summary>
            /// Tokens for user actions. The message type sent with each token is set by its sender
            /// and receiver, not by this enum, so both sides must agree on it.
            /// </summary>
            CreateLicenseKeyInputView,
            ChangeAdditionalPropertiesView,
            InstallServiceDataPlatformChanged,
            ShowServerConnectionSettingsWindow,
            ShowServerLicenseActivationSettingsWindow,
            ShowPublishLocationsWindow,
            ShowEditServiceSettingsWindow,
            ShowEditMobileServiceSettingsWindow,
            ShowSvcMgrConfigWizard,
            ShowAddServicesWindow,
            ShowInstallServiceWizard,
            ShowSelectUserGroupsWindow,
            ShowEditUserGroupSettingsWindow,
            ShowSelectUsersWindow,
            ShowSelectLicensedUsersWindow,
            ShowLicenseKeyInputWindow,
            ShowSelectServiceLicenseKeyWindow,
            ShowServerConfigArchiverWindow,
            ShowSelectBackupFileWindow,
            ShowEditUsersEmailWindow,
            ShowEnterEmailWindow,
            ShowDbConfigWizard,
            ShowOpenFileDialog,
            ShowSaveFileDialog,
            ShowFolderBrowserDialog,
            CloseModalWindow,
            CloseApp,
            F5Refresh,
            SetWaitCursor,
            RestoreCursor,

            #endregion

            #region Service Events
            

            /// <summary>
            /// Service event tokens. Each member has its own value, so two tokens never collide,
            /// but reordering members changes their integer values as described on the enum.
            /// </summary>
            GetActiveDirectoryUsers,
            GetActiveDirectoriesList,
            RefreshActiveDirectoryUsers,  //used to refresh the current <AdUser> collections eg after assigning/deassigning licenses to users so the "has license" property on the current collection of AdUsers is refreshed
            GetOnlineUsers,
            GetAvailableUserGroups,
            GetAllServers,
            GetAllMobileServers,
            GetUserGroups,
            ConnectedToManagementService,
            DisconnectedFromManagementService,
            OnOnlineUserListChanged,
            OnDesignerConcurrentUserCountChange,
            OnDesignerMaxConcurrentUserLimitChange,
            OnRuntimeConcurrentUserCountChange,
            OnRuntimeMaxConcurrentUserLimitChange,
            OnMobileConcurrentUserCountChange,
            OnMobileMaxConcurrentUserLimitChange,
            OnLicensePoolChange,
            RestartManagementService,
            ManuallyAddLicenseKey,
            ServicesLicenseUpdated,
            UserGroupRemoved,

            UserGroupUserListUpdated,
            UserGroupSettingsChanged,
            AddServices,
            AddMobileServices,
            ServicesAdded,
            MobileServicesAdded,
            ServiceRemoved,
            MobileServiceRemoved,
            ServiceRefreshed,
            MobileServiceRefreshed,
            ServiceStatusChanged,
            ServerRemoved,
            MobileServerRemoved,
            ServiceUserGroupListChanged,
            NavigateToUserGroup,
            NavigateToServer,
            NavigateToService,
            NavigateConnectionDetailsPage,
            ServiceInstall,
            ServiceUninstall,
            AdUsersListDownloaded,
            UpdateAllocatedAdUsers,

            /// <summary>
            /// Last member, with no trailing comma; adding new tokens after it leaves the values of
            /// all existing members unchanged.
            /// </summary>
            RemoveAllocateLicense

            #endregion
        }
    }

    /// <summary>
    /// The C# compiler copies a const value into each assembly that uses it. A changed wording
    /// therefore reaches another assembly only after that assembly is recompiled.
    /// </summary>
    public class Strings
    {
        public const string AppHeading = "Atlas Management Studio";
        public const string DashboardPageTitleByService = "SERVICES BY SERVICE TYPE";
        public const string DashboardPageTitleByMachine = "SERVICES BY MACHINE";        
        public const string DashboardPageTitleByUserGroup = "SERVICES BY USERGROUP";
        public const string DashboardViewByService = "view by Service Type";
        public const string DashboarViewByMachine = "view by Server";
        public const string EnterpriseDashboard = "Enterprise Dashboard";
        public const string Concurrent = "Concurrent";
        public const string Named = "Named";
        public const string Standard = "Standard";
        public const string Designer = "Designer";
        public const string Mobile = "Mobile";
        public const string DynamicsAX = "Dynamics AX";
        public const string Database = "Database";
        public const string OlapCubes = "OLAP Cubes";
        public const string DynamicsCRM = "Dynamics CRM";
        public const string HubSpot = "HubSpot";
        public const string OData = "OData";
        public const string ManagementService = "Management Service";
        public const string ExcelOnly = "Excel Only";
        public const string Info = "Info";
        public const string Error = "Error";
        public const string Confirm = "Confirm";
        public const string Alert = "Alert";
        public const string ConnectingMsg = "Connecting";
        public const string ValidatingLicenseMsg = "Validating license...";
        public const string UnexpectedExceptionMsg = "Unexpected exception";
        public const string FailedToRetreiveActiveDirectoryUsersMsg = "Failed to retrieve Active Directory user accounts.  The most likely cause would be that you are not connected to the Active Directory network.  You can still run the program but you won't be able to perform tasks having to do with users, such as assigning licenses and working with UserGroups";
        public const string NoActiveDirectoryUsersLoadedMsg = "There are no Active Directory users loaded - license activation requires information from Active Directory";
        public const string AdviseRetrieveLicensesMsg = "You must first retrieve your licenses via the 'retrieve online' button at the top of the page";
        /// <summary>
        /// {0} is the subject of 'is currently connected'. The \r\n\r\n pair produces a blank line
        /// on Windows, and the text ends with a question, so it suits a yes/no prompt.
        /// </summary>
        public const string AskToTakeOverSessionMsg = "{0} is currently connected to the Management Service\r\n\r\nDo you want to take over the session?";
        public const string UnableToTakeOverSessionMsg = "Unable to take over the connection...try restarting the Management Service in the Windows Service Manager";
        public const string ActivateLicenseMsg = "Please activate your management service license";
        public const string ClickUpdateBtnMsg = "Your changes won't be saved unless you click the update button...continue and lose changes?";
        public const string KeyAlreadyActivatedMsg = "This key is already activated...are you sure you want to activate it again?";
        public const string FailedToUpdateSvcSettingsMsg = "Failed to update service settings";
        public const string NewSvcPortEffectMsg = "The new service port will not take effect until you restart the Atlas Management service";
        public const string SuccessMsg = "Success!";
        public const string UnableToConnectToAtlasMgtSvcMsg = "Unable to connect to Atlas Management service";
        public const string ProvideUserGroupNameMsg = "You must provide a name for the user group";
        public const string UserGroupNameExistsMsg = "This user group name already exists - you must provide a unique name";
        public const string ExistingBackupFileOverwriteMsg = "The existing backup file will be overwritten...are you sure you want to select this file?";
        public const string ConfigFilesSuccessfullyArchivedMsg = "The config files were successfully archived";
        public const string ConfigFilesSuccessfullyRestoredMsg = "The config files were successfully restored but to take effect the Management service must be restarted...do you want to do it now?";
        public const string RestartingMgtSvcMsg = "Restarting the Management service...";
        public const string NoDuplicateKeysMsg = "No users share the same key";
        public const string DuplicateKeysDetectedMsg = "One or more users share the same key";
        /// <summary>
        /// Needs three arguments: with A, B and K it reads 'A and B share the same key: K'. Fewer
        /// than three throws FormatException when formatted.
        /// </summary>
        public const string DuplicateKeyDetailedMsg = "{0} and {1} share the same key: {2}";
        public const string FailedToAllocateLicensesMsg = "Failed to allocate license(s)";
        public const string FailedToActivateLicensesMsg = "Failed to activate license(s)";
        public const string AllLicensesWillBeRefreshedMsg = "This will cause all licenses to be refreshed, including on other pages";
        /// <summary>
        /// The 1000 in this text is wording only and nothing here enforces it, so a change to any
        /// real limit must be mirrored in this text by hand.
        /// </summary>
        public const string RefineAdSearchMsg = "Search returns over 1000 Active Directory Users, please refine the filter.";
        public const string FailedToRetrieveLicensesMsg = "Failed to retrieve licenses.";
        /// <summary>
        /// The template itself puts single quotes around {0}, so callers should pass the bare user
        /// name.
        /// </summary>
        public const string UserHasNoEmailMsg = "Username '{0}' has no email address which is required for license activation";
        public const string NoActiveDirectoryUsersLoadedAskToRefreshMsg = "There are no Active Directory users loaded\r\n\r\nDo you want to refresh the list now?";
        public const string DownloadingAdUsersMsg = "Downloading Active Directory users...";
        public const string NotEnoughLicensesAvailableMsg = "There were not enough licenses to allocate to the selected users";
        public const string NoSelectedUsersMsg = "There are no users selected";
        public const string MoreThanOneUserMsg = "More than one user selected";
        public const string ConfirmDeallocateLicenseMsg = "Are you sure you want to deallocate this license?";
        public const string AdUsernameNotFoundMsg = "Could not find username '{0}' in the Active Directory list";
        public const string ActivatingLicensesMsg = "Activating licenses...";
        /// <summary>
        /// Ends with a space so that a name can follow directly without an added separator.
        /// </summary>
        public const string ForUserMsg = "for user ";
        /// <summary>
        /// {0} is a count; with 3 it reads '3 license(s) successfully activated', and the (s)
        /// covers both singular and plural.
        /// </summary>
        public const string LicenseSuccessfullyActivatedMsg = "{0} license(s) successfully activated";
        public const string FailedToaActivateLicenseMsg = "Failed to activate license";
        public const string FailedToAllocateLicenseMsg = "Failed to allocate license";
        public const string FailedToClearLicenseMsg = "Failed to clear license";
        public const string SelectALicenseMsg = "You must select a license from the list";
        /// <summary>
        /// {0} names which port; Strings.Client, for example, gives 'The Client Port number is in
        /// use by another Atlas Service'.
        /// </summary>
        public const string PortInUseMsg = "The {0} Port number is in use by another Atlas Service";
        /// <summary>
        /// The 256 to 65535 range is stated in the text only. Any check that produces this message
        /// must use the same bounds for the message to be accurate.
        /// </summary>
        public const string InvalidPortMsg = "Invalid {0} Port number - must be between 256 and 65535";        
        public const string AxComputerNameMsg = "The name of the computer where the AX Server is running";
        public const string DbComputerNameMsg = "The name of the computer where the Database Server is running";
        public const string OpenAtlasProjectMsg = "Open Atlas project file";
        /// <summary>
        /// Uses the file dialog filter form 'label|pattern', with *.atlasproj after the bar. A
        /// further filter needs another label|pattern pair joined by '|'.
        /// </summary>
        public const string OpenProjectFilesMsg = "Atlas project files (.atlasproj)|*.atlasproj";
        public const string PleaseGenerateAssembliesMsg = "Please generate the assemblies for the Atlas Project before selecting it.";
        /// <summary>
        /// Ends with ': ' so that the failure detail can be appended right after it.
        /// </summary>
        public const string FailedToDecryptPswdMsg = "Failed to decrypt password for Management Service connection: ";
        public const string ConfirmRemoveServerMsg = "Are you sure you want to remove this Server?";
        public const string ConfirmRemoveServiceMsg = "Are you sure you want to remove this Service?";
        public const string ConfirmUninstallServiceMsg = "Are you sure you want to uninstall this Service?";
        public const string ConfirmUninstallMobileSvcMsg = "Are you sure you want to uninstall this Mobile Service?";
        public const string ConnectingToServicesMsg = "Connecting to Services...";
        public const string AttemptingToConnectToAtlasSvcsMsg = "Attempting to connect to {0} Atlas services...";
        public const string AttemptingToConnectToMobileSvcsMsg = "Attempting to connect to {0} Mobile services...";
        public const string LicenseKeyActivationSuccessfulMsg = "License key activation successful";
        public const string InfoFromAtlasMgtServiceMsg = "Info from Atlas Management Service";
        /// <summary>
        /// {0} fills 'terminated by {0}'.
        /// </summary>
        public const string SessionTerminatedMsg = "Your session has been terminated by {0}";
        /// <summary>
        /// The quotes around {0} are escaped as \" in the literal, so the group name appears inside
        /// double quotes.
        /// </summary>
        public const string ConfirmDeleteUserGroupMsg = "Confirm delete Usergroup \"{0}\"";
        public const string FindingServicesMsg = "Finding services on network.....";
        public const string FoundNServicesMsg = "Found {0} services...";
        public const string TestingConnectionsMsg = "Testing connections...";
        public const string NoServicesOnlineMsg = "None of the selected services are online...check that they are started in the Services Control Panel and click the Test Connections link button above and try again";
        /// <summary>
        /// Ends in a question after a blank line made by \r\n\r\n, so it suits a yes/no prompt.
        /// </summary>
        public const string SomeServicesNotOnlineMsg = "Some of the selected services NOT are online...you can check that they are started in the Services Control Panel and click the Test Connections link button above.\r\n\r\nDo you want to continue anyway?";
        /// <summary>
        /// ServiceUtil sends this text, together with the exception, when starting a service throws
        /// or times out; the stop text below plays the same role for stopping.
        /// </summary>
        public const string FailedToStartServiceMessage =
            "Failed to start a service. A timeout might have occured while waiting for the service to start. Please check your event logs for more details.";
        public const string FailedToStopServiceMessage =
            "Failed to stop a service. A timeout might have occured while waiting for the service to stop. Please check your event logs for more details.";
        public const string SessionNotValid = "The Atlas Management Service session is no longer valid";

        public const string ProblemFetchingAdNames = "Problem retrieving Active Directory domain names";
        public const string HelpFileNotFound = "Help file not found - please contact Support";

        public const string NoLicensesNeedingActivationMsg = "There were no user licenses requiring activation";
        public const string NumLicensesActivatedMsg = "{0} license(s) activated";

        public const string NotCurrentlyUsedMsg = "Not currently used";
        /// <summary>
        /// {0} comes before 'data cache cleared', so an argument 'Sales' gives 'Sales data cache
        /// cleared'.
        /// </summary>
        public const string ClearCacheMsg = "{0} data cache cleared";

        /// <summary>
        /// Ends with ' - ', so it reads as the first half of a sentence that appended text
        /// completes.
        /// </summary>
        public const string ChangesSavedRestartServiceMsg = "Changes saved...the service needs to be restarted to finish applying the changes made - ";
        public const string ServiceNeedsRestartingMsg = "The service needs to be restarted - ";//for example, if a service wasn't able to be restarted and the service cannot auto-restart itself then this tells the user that the Management GUI tried to restart the service but was unable to and the user must restart the service
        /// <summary>
        /// Starts in lower case so it can continue a sentence after a ' - ' prefix; it names Yes
        /// and No, so it belongs with a yes/no prompt.
        /// </summary>
        public const string ClickOkToRestartMsg = "click Yes to restart it now, or click No to restart it yourself later";
        public const string CantRestartServiceMsg = "AMS is unable to do it automatically...you'll have to restart it via the Windows Service Control Manager";
        public const string ServiceNotRunningOnThisMachine = "It does not appear to be running on this machine...you'll need to restart it via the Windows Service Control Manager on the machine where its running";
        public const string RestartNeededMsg = "Restart needed";

        public const string ErrValidatingLicenseMsg = "Error validating management service license";
        public const string ErrBackingUpSettings = "Error backing up server settings";
        public const string ErrRestoringSettings = "Error restoring server settings";
        public const string ErrLicenseTamperingDetected = "An existing management service license file was found but tampering was detected - please contact Support";
        /// <summary>
        /// Three placeholders, {0} before ' - ' and {1}:{2} after it: arguments A, B and C give
        /// 'Failed to clear service cache A - B:C'.
        /// </summary>
        public const string ErrClearingSvcCacheMsg = "Failed to clear service cache {0} - {1}:{2}";
        public const string ErrSyncingWithMgtSvcMsg = "Problem syncing with the Atlas Management service.";
        /// <summary>
        /// Has the same three-argument shape as ErrClearingSvcCacheMsg.
        /// </summary>
        public const string ErrSavingSvcSettings = "Failed to save service settings {0} - {1}:{2}";
        public const string ErrRemovingServiceMsg = "Problem encountered removing Service";        
        public const string ErrConnectingToSvcMsg = "Unable to connect to service ";
        /// <summary>
        /// {0}:{1} joins two arguments with a colon, so 'srv' and 8080 give 'Failed to connect to
        /// srv:8080'.
        /// </summary>
        public const string ErrConnectingToServerPortMsg = "Failed to connect to {0}:{1}";
        public const string ErrRestartingServiceMsg = "Failed to restart service";
        public const string ErrStoppingServiceMsg = "Failed to stop service";
        public const string ErrStartingServiceMsg = "Failed to start service";
        public const string ErrConnectingToServiceMsg = "Unable to connect to service ";
        public const string ErrActivatingLicenseMsg = "Error activating license";
        public const string ErrActivatingLicenseMsg2 = "One or more errors encountered activating licenses - ";
        public const string ErrFilteringListMsg = "Error while filtering list";
        public const string ErrSavingChangesMsg = "Error saving changes";
        public const string ErrActivatingServiceMsg = "Failed to activate service";
        public const string ErrFromAtlasMgtServiceMsg = "Error from Atlas Management Service";
        public const string ErrDisconnectingFromMgtSvcMsg = "Failed to disconnect from the Management Service";
        public const string ErrDeletingUserGroupMsg = "Failed to delete Usergroup";
        /// <summary>
        /// {0} sits before 'services' and {1} inside 'Atlas {1} Event Log'; the \r\n starts the
        /// second sentence on a new line.
        /// </summary>
        public const string ErrConnectingToNServicesMsg = "Failed to connect to {0} services. \r\nPlease check that the service(s) are running or check the 'Atlas {1} Event Log' for exception details.";
        public const string ErrCommunicationProblemWithMgtSvc = "Communication error with the Atlas Management service.  Please check that the service is running.";
        public const string ErrSavingSettingsToServer = "Error saving settings to the server";
        /// <summary>
        /// {0} and {1} each stand alone on an indented line between blank lines, and the text reads
        /// 'rename {0} To {1}'. Pass the current folder first and the new name second.
        /// </summary>
        public const string ErrRenamingMobilePresentationPublishingLocation = "Error renaming the Mobile Presentation Publishing location sub-folder corresponding to this usergroup.  These folder names must be kept in sync with the usergroup names else the mobile users won't see the presentations for this usergroup.  You will need to manually rename the folder:\r\n\r\n    {0}\r\n\r\nTo:\r\n\r\n    {1}";
        public const string ErrRetrievingAdUsers = "Error retrieving users from the Active Directory";
        public const string ErrNoActiveDirectoryListingForUser = "there is no ActiveDirectory listing for this Username";
        public const string ErrRefreshingLicensesFromServer = "Error while refreshing licenses from server";
        public const string ErrCouldNotFindAdUsername = "Could not find username '{0}' in the ActiveDirectory list";
        /// <summary>
        /// A single {0} after ' - ' carries the error detail.
        /// </summary>
        public const string ErrActivatingLicenses = "One or more errors were encountered activating licenses - {0}";

        public const string Service = "Service";
        public const string Client = "Client";

        public const string AllDomains = "[all domains]";

        #region Labels
        public const string LblInputRequired = "Input required";
        /// <summary>
        /// Some labels, such as this one, LblServiceDetail, LblClientConnectionDetail and
        /// LblDataPlatform, end with a space so that text appended to them does not run together.
        /// </summary>
        public const string LblServerDetail = "Server Detail ";
        public const string LblServiceDetail = "Service Detail ";
        public const string LblShow = "show";
        public const string LblHide = "hide";
        public const string LblTestConnection = "test connection";
        public const string LblDisconnect = "disconnect";
        public const string LblConnect = "connect";
        public const string LblRestarting = "Restarting";
        public const string LblConcurrentLicenses = "Concurrent Licenses";
        public const string LblLicenseAllocation = "License Allocation";
        public const string LblRefreshList = "Refresh List";
        public const string LblLicenseManagement = "License Management";
        public const string LblNamedLicenses = "Named Licenses";
        public const string LblOnlineUsers = "Online Users";
        public const string LblActivatedLicenses = "Activated Licenses";
        public const string LblServerLicensesMsg = "Server Licenses";
        public const string LblClientConnectionDetail = "Client Connection Detail ";
        public const string LblDataPlatform = "Data Platform ";
        public const string LblLicenseActivationDetails = "License Activation Details";
        public const string LblConnectWithCapital = "Connect";
        public const string LblExit = "Exit";
        public const string LblConnectionDetails = "Connection Details";
        public const string LblConfiguration = "Configuration";
        public const string LblServiceManager = "Service Manager";
        public const string LblMobileServices = "Mobile Services";
        public const string LblAtlasServices = "Atlas Services";
        public const string LblUserGroups = "User Groups";
        public const string LblServicesDiscovery = "Services Discovery";
        public const string LblStop = "Stop";
        public const string LblUnableToConnect = "<unable to connect>";
        public const string LblCancelling = "Cancelling...";
        public const string LblCancel = "Cancel";
        public const string LblFinish = "Finish";
        public const string LblNext = "Next >";
        public const string LblAllUserGroups = "All User Groups";
        #endregion

        #region Resource-keys
        /// <summary>
        /// Changing any of these texts changes which stored entry is read, so data saved under an
        /// old name would no longer be found.
        /// </summary>
        public const string RegMRU = "MRU";
        public const string RegLastLogin = "LastLogin";
        /// <summary>
        /// Each \\ in the literal is a single backslash, so the value has three backslash-separated
        /// segments.
        /// </summary>
        public const string RegSettingsKey = "SOFTWARE\\Globe\\Atlas Service Manager";

        #endregion
    }
}
