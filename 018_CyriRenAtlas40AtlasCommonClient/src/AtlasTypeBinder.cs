/*
 * Resolves each type name read from a serialized stream and throws SerializationException unless
 * IsAllowed accepts the type. Arrays are judged by their element type, and closed generics by
 * their definition and arguments, so approval follows nested types down.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    /// <summary>
    /// Queries, reports and batches read from documents and saved files name the types they hold:
    /// only Atlas types, collections and plain values are created from them.
    /// </summary>
    public sealed class AtlasTypeBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // A name that cannot be resolved gives null and raises the same exception as a refused
            // type.
            var type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("Type not permitted: " + typeName);
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            // For example, Nullable<int> passes through the Nullable<> definition and its
            // primitive int argument.
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(DateTimeOffset) ||
                type == typeof(Guid) || type == typeof(Nullable<>) || type == typeof(object))
                return true;
            if (type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic")
                return true;
            // A type with no namespace gives null and is refused; the prefix test is ordinal, so
            // it is case-sensitive.
            return type.Namespace != null && type.Namespace.StartsWith("CyriRen.", StringComparison.Ordinal);
        }
    }
}
