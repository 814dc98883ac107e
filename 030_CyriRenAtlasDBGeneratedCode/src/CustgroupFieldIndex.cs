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
	/// Enum definition for the fields for entity 'Custgroup'. Which fields are defined in this enum depends on the setting of the 'Excluded Fields' field
	/// on the General Tab in the Generator User Interface. Non-selected fields are not defined in this enum.
	/// </summary>
	public enum CustgroupFieldIndex
	{
		///<summary>Clearingperiod. </summary>
		Clearingperiod,
		///<summary>Custgroup. </summary>
		Custgroup,
		///<summary>Dataareaid. </summary>
		Dataareaid,
		///<summary>Name. </summary>
		Name,
		///<summary>Paymidtype. </summary>
		Paymidtype,
		///<summary>Paymtermid. </summary>
		Paymtermid,
		///<summary>Recid. </summary>
		Recid,
		///<summary>Recversion. </summary>
		Recversion,
		///<summary>Taxgroupid. </summary>
		Taxgroupid,
		/// <summary>AmountOfFields. Only available to be used as depicted value. Not a real value in the enum.</summary>
		AmountOfFields
	};
}
