/*
 * Wraps DataContractSerializer to read and write objects as XML streams, including the custom XML
 * entries the reporter stores.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter
{
    public static class Util
    {
        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        public static T Deserialize<T>(Stream stream) where T : class
        {
            // Any failure, such as malformed XML or a different root type, returns null instead of
            // throwing. DocumentManager drops those nulls.
            try
            {
                var serializer = new DataContractSerializer(typeof(T));
                return (T)serializer.ReadObject(stream);
            }
            catch
            {
                return null;
            }
        }

        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        public static void Serialize<T>(Stream stream, T obj, bool indent = true) where T : class
        {
            // Disposing the writer flushes the XML into the stream. The stream itself is not
            // closed, so the caller keeps ownership.
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings() { Indent = indent }))
            {
                DataContractSerializer ser;

                ser = new DataContractSerializer(typeof(T));

                ser.WriteObject(writer, obj);
            }
        }

        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        public static string GetXml<T>(T obj, bool indent = true) where T : class
        {
            MemoryStream memory = new MemoryStream();
            Serialize(memory, obj, indent);
            // The stream is rewound so the reader starts at the first byte written.
            memory.Position = 0;

            return new StreamReader(memory).ReadToEnd();
        }
    }
}
