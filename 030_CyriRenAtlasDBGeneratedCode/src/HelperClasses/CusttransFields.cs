using SD.LLBLGen.Pro.ORMSupportClasses;
using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;

namespace CyriRen.Atlas.DBGeneratedCode.HelperClasses
{
	/// <summary>Field Creation Class for entity CusttransEntity</summary>
	public class CusttransFields
	{
		/// <summary>Creates a new CusttransEntity.Accountnum field instance</summary>
		public static EntityField2 Accountnum { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Accountnum);}}
		/// <summary>Creates a new CusttransEntity.Amountcur field instance</summary>
		public static EntityField2 Amountcur { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Amountcur);}}
		/// <summary>Creates a new CusttransEntity.Amountmst field instance</summary>
		public static EntityField2 Amountmst { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Amountmst);}}
		/// <summary>Creates a new CusttransEntity.Approved field instance</summary>
		public static EntityField2 Approved { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Approved);}}
		/// <summary>Creates a new CusttransEntity.Approvedby field instance</summary>
		public static EntityField2 Approvedby { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Approvedby);}}
		/// <summary>Creates a new CusttransEntity.Bankcentralbankpurposecode field instance</summary>
		public static EntityField2 Bankcentralbankpurposecode { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Bankcentralbankpurposecode);}}
		/// <summary>Creates a new CusttransEntity.Bankcentralbankpurposetext field instance</summary>
		public static EntityField2 Bankcentralbankpurposetext { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Bankcentralbankpurposetext);}}
		/// <summary>Creates a new CusttransEntity.Bankremittancefileid field instance</summary>
		public static EntityField2 Bankremittancefileid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Bankremittancefileid);}}
		/// <summary>Creates a new CusttransEntity.Billofexchangeid field instance</summary>
		public static EntityField2 Billofexchangeid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Billofexchangeid);}}
		/// <summary>Creates a new CusttransEntity.Billofexchangeseqnum field instance</summary>
		public static EntityField2 Billofexchangeseqnum { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Billofexchangeseqnum);}}
		/// <summary>Creates a new CusttransEntity.Billofexchangestatus field instance</summary>
		public static EntityField2 Billofexchangestatus { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Billofexchangestatus);}}
		/// <summary>Creates a new CusttransEntity.Cancelledpayment field instance</summary>
		public static EntityField2 Cancelledpayment { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Cancelledpayment);}}
		/// <summary>Creates a new CusttransEntity.Cashdisccode field instance</summary>
		public static EntityField2 Cashdisccode { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Cashdisccode);}}
		/// <summary>Creates a new CusttransEntity.Cashpayment field instance</summary>
		public static EntityField2 Cashpayment { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Cashpayment);}}
		/// <summary>Creates a new CusttransEntity.Closed field instance</summary>
		public static EntityField2 Closed { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Closed);}}
		/// <summary>Creates a new CusttransEntity.Collectionletter field instance</summary>
		public static EntityField2 Collectionletter { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Collectionletter);}}
		/// <summary>Creates a new CusttransEntity.Collectionlettercode field instance</summary>
		public static EntityField2 Collectionlettercode { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Collectionlettercode);}}
		/// <summary>Creates a new CusttransEntity.Companybankaccountid field instance</summary>
		public static EntityField2 Companybankaccountid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Companybankaccountid);}}
		/// <summary>Creates a new CusttransEntity.Controlnum field instance</summary>
		public static EntityField2 Controlnum { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Controlnum);}}
		/// <summary>Creates a new CusttransEntity.Correct field instance</summary>
		public static EntityField2 Correct { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Correct);}}
		/// <summary>Creates a new CusttransEntity.Createdby field instance</summary>
		public static EntityField2 Createdby { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Createdby);}}
		/// <summary>Creates a new CusttransEntity.Createddatetime field instance</summary>
		public static EntityField2 Createddatetime { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Createddatetime);}}
		/// <summary>Creates a new CusttransEntity.Createdtransactionid field instance</summary>
		public static EntityField2 Createdtransactionid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Createdtransactionid);}}
		/// <summary>Creates a new CusttransEntity.Currencycode field instance</summary>
		public static EntityField2 Currencycode { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Currencycode);}}
		/// <summary>Creates a new CusttransEntity.Custexchadjustmentrealized field instance</summary>
		public static EntityField2 Custexchadjustmentrealized { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Custexchadjustmentrealized);}}
		/// <summary>Creates a new CusttransEntity.Custexchadjustmentunrealized field instance</summary>
		public static EntityField2 Custexchadjustmentunrealized { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Custexchadjustmentunrealized);}}
		/// <summary>Creates a new CusttransEntity.Dataareaid field instance</summary>
		public static EntityField2 Dataareaid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Dataareaid);}}
		/// <summary>Creates a new CusttransEntity.DelCreatedtime field instance</summary>
		public static EntityField2 DelCreatedtime { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.DelCreatedtime);}}
		/// <summary>Creates a new CusttransEntity.Deliverymode field instance</summary>
		public static EntityField2 Deliverymode { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Deliverymode);}}
		/// <summary>Creates a new CusttransEntity.DelModifiedtime field instance</summary>
		public static EntityField2 DelModifiedtime { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.DelModifiedtime);}}
		/// <summary>Creates a new CusttransEntity.Dimension field instance</summary>
		public static EntityField2 Dimension { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Dimension);}}
		/// <summary>Creates a new CusttransEntity.Dimension2_ field instance</summary>
		public static EntityField2 Dimension2_ { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Dimension2_);}}
		/// <summary>Creates a new CusttransEntity.Dimension3_ field instance</summary>
		public static EntityField2 Dimension3_ { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Dimension3_);}}
		/// <summary>Creates a new CusttransEntity.Documentdate field instance</summary>
		public static EntityField2 Documentdate { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Documentdate);}}
		/// <summary>Creates a new CusttransEntity.Documentnum field instance</summary>
		public static EntityField2 Documentnum { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Documentnum);}}
		/// <summary>Creates a new CusttransEntity.Duedate field instance</summary>
		public static EntityField2 Duedate { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Duedate);}}
		/// <summary>Creates a new CusttransEntity.Eurotriangulation field instance</summary>
		public static EntityField2 Eurotriangulation { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Eurotriangulation);}}
		/// <summary>Creates a new CusttransEntity.Exchadjustment field instance</summary>
		public static EntityField2 Exchadjustment { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Exchadjustment);}}
		/// <summary>Creates a new CusttransEntity.Exchrate field instance</summary>
		public static EntityField2 Exchrate { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Exchrate);}}
		/// <summary>Creates a new CusttransEntity.Exchratesecond field instance</summary>
		public static EntityField2 Exchratesecond { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Exchratesecond);}}
		/// <summary>Creates a new CusttransEntity.Fixedexchrate field instance</summary>
		public static EntityField2 Fixedexchrate { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Fixedexchrate);}}
		/// <summary>Creates a new CusttransEntity.Interest field instance</summary>
		public static EntityField2 Interest { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Interest);}}
		/// <summary>Creates a new CusttransEntity.Invoice field instance</summary>
		public static EntityField2 Invoice { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Invoice);}}
		/// <summary>Creates a new CusttransEntity.Invoiceproject field instance</summary>
		public static EntityField2 Invoiceproject { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Invoiceproject);}}
		/// <summary>Creates a new CusttransEntity.Lastexchadj field instance</summary>
		public static EntityField2 Lastexchadj { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Lastexchadj);}}
		/// <summary>Creates a new CusttransEntity.Lastexchadjrate field instance</summary>
		public static EntityField2 Lastexchadjrate { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Lastexchadjrate);}}
		/// <summary>Creates a new CusttransEntity.Lastexchadjvoucher field instance</summary>
		public static EntityField2 Lastexchadjvoucher { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Lastexchadjvoucher);}}
		/// <summary>Creates a new CusttransEntity.Lastsettleaccountnum field instance</summary>
		public static EntityField2 Lastsettleaccountnum { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Lastsettleaccountnum);}}
		/// <summary>Creates a new CusttransEntity.Lastsettlecompany field instance</summary>
		public static EntityField2 Lastsettlecompany { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Lastsettlecompany);}}
		/// <summary>Creates a new CusttransEntity.Lastsettledate field instance</summary>
		public static EntityField2 Lastsettledate { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Lastsettledate);}}
		/// <summary>Creates a new CusttransEntity.Lastsettlevoucher field instance</summary>
		public static EntityField2 Lastsettlevoucher { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Lastsettlevoucher);}}
		/// <summary>Creates a new CusttransEntity.Modifiedby field instance</summary>
		public static EntityField2 Modifiedby { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Modifiedby);}}
		/// <summary>Creates a new CusttransEntity.Modifieddatetime field instance</summary>
		public static EntityField2 Modifieddatetime { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Modifieddatetime);}}
		/// <summary>Creates a new CusttransEntity.Modifiedtransactionid field instance</summary>
		public static EntityField2 Modifiedtransactionid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Modifiedtransactionid);}}
		/// <summary>Creates a new CusttransEntity.Offsetrecid field instance</summary>
		public static EntityField2 Offsetrecid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Offsetrecid);}}
		/// <summary>Creates a new CusttransEntity.Orderaccount field instance</summary>
		public static EntityField2 Orderaccount { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Orderaccount);}}
		/// <summary>Creates a new CusttransEntity.Paymid field instance</summary>
		public static EntityField2 Paymid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Paymid);}}
		/// <summary>Creates a new CusttransEntity.Paymmanbatch field instance</summary>
		public static EntityField2 Paymmanbatch { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Paymmanbatch);}}
		/// <summary>Creates a new CusttransEntity.Paymmanlackdate field instance</summary>
		public static EntityField2 Paymmanlackdate { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Paymmanlackdate);}}
		/// <summary>Creates a new CusttransEntity.Paymmethod field instance</summary>
		public static EntityField2 Paymmethod { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Paymmethod);}}
		/// <summary>Creates a new CusttransEntity.Paymmode field instance</summary>
		public static EntityField2 Paymmode { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Paymmode);}}
		/// <summary>Creates a new CusttransEntity.Paymreference field instance</summary>
		public static EntityField2 Paymreference { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Paymreference);}}
		/// <summary>Creates a new CusttransEntity.Paymspec field instance</summary>
		public static EntityField2 Paymspec { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Paymspec);}}
		/// <summary>Creates a new CusttransEntity.Postingprofile field instance</summary>
		public static EntityField2 Postingprofile { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Postingprofile);}}
		/// <summary>Creates a new CusttransEntity.Postingprofileclose field instance</summary>
		public static EntityField2 Postingprofileclose { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Postingprofileclose);}}
		/// <summary>Creates a new CusttransEntity.Prepayment field instance</summary>
		public static EntityField2 Prepayment { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Prepayment);}}
		/// <summary>Creates a new CusttransEntity.Reasonrefrecid field instance</summary>
		public static EntityField2 Reasonrefrecid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Reasonrefrecid);}}
		/// <summary>Creates a new CusttransEntity.Recid field instance</summary>
		public static EntityField2 Recid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Recid);}}
		/// <summary>Creates a new CusttransEntity.Recversion field instance</summary>
		public static EntityField2 Recversion { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Recversion);}}
		/// <summary>Creates a new CusttransEntity.Settleamountcur field instance</summary>
		public static EntityField2 Settleamountcur { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Settleamountcur);}}
		/// <summary>Creates a new CusttransEntity.Settleamountmst field instance</summary>
		public static EntityField2 Settleamountmst { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Settleamountmst);}}
		/// <summary>Creates a new CusttransEntity.Settlement field instance</summary>
		public static EntityField2 Settlement { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Settlement);}}
		/// <summary>Creates a new CusttransEntity.Taxinvoicesalesid field instance</summary>
		public static EntityField2 Taxinvoicesalesid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Taxinvoicesalesid);}}
		/// <summary>Creates a new CusttransEntity.Testerrorfield field instance</summary>
		public static EntityField2 Testerrorfield { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Testerrorfield);}}
		/// <summary>Creates a new CusttransEntity.Thirdpartybankaccountid field instance</summary>
		public static EntityField2 Thirdpartybankaccountid { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Thirdpartybankaccountid);}}
		/// <summary>Creates a new CusttransEntity.Transdate field instance</summary>
		public static EntityField2 Transdate { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Transdate);}}
		/// <summary>Creates a new CusttransEntity.Transtype field instance</summary>
		public static EntityField2 Transtype { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Transtype);}}
		/// <summary>Creates a new CusttransEntity.Txt field instance</summary>
		public static EntityField2 Txt { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Txt);}}
		/// <summary>Creates a new CusttransEntity.Voucher field instance</summary>
		public static EntityField2 Voucher { get { return (EntityField2)EntityFieldFactory.Create(CusttransFieldIndex.Voucher);}}

	}
}
