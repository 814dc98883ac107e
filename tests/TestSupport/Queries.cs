/*
 * Builds query output fields on a data source and reads a query result back as rows. Output
 * registers each field in the source's OutputFields under its key, and Rows later uses those same
 * keys to pull column values from the result.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

namespace TestSupport
{
    public static class Queries
    {
        public static FieldOutputField Output(DataSource dataSource, string name, string type, SortOrder sortOrder = SortOrder.None, Aggregation aggregation = Aggregation.None)
        {
            var field = FieldOutputField.Create(name, aggregation, false, type, dataSource);
            field.SortOrder = sortOrder;
            dataSource.OutputFields.Add(field.Key, field);
            return field;
        }

        public static List<object[]> Rows(IQueryResult result, params FieldOutputField[] fields)
        {
            var rows = new List<object[]>();
            // The reader is initialised before the loop, and each row becomes an array in the
            // order the fields were passed.
            result.InitReader();
            while (result.Read())
            {
                rows.Add(Array.ConvertAll(fields, f => result.GetValue(f.Key)));
            }
            return rows;
        }
    }
}
