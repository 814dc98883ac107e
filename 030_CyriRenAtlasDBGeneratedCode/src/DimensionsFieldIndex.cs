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
	/// <summary>
	/// Enum definition for the fields for entity 'Dimensions'. Which fields are defined in this enum depends on the setting of the 'Excluded Fields' field
	/// on the General Tab in the Generator User Interface. Non-selected fields are not defined in this enum.
	/// </summary>
	public enum DimensionsFieldIndex
	{
		///<summary>Boldtypeface. </summary>
		Boldtypeface,
		///<summary>Closed. </summary>
		Closed,
		///<summary>Column_. </summary>
		Column_,
		///<summary>Companygroup. </summary>
		Companygroup,
		///<summary>Cosblockallocation. </summary>
		Cosblockallocation,
		///<summary>Cosblockdistribution. </summary>
		Cosblockdistribution,
		///<summary>Cosblockpostcost. </summary>
		Cosblockpostcost,
		///<summary>Cosblockpostwork. </summary>
		Cosblockpostwork,
		///<summary>Cosvalidfrom. </summary>
		Cosvalidfrom,
		///<summary>Cosvaliduntil. </summary>
		Cosvaliduntil,
		///<summary>Dataareaid. </summary>
		Dataareaid,
		///<summary>Description. </summary>
		Description,
		///<summary>Dimensioncode. </summary>
		Dimensioncode,
		///<summary>Incharge. </summary>
		Incharge,
		///<summary>Italic. </summary>
		Italic,
		///<summary>Lineexceed. </summary>
		Lineexceed,
		///<summary>Linesub. </summary>
		Linesub,
		///<summary>Num. </summary>
		Num,
		///<summary>Recid. </summary>
		Recid,
		///<summary>Recversion. </summary>
		Recversion,
		///<summary>Reversesign. </summary>
		Reversesign,
		///<summary>Underlinenumerals. </summary>
		Underlinenumerals,
		///<summary>Underlinetxt. </summary>
		Underlinetxt,
		/// <summary>AmountOfFields. Only available to be used as depicted value. Not a real value in the enum.</summary>
		AmountOfFields
	};
}
