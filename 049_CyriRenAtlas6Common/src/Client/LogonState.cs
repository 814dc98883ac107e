namespace CyriRen.Atlas6.Common.Client
{
    /// <summary>
    /// LoggedOut is zero, so an unassigned LogonState reads as logged out.
    /// </summary>
    public enum LogonState
    {
        LoggedOut = 0,
        LoggedIn = 1,
        // The same state under the names CyriRen.Atlas6.Client.MVM (046) reads it by.
        Logon = LoggedIn,
        Login = LoggedIn
    }
}
