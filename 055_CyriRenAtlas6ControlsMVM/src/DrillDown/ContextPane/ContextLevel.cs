/*
 * The levels a drill-down context can be at. The default value is None.
 */
namespace CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane
{
    public enum ContextLevel
    {
        None,
        Query,
        Column,
        Series,
        Name
    }
}
