namespace CyriRen.Atlas6.ManagementStudio.MVM.Utils
{
    /// <summary>
    /// The management service's licence as the studio shows it: the licence holder, the key and
    /// whether the key has been activated.
    /// </summary>
    public class LicenseDetails
    {
        public string CompanyName { get; set; }
        public string LicenseKey { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public bool IsActivated { get; set; }
    }
}
