/*
 * Turns a query result, or a stored chart model, into a view model that pairs chart series data
 * with an editable style, and turns it back into a model. Create and FromModel are the entry
 * points: BuildChartData and BuildStyle do the conversion, and ToModel reverses it, with the title
 * kept in the inherited Id. SetSelection records the clicked point and notifies the content
 * container.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Query;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class ChartContentViewModel : ContentViewModelBase
    {
        public ChartContentViewModel(ChartContentData data, ChartStyleViewModel style)
        {
            Data = data;
            ChartStyle = style;
        }

        public ChartContentData Data { get; set; }

        /// <summary>
        /// Builds one SeriesData per series of the chart, in the chart's series order, each from
        /// the same query and result. A chart with no series gives empty data.
        /// </summary>
        public static ChartContentData BuildChartData(IUnionQuery query, IQueryResult result, ChartPresentation chart)
        {
            var chartData = new ChartContentData();
            var data = new List<SeriesData>();
            foreach (var s in chart.Series)
            {
                var seriesData = ChartTypeOperations.BuildSeriesData(chart, s, query, result);
                data.Add(seriesData);
            }
            chartData.SeriesData.AddRange(data);
            return chartData;
        }

        public ChartStyleViewModel ChartStyle { get; set; }
        public ChartSelection Selection { get; set; }

        public static ChartStyleViewModel BuildStyle(ChartStyle chartStyle)
        {
            return ChartStyleViewModel.FromModel(chartStyle);
        }

        /// <summary>
        /// When there is no result yet (null), the data stays empty but the style is still built,
        /// so query.Chart must be present in both cases.
        /// </summary>
        public static ChartContentViewModel Create(ClientQuery query, IQueryResult result)
        {
            ChartContentData chartData;
            if (result != null)
            {
                chartData = BuildChartData(query.UnionQuery, result, query.Chart);
            }
            else
            {
                chartData = new ChartContentData();
            }
            return new ChartContentViewModel(chartData, BuildStyle(query.Chart.Style));
        }

        /// <summary>
        /// Stores the title in Id and returns this, so the call can be chained after Create.
        /// </summary>
        public ChartContentViewModel SetTitle(string title)
        {
            Id = title;
            return this;
        }

        public CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ChartContent ToModel()
        {
            // A missing style view model is saved as a default ChartStyle, so the model never
            // carries a null style.
            ChartStyle chartStyle;
            if (ChartStyle != null)
            {
                chartStyle = ChartStyle.BuildModel();
            }
            else
            {
                chartStyle = new ChartStyle();
            }
            return new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ChartContent
            {
                Title = Id,
                Data = Data,
                ChartStyle = chartStyle
            };
        }

        public static ChartContentViewModel FromModel(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ChartContent chart)
        {
            return new ChartContentViewModel(chart.Data, BuildStyle(chart.ChartStyle)) { Id = chart.Title };
        }

        /// <summary>
        /// selection must be non-null. Each point overwrites Selection, so with two points only the
        /// second is kept. The category name is the X-axis column name of the series, or empty when
        /// series is null. An empty list clears Selection. The change message is sent in both
        /// cases.
        /// </summary>
        public void SetSelection(Series series, IList<DataPoint> selection)
        {
            if (selection.Any())
            {
                foreach (var o in selection)
                {
                    var seriesName = (series != null) ? series.XAxisColumn.Name : string.Empty;
                    Selection = new ChartSelection { Series = series, CategoryName = seriesName, Data = o };    
                }
            }
            else
            {
                Selection = null;
            }
            Handle(new ContentSelectionChangedMessage(this));
        }
    }

    public class ChartSelection
    {
        public Series Series { get; set; }
        public string CategoryName { get; set; }
        public DataPoint Data { get; set; }
    }
}
