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
	/// Enum definition for the fields for entity 'Custtrans'. Which fields are defined in this enum depends on the setting of the 'Excluded Fields' field
	/// on the General Tab in the Generator User Interface. Non-selected fields are not defined in this enum.
	/// </summary>
	public enum CusttransFieldIndex
	{
		///<summary>Accountnum. </summary>
		Accountnum,
		///<summary>Amountcur. </summary>
		Amountcur,
		///<summary>Amountmst. </summary>
		Amountmst,
		///<summary>Approved. </summary>
		Approved,
		///<summary>Approvedby. </summary>
		Approvedby,
		///<summary>Bankcentralbankpurposecode. </summary>
		Bankcentralbankpurposecode,
		///<summary>Bankcentralbankpurposetext. </summary>
		Bankcentralbankpurposetext,
		///<summary>Bankremittancefileid. </summary>
		Bankremittancefileid,
		///<summary>Billofexchangeid. </summary>
		Billofexchangeid,
		///<summary>Billofexchangeseqnum. </summary>
		Billofexchangeseqnum,
		///<summary>Billofexchangestatus. </summary>
		Billofexchangestatus,
		///<summary>Cancelledpayment. </summary>
		Cancelledpayment,
		///<summary>Cashdisccode. </summary>
		Cashdisccode,
		///<summary>Cashpayment. </summary>
		Cashpayment,
		///<summary>Closed. </summary>
		Closed,
		///<summary>Collectionletter. </summary>
		Collectionletter,
		///<summary>Collectionlettercode. </summary>
		Collectionlettercode,
		///<summary>Companybankaccountid. </summary>
		Companybankaccountid,
		///<summary>Controlnum. </summary>
		Controlnum,
		///<summary>Correct. </summary>
		Correct,
		///<summary>Createdby. </summary>
		Createdby,
		///<summary>Createddatetime. </summary>
		Createddatetime,
		///<summary>Createdtransactionid. </summary>
		Createdtransactionid,
		///<summary>Currencycode. </summary>
		Currencycode,
		///<summary>Custexchadjustmentrealized. </summary>
		Custexchadjustmentrealized,
		///<summary>Custexchadjustmentunrealized. </summary>
		Custexchadjustmentunrealized,
		///<summary>Dataareaid. </summary>
		Dataareaid,
		///<summary>DelCreatedtime. </summary>
		DelCreatedtime,
		///<summary>Deliverymode. </summary>
		Deliverymode,
		///<summary>DelModifiedtime. </summary>
		DelModifiedtime,
		///<summary>Dimension. </summary>
		Dimension,
		///<summary>Dimension2_. </summary>
		Dimension2_,
		///<summary>Dimension3_. </summary>
		Dimension3_,
		///<summary>Documentdate. </summary>
		Documentdate,
		///<summary>Documentnum. </summary>
		Documentnum,
		///<summary>Duedate. </summary>
		Duedate,
		///<summary>Eurotriangulation. </summary>
		Eurotriangulation,
		///<summary>Exchadjustment. </summary>
		Exchadjustment,
		///<summary>Exchrate. </summary>
		Exchrate,
		///<summary>Exchratesecond. </summary>
		Exchratesecond,
		///<summary>Fixedexchrate. </summary>
		Fixedexchrate,
		///<summary>Interest. </summary>
		Interest,
		///<summary>Invoice. </summary>
		Invoice,
		///<summary>Invoiceproject. </summary>
		Invoiceproject,
		///<summary>Lastexchadj. </summary>
		Lastexchadj,
		///<summary>Lastexchadjrate. </summary>
		Lastexchadjrate,
		///<summary>Lastexchadjvoucher. </summary>
		Lastexchadjvoucher,
		///<summary>Lastsettleaccountnum. </summary>
		Lastsettleaccountnum,
		///<summary>Lastsettlecompany. </summary>
		Lastsettlecompany,
		///<summary>Lastsettledate. </summary>
		Lastsettledate,
		///<summary>Lastsettlevoucher. </summary>
		Lastsettlevoucher,
		///<summary>Modifiedby. </summary>
		Modifiedby,
		///<summary>Modifieddatetime. </summary>
		Modifieddatetime,
		///<summary>Modifiedtransactionid. </summary>
		Modifiedtransactionid,
		///<summary>Offsetrecid. </summary>
		Offsetrecid,
		///<summary>Orderaccount. </summary>
		Orderaccount,
		///<summary>Paymid. </summary>
		Paymid,
		///<summary>Paymmanbatch. </summary>
		Paymmanbatch,
		///<summary>Paymmanlackdate. </summary>
		Paymmanlackdate,
		///<summary>Paymmethod. </summary>
		Paymmethod,
		///<summary>Paymmode. </summary>
		Paymmode,
		///<summary>Paymreference. </summary>
		Paymreference,
		///<summary>Paymspec. </summary>
		Paymspec,
		///<summary>Postingprofile. </summary>
		Postingprofile,
		///<summary>Postingprofileclose. </summary>
		Postingprofileclose,
		///<summary>Prepayment. </summary>
		Prepayment,
		///<summary>Reasonrefrecid. </summary>
		Reasonrefrecid,
		///<summary>Recid. </summary>
		Recid,
		///<summary>Recversion. </summary>
		Recversion,
		///<summary>Settleamountcur. </summary>
		Settleamountcur,
		///<summary>Settleamountmst. </summary>
		Settleamountmst,
		///<summary>Settlement. </summary>
		Settlement,
		///<summary>Taxinvoicesalesid. </summary>
		Taxinvoicesalesid,
		///<summary>Testerrorfield. </summary>
		Testerrorfield,
		///<summary>Thirdpartybankaccountid. </summary>
		Thirdpartybankaccountid,
		///<summary>Transdate. </summary>
		Transdate,
		///<summary>Transtype. </summary>
		Transtype,
		///<summary>Txt. </summary>
		Txt,
		///<summary>Voucher. </summary>
		Voucher,
		/// <summary>AmountOfFields. Only available to be used as depicted value. Not a real value in the enum.</summary>
		AmountOfFields
	};
}
