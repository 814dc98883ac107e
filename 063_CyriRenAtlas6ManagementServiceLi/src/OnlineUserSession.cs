using CyriRen.Atlas6.Common.LicensingUtilities;
using System.Collections.Generic;
using System.Timers;

namespace CyriRen.Atlas6.ManagementServiceLibrary
{
  /// <summary>
  /// This class is just a holder of online users and notification timer
  /// </summary>
  class OnlineUserSession
  {
    /// <summary>
    /// Users in the session and the timer that drives notifications for them, keyed to one license
    /// key.
    /// </summary>
    public IList<User>  UserSessionList { get; set; }
    public Timer        Timer           { get; set; }

    public string LicenseKey { get; set; }
  }
}
