// Stand-in for Telerik UI for WPF sparklines (Telerik.Windows.Controls.DataVisualization): the
// sparkline kinds as plain WPF controls holding the brushes they draw with.
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.Sparklines;

namespace Telerik.Windows.Controls.Sparklines
{
    public abstract class RadSparklineBase : Control
    {
    }

    public abstract class RadIndicatedSparklineBase : RadSparklineBase
    {
        public Brush NegativePointBrush { get; set; }

        public Brush LastPointBrush { get; set; }
    }

    public abstract class RadItemDrawnSparklineBase : RadSparklineBase
    {
        public Brush ItemFill { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadLinearSparkline : RadIndicatedSparklineBase
    {
        public Brush LineStroke { get; set; }
    }

    public class RadAreaSparkline : RadIndicatedSparklineBase
    {
        public Brush PositiveAreaFill { get; set; }

        public Brush PositiveAreaStroke { get; set; }

        public Brush NegativeAreaFill { get; set; }

        public Brush NegativeAreaStroke { get; set; }
    }
}
