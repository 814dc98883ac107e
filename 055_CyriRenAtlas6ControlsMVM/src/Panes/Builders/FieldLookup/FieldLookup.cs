/*
 * A lookup rule that applies to every field: it queries the context's entity for that one field
 * alone and returns the table that the context builds from the result.
 */
using CyriRen.Atlas6.Common.PCL.Query;
using System.Collections.Generic;
using System.Data;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup
{
    public class FieldLookup : ILookupRule
    {
        public bool IsApply(FieldLookupViewModel context)
        {
            return true;
        }

        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var atlas = context.Atlas;

            var columns = new List <LookupColumn>();
            var entity = context.Entity;
            var entityField = context.EntityField;
            // The single column is the looked-up field itself, by name and label.
            columns.Add(new LookupColumn(entityField.GetName(), entityField.GetLabel()));

            var union = context.CreateQuery(entity, columns);
            var result = atlas.RunUnionQuery(union);
            return context.BuildResult(result, columns);
        }
    }
}
