using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using SD.LLBLGen.Pro.ORMSupportClasses;

using System.Linq;
using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.RelationClasses;

namespace CyriRen.Atlas.DBGeneratedCode.EntityClasses
{
	/// <summary>Entity class which represents the entity 'Custgroup'.<br/><br/></summary>
	[Serializable]
	public class CustgroupEntity : CommonEntityBase
		
	{
		private static Dictionary<string, string> _customProperties;
		private static Dictionary<string, Dictionary<string, string>> _fieldsCustomProperties;
		
				

		/// <summary>Static CTor for setting up custom property hashtables.</summary>
		static CustgroupEntity()
		{
			// Runs once per AppDomain before first use of the type, so the static dictionaries
			// exist before any instance or static property reads them.
			SetupCustomPropertyHashtables();
		}

		/// <summary>Initializes a new instance of the <see cref="CustgroupEntity"/> class.</summary>
		public CustgroupEntity():base("CustgroupEntity")
		{
			InitClassEmpty(null, null);
		}

		/// <summary>Initializes a new instance of the <see cref="CustgroupEntity"/> class.</summary>
		/// <param name="fields">Fields object to set as the fields for this entity.</param>
		public CustgroupEntity(IEntityFields2 fields):base("CustgroupEntity")
		{
			InitClassEmpty(null, fields);
		}
		/// <summary>Initializes a new instance of the <see cref="CustgroupEntity"/> class.</summary>
		/// <param name="validator">The custom validator object for this CustgroupEntity</param>
		public CustgroupEntity(IValidator validator):base("CustgroupEntity")
		{
			InitClassEmpty(validator, null);
		}

		/// <summary> CTor</summary>
		/// <param name="custgroup">PK value for Custgroup which data should be fetched into this Custgroup object</param>
		/// <param name="dataareaid">PK value for Custgroup which data should be fetched into this Custgroup object</param>
		public CustgroupEntity(System.String custgroup, System.String dataareaid):base("CustgroupEntity")
		{
			InitClassEmpty(null, null);
			// The key is assigned only after InitClassEmpty, because SetValue writes into the
			// Fields that InitClassEmpty creates. The key is composite: Custgroup plus Dataareaid.
			this.Custgroup = custgroup;
			this.Dataareaid = dataareaid;
		}

		/// <summary> CTor</summary>
		/// <param name="custgroup">PK value for Custgroup which data should be fetched into this Custgroup object</param>
		/// <param name="dataareaid">PK value for Custgroup which data should be fetched into this Custgroup object</param>
		/// <param name="validator">The custom validator object for this CustgroupEntity</param>
		public CustgroupEntity(System.String custgroup, System.String dataareaid, IValidator validator):base("CustgroupEntity")
		{
			InitClassEmpty(validator, null);
			// Same ordering rule as the two-key constructor: the validator is set during init,
			// before the key values are written, so it sees these assignments.
			this.Custgroup = custgroup;
			this.Dataareaid = dataareaid;
		}

		/// <summary>CTor for deserialization</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected CustgroupEntity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// In Fast mode the field fixup is skipped and the base deserialization is relied on.
			// Every other mode repairs field info from the shared provider.
			if(SerializationHelper.Optimization != SD.LLBLGen.Pro.ORMSupportClasses.SerializationOptimization.Fast)
			{
				FixupDeserialization(FieldInfoProviderSingleton.GetInstance());
			}
		}


		/// <summary>Sets the related entity property to the entity specified. If the property is a collection, it will add the entity to that collection.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="entity">Entity to set as an related entity</param>
		protected override void SetRelatedEntityProperty(string propertyName, IEntityCore entity)
		{
			// This entity has no navigators, so every property name, known or not, goes to the
			// OnSetRelatedEntityProperty hook.
			switch (propertyName)
			{
				default:
					this.OnSetRelatedEntityProperty(propertyName, entity);
					break;
			}
		}


		/// <summary>Gets the relations for the field specified.</summary>
		/// <returns>RelationCollection with IEntityRelation objects.</returns>
		protected override SD.LLBLGen.Pro.ORMSupportClasses.RelationCollection GetRelationsForFieldOfType(string fieldName)
		{
				return GetRelationsForField(fieldName);
		}

