/*
 * Turns the query wizard's view models into a runnable ClientQuery: a union query holding master
 * queries, each holding server queries with data sources, filters and output fields, plus the
 * columns and the presentation model. BuildNewQuery and BuildMergeQuery each prepare a
 * NewClientQuery and then hand it to BuildClientQuery, which does the real work. That method first
 * builds every server query and relation, then builds columns from the output fields, and then the
 * presentation model. The stages are linked by lookup dictionaries that map view-model fields to
 * model output fields, output fields to server queries and server queries to master queries, so
 * each stage depends on the stage before it having filled them.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using QueryExtension = CyriRen.Atlas6.Common.PCL.PresentationLayer.QueryExtension;
using Query = CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Stateless apart from the Atlas controller, so one builder can be reused for many builds;
    /// every build makes its own lookup dictionaries.
    /// </summary>
    public class NewQueryBuilder 
    {
        /// <summary>
        /// The controller is kept only so BuildServerQuery can resolve each data source to an
        /// Entity by connection name and data source name.
        /// </summary>
        public NewQueryBuilder(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        public IAtlasController Atlas { get; set; }


        #region Build servquery + relations

        /// <summary>
        /// Links the server query just built to an earlier server query in the same master query.
        /// The primary side is found by the index the relation view model reports, and the
        /// secondary side by the current query's position in ServerQueries. It must run after
        /// BuildServerQuery for the current query, because foreign fields come from
        /// outputFieldLookupByViewModel; a target field that was never built there throws
        /// KeyNotFoundException.
        /// </summary>
        void BuildRelation(MasterQuery masterQuery, NewRelation relationViewModel, ServerQuery serverQuery, Dictionary<NewField, FieldOutputField> outputFieldLookupByViewModel)
        {
            // A negative index means no join in the relation names a source field, so there is
            // nothing to join against.
            int primaryServerQueryIndex = relationViewModel.GetSourceQueryIndex();
            if (primaryServerQueryIndex < 0)
                throw new IndexOutOfRangeException("Relation has no source field");

            IServerQuery primaryServerQuery = masterQuery.ServerQueries[primaryServerQueryIndex];
            // Relies on the caller having already added serverQuery to this master query;
            // otherwise IndexOf returns -1.
            int secondServerQueryIndex = masterQuery.ServerQueries.IndexOf(serverQuery);

            ServerQueryRelation newRelationToBuild = new ServerQueryRelation()
            {
                PrimaryServerQueryIndex = primaryServerQueryIndex,
                SecondaryServerQueryIndex = secondServerQueryIndex,
                JoinMode = relationViewModel.JoinMode
            };

            // Each join adds one entry to both key lists, so the lists stay the same length and
            // the nth primary field pairs with the nth foreign field.
            foreach (NewFieldJoin fieldJoin in relationViewModel.FieldJoins)
            {
                // The primary field is looked up by key on the earlier server query's own fields,
                // not through the view-model lookup.
                FieldOutputField primaryField = primaryServerQuery.GetField(fieldJoin.SourceField.Field.Key);
                FieldOutputField foreignField = outputFieldLookupByViewModel[fieldJoin.TargetField];

                newRelationToBuild.PrimaryKeyRelation.Add(primaryField);
                newRelationToBuild.ForeignKeyRelation.Add(foreignField);
            }

            masterQuery.ServerQueryRelations.Add(newRelationToBuild);

        }

        
        /// <summary>
        /// Builds the data sources of one server query and records every output field in both
        /// lookups that BuildClientQuery later uses to place columns. The two dictionaries are
        /// shared across all server queries of one build, so a NewField that appears in two queries
        /// makes the second Add throw.
        /// </summary>
        void BuildServerQuery(ServerQuery serverQuery, 
            NewQuery serverQueryViewModel, 
            Dictionary<NewField, FieldOutputField> outputFieldLookupByViewModel, 
            Dictionary<FieldOutputField, ServerQuery> serverQueryLookupByOutputField)
        {
            // Maps each data-source view model to its built model. It is handed to BuildModel so
            // each data source can see those already built for this query, which makes the order
            // of DataSources part of the result.
            var vmDsLookupByNewDS = new Dictionary<NewDataSource, DataSource>();

            foreach (var dataSourceViewModel in serverQueryViewModel.DataSources)
            {
                // The entity is resolved from the Atlas controller using the connection name and
                // the data source view model's name.
                Entity entity = Atlas.EntityByName(serverQuery.DataConnection.Name, dataSourceViewModel.Name);

                var dataSource = dataSourceViewModel.BuildModel(vmDsLookupByNewDS);
                // Dictionary.Add throws if the same data-source view model appears twice in one
                // query.
                vmDsLookupByNewDS.Add(dataSourceViewModel, dataSource);
                serverQuery.AddDataSource(dataSource);

                //Build filters
                BuildFilters(entity, serverQuery, dataSourceViewModel, dataSource);

                //Build output fields
                foreach (var field in dataSourceViewModel.Fields)
                {
                    var fieldName = field.Name;
                    var fieldLabel = field.DisplayLabel;
                    var type = field.Type;

                    // Each selected field becomes a FieldOutputField on its data source, carrying
                    // sort order, aggregation and invert flag from the field's data properties.
                    var outputField = FieldOutputField.Create(dataSource, fieldName, fieldLabel, type);
                    outputField.SortOrder = field.DataProperties.SortOrder;
                    outputField.Aggregation = field.DataProperties.Aggregation;
                    outputField.Invert = field.DataProperties.IsInvert;

                    // OutputFields is keyed by the output field's key, so two fields producing the
                    // same key on one data source throw here.
                    dataSource.OutputFields.Add(outputField.Key, outputField);
                    // These two entries let the column stage go from a view-model field to its
                    // output field and from there to its server query.
                    outputFieldLookupByViewModel.Add(field, outputField);
                    serverQueryLookupByOutputField.Add(outputField, serverQuery);
                }
            }        
        }

        /// <summary>
        /// Turns each filter that has criteria into a range field on the data source; filters whose
        /// criteria are null or empty are skipped without error.
        /// </summary>
        void BuildFilters(Entity entity, ServerQuery serverQuery, NewDataSource dataSourceViewModel, DataSource dataSource)
        {
            foreach (var filter in dataSourceViewModel.Filters)
            {
                if (!String.IsNullOrEmpty(filter.Criteria))
                {
                    var filterToAdd = new FieldString(filter.Criteria, dataSource, filter.Name);
                    filterToAdd.IsPassThroughFilter = filter.IsPassThrough;

                    filterToAdd.SetLabel(filter.Label);

                    // Criteria beginning with "=" are also passed to SetRefersTo, in addition to
                    // being the filter's value.
                    if (filter.Criteria.StartsWith("="))
                        filterToAdd.SetRefersTo(filter.Criteria);
                        
                    // RangeFields is keyed by the filter's key, so two filters with the same key
                    // on one data source throw.
                    dataSource.RangeFields.Add(filterToAdd.Key, filterToAdd);
                }
            }
        }

        #endregion

        #region Build client queries

        /// <summary>
        /// Maps a presentation type to the matching ClientQuery factory call; for example
        /// ReportMatrix gives a pivot of type Matrix and ChartPie a chart with a Pie series type.
        /// An unlisted value throws ArgumentOutOfRangeException.
        /// </summary>
        static ClientQuery CreateClientQuery(QueryPresentationType queryType)
        {
            switch (queryType)
            {
                case QueryPresentationType.Balance:
                    return ClientQuery.CreateFormula(FormulaType.Balance);
                case QueryPresentationType.Table:
                    return ClientQuery.CreateFormula(FormulaType.Table);
                case QueryPresentationType.ReportSummary:
                    return ClientQuery.CreateReport(ReportType.ReportSummary);
                case QueryPresentationType.ReportList:
                    return ClientQuery.CreateReport(ReportType.ReportList);
                case QueryPresentationType.ReportMatrix:
                    return ClientQuery.CreatePivot(PivotType.Matrix);
                case QueryPresentationType.ReportPivotTable:
                    return ClientQuery.CreatePivot(PivotType.Pivot);
                case QueryPresentationType.Lookup:
                    return ClientQuery.CreateLookup();
                case QueryPresentationType.ChartBar:
                    return ClientQuery.CreateChart(SeriesType.Bar);
                case QueryPresentationType.ChartLine:
                    return ClientQuery.CreateChart(SeriesType.Line);
                case QueryPresentationType.ChartArea:
                    return ClientQuery.CreateChart(SeriesType.Area);
                case QueryPresentationType.ChartPie:
                    return ClientQuery.CreateChart(SeriesType.Pie);
                case QueryPresentationType.ChartScatter:
                    return ClientQuery.CreateChart(SeriesType.Scatter);
                case QueryPresentationType.Cache:
                    return ClientQuery.CreateCache();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Wraps a single query view model in a fresh NewClientQuery and builds it. The
        /// presentation view model picked here must match the type, because BuildClientQuery
        /// branches on the presentation's runtime type while CreateClientQuery uses Type.
        /// ReportList and ReportSummary share NewReport, and both matrix types share NewMatrix, so
        /// only Type keeps them apart.
        /// </summary>
        public ClientQuery BuildNewQuery(NewQuery queryViewModel, List<IQueryProperties> queryProperties)
        {
            QueryPresentationType queryType = queryViewModel.Type;
            var clientQueryViewModel = new NewClientQuery();
            clientQueryViewModel.Queries.Add(queryViewModel);
            clientQueryViewModel.Type = queryType;
            clientQueryViewModel.Title = queryViewModel.Title;

            switch (queryType)
            {
                case QueryPresentationType.Balance:
                case QueryPresentationType.Table:
                    // Balance and Table share NewFormula; the formula type is taken from the query
                    // type.
                    clientQueryViewModel.Presentation = new NewFormula
                    {
                        FormulaType = queryType == QueryPresentationType.Balance ? FormulaType.Balance : FormulaType.Table
                    };
                    break;
                case QueryPresentationType.ReportList:
                case QueryPresentationType.ReportSummary:
                    clientQueryViewModel.Presentation = new NewReport();
                    break;
                case QueryPresentationType.ChartBar:
                case QueryPresentationType.ChartLine:
                case QueryPresentationType.ChartArea:
                case QueryPresentationType.ChartPie:
                case QueryPresentationType.ChartScatter:
                    clientQueryViewModel.Presentation = new NewChart();
                    break;
                case QueryPresentationType.ReportMatrix:
                case QueryPresentationType.ReportPivotTable:
                    clientQueryViewModel.Presentation = new NewMatrix();
                    break;
                case QueryPresentationType.Lookup:
                    clientQueryViewModel.Presentation = new NewLookup();
                    break;
                case QueryPresentationType.Cache:
                    clientQueryViewModel.Presentation = new NewCache();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Fields are added through OnAddOutputField rather than directly, so the client view
            // model can update its own output field list.
            foreach (NewField selectedField in queryViewModel.SelectedFields)
            {
                clientQueryViewModel.OnAddOutputField(selectedField);
            }

            //now build new query
            clientQueryViewModel.LoadProperties(queryProperties);
            return BuildClientQuery(clientQueryViewModel);
        }


        /// <summary>
        /// Adds another query to an existing client view model and rebuilds the whole ClientQuery
        /// from all its queries. The target view model is changed in place: the query is appended
        /// and its fields are added, so calling this twice with the same query adds it twice.
        /// </summary>
        public ClientQuery BuildMergeQuery(NewQuery queryViewModel, NewClientQuery targetMergeQuery)
        {
            // For non-formula queries, the target fields of the relation's joins are hidden, and
            // join entries with no target are skipped; formula queries keep them visible.
            if (!queryViewModel.IsFormula)
            {
                foreach (var newFieldTarget in queryViewModel.Relation.FieldJoins.Select(fieldJoin => fieldJoin.TargetField).Where(field => field != null))
                {
                    newFieldTarget.StyleProperties.IsVisible = false;
                }
            }

            targetMergeQuery.Queries.Add(queryViewModel);

            //Get fields that are not yet included and add them
            foreach (NewField filterField in queryViewModel.SelectedFields)
            {
                targetMergeQuery.OnAddOutputField(filterField);
            }

            return BuildClientQuery(targetMergeQuery);
        }

        /// <summary>
        /// Builds the complete ClientQuery from a client view model in five stages: server queries
        /// and relations, the server-to-master lookup, columns for output fields, wiring of
        /// calculated columns, the presentation model, and then a data source cleanup. Any output
        /// field, group or axis field that refers to a field not built in the first stage makes a
        /// dictionary lookup throw.
        /// </summary>
        public ClientQuery BuildClientQuery(NewClientQuery clientQueryViewModel)
        {
            var outputFieldLookupByViewModel = new Dictionary<NewField, FieldOutputField>();
            var serverQueryLookupByOutputField = new Dictionary<FieldOutputField, ServerQuery>();
            var masterLookupByServerQuery = new Dictionary<IServerQuery, IMasterQuery>();

            ClientQuery clientQuery = CreateClientQuery(clientQueryViewModel.Type);
            clientQuery.ContentControlTitle = clientQueryViewModel.Title;

            if (clientQueryViewModel.ContextQueries != null)
            {
                // Context queries are cloned, so the built query does not share the view model's
                // instance.
                clientQuery.ContextQueries = clientQueryViewModel.ContextQueries.Clone();
            }


            // One union query is the root; the first master query is created up front and further
            // ones only for standalone types.
            var rootQuery = new UnionQuery();
            //Build queries
            rootQuery.MasterQueries.Clear();
            clientQuery.UnionQuery = rootQuery;
            var currentMasterQuery = new MasterQuery(false);
            rootQuery.AddMasterQuery(currentMasterQuery);

            // Balance and Table are standalone: each server query gets its own master query and
            // relations are not built. For every other type all server queries share one master
            // query and are joined.
            bool isStandaloneQuery = false;
            if (clientQueryViewModel.Type == QueryPresentationType.Balance || clientQueryViewModel.Type == QueryPresentationType.Table)
            {
                isStandaloneQuery = true;
            }

            // Only Balance presentations produce Balance server queries; every other presentation
            // type uses Value.
            QueryType queryTypeToSet = clientQueryViewModel.Type == QueryPresentationType.Balance ? QueryType.Balance : QueryType.Value;

            bool isFirstQuery = true;
            foreach (var serverQueryViewModel in clientQueryViewModel.Queries)
            {
                if (serverQueryViewModel == null)
                    throw new NullReferenceException("Null query unexpected");

                if (serverQueryViewModel.Connection == null)
                    throw new NullReferenceException("Query's connection cannot be null");

                // With two queries in a Table presentation, the first goes into the initial master
                // query and the second into a new one, giving two master queries.
                if (!isFirstQuery && isStandaloneQuery)
                {
                    currentMasterQuery = new MasterQuery(false);
                    rootQuery.AddMasterQuery(currentMasterQuery);
                }


                DataConnection dataConnection = serverQueryViewModel.Connection.BuildModel();

                ServerQuery serverQuery = new ServerQuery()
                {
                    DataConnection = dataConnection,
                    QueryType = queryTypeToSet
                };

                // The server query is added before it is built so BuildRelation can find its index
                // in the master query.
                currentMasterQuery.AddServerQuery(serverQuery);

                BuildServerQuery(serverQuery, serverQueryViewModel, outputFieldLookupByViewModel,serverQueryLookupByOutputField);

                // The first query is the primary side of any join, so it never gets a relation
                // even if its view model carries one.
                if (serverQueryViewModel.Relation != null && !isStandaloneQuery && !isFirstQuery)
                {
                    BuildRelation(currentMasterQuery, serverQueryViewModel.Relation, serverQuery, outputFieldLookupByViewModel);

                }

                isFirstQuery = false;
            }

            // Properties are applied once the union query structure exists.
            clientQueryViewModel.Properties.Build(clientQuery);

            
            // Reverse lookup from server query to master query, so each field column can be added
            // to the master that owns its data.
            foreach (IMasterQuery masterQuery  in clientQuery.UnionQuery.MasterQueries)
            {
                foreach (IServerQuery serverQuery  in masterQuery.ServerQueries)
                {
                    masterLookupByServerQuery.Add(serverQuery, masterQuery);
                }
            }

          
            // The first map lets calculated columns, reports, charts and lookups find the column
            // built for an output field. The second holds the calculated columns whose
            // dependencies are wired in the second pass below.
            var outputColumnLookupByOutputField = new Dictionary<IOutputField, Column>();
            var calculatedFieldColumnLookupByFormulaCalcField = new Dictionary<CalculatedField, Column>();

            //Build output columns from output fields
            foreach (IOutputField outputField in clientQueryViewModel.OutputFields)
            {
                // Output fields are either wizard fields or calculated fields; any other
                // implementation matches neither branch and gets no column.
                var newField = outputField as NewField;
                var calculatedField = outputField as CalculatedField;

                if (newField != null)
                {
                    // Goes view-model field to output field to server query to master query; a
                    // field not built from this client's queries throws KeyNotFoundException.
                    var fieldOutputField = outputFieldLookupByViewModel[newField];
                    var serverQuery = serverQueryLookupByOutputField[fieldOutputField];
                    var master = masterLookupByServerQuery[serverQuery];

                        // The field column goes both to its own master query and to the union
                        // query's column list.
                        var fieldColumn = Column.CreateFieldColumn(serverQuery, fieldOutputField, 0);
                        fieldColumn.Label = newField.DisplayLabel;
                        fieldColumn.CustomLabel = newField.CustomLabel;

                        // The model's DataRounding is taken from the view model's DateRounding
                        // property.
                        fieldColumn.Field.DataRounding = newField.DataProperties.DateRounding;
                        master.Columns.Add(fieldColumn);

                        clientQuery.UnionQuery.Columns.Add(fieldColumn);

                        outputColumnLookupByOutputField.Add(outputField, fieldColumn);
                }
                else if (calculatedField != null)
                {
                    // Calculation, running balance and percentage columns depend on other columns,
                    // so they are recorded for the second pass; rank and managed columns need no
                    // wiring.
                    Column outputColumn;
                    switch (calculatedField.Type)
                    {
                        case CalculationType.Calculation:
                            // Created with an empty formula that the second pass replaces once
                            // every column exists.
                            var formatColumn = Column.CreateFormatColumn("");
                            calculatedFieldColumnLookupByFormulaCalcField.Add(calculatedField, formatColumn);
                            outputColumn = formatColumn;
                            break;
                        case CalculationType.RunningBalance:
                            var runningColumn = Column.CreateRunningBalanceColumn();
                            calculatedFieldColumnLookupByFormulaCalcField.Add(calculatedField, runningColumn);
                            outputColumn = runningColumn;
                            break;
                        case CalculationType.Percentage:
                            var percentageColumn = Column.CreatePercentageColumn();
                            calculatedFieldColumnLookupByFormulaCalcField.Add(calculatedField, percentageColumn);
                            outputColumn = percentageColumn;
                            break;
                        case CalculationType.Ranking:
                            outputColumn = Column.CreateRankColumn();
                            break;
                        case CalculationType.Managed:
                            outputColumn = Column.CreateManagedColumn(string.Empty);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    outputColumn.Name = calculatedField.Name;
                    outputColumn.CustomLabel = calculatedField.CustomLabel;
                    outputColumn.Label = calculatedField.DisplayLabel;
                    outputColumnLookupByOutputField.Add(calculatedField, outputColumn); //this step needed so manage mode can work
 

                        // Calculated columns go to the master query created last, which is the
                        // only master query unless the type is Balance or Table.
                        currentMasterQuery.Columns.Add(outputColumn);
                        clientQuery.UnionQuery.Columns.Add(outputColumn);
                }
            }

            // Runs after all columns exist, because a calculated column may depend on output
            // fields listed after it.
            foreach (var keyValuePair in calculatedFieldColumnLookupByFormulaCalcField)
            {
                var calculatedVm = keyValuePair.Key;
                var agg = keyValuePair.Value;

                switch (calculatedVm.Type)
                {
                    case CalculationType.Calculation:
                        var formula = calculatedVm.Formula;

                        // Each column placeholder in the formula holds an index into the
                        // calculated field's own Fields list and is rewritten to that field's
                        // position in the client's OutputFields. For example, if placeholder 1
                        // refers to the field that is fourth in OutputFields, it is rewritten with
                        // location 3 using COLUMN_FORMAT.
                        formula = Regex.Replace(formula, FormulaConstants.COLUMN_REGEX_PATTERN, (match =>
                        {
                            // A placeholder whose group is not an integer makes Int32.Parse throw;
                            // an index beyond Fields throws when Fields is indexed.
                            int betweenMarkerIndex = Int32.Parse(match.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);

                            if (betweenMarkerIndex < 0)
                                throw new IndexOutOfRangeException("Dependent field not in calculated field");

                            var dependentField = calculatedVm.Fields[betweenMarkerIndex];
                            // Matching uses Equals, so a dependent field equal to an output field,
                            // not just the same instance, is found.
                            int location = clientQueryViewModel.OutputFields.IndexOf(item => item.Equals(dependentField));
                            if (location < 0)
                                throw new IndexOutOfRangeException("Dependent field not in output fields");

                            return string.Format(FormulaConstants.COLUMN_FORMAT, location);
                        }));

                        ((FormatColumn)agg).Formula = formula;
                        break;
                    case CalculationType.RunningBalance:
                        // Running balance and percentage use only the first dependent field; with
                        // no fields the value column is left unset.
                        if (calculatedVm.Fields.Any())
                        {
                            var ccc = (RunningBalanceColumn)agg;
                            ccc.ValueColumn = outputColumnLookupByOutputField[calculatedVm.Fields[0]];
                        }
                        break;
                    case CalculationType.Percentage:
                        if (calculatedVm.Fields.Any())
                        {
                            var pcColumn = (PercentageColumn)agg;
                            pcColumn.ValueColumn= outputColumnLookupByOutputField[calculatedVm.Fields[0]];
                        }
                        break;
                }

            }


            //Map output column to report column (UI)
            var reportColumnLookupByViewModel = new Dictionary<IOutputField, ReportColumn>();

            //Build presentation (if report)
            if (clientQueryViewModel.Presentation is NewFormula)
            {
                // A formula presentation gets one global formula computed from all output fields,
                // plus number style settings copied from the view model.
                NewFormula formulaViewModel = clientQueryViewModel.Formula;
                FormulaPresentation formulaModel = clientQuery.Formula;

                var formula = formulaViewModel.GetGlobalFormula(clientQueryViewModel.OutputFields);
                formulaModel.Formula = formula;
                formulaModel.Style.NumDecimals = formulaViewModel.NumDecimals;
                formulaModel.Style.IsInvertSign = formulaViewModel.InvertValue;
                formulaModel.Style.InsertMethod = formulaViewModel.InsertMethod;
                formulaModel.Style.IsShowThousandSeparator = formulaViewModel.ShowThousandsSeparator;
            }
            else if (clientQueryViewModel.Presentation is NewReport)
            {
                // A report copies its style from the view model's properties. Insert method is
                // Rows when IsRowInsert is set and Columns otherwise.
                NewReport reportViewModel = clientQueryViewModel.Report;
                var reportModel = (ReportPresentation)clientQuery.Report;

                reportModel.Style.IsInteractive = reportViewModel.Properties.IsInteractive;
                reportModel.Style.IsRetainFullFormat = reportViewModel.Properties.IsRetainFullFormat;
                reportModel.Style.Layout = reportViewModel.Properties.Layout;
                if (reportViewModel.Properties.IsRowInsert)
                {
                    reportModel.Style.ReportInsertMethod = ReportInsertType.Rows;
                }
                else
                {
                    reportModel.Style.ReportInsertMethod = ReportInsertType.Columns;
                }
                reportModel.Style.IsShowColumnHeadings = reportViewModel.IsShowHeaders;

                //Create output columns
                foreach (IOutputField outputField in reportViewModel.OutputColumns)
                {
                    Column queryColumn = outputColumnLookupByOutputField[outputField];
                    ReportColumn reportAs = CreateReportColumn(queryColumn, outputField);

                    reportModel.OutputColumns.Add(reportAs);
                    // Recorded so the group totals below can find the report column for each
                    // output field.
                    reportColumnLookupByViewModel.Add(outputField, reportAs);
                }

                //Create groups
                foreach (var newGroup in reportViewModel.Groups)
                {
                    // The group header column is built directly from the query column rather than
                    // through CreateReportColumn, so only its format string is copied from the
                    // field's style.
                    var reportGroup = new ReportGroup();
                    ReportColumn groupBreakReportColumn = ReportColumn.CreateReportColumn(outputColumnLookupByOutputField[newGroup.Column]);
                    groupBreakReportColumn.FormatString = newGroup.Column.StyleProperties.Format ?? string.Empty;
                    reportGroup.HeaderColumns.Add(groupBreakReportColumn);

                    reportModel.Groups.Add(reportGroup);

                    //Column totals
                    reportGroup.ColumnTotals = new List<GroupColumnTotal>();
                    // Each group gets one total entry per report output column. IsShowTotal is
                    // taken from the field's GroupTotals entry for this same group object; with no
                    // entry the total keeps its default.
                    foreach (var outputField in reportViewModel.OutputColumns)
                    {
                        var groupBreakColumnTotal = new GroupColumnTotal(reportColumnLookupByViewModel[outputField]);
                        reportGroup.ColumnTotals.Add(groupBreakColumnTotal);

                        var groupTotal =
                            outputField.StyleProperties.GroupTotals.FirstOrDefault(g => g.Group == newGroup);
                        if (groupTotal != null)
                        {
                            groupBreakColumnTotal.IsShowTotal = groupTotal.IsShowTotal;
                        }
                    }
                }
            }
            else if (clientQueryViewModel.Presentation is NewChart)
            {
                // The chart uses the first visible X-axis field for every series, and each visible
                // Y-axis field becomes one series.
                var chart = clientQueryViewModel.Chart;
                var chartModel = clientQuery.Chart;
                chartModel.Style = chart.ChartStyle.BuildModel();
                var xAxisField = chart.XAxisColumns.FirstOrDefault(f => f.StyleProperties.IsVisible);

                foreach (var yAxisField in chart.YAxisColumns.Where(f => f.StyleProperties.IsVisible))
                {
                    var yAxisName = yAxisField.DisplayLabel;

                    var seriesModel = new Series()
                    {
                        Label = yAxisName,
                        Type = yAxisField.StyleProperties.ChartStyle.SeriesType,
                        XAxisColumn = outputColumnLookupByOutputField[xAxisField],
                        YAxisColumn = outputColumnLookupByOutputField[yAxisField],
                        ShowLabel = yAxisField.StyleProperties.ChartStyle.CanShowLabels && yAxisField.StyleProperties.ChartStyle.ShowLabel,
                        UseSpline = yAxisField.StyleProperties.ChartStyle.CanUseSpline && yAxisField.StyleProperties.ChartStyle.IsUseSpline
                    };

                    chartModel.Series.Add(seriesModel);
                    seriesModel.ContextQueries = yAxisField.ContextQueries;
                }
            }
            else if (clientQueryViewModel.Presentation is NewMatrix)
            {
                // A matrix copies the same style settings as a report, but only visible side, top
                // and value fields become report columns.
                var matrix = clientQueryViewModel.Matrix;
                var matrixModel = clientQuery.Report as PivotPresentation;

                matrixModel.Style.IsInteractive = matrix.Properties.IsInteractive;
                matrixModel.Style.IsRetainFullFormat = matrix.Properties.IsRetainFullFormat;


                if (matrix.Properties.IsRowInsert)
                {
                    matrixModel.Style.ReportInsertMethod = ReportInsertType.Rows;
                }
                else
                {
                    matrixModel.Style.ReportInsertMethod = ReportInsertType.Columns;
                }

                matrixModel.Style.Layout = matrix.Properties.Layout;

                foreach (IOutputField field in matrix.SideColumns.Where(newField => newField.StyleProperties.IsVisible))
                {
                    Column queryColumn = outputColumnLookupByOutputField[field];
                    ReportColumn reportAs = CreateReportColumn(queryColumn, field);

                    matrixModel.SideColumns.Add(reportAs);
                    reportColumnLookupByViewModel.Add(field, reportAs);
                }

                foreach (IOutputField field in matrix.TopColumns.Where(newField => newField.StyleProperties.IsVisible))
                {
                    Column queryColumn = outputColumnLookupByOutputField[field];
                    ReportColumn reportAs = CreateReportColumn(queryColumn, field);

                    matrixModel.TopColumns.Add(reportAs);
                    reportColumnLookupByViewModel.Add(field, reportAs);
                }

                foreach (IOutputField field in matrix.ValueColumns.Where(newField => newField.StyleProperties.IsVisible))
                {
                    Column queryColumn = outputColumnLookupByOutputField[field];
                    ReportColumn reportAs = CreateReportColumn(queryColumn, field);

                    matrixModel.ValueColumns.Add(reportAs);
                    reportColumnLookupByViewModel.Add(field, reportAs);
                }

                //and now build groups...
                foreach (var newGroup in matrix.Groups)
                {
                    var reportGroup = new ReportGroup();
                    var groupBreakReportColumn = ReportColumn.CreateReportColumn(outputColumnLookupByOutputField[newGroup.Column]);
                    groupBreakReportColumn.FormatString = newGroup.Column.StyleProperties.Format ?? string.Empty;
                    // Unlike the report branch, matrix group headers are always forced visible.
                    groupBreakReportColumn.IsVisible = true;
                    reportGroup.HeaderColumns.Add(groupBreakReportColumn);

                    matrixModel.Groups.Add(reportGroup);

                    //Column totals
                    reportGroup.ColumnTotals = new List<GroupColumnTotal>();

                    // Matrix group totals cover visible side and value columns only; top columns
                    // get no total entries.
                    foreach (var outputField in matrix.SideColumns.Concat(matrix.ValueColumns)
                        .Where(newField => newField.StyleProperties.IsVisible))
                    {
                        var groupBreakColumnTotal = new GroupColumnTotal(reportColumnLookupByViewModel[outputField]);
                        reportGroup.ColumnTotals.Add(groupBreakColumnTotal);

                        var groupTotal =
                            outputField.StyleProperties.GroupTotals.FirstOrDefault(g => g.Group == newGroup);
                        if (groupTotal != null)
                        {
                            groupBreakColumnTotal.IsShowTotal = groupTotal.IsShowTotal;
                        }
                    }
                }
            }
            else if (clientQueryViewModel.Presentation is NewLookup)
            {
                // Lookup columns are built for every listed field, and each column's visibility
                // comes from its style.
                var lookupModel = clientQuery.Lookup;

                foreach (IOutputField field in clientQueryViewModel.Lookup.Columns)
                {
                    Column queryColumn = outputColumnLookupByOutputField[field];
                    ReportColumn reportAs = CreateReportColumn(queryColumn, field);

                    lookupModel.Columns.Add(reportAs);
                }
            }

            //clear client table from execution context
            foreach (IServerQuery serverQuery in clientQuery.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
            {
                // CleanDataSource fills the list with data source names starting from the primary
                // data source, and RemoveDataSources then drops those names from the server query.
                var dataSources = new List<string>();
                serverQuery.PrimaryDataSource.CleanDataSource(dataSources);

                serverQuery.RemoveDataSources(dataSources);
            }


            return clientQuery;
        }

        /// <summary>
        /// Wraps a query column in a report column and copies the field's display settings onto it:
        /// visibility, format, total aggregation, grand and matrix totals, lookup return location
        /// and context queries. A null format becomes an empty string.
        /// </summary>
        static ReportColumn CreateReportColumn(Column column, IOutputField outputField)
        {
            var reportAs = ReportColumn.CreateReportColumn(column);
            reportAs.IsVisible = outputField.StyleProperties.IsVisible;
            reportAs.FormatString = outputField.StyleProperties.Format ?? string.Empty;
            reportAs.TotalAggregation = outputField.StyleProperties.TotalAggregation;

            reportAs.ShowGrandTotal = outputField.StyleProperties.IsShowGrandTotal;
            reportAs.ShowMatrixTotalRow = outputField.StyleProperties.IsMatrixTotalRow;
            reportAs.ShowMatrixTotalColumn = outputField.StyleProperties.IsMatrixTotalColumn;

            reportAs.LookupReturnLocation = outputField.StyleProperties.LookupReturnLocation;
            reportAs.ContextQueries = outputField.ContextQueries;

            return reportAs;
        }

        #endregion


    }
}
