// Stand-in for Telerik UI for WPF charting (Telerik.Windows.Controls.Chart): chart axes as plain
// WPF controls.
using System.Windows.Controls;

namespace Telerik.Windows.Controls.ChartView
{
    public abstract class Axis : Control
    {
    }

    public abstract class CartesianAxis : Axis
    {
    }

    public class LinearAxis : CartesianAxis
    {
        public double TickThickness { get; set; }
    }

    public class CategoricalAxis : CartesianAxis
    {
    }
}
