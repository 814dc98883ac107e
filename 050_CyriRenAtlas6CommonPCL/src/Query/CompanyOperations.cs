/*
 * Handles the DataAreaId field of a query's primary data source apart from other fields. The
 * helpers find, read, set and clear its range filter, leave it out of filter and output lists,
 * pull its value from uploaded results, and make sure an upload template has a DataAreaId column
 * first. Filters and upload columns are matched by name, case-insensitively under the current
 * culture, while uploaded result columns are matched by the exact key from Field.CreateFieldKey.
 * SetDataAreaId and GetOrAddDataAreaUploadColumn change the data source's collections in place;
 * the other helpers only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    public static class CompanyOperations
    {
        /// <summary>
        /// Creates a DataAreaId filter with an empty value.
        /// </summary>
        public static FieldString CreateDataAreaIdFilter(this IServerQuery query)
        {
            // Returns an existing DataAreaId filter when one is found; a newly built filter is not
            // added to the data source.
            return GetDataAreaIdFilter(query) ?? new FieldString(query.PrimaryDataSource, "DataAreaId", String.Empty);
        }

        public static FieldString GetDataAreaIdFilter(IServerQuery serverQuery)
        {
            return serverQuery.GetRangeFields().FirstOrDefault((FieldString filter) => IsDataAreaId(filter.Name));
        }

        public static bool IsDataAreaId(string fieldName)
        {
            return "DataAreaId".Equals(fieldName, StringComparison.CurrentCultureIgnoreCase);
        }

        public static string GetDataAreaId(IServerQuery query)
        {
            FieldString field = GetDataAreaIdFilter(query);
            string dataArea = string.Empty;
            if (field != null)
            {
                // Empty when no filter exists or its value is null; otherwise the value's
                // ToString().
                dataArea = field.Value == null ? string.Empty : field.Value.ToString();
            }
            return dataArea ?? string.Empty;
        }

        public static void SetDataAreaId(IServerQuery query, string dataAreaId)
        {
            if (query.PrimaryDataSource == null)
            {
                throw new NullReferenceException("Cannot set DataAreaId: DataSource is null");
            }
            // Built first mainly to compute the key. An existing range field under that key is
            // reused, falling back to the new one if the stored entry is not a FieldString.
            var field = new FieldString(query.PrimaryDataSource, "DataAreaId", dataAreaId);
            if (query.PrimaryDataSource.RangeFields.ContainsKey(field.Key))
            {
                field = query.PrimaryDataSource.RangeFields[field.Key] as FieldString ?? field;
            }
            // The RefersTo attribute is dropped whether the value is being set or cleared.
            field.Attributes.Remove("RefersTo");
            // A non-empty id stores the filter under its key; a null or empty id removes any
            // DataAreaId filter instead.
            if (!string.IsNullOrEmpty(dataAreaId))
            {
                field.Value = dataAreaId;
                query.PrimaryDataSource.RangeFields[field.Key] = field;
            }
            else
            {
                query.PrimaryDataSource.RangeFields.Remove(field.Key);
            }
        }

        public static IEnumerable<FieldString> GetFiltersExceptDataAreaId(IServerQuery query)
        {
            return query.GetRangeFields().Where((FieldString filter) => !IsDataAreaId(filter.Name));
        }

        public static IEnumerable<FieldString> GetFiltersExceptDataAreaId(DataSource ds)
        {
            // Only a data source without a parent field data source key has its DataAreaId filter
            // excluded; other data sources return all their string filters.
            if (string.IsNullOrEmpty(ds.ParentFieldDataSourceKey))
            {
                return ds.RangeFields.Values.OfType<FieldString>().Where((filter) => !IsDataAreaId(filter.Name));
            }

            return ds.RangeFields.Values.OfType<FieldString>();
        }

        /// <summary>
        /// Same rule as the filter overload: output fields are filtered only on a data source
        /// without a parent field data source key.
        /// </summary>
        public static IEnumerable<FieldOutputField> GetOutputFieldsExceptDataAreaId(DataSource ds)
        {
            if (string.IsNullOrEmpty(ds.ParentFieldDataSourceKey))
            {
                return ds.OutputFields.Values.Where((filter) => !IsDataAreaId(filter.Name));
            }
            return ds.OutputFields.Values;
        }
        /// <summary>
        /// This method returns an empty string if the DataArea id is not in the uploaded result records.
        /// </summary>
        public static string GetDataAreaIdFromUploadData(IQueryResult data)
        {
            // The key is built from the primary data source, so a DataAreaId column from another
            // data source is not matched.
            string dataAreaIdKey = Field.CreateFieldKey("DataAreaId", data.ServerQuery.PrimaryDataSource);
            if (data.Count() > 0)
            {
                data.InitReader();
                // Only the first record is examined, and the key comparison is exact and
                // case-sensitive; a null cell yields an empty string.
                if (data.Read())
                {
                    foreach (string key in data.ColumnNames)
                    {
                        if (key.Equals(dataAreaIdKey))
                        {
                            return (data.GetValue(key) ?? string.Empty).ToString();
                        }                        
                    }
                }
            }
            return string.Empty;
        }

        public static IEnumerable<string> GetUploadColumnsWithoutDataAreaId(IQueryResult data)
        {
            string dataAreaIdKey = Field.CreateFieldKey("DataAreaId", data.ServerQuery.PrimaryDataSource);
            return data.ColumnNames.Where(key => !key.Equals(dataAreaIdKey));
        }

        public static void ClearFiltersExceptDataAreaId(DataSource dataSource)
        {
            // ToList takes a snapshot, so entries can be removed from RangeFields inside the loop
            // without changing the sequence being enumerated.
            foreach (var field in dataSource.RangeFields.Values.Where(f => !IsDataAreaId(f.Name)).ToList())
            {
                dataSource.RangeFields.Remove(field.Key);
            }
        }
        
        /// <summary>
        /// returns a field and if the DataSource.RangeFields already contains a DataAreaId filter returns that one instead.
        /// </summary>
        public static FieldString GetOrCreateDataAreaIdFilter(this IServerQuery query)
        {
            // CreateDataAreaIdFilter already returns any filter found by name. The key lookup then
            // prefers the entry that the primary data source stores under that key, cast to
            // FieldString. The result is not added to the data source.
            FieldString field = CreateDataAreaIdFilter(query);
            DataSource ds = query.PrimaryDataSource;
            if (ds.RangeFields.ContainsKey(field.Key))
            {
                field = (FieldString) ds.RangeFields[field.Key];
            }
            return field;
        }


        /// <summary>
        /// Creates a DataAreaId output field for the primary data source of the input query
        /// </summary>
        private static FieldOutputField CreateDataAreaOutputField(IServerQuery query)
        {
            return FieldOutputField.Create(query.PrimaryDataSource, "DataAreaId", "DataAreaId", "String");
        }
        /// <summary>
        /// Looks into an UploadTemplate and first instant of upload column where 'IsDataAreaId()'
        /// If no instants is found, GetOrAddDataAreaUploadColumn will add a new UploadColumn
        /// to the input UploadTemplate.Upload.Columns collection as the first column
        /// </summary>
        public static UploadColumn GetOrAddDataAreaUploadColumn(this UploadTemplate template)
        {
            UploadColumn col =
                template.Columns.FirstOrDefault(col1 => IsDataAreaId(col1.Field.Name));
            if (col == null)
            {
                FieldOutputField field = CreateDataAreaOutputField(template.Query);
                DataSource ds = template.Query.PrimaryDataSource;
                System.Collections.Generic.Dictionary<string, FieldOutputField> cols = ds.OutputFields;
                // An existing output field with the same key is reused and taken out of the old
                // dictionary, so the copy loop below does not set it again.
                if (cols.ContainsKey(field.Key))
                {
                    field = cols[field.Key];
                    cols.Remove(field.Key);
                }

                // Rebuild the collection so that the field is added as the first column
                ds.OutputFields = new Dictionary<string, FieldOutputField>();
                // A fresh dictionary gets this field first and then the rest in their previous
                // enumeration order; this relies on a new dictionary enumerating in insertion
                // order.
                ds.OutputFields[field.Key] = field;
                
                foreach(var item in cols)
                {
                    ds.OutputFields[item.Key] = item.Value;
                }

                col = new UploadColumn(field, -1);
                // Inserted at position 0, so the DataAreaId column leads the template's columns.
                template.Columns.Insert(0, col);
            }
            return col;
        }
    }
}
