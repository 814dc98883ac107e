/*
 * Concurrent license kinds, numbered from Designer at 0 in declaration order.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum ConcurrentLicenseType
    {
        Designer = 0, Standard, Mobile,
        // Used by CyriRen.Atlas6.ManagementServiceLibrary (063).
        Runtime
    }
}
