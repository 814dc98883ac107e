/*
 * Groups under which data platforms are displayed, numbered in declaration order from AX at zero.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum DataPlatformDisplayGroup
    {
        AX, CRM, DB, OLAP, OData, Relational,
        // Used by CyriRen.Atlas6.ManagementStudio.MVM (066).
        Atlas, GenericAtlas, AtlasServer, SSAS
    }
}
