using System;
using System.IO;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// A deep copy made by round-tripping through DataContractSerializer.
    /// </summary>
    public static class ObjectCopier
    {
        /// <summary>
        /// Perform a deep Copy of the object.
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Clone<T>(this T source)
        {
            // Checked against the static type T, so a type marked only as a data contract without
            // [Serializable] is rejected here.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            // Uses the runtime type, so a derived instance comes back as the derived type. Only
            // members that the serializer includes are copied.
            DataContractSerializer serializer = new DataContractSerializer(source.GetType());
            Stream stream = new MemoryStream();
            using (stream)
            {
                serializer.WriteObject(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
