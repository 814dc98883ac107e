using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>
	/// Factory to create new, empty Custtrans objects.
	/// </summary>
	[Serializable]
	public class CusttransEntityFactory : EntityFactoryBase2<CyriRen.Atlas.DBGeneratedCode.EntityClasses.CusttransEntity>
	{
		/// <summary> CTor</summary>
		public CusttransEntityFactory() : 
				base("CusttransEntity", EntityType.CusttransEntity, false)
		{
		}
		/// <summary>Creates a new entity of the requested type, using the passed fields object.</summary>
		/// <param name="fields">Already initialized fields object to use for the entity. Can be an empty or filled fields object.</param>
		/// <returns>A newly created entity object as an IEntity2 instance.</returns>
		public override IEntity2 Create(IEntityFields2 fields) 
		{ 
			// The passed fields object becomes the entity's fields as it is, so values already
			// filled stay in place.
			IEntity2 toReturn = new CyriRen.Atlas.DBGeneratedCode.EntityClasses.CusttransEntity(fields);
			return toReturn; 
		}
	}
}
