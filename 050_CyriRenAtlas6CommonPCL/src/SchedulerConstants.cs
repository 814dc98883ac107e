/*
 * Title and fixed identifier strings for the automation application.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public static class SchedulerConstants
    {
        public const string APP_TITLE = "Automation";
        public const string APP_UNIQUE_ID = "BC7B891F-1BCF-4315-B050-95B7DC3C82A6";
    }
}
