/*
 * Login states of a service; Disconnected and Error allow a new login and allow settings editing.
 */
namespace CyriRen.Atlas6.Client.MVM
{
    public enum ServiceConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Error
    }
}
