using System;
using SD.LLBLGen.Pro.ORMSupportClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>
	/// <see cref="IElementCreator2"/> implementation. This class is thread-safe.</summary>
	public class ElementCreator : ElementCreatorBase, IElementCreator2
	{
		#region Class Member Declarations
		#endregion
		
		#region IElementCreatorCore Methods
		/// <summary>Creates a factory for an entity instance of the entity type specified as the value passed in</summary>
		/// <param name="entityTypeValue">An integer (enum) value which specifies for which entity type a new factory should be created.</param>
		/// <returns>The requested factory</returns>
		/// <exception cref="InvalidOperationException">When no factory is found for the passed in value.</exception>
		/// <remarks>When passing a bad value to the method, in light of inheritance, it's likely that you'll receive
		/// a FieldIndexOutOfRangeException exception, although it might be that some other spurious exception is thrown.</remarks>
		public IEntityFactory2 GetFactory(int entityTypeValue)
		{
			// The cast to IEntityFactory2 relies on every factory returned by GetFactoryImpl also
			// implementing the adapter interface; a factory that does not throws
			// InvalidCastException here.
			return (IEntityFactory2)GetFactoryImpl(entityTypeValue);
		}

		/// <summary>Creates a factory for an entity instance of the entity Type specified</summary>
		/// <param name="typeOfEntity">The type of entity for which a new factory has to be created.</param>
		/// <returns>The requested factory</returns>
		/// <exception cref="InvalidOperationException">When no factory is found for the passed in value.</exception>
		public IEntityFactory2 GetFactory(Type typeOfEntity)
		{
			// Same cast as the integer overload, so both lookups must hand back IEntityFactory2
			// instances.
			return (IEntityFactory2)GetFactoryImpl(typeOfEntity);
		}
	
		/// <summary>Creates a new IEntityFields2 implementation which is suited for creating resultsets</summary>
		/// <param name="numberOfFields">The number of entity fields needed.</param>
		/// <returns>Ready to use implementation of IEntityFields2.</returns>
		public IEntityFields2 CreateResultsetFields(int numberOfFields)
		{
			// The field count is fixed here; result-set fields are then filled by index, so the
			// number must match the columns to be projected.
			return new ResultsetFields(numberOfFields);
		}
		#endregion

		#region IElementCreatorCore overrides
		/// <summary>Create a dynamic relation without specifying an explicit join clause, e.g. CustomerEntity.SalesOrderEntity.LinkTo1ToN.</summary>
		/// <param name="leftOperand">Left operand in the join tree.</param>
		/// <returns>Ready to use dynamic relation, for specifying an entity got a related entity with that relation</returns>
		public override IDynamicRelation CreateDynamicRelation(DerivedTableDefinition leftOperand)
		{
			// Only the left operand is supplied; the join type, right side and predicate are left
			// to be set on the returned relation.
			return new RelationClasses.DynamicRelation(leftOperand);
		}


		/// <summary>Creates a dynamic relation without a predefined meaning to use in a join. Ready for use.</summary>
		/// <param name="leftOperand">Left operand in the join tree.</param>
		/// <param name="joinType">The type of the join between the leftOperand and the rightOperand.</param>
		/// <param name="rightOperand">The right operand in the join tree.</param>
		/// <param name="onClause">Join predicate for the join between the operands. Can be null if:
		/// - leftOperand and rightOperand are relatable by a relation known in the RelationFactory
		/// - leftOperand has already a predicate for the join (stored in DerivedTableDefinition.OnPredicate).</param>
		/// <returns>ready to use dynamic relation</returns>
		public override IDynamicRelation CreateDynamicRelation(DerivedTableDefinition leftOperand, JoinHint joinType, DerivedTableDefinition rightOperand, IPredicate onClause)
		{
			// onClause may be null only under the conditions listed above; otherwise the join has
			// no predicate to emit.
			return new RelationClasses.DynamicRelation(leftOperand, joinType, rightOperand, onClause);
		}


		/// <summary>Creates a dynamic relation which can be used by joins. Ready for use.</summary>
		/// <param name="leftOperand">Left operand in the join tree.</param>
		/// <param name="joinType">The type of the join between the leftOperand and the rightOperand.</param>
		/// <param name="rightOperandEntityName">The name of the right operand's entity.</param>
		/// <param name="aliasRightOperand">The alias to use in the join</param>
		/// <param name="onClause">Join predicate for the join between the operands. Can be null if:
		/// - leftOperand and rightOperand are relatable by a relation known in the RelationFactory
		/// - leftOperand has already a predicate for the join (stored in DerivedTableDefinition.OnPredicate).</param>
		/// <returns>ready to use dynamic relation</returns>
		public override IDynamicRelation CreateDynamicRelation(DerivedTableDefinition leftOperand, JoinHint joinType, string rightOperandEntityName, string aliasRightOperand, IPredicate onClause)
		{
			// Enum.Parse with ignoreCase false means the entity name must match an EntityType
			// member exactly, including case; an unknown or null name throws rather than yielding
			// a default entity.
			return new RelationClasses.DynamicRelation(leftOperand, joinType, (EntityType)Enum.Parse(typeof(EntityType), rightOperandEntityName, false), aliasRightOperand, onClause);
		}
		

		/// <summary>Creates a dynamic relation which can be used by joins. Ready for use.</summary>
		/// <param name="leftOperandEntityName">The name of the entity in the left operand.</param>
		/// <param name="joinType">The type of the join between the leftOperand and the rightOperand.</param>
		/// <param name="rightOperandEntityName">The name of the right operand's entity.</param>
		/// <param name="aliasLeftOperand">The alias to use in the join for the left operand</param>
		/// <param name="aliasRightOperand">The alias to use in the join</param>
		/// <param name="onClause">Join predicate for the join between the operands. Can be null if:
		/// - leftOperand and rightOperand are relatable by a relation known in the RelationFactory
		/// - leftOperand has already a predicate for the join (stored in DerivedTableDefinition.OnPredicate).</param>
		/// <returns>ready to use dynamic relation</returns>
		public override IDynamicRelation CreateDynamicRelation(string leftOperandEntityName, JoinHint joinType, string rightOperandEntityName, string aliasLeftOperand, string aliasRightOperand, IPredicate onClause)
		{
			// Both names are parsed the same case-sensitive way, left before right, so a bad left
			// name throws before the right name is examined.
			return new RelationClasses.DynamicRelation((EntityType)Enum.Parse(typeof(EntityType), leftOperandEntityName, false), joinType, (EntityType)Enum.Parse(typeof(EntityType), rightOperandEntityName, false), aliasLeftOperand, aliasRightOperand, onClause);
		}
		
		/// <summary>Obtains an instance of an InheritanceInfoProvider to the ORM support client code</summary>
		/// <returns>Ready to use IInheritanceInfoProvider instance</returns>
		/// <remarks>Only the generated code has knowledge of the available entities and their inheritance schemes. 
		/// This method is used to supply the ORM Framework with this knowledge in the form of a
		/// InheritanceInfoProvider object</remarks>
		public override IInheritanceInfoProvider ObtainInheritanceInfoProviderInstance()
		{
			// A shared instance is handed out rather than a new one, so inheritance data is built
			// once and reused across all callers.
			return HelperClasses.InheritanceInfoProviderSingleton.GetInstance();
		}
		#endregion

		#region Class Property Declarations
		#endregion
		#region GetFactoryImpl
		/// <summary>Creates a factory for an entity instance of the entity type specified as the value passed in</summary>
		/// <param name="entityTypeValue">An integer (enum) value which specifies for which entity type a new factory should be created.</param>
		/// <returns>The requested factory</returns>
		/// <remarks>When passing a bad value to the method, in light of inheritance, it's likely that you'll receive
		/// a FieldIndexOutOfRangeException exception, although it might be that some other spurious exception is thrown.</remarks>
		/// <exception cref="InvalidOperationException">When no factory is found for the passed in value.</exception>
		protected override IEntityFactoryCore GetFactoryImpl(int entityTypeValue)
		{
			// The cast to EntityType does not validate the integer, so an undefined value reaches
			// the factory lookup, which is where the exceptions described above arise.
			return FactoryClasses.EntityFactoryFactory.GetFactory((EntityType)entityTypeValue);
		}
		
		/// <summary>Creates a factory for an entity instance of the Type specified</summary>
		/// <param name="typeOfEntity">The type of the entity for which a new factory has to be created.</param>
		/// <returns>The requested factory</returns>
		/// <exception cref="InvalidOperationException">When no factory is found for the passed in value.</exception>
		protected override IEntityFactoryCore GetFactoryImpl(Type typeOfEntity)
		{
			// Lookup is by CLR type, so the type passed must be one the generated factory map
			// knows about.
			return FactoryClasses.EntityFactoryFactory.GetFactory(typeOfEntity);
		}
		#endregion		
	}
}
