using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes
{
    /// <summary>
    /// Use this attribute to have the serializer *DONT* treat referenced objects as unique
    /// meaning if you have two objects <a> and <b>, pointing at single copy of integer <i>, 
    /// the serializer will serialize them as such.
    /// </summary>
    public class PreserveReferencesAttribute : System.Attribute, IOperationBehavior
    {
        /// <summary>
        /// Apply anyc binding parameters
        /// </summary>
        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
        }

        /// <summary>
        /// Check on the client side for object reference preservation
        /// </summary>
        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
            // The attribute only hands the work to PreserveReferencesOperationBehavior on both
            // client and server sides, so those sides must match for the messages to agree.
            IOperationBehavior innerBehavior = new PreserveReferencesOperationBehavior(description);
            innerBehavior.ApplyClientBehavior(description, proxy);
        }

        /// <summary>
        /// Check on the server side for object reference preservation
        /// </summary>
        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
        {
            IOperationBehavior innerBehavior = new PreserveReferencesOperationBehavior(description);
            innerBehavior.ApplyDispatchBehavior(description, dispatch);
        }

        public void Validate(OperationDescription description)
        { }
    }
}
