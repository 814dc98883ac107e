/*
 * Registers with the LLBLGen Pro base provider the field metadata of four entities:
 * CustgroupEntity, CusttableEntity, CusttransEntity and DimensionsEntity. The constructor runs
 * Init, which sizes the base class for four elements, then calls one routine per entity. Each
 * routine first ties that entity's field-index enum to its element name and then adds one field
 * info per column, giving type, key flags, enum index, length, scale and precision. Only after all
 * four entities are registered does Init ask the base class to build its per-element field
 * structures, passing the inheritance info singleton. The base class holds all of this state, so
 * the order of calls in Init matters.
 */
using System;

namespace CyriRen.Atlas.DBGeneratedCode.HelperClasses
{
	/// <summary>Field Information Provider implementation, which provides a singleton with field info objects for the persistence framework.</summary>
	internal class FieldInfoProviderCore : SD.LLBLGen.Pro.ORMSupportClasses.FieldInfoProviderBase
	{
		#region Class Constructor

		/// <summary>Initializes a new instance of the <see cref="FieldInfoProviderCore"/> class.</summary>
		internal FieldInfoProviderCore()
		{
			// All registration happens here in the constructor, so an instance is fully populated
			// by the time it is returned and there is no later, lazy fill-in step for callers to
			// trigger.
			Init();
		}

		/// <summary>Builds all the fieldinfo objects for the elements defined in the project.</summary>
		private void Init()
		{
			// The 4 is the number of elements this provider describes, and it equals the four
			// Init*EntityInfos calls that follow. Adding or removing an entity routine means
			// changing this count to match.
			this.InitClass(4);

			// Every entity routine registers its field-index enum before its own fields, so the
			// routines are independent of each other and can run in any order. What matters is
			// that all of them run before ConstructElementFieldStructures below.
			InitCustgroupEntityInfos();
			InitCusttableEntityInfos();
			InitCusttransEntityInfos();
			InitDimensionsEntityInfos();
			// Comes last because it builds the per-element field structures from everything
			// registered above. Entity inheritance data comes from the shared
			// InheritanceInfoProviderSingleton instance rather than a new object, so this provider
			// and any other user of that singleton see the same hierarchy information.
			this.ConstructElementFieldStructures(CyriRen.Atlas.DBGeneratedCode.HelperClasses.InheritanceInfoProviderSingleton.GetInstance());
		}
		#endregion
		
