using System;
using System.Collections.Generic;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>Factory singleton designed to produce a factory object for the type specified</summary>
	[Serializable]
	public static class EntityFactoryFactory
	{
		/// <summary>
		/// This is filled only by the static constructor and never changed after it.
		/// </summary>
		private static Dictionary<Type, IEntityFactory2> _factoryPerType = new Dictionary<Type,IEntityFactory2>();

		/// <summary>CTor</summary>
		static EntityFactoryFactory()
		{
			// pump all entity factories into the lookup hashtable
			Array enumValues = Enum.GetValues(typeof(EntityType));
			// Every EntityType value must be handled by GeneralEntityFactory. A null result would
			// fail in GetType and abort type initialization.
			foreach(int value in enumValues)
			{
				IEntity2 dummyEntity = GeneralEntityFactory.Create((EntityType)value);
				// Add throws if two enum values produce the same entity type.
				_factoryPerType.Add(dummyEntity.GetType(), dummyEntity.GetEntityFactory());
			}
		}
		
		/// <summary>Gets an instance of a factory for the entity type indicated. Used for producing a factory object for the passed in TypeOfEntity enum value.</summary>
		/// <param name="typeOfEntity">Type of the entity.</param>
		/// <returns>an instance of a factory for the entity type indicated.</returns>
		public static IEntityFactory2 GetFactory(Type typeOfEntity)
		{
			IEntityFactory2 factoryToReturn = null;
			// An unknown type leaves the result null instead of throwing.
			_factoryPerType.TryGetValue(typeOfEntity, out factoryToReturn);
			return factoryToReturn;
		}
		
		/// <summary>Gets an instance of a factory for the entity type indicated. Used for producing a factory object for the passed in TypeOfEntity enum value.</summary>
		/// <param name="typeOfEntity">Type of the entity.</param>
		/// <returns>an instance of a factory for the entity type indicated.</returns>
		public static IEntityFactory2 GetFactory(EntityType typeOfEntity)
		{
			// A throwaway entity is built only to find its runtime type.
			return GetFactory(GeneralEntityFactory.Create(typeOfEntity).GetType());
		}
	}
}
