/*
 * Forwards two licence-pool calls unchanged to Proxy: unassigning pool keys from the given
 * services, and listing production server keys not yet allocated; both are virtual so they can be
 * overridden.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy
{
    public partial class ManagementResilientProxy
    {
        public virtual void UnassignServiceLicenseKeyFromPool(List<Service> services)
        {
            Proxy.UnassignServiceLicenseKeyFromPool(services);
        }

        public virtual List<LicensePoolLicense> UnAllocatedProductionServerLicenseKey()
        {
            return Proxy.UnAllocatedProductionServerLicenseKey();
        }
    }
}
