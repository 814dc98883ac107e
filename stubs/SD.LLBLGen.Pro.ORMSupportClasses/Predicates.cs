// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: filter predicates. Each predicate renders itself
// as SQL through the adapter's query builder; values always go in as parameters.
using System;
using System.Collections.Generic;
using System.Text;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>A filter element.</summary>
    public interface IPredicate
    {
        /// <summary>When true the predicate is wrapped in NOT ( ).</summary>
        bool Negate { get; set; }

        /// <summary>Renders the predicate as SQL, adding its values as parameters of the builder's command.</summary>
        string ToQueryText(QueryBuilder builder);
    }

    /// <summary>Base of all predicates.</summary>
    [Serializable]
    public abstract class Predicate : IPredicate
    {
        public bool Negate { get; set; }

        public string ToQueryText(QueryBuilder builder)
        {
            string text = ToQueryTextCore(builder);
            if (Negate && !string.IsNullOrEmpty(text))
            {
                return "NOT (" + text + ")";
            }
            return text;
        }

        protected abstract string ToQueryTextCore(QueryBuilder builder);

        internal static string OperatorText(ComparisonOperator op)
        {
            switch (op)
            {
                case ComparisonOperator.Equal: return "=";
                case ComparisonOperator.NotEqual: return "<>";
                case ComparisonOperator.GreaterThan: return ">";
                case ComparisonOperator.GreaterEqual: return ">=";
                case ComparisonOperator.LesserThan: return "<";
                case ComparisonOperator.LessEqual: return "<=";
                default: throw new ArgumentOutOfRangeException("op");
            }
        }
    }

    /// <summary>field op value; a null value gives IS NULL / IS NOT NULL.</summary>
    [Serializable]
    public class FieldCompareValuePredicate : Predicate
    {
        public FieldCompareValuePredicate(IEntityFieldCore field, IFieldPersistenceInfo persistenceInfo, ComparisonOperator comparisonOperator, object value)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            Field = field;
            PersistenceInfo = persistenceInfo;
            Operator = comparisonOperator;
            Value = value;
        }

        public IEntityFieldCore Field { get; private set; }
        public IFieldPersistenceInfo PersistenceInfo { get; private set; }
        public ComparisonOperator Operator { get; private set; }
        public object Value { get; set; }

        protected override string ToQueryTextCore(QueryBuilder builder)
        {
            string column = builder.FieldReference(Field, PersistenceInfo);
            if (Value == null || Value is DBNull)
            {
                switch (Operator)
                {
                    case ComparisonOperator.Equal: return column + " IS NULL";
                    case ComparisonOperator.NotEqual: return column + " IS NOT NULL";
                    default: throw new InvalidOperationException("A null value can only be compared with Equal or NotEqual.");
                }
            }
            return column + " " + OperatorText(Operator) + " " + builder.AddParameter(Value);
        }
    }

    /// <summary>field op field (used for join conditions).</summary>
    [Serializable]
    public class FieldCompareExpressionPredicate : Predicate
    {
        /// <summary>
        /// This stub compares a field only with a second field, unlike LLBLGen Pro, whose
        /// FieldCompareExpressionPredicate compares a field with an IExpression that can hold
        /// fields, values and operators.
        /// </summary>
        public FieldCompareExpressionPredicate(IEntityFieldCore field, ComparisonOperator comparisonOperator, IEntityFieldCore otherField)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            if (otherField == null)
            {
                throw new ArgumentNullException("otherField");
            }
            Field = field;
            Operator = comparisonOperator;
            OtherField = otherField;
        }

        public IEntityFieldCore Field { get; private set; }
        public ComparisonOperator Operator { get; private set; }
        public IEntityFieldCore OtherField { get; private set; }

        protected override string ToQueryTextCore(QueryBuilder builder)
        {
            return builder.FieldReference(Field, null) + " " + OperatorText(Operator) + " " + builder.FieldReference(OtherField, null);
        }
    }

    /// <summary>field LIKE pattern (% and _ as in SQL).</summary>
    [Serializable]
    public class FieldLikePredicate : Predicate
    {
        public FieldLikePredicate(IEntityFieldCore field, IFieldPersistenceInfo persistenceInfo, string pattern)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            Field = field;
            PersistenceInfo = persistenceInfo;
            Pattern = pattern ?? string.Empty;
        }

        public IEntityFieldCore Field { get; private set; }
        public IFieldPersistenceInfo PersistenceInfo { get; private set; }
        public string Pattern { get; private set; }

        protected override string ToQueryTextCore(QueryBuilder builder)
        {
            return builder.FieldReference(Field, PersistenceInfo) + " LIKE " + builder.AddParameter(Pattern);
        }
    }

    /// <summary>field BETWEEN from AND to.</summary>
    [Serializable]
    public class FieldBetweenPredicate : Predicate
    {
        public FieldBetweenPredicate(IEntityFieldCore field, IFieldPersistenceInfo persistenceInfo, object valueBegin, object valueEnd)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            Field = field;
            PersistenceInfo = persistenceInfo;
            ValueBegin = valueBegin;
            ValueEnd = valueEnd;
        }

        public IEntityFieldCore Field { get; private set; }
        public IFieldPersistenceInfo PersistenceInfo { get; private set; }
        public object ValueBegin { get; private set; }
        public object ValueEnd { get; private set; }

        protected override string ToQueryTextCore(QueryBuilder builder)
        {
            return builder.FieldReference(Field, PersistenceInfo) + " BETWEEN " + builder.AddParameter(ValueBegin) + " AND " + builder.AddParameter(ValueEnd);
        }
    }

    /// <summary>Predicates joined with AND / OR.</summary>
    public interface IPredicateExpression : IPredicate
    {
        int Count { get; }
        IPredicateExpression Add(IPredicate predicateToAdd);
        IPredicateExpression AddWithAnd(IPredicate predicateToAdd);
        IPredicateExpression AddWithOr(IPredicate predicateToAdd);
        void Clear();
    }

    /// <summary>Predicates joined with AND / OR, rendered in parentheses.</summary>
    [Serializable]
    public class PredicateExpression : Predicate, IPredicateExpression
    {
        private readonly List<KeyValuePair<string, IPredicate>> _elements = new List<KeyValuePair<string, IPredicate>>();

        public PredicateExpression()
        {
        }

        public PredicateExpression(IPredicate predicate)
        {
            Add(predicate);
        }

        public int Count { get { return _elements.Count; } }

        public IPredicateExpression Add(IPredicate predicateToAdd)
        {
            return AddWithAnd(predicateToAdd);
        }

        public IPredicateExpression AddWithAnd(IPredicate predicateToAdd)
        {
            return AddElement("AND", predicateToAdd);
        }

        public IPredicateExpression AddWithOr(IPredicate predicateToAdd)
        {
            return AddElement("OR", predicateToAdd);
        }

        public void Clear()
        {
            _elements.Clear();
        }

        private IPredicateExpression AddElement(string op, IPredicate predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicateToAdd");
            }
            _elements.Add(new KeyValuePair<string, IPredicate>(op, predicate));
            return this;
        }

        protected override string ToQueryTextCore(QueryBuilder builder)
        {
            var text = new StringBuilder();
            foreach (KeyValuePair<string, IPredicate> element in _elements)
            {
                string elementText = element.Value.ToQueryText(builder);
                if (string.IsNullOrEmpty(elementText))
                {
                    // an empty nested expression filters nothing
                    continue;
                }
                if (text.Length > 0)
                {
                    text.Append(' ').Append(element.Key).Append(' ');
                }
                text.Append(elementText);
            }
            return text.Length == 0 ? string.Empty : "(" + text + ")";
        }
    }

    /// <summary>A filter together with the relations (joins) it needs.</summary>
    public interface IRelationPredicateBucket
    {
        IPredicateExpression PredicateExpression { get; }
        IRelationCollection Relations { get; }
    }

    /// <summary>A filter together with the relations (joins) it needs.</summary>
    [Serializable]
    public class RelationPredicateBucket : IRelationPredicateBucket
    {
        private readonly PredicateExpression _predicateExpression = new PredicateExpression();
        private readonly RelationCollection _relations = new RelationCollection();

        public RelationPredicateBucket()
        {
        }

        public RelationPredicateBucket(IPredicate filter)
        {
            _predicateExpression.Add(filter);
        }

        public IPredicateExpression PredicateExpression { get { return _predicateExpression; } }
        public IRelationCollection Relations { get { return _relations; } }
    }
}
