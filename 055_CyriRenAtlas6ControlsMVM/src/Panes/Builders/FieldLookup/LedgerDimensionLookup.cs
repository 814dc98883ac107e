/*
 * A lookup rule for fields flagged as ledger or default dimension fields. Instead of querying the
 * field's own entity, it queries the entity named in the field's LookupSource attribute on the
 * same connection. When the field also carries a DimensionFinancialTagCategory attribute, it adds
 * a range field to the query before running it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup
{
    /// <summary>
    /// For Account fields with Ledger Dimension
    /// </summary>
    public class LedgerDimensionLookup : ILookupRule
    {

        public bool IsApply(FieldLookupViewModel context)
        {
            var field = context.EntityField;

            // bool.Parse accepts 'true' or 'false' in any case and throws FormatException for
            // other text, such as '1'. A missing key counts as false.
            var isLedgerDimensionField = (field.Attributes.ContainsKey("IsLedgerDimensionField") &&
                                          bool.Parse(field.Attributes["IsLedgerDimensionField"]));
            
            var isDefaultDimensionField = (field.Attributes.ContainsKey("IsDefaultDimensionField") &&
                                          bool.Parse(field.Attributes["IsDefaultDimensionField"]));

            //hasLookupSource check lookup source is available
            var hasLookupSource = field.Attributes.ContainsKey("LookupSource");
            
            // Both a dimension flag and a LookupSource are required, so RunLookup can read
            // LookupSource without a key check.
            return (isLedgerDimensionField || isDefaultDimensionField) && hasLookupSource;
        }

        /// <summary>
        /// Method will get GL account query specific for attributes on the DimensionAccount Fields
        /// </summary>
        /// <param name="context">Field Lookup View Model</param>
        /// <returns></returns>
        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var connection = context.Connection;
            var atlas = context.Atlas;

            var columns = new List<LookupColumn>();
            var field = context.EntityField;
            var entityName = field.Attributes["LookupSource"];
            Entity entity;
            
            try
            {
                // A failed entity lookup is rethrown with a message naming ledger dimension
                // lookup, with the original kept as the inner exception.
                entity = atlas.EntityByName(connection, entityName);
            }
            catch (Exception e)
            {
                throw new Exception("Lookup on Ledger Dimension field failed: " + e.Message, e);
            }

            // columns starts empty and is handed to GetReturnColumns; the same list then drives
            // both the query and BuildResult.
            context.GetReturnColumns(entity, columns);
            
            var union = context.CreateQuery(entity, columns);
            
            //Get set Field Attributes
            if (field.Attributes.ContainsKey("DimensionFinancialTagCategory"))
            {
                // The range field goes on the primary data source of the first server query. It is
                // built from the attribute value and 'FinancialTagCategory', and stored under its
                // own Key.
                var dataSource = union.PrimaryMasterQuery.ServerQueries.FirstOrDefault().PrimaryDataSource;
                var rangeField = new FieldString(field.Attributes["DimensionFinancialTagCategory"],
                                                 union.PrimaryMasterQuery.ServerQueries.FirstOrDefault().PrimaryDataSource,
                                                 "FinancialTagCategory");
                dataSource.RangeFields.Add(rangeField.Key, rangeField);
            }

            var result = atlas.RunUnionQuery(union);
            return context.BuildResult(result, columns);
        }
    }
}
