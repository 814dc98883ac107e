/*
 * Reads and writes the company filter of a server query, which is kept as a range field named
 * dataAreaId on the primary data source. Reading scans the query's range fields for that name.
 * Writing creates, updates or removes that filter, and an empty company means no filter at all.
 */
using System;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    public static class CompanyOperationsAx7
    {
        public static FieldString GetDataAreaIdFilter(IServerQuery serverQuery)
        {
            // Returns null when no range field has that name, and GetDataAreaId turns that into an
            // empty string.
            return serverQuery.GetRangeFields().FirstOrDefault(filter => IsDataAreaId(filter));
        }

        public static bool IsDataAreaId(Field field)
        {
            return IsDataAreaId(field.Name);
        }

        public static bool IsDataAreaId(string fieldName)
        {
            // The match is ordinal and ignores case, so "DATAAREAID" counts; a null name gives
            // false.
            return "dataAreaId".Equals(fieldName, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetDataAreaId(this IServerQuery query)
        {
            var dataAreaIdFilter = GetDataAreaIdFilter(query);
            string currentCompany = string.Empty;
            if (dataAreaIdFilter != null)
                currentCompany = dataAreaIdFilter.GetCriteria();
            return currentCompany ?? string.Empty;
        }

        public static void SetDataAreaId(IServerQuery query, string currentCompany)
        {
            if (query.PrimaryDataSource == null)
            {
                throw new NullReferenceException("Cannot set DataAreaId: DataSource is null");
            }

            FieldString dataAreaIdFilter = new FieldString(query.PrimaryDataSource, "dataAreaId", currentCompany);
            if (query.PrimaryDataSource.RangeFields.ContainsKey(dataAreaIdFilter.Key))
            {
                // An existing FieldString under the same key is reused so its other attributes
                // survive; any other type stored there is replaced by the new filter.
                dataAreaIdFilter = query.PrimaryDataSource.RangeFields[dataAreaIdFilter.Key] as FieldString ?? dataAreaIdFilter;
            }

            // This runs in both branches, so a reused filter never keeps its RefersTo link.
            dataAreaIdFilter.Attributes.Remove("RefersTo");

            //removing the filter if there is no company selected
            if (!string.IsNullOrEmpty(currentCompany))
            {
                dataAreaIdFilter.Value = currentCompany;
                query.PrimaryDataSource.RangeFields[dataAreaIdFilter.Key] = dataAreaIdFilter;
            }
            else
            {
                query.PrimaryDataSource.RangeFields.Remove(dataAreaIdFilter.Key);
            }
        }
    }
}
