/*
 * The top-level query: a list of server queries with the relations between them, query-level
 * attributes, a column collection and an optional record limit. Both constructors create empty
 * lists before adding any server query. Setting Columns also registers each field column's output
 * field on the first server query's matching data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = true)]
    [KnownType(typeof(ServerQuery))]
    [KnownType (typeof (DataConnection))]
    public class MasterQuery : IMasterQuery
    {
        [DataMember]
        private ColumnCollection _columns = new ColumnCollection();

        [DataMember]
        private Dictionary<AtlasQueryAttributeName, string> _attributes = new Dictionary<AtlasQueryAttributeName, string>();

        //--------------------------------------------
        // Name     : MasterQuery
        // Purpose  : Constructor
        // Created  : 18-Jun-2012        
        //--------------------------------------------
        public MasterQuery(bool createServerQuery = false)
        {
            ServerQueries = new List<IServerQuery>();
            ServerQueryRelations = new List<ServerQueryRelation>();
            // With the default false, ServerQueries starts empty, and Columns cannot be set until
            // a query is added.
            if (createServerQuery)
            {
                ServerQuery serverQuery = new ServerQuery();
                AddServerQuery(serverQuery);
            }
        }

        public MasterQuery (IServerQuery serverQuery)
        {
            ServerQueries = new List<IServerQuery>();
            ServerQueryRelations = new List<ServerQueryRelation>();
            AddServerQuery(serverQuery);
        }

        [DataMember]
        public List<IServerQuery> ServerQueries { get; set; }

        //--------------------------------------------
        // Name     : Add
        // Purpose  : Helper function to add the server query onto the master query
        // Created  : 13-Feb-2013        
        //--------------------------------------------
        public void AddServerQuery(IServerQuery serverQuery)
        {
            // The list does not check for duplicates, so adding the same instance twice stores it
            // twice.
            ServerQueries.Add(serverQuery);
        }

        //--------------------------------------------
        // Name     : Attributes
        // Purpose  : This is a list of attributes that need to be stored at query level, ie. Query title etc
        // Created  : 8-Apr-2013        
        //--------------------------------------------
        public Dictionary<AtlasQueryAttributeName, string> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        /// <summary>
        /// Only the constructors assign this list; callers change its contents rather than replace
        /// it.
        /// </summary>
        [DataMember]
        public List<ServerQueryRelation> ServerQueryRelations { get; private set; }

        /// <summary>
        /// Null means no record limit.
        /// </summary>
        [DataMember]
        public uint? RecordLimit { get; set; }

        public enum Attribute
        {
            Title,
            SavedQueryLocation,
        }

        //--------------------------------------------
        // Name     : Columns
        // Purpose  : Gets the list of columns from this query
        // Created  : 11/07/2013        
        //--------------------------------------------
        public ColumnCollection Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                // Only FieldColumn entries are registered; other column types are stored but add
                // no output fields.
                foreach (FieldColumn column in _columns.OfType<FieldColumn>())
                {
                    FieldOutputField field = column.Field;
                    // First() throws an InvalidOperationException when ServerQueries is empty.
                    // Each field is looked up by its DataSourceKey, so its data source must
                    // already be in the first server query.
                    if (!ServerQueries.First().DataSourcesDict[field.DataSourceKey].OutputFields.ContainsKey(field.Key))
                    {
                        // A field already present under the same key is kept, and the column's
                        // field is not added in its place.
                        ServerQueries.First().DataSourcesDict[field.DataSourceKey].OutputFields.Add(field.Key, field);
                    }
                }
            }
        }
    }
}
