/*
 * Registers how four entities map onto tables and columns in one catalog under the dbo schema,
 * using the LLBLGen Pro PersistenceInfoProviderBase class. Construction runs Init, which calls
 * InitClass with the entity count and then one method per entity. Each of those methods first
 * registers the entity's table together with its field count, then registers every field in
 * field-index order. A field's registration gives its column name, nullability, database type,
 * length, scale, precision, identity settings, converter and .NET type. All registrations go into
 * state held by the base class, so the order InitClass, then each entity's element mapping, then
 * that entity's field mappings, is kept throughout. Everything is fixed literals: no method takes
 * input or returns a value.
 */
using System;
using System.ComponentModel;
using SD.LLBLGen.Pro.ORMSupportClasses;
using CyriRen.Atlas.DBGeneratedCode;


namespace CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific
{
	/// <summary>Implementation of the PersistenceInfoProvider which holds the mappings of the entities onto the database.</summary>
	internal class PersistenceInfoProviderCore : PersistenceInfoProviderBase
	{
		/// <summary>Initializes the PersistenceInfoProvider instance.</summary>
		internal PersistenceInfoProviderCore()
		{
			// The whole mapping set is built once, inside the constructor, so every instance is
			// fully populated by the time the constructor returns and nothing else needs to call
			// Init.
			Init();
		}

		/// <summary>
		/// Method which initializes the PersistenceInfoProvider with the structural information as produced by the Dynamic Query Engine.
		/// </summary>
		private void Init()
		{
			// The argument 4 + 0 evaluates to 4, which matches the four Init...EntityMappings
			// calls below. If an entity method is added to or removed from this list, this count
			// is the value that must be kept in step with it. InitClass is called before any
			// AddElementMapping, so the base class is set up before the first entity is
			// registered.
			this.InitClass((4 + 0));
			// Each entity method registers under its own entity name string and none reads what
			// another registered, so these four calls do not depend on one another's results.
			InitCustgroupEntityMappings();
			InitCusttableEntityMappings();
			InitCusttransEntityMappings();
			// After this last call returns, all four entities named in the count above have their
			// table and field mappings registered.
			InitDimensionsEntityMappings();
		}

