using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;




namespace CyriRen.Atlas.DBGeneratedCode.HelperClasses
{
	/// <summary>Field Creation Class for entity CusttableEntity</summary>
	public class CusttableFields
	{
		/// <summary>Creates a new CusttableEntity.Accountnum field instance</summary>
		public static EntityField2 Accountnum
		{
			// Each read of a property here returns a fresh field object, never a shared one.
			// Setting an alias, aggregate function or expression on it affects only that instance.
			// If a query must refer to the same configured field twice, keep it in a local
			// variable rather than reading the property again.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Accountnum);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Accountstatement field instance</summary>
		public static EntityField2 Accountstatement
		{
			// The cast is needed because the factory's declared return type is not EntityField2.
			// Every property in this class follows the same pattern, keyed by a
			// CusttableFieldIndex value.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Accountstatement);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Address field instance</summary>
		public static EntityField2 Address
		{
			// The index value chosen here is what binds this property to its column. Pairing a
			// property with the wrong CusttableFieldIndex member would still compile, but it would
			// silently query a different column.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Address);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Bankaccount field instance</summary>
		public static EntityField2 Bankaccount
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Bankaccount);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Bankcentralbankpurposecode field instance</summary>
		public static EntityField2 Bankcentralbankpurposecode
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Bankcentralbankpurposecode);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Bankcentralbankpurposetext field instance</summary>
		public static EntityField2 Bankcentralbankpurposetext
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Bankcentralbankpurposetext);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Blocked field instance</summary>
		public static EntityField2 Blocked
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Blocked);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Cashdisc field instance</summary>
		public static EntityField2 Cashdisc
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Cashdisc);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Cellularphone field instance</summary>
		public static EntityField2 Cellularphone
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Cellularphone);	}
		}
		
		/// <summary>Creates a new CusttableEntity.City field instance</summary>
		public static EntityField2 City
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.City);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Clearingperiod field instance</summary>
		public static EntityField2 Clearingperiod
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Clearingperiod);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Commissiongroup field instance</summary>
		public static EntityField2 Commissiongroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Commissiongroup);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Companychainid field instance</summary>
		public static EntityField2 Companychainid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Companychainid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Companyidnaf field instance</summary>
		public static EntityField2 Companyidnaf
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Companyidnaf);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Companyidsiret field instance</summary>
		public static EntityField2 Companyidsiret
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Companyidsiret);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Contactpersonid field instance</summary>
		public static EntityField2 Contactpersonid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Contactpersonid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Countryregionid field instance</summary>
		public static EntityField2 Countryregionid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Countryregionid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.County field instance</summary>
		public static EntityField2 County
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.County);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Createddatetime field instance</summary>
		public static EntityField2 Createddatetime
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Createddatetime);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Creditmax field instance</summary>
		public static EntityField2 Creditmax
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Creditmax);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Creditrating field instance</summary>
		public static EntityField2 Creditrating
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Creditrating);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Currency field instance</summary>
		public static EntityField2 Currency
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Currency);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Custclassificationid field instance</summary>
		public static EntityField2 Custclassificationid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Custclassificationid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Custgroup field instance</summary>
		public static EntityField2 Custgroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Custgroup);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Custitemgroupid field instance</summary>
		public static EntityField2 Custitemgroupid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Custitemgroupid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Dataareaid field instance</summary>
		public static EntityField2 Dataareaid
		{
			// This property, like the rest, simply wraps the factory call for one index. Any
			// filter a query needs on this column must be added by the caller; nothing is applied
			// here.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Dataareaid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Destinationcodeid field instance</summary>
		public static EntityField2 Destinationcodeid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Destinationcodeid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Dimension field instance</summary>
		public static EntityField2 Dimension
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Dimension);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Dimension2_ field instance</summary>
		public static EntityField2 Dimension2_
		{
			// The trailing underscore is part of both the property name and the
			// CusttableFieldIndex member name. Renaming one without the other breaks the compile.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Dimension2_);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Dimension3_ field instance</summary>
		public static EntityField2 Dimension3_
		{
			// This follows the same naming rule as Dimension2_, and the two names must stay in
			// step.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Dimension3_);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Dlvmode field instance</summary>
		public static EntityField2 Dlvmode
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Dlvmode);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Dlvreason field instance</summary>
		public static EntityField2 Dlvreason
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Dlvreason);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Dlvterm field instance</summary>
		public static EntityField2 Dlvterm
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Dlvterm);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Einvoiceeannum field instance</summary>
		public static EntityField2 Einvoiceeannum
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Einvoiceeannum);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Email field instance</summary>
		public static EntityField2 Email
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Email);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Enddisc field instance</summary>
		public static EntityField2 Enddisc
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Enddisc);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Enterprisenumber field instance</summary>
		public static EntityField2 Enterprisenumber
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Enterprisenumber);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Factoringaccount field instance</summary>
		public static EntityField2 Factoringaccount
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Factoringaccount);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Fiscalcode field instance</summary>
		public static EntityField2 Fiscalcode
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Fiscalcode);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Forecastdmpinclude field instance</summary>
		public static EntityField2 Forecastdmpinclude
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Forecastdmpinclude);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Freightzone field instance</summary>
		public static EntityField2 Freightzone
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Freightzone);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Girotype field instance</summary>
		public static EntityField2 Girotype
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Girotype);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Girotypecollectionletter field instance</summary>
		public static EntityField2 Girotypecollectionletter
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Girotypecollectionletter);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Girotypefreetextinvoice field instance</summary>
		public static EntityField2 Girotypefreetextinvoice
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Girotypefreetextinvoice);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Girotypeinterestnote field instance</summary>
		public static EntityField2 Girotypeinterestnote
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Girotypeinterestnote);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Girotypeprojinvoice field instance</summary>
		public static EntityField2 Girotypeprojinvoice
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Girotypeprojinvoice);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Identificationnumber field instance</summary>
		public static EntityField2 Identificationnumber
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Identificationnumber);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Incltax field instance</summary>
		public static EntityField2 Incltax
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Incltax);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Intercompanyallowindirectcre80 field instance</summary>
		public static EntityField2 Intercompanyallowindirectcre80
		{
			// The truncated name is used as it stands in CusttableFieldIndex. Callers must
			// reference it by exactly this spelling.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Intercompanyallowindirectcre80);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Intercompanyautocreateorders field instance</summary>
		public static EntityField2 Intercompanyautocreateorders
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Intercompanyautocreateorders);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Intercompanydirectdelivery field instance</summary>
		public static EntityField2 Intercompanydirectdelivery
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Intercompanydirectdelivery);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Inventlocation field instance</summary>
		public static EntityField2 Inventlocation
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Inventlocation);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Inventsiteid field instance</summary>
		public static EntityField2 Inventsiteid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Inventsiteid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Invoiceaccount field instance</summary>
		public static EntityField2 Invoiceaccount
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Invoiceaccount);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Invoiceaddress field instance</summary>
		public static EntityField2 Invoiceaddress
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Invoiceaddress);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Languageid field instance</summary>
		public static EntityField2 Languageid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Languageid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Linedisc field instance</summary>
		public static EntityField2 Linedisc
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Linedisc);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Lineofbusinessid field instance</summary>
		public static EntityField2 Lineofbusinessid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Lineofbusinessid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Maincontactid field instance</summary>
		public static EntityField2 Maincontactid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Maincontactid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Mandatorycreditlimit field instance</summary>
		public static EntityField2 Mandatorycreditlimit
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Mandatorycreditlimit);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Markupgroup field instance</summary>
		public static EntityField2 Markupgroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Markupgroup);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Memo field instance</summary>
		public static EntityField2 Memo
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Memo);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Modifieddatetime field instance</summary>
		public static EntityField2 Modifieddatetime
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Modifieddatetime);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Multilinedisc field instance</summary>
		public static EntityField2 Multilinedisc
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Multilinedisc);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Name field instance</summary>
		public static EntityField2 Name
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Name);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Namealias field instance</summary>
		public static EntityField2 Namealias
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Namealias);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Numbersequencegroup field instance</summary>
		public static EntityField2 Numbersequencegroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Numbersequencegroup);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Onetimecustomer field instance</summary>
		public static EntityField2 Onetimecustomer
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Onetimecustomer);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Orderentrydeadlinegroupid field instance</summary>
		public static EntityField2 Orderentrydeadlinegroupid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Orderentrydeadlinegroupid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Orgid field instance</summary>
		public static EntityField2 Orgid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Orgid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Ouraccountnum field instance</summary>
		public static EntityField2 Ouraccountnum
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Ouraccountnum);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Packmaterialfeelicensenum field instance</summary>
		public static EntityField2 Packmaterialfeelicensenum
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Packmaterialfeelicensenum);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Pager field instance</summary>
		public static EntityField2 Pager
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Pager);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Partycountry field instance</summary>
		public static EntityField2 Partycountry
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Partycountry);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Partyid field instance</summary>
		public static EntityField2 Partyid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Partyid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Partystate field instance</summary>
		public static EntityField2 Partystate
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Partystate);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Partytype field instance</summary>
		public static EntityField2 Partytype
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Partytype);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Paymdayid field instance</summary>
		public static EntityField2 Paymdayid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Paymdayid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Paymidtype field instance</summary>
		public static EntityField2 Paymidtype
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Paymidtype);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Paymmode field instance</summary>
		public static EntityField2 Paymmode
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Paymmode);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Paymsched field instance</summary>
		public static EntityField2 Paymsched
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Paymsched);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Paymspec field instance</summary>
		public static EntityField2 Paymspec
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Paymspec);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Paymtermid field instance</summary>
		public static EntityField2 Paymtermid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Paymtermid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Pbacustgroupid field instance</summary>
		public static EntityField2 Pbacustgroupid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Pbacustgroupid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Phone field instance</summary>
		public static EntityField2 Phone
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Phone);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Phonelocal field instance</summary>
		public static EntityField2 Phonelocal
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Phonelocal);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Pricegroup field instance</summary>
		public static EntityField2 Pricegroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Pricegroup);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Projpricegroup field instance</summary>
		public static EntityField2 Projpricegroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Projpricegroup);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Recid field instance</summary>
		public static EntityField2 Recid
		{
			// A new instance is created on every access here as well, so comparing two reads of
			// this property by reference always yields false.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Recid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Recversion field instance</summary>
		public static EntityField2 Recversion
		{
			// Like every other field in this class, this one is not cached. Repeated reads in a
			// tight loop allocate a new object each time.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Recversion);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Rfidcasetagging field instance</summary>
		public static EntityField2 Rfidcasetagging
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Rfidcasetagging);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Rfiditemtagging field instance</summary>
		public static EntityField2 Rfiditemtagging
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Rfiditemtagging);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Rfidpallettagging field instance</summary>
		public static EntityField2 Rfidpallettagging
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Rfidpallettagging);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Salescalendarid field instance</summary>
		public static EntityField2 Salescalendarid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Salescalendarid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Salesdistrictid field instance</summary>
		public static EntityField2 Salesdistrictid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Salesdistrictid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Salesgroup field instance</summary>
		public static EntityField2 Salesgroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Salesgroup);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Salespoolid field instance</summary>
		public static EntityField2 Salespoolid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Salespoolid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Segmentid field instance</summary>
		public static EntityField2 Segmentid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Segmentid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Shipcarrieraccount field instance</summary>
		public static EntityField2 Shipcarrieraccount
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Shipcarrieraccount);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Shipcarrieraccountcode field instance</summary>
		public static EntityField2 Shipcarrieraccountcode
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Shipcarrieraccountcode);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Shipcarrierblindshipment field instance</summary>
		public static EntityField2 Shipcarrierblindshipment
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Shipcarrierblindshipment);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Shipcarrierfuelsurcharge field instance</summary>
		public static EntityField2 Shipcarrierfuelsurcharge
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Shipcarrierfuelsurcharge);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Shipcarrierid field instance</summary>
		public static EntityField2 Shipcarrierid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Shipcarrierid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Sms field instance</summary>
		public static EntityField2 Sms
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Sms);	}
		}
		
		/// <summary>Creates a new CusttableEntity.State field instance</summary>
		public static EntityField2 State
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.State);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Statisticsgroup field instance</summary>
		public static EntityField2 Statisticsgroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Statisticsgroup);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Street field instance</summary>
		public static EntityField2 Street
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Street);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Subsegmentid field instance</summary>
		public static EntityField2 Subsegmentid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Subsegmentid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Suppitemgroupid field instance</summary>
		public static EntityField2 Suppitemgroupid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Suppitemgroupid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Syncentityid field instance</summary>
		public static EntityField2 Syncentityid
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Syncentityid);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Syncversion field instance</summary>
		public static EntityField2 Syncversion
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Syncversion);	}
		}
		
		/// <summary>Creates a new CusttableEntity.TaxbordernumberFi field instance</summary>
		public static EntityField2 TaxbordernumberFi
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.TaxbordernumberFi);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Taxgroup field instance</summary>
		public static EntityField2 Taxgroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Taxgroup);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Taxlicensenum field instance</summary>
		public static EntityField2 Taxlicensenum
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Taxlicensenum);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Telefax field instance</summary>
		public static EntityField2 Telefax
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Telefax);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Telex field instance</summary>
		public static EntityField2 Telex
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Telex);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Url field instance</summary>
		public static EntityField2 Url
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Url);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Vatnum field instance</summary>
		public static EntityField2 Vatnum
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Vatnum);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Vendaccount field instance</summary>
		public static EntityField2 Vendaccount
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Vendaccount);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Websalesorderdisplay field instance</summary>
		public static EntityField2 Websalesorderdisplay
		{
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Websalesorderdisplay);	}
		}
		
		/// <summary>Creates a new CusttableEntity.Zipcode field instance</summary>
		public static EntityField2 Zipcode
		{
			// This is the last property, and the class exposes no list of its fields. Code that
			// needs every field must enumerate CusttableFieldIndex itself.
			get { return (EntityField2)EntityFieldFactory.Create(CusttableFieldIndex.Zipcode);	}
		}
	}
}
