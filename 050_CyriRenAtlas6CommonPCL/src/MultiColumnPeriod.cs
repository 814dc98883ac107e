/*
 * Period lengths for multi-column output; note that Quarter comes after Year in value order.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum MultiColumnPeriod
    {
        Day, Week, Month, Year, Quarter
    }
    
}
