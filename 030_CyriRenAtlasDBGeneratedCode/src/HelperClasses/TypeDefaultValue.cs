//////////////////////////////////////////////////////////////
// This is generated code.
//////////////////////////////////////////////////////////////
// Code is generated using LLBLGen Pro version: 4.0
//////////////////////////////////////////////////////////////

using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.HelperClasses
{
	/// <summary>
	/// TypeDefaultValue demo helper class which provides a default value for a type as C# can't produce default values
	/// for types which can't be null. 
	/// </summary>
	[Serializable]
	public class TypeDefaultValue : ITypeDefaultValue
	{
		#region Class Construction
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TypeDefaultValue"/> class.
		/// </summary>
		public TypeDefaultValue()
		{
		}
		
		#endregion

		#region ITypeDefaultValue Members

		/// <summary>
		/// Returns the default value for the type specified. 
		/// </summary>
		/// <param name="defaultValueType">Type of the default value.</param>
		/// <returns>
		/// The default value for the type specified.
		/// </returns>
		public object DefaultValue(Type defaultValueType)
		{
			return GetDefaultValue(defaultValueType);
		}

		/// <summary>
		/// Returns the default value for the type specified. 
		/// </summary>
		/// <param name="defaultValueType">Type of the default value.</param>
		/// <returns>The default value for the type specified</returns>
		public static object GetDefaultValue(Type defaultValueType)
		{
			object toReturn = null;
			
			// Only the types listed below get a value; any other type code, including Char and the
			// unsigned integers, returns null.
			switch(Type.GetTypeCode(defaultValueType))
			{
				case TypeCode.String:
					// A string gets an empty string rather than null, so callers can use the
					// result without a null check.
					toReturn = string.Empty;
					break;
				case TypeCode.Boolean:
					toReturn = false;
					break;
				case TypeCode.Byte:
					toReturn = (byte)0;
					break;
				case TypeCode.DateTime:
					// DateTime.MinValue stands in for a missing date because DateTime cannot hold
					// null.
					toReturn = DateTime.MinValue;
					break;
				case TypeCode.Decimal:
					toReturn = 0.0M;
					break;
				case TypeCode.Double:
					toReturn = 0.0;
					break;
				case TypeCode.Int16:
					toReturn = (short)0;
					break;
				case TypeCode.Int32:
					toReturn = 0;
					break;
				case TypeCode.Int64:
					toReturn = (long)0;
					break;
				case TypeCode.Object:
					// TypeCode.Object covers every other reference or struct type, so the full
					// type name is used to pick out Guid and byte arrays.
					switch(defaultValueType.UnderlyingSystemType.FullName)
					{
						case "System.Guid":
							toReturn = Guid.Empty;
							break;
						case "System.Byte[]":
							// Each call returns a new empty array, so callers never share a
							// buffer.
							toReturn = new byte[] {};
							break;
					}
					// Any other Object type falls through with null.
					break;
				case TypeCode.Single:
					toReturn = (Single)0;
					break;
			}
			return toReturn;
		}

		#endregion
	}
}
