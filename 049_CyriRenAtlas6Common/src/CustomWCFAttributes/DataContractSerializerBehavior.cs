/*
 * Raises the data contract serializer's item limit to int.MaxValue on the operations of a client
 * channel factory's contract, or of every endpoint of a service description. Both public extension
 * methods walk their operations and pass each one to a single private helper. The helper changes
 * the operation's existing serializer behavior, or adds one that also merges in the operation's
 * known types. Call these before the factory or host opens, because WCF applies operation
 * behaviors at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.Xml;

namespace CyriRen.Atlas6.Common.CustomWCFAttributes
{
    public static class DataContractSerializerBehavior
    {
        /// <summary>
        /// Client side: this covers only the operations of the factory's single endpoint contract.
        /// </summary>
        public static void ApplyMaxItemsInObjectGraphBehavior(this ChannelFactory channelFactory)
        {
            foreach (OperationDescription operation in channelFactory.Endpoint.Contract.Operations)
            {
                ApplyMaxItemsInObjectGraphBehavior(operation);
            }
        }
        /// <summary>
        /// Host side: an operation shared by several endpoint contracts is visited once for each
        /// endpoint, and a later visit only sets the same limit again.
        /// </summary>
        public static void ApplyMaxItemsInObjectGraphBehavior(this ServiceDescription serviceDescription)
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
            // Find<T> also matches subclasses, so a behavior this helper added on an earlier visit
            // is found here and is not added a second time.
            DataContractSerializerOperationBehavior serializerBehavior =
                operation.Behaviors.Find<DataContractSerializerOperationBehavior>()
                as DataContractSerializerOperationBehavior;
            if (serializerBehavior != null)
            {
                // int.MaxValue lifts the practical cap on how many objects one message may
                // serialize or deserialize.
                serializerBehavior.MaxItemsInObjectGraph = int.MaxValue;
            }
            else
            {
                // Mono's WCF adds no serializer behavior and hands a synchronous operation's
                // serializer none of its known types (ServiceKnownType); this one adds them.
                operation.Behaviors.Add(new KnownTypesSerializerOperationBehavior(operation) { MaxItemsInObjectGraph = int.MaxValue });
            }
        }

        /// <summary>
        /// Serializer behavior that adds the operation's own KnownTypes to whatever known types are
        /// passed in for each serializer it creates.
        /// </summary>
        private sealed class KnownTypesSerializerOperationBehavior : DataContractSerializerOperationBehavior
        {
            /// <summary>
            /// Kept so KnownTypes is read when each serializer is created, which means types added
            /// to the operation after construction are still included.
            /// </summary>
            private readonly OperationDescription _operation;

            public KnownTypesSerializerOperationBehavior(OperationDescription operation) : base(operation)
            {
                _operation = operation;
            }

            /// <summary>
            /// A null list counts as empty, and Union drops duplicates. For example, knownTypes {A}
            /// with operation KnownTypes {A, B} gives {A, B}.
            /// </summary>
            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, (knownTypes ?? new List<Type>()).Union(_operation.KnownTypes).ToList());
            }

            /// <summary>
            /// Same merge as the string-name overload, for dictionary-string names.
            /// </summary>
            public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, (knownTypes ?? new List<Type>()).Union(_operation.KnownTypes).ToList());
            }
        }
    }
}
