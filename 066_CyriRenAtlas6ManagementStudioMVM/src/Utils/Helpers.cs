/*
 * Small static helpers for the management studio: a loose e-mail format check, splitting of
 * user@domain strings, and mapping of license values to display text.
 */
using System;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.ManagementServiceLibrary;

namespace CyriRen.Atlas6.ManagementStudio.MVM.Utils
{
	internal static class Helpers
	{
		/// <summary>
		/// Checks that an email address has at least x@y.z
		/// </summary>
		/// <param name="eddress">input email address</param>
		/// <returns>true if a valid email address</returns>
		internal static bool IsEmailValidFormat(string eddress)
		{
			int atIndex = eddress.IndexOf('@');
			int dotIndex = eddress.LastIndexOf('.');
			return atIndex > -1 && dotIndex > atIndex && eddress.Length > (dotIndex + 1);
		}

		internal static void GetUserNameAndDomainFromString(string userNameWithDomain, out string userName, out string domainName)
		{
			// Null, empty or whitespace input sets both outputs to null. Otherwise any text after
			// a second '@' is dropped.
			if (!String.IsNullOrWhiteSpace(userNameWithDomain))
			{
				string[] sarr = userNameWithDomain.Split('@');
				userName = sarr[0];
				domainName = (sarr.Length > 1) ? sarr[1] : null;
			}
			else
			{
				userName = domainName = null;
			}
		}

		internal static string GetUserLicenseCapabilitiesString(bool isConcurrent, bool isDesigner)
		{
			// Concurrent or named picks the first word, and designer or standard picks the second.
			if (isConcurrent)
			{
				return isDesigner ? "Concurrent Designer" : "Concurrent Standard";
			}
			else
			{
				return isDesigner ? "Named Designer" : "Named Standard";
			}
		}

		internal static string GetLicenseCapabilitiesString(LicenseCapabilities licCaps)
		{
			string strLicCaps = String.Empty;
			// Only the listed values get a name. Any other value returns the empty string.
			switch (licCaps)
			{
				case LicenseCapabilities.Designer:
				strLicCaps = "Designer";
				break;
				case LicenseCapabilities.Standard:
				strLicCaps = "Standard";
				break;
				case LicenseCapabilities.ExcelOnly:
				strLicCaps = "Excel Only";
				break;
				case LicenseCapabilities.ManagementService:
				strLicCaps = "Management Service";
				break;
				case LicenseCapabilities.DynamicsAx:
				strLicCaps = "Dynamics AX";
				break;
				case LicenseCapabilities.Database:
				strLicCaps = "Database";
				break;
				case LicenseCapabilities.Cubes:
				strLicCaps = "OLAP Cubes";
				break;
				case LicenseCapabilities.CRM:
				strLicCaps = "Dynamics CRM";
				break;
				case LicenseCapabilities.Mobile:
				strLicCaps = "Mobile";
				break;
				case LicenseCapabilities.HubSpot:
				strLicCaps = "HubSpot";
				break;
				case LicenseCapabilities.OData:
				strLicCaps = "OData";
				break;
			}

			return strLicCaps;
		}
	}
}
