// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: the field set of an entity or of a result set.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>An ordered set of fields, addressed by index or by name.</summary>
    public interface IEntityFields2 : IEnumerable<IEntityField2>
    {
        IEntityField2 this[int index] { get; set; }
        IEntityField2 this[string name] { get; }
        int Count { get; }
        bool IsDirty { get; }
        List<IEntityField2> PrimaryKeyFields { get; }

        /// <summary>Puts a field in the set at the index given, with a column alias and a table alias.</summary>
        void DefineField(IEntityField2 fieldToDefine, int fieldIndex, string alias, string entityAlias);

        /// <summary>As above, with an aggregate function applied to the field.</summary>
        void DefineField(IEntityField2 fieldToDefine, int fieldIndex, string alias, string entityAlias, AggregateFunction aggregateFunctionToApply);
    }

    /// <summary>An ordered set of fields, addressed by index or by name.</summary>
    [Serializable]
    public class EntityFields2 : IEntityFields2
    {
        private readonly IEntityField2[] _fields;
        private readonly IInheritanceInfoProvider _inheritanceInfoProvider;
        private Dictionary<string, int> _fieldNamesToIndex;

        /// <summary>An empty set of the given size, filled later with DefineField or the indexer.</summary>
        public EntityFields2(int amountFields, IInheritanceInfoProvider inheritanceInfoProviderToUse, Dictionary<string, int> fieldNamesToIndexMapping)
        {
            _fields = new IEntityField2[amountFields];
            _inheritanceInfoProvider = inheritanceInfoProviderToUse;
            _fieldNamesToIndex = fieldNamesToIndexMapping;
        }

        /// <summary>A set of the fields given, in that order.</summary>
        public EntityFields2(IEntityFieldCore[] fields, IInheritanceInfoProvider inheritanceInfoProviderToUse, Dictionary<string, int> fieldNamesToIndexMapping)
            : this(fields == null ? 0 : fields.Length, inheritanceInfoProviderToUse, fieldNamesToIndexMapping)
        {
            for (int i = 0; i < _fields.Length; i++)
            {
                _fields[i] = (IEntityField2)fields[i];
            }
        }

        public IEntityField2 this[int index]
        {
            get { return _fields[index]; }
            set
            {
                _fields[index] = value;
                _fieldNamesToIndex = null;
            }
        }

        public IEntityField2 this[string name]
        {
            get
            {
                int index;
                return NameMap().TryGetValue(name, out index) ? _fields[index] : null;
            }
        }

        public int Count { get { return _fields.Length; } }

        public IInheritanceInfoProvider InheritanceInfoProvider { get { return _inheritanceInfoProvider; } }

        public bool IsDirty
        {
            get
            {
                foreach (IEntityField2 field in _fields)
                {
                    if (field != null && field.IsChanged)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public List<IEntityField2> PrimaryKeyFields
        {
            get
            {
                var toReturn = new List<IEntityField2>();
                foreach (IEntityField2 field in _fields)
                {
                    if (field != null && field.IsPrimaryKey)
                    {
                        toReturn.Add(field);
                    }
                }
                return toReturn;
            }
        }

        public void DefineField(IEntityField2 fieldToDefine, int fieldIndex, string alias, string entityAlias)
        {
            DefineField(fieldToDefine, fieldIndex, alias, entityAlias, AggregateFunction.None);
        }

        public void DefineField(IEntityField2 fieldToDefine, int fieldIndex, string alias, string entityAlias, AggregateFunction aggregateFunctionToApply)
        {
            if (fieldToDefine == null)
            {
                throw new ArgumentNullException("fieldToDefine");
            }
            fieldToDefine.Alias = alias;
            fieldToDefine.ObjectAlias = entityAlias;
            fieldToDefine.AggregateFunctionToApply = aggregateFunctionToApply;
            this[fieldIndex] = fieldToDefine;
        }

        public IEnumerator<IEntityField2> GetEnumerator()
        {
            return ((IEnumerable<IEntityField2>)_fields).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private Dictionary<string, int> NameMap()
        {
            if (_fieldNamesToIndex == null)
            {
                var map = new Dictionary<string, int>(StringComparer.Ordinal);
                for (int i = 0; i < _fields.Length; i++)
                {
                    if (_fields[i] != null && !map.ContainsKey(_fields[i].Name))
                    {
                        map.Add(_fields[i].Name, i);
                    }
                }
                _fieldNamesToIndex = map;
            }
            return _fieldNamesToIndex;
        }
    }
}
