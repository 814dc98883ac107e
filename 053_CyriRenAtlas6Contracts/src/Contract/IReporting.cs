using System;
using System.ServiceModel;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Contracts.Contract
{
    /// <summary>
    /// Query execution part of the server contract.
    /// </summary>
    [ServiceContract]
    // Also named here: Mono's WCF takes known types only from the interface that declares the operation.
    [ServiceKnownType(typeof(ServerQuery))]
    [ServiceKnownType(typeof(QueryResult))]
    public interface IReporting
    {
        /// <summary>
        /// Runs Query
        /// </summary>
        /// <returns>Query result</returns>
		[OperationContract]
        IQueryResult RunQuery(Guid sessionId, IServerQuery query);
    }
}
