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
	/// <summary>Implements the relations factory for the entity: Dimensions. </summary>
	public class DimensionsRelations
	{
		#region Class Constructor
		/// <summary>CTor</summary>
		public DimensionsRelations()
		{
		}
		#endregion

		#region Class Property Declarations
		/// <summary>Returns all IEntityRelation objects, for all relations of this entity</summary>
		public virtual List<IEntityRelation> GetAllRelations()
		{
			// Dimensions has no relations in this project, so the list is always empty.
			List<IEntityRelation> toReturn = new List<IEntityRelation>();
			return toReturn;
		}

		/// <summary>Returns an IEntityRelation for the sub-type relation to the subTypeEntityName sub-type entity.</summary>
		public virtual IEntityRelation GetSubTypeRelation(string subTypeEntityName)
		{
			// There is no inheritance hierarchy, so this always returns null whatever name is
			// given.
			return null;
		}

		/// <summary>Returns an IEntityRelation for the super-type relation of this entity.</summary>
		public virtual IEntityRelation GetSuperTypeRelation()
		{
			// Dimensions has no super-type, so this is always null.
			return null;
		}
		#endregion
	}

	/// <summary>Static class which is used for providing relationship instances which are re-used internally for syncing</summary>
	internal static class StaticDimensionsRelations
	{
		/// <summary>CTor</summary>
		static StaticDimensionsRelations()
		{
		}
	}
}
