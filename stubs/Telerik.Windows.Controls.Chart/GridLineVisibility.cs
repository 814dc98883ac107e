// Stand-in for Telerik UI for WPF charting (Telerik.Windows.Controls.Chart): which grid lines a
// cartesian chart draws.
using System;

namespace Telerik.Windows.Controls.ChartView
{
    [Flags]
    public enum GridLineVisibility
    {
        None = 0,
        X = 1,
        Y = 2,
        XY = X | Y
    }
}