		#region EntityInfo definitions
		/// <summary>Inits CustgroupEntity's FieldInfo objects</summary>
		private void InitCustgroupEntityInfos()
		{
			// Binds CustgroupFieldIndex to the element name "CustgroupEntity". Every
			// AddElementFieldInfo call below must use exactly this string, because the element
			// name is the key under which the enum and the field infos are matched up.
			this.AddFieldIndexEnumForElementName(typeof(CustgroupFieldIndex), "CustgroupEntity");
			// The arguments after the field name are, in the base class's order: .NET type, four
			// flags (primary key, foreign key, read-only, nullable), the enum index, then max
			// length, scale and precision. For example, Clearingperiod is a String with all four
			// flags false, max length 10, and scale and precision both 0, as for every string
			// field here.
			this.AddElementFieldInfo("CustgroupEntity", "Clearingperiod", typeof(System.String), false, false, false, false, (int)CustgroupFieldIndex.Clearingperiod, 10, 0, 0);
			// Custgroup is the first of two primary-key columns (first flag true). Together with
			// Dataareaid below it forms a composite key, so a group code is unique only within one
			// Dataareaid value.
			this.AddElementFieldInfo("CustgroupEntity", "Custgroup", typeof(System.String), true, false, false, false, (int)CustgroupFieldIndex.Custgroup, 10, 0, 0);
			// Dataareaid is a 4-character string and the second key part. The same 4-character
			// Dataareaid column is part of the key of all four entities in this provider.
			this.AddElementFieldInfo("CustgroupEntity", "Dataareaid", typeof(System.String), true, false, false, false, (int)CustgroupFieldIndex.Dataareaid, 4, 0, 0);
			this.AddElementFieldInfo("CustgroupEntity", "Name", typeof(System.String), false, false, false, false, (int)CustgroupFieldIndex.Name, 60, 0, 0);
			this.AddElementFieldInfo("CustgroupEntity", "Paymidtype", typeof(System.String), false, false, false, false, (int)CustgroupFieldIndex.Paymidtype, 10, 0, 0);
			this.AddElementFieldInfo("CustgroupEntity", "Paymtermid", typeof(System.String), false, false, false, false, (int)CustgroupFieldIndex.Paymtermid, 10, 0, 0);
			// Recid is an Int64 with length 0 and precision 19, the digit count of long.MaxValue
			// (9223372036854775807). It is not a key column for this entity, although it is in
			// CusttransEntity.
			this.AddElementFieldInfo("CustgroupEntity", "Recid", typeof(System.Int64), false, false, false, false, (int)CustgroupFieldIndex.Recid, 0, 0, 19);
			// Recversion is an Int32 with precision 10, the digit count of int.MaxValue
			// (2147483647). Numeric fields put their size in precision and leave length 0, while
			// string fields do the opposite.
			this.AddElementFieldInfo("CustgroupEntity", "Recversion", typeof(System.Int32), false, false, false, false, (int)CustgroupFieldIndex.Recversion, 0, 0, 10);
			// The calls are in alphabetical order of field name, but that order has no effect.
			// Each field's position comes from the CustgroupFieldIndex member cast to int, so
			// reordering these lines is harmless, while changing the enum changes which slot each
			// field occupies.
			this.AddElementFieldInfo("CustgroupEntity", "Taxgroupid", typeof(System.String), false, false, false, false, (int)CustgroupFieldIndex.Taxgroupid, 10, 0, 0);
		}

