namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    /// <summary>
    /// Applies the Aspose.Cells licence shipped in this assembly, if there is one.
    /// </summary>
    public class AsposeLicense
    {
        public const string LicenseResourceName = "CyriRen.Atlas6.Scheduler.MVM.Aspose.Cells.lic";

        public void License()
        {
            using (var stream = typeof(AsposeLicense).Assembly.GetManifestResourceStream(LicenseResourceName))
            {
                new Aspose.Cells.License().SetLicense(stream);
            }
        }
    }
}
