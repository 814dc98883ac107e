using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>Class which implements the GeneralEntityFactory pattern. It will create an instance of a factory of the type specified</summary>
	[Serializable]
	public class GeneralEntityFactory
	{
		/// <summary>Creates a new IEntity2 object which represents the EntityType value by enum passed in.</summary>
		/// <param name="entityTypeToCreate">Entity type to create.</param>
		/// <returns>A new instance of TEntity.</returns>
		public static IEntity2 Create(EntityType entityTypeToCreate)
		{
			// An unhandled enum value leaves factory null.
			IEntityFactory2 factory = null;
			switch(entityTypeToCreate)
			{
				case EntityType.CustgroupEntity:
					factory = new CustgroupEntityFactory();
					break;
				case EntityType.CusttableEntity:
					factory = new CusttableEntityFactory();
					break;
				case EntityType.CusttransEntity:
					factory = new CusttransEntityFactory();
					break;
				case EntityType.DimensionsEntity:
					factory = new DimensionsEntityFactory();
					break;
			}
			IEntity2 entityToReturn = null;
			// With no factory, null is returned instead of an exception being thrown.
			if(factory != null)
			{
				// The parameterless Create builds the entity with a new, empty fields object.
				entityToReturn = factory.Create();
			}
			return entityToReturn;
		}
	}
}
