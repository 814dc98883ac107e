using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.EntityClasses
{
	/// <summary>Entity class which represents the entity 'Dimensions'.<br/><br/></summary>
	[Serializable]
	public class DimensionsEntity : CommonEntityBase
	{
		/// <summary>
		/// Both tables are static, so every DimensionsEntity shares them. The static constructor
		/// fills them once, and they are never rebuilt afterwards.
		/// </summary>
		private static Dictionary<string, string> _customProperties;
		private static Dictionary<string, Dictionary<string, string>> _fieldsCustomProperties;

		/// <summary>Static CTor for setting up custom property hashtables. Is executed before the first instance of this entity class or derived classes is constructed.</summary>
		static DimensionsEntity()
		{
			// This runs once, before any instance exists or any static member is read, so
			// CustomProperties and FieldsCustomProperties are already filled whenever they are
			// accessed.
			SetupCustomPropertyHashtables();
		}

		/// <summary>Initializes a new instance of the <see cref="DimensionsEntity"/> class.</summary>
		public DimensionsEntity()
			: base("DimensionsEntity")
		{
			// Every constructor routes through InitClassEmpty. Passing null fields means a fresh
			// fields object is built by CreateFields.
			InitClassEmpty(null, null);
		}

		/// <summary>Initializes a new instance of the <see cref="DimensionsEntity"/> class.</summary>
		/// <param name="fields">Fields object. Used for deserialization operations.</param>
		public DimensionsEntity(IEntityFields2 fields)
			: base("DimensionsEntity")
		{
			// A non-null fields object is kept as given rather than replaced. The factory's
			// Create(fields) and deserialization depend on this so that already-read values are
			// not lost.
			InitClassEmpty(null, fields);
		}

		/// <summary>Initializes a new instance of the <see cref="DimensionsEntity"/> class.</summary>
		/// <param name="validator">The custom validator object for this DimensionsEntity</param>
		public DimensionsEntity(IValidator validator)
			: base("DimensionsEntity")
		{
			// A null validator is accepted. Fields are always freshly created here.
			InitClassEmpty(validator, null);
		}

		/// <summary>Initializes a new instance of the <see cref="DimensionsEntity"/> class.</summary>
		/// <param name="dataareaid">Dataareaid.</param>
		/// <param name="dimensioncode">Dimensioncode.</param>
		/// <param name="num">Num.</param>
		public DimensionsEntity(string dataareaid, int dimensioncode, string num)
			: base("DimensionsEntity")
		{
			// This has to come first: the setters below write through SetValue into Fields, which
			// is only assigned inside InitClassEmpty.
			InitClassEmpty(null, null);
			// The three key values go through the same SetValue path as the property setters, not
			// straight into storage.
			this.Dataareaid = dataareaid;
			this.Dimensioncode = dimensioncode;
			this.Num = num;
		}

		/// <summary>Initializes a new instance of the <see cref="DimensionsEntity"/> class.</summary>
		/// <param name="dataareaid">Dataareaid.</param>
		/// <param name="dimensioncode">Dimensioncode.</param>
		/// <param name="num">Num.</param>
		/// <param name="validator">The custom validator object for this DimensionsEntity</param>
		public DimensionsEntity(string dataareaid, int dimensioncode, string num, IValidator validator)
			: base("DimensionsEntity")
		{
			// Same order as the constructor above: initialise fields and the validator first, then
			// assign the key values.
			InitClassEmpty(validator, null);
			this.Dataareaid = dataareaid;
			this.Dimensioncode = dimensioncode;
			this.Num = num;
		}

		/// <summary>Protected constructor, for (de)serialization</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected DimensionsEntity(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The base constructor has already restored the state. The field-info fixup runs only
			// when the serialization optimization is not Fast.
			if(SerializationHelper.Optimization != SerializationOptimization.Fast)
			{
				base.FixupDeserialization(FieldInfoProviderSingleton.GetInstance());
			}
		}

		/// <summary>Sets the related entity property to the entity specified. If the property name specified is null, it will set it for all properties of that type. Used by prefetch path logic.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="entity">Entity to set as an related entity</param>
		protected override void SetRelatedEntityProperty(string propertyName, IEntityCore entity)
		{
			// This entity has no related-entity properties of its own, so the call goes straight
			// to the partial hook.
			this.OnSetRelatedEntityProperty(propertyName, entity);
		}

		/// <summary>Gets the relations this entity has for a field of the type EntityRelation</summary>
		/// <param name="fieldName">Fieldname to search the relations for.</param>
		/// <returns>RelationCollection</returns>
		protected override RelationCollection GetRelationsForFieldOfType(string fieldName)
		{
			// The instance override forwards to the static version, so both return the same
			// result.
			return GetRelationsForField(fieldName);
		}

		/// <summary>Gets the relations this entity has for a field. Method is static, so you can call without an instantiated entity object.</summary>
		/// <param name="fieldName">Fieldname to search the relations for.</param>
		/// <returns>Empty RelationCollection, as this entity has no relations of the type requested.</returns>
		internal static RelationCollection GetRelationsForField(string fieldName)
		{
			// The result is always empty because this entity has no relations. A new collection is
			// made on every call, so callers can add to it without touching anyone else's.
			RelationCollection toReturn = new RelationCollection();
			return toReturn;
		}

		/// <summary>Checks whether this entity object has one way relations bound to it, e.g. only pointing to other entity, not vice versa. </summary>
		/// <param name="propertyName">Name of the property to check if a relation exists for it.</param>
		/// <returns>
		///     <br/>Property name is being checked. If null, check should occur for all properties of the type this method is implemented for.
		///     <br/>TRUE: has one way relations. 
		///              <br/>FALSE: has no one way relations bound to it
		/// </returns>
		protected override bool CheckOneWayRelations(string propertyName)
		{
			// The count stays zero because there are no one-way relations here. The answer
			// therefore depends only on the base class.
			int numberOfOneWayRelations = 0;
			switch(propertyName)
			{
				// A null property name means every property is checked.
				case null:
					return (numberOfOneWayRelations > 0) || base.CheckOneWayRelations(null);
				default:
					return base.CheckOneWayRelations(propertyName);
			}
		}

		/// <summary>Sets the related entity to entity specified as the property as specified by the fieldName parameter.</summary>
		/// <param name="relatedEntity">The entity.</param>
		/// <param name="fieldName">Name of the field.</param>
		protected override void SetRelatedEntity(IEntityCore relatedEntity, string fieldName)
		{
		}

		/// <summary>Unsets the related entity which is specified, for the property as specified by the fieldName parameter.</summary>
		/// <param name="relatedEntity">The related entity to unset</param>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="signalRelatedEntityManyToOne">set to false if the relation related to the passed field name is a 1:1 relation. Only then can this method specify the related entity is to be removed as well, preremptively.</param>
		protected override void UnsetRelatedEntity(IEntityCore relatedEntity, string fieldName, bool signalRelatedEntityManyToOne)
		{
		}

		/// <summary>Gets a list of all entity objects of which this entity is depended upon (the referenced entities in the relations from which that entity depends on).</summary>
		/// <returns>
		/// <br/>List of EntityBase2 entities which are depending on this entity.
		/// <br/>Default: empty list.
		/// </returns>
		protected override List<IEntity2> GetDependingRelatedEntities()
		{
			// A new, always-empty list is returned on every call, because nothing depends on this
			// entity.
			List<IEntity2> toReturn = new List<IEntity2>();
			return toReturn;
		}

		/// <summary>Gets a list of all entity objects which depend on his entity (the referenced entity in the relations of which this entity depends on).</summary>
		/// <returns>
		/// <br/>List of EntityBase2 entities on which this entity is depending on.
		/// <br/>Default: empty list.
		/// </returns>
		protected override List<IEntity2> GetDependentRelatedEntities()
		{
			// This is always empty as well, because this entity depends on no other entity.
			List<IEntity2> toReturn = new List<IEntity2>();
			return toReturn;
		}

		/// <summary>Gets a list of all entity collections stored as member variables in this entity.</summary>
		/// <returns>
		/// <br/>List of IEntityCollection2 objects which are referenced in this entity.
		/// <br/>Default: empty list.
		/// </returns>
		protected override List<IEntityCollection2> GetMemberEntityCollections()
		{
			// The entity holds no collection members, so the list is empty and new on each call.
			List<IEntityCollection2> toReturn = new List<IEntityCollection2>();
			return toReturn;
		}

		/// <summary>ISerializable member. Does custom serialization so event handlers do not get serialized.</summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// There are no member collections or related entities to add, so the base
			// serialization carries the whole state.
			base.GetObjectData(info, context);
		}

		/// <summary>Gets all relations of the DimensionsEntity.</summary>
		/// <returns>A list of all relations of this entity.</returns>
		protected override List<IEntityRelation> GetAllRelations()
		{
			// A new relations object is built on every call.
			return new CyriRen.Atlas.DBGeneratedCode.RelationClasses.DimensionsRelations().GetAllRelations();
		}

		/// <summary>Creates the entity factory for this type.</summary>
		/// <returns>The factory which produces DimensionsEntity instances.</returns>
		protected override IEntityFactory2 CreateEntityFactory()
		{
			// The factory comes from the shared cache keyed by type, so a new one is not created
			// per entity.
			return EntityFactoryCache2.GetEntityFactory(typeof(DimensionsEntityFactory));
		}

		/// <summary>Adds the member collections to the collections queue (base first)</summary>
		/// <param name="collectionsQueue">The collections queue.</param>
		protected override void AddToMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue)
		{
			// There are no collections of its own, so the queue holds only what the base adds, in
			// base-first order.
			base.AddToMemberEntityCollectionsQueue(collectionsQueue);
		}

		/// <summary>Gets the member collections queue from the queue (base first)</summary>
		/// <param name="collectionsQueue">The collections queue.</param>
		protected override void GetFromMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue)
		{
			// This must read back in the same order as AddToMemberEntityCollectionsQueue wrote it.
			// Here that is the base only.
			base.GetFromMemberEntityCollectionsQueue(collectionsQueue);
		}

		/// <summary>Determines whether the entity has populated member collections</summary>
		/// <returns>true if the entity has populated member collections.</returns>
		protected override bool HasPopulatedMemberEntityCollections()
		{
			// With no member collections, the result is whatever the base reports.
			return base.HasPopulatedMemberEntityCollections();
		}

		/// <summary>Creates the member entity collections queue.</summary>
		/// <param name="collectionsQueue">The collections queue.</param>
		/// <param name="requiredQueue">The required queue.</param>
		protected override void CreateMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue, Queue<bool> requiredQueue)
		{
			// Nothing is added beyond the base, so collectionsQueue and requiredQueue stay in step
			// with the base's entries.
			base.CreateMemberEntityCollectionsQueue(collectionsQueue, requiredQueue);
		}

		/// <summary>Gets all related data objects, stored by name. The name is the field name mapped onto the relation for that particular data element.</summary>
		/// <returns>Dictionary with per name the related referenced data element, which can be an entity collection or an entity or null</returns>
		protected override Dictionary<string, object> GetRelatedData()
		{
			// The entity has no related data, so this is empty and new on each call.
			Dictionary<string, object> toReturn = new Dictionary<string, object>();
			return toReturn;
		}

		/// <summary>The relations object holding all relations of this entity with other entity classes.</summary>
		public static CyriRen.Atlas.DBGeneratedCode.RelationClasses.DimensionsRelations Relations
		{
			// This returns a new object on every read.
			get	{ return new CyriRen.Atlas.DBGeneratedCode.RelationClasses.DimensionsRelations(); }
		}
		/// <summary>Gets the custom properties for this entity type.</summary>
		/// <remarks>Custom properties are name-value pairs which live at the entity level, to store entity / type specific extended properties which can't be stored in the entity itself. (so not per instance).These can be used to store for example UI hints.</remarks>
		/// <returns>A name-value pair list with the custom properties for this entity type</returns>
		public static Dictionary<string, string> CustomProperties
		{
			// The shared static dictionary itself is returned, not a copy. A change made through
			// it is seen by every DimensionsEntity.
			get { return _customProperties; }
		}

		/// <summary>Gets the custom properties for this entity type.</summary>
		/// <remarks>Custom properties are name-value pairs which live at the entity level, to store entity / type specific extended properties which can't be stored in the entity itself. (so not per instance).These can be used to store for example UI hints.</remarks>
		/// <returns>A name-value pair list with the custom properties for this entity type</returns>
		[Browsable(false), XmlIgnore]
		protected override Dictionary<string, string> CustomPropertiesOfType
		{
			// This is an instance view of the same static dictionary.
			get { return DimensionsEntity.CustomProperties;}
		}

		/// <summary>Sets up the custom property hashtables.</summary>
		private static void SetupCustomPropertyHashtables()
		{
			// Both dictionaries are created before anything is added to them.
			_customProperties = new Dictionary<string, string>();
			_fieldsCustomProperties = new Dictionary<string, Dictionary<string, string>>();
			// This is the only type-level custom property. The value is kept as written.
			_customProperties.Add("Label", @"@SYS5951");
			Dictionary<string, string> fieldHashtable;
			// Each field gets its own new dictionary. Reusing one instance would make every field
			// share the same entries.
			fieldHashtable = new Dictionary<string, string>();
			// Dictionary.Add throws on a duplicate key, so each field name may appear only once.
			// The keys are the property names, such as "Column_", not the table column names.
			_fieldsCustomProperties.Add("Boldtypeface", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Closed", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Column_", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Companygroup", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Cosblockallocation", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Cosblockdistribution", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Cosblockpostcost", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Cosblockpostwork", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Cosvalidfrom", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Cosvaliduntil", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Dataareaid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Description", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			// Dimensioncode is the only field that carries a custom property. It names the enum
			// type for its integer value.
			fieldHashtable.Add("EnumType", "SysDimension");
			_fieldsCustomProperties.Add("Dimensioncode", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Incharge", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Italic", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Lineexceed", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Linesub", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Num", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Recid", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Recversion", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Reversesign", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Underlinenumerals", fieldHashtable);
			fieldHashtable = new Dictionary<string, string>();
			_fieldsCustomProperties.Add("Underlinetxt", fieldHashtable);
		}

		/// <summary>Gets the custom properties for the fields for this entity type.</summary>
		/// <remarks>Custom properties are name-value pairs which live at the field level, to store extended properties per entity field which can't be stored in the entity objects themselves.These can be used to store for example UI hints.</remarks>
		/// <returns>A name-value pair list with the custom properties for the fields for this entity type per fieldname</returns>
		public static Dictionary<string, Dictionary<string, string>> FieldsCustomProperties
		{
			// This is the shared static table, not a copy, so changes made through it reach all
			// instances.
			get { return _fieldsCustomProperties; }
		}

		/// <summary>Gets the custom properties for the fields for this entity type.</summary>
		/// <remarks>Custom properties are name-value pairs which live at the field level, to store extended properties per entity field which can't be stored in the entity objects themselves.These can be used to store for example UI hints.</remarks>
		/// <returns>A name-value pair list with the custom properties for the fields for this entity type per fieldname</returns>
		[Browsable(false), XmlIgnore]
		protected override Dictionary<string, Dictionary<string, string>> FieldsCustomPropertiesOfType
		{
			// This is the instance view of FieldsCustomProperties.
			get { return DimensionsEntity.FieldsCustomProperties;}
		}

		/// <summary>The Boldtypeface property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."BOLDTYPEFACE".<br/>Table field type characteristics (type, precision, scale, length): Numeric, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Boldtypeface
		{
			// The true argument asks for the type's default value instead of null when the field
			// holds no value, which keeps the unboxing cast from failing.
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Boldtypeface, true); }
			// The enum index must line up with the field order built by CreateFields, or the write
			// lands on another field.
			set	{ SetValue((int)DimensionsFieldIndex.Boldtypeface, value); }
		}

		/// <summary>The Closed property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."CLOSED".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Closed
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Closed, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Closed, value); }
		}

		/// <summary>The Column_ property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."COLUMN".<br/>Table field type characteristics (type, precision, scale, length): Numeric, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Column_
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Column_, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Column_, value); }
		}

		/// <summary>The Companygroup property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."COMPANYGROUP".<br/>Table field type characteristics (type, precision, scale, length): NVarChar, 0, 0, 255, .<br/></remarks>
		public virtual System.String Companygroup
		{
			// String fields may return null.
			get { return (System.String)GetValue((int)DimensionsFieldIndex.Companygroup, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Companygroup, value); }
		}

		/// <summary>The Cosblockallocation property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."COSBLOCKALLOCATION".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Cosblockallocation
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Cosblockallocation, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Cosblockallocation, value); }
		}

		/// <summary>The Cosblockdistribution property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."COSBLOCKDISTRIBUTION".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Cosblockdistribution
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Cosblockdistribution, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Cosblockdistribution, value); }
		}

		/// <summary>The Cosblockpostcost property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."COSBLOCKPOSTCOST".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Cosblockpostcost
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Cosblockpostcost, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Cosblockpostcost, value); }
		}

		/// <summary>The Cosblockpostwork property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."COSBLOCKPOSTWORK".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Cosblockpostwork
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Cosblockpostwork, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Cosblockpostwork, value); }
		}

		/// <summary>The Cosvalidfrom property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."COSVALIDFROM".<br/>Table field type characteristics (type, precision, scale, length): DateTime, 0, 0, 0, .<br/></remarks>
		public virtual System.DateTime Cosvalidfrom
		{
			// DateTime is a value type, so an unset field reads as the type's default value rather
			// than null.
			get { return (System.DateTime)GetValue((int)DimensionsFieldIndex.Cosvalidfrom, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Cosvalidfrom, value); }
		}

		/// <summary>The Cosvaliduntil property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."COSVALIDUNTIL".<br/>Table field type characteristics (type, precision, scale, length): DateTime, 0, 0, 0, .<br/></remarks>
		public virtual System.DateTime Cosvaliduntil
		{
			get { return (System.DateTime)GetValue((int)DimensionsFieldIndex.Cosvaliduntil, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Cosvaliduntil, value); }
		}

		/// <summary>The Dataareaid property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."DATAAREAID".<br/>Table field type characteristics (type, precision, scale, length): NVarChar, 0, 0, 4, .<br/></remarks>
		public virtual System.String Dataareaid
		{
			get { return (System.String)GetValue((int)DimensionsFieldIndex.Dataareaid, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Dataareaid, value); }
		}

		/// <summary>The Description property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."DESCRIPTION".<br/>Table field type characteristics (type, precision, scale, length): NVarChar, 0, 0, 100, .<br/></remarks>
		public virtual System.String Description
		{
			get { return (System.String)GetValue((int)DimensionsFieldIndex.Description, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Description, value); }
		}

		/// <summary>The Dimensioncode property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."DIMENSIONCODE".<br/>Table field type characteristics (type, precision, scale, length): Numeric, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Dimensioncode
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Dimensioncode, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Dimensioncode, value); }
		}

		/// <summary>The Incharge property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."INCHARGE".<br/>Table field type characteristics (type, precision, scale, length): NVarChar, 0, 0, 40, .<br/></remarks>
		public virtual System.String Incharge
		{
			get { return (System.String)GetValue((int)DimensionsFieldIndex.Incharge, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Incharge, value); }
		}

		/// <summary>The Italic property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."ITALIC".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Italic
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Italic, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Italic, value); }
		}

		/// <summary>The Lineexceed property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."LINEEXCEED".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Lineexceed
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Lineexceed, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Lineexceed, value); }
		}

		/// <summary>The Linesub property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."LINESUB".<br/>Table field type characteristics (type, precision, scale, length): Numeric, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Linesub
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Linesub, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Linesub, value); }
		}

		/// <summary>The Num property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."NUM".<br/>Table field type characteristics (type, precision, scale, length): NVarChar, 0, 0, 20, .<br/></remarks>
		public virtual System.String Num
		{
			get { return (System.String)GetValue((int)DimensionsFieldIndex.Num, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Num, value); }
		}

		/// <summary>The Recid property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."RECID".<br/>Table field type characteristics (type, precision, scale, length): BigInt, 19, 0, 0, .<br/></remarks>
		public virtual System.Int64 Recid
		{
			// Recid is the only Int64 field here, mapped on a BigInt column.
			get { return (System.Int64)GetValue((int)DimensionsFieldIndex.Recid, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Recid, value); }
		}

		/// <summary>The Recversion property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."RECVERSION".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Recversion
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Recversion, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Recversion, value); }
		}

		/// <summary>The Reversesign property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."REVERSESIGN".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Reversesign
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Reversesign, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Reversesign, value); }
		}

		/// <summary>The Underlinenumerals property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."UNDERLINENUMERALS".<br/>Table field type characteristics (type, precision, scale, length): Numeric, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Underlinenumerals
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Underlinenumerals, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Underlinenumerals, value); }
		}

		/// <summary>The Underlinetxt property of the Entity Dimensions<br/><br/></summary>
		/// <remarks>Mapped on  table field: "DIMENSIONS"."UNDERLINETXT".<br/>Table field type characteristics (type, precision, scale, length): Int, 10, 0, 0, .<br/></remarks>
		public virtual System.Int32 Underlinetxt
		{
			get { return (System.Int32)GetValue((int)DimensionsFieldIndex.Underlinetxt, true); }
			set	{ SetValue((int)DimensionsFieldIndex.Underlinetxt, value); }
		}

		/// <summary>Returns a value indicating whether this entity is a subtype of another entity.</summary>
		/// <remarks><see cref="LLBLGenProIsInHierarchyOfType"/></remarks>
		protected override bool LLBLGenProIsSubType
		{
			// This type is not a subtype of any other entity.
			get { return false;}
		}

		/// <summary>Returns a value indicating which entity in an inheritance hierarchy this entity is. </summary>
		/// <remarks>Practical use: in a hierarchy A &lt;- B &lt;- C, when fetching an instance of B, it will either
		/// be of instance B or C, depending on the value in the discriminator column. When for example an instance
		/// of C is fetched, LLBLGenProIsInHierarchyOfType will return C, so it's possible to determine which type
		/// of entity was fetched at runtime</remarks>
		protected override InheritanceHierarchyType LLBLGenProIsInHierarchyOfType
		{
			// None keeps the hierarchy logic out of play. This matches the false that
			// DimensionsEntityFactory passes as isInHierarchy.
			get { return InheritanceHierarchyType.None;}
		}

		/// <summary>The LLBLGen Pro runtime recognizes an enum with the name 'EntityType' as the enum containing
		/// all entity type values, which enum value represents an entity type in the inheritance hierarchy. This EntityType
		/// enum value is to be mapped in this property, which will return the enum value for this instance of the entity</summary>
		[Browsable(false), XmlIgnore]
		protected override System.Int32 LLBLGenProEntityTypeValue
		{
			// This must equal the EntityType value that DimensionsEntityFactory hands to its base
			// class.
			get { return (int)EntityType.DimensionsEntity;}
		}

		#region Custom Entity code
		private void InitClassMembers()
		{
			// Dependency injection runs before OnInitClassMembersComplete, so that hook already
			// sees the injected members.
			PerformDependencyInjection();
			OnInitClassMembersComplete();
		}
		#endregion
		
		
		/// <summary>Initializes the class with empty data, as if it is a new Entity.</summary>
		/// <param name="validator">The validator object for this DimensionsEntity</param>
		/// <param name="fields">Fields of this entity</param>
		private void InitClassEmpty(IValidator validator, IEntityFields2 fields)
		{
			// This hook runs before Fields is assigned, so it cannot read or write field values.
			OnInitializing();

			// A fields object that is passed in is reused. Otherwise a new empty set is created.
			this.Fields = fields ?? CreateFields();
			// The validator may be null.
			this.Validator = validator;
			InitClassMembers();
			// This is called last, once the fields, the validator and the members are all in
			// place.
			OnInitialized();
		}
	}
}
