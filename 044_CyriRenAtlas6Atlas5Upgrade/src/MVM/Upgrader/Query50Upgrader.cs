/*
 * Converts Atlas5 query definitions into Atlas6 objects: client queries (table and columnar
 * reports, pivots, formulas, caches, lookups), upload queries with their templates, and batch
 * tasks with their statements. Every conversion first builds a ServerQuery in a fixed order: data
 * connection, query type, data source tree, company filter, then output fields and range filters.
 * Client queries then add columns and presentation settings. A shared QueryContext maps each
 * Atlas5 data source, field and column to its Atlas6 counterpart, so data sources must be upgraded
 * before fields and fields before columns. Snapshot references are only flagged during conversion
 * and are attached later through the DocumentContext.
 */
using CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures;
using CyriRen.Atlas6.Atlas5Upgrade.Atlas5;
using CyriRen.Atlas6.Atlas5Upgrade.Atlas6;
using CyriRen.Atlas6.CacheManager;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BatchTask = CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.BatchTask;
using BatchUploadTask = CyriRen.Atlas40.AtlasCommonClient.BatchUpload.Task;
using QueryImpl = CyriRen.Atlas40.AtlasCommon.Type.QueryImpl;
using Query5 = CyriRen.Atlas40.AtlasCommon.Type.Query;
using Column5 = CyriRen.Atlas40.AtlasCommon.Type.Column;
using DataSource5 = CyriRen.Atlas40.AtlasCommon.Type.DataSource;
using Field5 = CyriRen.Atlas40.AtlasCommon.Type.Field;
using FieldOutputField5 = CyriRen.Atlas40.AtlasCommon.Type.FieldOutputField;
using Dataview5 = CyriRen.Atlas40.AtlasCommon.Type.Dataview;
using IDataConnection5 = CyriRen.Atlas40.AtlasCommon.Type.IDataConnection;
using AtlasQueryAttributeName = CyriRen.Atlas40.AtlasCommon.Type.AtlasQueryAttributeName;
using QueryType = CyriRen.Atlas40.AtlasCommon.QueryType;
using ColumnType = CyriRen.Atlas40.AtlasCommon.ColumnType;
using ColumnAttributes = CyriRen.Atlas40.AtlasCommon.ColumnAttributes;
using SortOrder = CyriRen.Atlas40.AtlasCommon.SortOrder;
using Aggregation = CyriRen.Atlas40.AtlasCommon.Aggregation;
using DataSourceType = CyriRen.Atlas40.AtlasCommon.DataSourceType;
using DataSourceFetchMode = CyriRen.Atlas40.AtlasCommon.DataSourceFetchMode;
using DataSourceJoinMode = CyriRen.Atlas40.AtlasCommon.DataSourceJoinMode;
using NumberSequenceCondition = CyriRen.Atlas40.AtlasCommon.NumberSequenceCondition;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Upgrader
{
    public partial class Query50Upgrader
    {
        /// <summary>
        /// Holds the Atlas5-to-Atlas6 maps for data sources, fields and columns, plus the query,
        /// master query and server query currently being built. It is created once per instance and
        /// never replaced, so one upgrader accumulates mappings across every call made on it.
        /// </summary>
        private readonly QueryContext _queryContext;
        /// <summary>
        /// Query-level log. AddWarning and AddInfo calls below write here rather than to
        /// UpgradedFileLog.
        /// </summary>
        private readonly UpgradedQueryLog _currentQueryLog;

        /// <summary>
        /// Composite format patterns for String.Format. For example, argument "X" gives
        /// "CacheAtX_Cache", and arguments "X" and "2" give "CacheAtX2_Cache" with the duplicate
        /// pattern.
        /// </summary>
        const string DefaultCacheNameFormat = "CacheAt{0}_Cache";
        const string DefaultDuplicateCacheNameFormat = "CacheAt{0}{1}_Cache";
        const string DefaultCacheSuffixFormat = "{0}_Cache";

        /// <summary>
        /// The file log and document context are supplied by the caller and may be shared.
        /// QueryContext and CurrentQueryLog are always fresh for each instance.
        /// </summary>
        public Query50Upgrader(UpgradedFileLog upgradedFileLog, DocumentContext documentContext)
        {
            UpgradedFileLog = upgradedFileLog;
            DocumentContext = documentContext;
            _queryContext = new QueryContext();
            _currentQueryLog = new UpgradedQueryLog();
        }
        public QueryContext QueryContext
        {
            get { return _queryContext; }
        }
        public UpgradedQueryLog CurrentQueryLog
        {
            get { return _currentQueryLog; }
        }
        public UpgradedFileLog UpgradedFileLog { get; set; }
        public DocumentContext DocumentContext { get; set; }

        /// <summary>
        /// Chooses the Atlas6 client query kind from the Atlas5 QueryType and calls
        /// BuildClientQuery to fill it. It then applies the post-steps specific to that type.
        /// Upload types and any other unlisted types fall to the default branch and return null.
        /// The snapshot check at the end runs for every type, including the null case.
        /// </summary>
        public ClientQuery UpgradeClientQuery(QueryImpl query5)
        {
            ClientQuery query6;
            switch (query5.QueryType)
            {
                case QueryType.Report:
                    query6 = ClientQuery.CreateReport(ReportType.Table);
                    // Only the report and pivot kinds are marked interactive. Formula, cache and
                    // lookup queries leave this style untouched.
                    query6.Report.Style.IsInteractive = true;
                    BuildClientQuery(query5, query6);
                    break;
                case QueryType.ColumnarReport:
                    query6 = ClientQuery.CreateReport(ReportType.Columnar);
                    query6.Report.Style.IsInteractive = true;
                    BuildClientQuery(query5, query6);
                    break;
                case QueryType.ReportCrosstab:
                    query6 = ClientQuery.CreatePivot(PivotType.Pivot);
                    query6.Report.Style.IsInteractive = true;
                    BuildClientQuery(query5, query6);
                    break;
                case QueryType.ColumnarPivot:
                    query6 = ClientQuery.CreatePivot(PivotType.Columnar);
                    query6.Report.Style.IsInteractive = true;
                    // BuildClientQuery has already routed the Atlas5 columns into the pivot's
                    // side, top and value areas. Next, a separate ReportPresentation is built that
                    // lists every union column, in union order, as an output column.
                    BuildClientQuery(query5, query6);
                    //use the output columns to initialize output columns for the presentation:
                    ReportPresentation reportPresentation = new ReportPresentation();
                    foreach (Column column6 in query6.UnionQuery.Columns)
                    {
                        ReportColumn reportColumn = ReportColumn.CreateReportColumn(column6);
                        reportPresentation.OutputColumns.Add(reportColumn);
                    }
                    query6.Presentation = reportPresentation;
                    break;
                case QueryType.CalculationOnly:
                    query6 = ClientQuery.CreateFormula(FormulaType.Value);
                    BuildClientQuery(query5, query6);
                    break;
                case QueryType.TableFormula:
                    query6 = ClientQuery.CreateFormula(FormulaType.Table);
                    BuildClientQuery(query5, query6);
                    break;
                case QueryType.TempTable:
                    // A TempTable becomes a cache query with an extra "Rank" column. It is
                    // inserted at index 0 of both the union and master column lists, so every
                    // other column shifts one position to the right. The same column instance sits
                    // in both lists.
                    query6 = ClientQuery.CreateCache();
                    BuildClientQuery(query5, query6);
                    UnionQuery unionQuery = query6.UnionQuery;
                    IMasterQuery masterQuery6 = unionQuery.PrimaryMasterQuery;

                    RankColumn rankColumn = Column.CreateRankColumn();
                    rankColumn.Name = "Rank";
                    unionQuery.Columns.Insert(0, rankColumn);
                    masterQuery6.Columns.Insert(0, rankColumn);

                    break;
                case QueryType.Cache:
                    query6 = ClientQuery.CreateCache();
                    BuildClientQuery(query5, query6);
                    break;
                case QueryType.Lookup:
                    query6 = ClientQuery.CreateLookup();
                    BuildClientQuery(query5, query6);

                    // Runs only when the DefaultSelectedFieldKey attribute is present. The Atlas5
                    // column with that key is mapped, through its first field, to the Atlas6 field
                    // in the server query that BuildClientQuery just stored in QueryContext. The
                    // lookup column showing that field is then moved to the front.
                    Helper.TryGet(query5.Attributes, AtlasQueryAttributeName.DefaultSelectedFieldKey, fieldKey =>
                    {
                        Column5 lookupColumn5 = query5.ColumnGetByFieldKey(fieldKey);

                        if (lookupColumn5 != null)
                        {
                            // FindOutputField can only succeed here because BuildServerQuery has
                            // already registered the Atlas5 fields in QueryContext for this server
                            // query.
                            FieldOutputField foundField = QueryContext.FindOutputField(lookupColumn5.Fields[0], QueryContext.ServerQuery);

                            if (foundField != null)
                            {
                                //6.3 AX 2012 UOM fix. DefaultSelectedFieldKey was set to "UnitOfMeasureRemoved" instead of
                                //client's actual field name such as "UnitOfMeasure"
                                ReportColumn lookupReportColumn = query6.Lookup.Columns.FirstOrDefault(reportColumn =>
                                        reportColumn.Column is FieldColumn
                                        && ((FieldColumn)reportColumn.Column).Field.Key.Equals(foundField.Key)
                                    );


                                // A column that is not found, including the null left by
                                // FirstOrDefault on a miss, is treated as a negative index. In
                                // that case only a warning is logged.
                                int reportColumnIndex = query6.Lookup.Columns.IndexOf(lookupReportColumn);

                                if (reportColumnIndex < 0)
                                {
                                    CurrentQueryLog.AddWarning(String.Format("Lookup field column '{0}' not found in the query", foundField.Key));
                                }
                                else if (reportColumnIndex != 0)
                                {
                                    // Example: a column found at index 2 is removed and reinserted
                                    // at 0. The columns that were at 0 and 1 move to 1 and 2, and
                                    // the info message reports position 2. A column already at 0
                                    // is left alone.
                                    query6.Lookup.Columns.Remove(lookupReportColumn);
                                    query6.Lookup.Columns.Insert(0, lookupReportColumn);//move it as first column to be displayed

                                    CurrentQueryLog.AddInfo(String.Format("Moved lookup column ({0} at position {1}) to first column", foundField.Key, reportColumnIndex));
                                }
                            }
                        }
                    });

                    break;
                default:
                    query6 = null;
                    break;
            }
            // Marks the context when either a default drill-down or any non-null snapshot exists.
            // The snapshots themselves are attached later by UpgradeSnapshots.
            if (query5.DefaultDrillDown != null || query5.Snapshots.Any(c => c != null))
            {
                QueryContext.IsUsingSnapshot = true;
            }
            return query6;
        }

        /// <summary>
        /// Creates the upload query with its title taken from the Atlas5 Report text and its type
        /// converted by Helper.UpgradeEnum. Simple upload types get one template. Bank statement
        /// and journal uploads get a header template followed by a lines template. Any other type
        /// returns an upload query with no templates.
        /// </summary>
        public UploadQuery UpgradeUploadQuery(QueryImpl query5)
        {
            UploadQuery upload6 = new UploadQuery
            {
                Title = query5.Report,
                QueryType = Helper.UpgradeEnum<QueryType, Common.PCL.QueryType>(query5.QueryType)
            };

            switch (query5.QueryType)
            {
                case QueryType.Upload:
                case QueryType.ExcelWorkbookUpload:
                case QueryType.ExcelWebQueryUpload:
                case QueryType.WordDocumentUpload:
                case QueryType.PowerPointUpload:
                    {
                        // The template is registered before BuildServerQuery fills its query.
                        // UpgradeUploadTemplate must run after BuildServerQuery, because it looks
                        // up each column's field among the fields mapped for that query.
                        ServerQuery template = new ServerQuery();
                        UploadTemplate uploadTemplate = new UploadTemplate(template);
                        upload6.UploadTemplates.Add(uploadTemplate);
                        BuildServerQuery(query5, template);
                        UpgradeUploadTemplate(query5, query5.Columns, template, uploadTemplate, true);
                        break;
                    } 
                case QueryType.BankStatementUpload:
                case QueryType.JournalUpload:
                    {
                        // The lines query is built like any server query. Whether the Atlas5 type
                        // is bank statement or journal, its type is then set to
                        // BankStatementUpload, and the header query below is typed JournalUpload.
                        ServerQuery uploadQuery = new ServerQuery();
                        BuildServerQuery(query5, uploadQuery);
                        uploadQuery.QueryType = Common.PCL.QueryType.BankStatementUpload;

                        // The header query is assembled by hand instead of through
                        // BuildServerQuery. It gets the connection, a single data source built
                        // from JournalHeaderDataSource, the company filter, and that data source's
                        // fields and filters. UpgradeQueryType is never called for it.
                        ServerQuery headerQuery = new ServerQuery();
                        UpgradeDataConnection(query5, headerQuery);
                        headerQuery.QueryType = Common.PCL.QueryType.JournalUpload;

                        // If the lines query has already upgraded this Atlas5 data source,
                        // UpgradeDataSource returns that existing Atlas6 instance from the shared
                        // QueryContext instead of creating a new one.
                        DataSource headerDataSource = UpgradeDataSource(query5, headerQuery, query5.JournalHeaderDataSource);
                        headerQuery.AddDataSource(headerDataSource);
                        UpgradeCompanyFilter(query5, headerQuery);
                        // This indexer depends on UpgradeDataSource having registered
                        // JournalHeaderDataSource in QueryContext.DataSources on the line above.
                        UpgradeFieldsAndFilters(headerQuery, query5.JournalHeaderDataSource, QueryContext.DataSources[query5.JournalHeaderDataSource]);

                        // Each journal header column contributes its first field as an output
                        // field of the header data source. The upload columns for the header
                        // template are built from these fields below.
                        foreach (Column5 column5 in query5.JournalHeaderColumns)
                        {
                            FieldOutputField5 fieldOutputField = column5.Fields[0];
                            FieldOutputField fieldOutputField6 = UpgradeOutputField(headerQuery, headerDataSource, fieldOutputField);
                            headerDataSource.OutputFields.Add(fieldOutputField6.Key, fieldOutputField6);
                        }

                        // The header template is added before the lines template.
                        // UpgradeBatchTaskStatement relies on this order: it reads First() as the
                        // header query and Last() as the lines query. Validation, post-method and
                        // return-field settings go only to the header template.
                        UploadTemplate headerTemplate = new UploadTemplate(headerQuery);
                        UploadTemplate uploadTemplate = new UploadTemplate(uploadQuery);
                        upload6.UploadTemplates.Add(headerTemplate);
                        upload6.UploadTemplates.Add(uploadTemplate);
                        UpgradeUploadTemplate(query5, query5.Columns, uploadQuery, uploadTemplate, false);
                        UpgradeUploadTemplate(query5, query5.JournalHeaderColumns, headerQuery, headerTemplate, true);
                        break;
                    }
            }

            // The return insert location is copied for every upload type, including types that
            // received no template.
            Helper.TryGet(query5.Attributes, AtlasQueryAttributeName.BatchUploadReturnLocation, location =>
            {
                upload6.ReturnFieldInsertLocation = location;
            });

            return upload6;
        }

        /// <summary>
        /// Gathers the default drill-down followed by the snapshots, dropping nulls, and resolves
        /// each one by name in DocumentContext.SnapshotQueries. Each match becomes a page of a new
        /// project. The project is attached to query6 as a context Dataview only when at least one
        /// page was added. A null query6 does nothing.
        /// </summary>
        public void UpgradeSnapshots(QueryImpl query5, ClientQuery query6)
        {
            if (query6 != null)
            {
                List<Dataview5> snapshots = new[] { query5.DefaultDrillDown }.Concat(query5.Snapshots).Where(item => item != null).ToList();
                if (snapshots.Any())
                {
                    Project snapshotProject = new Project();
                    for (int i = 0; i < snapshots.Count; i++)
                    {
                        string snapshotName = snapshots[i].Name;
                        ClientQuery snapshot;
                        DocumentContext.SnapshotQueries.TryGetValue(snapshotName, out snapshot);
                        if (snapshot != null)
                        {
                            // Titles follow the position in the combined list, not the count of
                            // matches. Example: if the second of three entries is missing, the
                            // others become "Snapshot1" and "Snapshot3".
                            snapshot.ContentControlTitle = "Snapshot" + (i + 1);
                            Page snapshotPage = Atlas6Utility.AddQueryAsPage(snapshotProject, snapshot);
                            snapshotPage.Title = snapshotName;
                        }
                        else
                        {
                            // The warning names the query by its Report text, falling back to
                            // ContentControlTitle when Report is null or empty.
                            string queryTitle = string.IsNullOrEmpty(query5.Report) ? (query5.ContentControlTitle) : (query5.Report);
                            UpgradedFileLog.AddWarning(String.Format("{0}: Snapshot '{1}' was not found.", queryTitle, snapshotName));
                        }
                    }
                    if (snapshotProject.Pages.Any())
                    {
                        UpgradedFileLog.AddInfo(string.Format("Added snapshot to query '{0}'", query6.ContentControlTitle));
                        query6.ContextQueries.Add(new Dataview(snapshotProject));
                    }
                }
            }
        }

        /// <summary>
        /// Adds an upload column for each Atlas5 column, on the field upgraded for it in the
        /// template's query, with the Atlas5 upload value. With uploadSettings the Atlas5 query's
        /// upload settings (validation, post methods, return field) go to this template.
        /// </summary>
        private void UpgradeUploadTemplate(QueryImpl query5, List<Column5> columns5, ServerQuery query6, UploadTemplate template, bool uploadSettings)
        {
            foreach (Column5 column5 in columns5)
            {
                // FindOutputField looks for the field already upgraded for this particular query.
                // BuildServerQuery, or the header field loop, must therefore have run on query6
                // before this point.
                FieldOutputField field6 = QueryContext.FindOutputField(column5.Fields[0], query6);
                template.Columns.Add(new UploadColumn(field6, column5.Order) { UploadValue = column5.UploadValue });
            }

            if (uploadSettings)
            {
                // The flag becomes true only when the attribute equals "True" case-insensitively.
                // Any other text, such as "1" or "yes", gives false.
                Helper.TryGet(query5.Attributes, AtlasQueryAttributeName.IGNORE_VALIDATION, value => template.IsDisableValidation = value.Equals(true.ToString(), StringComparison.OrdinalIgnoreCase));
                Helper.TryGet(query5.Attributes, AtlasQueryAttributeName.PostMethod, value => template.SuccessMethodName = value);
                Helper.TryGet(query5.Attributes, AtlasQueryAttributeName.PostErrorMethod, value => template.FailureMethodName = value);
                Helper.TryGet(query5.Attributes, AtlasQueryAttributeName.ReturnField, value => template.ReturnFieldKey = value);
            }
        }

        /// <summary>
        /// Adds a dataAreaId range to the primary data source when the Atlas5 query has a company
        /// code, a Query_Wrapper value starting with "=", or both. Wrapper values without a leading
        /// "=" are ignored.
        /// </summary>
        private void UpgradeCompanyFilter(QueryImpl query5, ServerQuery query6)
        {
            string dataAreaIdValue = query5.DataAreaId;//company code
            string dataAreaIdRecId = string.Empty;//should not be messed with dataAreaValue

            Helper.TryGet(query5.Attributes, AtlasQueryAttributeName.Query_Wrapper, value =>
            {
                if (value.StartsWith("="))
                {
                    dataAreaIdRecId = value;
                }
            });


            if (!string.IsNullOrEmpty(dataAreaIdValue) || !string.IsNullOrEmpty(dataAreaIdRecId))
            {
                // The value is assigned even when it is empty. So with only a wrapper such as
                // "=X", the range has an empty value and refers to "=X".
                FieldString dataAreaIdField = CompanyOperations.CreateDataAreaIdFilter(query6);
                dataAreaIdField.Value = dataAreaIdValue;

                if (!string.IsNullOrEmpty(dataAreaIdRecId))
                {
                    dataAreaIdField.SetRefersTo(dataAreaIdRecId);
                }

                // Requires PrimaryDataSource to exist, which is why BuildServerQuery calls this
                // only after all data sources have been added.
                query6.PrimaryDataSource.RangeFields[dataAreaIdField.Key] = dataAreaIdField;
            }
        }

        /// <summary>
        /// Builds a union with one master query over one new server query. It stores those three
        /// objects in QueryContext before building the server query. UpgradeOutputColumn, the
        /// formula upgrades and UpgradeReportGrouping all read QueryContext, so each new call
        /// overwrites the previous query's entries.
        /// </summary>
        private void BuildClientQuery(QueryImpl query5, ClientQuery query6)
        {
            query6.UnionQuery = new UnionQuery();

            ServerQuery server6 = new ServerQuery();
            MasterQuery master6 = new MasterQuery(server6);
            query6.UnionQuery.AddMasterQuery(master6);

            // The two arrays are paired by position: MaxResults is copied as RecordLimit, and
            // LookupRefersTo keeps its name.
            Helper.Copy(query5.Attributes, server6.Attributes,
                new[] { AtlasQueryAttributeName.MaxResults, AtlasQueryAttributeName.LookupRefersTo },
                new[] { Common.PCL.AtlasQueryAttributeName.RecordLimit, Common.PCL.AtlasQueryAttributeName.LookupRefersTo });

            Helper.TryGet(query5.Attributes, AtlasQueryAttributeName.MaxResults, value =>
            {
                uint limit;
                // The record limit is set only when the text parses as an unsigned integer. For
                // example, "500" gives 500, while "-1" or "abc" leaves the master query's limit
                // unchanged.
                if (uint.TryParse(value, out limit))
                {
                    master6.RecordLimit = limit;
                }
            });

            QueryContext.Query = query6;
            QueryContext.MasterQuery = master6;
            QueryContext.ServerQuery = server6;

            BuildServerQuery(query5, server6);


            // A non-group calculated column is not added as a column itself. Instead, every output
            // field of every Atlas5 data source is added as a field column in data source order.
            // Other non-group columns are upgraded directly. A group column contributes its header
            // columns instead of itself.
            foreach (Column5 column5 in query5.Columns)
            {
                if (!column5.Group)
                {
                    if (column5.ColumnType == ColumnType.CalculatedField)
                    {
                        foreach (FieldOutputField5 fieldOutputField5 in query5.DataSources.SelectMany(ds => ds.OutputFields.Values))
                        {
                            // The calculated-field columns added here are not registered in
                            // QueryContext.Columns; only UpgradeOutputColumn registers columns.
                            FieldOutputField fieldOutputField6 = QueryContext.FindOutputField(fieldOutputField5, server6);
                            FieldColumn fieldColumn6 = Column.CreateFieldColumn(server6, fieldOutputField6, 0);
                            QueryContext.MasterQuery.Columns.Add(fieldColumn6);
                            QueryContext.Query.UnionQuery.Columns.Add(fieldColumn6);
                        }
                    }
                    else
                    {
                        UpgradeOutputColumn(server6, column5);
                    }
                }
                else
                {
                    for (int index = 0; index < column5.HeaderColumns.Count; index++)
                    {
                        Column5 headerColumn = column5.HeaderColumns[index];
                        UpgradeOutputColumn(server6, headerColumn);
                    }
                }
            }

            // The type-specific steps run last because they read the columns and field mappings
            // created above.
            switch (query5.QueryType)
            {
                case QueryType.CalculationOnly:
                    UpgradeBalanceFormulaQuery(query5, query6);
                    break;
                case QueryType.TableFormula:
                    UpgradeTableFormulaQuery(query5, server6);
                    break;
                case QueryType.Report:
                case QueryType.ColumnarReport:
                case QueryType.ReportCrosstab:
                case QueryType.ColumnarPivot:
                case QueryType.Lookup:
                    UpgradeReportQuery(query6, query5);
                    break;
            }
        }

        /// <summary>
        /// The order matters. The data connection and type come first. The data sources are added
        /// before the company filter, which needs PrimaryDataSource. Fields and filters come last,
        /// since they look up data sources in QueryContext.
        /// </summary>
        private void BuildServerQuery(QueryImpl query5, ServerQuery query6)
        {
            UpgradeDataConnection(query5, query6);
            UpgradeQueryType(query5, query6);

            // If an entry was already upgraded as the child of an earlier entry, UpgradeDataSource
            // returns the cached instance, which is still passed to AddDataSource.
            foreach (DataSource5 ds5 in query5.DataSources)
            {
                Common.PCL.Query.DataSource primaryDataSource = UpgradeDataSource(query5, query6, ds5);
                query6.AddDataSource(primaryDataSource);
            }

            UpgradeCompanyFilter(query5, query6);

            UpgradeFieldsAndFilters(query5, query6);
        }

        /// <summary>
        /// Fields and filters are upgraded only for the tree rooted at the Atlas5 primary data
        /// source. Recursion covers its children; data sources outside that tree get no fields
        /// here.
        /// </summary>
        private void UpgradeFieldsAndFilters(QueryImpl query5, ServerQuery query6)
        {
            DataSource5 primaryDataSource5 = query5.PrimaryDataSource;
            Common.PCL.Query.DataSource primaryDataSource = QueryContext.DataSources[primaryDataSource5];
            UpgradeFieldsAndFilters(query6, primaryDataSource5, primaryDataSource);
        }

        /// <summary>
        /// Rewrites the Atlas5 calculation text into a formula whose field references become column
        /// position tokens. It throws when the query has no calculated-field column, and only the
        /// first such column is read.
        /// </summary>
        private void UpgradeTableFormulaQuery(QueryImpl query5, ServerQuery query6)
        {
            Column5 calculationColumn = query5.Columns.FirstOrDefault(col => col.ColumnType == ColumnType.CalculatedField);
            if (calculationColumn == null)
            {
                throw new NullReferenceException("Table query must have 1 calculation column");
            }

            ClientQuery clientQuery = QueryContext.Query;
            IMasterQuery masterQuery6 = clientQuery.UnionQuery.MasterQueries[0];

            // Maps each field column's field key to "[Cn]", where n is its index in the first
            // master query's columns. For example, fields A and B at positions 0 and 1 give A to
            // "[C0]" and B to "[C1]". ToDictionary throws if two field columns share a key.
            Dictionary<string, string> fieldIndexLookup =
                masterQuery6.Columns.OfType<FieldColumn>()
                    .ToDictionary(col => col.Field.Key, col =>
                    {
                        int colIndex = masterQuery6.Columns.IndexOf(col);
                        return String.Format("[C{0}]", colIndex);
                    });

            string javascript = calculationColumn.Calculation ?? string.Empty;

            // "\r\n" is replaced first so a Windows line break becomes one "\n" escape, not two.
            // After this step, the text holds no real line breaks inside the quoted formula built
            // at the end.
            javascript = javascript.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
            string formulaExpression;
            if (string.IsNullOrEmpty(javascript))
            {
                // With no calculation, every field column is listed. Each token gets a "%" prefix
                // and the tokens are joined by spaces, for example "%[C0] %[C1]".
                IOrderedEnumerable<string> columnTokens = fieldIndexLookup.Values.OrderBy(code => code);
                formulaExpression = string.Join(" ", columnTokens.Select(code => "%" + code));
            }
            else
            {
                // For each regex match, the optional TableName group picks a data source by exact
                // name, or the primary one if absent. FieldName picks the field by exact name. The
                // match is replaced by the Op group, the field's "[Cn]" token, and the FormatKey
                // group. First throws InvalidOperationException when no name matches, and the
                // dictionary indexer throws when the field has no column.
                formulaExpression = Atlas5Utility.TableFormulaRegex.Replace(javascript, m =>
                {
                    Group tableNameGroup = m.Groups["TableName"];

                    DataSource5 ds5 = query5.PrimaryDataSource;
                    if (tableNameGroup.Success)
                    {
                        ds5 = query5.DataSources.First(ds => ds.Name.Equals(tableNameGroup.Value));
                    }

                    String fieldName = m.Groups["FieldName"].Value;

                    FieldOutputField5 fieldOutputField5 = ds5.OutputFields.Values.First(f => f.Name.Equals(fieldName));
                    FieldOutputField fieldOutputField6 = QueryContext.FindOutputField(fieldOutputField5, query6);

                    #region Sort Order Handling

                    // As a side effect, a Sort group of exactly "asc" or "desc" sets the mapped
                    // field's sort order. Any other value leaves the order unchanged.
                    if (m.Groups["Sort"].Success)
                    {
                        switch (m.Groups["Sort"].Value)
                        {
                            case "asc":
                                fieldOutputField6.SortOrder = Common.PCL.SortOrder.Asc;
                                break;
                            case "desc":
                                fieldOutputField6.SortOrder = Common.PCL.SortOrder.Desc;
                                break;
                        }
                    }

                    #endregion

                    return m.Groups["Op"].Value + fieldIndexLookup[fieldOutputField6.Key] + m.Groups["FormatKey"].Value;
                });
            }

            // The expression is wrapped in single quotes. The empty-calculation example above
            // becomes "'%[C0] %[C1]'".
            clientQuery.Formula.Formula = "'" + formulaExpression + "'";
        }

        /// <summary>
        /// Runs two passes over the Atlas5 columns. Non-group columns become report columns first,
        /// then group columns become report groups. Grouping must come second because
        /// UpgradeReportGrouping builds its totals from the output columns added in the first pass.
        /// </summary>
        private void UpgradeReportQuery(ClientQuery query6, QueryImpl query5)
        {
            foreach (Column5 column5 in query5.Columns)
            {
                if (!column5.Group)
                {
                    // The indexer depends on UpgradeOutputColumn having registered this Atlas5
                    // column during BuildClientQuery.
                    Column column6 = QueryContext.Columns[column5];
                    UpgradeReportColumn(query5, column5, column6);
                }
            }

            foreach (Column5 column5 in query5.Columns)
            {
                if (column5.Group)
                {
                    UpgradeReportGrouping(column5);
                }
            }

            switch (query5.QueryType)
            {
                case QueryType.Lookup:
                    //6.3 : not needed
                    break;
                case QueryType.ReportCrosstab:
                case QueryType.ColumnarPivot:
                case QueryType.Report:
                case QueryType.ColumnarReport:
                    //V6.2 had a bug: The Options > Control Column Header only worked for Reports
                    query6.Report.Style.IsShowColumnHeadings = query5.ColumnHeadings;
                    break;
            }
        }

        //legacy support v6.1
        private void UpgradeBalanceFormulaQuery(QueryImpl query5, ClientQuery query6)
        {
            Column5 calculationColumn = query5.Columns.FirstOrDefault(col => col.ColumnType == ColumnType.CalculatedField);
            if (calculationColumn == null)
            {
                throw new NullReferenceException("Balance query must have 1 calculation column");
            }
            IMasterQuery masterQuery6 = query6.UnionQuery.MasterQueries[0];
            Dictionary<string, string> fieldNameIndexLookup =
                masterQuery6.Columns.OfType<FieldColumn>()
                    .ToDictionary(col => col.Field.Name, col =>
                    {
                        int colIndex = masterQuery6.Columns.IndexOf(col);
                        return String.Format("[C{0}]", colIndex);
                    });

            // The sign is inverted when any output field of the primary Atlas5 data source has
            // Invert set.
            bool isInvertToBalanceSign = query5.PrimaryDataSource.OutputFields.Values.Any(f => f.Invert);

            var javascript = calculationColumn.Calculation;
            string formulaExpression;
            if (string.IsNullOrEmpty(javascript))
            {
                // Without a calculation, all field columns are summed, for example "[C0]+[C1]".
                // The formula is not quoted, unlike the table formula.
                formulaExpression = string.Join("+", fieldNameIndexLookup.Values.OrderBy(code => code));
            }
            else
            {
                formulaExpression = Regex.Replace(javascript, @"(?<Field>[^-+*/]+)", m =>
                {
                    string fieldName = m.Groups["Field"].Value;
                    return fieldNameIndexLookup[fieldName];
                });
            }

            query6.Formula.Formula = formulaExpression;
            query6.Formula.Style.IsInvertSign = isInvertToBalanceSign;
        }

        /// <summary>
        /// Builds one report group whose header columns are the Atlas6 columns mapped from the
        /// group's headers. It adds a total entry for each current report output column, shown only
        /// when that column's aggregation is not None. Groups are appended, so they keep the Atlas5
        /// column order.
        /// </summary>
        private void UpgradeReportGrouping(Column5 group5)
        {
            ReportGroup reportGroup6 = new ReportGroup();
            foreach (Column5 headerColumn in group5.HeaderColumns)
            {
                ReportColumn reportColumn = ReportColumn.CreateReportColumn(QueryContext.Columns[headerColumn]);
                reportGroup6.HeaderColumns.Add(reportColumn);
            }

            foreach (ReportColumn outputColumn in Atlas6Utility.GetReportOutputColumns(QueryContext.Query))
            {
                GroupColumnTotal columnTotal = new GroupColumnTotal(outputColumn);
                columnTotal.IsShowTotal = (outputColumn.TotalAggregation != Common.PCL.Aggregation.None);
                reportGroup6.ColumnTotals.Add(columnTotal);
            }

            QueryContext.Query.Report.Groups.Add(reportGroup6);
        }

        /// <summary>
        /// AXField columns become field columns over the mapped field whose key matches the
        /// column's first field. Expression columns become managed columns built from the
        /// calculation text. Any other type throws. The shared properties are then copied, and the
        /// column is appended to both the master and union lists and registered in
        /// QueryContext.Columns for UpgradeReportQuery and UpgradeReportGrouping.
        /// </summary>
        private void UpgradeOutputColumn(ServerQuery query6, Column5 column5)
        {
            Column column6;
            switch (column5.ColumnType)
            {
                case ColumnType.AXField:
                    // The match is by field key across all mapped fields, not by instance. When
                    // nothing matches, FirstOrDefault yields a default pair, whose Value is null.
                    FieldOutputField fieldOutput6 = QueryContext.Fields.FirstOrDefault(p => p.Key.Key.Equals(column5.Fields[0].Key)).Value;
                    FieldColumn fieldColumn = Column.CreateFieldColumn(query6, fieldOutput6, 0);
                    fieldColumn.DataRounding = Helper.UpgradeEnum<Column5.DataRoundingType, Common.PCL.Query.DataRoundingType>(column5.DataRounding);
                    column6 = fieldColumn;
                    break;
                case ColumnType.Expression:
                    column6 = Column.CreateManagedColumn(column5.Calculation);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unsupported column type: " + column5.ColumnType);
            }

            // The custom label is set only when the column carries the CustomLabel attribute.
            Helper.TryGet(column5.Attributes, ColumnAttributes.CustomLabel, code =>
            {
                column6.CustomLabel = code;
            });

            column6.Name = column5.Name;
            column6.Label = column5.Label;
            column6.Key = column5.Key;
            column6.SortOrder = Helper.UpgradeEnum<SortOrder, Common.PCL.SortOrder>(column5.SortOrder);

            QueryContext.MasterQuery.Columns.Add(column6);
            QueryContext.Query.UnionQuery.Columns.Add(column6);

            QueryContext.Columns.Add(column5, column6);
        }


        /// <summary>
        /// Only report-like types produce report columns. Lookup columns go to the lookup list, and
        /// report columns go to the presentation's output columns. Pivot columns are placed by
        /// their CrossTab role; Page columns are built but never added.
        /// </summary>
        private void UpgradeReportColumn(QueryImpl query5, Column5 column5, Column column6)
        {
            switch (query5.QueryType)
            {
                case QueryType.Lookup:
                case QueryType.ReportCrosstab:
                case QueryType.ColumnarPivot:
                case QueryType.Report:
                case QueryType.ColumnarReport:
                    ReportColumn reportColumn = BuildReportColumn(column5, column6);

                    switch (query5.QueryType)
                    {
                        case QueryType.Lookup:
                            QueryContext.Query.Lookup.Columns.Add(reportColumn);
                            break;
                        case QueryType.Report:
                        case QueryType.ColumnarReport:
                            ((ReportPresentation)QueryContext.Query.Report).OutputColumns.Add(reportColumn);
                            break;
                        case QueryType.ReportCrosstab:
                        case QueryType.ColumnarPivot:
                            PivotPresentation pivotPresentation = (PivotPresentation)QueryContext.Query.Report;
                            switch (column5.CrossTab)
                            {
                                case Column5.CrossTabColumnType.Page:
                                    break;
                                case Column5.CrossTabColumnType.Side:
                                    pivotPresentation.SideColumns.Add(reportColumn);
                                    break;
                                case Column5.CrossTabColumnType.Top:
                                    // Top and Value columns are forced visible, overriding the
                                    // OutputColumn setting applied in BuildReportColumn. Side
                                    // columns keep that setting.
                                    reportColumn.IsVisible = true;
                                    pivotPresentation.TopColumns.Add(reportColumn);
                                    break;
                                case Column5.CrossTabColumnType.Value:
                                    reportColumn.IsVisible = true;
                                    pivotPresentation.ValueColumns.Add(reportColumn);
                                    // The matrix total column follows the Atlas5 CrossTabTotal
                                    // flag. The total row is shown whenever the column has any
                                    // aggregation.
                                    reportColumn.ShowMatrixTotalColumn = column5.CrossTabTotal;
                                    reportColumn.ShowMatrixTotalRow = (column5.Aggregation != Aggregation.None);
                                    break;
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates a report column over the Atlas6 column and copies the Atlas5 format string,
        /// visibility (from OutputColumn) and total aggregation.
        /// </summary>
        private ReportColumn BuildReportColumn(Column5 column5, Column column6)
        {
            ReportColumn reportColumn = ReportColumn.CreateReportColumn(column6);
            reportColumn.FormatString = column5.FormatString;
            reportColumn.IsVisible = column5.OutputColumn;
            reportColumn.TotalAggregation = Helper.UpgradeEnum<Aggregation, Common.PCL.Aggregation>(column5.Aggregation);
            return reportColumn;
        }

        /// <summary>
        /// Every client presentation type, including formula tables, temp tables and lookups,
        /// becomes a Cache server query. CalculationOnly keeps its own type, and upload types are
        /// converted with Helper.UpgradeEnum. Any other type throws.
        /// </summary>
        private void UpgradeQueryType(QueryImpl query5, ServerQuery query6)
        {
            Common.PCL.QueryType queryType6;
            switch (query5.QueryType)
            {
                case QueryType.CalculationOnly:
                    queryType6 = Common.PCL.QueryType.CalculationOnly;
                    break;
                case QueryType.Report:
                case QueryType.ColumnarReport:
                case QueryType.ReportCrosstab:
                case QueryType.ColumnarPivot:
                case QueryType.TableFormula:
                case QueryType.TempTable:
                case QueryType.Lookup:
                case QueryType.Cache:
                    queryType6 = Common.PCL.QueryType.Cache;
                    break;
                case QueryType.Upload:
                case QueryType.ExcelWorkbookUpload:
                case QueryType.ExcelWebQueryUpload:
                case QueryType.WordDocumentUpload:
                case QueryType.PowerPointUpload:
                case QueryType.BankStatementUpload:
                case QueryType.JournalUpload:
                    queryType6 = Helper.UpgradeEnum<QueryType, Common.PCL.QueryType>(query5.QueryType);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unsupported Atlas5 type: " + query5.QueryType);
            }
            query6.QueryType = queryType6;
        }

        /// <summary>
        /// These two settings are copied into each child upgrader by CreateUpgrader and read by
        /// UpgradeDataConnection.
        /// </summary>
        public bool IsOverrideConnection { get; set; }
        public string OverrideConnectionName { get; set; }

        /// <summary>
        /// With an Atlas5 connection, the name is the override name when IsOverrideConnection is
        /// set, otherwise the Atlas5 name, and all attributes except RefersTo are copied. Without
        /// an Atlas5 connection, OverrideConnectionName is used even when IsOverrideConnection is
        /// false. Any name that ends up null or empty becomes "Connection".
        /// </summary>
        private void UpgradeDataConnection(QueryImpl query5, ServerQuery query6)
        {
            IDataConnection5 dataConnection5 = query5.DataConnection;

            DataConnection dataConnection6;
            if (dataConnection5 != null)
            {
                dataConnection6 = new DataConnection
                {
                    //This is used to inform user about the old config
                    Name = IsOverrideConnection ? OverrideConnectionName : dataConnection5.Name
                };
                Helper.Copy(dataConnection5.Attributes, dataConnection6.Attributes, "RefersTo");
            }
            else
            {
                dataConnection6 = new DataConnection
                {
                    Name = OverrideConnectionName
                };
            }

            if (string.IsNullOrEmpty(dataConnection6.Name))
            {
                dataConnection6.Name = "Connection";
            }

            query6.DataConnection = dataConnection6;
        }

        /// <summary>
        /// Upgrades are memoized by Atlas5 instance, so a data source reached twice yields the same
        /// Atlas6 object. A root source is created directly. A child source is joined to its
        /// already-upgraded parent, either by relation or by field. Children are then upgraded
        /// recursively and attached by key.
        /// </summary>
        private DataSource UpgradeDataSource(QueryImpl query5, ServerQuery server6, DataSource5 ds5)
        {
            if (QueryContext.DataSources.ContainsKey(ds5))
            {
                return QueryContext.DataSources[ds5];
            }

            Common.PCL.DataSourceType type6 = Helper.UpgradeEnum<DataSourceType, Common.PCL.DataSourceType>(ds5.DataSourceType);

            string name = ds5.Name;
            string label = ds5.Label;
            int id = ds5.Id;

            Common.PCL.DataSourceFetchMode fetchMode6 = Helper.UpgradeEnum<DataSourceFetchMode, Common.PCL.DataSourceFetchMode>(ds5.FetchMode);
            Common.PCL.DataSourceJoinMode joinMode6 = Helper.UpgradeEnum<DataSourceJoinMode, Common.PCL.DataSourceJoinMode>(ds5.JoinMode);

            Common.PCL.Query.DataSource ds6;
            if (String.IsNullOrEmpty(ds5.ParentDataSourceName))
            {
                ds6 = Common.PCL.Query.DataSource.Create(type6, name, label, id);
            }
            else
            {
                // ParentFieldName supplies the child-side field of the join, and RelatedFieldName
                // supplies the parent-side field.
                String childFieldName = ds5.ParentFieldName;
                String parentFieldName = ds5.RelatedFieldName;
                DataSource5 parentDataSource5 = query5.GetDataSource(ds5.ParentFieldDataSourceKey);
                if (parentDataSource5 == null)
                {
                    // This error means the parent key names no data source in the Atlas5 query.
                    // The next error means the parent exists but has not been upgraded yet.
                    throw new Exception(String.Format("Cannot find parent data source '{0}' for child data source '{1}'", ds5.ParentFieldDataSourceKey, ds5.Key));
                }
                Common.PCL.Query.DataSource parentDataSource6;
                if (!QueryContext.DataSources.TryGetValue(parentDataSource5, out parentDataSource6))
                {
                    throw new NullReferenceException(String.Format("Cannot find parent for child data source '{0}'", ds5.Key));
                }

                if (ds5.IsRelationJoin)
                {
                    ds6 = Common.PCL.Query.DataSource.CreateByRelationJoin(type6, name, childFieldName, parentDataSource6);
                }
                else
                {
                    ds6 = Common.PCL.Query.DataSource.CreateByFieldJoin(type6, name, childFieldName, parentDataSource6, parentFieldName);
                }
            }

            ds6.Ignore = ds5.Ignore;
            ds6.RefersTo = ds5.RefersTo;
            ds6.JoinMode = joinMode6;
            ds6.FetchMode = fetchMode6;

            // Registration must come before recursion, because each child looks up this data
            // source as its parent and would otherwise hit the NullReferenceException above.
            QueryContext.DataSources.Add(ds5, ds6);

            foreach (DataSource5 childDataSource5 in ds5.ChildDataSources.Values)
            {
                Common.PCL.Query.DataSource childDataSource6 = UpgradeDataSource(query5, server6, childDataSource5);
                ds6.ChildDataSources.Add(childDataSource6.Key, childDataSource6);
            }

            return ds6;
        }

        /// <summary>
        /// Walks the data source tree depth-first. It upgrades each data source's output fields and
        /// range filters, then recurses into its children. Each child must already be in
        /// QueryContext.DataSources.
        /// </summary>
        private void UpgradeFieldsAndFilters(ServerQuery server6, DataSource5 ds5, Common.PCL.Query.DataSource ds6)
        {
            foreach (FieldOutputField5 fieldOutput5 in ds5.OutputFields.Values)
            {
                FieldOutputField fieldOutput6 = UpgradeOutputField(server6, ds6, fieldOutput5);
                ds6.OutputFields.Add(fieldOutput6.Key, fieldOutput6);
            }
            UpgradeFilters(ds5, ds6);

            foreach (DataSource5 childDs5 in ds5.ChildDataSources.Values)
            {
                UpgradeFieldsAndFilters(server6, childDs5, QueryContext.DataSources[childDs5]);
            }
        }

        /// <summary>
        /// Returns the existing Atlas6 field when QueryContext already maps this Atlas5 field in
        /// query6. Otherwise it creates one on ds6, copies the Atlas5 attributes except the listed
        /// Atlas5-specific ones, copies the remaining properties, and registers the mapping.
        /// </summary>
        private FieldOutputField UpgradeOutputField(ServerQuery query6, Common.PCL.Query.DataSource ds6, FieldOutputField5 field5)
        {
            FieldOutputField field6 = QueryContext.FindOutputField(field5, query6);
            if (field6 == null)
            {
                string fieldName = field5.Name;

                if (ds6.DataSourceType == Common.PCL.DataSourceType.CalloffSecondary)
                {
                    // CalloffSecondary data sources get their field names passed through
                    // DBHelper.RemoveInvalidFieldChars. Other data sources keep the Atlas5 name
                    // unchanged.
                    fieldName = DBHelper.RemoveInvalidFieldChars(fieldName);
                }

                field6 = FieldOutputField.Create(null, fieldName, field5.Label, ds6, field5.Type);
                Helper.Copy(field5.Attributes, field6.Attributes,
                    //Exclude Atlas5-specific attributes
                    "ExcludeAsSortFields", "HierarchyLevel", "ParentHierarchy", "ParentLevelUniqueName",
                    "ExtendedDataType", "HelpText", "Label", "Name", "Type", "StringSize",
                    "ConfigurationKey", "Visible", "EnumType", "DataSource", "DataSourceId",
                    "DataSourceKey", "DataField", "EnumValue", "AllowEditOnCreate", "AllowEdit",
                    "Help", "ArrayLength", "Extends", "ModifiedDateTime", "CreatedDateTime",
                    "ModifiedDate", "CreatedDate", "CreatedTime", "NumberSequence", "MethodCall",
                    "UniqueField", "DefaultValueFromParent", "DefaultValueFromChild",
                    "PositiveFieldKey", "NegativeFieldKey", "OffsetAccountKey", "MethodName",
                    "DisableFieldValidation", "Mandatory",
                    "IsLedgerDimensionField",
                    "IsDefaultDimensionField",
                    "IsLedgerActTypeField",
                    "IsLedgerDimensionWithSegment",
                    "DimensionAttributeRecId",
                    "LookupSource",
                    "DimensionFieldName"
                );

                field6.Aggregation = Helper.UpgradeEnum<Aggregation, Common.PCL.Aggregation>(field5.Aggregation);
                field6.SortOrder = Helper.UpgradeEnum<SortOrder, Common.PCL.SortOrder>(field5.SortOrder);
                field6.Label = field5.Label;
                // The Atlas5 type passed to Create is overwritten here, so every newly created
                // field has type "String".
                field6.Type = "String";//Set default. Set all fields to string query type
                field6.Invert = field5.Invert;
                field6.Selected = field5.Selected;
                field6.IsMethodCall = field5.IsMethodCall;
                field6.NumSeqCondition = Helper.UpgradeEnum<NumberSequenceCondition, Common.PCL.NumberSequenceCondition>(field5.NumSeqCondition);

                field6.Id = field5.Id;
                field6.Value = field5.Value;
                field6.CustomKey = field5.CustomKey;
                field6.FormatString = field5.FormatString;

                QueryContext.Fields.Add(field5, field6);
            }
            return field6;
        }

        /// <summary>
        /// Each Atlas5 range field becomes a FieldString carrying the Atlas5 value and keyed by its
        /// Atlas6 key. CalloffSecondary names are cleaned as for output fields. Attributes are
        /// copied only when both attribute collections exist, leaving out Name, Label, RefersTo and
        /// Type.
        /// </summary>
        private void UpgradeFilters(DataSource5 ds5, Common.PCL.Query.DataSource ds6)
        {
            foreach (KeyValuePair<string, Field5> pair in ds5.RangeFields)
            {
                Field5 field5 = pair.Value;

                string fieldName = field5.Name;
                if (ds6.DataSourceType == Common.PCL.DataSourceType.CalloffSecondary)
                {
                    fieldName = DBHelper.RemoveInvalidFieldChars(fieldName);
                }

                FieldString field6 = new FieldString(field5.Value, ds6, fieldName);

                if (field5.Attributes != null && field6.Attributes != null)
                {
                    //exclude name, label, refersto and type in attributes
                    Helper.Copy(field5.Attributes, field6.Attributes, "Name", "Label", "RefersTo", "Type");
                }

                ds6.RangeFields.Add(field6.Key, field6);
            }
        }

        /// <summary>
        /// A null batch returns null. Otherwise ClearTempTasks(true) is called on the Atlas5 batch
        /// itself before its items are enumerated. Then every item after the first is converted, in
        /// order, into a statement.
        /// </summary>
        public BatchTask UpgradeBatchTask(BatchTaskDetails batch5)
        {
            BatchTask task6 = null;
            if (batch5 != null)
            {
                task6 = new BatchTask();
                batch5.ClearTempTasks(true);
                task6.Title = batch5.Title;

                foreach (BatchUploadTask item5 in Atlas5Utility.EnumerateBatchTaskItems(batch5).Skip(1)) //First task is always a statement
                {
                    Statement statement6 = UpgradeBatchTaskStatement(task6, item5);
                    task6.Statements.Add(statement6);
                }
            }
            return task6;
        }

        /// <summary>
        /// Upload tasks become upload statements built by a fresh child upgrader. Action tasks
        /// become message, refresh or set-text statements, selected by an exact, case-sensitive
        /// action name. Any other task type, or any other action name, throws.
        /// </summary>
        private Statement UpgradeBatchTaskStatement(BatchTask batch6, BatchUploadTask task5)
        {
            UploadTask uploadTask5;
            if ((uploadTask5 = task5 as UploadTask) != null)
            {
                Query5 query5 = uploadTask5.Template;
                Query50Upgrader query50Upgrader = CreateUpgrader();
                // The template is cast with as; a template that is not a QueryImpl reaches
                // UpgradeUploadQuery as null.
                UploadQuery uploadQuery6 = query50Upgrader.UpgradeUploadQuery(query5 as QueryImpl);
                UploadStatement statement6 = new UploadStatement(uploadQuery6);
                statement6.Title = uploadQuery6.Title;

                // The split-by column is kept only when it names an upload column field key,
                // compared case-insensitively. Otherwise a warning goes to this upgrader's
                // CurrentQueryLog and no split column is set.
                string splitByColumn = uploadTask5.SplitByColumn;
                if (!string.IsNullOrEmpty(splitByColumn))
                {
                    //Bug 63d: ensure that SplitByColumnFieldKey exists
                    var uploadFieldKeys = statement6.UploadQuery.UploadTemplates.SelectMany(template => template.Columns).Select(column => column.Field.Key.ToLower()).ToList();

                    // For journal and bank statement uploads, a split column equal (ignoring case)
                    // to the lines query's dataAreaId key is remapped to the header query's
                    // dataAreaId key. This depends on the header-first, lines-last template order
                    // set in UpgradeUploadQuery.
                    if ((statement6.UploadQuery.QueryType == Common.PCL.QueryType.JournalUpload || statement6.UploadQuery.QueryType == Common.PCL.QueryType.BankStatementUpload) && !uploadFieldKeys.Contains(splitByColumn.ToLower()))
                    {
                        IServerQuery serverQuery = statement6.UploadQuery.UploadTemplates.First().Query;
                        string dataAreaIdFieldKey = CompanyOperations.CreateDataAreaIdFilter(statement6.UploadQuery.UploadTemplates.Last().Query).Key;

                        if (splitByColumn.ToLower().Equals(dataAreaIdFieldKey.ToLower()))
                        {
                            splitByColumn = CompanyOperations.CreateDataAreaIdFilter(serverQuery).Key;
                        }
                    }

                    if (uploadFieldKeys.Contains(splitByColumn.ToLower()))
                    {
                        // Only the comparison ignores case; the stored key keeps the casing of the
                        // Atlas5 split column, or of the remapped header key.
                        statement6.SplitByColumnFieldKey = splitByColumn;
                    }
                    else
                    {
                        CurrentQueryLog.AddWarning(string.Format("Batch '{0}': '{1}' - Split-by column not found: '{2}'", batch6.Title, statement6.Title, splitByColumn));
                    }
                }

                return statement6;
            }

            ActionTask actionTask;
            if ((actionTask = task5 as ActionTask) != null)
            {
                ActionTaskTemplate taskTemplate = actionTask.TaskTemplate;
                string action = taskTemplate.ActionName;
                switch (action)
                {
                    // The message comes from the value of the template's first variable.
                    case "Display":
                        //Task example: Field Name="Display" Message="Report completed!"
                        return new ShowMessageStatement()
                        {
                            Message = actionTask.VariableValues[taskTemplate.Variables[0].Name]
                        };
                    case "Refresh":
                        //Task example: Field Name="Refresh"
                        return new RefreshStatement();
                    // The control name comes from the first template variable and the text from
                    // the second, so the variable order matters.
                    case "Inserts":
                        //Task example: Field Name="Inserts" ControlName="LostAndFound" Text=""
                        return new SetTextStatement()
                        {
                            ControlName = actionTask.VariableValues[taskTemplate.Variables[0].Name],
                            Text = actionTask.VariableValues[taskTemplate.Variables[1].Name]
                        };
                    default:
                        throw new Exception("Unsupported batch task: " + action);
                }
            }

            throw new NullReferenceException("Unsupported task type: " + task5.GetType());
        }

        /// <summary>
        /// The child upgrader shares the file log and document context and copies the connection
        /// override settings. It gets its own QueryContext and CurrentQueryLog, so each upload
        /// task's mappings start empty.
        /// </summary>
        private Query50Upgrader CreateUpgrader()
        {
            return new Query50Upgrader(UpgradedFileLog, DocumentContext)
            {
                IsOverrideConnection = this.IsOverrideConnection,
                OverrideConnectionName = this.OverrideConnectionName
            };
        }

        /// <summary>
        /// For each recorded query that uses snapshots, the snapshots are attached and the Atlas6
        /// query is added to UpgradedQueries. Names are resolved against whatever
        /// DocumentContext.SnapshotQueries holds when this runs. Snapshots not yet present there
        /// produce "not found" warnings in the file log.
        /// </summary>
        public void UpgradeQueriesUsingSnapshots()
        {
            if (DocumentContext.QueriesUsingSnapshots.Any())
            {
                foreach (SnapshotQuery snapshotQuery in DocumentContext.QueriesUsingSnapshots)
                {
                    UpgradeSnapshots(snapshotQuery.Query5, snapshotQuery.Query6);
                    DocumentContext.UpgradedQueries.Add(snapshotQuery.Query6);
                }
            }
        }
    }
}
