/*
 * Identifies four configuration files, numbered 0 through 3 by default.
 */
namespace CyriRen.Atlas6.Common
{
    public enum ConfigFileEnum
    {
        ServersList,
        UserGroups,
        LicensePool,
        UserKeysAllocation
    }
}
