/*
 * Lists the four inspector tabs: data, filter, links and style.
 */
namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public enum InspectorTab
    {
        Data,
        Filter,
        Links,
        Style
    }
}
