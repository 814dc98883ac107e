using System.ServiceModel.Description;
using System.ServiceModel;

namespace CyriRen.Atlas6.Common.CustomWCFAttributes
{
    /// <summary>
    /// Raises MaxItemsInObjectGraph to int.MaxValue so large object graphs aren't rejected by the
    /// serializer's default limit. Call it before the factory or host opens, because description
    /// changes made later don't take effect.
    /// </summary>
    public static class DataContractSerializerBehavior
    {
        public static void ApplyMaxItemsInObjectGraphBehavior(ChannelFactory channelFactory)
        {
            foreach (OperationDescription operation in channelFactory.Endpoint.Contract.Operations)
            {
                ApplyMaxItemsInObjectGraphBehavior(operation);
            }
        }
        public static void ApplyMaxItemsInObjectGraphBehavior(ServiceDescription serviceDescription)
        {
            foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
            {
                foreach (OperationDescription operation in endpoint.Contract.Operations)
                {
                    ApplyMaxItemsInObjectGraphBehavior(operation);
                }
            }
        }
        private static void ApplyMaxItemsInObjectGraphBehavior(OperationDescription operation)
        {
            DataContractSerializerOperationBehavior serializerBehavior =
                operation.Behaviors.Find<DataContractSerializerOperationBehavior>()
                as DataContractSerializerOperationBehavior;
            // Operations without a DataContractSerializer behavior are left as they are.
            if (serializerBehavior != null)
            {
                serializerBehavior.MaxItemsInObjectGraph = int.MaxValue;
            }
        }
    }
}
