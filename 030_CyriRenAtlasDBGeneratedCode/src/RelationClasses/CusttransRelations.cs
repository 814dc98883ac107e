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
	/// <summary>Implements the relations factory for the entity: Custtrans. </summary>
	public class CusttransRelations
	{
		#region Class Constructor
		/// <summary>CTor</summary>
		public CusttransRelations()
		{
		}
		#endregion

		#region Class Property Declarations
		/// <summary>Returns all IEntityRelation objects, for all relations of this entity</summary>
		public virtual List<IEntityRelation> GetAllRelations()
		{
			List<IEntityRelation> toReturn = new List<IEntityRelation>();
			// This is the mirror of the Custtable relation and must use the same field pairs.
			toReturn.Add(this.CusttableEntityUsingAccountnumDataareaid);
			return toReturn;
		}

		/// <summary>Returns a new IEntityRelation object, between CusttransEntity and CusttableEntity over the m:1 relation they have, using the relation between the fields:
		/// Custtrans.Accountnum - Custtable.Accountnum
		/// Custtrans.Dataareaid - Custtable.Dataareaid
		/// </summary>
		public virtual IEntityRelation CusttableEntityUsingAccountnumDataareaid
		{
			get
			{
				// The many-to-one side passes false where Custtable passes true, so the two
				// directions are told apart.
				IEntityRelation relation = new EntityRelation(SD.LLBLGen.Pro.ORMSupportClasses.RelationType.ManyToOne, "CusttableNav", false);
				// Each pair is listed primary-key field first, even from the foreign-key side, so
				// the order must not be swapped.
				relation.AddEntityFieldPair((EntityField2)CusttableFields.Accountnum, (EntityField2)CusttransFields.Accountnum);
				relation.AddEntityFieldPair((EntityField2)CusttableFields.Dataareaid, (EntityField2)CusttransFields.Dataareaid);
				relation.InheritanceInfoPkSideEntity = InheritanceInfoProviderSingleton.GetInstance().GetInheritanceInfo("CusttableEntity", false);
				// Custtrans is the side the relation starts from here, so the true flag goes on
				// the foreign-key side.
				relation.InheritanceInfoFkSideEntity = InheritanceInfoProviderSingleton.GetInstance().GetInheritanceInfo("CusttransEntity", true);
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
	internal static class StaticCusttransRelations
	{
		/// <summary>
		/// Built once when the class is first used and then shared; the getter itself always
		/// returns a new object.
		/// </summary>
		internal static readonly IEntityRelation CusttableEntityUsingAccountnumDataareaidStatic = new CusttransRelations().CusttableEntityUsingAccountnumDataareaid;

		/// <summary>CTor</summary>
		static StaticCusttransRelations()
		{
		}
	}
}
