using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.LinqSupportClasses;

using CyriRen.Atlas.DBGeneratedCode.EntityClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.RelationClasses;

namespace CyriRen.Atlas.DBGeneratedCode.EntityClasses
{
	/// <summary>Entity class which represents the entity 'Custtable'.<br/><br/></summary>
	[Serializable]
	public class CusttableEntity : CommonEntityBase
	{
		private EntityCollection<CusttransEntity> _custtransNav;
		private static Dictionary<string, string> _customProperties;
		private static Dictionary<string, Dictionary<string, string>> _fieldsCustomProperties;

		/// <summary>All names of fields mapped onto a relation. Usable for in-memory filtering</summary>
		public static class MemberNames
		{
			/// <summary>Member name CusttransNav</summary>
			public static readonly string CusttransNav = "CusttransNav";
		}

		/// <summary> Static CTor for setting up custom property hashtables. Is executed before the first instance of this entity class, or a derived instance, is constructed. </summary>
		static CusttableEntity()
		{
			// This runs once per AppDomain, before the first instance. If it throws, for example
			// on a duplicate key in the field list, the type cannot be used for the rest of the
			// process.
			SetupCustomPropertyHashtables();
		}

		/// <summary> CTor</summary>
		public CusttableEntity():base("CusttableEntity")
		{
			// A new, empty entity with generated fields and no validator.
			InitClassEmpty(null, null);
		}
		
		/// <summary> CTor</summary>
		/// <param name="fields">Fields object to set as the fields for this entity.</param>
		public CusttableEntity(IEntityFields2 fields):base("CusttableEntity")
		{
			// The fields passed in become this entity's field set directly and are not copied
			// here.
			InitClassEmpty(null, fields);
		}

		/// <summary> CTor</summary>
		/// <param name="validator">The validator object for this CusttableEntity</param>
		public CusttableEntity(IValidator validator):base("CusttableEntity")
		{
			// A new, empty entity that is checked by the given validator.
			InitClassEmpty(validator, null);
		}
		
		/// <summary> CTor</summary>
		/// <param name="accountnum">PK value for Custtable which data should be fetched into this Custtable object</param>
		/// <param name="dataareaid">PK value for Custtable which data should be fetched into this Custtable object</param>
		public CusttableEntity(System.String accountnum, System.String dataareaid):base("CusttableEntity")
		{
			// The entity is first initialised as new and empty, and only then are the key values
			// assigned.
			InitClassEmpty(null, null);
			// Only the two key values are assigned and no database access happens here. Both parts
			// are needed to identify one row.
			this.Accountnum = accountnum;
			// Dataareaid is the second half of the composite key. It is also compared when related
			// transactions are looked up.
			this.Dataareaid = dataareaid;
		}

		/// <summary> CTor</summary>
		/// <param name="accountnum">PK value for Custtable which data should be fetched into this Custtable object</param>
		/// <param name="dataareaid">PK value for Custtable which data should be fetched into this Custtable object</param>
		/// <param name="validator">The custom validator object for this CusttableEntity</param>
		public CusttableEntity(System.String accountnum, System.String dataareaid, IValidator validator):base("CusttableEntity")
		{
			// As in the two-argument constructor, except that the validator is attached before the
			// key values are set. Those two assignments therefore pass through the validator.
			InitClassEmpty(validator, null);
			this.Accountnum = accountnum;
			this.Dataareaid = dataareaid;
		}

		/// <summary> Protected CTor for deserialization</summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected CusttableEntity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// With the Fast serialization option the member collection is not read here, so the
			// entity is rebuilt without it. This check must match the same check in GetObjectData,
			// otherwise the reader looks for a value the writer never stored.
			if(SerializationHelper.Optimization != SerializationOptimization.Fast)
			{
				_custtransNav = (EntityCollection<CusttransEntity>)info.GetValue("_custtransNav", typeof(EntityCollection<CusttransEntity>));
				// The fixup runs after the collection field is assigned, so it also covers the
				// collection that was just read back.
				base.FixupDeserialization(FieldInfoProviderSingleton.GetInstance());
			}
		}

		/// <summary> Sets the related entity property to the entity specified. If the property name specified is not found, it will throw a SD.LLBLGen.Pro.ORMSupportClasses.ORMQueryConstructionException</summary>
		/// <param name="propertyName">Name of the property which should be set.</param>
		/// <param name="entity">Entity to set as the related entity.</param>
		/// <remarks>Used by prefetch path logic.</remarks>
		protected override void SetRelatedEntityProperty(string propertyName, IEntityCore entity)
		{
			switch(propertyName)
			{
				case "CusttransNav":
					// Prefetch results are appended to the existing collection and are not checked
					// for duplicates here. The cast assumes the prefetch path hands over
					// CusttransEntity instances for this name.
					this.CusttransNav.Add((CusttransEntity)entity);
					break;
				default:
					// Names this class does not map are passed to the partial-class hook rather
					// than ignored, so extensions can handle them.
					this.OnSetRelatedEntityProperty(propertyName, entity);
					break;
			}
		}


		/// <summary> Gets the relations the entity with the type specified has for the field with the name specified.</summary>
		/// <param name="fieldName">Name of the field to get the relations for.</param>
		/// <returns>RelationCollection with the relations found for the field</returns>
		protected override RelationCollection GetRelationsForFieldOfType(string fieldName)
		{
			return GetRelationsForField(fieldName);
		}

		/// <summary>Gets all RelationSet objects which specify the relation between the field with the name specified and the entity this field is mapped on</summary>
		/// <param name="fieldName">Name of the field to get the relation for</param>
		/// <returns>RelationCollection when found which relations are present between the field and the entity it points to</returns>
		internal static RelationCollection GetRelationsForField(string fieldName)
		{
			RelationCollection toReturn = new RelationCollection();
			switch(fieldName)
			{
				case "CusttransNav":
					// The relation joins on both Accountnum and Dataareaid. A customer's
					// transactions are matched on the pair, never on the account number alone.
					toReturn.Add(CusttableEntity.Relations.CusttransEntityUsingAccountnumDataareaid);
					break;
				default:
					// Unknown names give back an empty collection rather than null, so callers can
					// test Count without a null check.
					break;
			}
			return toReturn;
		}

