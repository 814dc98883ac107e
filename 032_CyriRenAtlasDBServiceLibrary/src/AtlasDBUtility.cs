/*
 * Builds pieces of LLBLGen Pro queries from the Atlas AOT and query definitions: table names from
 * entity type names, SQL aggregates, range filters and typed join conditions.
 * AddFilterPredicateExpression turns each range field's comma-separated value into OR'ed
 * predicates and ANDs each field's group into the bucket. Each literal is converted through
 * ConvertToObjectValue, which picks a CLR type from the field's Type attribute and resolves enum
 * names through the two enum dictionaries. ConstructJoinPredicateWithValueType applies the same
 * conversion, minus enums, to build one equality predicate. The class holds no state, so the
 * methods can be called in any order.
 */
namespace CyriRen.Atlas.DBServiceLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyriRen.Atlas.DBGeneratedCode;
    using CyriRen.Atlas.DBGeneratedCode.EntityClasses;
    using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
    using CyriRen.Atlas40.AtlasCommon;
    using CyriRen.Atlas40.AtlasCommon.AxType;
    using CyriRen.Atlas40.AtlasCommon.Type;
    using SD.LLBLGen.Pro.ORMSupportClasses;

    /// <summary>
    /// Atlas DB utility functions
    /// </summary>
    internal static class AtlasDBUtility
    {
        /// <summary>
        /// Converts the entity type to table name.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <returns>Name of the table</returns>
        internal static string ConvertToTableName(string entityType)
        {
            // Drops the last six characters, so "CustTableEntity" becomes "CustTable". A name
            // shorter than six characters makes Remove throw ArgumentOutOfRangeException.
            return entityType.Remove(entityType.Length - 6);
        }

        /// <summary>
        /// The SQL aggregate of an output field's aggregation (Sum, Average, Count, Min, Max); None
        /// for a field that is grouped by.
        /// </summary>
        internal static AggregateFunction ConvertToAggregateFunction(Aggregation aggregation)
        {
            switch (aggregation)
            {
                case Aggregation.Sum:
                    return AggregateFunction.Sum;
                case Aggregation.Average:
                    return AggregateFunction.Avg;
                case Aggregation.Count:
                    return AggregateFunction.Count;
                case Aggregation.Min:
                    return AggregateFunction.Min;
                case Aggregation.Max:
                    return AggregateFunction.Max;
                // Any value not listed above, not just a grouped field, also maps to None.
                default:
                    return AggregateFunction.None;
            }
        }

        /// <summary>
        /// Add filter expression for query.
        /// </summary>
        /// <param name="dataSource">Data source</param>
        /// <param name="filter">Query filter</param>
        /// <param name="entity">Table entity</param>
        /// <param name="entityAlias">Entity alias</param>
        /// <param name="table">AOT definition of table</param>
        /// <param name="enums">Enum definitions by id</param>
        /// <param name="enumNameToId">Enum ids by name</param>
        internal static void AddFilterPredicateExpression(DataSource dataSource, RelationPredicateBucket filter, IEntity2 entity, string entityAlias, Aot table, Dictionary<int, Aot> enums, Dictionary<string, int> enumNameToId)
        {
            IPredicateExpression fieldFilter;
            
            // Predicates within one field are joined with OR, and groups from different fields
            // with AND. For example, "A, B" on X and "C" on Y gives (X = A OR X = B) AND (Y = C).
            foreach (Field field in dataSource.RangeFields.Values)
            {
                fieldFilter = new PredicateExpression();
                // There is no escaping, so a literal can never contain a comma. Items are trimmed
                // before they are matched.
                string[] ranges = field.Value.ToString().Split(new [] { ',' });
                // The alias is set before the predicates are built, so every comparison refers to
                // the aliased table.
                entity.Fields[field.Name].SetObjectAlias(entityAlias);
                foreach (string range in ranges.Select(s => s.Trim()))
                {
                    EntityField2 entityField = (EntityField2)entity.Fields[field.Name];
                    // The order of these tests decides the outcome. "!*a" is treated as a LIKE
                    // pattern "!%a", and "!1..5" as an exclusion of "1..5". Wildcard text goes to
                    // LIKE unconverted.
                    if (range.Contains("*"))
                    { // Wildcard
                        fieldFilter.AddWithOr(entityField % range.Replace("*", "%"));
                    }
                    else if (range.StartsWith("!"))
                    { // Exclusive
                        // Every "!" is removed, not only the leading one, and the value is
                        // converted through the field type.
                        fieldFilter.AddWithOr(entityField != ConvertToObjectValue(table, field, range.Replace("!", string.Empty), enums, enumNameToId));
                    }
                    else if (range.Contains(".."))
                    { // Interval
                        // Replace removes every "..", so "..1500" leaves "1500" and matches values
                        // less than or equal to it.
                        if (range.StartsWith(".."))
                        { // e.g. ..1500
                            fieldFilter.AddWithOr(entityField <= ConvertToObjectValue(table, field, range.Replace("..", string.Empty), enums, enumNameToId));
                        }
                        else if (range.EndsWith(".."))
                        { // e.g. 1000..
                            fieldFilter.AddWithOr(entityField >= ConvertToObjectValue(table, field, range.Replace("..", string.Empty), enums, enumNameToId));
                        }
                        else
                        {
                            // "1000..1500" splits into "1000" and "1500" for an inclusive BETWEEN.
                            // In "1..2..3" only the first two parts are used.
                            string[] interval = range.Split(new[] { ".." }, StringSplitOptions.None);
                            fieldFilter.AddWithOr(new FieldBetweenPredicate(entity.Fields[field.Name], null, ConvertToObjectValue(table, field, interval[0], enums, enumNameToId), ConvertToObjectValue(table, field, interval[1], enums, enumNameToId)));
                        }
                    }
                    else
                    { // Normal
                        fieldFilter.AddWithOr(entityField == ConvertToObjectValue(table, field, range, enums, enumNameToId));
                    }
                }

                // Each field's OR group is added even if the field's value produced only one item.
                filter.PredicateExpression.AddWithAnd(fieldFilter);
            }
        }

        private static object ConvertToObjectValue(Aot table, Field field, string strValue, Dictionary<int, Aot> enums, Dictionary<string, int> enumNameToId)
        {
            object result;
            // Integer, DateTime and Real are parsed with the current culture. Text that doesn't
            // parse throws FormatException.
            switch (field.Attributes["Type"])
            {
                case "Integer":
                    result = int.Parse(strValue);
                    break;
                case "DateTime":
                    result = DateTime.Parse(strValue);
                    break;
                case "Real":
                    result = double.Parse(strValue);
                    break;
                case "Enum":
                    int enumValue;
                    // The enum type name comes from the table's own AOT definition of the field,
                    // not from the range field.
                    string enumName = table.Fields[field.Name].Attributes["EnumType"];
                    // An enum element name is looked up through its EnumValue attribute. An enum
                    // name missing from either dictionary throws KeyNotFoundException.
                    if (enums[enumNameToId[enumName]].Fields.ContainsKey(strValue))
                    {
                        enumValue = int.Parse(enums[enumNameToId[enumName]].Fields[strValue].Attributes["EnumValue"]);
                    }
                    else
                    {
                        // Any other text is read as a number. If that fails, enumValue stays 0, so
                        // an unknown name compares against 0.
                        int.TryParse(strValue, out enumValue);
                    }

                    result = enumValue;
                    break;
                default:
                    // Any other type keeps the raw string.
                    result = strValue;
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Constructs the join predicate with value type.
        /// </summary>
        /// <param name="field">Entity field</param>
        /// <param name="fieldType">Field type</param>
        /// <param name="value">String representation of the desired value</param>
        /// <returns>Join condition predicate</returns>
        internal static IPredicate ConstructJoinPredicateWithValueType(EntityField2 field, string fieldType, string value)
        {
            object valueForPredicate;
            // These conversions match ConvertToObjectValue, but there is no Enum case, so enum
            // values are compared as strings.
            switch (fieldType)
            {
                case "Integer":
                    valueForPredicate = int.Parse(value);
                    break;
                case "DateTime":
                    valueForPredicate = DateTime.Parse(value);
                    break;
                case "Real":
                    valueForPredicate = double.Parse(value);
                    break;
                default:
                    valueForPredicate = value;
                    break;
            }

            // The LLBLGen == operator between a field and a value builds an equality predicate,
            // not a boolean.
            return field == valueForPredicate;
        }
    }
}
