/*
 * Builds version strings from three fixed string constants. VersionNumber joins them as major,
 * release, build (for example "6.1.7590"), which is not the order the constants are declared in.
 * Release gives only major and release ("6.1"). VersionTitle and ReleaseTitle wrap these in an
 * "Atlas ..." title and add the app name only when one is given.
 */
using System;

namespace CyriRen.Atlas6.Common.PCL
{
  public static class AtlasVersion
  {
    private const string MAJORVERSION = "6";
    private const string BUILDNUMBER = "7590";
    private const string RELEASENUMBER = "1";

    public static string VersionNumber()
    {
      // MajorVersion is a string, so each '+' with a char concatenates text rather than adding
      // numbers.
      return MajorVersion + '.' + ReleaseNumber + '.' + BuildNumber;
    }

    /// <summary>
    /// A null or empty appName gives "Atlas 6.1.7590"; appName "Client" gives "Atlas Client -
    /// 6.1.7590".
    /// </summary>
    public static string VersionTitle(string appName = null)
    {
      // Format the application title string.
      if (!String.IsNullOrEmpty(appName))
        return (String.Format("Atlas {0} - {1}", appName, AtlasVersion.VersionNumber()));
      else
        return (String.Format("Atlas {0}", AtlasVersion.VersionNumber()));
    }

    public static string ReleaseTitle(string appName = null)
    {
      // Format the application title string.
      if (!String.IsNullOrEmpty(appName))
        return (String.Format("Atlas {0} - {1}", appName, Release));
      else
        return (String.Format("Atlas {0}", Release));
    }

    public static string Release
    {
      get
      {
        return MajorVersion + '.' + ReleaseNumber;
      }
    }

    public static string MajorVersion
    {
      get { return MAJORVERSION; }
    }

    public static string ReleaseNumber
    {
      get { return RELEASENUMBER; }
    }

    public static string BuildNumber
    {
      get { return BUILDNUMBER; }
    }

    /// <summary>
    /// A DateTime cannot be a C# const, so this is a static readonly field.
    /// </summary>
    public static readonly DateTime BUILD_DATE = new DateTime(2021, 6, 23);
  }
}

//MajorVersion.ReleaseNumber.BuildNumber
