/*
 * Turns a stored ClientQuery model into the wizard's editable view-model tree, a NewClientQuery.
 * Load first builds one NewQuery per server query, with its data sources, filters and fields, and
 * records each model output field's view-model counterpart in _fieldsLookup. It then marks
 * selected fields and rebuilds join relations for each master query. Next it creates output and
 * calculated fields and wires the column references inside calculated fields. Last, it builds the
 * presentation view model (formula, report, chart, matrix, lookup or cache), and subclasses supply
 * connections, filters and fields through the abstract factory methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;
using NewChart = CyriRen.Atlas6.Controls.MVM.Wizards.Query.NewChart;
using NewChartOptions = CyriRen.Atlas6.Controls.MVM.Wizards.Query.NewChartOptions;
using NewReport = CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation.NewReport;
using NewFormula = CyriRen.Atlas6.Controls.MVM.Wizards.Query.NewFormula;
using NewQuery = CyriRen.Atlas6.Controls.MVM.Wizards.Query.NewQuery;
using NewClientQuery = CyriRen.Atlas6.Controls.MVM.Wizards.Query.NewClientQuery;
using DataSource = CyriRen.Atlas6.Common.PCL.Query.DataSource;
using NewDataSource = CyriRen.Atlas6.Controls.MVM.Wizards.Query.NewDataSource;
using FormulaPresentation = CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.FormulaPresentation;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Holds per-load state in _fieldsLookup and Query, so one instance reflects only the most
    /// recent Load call.
    /// </summary>
    public abstract class NewQueryLoaderBase
    {
        /// <summary>
        /// Keyed by model field instance and filled by LoadServerQuery; output columns and
        /// selections resolve their NewField through it, and a missing key throws.
        /// </summary>
        private Dictionary<FieldOutputField, NewField> _fieldsLookup;

        /// <summary>
        /// Assigned at the start of Load and returned at the end; the presentation branches and
        /// EvaluateRelationStates work on this same object.
        /// </summary>
        protected NewClientQuery Query { get; set; }

        /// <summary>
        /// Called once per FieldString range field of a data source; LoadServerQuery sets Criteria
        /// on the result and then adds it to that data source.
        /// </summary>
        protected abstract NewFilter CreateFilter(CyriRen.Atlas6.Common.PCL.Query.FieldString filterModel, NewDataSource ds);

        /// <summary>
        /// Called once per model output field; LoadServerQuery copies aggregation, sort order and
        /// invert onto the result and registers it in _fieldsLookup.
        /// </summary>
        protected abstract NewField CreateOutputField(NewDataSource ds, FieldOutputField outputModel);

        /// <summary>
        /// Called once per server query with the name of the model's data connection.
        /// </summary>
        protected abstract NewDataConnection CreateConnection(string connectionName);

        /// <summary>
        /// Runs in dependency order: server queries, then selections and relations, then output
        /// fields, then calculated-field references, then presentation; each step reads collections
        /// built by the one before it.
        /// </summary>
        public NewClientQuery Load(ClientQuery clientQuery)
        {
            var clientQueryViewModel = new NewClientQuery();
            Query = clientQueryViewModel;
            Query.Title = clientQuery.ContentControlTitle;
            Query.ContextQueries = clientQuery.ContextQueries;
            {
                // Type must be set here, before the server-query loop, because each loaded
                // NewQuery copies Query.Type.
                clientQueryViewModel.Type = NewQuery.GetQueryType(clientQuery);
            }
            var union = clientQuery.UnionQuery;
            var outputColumns = union.Columns;
            // Created fresh for every Load; LoadServerQuery adds entries to it, so it must exist
            // before the loop below runs.
            _fieldsLookup = new Dictionary<FieldOutputField, NewField>();

            // Each list keeps the order of master.ServerQueries, because LoadMasterRelations
            // resolves relation indices by position in that list.
            Dictionary<IMasterQuery, List<NewQuery>> viewModelMasterServersQueries = new Dictionary<IMasterQuery, List<NewQuery>>();
            foreach (var master in union.MasterQueries)
            {
                var serverQueries = new List<NewQuery>();
                foreach (var serverModel in master.ServerQueries)
                {
                    // LoadServerQuery also appends to clientQueryViewModel.Queries, so Queries
                    // ends up ordered by master, then by server query.
                    var serverQuery = LoadServerQuery(clientQueryViewModel, serverModel);
                    serverQuery.Type = Query.Type;

                    serverQueries.Add(serverQuery);
                }

                viewModelMasterServersQueries.Add(master, serverQueries);
            }

            // Runs only after every server query is loaded, so every field column can be found in
            // _fieldsLookup.
            foreach (var master in union.MasterQueries)
            {
                foreach (var column in outputColumns)
                {
                    // Skips calculated columns and field columns owned by another master query's
                    // server queries.
                    if (!(column is FieldColumn outputField) || !master.ServerQueries.Contains(outputField.ServerQuery)) continue;

                    {
                        var field = _fieldsLookup[outputField.Field];
                        // Selection follows the order of the output columns, and it has to happen
                        // before LoadMasterRelations, which builds link fields and join targets
                        // from SelectedFields.
                        field.DataSource.Query.SelectedFields.Add(field);
                    }
                }

                List<NewQuery> serverQueries = viewModelMasterServersQueries[master];
                LoadMasterRelations(clientQueryViewModel, master, serverQueries);
            }

            clientQueryViewModel.Properties.Load(clientQuery);

            Dictionary<Column, CalculatedField> calculatedFields = new Dictionary<Column, CalculatedField>();
            // Every presentation branch below resolves its columns through this map, so a
            // presentation column not in union.Columns raises KeyNotFoundException.
            Dictionary<Column, IOutputField> outputColumnLookup = new Dictionary<Column, IOutputField>();

            foreach (var outputColumn in outputColumns)
            {
                var customLabel = outputColumn.Label;
                // The column's CustomLabel goes into ResolveColumnLabel's customLabel parameter
                // and its Label into customDisplayLabel, so the base override stores the column's
                // Label as CustomDisplayLabel.
                var customDisplayLabel = outputColumn.CustomLabel;

                IOutputField newOutputField;
                if (outputColumn is FieldColumn fieldOutputColumn)
                {
                    // Field columns reuse the NewField built during server-query loading, so the
                    // same object is both selected in its data source and listed as an output
                    // field.
                    var field = _fieldsLookup[fieldOutputColumn.Field];
                    newOutputField = field;
                    field.DataProperties.DateRounding = fieldOutputColumn.Field.DataRounding;
                }
                else
                {
                    FormatColumn formatOutputColumn;
                    RunningBalanceColumn runningBalanceColumn;
                    PercentageColumn percentageColumn;
                    ManagedColumn managedColumn;
                    RankColumn rankColumn;

                    // Each non-field column class maps to a CalculatedField with a matching
                    // CalculationType; formulas and referenced fields are filled in by the later
                    // pass over calculatedFields.
                    if ((formatOutputColumn = outputColumn as FormatColumn) != null)
                    {
                        var newCalculatedField = new CalculatedField
                        {
                            Name = outputColumn.Name,
                            Type = CalculationType.Calculation
                        };
                        newOutputField = newCalculatedField;

                        calculatedFields.Add(outputColumn, newCalculatedField);
                    }
                    else if ((runningBalanceColumn = outputColumn as RunningBalanceColumn) != null)
                    {
                        var newCalculatedField = new CalculatedField
                        {
                            Name = outputColumn.Name,
                            Type = CalculationType.RunningBalance
                        };
                        newOutputField = newCalculatedField;

                        calculatedFields.Add(outputColumn, newCalculatedField);
                    }
                    else if ((percentageColumn = outputColumn as PercentageColumn) != null)
                    {
                        var newCalculatedField = new CalculatedField
                        {
                            Name = outputColumn.Name,
                            Type = CalculationType.Percentage
                        };
                        newOutputField = newCalculatedField;

                        calculatedFields.Add(outputColumn, newCalculatedField);
                    }
                    else if ((managedColumn = outputColumn as ManagedColumn) != null)
                    {
                        var newCalculatedField = new CalculatedField
                        {
                            Name = outputColumn.Name,
                            Type = CalculationType.Managed
                        };
                        newOutputField = newCalculatedField;

                        calculatedFields.Add(outputColumn, newCalculatedField);
                    }
                    else if ((rankColumn = outputColumn as RankColumn) != null)
                    {
                        var newCalculatedField = new CalculatedField
                        {
                            Name = outputColumn.Name,
                            Type = CalculationType.Ranking
                        };
                        newOutputField = newCalculatedField;

                        calculatedFields.Add(outputColumn, newCalculatedField);
                    }
                    else
                    {
                        // An unrecognised column kind keeps the default Type, which no case of the
                        // later switch handles, so its Fields stay empty; Managed and Ranking
                        // fields get no references either.
                        var newCalculatedField = new CalculatedField
                        {
                            Name = outputColumn.Name
                        };
                        newOutputField = newCalculatedField;

                        calculatedFields.Add(outputColumn, newCalculatedField);
                    }
                }

                newOutputField.CustomLabel = customDisplayLabel;
                ResolveColumnLabel(newOutputField, customDisplayLabel, customLabel);

                // OutputFields keeps the order of union.Columns, and the formula rewriting below
                // relies on that to turn a column position into a field.
                clientQueryViewModel.OutputFields.Add(newOutputField);
                outputColumnLookup.Add(outputColumn, newOutputField);
            }

            // This is a second pass because a calculated column can reference any output column,
            // including ones after it, which exist only once the loop above finishes.
            foreach (var kv in calculatedFields)
            {
                var outputField = kv.Value;
                var modelField = kv.Key;

                switch (outputField.Type)
                {
                    case CalculationType.Calculation:
                        // Each column reference in the model formula holds a position in the whole
                        // output list; it is rewritten to a position in this field's own Fields
                        // list, and a field is appended the first time it is referenced. Example:
                        // references to columns 4, 2, 4 give Fields [col4, col2] and rewritten
                        // indices 0, 1, 0.
                        outputField.Formula = Regex.Replace(((FormatColumn)modelField).Formula, FormulaConstants.COLUMN_REGEX_PATTERN,
                            match =>
                            {
                                // int.Parse throws on a non-numeric group, and the OutputFields
                                // indexer throws if the position is past the end of the list.
                                var oldIndex = int.Parse(match.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);
                                var f = clientQueryViewModel.OutputFields[oldIndex];

                                var index = outputField.Fields.IndexOf(f);
                                if (index < 0)
                                {
                                    index = outputField.Fields.Count;
                                    outputField.Fields.Add(f);
                                }

                                return string.Format(FormulaConstants.COLUMN_FORMAT, index);
                            });
                        break;

                    case CalculationType.RunningBalance:
                        var oldRunningBalanceColumn = ((RunningBalanceColumn)modelField).ValueColumn;
                        // A running balance with no ValueColumn keeps an empty Fields list.
                        if (oldRunningBalanceColumn != null)
                        {
                            // The referenced column must be in union.Columns, or the lookup
                            // throws.
                            outputField.Fields.Add(outputColumnLookup[oldRunningBalanceColumn]);
                        }
                        break;

                    case CalculationType.Percentage:
                        var oldPercentageColumn = ((PercentageColumn)modelField).ValueColumn;
                        if (oldPercentageColumn != null)
                        {
                            outputField.Fields.Add(outputColumnLookup[oldPercentageColumn]);
                        }
                        break;
                }
            }

            // Report and pivot column styles are applied to the shared output fields before the
            // presentation models are built, and group handling below can later override Format
            // and visibility.
            var reportPresetation = clientQuery.Presentation as ReportPresentation;
            if (reportPresetation != null)
            {
                foreach (var column in reportPresetation.OutputColumns)
                {
                    LoadColumnStyle(outputColumnLookup[column.Column], column);
                }
            }

            var matrixPresentation = clientQuery.Presentation as PivotPresentation;
            if (matrixPresentation != null)
            {
                foreach (var column in matrixPresentation.GetAllColumns())
                {
                    LoadColumnStyle(outputColumnLookup[column.Column], column);
                }
            }

            // A formula presentation is checked first; the report, chart, pivot, lookup and cache
            // branches apply only when it is not one.
            var formulaPresentation = clientQuery.Presentation as FormulaPresentation;
            if (formulaPresentation != null)
            {
                var f = (FormulaPresentation)clientQuery.Presentation;
                var formulaAsString = f.Formula;
                var formula = new NewFormula();
                formula.FormulaType = f.Type;
                // Receives the loaded output fields so the formula text can be resolved against
                // them.
                formula.Load(formulaAsString, clientQueryViewModel.OutputFields);
                formula.NumDecimals = f.Style.NumDecimals;
                formula.InvertValue = f.Style.IsInvertSign;
                formula.InsertMethod = f.Style.InsertMethod;
                formula.ShowThousandsSeparator =
                    f.Style.IsShowThousandSeparator;
                this.Query.Presentation = formula;
            }
            else
            {
                if (reportPresetation != null)
                {
                    var reportViewModel = new NewReport();
                    reportViewModel.Properties.IsInteractive = reportPresetation.Style.IsInteractive;
                    // A null IsRetainFullFormat in the model defaults to true.
                    reportViewModel.Properties.IsRetainFullFormat = reportPresetation.Style.IsRetainFullFormat ?? true;
                    reportViewModel.Properties.Layout = reportPresetation.Style.Layout;
                    // Row insert is true only for the Merge insert method; any other method gives
                    // false.
                    reportViewModel.Properties.IsRowInsert = reportPresetation.Style.GetReportInsertMethod() == ReportInsertType.Merge;
                    reportViewModel.IsShowHeaders = reportPresetation.Style.IsShowColumnHeadings;

                    foreach (var column in reportPresetation.OutputColumns)
                    {
                        var output = outputColumnLookup[column.Column];
                        // reportColumn and output are the same object, so TotalAggregation and
                        // ContextQueries land on the shared output field.
                        var reportColumn = output;
                        reportColumn.StyleProperties.TotalAggregation = column.TotalAggregation;
                        reportViewModel.OutputColumns.Add(reportColumn);
                        output.ContextQueries = column.ContextQueries;
                    }

                    foreach (var group in reportPresetation.Groups)
                    {
                        // Only a group's first header column defines the group; First throws if
                        // HeaderColumns is empty.
                        var reportColumn = group.HeaderColumns.First();
                        var outputField = outputColumnLookup[reportColumn.Column];
                        // A null FormatString becomes empty and replaces the Format that
                        // LoadColumnStyle set earlier.
                        outputField.StyleProperties.Format = reportColumn.FormatString ?? string.Empty;

                        var newGroup = new NewReportGroup
                        {
                            Column = outputField
                        };
                        reportViewModel.Groups.Add(newGroup);

                        foreach (GroupColumnTotal totalShown in group.ColumnTotals)
                        {
                            // Totals are stored on the totalled column's style properties, and
                            // each one points back to its group.
                            var columnStyleProperties = outputColumnLookup[totalShown.Column.Column].StyleProperties;
                            columnStyleProperties.GroupTotals.Add(new NewReportGroupTotal(newGroup, totalShown.IsShowTotal));
                        }
                    }

                    Query.Presentation = reportViewModel;
                }
                else if (clientQuery.Presentation is ChartPresentation)
                {
                    // Reads the chart through clientQuery.Chart, not through the Presentation
                    // object that was type-tested just above.
                    ChartPresentation chartModel = clientQuery.Chart;

                    NewChart newChart = new NewChart();
                    newChart.ChartStyle = NewChartOptions.FromModel(newChart, chartModel.Style);
                    QueryPresentationType presentationType = ChartOperations2.GetQueryPresentationType(clientQuery);
                    newChart.ChartType = presentationType;

                    foreach (var series in chartModel.Series)
                    {
                        Column xAxisModelColumn = series.XAxisColumn;
                        Column yAxisModelColumn = series.YAxisColumn;

                        // Only the first series contributes an X-axis column; X columns of later
                        // series are ignored.
                        if (!newChart.XAxisColumns.Any())
                        {
                            var xAxisColumn = outputColumnLookup[xAxisModelColumn];
                            newChart.XAxisColumns.Add(xAxisColumn);
                        }

                        IOutputField yAxisColumn = outputColumnLookup[yAxisModelColumn];
                        yAxisColumn.ContextQueries = series.ContextQueries;

                        yAxisColumn.StyleProperties.ChartStyle.SeriesType = series.Type;
                        yAxisColumn.StyleProperties.ChartStyle.IsUseSpline = series.UseSpline;
                        yAxisColumn.StyleProperties.ChartStyle.ShowLabel = series.ShowLabel;
                        newChart.YAxisColumns.Add(yAxisColumn);
                    }

                    // Every column that no series uses is hidden and still added: numeric columns
                    // go to Y, the rest to X. Example: Date as X, Sales as Y and an unused text
                    // column Region gives a hidden Region on the X axis.
                    foreach (var column in outputColumnLookup.Values)
                    {
                        if (!newChart.XAxisColumns.Contains(column) && !newChart.YAxisColumns.Contains(column))
                        {
                            column.StyleProperties.IsVisible = false;
                            if (column.IsNumeric)
                            {
                                newChart.YAxisColumns.Add(column);
                            }
                            else
                            {
                                newChart.XAxisColumns.Add(column);
                            }
                        }
                    }

                    // Called after both axis lists are complete.
                    newChart.UpdateColumns();

                    Query.Presentation = newChart;
                }
                else if (clientQuery.Presentation is PivotPresentation)
                {
                    // matrixPresentation was cast from the same Presentation above, so it is
                    // non-null in this branch.
                    NewMatrix viewModel = new NewMatrix();
                    viewModel.Properties.IsInteractive = matrixPresentation.Style.IsInteractive;
                    viewModel.Properties.IsRetainFullFormat = matrixPresentation.Style.IsRetainFullFormat ?? true;
                    viewModel.Properties.IsRowInsert = matrixPresentation.Style.GetReportInsertMethod() == ReportInsertType.Merge;
                    viewModel.Properties.Layout = matrixPresentation.Style.Layout;
                    viewModel.SideColumns.AddRange(matrixPresentation.SideColumns.Select(column => outputColumnLookup[column.Column]));
                    viewModel.TopColumns.AddRange(matrixPresentation.TopColumns.Select(column => outputColumnLookup[column.Column]));
                    viewModel.ValueColumns.AddRange(matrixPresentation.ValueColumns.Select(column => outputColumnLookup[column.Column]));

                    foreach (var modelGroup in matrixPresentation.Groups)
                    {
                        var reportColumn = modelGroup.HeaderColumns.First();
                        var viewModelGroupField = outputColumnLookup[reportColumn.Column];
                        viewModelGroupField.StyleProperties.Format = reportColumn.FormatString ?? string.Empty;
                        // A group column is forced visible, whatever visibility LoadColumnStyle
                        // gave it.
                        viewModelGroupField.StyleProperties.IsVisible = true;

                        var viewModelGroup = new NewReportGroup
                        {
                            Column = viewModelGroupField
                        };
                        viewModel.Groups.Add(viewModelGroup);

                        foreach (var modelTotal in modelGroup.ColumnTotals)
                        {
                            var column = outputColumnLookup[modelTotal.Column.Column];
                            var total = new NewReportGroupTotal(viewModelGroup, modelTotal.IsShowTotal);
                            column.StyleProperties.GroupTotals.Add(total);
                        }
                    }

                    // Collects every column placed in the matrix, so the loop below can tell which
                    // output fields are still unplaced.
                    var usedColumns = viewModel.SideColumns
                        .Concat(viewModel.TopColumns)
                        .Concat(viewModel.ValueColumns)
                        .Concat(viewModel.Groups.Select(group => group.Column))
                        .ToList();

                    // Unplaced output fields are hidden and appended to SideColumns, so every
                    // output field ends up in the matrix.
                    foreach (var f in Query.OutputFields.Where(f => !usedColumns.Contains(f)).ToList())
                    {
                        f.StyleProperties.IsVisible = false;
                        f.StyleProperties.WasVisible = false;
                        viewModel.SideColumns.Add(f);
                    }

                    Query.Presentation = viewModel;
                }
                else if (clientQuery.Presentation is LookupPresentation)
                {
                    var model = (LookupPresentation)clientQuery.Presentation;

                    NewLookup newLookup = new NewLookup();
                    // When the model lists columns, only those are used and styled; otherwise
                    // every union column is added in order with no style applied.
                    if (model.Columns.Any())
                    {
                        foreach (var column in model.Columns)
                        {
                            var outputField = outputColumnLookup[column.Column];
                            LoadColumnStyle(outputField, column);

                            newLookup.Columns.Add(outputField);
                        }
                    }
                    else
                    {
                        foreach (var column in clientQuery.UnionQuery.Columns)
                        {
                            IOutputField outputField = outputColumnLookup[column];
                            newLookup.Columns.Add(outputField);
                        }
                    }

                    Query.Presentation = newLookup;
                }
                else if (clientQuery.Presentation is CachePresentation)
                {
                    // A cache presentation carries no settings, and if the presentation matches no
                    // branch, Query.Presentation stays unchanged.
                    Query.Presentation = new NewCache();
                }
            }

            // Runs last, once relations, fields and presentation are all in place.
            Query.EvaluateRelationStates();

            return Query;
        }

        /// <summary>
        /// The base version ignores customLabel and sets only the display label; subclasses can
        /// override this to use both labels.
        /// </summary>
        protected virtual void ResolveColumnLabel(IOutputField outputField, string customLabel, string customDisplayLabel)
        {
            outputField.CustomDisplayLabel = customDisplayLabel;
        }

        /// <summary>
        /// Visibility is copied for CalculatedField and NewField, and WasVisible only for NewField;
        /// the remaining style settings apply to any IOutputField, and Format is copied even when
        /// it is null.
        /// </summary>
        private static void LoadColumnStyle(IOutputField field, ReportColumn column)
        {
            if (field is CalculatedField)
            {
                ((CalculatedField)field).StyleProperties.IsVisible = column.IsVisible;
            }
            else if (field is NewField)
            {
                ((NewField)field).StyleProperties.IsVisible = column.IsVisible;
                ((NewField)field).StyleProperties.WasVisible = column.IsVisible;
            }

            field.StyleProperties.Format = column.FormatString;
            field.StyleProperties.IsMatrixTotalRow = column.ShowMatrixTotalRow;
            field.StyleProperties.IsMatrixTotalColumn = column.ShowMatrixTotalColumn;
            field.StyleProperties.LookupReturnLocation = column.LookupReturnLocation;
            field.StyleProperties.IsShowGrandTotal = column.ShowGrandTotal;
        }

        /// <summary>
        /// For each relation, the primary and secondary indices pick positions in serverQueries;
        /// the key lists are paired by position into field joins, and the result becomes the target
        /// query's Relation, so a later relation to the same target replaces an earlier one.
        /// </summary>
        private static void LoadMasterRelations(NewClientQuery clientQuery, IMasterQuery master, List<NewQuery> serverQueries)
        {
            foreach (CyriRen.Atlas6.Common.PCL.Query.ServerQueryRelation sqr in master.ServerQueryRelations)
            {
                int sourceServerQueryIndex = sqr.PrimaryServerQueryIndex;
                int targetServerQueryIndex = sqr.SecondaryServerQueryIndex;

                var source = serverQueries[sourceServerQueryIndex];
                // Link fields wrap the source's selected fields and resolve their query's position
                // in clientQuery.Queries on demand, so they depend on selections made earlier in
                // Load.
                var linkFields = source.SelectedFields.Select(f => new LinkField(source, f, query => clientQuery.Queries.IndexOf(query))).ToList();

                NewQuery target = serverQueries[targetServerQueryIndex];

                var newRelation = new NewRelation { JoinMode = sqr.JoinMode };

                // The loop is bounded by PrimaryKeyRelation, so ForeignKeyRelation needs at least
                // as many entries, or the indexer throws.
                for (int x = 0; x < sqr.PrimaryKeyRelation.Count; x++)
                {
                    CyriRen.Atlas6.Common.PCL.Query.Field sourceModelField = sqr.PrimaryKeyRelation[x];
                    CyriRen.Atlas6.Common.PCL.Query.Field targetModelField = sqr.ForeignKeyRelation[x];

                    // FirstOrDefault leaves SourceField or TargetField null when a key field is
                    // not among the selected fields.
                    var field = linkFields.FirstOrDefault(item => item.Field.Key.Equals(sourceModelField.Key));
                    var targetStuff = target.SelectedFields.FirstOrDefault(f => f.IsEqual(targetModelField.DataSourceKey, targetModelField.Name));

                    var fieldJoin = new NewFieldJoin
                    {
                        SourceField = field,
                        TargetField = targetStuff
                    };

                    newRelation.FieldJoins.Add(fieldJoin);
                }

                target.Relation = newRelation;
            }
        }

        /// <summary>
        /// Registers the new query in query.Queries before loading it, creates its connection,
        /// builds its data sources with parent links, then adds filters and fields to each.
        /// </summary>
        private NewQuery LoadServerQuery(NewClientQuery query, IServerQuery serverModel)
        {
            NewQuery server = new NewQuery();
            query.Queries.Add(server);

            var connectionName = serverModel.DataConnection.Name;
            server.Connection = CreateConnection(connectionName);

            Dictionary<DataSource, NewDataSource> lookup = new Dictionary<DataSource, NewDataSource>();

            // A child finds its parent through server.GetDataSource, so its parent has to appear
            // earlier in DataSourcesList and already be added.
            foreach (DataSource dataSourceModel in serverModel.DataSourcesList)
            {
                NewDataSource dataSource = CreateDataSource(serverModel.DataConnection.Name, dataSourceModel);

                if (!string.IsNullOrEmpty(dataSourceModel.ParentFieldDataSourceKey))
                {
                    NewDataSource parent = server.GetDataSource(dataSourceModel.ParentFieldDataSourceKey);
                    dataSource.ParentFieldName = dataSourceModel.ParentFieldName;
                    dataSource.RelatedFieldName = dataSourceModel.RelatedFieldName;

                    // The parent is looked up again by its own Key, and the child is linked to
                    // that result in both directions.
                    NewDataSource parentDataSource = server.GetDataSource(parent.Key);
                    dataSource.ParentDataSource = parentDataSource;
                    parentDataSource.ChildDataSources.Add(dataSource);
                }

                server.AddDataSource(dataSource);
                lookup.Add(dataSourceModel, dataSource);
            }

            // Filters and fields are added in a second pass, after every data source of the query
            // exists.
            foreach (DataSource dataSourceModel in serverModel.DataSourcesList)
            {
                NewDataSource newDataSource = lookup[dataSourceModel];

                // Only FieldString range fields become filters; range fields of other types are
                // skipped.
                foreach (CyriRen.Atlas6.Common.PCL.Query.FieldString filterModel in dataSourceModel.RangeFields.Values.OfType<FieldString>())
                {
                    NewFilter filter = CreateFilter(filterModel, newDataSource);
                    // A RefersTo reference takes precedence over the literal value, and a null
                    // value gives an empty criteria string.
                    filter.Criteria = filterModel.HasRefersTo() ? filterModel.GetRefersTo() : (filterModel.Value ?? "").ToString();
                    newDataSource.AddFilter(filter);
                }

                foreach (FieldOutputField outputField in dataSourceModel.OutputFields.Values)
                {
                    NewField newField = CreateOutputField(newDataSource, outputField);
                    newField.DataProperties.Aggregation = outputField.Aggregation;
                    newField.DataProperties.SortOrder = outputField.SortOrder;
                    newField.DataProperties.IsInvert = outputField.Invert;
                    newDataSource.Fields.Add(newField);
                    // Add throws if the same model field instance appears twice across the loaded
                    // server queries.
                    _fieldsLookup.Add(outputField, newField);
                }
            }

            return server;
        }

        /// <summary>
        /// Builds the view model from the model; for cache data sources RefersTo comes from
        /// GetCacheRefersTo instead of the model.
        /// </summary>
        protected virtual NewDataSource CreateDataSource(string connectionName, DataSource dataSource)
        {
            string refersTo = dataSource.RefersTo;
            if (dataSource.DataSourceType == DataSourceType.Cache)
            {
                refersTo = GetCacheRefersTo(dataSource);
            }

            var newDataSource = NewDataSource.BuildFromModel(dataSource);
            // Assigned after BuildFromModel, so it replaces any RefersTo the builder set.
            newDataSource.RefersTo = refersTo;

            return newDataSource;
        }

        /// <summary>
        /// The base version returns an empty string; subclasses override it to supply the reference
        /// for cache data sources.
        /// </summary>
        protected virtual string GetCacheRefersTo(DataSource dataSource)
        {
            return string.Empty;
        }
    }
}