		/// <summary> Checks if the relation mapped by the property with the name specified is a one way relation. If the passed in name is null, it
		/// will return true if the entity has any single-sided relation</summary>
		/// <param name="propertyName">Name of the property which should be checked or null to check if the entity has any relation which is single sided</param>
		/// <returns>true if the relation is single sided (so the other entit(ies) don't know about this entity), false otherwise</returns>
		protected override bool CheckOneWayRelations(string propertyName)
		{
			int numberOfOneWayRelations = 0;
			switch(propertyName)
			{
				case null:
						// With no one-way relations declared here the count stays zero, so for a
						// null name the answer comes only from the base class. This is also the
						// place to raise the count if a single-sided relation is ever mapped.
						return (numberOfOneWayRelations > 0) || base.CheckOneWayRelations(null);
				default:
				{
					// Any specific property name is passed to the base class because this class
					// maps no one-way relation of its own.
					return base.CheckOneWayRelations(propertyName);
				}
			}
		}

		/// <summary> Sets the related entity property to the entity specified.</summary>
		/// <param name="relatedEntity">Entity to set as the related entity.</param>
		/// <param name="fieldName">Field name which points to the entity which has to be set.</param>
		protected override void SetRelatedEntity(IEntityCore relatedEntity, string fieldName)
		{
			switch(fieldName)
			{
				case "CusttransNav":
					// This is the same append as in SetRelatedEntityProperty. Here, though,
					// unknown field names are ignored silently instead of being passed on.
					this.CusttransNav.Add((CusttransEntity)relatedEntity);
					break;
				default:
					break;
			}
		}

		/// <summary>Unsets the related entity property with the name passed in, if found.</summary>
		/// <param name="relatedEntity">Entity to unset as the related entity.</param>
		/// <param name="fieldName">Field name which points to the entity which has to be unset.</param>
		/// <param name="signalRelatedEntityManyToOne">if set to true it will notify the manytoone side, if applicable.</param>
		protected override void UnsetRelatedEntity(IEntityCore relatedEntity, string fieldName, bool signalRelatedEntityManyToOne)
		{
			switch(fieldName)
			{
				case "CusttransNav":
					// Removal goes through the base helper so that, when the flag is set, the
					// many-to-one side on the transaction is told about it as well as this
					// collection.
					base.PerformRelatedEntityRemoval(this.CusttransNav, relatedEntity, signalRelatedEntityManyToOne);
					break;
				default:
					break;
			}
		}

		/// <summary> Returns a List with IEntity2 instances, which are related to this entity via a relation of the type 'm:1' or '1:1', which are the
		/// entities this entity depends on. This set is different with entities with an IsNew flag. if this entity IsNew, only the entities are returned
		/// of which this entity has a dependency on, and which are themselves also New (and thus have to be saved first). </summary>
		/// <returns>List with entities this entity depends on, for saving. </returns>
		protected override List<IEntity2> GetDependingRelatedEntities()
		{
			// The list is empty because this entity has no many-to-one or one-to-one relation that
			// has to be saved before it.
			List<IEntity2> toReturn = new List<IEntity2>();
			return toReturn;
		}


		/// <summary>Returns a List with IEntity2 instance, which are related to this entity via a relation of the type '1:1' or '1:n', which are the
		/// entities depending on this entity.</summary>
		/// <returns>List with entities which depend on this entity</returns>
		protected override List<IEntity2> GetDependentRelatedEntities()
		{
			// The list is empty because the only relation is one-to-many. Its entities are handled
			// through GetMemberEntityCollections rather than this list.
			List<IEntity2> toReturn = new List<IEntity2>();
			return toReturn;
		}

		/// <summary>Returns a List with all IEntityCollection instances, referenced by this entity. In the resultset are the collections returned
		/// which are referenced by this entity, which have an 1:1 or 1:n relation to entities</summary>
		/// <returns>List with EntityCollection objects which this entity references.</returns>
		protected override List<IEntityCollection2> GetMemberEntityCollections()
		{
			List<IEntityCollection2> toReturn = new List<IEntityCollection2>();
			// Reading CusttransNav here creates the collection when it is missing, so the list
			// never holds null.
			toReturn.Add(this.CusttransNav);
			return toReturn;
		}

