using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Contracts.Contract
{
    /// <summary>
    /// Upload part of the server contract.
    /// </summary>
    [ServiceContract]
    // Also named here: Mono's WCF takes known types only from the interface that declares the operation.
    [ServiceKnownType(typeof(ServerQuery))]
    [ServiceKnownType(typeof(QueryResult))]
    public interface IUpload
    {
        /// <summary>
        /// Uploads all result sets for a session in one call and returns transaction logs.
        /// </summary>
        [OperationContract]
        List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList);
    }
}
