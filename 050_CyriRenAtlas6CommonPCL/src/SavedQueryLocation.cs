/*
 * Where a saved query lives. Personal, Common and the other names alias these three values.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum SavedQueryLocation { Local, Shared, FileSystem,
        // Used by CyriRen.Atlas6.CommonClient (051).
        Personal = Local, Common = Shared, PublicLoadReport = Local, HomeSpace = Shared }
}
