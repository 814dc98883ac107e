namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// The data platform a server-service instance talks to. Several spellings of one platform are kept because callers use each of them.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum DataPlatform
    {
        Ax2009,
        Ax2012,
        Ax2012R2,
        Ax2012R3,
        Ax4,
        Ax41,
        AX4,
        AX40,
        AX5,
        AX2009,
        AX2012,
        Axapta50,
        Axapta50sp1,
        Axapta50sp2,
        Dax41,
        Dax2009,
        SqlServer2008R2,
        SqlServer,
        SQL,
        AtlasDB,
        Ax,
        NAV,
        GP,
        PROGRESS
    }
}
