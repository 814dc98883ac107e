/*
 * Lookup rule for fields that the client maps to a main table. It queries that table for the
 * columns GetReturnColumns picks. When the field has an extended data type, each relation of that
 * type carrying a fixed Value for the queried table becomes a range, so only matching rows come
 * back. For array types longer than one element, the relations come from the element named inside
 * the field name's brackets.
 */
namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;
    using CyriRen.Atlas6.Common.Metadata;
    using CyriRen.Atlas6.Common.PCL.Query;

    public class MainTableLookup : ILookupRule
    {
        public bool IsApply(FieldLookupViewModel context)
        {
            // The main table is fetched here and fetched again in RunLookup.
            var mainTable = context.Atlas.Client.MainTable(context.Connection, context.TableName, context.FieldName);
            return mainTable != null;
        }

        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var connection = context.Connection;
            var client = context.Atlas.Client;
            var atlas = context.Atlas;
            List<LookupColumn> columns = new List<LookupColumn>();
            var fieldName = context.FieldName;
            var mainTable = client.MainTable(connection, context.TableName, context.FieldName);

            context.GetReturnColumns(mainTable, columns);

            var query = context.CreateQuery(mainTable, columns);

            string typeName;
            if (context.EntityField.Attributes.TryGetValue("ExtendedDataType", out typeName))
            {
                var queryDS = query.PrimaryMasterQuery.ServerQueries.First().PrimaryDataSource;

                var typeId = client.TypeNameToId(connection, typeName);
                var edt = client.ExtendedDataType(connection, typeId);

                List<EntityRelation> relations = null;

                string arrayLength;
                int length;
                // The ArrayLength attribute must parse as an integer greater than 1 for the
                // element-specific relations to be used; otherwise the type's own relations apply.
                if (edt.Attributes.TryGetValue("ArrayLength", out arrayLength) && int.TryParse(arrayLength, out length) && length > 1)
                {
                    // Takes the text inside the first brackets. For example, Dimension[Department]
                    // gives Department, and a name without brackets gives an empty string.
                    string path = Regex.Match(fieldName, @"(?:[^\[\]]*)\[([\w\d]*)\]").Groups[1].Value;
                    relations = edt.Fields[path].Relations;
                }
                else
                {
                    relations = edt.Relations;
                }

                foreach (var relation in relations)
                {
                    string relatedField = relation.Attributes["RelatedField"];
                    string tableName = relation.Attributes["Table"];
                    // Relations with no Value, or ones aimed at a table other than the queried
                    // data source, add no range.
                    if (relation.Attributes.ContainsKey("Value") && queryDS.Name.Equals(tableName))
                    {
                        FieldString var = new FieldString(relation.Attributes["Value"], queryDS, relatedField);
                        queryDS.RangeFields.Add(var.Key, var);
                    }
                }
            }

            var result = atlas.RunUnionQuery(query);

            return context.BuildResult(result, columns);
        }
    }
}
