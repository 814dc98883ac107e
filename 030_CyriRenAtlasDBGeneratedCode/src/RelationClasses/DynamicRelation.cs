///////////////////////////////////////////////////////////////
// This is generated code.
//////////////////////////////////////////////////////////////
// Code is generated using LLBLGen Pro version: 4.0
// Code is generated on: 12/20/2019 9:02:38 AM
// Code is generated using templates: SD.TemplateBindings.SharedTemplates
// Templates vendor: Solutions Design.
//////////////////////////////////////////////////////////////
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;
using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;

namespace CyriRen.Atlas.DBGeneratedCode.RelationClasses
{
	/// <summary>Represents a set of relations which together form the relation between 1 table and another table set represented by derived tables which are aliased to 1 new
	/// table to represent the other table set. This is a dynamic relation.</summary>
	[Serializable]
	public class DynamicRelation : DynamicRelationBase
	{
		/// <summary>CTor. Inits a dynamic relation with a core derived table. The core derived table will be used as the left operand of the dynamic relation</summary>
		/// <param name="leftOperand">The left operand.</param>
		public DynamicRelation(DerivedTableDefinition leftOperand)
		{
			// With only a left operand, the join hint is None, both aliases are empty and there is
			// no on-clause or right side, so this relation joins nothing.
			base.InitClass(global::SD.LLBLGen.Pro.ORMSupportClasses.JoinHint.None, string.Empty, string.Empty, null, leftOperand, null);
		}
		
		/// <summary>CTor. Inits a dynamic relation with the left operand derived table and right operand derived table.</summary>
		/// <param name="leftOperand">The left operand.</param>
		/// <param name="joinType">Join type to use between the two operands</param>
		/// <param name="rightOperand">The right operand.</param>
		/// <param name="onClause">the on clause to use in the join</param>
		public DynamicRelation(DerivedTableDefinition leftOperand, JoinHint joinType, DerivedTableDefinition rightOperand, IPredicate onClause)
		{
			// Two derived tables carry their own aliases, so the alias strings passed to the base
			// are empty.
			base.InitClass(joinType, string.Empty, string.Empty, onClause, leftOperand, rightOperand);
		}
		
		/// <summary>CTor. Inits a dynamic relation with the left operand derived table and right operand an aliased table.</summary>
		/// <param name="leftOperand">The left operand.</param>
		/// <param name="joinType">Type of the join.</param>
		/// <param name="rightOperand">The right operand.</param>
		/// <param name="aliasRightOperand">The alias right operand.</param>
		/// <param name="onClause">the on clause to use in the join</param>
		public DynamicRelation(DerivedTableDefinition leftOperand, JoinHint joinType, EntityType rightOperand, string aliasRightOperand, IPredicate onClause)
		{
			// The entity type is turned into a new entity instance only so its table can be used
			// as the right side; it needs an alias so the on-clause can refer to it.
			base.InitClass(joinType, string.Empty, aliasRightOperand, onClause, leftOperand, GeneralEntityFactory.Create(rightOperand));
		}
		
		/// <summary>CTor. Inits a dynamic relation with the left operand and right operand an aliased table.</summary>
		/// <param name="leftOperand">The left operand.</param>
		/// <param name="joinType">Type of the join.</param>
		/// <param name="rightOperand">The right operand.</param>
		/// <param name="aliasLeftOperand">The alias left operand.</param>
		/// <param name="aliasRightOperand">The alias right operand.</param>
		/// <param name="onClause">the on clause to use in the join</param>
		public DynamicRelation(EntityType leftOperand, JoinHint joinType, EntityType rightOperand, string aliasLeftOperand, string aliasRightOperand, IPredicate onClause)
		{
			// Both sides are entity tables, so each needs its own alias; two aliases that are the
			// same would make the references in the on-clause ambiguous.
			base.InitClass(joinType, aliasLeftOperand, aliasRightOperand, onClause, GeneralEntityFactory.Create(leftOperand), GeneralEntityFactory.Create(rightOperand));
		}
		
		/// <summary>Gets the inheritance info provider instance of the project this dynamic relation is used in.</summary>
		protected override IInheritanceInfoProvider GetInheritanceProvider()
		{
			// Uses the shared project provider so these joins resolve against the same hierarchy
			// information as the rest of the generated code.
			return InheritanceInfoProviderSingleton.GetInstance();
		}
	}
}
