/*
 * Declares two callback delegate types: one taking no arguments and one receiving a message
 * string.
 */
#region using

using System.ServiceProcess;

#endregion

namespace CyriRen.Atlas40.ServerServiceResource
{
    public delegate void ServerServiceControllerServiceStatus();
    public delegate void ServerServiceControllerErrorMessage(string message);
}
