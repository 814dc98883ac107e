// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: entity factories and the element creator base.
using System;
using System.Collections.Generic;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>A factory of one entity type.</summary>
    public interface IEntityFactoryCore
    {
        string ForEntityName { get; }
    }

    /// <summary>A factory of one adapter entity type.</summary>
    public interface IEntityFactory2 : IEntityFactoryCore
    {
        IEntity2 Create();
        IEntity2 Create(IEntityFields2 fields);
        IEntityFields2 CreateFields();
        IEntityFields2 CreateHierarchyFields();
        IEntityCollection2 CreateEntityCollection();
        IEntity2 CreateEntityFromEntityTypeValue(int entityTypeValue);
        IRelationCollection CreateHierarchyRelations(string objectAlias);
        IEntityFactory2 GetEntityFactory(object[] fieldValues, Dictionary<string, int> entityFieldStartIndexesPerEntity);
        IPredicateExpression GetEntityTypeFilter(bool negate, string objectAlias);
    }

    /// <summary>Base of the generated entity factories.</summary>
    [Serializable]
    public abstract class EntityFactoryCore2 : IEntityFactory2
    {
        private readonly string _entityName;

        protected EntityFactoryCore2(string entityName)
        {
            _entityName = entityName;
        }

        public string ForEntityName { get { return _entityName; } }

        /// <summary>A new entity with a new, empty field set.</summary>
        public virtual IEntity2 Create()
        {
            return Create(CreateFields());
        }

        /// <summary>A new entity around the fields given; the generated factory of each entity type provides it.</summary>
        public virtual IEntity2 Create(IEntityFields2 fields)
        {
            throw new NotSupportedException(GetType().Name + " does not create " + _entityName + " entities from fields.");
        }

        public abstract IEntityFields2 CreateFields();
        public abstract IEntityCollection2 CreateEntityCollection();
        public abstract IEntity2 CreateEntityFromEntityTypeValue(int entityTypeValue);

        /// <summary>Outside a hierarchy the hierarchy fields are the entity's own fields.</summary>
        public virtual IEntityFields2 CreateHierarchyFields()
        {
            return CreateFields();
        }

        public virtual IRelationCollection CreateHierarchyRelations(string objectAlias)
        {
            return new RelationCollection();
        }

        public virtual IEntityFactory2 GetEntityFactory(object[] fieldValues, Dictionary<string, int> entityFieldStartIndexesPerEntity)
        {
            return this;
        }

        public virtual IPredicateExpression GetEntityTypeFilter(bool negate, string objectAlias)
        {
            return null;
        }
    }

    /// <summary>Hands out one shared instance per factory type.</summary>
    public static class EntityFactoryCache2
    {
        private static readonly Dictionary<Type, IEntityFactory2> _factories = new Dictionary<Type, IEntityFactory2>();
        private static readonly object _lock = new object();

        public static IEntityFactory2 GetEntityFactory(Type factoryType)
        {
            if (factoryType == null)
            {
                throw new ArgumentNullException("factoryType");
            }
            lock (_lock)
            {
                IEntityFactory2 factory;
                if (!_factories.TryGetValue(factoryType, out factory))
                {
                    factory = (IEntityFactory2)Activator.CreateInstance(factoryType);
                    _factories.Add(factoryType, factory);
                }
                return factory;
            }
        }
    }

    /// <summary>Creates the generated elements (factories, result set fields) for the framework.</summary>
    public interface IElementCreator2
    {
        IEntityFactory2 GetFactory(int entityTypeValue);
        IEntityFactory2 GetFactory(Type typeOfEntity);
        IEntityFields2 CreateResultsetFields(int numberOfFields);
    }

    /// <summary>Base of the generated ElementCreator.</summary>
    public abstract class ElementCreatorBase
    {
        public abstract IDynamicRelation CreateDynamicRelation(DerivedTableDefinition leftOperand);
        public abstract IDynamicRelation CreateDynamicRelation(DerivedTableDefinition leftOperand, JoinHint joinType, DerivedTableDefinition rightOperand, IPredicate onClause);
        public abstract IDynamicRelation CreateDynamicRelation(DerivedTableDefinition leftOperand, JoinHint joinType, string rightOperandEntityName, string aliasRightOperand, IPredicate onClause);
        public abstract IDynamicRelation CreateDynamicRelation(string leftOperandEntityName, JoinHint joinType, string rightOperandEntityName, string aliasLeftOperand, string aliasRightOperand, IPredicate onClause);
        public abstract IInheritanceInfoProvider ObtainInheritanceInfoProviderInstance();
        protected abstract IEntityFactoryCore GetFactoryImpl(int entityTypeValue);
        protected abstract IEntityFactoryCore GetFactoryImpl(Type typeOfEntity);
    }
}
