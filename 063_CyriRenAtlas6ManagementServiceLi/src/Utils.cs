/*
 * Helpers for comparing user-name strings, looking up the machine's Active Directory domain, and
 * joining or splitting "user@domain" names.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.ManagementServiceLibrary 
{
  internal static class Utils 
  {
    internal static bool StringsHaveSameValue(string string1, string string2, StringComparison compEnum) {
      // Null, empty and whitespace-only strings all count as blank, so two blank values match
      // (null and "  " give true), one blank and one not never match, and only two non-blank
      // values reach the compEnum comparison.
      var bothNull = string.IsNullOrWhiteSpace(string1);
      var bothEmpty = string.IsNullOrWhiteSpace(string2);

      if(bothNull && bothEmpty) {
        return true;
      }

      if ((bothNull && !bothEmpty) || (!bothNull && bothEmpty)) {
        return false;
      }

      return String.Equals(string1, string2, compEnum);
    }

    public static string GetMachineDomainName()
    {
      string result = string.Empty;

      try
      {
        // Any lookup failure is logged and an empty string is returned.
        Domain domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, Environment.UserDomainName));
        result = domain.Name;
      }
      catch (Exception ex)
      {
        AtlasEventLog.Write("Unable to retrieve domain name from active directory service.", ex, EventLogEntryType.Error);
      }
      return result;
    }

    internal static string MakeUserWithDomainName(string userName, string domainName)
    {
      if (string.IsNullOrWhiteSpace(domainName))
      {
        return userName;
      }
      return string.Format("{0}@{1}", userName, domainName);
    }

    internal static void SplitUserAndDomainNames(string userAndDomainName, out string userName, out string domainName)
    {
      domainName = null;
      // With no '@', domainName stays null; "a@b@c" yields user "a" and domain "b", dropping "c".
      var splitted = userAndDomainName.Split('@');
      userName = splitted[0];
      if (splitted.Length > 1)
      {
        domainName = splitted[1];
      }
    }
  }
}
