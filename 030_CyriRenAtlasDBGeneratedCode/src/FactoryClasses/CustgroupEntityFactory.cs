using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>
	/// Factory to create new, empty Custgroup objects.
	/// </summary>
	[Serializable]
	public class CustgroupEntityFactory : EntityFactoryBase2<CyriRen.Atlas.DBGeneratedCode.EntityClasses.CustgroupEntity>
	{
		/// <summary> CTor</summary>
		public CustgroupEntityFactory() : 
				base("CustgroupEntity", EntityType.CustgroupEntity, false)
		{
		}
		/// <summary>Creates a new entity of the requested type, using the passed fields object.</summary>
		/// <param name="fields">Already initialized fields object to use for the entity. Can be an empty or filled fields object.</param>
		/// <returns>A newly created entity object as an IEntity2 instance.</returns>
		public override IEntity2 Create(IEntityFields2 fields) 
		{ 
			// The given fields object is kept by the entity, so the values already read stay with
			// it.
			IEntity2 toReturn = new CyriRen.Atlas.DBGeneratedCode.EntityClasses.CustgroupEntity(fields);
			return toReturn; 
		}
	}
}
