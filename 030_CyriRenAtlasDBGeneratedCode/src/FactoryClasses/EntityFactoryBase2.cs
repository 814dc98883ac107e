using System;
using System.Collections.Generic;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>Base class for all EntityFactory classes, which act as Factory classes for entities.</summary>
	/// <typeparam name="TEntity">entity type tobe created by this factory</typeparam>
	[Serializable]
	public class EntityFactoryBase2<TEntity> : EntityFactoryCore2 where TEntity : EntityBase2, IEntity2
	{
		/// <summary>
		/// Both values are fixed at construction and never change afterwards.
		/// </summary>
		private readonly EntityType _typeOfEntity;
		private readonly bool _isInHierarchy;
		
		/// <summary>CTor</summary>
		/// <param name="entityName">Name of the entity.</param>
		/// <param name="typeOfEntity">The type of entity.</param>
		/// <param name="isInHierarchy">Switch indicating if this entity is in a hierarchy.</param>
		public EntityFactoryBase2(string entityName, EntityType typeOfEntity, bool isInHierarchy): base(entityName)
		{
			_typeOfEntity = typeOfEntity;
			_isInHierarchy = isInHierarchy;
		}

		/// <summary>Creates a new IEntityFields2 object.</summary>
		/// <returns>the created IEntityFields2 object</returns>
		public override IEntityFields2 CreateFields()
		{
			// Fields are built from the enum value, so _typeOfEntity must describe the same entity
			// as TEntity.
			return EntityFieldsFactory.CreateEntityFieldsObject(_typeOfEntity);
		}
		
		/// <summary>Creates a new, empty, entity instance which will represent the passed in type value identifying the entity type</summary>
		/// <param name="entityTypeValue">Type value of the entity to create an instance of.</param>
		/// <returns>a new TEntity instance</returns>
		public override IEntity2 CreateEntityFromEntityTypeValue(int entityTypeValue)
		{
			// This does not go through TEntity and can produce any entity type.
			// GeneralEntityFactory returns null for a value it does not handle.
			return GeneralEntityFactory.Create((EntityType)entityTypeValue);
		}
		
		/// <summary>Creates the hierarchy relations for the target entity for hierarchy construction / loading</summary>
		/// <param name="objectAlias">The alias of the target table for which the hierarchy relations are for</param>
		/// <returns></returns>
		public override IRelationCollection CreateHierarchyRelations(string objectAlias)
		{
			// The lookup is keyed by ForEntityName, which is the name passed to the base
			// constructor.
			return InheritanceInfoProviderSingleton.GetInstance().GetHierarchyRelations(this.ForEntityName, objectAlias);
		}

		/// <summary>Creates an IEntityFactory instance which is able to create instances of the type which will be
		/// mapped on the TargetTableName and used in a hierarchical structure.</summary>
		/// <param name="fieldValues">Values of the fields which are read from the database</param>
		/// <param name="entityFieldStartIndexesPerEntity">Start indexes of the entity fields per entity stored in the fieldValues array. 
		/// In an inheritance hierarchy not all fields read have to belong to the entity type to create an instance for. Only
		/// the fields which point into the fieldValues array from the indicated start index and upwards belong to the entity type
		/// to create an instance for. This dictionary contains the index per entity type.
		/// </param>
		/// <returns>IEntityFactory instance which is able to create an instance of the entity type mapped on the TargetTableName,
		/// or null if this is not possible. This can be the case in inheritance hierarchies.</returns>
		public override IEntityFactory2 GetEntityFactory(object[] fieldValues, Dictionary<string, int> entityFieldStartIndexesPerEntity)
		{
			// The provider may return null, for example outside an inheritance hierarchy.
			IEntityFactory2 toReturn = (IEntityFactory2)InheritanceInfoProviderSingleton.GetInstance().GetEntityFactory(this.ForEntityName, fieldValues, entityFieldStartIndexesPerEntity);
			if(toReturn == null)
			{
				// In that case this factory builds the entity itself.
				toReturn = this;
			}
			return toReturn;		
		}
		
		/// <summary>Gets the inheritance filter, which is a predicate expression limiting the set of targeted entities by the type which the targeted
		/// instance should be. If is not meant to filter on the TargetTableName, it will use the targettablename passed as the target of the filter.</summary>
		/// <param name="negate">Flag to negate the filter (NOT filter)</param>
		/// <param name="objectAlias">The alias to use for the target table to filter</param>
		/// <returns>IPredicateExpression with the filter to limit the targeted entities to those in the same inheritance hierarchy</returns>
		public override IPredicateExpression GetEntityTypeFilter(bool negate, string objectAlias)
		{
			return InheritanceInfoProviderSingleton.GetInstance().GetEntityTypeFilter(this.ForEntityName, objectAlias, negate);
		}

		/// <summary>Creates a new IEntityCollection object</summary>
		/// <returns>The newly created IEntityCollection object</returns>
		public override IEntityCollection2 CreateEntityCollection() 
		{
			// The collection is bound to this factory, so the entities it creates are of type
			// TEntity.
			return new EntityCollection<TEntity>(this);
		}

		/// <summary>Creates a new IEntityFields object for use with hierarchy loading</summary>
		/// <returns>The newly created IEntityFields object.</returns>
		public override IEntityFields2 CreateHierarchyFields()
		{
			// Only entities in a hierarchy load hierarchy fields. All four factories shown pass
			// false here.
			if(!_isInHierarchy)
			{
				return base.CreateHierarchyFields();
			}
			return new EntityFields2(InheritanceInfoProviderSingleton.GetInstance().GetHierarchyFields(this.ForEntityName), InheritanceInfoProviderSingleton.GetInstance(), null);
		}
	}
}
