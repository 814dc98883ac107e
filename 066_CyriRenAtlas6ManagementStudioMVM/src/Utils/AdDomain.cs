using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.PCL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.ManagementStudio.MVM.Utils
{
	public class AdDomain
	{
		public string Name { get; set; }

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// The local domain is looked up outside the try block, so a failure there propagates to
		/// the caller instead of being logged.
		/// </summary>
		public static List<AdDomain> GetLocalAdDomains()
		{
			// Find current local domain
			var localDomain =
				System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
					new System.DirectoryServices.ActiveDirectory.DirectoryContext(
						System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, Environment.UserDomainName)
				);

			var domainsList = new List<AdDomain>();
			try
			{
				// Look up the domains of the current forest.
				// Domains in the result are not guaranteed to be readable or trusted
				var forest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();
				var domains = forest.Domains;
				if (domains.Count > 0)
				{
					// A failure on one domain is reported and skipped, so the remaining domains
					// are still listed.
					foreach (System.DirectoryServices.ActiveDirectory.Domain domain in domains)
					{
						try
						{
							domainsList.Add(new AdDomain {Name = domain.Name});

						}
						catch (Exception ex)
						{
							Messenger.Default.Send($"{"Problem retrieving Active Directory domain names"}: {domain.Name}");
							AtlasEventLog.Write($"{"Problem retrieving Active Directory domain names"}: {domain.Name}", ex);
						}
					}
				}
			}

			catch (Exception e)
			{
				Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage("Problem retrieving Active Directory domain names"), Constants.MessageToken.Error);
				AtlasEventLog.Write("Problem retrieving Active Directory domain names", e);
			}
			finally
			{
				// If the user doesn't have permission to query AD, the domains in AD may not be available
				// At a minimum we'll add the domain that we're currently in
				if (localDomain != null && !string.IsNullOrEmpty(localDomain.Name) && domainsList.Exists(i => string.Compare(i.Name, localDomain.Name, StringComparison.InvariantCultureIgnoreCase) == 0) == false)
				{
					domainsList.Add(new AdDomain { Name = localDomain.Name });
				}
				else if(!domainsList.Any())
				{
					Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage("Problem retrieving Active Directory domain names"), Constants.MessageToken.Error);
					AtlasEventLog.Write("Insufficient permission to retrieve domain details", EventLogEntryType.Information);
				}
			}

			return domainsList;
		}

		// Gets all 'outgoing' trusted external and forest domains from current domain and forest
		// Trust relationship must be configured correctly and the Atlas App Pool identity login
		// must have permission to read domain details in the remote domain
		public static List<AdDomain> GetExternalTrustedDomains()
		{
			var externalDomains = new List<AdDomain>();
			try
			{
				// direct trusts from Domain (no forest domains here)
				var domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
				var trustRelationships = domain.GetAllTrustRelationships();
				foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation trust in trustRelationships)
				{
					// Only external trusts that are outbound or two-way are taken here; forest
					// trusts are handled in the second pass.
					if (trust.TrustType == System.DirectoryServices.ActiveDirectory.TrustType.External)
					{
						if (trust.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Bidirectional || trust.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Outbound)
						{
							externalDomains.Add(new AdDomain { Name = trust.TargetName });
						}
					}
				}
			}
			catch (Exception ex)
			{
				// This logging call names the user's domain without querying the current domain
				// again.
				AtlasEventLog.Write($"Fail to get GetAllTrustRelationships for domain {Environment.UserDomainName}", ex);
			}

			try
			{
				// indirect trusts from Forest (will include domains in forest)
				var forestTrusts = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest().GetAllTrustRelationships();
				foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation trust in forestTrusts)
				{
					if (trust.TrustType == System.DirectoryServices.ActiveDirectory.TrustType.Forest)
					{
						if (trust.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Bidirectional || trust.TrustDirection == System.DirectoryServices.ActiveDirectory.TrustDirection.Outbound)
						{
							var context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Forest, trust.TargetName);

							try
							{
								// Each trusted forest is opened on its own, so one unreachable
								// forest does not stop the others. Names are not de-duplicated
								// across both passes.
								var domains = System.DirectoryServices.ActiveDirectory.Forest.GetForest(context).Domains;
								foreach (System.DirectoryServices.ActiveDirectory.Domain domain in domains)
								{
									externalDomains.Add(new AdDomain { Name = domain.Name });
								}
							}
							catch (Exception ex)
							{
								AtlasEventLog.Write($"Fail to get extract forest {trust.TargetName}", ex);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				AtlasEventLog.Write($"Fail to get current forest.", ex);
			}

			return externalDomains;
		}
	}
}