		/// <summary>Inits CustgroupEntity's mappings</summary>
		private void InitCustgroupEntityMappings()
		{
			// The arguments are the entity name, the catalog, the schema, the table name and the
			// field count. The count 9 equals the number of field mappings that follow, which use
			// indices 0 through 8. Each field call must pass the identical entity name string,
			// because that string is what ties a field to the entity registered here.
			this.AddElementMapping("CustgroupEntity", @"AX5_Atlas4_Dev", @"dbo", "CUSTGROUP", 9);
			// Argument layout used by every field call in this file: entity name, field name,
			// column name, column-nullable flag, database type, maximum length, scale, precision,
			// identity flag, identity sequence name, type converter, .NET type and field index.
			// For an NVarChar column only the length is set (10 characters here), and scale and
			// precision stay 0. Every field call here passes false for identity, an empty sequence
			// name and a null converter, so no column is registered as an identity and none uses a
			// type converter.
			this.AddElementFieldMapping("CustgroupEntity", "Clearingperiod", "CLEARINGPERIOD", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 0);
			this.AddElementFieldMapping("CustgroupEntity", "Custgroup", "CUSTGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 1);
			// Dataareaid is NVarChar with length 4 in all four entities, so a value stored through
			// one entity has the same declared width in the others.
			this.AddElementFieldMapping("CustgroupEntity", "Dataareaid", "DATAAREAID", false, "NVarChar", 4, 0, 0, false, "", null, typeof(System.String), 2);
			this.AddElementFieldMapping("CustgroupEntity", "Name", "NAME", false, "NVarChar", 60, 0, 0, false, "", null, typeof(System.String), 3);
			this.AddElementFieldMapping("CustgroupEntity", "Paymidtype", "PAYMIDTYPE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 4);
			this.AddElementFieldMapping("CustgroupEntity", "Paymtermid", "PAYMTERMID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 5);
			// A BigInt column maps to System.Int64 and has precision 19, which is the digit count
			// of Int64's maximum value 9,223,372,036,854,775,807. For non-character types the
			// length is passed as 0.
			this.AddElementFieldMapping("CustgroupEntity", "Recid", "RECID", false, "BigInt", 0, 0, 19, false, "", null, typeof(System.Int64), 6);
			// An Int column maps to System.Int32 and has precision 10, which is the digit count of
			// Int32's maximum value 2,147,483,647. All Int columns in this file use this same 0,
			// 0, 10 triple.
			this.AddElementFieldMapping("CustgroupEntity", "Recversion", "RECVERSION", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 7);
			// This is the last index, 8, which is the field count 9 minus 1. A new field for this
			// entity would take index 9, and the count in AddElementMapping would need to become
			// 10.
			this.AddElementFieldMapping("CustgroupEntity", "Taxgroupid", "TAXGROUPID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 8);
		}
		
		/// <summary>Inits CusttableEntity's mappings</summary>
		private void InitCusttableEntityMappings()
		{
			// There are 121 fields, registered with indices 0 through 120, which makes this the
			// largest entity in the file. The catalog and schema strings are the same as the other
			// entities use, so all four tables are registered in one place.
			this.AddElementMapping("CusttableEntity", @"AX5_Atlas4_Dev", @"dbo", "CUSTTABLE", 121);
			// The indices follow the alphabetical order of field names. Each value from 0 to 120
			// appears exactly once, so a field inserted in the middle of the list shifts every
			// index after it up by one.
			this.AddElementFieldMapping("CusttableEntity", "Accountnum", "ACCOUNTNUM", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 0);
			this.AddElementFieldMapping("CusttableEntity", "Accountstatement", "ACCOUNTSTATEMENT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 1);
			this.AddElementFieldMapping("CusttableEntity", "Address", "ADDRESS", false, "NVarChar", 250, 0, 0, false, "", null, typeof(System.String), 2);
			this.AddElementFieldMapping("CusttableEntity", "Bankaccount", "BANKACCOUNT", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 3);
			this.AddElementFieldMapping("CusttableEntity", "Bankcentralbankpurposecode", "BANKCENTRALBANKPURPOSECODE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 4);
			this.AddElementFieldMapping("CusttableEntity", "Bankcentralbankpurposetext", "BANKCENTRALBANKPURPOSETEXT", false, "NVarChar", 140, 0, 0, false, "", null, typeof(System.String), 5);
			this.AddElementFieldMapping("CusttableEntity", "Blocked", "BLOCKED", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 6);
			this.AddElementFieldMapping("CusttableEntity", "Cashdisc", "CASHDISC", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 7);
			this.AddElementFieldMapping("CusttableEntity", "Cellularphone", "CELLULARPHONE", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 8);
			this.AddElementFieldMapping("CusttableEntity", "City", "CITY", false, "NVarChar", 60, 0, 0, false, "", null, typeof(System.String), 9);
			this.AddElementFieldMapping("CusttableEntity", "Clearingperiod", "CLEARINGPERIOD", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 10);
			this.AddElementFieldMapping("CusttableEntity", "Commissiongroup", "COMMISSIONGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 11);
			this.AddElementFieldMapping("CusttableEntity", "Companychainid", "COMPANYCHAINID", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 12);
			this.AddElementFieldMapping("CusttableEntity", "Companyidnaf", "COMPANYIDNAF", false, "NVarChar", 4, 0, 0, false, "", null, typeof(System.String), 13);
			this.AddElementFieldMapping("CusttableEntity", "Companyidsiret", "COMPANYIDSIRET", false, "NVarChar", 14, 0, 0, false, "", null, typeof(System.String), 14);
			this.AddElementFieldMapping("CusttableEntity", "Contactpersonid", "CONTACTPERSONID", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 15);
			this.AddElementFieldMapping("CusttableEntity", "Countryregionid", "COUNTRYREGIONID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 16);
			this.AddElementFieldMapping("CusttableEntity", "County", "COUNTY", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 17);
			// DateTime columns pass 0 for length, scale and precision and map to System.DateTime.
			// The same pattern holds for every DateTime column in the file.
			this.AddElementFieldMapping("CusttableEntity", "Createddatetime", "CREATEDDATETIME", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 18);
			// Decimal columns use scale 12 and precision 28, which means 28 digits in total with
			// 12 after the decimal point, leaving 16 before it. For example,
			// 1234567890123456.123456789012 fits exactly. Every Decimal column in the file uses
			// this same pair.
			this.AddElementFieldMapping("CusttableEntity", "Creditmax", "CREDITMAX", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 19);
			this.AddElementFieldMapping("CusttableEntity", "Creditrating", "CREDITRATING", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 20);
			this.AddElementFieldMapping("CusttableEntity", "Currency", "CURRENCY", false, "NVarChar", 3, 0, 0, false, "", null, typeof(System.String), 21);
			this.AddElementFieldMapping("CusttableEntity", "Custclassificationid", "CUSTCLASSIFICATIONID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 22);
			this.AddElementFieldMapping("CusttableEntity", "Custgroup", "CUSTGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 23);
			this.AddElementFieldMapping("CusttableEntity", "Custitemgroupid", "CUSTITEMGROUPID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 24);
			this.AddElementFieldMapping("CusttableEntity", "Dataareaid", "DATAAREAID", false, "NVarChar", 4, 0, 0, false, "", null, typeof(System.String), 25);
			this.AddElementFieldMapping("CusttableEntity", "Destinationcodeid", "DESTINATIONCODEID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 26);
			this.AddElementFieldMapping("CusttableEntity", "Dimension", "DIMENSION", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 27);
			// Field names are the column names with only the first letter kept upper-case. A
			// trailing underscore is kept, so DIMENSION2_ becomes Dimension2_ and not Dimension2.
			this.AddElementFieldMapping("CusttableEntity", "Dimension2_", "DIMENSION2_", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 28);
			this.AddElementFieldMapping("CusttableEntity", "Dimension3_", "DIMENSION3_", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 29);
			this.AddElementFieldMapping("CusttableEntity", "Dlvmode", "DLVMODE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 30);
			this.AddElementFieldMapping("CusttableEntity", "Dlvreason", "DLVREASON", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 31);
			this.AddElementFieldMapping("CusttableEntity", "Dlvterm", "DLVTERM", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 32);
			this.AddElementFieldMapping("CusttableEntity", "Einvoiceeannum", "EINVOICEEANNUM", false, "NVarChar", 13, 0, 0, false, "", null, typeof(System.String), 33);
			this.AddElementFieldMapping("CusttableEntity", "Email", "EMAIL", false, "NVarChar", 80, 0, 0, false, "", null, typeof(System.String), 34);
			this.AddElementFieldMapping("CusttableEntity", "Enddisc", "ENDDISC", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 35);
			this.AddElementFieldMapping("CusttableEntity", "Enterprisenumber", "ENTERPRISENUMBER", false, "NVarChar", 50, 0, 0, false, "", null, typeof(System.String), 36);
			this.AddElementFieldMapping("CusttableEntity", "Factoringaccount", "FACTORINGACCOUNT", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 37);
			this.AddElementFieldMapping("CusttableEntity", "Fiscalcode", "FISCALCODE", false, "NVarChar", 16, 0, 0, false, "", null, typeof(System.String), 38);
			this.AddElementFieldMapping("CusttableEntity", "Forecastdmpinclude", "FORECASTDMPINCLUDE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 39);
			this.AddElementFieldMapping("CusttableEntity", "Freightzone", "FREIGHTZONE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 40);
			this.AddElementFieldMapping("CusttableEntity", "Girotype", "GIROTYPE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 41);
			this.AddElementFieldMapping("CusttableEntity", "Girotypecollectionletter", "GIROTYPECOLLECTIONLETTER", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 42);
			this.AddElementFieldMapping("CusttableEntity", "Girotypefreetextinvoice", "GIROTYPEFREETEXTINVOICE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 43);
			this.AddElementFieldMapping("CusttableEntity", "Girotypeinterestnote", "GIROTYPEINTERESTNOTE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 44);
			this.AddElementFieldMapping("CusttableEntity", "Girotypeprojinvoice", "GIROTYPEPROJINVOICE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 45);
			this.AddElementFieldMapping("CusttableEntity", "Identificationnumber", "IDENTIFICATIONNUMBER", false, "NVarChar", 50, 0, 0, false, "", null, typeof(System.String), 46);
			this.AddElementFieldMapping("CusttableEntity", "Incltax", "INCLTAX", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 47);
			this.AddElementFieldMapping("CusttableEntity", "Intercompanyallowindirectcre80", "INTERCOMPANYALLOWINDIRECTCRE80", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 48);
			this.AddElementFieldMapping("CusttableEntity", "Intercompanyautocreateorders", "INTERCOMPANYAUTOCREATEORDERS", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 49);
			this.AddElementFieldMapping("CusttableEntity", "Intercompanydirectdelivery", "INTERCOMPANYDIRECTDELIVERY", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 50);
			this.AddElementFieldMapping("CusttableEntity", "Inventlocation", "INVENTLOCATION", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 51);
			this.AddElementFieldMapping("CusttableEntity", "Inventsiteid", "INVENTSITEID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 52);
			this.AddElementFieldMapping("CusttableEntity", "Invoiceaccount", "INVOICEACCOUNT", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 53);
			this.AddElementFieldMapping("CusttableEntity", "Invoiceaddress", "INVOICEADDRESS", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 54);
			this.AddElementFieldMapping("CusttableEntity", "Languageid", "LANGUAGEID", false, "NVarChar", 7, 0, 0, false, "", null, typeof(System.String), 55);
			this.AddElementFieldMapping("CusttableEntity", "Linedisc", "LINEDISC", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 56);
			this.AddElementFieldMapping("CusttableEntity", "Lineofbusinessid", "LINEOFBUSINESSID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 57);
			this.AddElementFieldMapping("CusttableEntity", "Maincontactid", "MAINCONTACTID", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 58);
			this.AddElementFieldMapping("CusttableEntity", "Mandatorycreditlimit", "MANDATORYCREDITLIMIT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 59);
			this.AddElementFieldMapping("CusttableEntity", "Markupgroup", "MARKUPGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 60);
			// Memo is the only field in the file that passes true for the column-nullable flag;
			// every other field passes false. NText is given length 1073741823, which is 2^30 − 1,
			// in place of the small character limits the NVarChar columns use.
			this.AddElementFieldMapping("CusttableEntity", "Memo", "MEMO", true, "NText", 1073741823, 0, 0, false, "", null, typeof(System.String), 61);
			this.AddElementFieldMapping("CusttableEntity", "Modifieddatetime", "MODIFIEDDATETIME", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 62);
			this.AddElementFieldMapping("CusttableEntity", "Multilinedisc", "MULTILINEDISC", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 63);
			this.AddElementFieldMapping("CusttableEntity", "Name", "NAME", false, "NVarChar", 60, 0, 0, false, "", null, typeof(System.String), 64);
			this.AddElementFieldMapping("CusttableEntity", "Namealias", "NAMEALIAS", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 65);
			this.AddElementFieldMapping("CusttableEntity", "Numbersequencegroup", "NUMBERSEQUENCEGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 66);
			this.AddElementFieldMapping("CusttableEntity", "Onetimecustomer", "ONETIMECUSTOMER", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 67);
			this.AddElementFieldMapping("CusttableEntity", "Orderentrydeadlinegroupid", "ORDERENTRYDEADLINEGROUPID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 68);
			this.AddElementFieldMapping("CusttableEntity", "Orgid", "ORGID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 69);
			this.AddElementFieldMapping("CusttableEntity", "Ouraccountnum", "OURACCOUNTNUM", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 70);
			this.AddElementFieldMapping("CusttableEntity", "Packmaterialfeelicensenum", "PACKMATERIALFEELICENSENUM", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 71);
			this.AddElementFieldMapping("CusttableEntity", "Pager", "PAGER", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 72);
			this.AddElementFieldMapping("CusttableEntity", "Partycountry", "PARTYCOUNTRY", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 73);
			this.AddElementFieldMapping("CusttableEntity", "Partyid", "PARTYID", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 74);
			this.AddElementFieldMapping("CusttableEntity", "Partystate", "PARTYSTATE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 75);
			this.AddElementFieldMapping("CusttableEntity", "Partytype", "PARTYTYPE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 76);
			this.AddElementFieldMapping("CusttableEntity", "Paymdayid", "PAYMDAYID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 77);
			this.AddElementFieldMapping("CusttableEntity", "Paymidtype", "PAYMIDTYPE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 78);
			this.AddElementFieldMapping("CusttableEntity", "Paymmode", "PAYMMODE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 79);
			this.AddElementFieldMapping("CusttableEntity", "Paymsched", "PAYMSCHED", false, "NVarChar", 30, 0, 0, false, "", null, typeof(System.String), 80);
			this.AddElementFieldMapping("CusttableEntity", "Paymspec", "PAYMSPEC", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 81);
			this.AddElementFieldMapping("CusttableEntity", "Paymtermid", "PAYMTERMID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 82);
			this.AddElementFieldMapping("CusttableEntity", "Pbacustgroupid", "PBACUSTGROUPID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 83);
			this.AddElementFieldMapping("CusttableEntity", "Phone", "PHONE", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 84);
			this.AddElementFieldMapping("CusttableEntity", "Phonelocal", "PHONELOCAL", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 85);
			this.AddElementFieldMapping("CusttableEntity", "Pricegroup", "PRICEGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 86);
			this.AddElementFieldMapping("CusttableEntity", "Projpricegroup", "PROJPRICEGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 87);
			// Recid (BigInt to Int64) and Recversion (Int to Int32) are registered with the same
			// types in all four entities. Only the field index differs from entity to entity: 88
			// and 89 here, 6 and 7 in CustgroupEntity.
			this.AddElementFieldMapping("CusttableEntity", "Recid", "RECID", false, "BigInt", 0, 0, 19, false, "", null, typeof(System.Int64), 88);
			this.AddElementFieldMapping("CusttableEntity", "Recversion", "RECVERSION", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 89);
			this.AddElementFieldMapping("CusttableEntity", "Rfidcasetagging", "RFIDCASETAGGING", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 90);
			this.AddElementFieldMapping("CusttableEntity", "Rfiditemtagging", "RFIDITEMTAGGING", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 91);
			this.AddElementFieldMapping("CusttableEntity", "Rfidpallettagging", "RFIDPALLETTAGGING", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 92);
			this.AddElementFieldMapping("CusttableEntity", "Salescalendarid", "SALESCALENDARID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 93);
			this.AddElementFieldMapping("CusttableEntity", "Salesdistrictid", "SALESDISTRICTID", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 94);
			this.AddElementFieldMapping("CusttableEntity", "Salesgroup", "SALESGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 95);
			this.AddElementFieldMapping("CusttableEntity", "Salespoolid", "SALESPOOLID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 96);
			this.AddElementFieldMapping("CusttableEntity", "Segmentid", "SEGMENTID", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 97);
			this.AddElementFieldMapping("CusttableEntity", "Shipcarrieraccount", "SHIPCARRIERACCOUNT", false, "NVarChar", 25, 0, 0, false, "", null, typeof(System.String), 98);
			this.AddElementFieldMapping("CusttableEntity", "Shipcarrieraccountcode", "SHIPCARRIERACCOUNTCODE", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 99);
			this.AddElementFieldMapping("CusttableEntity", "Shipcarrierblindshipment", "SHIPCARRIERBLINDSHIPMENT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 100);
			this.AddElementFieldMapping("CusttableEntity", "Shipcarrierfuelsurcharge", "SHIPCARRIERFUELSURCHARGE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 101);
			this.AddElementFieldMapping("CusttableEntity", "Shipcarrierid", "SHIPCARRIERID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 102);
			this.AddElementFieldMapping("CusttableEntity", "Sms", "SMS", false, "NVarChar", 80, 0, 0, false, "", null, typeof(System.String), 103);
			this.AddElementFieldMapping("CusttableEntity", "State", "STATE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 104);
			this.AddElementFieldMapping("CusttableEntity", "Statisticsgroup", "STATISTICSGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 105);
			this.AddElementFieldMapping("CusttableEntity", "Street", "STREET", false, "NVarChar", 250, 0, 0, false, "", null, typeof(System.String), 106);
			this.AddElementFieldMapping("CusttableEntity", "Subsegmentid", "SUBSEGMENTID", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 107);
			this.AddElementFieldMapping("CusttableEntity", "Suppitemgroupid", "SUPPITEMGROUPID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 108);
			// This is the only UniqueIdentifier column in the file, and it maps to System.Guid,
			// with length, scale and precision all 0.
			this.AddElementFieldMapping("CusttableEntity", "Syncentityid", "SYNCENTITYID", false, "UniqueIdentifier", 0, 0, 0, false, "", null, typeof(System.Guid), 109);
			// Syncversion uses the same BigInt to Int64 mapping with precision 19 as Recid.
			this.AddElementFieldMapping("CusttableEntity", "Syncversion", "SYNCVERSION", false, "BigInt", 0, 0, 19, false, "", null, typeof(System.Int64), 110);
			// An underscore inside a column name is dropped and the letter after it is
			// capitalised, so TAXBORDERNUMBER_FI becomes TaxbordernumberFi. The field name is
			// therefore not a plain case change of the column name, and lookups by field name must
			// use the form shown here.
			this.AddElementFieldMapping("CusttableEntity", "TaxbordernumberFi", "TAXBORDERNUMBER_FI", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 111);
			this.AddElementFieldMapping("CusttableEntity", "Taxgroup", "TAXGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 112);
			this.AddElementFieldMapping("CusttableEntity", "Taxlicensenum", "TAXLICENSENUM", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 113);
			this.AddElementFieldMapping("CusttableEntity", "Telefax", "TELEFAX", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 114);
			this.AddElementFieldMapping("CusttableEntity", "Telex", "TELEX", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 115);
			this.AddElementFieldMapping("CusttableEntity", "Url", "URL", false, "NVarChar", 255, 0, 0, false, "", null, typeof(System.String), 116);
			this.AddElementFieldMapping("CusttableEntity", "Vatnum", "VATNUM", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 117);
			this.AddElementFieldMapping("CusttableEntity", "Vendaccount", "VENDACCOUNT", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 118);
			this.AddElementFieldMapping("CusttableEntity", "Websalesorderdisplay", "WEBSALESORDERDISPLAY", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 119);
			// This is the last index, 120, which is the count 121 minus 1. Adding a field here
			// means using index 121 and raising the count in AddElementMapping to 122.
			this.AddElementFieldMapping("CusttableEntity", "Zipcode", "ZIPCODE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 120);
		}
		
		/// <summary>Inits CusttransEntity's mappings</summary>
		private void InitCusttransEntityMappings()
		{
			// There are 79 fields, with indices 0 through 78, registered in the same catalog and
			// schema as the other entities.
			this.AddElementMapping("CusttransEntity", @"AX5_Atlas4_Dev", @"dbo", "CUSTTRANS", 79);
			this.AddElementFieldMapping("CusttransEntity", "Accountnum", "ACCOUNTNUM", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 0);
			// Amountcur and Amountmst use the same Decimal scale 12 and precision 28 as every
			// other Decimal column, so the two amounts can hold up to 16 digits before the decimal
			// point.
			this.AddElementFieldMapping("CusttransEntity", "Amountcur", "AMOUNTCUR", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 1);
			this.AddElementFieldMapping("CusttransEntity", "Amountmst", "AMOUNTMST", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 2);
			this.AddElementFieldMapping("CusttransEntity", "Approved", "APPROVED", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 3);
			this.AddElementFieldMapping("CusttransEntity", "Approvedby", "APPROVEDBY", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 4);
			this.AddElementFieldMapping("CusttransEntity", "Bankcentralbankpurposecode", "BANKCENTRALBANKPURPOSECODE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 5);
			this.AddElementFieldMapping("CusttransEntity", "Bankcentralbankpurposetext", "BANKCENTRALBANKPURPOSETEXT", false, "NVarChar", 140, 0, 0, false, "", null, typeof(System.String), 6);
			this.AddElementFieldMapping("CusttransEntity", "Bankremittancefileid", "BANKREMITTANCEFILEID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 7);
			this.AddElementFieldMapping("CusttransEntity", "Billofexchangeid", "BILLOFEXCHANGEID", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 8);
			this.AddElementFieldMapping("CusttransEntity", "Billofexchangeseqnum", "BILLOFEXCHANGESEQNUM", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 9);
			this.AddElementFieldMapping("CusttransEntity", "Billofexchangestatus", "BILLOFEXCHANGESTATUS", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 10);
			this.AddElementFieldMapping("CusttransEntity", "Cancelledpayment", "CANCELLEDPAYMENT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 11);
			this.AddElementFieldMapping("CusttransEntity", "Cashdisccode", "CASHDISCCODE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 12);
			this.AddElementFieldMapping("CusttransEntity", "Cashpayment", "CASHPAYMENT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 13);
			// Closed is a DateTime here, but DimensionsEntity registers a field with the same name
			// as an Int. Mappings are keyed per entity name, so the two do not collide.
			this.AddElementFieldMapping("CusttransEntity", "Closed", "CLOSED", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 14);
			this.AddElementFieldMapping("CusttransEntity", "Collectionletter", "COLLECTIONLETTER", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 15);
			this.AddElementFieldMapping("CusttransEntity", "Collectionlettercode", "COLLECTIONLETTERCODE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 16);
			this.AddElementFieldMapping("CusttransEntity", "Companybankaccountid", "COMPANYBANKACCOUNTID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 17);
			this.AddElementFieldMapping("CusttransEntity", "Controlnum", "CONTROLNUM", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 18);
			this.AddElementFieldMapping("CusttransEntity", "Correct", "CORRECT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 19);
			// Lengths are set per column, not per kind of value. Createdby and Modifiedby declare
			// 5 characters while Approvedby declares 20, so the same text can fit one column's
			// declared length and not another's.
			this.AddElementFieldMapping("CusttransEntity", "Createdby", "CREATEDBY", false, "NVarChar", 5, 0, 0, false, "", null, typeof(System.String), 20);
			this.AddElementFieldMapping("CusttransEntity", "Createddatetime", "CREATEDDATETIME", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 21);
			this.AddElementFieldMapping("CusttransEntity", "Createdtransactionid", "CREATEDTRANSACTIONID", false, "BigInt", 0, 0, 19, false, "", null, typeof(System.Int64), 22);
			this.AddElementFieldMapping("CusttransEntity", "Currencycode", "CURRENCYCODE", false, "NVarChar", 3, 0, 0, false, "", null, typeof(System.String), 23);
			this.AddElementFieldMapping("CusttransEntity", "Custexchadjustmentrealized", "CUSTEXCHADJUSTMENTREALIZED", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 24);
			this.AddElementFieldMapping("CusttransEntity", "Custexchadjustmentunrealized", "CUSTEXCHADJUSTMENTUNREALIZED", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 25);
			this.AddElementFieldMapping("CusttransEntity", "Dataareaid", "DATAAREAID", false, "NVarChar", 4, 0, 0, false, "", null, typeof(System.String), 26);
			// DEL_CREATEDTIME becomes DelCreatedtime by the same underscore rule as
			// TAXBORDERNUMBER_FI. It is mapped as Int and System.Int32, not DateTime.
			this.AddElementFieldMapping("CusttransEntity", "DelCreatedtime", "DEL_CREATEDTIME", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 27);
			this.AddElementFieldMapping("CusttransEntity", "Deliverymode", "DELIVERYMODE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 28);
			// DelModifiedtime follows the same underscore rule and also maps Int to System.Int32.
			this.AddElementFieldMapping("CusttransEntity", "DelModifiedtime", "DEL_MODIFIEDTIME", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 29);
			this.AddElementFieldMapping("CusttransEntity", "Dimension", "DIMENSION", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 30);
			this.AddElementFieldMapping("CusttransEntity", "Dimension2_", "DIMENSION2_", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 31);
			this.AddElementFieldMapping("CusttransEntity", "Dimension3_", "DIMENSION3_", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 32);
			this.AddElementFieldMapping("CusttransEntity", "Documentdate", "DOCUMENTDATE", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 33);
			this.AddElementFieldMapping("CusttransEntity", "Documentnum", "DOCUMENTNUM", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 34);
			this.AddElementFieldMapping("CusttransEntity", "Duedate", "DUEDATE", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 35);
			this.AddElementFieldMapping("CusttransEntity", "Eurotriangulation", "EUROTRIANGULATION", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 36);
			this.AddElementFieldMapping("CusttransEntity", "Exchadjustment", "EXCHADJUSTMENT", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 37);
			this.AddElementFieldMapping("CusttransEntity", "Exchrate", "EXCHRATE", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 38);
			this.AddElementFieldMapping("CusttransEntity", "Exchratesecond", "EXCHRATESECOND", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 39);
			this.AddElementFieldMapping("CusttransEntity", "Fixedexchrate", "FIXEDEXCHRATE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 40);
			this.AddElementFieldMapping("CusttransEntity", "Interest", "INTEREST", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 41);
			this.AddElementFieldMapping("CusttransEntity", "Invoice", "INVOICE", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 42);
			this.AddElementFieldMapping("CusttransEntity", "Invoiceproject", "INVOICEPROJECT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 43);
			this.AddElementFieldMapping("CusttransEntity", "Lastexchadj", "LASTEXCHADJ", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 44);
			this.AddElementFieldMapping("CusttransEntity", "Lastexchadjrate", "LASTEXCHADJRATE", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 45);
			this.AddElementFieldMapping("CusttransEntity", "Lastexchadjvoucher", "LASTEXCHADJVOUCHER", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 46);
			this.AddElementFieldMapping("CusttransEntity", "Lastsettleaccountnum", "LASTSETTLEACCOUNTNUM", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 47);
			this.AddElementFieldMapping("CusttransEntity", "Lastsettlecompany", "LASTSETTLECOMPANY", false, "NVarChar", 4, 0, 0, false, "", null, typeof(System.String), 48);
			this.AddElementFieldMapping("CusttransEntity", "Lastsettledate", "LASTSETTLEDATE", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 49);
			this.AddElementFieldMapping("CusttransEntity", "Lastsettlevoucher", "LASTSETTLEVOUCHER", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 50);
			this.AddElementFieldMapping("CusttransEntity", "Modifiedby", "MODIFIEDBY", false, "NVarChar", 5, 0, 0, false, "", null, typeof(System.String), 51);
			this.AddElementFieldMapping("CusttransEntity", "Modifieddatetime", "MODIFIEDDATETIME", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 52);
			this.AddElementFieldMapping("CusttransEntity", "Modifiedtransactionid", "MODIFIEDTRANSACTIONID", false, "BigInt", 0, 0, 19, false, "", null, typeof(System.Int64), 53);
			this.AddElementFieldMapping("CusttransEntity", "Offsetrecid", "OFFSETRECID", false, "BigInt", 0, 0, 19, false, "", null, typeof(System.Int64), 54);
			this.AddElementFieldMapping("CusttransEntity", "Orderaccount", "ORDERACCOUNT", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 55);
			// Paymid declares 200 characters, the longest NVarChar length in this entity.
			this.AddElementFieldMapping("CusttransEntity", "Paymid", "PAYMID", false, "NVarChar", 200, 0, 0, false, "", null, typeof(System.String), 56);
			this.AddElementFieldMapping("CusttransEntity", "Paymmanbatch", "PAYMMANBATCH", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 57);
			this.AddElementFieldMapping("CusttransEntity", "Paymmanlackdate", "PAYMMANLACKDATE", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 58);
			this.AddElementFieldMapping("CusttransEntity", "Paymmethod", "PAYMMETHOD", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 59);
			this.AddElementFieldMapping("CusttransEntity", "Paymmode", "PAYMMODE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 60);
			this.AddElementFieldMapping("CusttransEntity", "Paymreference", "PAYMREFERENCE", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 61);
			this.AddElementFieldMapping("CusttransEntity", "Paymspec", "PAYMSPEC", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 62);
			this.AddElementFieldMapping("CusttransEntity", "Postingprofile", "POSTINGPROFILE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 63);
			this.AddElementFieldMapping("CusttransEntity", "Postingprofileclose", "POSTINGPROFILECLOSE", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 64);
			this.AddElementFieldMapping("CusttransEntity", "Prepayment", "PREPAYMENT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 65);
			this.AddElementFieldMapping("CusttransEntity", "Reasonrefrecid", "REASONREFRECID", false, "BigInt", 0, 0, 19, false, "", null, typeof(System.Int64), 66);
			// Recid and Recversion sit at indices 67 and 68 here, because the indices follow this
			// entity's own alphabetical field list.
			this.AddElementFieldMapping("CusttransEntity", "Recid", "RECID", false, "BigInt", 0, 0, 19, false, "", null, typeof(System.Int64), 67);
			this.AddElementFieldMapping("CusttransEntity", "Recversion", "RECVERSION", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 68);
			this.AddElementFieldMapping("CusttransEntity", "Settleamountcur", "SETTLEAMOUNTCUR", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 69);
			this.AddElementFieldMapping("CusttransEntity", "Settleamountmst", "SETTLEAMOUNTMST", false, "Decimal", 0, 12, 28, false, "", null, typeof(System.Decimal), 70);
			this.AddElementFieldMapping("CusttransEntity", "Settlement", "SETTLEMENT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 71);
			this.AddElementFieldMapping("CusttransEntity", "Taxinvoicesalesid", "TAXINVOICESALESID", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 72);
			this.AddElementFieldMapping("CusttransEntity", "Testerrorfield", "TESTERRORFIELD", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 73);
			this.AddElementFieldMapping("CusttransEntity", "Thirdpartybankaccountid", "THIRDPARTYBANKACCOUNTID", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 74);
			this.AddElementFieldMapping("CusttransEntity", "Transdate", "TRANSDATE", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 75);
			this.AddElementFieldMapping("CusttransEntity", "Transtype", "TRANSTYPE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 76);
			this.AddElementFieldMapping("CusttransEntity", "Txt", "TXT", false, "NVarChar", 60, 0, 0, false, "", null, typeof(System.String), 77);
			// This is the last index, 78, which is the count 79 minus 1.
			this.AddElementFieldMapping("CusttransEntity", "Voucher", "VOUCHER", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 78);
		}
		
		/// <summary>Inits DimensionsEntity's mappings</summary>
		private void InitDimensionsEntityMappings()
		{
			// There are 23 fields, with indices 0 through 22. Most are Int columns mapped to
			// System.Int32, and only a few are NVarChar or DateTime.
			this.AddElementMapping("DimensionsEntity", @"AX5_Atlas4_Dev", @"dbo", "DIMENSIONS", 23);
			this.AddElementFieldMapping("DimensionsEntity", "Boldtypeface", "BOLDTYPEFACE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 0);
			this.AddElementFieldMapping("DimensionsEntity", "Closed", "CLOSED", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 1);
			// COLUMN_ keeps its trailing underscore as Column_, following the same naming rule as
			// Dimension2_.
			this.AddElementFieldMapping("DimensionsEntity", "Column_", "COLUMN_", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 2);
			this.AddElementFieldMapping("DimensionsEntity", "Companygroup", "COMPANYGROUP", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 3);
			this.AddElementFieldMapping("DimensionsEntity", "Cosblockallocation", "COSBLOCKALLOCATION", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 4);
			this.AddElementFieldMapping("DimensionsEntity", "Cosblockdistribution", "COSBLOCKDISTRIBUTION", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 5);
			this.AddElementFieldMapping("DimensionsEntity", "Cosblockpostcost", "COSBLOCKPOSTCOST", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 6);
			this.AddElementFieldMapping("DimensionsEntity", "Cosblockpostwork", "COSBLOCKPOSTWORK", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 7);
			// Cosvalidfrom and Cosvaliduntil are the only DateTime columns in this entity, and
			// both use the zero length, scale and precision pattern.
			this.AddElementFieldMapping("DimensionsEntity", "Cosvalidfrom", "COSVALIDFROM", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 8);
			this.AddElementFieldMapping("DimensionsEntity", "Cosvaliduntil", "COSVALIDUNTIL", false, "DateTime", 0, 0, 0, false, "", null, typeof(System.DateTime), 9);
			this.AddElementFieldMapping("DimensionsEntity", "Dataareaid", "DATAAREAID", false, "NVarChar", 4, 0, 0, false, "", null, typeof(System.String), 10);
			this.AddElementFieldMapping("DimensionsEntity", "Description", "DESCRIPTION", false, "NVarChar", 60, 0, 0, false, "", null, typeof(System.String), 11);
			this.AddElementFieldMapping("DimensionsEntity", "Dimensioncode", "DIMENSIONCODE", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 12);
			this.AddElementFieldMapping("DimensionsEntity", "Incharge", "INCHARGE", false, "NVarChar", 20, 0, 0, false, "", null, typeof(System.String), 13);
			this.AddElementFieldMapping("DimensionsEntity", "Italic", "ITALIC", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 14);
			this.AddElementFieldMapping("DimensionsEntity", "Lineexceed", "LINEEXCEED", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 15);
			this.AddElementFieldMapping("DimensionsEntity", "Linesub", "LINESUB", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 16);
			this.AddElementFieldMapping("DimensionsEntity", "Num", "NUM", false, "NVarChar", 10, 0, 0, false, "", null, typeof(System.String), 17);
			// Recid and Recversion appear at indices 18 and 19 here, with the same types they have
			// in the other three entities.
			this.AddElementFieldMapping("DimensionsEntity", "Recid", "RECID", false, "BigInt", 0, 0, 19, false, "", null, typeof(System.Int64), 18);
			this.AddElementFieldMapping("DimensionsEntity", "Recversion", "RECVERSION", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 19);
			this.AddElementFieldMapping("DimensionsEntity", "Reversesign", "REVERSESIGN", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 20);
			this.AddElementFieldMapping("DimensionsEntity", "Underlinenumerals", "UNDERLINENUMERALS", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 21);
			// This is the last index, 22, which is the count 23 minus 1. Any new field must take
			// index 23 and raise the count passed to AddElementMapping to 24.
			this.AddElementFieldMapping("DimensionsEntity", "Underlinetxt", "UNDERLINETXT", false, "Int", 0, 0, 10, false, "", null, typeof(System.Int32), 22);
		}
	}
}
