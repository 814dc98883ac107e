// Stand-in for Telerik UI for WPF charting (Telerik.Windows.Controls.Chart): how series are
// combined and how axis labels fit, as the chart options store them by name.
namespace Telerik.Charting
{
    public enum ChartSeriesCombineMode
    {
        None,
        Cluster,
        Stack,
        Stack100
    }

    public enum AxisLabelFitMode
    {
        None,
        MultiLine,
        Rotate
    }
}
