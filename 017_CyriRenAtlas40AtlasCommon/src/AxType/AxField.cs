/*
 * Holds one field's attribute map, its id and its relations for serialization, plus a composite
 * key derived from its attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.AxType
{
    [Serializable, DataContract]
    public class AxField
    {
        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        public Dictionary<string, string> Attributes { get { return _attributes; } set { _attributes = value; } }

        [DataMember] private int _id;
        public int Id { get { return _id; } set { _id = value; } }
        
        [DataMember] private string _key;
        /// <summary>
        /// Stays null until a "DataSourceKey" attribute exists. After that it is cached as
        /// "DataSourceKey.Name", for example "Src.Amount", and Name must be present at that point.
        /// </summary>
        public string Key { get { if (_key == null) { if (Attributes.ContainsKey("DataSourceKey")) { _key = string.Format("{0}.{1}", Attributes["DataSourceKey"], Attributes["Name"]); } } return _key; } }
        
        [DataMember] private List<AxRelation> _relations = new List<AxRelation>();
        public List<CyriRen.Atlas40.AtlasCommon.AxType.AxRelation> Relations { get { return _relations; } set { _relations = value; } }
    }
}
