namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// The application an Atlas client runs in.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum HostAppType
    {
        Excel,
        Browser,
        Word,
        PowerPoint,
        Visio,
        AutoVault,
        AutoBalance
    }
}
