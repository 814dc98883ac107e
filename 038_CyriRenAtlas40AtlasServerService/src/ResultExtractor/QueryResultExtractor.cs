/*
 * Turns the rows of a running Axapta query object into an IQueryResult, then trims or extends that
 * result according to the query type. GenerateQueryResult drives the loop: it calls Next on the
 * query object and hands each row to CreateRecord. CreateRecord decides whether the row opens a
 * new record or merges into the current one, and PopulateRecord copies the field values in.
 * PostProcessQueryResult works on a result that is already filled. ResolveEnumValue is a separate
 * helper that turns enum numbers into names using AOT metadata.
 */
namespace CyriRen.Atlas40.AtlasServerServiceLibrary.ResultExtractor
{
#region Using
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator;
using Microsoft.Dynamics.BusinessConnectorNet;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
#endregion
/// <summary>
/// Utility class for generating QueryResults
/// </summary>
internal static class QueryResultExtractor
{
    /// <summary>
    /// Generates a QueryResult using the provided AxaptaObject.
    /// </summary>
    /// <param name="axapta">The Axapta session</param>
    /// <param name="axObj">The AxaptaObject eg. QueryRun to extract the data from</param>
    /// <param name="query">The query whose data is extracted</param>
    /// <param name="summaryReport">Whether the query is run for a summary report</param>
    /// <returns>The query's QueryResult</returns>
    internal static IQueryResult GenerateQueryResult(Axapta axapta, AxaptaObject axObj, Query query, bool summaryReport)
    {
        IQueryResult queryResult = new QueryResultImpl(query);
        DataSource primaryDataSource = query.PrimaryDataSource;
        List<DataSource> dataSourceList = query.DataSources;

        // Counts rows fetched from the query object, not records in the result. CreateRecord uses
        // zero to recognise the first row.
        int count = 0;
        string tempStart;

        // Server-side paging needs both PagesStart and PagesEnd and a platform other than AX40.
        // Otherwise any MaxResults limit is applied while reading.
        bool hasStart = query.Attributes.TryGetValue(AtlasQueryAttributeName.PagesStart, out tempStart) && !AtlasServerService.Version().Equals(DataPlatform.AX40);
        string tempEnd;
        query.Attributes.TryGetValue(AtlasQueryAttributeName.PagesEnd, out tempEnd);
        hasStart = hasStart && tempEnd != null;
        string tempMax;
        bool hasMax = query.Attributes.TryGetValue(AtlasQueryAttributeName.MaxResults, out tempMax);

        // Client-side limit: with MaxResults 10 and no server page range, reading stops once the
        // result holds 10 records. That can take more than 10 rows when rows merge. Next runs
        // before the count test, so the row that meets the limit is fetched but not added. Summary
        // reports ignore the limit, and int.Parse throws on non-numeric text.
        if (!hasStart && hasMax && tempMax != null)
        { //limit on client
            int max = int.Parse(tempMax);
            while (((bool)axObj.Call("Next")) && ((summaryReport == false && queryResult.Count() < max) || summaryReport == true))
            {
                CreateRecord(axObj, axapta, primaryDataSource, dataSourceList, count, summaryReport, queryResult);
                count++;
            }
        }
        else
        {
            // The page range goes on the QueryRun before the first Next, and is set only when
            // both PagesStart and PagesEnd are present.
            if (!summaryReport && hasStart)
            {
                // Enable PositionPaging
                axObj.Call("enablePositionPaging", true);
                // Both bounds go to addPageRange exactly as given, and int.Parse throws if either
                // one is not a number.
                int pageRangeBegin = int.Parse(tempStart);
                int pageRangeEnd = int.Parse(tempEnd);
                axObj.Call("addPageRange", pageRangeBegin, pageRangeEnd);
            }

            // Every remaining row is read here. With no page range set either, the whole query
            // ends up in the result.
            while (((bool)axObj.Call("Next")))
            {
                CreateRecord(axObj, axapta, primaryDataSource, dataSourceList, count, summaryReport, queryResult);
                count++;
            }
        }

        return queryResult;
    }

    /// <summary>
    /// Post process the query result in the case of indirect 
    /// serialization queries.
    /// </summary>
    /// <param name="query"></param>
    /// <param name="queryResult"></param>
    internal static void PostProcessQueryResult(Query query, IQueryResult queryResult)
    {
        // Only IndirectSerialization and Superlative change the result. Aggregation,
        // PostAggregation and any type not listed leave it as it is.
        switch (query.QueryType)
        {
            case QueryType.IndirectSerialization:
                string tempMax;
                // MaxResults first cuts the result down to its first max records. A value that
                // does not parse is ignored.
                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.MaxResults, out tempMax))
                {
                    int max;
                    if (int.TryParse(tempMax, out max))
                    {
                        int queryResultCount = queryResult.Count();

                        int count = queryResultCount - max;
                        if (count > 0)
                            queryResult.RemoveRange(max, count);
                    }
                }
                
