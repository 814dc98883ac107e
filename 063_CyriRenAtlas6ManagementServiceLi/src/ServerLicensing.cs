/*
 * Tracks and enforces Atlas licensing for the management service. It activates and validates user,
 * management-service and per-service licenses through LicUtil, hands out keys from a signed
 * license pool file, and keeps an in-memory table of online client sessions that is used to count
 * and cap concurrent users. The constructor loads the user-to-key allocation file, then the pool
 * (which also rebuilds the concurrent license table), then connects to every configured server
 * service, merging each one's logged-on users into the online table, and finally starts a periodic
 * license check. Client logons arrive through ValidateSession, which drops duplicate logons,
 * checks the concurrent limit and records the session; RemoveUsers and the related methods undo
 * that and keep the counts in step, and every change is pushed out through the callback's
 * RaiseEvent.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using Unity;
using Unity.Resolution;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using User = CyriRen.Atlas6.Common.LicensingUtilities.User;

namespace CyriRen.Atlas6.ManagementServiceLibrary
{
	public class ServerLicensing : IServerLicensing
	{
		/// <summary>
		/// Receives every event raised here; errors caught in most public methods are reported
		/// through it as ErrorMessage before being rethrown.
		/// </summary>
		private readonly IManagementServiceCallbacks _callback;
		/// <summary>
		/// Holds at most one concurrent license per type (Designer, Runtime, Mobile) and is rebuilt
		/// each time the pool loads; UserLimit is later updated from license files and UserCount is
		/// rewritten by RefreshConcurrentUserCount.
		/// </summary>
		private readonly ConcurrentDictionary<ConcurrentLicenseType, ConcurrentLicense> _concurrentLicenses = new ConcurrentDictionary<ConcurrentLicenseType, ConcurrentLicense>();
		/// <summary>
		/// Resolves one IAdministrativeService proxy per service, with serverName and portNumber
		/// overrides.
		/// </summary>
		private readonly IUnityContainer _container;
		private readonly string _licenseServerId;
		/// <summary>
		/// Online table keyed by client session id; each session holds one User entry per server
		/// service it is logged on to, plus the license key it first logged on with, which is the
		/// key concurrent counting looks at.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, OnlineUserSession> _onlineUsers = new ConcurrentDictionary<Guid, OnlineUserSession>();
		/// <summary>
		/// Administrative service proxy per service id, used to push MarkUserAsInvalid to the
		/// server that holds a session.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, IAdministrativeService> _serverList = new ConcurrentDictionary<Guid, IAdministrativeService>();
		private readonly IManagementService _managementService;

		/// <summary>
		/// Maps a user name (with domain when one was given) to its allocated license key; the
		/// case-insensitive comparer makes lookups in ActivateLicense and ValidateLicense ignore
		/// the case the client sends.
		/// </summary>
		private readonly Dictionary<string, string> _userLicenseAllocation =
			new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Replaced wholesale by RefreshLicensePool, while the allocation methods also flip the
		/// Allocated flags of its entries in place without saving them.
		/// </summary>
		private List<LicensePoolLicense> _licenseKeysFromPool;
		/// <summary>
		/// Kept in a field so the periodic validation timer stays referenced for as long as this
		/// object lives.
		/// </summary>
		private Timer _timer;

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerLicensing"/> class.
		/// </summary>
		/// <param name="managementService">Management service</param>
		/// <param name="callback">The callback.</param>
		/// <param name="container">Unity container</param>
		public ServerLicensing(IManagementService managementService, IManagementServiceCallbacks callback, IUnityContainer container = null)
		{
			// Any failure during setup is written to the event log and rethrown, so construction
			// fails as a whole.
			try {
				// Without a supplied container, a private one is built that maps
				// IAdministrativeService to the resilient proxy; a supplied container must be able
				// to resolve that interface with serverName and portNumber overrides.
				if (container == null) {
					_container = new UnityContainer();
					_container.RegisterType<IAdministrativeService, AdministrativeServiceResilientProxy>();
				} else {
					_container = container;
				}

				_managementService = managementService;
				_callback = callback;

				// Order matters: the allocation map comes first because LoadLicensePool marks
				// named keys as allocated from it, and the pool with its concurrent table must
				// exist before connecting, because syncing each service's sessions adjusts
				// concurrent limits and counts.
				LoadUserKeysAllocation();
				RefreshLicensePool();
				ConnectToAtlasServerServices();

				// init server licensing validation timer
				_timer = new Timer(ValidateServerServiceLicense, null, 0, 21600000); // 6 hours
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				throw;
			}
		}

		/// <summary>
		/// Relative location under the management service folder; LoadAllocatedUserKeys and
		/// SaveAllocatedLicenseKeys build the same path themselves.
		/// </summary>
		private static string UserKeysAllocationFilename
		{
			get { return Path.Combine(@"ServerManager", @"UserKeysAllocation.managementservicesettings"); }
		}

		#region IServerLicencing Implementations

		public void ConnectToAtlasServerServices()
		{
			try {
				// Every service under every server is connected in parallel;
				// ConnectToAtlasServerService serializes only its license validation step, through
				// _parallelLock.
				var servers = _managementService.GetServices();

				// When GetServices returns no servers, nothing is connected and _serverList is
				// left as it is.
				if (servers.Count > 0) {
					var serviceList = servers.SelectMany(s => s.Services).ToList();

					Parallel.For(0, serviceList.Count, i =>
					{
						ConnectToAtlasServerService(serviceList[i]);
					});

					// remove service where the URL is missing from the services tree
					var invalidServices = _serverList.Where(service => !servers.SelectMany(s => s.Services).Select(s => s.Id).Contains(service.Key)).Select(s => s.Key).ToList();
					// Proxies for service ids that no longer appear in the configured tree are
					// dropped; TryRemove ignores ids that are already gone.
					foreach (var invalidService in invalidServices) {
						IAdministrativeService administrativeService;
						_serverList.TryRemove(invalidService, out administrativeService);
					}
				}
			} catch (Exception exception) {
				// An exception thrown by a worker arrives here wrapped in an AggregateException
				// from Parallel.For; communication failures with a single service are caught
				// inside ConnectToSingleService and never reach this handler.
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		/// <summary>
		/// Connects or reconnects one service by id; for an unknown id it logs and reports the
		/// error, then returns null instead of throwing.
		/// </summary>
		public Service ConnectToAtlasServerService(Guid serviceId)
		{
			var service = _managementService.GetServices().SelectMany(s => s.Services).FirstOrDefault(s => s.Id == serviceId);

			if (service != null) {
				ConnectToAtlasServerService(service);
			} else {
				var errorMessage = string.Format("Service {0} does not exist", serviceId);
				AtlasEventLog.Write(errorMessage, EventLogEntryType.Error, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { errorMessage }));
			}

			return service;
		}

		/// <summary>
		/// Validate the license file. Check the license for correctness and update the license file.
		/// </summary>
		/// <param name="licenseDetails"></param>
		/// <param name="userName"></param>
		/// <param name="userDomainName"></param>
		/// <param name="proxyUserName"></param>
		/// <param name="proxyDomain"></param>
		/// <param name="proxyPassword"></param>
		/// <param name="clientSessionId"> </param>
		/// <returns></returns>
		public License ActivateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
		{
			try {
				License response;
				// Retrieve the allocated license key to the user from UserKeysAllocation.managementservicesettings and add to the license detail
				// check whether the _userLicenseAllocation dictionary contains the registering user and license key is non null/non empty
				var userNameWithDomain = string.IsNullOrEmpty(userDomainName) ? userName : Utils.MakeUserWithDomainName(userName, userDomainName);
				// A user with no entry, or with an entry holding an empty key, gets the
				// not-allocated error without the license server being contacted.
				if (_userLicenseAllocation.ContainsKey(userNameWithDomain) && !string.IsNullOrEmpty(_userLicenseAllocation[userNameWithDomain])) {
					var licenseKey = _userLicenseAllocation[userNameWithDomain];
					// The key sent by the client is overridden by the allocated one, so activation
					// always uses the key allocated to that user.
					licenseDetails.LicenseKey = licenseKey;

					// A key counts as concurrent when it equals either concurrent key from the
					// pool; when no license of a type exists its getter returns null, and
					// Equals(null) is false.
					var isConcurrentLicense = licenseKey.Equals(GetDesignerConcurrentKey()) || licenseKey.Equals(GetRuntimeConcurrentKey());

					// Concurrent keys are bound only to this machine so that any user can share
					// them, while named keys are also bound to the user name.
					licenseDetails.HardwareId = isConcurrentLicense
						? MachineInfo.GenerateMachineOnlyHash()
						: MachineInfo.GenerateLicensingServerHash(userName);

					response = LicUtil.ActivateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword,
							AtlasFile.AtlasIOLocation.ManagementService,
							_managementService.GetConfig().ClientSideAuthentication,
							_managementService.GetConfig().DisableSecurity);

					if (string.IsNullOrEmpty(response.ErrorMsg)) {
						// A concurrent key must come back with a user limit of at least 1; a key
						// that activates with ConcurrentUserLimit 0, for example, is turned into
						// an error message that also shows the key.
						if (isConcurrentLicense && response.ConcurrentUserLimit < 1) 
							response.ErrorMsg = "The license key entered in the Management Studio is not a valid concurrent key." + " " + response.LicenseKey;
					} 
				} else {
					response = new License {ErrorMsg = "A license has not been allocated to you. Please contact your administrator." };
				}
				return response;
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		public License ActivateManagementService(License licenseDetails, string proxyUserName, string proxyDomain,
			string proxyPassword)
		{
			try {
				// A fresh License keeps only the key and contact fields, so any hardware id or
				// other field sent by the caller is discarded and replaced with this machine's
				// hash.
				licenseDetails = new License
				{
					LicenseKey = licenseDetails.LicenseKey,
					FirstName = licenseDetails.FirstName,
					LastName = licenseDetails.LastName,
					Email = licenseDetails.Email,
					HardwareId = MachineInfo.GenerateMachineOnlyHash()
				};

				// The management service activates under the fixed name AtlasManagementService
				// with no domain; ValidateManagementServiceLicense and GetRelatedLicenses use the
				// same name.
				var response = LicUtil.ActivateLicense(licenseDetails, "AtlasManagementService",
					null, proxyUserName, proxyDomain, proxyPassword, AtlasFile.AtlasIOLocation.ManagementService,
					_managementService.GetConfig().ClientSideAuthentication,
					_managementService.GetConfig().DisableSecurity);

				// Only keys with Administration capability are accepted; a successful activation
				// of any other kind of key is reported as an error.
				if (string.IsNullOrEmpty(response.ErrorMsg) &&  response.LicenseCapabilities != LicenseCapabilities.Administration) 
					response.ErrorMsg = "Please use a license key intended for the management service.";
				

				return response;
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		public License ActivateServerService(Guid serviceId, string proxyUserName, string proxyDomain,
			string proxyPassword)
		{
			try {
				var services = _managementService.GetServices().SelectMany(s => s.Services);
				License license;
				var service = services.FirstOrDefault(s => s.Id == serviceId);

				if (service != null) {
					// The key comes from the service's own configuration, which the allocation
					// methods below set; the hardware id is derived from the service id, so each
					// service activates separately.
					if (!string.IsNullOrEmpty(service.LicenseKey)) {
						//then fuse the serverId and ServiceId together
						license = new License {
							LicenseKey = service.LicenseKey,
							HardwareId = MachineInfo.GenerateLicensingServerHash(serviceId.ToString())
						};
						// The service's configuration string and data platform are sent along with
						// the activation request.
						license = LicUtil.ActivateLicense(license, serviceId.ToString(), null, proxyUserName, proxyDomain, proxyPassword,
							AtlasFile.AtlasIOLocation.ManagementService, _managementService.GetConfig().ClientSideAuthentication,
							_managementService.GetConfig().DisableSecurity, LicUtil.GenerateServiceConfigStr(service), service.DataPlatform.ToString());

						if (string.IsNullOrEmpty(license.ErrorMsg)) {
							// Only a successful activation is checked for matching capability, and
							// a mismatch becomes the error message.
							ValidateServiceType(service, license);
						}
					} else {
						license = new License { ErrorMsg = string.Format("A license key has not been allocated to {0}.", service.Name) };
					}

					 // The outcome is written onto the in-memory Service object; this method does
					 // not save the servers.
					 if(string.IsNullOrEmpty(license.ErrorMsg))
					{
						service.Activated = true;
						service.LicenseError = string.Empty;
					}
					else
					{
						service.Activated = false;
						service.LicenseError = license.ErrorMsg;
					}
				} else {
					// An unknown service id leaves every service untouched.
					license = new License {ErrorMsg = "The Atlas Server that you are connected to is not in the list of servers defined in the Management Studio.Please add the server using the Management Studio." };
				}

				return license;
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		public void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
		{
			// Logons against a service that is not activated, or not configured at all, are
			// refused with a typed fault that the client can catch.
			if (!IsServiceActivated(serviceId)) {
				var serviceNotActivatedException = new ServiceNotActivatedException();
				throw new FaultException<ServiceNotActivatedFault>(new ServiceNotActivatedFault(serviceNotActivatedException), new FaultReason(serviceNotActivatedException.Message));
			}

			var isMobileSession = deviceName != null;

			XmlDocument license = null;
			bool? concurrentLicense = null;
			string licenseKey = null;

			// Desktop logons use the user's own license file, where a limit above 0 means
			// concurrent. Duplicate logons of this user under other sessions are dropped before
			// the limit check, so the count that check sees already excludes them.
			if (!isMobileSession) {
				license = LicUtil.GetLicenseFile(userName, userDomainName);
				// The desktop license file must hold a numeric ConcurrentUserLimit element,
				// because both the indexing and int.Parse assume one is there.
				concurrentLicense = int.Parse(license.GetElementsByTagName("ConcurrentUserLimit")[0].InnerText) > 0;
				DuplicateUserValidation(clientSessionId, userName, userDomainName, concurrentLicense.Value);
			} else {
				// Mobile logons are always counted against the license of the Mobile platform
				// service, whatever service id the client sent.
				var mobileService = _managementService.GetServices().SelectMany(s => s.Services).FirstOrDefault(service => service.DataPlatform == DataPlatform.Mobile);

				//mobile validation
				if (serviceId != mobileService.Id) {
					serviceId = mobileService.Id;
				}

				// The mobile license file is named after the service id.
				license = LicUtil.GetLicenseFile(serviceId.ToString(), userDomainName);
				concurrentLicense = true;
			}

			licenseKey = license.GetElementsByTagName("LicenseKey")[0].InnerText;

			// Only concurrent licenses are checked against the limit; the check throws when the
			// logon would exceed it, which leaves the online table unchanged.
			if (concurrentLicense != null && concurrentLicense.Value) {
				ConcurrentLicenseValidation(license, userName, userDomainName, isMobileSession);
			}

			// The session is recorded, or gains an entry for this server, and the counts are then
			// recomputed, so the next logon sees this one.
			UpdateOnlineUserList(userName, userDomainName, serverName, portNumber, DateTime.Now, licenseKey, concurrentLicense.Value, clientSessionId, serviceId, deviceName);
			RefreshConcurrentUserCount();
		}

		public bool LicenseExist(string userName, string userDomainName)
		{
			try {
				// True when LicUtil finds a license file for the user; the file's signature is not
				// checked here.
				return LicUtil.GetLicenseFile(userName, userDomainName) != null;
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		public License GetLicense(string userName, string userDomainName)
		{
			// Returns null when no license file exists; unlike most methods here, failures are not
			// rethrown but returned in ErrorMsg.
			License license = null;
			try {
				var xmlFileDocument = LicUtil.GetLicenseFile(userName, userDomainName);

				if (xmlFileDocument != null) {
					// The signature is checked with the public key before the file is parsed into
					// a License.
					license = LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), xmlFileDocument)
						? new License(xmlFileDocument.DocumentElement.OuterXml)
						: new License { ErrorMsg = "License corrupted. Please contact support." };
				}
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));

				if (license == null) {
					license = new License();
				}

				license.ErrorMsg = exception.Message;
			}

			return license;
		}

		public License ValidateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
		{
			try {
				License response;
				// check whether the _userLicenseAllocation dictionary contains the registering user and license key is non null/non empty
				var userNameWithDomain = string.IsNullOrEmpty(userDomainName) ? userName : Utils.MakeUserWithDomainName(userName, userDomainName);

				// Same allocation lookup as ActivateLicense; without an allocated key, neither the
				// file nor the license server is checked.
				if (_userLicenseAllocation.ContainsKey(userNameWithDomain) && !string.IsNullOrEmpty(_userLicenseAllocation[userNameWithDomain])) {
					var xmlDocument = LicUtil.GetLicenseFile(userName, userDomainName);
					if (xmlDocument != null) {
						if (LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), xmlDocument)) {
							// The limit in the local file decides which hardware hash is sent;
							// when the element is absent, the caller's ConcurrentUserLimit stays
							// as given.
							if (xmlDocument.GetElementsByTagName("ConcurrentUserLimit").Count > 0) {
								licenseDetails.ConcurrentUserLimit = int.Parse(xmlDocument.GetElementsByTagName("ConcurrentUserLimit")[0].InnerText);
							}
							licenseDetails.HardwareId = licenseDetails.ConcurrentUserLimit > 0 ? MachineInfo.GenerateMachineOnlyHash() :
								MachineInfo.GenerateLicensingServerHash(userName);

							response = LicUtil.ValidateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword, AtlasFile.AtlasIOLocation.ManagementService, _managementService.GetConfig().ClientSideAuthentication, _managementService.GetConfig().DisableSecurity);

							// A valid license whose key differs from the one allocated now is
							// reported as needing reactivation, for example key K1 on file after
							// the allocation was changed to K2.
							if (string.IsNullOrEmpty(response.ErrorMsg) && response.LicenseKey != _userLicenseAllocation[userNameWithDomain]) 
								response.ErrorMsg = "You have been allocated a different license key. Please reactivate.";
						}
						else {
							response = new License { ErrorMsg = "License corrupted. Please contact support." };
						}
					}
					else {
						// No local file means the user has never activated.
						response = new License { ErrorMsg = "Your copy of Atlas requires activation." };
					}
				}
				else {
					response = new License { ErrorMsg = "A license has not been allocated to you. Please contact your administrator." };
				}
				return response;
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		public License ValidateManagementServiceLicense(string proxyUserName, string proxyDomain, string proxyPassword)
		{
			try {
				License response;
				// The management service's own file is looked up by its fixed name.
				var xmlDocument = LicUtil.GetLicenseFile("AtlasManagementService");
				if (xmlDocument != null) {
					if (LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), xmlDocument)) {
						// The expected capability and this machine's hash are sent, and the
						// capability that comes back is checked again below.
						response = LicUtil.ValidateLicense(new License { LicenseCapabilities = LicenseCapabilities.Administration, HardwareId = MachineInfo.GenerateMachineOnlyHash() }, "AtlasManagementService", null, proxyUserName, proxyDomain, proxyPassword,
							AtlasFile.AtlasIOLocation.ManagementService, _managementService.GetConfig().ClientSideAuthentication,
							_managementService.GetConfig().DisableSecurity);
						if (string.IsNullOrEmpty(response.ErrorMsg) && response.LicenseCapabilities != LicenseCapabilities.Administration) 
							response.ErrorMsg = "Please use a license key intended for the management service.";
					} else {
						response = new License { ErrorMsg = "License corrupted. Please contact support." };
					}
				} else {
					response = new License { ErrorMsg = "Please activate your Atlas Management Service." };
				}

				return response;
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		public void RemoveUsers(List<Guid> clientSessionIdList)
		{
			try {
				// Each concurrent license is read once, and any of them may be null when the pool
				// holds no such license.
				var designConcurrentLicense = GetConcurrentLicense(ConcurrentLicenseType.Designer);
				var runtimeConcurrentLicense = GetConcurrentLicense(ConcurrentLicenseType.Runtime);
				var mobileConcurrentLicense = GetConcurrentLicense(ConcurrentLicenseType.Mobile);

				foreach (var clientSessionId in clientSessionIdList) {
					// Ids that are not online are skipped.
					if (_onlineUsers.ContainsKey(clientSessionId)) {
						// The first entry of a session decides its kind: a device name means
						// mobile; otherwise its key is matched against the designer key and then
						// the runtime key. Sessions on named keys change no count.
						if (mobileConcurrentLicense != null &&_onlineUsers[clientSessionId].UserSessionList[0].DeviceName != null) {
							mobileConcurrentLicense.UserCount--;
							_callback.RaiseEvent(EventType.UpdateMobileLicenseCount, new List<object> { GetConcurrentLicense(ConcurrentLicenseType.Mobile).UserCount });
						} else if (designConcurrentLicense != null && _onlineUsers[clientSessionId].UserSessionList[0].LicenseKey.Equals(designConcurrentLicense.LicenseKey)) {
							designConcurrentLicense.UserCount--;
							_callback.RaiseEvent(EventType.UpdateDesignLicenseCount, new List<object> { designConcurrentLicense.UserCount });
						} else if (runtimeConcurrentLicense != null && _onlineUsers[clientSessionId].UserSessionList[0].LicenseKey.Equals(runtimeConcurrentLicense.LicenseKey)) {
							runtimeConcurrentLicense.UserCount--;
							_callback.RaiseEvent(EventType.UpdateRuntimeLicenseCount, new List<object> { GetConcurrentLicense(ConcurrentLicenseType.Runtime).UserCount });
						}

						OnlineUserSession onlineUserSessionOuter;
						// The session is removed after its count change, whichever kind it was.
						_onlineUsers.TryRemove(clientSessionId, out onlineUserSessionOuter);
					}
				}

				// A single refresh is raised after the whole list has been processed.
				_callback.RaiseEvent(EventType.OnlineUserRefresh, new List<object> { GetOnlineUsers() });
				
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		public void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList)
		{
			try {
				foreach (var clientSessionId in clientSessionIdList) {
					if (_onlineUsers.ContainsKey(clientSessionId)) {
						// Every server that holds the session is told to invalidate it before
						// RemoveUsers drops the session, because its entries are what tell which
						// servers to call.
						foreach (var userSession in _onlineUsers[clientSessionId].UserSessionList) {
							_serverList[userSession.ServiceId].MarkUserAsInvalid(clientSessionId);
						}
					}
				}

				RemoveUsers(clientSessionIdList);
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		public void RemoveUsersServiceSession(Guid clientSessionId, Guid ServiceId)
		{
			// Acts only when the session has at least one entry for this service; otherwise
			// nothing happens.
			if (_onlineUsers.ContainsKey(clientSessionId)
				&& _onlineUsers[clientSessionId].UserSessionList.Count(userSession => userSession.ServiceId == ServiceId) > 0) {
				// More than one entry for one service is only logged, and all of them are then
				// removed.
				if (_onlineUsers[clientSessionId].UserSessionList.Count(userSession => userSession.ServiceId == ServiceId) > 1) {
					AtlasEventLog.Write(string.Format("Warning, found duplicate services session of {0} in {1}", clientSessionId, ServiceId), EventLogEntryType.Information, default(AtlasEventLog.EventSource));
				}

				var userSessionToDetele = new List<User>();
				// The matching entries are copied out first so that the session list can be
				// changed while looping.
				userSessionToDetele.AddRange(_onlineUsers[clientSessionId].UserSessionList.Where(r => r.ServiceId == ServiceId));

				foreach (var user in userSessionToDetele) {
					// The server is asked to invalidate the session once for each removed entry,
					// and a refresh is raised each time.
					_serverList[user.ServiceId].MarkUserAsInvalid(clientSessionId);
					_onlineUsers[clientSessionId].UserSessionList.Remove(user);
					_callback.RaiseEvent(EventType.OnlineUserRefresh, new List<object> { GetOnlineUsers() });

					// Once no entries are left, the session is counted off its concurrent license,
					// its timer is disposed and it is removed; while entries remain the count
					// stays as it is, because counting is per session, not per server.
					if (_onlineUsers[clientSessionId].UserSessionList.Count == 0) {
						var designConcurrentLicense = GetConcurrentLicense(ConcurrentLicenseType.Designer);
						var runtimeConcurrentLicense = GetConcurrentLicense(ConcurrentLicenseType.Runtime);

						if (designConcurrentLicense != null && user.LicenseKey.Equals(designConcurrentLicense.LicenseKey)) {
							designConcurrentLicense.UserCount--;
							_callback.RaiseEvent(EventType.UpdateDesignLicenseCount, new List<object> { designConcurrentLicense.UserCount });
						} else if (runtimeConcurrentLicense != null && user.LicenseKey.Equals(runtimeConcurrentLicense.LicenseKey)) {
							runtimeConcurrentLicense.UserCount--;
							_callback.RaiseEvent(EventType.UpdateRuntimeLicenseCount, new List<object> { GetConcurrentLicense(ConcurrentLicenseType.Runtime).UserCount });
						}

						if (_onlineUsers[clientSessionId].Timer != null) {
							_onlineUsers[clientSessionId].Timer.Dispose();
						}

						OnlineUserSession onlineUserSessionOuter;
						_onlineUsers.TryRemove(clientSessionId, out onlineUserSessionOuter);
					}
				}
			}
		}

		/// <summary>
		/// Update license key allocation
		/// </summary>
		/// <param name="licenseKeys">New user license key allocation</param>
		public void AllocateLicenseKeys(Dictionary<string, string> licenseKeys)
		{
			// The in-memory map is replaced before the file is written, so a failed save still
			// leaves the new allocation in memory.
			_userLicenseAllocation.Clear();

			foreach (var licenseKey in licenseKeys) {
				_userLicenseAllocation[licenseKey.Key] = licenseKey.Value;
			}

			try {
				// The caller's dictionary is saved as given.
				SaveAllocatedLicenseKeys(licenseKeys);
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}

			// Reloading the pool recomputes each named key's Allocated flag and owner from the new
			// map.
			RefreshLicensePool();
		}

		/// <summary>
		/// Return user license key allocation
		/// </summary>
		/// <returns>key: username and value: license key</returns>
		public Dictionary<string, string> GetAllocatedLicenseKeys()
		{
			// Returns the live case-insensitive map itself, not a copy.
			return _userLicenseAllocation;
		}

		public string AllocateLicenseKeyFromPool(string userName, bool designer)
		{
			// Takes the first free non-concurrent key of the requested kind: designer keys when
			// designer is true, otherwise standard ones.
			var availableLicense = designer
				? _licenseKeysFromPool.FirstOrDefault(license => !license.Allocated && license.Designer && !license.Concurrent)
				: _licenseKeysFromPool.FirstOrDefault(license => !license.Allocated && license.Standard && !license.Concurrent);
			string licenseKey = null;

			// With no free key, null is returned and nothing changes; the user's entry in
			// _userLicenseAllocation is not changed here in either case.
			if (availableLicense != null) {
				licenseKey = availableLicense.License.LicenseKey;
				availableLicense.Allocated = true; // this is in memory update, save shall be called after changes in the allocation dictionary

				// A named key the user already held is freed in the pool, while concurrent keys
				// are left alone. For example, a user on K1 who asks for a designer key gets K2,
				// which becomes allocated while K1 becomes free.
				if (_userLicenseAllocation.ContainsKey(userName)) {
					var previousLicenseKey = _userLicenseAllocation[userName];

					if (!string.IsNullOrEmpty(previousLicenseKey)
						&& !previousLicenseKey.Equals(GetDesignerConcurrentKey())
						&& !previousLicenseKey.Equals(GetRuntimeConcurrentKey())) {
						var existingLicense = _licenseKeysFromPool.FirstOrDefault(license => license.License.LicenseKey == previousLicenseKey);
						if (existingLicense != null)
							existingLicense.Allocated = false;
					}
				}
			}

			return licenseKey;
		}

		public List<Server> AllocateServiceLicenseKeyFromPool(List<Guid> serviceId)
		{
			// Candidates are server keys other than the MobileProcessor type; when there are none,
			// nothing changes and the current servers are returned.
			var serviceLicenses = _licenseKeysFromPool.Where(license => license.Server && license.License.LicenseType != LicType.MobileProcessor).ToList();

			if (serviceLicenses.Any()) {
				var updateServices = false;
				var services = _managementService.GetServices().SelectMany(s => s.Services).ToList();

				foreach (var id in serviceId) {
					var service = services.FirstOrDefault(s => s.Id == id);

					if (service != null) {
						// Each service gets the first free key whose capability matches its data
						// platform; a service with no match keeps its key.
						var licenseCapability = DataPlatforms.DataPlatformLicenseCapabilities(service.DataPlatform);
						var serviceLicense = serviceLicenses.FirstOrDefault(lic => lic.License.LicenseCapabilities == licenseCapability && !lic.Allocated);
						if (serviceLicense != null) {
							var previousKey = service.LicenseKey;
							service.LicenseKey = serviceLicense.License.LicenseKey;
							// A new key resets activation, so the service must be activated again
							// before logons are accepted.
							service.Activated = false;
							service.LicenseError = string.Empty;
							serviceLicense.Allocated = true;
							serviceLicense.AllocatedTo = service.Name;

							// The previously held key is freed only if it is among the candidate
							// server keys.
							if (!string.IsNullOrEmpty(previousKey)) {
								// clear existing allocation if exist
								var existingLicense = serviceLicenses.FirstOrDefault(lic => lic.License.LicenseKey == previousKey);
								if (existingLicense != null) {
									existingLicense.Allocated = false;
									existingLicense.AllocatedTo = null;
								}
							}

							updateServices = true;
						}
					}
				}

				// Servers are saved once, and only if some service changed.
				if (updateServices) {
					((ManagementService)_managementService).SaveServers(_managementService.GetServices());
				}

			}

			return _managementService.GetServices();
		}

		public void UnassignServiceLicenseKeyFromPool(List<Service> services)
		{
			// Only the pool flags are cleared; the services keep their keys and nothing is saved.
			foreach (var service in services) {
				if (service != null
					&& !string.IsNullOrEmpty(service.LicenseKey)) {
					var serviceLicense = _licenseKeysFromPool.FirstOrDefault(lic => lic.Server && lic.License.LicenseKey == service.LicenseKey);
					if (serviceLicense != null) {
						serviceLicense.Allocated = false;
						serviceLicense.AllocatedTo = null;
					}
				}
			}

			// The whole pool is sent so that listeners can redraw allocation state.
			_callback.RaiseEvent(EventType.GetLicenseKeysFromPool, new List<object> { _licenseKeysFromPool });
		}

		public List<LicensePoolLicense> UnAllocatedProductionServerLicenseKey()
		{
			// Returns every pool entry whose IsProductionLiense flag is set.
			return _licenseKeysFromPool.Where(license => license.IsProductionLiense).ToList();
		}

		public bool AllocateServiceLicenseKey(Guid serviceId, string licenseKey)
		{
			// A key that is not found in the pool raises the exception below.
			var serviceLicenseKey = _licenseKeysFromPool.FirstOrDefault(lic => lic.License.LicenseKey == licenseKey);

			if (serviceLicenseKey == null) {
				throw new Exception("License key is already allocated to another service.");
			}

			var service = _managementService.GetServices().SelectMany(s => s.Services).FirstOrDefault(s => s.Id == serviceId);

			if (service == null) {
				throw new Exception("Service ID not found.");
			}

			// The key's capability must equal the one required by the service's data platform, the
			// same test that ValidateServiceType applies.
			if (!serviceLicenseKey.License.LicenseCapabilities.Equals(DataPlatforms.DataPlatformLicenseCapabilities(service.DataPlatform))) {
				throw new Exception(InvalidLicenseCapabilitiesMessage(service.DataPlatform));
			}

			// Same reassignment as the pool-based method: activation is reset and the previous
			// server key is freed.
			var previousKey = service.LicenseKey;
			service.LicenseKey = serviceLicenseKey.License.LicenseKey;
			service.Activated = false;
			service.LicenseError = string.Empty;
			serviceLicenseKey.Allocated = true;

			if (!string.IsNullOrEmpty(previousKey)) {
				// clear existing allocation if exist
				var existingLicense = _licenseKeysFromPool.Where(lic => lic.Server).ToList().FirstOrDefault(lic => lic.License.LicenseKey == previousKey);
				if (existingLicense != null)
					existingLicense.Allocated = false;
			}

			((ManagementService)_managementService).SaveServers(_managementService.GetServices());
			return true;
		}

		private static string InvalidLicenseCapabilitiesMessage(DataPlatform dataPlatform)
		{
			// Names the platform's display group rather than the platform itself.
			return string.Format("Please use a license key intended for {0}.",
				DataPlatforms.DataPlatformDisplayGroupTitle[DataPlatforms.DataPlatformDisplayGroup(dataPlatform)]);
		}

		/// <summary>
		/// Clear license key allocated to a service
		/// </summary>
		/// <param name="serviceId"></param>
		/// <returns></returns>
		public List<Server> ClearServiceLicenseKey(List<Guid> serviceId)
		{
			var updateServices = false;
			var services = _managementService.GetServices().SelectMany(s => s.Services).ToList();

			// Each known service loses its key and activation, and unknown ids are skipped.
			foreach (var id in serviceId) {
				var service = services.FirstOrDefault(s => s.Id == id);

				if (service != null) {
					var previousKey = service.LicenseKey;
					service.LicenseKey = string.Empty;
					service.Activated = false;
					service.LicenseError = string.Empty;

					if (!string.IsNullOrEmpty(previousKey)) {
						// clear existing allocation if exist
						var existingLicense = _licenseKeysFromPool.FirstOrDefault(lic => lic.License.LicenseKey == previousKey);
						if (existingLicense != null) {
							existingLicense.Allocated = false;
						}
					}

					updateServices = true;
				}
			}

			// Saved once if any service was cleared; the full server list is returned either way.
			if (updateServices) {
				((ManagementService)_managementService).SaveServers(_managementService.GetServices());
			}

			return _managementService.GetServices();
		}

		public string GetDesignerConcurrentKey()
		{
			// Null when the pool holds no designer concurrent license.
			return GetConcurrentLicense(ConcurrentLicenseType.Designer) == null
				? null
				: GetConcurrentLicense(ConcurrentLicenseType.Designer).LicenseKey;
		}

		public string GetRuntimeConcurrentKey()
		{
			return GetConcurrentLicense(ConcurrentLicenseType.Runtime) == null
				? null
				: GetConcurrentLicense(ConcurrentLicenseType.Runtime).LicenseKey;
		}

		public int GetDesignerConcurrentUserCount()
		{
			// Counts are first recomputed from the online table, which also raises the count
			// events.
			RefreshConcurrentUserCount();

			return GetConcurrentLicense(ConcurrentLicenseType.Designer) == null
				? 0
				: GetConcurrentLicense(ConcurrentLicenseType.Designer).UserCount;
		}

		public int GetDesignerMaxConcurrentUserLimit()
		{
			// 0 when there is no designer concurrent license.
			return GetConcurrentLicense(ConcurrentLicenseType.Designer) == null
				? 0
				: GetConcurrentLicense(ConcurrentLicenseType.Designer).UserLimit;
		}

		public int GetRuntimeConcurrentUserCount()
		{
			RefreshConcurrentUserCount();

			return GetConcurrentLicense(ConcurrentLicenseType.Runtime) == null
				? 0
				: GetConcurrentLicense(ConcurrentLicenseType.Runtime).UserCount;
		}

		public int GetRuntimeMaxConcurrentUserLimit()
		{
			return GetConcurrentLicense(ConcurrentLicenseType.Runtime) == null
				? 0
				: GetConcurrentLicense(ConcurrentLicenseType.Runtime).UserLimit;
		}

		public int GetMobileConcurrentUserCount()
		{
			RefreshConcurrentUserCount();

			return GetConcurrentLicense(ConcurrentLicenseType.Mobile) == null
				? 0
				: GetConcurrentLicense(ConcurrentLicenseType.Mobile).UserCount;
		}

		public int GetMobileMaxConcurrentUserLimit()
		{
			return GetConcurrentLicense(ConcurrentLicenseType.Mobile) == null
				? 0
				: GetConcurrentLicense(ConcurrentLicenseType.Mobile).UserLimit;
		}

		public string GetServiceName()
		{
			return ServiceUtils.ManagementServiceName;
		}


		public void ResetInactivityTimeout(Guid sessionId)
		{
			// Sessions only get a timer when the timeout is positive; stopping and starting a
			// System.Timers.Timer restarts the full interval, so the session lives for another
			// InactivityTimeout milliseconds.
			if (_managementService.GetConfig().InactivityTimeout > 0 && _onlineUsers.ContainsKey(sessionId)) {
				var timer = _onlineUsers[sessionId].Timer;
				timer.Stop();
				timer.Start();
			}
		}

		public List<User> GetOnlineUsers()
		{
			try {
				// Flattens the per-server entries of every session, so a session logged on to two
				// servers appears twice.
				return _onlineUsers.Values.SelectMany(session => session.UserSessionList).ToList();
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}


		public List<User> GetAllUsers()
		{
			var allUsers = new List<User>();

			// Each .atlaslic file in the management service folder becomes one User, and an absent
			// folder gives an empty list.
			if (AtlasFile.DirectoryExists(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.ManagementService))) {
				var directorInfo = new DirectoryInfo(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.ManagementService));
				var licenseFiles = directorInfo.GetFiles("*" + ".atlaslic");

				foreach (var file in licenseFiles) {
					var licenseDetails = new XmlDocument();
					// Load runs outside the try below, so malformed XML propagates without the
					// generic message.
					licenseDetails.Load(file.FullName);
					try {
						var fileName = Path.GetFileNameWithoutExtension(file.FullName);
						var licenseKey = string.Empty;
						var machineDomain = string.Empty;
						var concurrentLicense = false;
						DateTime? expiryDate = null;
						string userFirstName;
						string userLastName;
						string userEmail;

						// File names of the form user@domain are split, and the
						// MachineUserDomainName element, when present, then overrides the domain.
						if (fileName.Contains("@"))
						{
							Utils.SplitUserAndDomainNames(fileName, out fileName, out machineDomain);
						}

						if (licenseDetails.GetElementsByTagName("LicenseKey").Count > 0) {
							licenseKey = licenseDetails.GetElementsByTagName("LicenseKey")[0].InnerText;
						}

						if (licenseDetails.GetElementsByTagName("MachineUserDomainName").Count > 0) {
							machineDomain = licenseDetails.GetElementsByTagName("MachineUserDomainName")[0].InnerText;
						}

						// Only the first failing check sets the message, in this order: signature,
						// a stored ErrorMsg, file name mismatch, empty HardwareId. The user is
						// still listed either way.
						var errorMessage = string.Empty;
						if (!LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), licenseDetails)) {
							errorMessage = "License corrupted. Please contact support.";
						} else if (licenseDetails.GetElementsByTagName("ErrorMsg").Count > 0) {
							errorMessage = licenseDetails.GetElementsByTagName("ErrorMsg")[0].InnerText;
						} else if (!LicUtil.ValidateFileName(fileName, licenseDetails)) {
							errorMessage = "Invalid license. Please contact support.";
						} else if (licenseDetails.GetElementsByTagName("HardwareId")[0] != null &&
								  string.IsNullOrEmpty(licenseDetails.GetElementsByTagName("HardwareId")[0].InnerText)) {
							errorMessage = "Invalid license. Please contact support.";
						}

						// Indexing the result of GetElementsByTagName yields null when the element
						// is missing, so absent optional fields keep their defaults.
						if (licenseDetails.GetElementsByTagName("ConcurrentUserLimit")[0] != null) {
							concurrentLicense = int.Parse(licenseDetails.GetElementsByTagName("ConcurrentUserLimit")[0].InnerText) > 0;
						}

						if (licenseDetails.GetElementsByTagName("ExpiryDate")[0] != null) {
							// ExpiryDate is stored as a tick count, so for example 0 becomes
							// DateTime.MinValue.
							expiryDate = new DateTime(long.Parse(licenseDetails.GetElementsByTagName("ExpiryDate")[0].InnerText));
						}

						userFirstName = string.Empty;
						if (licenseDetails.GetElementsByTagName("FirstName")[0] != null) {
							userFirstName = licenseDetails.GetElementsByTagName("FirstName")[0].InnerText;
						}

						userLastName = string.Empty;
						if (licenseDetails.GetElementsByTagName("LastName")[0] != null) {
							userLastName = licenseDetails.GetElementsByTagName("LastName")[0].InnerText;
						}

						userEmail = string.Empty;
						if (licenseDetails.GetElementsByTagName("Email")[0] != null) {
							userEmail = licenseDetails.GetElementsByTagName("Email")[0].InnerText;
						}

						allUsers.Add(new User(fileName, machineDomain, licenseKey, errorMessage, concurrentLicense, expiryDate, userFirstName, userLastName, userEmail));
					} catch (Exception) {
						AtlasEventLog.Write("Invalid license. Please contact support.", EventLogEntryType.Error, AtlasEventLog.EventSource.AdminServer);
						_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { "Invalid license. Please contact support." }));
						throw;
					}
				}
			}

			return allUsers;
		}

		public void DeleteLicenses(List<User> users)
		{
			try {
				var licenseFolder = AtlasFile.GetPath(AtlasFile.AtlasIOLocation.ManagementService);
				// An empty folder setting resolves to the current directory.
				var licenseFolderFullPath = Path.GetFullPath(string.IsNullOrEmpty(licenseFolder) ? "." : licenseFolder);
				// The trailing separator keeps the prefix test below from matching a sibling
				// folder whose name starts the same way.
				if (!licenseFolderFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
					licenseFolderFullPath += Path.DirectorySeparatorChar;
				}

				foreach (var user in users) {
					// Each path is normalised with GetFullPath, so a name whose .. segments lead
					// outside the folder fails the test and is skipped.
					var licenseFilePath = Path.GetFullPath(Path.Combine(licenseFolderFullPath, user.UserNameWithDomain + ".atlaslic"));
					if (!licenseFilePath.StartsWith(licenseFolderFullPath, StringComparison.OrdinalIgnoreCase)) {
						continue;
					}

					// File.Delete does nothing when the file is already gone.
					File.Delete(licenseFilePath);
				}
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		public List<LicensePoolLicense> GetLicenseKeysFromPool()
		{
			// Returns the live list, so callers see later in-place flag changes.
			return _licenseKeysFromPool;
		}


		public void GetRelatedLicenses(string proxyDomain, string proxyUserName, string proxyPassword)
		{
			// Related licenses for the management service are fetched, written to the pool file
			// and reloaded; a null result leaves the pool as it is.
			ImportLicenses(LicUtil.GetRelatedLicenses("AtlasManagementService", proxyUserName, proxyDomain, proxyPassword,
				_managementService.GetConfig().ClientSideAuthentication, _managementService.GetConfig().DisableSecurity));
		}

		public void RefreshLicensePool()
		{
			// Reloading also rebuilds the concurrent license table, which drops its counts until
			// the next recount.
			_licenseKeysFromPool = LoadLicensePool();
			_callback.RaiseEvent(EventType.GetLicenseKeysFromPool, new List<object> { _licenseKeysFromPool });
		}

		#endregion IServerLicencing Implementations

		/// <summary>
		/// Static, so it serializes license validation across every ServerLicensing instance in the
		/// process.
		/// </summary>
		private static readonly object _parallelLock = new object();

		// Connect to a single service
		private void ConnectToAtlasServerService(Service service)
		{
			var machineName = service.Server.ServerName;
			var machinePort = service.Port.ToString(CultureInfo.InvariantCulture);

			// A proxy is created the first time a service is seen and replaced only when the
			// configured port changed; a change of host name alone keeps the old proxy.
			if (!_serverList.ContainsKey(service.Id)) {
				_serverList.TryAdd(service.Id, _container.Resolve<IAdministrativeService>(
				new ParameterOverride("serverName", machineName),
				new ParameterOverride("portNumber", machinePort)));
			} else if (!int.Parse((_serverList[service.Id] as AdministrativeServiceResilientProxy).Port).Equals(service.Port)) {
				_serverList[service.Id] = _container.Resolve<IAdministrativeService>(
				new ParameterOverride("serverName", machineName),
				new ParameterOverride("portNumber", machinePort));
			}

			// Connection failures are handled inside, so the license validation below still runs
			// for an unreachable service.
			ConnectToSingleService(machineName, machinePort, service);

			// do not want too many license validations from multiple threads
			lock (_parallelLock) {
				// Null proxy settings are passed; validation errors are only logged here, while
				// the service's Activated flag and LicenseError carry the result.
				var licenseValidation = ValidateServerServiceLicense(service.Id, null, null, null);
				if (!string.IsNullOrEmpty(licenseValidation.ErrorMsg)) {
					AtlasEventLog.Write(string.Format("Error validating license for {0} - {1}. {2}", service.Name, service.Id, licenseValidation.ErrorMsg),
						EventLogEntryType.Error, AtlasEventLog.EventSource.AdminServer);
				}
			}
		}

		// connect to a single service
		private void ConnectToSingleService(string serverName, string portNumber, Service service)
		{
			try {
				// Label used only in log messages.
				var serviceName = string.Format("{0}@{1}", serverName, portNumber);
				var port = 0;
				// The management service's own listening port is taken from the first base address
				// of the first service in this process's WCF configuration.
				var serviceModelSection =
					ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel
						.None));
				if (serviceModelSection != null) {
					var services = serviceModelSection.Services.Services;
					if (services.Count > 0) {
						port = new Uri(services[0].Host.BaseAddresses[0].BaseAddress).Port;
					}
				}

				// Without a port the remote service could not call back, so this throws, and that
				// exception is not one of those caught below.
				if (port == 0) {
					throw new Exception("Invalid management service port.");
				}

				var administrativeServiceId = service.Id;
				var administrativeService = _serverList[administrativeServiceId];
				// Tells the server service where to reach this management service before its
				// logged-on users are pulled.
				administrativeService.SetManagementService(Environment.MachineName, port);
				AtlasEventLog.Write(string.Format("Connected to {0} ({1})", serviceName, administrativeServiceId),
					EventLogEntryType.Information, AtlasEventLog.EventSource.AdminServer);

				AtlasEventLog.Write(string.Format("Synchronizing with {0} ({1})", serviceName, administrativeServiceId),
					EventLogEntryType.Information, AtlasEventLog.EventSource.AdminServer);
				// The remote list of valid sessions is merged into the online table.
				SyncOnStartup(administrativeService.GetValidUsers(), service, serverName, portNumber);
				AtlasEventLog.Write(string.Format("Completed synchronizing with {0} ({1})", serviceName, administrativeServiceId),
					EventLogEntryType.Information, AtlasEventLog.EventSource.AdminServer);
			} catch (CommunicationException communicationException) {
				AtlasEventLog.Write(communicationException, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { communicationException.Message }));
			} catch (Exception unreachableException) when (unreachableException is System.Net.Sockets.SocketException || unreachableException is TimeoutException) {
				// Mono reports an unreachable service this way rather than as a CommunicationException: a closed
				// port as a SocketException, a port without an AdministrativeService endpoint by not answering.
				AtlasEventLog.Write(unreachableException, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { unreachableException.Message }));
			}
		}

		// synchronize the concurrent users of the service with the management service on startup
		private void SyncOnStartup(IEnumerable<LicenseSession> licenseSessionList, Service service, string serverName, string portNumber)
		{
			// Desktop services: each reported session is checked against its user's license file;
			// the branch below handles a Mobile platform service.
			if (service.DataPlatform != DataPlatform.Mobile) {
				var administrativeServiceId = service.Id;
				ConcurrentLicense designConcurrentLicense;
				// TryGetValue leaves the out value null when the pool has no such concurrent
				// license.
				_concurrentLicenses.TryGetValue(ConcurrentLicenseType.Designer, out designConcurrentLicense);
				ConcurrentLicense runtimeDesignConcurrentLicense;
				_concurrentLicenses.TryGetValue(ConcurrentLicenseType.Runtime, out runtimeDesignConcurrentLicense);

				foreach (var licenseSession in licenseSessionList) {
					if (!licenseSession.IsMobileSession) {
						var license = LicUtil.GetLicenseFile(licenseSession.UserName, licenseSession.DomainName);
						if (license != null) {
							var isConcurrentLicense = false;
							if (license.GetElementsByTagName("ConcurrentUserLimit").Count > 0) {
								isConcurrentLicense = int.Parse(license.GetElementsByTagName("ConcurrentUserLimit")[0].InnerText) >
													  0;
							}

							// A user who is also logged on through another session is invalidated
							// there, just as at a live logon.
							DuplicateUserValidation(licenseSession.Id, licenseSession.UserName, licenseSession.DomainName, isConcurrentLicense);

							UpdateOnlineUserList(licenseSession.UserName, licenseSession.DomainName, serverName, portNumber,
								licenseSession.LogonDateTime, license.GetElementsByTagName("LicenseKey")[0].InnerText,
								isConcurrentLicense, licenseSession.Id, administrativeServiceId);
							// Concurrent sessions refresh the stored limit from the file.
							// Capabilities default to Automation when absent, and Design or
							// DesignRuntime count as designer.
							if (isConcurrentLicense) {
								var licenseCapabilities = LicenseCapabilities.Automation;
								if (license.GetElementsByTagName("LicenseCapabilities").Count > 0) {
									licenseCapabilities =
										(LicenseCapabilities)
											int.Parse(license.GetElementsByTagName("LicenseCapabilities")[0].InnerText);
								}

								var concurrentUserLimit = 0;
								if (license.GetElementsByTagName("ConcurrentUserLimit").Count > 0) {
									concurrentUserLimit =
										int.Parse(license.GetElementsByTagName("ConcurrentUserLimit")[0].InnerText);
								}

								string licenseKey;
								// The session exists because it was just recorded; its key is read
								// from the first entry under the list's lock, since other threads
								// may add entries, and is compared with the concurrent keys to
								// choose which limit to update.
								var userSessionList = _onlineUsers[licenseSession.Id].UserSessionList;
								lock (userSessionList)
									licenseKey = userSessionList[0].LicenseKey;

								var isDesignLicense = licenseCapabilities == LicenseCapabilities.Design || licenseCapabilities == LicenseCapabilities.DesignRuntime;

								if (isDesignLicense && designConcurrentLicense != null && designConcurrentLicense.LicenseKey == licenseKey) {
									if (designConcurrentLicense.UserLimit != concurrentUserLimit) {
										designConcurrentLicense.UserLimit = concurrentUserLimit;
										_callback.RaiseEvent(EventType.UpdateDesignLimit, new List<object> { designConcurrentLicense.UserLimit });
									}
								} else if (!isDesignLicense && runtimeDesignConcurrentLicense != null && runtimeDesignConcurrentLicense.LicenseKey == licenseKey) {
									if (runtimeDesignConcurrentLicense.UserLimit != concurrentUserLimit) {
										runtimeDesignConcurrentLicense.UserLimit = concurrentUserLimit;
										_callback.RaiseEvent(EventType.UpdateRuntimeLimit, new List<object> { runtimeDesignConcurrentLicense.UserLimit });
									}
								}
							}
						} else {
							// A session whose user has no license file is invalidated on that
							// server instead of being recorded.
							AtlasEventLog.Write(string.Format("License for user {0} does not exist", licenseSession.UserName), EventLogEntryType.Error, AtlasEventLog.EventSource.AdminServer);
							_serverList[administrativeServiceId].MarkUserAsInvalid(licenseSession.Id);
						}
					} else {
						// A mobile session seen on a desktop service is recorded under the Mobile
						// platform service's id and license key, keeping its device name.
						var mobileServiceId = _managementService.GetServices().SelectMany(s => s.Services).FirstOrDefault(serv => serv.DataPlatform == DataPlatform.Mobile).Id;
						var license = LicUtil.GetLicenseFile(mobileServiceId.ToString(), null);

						if (license != null) {
							UpdateOnlineUserList(licenseSession.UserName, licenseSession.DomainName, serverName, portNumber,
								licenseSession.LogonDateTime, license.GetElementsByTagName("LicenseKey")[0].InnerText,
								licenseSession.IsMobileSession, licenseSession.Id, mobileServiceId, licenseSession.DeviceName);
						}
					}
				}
			} else {
				// On the Mobile platform service, every session is recorded as concurrent under
				// the service's license key, but only when both that file and a Mobile concurrent
				// license exist.
				var mobileServiceId = service.Id;
				ConcurrentLicense mobileConcurrentLicense;
				_concurrentLicenses.TryGetValue(ConcurrentLicenseType.Mobile, out mobileConcurrentLicense);

				var license = LicUtil.GetLicenseFile(mobileServiceId.ToString(), null);

				if (license != null && mobileConcurrentLicense != null) {
					foreach (var licenseSession in licenseSessionList) {
						UpdateOnlineUserList(licenseSession.UserName, null, serverName, portNumber,
							licenseSession.LogonDateTime, license.GetElementsByTagName("LicenseKey")[0].InnerText,
							true, licenseSession.Id, mobileServiceId);

						 // The limit from the file replaces the stored one, and the event is
						 // raised only when the value actually changes.
						 var concurrentUserLimit = 0;
						if (license.GetElementsByTagName("ConcurrentUserLimit").Count > 0) {
							concurrentUserLimit =
								int.Parse(license.GetElementsByTagName("ConcurrentUserLimit")[0].InnerText);
						}

						if (mobileConcurrentLicense.UserLimit != concurrentUserLimit)
						{
							mobileConcurrentLicense.UserLimit = concurrentUserLimit;
							_callback.RaiseEvent(EventType.UpdateMobileLimit, new List<object>() {mobileConcurrentLicense.UserLimit});
						}
					}
				}
			}
			// Counts are recomputed once, after all sessions have been merged.
			RefreshConcurrentUserCount();
		}

		private void UpdateOnlineUserList(string userName, string domainName, string serverName, string serverPort,
			DateTime loginDateTime, string licenseKey, bool concurrentUser, Guid clientSessionId, Guid serviceId,
			string deviceName = null)
		{
			IList<User> userList;

			// The session-level license key is set only when the session is created; later entries
			// with other keys do not change what the session is counted under.
			if (_onlineUsers.ContainsKey(clientSessionId)) {
				userList = _onlineUsers[clientSessionId].UserSessionList;
			} else {
				userList = new List<User>();
				_onlineUsers.TryAdd(clientSessionId,
					new OnlineUserSession { UserSessionList = userList, LicenseKey = licenseKey });

				// initialize online session timeout
				var interval = _managementService.GetConfig().InactivityTimeout;
				if (interval > 0) {
					var timer = new System.Timers.Timer(interval) { Enabled = true };
					// On expiry the session is invalidated on all its servers and removed; the
					// timer then disposes itself, even if removal throws.
					timer.Elapsed += (sender, args) =>
					{
						try {
							RemoveUsersAndMarkInvalid(new List<Guid> { clientSessionId });
						} finally {
							timer.Dispose();
						}
					};
					_onlineUsers[clientSessionId].Timer = timer;
				}
			}

			// One entry per server name (case-insensitive) and port: a second logon of the same
			// session on ServerA port 8080, for example, adds nothing and raises no refresh.
			lock (userList) {
				if (userList.Count(user => user.ServerName.Equals(serverName, StringComparison.InvariantCultureIgnoreCase) && user.ServerPort.Equals(serverPort)) == 0) {
					userList.Add(new User(userName, domainName, serverName, serverPort, loginDateTime, licenseKey, concurrentUser,
						clientSessionId, serviceId, deviceName));
					_callback.RaiseEvent(EventType.OnlineUserRefresh, new List<object> { GetOnlineUsers() });
				}
			}
		}

		private bool IsServiceActivated(Guid serviceId)
		{
			// Unknown service ids count as not activated.
			var retVal = false;
			var service = _managementService.GetServices().SelectMany(s => s.Services).FirstOrDefault(s => s.Id == serviceId);
			if (service != null) {
				retVal = service.Activated;
			}

			return retVal;
		}

		// remove any existing login for the specified user
		private void DuplicateUserValidation(Guid clientSessionId, string userName, string domainName, bool concurrentLicense)
		{
			// Matches online desktop entries (no device name) with the same user and domain,
			// ignoring case; mobile entries are never treated as duplicates.
			var onlineUserQuery = GetOnlineUsers().Where(user => Utils.StringsHaveSameValue(user.UserName, userName, StringComparison.InvariantCultureIgnoreCase)
				&& Utils.StringsHaveSameValue(user.DomainName, domainName, StringComparison.InvariantCultureIgnoreCase)
				&& user.DeviceName == null);
			var onlineUserList = onlineUserQuery.ToList();
			IList<Guid> sessionToRemove = new List<Guid>();
			foreach (var user in onlineUserList) {
				// Entries of the session being validated are kept.
				if (!user.ClientSessionId.Equals(clientSessionId)) {
					var administrativeService = _serverList[user.ServiceId];
					// A server that cannot be reached only gets a log entry, and the old session
					// is removed locally regardless.
					try {
						administrativeService.MarkUserAsInvalid(user.ClientSessionId);
					} catch (CommunicationException communicationException) {
						AtlasEventLog.Write(communicationException, AtlasEventLog.EventSource.AdminServer);
					}

					OnlineUserSession onlineUserSessionOuter;
					_onlineUsers.TryRemove(user.ClientSessionId, out onlineUserSessionOuter);
					// A session logged on to several servers appears once per server in the list,
					// so the warning is written once per session while each server still gets its
					// invalidate call.
					if (!sessionToRemove.Contains(user.ClientSessionId)) {
						sessionToRemove.Add(user.ClientSessionId);
						AtlasEventLog.Write(string.Format("Duplicate user {0} detected. The previous user's session will no longer be valid.", user.UserName), EventLogEntryType.Warning, AtlasEventLog.EventSource.AdminServer);
					}


					// Concurrent counts are recomputed so that the limit check that follows in
					// ValidateSession sees the freed slot.
					if (concurrentLicense) {
						RefreshConcurrentUserCount();
					}
				}
			}
		}

		// recount the online users of each concurrent license
		private void RefreshConcurrentUserCount()
		{
			var concurrentUserCount = 0;
			var concurrentUserList = new List<User>();


			// Counts sessions, not entries, whose session-level key equals the designer key, so a
			// session on three servers counts once; a type with no concurrent key is skipped.
			if (!string.IsNullOrEmpty(GetDesignerConcurrentKey())) {
				concurrentUserCount = _onlineUsers.Where(onlineUser => string.Equals(onlineUser.Value.LicenseKey, GetDesignerConcurrentKey())).Count();
				GetConcurrentLicense(ConcurrentLicenseType.Designer).UserCount = concurrentUserCount;
				_callback.RaiseEvent(EventType.UpdateDesignLicenseCount, new List<object> { GetConcurrentLicense(ConcurrentLicenseType.Designer).UserCount });
			}

			if (!string.IsNullOrEmpty(GetRuntimeConcurrentKey())) {
				concurrentUserCount = _onlineUsers.Where(onlineUser => string.Equals(onlineUser.Value.LicenseKey, GetRuntimeConcurrentKey())).Count();
				GetConcurrentLicense(ConcurrentLicenseType.Runtime).UserCount = concurrentUserCount;
				_callback.RaiseEvent(EventType.UpdateRuntimeLicenseCount, new List<object> { GetConcurrentLicense(ConcurrentLicenseType.Runtime).UserCount });
			}

			// Mobile sessions are counted only when both a Mobile platform service and a Mobile
			// concurrent license exist; a session counts as mobile when its first entry has a
			// device name.
			if (_managementService.GetServices().SelectMany(s => s.Services).FirstOrDefault(s => s.DataPlatform == DataPlatform.Mobile) != null && GetConcurrentLicense(ConcurrentLicenseType.Mobile) != null) {
				concurrentUserList = _onlineUsers.Values.Select(session => session.UserSessionList.First()).Where(user => user.DeviceName != null).ToList();
				GetConcurrentLicense(ConcurrentLicenseType.Mobile).UserCount = concurrentUserList.Count;

				_callback.RaiseEvent(EventType.UpdateMobileLicenseCount, new List<object> { GetConcurrentLicense(ConcurrentLicenseType.Mobile).UserCount });
			}
		}

		// validate the license key of each service
		private void ValidateServerServiceLicense(object state)
		{
			// Timer callback: every configured service is revalidated without proxy settings, then
			// the whole server list, with its updated Activated flags and errors, is sent through
			// the callback.
			foreach (var service in _managementService.GetServices().SelectMany(s => s.Services)) {
				ValidateServerServiceLicense(service.Id, null, null, null);
			}

			_callback.RaiseEvent(EventType.ValidateServerServiceLicense, new List<object> { _managementService.GetServices() });
		}

		/// <summary>
		/// Validate the license file. Check the license for correctness and update the license file.
		/// </summary>
		/// <param name="serviceId"></param>
		/// <param name="proxyUserName"></param>
		/// <param name="proxyDomain"></param>
		/// <param name="proxyPassword"></param>
		/// <returns></returns>
		private License ValidateServerServiceLicense(Guid serviceId, string proxyUserName, string proxyDomain, string proxyPassword)
		{
			try {
				License response;
				var service = _managementService.GetServices().SelectMany(s => s.Services).FirstOrDefault(s => s.Id == serviceId);

				if (service != null) {
					// The stored license file named after the service id must exist and carry a
					// valid signature before the license server is asked.
					var licenseKey = LicUtil.GetLicenseFile(serviceId.ToString());
					if (licenseKey != null) {
						if (LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), licenseKey)) {
							// The request carries the capability that the service's platform needs
							// and the hash bound to the service id, the same hash that is used
							// when the service is activated.
							response = LicUtil.ValidateLicense(new License { LicenseCapabilities = DataPlatforms.DataPlatformLicenseCapabilities(service.DataPlatform), HardwareId = MachineInfo.GenerateLicensingServerHash(serviceId.ToString()) },
								serviceId.ToString(), null, proxyUserName, proxyDomain, proxyPassword,
								AtlasFile.AtlasIOLocation.ManagementService, _managementService.GetConfig().ClientSideAuthentication,
								_managementService.GetConfig().DisableSecurity, LicUtil.GenerateServiceConfigStr(service));

							if (string.IsNullOrEmpty(response.ErrorMsg)) {
								ValidateServiceType(service, response);
							}
						} else {
							response = new License { ErrorMsg = "License corrupted. Please contact support." };
						}
					} else {
						response = new License { ErrorMsg = string.Format("Please activate {0} - {1}.", service.Name, serviceId) };
					}

					 // As in ActivateServerService, the result is recorded on the Service object
					 // and drives IsServiceActivated for later logons.
					 if(string.IsNullOrEmpty(response.ErrorMsg))
					{
						service.Activated = true;
						service.LicenseError = string.Empty;
					}
					else
					{
						service.Activated = false;
						service.LicenseError = response.ErrorMsg;
					}
				} else {
					response = new License { ErrorMsg = "The Atlas Server that you are connected to is not in the list of servers defined in the Management Studio.Please add the server using the Management Studio." };
				}

				return response;
			} catch (Exception exception) {
				AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
				_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
				throw;
			}
		}

		private static void ValidateServiceType(Service service, License license)
		{
			// Overwrites ErrorMsg on a mismatch and leaves a matching license as it is.
			if (!license.LicenseCapabilities.Equals(DataPlatforms.DataPlatformLicenseCapabilities(service.DataPlatform))) {
				license.ErrorMsg = InvalidLicenseCapabilitiesMessage(service.DataPlatform);
			}
		}

		private void ConcurrentLicenseValidation(XmlDocument license, string userName, string userDomainName, bool mobile)
		{
			// The file's limit, key and capability decide which concurrent license the logon
			// counts against: mobile first, then an exact Design capability as designer, and
			// anything else as runtime.
			var concurrentUserLimit = int.Parse(license.GetElementsByTagName("ConcurrentUserLimit")[0].InnerText);
			var licenseKey = license.GetElementsByTagName("LicenseKey")[0].InnerText;
			var designLicense = (LicenseCapabilities)Enum.Parse(typeof(LicenseCapabilities), license.GetElementsByTagName("LicenseCapabilities")[0].InnerText) == LicenseCapabilities.Design;

			ConcurrentLicense concurrentLicense;

			if (mobile) {
				concurrentLicense = GetConcurrentLicense(ConcurrentLicenseType.Mobile);
			} else if (designLicense) {
				concurrentLicense = GetConcurrentLicense(ConcurrentLicenseType.Designer);
			} else {
				concurrentLicense = GetConcurrentLicense(ConcurrentLicenseType.Runtime);
			}

			var concurrentLicenseKey = concurrentLicense.LicenseKey;
			var concurrentUserCount = concurrentLicense.UserCount;
			var concurrentUserLimit1 = concurrentLicense.UserLimit;

			// The user's concurrent key must equal the pool's key for that type, ignoring case.
			if (!concurrentLicenseKey.Equals(licenseKey, StringComparison.InvariantCultureIgnoreCase)) {
				throw new Exception("Your concurrent key must match the concurrent license key in the Management Studio.");
			}

			// The limit in the user's file wins over the stored one, and a change is announced
			// through the callback.
			if (concurrentUserLimit != concurrentUserLimit1) {
				concurrentLicense.UserLimit = concurrentUserLimit;
				concurrentUserLimit1 = concurrentLicense.UserLimit;

				if (mobile) {
					_callback.RaiseEvent(EventType.UpdateMobileLimit, new List<object>() { concurrentLicense.UserLimit });
				} else if (designLicense) {
					_callback.RaiseEvent(EventType.UpdateDesignLimit, new List<object> { concurrentLicense.UserLimit });
				} else {
					_callback.RaiseEvent(EventType.UpdateRuntimeLimit, new List<object>() { concurrentLicense.UserLimit });
				}
			}

			// UserCount was recomputed before this call and does not yet include this logon. With
			// a limit of 5: a count of 4 passes, 6 fails, and 5 fails unless the user already has
			// an online entry.
			if (concurrentUserCount > concurrentUserLimit1) {
				throw new Exception("You have reached the concurrent license limit. Please purchase more concurrent licenses or log other users off.");
			}

			if (concurrentUserCount == concurrentUserLimit1) {
				// If user already exist, then only return license.
				if (mobile || GetOnlineUsers().Count(user => Utils.StringsHaveSameValue(user.UserName, userName, StringComparison.CurrentCultureIgnoreCase) && Utils.StringsHaveSameValue(user.DomainName, userDomainName, StringComparison.CurrentCultureIgnoreCase)) == 0) {
					throw new Exception("You have reached the concurrent license limit. Please purchase more concurrent licenses or log other users off.");
				}
			}
		}

		internal static Dictionary<string, string> LoadAllocatedUserKeys()
		{
			// Returns null rather than an empty map when the file does not exist.
			Dictionary<string, string> licenseKeyAllocations = null;
			var filePath = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.ManagementService), @"ServerManager", @"UserKeysAllocation.managementservicesettings");

			if (File.Exists(filePath)) {
				var serializer = new DataContractSerializer(typeof(Dictionary<string, string>));
				// FileShare.None holds the file exclusively while it is read.
				using (Stream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
					licenseKeyAllocations = (Dictionary<string, string>)serializer.ReadObject(fs);
				}
			}

			return licenseKeyAllocations;
		}

		private void LoadUserKeysAllocation()
		{
			_userLicenseAllocation.Clear();
			var loadAllocatedUserKeys = LoadAllocatedUserKeys();
			if (loadAllocatedUserKeys != null) {
				foreach (var keyValuePair in loadAllocatedUserKeys) {
					// Keys that differ only by case collapse to the first one read, for example
					// Bob before bob.
					if (!_userLicenseAllocation.ContainsKey(keyValuePair.Key))
						_userLicenseAllocation.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
		}

		internal static void SaveAllocatedLicenseKeys(Dictionary<string, string> licenseKeyAllocations)
		{
			var path = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.ManagementService), @"ServerManager");
			// Creates the ServerManager folder on the first save.
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}

			var serializer = new DataContractSerializer(typeof(Dictionary<string, string>));
			var filePath = Path.Combine(path, @"UserKeysAllocation.managementservicesettings");


			var settings = new XmlWriterSettings();
			settings.Indent = true;

			// XmlWriter.Create replaces any existing file with the indented XML.
			using (var writer = XmlWriter.Create(filePath, settings))
				serializer.WriteObject(writer, licenseKeyAllocations);
		}

		private ConcurrentLicense GetConcurrentLicense(ConcurrentLicenseType concurrentLicenseType)
		{
			ConcurrentLicense concurrentLicense;
			// Null when no license of that type was extracted from the pool.
			_concurrentLicenses.TryGetValue(concurrentLicenseType, out concurrentLicense);
			return concurrentLicense;
		}

		private List<LicensePoolLicense> LoadLicensePool()
		{
			var licensePool = new List<LicensePoolLicense>();
			var licensePoolPath = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.ManagementService), @"ServerManager", @"LicensePool.managementservicesettings");

			// No pool file yields an empty pool and leaves the concurrent table as it was.
			if (File.Exists(licensePoolPath)) {
				var licensePoolDTO = XDocument.Load(licensePoolPath);
				// The file is parsed into licenses first, but they are used only if the signature
				// of the whole document verifies.
				var pooledLicenses = LicensePool.FromXml(licensePoolDTO.Root);

				var xmlDocument = new XmlDocument();

				// Loaded into an XmlDocument because VerifyXmlDocument takes one.
				xmlDocument.Load(licensePoolDTO.CreateReader());
				if (LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), xmlDocument)) {
					licensePool = LoadLicensePool(pooledLicenses);
				} else {

					// if invalid license file - revalidate it
					var xElement = LicUtil.GetRelatedLicenses("AtlasManagementService", null, null, null, _managementService.GetConfig().ClientSideAuthentication,
						_managementService.GetConfig().DisableSecurity);
					// When the local file fails verification, a fresh set is fetched; it replaces
					// the file if it verifies, and otherwise loading fails.
					if (xElement != null) {
						xmlDocument = new XmlDocument();
						xmlDocument.Load(xElement.CreateReader());
						if (LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), xmlDocument)) {
							licensePool = LoadLicensePool(LicensePool.FromXml(xElement));
							SaveLicensePool(xElement);
						} else {
							throw new Exception("License corrupted. Please contact support.");
						}
					} else {
						throw new Exception("License corrupted. Please contact support.");
					}
				}
			}

			return licensePool;
		}

		private List<LicensePoolLicense> LoadLicensePool(IEnumerable<License> licenses)
		{
			var licensePool = new List<LicensePoolLicense>();

			licensePool.AddRange(licenses.Select(license => new LicensePoolLicense(license)));
			// Remove duplicates from license pool
			licensePool = licensePool.GroupBy(lic => lic.License.LicenseKey, StringComparer.InvariantCultureIgnoreCase).Select(group => group.First()).ToList();

			// update the allocated status
			var allocatedLicenses = _userLicenseAllocation.Values.ToList();
			// Duplicate keys, ignoring case, keep their first occurrence. A named key, neither
			// concurrent nor server, is allocated when any user's allocation holds it (ignoring
			// case), and AllocatedTo names the first user whose value matches exactly.
			foreach (var namedUserLicense in licensePool.Where(lic => !lic.Concurrent && !lic.Server)) {
				namedUserLicense.Allocated = allocatedLicenses.Contains(namedUserLicense.License.LicenseKey, StringComparer.InvariantCultureIgnoreCase);
				if (namedUserLicense.Allocated)
					namedUserLicense.AllocatedTo = _userLicenseAllocation.FirstOrDefault(keyValuePair => keyValuePair.Value == namedUserLicense.License.LicenseKey).Key;
			}

			// Each server key is marked as allocated to the currently configured service that uses
			// it.
			var serverLicenses = licensePool.Where(license => license.Server).ToList();
			if (serverLicenses.Any()) {
				foreach (var service in _managementService.GetServices().SelectMany(s => s.Services).ToList()) {
					var serverLicense = serverLicenses.FirstOrDefault(lic => lic.License.LicenseKey == service.LicenseKey);
					if (serverLicense != null) {
						serverLicense.Allocated = true;
						serverLicense.AllocatedTo = service.Name;
					}
				}
			}

			// The concurrent table is rebuilt from this pool, so new ConcurrentLicense objects
			// replace the old ones and counts start over until the next recount.
			_concurrentLicenses.Clear();
			ExtractConcurrentLicenses(licensePool);
			return licensePool;
		}

		// determine if there are any concurrent licenses to be imported into the system
		private void ExtractConcurrentLicenses(List<LicensePoolLicense> licensePool)
		{
			// The first matching license of each kind wins; designer and runtime need the
			// Concurrent flag, while Mobile is chosen only by its MobileProcessorLimited
			// capability.
			var license = licensePool.FirstOrDefault(lic => lic.Designer && lic.Concurrent);
			if (license != null)
				AddConcurrentLicenseToDictionary(ConcurrentLicenseType.Designer, license);

			license = licensePool.FirstOrDefault(lic => lic.Standard && lic.Concurrent);
			if (license != null)
				AddConcurrentLicenseToDictionary(ConcurrentLicenseType.Runtime, license);

			license = licensePool.FirstOrDefault(lic => lic.License.LicenseCapabilities == LicenseCapabilities.MobileProcessorLimited);
			if (license != null)
				AddConcurrentLicenseToDictionary(ConcurrentLicenseType.Mobile, license);
		}

		private void AddConcurrentLicenseToDictionary(ConcurrentLicenseType concurrentLicenseType, LicensePoolLicense licensePoolLicense)
		{
			// UserCount is not set here, and RefreshConcurrentUserCount fills it in later.
			_concurrentLicenses.TryAdd(concurrentLicenseType,
				new ConcurrentLicense {
					LicenseKey = licensePoolLicense.License.LicenseKey,
					UserLimit = licensePoolLicense.License.ConcurrentUserLimit,
					DisableUpload = licensePoolLicense.License.DisableUpload,
					DisableAutomation = licensePoolLicense.License.DisableAutomation
				});
		}

		private void ImportLicenses(XElement licensesElement)
		{
			// A null element is ignored; otherwise the pool file is overwritten, and the pool, its
			// flags and the concurrent table are rebuilt.
			if (licensesElement != null) {
				try {
					SaveLicensePool(licensesElement);
					RefreshLicensePool();
				} catch (Exception exception) {
					AtlasEventLog.Write(exception, AtlasEventLog.EventSource.AdminServer);
					_callback.RaiseEvent(EventType.ErrorMessage, new List<object>(new[] { exception.Message }));
					throw;
				}
			}
		}

		private static void SaveLicensePool(XElement licenses)
		{
			var path = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.ManagementService), @"ServerManager");
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}

			// The element becomes the root of a new document, which replaces the pool file.
			var document = new XDocument(licenses);
			document.Save(Path.Combine(path, @"LicensePool.managementservicesettings"));
		}
	}
}
