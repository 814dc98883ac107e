/*
 * Wraps a batch in an XML envelope whose Title attribute names the batch and whose Data element
 * holds the batch's binary export as Base64. Create and the private constructor build the envelope
 * from a live task, ToString writes it as XML, GetMatchPattern builds a path selecting the
 * envelope by title, and Deserialize reverses the process back into a BatchTask.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    [XmlRoot("AtlasBatch")]
    public class BatchXmlSerializer
    {
        public const string AllBatchPattern = @"/AtlasBatch";
        public static BatchXmlSerializer Create(BatchTask task, TaskParameter parameter)
        {
            try
            {
                // Construction failures are logged and rethrown unchanged to the caller.
                return new BatchXmlSerializer(task, parameter);
            }
            catch (Exception innerException)
            {
                AtlasEventLog.Write(innerException);
                throw;
            }
        }

        [XmlElement("Data")]
        public string SerializedData { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

        /// <summary>
        /// Required by XmlSerializer, which creates an empty instance and then fills Title and
        /// SerializedData from the XML.
        /// </summary>
        public BatchXmlSerializer(){ }

        private BatchXmlSerializer(BatchTask task, TaskParameter parameter)
        {
            Title = task.Title;
            using (MemoryStream stream = new MemoryStream())
            {
                // A false result from the export becomes an exception, so a partly written stream
                // is never encoded.
                if (!task.ExportToStream(stream, parameter)) throw new Exception("Failed to serialize batch.");
                // Rewinds the stream, since writing left its position at the end.
                stream.Position = 0;
                byte[] taskdata = new byte[stream.Length];
                stream.Read(taskdata, 0, (int) stream.Length);
                SerializedData = Convert.ToBase64String(taskdata);
            }
        }

        public override string ToString()
        {
            XmlSerializer xs = new XmlSerializer(typeof(BatchXmlSerializer));
            StringWriter sw = new StringWriter();

            xs.Serialize(sw, this);
            return sw.ToString();
        }

        public string GetMatchPattern()
        {
            // Example: Title "Weekly" gives /AtlasBatch[@Title="Weekly"].
            return string.Format(@"/AtlasBatch[@Title=""{0}""]", Title);
        }

        public static string GetMatchPattern(BatchTask task)
        {
            return string.Format(@"/AtlasBatch[@Title=""{0}""]", task.Title);
        }

        public static BatchTask Deserialize(string xmlString, TaskParameter taskParameter)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(BatchXmlSerializer));
                StringReader sw = new StringReader(xmlString);
                BatchXmlSerializer result = xs.Deserialize(sw) as BatchXmlSerializer;
                // Malformed XML, an unexpected root or a batch that cannot be rebuilt all end in a
                // null result; errors are logged, not thrown.
                if (result != null) return result.GetTask(taskParameter);
            }
            catch (Exception innerException)
            {
                AtlasEventLog.Write(innerException);
            }
            return null;
        }

        private BatchTask GetTask(TaskParameter taskParameter)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(SerializedData)))
                {
                    // The decoded stream must hold a BatchTaskDetails; anything else becomes a
                    // logged failure and a null result.
                    BatchTaskDetails task = Task.LoadFromStream(stream, taskParameter) as BatchTaskDetails;
                    if (task == null) throw new Exception("Failed to deserialize batch.");
                    return new BatchTask(task);
                }
            }
            catch (Exception innerException)
            {
                AtlasEventLog.Write(innerException);
                return null;
            }


        }
    }
}
