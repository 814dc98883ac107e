/*
 * Holds a numeric id and a map from string keys to fields, and is data-contract serializable with
 * RecordImpl registered as its concrete known type. toXml appends a Record element to a given
 * parent, then adds a Field element for every map entry and lets each non-null field write its own
 * content into that element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(RecordImpl))]
    public abstract class Record : IRecord
    {
        [DataMember]
        private long _id;

        [DataMember]
        private Dictionary<string, IField> _fields = new Dictionary<string,IField>();

        public Record()
        {
        }

        public Record(long id)
        {
            _id = id;
        }

        public Dictionary<string, IField> Fields
        {
            get{return _fields;}
            set { _fields = value; }
        }

        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Returns the field with a key matching the key parameter.
        /// </summary>
        public IField GetField(string key)
        {
            // Plain dictionary indexing, so a missing key throws KeyNotFoundException rather than
            // returning null.
            return Fields[key];
        }

        /// <summary>
        /// Serializes an IRecord object into xml.
        /// </summary>
        public void toXml(System.Xml.XmlDocument xmlDoc, System.Xml.XmlElement parent)
        {
            System.Xml.XmlElement recordElement = xmlDoc.CreateElement("Record");

            // An id of zero leaves out the Id attribute entirely.
            if (_id != 0)
                recordElement.SetAttribute("Id", _id.ToString());
            // Counted before the append below, so this is the element's zero-based position: a
            // parent with two children yields Count "2".
            recordElement.SetAttribute("Count", parent.ChildNodes.Count.ToString());
            parent.AppendChild(recordElement);

            System.Xml.XmlElement fieldElement;
            foreach (KeyValuePair<string, IField> f in _fields)
            {
                fieldElement = xmlDoc.CreateElement("Field");
                fieldElement.SetAttribute("Key", f.Key);
                // A null field still produces a Field element carrying only its Key attribute.
                if (f.Value != null)
                    f.Value.toXml(xmlDoc, fieldElement);
                recordElement.AppendChild(fieldElement);
            }
        }
    }
}
