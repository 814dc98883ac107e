using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser
{
    /// <summary>
    /// one data source entry of a formula's table argument, such as 1.T.[Orders]
    /// </summary>
    public class DataSourceParseResult
    {
        public DataSourceParseResult(DataSourceType type, string name, int connectionIndex)
        {
            Type = type;
            Name = name;
            ConnectionIndex = connectionIndex;
        }

        public DataSourceType Type { get; }

        public string Name { get; }

        public int ConnectionIndex { get; }

        /// <summary>
        /// the cell reference or cache name the data source stands for
        /// </summary>
        public string RefersTo { get; set; }
    }
}
