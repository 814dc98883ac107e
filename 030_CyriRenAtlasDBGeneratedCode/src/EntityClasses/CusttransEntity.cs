using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using CyriRen.Atlas.DBGeneratedCode.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.EntityClasses
{
	/// <summary>
	/// Entity class which represents the entity 'Custtrans'.<br/><br/>
	/// 
	/// </summary>
	[Serializable]
	public class CusttransEntity : CommonEntityBase
	{
		private CusttableEntity _custtableNav;
		private static Dictionary<string, string> _customProperties;
		private static Dictionary<string, Dictionary<string, string>> _fieldsCustomProperties;

		static CusttransEntity()
		{
			SetupCustomPropertyHashtables();
		}

		/// <summary> CTor</summary>
		public CusttransEntity():base("CusttransEntity")
		{
			InitClassEmpty(null, null);
		}
				
		/// <summary> CTor</summary>
		/// <param name="fields">Fields object to set as the fields for this entity.</param>
		/// <remarks>Only useful in entity inheritance scenarios, when an entity is within an inheritance hierarchy. This constructor will
		/// create an empty entity of the actually required type, as defined by the PK value in the passed in fields object. Example: if this entity object is contained
		/// in an inheritance hierarchy as subtype of Employee and this object is passed a field list which contains a PK value meant for Manager, a Manager instance will
		/// be created instead.</remarks>
		public CusttransEntity(IEntityFields2 fields):base("CusttransEntity")
		{
			// The fields object passed in becomes this entity's fields as is. This entity has no
			// inheritance hierarchy, so the object built is always a CusttransEntity.
			InitClassEmpty(null, fields);
		}
				
		/// <summary> CTor</summary>
		/// <param name="validator">The custom validator object for this CusttransEntity</param>
		public CusttransEntity(IValidator validator):base("CusttransEntity")
		{
			InitClassEmpty(validator, null);
		}
				
		/// <summary> CTor</summary>
		/// <param name="dataareaid">PK value for Custtrans which data should be fetched into this Custtrans object</param>
		/// <param name="recid">PK value for Custtrans which data should be fetched into this Custtrans object</param>
 		public CusttransEntity(System.String dataareaid, System.Int64 recid):base("CusttransEntity")
		{
			// This constructor only sets the two key fields on a new entity. Nothing is fetched
			// here, so the other fields keep their defaults until a fetch is made elsewhere.
			InitClassEmpty(null, null);
			this.Dataareaid = dataareaid;
			this.Recid = recid;
		}

		/// <summary> CTor</summary>
		/// <param name="dataareaid">PK value for Custtrans which data should be fetched into this Custtrans object</param>
		/// <param name="recid">PK value for Custtrans which data should be fetched into this Custtrans object</param>
		/// <param name="validator">The custom validator object for this CusttransEntity</param>
 		public CusttransEntity(System.String dataareaid, System.Int64 recid, IValidator validator):base("CusttransEntity")
		{
			// The validator is attached before the key values are set, so it is already in place
			// when those setters run.
			InitClassEmpty(validator, null);
			this.Dataareaid = dataareaid;
			this.Recid = recid;
		}
		
		/// <summary> CTor for deserialization</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected CusttransEntity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// In Fast mode this constructor reads nothing of its own and skips
			// FixupDeserialization too; GetObjectData writes the account link only outside Fast
			// mode, so both checks must stay in step or the reader will ask for a key that was
			// never written.
			if(SerializationHelper.Optimization == SerializationOptimization.Fast)
			{
				return;
			}
			// The key "_custtableNav" must match the name used in GetObjectData exactly. A null
			// here means the writer had no account loaded, or the entity was marked for deletion
			// when it was written.
			_custtableNav = (CusttableEntity)info.GetValue("_custtableNav", typeof(CusttableEntity));
			if(_custtableNav!=null)
			{
				// Reattaches this entity's OnEntityAfterSave handler to the restored account. The
				// null check is needed because a null link is written for entities marked for
				// deletion.
				_custtableNav.AfterSave+=new EventHandler(OnEntityAfterSave);
			}

			// Runs last, after the account link is in place, so the fix-up sees the restored
			// related entity.
			base.FixupDeserialization(FieldInfoProviderSingleton.GetInstance());
		}

		/// <summary>Performs the desync setup when a FK field component of the PK of this entity is changed, so entities which were already referenced in this
		/// entity under the old value can be unset.</summary>
		/// <param name="fieldIndex">Index of the field which is to be unset</param>
		protected override void PerformDesyncSetupFKFieldChange(int fieldIndex)
		{
			switch((CusttransFieldIndex)fieldIndex)
			{
				// Accountnum and Dataareaid together make up the foreign key to the account. A
				// change to either one means the loaded account no longer matches, so the link is
				// dropped and the account is told. The FK fields are not reset here, since their
				// new value is what triggered this call.
				case CusttransFieldIndex.Accountnum:
					DesetupSyncCusttableNav(true, false);
					break;
				// Dataareaid is also part of this entity's own key, alongside Recid.
				case CusttransFieldIndex.Dataareaid:
					DesetupSyncCusttableNav(true, false);
					break;
				default:
					base.PerformDesyncSetupFKFieldChange(fieldIndex);
					break;
			}
		}
		
		/// <summary> Sets the related entity property to the entity specified. If the property is a collection, it will add the entity specified to that collection.</summary>
		/// <remarks>Used by prefetch path logic.</remarks>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="entity">Entity to set as a related entity.</param>
		protected override void SetRelatedEntityProperty(string propertyName, IEntityCore entity)
		{
			switch(propertyName)
			{
				// This string must match MemberNames.CusttableNav and the name given to the
				// prefetch element. A mismatch falls through to OnSetRelatedEntityProperty and the
				// account is not set.
				case "CusttableNav":
					this.CusttableNav = (CusttableEntity)entity;
					break;
				default:
					this.OnSetRelatedEntityProperty(propertyName, entity);
					break;
			}
		}

		/// <summary> Gets the relations collection for the field specified.</summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <returns>RelationCollection with relation(s) for fieldname specified</returns>
		protected override RelationCollection GetRelationsForFieldOfType(string fieldName)
		{
			return GetRelationsForField(fieldName);
		}
		
		/// <summary> Gets the relations collection for the field specified, statically.</summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <returns>RelationCollection with relation(s) for fieldname specified</returns>
		internal static RelationCollection GetRelationsForField(string fieldName)
		{
			RelationCollection toReturn = new RelationCollection();
			switch(fieldName)
			{
				// Names other than "CusttableNav" yield an empty collection rather than null.
				case "CusttableNav":
					// The account relation is keyed on the Accountnum and Dataareaid pair.
					toReturn.Add(Relations.CusttableEntityUsingAccountnumDataareaid);
					break;
				default: 
					break;
			}
			return toReturn;
		}
		
		/// <summary> Checks if the relation mapped by the property with the name specified is a one way / single sided relation. If the passed in
		/// name is null, it'll check if the entity has any single-sided relations</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>True if the relation is single-sided / one way (so the opposite relation isn't present), false otherwise.</returns>
		protected override bool CheckOneWayRelations(string propertyName)
		{
			int numberOfOneWayRelations = 0;
			switch(propertyName)
			{
				case null:
					// This entity declares no one-way relations, so the count stays zero and the
					// answer for null comes from the base alone.
					return ((numberOfOneWayRelations > 0) || base.CheckOneWayRelations(null));
				default:
					return base.CheckOneWayRelations(propertyName);
			}
		}
		
		/// <summary> Sets the related entity property ta the entity specified by the property specified. </summary>
		/// <remarks>Used by prefetch path logic.</remarks>
		/// <param name="relatedEntity">Entity to set as a related entity.</param>
		/// <param name="fieldName">Name of field mapping onto the property through the constructor specifying the relation to return.</param>
		protected override void SetRelatedEntity(IEntityCore relatedEntity, string fieldName)
		{
			switch(fieldName)
			{
				case "CusttableNav":
					// Prefetch goes through the sync setup, so a fetched account replaces any
					// earlier one and is hooked for change events.
					SetupSyncCusttableNav(relatedEntity);
					break;
				default:
					break;
			}
		}
		
		/// <summary> Unsets the related entity property ta the entity specified by the property specified. </summary>
		/// <remarks>Used by prefetch path logic.</remarks>
		/// <param name="relatedEntity">Entity to unset.</param>
		/// <param name="fieldName">Name of field mapping onto the property through the constructor specifying the relation to return.</param>
		/// <param name="signalRelatedEntityManyToOne">if set to true and the relation is 1:N or 1:1 it will update the opposite relation as well</param>
		protected override void UnsetRelatedEntity(IEntityCore relatedEntity, string fieldName, bool signalRelatedEntityManyToOne)
		{
			switch(fieldName)
			{
				case "CusttableNav":
					// The account is detached without signalling it back, and the FK fields are
					// reset. This is the reverse of the case in PerformDesyncSetupFKFieldChange,
					// where the account is signalled but the fields are kept.
					DesetupSyncCusttableNav(false, true);
					break;
				default:
					break;
			}					
		}

		/// <summary>Gets a list of all entities which are depending on instances of this entitytype. The entities are actually refetched and not 
		/// returned through the IEntityFields2 interface of those entities.</summary>
		protected override List<IEntity2> GetDependingRelatedEntities()
		{
			// Nothing in this model points to a Custtrans row, so no related entity depends on it.
			List<IEntity2> toReturn = new List<IEntity2>();
			return toReturn;
		}
		
		/// <summary>Gets a list of all entities which this type of entity depends on. The entities returned are the ones which are referenced by
		/// this entity through its Fields.ForeignKeyFields collection</summary>
		protected override List<IEntity2> GetDependentRelatedEntities()
		{
			List<IEntity2> toReturn = new List<IEntity2>();
			// The account is listed only when it is loaded or assigned. A Custtrans whose
			// Accountnum is set but whose account is not loaded reports no dependencies.
			if(_custtableNav!=null)
			{
				toReturn.Add(_custtableNav);
			}
			return toReturn;
		}
		
		/// <summary>returns a list of all member variables which are of type IEntityCollection2 descendant. </summary>
		/// <returns>List with member variables.</returns>
		protected override List<SD.LLBLGen.Pro.ORMSupportClasses.IEntityCollection2> GetMemberEntityCollections()
		{
			// This entity holds no collection members, so this list and the queue methods below
			// add nothing of their own.
			List<IEntityCollection2> toReturn = new List<IEntityCollection2>();
			return toReturn;
		}
		
		/// <summary> Fills the serialization info with the data of this entity.</summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if(SerializationHelper.Optimization != SerializationOptimization.Fast)
			{
				// An entity marked for deletion is written without its account, so the
				// deserialized copy carries no link to it.
				info.AddValue("_custtableNav", (!this.MarkedForDeletion?_custtableNav:null));
			}
			
			// This entity's own value is added before the base data, but the base data does not
			// depend on that order.
			base.GetObjectData(info, context);
		}
		
		/// <summary> Returns all the relations available, including any navigators which aren't part of the EntityRelationsFactory, like.
		/// subtype navigators.  </summary>
		/// <returns>List with all the relations that are available, including the special navigators.</returns>
		protected override List<IEntityRelation> GetAllRelations()
		{
			// Builds a fresh relations object each call instead of sharing the one behind the
			// static property.
			return new CusttransRelations().GetAllRelations();
		}

		/// <summary> Returns a new IRelationPredicateBucket object which contains the predicate expression to fetch the related entity of type 'Custtable' to this entity.</summary>
		/// <returns>The bucket with the predicate expression for the related Custtable entity.</returns>
		public virtual IRelationPredicateBucket GetRelationInfoCusttableNav()
		{
			IRelationPredicateBucket bucket = new RelationPredicateBucket();
			// The predicate uses the current values of Accountnum and Dataareaid on this instance,
			// not their database values. Change them before calling this and the fetch follows the
			// new key.
			bucket.PredicateExpression.Add(new FieldCompareValuePredicate(CusttableFields.Accountnum, null, ComparisonOperator.Equal, this.Accountnum));
			bucket.PredicateExpression.Add(new FieldCompareValuePredicate(CusttableFields.Dataareaid, null, ComparisonOperator.Equal, this.Dataareaid));
			return bucket;		
		}
		
		/// <summary> Creates a new instance of the factory related to this entity</summary>
		/// <returns>Factory to use during the Create() method</returns>
		protected override IEntityFactory2 CreateEntityFactory()
		{
			// The factory comes from a shared cache, so repeated calls do not create new factory
			// objects.
			return EntityFactoryCache2.GetEntityFactory(typeof(CusttransEntityFactory));
		}
		
		/// <summary> Method used by InitClassMembers, which should fill 'toFill' with the member variables which are of type IEntityCollection2.</summary>
		/// <param name="collectionsQueue">The queue to fill.</param>
		protected override void AddToMemberEntityCollectionsQueue(Queue<SD.LLBLGen.Pro.ORMSupportClasses.IEntityCollection2> collectionsQueue)
		{
			base.AddToMemberEntityCollectionsQueue(collectionsQueue);
			return;
		}
		
		/// <summary> Method used by InitClassmember, which should take the collections threaded through the queue and assign them to the proper member field.</summary>
		/// <param name="collectionsQueue">The queue containing the collections to assign</param>
		protected override void GetFromMemberEntityCollectionsQueue(Queue<SD.LLBLGen.Pro.ORMSupportClasses.IEntityCollection2> collectionsQueue)
		{
			base.GetFromMemberEntityCollectionsQueue(collectionsQueue);
			return;
		}
		
		/// <summary>
		/// Determines whether this entity has dependent entity collections that are populated
		/// </summary>
		/// <returns>true if dependent entity collections are populated, false otherwise</returns>
		protected override bool HasPopulatedMemberEntityCollections()
		{
			bool collectionsPopulated = false;
			// Only the base can report populated collections, because this entity declares none.
			collectionsPopulated |= base.HasPopulatedMemberEntityCollections();
			return collectionsPopulated;
		}

		/// <summary>Creates collections and queues that are marked as required in the requiredQueue to support eager fetches</summary>
		/// <param name="collectionsQueue">The queue of entity collections.</param>
		/// <param name="requiredQueue">The queue of required indicators for entity collections in the collectionsQueue.</param>
		protected override void CreateMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue, Queue<bool> requiredQueue)
		{
			// Adds no queues of its own, since this entity has no collection members for eager
			// fetches to fill.
			base.CreateMemberEntityCollectionsQueue(collectionsQueue, requiredQueue);
			return;
		}
		
		/// <summary> Gets a set of all related data as defined in this entity, as a dictionary of [relationname, data] pairs</summary>
		protected override Dictionary<string, object> GetRelatedData()
		{
			Dictionary<string, object> toReturn = new Dictionary<string, object>();
			// The key is always present. Its value is null when no account is loaded.
			toReturn.Add("CusttableNav", _custtableNav);
			return toReturn;
		}

		/// <summary>Initializes the class members</summary>
		private void InitClassMembers()
		{
			// Dependency injection runs before OnInitClassMembersComplete, so that hook already
			// sees any injected members.
			PerformDependencyInjection();
			OnInitClassMembersComplete();
		}

		
		#region Custom Property Hashtable Setup
		/// <summary> Initializes the hashtables for the entity type and entity field custom properties. </summary>
		private static void SetupCustomPropertyHashtables()
		{
			// These static tables are filled once, from the static constructor. Dictionary.Add
			// throws on a duplicate key, so listing a field twice makes the type initializer fail
			// and every use of the class then throws TypeInitializationException.
			_customProperties = new Dictionary<string, string>();
			_fieldsCustomProperties = new Dictionary<string, Dictionary<string, string>>();
			// The label value is stored as given and is only passed through to callers.
			_customProperties.Add("Label", @"@SYS6077");
			Dictionary<string, string> fieldHashtable;
			fieldHashtable = new Dictionary<string, string>();
			// Each field gets its own empty table, keyed by the property name. Sharing one
			// instance would let a change to one field's properties show up under every field.
			_fieldsCustomProperties.Add("Accountnum", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Amountcur", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Amountmst", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Approved", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Approvedby", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Bankcentralbankpurposecode", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Bankcentralbankpurposetext", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Bankremittancefileid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Billofexchangeid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Billofexchangeseqnum", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Billofexchangestatus", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Cancelledpayment", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Cashdisccode", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Cashpayment", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Closed", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Collectionletter", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Collectionlettercode", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Companybankaccountid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Controlnum", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Correct", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Createdby", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Createddatetime", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Createdtransactionid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Currencycode", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Custexchadjustmentrealized", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Custexchadjustmentunrealized", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Dataareaid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("DelCreatedtime", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Deliverymode", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("DelModifiedtime", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Dimension", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Dimension2_", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Dimension3_", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Documentdate", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Documentnum", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Duedate", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Eurotriangulation", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Exchadjustment", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Exchrate", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Exchratesecond", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Fixedexchrate", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Interest", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Invoice", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Invoiceproject", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Lastexchadj", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Lastexchadjrate", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Lastexchadjvoucher", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Lastsettleaccountnum", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Lastsettlecompany", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Lastsettledate", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Lastsettlevoucher", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Modifiedby", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Modifieddatetime", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Modifiedtransactionid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Offsetrecid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Orderaccount", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Paymid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Paymmanbatch", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Paymmanlackdate", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Paymmethod", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Paymmode", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Paymreference", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Paymspec", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Postingprofile", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Postingprofileclose", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Prepayment", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Reasonrefrecid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Recid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Recversion", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Settleamountcur", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Settleamountmst", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Settlement", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Taxinvoicesalesid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Testerrorfield", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Thirdpartybankaccountid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Transdate", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Transtype", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Txt", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Voucher", fieldHashtable);
		}
		#endregion

		/// <summary> Removes the sync logic for member _custtableNav</summary>
		/// <param name="signalRelatedEntity">If set to true, it will call the related entity's UnsetRelatedEntity method</param>
		/// <param name="resetFKFields">if set to true it will also reset the FK fields pointing to the related entity</param>
		private void DesetupSyncCusttableNav(bool signalRelatedEntity, bool resetFKFields)
		{
			// The relation from this entity to the account spans two fields, Accountnum and
			// Dataareaid. Both indexes are passed so that a reset clears the whole foreign key,
			// never just half of it. "CusttransNav" is the name of the opposite navigator on the
			// account side.
			this.PerformDesetupSyncRelatedEntity( _custtableNav, new PropertyChangedEventHandler( OnCusttableNavPropertyChanged ), "CusttableNav", CyriRen.Atlas.DBGeneratedCode.RelationClasses.StaticCusttransRelations.CusttableEntityUsingAccountnumDataareaidStatic, true, signalRelatedEntity, "CusttransNav", resetFKFields, new int[] { (int)CusttransFieldIndex.Accountnum, (int)CusttransFieldIndex.Dataareaid } );
			// Cleared after the detach call, because that call still needs the old instance to
			// unhook its handler.
			_custtableNav = null;
		}

		/// <summary> setups the sync logic for member _custtableNav</summary>
		/// <param name="relatedEntity">Instance to set as the related entity of type entityType</param>
		private void SetupSyncCusttableNav(IEntityCore relatedEntity)
		{
			// This is a reference comparison. Setting the same instance again does nothing, so the
			// PropertyChanged handler is not attached a second time.
			if(_custtableNav!=relatedEntity)
			{
				// Detach must come before the assignment: DesetupSyncCusttableNav ends by setting
				// _custtableNav to null, so assigning first would wipe the new account straight
				// away.
				DesetupSyncCusttableNav(true, true);
				_custtableNav = (CusttableEntity)relatedEntity;
				// The empty name array means no field of the account is copied into this entity
				// when the link is set up.
				this.PerformSetupSyncRelatedEntity( _custtableNav, new PropertyChangedEventHandler( OnCusttableNavPropertyChanged ), "CusttableNav", CyriRen.Atlas.DBGeneratedCode.RelationClasses.StaticCusttransRelations.CusttableEntityUsingAccountnumDataareaidStatic, true, new string[] {  } );
			}
		}

		/// <summary>Handles property change events of properties in a related entity.</summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCusttableNavPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// No property change on the account triggers anything here yet. Cases added later run
			// for every change the account raises while it is linked.
			switch( e.PropertyName )
			{
				default:
					break;
			}
		}

		/// <summary> Initializes the class with empty data, as if it is a new Entity.</summary>
		/// <param name="validator">The validator object for this CusttransEntity</param>
		/// <param name="fields">Fields of this entity</param>
		private void InitClassEmpty(IValidator validator, IEntityFields2 fields)
		{
			// OnInitializing and OnInitialized bracket the whole setup. Fields and validator are
			// in place before InitClassMembers runs, so member setup and dependency injection can
			// rely on them.
			OnInitializing();
			// A fields object passed in is used as is. With null, a fresh set is created for a
			// new, empty entity.
			this.Fields = fields ?? CreateFields();
			this.Validator = validator;
			InitClassMembers();
			OnInitialized();
		}

		#region Class Property Declarations
		/// <summary> The relations object holding all relations of this entity with other entity classes.</summary>
		public static CusttransRelations Relations
		{
			// Each read builds a new CusttransRelations. Callers that use it in a loop can cache
			// the result.
			get { return new CusttransRelations(); }
		}

		/// <summary> The custom properties for this entity type.</summary>
		/// <remarks>The data returned from this property should be considered read-only: it is not thread safe to alter this data at run-time.</remarks>
		public new static Dictionary<string, string> CustomProperties
		{
			// The same dictionary is shared by every instance. Changing it at run time affects all
			// of them and is not synchronized.
			get { return _customProperties;}
		}

		/// <summary> Prefetch path element creator for the navigator property CusttableNav</summary>
		/// <remarks>Used for prefetch path definition generation</remarks>
		/// <returns>IPrefetchPathElement ready to use</returns>
		public static IPrefetchPathElement2 PrefetchPathCusttableNav
		{
			get
			{
				// Taking element [0] relies on GetRelationsForField returning exactly one relation
				// for "CusttableNav". Removing or renaming that case would make this indexer fail.
				// A new element is built on each read, so callers may change it freely.
				return new PrefetchPathElement2(new CyriRen.Atlas.DBGeneratedCode.HelperClasses.EntityCollection(EntityFactoryCache2.GetEntityFactory(typeof(CyriRen.Atlas.DBGeneratedCode.FactoryClasses.CusttableEntityFactory))), (IEntityRelation)GetRelationsForField("CusttableNav")[0], (int)CyriRen.Atlas.DBGeneratedCode.EntityType.CusttransEntity, (int)CyriRen.Atlas.DBGeneratedCode.EntityType.CusttableEntity, 0, null, null, null, null, "CusttableNav", SD.LLBLGen.Pro.ORMSupportClasses.RelationType.ManyToOne);
			}
		}

		/// <summary> The custom properties for this entity type.</summary>
		/// <remarks>The data returned from this property should be considered read-only: it is not thread safe to alter this data at run-time.</remarks>
		[Browsable(false), XmlIgnore]
		protected override Dictionary<string, string> CustomPropertiesOfType
		{
			get { return CustomProperties;}
		}

		/// <summary> The custom properties for the type of this entity instance.</summary>
		/// <remarks>The data returned from this property should be considered read-only: it is not thread safe to alter this data at run-time.</remarks>
		public static Dictionary<string, Dictionary<string, string>> FieldsCustomProperties
		{
			// Shared across all instances like CustomProperties. The inner per-field tables are
			// empty as set up here.
			get { return _fieldsCustomProperties;}
		}

		/// <summary> The custom properties for the type of this entity instance.</summary>
		/// <remarks>The data returned from this property should be considered read-only: it is not thread safe to alter this data at run-time.</remarks>
		[Browsable(false), XmlIgnore]
		protected override Dictionary<string, Dictionary<string, string>> FieldsCustomPropertiesOfType
		{
			get { return FieldsCustomProperties;}
		}

		/// <summary> Gets / sets the value of the Accountnum field<br/><br/></summary>
		public virtual System.String Accountnum 
		{ 
			// Accountnum is half of the foreign key to the account. Changing it detaches a loaded
			// account through PerformDesyncSetupFKFieldChange.
			get { return (System.String)GetValue((int)CusttransFieldIndex.Accountnum, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Accountnum, value);}
		}

		/// <summary> Gets / sets the value of the Amountcur field<br/><br/></summary>
		public virtual System.Decimal Amountcur 
		{ 
			// Like every property below, this one reads and writes through its CusttransFieldIndex
			// member. The enum member and the property must stay matched, or values land in the
			// wrong column.
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Amountcur, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Amountcur, value);}
		}

		/// <summary> Gets / sets the value of the Amountmst field<br/><br/></summary>
		public virtual System.Decimal Amountmst 
		{ 
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Amountmst, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Amountmst, value);}
		}

		/// <summary> Gets / sets the value of the Approved field<br/><br/></summary>
		public virtual System.Int32 Approved 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Approved, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Approved, value);}
		}

		/// <summary> Gets / sets the value of the Approvedby field<br/><br/></summary>
		public virtual System.String Approvedby 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Approvedby, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Approvedby, value);}
		}

		/// <summary> Gets / sets the value of the Bankcentralbankpurposecode field<br/><br/></summary>
		public virtual System.String Bankcentralbankpurposecode 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Bankcentralbankpurposecode, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Bankcentralbankpurposecode, value);}
		}

		/// <summary> Gets / sets the value of the Bankcentralbankpurposetext field<br/><br/></summary>
		public virtual System.String Bankcentralbankpurposetext 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Bankcentralbankpurposetext, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Bankcentralbankpurposetext, value);}
		}

		/// <summary> Gets / sets the value of the Bankremittancefileid field<br/><br/></summary>
		public virtual System.String Bankremittancefileid 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Bankremittancefileid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Bankremittancefileid, value);}
		}

		/// <summary> Gets / sets the value of the Billofexchangeid field<br/><br/></summary>
		public virtual System.String Billofexchangeid 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Billofexchangeid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Billofexchangeid, value);}
		}

		/// <summary> Gets / sets the value of the Billofexchangeseqnum field<br/><br/></summary>
		public virtual System.Int32 Billofexchangeseqnum 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Billofexchangeseqnum, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Billofexchangeseqnum, value);}
		}

		/// <summary> Gets / sets the value of the Billofexchangestatus field<br/><br/></summary>
		public virtual System.Int32 Billofexchangestatus 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Billofexchangestatus, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Billofexchangestatus, value);}
		}

		/// <summary> Gets / sets the value of the Cancelledpayment field<br/><br/></summary>
		public virtual System.Int32 Cancelledpayment 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Cancelledpayment, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Cancelledpayment, value);}
		}

		/// <summary> Gets / sets the value of the Cashdisccode field<br/><br/></summary>
		public virtual System.String Cashdisccode 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Cashdisccode, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Cashdisccode, value);}
		}

		/// <summary> Gets / sets the value of the Cashpayment field<br/><br/></summary>
		public virtual System.Int32 Cashpayment 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Cashpayment, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Cashpayment, value);}
		}

		/// <summary> Gets / sets the value of the Closed field<br/><br/></summary>
		public virtual System.DateTime Closed 
		{ 
			get { return (System.DateTime)GetValue((int)CusttransFieldIndex.Closed, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Closed, value);}
		}

		/// <summary> Gets / sets the value of the Collectionletter field<br/><br/></summary>
		public virtual System.Int32 Collectionletter 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Collectionletter, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Collectionletter, value);}
		}

		/// <summary> Gets / sets the value of the Collectionlettercode field<br/><br/></summary>
		public virtual System.Int32 Collectionlettercode 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Collectionlettercode, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Collectionlettercode, value);}
		}

		/// <summary> Gets / sets the value of the Companybankaccountid field<br/><br/></summary>
		public virtual System.String Companybankaccountid 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Companybankaccountid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Companybankaccountid, value);}
		}

		/// <summary> Gets / sets the value of the Controlnum field<br/><br/></summary>
		public virtual System.String Controlnum 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Controlnum, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Controlnum, value);}
		}

		/// <summary> Gets / sets the value of the Correct field<br/><br/></summary>
		public virtual System.Int32 Correct 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Correct, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Correct, value);}
		}

		/// <summary> Gets / sets the value of the Createdby field<br/><br/></summary>
		public virtual System.String Createdby 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Createdby, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Createdby, value);}
		}

		/// <summary> Gets / sets the value of the Createddatetime field<br/><br/></summary>
		public virtual System.DateTime Createddatetime 
		{ 
			get { return (System.DateTime)GetValue((int)CusttransFieldIndex.Createddatetime, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Createddatetime, value);}
		}

		/// <summary> Gets / sets the value of the Createdtransactionid field<br/><br/></summary>
		public virtual System.Int64 Createdtransactionid 
		{ 
			get { return (System.Int64)GetValue((int)CusttransFieldIndex.Createdtransactionid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Createdtransactionid, value);}
		}

		/// <summary> Gets / sets the value of the Currencycode field<br/><br/></summary>
		public virtual System.String Currencycode 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Currencycode, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Currencycode, value);}
		}

		/// <summary> Gets / sets the value of the Custexchadjustmentrealized field<br/><br/></summary>
		public virtual System.Decimal Custexchadjustmentrealized 
		{ 
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Custexchadjustmentrealized, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Custexchadjustmentrealized, value);}
		}

		/// <summary> Gets / sets the value of the Custexchadjustmentunrealized field<br/><br/></summary>
		public virtual System.Decimal Custexchadjustmentunrealized 
		{ 
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Custexchadjustmentunrealized, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Custexchadjustmentunrealized, value);}
		}

		/// <summary> Gets / sets the value of the Dataareaid field<br/><br/></summary>
		public virtual System.String Dataareaid 
		{ 
			// Dataareaid is part of both this entity's key and the foreign key to the account, so
			// changing it detaches a loaded account as well.
			get { return (System.String)GetValue((int)CusttransFieldIndex.Dataareaid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Dataareaid, value);}
		}

		/// <summary> Gets / sets the value of the DelCreatedtime field<br/><br/></summary>
		public virtual System.Int32 DelCreatedtime 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.DelCreatedtime, true);} 
			set	{ SetValue((int)CusttransFieldIndex.DelCreatedtime, value);}
		}

		/// <summary> Gets / sets the value of the Deliverymode field<br/><br/></summary>
		public virtual System.String Deliverymode 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Deliverymode, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Deliverymode, value);}
		}

		/// <summary> Gets / sets the value of the DelModifiedtime field<br/><br/></summary>
		public virtual System.Int32 DelModifiedtime 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.DelModifiedtime, true);} 
			set	{ SetValue((int)CusttransFieldIndex.DelModifiedtime, value);}
		}

		/// <summary> Gets / sets the value of the Dimension field<br/><br/></summary>
		public virtual System.String Dimension 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Dimension, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Dimension, value);}
		}

		/// <summary> Gets / sets the value of the Dimension2_ field<br/><br/></summary>
		public virtual System.String Dimension2_ 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Dimension2_, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Dimension2_, value);}
		}

		/// <summary> Gets / sets the value of the Dimension3_ field<br/><br/></summary>
		public virtual System.String Dimension3_ 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Dimension3_, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Dimension3_, value);}
		}

		/// <summary> Gets / sets the value of the Documentdate field<br/><br/></summary>
		public virtual System.DateTime Documentdate 
		{ 
			get { return (System.DateTime)GetValue((int)CusttransFieldIndex.Documentdate, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Documentdate, value);}
		}

		/// <summary> Gets / sets the value of the Documentnum field<br/><br/></summary>
		public virtual System.String Documentnum 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Documentnum, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Documentnum, value);}
		}

		/// <summary> Gets / sets the value of the Duedate field<br/><br/></summary>
		public virtual System.DateTime Duedate 
		{ 
			get { return (System.DateTime)GetValue((int)CusttransFieldIndex.Duedate, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Duedate, value);}
		}

		/// <summary> Gets / sets the value of the Eurotriangulation field<br/><br/></summary>
		public virtual System.Int32 Eurotriangulation 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Eurotriangulation, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Eurotriangulation, value);}
		}

		/// <summary> Gets / sets the value of the Exchadjustment field<br/><br/></summary>
		public virtual System.Decimal Exchadjustment 
		{ 
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Exchadjustment, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Exchadjustment, value);}
		}

		/// <summary> Gets / sets the value of the Exchrate field<br/><br/></summary>
		public virtual System.Decimal Exchrate 
		{ 
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Exchrate, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Exchrate, value);}
		}

		/// <summary> Gets / sets the value of the Exchratesecond field<br/><br/></summary>
		public virtual System.Decimal Exchratesecond 
		{ 
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Exchratesecond, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Exchratesecond, value);}
		}

		/// <summary> Gets / sets the value of the Fixedexchrate field<br/><br/></summary>
		public virtual System.Int32 Fixedexchrate 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Fixedexchrate, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Fixedexchrate, value);}
		}

		/// <summary> Gets / sets the value of the Interest field<br/><br/></summary>
		public virtual System.Int32 Interest 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Interest, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Interest, value);}
		}

		/// <summary> Gets / sets the value of the Invoice field<br/><br/></summary>
		public virtual System.String Invoice 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Invoice, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Invoice, value);}
		}

		/// <summary> Gets / sets the value of the Invoiceproject field<br/><br/></summary>
		public virtual System.Int32 Invoiceproject 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Invoiceproject, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Invoiceproject, value);}
		}

		/// <summary> Gets / sets the value of the Lastexchadj field<br/><br/></summary>
		public virtual System.DateTime Lastexchadj 
		{ 
			get { return (System.DateTime)GetValue((int)CusttransFieldIndex.Lastexchadj, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Lastexchadj, value);}
		}

		/// <summary> Gets / sets the value of the Lastexchadjrate field<br/><br/></summary>
		public virtual System.Decimal Lastexchadjrate 
		{ 
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Lastexchadjrate, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Lastexchadjrate, value);}
		}

		/// <summary> Gets / sets the value of the Lastexchadjvoucher field<br/><br/></summary>
		public virtual System.String Lastexchadjvoucher 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Lastexchadjvoucher, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Lastexchadjvoucher, value);}
		}

		/// <summary> Gets / sets the value of the Lastsettleaccountnum field<br/><br/></summary>
		public virtual System.String Lastsettleaccountnum 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Lastsettleaccountnum, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Lastsettleaccountnum, value);}
		}

		/// <summary> Gets / sets the value of the Lastsettlecompany field<br/><br/></summary>
		public virtual System.String Lastsettlecompany 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Lastsettlecompany, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Lastsettlecompany, value);}
		}

		/// <summary> Gets / sets the value of the Lastsettledate field<br/><br/></summary>
		public virtual System.DateTime Lastsettledate 
		{ 
			get { return (System.DateTime)GetValue((int)CusttransFieldIndex.Lastsettledate, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Lastsettledate, value);}
		}

		/// <summary> Gets / sets the value of the Lastsettlevoucher field<br/><br/></summary>
		public virtual System.String Lastsettlevoucher 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Lastsettlevoucher, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Lastsettlevoucher, value);}
		}

		/// <summary> Gets / sets the value of the Modifiedby field<br/><br/></summary>
		public virtual System.String Modifiedby 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Modifiedby, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Modifiedby, value);}
		}

		/// <summary> Gets / sets the value of the Modifieddatetime field<br/><br/></summary>
		public virtual System.DateTime Modifieddatetime 
		{ 
			get { return (System.DateTime)GetValue((int)CusttransFieldIndex.Modifieddatetime, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Modifieddatetime, value);}
		}

		/// <summary> Gets / sets the value of the Modifiedtransactionid field<br/><br/></summary>
		public virtual System.Int64 Modifiedtransactionid 
		{ 
			get { return (System.Int64)GetValue((int)CusttransFieldIndex.Modifiedtransactionid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Modifiedtransactionid, value);}
		}

		/// <summary> Gets / sets the value of the Offsetrecid field<br/><br/></summary>
		public virtual System.Int64 Offsetrecid 
		{ 
			get { return (System.Int64)GetValue((int)CusttransFieldIndex.Offsetrecid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Offsetrecid, value);}
		}

		/// <summary> Gets / sets the value of the Orderaccount field<br/><br/></summary>
		public virtual System.String Orderaccount 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Orderaccount, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Orderaccount, value);}
		}

		/// <summary> Gets / sets the value of the Paymid field<br/><br/></summary>
		public virtual System.String Paymid 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Paymid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Paymid, value);}
		}

		/// <summary> Gets / sets the value of the Paymmanbatch field<br/><br/></summary>
		public virtual System.String Paymmanbatch 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Paymmanbatch, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Paymmanbatch, value);}
		}

		/// <summary> Gets / sets the value of the Paymmanlackdate field<br/><br/></summary>
		public virtual System.DateTime Paymmanlackdate 
		{ 
			get { return (System.DateTime)GetValue((int)CusttransFieldIndex.Paymmanlackdate, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Paymmanlackdate, value);}
		}

		/// <summary> Gets / sets the value of the Paymmethod field<br/><br/></summary>
		public virtual System.Int32 Paymmethod 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Paymmethod, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Paymmethod, value);}
		}

		/// <summary> Gets / sets the value of the Paymmode field<br/><br/></summary>
		public virtual System.String Paymmode 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Paymmode, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Paymmode, value);}
		}

		/// <summary> Gets / sets the value of the Paymreference field<br/><br/></summary>
		public virtual System.String Paymreference 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Paymreference, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Paymreference, value);}
		}

		/// <summary> Gets / sets the value of the Paymspec field<br/><br/></summary>
		public virtual System.String Paymspec 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Paymspec, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Paymspec, value);}
		}

		/// <summary> Gets / sets the value of the Postingprofile field<br/><br/></summary>
		public virtual System.String Postingprofile 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Postingprofile, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Postingprofile, value);}
		}

		/// <summary> Gets / sets the value of the Postingprofileclose field<br/><br/></summary>
		public virtual System.String Postingprofileclose 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Postingprofileclose, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Postingprofileclose, value);}
		}

		/// <summary> Gets / sets the value of the Prepayment field<br/><br/></summary>
		public virtual System.Int32 Prepayment 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Prepayment, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Prepayment, value);}
		}

		/// <summary> Gets / sets the value of the Reasonrefrecid field<br/><br/></summary>
		public virtual System.Int64 Reasonrefrecid 
		{ 
			get { return (System.Int64)GetValue((int)CusttransFieldIndex.Reasonrefrecid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Reasonrefrecid, value);}
		}

		/// <summary> Gets / sets the value of the Recid field<br/><br/></summary>
		public virtual System.Int64 Recid 
		{ 
			// Recid together with Dataareaid identifies the row, so changing it on a fetched
			// entity points it at a different record.
			get { return (System.Int64)GetValue((int)CusttransFieldIndex.Recid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Recid, value);}
		}

		/// <summary> Gets / sets the value of the Recversion field<br/><br/></summary>
		public virtual System.Int32 Recversion 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Recversion, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Recversion, value);}
		}

		/// <summary> Gets / sets the value of the Settleamountcur field<br/><br/></summary>
		public virtual System.Decimal Settleamountcur 
		{ 
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Settleamountcur, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Settleamountcur, value);}
		}

		/// <summary> Gets / sets the value of the Settleamountmst field<br/><br/></summary>
		public virtual System.Decimal Settleamountmst 
		{ 
			get { return (System.Decimal)GetValue((int)CusttransFieldIndex.Settleamountmst, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Settleamountmst, value);}
		}

		/// <summary> Gets / sets the value of the Settlement field<br/><br/></summary>
		public virtual System.Int32 Settlement 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Settlement, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Settlement, value);}
		}

		/// <summary> Gets / sets the value of the Taxinvoicesalesid field<br/><br/></summary>
		public virtual System.String Taxinvoicesalesid 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Taxinvoicesalesid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Taxinvoicesalesid, value);}
		}

		/// <summary> Gets / sets the value of the Testerrorfield field<br/><br/></summary>
		public virtual System.Int32 Testerrorfield 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Testerrorfield, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Testerrorfield, value);}
		}

		/// <summary> Gets / sets the value of the Thirdpartybankaccountid field<br/><br/></summary>
		public virtual System.String Thirdpartybankaccountid 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Thirdpartybankaccountid, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Thirdpartybankaccountid, value);}
		}

		/// <summary> Gets / sets the value of the Transdate field<br/><br/></summary>
		public virtual System.DateTime Transdate 
		{ 
			get { return (System.DateTime)GetValue((int)CusttransFieldIndex.Transdate, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Transdate, value);}
		}

		/// <summary> Gets / sets the value of the Transtype field<br/><br/></summary>
		public virtual System.Int32 Transtype 
		{ 
			get { return (System.Int32)GetValue((int)CusttransFieldIndex.Transtype, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Transtype, value);}
		}

		/// <summary> Gets / sets the value of the Txt field<br/><br/></summary>
		public virtual System.String Txt 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Txt, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Txt, value);}
		}

		/// <summary> Gets / sets the value of the Voucher field<br/><br/></summary>
		public virtual System.String Voucher 
		{ 
			get { return (System.String)GetValue((int)CusttransFieldIndex.Voucher, true);} 
			set	{ SetValue((int)CusttransFieldIndex.Voucher, value);}
		}

		/// <summary> Gets / sets the CusttableEntity object for the CusttableNav relation.</summary>
		[Browsable(false)]
		public virtual CyriRen.Atlas.DBGeneratedCode.EntityClasses.CusttableEntity CusttableNav
		{
			// Returns only what has been loaded or assigned. Nothing is fetched lazily on read, so
			// null can mean "not loaded" as well as "no account".
			get { return _custtableNav; } 
			set
			{
				// While deserializing, the link is wired up directly, without the navigator logic
				// that updates the opposite side and the FK fields. That keeps the restored state
				// as it was written.
				if(this.IsDeserializing)
				{
					SetupSyncCusttableNav(value);
				}
				else
				{
					// Outside deserialization, assignment goes through the navigator helper so the
					// account's "CusttransNav" side stays in step with this one.
					SetSingleRelatedEntityNavigator(value, "CusttransNav", "CusttableNav", _custtableNav, true);
				}
			}
		}

		/// <summary>Gets the inheritance hierarchy type this entity is part of.</summary>
		protected override InheritanceHierarchyType LLBLGenProIsInHierarchyOfType
		{
			// Marks this entity as outside any inheritance hierarchy, so no subtype is ever picked
			// from key values.
			get { return InheritanceHierarchyType.None;}
		}

		/// <summary>Gets whether this entity is a subtype of another entity</summary>
		protected override bool LLBLGenProIsSubType
		{
			get { return false; }
		}

		/// <summary> Returns the value of the entity type of this entity.</summary>
		[Browsable(false), XmlIgnore]
		protected override int LLBLGenProEntityTypeValue
		{
			get { return (int)CyriRen.Atlas.DBGeneratedCode.EntityType.CusttransEntity; }
		}
		#endregion

		/// <summary>
		/// static class for creating static references of EntityNames and FieldNames
		/// </summary>
		public static class MemberNames
		{
			/// <summary>Fieldname constant used to create predicates and Memberinfo references. For details see class CusttransEntity</summary>
			public static readonly System.String CusttableNav = "CusttableNav";

		}
	}
}
