/*
 * Makes a deep copy by sending an object through DataContractSerializer in memory and reading it
 * back, so only data contract members carry over.
 */
using System.IO;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM
{
    public static class Util
    {
        public static object DeepClone(object o)
        {
            if (o == null)
            {
                return null;
            }
            var stream = new MemoryStream();
            var serializer = new DataContractSerializer(o.GetType());
            serializer.WriteObject(stream, o);
            // Rewind so ReadObject reads from the start of what was just written.
            stream.Position = 0;
            var newObject = serializer.ReadObject(stream);
            stream.Close();
            return newObject;
        }
    }
}