                string tempEnd;
                string tempStart;
                // The page window is applied only when both bounds are present and parse as
                // integers.
                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.PagesEnd, out tempEnd) 
                    && int.TryParse(tempEnd, out int pageEnd) 
                    && query.Attributes.TryGetValue(AtlasQueryAttributeName.PagesStart, out tempStart) 
                    && int.TryParse(tempStart, out int pageStart))
                {
                    // Take PagesStart 3, PagesEnd 5 and 10 records: the first 2 records are
                    // removed, leaving 8, then everything from index 5 on is removed, so 5 records
                    // remain. If pageEnd or fewer records are left, nothing more is removed.
                    pageStart = pageStart - 1;
                    queryResult.RemoveRange(0, pageStart);

                    int paceEndInt = pageEnd;
                    int pageSize = queryResult.Count() - paceEndInt;

                    if (pageSize > 0)
                       queryResult.RemoveRange(paceEndInt, pageSize);
                }
                break;
            case QueryType.Aggregation: // NOP as we should always be able to receive all aggregation result
                break;
            case QueryType.PostAggregation: // NOP as we should always be able to receive all postaggregation result
                break;
            case QueryType.Superlative: // Add superlative result values
                // Ranks start at 1 and follow the order the records already have in the result.
                long rank = 1;
                string rankKey = string.Format("{0}.{1}", query.PrimaryDataSource.Key, "Rank");
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                // The Rank output field is an Int64 on the primary data source with Id -1. It is
                // added as a result column before any rank is written.
                var rankField = new FieldOutputField("Rank", Aggregation.None, false, "Int64", "Rank", query.PrimaryDataSource);
                rankField.Id = -1;
                rankField.Attributes["HelpText"] = attributes["HelpText"] = "Rank";
                attributes["Name"] = "Rank";
                queryResult.AddColumn(rankField);

                // Each Read moves to the next record and Add stores the rank in it: 1 for the
                // first record, 2 for the second, and so on.
                queryResult.InitReader();
                while (queryResult.Read())
                {
                    queryResult.Add(rankField.Key, rank);
                    rank++;
                }

                // The field is also registered on the primary data source under the key ending in
                // ".Rank" and placed as the first column. The query's own field and column lists
                // then include it like any other output field.
                query.PrimaryDataSource.OutputFields.Add(rankKey, rankField);
                query.Columns.Insert(0, new Column(rankField, -1));
                break;

        }
    }
    /// <summary>
    /// Decides for one fetched row whether it starts a new record in queryResult, then fills that
    /// record through PopulateRecord. For detail queries, consecutive rows with the same primary
    /// RecId merge into one record, unless the primary data source is a Group source, where each
    /// row gets its own record. Summary rows always start a new record and store no RecId.
    /// </summary>
    private static void CreateRecord(AxaptaObject axObj,
                                     Axapta axapta,
                                     DataSource primaryDataSource,
                                     List<DataSource> dataSourceList,
                                     int count,
                                     bool summaryReport,
                                     IQueryResult queryResult)
    {
        // Create Record for primary DS
        // Create Records
        if (!summaryReport)
        {
            using (AxaptaRecord primaryRecord = (AxaptaRecord)axObj.Call("get", primaryDataSource.Id))
            {
                // The RecId field number is looked up by table and field name on every row.
                long primaryRecId = (long)primaryRecord.get_Field(ServerUtility.FieldNum(primaryDataSource.Name, "RecId", axapta));
                if (count == 0)
                {
                    queryResult.Next();
                    queryResult.Add(primaryDataSource.RecId, primaryRecId);
                }
                else
                {
                    string keyRecId = primaryDataSource.RecId;
                    // previous is the RecId held by the record started last. For example, rows
                    // with RecIds 5, 5, 7 produce two records.
                    object previous = queryResult.GetValue(keyRecId);
                    if (previous == null || previous.Equals(primaryRecId) == false || primaryDataSource.DataSourceType == DataSourceType.Group)
                    {
                        queryResult.Next();
                        queryResult.Add(keyRecId, primaryRecId);
                    }
                }
                // Get data for each output field of each DS
                PopulateRecord(axapta, axObj, dataSourceList, queryResult);
            }
        }
        else
        {
            queryResult.Next();
            PopulateRecord(axapta, axObj, dataSourceList, queryResult);
        }
    }


    /// <summary>
    /// Populates the supplied <paramref name="queryResult"/> with the values extracted
    /// from the <paramref name="axObject"/> for each output field of each data source.
    /// </summary>
    /// <param name="axapta"></param>
    /// <param name="axObject"></param>
    /// <param name="dataSources"></param>
    /// <param name="queryResult"></param>
    private static void PopulateRecord(Axapta axapta, AxaptaObject axObject, List<DataSource> dataSources, IQueryResult queryResult)
    {
        // Each data source's row is taken from the query object by its table Id and Index.
        foreach (DataSource datasource in dataSources)
        {
            using (AxaptaRecord record = (AxaptaRecord)axObject.Call("get", datasource.Id, datasource.Index))
            {
                IList<Field> dimFieldsLedger = new List<Field>();
                IList<Field> dimFieldsDefault = new List<Field>();

                // Dimension handling runs only on AX 2012 platforms. Elsewhere both lists stay
                // empty and every field takes the ordinary path below.
                if (CyriRen.Atlas40.AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                {
                    dimFieldsLedger = ServerUtility.ExtractLedgerDimensionFields(axapta, datasource, datasource.OutputFields.Values.Cast<Field>().ToList());
                    dimFieldsDefault = ServerUtility.ExtractDefaultDimensionFields(axapta, datasource, datasource.OutputFields.Values.Cast<Field>().ToList());
                }

                foreach (FieldOutputField field in datasource.OutputFields.Values)
                {
                    string key = field.Key;


                    object value;
                    if (dimFieldsLedger.Contains(field))
                    {
                        // Dimension values come from the view record at the field's one-based
                        // position in its list, so the second ledger dimension field reads
                        // occurrence 2.
                        using (AxaptaRecord dimOut = (AxaptaRecord)axObject.Call("get",
                                       ServerUtility.TableName2Id("DimensionAttributeLevelValueView", axapta),
                                       dimFieldsLedger.IndexOf(field) + 1))
                        {
                            value = dimOut.get_Field(ServerUtility.FieldNum("DimensionAttributeLevelValueView", "DisplayValue", axapta));
                        }
                    }
                    else if (dimFieldsDefault.Contains(field))
                    {
                        using (AxaptaRecord dimOut = (AxaptaRecord)axObject.Call("get",
                                       ServerUtility.TableName2Id("DimensionAttributeValueSetItemView", axapta),
                                       dimFieldsDefault.IndexOf(field) + 1))
                        {
                            value = dimOut.get_Field(ServerUtility.FieldNum("DimensionAttributeValueSetItemView", "DisplayValue", axapta));
                        }
                    }
                    else
                    {
                        //Call a method or get a field?

                        if (field.IsMethodCall)
                        {
                            // Method fields call the record method of that name, and other fields
                            // are read by field Id.
                            value = record.Call(field.Name);
                        }
                        else
                        {
                            value = record.get_Field(field.Id);
                        }

                    }

                    object previous = queryResult.GetValue(key);
                    // A value is written only when the current record holds nothing yet, an empty
                    // string, or 0 for an Enum field. When rows merge, the first meaningful value
                    // stays.
                    if (previous == null || previous.Equals(string.Empty) || (field.Type.Equals("Enum") && previous.Equals(0)))
                    {
                        // Inverted numeric fields are negated and stored as a double, so 12.5
                        // becomes -12.5.
                        if(field.isNumeric() && field.Invert) {
                            double doubleValue = Convert.ToDouble(value);
                            doubleValue = doubleValue* -1;
                            value = doubleValue;
                        }
                            queryResult.Add(key, value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the enum's name when the data source's AOT entry lists the field as type Enum.
    /// Otherwise, including when no AOT entry is found, the value comes back unchanged. Any source
    /// type other than Table is looked up as a view.
    /// </summary>
    internal static object ResolveEnumValue(Axapta axapta, DataSource ds, IField field, object value)
    {
        // Resolve Enum value to Name outside of client
        object newValue = value;
        Aot tableAot = ds.DataSourceType == DataSourceType.Table ? AotFactory.AotTable(axapta, ds.Name, false) : AotFactory.AotView(axapta, ds.Name, false);
        if (tableAot != null
            && tableAot.Fields.ContainsKey(field.Name)
            && tableAot.Fields[field.Name].Attributes.ContainsKey("Type")
            && tableAot.Fields[field.Name].Attributes["Type"].Equals("Enum"))
        {
                var EnumType = tableAot.Fields[field.Name].Attributes["EnumType"];
                newValue = ServerUtility.EnumValueToName(EnumType, value.ToString(), axapta);
        }            
        return newValue;
    }
}
}
