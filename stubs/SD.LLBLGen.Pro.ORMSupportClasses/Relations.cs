// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: relations between entities (the joins of a query).
using System;
using System.Collections;
using System.Collections.Generic;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>Inheritance meta data of an entity in a hierarchy.</summary>
    public interface IInheritanceInfo
    {
        string EntityName { get; }
        InheritanceHierarchyType HierarchyType { get; }
    }

    /// <summary>Anything that can be joined in a query.</summary>
    public interface IRelation
    {
        JoinHint HintForJoins { get; set; }
    }

    /// <summary>A relation between two entities over one or more field pairs (primary key side - foreign key side).</summary>
    public interface IEntityRelation : IRelation
    {
        RelationType TypeOfRelation { get; }
        /// <summary>Name of the navigator property this relation fills on the start entity.</summary>
        string MappedFieldName { get; }
        /// <summary>True when the start entity holds the primary key fields.</summary>
        bool StartEntityIsPkSide { get; }
        int AmountFields { get; }
        IInheritanceInfo InheritanceInfoPkSideEntity { get; set; }
        IInheritanceInfo InheritanceInfoFkSideEntity { get; set; }
        void AddEntityFieldPair(IEntityFieldCore primaryKeyField, IEntityFieldCore foreignKeyField);
        IEntityFieldCore GetPKEntityFieldCore(int index);
        IEntityFieldCore GetFKEntityFieldCore(int index);
    }

    /// <summary>A relation between two entities over one or more field pairs.</summary>
    [Serializable]
    public class EntityRelation : IEntityRelation
    {
        private readonly List<IEntityFieldCore> _pkFields = new List<IEntityFieldCore>();
        private readonly List<IEntityFieldCore> _fkFields = new List<IEntityFieldCore>();

        public EntityRelation(RelationType typeOfRelation, string mappedFieldName, bool startEntityIsPkSide)
        {
            TypeOfRelation = typeOfRelation;
            MappedFieldName = mappedFieldName;
            StartEntityIsPkSide = startEntityIsPkSide;
        }

        public RelationType TypeOfRelation { get; private set; }
        public string MappedFieldName { get; private set; }
        public bool StartEntityIsPkSide { get; private set; }
        public JoinHint HintForJoins { get; set; }
        public int AmountFields { get { return _pkFields.Count; } }
        public IInheritanceInfo InheritanceInfoPkSideEntity { get; set; }
        public IInheritanceInfo InheritanceInfoFkSideEntity { get; set; }

        public void AddEntityFieldPair(IEntityFieldCore primaryKeyField, IEntityFieldCore foreignKeyField)
        {
            if (primaryKeyField == null)
            {
                throw new ArgumentNullException("primaryKeyField");
            }
            if (foreignKeyField == null)
            {
                throw new ArgumentNullException("foreignKeyField");
            }
            _pkFields.Add(primaryKeyField);
            _fkFields.Add(foreignKeyField);
        }

        public IEntityFieldCore GetPKEntityFieldCore(int index) { return _pkFields[index]; }
        public IEntityFieldCore GetFKEntityFieldCore(int index) { return _fkFields[index]; }

        /// <summary>Entity name of the primary key side.</summary>
        public string PkEntityName { get { return _pkFields.Count == 0 ? null : _pkFields[0].ContainingObjectName; } }

        /// <summary>Entity name of the foreign key side.</summary>
        public string FkEntityName { get { return _fkFields.Count == 0 ? null : _fkFields[0].ContainingObjectName; } }
    }

    /// <summary>A relation with its own ON clause between two operands (entities or derived tables).</summary>
    public interface IDynamicRelation : IRelation
    {
        object LeftOperand { get; }
        object RightOperand { get; }
        string AliasLeftOperand { get; }
        string AliasRightOperand { get; }
        IPredicate OnClause { get; }
    }

    /// <summary>Base of the generated DynamicRelation class.</summary>
    [Serializable]
    public abstract class DynamicRelationBase : IDynamicRelation
    {
        public object LeftOperand { get; private set; }
        public object RightOperand { get; private set; }
        public string AliasLeftOperand { get; private set; }
        public string AliasRightOperand { get; private set; }
        public IPredicate OnClause { get; private set; }
        public JoinHint HintForJoins { get; set; }

        /// <summary>Sets up the relation. Operands are entities (IEntity2) or DerivedTableDefinitions; the right one may be null.</summary>
        protected void InitClass(JoinHint joinType, string aliasLeftOperand, string aliasRightOperand, IPredicate onClause, object leftOperand, object rightOperand)
        {
            if (leftOperand == null)
            {
                throw new ArgumentNullException("leftOperand");
            }
            HintForJoins = joinType;
            AliasLeftOperand = aliasLeftOperand;
            AliasRightOperand = aliasRightOperand;
            OnClause = onClause;
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
        }

        protected abstract IInheritanceInfoProvider GetInheritanceProvider();
    }

    /// <summary>A sub query used as a table (SELECT ... ) alias.</summary>
    [Serializable]
    public class DerivedTableDefinition
    {
        public DerivedTableDefinition(IEntityFields2 fields, string alias, IPredicate filter = null, IRelationCollection relations = null)
        {
            if (string.IsNullOrEmpty(alias))
            {
                throw new ArgumentException("A derived table needs an alias.", "alias");
            }
            Fields = fields;
            Alias = alias;
            Filter = filter;
            Relations = relations;
        }

        public IEntityFields2 Fields { get; private set; }
        public string Alias { get; private set; }
        public IPredicate Filter { get; private set; }
        public IRelationCollection Relations { get; private set; }
    }

    /// <summary>The joins of a query, each relation with the aliases of its two sides.</summary>
    public interface IRelationCollection : IEnumerable<IRelation>
    {
        int Count { get; }
        IRelation this[int index] { get; }
        int Add(IRelation relationToAdd);
        int Add(IEntityRelation relationToAdd, string aliasStartEntity, string aliasEndEntity, JoinHint hint);
        string GetAliasStart(int index);
        string GetAliasEnd(int index);
        JoinHint GetHint(int index);
        void Clear();
    }

    /// <summary>The joins of a query, each relation with the aliases of its two sides.</summary>
    [Serializable]
    public class RelationCollection : IRelationCollection
    {
        [Serializable]
        private class Entry
        {
            public IRelation Relation;
            public string AliasStart;
            public string AliasEnd;
            public JoinHint Hint;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public int Count { get { return _entries.Count; } }
        public IRelation this[int index] { get { return _entries[index].Relation; } }

        public int Add(IRelation relationToAdd)
        {
            if (relationToAdd == null)
            {
                throw new ArgumentNullException("relationToAdd");
            }
            _entries.Add(new Entry { Relation = relationToAdd, Hint = relationToAdd.HintForJoins });
            return _entries.Count - 1;
        }

        public int Add(IEntityRelation relationToAdd, string aliasStartEntity, string aliasEndEntity, JoinHint hint)
        {
            if (relationToAdd == null)
            {
                throw new ArgumentNullException("relationToAdd");
            }
            _entries.Add(new Entry { Relation = relationToAdd, AliasStart = aliasStartEntity, AliasEnd = aliasEndEntity, Hint = hint });
            return _entries.Count - 1;
        }

        public string GetAliasStart(int index) { return _entries[index].AliasStart; }
        public string GetAliasEnd(int index) { return _entries[index].AliasEnd; }
        public JoinHint GetHint(int index) { return _entries[index].Hint; }

        public void Clear()
        {
            _entries.Clear();
        }

        public IEnumerator<IRelation> GetEnumerator()
        {
            foreach (Entry entry in _entries)
            {
                yield return entry.Relation;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
