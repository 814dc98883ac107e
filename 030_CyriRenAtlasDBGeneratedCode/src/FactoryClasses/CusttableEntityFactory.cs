using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>
	/// Factory to create new, empty Custtable objects.
	/// </summary>
	[Serializable]
	public class CusttableEntityFactory : EntityFactoryBase2<CyriRen.Atlas.DBGeneratedCode.EntityClasses.CusttableEntity>
	{
		/// <summary> CTor</summary>
		public CusttableEntityFactory() : 
				base("CusttableEntity", EntityType.CusttableEntity, false)
		{
		}
		/// <summary>Creates a new entity of the requested type, using the passed fields object.</summary>
		/// <param name="fields">Already initialized fields object to use for the entity. Can be an empty or filled fields object.</param>
		/// <returns>A newly created entity object as an IEntity2 instance.</returns>
		public override IEntity2 Create(IEntityFields2 fields) 
		{ 
			// The entity keeps the passed fields object rather than creating a new one, so values
			// read earlier are preserved.
			IEntity2 toReturn = new CyriRen.Atlas.DBGeneratedCode.EntityClasses.CusttableEntity(fields);
			return toReturn; 
		}
	}
}
