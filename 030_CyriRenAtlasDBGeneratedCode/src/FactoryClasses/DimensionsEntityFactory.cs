using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>
	/// Factory to create new, empty Dimensions objects.
	/// </summary>
	[Serializable]
	public class DimensionsEntityFactory : EntityFactoryBase2<CyriRen.Atlas.DBGeneratedCode.EntityClasses.DimensionsEntity>
	{
		/// <summary> CTor</summary>
		public DimensionsEntityFactory() : 
				base("DimensionsEntity", EntityType.DimensionsEntity, false)
		{
		}
		/// <summary>Creates a new entity of the requested type, using the passed fields object.</summary>
		/// <param name="fields">Already initialized fields object to use for the entity. Can be an empty or filled fields object.</param>
		/// <returns>A newly created entity object as an IEntity2 instance.</returns>
		public override IEntity2 Create(IEntityFields2 fields) 
		{ 
			// DimensionsEntity(fields) keeps this fields object. A null argument makes it build an
			// empty one instead.
			IEntity2 toReturn = new CyriRen.Atlas.DBGeneratedCode.EntityClasses.DimensionsEntity(fields);
			return toReturn; 
		}
	}
}
