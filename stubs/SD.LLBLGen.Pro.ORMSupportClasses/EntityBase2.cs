// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: the adapter entity base class. It holds the field
// values with change tracking, keeps foreign key fields in step with related entities, and serializes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>Any entity.</summary>
    public interface IEntityCore
    {
        string LLBLGenProEntityName { get; }
        bool IsNew { get; set; }
        bool IsDirty { get; set; }
        bool MarkedForDeletion { get; set; }
    }

    /// <summary>An adapter entity.</summary>
    public interface IEntity2 : IEntityCore
    {
        IEntityFields2 Fields { get; set; }
        IEntityFactory2 GetEntityFactory();
        List<IEntityRelation> GetAllRelations();
        bool SetNewFieldValue(int fieldIndex, object value);
        bool SetNewFieldValue(string fieldName, object value);
        /// <summary>Marks every field as saved: the current values become the database values.</summary>
        void AcceptChanges();
    }

    /// <summary>Checks values before they are set and entities before they are saved.</summary>
    public interface IValidator
    {
        bool ValidateFieldValue(IEntityCore involvedEntity, int fieldIndex, object value);
        void ValidateEntityBeforeSave(IEntityCore involvedEntity);
    }

    /// <summary>Gives the value a non-nullable field reads as while it is null.</summary>
    public interface ITypeDefaultValue
    {
        object DefaultValue(Type defaultValueType);
    }

    /// <summary>Names the entity type held in a collection property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TypeContainedAttribute : Attribute
    {
        public TypeContainedAttribute(Type typeContainedInCollection)
        {
            TypeContainedInCollection = typeContainedInCollection;
        }

        public Type TypeContainedInCollection { get; private set; }
    }

    /// <summary>Serialization settings shared by all entities.</summary>
    public static class SerializationHelper
    {
        public static SerializationOptimization Optimization { get; set; }
    }

    /// <summary>Base class of the generated adapter entities.</summary>
    [Serializable]
    public abstract class EntityBase2 : IEntity2, ISerializable, INotifyPropertyChanged
    {
        private class SyncInfo
        {
            public EntityBase2 Related;
            public IEntityRelation Relation;
            public PropertyChangedEventHandler Handler;
        }

        private readonly string _entityName;
        private IEntityFields2 _fields;
        private bool _isNew = true;
        private bool _isDirty;
        [NonSerialized]
        private ITypeDefaultValue _typeDefaultValueProvider;
        [NonSerialized]
        private Dictionary<string, SyncInfo> _syncInfos = new Dictionary<string, SyncInfo>();
        [NonSerialized]
        private object[] _deserializedCurrentValues;
        [NonSerialized]
        private object[] _deserializedDbValues;
        [NonSerialized]
        private bool[] _deserializedChanged;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised after the entity was saved.</summary>
        [field: NonSerialized]
        public event EventHandler AfterSave;

        protected EntityBase2()
            : this(string.Empty)
        {
        }

        protected EntityBase2(string name)
        {
            _entityName = name;
        }

        /// <summary>Reads what GetObjectData wrote; FixupDeserialization then builds the fields.</summary>
        protected EntityBase2(SerializationInfo info, StreamingContext context)
        {
            IsDeserializing = true;
            _entityName = info.GetString("_entityName");
            _isNew = info.GetBoolean("_isNew");
            _isDirty = info.GetBoolean("_isDirty");
            MarkedForDeletion = info.GetBoolean("_markedForDeletion");
            _deserializedCurrentValues = (object[])info.GetValue("_currentValues", typeof(object[]));
            _deserializedDbValues = (object[])info.GetValue("_dbValues", typeof(object[]));
            _deserializedChanged = (bool[])info.GetValue("_changed", typeof(bool[]));
        }

        #region Public members
        public string LLBLGenProEntityName { get { return _entityName; } }

        public IEntityFields2 Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        public IValidator Validator { get; set; }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        public bool MarkedForDeletion { get; set; }

        /// <summary>The context this entity is in (only carried along).</summary>
        public Context ActiveContext { get; set; }

        public IEntityFactory2 GetEntityFactory()
        {
            return CreateEntityFactory();
        }

        List<IEntityRelation> IEntity2.GetAllRelations()
        {
            return GetAllRelations();
        }

        public bool SetNewFieldValue(int fieldIndex, object value)
        {
            return SetValue(fieldIndex, value);
        }

        public bool SetNewFieldValue(string fieldName, object value)
        {
            IEntityField2 field = _fields[fieldName];
            if (field == null)
            {
                throw new ArgumentException(_entityName + " has no field " + fieldName, "fieldName");
            }
            return SetValue(field.FieldIndex, value);
        }

        public void AcceptChanges()
        {
            foreach (IEntityField2 field in _fields)
            {
                ((EntityField2)field).AcceptChange();
            }
            _isNew = false;
            _isDirty = false;
        }

        public override string ToString()
        {
            return _entityName;
        }
        #endregion

        #region Field values
        /// <summary>The value of a field; a null value of a non-nullable type reads as that type's default when asked.</summary>
        protected object GetValue(int fieldIndex, bool returnDefaultIfNull)
        {
            IEntityField2 field = _fields[fieldIndex];
            object value = field.CurrentValue;
            if (value == null && returnDefaultIfNull)
            {
                if (_typeDefaultValueProvider == null)
                {
                    _typeDefaultValueProvider = CreateTypeDefaultValueProvider();
                }
                if (_typeDefaultValueProvider != null)
                {
                    value = _typeDefaultValueProvider.DefaultValue(field.DataType);
                }
            }
            return value;
        }

        /// <summary>Sets a field value with change tracking; a changed foreign key field drops the related entity it came from.</summary>
        protected bool SetValue(int fieldIndex, object value)
        {
            var field = (EntityField2)_fields[fieldIndex];
            if (value != null)
            {
                Type expected = Nullable.GetUnderlyingType(field.DataType) ?? field.DataType;
                if (!expected.IsInstanceOfType(value))
                {
                    // A value of the wrong type throws ArgumentException in this stub, whereas
                    // LLBLGen Pro throws its own ValueTypeMismatchException for such a value.
                    throw new ArgumentException(string.Format("{0}.{1} takes a {2}, not a {3}.", _entityName, field.Name, expected.Name, value.GetType().Name), "value");
                }
            }
            if (Validator != null && !Validator.ValidateFieldValue(this, fieldIndex, value))
            {
                return false;
            }
            if (Equals(field.CurrentValue, value))
            {
                return true;
            }
            field.SetCurrentValue(value);
            field.IsChanged = true;
            _isDirty = true;
            if (field.IsForeignKey)
            {
                PerformDesyncSetupFKFieldChange(fieldIndex);
            }
            OnPropertyChanged(field.Name);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>A new field set from the entity's factory.</summary>
        protected IEntityFields2 CreateFields()
        {
            return CreateEntityFactory().CreateFields();
        }
        #endregion

        #region Initialization hooks
        protected virtual void OnInitializing() { }
        protected virtual void OnInitialized() { }
        protected virtual void OnInitClassMembersComplete() { }

        /// <summary>Dependency injection is not configured in this runtime, so nothing is injected.</summary>
        protected virtual void PerformDependencyInjection() { }
        #endregion

        #region Related entities
        /// <summary>Stores the related entity an FK navigator points at and copies its PK values into this entity's FK fields.</summary>
        protected void PerformSetupSyncRelatedEntity(IEntityCore relatedEntity, PropertyChangedEventHandler handler, string fieldName,
                                                     IEntityRelation relation, bool forceSet, string[] forfFieldNames)
        {
            var related = relatedEntity as EntityBase2;
            if (related == null)
            {
                return;
            }
            var info = new SyncInfo { Related = related, Relation = relation, Handler = handler };
            SyncInfos[fieldName] = info;
            if (handler != null)
            {
                related.PropertyChanged += handler;
            }
            related.AfterSave += OnEntityAfterSave;
            SyncFkFields(info);
        }

        /// <summary>Drops the related entity of an FK navigator, tells it when asked, and clears the FK fields when asked
        /// (fields that are also primary key fields keep their value).</summary>
        protected void PerformDesetupSyncRelatedEntity(IEntityCore relatedEntity, PropertyChangedEventHandler handler, string fieldName,
                                                       IEntityRelation relation, bool forceSet, bool signalRelatedEntity,
                                                       string relatedEntityFieldName, bool resetFKFields, int[] fkFieldIndexes)
        {
            var related = relatedEntity as EntityBase2;
            if (related == null)
            {
                return;
            }
            SyncInfos.Remove(fieldName);
            if (handler != null)
            {
                related.PropertyChanged -= handler;
            }
            related.AfterSave -= OnEntityAfterSave;
            if (signalRelatedEntity && !string.IsNullOrEmpty(relatedEntityFieldName))
            {
                related.UnsetRelatedEntity(this, relatedEntityFieldName, false);
            }
            if (resetFKFields && fkFieldIndexes != null)
            {
                foreach (int index in fkFieldIndexes)
                {
                    var field = (EntityField2)_fields[index];
                    if (!field.IsPrimaryKey && field.CurrentValue != null)
                    {
                        field.SetCurrentValue(null);
                        field.IsChanged = true;
                        _isDirty = true;
                    }
                }
            }
        }

        /// <summary>Removes an entity from a navigator collection of this entity.</summary>
        protected void PerformRelatedEntityRemoval(IEntityCollection2 collectionToRemoveFrom, IEntityCore entityToRemove, bool signalRelatedEntityManyToOne)
        {
            var entity = entityToRemove as IEntity2;
            if (collectionToRemoveFrom != null && entity != null && collectionToRemoveFrom.Contains(entity))
            {
                collectionToRemoveFrom.Remove(entity);
            }
        }

        /// <summary>Sets a many-to-one / one-to-one navigator: this entity takes the new related entity and
        /// the related entity adds this one to its navigator on the other side.</summary>
        protected void SetSingleRelatedEntityNavigator(IEntityCore value, string navigatorNameOnRelated, string navigatorName, IEntityCore currentValue, bool isManyToOne)
        {
            if (ReferenceEquals(value, currentValue))
            {
                return;
            }
            if (value == null)
            {
                var current = currentValue as EntityBase2;
                if (current != null && !string.IsNullOrEmpty(navigatorNameOnRelated))
                {
                    current.UnsetRelatedEntity(this, navigatorNameOnRelated, false);
                }
                UnsetRelatedEntity(currentValue, navigatorName, true);
                return;
            }
            SetRelatedEntity(value, navigatorName);
            var related = value as EntityBase2;
            if (related != null && !string.IsNullOrEmpty(navigatorNameOnRelated))
            {
                related.SetRelatedEntity(this, navigatorNameOnRelated);
            }
        }

        /// <summary>Syncs the FK fields again after a related entity was saved.</summary>
        protected virtual void OnEntityAfterSave(object sender, EventArgs e)
        {
            foreach (SyncInfo info in SyncInfos.Values)
            {
                if (ReferenceEquals(info.Related, sender))
                {
                    SyncFkFields(info);
                }
            }
        }

        protected virtual void OnSetRelatedEntityProperty(string propertyName, IEntityCore entity) { }

        protected virtual void SetRelatedEntityProperty(string propertyName, IEntityCore entity) { }
        protected virtual void SetRelatedEntity(IEntityCore relatedEntity, string fieldName) { }
        protected virtual void UnsetRelatedEntity(IEntityCore relatedEntity, string fieldName, bool signalRelatedEntityManyToOne) { }
        protected virtual RelationCollection GetRelationsForFieldOfType(string fieldName) { return new RelationCollection(); }
        protected virtual bool CheckOneWayRelations(string propertyName) { return false; }
        protected virtual void PerformDesyncSetupFKFieldChange(int fieldIndex) { }
        protected virtual List<IEntity2> GetDependingRelatedEntities() { return new List<IEntity2>(); }
        protected virtual List<IEntity2> GetDependentRelatedEntities() { return new List<IEntity2>(); }
        protected virtual List<IEntityCollection2> GetMemberEntityCollections() { return new List<IEntityCollection2>(); }
        protected virtual List<IEntityRelation> GetAllRelations() { return new List<IEntityRelation>(); }
        protected virtual Dictionary<string, object> GetRelatedData() { return new Dictionary<string, object>(); }
        protected virtual void AddToMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue) { }
        protected virtual void GetFromMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue) { }
        protected virtual bool HasPopulatedMemberEntityCollections() { return false; }
        protected virtual void CreateMemberEntityCollectionsQueue(Queue<IEntityCollection2> collectionsQueue, Queue<bool> requiredQueue) { }
        #endregion

        #region Meta data supplied by the generated code
        protected abstract IEntityFactory2 CreateEntityFactory();
        protected abstract IInheritanceInfoProvider GetInheritanceInfoProvider();
        protected virtual ITypeDefaultValue CreateTypeDefaultValueProvider() { return null; }
        protected virtual InheritanceHierarchyType LLBLGenProIsInHierarchyOfType { get { return InheritanceHierarchyType.None; } }
        protected virtual bool LLBLGenProIsSubType { get { return false; } }
        protected virtual int LLBLGenProEntityTypeValue { get { return 0; } }
        protected virtual Dictionary<string, string> CustomPropertiesOfType { get { return new Dictionary<string, string>(); } }
        protected virtual Dictionary<string, Dictionary<string, string>> FieldsCustomPropertiesOfType { get { return new Dictionary<string, Dictionary<string, string>>(); } }
        #endregion

        #region Serialization
        /// <summary>True between the deserialization constructor and FixupDeserialization.</summary>
        protected bool IsDeserializing { get; private set; }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            GetObjectData(info, context);
        }

        protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            int count = _fields == null ? 0 : _fields.Count;
            var currentValues = new object[count];
            var dbValues = new object[count];
            var changed = new bool[count];
            for (int i = 0; i < count; i++)
            {
                currentValues[i] = _fields[i].CurrentValue;
                dbValues[i] = _fields[i].DbValue;
                changed[i] = _fields[i].IsChanged;
            }
            info.AddValue("_entityName", _entityName);
            info.AddValue("_isNew", _isNew);
            info.AddValue("_isDirty", _isDirty);
            info.AddValue("_markedForDeletion", MarkedForDeletion);
            info.AddValue("_currentValues", currentValues);
            info.AddValue("_dbValues", dbValues);
            info.AddValue("_changed", changed);
        }

        /// <summary>Builds the fields of a deserialized entity and puts the read values back.</summary>
        protected void FixupDeserialization(IFieldInfoProvider fieldInfoProvider)
        {
            _fields = fieldInfoProvider.GetEntityFields(GetInheritanceInfoProvider(), _entityName);
            if (_deserializedCurrentValues != null)
            {
                for (int i = 0; i < _fields.Count && i < _deserializedCurrentValues.Length; i++)
                {
                    var field = (EntityField2)_fields[i];
                    field.ForcedCurrentValueWrite(_deserializedCurrentValues[i], _deserializedDbValues[i]);
                    field.IsChanged = _deserializedChanged[i];
                }
            }
            _deserializedCurrentValues = null;
            _deserializedDbValues = null;
            _deserializedChanged = null;
            IsDeserializing = false;
        }
        #endregion

        #region Internal members for the adapter and collections
        private Dictionary<string, SyncInfo> SyncInfos
        {
            get
            {
                if (_syncInfos == null)
                {
                    _syncInfos = new Dictionary<string, SyncInfo>();
                }
                return _syncInfos;
            }
        }

        private void SyncFkFields(SyncInfo info)
        {
            var relation = info.Relation;
            if (relation == null || relation.StartEntityIsPkSide)
            {
                // this entity holds the primary key: nothing to copy into it
                return;
            }
            for (int i = 0; i < relation.AmountFields; i++)
            {
                IEntityField2 fkField = _fields[relation.GetFKEntityFieldCore(i).Name];
                IEntityField2 pkField = info.Related._fields[relation.GetPKEntityFieldCore(i).Name];
                if (!Equals(fkField.CurrentValue, pkField.CurrentValue))
                {
                    ((EntityField2)fkField).SetCurrentValue(pkField.CurrentValue);
                    fkField.IsChanged = true;
                    _isDirty = true;
                }
            }
        }

        internal List<IEntity2> DependentEntitiesForSave()
        {
            return GetDependentRelatedEntities();
        }

        internal List<IEntity2> DependingEntitiesForSave()
        {
            var toReturn = new List<IEntity2>(GetDependingRelatedEntities());
            foreach (IEntityCollection2 collection in GetMemberEntityCollections())
            {
                if (collection == null)
                {
                    continue;
                }
                for (int i = 0; i < collection.Count; i++)
                {
                    toReturn.Add(collection[i]);
                }
            }
            return toReturn;
        }

        internal void RaiseAfterSave()
        {
            EventHandler handler = AfterSave;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Called by a navigator collection that took this entity in: sets this entity's navigator back to the collection's owner.</summary>
        internal void SetRelatedEntityFromCollection(EntityBase2 containingEntity, string navigatorName)
        {
            SetRelatedEntity(containingEntity, navigatorName);
        }

        internal void ValidateBeforeSave()
        {
            if (Validator != null)
            {
                Validator.ValidateEntityBeforeSave(this);
            }
        }
        #endregion
    }

    /// <summary>A unit of entity instances (only carried along by entities, collections and queries).</summary>
    [Serializable]
    public class Context
    {
    }
}
