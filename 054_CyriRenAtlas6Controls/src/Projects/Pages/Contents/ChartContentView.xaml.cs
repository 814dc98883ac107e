/*
 * Builds Telerik chart series from the bound chart view model and shows them in one of two charts,
 * a cartesian chart or a pie chart. Setting Chart calls RebuildSeries, which clears both charts
 * and, for each series entry, creates a scatter, bar, line, area or pie series. Each series binds
 * to data point properties by the names captured in the static constructor and is added to the
 * matching chart. Each Init method switches visibility, so the chart used by the last series
 * processed is the one shown and stored in ActiveChart. ThemeName sets one palette on both charts,
 * and chart selection is passed back to the view model together with the series it belongs to.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.Projects.Query;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    /// <summary>
    /// Interaction logic for ChartContentView.xaml
    /// </summary>
    public partial class ChartContentView : UserControl
    {
        
        /// <summary>
        /// Looked up in the constructor and used as the template of the label definition on each
        /// pie series created in InitPieBinding.
        /// </summary>
        public DataTemplate PieLabelTemplate { get; set; }

        #region ThemeName
        /// <summary>
        /// Binding paths into DataPoint items. The static constructor sets them from member
        /// expressions, so renaming a DataPoint property changes these paths with it.
        /// </summary>
        private static readonly string CategoryPropertyName;
        private static readonly string ValueXPropertyName;
        private static readonly string ValueYPropertyName;
        private static readonly string ValuePropertyName;

        /// <summary>
        /// The change callback forwards to OnSetThemeName on the instance whose value changed.
        /// </summary>
        public static readonly DependencyProperty ThemeNameProperty = DependencyProperty.Register(
            "ThemeName", typeof (string), typeof (ChartContentView), new PropertyMetadata((sender, e) => ((ChartContentView) sender).OnSetThemeName(sender, e)));

        public string ThemeName
        {
            get { return (string) GetValue(ThemeNameProperty); }
            set { SetValue(ThemeNameProperty, value); }
        }

        /// <summary>
        /// A null or empty name leaves the current palettes as they are. Otherwise the name is
        /// converted by ChartPaletteConverter, and only a result that is a ChartPalette is applied,
        /// to both charts.
        /// </summary>
        private void OnSetThemeName(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var name = e.NewValue as string;
            if(string.IsNullOrEmpty(name)) return;

            // Use the ThemeName property, e.g. to set the palette of each chart that is part of the app
            var themeConverter = new ChartPaletteConverter();
            var chartPalette = themeConverter.ConvertFrom(e.NewValue) as ChartPalette;

            if (chartPalette != null)
            {
                PieChart.Palette = chartPalette;
                CategoryChart.Palette = chartPalette;
            }
        }
        #endregion

        private Style CategoricalAxisStyle { get; set; }

        private Style CartesianAxisStyle { get; set; }

        private Style CartesianSeriesStyle { get; set; }

        private Style PieSeriesStyle { get; set; }

        /// <summary>
        /// Literal names are assigned first and then replaced by names read from expression trees
        /// over a DataPoint. The dp instance is only captured in the trees and is never evaluated.
        /// </summary>
        static ChartContentView()
        {
            CategoryPropertyName = "Category";
            ValueXPropertyName = "ValueX";
            ValueYPropertyName = "ValueY";
            ValuePropertyName = "Value";

            var dp = new DataPoint();
            // The casts make each lambda an expression tree rather than a delegate; for example ()
            // => dp.Value gives a MemberExpression whose member name is "Value".
            CategoryPropertyName = GetPropertyName((Expression<Func<object>>) (() => dp.Category));
            ValuePropertyName = GetPropertyName((Expression<Func<double>>) (() => dp.Value));
            ValueXPropertyName = GetPropertyName((Expression<Func<double>>) (() => dp.ValueX));
            ValueYPropertyName = GetPropertyName((Expression<Func<double>>) (() => dp.ValueY));
        }

        /// <summary>
        /// Styles and the template are resolved after InitializeComponent so that resources
        /// declared in the XAML are available. WPF FindResource throws when a key is not found.
        /// </summary>
        public ChartContentView()
        {
            InitializeComponent();

            CartesianAxisStyle = FindResource("CartesianAxisStyle") as Style;
            CartesianSeriesStyle = FindResource("CartesianSeriesStyle") as Style;
            PieSeriesStyle = FindResource("PieSeriesStyle") as Style;
            PieLabelTemplate = FindResource("PieLabelTemplate") as DataTemplate;
            CategoricalAxisStyle = FindResource("CategoricalAxisStyle") as Style;
        }

        #region Chart
        /// <summary>
        /// Identifies the Chart dependency property. 
        /// </summary>
        public static readonly DependencyProperty ChartProperty = DependencyProperty.Register(
            "Chart",
            typeof (ChartContentViewModel),
            typeof (ChartContentView),
            new PropertyMetadata((sender, e) => ((ChartContentView) sender).OnChartChanged(sender, e)));

        /// <summary>
        /// Chart
        /// </summary>
        public ChartContentViewModel Chart
        {
            get { return (ChartContentViewModel) GetValue(ChartProperty); }
            set { SetValue(ChartProperty, value); }
        }

        /// <summary>
        /// Any new value triggers a rebuild. A null value returns early in RebuildSeries, so the
        /// series already drawn stay in place.
        /// </summary>
        private void OnChartChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RebuildSeries();
        }
        #endregion

        /// <summary>
        /// Returns without clearing anything when Chart or its Data is null. Otherwise both charts
        /// are emptied even if SeriesData is null. An unknown series type throws
        /// ArgumentOutOfRangeException after any earlier series have already been added.
        /// </summary>
        private void RebuildSeries()
        {
            if (Chart == null || Chart.Data == null) return;

            var dataCollection = Chart.Data.SeriesData;

            CategoryChart.Series.Clear();
            PieChart.Series.Clear();
            if (dataCollection != null)
            {
                foreach (var seriesData in dataCollection)
                {
                    var series = seriesData.Series;
                    // The series label becomes the legend title for scatter and categorical
                    // series; pie series build their legend per data point instead.
                    var legendSettings = new SeriesLegendSettings { Title = seriesData.Label };

                    switch (series.Type)
                    {
                        case SeriesType.Scatter:
                            var scatterSeriesView = new ScatterPointSeries
                                {
                                    LegendSettings = legendSettings,
                                    Style = CartesianSeriesStyle
                                };
                            InitScatterBinding(seriesData, scatterSeriesView);
                            break;
                        case SeriesType.Bar:
                        case SeriesType.Line:
                        case SeriesType.Area:
                            CategoricalSeries categoricalSeriesView;
                            // Repeats the outer cases to choose the concrete view class, with
                            // UseSpline picking the spline variant for line and area.
                            switch (series.Type)
                            {
                                case SeriesType.Bar:
                                    {
                                        categoricalSeriesView = new BarSeries()
                                            {
                                                LegendSettings = legendSettings
                                            };
                                    }
                                    break;
                                case SeriesType.Line:
                                    if (!seriesData.Series.UseSpline)
                                        categoricalSeriesView = new LineSeries
                                            {
                                                LegendSettings = legendSettings
                                            };
                                    else
                                        categoricalSeriesView = new SplineSeries()
                                            {
                                                LegendSettings = legendSettings
                                            };
                                    break;
                                case SeriesType.Area:
                                    if (!seriesData.Series.UseSpline)
                                        categoricalSeriesView = new AreaSeries()
                                            {
                                                LegendSettings = legendSettings
                                            };
                                    else
                                        categoricalSeriesView = new SplineAreaSeries()
                                            {
                                                LegendSettings = legendSettings
                                            };
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }

                            // The format is taken from the vertical axis style, so series labels
                            // use the same number format as that axis.
                            var labelFormat = GetValueAxisLabelFormat();
                            categoricalSeriesView.LabelConnectorsSettings = new ChartSeriesLabelConnectorsSettings();
                            categoricalSeriesView.LabelDefinitions.Add(new ChartSeriesLabelDefinition()
                                {
                                    Format = labelFormat
                                });
                            // Making the Series the DataContext lets OnChartSelectionChanged
                            // recover the Series from a selected point's presenter.
                            categoricalSeriesView.DataContext = series;
                            InitCategoricalBinding(seriesData, categoricalSeriesView);
                            categoricalSeriesView.Style = CartesianSeriesStyle;
                            break;
                        case SeriesType.Pie:
                            var pieSeriesView = new PieSeries2();
                            // The binding path is the name of the ShowLabel property, resolved
                            // against the DataContext set on the next line, so ShowLabels follows
                            // series.ShowLabel.
                            pieSeriesView.SetBinding(PieSeries2.ShowLabelsProperty, new Binding(GetPropertyName((Expression<Func<bool>>) (() => series.ShowLabel))));
                            pieSeriesView.DataContext = series;
                            // Gives each slice its own legend entry, titled from the data point's
                            // category.
                            pieSeriesView.LegendSettings = new DataPointLegendSettings()
                                {
                                    TitleBinding = new PropertyNameDataPointBinding(CategoryPropertyName)
                                };
                            InitPieBinding(seriesData, pieSeriesView);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        /// <summary>
        /// Example: LabelFormat "N2" has no braces and becomes "{0:N2}". "{0:P}" is kept as it is.
        /// A missing style or an empty format gives "{0}".
        /// </summary>
        private string GetValueAxisLabelFormat()
        {
            var format = "{0}";
            if (Chart != null
                && Chart.ChartStyle != null
                && Chart.ChartStyle.VerticalAxis != null
                && !string.IsNullOrEmpty(Chart.ChartStyle.VerticalAxis.LabelFormat))
            {
                format = Chart.ChartStyle.VerticalAxis.LabelFormat;

                // There seems to be different format for series label and axis label
                if(!format.Contains("{") || !format.Contains("}"))
                {
                    // The doubled braces are escapes in string.Format and produce literal braces
                    // around the format.
                    format = string.Format("{{0:{0}}}", format);
                }
            }

            return format;
        }

        /// <summary>
        /// Requires Chart and its ChartStyle to be non-null. When IsHorizontal is set, the two axis
        /// objects trade places, but each still takes its DataContext from the style it was created
        /// for, for example a category axis shown vertically keeps the HorizontalAxis settings.
        /// </summary>
        private void UpdateAxis(CartesianAxis horizontal, CartesianAxis vertical)
        {
            var style = Chart.ChartStyle;
            
            if (style.IsHorizontal)
            {
                CategoryChart.HorizontalAxis = vertical;
                CategoryChart.VerticalAxis = horizontal;
            }
            else
            {
                CategoryChart.HorizontalAxis = horizontal;
                CategoryChart.VerticalAxis = vertical;
            }

            ApplyAxisStyle(horizontal, style.HorizontalAxis);
            ApplyAxisStyle(vertical, style.VerticalAxis);

        }
        
        /// <summary>
        /// Reassigns the DataContext so the axis style's bindings resolve against the axis view
        /// model; the create methods have already set it.
        /// </summary>
        private static void ApplyAxisStyle(CartesianAxis axis, ChartAxisStyleViewModel axisStyle)
        {
            axis.DataContext = axisStyle;
        }

        /// <summary>
        /// Each categorical series creates new axes and replaces the chart's current ones, so the
        /// axes of the last series added remain.
        /// </summary>
        private void InitCategoricalBinding(SeriesData seriesData, CategoricalSeries seriesView)
        {
            seriesView.ValueBinding = new PropertyNameDataPointBinding(ValuePropertyName);
            seriesView.CategoryBinding = new PropertyNameDataPointBinding(CategoryPropertyName);

            ActivateCartesianChart();

            var style = Chart.ChartStyle;
            var horizontal = CreateCategoricalAxis(style.HorizontalAxis);
            var vertical = CreateLinearAxis(style.VerticalAxis);

            UpdateAxis(horizontal, vertical);
            seriesView.ItemsSource = seriesData.Data;
            CategoryChart.Series.Add(seriesView);
        }

        /// <summary>
        /// Both axes are linear, because scatter points bind numeric X and Y values instead of a
        /// category.
        /// </summary>
        private void InitScatterBinding(CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.SeriesData seriesData, ScatterPointSeries seriesView)
        {
            seriesView.XValueBinding = new PropertyNameDataPointBinding(ValueXPropertyName);
            seriesView.YValueBinding = new PropertyNameDataPointBinding(ValueYPropertyName);

            ActivateCartesianChart();

            // Reads Chart.ChartStyle without a null check, so a style must be present before
            // scatter data arrives.
            var style = Chart.ChartStyle;
            
            UpdateAxis(CreateLinearAxis(style.HorizontalAxis), CreateLinearAxis(style.VerticalAxis));
            seriesView.ItemsSource = seriesData.Data;

            CategoryChart.Series.Add(seriesView);
        }

        /// <summary>
        /// Typed as PieSeries, but RebuildSeries always passes a PieSeries2. Label connectors are
        /// set together with a label definition that uses the template loaded in the constructor.
        /// </summary>
        private void InitPieBinding(CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.SeriesData seriesData, PieSeries seriesView)
        {
            seriesView.ValueBinding = new PropertyNameDataPointBinding(ValuePropertyName);
            seriesView.ItemsSource = seriesData.Data;
            seriesView.LabelConnectorsSettings = new ChartSeriesLabelConnectorsSettings();
            seriesView.LabelDefinitions.Add(new ChartSeriesLabelDefinition()
                {
                    Template = PieLabelTemplate
                });

            ActivatePieChart();

            PieChart.Series.Add(seriesView);
        }

        /// <summary>
        /// Sets the cartesian chart as ActiveChart and collapses the pie chart, so only one chart
        /// is visible at a time.
        /// </summary>
        private void ActivateCartesianChart()
        {
            ActiveChart = CategoryChart;
            CategoryChart.Visibility = Visibility.Visible;
            PieChart.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The pie counterpart of ActivateCartesianChart; whichever of the two runs last decides
        /// the visible chart.
        /// </summary>
        private void ActivatePieChart()
        {
            ActiveChart = PieChart;
            CategoryChart.Visibility = Visibility.Collapsed;
            PieChart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Draws tick marks with zero thickness and binds the axis style through the DataContext.
        /// </summary>
        private LinearAxis CreateLinearAxis(ChartAxisStyleViewModel axisStyle)
        {
            var axis = new LinearAxis()
                {
                    Style = CartesianAxisStyle,
                    TickThickness = 0
            };
            axis.DataContext = axisStyle;
            

            return axis;            
        }

        #region ActiveChart
        /// <summary>
        /// Identifies the ActiveChart dependency property. 
        /// </summary>
        public static readonly DependencyProperty ActiveChartProperty = DependencyProperty.Register(
            "ActiveChart",
            typeof (RadChartBase),
            typeof (ChartContentView),
            new PropertyMetadata());

        /// <summary>
        /// Currently active chart
        /// </summary>
        public RadChartBase ActiveChart
        {
            get { return (RadChartBase) GetValue(ActiveChartProperty); }
            set { SetValue(ActiveChartProperty, value); }
        }
        #endregion

        /// <summary>
        /// Creates the category axis for bar, line and area series, with the CategoricalAxisStyle
        /// resource and the given axis view model as DataContext.
        /// </summary>
        private CategoricalAxis CreateCategoricalAxis(ChartAxisStyleViewModel axisStyle)
        {
            var axis = new CategoricalAxis()
                {
                    Style = CategoricalAxisStyle,
                    DataContext = axisStyle
                };
            return axis;
        }

        /// <summary>
        /// Returns the member name of a lambda body such as () =&gt; dp.Value. A body that is not a
        /// member access causes a NullReferenceException.
        /// </summary>
        private static string GetPropertyName<T>(Expression<Func<T>> exp)
        {
            return (exp.Body as MemberExpression).Member.Name;
        }

        /// <summary>
        /// The series is taken from the first newly selected point only. If no points were added,
        /// the view model gets a null series and an empty list. Any data item that is not a
        /// DataPoint makes Cast throw InvalidCastException.
        /// </summary>
        private void OnChartSelectionChanged(object sender, ChartSelectionChangedEventArgs e)
        {
            Series series = null;
            if (e.AddedPoints.Any())
            {
                var presenter = e.AddedPoints[0].Presenter as ChartSeries;
                if (presenter != null)
                {
                    series = presenter.DataContext as Series;
                }
            }
            Chart.SetSelection(series, e.AddedPoints.Select(d => d.DataItem).Cast<DataPoint>().ToList());
        }
    }

    /// <summary>
    /// A pie series that ignores mouse-leave events until it is attached to a parent chart.
    /// </summary>
    public class PieSeries2 : PieSeries
    {
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (Chart == null)
            {
                // The parent chart can be null while loading component.
                return;
            }
            base.OnMouseLeave(e);
        }
    }
}
