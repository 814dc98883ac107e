/*
 * Data-contract model of a chart. ChartPresentation holds a chart type, a lazily created
 * ChartStyle and a list of Series, and each Series names its X and Y columns and its own context
 * dataviews. ChartContentData carries the plotted values as SeriesData lists of DataPoint, and
 * ChartStyle owns one ChartAxisStyle per axis. Several collections are serialized through private
 * fields and exposed either read-only or through getters that recreate them when null, since
 * data-contract deserialization does not run field initializers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class ChartContentData
    {
        /// <summary>
        /// Serialized through the field because the SeriesData property has no setter; callers add
        /// to this list rather than replace it.
        /// </summary>
        [DataMember]
        private readonly List<SeriesData> _seriesData = new List<SeriesData>(); 

        public List<SeriesData> SeriesData { get { return _seriesData; } }
    }

    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class SeriesData
    {
        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public Series Series { get; set; }

        [DataMember]
        public List<DataPoint> Data { get; set; }
    }

    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class DataPoint
    {
        [DataMember]
        public object Category { get; set; }

        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public double ValueX { get; set; }

        [DataMember]
        public double ValueY { get; set; }
    }



    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class ChartPresentation : IPresentation
    {
        [DataMember]
        private ChartStyle _style;

        [DataMember]
        private readonly List<Series> _series = new List<Series>();

        public ChartStyle Style
        {
            // Created on first read when null, which also covers instances deserialized without a
            // stored style.
            get { return _style ?? (_style = new ChartStyle()); }
            set { _style = value; }
        }

        public List<Series> Series
        {
            // There is no setter, so outside deserialization the list is edited in place.
            get { return _series; }
        }

        [DataMember]
        public SeriesType Type { get; set; }
    }






    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class Series
    {
        [DataMember]
        private List<Dataview> _contextQueries;
        

        [DataMember]
        public SeriesType Type { get; set; }

        [DataMember]
        public Column XAxisColumn { get; set; }

        [DataMember]
        public Column YAxisColumn { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public bool ShowLabel { get; set; }

        [DataMember]
        public bool UseSpline { get; set; }

        public List<Dataview> ContextQueries
        {
            // Recreated when null so callers can add dataviews directly; the setter accepts any
            // list, including null.
            get { return _contextQueries ?? (_contextQueries = new List<Dataview>()); }
            set { _contextQueries = value; }
        }
    }

    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class ChartStyle
    {
        /// <summary>
        /// The backing fields are not data members; the axes are serialized through the
        /// HorizontalAxis and VerticalAxis properties. Serializing therefore calls those getters
        /// and writes a default axis style even when none was set.
        /// </summary>
        private ChartAxisStyle _horizontalAxis;
        private ChartAxisStyle _verticalAxis;

        [DataMember]
        public string ThemeName { get; set; }

        [DataMember]
        public bool IsShowLegend { get; set; }

        [DataMember]
        public bool IsHorizontal { get; set; }

        [DataMember]
        public string LegendDock { get; set; }

        [DataMember]
        public string MajorLines { get; set; }

        [DataMember]
        public ChartAxisStyle HorizontalAxis
        {
            get { return _horizontalAxis ?? (_horizontalAxis = new ChartAxisStyle()); }
            set { _horizontalAxis = value; }
        }

        [DataMember]
        public ChartAxisStyle VerticalAxis
        {
            get { return _verticalAxis ?? (_verticalAxis = new ChartAxisStyle()); }
            set { _verticalAxis = value; }
        }

        [DataMember]
        public string CombineMode { get; set; }
    }

    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class ChartAxisStyle
    {
        /// <summary>
        /// Labels are shown by default for instances built in code. Deserialized instances take the
        /// stored IsShowLabels value instead, because the constructor is not run.
        /// </summary>
        public ChartAxisStyle()
        {
            IsShowLabels = true;
        }

        [DataMember]
        public bool IsShowLabels { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string LabelFormat { get; set; }

        [DataMember]
        public string LabelFitMode { get; set; }
    }
}
