namespace CyriRen.Atlas6.Common.PCL
{
    /// <summary>
    /// Where a saved query is stored.
    /// </summary>
    public enum SavedQueryLocation { Local, Shared, FileSystem }
}
