namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    /// <summary>
    /// Where the client app stands with the client service: the view validation enables the
    /// screens from it.
    /// </summary>
    public enum AtlasClientState
    {
        LoggedOut,
        LoggingIn,
        LoggedIn,
        Activation
    }
}
