/*
 * Severity of an upload log message: error or warning.
 */
namespace CyriRen.Atlas6.Controls.MVM.Uploads.Result
{
    public enum LogMessageType
    {
        Error,
        Warning
    }
}
