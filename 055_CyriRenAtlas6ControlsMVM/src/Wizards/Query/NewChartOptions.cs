/*
 * Holds the editable chart style for the new-chart wizard and its two axes, and converts it to and
 * from the persisted ChartStyle and ChartAxisStyle models. FromModel builds a view model from a
 * saved style, or from defaults when there is none, and BuildModel writes the current values back,
 * storing enums as their names. Loading parses those names with Enum.TryParse and falls back to a
 * default for each one that fails. The IsShowMajorLines and IsCombineData switches are not saved:
 * they are rebuilt from MajorLines and CombineMode on load, and turning either one off resets its
 * enum to None.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Controls;

using GalaSoft.MvvmLight;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

using ChartAxisStyle = CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.ChartAxisStyle;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewChartOptions : ViewModelBase
    {
        private const string XAxis = "X-Axis";
        private const string YAxis = "Y-Axis";

        #region Constructors

        /// <summary>
        /// Defaults for a new chart: the legend is shown on the right, labels are shown on both
        /// axes and series are clustered, while MajorLines keeps the enum's default value.
        /// </summary>
        public NewChartOptions(INewChartOptionsCallback callback)
        {
            Callback = callback;
            LegendDock = Dock.Right;
            IsShowLegend = true;
            // Assigning through the property rather than the field lets the setter stamp the axis
            // with its X-Axis or Y-Axis label.
            HorizontalAxis = new ChartAxisStyleViewModel(callback)
            {
                IsShowLabels = true
            };
            VerticalAxis = new ChartAxisStyleViewModel(callback)
            {
                IsShowLabels = true
            };
            CombineMode = ChartSeriesCombineMode.Cluster;
        }

        /// <summary>
        /// The style and both of its axis styles must be non-null, since all three are
        /// dereferenced; FromModel guards only against a null style.
        /// </summary>
        private NewChartOptions(INewChartOptionsCallback callback, ChartStyle style)
        {
            Callback = callback;
            Dock legendDock;
            // A null, empty or unrecognised name fails to parse and gives the default, so a
            // missing LegendDock yields Dock.Right.
            if (!Enum.TryParse(style.LegendDock, out legendDock))
                legendDock = Dock.Right;

            ChartSeriesCombineMode combineMode;
            if (!Enum.TryParse(style.CombineMode, out combineMode))
                combineMode = ChartSeriesCombineMode.Cluster;

            // The switch states are written straight to their fields so that the IsCombineData and
            // IsShowMajorLines setters, which would reset the enums to None, do not run. For
            // example, a saved CombineMode of "None" gives false and "Cluster" gives true, while
            // an unparsable MajorLines becomes None and so gives false.
            _isCombineData = combineMode != ChartSeriesCombineMode.None;

            GridLineVisibility majorLines;
            if (!Enum.TryParse(style.MajorLines, out majorLines))
                majorLines = GridLineVisibility.None;

            _isShowMajorLines = majorLines != GridLineVisibility.None;

            IsHorizontal = style.IsHorizontal;
            ThemeName = style.ThemeName;
            IsShowLegend = style.IsShowLegend;
            LegendDock = legendDock;
            HorizontalAxis = new ChartAxisStyleViewModel(callback, style.HorizontalAxis);
            VerticalAxis = new ChartAxisStyleViewModel(callback, style.VerticalAxis);
            MajorLines = majorLines;
            CombineMode = combineMode;
        }

        #endregion

        #region Properties and Fields
        public INewChartOptionsCallback Callback { get; set; }

        /// <summary>
        /// A null style yields the same defaults as a new chart rather than an error.
        /// </summary>
        public static NewChartOptions FromModel(INewChartOptionsCallback callback, ChartStyle style)
        {
            return style != null ? new NewChartOptions(callback, style) : new NewChartOptions(callback);
        }

        public bool IsHorizontal { get; set; }

        /// <summary>
        /// Enums are stored by name so that the private constructor can parse them back; AxisLabel
        /// and the two switches are not part of the model.
        /// </summary>
        public ChartStyle BuildModel()
        {
            return new ChartStyle
            {
                ThemeName = ThemeName,
                IsShowLegend = IsShowLegend,
                LegendDock = LegendDock.ToString(),
                IsHorizontal = IsHorizontal,
                HorizontalAxis = HorizontalAxis.BuildModel(),
                VerticalAxis = VerticalAxis.BuildModel(),
                CombineMode = CombineMode.ToString(),
                MajorLines = MajorLines.ToString()
            };
        }

        private bool _isShowLegend;

        public bool IsShowLegend
        {
            get { return _isShowLegend; }
            set { Set(() => IsShowLegend, ref _isShowLegend, value); }
        }

        private string _themeName;

        public string ThemeName
        {
            // A null or empty theme is replaced by the default on read, and the replacement is
            // written to the field without a change notification, so reads return the default name
            // instead of an empty one.
            get { return string.IsNullOrEmpty(_themeName) ? _themeName = DefaultThemeName : _themeName; }
            set { Set(() => ThemeName, ref _themeName, value); }
        }

        private static string DefaultThemeName
        {
            get { return ChartPalettes.Arctic.Name; }
        }

        private Dock _legendDock;

        public Dock LegendDock
        {
            get { return _legendDock; }
            set { Set(() => LegendDock, ref _legendDock, value); }
        }

        private GridLineVisibility _majorLines;

        public GridLineVisibility MajorLines
        {
            get { return _majorLines; }
            set { Set(() => MajorLines, ref _majorLines, value); }
        }

        private ChartAxisStyleViewModel _horizontalAxis;

        public ChartAxisStyleViewModel HorizontalAxis
        {
            // A missing axis is created lazily through the field, which bypasses the setter, so
            // such an axis gets no AxisLabel.
            get { return _horizontalAxis ?? (_horizontalAxis = new ChartAxisStyleViewModel(Callback)); }
            set
            {
                Set(() => HorizontalAxis, ref _horizontalAxis, value);
                if (value != null)
                    value.AxisLabel = XAxis;
            }
        }

        private ChartAxisStyleViewModel _verticalAxis;

        public ChartAxisStyleViewModel VerticalAxis
        {
            get { return _verticalAxis ?? (_verticalAxis = new ChartAxisStyleViewModel(Callback)); }
            set
            {
                Set(() => VerticalAxis, ref _verticalAxis, value);
                if (value != null)
                    value.AxisLabel = YAxis;
            }
        }

        private ChartSeriesCombineMode _combineMode;

        public ChartSeriesCombineMode CombineMode
        {
            get { return _combineMode; }
            set { Set(() => CombineMode, ref _combineMode, value); }
        }

        

        private bool _isShowMajorLines;
        public bool IsShowMajorLines
        {
            get { return _isShowMajorLines; }
            set
            {
                // Switching off also sets MajorLines to None, so the saved model shows no
                // gridlines; switching on leaves MajorLines as it is, which may still be None.
                Set(() => IsShowMajorLines, ref _isShowMajorLines, value);
                if (!value)
                    MajorLines = GridLineVisibility.None;
            }
        }

        private bool _isCombineData;
        public bool IsCombineData
        {
            get { return _isCombineData; }
            set
            {
                // Clearing the switch sets CombineMode to None, which BuildModel then saves;
                // turning it back on does not restore the previous mode.
                Set(() => IsCombineData, ref _isCombineData, value);
                if (!value)
                    CombineMode = ChartSeriesCombineMode.None;
            }
        }
        #endregion
    }

    /// <summary>
    /// Provides binding support for a chart axis style.
    /// </summary>
    public class ChartAxisStyleViewModel : ViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Shows labels and uses the same MultiLine fit that the loading constructor falls back to.
        /// </summary>
        public ChartAxisStyleViewModel(INewChartOptionsCallback callback)
        {
            Callback = callback;
            IsShowLabels = true;
            LabelFitMode = AxisLabelFitMode.MultiLine;
        }

        /// <summary>
        /// chartAxisStyle must be non-null; an unparsable LabelFitMode falls back to MultiLine, and
        /// AxisLabel is left for the owning NewChartOptions setter to fill in.
        /// </summary>
        public ChartAxisStyleViewModel(INewChartOptionsCallback callback, ChartAxisStyle chartAxisStyle)
        {
            Callback = callback;
            LabelFormat = chartAxisStyle.LabelFormat;
            IsShowLabels = chartAxisStyle.IsShowLabels;
            Title = chartAxisStyle.Title;
            AxisLabelFitMode labelFit;
            if (!Enum.TryParse(chartAxisStyle.LabelFitMode, out labelFit))
                labelFit = AxisLabelFitMode.MultiLine;
            LabelFitMode = labelFit;
        }

        #endregion

        private INewChartOptionsCallback _callback;
        public INewChartOptionsCallback Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }

        private bool _isShowLabels;

        public bool IsShowLabels
        {
            get { return _isShowLabels; }
            set { Set(() => IsShowLabels, ref _isShowLabels, value); }
        }

        private string _title;

        /// <summary>
        /// Gets or sets the Title for this axis.
        /// </summary>
        public string Title
        {
            // Blank titles read as null, so BuildModel saves null for an empty or whitespace title
            // such as "  ".
            get { return string.IsNullOrWhiteSpace(_title) ? null : _title; }
            set { Set(() => Title, ref _title, value); }
        }

        private string _labelFormat;

        public string LabelFormat
        {
            get { return _labelFormat; }
            set { Set(() => LabelFormat, ref _labelFormat, value); }
        }

        public ChartAxisStyle BuildModel()
        {
            return new ChartAxisStyle
            {
                IsShowLabels = IsShowLabels,
                LabelFormat = LabelFormat,
                LabelFitMode = LabelFitMode.ToString(),
                Title = Title
            };
        }

        private AxisLabelFitMode _labelFitMode;

        /// <summary>
        /// Gets or sets a value indicating how the PlotArea will adjust and render the axis labels when they don't fit within the current layout.
        /// </summary>
        public AxisLabelFitMode LabelFitMode
        {
            get { return _labelFitMode; }
            set { Set(() => LabelFitMode, ref _labelFitMode, value); }
        }

        private string _axisLabel;

        /// <summary>
        /// Gets the label of the axis.
        /// </summary>
        public string AxisLabel
        {
            get { return _axisLabel; }
            set { Set(() => AxisLabel, ref _axisLabel, value); }
        }
    }
}
