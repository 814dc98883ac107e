/*
 * Groups master queries with one shared column list; the first master query added counts as the
 * primary one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = true), KnownType(typeof(MasterQuery))]
    public class UnionQuery : IUnionQuery
    {
        public UnionQuery()
        {
            this.MasterQueries = new List<IMasterQuery>();
            this.Columns = new List<Column>();
        }

        #region IUnionQuery members
        [DataMember]
        public List<IMasterQuery> MasterQueries { get; set; }

        /// <summary>
        /// QueryResult's union constructor names result columns by their position in this list, and
        /// maps each column's ColumnIndex to that position.
        /// </summary>
        [DataMember]
        public List<Column> Columns { get; set; }

        /// <summary>
        /// Append a new master query
        /// </summary>
        /// <param name="masterQuery">MasterQuery object to be added to list</param>
        public void AddMasterQuery(MasterQuery masterQuery)
        {
            this.MasterQueries.Add(masterQuery);
        }

        public IMasterQuery PrimaryMasterQuery
        {
            get
            {
                // Returns null while MasterQueries is empty.
                return MasterQueries.FirstOrDefault();
            }
        }
        #endregion

    }
}
