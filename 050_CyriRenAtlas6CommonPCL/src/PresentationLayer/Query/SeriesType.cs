/*
 * Chart series kinds; Column and Pareto come after Scatter in value order.
 */
namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum SeriesType
    {
        Bar, Line, Area, Pie, Scatter,
        // Used by CyriRen.Atlas6.Controls.MVM (055) wizards.
        Column, Pareto
    }
}
