/*
 * Lets a typed list take part in XmlSerializer output: each item is written with an XmlSerializer
 * for TValue inside the wrapper element supplied by the caller, and items are read back until that
 * wrapper closes.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace CyriRen.Atlas40.AtlasCommon.Client
{
    [XmlRoot("dictionary")]
    public class SerializableList<TValue> : List<TValue>, IXmlSerializable
    {
        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer valueSer = new XmlSerializer(typeof(TValue));

            // An empty wrapper such as <dictionary/> has no end tag, so after stepping past it
            // there is nothing left to consume.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty) 
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                TValue value = (TValue)valueSer.Deserialize(reader);
                this.Add(value);

                // Skips whitespace between items so the loop test sees either the next element or
                // the closing tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer valueSer = new XmlSerializer(typeof(TValue));

            foreach (TValue value in this)
            {
                valueSer.Serialize(writer, value);
            }
        }
        #endregion
    }
}
