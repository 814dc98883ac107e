using System;
using System.Collections.Generic;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>Factory for EntityFields objects.</summary>
	public static class EntityFieldsFactory
	{
		#region Class Member Declarations
		/// <summary>
		/// Maps each EntityType to its enum name so field lookups need no per-call Enum.GetName.
		/// </summary>
		private static readonly Dictionary<EntityType, string> _entityTypeNamesCache;
		#endregion

		/// <summary>CCtor</summary>
		static EntityFieldsFactory()
		{
			_entityTypeNamesCache = new Dictionary<EntityType, string>();
			// Filled once in the static constructor and only read afterwards, so concurrent reads
			// need no locking.
			foreach(EntityType typeValue in Enum.GetValues(typeof(EntityType)))
			{
				// Add throws on a duplicate key, so two enum members sharing one numeric value
				// would make this type fail to initialize; GetName returns only one of their
				// names.
				_entityTypeNamesCache.Add(typeValue, Enum.GetName(typeof(EntityType), typeValue));
			}
		}
		
		#region Class Property Declarations
		/// <summary>Creates a new IEntityFields2 instance for the entity type specified</summary>
		/// <param name="relatedEntityType">Type of the entity to create an EntityFields object for.</param>
		/// <returns>Ready to use IEntityFields2 implementation</returns>
		/// <exception cref="FormatException">When the enum value containing the entity fieldinfo is out of bounds.</exception>
		public static IEntityFields2 CreateEntityFieldsObject(EntityType relatedEntityType)
		{
			// An EntityType value not declared in the enum is absent from the cache and causes a
			// KeyNotFoundException from the indexer; inheritance info is passed so that fields of
			// supertypes are included.
			return HelperClasses.FieldInfoProviderSingleton.GetInstance().GetEntityFields(HelperClasses.InheritanceInfoProviderSingleton.GetInstance(), 
																						  _entityTypeNamesCache[relatedEntityType]);
		}
		#endregion

		#region Class Member Methods
		/// <summary>Creates a new array of IEntityFields instances for the entity type specified</summary>
		/// <param name="entityName">Name of the entity to create a new structural array of IEntityField objects for.</param>
		/// <returns>Ready to use array of IEntityField implementations matching the entityfields contained in entity with
		/// the name entityName</returns>
		internal static IEntityFieldCore[] CreateFields(string entityName)
		{
			// Returns only the field array, without an IEntityFields2 wrapper or inheritance info,
			// for use inside this assembly.
			return HelperClasses.FieldInfoProviderSingleton.GetInstance().GetEntityFieldsArray(entityName);
		}
		#endregion
	}
}
