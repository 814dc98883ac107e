// Stand-in for Telerik UI for WPF charting (Telerik.Windows.Controls.Chart): series as plain WPF
// controls holding their items, the bindings that read a point's values from an item, their
// labels and legend settings.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// This stub has no template or rendering, so a series draws nothing, while Telerik's series
    /// plot their data points.
    /// </summary>
    public abstract class ChartSeries : Control
    {
        protected ChartSeries()
        {
            LabelDefinitions = new Collection<ChartSeriesLabelDefinition>();
        }

        public RadChartBase Chart { get; internal set; }

        /// <summary>
        /// This is a plain property in this stub, so it cannot be a binding target, while Telerik's
        /// ChartSeries.ItemsSource is a dependency property.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        public ChartLegendSettings LegendSettings { get; set; }

        public ChartSeriesLabelConnectorsSettings LabelConnectorsSettings { get; set; }

        public Collection<ChartSeriesLabelDefinition> LabelDefinitions { get; private set; }
    }

    public abstract class CartesianSeries : ChartSeries
    {
    }

    public abstract class CategoricalSeries : CartesianSeries
    {
        public DataPointBinding ValueBinding { get; set; }

        public DataPointBinding CategoryBinding { get; set; }
    }

    public class BarSeries : CategoricalSeries
    {
    }

    public class LineSeries : CategoricalSeries
    {
    }

    public class SplineSeries : LineSeries
    {
    }

    public class AreaSeries : CategoricalSeries
    {
    }

    public class SplineAreaSeries : AreaSeries
    {
    }

    public class ScatterPointSeries : CartesianSeries
    {
        public DataPointBinding XValueBinding { get; set; }

        public DataPointBinding YValueBinding { get; set; }
    }

    public class PieSeries : ChartSeries
    {
        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register("ShowLabels", typeof(bool), typeof(PieSeries), new PropertyMetadata(false));

        public bool ShowLabels
        {
            get { return (bool)GetValue(ShowLabelsProperty); }
            set { SetValue(ShowLabelsProperty, value); }
        }

        public DataPointBinding ValueBinding { get; set; }
    }

    public abstract class ChartLegendSettings
    {
    }

    public class SeriesLegendSettings : ChartLegendSettings
    {
        public string Title { get; set; }
    }

    public class DataPointLegendSettings : ChartLegendSettings
    {
        public DataPointBinding TitleBinding { get; set; }
    }

    public class ChartSeriesLabelConnectorsSettings
    {
    }

    public class ChartSeriesLabelDefinition
    {
        public string Format { get; set; }

        public DataTemplate Template { get; set; }
    }
}
