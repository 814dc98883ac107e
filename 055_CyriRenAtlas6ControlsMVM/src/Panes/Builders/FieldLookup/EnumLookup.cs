/*
 * Lookup rule for enum fields. It resolves the enum type named in the field's EnumType attribute
 * to an id and reads that enum's elements from the client. It returns a Name/Label table whose
 * first column, the element name, becomes each row's title.
 */
namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup
{
    using System.Data;
    using CyriRen.Atlas6.Common.Extensions;

    public class EnumLookup : ILookupRule
    {
        public bool IsApply(FieldLookupViewModel context)
        {
            var fieldType = context.EntityField.GetFieldType();
            return fieldType.Equals("Enum");
        }

        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var client = context.Atlas.Client;

            // The EnumType attribute is read with the indexer, so a field reporting type Enum must
            // carry that attribute.
            string connection = context.Connection, enumName = context.EntityField.Attributes["EnumType"];
            var enumTypeId = client.EnumNameToId(connection, enumName);

            var indices = client.Enum(connection, enumTypeId);

            DataTable table = new DataTable();
            table.Columns.Add(new DataColumn("Name"));
            table.Columns.Add(new DataColumn("Label"));
            foreach (var field in indices.Fields.Values)
            {
                string name = field.GetName();
                string label = field.GetLabel();

                var row = table.NewRow();
                table.Rows.Add(row);
                row.ItemArray = new object[] { name, label };
            }

            return table;
        }
    }
}
