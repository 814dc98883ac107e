/*
 * Replaces the default WCF data contract serializer for an operation with one that preserves
 * object references and lifts the item limit. Both CreateSerializer overloads build serializers
 * with the same settings, so shared and circular references survive whichever overload WCF calls.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ServiceModel.Description;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes
{
    public class PreserveReferencesOperationBehavior : DataContractSerializerOperationBehavior
    {
        public PreserveReferencesOperationBehavior(OperationDescription operationDescription)
            : base(operationDescription)
        {
        }

        public override XmlObjectSerializer CreateSerializer(System.Type type, string name, string ns, IList<System.Type> knownTypes)
        {          
            return CreateDataContractSerializer(type, name, ns, knownTypes);
        }

        private static XmlObjectSerializer CreateDataContractSerializer(System.Type type, string name, string ns, IList<System.Type> knownTypes)
        {            
            // The arguments mean no object graph size limit, keeping extension data, preserving
            // references, and no surrogate.
            return new DataContractSerializer(type, name, ns, knownTypes, int.MaxValue, false, true, null);
        }                  
        
        public override XmlObjectSerializer CreateSerializer(System.Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<System.Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes, int.MaxValue, false, true, null);          
        }
    }
}
