/*
 * Bundles any number of queries (ClientQuery, UploadQuery or BatchTask instances) with a file name
 * into one data-contract object. Create builds one from the queries passed in.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(ClientQuery))]
    [KnownType(typeof(UploadQuery))]
    [KnownType(typeof(BatchTask))]
    public class AtlasSnippet
    {
        private List<IQuery> _queries = new List<IQuery>();

        [DataMember]
        public List<IQuery> Queries
        {
            // Recreates the list if deserialization or the setter left it null, so callers can add
            // to it without checking.
            get { return _queries ?? (_queries = new List<IQuery>()); }
            set { _queries = value; }
        }


        public static AtlasSnippet Create(params IQuery[] queries)
        {
            var result = new AtlasSnippet();
            result.Queries.AddRange(queries);
            return result;
        }

        [DataMember]
        public string LastFileName { get; set; }
    }
}
