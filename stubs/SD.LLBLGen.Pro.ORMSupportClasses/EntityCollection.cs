// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: entity collections. A navigator collection knows
// its owner and sets the owner on every entity added to it (which syncs that entity's FK fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>A collection of adapter entities.</summary>
    public interface IEntityCollection2 : IEnumerable
    {
        int Count { get; }
        IEntity2 this[int index] { get; }
        IEntityFactory2 EntityFactoryToUse { get; set; }
        IEntityView2 DefaultView { get; }
        bool IsReadOnly { get; set; }
        int Add(IEntity2 entityToAdd);
        bool Remove(IEntity2 entityToRemove);
        bool Contains(IEntity2 entityToFind);
        void Clear();
    }

    /// <summary>A view on an entity collection.</summary>
    public interface IEntityView2 : IEnumerable
    {
        int Count { get; }
        IEntity2 this[int index] { get; }
    }

    /// <summary>A collection of adapter entities of type TEntity.</summary>
    [Serializable]
    public class EntityCollection<TEntity> : Collection<TEntity>, IEntityCollection2
        where TEntity : EntityBase2, IEntity2
    {
        private IEntityFactory2 _entityFactory;
        private EntityBase2 _containingEntity;
        private string _containingEntityNavigatorName;

        public EntityCollection()
        {
        }

        public EntityCollection(IEntityFactory2 entityFactoryToUse)
        {
            _entityFactory = entityFactoryToUse;
        }

        public IEntityFactory2 EntityFactoryToUse
        {
            get { return _entityFactory; }
            set { _entityFactory = value; }
        }

        public bool IsReadOnly { get; set; }

        public Context ActiveContext { get; set; }

        /// <summary>
        /// Each read builds a new view in this stub, unlike LLBLGen Pro, whose DefaultView keeps
        /// handing out one view object; the view here also has no filter or sorter and only mirrors
        /// the collection in its current order.
        /// </summary>
        public IEntityView2 DefaultView { get { return new EntityView2<TEntity>(this); } }

        /// <summary>Makes this the navigator collection of containingEntity; entities added get their
        /// navigator fieldNameOnContainedEntity set to containingEntity.</summary>
        public void SetContainingEntityInfo(IEntity2 containingEntity, string fieldNameOnContainedEntity)
        {
            _containingEntity = containingEntity as EntityBase2;
            _containingEntityNavigatorName = fieldNameOnContainedEntity;
        }

        protected override void InsertItem(int index, TEntity item)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (_containingEntity != null && Contains(item))
            {
                // a navigator collection holds each entity once
                return;
            }
            base.InsertItem(index, item);
            if (_containingEntity != null && !string.IsNullOrEmpty(_containingEntityNavigatorName))
            {
                item.SetRelatedEntityFromCollection(_containingEntity, _containingEntityNavigatorName);
            }
        }

        protected override void SetItem(int index, TEntity item)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("This collection is read-only.");
            }
            base.ClearItems();
        }

        IEntity2 IEntityCollection2.this[int index] { get { return this[index]; } }

        int IEntityCollection2.Add(IEntity2 entityToAdd)
        {
            Add(Cast(entityToAdd));
            return IndexOf((TEntity)entityToAdd);
        }

        bool IEntityCollection2.Remove(IEntity2 entityToRemove)
        {
            var entity = entityToRemove as TEntity;
            return entity != null && Remove(entity);
        }

        bool IEntityCollection2.Contains(IEntity2 entityToFind)
        {
            var entity = entityToFind as TEntity;
            return entity != null && Contains(entity);
        }

        private static TEntity Cast(IEntity2 entity)
        {
            var typed = entity as TEntity;
            if (typed == null && entity != null)
            {
                throw new ArgumentException("The collection holds " + typeof(TEntity).Name + " entities, not " + entity.GetType().Name + ".");
            }
            return typed;
        }
    }

    /// <summary>A view on an entity collection, in the collection's order.</summary>
    public class EntityView2<TEntity> : IEntityView2, IEnumerable<TEntity>
        where TEntity : EntityBase2, IEntity2
    {
        private readonly EntityCollection<TEntity> _collection;

        public EntityView2(EntityCollection<TEntity> collection)
        {
            _collection = collection;
        }

        public int Count { get { return _collection.Count; } }
        public TEntity this[int index] { get { return _collection[index]; } }
        IEntity2 IEntityView2.this[int index] { get { return _collection[index]; } }

        public IEnumerator<TEntity> GetEnumerator() { return _collection.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
