/*
 * Wraps a license capability value; IsDesigner uses plain equality, so only a value equal to
 * Designer counts.
 */
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class LicTypeAccessVisibility
    {
        private LicenseCapabilities Capabilities { get; set; }

        public LicTypeAccessVisibility(LicenseCapabilities license)
        {
            Capabilities = license;
        }

        public bool IsDesigner { get { return Capabilities == LicenseCapabilities.Designer; } }
    }
}
