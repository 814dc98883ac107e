// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: entity fields. A field carries its meta data and
// value; its operators build predicates (==, !=, <, >, <=, >=, % for LIKE) and sort clauses (|).
using System;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>A field with a value, as held by an entity or used in a query.</summary>
    public interface IEntityFieldCore
    {
        string Name { get; }
        string ContainingObjectName { get; }
        Type DataType { get; }
        bool IsPrimaryKey { get; }
        bool IsForeignKey { get; }
        bool IsReadOnly { get; }
        bool IsNullable { get; }
        int FieldIndex { get; }
        int MaxLength { get; }
        int Scale { get; }
        int Precision { get; }
        object CurrentValue { get; }
        object DbValue { get; }
        bool IsChanged { get; set; }
        string Alias { get; set; }
        string ObjectAlias { get; set; }
        AggregateFunction AggregateFunctionToApply { get; set; }
    }

    /// <summary>An adapter entity field.</summary>
    public interface IEntityField2 : IEntityFieldCore
    {
        /// <summary>Sets the alias of the table/entity this field is read from, returns the field itself.</summary>
        EntityField2 SetObjectAlias(string objectAlias);
    }

    /// <summary>An adapter entity field.</summary>
    [Serializable]
    public class EntityField2 : IEntityField2
    {
        private readonly IFieldInfo _fieldInfo;
        private object _currentValue;
        private object _dbValue;
        private string _alias;

        public EntityField2(IFieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException("fieldInfo");
            }
            _fieldInfo = fieldInfo;
        }

        public string Name { get { return _fieldInfo.Name; } }
        public string ContainingObjectName { get { return _fieldInfo.ContainingObjectName; } }
        public Type DataType { get { return _fieldInfo.DataType; } }
        public bool IsPrimaryKey { get { return _fieldInfo.IsPrimaryKey; } }
        public bool IsForeignKey { get { return _fieldInfo.IsForeignKey; } }
        public bool IsReadOnly { get { return _fieldInfo.IsReadOnly; } }
        public bool IsNullable { get { return _fieldInfo.IsNullable; } }
        public int FieldIndex { get { return _fieldInfo.FieldIndex; } }
        public int MaxLength { get { return _fieldInfo.MaxLength; } }
        public int Scale { get { return _fieldInfo.Scale; } }
        public int Precision { get { return _fieldInfo.Precision; } }
        public IFieldInfo FieldInfo { get { return _fieldInfo; } }
        public object CurrentValue { get { return _currentValue; } }
        public object DbValue { get { return _dbValue; } }
        public bool IsChanged { get; set; }

        /// <summary>Name of the column in a select list; the field name when not set.</summary>
        public string Alias
        {
            get { return string.IsNullOrEmpty(_alias) ? Name : _alias; }
            set { _alias = value; }
        }

        public string ObjectAlias { get; set; }
        public AggregateFunction AggregateFunctionToApply { get; set; }

        public EntityField2 SetObjectAlias(string objectAlias)
        {
            ObjectAlias = objectAlias;
            return this;
        }

        /// <summary>Writes the value without any check or change tracking (used when reading rows).</summary>
        internal void ForcedCurrentValueWrite(object value, object dbValue)
        {
            _currentValue = value;
            _dbValue = dbValue;
        }

        internal void SetCurrentValue(object value)
        {
            _currentValue = value;
        }

        /// <summary>Makes the current value the one stored in the database.</summary>
        internal void AcceptChange()
        {
            _dbValue = _currentValue;
            IsChanged = false;
        }

        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return ContainingObjectName + "." + Name; }

        /// <summary>
        /// A null or DBNull value gives a FieldCompareValuePredicate here, which renders IS NULL or
        /// IS NOT NULL; LLBLGen Pro builds a FieldCompareNullPredicate in that case.
        /// </summary>
        public static Predicate operator ==(EntityField2 field, object value) { return Compare(field, ComparisonOperator.Equal, value); }
        public static Predicate operator !=(EntityField2 field, object value) { return Compare(field, ComparisonOperator.NotEqual, value); }
        public static Predicate operator <(EntityField2 field, object value) { return Compare(field, ComparisonOperator.LesserThan, value); }
        public static Predicate operator >(EntityField2 field, object value) { return Compare(field, ComparisonOperator.GreaterThan, value); }
        public static Predicate operator <=(EntityField2 field, object value) { return Compare(field, ComparisonOperator.LessEqual, value); }
        public static Predicate operator >=(EntityField2 field, object value) { return Compare(field, ComparisonOperator.GreaterEqual, value); }
        public static Predicate operator ==(EntityField2 field, EntityField2 other) { return Compare(field, ComparisonOperator.Equal, other); }
        public static Predicate operator !=(EntityField2 field, EntityField2 other) { return Compare(field, ComparisonOperator.NotEqual, other); }

        /// <summary>LIKE predicate: field % "pattern%".</summary>
        public static Predicate operator %(EntityField2 field, object pattern)
        {
            return new FieldLikePredicate(field, null, pattern == null ? null : pattern.ToString());
        }

        /// <summary>Sort clause: field | SortOperator.Ascending.</summary>
        public static SortClause operator |(EntityField2 field, SortOperator sortOperator)
        {
            return new SortClause(field, null, sortOperator);
        }

        private static Predicate Compare(EntityField2 field, ComparisonOperator op, object value)
        {
            var otherField = value as IEntityFieldCore;
            if (otherField != null)
            {
                return new FieldCompareExpressionPredicate(field, op, otherField);
            }
            return new FieldCompareValuePredicate(field, null, op, value);
        }
    }
}
