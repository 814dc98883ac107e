/*
 * Chart style and axis style settings, converted between the stored ChartStyle and ChartAxisStyle
 * models, which keep enum settings as strings, and bindable properties typed with Telerik and WPF
 * enums. Loading parses each string and substitutes a default when parsing fails. BuildModel
 * writes the enums back with ToString, so a value that parsed is saved again under its enum name.
 * Missing theme names and axis objects are filled in by the getters, so a built model always has a
 * theme and both axes.
 */
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Query
{
    public class ChartStyleViewModel : ViewModelBase
    {
        private bool _isShowLegend;
        private string _themeName;
        private Dock _legendDock;
        /// <summary>
        /// IsHorizontal is a plain auto-property and, unlike the other settings, raises no change
        /// notification.
        /// </summary>
        public bool IsHorizontal { get; set; }
        private GridLineVisibility _majorLines;
        private ChartAxisStyleViewModel _horizontalAxis;
        private ChartAxisStyleViewModel _verticalAxis;
        private ChartSeriesCombineMode _combineMode;

        /// <summary>
        /// A null style gives the same defaults as the parameterless constructor instead of
        /// failing.
        /// </summary>
        public static ChartStyleViewModel FromModel(ChartStyle style)
        {
            if (style != null)
            {
                return new ChartStyleViewModel(style);
            }
            return new ChartStyleViewModel();
        }
        public ChartStyleViewModel()
        {
            // MajorLines is not set here and keeps the enum's default value.
            LegendDock = Dock.Right;
            IsShowLegend = true;
            HorizontalAxis = new ChartAxisStyleViewModel() { IsShowLabels = true };
            VerticalAxis = new ChartAxisStyleViewModel() { IsShowLabels = true };
            CombineMode = ChartSeriesCombineMode.Cluster;
        }

        private ChartStyleViewModel(ChartStyle style)
        {
            // Enum.TryParse here is case-sensitive and fails on null or unknown text. For example,
            // a stored LegendDock of "Left" gives Dock.Left, while "left", "sideways" or null fall
            // back to Dock.Right. Combine mode falls back to Cluster and major lines to None in
            // the same way.
            Dock dock;
            if (!Dock.TryParse(style.LegendDock, out dock))
            {
                dock = Dock.Right;
            }
            ChartSeriesCombineMode combineMode;
            if (!ChartSeriesCombineMode.TryParse(style.CombineMode, out combineMode))
            {
                combineMode = ChartSeriesCombineMode.Cluster;
            }
            GridLineVisibility majorLines;
            if (!GridLineVisibility.TryParse(style.MajorLines, out majorLines))
            {
                majorLines = GridLineVisibility.None;
            }
            IsHorizontal = style.IsHorizontal;
            ThemeName = style.ThemeName;
            IsShowLegend = style.IsShowLegend;
            LegendDock = dock;
            // Both axis models go straight to the axis constructor, which reads their fields, so
            // the style must carry a horizontal and a vertical axis.
            HorizontalAxis = new ChartAxisStyleViewModel(style.HorizontalAxis);
            VerticalAxis = new ChartAxisStyleViewModel(style.VerticalAxis);
            MajorLines = majorLines;
            CombineMode = combineMode;
        }

        /// <summary>
        /// Theme and axes are read through their getters, so a missing theme becomes the default
        /// palette name and missing axes become default axis models in the built style.
        /// </summary>
        public ChartStyle BuildModel()
        {
            return new ChartStyle()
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

        public bool IsShowLegend
        {
            get { return _isShowLegend; }
            set { Set(() => IsShowLegend, ref _isShowLegend, value); }
        }

        public string ThemeName
        {
            get
            {
                if (string.IsNullOrEmpty(_themeName))
                {
                    // An empty or null theme is replaced with the Arctic palette name and stored
                    // in the field without a change notification. So the first read after setting
                    // "" returns the Arctic name.
                    return _themeName = DefaultThemeName;
                }
                return _themeName;
            }
            set { Set(() => ThemeName, ref _themeName, value); }
        }

        private static string DefaultThemeName
        {
            get { return ChartPalettes.Arctic.Name; }
        }

        public Dock LegendDock
        {
            get { return _legendDock; }
            set { Set(() => LegendDock, ref _legendDock, value); }
        }

        public GridLineVisibility MajorLines
        {
            get { return _majorLines; }
            set { Set(() => MajorLines, ref _majorLines, value); }
        }

        public ChartAxisStyleViewModel HorizontalAxis
        {
            // If no axis has been set, one is created on first read and kept, without a change
            // notification.
            get { return _horizontalAxis ?? (_horizontalAxis = new ChartAxisStyleViewModel()); }
            set { Set(() => HorizontalAxis, ref _horizontalAxis, value); }
        }

        public ChartAxisStyleViewModel VerticalAxis
        {
            get { return _verticalAxis ?? (_verticalAxis = new ChartAxisStyleViewModel()); }
            set { Set(() => VerticalAxis, ref _verticalAxis, value); }
        }

        public ChartSeriesCombineMode CombineMode
        {
            get { return _combineMode; }
            set { Set(() => CombineMode, ref _combineMode, value); }
        }
    }

    /// <summary>
    /// Style settings for one chart axis; a newly created axis shows labels and fits them with
    /// MultiLine.
    /// </summary>
    public class ChartAxisStyleViewModel : ViewModelBase
    {
        private string _labelFormat;
        private string _title;
        private bool _isShowLabels;
        private AxisLabelFitMode _labelFitMode;

        public ChartAxisStyleViewModel()
        {
            IsShowLabels = true;
            LabelFitMode = AxisLabelFitMode.MultiLine;
        }

        /// <summary>
        /// IsShowLabels, Title and LabelFormat are copied as stored. Only the label fit mode is
        /// parsed, falling back to MultiLine when the text is null or not an AxisLabelFitMode name.
        /// </summary>
        public ChartAxisStyleViewModel(ChartAxisStyle chartAxisStyle)
        {
            LabelFormat = chartAxisStyle.LabelFormat;
            IsShowLabels = chartAxisStyle.IsShowLabels;
            Title = chartAxisStyle.Title;
            AxisLabelFitMode labelFitMode;
            if (!AxisLabelFitMode.TryParse(chartAxisStyle.LabelFitMode, out labelFitMode))
            {
                labelFitMode = AxisLabelFitMode.MultiLine;
            }
            LabelFitMode = labelFitMode;
        }

        public bool IsShowLabels
        {
            get { return _isShowLabels; }
            set { Set(() => IsShowLabels, ref _isShowLabels, value); }
        }

        public string Title
        {
            get
            {
                // Empty or whitespace-only titles read as null, for example a stored title of "  "
                // reads as null.
                if (!string.IsNullOrWhiteSpace(_title))
                {
                    return _title;
                }
                return null;
            }
            set { Set(() => Title, ref _title, value); }
        }

        public string LabelFormat
        {
            get { return _labelFormat; }
            set { Set(() => LabelFormat, ref _labelFormat, value); }
        }

        public ChartAxisStyle BuildModel()
        {
            // Title is read through its getter, so a blank title is saved as null rather than as
            // whitespace.
            return new ChartAxisStyle()
            {
                IsShowLabels = IsShowLabels,
                LabelFormat = LabelFormat,
                LabelFitMode = LabelFitMode.ToString(),
                Title = Title
            };
        }

        public AxisLabelFitMode LabelFitMode
        {
            get { return _labelFitMode; }
            set { Set(() => LabelFitMode, ref _labelFitMode, value); }
        }
    }

}
