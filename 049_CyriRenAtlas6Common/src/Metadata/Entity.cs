/*
 * Holds the metadata for one entity: fields keyed by name, field groups, string attributes,
 * relations, method names and indexes, all serialized through private DataMember fields. The
 * properties hand out the live collections, so callers share and change them directly. The first
 * field, the first field typed "Real" and the Key are computed on first read and cached in
 * serialized fields. Nothing resets those caches when Fields, Attributes or DsType change, or when
 * Sort reorders the fields.
 */
using CyriRen.Atlas6.Common.PCL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.Metadata
{
  [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
  public class Entity
  {
    [DataMember]
    private int _id;

    [DataMember]
    private Dictionary<string, EntityField> _fields = new Dictionary<string, EntityField>(StringComparer.OrdinalIgnoreCase);

    [DataMember]
    private Dictionary<string, EntityFieldGroup> _groups = new Dictionary<string, EntityFieldGroup>();

    [DataMember]
    private Dictionary<string, string> _attributes = new Dictionary<string, string>();

    [DataMember]
    private bool _propertiesOnly;

    [DataMember]
    private List<EntityRelation> _relations = new List<EntityRelation>();

    [DataMember]
    private List<string> _methods = new List<string>();

    [DataMember]
    private Dictionary<string, List<string>> _indexes = new Dictionary<string, List<string>>();
    
    [DataMember]
    private EntityField _firstField;

    [DataMember]
    private EntityField _firstRealField;

    [DataMember]
    private Dictionary<string, int> _fieldsNameToId = new Dictionary<string, int>();

    public Dictionary<string, EntityField> Fields
    {
      get
      {
        return _fields;
      }
      set
      {
        _fields = value;
      }
    }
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

    public Dictionary<string, EntityFieldGroup> Groups
    {
      get
      {
        return _groups;
      }
      set
      {
        _groups = value;
      }
    }

    public IList<EntityField> GroupFieldsDefault(string defaultGroup)
    {
      List<EntityField> result;
      // A missing or empty group falls back to the first six fields in enumeration order: 10
      // fields give 6, and 4 fields give all 4. A null defaultGroup makes ContainsKey throw.
      if (!Groups.ContainsKey(defaultGroup) || !Groups[defaultGroup].Fields.Any())
      {
        int count = Fields.Count();
        result = Fields.Values.Take(count < 6 ? count : 6).ToList();
      }
      else
      {
        result = Groups[defaultGroup].Fields.Values.ToList();

      }

      return result;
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

    public Dictionary<string, int> FieldsNameToId
    {
      get
      {
        return _fieldsNameToId;
      }
      set { _fieldsNameToId = value; }
    }

    public bool PropertiesOnly
    {
      get
      {
        return _propertiesOnly;
      }
      set
      {
        _propertiesOnly = value;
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
    public List<string> Methods
    {
      get
      {
        return _methods;
      }
      set
      {
        _methods = value;
      }
    }

    public Dictionary<string, List<string>> Indexes
    {
      get
      {
        return _indexes;
      }
      set
      {
        _indexes = value;
      }
    }

    public static void CopyEntity(Entity newtable, Entity entity)
    {
      // These lines assign references, so both entities then share the same attribute, id-map,
      // group and relation collections. Fields, Methods, Indexes, DsType and the cached values on
      // newtable are left as they were.
      newtable.Attributes = entity.Attributes;
      newtable.FieldsNameToId = entity.FieldsNameToId;
      newtable.Groups = entity.Groups;
      newtable.Id = entity.Id;
      newtable.PropertiesOnly = entity.PropertiesOnly;
      newtable.Relations = entity.Relations;
    }

    public EntityField FirstField
    {
      get
      {
        if (_firstField == null)
        {
          // With no fields the cache stays null and is retried on the next read; once set, it is
          // never recomputed.
          if (!_fields.Count.Equals(0))
          {
            foreach (var field in _fields.Values)
            {
              _firstField = field;
              break;
            }
          }
        }

        return _firstField;
      }
    }

    public EntityField FirstRealField
    {
      get
      {
        if (_firstRealField == null)
        {
          if (!_fields.Count.Equals(0))
          {
            foreach (var field in _fields.Values)
            {
              // Each field scanned before a match must carry a "Type" attribute, or the indexer
              // throws KeyNotFoundException.
              if (field.Attributes["Type"] == "Real")
              {
                _firstRealField = field;
                break;
              }
            }
          }
        }
        return _firstRealField;
      }
    }

    [DataMember]
    private string _key;
    public string Key
    {
      get
      {
        if (_key == null)
        {
          // This needs a "Name" attribute. The key uses DsType as it is at first read and is kept
          // even if DsType is set later.
          _key = Constants.CreateDataSourceKey(DsType, Attributes["Name"]);
        }

        return _key;
      }
    }

    [DataMember]
    private DataSourceType _dsType;

    public DataSourceType DsType
    {
      get
      {
        return _dsType;
      }
      set
      {
        _dsType = value;
      }
    }

    public Entity Sort(string attributeName) 
        {
      var sortedFields = new List<KeyValuePair<string, EntityField>>(_fields);

      // Fields that have the attribute come first, ordered by string CompareTo, and fields without
      // it go last; for example, values "b", none, "a" sort to "a", "b", none. List.Sort is not
      // stable, so fields with equal or missing values may swap places.
      sortedFields.Sort(delegate (KeyValuePair<string, EntityField> first, KeyValuePair<string, EntityField> second)
      {
        // Null always last
        string a = first.Value.Attributes.ContainsKey(attributeName) ? first.Value.Attributes[attributeName] : null;
        string b = second.Value.Attributes.ContainsKey(attributeName) ? second.Value.Attributes[attributeName] : null;

        if (a != null && b != null)
        {
          return a.CompareTo(b);
        }

        if (a != null)
        {
          return -1;
        }

        if (b != null)
        {
          return 1;
        }

        return 0;
      });

      // Clearing and re-adding the entries makes the dictionary enumerate in sorted order, which
      // the GroupFieldsDefault fallback then follows. This relies on enumeration following
      // insertion order.
      _fields.Clear();
      foreach (KeyValuePair<string, EntityField> item in sortedFields)
      {
        _fields.Add(item.Key, item.Value);
      }

      return this;
    }

    public IList<EntityField> GetUniqueFields()
    {
      // bool.Parse accepts only "true" or "false" in any case, so any other UniqueField value
      // throws FormatException. Fields without the attribute are skipped.
      return Fields.Values.Where(field => field.Attributes.ContainsKey("UniqueField") && bool.Parse(field.Attributes["UniqueField"])).ToList();
    }
  }
}
