// Stands in for Telerik UI for WPF's ChartPalette and ChartPalettes (Telerik.Windows.Controls.Chart):
// the built-in named palettes; callers read a palette's Name.
namespace Telerik.Windows.Controls.ChartView
{
    public class ChartPalette
    {
        public string Name { get; set; }
    }

    public static class ChartPalettes
    {
        public static ChartPalette Arctic { get; } = new ChartPalette { Name = "Arctic" };
    }
}