		/// <summary>
		/// Used by the static relation lookup as well as the instance override.
		/// </summary>
		internal static RelationCollection GetRelationsForField(string fieldName)
		{
			// Returns a new empty collection for any field name, including null or an unknown
			// name. Callers get no error for a misspelled field.
			return new RelationCollection();

		}

		/// <summary>Checks the one-way relations for the property specified.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>The result of the base check.</returns>
		protected override bool CheckOneWayRelations(string propertyName)
		{
			// No one-way relations are declared, so the base check decides for every name.
			switch(propertyName)
			{
				default:
					return base.CheckOneWayRelations(propertyName);
			}
		}		

		/// <summary>Sets the related entity property to the entity specified.</summary>
		/// <param name="relatedEntity">The new related entity.</param>
		/// <param name="fieldName">Name of the field.</param>
		protected override void SetRelatedEntity(IEntityCore relatedEntity, string fieldName)
		{
			// No relation fields exist, so any fieldName is ignored without error.
			switch (fieldName)
			{
				default:
					break;
			}
		}
		
		/// <summary>Removes the entity from the current object if the entity is currently related to it. Used by prefetch path logic.</summary>
		/// <param name="relatedEntity">The entity to remove as a relation</param>
		/// <param name="fieldName">Name of the field mapping onto the relation to remove the relation for.</param>
		/// <param name="signalRelatedEntityManyToOne">if set to true and the relation to remove the entity from is a m:1 or 1:1 then the related entity is informed as well by inverse synching</param>
		protected override void UnsetRelatedEntity(IEntityCore relatedEntity, string fieldName, bool signalRelatedEntityManyToOne)
		{
			// Nothing to unset, and signalRelatedEntityManyToOne has no effect because there is no
			// m:1 or 1:1 relation.
			switch (fieldName)
			{
				default:
					break;
			}
		}

		/// <summary>Gets a collection of related entities referenced by this entity which depend on this entity (this entity is the PK side of their FK fields). These entities will have to be persisted after this entity during a recursive save.</summary>
		/// <returns>Collection with zero or more IEntity objects, referenced by this entity</returns>
		protected override List<IEntity2> GetDependingRelatedEntities()
		{
			// An empty list means a recursive save has no related entities to persist after this
			// one.
			List<IEntity2> toReturn = new List<IEntity2>();
			return toReturn;
		}

		/// <summary> Gets a collection of related entities referenced by this entity which this entity depends on (this entity is the FK side of their PK fields). These entities will have to be persisted before this entity during a recursive save.</summary>
		/// <returns> Collection with zero or more IEntity objects, referenced by this entity</returns>
		protected override List<IEntity2> GetDependentRelatedEntities()
		{
			// An empty list means a recursive save has no related entities to persist before this
			// one.
			List<IEntity2> toReturn = new List<IEntity2>();
			return toReturn;
		}

