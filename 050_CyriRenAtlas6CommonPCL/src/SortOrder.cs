/*
 * Sort directions plus None; the short names alias the same three values.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum SortOrder
    {
        Ascending,
        Descending,
        None,
        // Used by CyriRen.Atlas6.CommonClient (051).
        Asc = Ascending, Desc = Descending, NotSorted = None
    }
}
