/*
 * Groups a named set of fields under their own attribute map, and can reorder those fields by the
 * value of one attribute.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.AxType
{
    [Serializable, DataContract]
    public class AxGroup
    {
        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        public Dictionary<string, string> Attributes { get { return _attributes; } set { _attributes = value; } }
        
        /// <summary>
        /// Unlike the table's field map, this one uses the default comparer, so its keys are
        /// case-sensitive.
        /// </summary>
        [DataMember] private Dictionary<string, AxField> _fields = new Dictionary<string, AxField>();
        public Dictionary<string, AxField> Fields { get { return _fields; } set { _fields = value; } }

        public void Sort(string attributeName)
        {
            List<KeyValuePair<string, AxField>> myList = new List<KeyValuePair<string, AxField>>(_fields);
            // Every field must have the attribute with a non-null value, or the comparison throws.
            // There is no missing-goes-last rule here, and equal values may change order.
            myList.Sort(delegate(KeyValuePair<string, AxField> first, KeyValuePair<string, AxField> second) { return first.Value.Attributes[attributeName].CompareTo(second.Value.Attributes[attributeName]); });

            // Clearing and then re-adding the sorted pairs leaves the same dictionary instance
            // holding the new order.
            _fields.Clear();
            foreach (KeyValuePair<string, AxField> kVP in myList) { _fields.Add(kVP.Key, kVP.Value); }
        }
    }
}
