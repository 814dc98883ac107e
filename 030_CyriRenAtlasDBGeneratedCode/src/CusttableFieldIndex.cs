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
	/// Enum definition for the fields for entity 'Custtable'. Which fields are defined in this enum depends on the setting of the 'Excluded Fields' field
	/// on the General Tab in the Generator User Interface. Non-selected fields are not defined in this enum.
	/// </summary>
	public enum CusttableFieldIndex
	{
		///<summary>Accountnum. </summary>
		Accountnum,
		///<summary>Accountstatement. </summary>
		Accountstatement,
		///<summary>Address. </summary>
		Address,
		///<summary>Bankaccount. </summary>
		Bankaccount,
		///<summary>Bankcentralbankpurposecode. </summary>
		Bankcentralbankpurposecode,
		///<summary>Bankcentralbankpurposetext. </summary>
		Bankcentralbankpurposetext,
		///<summary>Blocked. </summary>
		Blocked,
		///<summary>Cashdisc. </summary>
		Cashdisc,
		///<summary>Cellularphone. </summary>
		Cellularphone,
		///<summary>City. </summary>
		City,
		///<summary>Clearingperiod. </summary>
		Clearingperiod,
		///<summary>Commissiongroup. </summary>
		Commissiongroup,
		///<summary>Companychainid. </summary>
		Companychainid,
		///<summary>Companyidnaf. </summary>
		Companyidnaf,
		///<summary>Companyidsiret. </summary>
		Companyidsiret,
		///<summary>Contactpersonid. </summary>
		Contactpersonid,
		///<summary>Countryregionid. </summary>
		Countryregionid,
		///<summary>County. </summary>
		County,
		///<summary>Createddatetime. </summary>
		Createddatetime,
		///<summary>Creditmax. </summary>
		Creditmax,
		///<summary>Creditrating. </summary>
		Creditrating,
		///<summary>Currency. </summary>
		Currency,
		///<summary>Custclassificationid. </summary>
		Custclassificationid,
		///<summary>Custgroup. </summary>
		Custgroup,
		///<summary>Custitemgroupid. </summary>
		Custitemgroupid,
		///<summary>Dataareaid. </summary>
		Dataareaid,
		///<summary>Destinationcodeid. </summary>
		Destinationcodeid,
		///<summary>Dimension. </summary>
		Dimension,
		///<summary>Dimension2_. </summary>
		Dimension2_,
		///<summary>Dimension3_. </summary>
		Dimension3_,
		///<summary>Dlvmode. </summary>
		Dlvmode,
		///<summary>Dlvreason. </summary>
		Dlvreason,
		///<summary>Dlvterm. </summary>
		Dlvterm,
		///<summary>Einvoiceeannum. </summary>
		Einvoiceeannum,
		///<summary>Email. </summary>
		Email,
		///<summary>Enddisc. </summary>
		Enddisc,
		///<summary>Enterprisenumber. </summary>
		Enterprisenumber,
		///<summary>Factoringaccount. </summary>
		Factoringaccount,
		///<summary>Fiscalcode. </summary>
		Fiscalcode,
		///<summary>Forecastdmpinclude. </summary>
		Forecastdmpinclude,
		///<summary>Freightzone. </summary>
		Freightzone,
		///<summary>Girotype. </summary>
		Girotype,
		///<summary>Girotypecollectionletter. </summary>
		Girotypecollectionletter,
		///<summary>Girotypefreetextinvoice. </summary>
		Girotypefreetextinvoice,
		///<summary>Girotypeinterestnote. </summary>
		Girotypeinterestnote,
		///<summary>Girotypeprojinvoice. </summary>
		Girotypeprojinvoice,
		///<summary>Identificationnumber. </summary>
		Identificationnumber,
		///<summary>Incltax. </summary>
		Incltax,
		///<summary>Intercompanyallowindirectcre80. </summary>
		Intercompanyallowindirectcre80,
		///<summary>Intercompanyautocreateorders. </summary>
		Intercompanyautocreateorders,
		///<summary>Intercompanydirectdelivery. </summary>
		Intercompanydirectdelivery,
		///<summary>Inventlocation. </summary>
		Inventlocation,
		///<summary>Inventsiteid. </summary>
		Inventsiteid,
		///<summary>Invoiceaccount. </summary>
		Invoiceaccount,
		///<summary>Invoiceaddress. </summary>
		Invoiceaddress,
		///<summary>Languageid. </summary>
		Languageid,
		///<summary>Linedisc. </summary>
		Linedisc,
		///<summary>Lineofbusinessid. </summary>
		Lineofbusinessid,
		///<summary>Maincontactid. </summary>
		Maincontactid,
		///<summary>Mandatorycreditlimit. </summary>
		Mandatorycreditlimit,
		///<summary>Markupgroup. </summary>
		Markupgroup,
		///<summary>Memo. </summary>
		Memo,
		///<summary>Modifieddatetime. </summary>
		Modifieddatetime,
		///<summary>Multilinedisc. </summary>
		Multilinedisc,
		///<summary>Name. </summary>
		Name,
		///<summary>Namealias. </summary>
		Namealias,
		///<summary>Numbersequencegroup. </summary>
		Numbersequencegroup,
		///<summary>Onetimecustomer. </summary>
		Onetimecustomer,
		///<summary>Orderentrydeadlinegroupid. </summary>
		Orderentrydeadlinegroupid,
		///<summary>Orgid. </summary>
		Orgid,
		///<summary>Ouraccountnum. </summary>
		Ouraccountnum,
		///<summary>Packmaterialfeelicensenum. </summary>
		Packmaterialfeelicensenum,
		///<summary>Pager. </summary>
		Pager,
		///<summary>Partycountry. </summary>
		Partycountry,
		///<summary>Partyid. </summary>
		Partyid,
		///<summary>Partystate. </summary>
		Partystate,
		///<summary>Partytype. </summary>
		Partytype,
		///<summary>Paymdayid. </summary>
		Paymdayid,
		///<summary>Paymidtype. </summary>
		Paymidtype,
		///<summary>Paymmode. </summary>
		Paymmode,
		///<summary>Paymsched. </summary>
		Paymsched,
		///<summary>Paymspec. </summary>
		Paymspec,
		///<summary>Paymtermid. </summary>
		Paymtermid,
		///<summary>Pbacustgroupid. </summary>
		Pbacustgroupid,
		///<summary>Phone. </summary>
		Phone,
		///<summary>Phonelocal. </summary>
		Phonelocal,
		///<summary>Pricegroup. </summary>
		Pricegroup,
		///<summary>Projpricegroup. </summary>
		Projpricegroup,
		///<summary>Recid. </summary>
		Recid,
		///<summary>Recversion. </summary>
		Recversion,
		///<summary>Rfidcasetagging. </summary>
		Rfidcasetagging,
		///<summary>Rfiditemtagging. </summary>
		Rfiditemtagging,
		///<summary>Rfidpallettagging. </summary>
		Rfidpallettagging,
		///<summary>Salescalendarid. </summary>
		Salescalendarid,
		///<summary>Salesdistrictid. </summary>
		Salesdistrictid,
		///<summary>Salesgroup. </summary>
		Salesgroup,
		///<summary>Salespoolid. </summary>
		Salespoolid,
		///<summary>Segmentid. </summary>
		Segmentid,
		///<summary>Shipcarrieraccount. </summary>
		Shipcarrieraccount,
		///<summary>Shipcarrieraccountcode. </summary>
		Shipcarrieraccountcode,
		///<summary>Shipcarrierblindshipment. </summary>
		Shipcarrierblindshipment,
		///<summary>Shipcarrierfuelsurcharge. </summary>
		Shipcarrierfuelsurcharge,
		///<summary>Shipcarrierid. </summary>
		Shipcarrierid,
		///<summary>Sms. </summary>
		Sms,
		///<summary>State. </summary>
		State,
		///<summary>Statisticsgroup. </summary>
		Statisticsgroup,
		///<summary>Street. </summary>
		Street,
		///<summary>Subsegmentid. </summary>
		Subsegmentid,
		///<summary>Suppitemgroupid. </summary>
		Suppitemgroupid,
		///<summary>Syncentityid. </summary>
		Syncentityid,
		///<summary>Syncversion. </summary>
		Syncversion,
		///<summary>TaxbordernumberFi. </summary>
		TaxbordernumberFi,
		///<summary>Taxgroup. </summary>
		Taxgroup,
		///<summary>Taxlicensenum. </summary>
		Taxlicensenum,
		///<summary>Telefax. </summary>
		Telefax,
		///<summary>Telex. </summary>
		Telex,
		///<summary>Url. </summary>
		Url,
		///<summary>Vatnum. </summary>
		Vatnum,
		///<summary>Vendaccount. </summary>
		Vendaccount,
		///<summary>Websalesorderdisplay. </summary>
		Websalesorderdisplay,
		///<summary>Zipcode. </summary>
		Zipcode,
		/// <summary>AmountOfFields. Only available to be used as depicted value. Not a real value in the enum.</summary>
		AmountOfFields
	};
}