		/// <summary>Inits CusttableEntity's FieldInfo objects</summary>
		private void InitCusttableEntityInfos()
		{
			// Same pattern as CustgroupEntity: the enum is bound to "CusttableEntity" first, and
			// every field call after it must use that exact element name.
			this.AddFieldIndexEnumForElementName(typeof(CusttableFieldIndex), "CusttableEntity");
			// Accountnum, a 20-character string, is the first primary-key column. Dataareaid is
			// the second, so account numbers are keyed per Dataareaid value.
			this.AddElementFieldInfo("CusttableEntity", "Accountnum", typeof(System.String), true, false, false, false, (int)CusttableFieldIndex.Accountnum, 20, 0, 0);
			// Int32 flag-like columns such as Accountstatement use precision 10 and length 0, like
			// every Int32 field here, whatever the column's real range of values.
			this.AddElementFieldInfo("CusttableEntity", "Accountstatement", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Accountstatement, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Address", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Address, 250, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Bankaccount", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Bankaccount, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Bankcentralbankpurposecode", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Bankcentralbankpurposecode, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Bankcentralbankpurposetext", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Bankcentralbankpurposetext, 140, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Blocked", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Blocked, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Cashdisc", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Cashdisc, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Cellularphone", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Cellularphone, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "City", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.City, 60, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Clearingperiod", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Clearingperiod, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Commissiongroup", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Commissiongroup, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Companychainid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Companychainid, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Companyidnaf", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Companyidnaf, 4, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Companyidsiret", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Companyidsiret, 14, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Contactpersonid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Contactpersonid, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Countryregionid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Countryregionid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "County", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.County, 10, 0, 0);
			// DateTime fields pass 0 for length, scale and precision alike, because none of the
			// three size values applies to them.
			this.AddElementFieldInfo("CusttableEntity", "Createddatetime", typeof(System.DateTime), false, false, false, false, (int)CusttableFieldIndex.Createddatetime, 0, 0, 0);
			// Decimal fields use scale 12 and precision 28, and 28 is the largest precision
			// System.Decimal supports. With 12 of the 28 digits after the decimal point, 28 − 12 =
			// 16 digits remain before it, so a value such as 1234567890123456.123456789012 fits
			// exactly.
			this.AddElementFieldInfo("CusttableEntity", "Creditmax", typeof(System.Decimal), false, false, false, false, (int)CusttableFieldIndex.Creditmax, 0, 12, 28);
			this.AddElementFieldInfo("CusttableEntity", "Creditrating", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Creditrating, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Currency", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Currency, 3, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Custclassificationid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Custclassificationid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Custgroup", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Custgroup, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Custitemgroupid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Custitemgroupid, 10, 0, 0);
			// Second half of the Accountnum and Dataareaid composite key. Dataareaid follows
			// Custitemgroupid here only because of alphabetical order, and its key status comes
			// from the first flag, not its position.
			this.AddElementFieldInfo("CusttableEntity", "Dataareaid", typeof(System.String), true, false, false, false, (int)CusttableFieldIndex.Dataareaid, 4, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Destinationcodeid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Destinationcodeid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Dimension", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Dimension, 10, 0, 0);
			// Field names with a trailing underscore, such as Dimension2_ and Dimension3_, are
			// used as they stand. The string must match the name the rest of the generated code
			// uses for the field, and the enum member has the same spelling.
			this.AddElementFieldInfo("CusttableEntity", "Dimension2_", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Dimension2_, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Dimension3_", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Dimension3_, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Dlvmode", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Dlvmode, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Dlvreason", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Dlvreason, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Dlvterm", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Dlvterm, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Einvoiceeannum", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Einvoiceeannum, 13, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Email", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Email, 80, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Enddisc", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Enddisc, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Enterprisenumber", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Enterprisenumber, 50, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Factoringaccount", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Factoringaccount, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Fiscalcode", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Fiscalcode, 16, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Forecastdmpinclude", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Forecastdmpinclude, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Freightzone", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Freightzone, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Girotype", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Girotype, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Girotypecollectionletter", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Girotypecollectionletter, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Girotypefreetextinvoice", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Girotypefreetextinvoice, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Girotypeinterestnote", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Girotypeinterestnote, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Girotypeprojinvoice", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Girotypeprojinvoice, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Identificationnumber", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Identificationnumber, 50, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Incltax", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Incltax, 0, 0, 10);
			// The field name string and the enum member are spelled identically, as with every
			// other field. Renaming one without the other would register the field under a name
			// that no longer lines up with its index.
			this.AddElementFieldInfo("CusttableEntity", "Intercompanyallowindirectcre80", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Intercompanyallowindirectcre80, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Intercompanyautocreateorders", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Intercompanyautocreateorders, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Intercompanydirectdelivery", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Intercompanydirectdelivery, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Inventlocation", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Inventlocation, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Inventsiteid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Inventsiteid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Invoiceaccount", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Invoiceaccount, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Invoiceaddress", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Invoiceaddress, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Languageid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Languageid, 7, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Linedisc", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Linedisc, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Lineofbusinessid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Lineofbusinessid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Maincontactid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Maincontactid, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Mandatorycreditlimit", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Mandatorycreditlimit, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Markupgroup", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Markupgroup, 10, 0, 0);
			// Memo is the only field in this provider whose nullable flag (fourth flag) is true.
			// Its max length of 1073741823 is far larger than any other string here, and
			// 1073741823 is 2^30 − 1.
			this.AddElementFieldInfo("CusttableEntity", "Memo", typeof(System.String), false, false, false, true, (int)CusttableFieldIndex.Memo, 1073741823, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Modifieddatetime", typeof(System.DateTime), false, false, false, false, (int)CusttableFieldIndex.Modifieddatetime, 0, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Multilinedisc", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Multilinedisc, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Name", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Name, 60, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Namealias", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Namealias, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Numbersequencegroup", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Numbersequencegroup, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Onetimecustomer", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Onetimecustomer, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Orderentrydeadlinegroupid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Orderentrydeadlinegroupid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Orgid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Orgid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Ouraccountnum", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Ouraccountnum, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Packmaterialfeelicensenum", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Packmaterialfeelicensenum, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Pager", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Pager, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Partycountry", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Partycountry, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Partyid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Partyid, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Partystate", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Partystate, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Partytype", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Partytype, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Paymdayid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Paymdayid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Paymidtype", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Paymidtype, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Paymmode", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Paymmode, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Paymsched", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Paymsched, 30, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Paymspec", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Paymspec, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Paymtermid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Paymtermid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Pbacustgroupid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Pbacustgroupid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Phone", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Phone, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Phonelocal", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Phonelocal, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Pricegroup", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Pricegroup, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Projpricegroup", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Projpricegroup, 10, 0, 0);
			// Recid here is an Int64 with precision 19, but unlike CusttransEntity it carries no
			// key flag. Lookups by Recid alone therefore do not identify a customer through the
			// primary key.
			this.AddElementFieldInfo("CusttableEntity", "Recid", typeof(System.Int64), false, false, false, false, (int)CusttableFieldIndex.Recid, 0, 0, 19);
			this.AddElementFieldInfo("CusttableEntity", "Recversion", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Recversion, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Rfidcasetagging", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Rfidcasetagging, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Rfiditemtagging", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Rfiditemtagging, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Rfidpallettagging", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Rfidpallettagging, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Salescalendarid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Salescalendarid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Salesdistrictid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Salesdistrictid, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Salesgroup", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Salesgroup, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Salespoolid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Salespoolid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Segmentid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Segmentid, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Shipcarrieraccount", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Shipcarrieraccount, 25, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Shipcarrieraccountcode", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Shipcarrieraccountcode, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Shipcarrierblindshipment", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Shipcarrierblindshipment, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Shipcarrierfuelsurcharge", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Shipcarrierfuelsurcharge, 0, 0, 10);
			this.AddElementFieldInfo("CusttableEntity", "Shipcarrierid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Shipcarrierid, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Sms", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Sms, 80, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "State", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.State, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Statisticsgroup", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Statisticsgroup, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Street", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Street, 250, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Subsegmentid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Subsegmentid, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Suppitemgroupid", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Suppitemgroupid, 10, 0, 0);
			// Guid fields, like DateTime fields, pass 0 for length, scale and precision.
			this.AddElementFieldInfo("CusttableEntity", "Syncentityid", typeof(System.Guid), false, false, false, false, (int)CusttableFieldIndex.Syncentityid, 0, 0, 0);
			// Syncversion is another Int64 and, like Recid, uses precision 19 for the digit count
			// of long.MaxValue.
			this.AddElementFieldInfo("CusttableEntity", "Syncversion", typeof(System.Int64), false, false, false, false, (int)CusttableFieldIndex.Syncversion, 0, 0, 19);
			this.AddElementFieldInfo("CusttableEntity", "TaxbordernumberFi", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.TaxbordernumberFi, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Taxgroup", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Taxgroup, 10, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Taxlicensenum", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Taxlicensenum, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Telefax", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Telefax, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Telex", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Telex, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Url", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Url, 255, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Vatnum", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Vatnum, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Vendaccount", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Vendaccount, 20, 0, 0);
			this.AddElementFieldInfo("CusttableEntity", "Websalesorderdisplay", typeof(System.Int32), false, false, false, false, (int)CusttableFieldIndex.Websalesorderdisplay, 0, 0, 10);
			// Last CusttableEntity field. Every column of this entity is registered in this one
			// method, so a column missing from this list has no field info in the provider.
			this.AddElementFieldInfo("CusttableEntity", "Zipcode", typeof(System.String), false, false, false, false, (int)CusttableFieldIndex.Zipcode, 10, 0, 0);
		}

		/// <summary>Inits CusttransEntity's FieldInfo objects</summary>
		private void InitCusttransEntityInfos()
		{
			// Binds CusttransFieldIndex to "CusttransEntity". This entity is the only one in the
			// provider whose fields set the foreign-key flag.
			this.AddFieldIndexEnumForElementName(typeof(CusttransFieldIndex), "CusttransEntity");
			// Accountnum has the foreign-key flag (second flag) set but not the primary-key flag.
			// Its type and length of 20 are the same as CusttableEntity's Accountnum key column.
			this.AddElementFieldInfo("CusttransEntity", "Accountnum", typeof(System.String), false, true, false, false, (int)CusttransFieldIndex.Accountnum, 20, 0, 0);
			// Amounts use the same Decimal sizing as Creditmax: scale 12 and precision 28, leaving
			// 16 integer digits.
			this.AddElementFieldInfo("CusttransEntity", "Amountcur", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Amountcur, 0, 12, 28);
			this.AddElementFieldInfo("CusttransEntity", "Amountmst", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Amountmst, 0, 12, 28);
			this.AddElementFieldInfo("CusttransEntity", "Approved", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Approved, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Approvedby", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Approvedby, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Bankcentralbankpurposecode", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Bankcentralbankpurposecode, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Bankcentralbankpurposetext", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Bankcentralbankpurposetext, 140, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Bankremittancefileid", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Bankremittancefileid, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Billofexchangeid", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Billofexchangeid, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Billofexchangeseqnum", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Billofexchangeseqnum, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Billofexchangestatus", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Billofexchangestatus, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Cancelledpayment", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Cancelledpayment, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Cashdisccode", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Cashdisccode, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Cashpayment", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Cashpayment, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Closed", typeof(System.DateTime), false, false, false, false, (int)CusttransFieldIndex.Closed, 0, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Collectionletter", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Collectionletter, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Collectionlettercode", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Collectionlettercode, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Companybankaccountid", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Companybankaccountid, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Controlnum", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Controlnum, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Correct", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Correct, 0, 0, 10);
			// Createdby is a 5-character string, shorter than the 20-character Approvedby column
			// above it.
			this.AddElementFieldInfo("CusttransEntity", "Createdby", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Createdby, 5, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Createddatetime", typeof(System.DateTime), false, false, false, false, (int)CusttransFieldIndex.Createddatetime, 0, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Createdtransactionid", typeof(System.Int64), false, false, false, false, (int)CusttransFieldIndex.Createdtransactionid, 0, 0, 19);
			this.AddElementFieldInfo("CusttransEntity", "Currencycode", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Currencycode, 3, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Custexchadjustmentrealized", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Custexchadjustmentrealized, 0, 12, 28);
			this.AddElementFieldInfo("CusttransEntity", "Custexchadjustmentunrealized", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Custexchadjustmentunrealized, 0, 12, 28);
			// Dataareaid is both a primary-key and a foreign-key column here, the only field in
			// the provider with both flags true. It pairs with Recid below to form the key, and
			// with Accountnum above as the foreign-key columns, which mirror CusttableEntity's two
			// key columns by name, type and length.
			this.AddElementFieldInfo("CusttransEntity", "Dataareaid", typeof(System.String), true, true, false, false, (int)CusttransFieldIndex.Dataareaid, 4, 0, 0);
			// The names DelCreatedtime and DelModifiedtime keep their mixed case exactly as the
			// enum members do. Both are Int32 with precision 10, unlike the DateTime
			// Createddatetime and Modifieddatetime fields.
			this.AddElementFieldInfo("CusttransEntity", "DelCreatedtime", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.DelCreatedtime, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Deliverymode", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Deliverymode, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "DelModifiedtime", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.DelModifiedtime, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Dimension", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Dimension, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Dimension2_", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Dimension2_, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Dimension3_", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Dimension3_, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Documentdate", typeof(System.DateTime), false, false, false, false, (int)CusttransFieldIndex.Documentdate, 0, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Documentnum", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Documentnum, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Duedate", typeof(System.DateTime), false, false, false, false, (int)CusttransFieldIndex.Duedate, 0, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Eurotriangulation", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Eurotriangulation, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Exchadjustment", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Exchadjustment, 0, 12, 28);
			// Exchange rates share the 12-scale, 28-precision Decimal sizing, so a rate keeps up
			// to 12 decimal places.
			this.AddElementFieldInfo("CusttransEntity", "Exchrate", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Exchrate, 0, 12, 28);
			this.AddElementFieldInfo("CusttransEntity", "Exchratesecond", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Exchratesecond, 0, 12, 28);
			this.AddElementFieldInfo("CusttransEntity", "Fixedexchrate", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Fixedexchrate, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Interest", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Interest, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Invoice", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Invoice, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Invoiceproject", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Invoiceproject, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Lastexchadj", typeof(System.DateTime), false, false, false, false, (int)CusttransFieldIndex.Lastexchadj, 0, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Lastexchadjrate", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Lastexchadjrate, 0, 12, 28);
			this.AddElementFieldInfo("CusttransEntity", "Lastexchadjvoucher", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Lastexchadjvoucher, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Lastsettleaccountnum", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Lastsettleaccountnum, 20, 0, 0);
			// Lastsettlecompany has length 4, the same width as the Dataareaid columns.
			this.AddElementFieldInfo("CusttransEntity", "Lastsettlecompany", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Lastsettlecompany, 4, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Lastsettledate", typeof(System.DateTime), false, false, false, false, (int)CusttransFieldIndex.Lastsettledate, 0, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Lastsettlevoucher", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Lastsettlevoucher, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Modifiedby", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Modifiedby, 5, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Modifieddatetime", typeof(System.DateTime), false, false, false, false, (int)CusttransFieldIndex.Modifieddatetime, 0, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Modifiedtransactionid", typeof(System.Int64), false, false, false, false, (int)CusttransFieldIndex.Modifiedtransactionid, 0, 0, 19);
			this.AddElementFieldInfo("CusttransEntity", "Offsetrecid", typeof(System.Int64), false, false, false, false, (int)CusttransFieldIndex.Offsetrecid, 0, 0, 19);
			this.AddElementFieldInfo("CusttransEntity", "Orderaccount", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Orderaccount, 20, 0, 0);
			// Paymid allows 200 characters, the widest string in this entity apart from the
			// 140-character purpose text.
			this.AddElementFieldInfo("CusttransEntity", "Paymid", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Paymid, 200, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Paymmanbatch", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Paymmanbatch, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Paymmanlackdate", typeof(System.DateTime), false, false, false, false, (int)CusttransFieldIndex.Paymmanlackdate, 0, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Paymmethod", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Paymmethod, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Paymmode", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Paymmode, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Paymreference", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Paymreference, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Paymspec", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Paymspec, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Postingprofile", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Postingprofile, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Postingprofileclose", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Postingprofileclose, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Prepayment", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Prepayment, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Reasonrefrecid", typeof(System.Int64), false, false, false, false, (int)CusttransFieldIndex.Reasonrefrecid, 0, 0, 19);
			// Recid is the only column besides Dataareaid with the primary-key flag here, so a
			// transaction is identified by Dataareaid plus Recid. In the other three entities
			// Recid is a plain, unflagged column.
			this.AddElementFieldInfo("CusttransEntity", "Recid", typeof(System.Int64), true, false, false, false, (int)CusttransFieldIndex.Recid, 0, 0, 19);
			this.AddElementFieldInfo("CusttransEntity", "Recversion", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Recversion, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Settleamountcur", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Settleamountcur, 0, 12, 28);
			this.AddElementFieldInfo("CusttransEntity", "Settleamountmst", typeof(System.Decimal), false, false, false, false, (int)CusttransFieldIndex.Settleamountmst, 0, 12, 28);
			this.AddElementFieldInfo("CusttransEntity", "Settlement", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Settlement, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Taxinvoicesalesid", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Taxinvoicesalesid, 20, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Testerrorfield", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Testerrorfield, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Thirdpartybankaccountid", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Thirdpartybankaccountid, 10, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Transdate", typeof(System.DateTime), false, false, false, false, (int)CusttransFieldIndex.Transdate, 0, 0, 0);
			this.AddElementFieldInfo("CusttransEntity", "Transtype", typeof(System.Int32), false, false, false, false, (int)CusttransFieldIndex.Transtype, 0, 0, 10);
			this.AddElementFieldInfo("CusttransEntity", "Txt", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Txt, 60, 0, 0);
			// Last CusttransEntity field. As in the other routines, the enum value rather than
			// this position decides its index.
			this.AddElementFieldInfo("CusttransEntity", "Voucher", typeof(System.String), false, false, false, false, (int)CusttransFieldIndex.Voucher, 20, 0, 0);
		}

		/// <summary>Inits DimensionsEntity's FieldInfo objects</summary>
		private void InitDimensionsEntityInfos()
		{
			// Binds DimensionsFieldIndex to "DimensionsEntity". This entity has a three-column
			// primary key: Dataareaid, Dimensioncode and Num.
			this.AddFieldIndexEnumForElementName(typeof(DimensionsFieldIndex), "DimensionsEntity");
			this.AddElementFieldInfo("DimensionsEntity", "Boldtypeface", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Boldtypeface, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Closed", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Closed, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Column_", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Column_, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Companygroup", typeof(System.String), false, false, false, false, (int)DimensionsFieldIndex.Companygroup, 10, 0, 0);
			this.AddElementFieldInfo("DimensionsEntity", "Cosblockallocation", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Cosblockallocation, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Cosblockdistribution", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Cosblockdistribution, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Cosblockpostcost", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Cosblockpostcost, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Cosblockpostwork", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Cosblockpostwork, 0, 0, 10);
			// Cosvalidfrom and Cosvaliduntil are DateTime fields with all size values 0. Nothing
			// in this registration ties the two together or checks their order.
			this.AddElementFieldInfo("DimensionsEntity", "Cosvalidfrom", typeof(System.DateTime), false, false, false, false, (int)DimensionsFieldIndex.Cosvalidfrom, 0, 0, 0);
			this.AddElementFieldInfo("DimensionsEntity", "Cosvaliduntil", typeof(System.DateTime), false, false, false, false, (int)DimensionsFieldIndex.Cosvaliduntil, 0, 0, 0);
			// Dataareaid is the first key column, again a 4-character string.
			this.AddElementFieldInfo("DimensionsEntity", "Dataareaid", typeof(System.String), true, false, false, false, (int)DimensionsFieldIndex.Dataareaid, 4, 0, 0);
			this.AddElementFieldInfo("DimensionsEntity", "Description", typeof(System.String), false, false, false, false, (int)DimensionsFieldIndex.Description, 60, 0, 0);
			// Dimensioncode is an Int32 key column with precision 10, the only numeric column used
			// as a key part apart from CusttransEntity's Recid. A row is unique only for a given
			// Dataareaid, Dimensioncode and Num together.
			this.AddElementFieldInfo("DimensionsEntity", "Dimensioncode", typeof(System.Int32), true, false, false, false, (int)DimensionsFieldIndex.Dimensioncode, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Incharge", typeof(System.String), false, false, false, false, (int)DimensionsFieldIndex.Incharge, 20, 0, 0);
			this.AddElementFieldInfo("DimensionsEntity", "Italic", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Italic, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Lineexceed", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Lineexceed, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Linesub", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Linesub, 0, 0, 10);
			// Num is the third key column, a 10-character string. Two rows may share a Num if
			// their Dimensioncode or Dataareaid differs.
			this.AddElementFieldInfo("DimensionsEntity", "Num", typeof(System.String), true, false, false, false, (int)DimensionsFieldIndex.Num, 10, 0, 0);
			// Recid is an Int64 with precision 19 and, as in CustgroupEntity and CusttableEntity,
			// is not a key column.
			this.AddElementFieldInfo("DimensionsEntity", "Recid", typeof(System.Int64), false, false, false, false, (int)DimensionsFieldIndex.Recid, 0, 0, 19);
			this.AddElementFieldInfo("DimensionsEntity", "Recversion", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Recversion, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Reversesign", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Reversesign, 0, 0, 10);
			this.AddElementFieldInfo("DimensionsEntity", "Underlinenumerals", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Underlinenumerals, 0, 0, 10);
			// Last field of the last entity. When this method returns, Init goes on to
			// ConstructElementFieldStructures, so every field meant to be part of the built
			// structures must be registered by this point.
			this.AddElementFieldInfo("DimensionsEntity", "Underlinetxt", typeof(System.Int32), false, false, false, false, (int)DimensionsFieldIndex.Underlinetxt, 0, 0, 10);
		}
		#endregion
	}
}
