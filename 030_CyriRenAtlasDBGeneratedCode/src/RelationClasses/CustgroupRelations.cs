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
	/// <summary>Implements the relations factory for the entity: Custgroup. </summary>
	public class CustgroupRelations
	{
		#region Class Constructor
		/// <summary>CTor</summary>
		public CustgroupRelations()
		{
		}
		#endregion

		#region Class Property Declarations
		/// <summary>Returns all IEntityRelation objects, for all relations of this entity</summary>
		public virtual List<IEntityRelation> GetAllRelations()
		{
			// Custgroup defines no relations, so a new empty list is returned on each call and
			// callers may change it freely.
			List<IEntityRelation> toReturn = new List<IEntityRelation>();
			return toReturn;
		}

		/// <summary>Returns an IEntityRelation for the sub-type relation to the subTypeEntityName sub-type entity.</summary>
		public virtual IEntityRelation GetSubTypeRelation(string subTypeEntityName)
		{
			// Custgroup is not part of an inheritance hierarchy, so there is never a sub-type
			// relation, whatever name is passed.
			return null;
		}

		/// <summary>Returns an IEntityRelation for the super-type relation of this entity.</summary>
		public virtual IEntityRelation GetSuperTypeRelation()
		{
			// Custgroup has no super-type, so this is always null.
			return null;
		}
		#endregion
	}

	/// <summary>Static class which is used for providing relationship instances which are re-used internally for syncing</summary>
	internal static class StaticCustgroupRelations
	{
		/// <summary>CTor</summary>
		static StaticCustgroupRelations()
		{
		}
	}
}
