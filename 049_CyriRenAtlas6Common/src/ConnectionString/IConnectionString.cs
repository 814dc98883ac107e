namespace CyriRen.Atlas6.Common.ConnectionString
{
    /// <summary>
    /// Provides a common protocol for connection string objects
    /// </summary>
    public interface IConnectionString
    {
        /// <summary>
        /// Provides the full connection string
        /// </summary>
        string Value { get; }
        /// <summary>
        /// Provides the name of the data server
        /// </summary>
        string DBServerName { get; }
        /// <summary>
        /// Provides the name of the database
        /// </summary>
        string DatabaseName { get; }
    }
}
