using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using Moq;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// The licence the client service holds gates the add-in when the controller enables it:
    /// without one the add-in stays disabled, and a non-designer licence keeps design, drill-down
    /// and upload off.
    /// </summary>
    public class LicenceGatingTests : IClassFixture<AxClientFixture>
    {
        private readonly AxClientFixture _ax;

        public LicenceGatingTests(AxClientFixture ax)
        {
            _ax = ax;
        }

        [Fact]
        public void WithoutALicenceTheAddInStaysDisabledAndAStandardLicenceKeepsDesignAndUploadOff()
        {
            var unlicensed = new ControllerHost(_ax.Logon(null));
            unlicensed.Controller.Initialize().Wait();

            Assert.False(unlicensed.Controller.IsEnabled);
            unlicensed.AddIn.Verify(a => a.OnAtlasEnabled(), Times.Never());

            var licence = new License { LicenseCapabilities = LicenseCapabilities.Standard, DisableUpload = true };
            var standard = new ControllerHost(_ax.Logon(licence));
            standard.Controller.Initialize().Wait();

            Assert.True(standard.Controller.IsEnabled);
            Assert.False(standard.Controller.LicenseCapabilities.IsDesigner);
            Assert.False(standard.Controller.State.CanAddUpload);
            Assert.False(standard.Controller.State.CanAddDrillDown);
            Assert.False(standard.Controller.State.CanCreateCache);
            Assert.False(standard.Controller.State.IsUploadLicensed);
        }
    }
}
