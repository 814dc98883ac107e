/*
 * Plain mutable data holder for a key string, two user counts and two disable flags, with no
 * validation.
 */
namespace CyriRen.Atlas6.ManagementServiceLibrary
{
    public class ConcurrentLicense
    {
        public string LicenseKey { get; set; }
        public int UserCount { get; set; }
        public int UserLimit { get; set; }
        public bool DisableUpload { get; set; }
        public bool DisableAutomation { get; set; }
    }
}
