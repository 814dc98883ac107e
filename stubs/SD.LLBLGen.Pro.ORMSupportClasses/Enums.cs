// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: the enums the generated code and its callers use.
namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>Operator of a field-value comparison.</summary>
    public enum ComparisonOperator
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterEqual,
        LesserThan,
        LessEqual
    }

    /// <summary>Direction of a sort clause.</summary>
    public enum SortOperator
    {
        Ascending,
        Descending
    }

    /// <summary>Kind of join between the two sides of a relation, seen from the start (left) side.</summary>
    public enum JoinHint
    {
        None,
        Left,
        Right
    }

    /// <summary>Multiplicity of a relation, seen from its start entity.</summary>
    public enum RelationType
    {
        OneToMany,
        ManyToOne
    }

    /// <summary>Aggregate applied to a field in a select list.</summary>
    public enum AggregateFunction
    {
        None,
        Count,
        CountAll,
        Sum,
        Avg,
        Max,
        Min
    }

    /// <summary>Kind of inheritance hierarchy an entity is in.</summary>
    public enum InheritanceHierarchyType
    {
        None
    }

    /// <summary>How entities write themselves into a serialization stream.</summary>
    public enum SerializationOptimization
    {
        None,
        Fast
    }
}
