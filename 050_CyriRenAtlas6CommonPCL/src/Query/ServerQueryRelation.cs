/*
 * Describes a relation between two server queries, identified by integer indices, as paired
 * primary-key and foreign-key field lists plus the join mode used to combine them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference=true)]
    public class ServerQueryRelation
    {
        /// <summary>
        /// Both field lists start empty, and their private setters mean outside code can fill them
        /// but never replace them.
        /// </summary>
        public ServerQueryRelation()
        {
            PrimaryKeyRelation = new List<Field>();
            ForeignKeyRelation = new List<Field>();
        }
        [DataMember]
        public int PrimaryServerQueryIndex { get; set; }

        [DataMember]
        public int SecondaryServerQueryIndex { get; set; }

        [DataMember]
        public List<Field> PrimaryKeyRelation { get; private set; }

        [DataMember]
        public List<Field> ForeignKeyRelation { get; private set; }

        /// <summary>
        /// JoinMode between the two server queries. 
        /// </summary>
        [DataMember]
        public DataSourceJoinMode JoinMode { get; set; }
    }
}
