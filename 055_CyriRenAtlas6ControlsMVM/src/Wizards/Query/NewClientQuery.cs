/*
 * Holds the state behind one client-side query: a list of server queries, the output fields they
 * expose, and a single presentation object (report, matrix, chart, lookup, formula or cache) that
 * arranges those fields. Field additions and removals go through AddOutputField, OnAddOutputField
 * and RemoveOutputField, which keep the owning query, OutputFields, the presentation's column
 * collections, relation flags and calculated-field formulas in step. SwitchType replaces the
 * presentation and redistributes OutputFields into the new one's columns. The drag-and-drop style
 * Move* methods change the presentation first and then call RebuildFields, which derives
 * OutputFields and then each query's and data source's field lists from the presentation's order.
 * Each such batch is wrapped in SuspendAllEvents and ResumeAllEvents.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using CyriRen.Atlas6.Client.Shared;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;


namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewClientQuery : ViewModelBase
    {
        /// <summary>
        /// Flat list of every field or calculated field shown by this query, across all server
        /// queries. RebuildOutputFieldsFromPresentation regenerates it from the presentation, and
        /// RebuildQueryFields then treats it as the source of truth.
        /// </summary>
        public ObservableCollection2<IOutputField> OutputFields { get; } = new ObservableCollection2<IOutputField>();

        /// <summary>
        /// Server queries combined by this client query. Each query's Relation links it to the
        /// others; the first query has its Relation cleared in DeleteServerQuery.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<NewQuery> Queries { get; } = new System.Collections.ObjectModel.ObservableCollection<NewQuery>();

		public NewClientQuery()
        {
            // Subscribes through the WPF weak event manager, so every Add or Remove on Queries
            // runs OnQueriesCollectionChanged and sets each query's ClientQuery back-reference.
            CollectionChangedEventManager.AddHandler(Queries, OnQueriesCollectionChanged);
		}

        /// <summary>
        /// Attaches or detaches the queries within this client query
        /// </summary>
        void OnQueriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // unsubscribe to old
            if (e.OldItems != null)
            {
                // Removed queries lose their back-reference to this object.
                foreach (var query in e.OldItems.OfType<NewQuery>())
                {
                    query.ClientQuery = null;
                }
            }

            // subscribe to the new queries updated
            foreach (var query in Queries)
            {
                // Every current query is re-pointed at this object, not only the newly added ones,
                // so the back-reference also holds after moves and replacements.
                query.ClientQuery = this;
            }
        }

        public string Title { get; set; }

        public QueryPresentationType Type { get; set; }

        public bool IsFormula
        {
            get
            {
                // Balance and Table are the formula-style types; SwitchType leaves the
                // presentation untouched when starting from either of them.
                return this.Type == QueryPresentationType.Balance || this.Type == QueryPresentationType.Table;
            }
        }

        public void DuplicateServerQuery(NewQuery query)
        {
            // The duplicate is added to Queries first, which sets its ClientQuery through the
            // collection handler before its fields are registered.
            var duplicated = query.Duplicate();

            //Client side full duplicate
            this.Queries.Add(duplicated);

            //Add duplicated outputfields
            foreach (var output in duplicated.SelectedFields)
            {
                // OnAddOutputField is used rather than AddOutputField, because AddOutputField
                // would also call AddField on the field's query, which already holds these fields.
                OnAddOutputField(output);
            }
        }

        public void DeleteServerQuery(NewQuery query)
        {
            // The fields are snapshotted with ToList because RemoveOutputField calls RemoveField
            // on the field's query, which may change the collection being enumerated.
            foreach (var output in query.SelectedFields.ToList())
            {
                RemoveOutputField(output);
            }
            Queries.Remove(query);

            // After the removal, whichever query is now first has its Relation cleared.
            var newFirstQuery = Queries.FirstOrDefault();
            if(newFirstQuery != null)
            {
                newFirstQuery.Relation = null;
            }
            
            // This recomputes IsInUse and IsMissingLink on the remaining fields and notifies
            // AreLinksValid, since the deleted query's relation no longer counts.
            EvaluateRelationStates();
        }

        public void DeleteDataSource(NewQuery query, NewDataSource dataSource)
        {
            // Children are deleted depth-first before the parent's own fields, so a whole
            // subtree's fields leave the presentation.
            foreach (var childDs in dataSource.ChildDataSources)
            {
                DeleteDataSource(query, childDs);
            }

            foreach (var output in dataSource.Fields.ToList())
            {
                RemoveOutputField(output);
            }
            // Only the data source passed in is removed from query.DataSources here; each
            // recursive call removes its own child.
            query.DataSources.Remove(dataSource);
        }

        /// <summary>
        /// These typed views are plain as-casts of Presentation, so each returns null unless the
        /// current presentation is of that type. OnAddOutputField and RemoveOutputField use them to
        /// route a field.
        /// </summary>
        public NewFormula Formula { get { return this.Presentation as NewFormula; } }

        public NewReport Report { get { return this.Presentation as NewReport; } }

        public NewChart Chart { get { return this.Presentation as NewChart; } }

        public NewMatrix Matrix { get { return this.Presentation as NewMatrix; } }

        public NewPresentationBase Presentation { get; set; }

        public NewLookup Lookup { get { return this.Presentation as NewLookup; } }

        /// <summary>
        /// The first query's properties stand for the whole client query; the result is null when
        /// Queries is empty.
        /// </summary>
        public QueryProperties Properties
        {
            get
            {
                if (this.Queries.Any())
                {
                    return Queries[0].Properties;
                }
                else
                {
                    return null;
                }
            }
        }

        public void SwitchType(QueryPresentationType newType)
        {
            // Type and every query's Type are updated before the transition switch runs, so they
            // already hold newType even if a case below throws.
            var oldType = Type;
            this.Type = newType;
            foreach (var query in Queries)
            {
                query.Type = this.Type;
            }

            // The outer switch picks the family being left and the inner one picks the target.
            // Moving within the matrix/pivot family keeps the current presentation, and moving
            // within the chart family only retypes the existing chart. Any other target builds a
            // new presentation. For example, going from ReportList to ChartPie calls
            // SwitchToChart(ChartPie), while going from ReportMatrix to ReportPivotTable does
            // nothing further.
            switch (oldType)
            {
                case QueryPresentationType.ReportMatrix:
                case QueryPresentationType.ReportPivotTable:
                    switch (newType)
                    {
                        case QueryPresentationType.ReportMatrix:
                        case QueryPresentationType.ReportPivotTable:
                            break;
                        case QueryPresentationType.ReportList:
                        case QueryPresentationType.ReportSummary:
                            SwitchToReport(newType);
                            break;
                        case QueryPresentationType.ChartBar:
                        case QueryPresentationType.ChartLine:
                        case QueryPresentationType.ChartArea:
                        case QueryPresentationType.ChartPie:
                        case QueryPresentationType.ChartScatter:
                            SwitchToChart(newType);
                            break;
                        case QueryPresentationType.Lookup:
                            SwitchToLookup();
                            break;
                        case QueryPresentationType.Cache:
                            SwitchToCache();
                            break;
                        default:
                            // Targets not listed for this family, such as Balance or Table, throw
                            // here.
                            throw new System.ArgumentOutOfRangeException(string.Format("Cannot convert {0} to {1}", oldType, newType), newType, null);
                    }
                    break;
                case QueryPresentationType.ReportList:
                case QueryPresentationType.ReportSummary:
                    switch (newType)
                    {
                        case QueryPresentationType.ReportMatrix:
                        case QueryPresentationType.ReportPivotTable:
                            SwitchToMatrix();
                            break;
                        case QueryPresentationType.ReportList:
                        case QueryPresentationType.ReportSummary:
                            // List to Summary, and Summary to List, still builds a new report, so
                            // the aggregation defaults in SwitchToReport are reapplied for the new
                            // type.
                            SwitchToReport(newType);
                            break;
                        case QueryPresentationType.ChartBar:
                        case QueryPresentationType.ChartLine:
                        case QueryPresentationType.ChartArea:
                        case QueryPresentationType.ChartPie:
                        case QueryPresentationType.ChartScatter:
                            SwitchToChart(newType);
                            break;
                        case QueryPresentationType.Lookup:
                            SwitchToLookup();
                            break;
                        case QueryPresentationType.Cache:
                            SwitchToCache();
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException(string.Format("Cannot convert {0} to {1}", oldType, newType), newType, null);
                    }
                    break;
                case QueryPresentationType.Lookup:
                    switch (newType)
                    {
                        case QueryPresentationType.ReportMatrix:
                        case QueryPresentationType.ReportPivotTable:
                            SwitchToMatrix();
                            break;
                        case QueryPresentationType.ReportList:
                        case QueryPresentationType.ReportSummary:
                            SwitchToReport(newType);
                            break;
                        case QueryPresentationType.ChartBar:
                        case QueryPresentationType.ChartLine:
                        case QueryPresentationType.ChartArea:
                        case QueryPresentationType.ChartPie:
                        case QueryPresentationType.ChartScatter:
                            SwitchToChart(newType);
                            break;
                        case QueryPresentationType.Cache:
                            SwitchToCache();
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException(string.Format("Cannot convert {0} to {1}", oldType, newType), newType, null);
                    }
                    break;
                case QueryPresentationType.ChartBar:
                case QueryPresentationType.ChartLine:
                case QueryPresentationType.ChartArea:
                case QueryPresentationType.ChartPie:
                case QueryPresentationType.ChartScatter:
                    switch (newType)
                    {
                        case QueryPresentationType.ReportMatrix:
                        case QueryPresentationType.ReportPivotTable:
                            SwitchToMatrix();
                            break;
                        case QueryPresentationType.ReportList:
                        case QueryPresentationType.ReportSummary:
                            SwitchToReport(newType);
                            break;
                        case QueryPresentationType.ChartBar:
                        case QueryPresentationType.ChartLine:
                        case QueryPresentationType.ChartArea:
                        case QueryPresentationType.ChartPie:
                        case QueryPresentationType.ChartScatter:
                            // Chart-to-chart keeps the existing NewChart and its axis columns;
                            // only its ChartType and each output column's series type change.
                            this.Chart.ChartType = newType;
                            foreach (var column in OutputFields)
                            {
                                column.StyleProperties.ChartStyle.SeriesType = ChartOperations2.GetSeriesType(newType);
                            }
                            break;
                        case QueryPresentationType.Lookup:
                            SwitchToLookup();
                            break;
                        case QueryPresentationType.Cache:
                            SwitchToCache();
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException(string.Format("Cannot convert {0} to {1}", oldType, newType), newType, null);
                    }
                    break;
                case QueryPresentationType.Cache:
                    switch (newType)
                    {
                        case QueryPresentationType.ReportMatrix:
                        case QueryPresentationType.ReportPivotTable:
                            SwitchToMatrix();
                            break;
                        case QueryPresentationType.ReportList:
                        case QueryPresentationType.ReportSummary:
                            SwitchToReport(newType);
                            break;
                        case QueryPresentationType.ChartBar:
                        case QueryPresentationType.ChartLine:
                        case QueryPresentationType.ChartArea:
                        case QueryPresentationType.ChartPie:
                        case QueryPresentationType.ChartScatter:
                            SwitchToChart(newType);
                            break;
                        case QueryPresentationType.Lookup:
                            SwitchToLookup();
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException(string.Format("Cannot convert {0} to {1}", oldType, newType), newType, null);
                    }
                    break;
                // From the formula types, no presentation change is made even though Type has
                // already been updated above.
                case QueryPresentationType.Balance:
                case QueryPresentationType.Table:
                    break;
                default:
                    // An old type outside every listed family throws without a message.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        void SwitchToCache()
        {
            // A cache presentation takes no columns; OutputFields stay as they were.
            var newPresentation = new NewCache();

            this.Presentation = newPresentation;
        }

        void SwitchToLookup()
        {
            var newPresentation = new NewLookup();
            
            var outputColumns = this.OutputFields;

            // Every output field, in its current order, becomes a lookup column.
            newPresentation.Columns.AddRange(outputColumns);
           
            this.Presentation = newPresentation;
            
        }
        void SwitchToMatrix()
        {
            var newPresentation = new NewMatrix();

            // The three report flags carry over only when the previous presentation was a report;
            // otherwise the new matrix keeps its defaults.
            var report = this.Presentation as NewReport;
            if (report != null)
            {
                newPresentation.Properties.IsRetainFullFormat = report.Properties.IsRetainFullFormat;
                newPresentation.Properties.IsInteractive = report.Properties.IsInteractive;
                newPresentation.Properties.IsRowInsert = report.Properties.IsRowInsert;
            }

            // The fields are split on IsNumeric: text columns become side (row) columns and
            // numeric ones become value columns, while TopColumns starts empty. For example,
            // Region (text) and Sales (numeric) give Side [Region] and Value [Sales].
            IEnumerable<IOutputField> numericColumns = from column in this.OutputFields
                                                       where column.IsNumeric
                                                       select column;
            IEnumerable<IOutputField> characterColumns = from column in this.OutputFields
                                                         where !column.IsNumeric
                                                         select column;

            newPresentation.SideColumns.AddRange(characterColumns);
            newPresentation.ValueColumns.AddRange(numericColumns);

            // Value columns that are NewFields with an Unknown aggregation default to Total;
            // calculated fields and explicit aggregations are left alone.
            foreach (var field in newPresentation.ValueColumns.OfType<NewField>())
            {
                if (field.DataProperties.Aggregation == Aggregation.Unknown)
                {
                    field.DataProperties.Aggregation = Aggregation.Total;
                }
            }

            // The presentation is assigned only after its columns are filled.
            this.Presentation = newPresentation;
            
        }

        void SwitchToReport(QueryPresentationType newType)
        {
            var newPresentation = new NewReport();

            // The flags carry over from either a matrix or a report, so switching between List and
            // Summary keeps them.
            var matrix = this.Presentation as NewMatrix;
            if (matrix != null)
            {
                newPresentation.Properties.IsRetainFullFormat = matrix.Properties.IsRetainFullFormat;
                newPresentation.Properties.IsInteractive = matrix.Properties.IsInteractive;
                newPresentation.Properties.IsRowInsert = matrix.Properties.IsRowInsert;
            }

            var report = this.Presentation as NewReport;
            if (report != null)
            {
                newPresentation.Properties.IsRetainFullFormat = report.Properties.IsRetainFullFormat;
                newPresentation.Properties.IsInteractive = report.Properties.IsInteractive;
                newPresentation.Properties.IsRowInsert = report.Properties.IsRowInsert;
            }

            // Suspension is taken while Presentation still refers to the old object, and
            // ResumeAllEvents runs before the new one is assigned, so both calls see the same
            // Report.
            this.SuspendAllEvents();

            // Calculated fields are set aside because the rebuild below derives the real fields
            // from the data sources. They are appended after all query fields.
            var calculatedFields = this.OutputFields.OfType<CalculatedField>().ToList();
            this.OutputFields.Clear();

            foreach (var query in Queries)
            {
                // Each query's selection is reset to every field of its data sources, so the
                // report lists all available fields, query by query.
                query.SelectedFields.Clear();
                query.SelectedFields.AddRange(
                    query.DataSources.SelectMany(ds => ds.Fields));

                this.OutputFields.AddRange(query.SelectedFields);
            }

            this.OutputFields.AddRange(calculatedFields);

            // Every output column is added to the report. For Summary, numeric columns get Total
            // for both the field aggregation and the total row when these are Unknown. For List,
            // the aggregation of every NewField is reset to Unknown, whatever it was before.
            foreach (var column in this.OutputFields)
            {
                //WPR-15795: add everything
                newPresentation.OutputColumns.Add(column);

                var field = column as NewField;

                if (newType == QueryPresentationType.ReportSummary)
                {
                    if (column.IsNumeric)
                    {
                        if (field != null && field.DataProperties.Aggregation == Aggregation.Unknown)
                        {
                            field.DataProperties.Aggregation = Aggregation.Total;
                        }
                        if (column.StyleProperties.TotalAggregation == Aggregation.Unknown)
                        {
                            column.StyleProperties.TotalAggregation = Aggregation.Total;
                        }
                    }
                }
                else if (field != null)
                {
                    field.DataProperties.Aggregation = Aggregation.Unknown;
                }
            }

            this.ResumeAllEvents();
            this.Presentation = newPresentation;
        }

        void SwitchToChart(QueryPresentationType newType)
        {
            //set any numeric columns to Total
            foreach (var field in this.OutputFields.OfType<NewField>())
            {
                if (field.IsNumeric && field.DataProperties.Aggregation == Aggregation.Unknown)
                {
                    field.DataProperties.Aggregation = Aggregation.Total;
                }
            }

            var newPresentation = new NewChart();
            newPresentation.ChartType = newType;
            // Presentation is set before the axis columns are filled, so the Chart accessor
            // already returns this object.
            this.Presentation = newPresentation;

            // As in SwitchToMatrix, text columns go to the X axis and numeric columns to the Y
            // axis.
            IEnumerable<IOutputField> numericColumns = from column in this.OutputFields
                                                       where column.IsNumeric
                                                       select column;
            IEnumerable<IOutputField> characterColumns = from column in this.OutputFields
                                                         where !column.IsNumeric
                                                         select column;

            newPresentation.XAxisColumns.AddRange(characterColumns);
            newPresentation.YAxisColumns.AddRange(numericColumns);

            foreach (var column in this.OutputFields)
            {
                // Every output column gets the series type derived from the chart type through
                // ChartOperations2.GetSeriesType.
                column.StyleProperties.ChartStyle.SeriesType = ChartOperations2.GetSeriesType(newType);
            }

            // UpdateColumns runs once, after both axes and all series types are set.
            newPresentation.UpdateColumns();
        }


        public void AddOutputField(IOutputField output)
        {
            // Only a NewField is registered with its data source's query; other outputs, such as
            // calculated fields, go straight to OnAddOutputField.
            var field = output as NewField;

            if (field != null)
            {
                field.DataSource.Query.AddField(field);
            }

            OnAddOutputField(output);
        }

        /// <summary>
        /// The output is always appended to OutputFields first. It is then routed by the type of
        /// the current presentation, and the first branch that matches returns. With a cache or no
        /// presentation, only OutputFields changes.
        /// </summary>
        public void OnAddOutputField(IOutputField output)
        {
            var field = output as NewField;

            //Add to queue
            this.OutputFields.Add(output);

            // Only a NewField is passed to a formula, together with the current Type. A
            // formula-bound output that is not a NewField does not return here and goes on to the
            // later checks.
            if (this.Presentation is NewFormula && field != null)
            {
                ((NewFormula) this.Presentation).AddField(field, this.Type);
                return;
            }

            if (this.Presentation is NewReport)
            {
                Report.OutputColumns.Add(output);

                // This applies the same Summary defaults as SwitchToReport: numeric columns get
                // Total for the aggregation and the total row when these are Unknown.
                if (this.Type == QueryPresentationType.ReportSummary && output.IsNumeric)
                {
                    if (field != null && field.DataProperties.Aggregation == Aggregation.Unknown)
                    {
                        field.DataProperties.Aggregation = Aggregation.Total;
                    }
                    if (output.StyleProperties.TotalAggregation == Aggregation.Unknown)
                    {
                        output.StyleProperties.TotalAggregation = Aggregation.Total;
                    }
                }
                // Column group totals are rebuilt after every report column change.
                this.Report.RebuildColumnGroupTotals();
                return;
            }

            if (this.Presentation is NewMatrix)
            {
                // A new matrix field never becomes a top column: numeric fields go to ValueColumns
                // with Total defaults, and the rest go to SideColumns.
                if (output.IsNumeric)
                {
                    if (field != null && field.DataProperties.Aggregation == Aggregation.Unknown)
                    {
                        field.DataProperties.Aggregation = Aggregation.Total;
                    }
                    if (output.StyleProperties.TotalAggregation == Aggregation.Unknown)
                    {
                        output.StyleProperties.TotalAggregation = Aggregation.Total;
                    }
                    this.Matrix.ValueColumns.Add(output);
                }
                else
                {
                    this.Matrix.SideColumns.Add(output);
                }

                return;
            }

            if (this.Presentation is NewLookup)
            {
                Lookup.Columns.Add(output);
                return;
            }

            if (this.Presentation is NewChart)
            {
                // The new column takes the chart's current series type, so it matches the existing
                // series.
                output.StyleProperties.ChartStyle.SeriesType = this.Chart.SeriesType;
                if (output.IsNumeric)
                {
                    // Only the field aggregation defaults to Total here; TotalAggregation is not
                    // touched for charts.
                    if (field != null && field.DataProperties.Aggregation == Aggregation.Unknown)
                    {
                        field.DataProperties.Aggregation = Aggregation.Total;
                    }
                    this.Chart.YAxisColumns.Add(output);
                }
                else
                {
                    this.Chart.XAxisColumns.Add(output);
                }
                this.Chart.UpdateColumns();
                return;
            }
        }

        /// <summary>
        /// Removal mirrors OnAddOutputField. A NewField is first detached from its query, the
        /// formula and every relation; calculated fields that reference it are then rewritten.
        /// Finally the output leaves OutputFields and the presentation's collections.
        /// </summary>
        public void RemoveOutputField(IOutputField outputField)
        {
            var field = outputField as NewField;

            if (field != null)
            {
                field.DataSource.Query.RemoveField(field);

                var formula = this.Presentation as NewFormula;
                if (formula != null)
                {
                    // The formula is only asked to remove fields it reports containing.
                    if (formula.ContainsField(field))
                    {
                        formula.RemoveField(field);
                    }
                }
                foreach (var query in this.Queries)
                {
                    if (query.Relation != null)
                    {
                        query.Relation.RemoveFieldUsage(field);
                    }
                }

                this.EvaluateRelationStates();

                // Calculated fields that reference the removed output are materialized with
                // ToArray before any of them is edited.
                IEnumerable<CalculatedField> calculatedFields = this.OutputFields.OfType<CalculatedField>().Where(c => c.Fields.Contains(outputField)).ToArray();
                foreach (var calcField in calculatedFields)
                {
                    // The old field order is kept because the formula text refers to fields by
                    // their position in Fields.
                    var oldList = calcField.Fields.ToList();
                    calcField.Fields.Remove(outputField);
                    // Each column token's index is looked up in the old list and re-emitted with
                    // its index in the shrunken list. The removed field, no longer found, becomes
                    // its name in square brackets. For example, with Fields [A, B, C] and B
                    // removed, C's index changes from 2 to 1, and B's token becomes [B] (using B's
                    // Name).
                    calcField.Formula = Regex.Replace(calcField.Formula, FormulaConstants.COLUMN_REGEX_PATTERN, m =>
                    {
                        int outputIndex = int.Parse(m.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value);
                        IOutputField outputField1 = oldList[outputIndex];
                        var fIndex = calcField.Fields.IndexOf(outputField1);
                        return fIndex >= 0
                                   ? string.Format(FormulaConstants.COLUMN_FORMAT, fIndex)
                                   : string.Format("[{0}]", outputField1.Name);
                    });
                }
            }
            //remove from the queues
            this.OutputFields.Remove(outputField);

            if (this.Presentation is NewReport)
            {
                Report.OutputColumns.Remove(outputField);

                // Report groups keyed on the removed column are collected into a list first and
                // then removed, so the collection is not changed while it is being enumerated.
                var groups = this.Report.Groups.OfType<CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation.NewReportGroup>().Where(g => g.Column == outputField).ToList();
                foreach (var group in groups)
                {
                    Report.Groups.Remove(group);
                }
                Report.RebuildColumnGroupTotals();
                return;
            }

            if (this.Presentation is NewMatrix)
            {
                // A matrix column may be in any of the three areas, so all three are asked to
                // remove it.
                Matrix.SideColumns.Remove(outputField);
                Matrix.TopColumns.Remove(outputField);
                Matrix.ValueColumns.Remove(outputField);
                return;
            }

            if (this.Presentation is NewChart)
            {
                Chart.XAxisColumns.Remove(outputField);
                Chart.YAxisColumns.Remove(outputField);
                return;
            }

            if (this.Presentation is NewLookup)
            {
                Lookup.Columns.Remove(outputField);
                return;
            }
        }

        public void EvaluateRelationStates()
        {
            // Relations are gathered once; a null Relation, such as the first query's, is skipped.
            var relations = Queries.Select(query => query.Relation).Where(relation => relation != null).ToList();
            var invalidRelations = relations.Where(relation => !relation.IsValidRelation).ToList();
            foreach (var field in OutputFields.OfType<NewField>())
            {
                // A field is in use if any relation uses it, and is missing a link only if an
                // invalid relation uses it. For example, a field used by one valid relation and
                // one invalid relation ends with both flags true.
                field.IsInUse = relations.Any(relation => relation.IsUsingField(field));
                field.IsMissingLink = invalidRelations.Any(relation => relation.IsUsingField(field));
            }

            // AreLinksValid is computed, not stored, so its change is raised explicitly after
            // every evaluation.
            RaisePropertyChanged(() => this.AreLinksValid);
        }

        public bool AreLinksValid
        {
            get
            {
                // The result is true when every query either has no relation or has a valid one,
                // including when Queries is empty.
                return Queries.All(query => query.Relation == null || query.Relation.IsValidRelation);
            }
        }

        /// <summary>
        /// Gets a collection of LinkFields which may have multiple entries under one id (column name)
        /// </summary>
        public IEnumerable<LinkField> GetLinkFields()
        {
            // Evaluated lazily: one LinkField is produced for each selected field of each query,
            // in query order. The index lambda is only run when the LinkField calls it, so it
            // returns the query's position at that moment, or -1 once the query has left Queries.
            for (var queryIndex = 0; queryIndex < Queries.Count; queryIndex++)
            {
                var source = Queries[queryIndex];
                foreach (var column in source.SelectedFields)
                {
                    yield return new LinkField(source, column, query => Queries.IndexOf(query));
                }
            }
        }

        public List<CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.Dataview> ContextQueries { get; set; }

        #region reporting events
        /// <summary>
        /// Reorders groups in the report or, failing that, the matrix, and then re-derives
        /// OutputFields and the query field lists from the new order.
        /// </summary>
        public void MoveReportGroups(int moveFrom, int moveTo)
        {
            this.SuspendAllEvents();

            // A negative target means the last position. For example, with three groups, moveTo -1
            // becomes 2.
            if (moveTo < 0)
                moveTo = (Report != null ? Report.Groups.Count : Matrix.Groups.Count) - 1;

            if (Report != null)
            {
                Report.Groups.Move(moveFrom, moveTo);
                Report.RebuildColumnGroupTotals();
            }
            else if (Matrix != null)
            {
                Matrix.Groups.Move(moveFrom, moveTo);
                Matrix.RebuildColumnGroupTotals();
            }

            this.RebuildFields();
            this.ResumeAllEvents();
        }
        /// <summary>
        /// Turns the column at moveFrom into a new group at the end. RebuildFields then lists group
        /// columns ahead of plain columns in OutputFields, so the column stays in OutputFields
        /// through its group.
        /// </summary>
        public void MoveReportColumnToGroup(int moveFrom)
        {
            this.SuspendAllEvents();

            if (Report != null)
            {
                var column = Report.OutputColumns[moveFrom];
                Report.OutputColumns.Remove(column);
                var group = new CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation.NewReportGroup
                {
                    Column = column,
                };
                Report.Groups.Add(group);
                Report.RebuildColumnGroupTotals();
            }
            else if (Matrix != null)
            {
                var column = Matrix.SideColumns[moveFrom];
                Matrix.SideColumns.Remove(column);
                var group = new CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation.NewReportGroup
                {
                    Column = column,
                };
                Matrix.Groups.Add(group);
                Matrix.RebuildColumnGroupTotals();
            }

            this.RebuildFields();
            this.ResumeAllEvents();
        }

        /// <summary>
        /// Like MoveReportColumnToGroup, but the column also stays in place. The Distinct in
        /// RebuildOutputFieldsFromPresentation keeps it from appearing twice in OutputFields.
        /// </summary>
        public void CopyReportColumnToGroup(int moveFrom)
        {
            this.SuspendAllEvents();

            if (Report != null)
            {
                var column = Report.OutputColumns[moveFrom];
                var group = new CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation.NewReportGroup
                {
                    Column = column,
                };
                Report.Groups.Add(group);
                Report.RebuildColumnGroupTotals();
            }
            else if (Matrix != null)
            {
                var column = Matrix.SideColumns[moveFrom];
                var group = new CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation.NewReportGroup
                {
                    Column = column,
                };
                Matrix.Groups.Add(group);
                Matrix.RebuildColumnGroupTotals();
            }

            this.RebuildFields();
            this.ResumeAllEvents();
        }

        /// <summary>
        /// Report-only. Report.OutputColumns is read to resolve a negative moveTo before events are
        /// suspended.
        /// </summary>
        public void MoveReportColumns(int moveFrom, int moveTo)
        {
            if (moveTo < 0)
                moveTo = Report.OutputColumns.Count - 1;

            this.SuspendAllEvents();

            Report.OutputColumns.Move(moveFrom, moveTo);
            this.RebuildFields();
            this.ResumeAllEvents();
        }

        /// <summary>
        /// Drops the group at moveFrom and puts its column back at the end. The Contains check
        /// avoids a duplicate when the group was created by CopyReportColumnToGroup.
        /// </summary>
        public void MoveReportGroupToColumns(int moveFrom)
        {
            this.SuspendAllEvents();

            if (Report != null)
            {
                var column = Report.Groups[moveFrom].Column;
                Report.Groups.RemoveAt(moveFrom);
                if (!Report.OutputColumns.Contains(column))
                {
                    Report.OutputColumns.Add(column);
                }
                Report.RebuildColumnGroupTotals();
            }
            else if (Matrix != null)
            {
                // Matrix groups return their column to the side (row) area.
                var group = Matrix.Groups[moveFrom];
                Matrix.Groups.RemoveAt(moveFrom);
                var column= group.Column;
                if (!Matrix.SideColumns.Contains(column))
                {
                    Matrix.SideColumns.Add(column);
                }
                Matrix.RebuildColumnGroupTotals();
            }

            this.RebuildFields();
            this.ResumeAllEvents();
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Resumes the same collections that SuspendAllEvents suspends, in exactly the reverse
        /// order. Report is checked again here, so Presentation must not change between the two
        /// calls. Among presentation collections, only a report's OutputColumns is covered.
        /// </summary>
        void ResumeAllEvents()
        {
            foreach (var query in this.Queries)
            {
                foreach (var dataSource in query.DataSources)
                {
                    dataSource.Fields.ResumeEvents();
                }
                query.SelectedFields.ResumeEvents();
            }
            this.OutputFields.ResumeEvents();

            //report
            if (Report != null)
            {
                Report.OutputColumns.ResumeEvents();
            }
        }

        void SuspendAllEvents()
        {
            //report
            if (Report != null)
            {
                Report.OutputColumns.SuspendEvents();
            }

            this.OutputFields.SuspendEvents();

            foreach (var query in this.Queries)
            {
                query.SelectedFields.SuspendEvents();
                foreach (var dataSource in query.DataSources)
                {
                    dataSource.Fields.SuspendEvents();
                }
            }
        }

        /// <summary>
        /// OutputFields must be rebuilt first, because RebuildQueryFields reads it as its source.
        /// </summary>
        void RebuildFields()
        {
            this.RebuildOutputFieldsFromPresentation();
            this.RebuildQueryFields();
        }

        /// <summary>
        /// The NewFields in OutputFields are snapshotted once; calculated fields are not part of
        /// any data source or query. Fields in the presentation are pushed back into the query
        /// model in presentation order.
        /// </summary>
        void RebuildQueryFields()
        {
            var fields = this.OutputFields.OfType<NewField>().ToArray();

            foreach (var query in this.Queries)
            {
                foreach (var ds in query.DataSources)
                {
                    // Each data source's Fields is replaced by the output fields whose DataSource
                    // is that source, in OutputFields order. Fields no longer in OutputFields drop
                    // out here.
                    var fieldsInDS = fields.Where(f => f.DataSource == ds).ToArray();
                    ds.Fields.Clear();
                    ds.Fields.AddRange(fieldsInDS);
                }
            }

            foreach (var query in this.Queries)
            {
                // Each query's selection becomes all output fields belonging to it, so a reorder
                // in the presentation reorders the query's selected fields too.
                query.SelectedFields.Clear();
                query.SelectedFields.AddRange(
                    fields.Where(f => f.DataSource.Query == query).ToArray());
            }
        }

        /// <summary>
        /// Group columns come first, then the remaining areas, with duplicates collapsed. For a
        /// matrix, the order is groups, top, side, then values. With a chart, cache, formula or no
        /// presentation, OutputFields is left unchanged.
        /// </summary>
        void RebuildOutputFieldsFromPresentation()
        {
            if (Report != null)
            {
                this.OutputFields.Clear();
                var report = Report.OutputColumns;
                var reportGroups = Report.Groups.Select(g => g.Column);
                this.OutputFields.AddRange(reportGroups.Concat(report).Distinct());
            }
            else if (Matrix != null)
            {
                this.OutputFields.Clear();
                var matrixGroups = Matrix.Groups.Select(g => g.Column);
                var matrix = matrixGroups.Concat(Matrix.TopColumns)
                                               .Concat(Matrix.SideColumns)
                                               .Concat(Matrix.ValueColumns);
                this.OutputFields.AddRange(matrix.Distinct());
            }
            else if (Lookup != null)
            {
                this.OutputFields.Clear();
                this.OutputFields.AddRange(Lookup.Columns);
            }
        }

        public void MoveLookupColumns(int moveFrom, int moveTo)
        {
            this.SuspendAllEvents();
            // A negative moveFrom skips the move, but the fields are still rebuilt and events
            // still resumed.
            if (moveFrom >= 0)
            {
                if (moveTo < 0)
                    moveTo = Lookup.Columns.Count - 1;

                Lookup.Columns.Move(moveFrom, moveTo);
            }
            RebuildFields();
            this.ResumeAllEvents();
        }

        public void MoveMatrixSideColumns(int moveFrom, int moveTo)
        {
            this.SuspendAllEvents();
            if (moveFrom >= 0)
            {
                if (moveTo < 0)
                    moveTo = Matrix.SideColumns.Count - 1;

                Matrix.SideColumns.Move(moveFrom, moveTo);
            }
            RebuildFields();
            this.ResumeAllEvents();
        }

        public void MoveMatrixTopToSideColumn(int moveFrom)
        {
            this.SuspendAllEvents();

            var column = Matrix.TopColumns[moveFrom];
            // A column moved between matrix areas is always made visible again.
            column.StyleProperties.IsVisible = true;
            Matrix.TopColumns.Remove(column);
            Matrix.SideColumns.Add(column);
            RebuildFields();

            this.ResumeAllEvents();
        }

        public void MoveMatrixValueToSideColumn(int moveFrom)
        {
            this.SuspendAllEvents();

            var column = this.Matrix.ValueColumns[moveFrom];
            column.StyleProperties.IsVisible = true;
            this.Matrix.ValueColumns.Remove(column);
            this.Matrix.SideColumns.Add(column);
            RebuildFields();

            this.ResumeAllEvents();
        }

        public void MoveMatrixSideToTopColumn(int moveFrom)
        {
            this.SuspendAllEvents();

            var column = Matrix.SideColumns[moveFrom];
            column.StyleProperties.IsVisible = true;
            Matrix.SideColumns.Remove(column);
            // The matrix keeps at most one top column: any existing top columns go to the end of
            // the side area first. For example, with Side [A, B], Top [C] and moveFrom 0, the
            // result is Side [B, C] and Top [A].
            if (Matrix.TopColumns.Any())
            {
                foreach (var oldTopColumn in this.Matrix.TopColumns.ToArray())
                {
                    this.Matrix.TopColumns.Remove(oldTopColumn);
                    this.Matrix.SideColumns.Add(oldTopColumn);
                }
            }
            Matrix.TopColumns.Add(column);
            RebuildFields();

            this.ResumeAllEvents();
        }

        public void MoveMatrixValueToTopColumn(int moveFrom)
        {
            this.SuspendAllEvents();

            var column = this.Matrix.ValueColumns[moveFrom];
            column.StyleProperties.IsVisible = true;
            this.Matrix.ValueColumns.Remove(column);
            // As in MoveMatrixSideToTopColumn, the previous top columns are moved to the side
            // area, so only the moved value column ends up on top.
            if (Matrix.TopColumns.Any())
            {
                foreach (var oldTopColumn in this.Matrix.TopColumns.ToArray())
                {
                    this.Matrix.TopColumns.Remove(oldTopColumn);
                    this.Matrix.SideColumns.Add(oldTopColumn);
                }
            }
            Matrix.TopColumns.Add(column);
            RebuildFields();

            this.ResumeAllEvents();
        }

        public void MoveMatrixSideToValueColumn(int moveFrom)
        {
            this.SuspendAllEvents();

            var column = Matrix.SideColumns[moveFrom];
            column.StyleProperties.IsVisible = true;
            Matrix.SideColumns.Remove(column);
            this.Matrix.ValueColumns.Add(column);
            RebuildFields();

            this.ResumeAllEvents();
        }

        public void MoveMatrixTopToValueColumn(int moveFrom)
        {
            this.SuspendAllEvents();

            var column = Matrix.TopColumns[moveFrom];
            column.StyleProperties.IsVisible = true;
            Matrix.TopColumns.Remove(column);
            this.Matrix.ValueColumns.Add(column);
            RebuildFields();

            this.ResumeAllEvents();
        }

        public void MoveMatrixValueColumns(int moveFrom, int moveTo)
        {
            this.SuspendAllEvents();
            // Mirrors MoveLookupColumns: a negative source skips the move, and a negative target
            // means the last position.
            if (moveFrom >= 0)
            {
                if (moveTo < 0)
                    moveTo = this.Matrix.ValueColumns.Count - 1;

                this.Matrix.ValueColumns.Move(moveFrom, moveTo);
            }
            RebuildFields();
            this.ResumeAllEvents();
        }
        #endregion

        #region Query Property Wrapper

        public event EventHandler<System.EventArgs> QueryChanged;

        public void OnConnectionChanged()
        {
            // The null-conditional call makes raising the event harmless when nothing is
            // subscribed.
            this.QueryChanged?.Invoke(this, new EventArgs());
        }
        public void OnRelationChanged()
        {
            // A relation change only needs the field flags and AreLinksValid recomputed.
            this.EvaluateRelationStates();
        }

        /// <summary>
        /// Returns iteration of IQueryProperties (Report, otherwise Matrix)
        /// </summary>
        public IEnumerable<IQueryProperties> GetProperties()
        {
            // Yields at most one item: the report's properties, otherwise the matrix's. Other
            // presentation types yield nothing.
            if (this.Report != null)
            {
                yield return this.Report.Properties;
            }
            else if (this.Matrix != null)
            {
                yield return this.Matrix.Properties;
            }
        }

        public void LoadProperties(List<IQueryProperties> queryProperties)
        {
            // The first report-properties entry, or null when there is none, is loaded into
            // whichever of Report or Matrix exists; the null-conditional calls skip the absent
            // one.
            var NewReportProperties = queryProperties.OfType<Presentation.NewReportProperties>().FirstOrDefault();
            this.Report?.Properties.LoadFrom(NewReportProperties);
            this.Matrix?.Properties.LoadFrom(NewReportProperties);
        }
        #endregion
    }
}
