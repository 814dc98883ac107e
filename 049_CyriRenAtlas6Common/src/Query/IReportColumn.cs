namespace CyriRen.Atlas6.Common.Query
{
    /// <summary>
    /// Provides a contract that defines report columns that are able to be ordered
    /// </summary>
    public interface IReportColumn
    {
        /// <summary>
        /// The ordinal position of this report column
        /// </summary>
        int Order { get; set; }
    }
}
