using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    /// <summary>
    /// Joins several master queries into one result under a single column list.
    /// </summary>
    public interface IUnionQuery
    {
        /// <summary>
        /// Contains a list of separate master queries joined together as a union query
        /// </summary>
        List<IMasterQuery> MasterQueries
        {
            get; set;
        }

        /// <summary>
        /// Contains the list of column definitions in the select statement header
        /// </summary>
        List<Column> Columns
        {
            get; set;
        }
    }
}
