/*
 * Describes one table-like schema entry: its fields, groups, relations, method names, indexes and
 * a name-to-id map, all marked for data-contract serialization. Most members are plain get/set
 * wrappers, so callers can replace whole collections. FirstField, FirstRealField and Key compute a
 * value the first time they are read and then keep it in a serialized field. Sort reorders the
 * field dictionary in place, and CopyAOT moves shared references from one instance to another.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.AxType
{
    [Serializable, DataContract]
    public class Aot
    {
        /// <summary>
        /// Field names are matched without regard to case, so "Name" and "name" are one key; the
        /// setter can swap in a dictionary that uses a different comparer.
        /// </summary>
        [DataMember] private Dictionary<string, AxField> _fields = new Dictionary<string, AxField>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, AxField> Fields { get { return _fields; } set { _fields = value; } }

        [DataMember] private Dictionary<string, AxGroup> _groups = new Dictionary<string, AxGroup>();
        public Dictionary<string, AxGroup> Groups { get { return _groups; } set { _groups = value; } }

        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        public Dictionary<string, string> Attributes { get { return _attributes; } set { _attributes = value; } }
        
        [DataMember] private int _id;
        public int Id { get { return _id; } set { _id = value; } }

        [DataMember] private List<AxRelation> _relations = new List<AxRelation>();
        public List<AxRelation> Relations { get { return _relations; } set { _relations = value; } }

        [DataMember] private List<string> _methods = new List<string>();
        public List<string> Methods { get { return _methods; } set { _methods = value; } }

        [DataMember] private Dictionary<string, List<string>> _indexes = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> Indexes { get { return _indexes; } set { _indexes = value; } }

        [DataMember] private Dictionary<string, int> _fieldsNameToId = new Dictionary<string, int>();
        public Dictionary<string, int> FieldsNameToId { get { return _fieldsNameToId; } set { _fieldsNameToId = value; } }

        /// <summary>
        /// Assigns references rather than cloning, so both instances then share the same
        /// Attributes, FieldsNameToId, Groups and Relations collections. Fields, Methods, Indexes
        /// and DsType on newtable are left as they were.
        /// </summary>
        public static void CopyAOT(Aot newtable, Aot aot)
        {
            newtable.Attributes = aot.Attributes;
            newtable.FieldsNameToId = aot.FieldsNameToId;
            newtable.Groups = aot.Groups;
            newtable.Id = aot.Id;
            newtable.PropertiesOnly = aot.PropertiesOnly;
            newtable.Relations = aot.Relations;
        }

        [DataMember] private bool _propertiesOnly = false;
        public bool PropertiesOnly { get { return _propertiesOnly; } set { _propertiesOnly = value; } }

        [DataMember] private AxField _firstField = null;
        public AxField FirstField
        {
            // Takes the first value in the dictionary's enumeration order and caches it. Later
            // changes to the fields, including Sort, do not reset it.
            get
            {
                if (_firstField == null && !_fields.Count.Equals(0))
                {
                    foreach (AxField axField in _fields.Values) { _firstField = axField; break; }
                }
                return _firstField;
            }
        }

        [DataMember] private AxField _firstRealField = null;
        public AxField FirstRealField
        {
            get
            {
                // If no field is of type "Real", this stays null and the scan runs again on every
                // read. Each field scanned must have a "Type" attribute, or the indexer throws.
                if (_firstRealField == null && !_fields.Count.Equals(0))
                {
                    foreach (AxField axField in _fields.Values)
                    {
                        if (axField.Attributes["Type"] == "Real")
                        {
                            _firstRealField = axField;
                            break;
                        }
                    }
                }
                return _firstRealField;
            }
        }

        [DataMember] private string _key;
        /// <summary>
        /// Built once from DsType and the "Name" attribute, for example "{DsType}.{Name}", so Name
        /// must be set before the first read. The cached value also survives serialization.
        /// </summary>
        public string Key { get { if (_key == null) { _key = string.Format("{0}.{1}", DsType, Attributes["Name"]); } return _key; } }

        [DataMember] private DataSourceType _dsType;
        public DataSourceType DsType { get { return _dsType; } set { _dsType = value; } }

        public Aot Sort(string attributeName)
        {
            List<KeyValuePair<string, AxField>> myList = new List<KeyValuePair<string, AxField>>(_fields);
            myList.Sort
            (
                delegate(KeyValuePair<string, AxField> first, KeyValuePair<string, AxField> second)
                {
                    // A key that is present with a null value counts the same as a missing
                    // attribute.
                    string firstAttribute = first.Value.Attributes.ContainsKey(attributeName) ? first.Value.Attributes[attributeName] : null;
                    string secondAttribute = second.Value.Attributes.ContainsKey(attributeName) ? second.Value.Attributes[attributeName] : null;

                    // Fields that have the attribute sort first by string CompareTo, and fields
                    // without it go last. For example, A="b", B="a" and C missing gives B, A, C.
                    // The order among equal keys is not kept.
                    if ((firstAttribute != null) && (secondAttribute != null))
                    {
                        return firstAttribute.CompareTo(secondAttribute);
                    }
                    else if (firstAttribute != null)
                    {
                        return -1;
                    }
                    else if (secondAttribute != null)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            );

            // Clearing and re-adding puts the entries back in sorted order while keeping the same
            // dictionary and its comparer. Returning this lets callers chain the call.
            _fields.Clear();
            foreach (KeyValuePair<string, AxField> kVP in myList) { _fields.Add(kVP.Key, kVP.Value); }
            return this;
        }
    }
}
