/*
 * Describes one join between two indexed data sources: the parent and child field names plus the
 * join and fetch modes.
 */
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser
{
    internal class RelationDefinition
    {
        public int ParentDsIndex { get; set; }
        public int DsIndex { get; set; }
        public string ParentFieldName { get; set; }
        public string ChildFieldName { get; set; }

        public DataSourceJoinMode Join { get; set; }
        public DataSourceFetchMode Fetch { get; set; }

        /// <summary>
        /// True when ChildFieldName is null or empty, so no child field is named.
        /// </summary>
        public bool IsRelation { get { return string.IsNullOrEmpty(ChildFieldName); } }

    }
}
