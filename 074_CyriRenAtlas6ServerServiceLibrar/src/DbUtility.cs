using System;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas6.ServerServiceLibrary.DB
{
    /// <summary>
    /// Helpers of the DB service: generated entity names, range filters and join values.
    /// </summary>
    internal static class DbUtility
    {
        /// <summary>
        /// Strips the "Entity" suffix of a generated entity type name, so "CusttableEntity" gives
        /// "Custtable".
        /// </summary>
        internal static string ConvertToTableName(string entityType)
        {
            return entityType.Remove(entityType.Length - 6);
        }

        /// <summary>
        /// SQL Server takes a Windows account (a logon with a domain) through integrated security,
        /// under the user's own identity; any other logon is a database login whose name and password
        /// go into the connection string.
        /// </summary>
        internal static bool RequireImpersonation(ServerSession session, DataPlatform dataPlatform)
        {
            return dataPlatform == DataPlatform.MsSql && !string.IsNullOrEmpty(session.Domain);
        }

        /// <summary>
        /// ANDs one group per range field onto the filter; a group ORs the comma separated ranges
        /// of its field: "a*" (like), "!a" (not equal), "..b", "a..", "a..b" and "a".
        /// </summary>
        internal static void AddFilterPredicateExpression(DataSource dataSource, RelationPredicateBucket filter, IEntity2 entity, string entityAlias, Common.Metadata.Entity table)
        {
            foreach (Field field in dataSource.RangeFields.Values)
            {
                IPredicateExpression fieldFilter = new PredicateExpression();
                EntityField2 entityField = (EntityField2)entity.Fields[field.Name];
                if (entityAlias != null)
                {
                    entityField = entityField.SetObjectAlias(entityAlias);
                }
                string type = FieldType(table, field);
                foreach (string range in field.Value.ToString().Split(',').Select(s => s.Trim()))
                {
                    if (range.Contains("*"))
                    {
                        fieldFilter.AddWithOr(entityField % range.Replace("*", "%"));
                    }
                    else if (range.StartsWith("!"))
                    {
                        fieldFilter.AddWithOr(entityField != ConvertToObjectValue(type, table, field, range.Substring(1)));
                    }
                    else if (range.StartsWith(".."))
                    {
                        fieldFilter.AddWithOr(entityField <= ConvertToObjectValue(type, table, field, range.Substring(2)));
                    }
                    else if (range.EndsWith(".."))
                    {
                        fieldFilter.AddWithOr(entityField >= ConvertToObjectValue(type, table, field, range.Substring(0, range.Length - 2)));
                    }
                    else if (range.Contains(".."))
                    {
                        string[] interval = range.Split(new[] { ".." }, StringSplitOptions.None);
                        fieldFilter.AddWithOr(new FieldBetweenPredicate(entityField, null, ConvertToObjectValue(type, table, field, interval[0]), ConvertToObjectValue(type, table, field, interval[1])));
                    }
                    else
                    {
                        fieldFilter.AddWithOr(entityField == ConvertToObjectValue(type, table, field, range));
                    }
                }
                filter.PredicateExpression.AddWithAnd(fieldFilter);
            }
        }

        /// <summary>The field's type as the metadata describes it, else as the query field carries it.</summary>
        private static string FieldType(Common.Metadata.Entity table, Field field)
        {
            string type;
            if (table != null && table.Fields.ContainsKey(field.Name) && table.Fields[field.Name].Attributes.TryGetValue("Type", out type))
            {
                return type;
            }
            return field.Attributes.TryGetValue("Type", out type) ? type : null;
        }

        /// <summary>
        /// An enum range may name the element or give its number; other types parse as the metadata
        /// types them and anything else stays text.
        /// </summary>
        private static object ConvertToObjectValue(string type, Common.Metadata.Entity table, Field field, string value)
        {
            if (type == "Enum")
            {
                var enumId = ServerCache.Instance.GetEnumIdBasedOnEnumName(table.Fields[field.Name].Attributes["EnumType"]);
                var enumEntity = enumId == null ? null : ServerCache.Instance.GetEnum(enumId.Value);
                if (enumEntity != null && enumEntity.Fields.ContainsKey(value))
                {
                    return int.Parse(enumEntity.Fields[value].Attributes["EnumValue"]);
                }
                return int.Parse(value);
            }
            return ConvertValue(type, value);
        }

        private static object ConvertValue(string type, string value)
        {
            switch (type)
            {
                case "Integer":
                case "Enum":
                    return int.Parse(value);
                case "Int16":
                    return short.Parse(value);
                case "Int64":
                    return long.Parse(value);
                case "Real":
                    return decimal.Parse(value);
                case "Date":
                case "DateTime":
                    return DateTime.Parse(value);
                case "Guid":
                    return new Guid(value);
                default:
                    return value;
            }
        }

        /// <summary>Join condition of a field with a fixed value, typed as the metadata types the field.</summary>
        internal static IPredicate ConstructJoinPredicateWithValueType(EntityField2 field, string fieldType, string value)
        {
            return field == ConvertValue(fieldType, value);
        }
    }
}