		/// <summary>Gets a collection of all member EntityCollections stored in this entity</summary>
		/// <remarks>This method is used for recursive manipulation methods like the recursive Save() and the recursive copy created by the object clone.
		/// In derived classes, these derived member collections should be added to the list as well by overriding this method first
		/// calling the base.GetMemberEntityCollections and then adding the derived member collections to that result. They are the same
		/// as are given in the MemberEntityCollectionsInfo property, but with the real references.</remarks>
		/// <returns>Collection with zero or more IEntityCollection objects which are referenced by
		/// this entity</returns>
		protected override List<IEntityCollection2> GetMemberEntityCollections()
		{
			// No member collections exist, so recursive save and clone have nothing to descend
			// into.
			List<IEntityCollection2> toReturn = new List<IEntityCollection2>();
			return toReturn;
		}
		/// <summary>Populates this object's data with the data stored in the info object. Used for (de)serialization.</summary>
		/// <param name="info">Serialization info object where the serialized data is available in</param>
		/// <param name="context">The streaming context (unused)</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationOptimization caller = SerializationHelper.Optimization;					
			base.GetObjectData(info, context);
		}



		/// <summary> Gets all relations of this entititiy, as a List of relation objects.</summary>
		/// <returns> List with all relations.</returns>
		protected override List<IEntityRelation> GetAllRelations()
		{
			// A new relations object is built on each call; results are not cached here.
			return new CustgroupRelations().GetAllRelations();
		}

		/// <summary>Creates the entity factory for this type</summary>
		protected override IEntityFactory2 CreateEntityFactory()
		{
			// The factory is taken from the shared cache keyed by type, so repeated calls return
			// the cached factory.
			return EntityFactoryCache2.GetEntityFactory(typeof(CustgroupEntityFactory));
		}

		/// <summary>Adds the member collections to queue for deserialization.</summary>
		/// <remarks>This method is used for recursive manipulation methods like the recursive Save() and the recursive copy created by the object clone.</remarks>
		/// <param name="collectionsQueue">The collections queue.</param>
		protected override void AddToMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue)
		{
				// No member collections of its own are queued, so the queue contents come from the
				// base only.
				base.AddToMemberEntityCollectionsQueue(collectionsQueue);
		}


		/// <summary>Gets the member collections from queue for processing after deserialization.</summary>
		/// <remarks>This method is used for recursive manipulation methods like the recursive Save() and the recursive copy created by the object clone.</remarks>
		/// <param name="collectionsQueue">The collections queue.</param>
		protected override void GetFromMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue)
		{
				// Must mirror AddToMemberEntityCollectionsQueue. Adding a collection on one side
				// only would misalign the dequeue order.
				base.GetFromMemberEntityCollectionsQueue(collectionsQueue);
		}

		/// <summary> Determines whether there are any populated member entity collections.</summary>
		/// <returns> true if this instance has populated member collections; otherwise, <c>false</c>.</returns>
		protected override bool HasPopulatedMemberEntityCollections()
		{
			// With no own collections this stays false, so the result is always the base answer.
			bool foundPopulatedMemberEntityCollection = false;
			return foundPopulatedMemberEntityCollection || base.HasPopulatedMemberEntityCollections();
		}

		/// <summary>Creates the member collections queue for eager initialization.</summary>
		/// <remarks>This method is used for recursive manipulation methods like the recursive Save() and the recursive copy created by the object clone.</remarks>
		/// <param name="collectionsQueue">The collections queue.</param>
		/// <param name="requiredQueue">The required queue.</param>
		protected override void CreateMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue, Queue<bool> requiredQueue)
		{
				// Nothing is added for this type, so both queues receive only the base entries.
				base.CreateMemberEntityCollectionsQueue(collectionsQueue, requiredQueue);
		}


		/// <summary>Gets the related data information required for the fetch of prefetch paths. This data is used to perform
		/// the initialization step of eager fetches, namely creating all related element instances.
		/// </summary>
		/// <returns>An empty dictionary, as this entity has no relations.</returns>
		protected override Dictionary<string, object> GetRelatedData()
		{
			// An empty dictionary tells prefetch logic there is no related element to create.
			Dictionary<string, object> toReturn = new Dictionary<string, object>();
			return toReturn;
		}

		/// <summary>Initializes the class members</summary>
		private void InitClassMembers()
		{
			// Injection runs before OnInitClassMembersComplete, so that hook can use injected
			// members.
			PerformDependencyInjection();

			OnInitClassMembersComplete();
		}

		/// <summary>Sets up the custom property hashtables.</summary>	
		private static void SetupCustomPropertyHashtables()
		{
			// Each field gets its own empty dictionary, so entries added for one field do not show
			// up under another.
			_customProperties = new Dictionary<string, string>();
			_fieldsCustomProperties = new Dictionary<string, Dictionary<string, string>>();
			Dictionary<string, string> fieldHashtable;
			fieldHashtable = new Dictionary<string, string>();
			// Keys must match the property names exactly. Dictionary.Add throws on a duplicate
			// key, which would fail the static constructor and make the type unusable.
			_fieldsCustomProperties.Add("Clearingperiod", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Custgroup", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Dataareaid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Name", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Paymidtype", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Paymtermid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Recid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Recversion", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Taxgroupid", fieldHashtable);
		}

		/// <summary> Initializes the class with empty data, as if it is a new Entity.</summary>
		/// <param name="validator">The validator object for this CustgroupEntity</param>
		/// <param name="fields">Fields of this entity</param>
		private void InitClassEmpty(IValidator validator, IEntityFields2 fields)
		{
			// The order is OnInitializing, then Fields, then Validator, then members, then
			// OnInitialized. Hooks in OnInitialized can read Fields and Validator, but
			// OnInitializing runs while Fields is still unset.
			OnInitializing();
			// A null fields argument means a new entity gets a fresh field set. A supplied set is
			// used as is, not copied here.
			this.Fields = fields ?? CreateFields();
			this.Validator = validator;
			InitClassMembers();


			OnInitialized();
		}

		#region Class Property Declarations
		/// <summary>Gets an instance of the RelationCollection class which represents the collection of relations the type this entity represents has.</summary>
		public static CustgroupRelations Relations
		{
			// Each access builds a new CustgroupRelations, so callers should not rely on reference
			// equality between reads.
			get	{ return new CustgroupRelations(); }
		}

		/// <summary>Gets the custom properties hashtable of this entity type.</summary>
		public static Dictionary<string, string> CustomProperties
		{
			// One static dictionary is shared by all instances and returned by reference. A change
			// made through it is seen everywhere.
			get { return _customProperties;}
		}

		/// <summary>Gets the custom properties hashtable per field.</summary>
		public static Dictionary<string, Dictionary<string, string>> FieldsCustomProperties
		{
			// Also returned by reference. The inner per-field dictionaries are the same shared
			// objects that the static constructor created.
			get { return _fieldsCustomProperties;}
		}

		#region Custom Property Hashtable Setup
		/// <summary>Gets the custom properties hashtable of this entity type for this entity instance.</summary>
		[System.Xml.Serialization.XmlIgnore]
		[Browsable(false)]
		protected override Dictionary<string, string> CustomPropertiesOfType
		{
			// The instance view returns the static dictionary, not a per-instance copy.
			get { return CustomProperties;}
		}
		
		/// <summary>Gets the custom properties hashtable per field for this entity instance.</summary>
		[System.Xml.Serialization.XmlIgnore]
		[Browsable(false)]
		protected override Dictionary<string, Dictionary<string, string>> FieldsCustomPropertiesOfType
		{
			// The instance view returns the static per-field map, not a copy.
			get { return FieldsCustomProperties;}
		}

		#endregion


		/// <summary>The Clearingperiod property of the Entity Custgroup<br/><br/></summary>
		/// <remarks>Mapped on  table field: "CUSTGROUP"."CLEARINGPERIOD"<br/>Table field type characteristics (type, precision, scale, length): VARCHAR2, 0, 0, 20<br/></remarks>
		public virtual System.String Clearingperiod
		{
			// The string cast passes null through, so an unset value reads as null rather than
			// throwing.
			get { return (System.String)GetValue((int)CustgroupFieldIndex.Clearingperiod, true); }
			set	{ SetValue((int)CustgroupFieldIndex.Clearingperiod, value);}
		}

		/// <summary>The Custgroup property of the Entity Custgroup<br/><br/></summary>
		/// <remarks>Mapped on  table field: "CUSTGROUP"."CUSTGROUP"<br/>Table field type characteristics (type, precision, scale, length): VARCHAR2, 0, 0, 10<br/>Table field behavior characteristics (is nullable, is PK, is identity): false, true, false</remarks>
		public virtual System.String Custgroup
		{
			// Part of the composite key. Changing it on a fetched entity changes which row the key
			// identifies.
			get { return (System.String)GetValue((int)CustgroupFieldIndex.Custgroup, true); }
			set	{ SetValue((int)CustgroupFieldIndex.Custgroup, value);}
		}

		/// <summary>The Dataareaid property of the Entity Custgroup<br/><br/></summary>
		/// <remarks>Mapped on  table field: "CUSTGROUP"."DATAAREAID"<br/>Table field type characteristics (type, precision, scale, length): VARCHAR2, 0, 0, 4<br/>Table field behavior characteristics (is nullable, is PK, is identity): false, true, false</remarks>
		public virtual System.String Dataareaid
		{
			// The second part of the composite key. Both parts are needed to identify one group,
			// so the same group code can appear under different Dataareaid values.
			get { return (System.String)GetValue((int)CustgroupFieldIndex.Dataareaid, true); }
			set	{ SetValue((int)CustgroupFieldIndex.Dataareaid, value);}
		}

		/// <summary>The Name property of the Entity Custgroup<br/><br/></summary>
		/// <remarks>Mapped on  table field: "CUSTGROUP"."NAME"<br/>Table field type characteristics (type, precision, scale, length): VARCHAR2, 0, 0, 50<br/></remarks>
		public virtual System.String Name
		{
			get { return (System.String)GetValue((int)CustgroupFieldIndex.Name, true); }
			set	{ SetValue((int)CustgroupFieldIndex.Name, value);}
		}

		/// <summary>The Paymidtype property of the Entity Custgroup<br/><br/></summary>
		/// <remarks>Mapped on  table field: "CUSTGROUP"."PAYMIDTYPE"<br/>Table field type characteristics (type, precision, scale, length): VARCHAR2, 0, 0, 5<br/></remarks>
		public virtual System.String Paymidtype
		{
			get { return (System.String)GetValue((int)CustgroupFieldIndex.Paymidtype, true); }
			set	{ SetValue((int)CustgroupFieldIndex.Paymidtype, value);}
		}

		/// <summary>The Paymtermid property of the Entity Custgroup<br/><br/></summary>
		/// <remarks>Mapped on  table field: "CUSTGROUP"."PAYMTERMID"<br/>Table field type characteristics (type, precision, scale, length): VARCHAR2, 0, 0, 10<br/></remarks>
		public virtual System.String Paymtermid
		{
			get { return (System.String)GetValue((int)CustgroupFieldIndex.Paymtermid, true); }
			set	{ SetValue((int)CustgroupFieldIndex.Paymtermid, value);}
		}

		/// <summary>The Recid property of the Entity Custgroup<br/><br/></summary>
		/// <remarks>Mapped on  table field: "CUSTGROUP"."RECID"<br/>Table field type characteristics (type, precision, scale, length): NUMBER, 19, 0, 0<br/></remarks>
		public virtual System.Int64 Recid
		{
			// The value is unboxed straight to Int64, so the stored object must be a boxed long. A
			// boxed value of another numeric type would make the cast throw.
			get { return (System.Int64)GetValue((int)CustgroupFieldIndex.Recid, true); }
			set	{ SetValue((int)CustgroupFieldIndex.Recid, value);}
		}

		/// <summary>The Recversion property of the Entity Custgroup<br/><br/></summary>
		/// <remarks>Mapped on  table field: "CUSTGROUP"."RECVERSION"<br/>Table field type characteristics (type, precision, scale, length): NUMBER, 10, 0, 0<br/></remarks>
		public virtual System.Int32 Recversion
		{
			// The value is unboxed straight to Int32. The stored object must be a boxed int for
			// the cast to succeed.
			get { return (System.Int32)GetValue((int)CustgroupFieldIndex.Recversion, true); }
			set	{ SetValue((int)CustgroupFieldIndex.Recversion, value);}
		}

		/// <summary>The Taxgroupid property of the Entity Custgroup<br/><br/></summary>
		/// <remarks>Mapped on  table field: "CUSTGROUP"."TAXGROUPID"<br/>Table field type characteristics (type, precision, scale, length): VARCHAR2, 0, 0, 10<br/></remarks>
		public virtual System.String Taxgroupid
		{
			get { return (System.String)GetValue((int)CustgroupFieldIndex.Taxgroupid, true); }
			set	{ SetValue((int)CustgroupFieldIndex.Taxgroupid, value);}
		}

		#endregion

		#region Included code


		#endregion
		#region LLBLGenProIsReadOnly
		/// <summary>Gets the LLBLGenPro specific inheritance hierarchy value of 'this' EntityType instance</summary>
		/// <value>LLBLGenProIsInHierarchyOfType value of the entity type of 'this' entity instance</value>
		protected override SD.LLBLGen.Pro.ORMSupportClasses.InheritanceHierarchyType LLBLGenProIsInHierarchyOfType
		{
			// Reports no inheritance hierarchy, which matches the provider lookup in the base
			// class finding no super- or subtype for this entity.
			get { return SD.LLBLGen.Pro.ORMSupportClasses.InheritanceHierarchyType.None; }
		}

		/// <summary>Gets a boolean which will indicate if the entity is part of an inheritance hierarchy, and is the subtype(!) in that hierarchy (e.g. 'this' is not the super-type of the hierarchy)</summary>
		protected override bool LLBLGenProIsSubType
		{
			// Always false, because the type is in no hierarchy.
			get { return false;}
		}
		
		/// <summary>Gets the value of the LLBLGen Pro RuntimeLibrary for the CLR enum which represents the entity type.</summary>
		[System.Xml.Serialization.XmlIgnore]
		[Browsable(false)]
		protected override int LLBLGenProEntityTypeValue
		{
			// The library's entity-type value for this type is 0.
			get {return 0; }
		}
		#endregion
	}
}
