namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum SeriesType
    {
        /// <summary>
        /// The chart series types that are supported.
        /// </summary>
        Bar, Line, Area, Pie, Scatter
    }
}
