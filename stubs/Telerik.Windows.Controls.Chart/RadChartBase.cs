// Stand-in for Telerik UI for WPF charting (Telerik.Windows.Controls.Chart): a chart, a plain WPF
// control holding its series, axes, palette and behaviours.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    public abstract class RadChartBase : Control
    {
        protected RadChartBase()
        {
            Behaviors = new Collection<ChartBehavior>();
        }

        /// <summary>
        /// This is a plain property in this stub, so XAML cannot bind it, while Telerik's Palette
        /// is a dependency property.
        /// </summary>
        public ChartPalette Palette { get; set; }

        public Collection<ChartBehavior> Behaviors { get; private set; }
    }

    public class PresenterCollection<T> : ObservableCollection<T> where T : ChartSeries
    {
        private readonly RadChartBase _chart;

        public PresenterCollection(RadChartBase chart)
        {
            _chart = chart;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (T series in e.OldItems)
                    series.Chart = null;
            if (e.NewItems != null)
                foreach (T series in e.NewItems)
                    series.Chart = _chart;
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            foreach (var series in this)
                series.Chart = null;
            base.ClearItems();
        }
    }

    public class RadCartesianChart : RadChartBase
    {
        public RadCartesianChart()
        {
            Series = new PresenterCollection<CartesianSeries>(this);
        }

        public PresenterCollection<CartesianSeries> Series { get; private set; }

        public CartesianAxis HorizontalAxis { get; set; }

        public CartesianAxis VerticalAxis { get; set; }
    }

    public class RadPieChart : RadChartBase
    {
        public RadPieChart()
        {
            Series = new PresenterCollection<PieSeries>(this);
        }

        public PresenterCollection<PieSeries> Series { get; private set; }
    }
}
