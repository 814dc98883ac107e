/*
 * Describes one entity field through a free-form attribute dictionary, an id, its relations and a
 * key joined from its attributes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.Metadata
{
  [DataContract (Namespace = "http://www.cyriren.com.au/Atlas6")]
  public class EntityField
  {
    [DataMember]
    private Dictionary<string, string> _attributes = new Dictionary<string, string>();

    [DataMember]
    private int _id;

    [DataMember]
    private string _key;

    [DataMember]
    private List<EntityRelation> _relations = new List<EntityRelation>();

    public Dictionary<string, string> Attributes
    {
      get
      {
        return _attributes;
      }
      set
      {
        _attributes = value;
      }
    }

    public int Id
    {
      get
      {
        return _id;
      }
      set
      {
        _id = value;
      }
    }

    public string Key
    {
      get
      {
        if (_key == null)
        {
          // The key is "DataSourceKey.Name", so "T1" and "Amount" give "T1.Amount". Without
          // DataSourceKey it stays null and is retried on each read, and once built it ignores
          // later attribute changes.
          if (Attributes.ContainsKey("DataSourceKey"))
          {
            _key = string.Format("{0}.{1}", Attributes["DataSourceKey"], Attributes["Name"]);
          }
        }

        return _key;
      }
    }

    public List<EntityRelation> Relations
    {
      get
      {
        return _relations;
      }
      set
      {
        _relations = value;
      }
    }
  }
}
