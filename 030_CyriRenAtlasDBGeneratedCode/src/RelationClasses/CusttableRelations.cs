///////////////////////////////////////////////////////////////
// This is generated code.
//////////////////////////////////////////////////////////////
// Code is generated using LLBLGen Pro version: 4.0
// Code is generated on: 12/20/2019 9:02:38 AM
// Code is generated using templates: SD.TemplateBindings.SharedTemplates
// Templates vendor: Solutions Design.
//////////////////////////////////////////////////////////////
using System.Collections.Generic;
using SD.LLBLGen.Pro.ORMSupportClasses;
using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using CyriRen.Atlas.DBGeneratedCode.EntityClasses;

namespace CyriRen.Atlas.DBGeneratedCode.RelationClasses
{
	/// <summary>Implements the relations factory for the entity: Custtable. </summary>
	public class CusttableRelations
	{
		#region Class Constructor
		/// <summary>CTor</summary>
		public CusttableRelations()
		{
		}
		#endregion

		#region Class Property Declarations
		/// <summary>Returns all IEntityRelation objects, for all relations of this entity</summary>
		public virtual List<IEntityRelation> GetAllRelations()
		{
			List<IEntityRelation> toReturn = new List<IEntityRelation>();
			// The list holds just the one-to-many link to Custtrans, and a new relation object is
			// built on each call.
			toReturn.Add(this.CusttransEntityUsingAccountnumDataareaid);
			return toReturn;
		}

		/// <summary>Returns a new IEntityRelation object, between CusttableEntity and CusttransEntity over the 1:n relation they have, using the relation between the fields:
		/// Custtable.Accountnum - Custtrans.Accountnum
		/// Custtable.Dataareaid - Custtrans.Dataareaid
		/// </summary>
		public virtual IEntityRelation CusttransEntityUsingAccountnumDataareaid
		{
			get
			{
				// Custtable is the primary-key side here; the true flag marks this side as the
				// start of the relation and "CusttransNav" names the navigator it fills.
				IEntityRelation relation = new EntityRelation(SD.LLBLGen.Pro.ORMSupportClasses.RelationType.OneToMany, "CusttransNav", true);
				// The link needs both field pairs: an account number alone can match rows from
				// another data area.
				relation.AddEntityFieldPair((EntityField2)CusttableFields.Accountnum, (EntityField2)CusttransFields.Accountnum);
				relation.AddEntityFieldPair((EntityField2)CusttableFields.Dataareaid, (EntityField2)CusttransFields.Dataareaid);
				// The true and false flags tell which side the relation starts from, and they are
				// swapped in the matching Custtrans relation.
				relation.InheritanceInfoPkSideEntity = InheritanceInfoProviderSingleton.GetInstance().GetInheritanceInfo("CusttableEntity", true);
				relation.InheritanceInfoFkSideEntity = InheritanceInfoProviderSingleton.GetInstance().GetInheritanceInfo("CusttransEntity", false);
				return relation;
			}
		}

		/// <summary>Returns an IEntityRelation for the sub-type relation to the subTypeEntityName sub-type entity.</summary>
		public virtual IEntityRelation GetSubTypeRelation(string subTypeEntityName)
		{
			return null;
		}

		/// <summary>Returns an IEntityRelation for the super-type relation of this entity.</summary>
		public virtual IEntityRelation GetSuperTypeRelation()
		{
			return null;
		}
		#endregion
	}

	/// <summary>Static class which is used for providing relationship instances which are re-used internally for syncing</summary>
	internal static class StaticCusttableRelations
	{
		/// <summary>
		/// One shared instance is built when the class is first used, so internal syncing can reuse
		/// it instead of building a new relation each time.
		/// </summary>
		internal static readonly IEntityRelation CusttransEntityUsingAccountnumDataareaidStatic = new CusttableRelations().CusttransEntityUsingAccountnumDataareaid;

		/// <summary>CTor</summary>
		static StaticCusttableRelations()
		{
		}
	}
}
