/*
 * Fault detail type for FaultException<ServiceNotActivatedFault>. It is built from an exception
 * through ExceptionDetail, and ErrorHandler sends it under its own action.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace CyriRen.Atlas6.Common.Exceptions
{
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class ServiceNotActivatedFault : ExceptionDetail
    {
        public ServiceNotActivatedFault(Exception exception)
            : base(exception)
        { }
    }    
}
