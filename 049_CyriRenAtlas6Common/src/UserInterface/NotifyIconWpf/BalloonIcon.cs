/*
 * Balloon icon choices whose values 0 to 3 equal BalloonFlags None, Info, Warning and Error.
 */
namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf
{
    public enum BalloonIcon
    {
        None = 0,
        Info,
        Warning,
        Error
    }
}
