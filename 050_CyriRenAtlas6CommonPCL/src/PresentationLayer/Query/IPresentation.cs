namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    /// <summary>
    /// Common type of a client query's presentations (report, pivot, chart, formula, lookup, cache).
    /// </summary>
    public interface IPresentation
    {
    }
}
