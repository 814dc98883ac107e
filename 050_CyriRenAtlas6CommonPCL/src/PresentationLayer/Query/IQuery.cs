namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    /// <summary>
    /// Common type of the query kinds a snippet or document holds (client, upload and batch);
    /// callers tell them apart by their concrete type.
    /// </summary>
    public interface IQuery
    {
    }
}
