/*
 * Declares a master query: the server queries it runs, the relations between them, its output
 * columns, its query-wide attributes keyed by AtlasQueryAttributeName and an optional record
 * limit.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    public interface IMasterQuery
    {
        List<IServerQuery> ServerQueries
        {
            get;set;
        }
        void AddServerQuery(IServerQuery serverQuery);
        Dictionary<AtlasQueryAttributeName, string> Attributes
        {
            get;
            set;
        }
        ColumnCollection Columns
        {
            get;
            set;
        }
        /// <summary>
        /// Get-only, so callers change the relations through the returned list rather than by
        /// assigning a new one.
        /// </summary>
        List<ServerQueryRelation> ServerQueryRelations
        {
            get;
        }

     
        UInt32? RecordLimit
        {
            get;set;
        }

    }
}
