using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    /// <summary>
    /// The parts of a query that the client and server services read: its attributes, data
    /// sources, columns and connection.
    /// </summary>
    public interface IQuery
    {
        Dictionary<AtlasQueryAttributeName, string> Attributes { get; set; }
        List<DataSource> DataSources { get; set; }
        DataSource PrimaryDataSource { get; }
        List<Column> Columns { get; set; }
        QueryType QueryType { get; set; }
        IDataConnection DataConnection { get; set; }
        void AddDataSource(DataSource dataSource);
        bool hasAggregation();
        bool IsCrossCompany(DataPlatform dataPlatform);
    }
}
