// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: prefetch path elements, as the generated entities
// describe them (the adapter of this stand-in does not run prefetch paths).
using System;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>Describes the fetch of related entities along one navigator.</summary>
    public interface IPrefetchPathElement2
    {
        IEntityCollection2 RetrievalCollection { get; }
        IEntityRelation Relation { get; }
        int DestinationEntityType { get; }
        int ToFetchEntityType { get; }
        int MaxAmountOfItemsToReturn { get; }
        ISortExpression Sorter { get; }
        IPredicateExpression Filter { get; }
        IRelationCollection FilterRelations { get; }
        IEntityFactory2 EntityFactoryToUse { get; }
        string PropertyName { get; }
        RelationType TypeOfRelation { get; }
    }

    /// <summary>Describes the fetch of related entities along one navigator.</summary>
    [Serializable]
    public class PrefetchPathElement2 : IPrefetchPathElement2
    {
        public PrefetchPathElement2(IEntityCollection2 retrievalCollection, IEntityRelation relation, int destinationEntityType, int toFetchEntityType,
                                    int maxAmountOfItemsToReturn, ISortExpression sorter, IPredicateExpression filter, IRelationCollection filterRelations,
                                    IEntityFactory2 entityFactoryToUse, string propertyName, RelationType typeOfRelation)
        {
            RetrievalCollection = retrievalCollection;
            Relation = relation;
            DestinationEntityType = destinationEntityType;
            ToFetchEntityType = toFetchEntityType;
            MaxAmountOfItemsToReturn = maxAmountOfItemsToReturn;
            Sorter = sorter;
            Filter = filter;
            FilterRelations = filterRelations;
            EntityFactoryToUse = entityFactoryToUse ?? (retrievalCollection == null ? null : retrievalCollection.EntityFactoryToUse);
            PropertyName = propertyName;
            TypeOfRelation = typeOfRelation;
        }

        public IEntityCollection2 RetrievalCollection { get; private set; }
        public IEntityRelation Relation { get; private set; }
        public int DestinationEntityType { get; private set; }
        public int ToFetchEntityType { get; private set; }
        public int MaxAmountOfItemsToReturn { get; private set; }
        public ISortExpression Sorter { get; private set; }
        public IPredicateExpression Filter { get; private set; }
        public IRelationCollection FilterRelations { get; private set; }
        public IEntityFactory2 EntityFactoryToUse { get; private set; }
        public string PropertyName { get; private set; }
        public RelationType TypeOfRelation { get; private set; }
    }

    /// <summary>Custom function mappings for LINQ queries (carried along; none are defined by the callers).</summary>
    [Serializable]
    public class FunctionMappingStore
    {
    }
}
