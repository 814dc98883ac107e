/*
 * Carries the outcome of a logon attempt: a state, an error message and the error's full text.
 */
namespace CyriRen.Atlas6.Common.Client
{
    public class LogonResult
    {
        public LogonState LogonState { get; set; }
        public string ErrorMsg { get; set; }
        public string ErrorToString { get; set; }
    }
}
