using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.FactoryClasses
{
	/// <summary>Static Factory class for entityfields. Using this class it's possible to obtain an existing IEntityField2 implementations</summary>
	public static class EntityFieldFactory
	{
		/// <summary>Creates an implementation of IEntityField2 based on the field index passed in which is of one of the Enum values declared in this namespace </summary>
		/// <param name="fieldIndex">Index of the field for which an EntityField object has to be created</param>
		/// <returns>A ready for use IEntityField2 implementation.</returns>
		public static IEntityField2 Create(System.Enum fieldIndex)
		{
			// The field is built from the shared field-info provider, so fieldIndex must be a
			// value of one of the generated field index enums.
			return new EntityField2(HelperClasses.FieldInfoProviderSingleton.GetInstance().GetFieldInfo(fieldIndex));
		}


		/// <summary>Creates an implementation of IEntityField2 for the object and field name passed in</summary>
		/// <param name="objectName">Name of the object / sourcetable/view for the field</param>
		/// <param name="fieldName">Name of the field for which to create an IEntityField2 implementation</param>
		/// <returns>Ready for use IEntityField2 object </returns>
		public static IEntityField2 Create(string objectName, string fieldName)
		{
			// Lookup is by the object name and field name, so both must match names the field-info
			// provider holds.
			return new EntityField2(HelperClasses.FieldInfoProviderSingleton.GetInstance().GetFieldInfo(objectName, fieldName));
		}
	}
}
