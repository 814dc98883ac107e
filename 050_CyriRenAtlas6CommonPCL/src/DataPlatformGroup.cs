/*
 * Broader families of data platforms, with AX fixed at 0. Later values follow declaration order,
 * so inserting a member renumbers every member after it.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum DataPlatformGroup
    {
        AX = 0, CRM, DB, OLAP, Mobile, HubSpot, OData, Management,
        Financial, Web, MSDynamicsCRM, XOrg, BC,
        // Used by CyriRen.Atlas6.ServerServiceUtils (082).
        Generic,
        // Used by CyriRen.Atlas6.ManagementStudio.MVM (066).
        SSAS, AtlasV3Family, AtlasV4Family
    }
}
