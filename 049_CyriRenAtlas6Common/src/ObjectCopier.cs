using System.IO;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common
{
    public static class ObjectCopier
    {
        /// <summary> 
        /// Perform a deep Copy of the object.
        /// BE SURE TO PASS IN ALL THE COMPLEY TYPES IS WHOLE TREE FOR LIST USE List<TYPE>
        /// null as an input results in a null outcome
        /// </summary> 
        /// <typeparam name="T">The type of object being copied.</typeparam> 
        /// <param name="source">The object instance to copy.</param>
        /// <param name="knownTypes">******MAKE SURE YOU ADD SUB TYPES for eg complex types inside a complex type need to be passed aswell such as LIST</param> 
        /// <returns>The copied object.</returns> 
        public static T Clone<T>(this T source, params System.Type[] knownTypes)
        {
            // Uses an unlimited graph size and preserveObjectReferences true. Shared references
            // and cycles are therefore rebuilt as shared in the copy, not duplicated.
            var ser = new DataContractSerializer(typeof(T),
                                            knownTypes, int.MaxValue, false, true,
                                            null);
            using (var stream = new MemoryStream())
            {
                ser.WriteObject(stream, source);
                stream.Position = 0;
                // Any runtime type in the graph that is not part of T's contract must be listed in
                // knownTypes, or serialization throws.
                return (T)ser.ReadObject(stream);
            }
        }
    }
}
