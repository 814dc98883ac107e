///////////////////////////////////////////////////////////////
// This is generated code.
//////////////////////////////////////////////////////////////
// Code is generated using LLBLGen Pro version: 4.0
// Code is generated on: 12/20/2019 9:02:38 AM
// Code is generated using templates: SD.TemplateBindings.SharedTemplates
// Templates vendor: Solutions Design.
//////////////////////////////////////////////////////////////
using System;

namespace CyriRen.Atlas.DBGeneratedCode
{
	/// <summary>Enum type containing all the entity type names in the project. It's used to identify entity 
	/// type names throughout the framework code and the project</summary>
	public enum EntityType
	{
		/// <summary>CustgroupEntity</summary>
		CustgroupEntity,
		/// <summary>CusttableEntity</summary>
		CusttableEntity,
		/// <summary>CusttransEntity</summary>
		CusttransEntity,
		/// <summary>DimensionsEntity</summary>
		DimensionsEntity
	}
}
