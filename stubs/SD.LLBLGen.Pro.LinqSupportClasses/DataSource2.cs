// Stand-in for LLBLGen Pro 4.0 LinqSupportClasses: LINQ data sources of the generated LinqMetaData.
// A DataSource2 fetches all entities of its type through the adapter, the first time the query is
// used, and runs the LINQ query over them in memory (no SQL translation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace SD.LLBLGen.Pro.LinqSupportClasses
{
    /// <summary>Gives the data source of an entity type.</summary>
    public interface ILinqMetaData
    {
        IDataSource GetQueryableForEntity(int typeOfEntity);
    }

    /// <summary>A queryable set of entities.</summary>
    public interface IDataSource : IQueryable
    {
        IDataAccessAdapter AdapterToUse { get; }
        Context ContextToUse { get; }
    }

    /// <summary>A queryable set of adapter entities of type TEntity.</summary>
    public class DataSource2<TEntity> : IDataSource, IQueryable<TEntity>, IOrderedQueryable<TEntity>
        where TEntity : EntityBase2, IEntity2
    {
        private readonly IElementCreator2 _elementCreator;
        private IQueryable<TEntity> _fetched;

        public DataSource2(IDataAccessAdapter adapterToUse, IElementCreator2 elementCreator, FunctionMappingStore customFunctionMappings, Context contextToUse)
        {
            if (elementCreator == null)
            {
                throw new ArgumentNullException("elementCreator");
            }
            AdapterToUse = adapterToUse;
            _elementCreator = elementCreator;
            CustomFunctionMappings = customFunctionMappings;
            ContextToUse = contextToUse;
        }

        public IDataAccessAdapter AdapterToUse { get; private set; }
        public FunctionMappingStore CustomFunctionMappings { get; private set; }
        public Context ContextToUse { get; private set; }

        public Type ElementType { get { return typeof(TEntity); } }
        public Expression Expression { get { return Fetched.Expression; } }
        public IQueryProvider Provider { get { return Fetched.Provider; } }

        public IEnumerator<TEntity> GetEnumerator() { return Fetched.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private IQueryable<TEntity> Fetched
        {
            get
            {
                if (_fetched == null)
                {
                    if (AdapterToUse == null)
                    {
                        throw new InvalidOperationException("No adapter to fetch " + typeof(TEntity).Name + " entities with.");
                    }
                    IEntityFactory2 factory = _elementCreator.GetFactory(typeof(TEntity));
                    var collection = new EntityCollection<TEntity>(factory);
                    AdapterToUse.FetchEntityCollection(collection, null);
                    foreach (TEntity entity in collection)
                    {
                        entity.ActiveContext = ContextToUse;
                    }
                    _fetched = collection.ToList().AsQueryable();
                }
                return _fetched;
            }
        }
    }
}