		/// <summary>ISerializable member. Does custom serialization so event handlers do not get serialized. Serializes members of this entity class and uses the base class' implementation to serialize the rest.</summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if(SerializationHelper.Optimization != SerializationOptimization.Fast)
			{
				// An empty collection, or the collection of an entity marked for deletion, is
				// written as null. The deserializing constructor can therefore get back null even
				// when a collection existed before serialization.
				info.AddValue("_custtransNav", ((_custtransNav!=null) && (_custtransNav.Count>0) && !this.MarkedForDeletion)?_custtransNav:null);
			}
			// Members of this class are written first and the base class fields after, all by
			// name. Only the names have to match the reads in the deserializing constructor, not
			// the order.
			base.GetObjectData(info, context);
		}

		/// <summary>Gets a list of all the EntityRelation objects the type of this instance has.</summary>
		/// <returns>A list of all the EntityRelation objects the type of this instance has. Hierarchy relations are excluded.</returns>
		protected override List<IEntityRelation> GetAllRelations()
		{
			// A new relations object is built on each call, so the list can be changed by the
			// caller without affecting this type.
			return new CusttableRelations().GetAllRelations();
		}

		/// <summary> Creates a new IRelationPredicateBucket object which contains the predicate expression and relation collection to fetch the related entities of type 'Custtrans' to this entity.</summary>
		/// <returns></returns>
		public virtual IRelationPredicateBucket GetRelationInfoCusttransNav()
		{
			// A new bucket is built on each call, so callers may add further predicates to it
			// without affecting other callers.
			IRelationPredicateBucket bucket = new RelationPredicateBucket();
			// Both key parts are compared, matching the two-column relation. The values are read
			// when the bucket is built, so changing the key afterwards does not update an existing
			// bucket.
			bucket.PredicateExpression.Add(new FieldCompareValuePredicate(CusttransFields.Accountnum, null, ComparisonOperator.Equal, this.Accountnum));
			// A null Dataareaid is passed straight into the predicate. No default is filled in
			// here.
			bucket.PredicateExpression.Add(new FieldCompareValuePredicate(CusttransFields.Dataareaid, null, ComparisonOperator.Equal, this.Dataareaid));
			return bucket;
		}

		/// <summary>Creates a new instance of the factory related to this entity</summary>
		protected override IEntityFactory2 CreateEntityFactory()
		{
			// The factory comes from a shared cache keyed by type, so repeated calls do not build
			// new factories.
			return EntityFactoryCache2.GetEntityFactory(typeof(CusttableEntityFactory));
		}

		/// <summary>Adds the member collections to the collections queue (base first)</summary>
		/// <param name="collectionsQueue">The collections queue.</param>
		protected override void AddToMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue)
		{
			// The base class enqueues first and this class appends its one collection after.
			// GetFromMemberEntityCollectionsQueue dequeues in the same order, so adding another
			// collection means adding it at the same place in both methods.
			base.AddToMemberEntityCollectionsQueue(collectionsQueue);
			collectionsQueue.Enqueue(this._custtransNav);
		}

		/// <summary>Gets the member collections queue from the queue (base first)</summary>
		/// <param name="collectionsQueue">The collections queue.</param>
		protected override void GetFromMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue)
		{
			base.GetFromMemberEntityCollectionsQueue(collectionsQueue);
			// This dequeues the item that AddToMemberEntityCollectionsQueue enqueued after the
			// base items. If the order of the two methods drifts apart, the wrong collection gets
			// cast here and the cast fails.
			this._custtransNav = (EntityCollection<CusttransEntity>) collectionsQueue.Dequeue();
		}

		/// <summary>Determines whether the entity has populated member collections</summary>
		/// <returns>true if the entity has populated member collections.</returns>
		protected override bool HasPopulatedMemberEntityCollections()
		{
			bool toReturn = false;
			// This counts the field as populated when it is non-null, even if the collection is
			// empty. Reading CusttransNav creates the collection, so the result becomes true after
			// that property has been read once.
			toReturn |=(this._custtransNav != null);
			return toReturn || base.HasPopulatedMemberEntityCollections();
		}

		/// <summary>Creates the member entity collections queue.</summary>
		/// <param name="collectionsQueue">The collections queue.</param>
		/// <param name="requiredQueue">The required queue.</param>
		protected override void CreateMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue, Queue<bool> requiredQueue)
		{
			base.CreateMemberEntityCollectionsQueue(collectionsQueue, requiredQueue);
			// One flag is taken from requiredQueue for each member collection, after the base
			// class has taken its own flags. A false flag enqueues null rather than an empty
			// collection, so the queue positions stay aligned.
			collectionsQueue.Enqueue(requiredQueue.Dequeue() ? new EntityCollection<CusttransEntity>(EntityFactoryCache2.GetEntityFactory(typeof(CusttransEntityFactory))) : null);
		}

		/// <summary>Gets all related data objects, stored by name. The name is the field name mapped onto the relation for that particular data element.</summary>
		/// <returns>Dictionary with per name the related referenced data element, which can be an entity collection or an entity or null</returns>
		protected override Dictionary<string, object> GetRelatedData()
		{
			Dictionary<string, object> toReturn = new Dictionary<string, object>();
			// This reads the field, not the property, so the value is null if the collection has
			// never been created or read back.
			toReturn.Add("CusttransNav", _custtransNav);
			return toReturn;
		}

		/// <summary> Initializes the class members</summary>
		private void InitClassMembers()
		{
			// Dependency injection runs before the completion hook, so injected members are
			// already present when OnInitClassMembersComplete runs.
			PerformDependencyInjection();
			OnInitClassMembersComplete();
		}

		/// <summary>Initializes the hashtables for the entity type and entity field custom properties. </summary>
		private static void SetupCustomPropertyHashtables()
		{
			// Both dictionaries are static and shared by every instance and thread. They are
			// filled only here and should be treated as read-only afterwards.
			_customProperties = new Dictionary<string, string>();
			_fieldsCustomProperties = new Dictionary<string, Dictionary<string, string>>();
			// The label value is stored as it is and is not resolved here.
			_customProperties.Add("Label", "@SYS11307");
			// Dictionary.Add below throws on a repeated name, so every entry has to be unique.
			// Each name should match a property of this entity so that lookups by field name find
			// an entry.
			string[] fieldNames = new string[] {
				"Accountnum", "Accountstatement", "Address", "Bankaccount", "Bankcentralbankpurposecode", "Bankcentralbankpurposetext",
				"Blocked", "Cashdisc", "Cellularphone", "City", "Clearingperiod", "Commissiongroup", "Companychainid", "Companyidnaf",
				"Companyidsiret", "Contactpersonid", "Countryregionid", "County", "Createddatetime", "Creditmax", "Creditrating",
				"Currency", "Custclassificationid", "Custgroup", "Custitemgroupid", "Dataareaid", "Destinationcodeid", "Dimension",
				"Dimension2_", "Dimension3_", "Dlvmode", "Dlvreason", "Dlvterm", "Einvoiceeannum", "Email", "Enddisc",
				"Enterprisenumber", "Factoringaccount", "Fiscalcode", "Forecastdmpinclude", "Freightzone", "Girotype",
				"Girotypecollectionletter", "Girotypefreetextinvoice", "Girotypeinterestnote", "Girotypeprojinvoice",
				"Identificationnumber", "Incltax", "Intercompanyallowindirectcre80", "Intercompanyautocreateorders",
				"Intercompanydirectdelivery", "Inventlocation", "Inventsiteid", "Invoiceaccount", "Invoiceaddress", "Languageid",
				"Linedisc", "Lineofbusinessid", "Maincontactid", "Mandatorycreditlimit", "Markupgroup", "Memo", "Modifieddatetime",
				"Multilinedisc", "Name", "Namealias", "Numbersequencegroup", "Onetimecustomer", "Orderentrydeadlinegroupid", "Orgid",
				"Ouraccountnum", "Packmaterialfeelicensenum", "Pager", "Partycountry", "Partyid", "Partystate", "Partytype",
				"Paymdayid", "Paymidtype", "Paymmode", "Paymsched", "Paymspec", "Paymtermid", "Pbacustgroupid", "Phone",
				"Phonelocal", "Pricegroup", "Projpricegroup", "Recid", "Recversion", "Rfidcasetagging", "Rfiditemtagging",
				"Rfidpallettagging", "Salescalendarid", "Salesdistrictid", "Salesgroup", "Salespoolid", "Segmentid",
				"Shipcarrieraccount", "Shipcarrieraccountcode", "Shipcarrierblindshipment", "Shipcarrierfuelsurcharge",
				"Shipcarrierid", "Sms", "State", "Statisticsgroup", "Street", "Subsegmentid", "Suppitemgroupid", "Syncentityid",
				"Syncversion", "TaxbordernumberFi", "Taxgroup", "Taxlicensenum", "Telefax", "Telex", "Url", "Vatnum",
				"Vendaccount", "Websalesorderdisplay", "Zipcode" };
			foreach(string fieldName in fieldNames)
			{
				// Each field gets its own empty dictionary, so a lookup for any listed field
				// returns an empty set rather than failing.
				_fieldsCustomProperties.Add(fieldName, new Dictionary<string, string>());
			}
		}

		/// <summary> Initializes the class with empty data, as if it is a new Entity.</summary>
		/// <param name="validator">The validator object for this CusttableEntity</param>
		/// <param name="fields">Fields of this entity</param>
		private void InitClassEmpty(IValidator validator, IEntityFields2 fields)
		{
			OnInitializing();
			// A null fields argument makes the entity create a fresh field set, which is the usual
			// path for a new entity. A caller that passes fields shares that object instead.
			this.Fields = fields ?? CreateFields();
			// The validator is set after the fields exist, so a validator can look at them from
			// its first call. Null leaves the entity with no validator.
			this.Validator = validator;
			// Member setup and the OnInitialized hook run after fields and validator are set, so
			// partial-class code in those hooks can rely on both.
			InitClassMembers();
			OnInitialized();
		}

		/// <summary> The relations object holding all relations of this entity with other entity classes.</summary>
		public static CusttableRelations Relations
		{
			// Every read gives back a new relations object. Cache it in a local variable when it
			// is used in a loop.
			get	{ return new CusttableRelations(); }
		}

		/// <summary> The custom properties for this entity type.</summary>
		/// <remarks>The data returned from this property should be considered read-only: it is not thread safe to alter this data at runtime.</remarks>
		public static Dictionary<string, string> CustomProperties
		{
			// The dictionary itself is returned, not a copy. A change made through it is seen by
			// all instances and is not synchronised.
			get { return _customProperties;}
		}

		/// <summary> Creates a new PrefetchPathElement2 object which contains all the information to prefetch the related entities of type 'Custtrans' for this entity.</summary>
		/// <returns>Ready to use IPrefetchPathElement2 implementation.</returns>
		public static IPrefetchPathElement2 PrefetchPathCusttransNav
		{
			// Index 0 relies on GetRelationsForField returning exactly one relation for
			// "CusttransNav". If the name in the switch there changes, the collection is empty and
			// indexing it throws. A new element and a new collection are built on every read, so
			// callers can change them without affecting each other.
			get	{ return new PrefetchPathElement2( new EntityCollection<CusttransEntity>(EntityFactoryCache2.GetEntityFactory(typeof(CusttransEntityFactory))), (IEntityRelation)GetRelationsForField("CusttransNav")[0], 1, 2, 0, null, null, null, null, "CusttransNav", RelationType.OneToMany); }
		}

		/// <summary> Gets the type of the inheritance hierarchy this entity instance is in.</summary>
		protected override InheritanceHierarchyType LLBLGenProIsInHierarchyOfType { get { return InheritanceHierarchyType.None;} }

		/// <summary> Determines whether this entity is a subtype in an inheritance hierarchy.</summary>
		protected override bool LLBLGenProIsSubType { get { return false;} }

		/// <summary>Returns the EntityType value of this entity as an integer.</summary>
		[XmlIgnore]
		[Browsable(false)]
		protected override int LLBLGenProEntityTypeValue { get { return 1; }}

		/// <summary>Returns the custom properties hashtable with name - value pairs, stored by this type.</summary>
		[XmlIgnore]
		[Browsable(false)]
		protected override Dictionary<string, string> CustomPropertiesOfType { get { return CusttableEntity.CustomProperties;}}

		/// <summary>Returns the custom properties hashtable with name value pairs to be used by the fields.</summary>
		public static Dictionary<string, Dictionary<string, string>> FieldsCustomProperties { get { return CusttableEntity._fieldsCustomProperties;}}

		/// <summary>Returns the fields custom properties hashtable with name - value pairs for the fields, stored by this type.</summary>
		[System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
		protected override Dictionary<string, Dictionary<string, string>> FieldsCustomPropertiesOfType { get { return CusttableEntity.FieldsCustomProperties;}}

		/// <summary>The Accountnum property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Accountnum
		{
			// This is the first half of the composite key. Changing it on an existing entity
			// changes which row and which transactions the entity refers to.
			get { return (System.String)GetValue((int)CusttableFieldIndex.Accountnum, true); }
			set { SetValue((int)CusttableFieldIndex.Accountnum, value); }
		}
		/// <summary>The Accountstatement property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Accountstatement
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Accountstatement, true); }
			set { SetValue((int)CusttableFieldIndex.Accountstatement, value); }
		}
		/// <summary>The Address property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Address
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Address, true); }
			set { SetValue((int)CusttableFieldIndex.Address, value); }
		}
		/// <summary>The Bankaccount property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Bankaccount
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Bankaccount, true); }
			set { SetValue((int)CusttableFieldIndex.Bankaccount, value); }
		}
		/// <summary>The Bankcentralbankpurposecode property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Bankcentralbankpurposecode
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Bankcentralbankpurposecode, true); }
			set { SetValue((int)CusttableFieldIndex.Bankcentralbankpurposecode, value); }
		}
		/// <summary>The Bankcentralbankpurposetext property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Bankcentralbankpurposetext
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Bankcentralbankpurposetext, true); }
			set { SetValue((int)CusttableFieldIndex.Bankcentralbankpurposetext, value); }
		}
		/// <summary>The Blocked property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Blocked
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Blocked, true); }
			set { SetValue((int)CusttableFieldIndex.Blocked, value); }
		}
		/// <summary>The Cashdisc property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Cashdisc
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Cashdisc, true); }
			set { SetValue((int)CusttableFieldIndex.Cashdisc, value); }
		}
		/// <summary>The Cellularphone property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Cellularphone
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Cellularphone, true); }
			set { SetValue((int)CusttableFieldIndex.Cellularphone, value); }
		}
		/// <summary>The City property of the Entity Custtable<br/><br/></summary>
		public virtual System.String City
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.City, true); }
			set { SetValue((int)CusttableFieldIndex.City, value); }
		}
		/// <summary>The Clearingperiod property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Clearingperiod
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Clearingperiod, true); }
			set { SetValue((int)CusttableFieldIndex.Clearingperiod, value); }
		}
		/// <summary>The Commissiongroup property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Commissiongroup
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Commissiongroup, true); }
			set { SetValue((int)CusttableFieldIndex.Commissiongroup, value); }
		}
		/// <summary>The Companychainid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Companychainid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Companychainid, true); }
			set { SetValue((int)CusttableFieldIndex.Companychainid, value); }
		}
		/// <summary>The Companyidnaf property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Companyidnaf
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Companyidnaf, true); }
			set { SetValue((int)CusttableFieldIndex.Companyidnaf, value); }
		}
		/// <summary>The Companyidsiret property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Companyidsiret
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Companyidsiret, true); }
			set { SetValue((int)CusttableFieldIndex.Companyidsiret, value); }
		}
		/// <summary>The Contactpersonid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Contactpersonid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Contactpersonid, true); }
			set { SetValue((int)CusttableFieldIndex.Contactpersonid, value); }
		}
		/// <summary>The Countryregionid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Countryregionid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Countryregionid, true); }
			set { SetValue((int)CusttableFieldIndex.Countryregionid, value); }
		}
		/// <summary>The County property of the Entity Custtable<br/><br/></summary>
		public virtual System.String County
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.County, true); }
			set { SetValue((int)CusttableFieldIndex.County, value); }
		}
		/// <summary>The Createddatetime property of the Entity Custtable<br/><br/></summary>
		public virtual System.DateTime Createddatetime
		{
			// The getter unboxes to DateTime, so the stored field value has to be a DateTime for
			// the cast to succeed.
			get { return (System.DateTime)GetValue((int)CusttableFieldIndex.Createddatetime, true); }
			set { SetValue((int)CusttableFieldIndex.Createddatetime, value); }
		}
		/// <summary>The Creditmax property of the Entity Custtable<br/><br/></summary>
		public virtual System.Decimal Creditmax
		{
			// Creditmax is a decimal, so credit amounts keep their exact value rather than being
			// rounded as binary floating point.
			get { return (System.Decimal)GetValue((int)CusttableFieldIndex.Creditmax, true); }
			set { SetValue((int)CusttableFieldIndex.Creditmax, value); }
		}
		/// <summary>The Creditrating property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Creditrating
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Creditrating, true); }
			set { SetValue((int)CusttableFieldIndex.Creditrating, value); }
		}
		/// <summary>The Currency property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Currency
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Currency, true); }
			set { SetValue((int)CusttableFieldIndex.Currency, value); }
		}
		/// <summary>The Custclassificationid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Custclassificationid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Custclassificationid, true); }
			set { SetValue((int)CusttableFieldIndex.Custclassificationid, value); }
		}
		/// <summary>The Custgroup property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Custgroup
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Custgroup, true); }
			set { SetValue((int)CusttableFieldIndex.Custgroup, value); }
		}
		/// <summary>The Custitemgroupid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Custitemgroupid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Custitemgroupid, true); }
			set { SetValue((int)CusttableFieldIndex.Custitemgroupid, value); }
		}
		/// <summary>The Dataareaid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Dataareaid
		{
			// This is the second half of the composite key, used together with Accountnum
			// everywhere a row or its transactions are identified.
			get { return (System.String)GetValue((int)CusttableFieldIndex.Dataareaid, true); }
			set { SetValue((int)CusttableFieldIndex.Dataareaid, value); }
		}
		/// <summary>The Destinationcodeid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Destinationcodeid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Destinationcodeid, true); }
			set { SetValue((int)CusttableFieldIndex.Destinationcodeid, value); }
		}
		/// <summary>The Dimension property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Dimension
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Dimension, true); }
			set { SetValue((int)CusttableFieldIndex.Dimension, value); }
		}
		/// <summary>The Dimension2_ property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Dimension2_
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Dimension2_, true); }
			set { SetValue((int)CusttableFieldIndex.Dimension2_, value); }
		}
		/// <summary>The Dimension3_ property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Dimension3_
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Dimension3_, true); }
			set { SetValue((int)CusttableFieldIndex.Dimension3_, value); }
		}
		/// <summary>The Dlvmode property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Dlvmode
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Dlvmode, true); }
			set { SetValue((int)CusttableFieldIndex.Dlvmode, value); }
		}
		/// <summary>The Dlvreason property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Dlvreason
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Dlvreason, true); }
			set { SetValue((int)CusttableFieldIndex.Dlvreason, value); }
		}
		/// <summary>The Dlvterm property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Dlvterm
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Dlvterm, true); }
			set { SetValue((int)CusttableFieldIndex.Dlvterm, value); }
		}
		/// <summary>The Einvoiceeannum property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Einvoiceeannum
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Einvoiceeannum, true); }
			set { SetValue((int)CusttableFieldIndex.Einvoiceeannum, value); }
		}
		/// <summary>The Email property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Email
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Email, true); }
			set { SetValue((int)CusttableFieldIndex.Email, value); }
		}
		/// <summary>The Enddisc property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Enddisc
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Enddisc, true); }
			set { SetValue((int)CusttableFieldIndex.Enddisc, value); }
		}
		/// <summary>The Enterprisenumber property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Enterprisenumber
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Enterprisenumber, true); }
			set { SetValue((int)CusttableFieldIndex.Enterprisenumber, value); }
		}
		/// <summary>The Factoringaccount property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Factoringaccount
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Factoringaccount, true); }
			set { SetValue((int)CusttableFieldIndex.Factoringaccount, value); }
		}
		/// <summary>The Fiscalcode property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Fiscalcode
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Fiscalcode, true); }
			set { SetValue((int)CusttableFieldIndex.Fiscalcode, value); }
		}
		/// <summary>The Forecastdmpinclude property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Forecastdmpinclude
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Forecastdmpinclude, true); }
			set { SetValue((int)CusttableFieldIndex.Forecastdmpinclude, value); }
		}
		/// <summary>The Freightzone property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Freightzone
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Freightzone, true); }
			set { SetValue((int)CusttableFieldIndex.Freightzone, value); }
		}
		/// <summary>The Girotype property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Girotype
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Girotype, true); }
			set { SetValue((int)CusttableFieldIndex.Girotype, value); }
		}
		/// <summary>The Girotypecollectionletter property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Girotypecollectionletter
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Girotypecollectionletter, true); }
			set { SetValue((int)CusttableFieldIndex.Girotypecollectionletter, value); }
		}
		/// <summary>The Girotypefreetextinvoice property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Girotypefreetextinvoice
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Girotypefreetextinvoice, true); }
			set { SetValue((int)CusttableFieldIndex.Girotypefreetextinvoice, value); }
		}
		/// <summary>The Girotypeinterestnote property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Girotypeinterestnote
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Girotypeinterestnote, true); }
			set { SetValue((int)CusttableFieldIndex.Girotypeinterestnote, value); }
		}
		/// <summary>The Girotypeprojinvoice property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Girotypeprojinvoice
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Girotypeprojinvoice, true); }
			set { SetValue((int)CusttableFieldIndex.Girotypeprojinvoice, value); }
		}
		/// <summary>The Identificationnumber property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Identificationnumber
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Identificationnumber, true); }
			set { SetValue((int)CusttableFieldIndex.Identificationnumber, value); }
		}
		/// <summary>The Incltax property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Incltax
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Incltax, true); }
			set { SetValue((int)CusttableFieldIndex.Incltax, value); }
		}
		/// <summary>The Intercompanyallowindirectcre80 property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Intercompanyallowindirectcre80
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Intercompanyallowindirectcre80, true); }
			set { SetValue((int)CusttableFieldIndex.Intercompanyallowindirectcre80, value); }
		}
		/// <summary>The Intercompanyautocreateorders property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Intercompanyautocreateorders
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Intercompanyautocreateorders, true); }
			set { SetValue((int)CusttableFieldIndex.Intercompanyautocreateorders, value); }
		}
		/// <summary>The Intercompanydirectdelivery property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Intercompanydirectdelivery
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Intercompanydirectdelivery, true); }
			set { SetValue((int)CusttableFieldIndex.Intercompanydirectdelivery, value); }
		}
		/// <summary>The Inventlocation property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Inventlocation
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Inventlocation, true); }
			set { SetValue((int)CusttableFieldIndex.Inventlocation, value); }
		}
		/// <summary>The Inventsiteid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Inventsiteid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Inventsiteid, true); }
			set { SetValue((int)CusttableFieldIndex.Inventsiteid, value); }
		}
		/// <summary>The Invoiceaccount property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Invoiceaccount
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Invoiceaccount, true); }
			set { SetValue((int)CusttableFieldIndex.Invoiceaccount, value); }
		}
		/// <summary>The Invoiceaddress property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Invoiceaddress
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Invoiceaddress, true); }
			set { SetValue((int)CusttableFieldIndex.Invoiceaddress, value); }
		}
		/// <summary>The Languageid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Languageid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Languageid, true); }
			set { SetValue((int)CusttableFieldIndex.Languageid, value); }
		}
		/// <summary>The Linedisc property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Linedisc
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Linedisc, true); }
			set { SetValue((int)CusttableFieldIndex.Linedisc, value); }
		}
		/// <summary>The Lineofbusinessid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Lineofbusinessid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Lineofbusinessid, true); }
			set { SetValue((int)CusttableFieldIndex.Lineofbusinessid, value); }
		}
		/// <summary>The Maincontactid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Maincontactid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Maincontactid, true); }
			set { SetValue((int)CusttableFieldIndex.Maincontactid, value); }
		}
		/// <summary>The Mandatorycreditlimit property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Mandatorycreditlimit
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Mandatorycreditlimit, true); }
			set { SetValue((int)CusttableFieldIndex.Mandatorycreditlimit, value); }
		}
		/// <summary>The Markupgroup property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Markupgroup
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Markupgroup, true); }
			set { SetValue((int)CusttableFieldIndex.Markupgroup, value); }
		}
		/// <summary>The Memo property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Memo
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Memo, true); }
			set { SetValue((int)CusttableFieldIndex.Memo, value); }
		}
		/// <summary>The Modifieddatetime property of the Entity Custtable<br/><br/></summary>
		public virtual System.DateTime Modifieddatetime
		{
			get { return (System.DateTime)GetValue((int)CusttableFieldIndex.Modifieddatetime, true); }
			set { SetValue((int)CusttableFieldIndex.Modifieddatetime, value); }
		}
		/// <summary>The Multilinedisc property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Multilinedisc
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Multilinedisc, true); }
			set { SetValue((int)CusttableFieldIndex.Multilinedisc, value); }
		}
		/// <summary>The Name property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Name
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Name, true); }
			set { SetValue((int)CusttableFieldIndex.Name, value); }
		}
		/// <summary>The Namealias property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Namealias
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Namealias, true); }
			set { SetValue((int)CusttableFieldIndex.Namealias, value); }
		}
		/// <summary>The Numbersequencegroup property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Numbersequencegroup
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Numbersequencegroup, true); }
			set { SetValue((int)CusttableFieldIndex.Numbersequencegroup, value); }
		}
		/// <summary>The Onetimecustomer property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Onetimecustomer
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Onetimecustomer, true); }
			set { SetValue((int)CusttableFieldIndex.Onetimecustomer, value); }
		}
		/// <summary>The Orderentrydeadlinegroupid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Orderentrydeadlinegroupid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Orderentrydeadlinegroupid, true); }
			set { SetValue((int)CusttableFieldIndex.Orderentrydeadlinegroupid, value); }
		}
		/// <summary>The Orgid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Orgid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Orgid, true); }
			set { SetValue((int)CusttableFieldIndex.Orgid, value); }
		}
		/// <summary>The Ouraccountnum property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Ouraccountnum
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Ouraccountnum, true); }
			set { SetValue((int)CusttableFieldIndex.Ouraccountnum, value); }
		}
		/// <summary>The Packmaterialfeelicensenum property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Packmaterialfeelicensenum
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Packmaterialfeelicensenum, true); }
			set { SetValue((int)CusttableFieldIndex.Packmaterialfeelicensenum, value); }
		}
		/// <summary>The Pager property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Pager
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Pager, true); }
			set { SetValue((int)CusttableFieldIndex.Pager, value); }
		}
		/// <summary>The Partycountry property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Partycountry
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Partycountry, true); }
			set { SetValue((int)CusttableFieldIndex.Partycountry, value); }
		}
		/// <summary>The Partyid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Partyid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Partyid, true); }
			set { SetValue((int)CusttableFieldIndex.Partyid, value); }
		}
		/// <summary>The Partystate property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Partystate
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Partystate, true); }
			set { SetValue((int)CusttableFieldIndex.Partystate, value); }
		}
		/// <summary>The Partytype property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Partytype
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Partytype, true); }
			set { SetValue((int)CusttableFieldIndex.Partytype, value); }
		}
		/// <summary>The Paymdayid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Paymdayid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Paymdayid, true); }
			set { SetValue((int)CusttableFieldIndex.Paymdayid, value); }
		}
		/// <summary>The Paymidtype property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Paymidtype
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Paymidtype, true); }
			set { SetValue((int)CusttableFieldIndex.Paymidtype, value); }
		}
		/// <summary>The Paymmode property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Paymmode
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Paymmode, true); }
			set { SetValue((int)CusttableFieldIndex.Paymmode, value); }
		}
		/// <summary>The Paymsched property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Paymsched
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Paymsched, true); }
			set { SetValue((int)CusttableFieldIndex.Paymsched, value); }
		}
		/// <summary>The Paymspec property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Paymspec
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Paymspec, true); }
			set { SetValue((int)CusttableFieldIndex.Paymspec, value); }
		}
		/// <summary>The Paymtermid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Paymtermid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Paymtermid, true); }
			set { SetValue((int)CusttableFieldIndex.Paymtermid, value); }
		}
		/// <summary>The Pbacustgroupid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Pbacustgroupid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Pbacustgroupid, true); }
			set { SetValue((int)CusttableFieldIndex.Pbacustgroupid, value); }
		}
		/// <summary>The Phone property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Phone
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Phone, true); }
			set { SetValue((int)CusttableFieldIndex.Phone, value); }
		}
		/// <summary>The Phonelocal property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Phonelocal
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Phonelocal, true); }
			set { SetValue((int)CusttableFieldIndex.Phonelocal, value); }
		}
		/// <summary>The Pricegroup property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Pricegroup
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Pricegroup, true); }
			set { SetValue((int)CusttableFieldIndex.Pricegroup, value); }
		}
		/// <summary>The Projpricegroup property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Projpricegroup
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Projpricegroup, true); }
			set { SetValue((int)CusttableFieldIndex.Projpricegroup, value); }
		}
		/// <summary>The Recid property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int64 Recid
		{
			// Recid is held as a 64-bit value, and the cast in the getter must match the stored
			// field type.
			get { return (System.Int64)GetValue((int)CusttableFieldIndex.Recid, true); }
			set { SetValue((int)CusttableFieldIndex.Recid, value); }
		}
		/// <summary>The Recversion property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Recversion
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Recversion, true); }
			set { SetValue((int)CusttableFieldIndex.Recversion, value); }
		}
		/// <summary>The Rfidcasetagging property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Rfidcasetagging
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Rfidcasetagging, true); }
			set { SetValue((int)CusttableFieldIndex.Rfidcasetagging, value); }
		}
		/// <summary>The Rfiditemtagging property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Rfiditemtagging
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Rfiditemtagging, true); }
			set { SetValue((int)CusttableFieldIndex.Rfiditemtagging, value); }
		}
		/// <summary>The Rfidpallettagging property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Rfidpallettagging
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Rfidpallettagging, true); }
			set { SetValue((int)CusttableFieldIndex.Rfidpallettagging, value); }
		}
		/// <summary>The Salescalendarid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Salescalendarid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Salescalendarid, true); }
			set { SetValue((int)CusttableFieldIndex.Salescalendarid, value); }
		}
		/// <summary>The Salesdistrictid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Salesdistrictid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Salesdistrictid, true); }
			set { SetValue((int)CusttableFieldIndex.Salesdistrictid, value); }
		}
		/// <summary>The Salesgroup property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Salesgroup
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Salesgroup, true); }
			set { SetValue((int)CusttableFieldIndex.Salesgroup, value); }
		}
		/// <summary>The Salespoolid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Salespoolid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Salespoolid, true); }
			set { SetValue((int)CusttableFieldIndex.Salespoolid, value); }
		}
		/// <summary>The Segmentid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Segmentid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Segmentid, true); }
			set { SetValue((int)CusttableFieldIndex.Segmentid, value); }
		}
		/// <summary>The Shipcarrieraccount property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Shipcarrieraccount
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Shipcarrieraccount, true); }
			set { SetValue((int)CusttableFieldIndex.Shipcarrieraccount, value); }
		}
		/// <summary>The Shipcarrieraccountcode property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Shipcarrieraccountcode
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Shipcarrieraccountcode, true); }
			set { SetValue((int)CusttableFieldIndex.Shipcarrieraccountcode, value); }
		}
		/// <summary>The Shipcarrierblindshipment property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Shipcarrierblindshipment
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Shipcarrierblindshipment, true); }
			set { SetValue((int)CusttableFieldIndex.Shipcarrierblindshipment, value); }
		}
		/// <summary>The Shipcarrierfuelsurcharge property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Shipcarrierfuelsurcharge
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Shipcarrierfuelsurcharge, true); }
			set { SetValue((int)CusttableFieldIndex.Shipcarrierfuelsurcharge, value); }
		}
		/// <summary>The Shipcarrierid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Shipcarrierid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Shipcarrierid, true); }
			set { SetValue((int)CusttableFieldIndex.Shipcarrierid, value); }
		}
		/// <summary>The Sms property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Sms
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Sms, true); }
			set { SetValue((int)CusttableFieldIndex.Sms, value); }
		}
		/// <summary>The State property of the Entity Custtable<br/><br/></summary>
		public virtual System.String State
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.State, true); }
			set { SetValue((int)CusttableFieldIndex.State, value); }
		}
		/// <summary>The Statisticsgroup property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Statisticsgroup
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Statisticsgroup, true); }
			set { SetValue((int)CusttableFieldIndex.Statisticsgroup, value); }
		}
		/// <summary>The Street property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Street
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Street, true); }
			set { SetValue((int)CusttableFieldIndex.Street, value); }
		}
		/// <summary>The Subsegmentid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Subsegmentid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Subsegmentid, true); }
			set { SetValue((int)CusttableFieldIndex.Subsegmentid, value); }
		}
		/// <summary>The Suppitemgroupid property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Suppitemgroupid
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Suppitemgroupid, true); }
			set { SetValue((int)CusttableFieldIndex.Suppitemgroupid, value); }
		}
		/// <summary>The Syncentityid property of the Entity Custtable<br/><br/></summary>
		public virtual System.Guid Syncentityid
		{
			// The getter unboxes to Guid, so the stored field value has to be a Guid for the cast
			// to succeed.
			get { return (System.Guid)GetValue((int)CusttableFieldIndex.Syncentityid, true); }
			set { SetValue((int)CusttableFieldIndex.Syncentityid, value); }
		}
		/// <summary>The Syncversion property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int64 Syncversion
		{
			// This is a 64-bit value, unlike Recversion, which is 32-bit. The two cannot be
			// exchanged without a cast.
			get { return (System.Int64)GetValue((int)CusttableFieldIndex.Syncversion, true); }
			set { SetValue((int)CusttableFieldIndex.Syncversion, value); }
		}
		/// <summary>The TaxbordernumberFi property of the Entity Custtable<br/><br/></summary>
		public virtual System.String TaxbordernumberFi
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.TaxbordernumberFi, true); }
			set { SetValue((int)CusttableFieldIndex.TaxbordernumberFi, value); }
		}
		/// <summary>The Taxgroup property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Taxgroup
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Taxgroup, true); }
			set { SetValue((int)CusttableFieldIndex.Taxgroup, value); }
		}
		/// <summary>The Taxlicensenum property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Taxlicensenum
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Taxlicensenum, true); }
			set { SetValue((int)CusttableFieldIndex.Taxlicensenum, value); }
		}
		/// <summary>The Telefax property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Telefax
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Telefax, true); }
			set { SetValue((int)CusttableFieldIndex.Telefax, value); }
		}
		/// <summary>The Telex property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Telex
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Telex, true); }
			set { SetValue((int)CusttableFieldIndex.Telex, value); }
		}
		/// <summary>The Url property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Url
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Url, true); }
			set { SetValue((int)CusttableFieldIndex.Url, value); }
		}
		/// <summary>The Vatnum property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Vatnum
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Vatnum, true); }
			set { SetValue((int)CusttableFieldIndex.Vatnum, value); }
		}
		/// <summary>The Vendaccount property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Vendaccount
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Vendaccount, true); }
			set { SetValue((int)CusttableFieldIndex.Vendaccount, value); }
		}
		/// <summary>The Websalesorderdisplay property of the Entity Custtable<br/><br/></summary>
		public virtual System.Int32 Websalesorderdisplay
		{
			get { return (System.Int32)GetValue((int)CusttableFieldIndex.Websalesorderdisplay, true); }
			set { SetValue((int)CusttableFieldIndex.Websalesorderdisplay, value); }
		}
		/// <summary>The Zipcode property of the Entity Custtable<br/><br/></summary>
		public virtual System.String Zipcode
		{
			get { return (System.String)GetValue((int)CusttableFieldIndex.Zipcode, true); }
			set { SetValue((int)CusttableFieldIndex.Zipcode, value); }
		}
		/// <summary> Gets the EntityCollection with the related entities of type 'CusttransEntity' which are related to this entity via a relation of type '1:n'.</summary>
		[SD.LLBLGen.Pro.ORMSupportClasses.TypeContainedAttribute(typeof(CusttransEntity))]
		public virtual EntityCollection<CusttransEntity> CusttransNav
		{
			get	{ return GetOrCreateEntityCollection<CusttransEntity, CusttransEntityFactory>("CusttableNav", true, false, ref _custtransNav); }
		}
	}
}
