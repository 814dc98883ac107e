/*
 * Extension helpers for building and reading queries. AsEnumerable streams a query result as row
 * arrays, and a set of helpers read and write the "RefersTo" and "Label" entries in field and
 * connection attribute dictionaries. Fluent builders create tables, fields, filters and
 * connections, and the methods that extend a data source or server query return their target so
 * calls can be chained.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer
{
    public static class QueryExtension
    {
        /// <summary>
        /// Deferred: InitReader runs only when enumeration starts, and again on each new
        /// enumeration. Column names are read once, and each row holds its values in that column
        /// order.
        /// </summary>
        public static IEnumerable<object[]> AsEnumerable(this IQueryResult result)
        {
            result.InitReader();
            var colnames = result.ColumnNames.ToArray();
            while (result.Read()) yield return colnames.Select(result.GetValue).ToArray();
        }

        public static bool HasRefersTo(this FieldString field)
        {
            return field.Attributes.ContainsKey("RefersTo");
        }

        /// <summary>
        /// Returns an empty string rather than null when the attribute is absent or stored as null.
        /// </summary>
        public static string GetRefersTo(this FieldString field)
        {
            string value;
            field.Attributes.TryGetValue("RefersTo", out value);
            return value ?? "";
        }

        public static void SetRefersTo(this FieldString field, string refer)
        {
            field.Attributes["RefersTo"] = refer;
        }

        public static bool HasRefersTo(this IServerQuery query)
        {
            // Returns false when the query has no data connection, instead of failing on the null.
            return query.DataConnection != null && query.DataConnection.Attributes.ContainsKey("RefersTo");
        }

        public static string GetRefersTo(this IServerQuery query)
        {
            var refersTo = "";
            if (query.DataConnection != null)
            {
                query.DataConnection.Attributes.TryGetValue("RefersTo", out refersTo);
            }
            return refersTo ?? "";
        }

        public static string GetLabel(this IField field)
        {
            string label;
            field.Attributes.TryGetValue("Label", out label);
            return label ?? "";
        }

        public static void SetLabel(this FieldString field, string label)
        {
            field.Attributes["Label"] = label;
        }

        /// <summary>
        /// Builds a string field from the criteria, labels it and adds it to RangeFields under the
        /// field's own key, then returns the data source for chaining.
        /// </summary>
        public static DataSource AddFilter(this DataSource dataSource, string name, string label, string criteria)
        {
            var fld = new FieldString(criteria, dataSource, name);
            fld.SetLabel(label);
            dataSource.RangeFields.Add(fld.Key, fld);
            return dataSource;
        }

        public static DataSource AddField(this DataSource dataSource, FieldOutputField field)
        {
            dataSource.OutputFields.Add(field.Key, field);
            return dataSource;
        }

        /// <summary>
        /// Maps the CLR type to the field's data type through TypeUtil.DataType.
        /// </summary>
        public static FieldOutputField CreateField(this DataSource dataSource, string name, string label, System.Type type)
        {
            return FieldOutputField.Create(dataSource, name, label, TypeUtil.DataType(type));
        }

        public static DataSource CreateTable(this IServerQuery server, string name, string label, DataSourceType type = DataSourceType.Table)
        {
            return DataSource.Create(type, name, label, -1);
        }

        /// <summary>
        /// Replaces any existing connection with a new one that carries only the given name.
        /// </summary>
        public static IServerQuery SetConnection(this IServerQuery server, string connectionName)
        {
            server.DataConnection = new DataConnection() {Name = connectionName};
            return server;
        }

        public static IServerQuery SetConnection(this IServerQuery server, CyriRen.Atlas6.Common.PCL.ServiceType.Service service)
        {
            server.DataConnection = new DataConnection(service);
            return server;
        }

        /// <summary>
        /// A null filter value gives an empty string; any other value is converted with ToString.
        /// </summary>
        public static string GetCriteria(this FieldString filter)
        {
            return (filter.Value ?? string.Empty).ToString();
        }
    }
}
