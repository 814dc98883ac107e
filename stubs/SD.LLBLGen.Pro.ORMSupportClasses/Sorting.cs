// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: ORDER BY and GROUP BY clauses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>One ORDER BY element.</summary>
    public interface ISortClause
    {
        IEntityFieldCore FieldToSortCore { get; }
        IFieldPersistenceInfo PersistenceInfo { get; }
        SortOperator SortOperatorToUse { get; set; }
    }

    /// <summary>One ORDER BY element.</summary>
    [Serializable]
    public class SortClause : ISortClause
    {
        public SortClause(IEntityFieldCore field, IFieldPersistenceInfo persistenceInfo, SortOperator operatorToUse)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            FieldToSortCore = field;
            PersistenceInfo = persistenceInfo;
            SortOperatorToUse = operatorToUse;
        }

        public IEntityFieldCore FieldToSortCore { get; private set; }
        public IFieldPersistenceInfo PersistenceInfo { get; private set; }
        public SortOperator SortOperatorToUse { get; set; }
    }

    /// <summary>The ORDER BY list.</summary>
    public interface ISortExpression : IEnumerable<ISortClause>
    {
        int Count { get; }
        ISortClause this[int index] { get; }
        int Add(ISortClause clause);
    }

    /// <summary>The ORDER BY list.</summary>
    [Serializable]
    public class SortExpression : ISortExpression
    {
        private readonly List<ISortClause> _clauses = new List<ISortClause>();

        public SortExpression()
        {
        }

        public SortExpression(ISortClause clause)
        {
            Add(clause);
        }

        public int Count { get { return _clauses.Count; } }
        public ISortClause this[int index] { get { return _clauses[index]; } }

        public int Add(ISortClause clause)
        {
            if (clause == null)
            {
                throw new ArgumentNullException("clause");
            }
            _clauses.Add(clause);
            return _clauses.Count - 1;
        }

        public IEnumerator<ISortClause> GetEnumerator() { return _clauses.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The GROUP BY list.</summary>
    public interface IGroupByCollection : IEnumerable<IEntityFieldCore>
    {
        /// <summary>
        /// LLBLGen Pro's group-by collection also carries a HavingClause predicate; this stub has
        /// none, so the query builder never writes a HAVING clause.
        /// </summary>
        int Count { get; }
        int Add(IEntityFieldCore field);
    }

    /// <summary>The GROUP BY list.</summary>
    [Serializable]
    public class GroupByCollection : IGroupByCollection
    {
        private readonly List<IEntityFieldCore> _fields = new List<IEntityFieldCore>();

        public int Count { get { return _fields.Count; } }

        public int Add(IEntityFieldCore field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            _fields.Add(field);
            return _fields.Count - 1;
        }

        public IEnumerator<IEntityFieldCore> GetEnumerator() { return _fields.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
