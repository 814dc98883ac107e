/*
 * View model for the new-chart step of the query wizard: it holds the fields placed on the x and y
 * axes, the chosen chart presentation type, and a NewChartOptions style object that receives this
 * instance as its callback. Changing ChartType re-raises change notifications for SeriesType and
 * the four Can/Has flags, which are all computed from ChartType on each read.
 */
using System.Collections.ObjectModel;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewChart : NewPresentationBase, INewChartOptionsCallback
    {
        #region Properties and Fields

        /// <summary>
        /// Both collections are created once and exposed without setters, so bindings keep the same
        /// instances and callers add and remove items rather than replacing the collections.
        /// </summary>
        private readonly ObservableCollection<IOutputField> _xAxisColumns = new ObservableCollection<IOutputField>();
        private readonly ObservableCollection<IOutputField> _yAxisColumns = new ObservableCollection<IOutputField>();

        public ObservableCollection<IOutputField> XAxisColumns
        {
            get { return _xAxisColumns; }
        }

        public ObservableCollection<IOutputField> YAxisColumns
        {
            get { return _yAxisColumns; }
        }

        QueryPresentationType _chartType;

        public QueryPresentationType ChartType
        {
            get { return _chartType; }
            set
            {
                // The derived properties below have no backing fields, so they are raised here
                // after the new value is stored; without these calls, bound controls would keep
                // showing the flags of the previous chart type.
                Set(() => ChartType, ref _chartType, value);
                RaisePropertyChanged(() => SeriesType);
                RaisePropertyChanged(() => CanCombineData);
                RaisePropertyChanged(() => CanShowMajorLines);
                RaisePropertyChanged(() => CanUseSpline);
                RaisePropertyChanged(() => HasAxisStyleOptions);
            }
        }

        public SeriesType SeriesType
        {
            // Converted on each read; throws if ChartType holds a presentation type other than the
            // five charts.
            get { return ChartOperations2.GetSeriesType(ChartType); }
        }

        public NewChartOptions ChartStyle { get; set; }

        #endregion

        public NewChart()
        {
            ChartStyle = new NewChartOptions(this);
        }

        /// <summary>
        /// Fields on the x axis may not change their series type while y-axis fields may; the
        /// collections are not observed here, so this has to be called again after fields are moved
        /// between them.
        /// </summary>
        public void UpdateColumns()
        {
            foreach (var xColumn in XAxisColumns)
            {
                xColumn.StyleProperties.ChartStyle.CanChangeType = false;
            }
            foreach (var yColumn in YAxisColumns)
            {
                yColumn.StyleProperties.ChartStyle.CanChangeType = true;
            }
        }

        #region Configuration Helpers

        public bool CanCombineData
        {
            get
            {
                // Bar, line and area allow series to be combined; pie and scatter do not, and
                // neither does any non-chart value.
                switch (ChartType)
                {
                    case QueryPresentationType.ChartBar:
                    case QueryPresentationType.ChartLine:
                    case QueryPresentationType.ChartArea:
                        return true;
                    case QueryPresentationType.ChartPie:
                    case QueryPresentationType.ChartScatter:
                        return false;
                    default:
                        return false;
                }
            }
        }

        public bool CanShowMajorLines
        {
            get
            {
                // Among the five charts only pie lacks gridlines; HasAxisStyleOptions below uses
                // the same table.
                switch (ChartType)
                {
                    case QueryPresentationType.ChartBar:
                    case QueryPresentationType.ChartLine:
                    case QueryPresentationType.ChartArea:
                    case QueryPresentationType.ChartScatter:
                        return true;
                    case QueryPresentationType.ChartPie:
                        return false;
                    default:
                        return false;
                }
            }
        }

        public bool CanUseSpline
        {
            get
            {
                // Spline smoothing applies only to line and area, so ChartBar, for example, gives
                // false.
                switch (ChartType)
                {
                    case QueryPresentationType.ChartLine:
                    case QueryPresentationType.ChartArea:
                        return true;
                    case QueryPresentationType.ChartBar:
                    case QueryPresentationType.ChartPie:
                    case QueryPresentationType.ChartScatter:
                        return false;
                    default:
                        return false;
                }
            }
        }

        public bool HasAxisStyleOptions
        {
            get
            {
                switch (ChartType)
                {
                    case QueryPresentationType.ChartBar:
                    case QueryPresentationType.ChartLine:
                    case QueryPresentationType.ChartArea:
                    case QueryPresentationType.ChartScatter:
                        return true;
                    case QueryPresentationType.ChartPie:
                        return false;
                    default:
                        return false;
                }
            }
        }
        #endregion
    }
}
