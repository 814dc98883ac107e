/*
 * Holds chart styling for one output field: label and spline flags, the series type, and the
 * series types it may switch to. SupportedTypes is rebuilt from
 * ChartOperations2.SupportedSeriesTypeConversion in the constructor and again whenever SeriesType
 * changes. CanShowLabels and CanUseSpline are derived from SeriesType and have no backing state.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class ChartFieldStyle : ViewModelBase
    {
        public ChartFieldStyle()
        {
            // Built from the enum's default SeriesType, since no series type has been assigned
            // yet.
            SupportedTypes = new ObservableCollection2<SeriesType>(ChartOperations2.SupportedSeriesTypeConversion(SeriesType));
        }

        private bool _showLabel;
        public bool ShowLabel
        {
            get { return _showLabel; }
            set { Set(() => ShowLabel, ref _showLabel, value); }
        }

        private bool _isUseSpline;
        public bool IsUseSpline
        {
            get { return _isUseSpline; }
            set { Set(() => IsUseSpline, ref _isUseSpline, value); }
        }

        /// <summary>
        /// This property is whether or not the parent supports changing the SeriesType.
        /// </summary>
        public bool CanChangeType { get; set; }

        private SeriesType _seriesType;
        public SeriesType SeriesType
        {
            get { return _seriesType; }
            set
            {
                if (Set(() => SeriesType, ref _seriesType, value))
                {
                    SupportedTypes = new ObservableCollection2<SeriesType>(ChartOperations2.SupportedSeriesTypeConversion(SeriesType));
                    // An empty property name tells bindings that every property changed, so
                    // CanShowLabels and CanUseSpline, which have no setters of their own, are
                    // re-read after a type change.
                    RaisePropertyChanged(string.Empty);
                }
            }
        }

        private ObservableCollection2<SeriesType> _supportedTypes;

        public ObservableCollection2<SeriesType> SupportedTypes
        {
            get { return _supportedTypes; }
            set { Set(() => SupportedTypes, ref _supportedTypes, value); }
        }
  
        /// <summary>
        /// Labels are offered only for Area, Column, Line and Pareto series; spline smoothing below
        /// is offered only for Line and Area.
        /// </summary>
        public bool CanShowLabels
        {
            get
            {
                switch (SeriesType)
                {
                    case SeriesType.Area:
                    case SeriesType.Column:
                    case SeriesType.Line:
                    case SeriesType.Pareto:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool CanUseSpline
        {
            get
            {
                switch (SeriesType)
                {
                    case SeriesType.Line:
                    case SeriesType.Area:
                        return true;
                    default:
                        return false;
                }
            }
        }

    }
}
