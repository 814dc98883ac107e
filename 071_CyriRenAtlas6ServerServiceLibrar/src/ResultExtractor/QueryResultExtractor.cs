/*
 * Reads the rows of an AX query run object into an IQueryResult. GenerateQueryResult uses the
 * paging and record-count attributes to choose how many rows to read. CreateRecord starts a new
 * result row when the primary record changes, and PopulateRecord fills each data source's output
 * fields from the current AX row. After reading, a summary, sort, rounding and limit transform is
 * applied to the whole result. ResolveEnumValue separately turns an enum value into its name using
 * cached table or view metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas6.Common;
using System.ServiceModel;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.Query;
using CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator;
using CyriRen.Atlas6.CommonServer;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX.ResultExtractor
{
    internal static class QueryResultExtractor
    {
        /// <summary>
        /// Reads in one of three modes. With no begin attribute but a Reserved4 count, reading
        /// stops once the result holds that many rows, unless the limit is applied after
        /// post-processing. With no begin attribute, or with the late limit, every row is read.
        /// Otherwise AX position paging limits the run to the begin/end window.
        /// </summary>
        internal static IQueryResult GenerateQueryResult(Axapta axapta, AxaptaObject axObj, IServerQuery query, bool summaryReport, QueryBuilderState axQueryState)
        {
            IQueryResult queryResult = new QueryResult(query);
            DataSource primaryDataSource = query.PrimaryDataSource;
            List<DataSource> dataSourceList = query.DataSourcesList;
            int count = 0;

            string pagingStart;
            bool queryBeginRecordCountExists = query.Attributes.TryGetValue(AtlasQueryAttributeName.QueryBeginRecordCount, out pagingStart);
            string pagingEnd;
            query.Attributes.TryGetValue(AtlasQueryAttributeName.QueryEndRecordCount, out pagingEnd);

            string recordCount;
            bool prevRecordCountExists = query.Attributes.TryGetValue(AtlasQueryAttributeName.Reserved4, out recordCount);


            // Created before any reading, because its IsApplyRecordLimitAfterPostProcess flag
            // decides which loop runs.
            var postProcessRecordLimitTransform = new SummarySortRoundingLimitResultTransform(query, true);
            

            if (!queryBeginRecordCountExists && prevRecordCountExists && recordCount != null)
            {
                // The cap counts result rows, not AX rows. For example, with a count of 50,
                // reading stops when queryResult.Count() reaches 50, even if joined AX rows were
                // merged into fewer rows. Int32.Parse throws on text that is not a number.
                var rCount = Int32.Parse(recordCount);
                while ((bool)axObj.Call("Next") &&
                       (postProcessRecordLimitTransform.IsApplyRecordLimitAfterPostProcess || queryResult.Count() < rCount))
                {
                    CreateRecord(axObj, axapta, primaryDataSource, dataSourceList, count,
                        summaryReport, queryResult, axQueryState);
                    count++;
                }
            }
            else if (postProcessRecordLimitTransform.IsApplyRecordLimitAfterPostProcess || !queryBeginRecordCountExists)
            {
                while ((bool)axObj.Call("Next"))
                {
                    CreateRecord(axObj, axapta, primaryDataSource, dataSourceList, count,
                        summaryReport, queryResult, axQueryState);
                    count++;
                }
            }
            else
            {
                // Paging is switched on and the range is added before the first Next, so the run
                // returns only that window. Both attributes must be present, because Int32.Parse
                // rejects null.
                axObj.Call("enablePositionPaging", true);
                var pagingBegin = Int32.Parse(pagingStart);
                var pagingEndVal = Int32.Parse(pagingEnd);
                axObj.Call("addPageRange", pagingBegin, pagingEndVal);

                while ((bool)axObj.Call("Next"))
                {
                    CreateRecord(axObj, axapta, primaryDataSource, dataSourceList, count,
                        summaryReport, queryResult, axQueryState);
                    count++;
                }
            }
            
            // The transform sees every row that was read and may return a different result object.
            queryResult = postProcessRecordLimitTransform.Transform(queryResult);

            return queryResult;
        }

        /// <summary>
        /// For detail reports, a new result row starts only when the primary RecId differs from the
        /// one stored in the current row, or when the primary source is a Map. For example, RecIds
        /// 5, 5, 7 produce two rows. Summary reports start a row for each AX row. When count is 0
        /// the first row is always opened.
        /// </summary>
        private static void CreateRecord(AxaptaObject axObj, Axapta axapta, DataSource primaryDataSource,
            List<DataSource> dataSourceList, int count, bool summaryReport, IQueryResult queryResult, QueryBuilderState axQueryState)
        {
            if (!summaryReport)
            {
                using (AxaptaRecord axRecord = (AxaptaRecord)axObj.Call("get", primaryDataSource.Id))
                {
                    long recId = (long)axRecord.get_Field(ServerUtility.FieldNum(primaryDataSource.Name, "RecId", axapta));

                    if (count == 0)
                    {
                        queryResult.Next();
                        queryResult.Add(primaryDataSource.RecId, recId);
                    }
                    else
                    {
                        var key = primaryDataSource.RecId;
                        object value = queryResult.GetValue(key);

                        if (value == null || !value.Equals(recId) || primaryDataSource.DataSourceType.Equals(DataSourceType.Map))
                        {
                            queryResult.Next();
                            queryResult.Add(key, recId);
                        }
                    }

                    PopulateRecord(axapta, axObj, dataSourceList, queryResult, axQueryState);
                }
            }
            else
            {
                queryResult.Next();
                PopulateRecord(axapta, axObj, dataSourceList, queryResult, axQueryState);
            }
        }

        /// <summary>
        /// Fills each output field from the current AX row. On AX 2012 platforms, ledger- and
        /// default-dimension fields are read as DisplayValue from the dimension views. Method-call
        /// fields invoke the named method on the record, and all other fields are read by field id.
        /// FieldTableIndex supplies the second argument passed to get.
        /// </summary>
        private static void PopulateRecord(Axapta axapta, AxaptaObject axObject,
            List<DataSource> dataSources, IQueryResult queryResult, QueryBuilderState axQueryState)
        {
            foreach (var dataSource in dataSources)
            {
                IList<Field> ledgerDimensionFields = new List<Field>();
                IList<Field> defaultDimensionFields = new List<Field>();
                if (Common.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                {
                    ledgerDimensionFields =
                        ServerUtility.ExtractLedgerDimensionFields(axapta, dataSource,
                            dataSource.OutputFields.Values.Cast<Field>().ToList());
                    defaultDimensionFields =
                        ServerUtility.ExtractDefaultDimensionFields(axapta, dataSource,
                            dataSource.OutputFields.Values.Cast<Field>().ToList());
                }

                foreach (FieldOutputField field in dataSource.OutputFields.Values)
                {
                    string key = field.Key;
                    object valueObj;

                    if (ledgerDimensionFields.Contains(field))
                    {
                        int recId = axQueryState.FieldTableIndex[field.Key];
                        using (
                            AxaptaRecord axLedgerDimTable =
                                (AxaptaRecord)axObject.Call("get", ServerUtility.TableName2Id("DimensionAttributeLevelValueView", axapta),
                                    recId))
                        {
                            valueObj = axLedgerDimTable.get_Field(ServerUtility.FieldNum("DimensionAttributeLevelValueView", "DisplayValue", axapta));
                        }
                    }
                    else if (defaultDimensionFields.Contains(field))
                    {
                        int recId = axQueryState.FieldTableIndex[field.Key];
                        using (
                            AxaptaRecord axDefDimTable =
                                (AxaptaRecord)axObject.Call("get", ServerUtility.TableName2Id("DimensionAttributeValueSetItemView", axapta),
                                    recId))
                        {
                            valueObj = axDefDimTable.get_Field(ServerUtility.FieldNum("DimensionAttributeValueSetItemView", "DisplayValue", axapta));
                        }
                    }
                    else
                    {
                        using (
                            AxaptaRecord axRecord =
                                (AxaptaRecord)axObject.Call("get", dataSource.Id,
                                    axQueryState.FieldTableIndex[field.Key]))
                        {
                            if (field.IsMethodCall)
                            {
                                valueObj = axRecord.Call(field.Name);
                            }
                            else
                            {
                                valueObj = axRecord.get_Field(field.Id);
                            }
                        }
                    }


                    object prevVal = queryResult.GetValue(key);
                    //Hack for round off problem. Extract values as double and re-converting to decimal.
                    //while extracting we are getting 1.2 instead of 1.2000. on re-converting we are getting full precision.
                    //required as we are doing lot of division with system. 
                    if (valueObj is Double)
                        valueObj = Convert.ToDecimal(valueObj);//added above two lines to fix result transform issue and rounding problems.
                    // A value is stored only when the row has none yet, when it holds an empty
                    // string, or when an Enum field still holds 0. So across merged AX rows the
                    // first non-empty value wins.
                    if ((prevVal == null || prevVal.Equals(string.Empty) ||
                        field.Type.Equals("Enum") && prevVal.Equals(0))) //last statement added as a fix for bug 5636
                    {
                        // Inverted numeric fields are negated as decimals, so 12.5 is stored as
                        // -12.5.
                        if (field.IsSystemTypeNumeric() &&field.Invert)
                        {
                            valueObj = (Convert.ToDecimal(valueObj) * -1);
                        }
                        queryResult.Add(key, valueObj);
                    }
                }
            }
        }

        /// <summary>
        /// Loads table metadata when the data source type is Table and view metadata for any other
        /// type. When the field is typed Enum, the value is replaced by its name from
        /// EnumValueToName, looked up through the field's EnumType; otherwise the value is returned
        /// unchanged.
        /// </summary>
        internal static object ResolveEnumValue(Axapta axapta, DataSource ds, IField field, object value)
        {
            object newValue = value;

            var table = ds.DataSourceType == DataSourceType.Table ? AotFactory.AotTable(axapta, ds.Name, false) : AotFactory.AotView(axapta, ds.Name, false);

            if (table != null && table.Fields.ContainsKey(field.Name) && table.Fields[field.Name].Attributes.ContainsKey("Type") && table.Fields[field.Name].Attributes["Type"].Equals("Enum")) //bug 4521 refreshing AOT if table not in cache
            {
                newValue = ServerUtility.EnumValueToName(table.Fields[field.Name].Attributes["EnumType"], value.ToString(), axapta);
            }
            return newValue;
        }
    }
}
