/*
 * Turns a query into the query shown when a user drills down into a report, by deciding whether to
 * use a linked snapshot report, merge the query into a default report query, or build an automatic
 * report from the data source's "AutoReport" field group. BuildDrillDownQuery is the entry point:
 * it may first fill in columns for plain select or drill-down queries, then chooses and merges a
 * report layout, and always finishes by dropping managed columns, applying a fallback sort and
 * updating column labels. Schema details come from the client (Aot objects with field attributes
 * such as "Name", "Type", "Label" and "ExtendedDataType"). ResolveEDTQueryFilters is a separate
 * helper that adds a range filter of the form "=edtName" to the first fields whose extended data
 * type matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;


namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public static class DrillDownQueryBuilder
    {
        /// <summary>
        /// The query passed in can be modified in place: column resolution, managed column removal,
        /// sorting and labels all act on it when no list report is built. The defaultQuery argument
        /// is replaced when a linked snapshot report is found or when it is null.
        /// </summary>
        public static Query BuildDrillDownQuery(Query query, Query defaultQuery, bool isCreateListReport, ClientServiceResilientProxy client)
        {
            // Only CustomReport, Detail, ReportSummary and IndicatorReportQuery count as report
            // queries; any other type is treated as raw data that needs a list report around it.
            bool isReportQuery = IsReportQuery(query);

            if (!isReportQuery)
            {
                // A non-report query always gets a list report, whatever the caller asked for, and
                // its output fields are first turned into columns so the merge below has columns
                // to work with.
                isCreateListReport = true;
                ResolveQueryColumns(query);
            }

            // If no list report is built, the same query object goes through the cleanup steps
            // below and is returned.
            Query returnQuery = query;

            if (isCreateListReport)
            {
                bool mergeQueriesNumericOnly = true;

                //for drill down queries we never want to hide non-numeric data fields otherwise we would cause
                //blank reports to be shown in many cases when the query just contains a few non-numeric data fields.
                if (query.QueryType == QueryType.DrillDown)
                {
                    mergeQueriesNumericOnly = false;
                }

                bool isLinkedReport = false;
                //Default query can be populated even when the collection of default reports is empty. It's probably better to 
                //base our decision on the existing of the drill down report name.
                if (query.DefaultDrillDown != null)
                {
                    // The connection is looked up by the query's connection name so the snapshot
                    // is loaded from the same data connection the query uses.
                    DataConnection connection = client.GetDataConnection(query.DataConnection.Name);
                    Query linkedReportQuery = AtlasUserControlIO.GetSnapshotQuery(query.DefaultDrillDown, connection);

                    // A null result means no snapshot could be loaded for the drill-down name; the
                    // code then falls back to the default query or to an automatic report.
                    if (linkedReportQuery != null)
                    {
                        defaultQuery = linkedReportQuery;
                        isLinkedReport = true;
                    }
                }
                if (isLinkedReport)
                {
                    // A linked report is used as it stands: it is cloned and not merged with the
                    // drilled query, so the drilled query's fields and ranges are not carried into
                    // it.
                    returnQuery = ObjectCopier.Clone(defaultQuery);
                }
                else if (defaultQuery != null)
                {
                    returnQuery = MergeQueryOutputColumns(query, defaultQuery, mergeQueriesNumericOnly, client);
                }
                else
                {
                    // With no default report at all, a Detail query built from the primary data
                    // source's "AutoReport" field group becomes the layout the drilled query is
                    // merged into.
                    defaultQuery = CreateAutoReportQuery(query, client);
                    returnQuery = MergeQueryOutputColumns(query, defaultQuery, mergeQueriesNumericOnly, client);
                }
            }
            // Managed columns are removed before the default sort so the fallback sort never lands
            // on a managed column as the first column.
            RemoveManagedColumns(returnQuery);

            SetQueryDefaultSort(returnQuery);

            // Labels are updated last, after every column has been added or removed.
            AtlasQueryHelper.UpdateColumnLabels(returnQuery, client);

            return returnQuery;
        }

        public static bool IsReportQuery(Query query)
        {
            return (query.QueryType == QueryType.CustomReport
                    || query.QueryType == QueryType.Detail
                    || query.QueryType == QueryType.ReportSummary
                    || query.QueryType == QueryType.IndicatorReportQuery);

        }

        /// <summary>
        /// Builds a Detail query that has only the primary data source, with one unaggregated,
        /// unsorted column per field of the Aot's "AutoReport" group. The group is read with an
        /// indexer, so an Aot without that group leads to a dictionary lookup failure rather than
        /// an empty report.
        /// </summary>
        private static Query CreateAutoReportQuery(Query query, ClientServiceResilientProxy client)
        {
            Query defaultQuery = new QueryImpl();
            defaultQuery.QueryType = QueryType.Detail;
            // Attributes are cloned so later edits to the new query do not change the original
            // query's attributes through a shared object.
            defaultQuery.Attributes = ObjectCopier.Clone(query.Attributes);
            defaultQuery.DataConnection = query.DataConnection;

            DataSource source = query.PrimaryDataSource;
            Aot aot = client.AotByName(query.DataConnection.Name, source.Name);

            // A new DataSource is built from the source's type, name, label and id only, so its
            // child data sources, ranges and output fields are not copied over.
            defaultQuery.AddDataSource(new DataSource(source.DataSourceType, source.Name, source.Label, source.Id));

            AxGroup autoReportGroup = aot.Groups["AutoReport"];
            List<Column> columns = new List<Column>();
            foreach (AxField field in autoReportGroup.Fields.Values)
            {
                // The field's name, type and label attributes are read with indexers; a field
                // lacking any of them makes this lookup fail.
                String fieldName = field.Attributes["Name"];
                String fieldType = field.Attributes["Type"];
                String fieldLabel = field.Attributes["Label"];

                FieldOutputField autoReportField = new FieldOutputField(fieldName, Aggregation.None, false,
                    fieldType, fieldLabel, source);

                // Each column is created with 0 as its second constructor argument, and the
                // columns keep the group's enumeration order.
                Column c = new Column(autoReportField, 0);
                columns.Add(c);
            }

            defaultQuery.Columns = columns;

            return defaultQuery;
        }

        //merges data sources, range fields and output fields from source query into target query
        private static Query MergeQueryOutputColumns(Query sourceQuery, Query targetQuery, bool mergeNumericsOnly, ClientServiceResilientProxy client)
        {
            Query returnQuery = ObjectCopier.Clone(targetQuery);
            returnQuery.DataConnection = sourceQuery.DataConnection;

            //add a child data source if we are trying to add fields to a  
            //child outputfield that does not exist on the parent table
            foreach (DataSource source in sourceQuery.DataSources)
            {
                // A source data source is added only when the clone has nothing under its key; it
                // is then also registered as a child of the data source named by
                // ParentFieldDataSourceKey, which must already be present in the clone.
                if (returnQuery.GetDataSource(source.Key) == null)
                {
                    DataSource clonedDataSource = ObjectCopier.Clone(source);
                    returnQuery.AddDataSource(clonedDataSource);
                    DataSource parentDataSource = returnQuery.GetDataSource(clonedDataSource.ParentFieldDataSourceKey);
                    parentDataSource.ChildDataSources[clonedDataSource.Key] = clonedDataSource;
                }
            }

            //We need to reconstruct primary child datasource relationships.

            IDictionary<string, DataSource> lookup = AtlasUserContentControlReportColumnSelection.UpdateNewQueryDataSource(sourceQuery, returnQuery);

            //Incase we are dealing with a custom report query, we need to add the connecting fields
            //from the query's authored fields
            foreach (DataSource source in returnQuery.DataSources)
            {
                // A child data source needs its parent's joining field as an output field; when
                // the parent does not output it and the parent's Aot has that field, an
                // unaggregated output field is added for it.
                if (source.ParentFieldKey != null)
                {
                    // The parent is looked up in the map returned by UpdateNewQueryDataSource,
                    // keyed by ParentFieldDataSourceKey, so that map must contain every parent
                    // data source referenced by a child.
                    DataSource parentDataSource = lookup[source.ParentFieldDataSourceKey];

                    if (!parentDataSource.OutputFields.ContainsKey(source.ParentFieldKey))
                    {
                        Aot newSourceAot = client.AotByName(returnQuery.DataConnection.Name, source.ParentDataSourceName);

                        if (newSourceAot.Fields.ContainsKey(source.ParentFieldName))
                        {
                            //these fields become primary relation fields as well
                            AxField sourceField = newSourceAot.Fields[source.ParentFieldName];

                            FieldOutputField connectionField = new FieldOutputField(sourceField.Attributes["Name"], Aggregation.None, false,
                                sourceField.Attributes["Type"], sourceField.Attributes["Label"], parentDataSource);

                            parentDataSource.OutputFields.Add(connectionField.Key, connectionField);
                        }
                    }
                }
            }

            //bring in the output fields that are not present in the target
            foreach (DataSource o_source in sourceQuery.DataSources)
            {
                // Every source data source has a match in the clone here because missing ones were
                // added in the first loop.
                DataSource source = returnQuery.GetDataSource(o_source.Key);

                foreach (KeyValuePair<string, FieldOutputField> kvp in o_source.OutputFields)
                {
                    // The test reduces to "numeric, or not numeric-only mode". For example, with
                    // mergeNumericsOnly true a numeric field is copied and a text field is
                    // skipped; with false both are copied. Fields the target already has under the
                    // same key are left as they are.
                    if (kvp.Value.isNumeric() || (!kvp.Value.isNumeric() && !mergeNumericsOnly))
                    {
                        string key = kvp.Key;

                        if (!source.OutputFields.ContainsKey(key))
                        {
                            source.OutputFields.Add(key, ObjectCopier.Clone(kvp.Value));
                        }
                    }
                }
            }

            //add range keys
            foreach (FieldString rangeField in sourceQuery.GetRangeFields())
            {
                // Range fields are added by key only when absent, so range values already set in
                // the target query win over those of the source.
                DataSource source = returnQuery.GetDataSource(rangeField.DataSourceKey);
                if (!source.RangeFields.ContainsKey(rangeField.Key))
                {
                    source.RangeFields.Add(rangeField.Key, ObjectCopier.Clone(rangeField));
                }
            }

            //Create a new list of columns, we will order so we ensure columns within the same
            //data source are adjacent
            List<Column> columns = new List<Column>(returnQuery.Columns);
            foreach (Column sourceColumn in sourceQuery.Columns)
            {
                if (sourceColumn.ColumnType != ColumnType.ManagedColumn)
                {  
                    bool hasMatchingColumn = false;
                    Column targetColumn = null;

                    foreach (Column targetChildColumn in columns)
                    {
                        // Columns are matched only by the key of their first field, and managed
                        // columns are skipped on both sides.
                        if (targetChildColumn.ColumnType != ColumnType.ManagedColumn && targetChildColumn.Fields[0].Key.Equals(sourceColumn.Fields[0].Key))
                        {
                            targetColumn = targetChildColumn;
                            hasMatchingColumn = true;
                            break;
                        }
                    }

                    //record this to the query if we don't have a column of this type already
                    //only add numbers by default OR if we are overriding the flag to only show numbers
                    if (!hasMatchingColumn)
                    {
                        // Missing columns follow the same numeric rule as the output fields above,
                        // so a non-numeric column is only added when mergeNumericsOnly is false.
                        if (sourceColumn.Fields[0].isNumeric() || (!sourceColumn.Fields[0].isNumeric() && !mergeNumericsOnly))
                        {
                            //no aggregation override done here
                            columns.Add(sourceColumn);
                        }
                    }
                    else
                    {
                        // For a column both queries share, the drilled query's aggregation
                        // replaces the target's.
                        targetColumn.Aggregation = sourceColumn.Aggregation;
                    }
                }
            }

            returnQuery.Columns = columns;

            // A Detail query shows individual rows, so every output field's aggregation is
            // cleared, including the aggregations merged in above; column aggregations are not
            // changed by this loop.
            if (returnQuery.QueryType == QueryType.Detail)
            {
                foreach (DataSource ds in returnQuery.DataSources)
                {
                    foreach (FieldOutputField field in ds.OutputFields.Values)
                    {
                        field.Aggregation = Aggregation.None;
                    }
                }
            }

            return returnQuery;
        }

        /// <summary>
        /// Only SELECT and DrillDown queries are changed. Labels and types are resolved first, then
        /// each output field with no column for its key gets a new column at the end that keeps the
        /// field's aggregation.
        /// </summary>
        private static void ResolveQueryColumns(Query query)
        {
            if (query.QueryType.Equals(QueryType.SELECT) || query.QueryType.Equals(QueryType.DrillDown))
            {
                ClientHelper.ResolveLabelsAndTypes(query);

                List<Column> columns = new List<Column>(query.Columns);
                foreach (DataSource source in query.DataSources)
                {
                    foreach (FieldOutputField fieldOutput in source.OutputFields.Values)
                    {
                        if (query.ColumnGetByFieldKey(fieldOutput.Key) == null)
                        {
                            Column column = new Column(fieldOutput, 0);
                            column.Aggregation = fieldOutput.Aggregation;
                            columns.Add(column);
                        }
                    }
                }

                query.Columns = columns;
            }
        }

        /// <summary>
        /// Returns true when at least one range filter was set. The search stops at the first data
        /// source where a range or output field has a matching extended data type; only when none
        /// matches does the third pass add filters.
        /// </summary>
        public static bool ResolveEDTQueryFilters(string edtName, Query query, ClientServiceResilientProxy client)
        {
            bool isEDT = false;

            //edt is stored as '=edtname' on the range field
            String edtValue = "=" + edtName;

            foreach (DataSource source in query.DataSources)
            {
                // The Aot comes from AOTCache rather than straight from the client as in the other
                // methods.
                Aot aot = AOTCache.GetAot(client, query.DataConnection.Name, source.Name);

                foreach (FieldString rangeField in source.RangeFields.Values)
                {
                    AxField field;
                    if (aot.Fields.TryGetValue(rangeField.Name, out field))
                    {
                        string edt;
                        if (field.Attributes.TryGetValue("ExtendedDataType", out edt) && edt.Equals(edtName))
                        {
                            //schedule field being a range field means it is our range field
                            Field f;
                            // When a new range field is created, the data source's join mode
                            // becomes Inner, so rows without a matching related record are left
                            // out.
                            if (!source.RangeFields.TryGetValue(rangeField.Key, out f))
                            {
                                f = new FieldString(null, source, rangeField.Name);
                                source.RangeFields[rangeField.Key] = f;
                                source.JoinMode = DataSourceJoinMode.Inner;
                            }
                            f.Value = edtValue;
                            f.Attributes["RefersTo"] = edtValue;
                            isEDT = true;
                            break;
                        }
                    }
                }

                // Output fields are checked only when no range field of this data source matched.
                if (!isEDT)
                {
                    foreach (FieldOutputField outputField in source.OutputFields.Values)
                    {
                        AxField field;
                        if (aot.Fields.TryGetValue(outputField.Name, out field))
                        {
                            string edt;
                            if (field.Attributes.TryGetValue("ExtendedDataType", out edt) && edt.Equals(edtName))
                            {
                                //primary key field being an output field, means it is our range field
                                Field f;
                                // The range is stored under the output field's key, so a later
                                // search finds it as an existing range field.
                                if (!source.RangeFields.TryGetValue(outputField.Key, out f))
                                {
                                    f = new FieldString(null, source, outputField.Name);
                                    source.RangeFields[outputField.Key] = f;
                                    source.JoinMode = DataSourceJoinMode.Inner;
                                }
                                f.Value = edtValue;
                                f.Attributes["RefersTo"] = edtValue;
                                isEDT = true;
                                break;
                            }
                        }
                    }
                }

                if (isEDT)
                {
                    break;
                }
            }

            // This fallback has no break: it adds a range field for every Aot field with a
            // matching extended data type, in every data source, and sets each such data source to
            // an Inner join.
            if (!isEDT)
            {
                foreach (DataSource source in query.DataSources)
                {
                    Aot aot = AOTCache.GetAot(client, query.DataConnection.Name, source.Name);

                    foreach (AxField axField in aot.Fields.Values)
                    {
                        string edt;
                        if (axField.Attributes.TryGetValue("ExtendedDataType", out edt) && edt.Equals(edtName))
                        {
                            String outputFieldName = axField.Attributes["Name"];
                            FieldString f = new FieldString(null, source, outputFieldName);

                            source.RangeFields[f.Key] = f;
                            source.JoinMode = DataSourceJoinMode.Inner;
                            f.Value = edtValue;
                            f.Attributes["RefersTo"] = edtValue;
                            isEDT = true;
                        }
                    }
                }
            }

            return isEDT;
        }

        /// <summary>
        /// Leaves sorting alone if any output field has an order other than None; otherwise the
        /// first column's first field is sorted ascending.
        /// </summary>
        public static void SetQueryDefaultSort(Query query)
        {
            bool hasPreSortedFields = false;
            foreach (DataSource source in query.DataSources)
            {
                foreach (FieldOutputField outputField in source.OutputFields.Values)
                {
                    //if we find a field with asc/desc on it we'll leave the settings alone
                    hasPreSortedFields = !(outputField.SortOrder == SortOrder.None);
                    if (hasPreSortedFields)
                    {
                        break;
                    }
                }
                if (hasPreSortedFields)
                {
                    break;
                }
            }

            if (!hasPreSortedFields)
            {
                //This is a catch all for sort issue where no sort specified on any field resulting in totals showing up 
                //at the start of the list, instead of the end of the list
                if (query.Columns.Count > 0)
                {
                    // For example, with first column "Name" and no sorted fields, both the
                    // column's field and the matching output field in its data source are set to
                    // Asc.
                    Column c = query.Columns.First();

                    if (c != null)
                    {
                        string fieldKey = c.Fields[0].Key;
                        // The output field is looked up by the column's field key in the data
                        // source named by the field's DataSourceKey; if that data source lacks the
                        // key, this lookup fails.
                        FieldOutputField f = query.GetDataSource(c.Fields[0].DataSourceKey).OutputFields[fieldKey];

                        c.Fields[0].SortOrder = SortOrder.Asc;
                        f.SortOrder = SortOrder.Asc;
                    }
                }
            }
        }

        //remove the aaplication managed columns
        public static void RemoveManagedColumns(Query query)
        {
            // Columns to remove are collected first because removing them from the list while
            // iterating it would invalidate the enumeration.
            List<Column> columnsToRemove = new List<Column>();

            foreach (Column c in query.Columns)
            {
                if (c.ColumnType == ColumnType.ManagedColumn)
                {
                    columnsToRemove.Add(c);
                }
            }

            foreach (Column c in columnsToRemove)
            {
                query.Columns.Remove(c);
            }
        }
    }
}
