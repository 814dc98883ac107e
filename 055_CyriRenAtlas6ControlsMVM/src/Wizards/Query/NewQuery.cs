/*
 * Models the query being built in the wizard: a connection, data sources that may form a
 * parent/child tree, the fields selected for output, and an optional relation. Each field lives
 * both in SelectedFields and in its data source's Fields, and AddField, RemoveField and
 * DeleteDataSource update both. Assigning Connection starts over by clearing data sources and
 * selected fields. SetConnection and ChangeConnection keep them, and ChangeConnection also flags
 * items absent from the new connection's metadata. Duplicate copies the object graph through one
 * shared DuplicateLookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewQuery
    {
        private NewDataConnection _connection;
        private readonly ObservableCollection2<NewDataSource> _dataSources = new ObservableCollection2<NewDataSource>();
        public NewQuery()
        {
            Properties = new QueryProperties();
            _selectedFields = new ObservableCollection2<NewField>();
        }
        /// <summary>
        /// Recomputed on every enumeration from each data source's filters, so it reflects the
        /// current DataSources.
        /// </summary>
        public IEnumerable<NewFilter> Filters
        {
            get
            {
                return DataSources.SelectMany(ds => ds.Filters);
            }
        }
        public QueryProperties Properties { get; set; }
        public QueryPresentationType Type { get; set; }
        public NewDataConnection Connection
        {
            get { return _connection; }
            // Replacing the connection discards all data sources and selected fields;
            // SetConnection changes it without that reset.
            set
            {
                SetConnection(value);
                DataSources.Clear();
                ResetFields();
            }
        }
        public void SetConnection(NewDataConnection connection)
        {
            _connection = connection;
        }
        public string Title { get; set; }
        public ObservableCollection2<NewDataSource> DataSources
        {
            get { return _dataSources; }
        }
        private readonly ObservableCollection2<NewField> _selectedFields;
        public ObservableCollection2<NewField> SelectedFields
        {
            get { return _selectedFields; }
        }

        private NewRelation _relation;
        public NewRelation Relation
        {
            get { return _relation; }
            // Keeps the relation's Query back-reference consistent: the outgoing relation is
            // detached before the new one is pointed at this query.
            set
            {
                var old = _relation;
                var newRelation = value;
                if (old != null)
                {
                    old.Query = null;
                }
                _relation = newRelation;
                if (newRelation != null)
                {
                    newRelation.Query = this;
                }
            }
        }


        /// <summary>
        /// Maps a saved query's presentation object to the wizard's presentation type. Report
        /// tables and formula tables both become Table, and a formula of any other type becomes
        /// Balance. Charts take their type from query.Chart rather than from the presentation. Any
        /// other presentation type throws.
        /// </summary>
        public static QueryPresentationType GetQueryType(ClientQuery query)
        {
            var presentation = query.Presentation;
            var report = presentation as ReportPresentation;
            var pivot = presentation as PivotPresentation;
            var lookup = presentation as LookupPresentation;
            var chart = presentation as ChartPresentation;
            var formula = presentation as FormulaPresentation;

            QueryPresentationType type;
            if (report != null)
            {
                type = report.Type == ReportType.Table ? QueryPresentationType.Table : QueryPresentationType.ReportList;
            }
            else if (pivot != null)
            {
                type = pivot.Type == PivotType.Pivot ? QueryPresentationType.ReportPivotTable : QueryPresentationType.ReportSummary;
            }
            else if (lookup != null)
            {
                type = QueryPresentationType.Lookup;
            }
            else if (formula != null)
            {
                type = formula.Type == FormulaType.Table ? QueryPresentationType.Table : QueryPresentationType.Balance;
            }
            else if (chart != null)
            {
                type = ChartOperations2.GetQueryPresentationType(query.Chart.Type);
            }
            else if (presentation is CachePresentation)
            {
                type = QueryPresentationType.Cache;
            }
            else
            {
                throw new Exception("Unsupported type:  " + presentation.GetType().Name);
            }
            return type;
        }

        public void ResetFields()
        {
            SelectedFields.Clear();
        }

        public NewDataSource PrimaryDataSource
        {
            get { return DataSources.FirstOrDefault(); }
        }

        public string ConnectionName
        {
            get { return Connection?.Name; }
        }

        public bool IsFormula => Type == QueryPresentationType.Table || Type == QueryPresentationType.Table;

        ////////////////////////////////////
        /// <summary>
        /// Get DataSource by key
        /// </summary>
        public NewDataSource GetDataSource(string dsKey)
        {
            // Returns the first data source whose Key equals dsKey, or null when none does;
            // AddDataSource uses this to keep keys unique.
            return DataSources.FirstOrDefault(ds => ds.Key.Equals(dsKey));
        }


        /// <summary>
        /// In Balance, ReportSummary and Cache queries, numeric fields default to Sum aggregation.
        /// field.DataSource must be set, because the field is also added to that source's Fields.
        /// </summary>
        public void AddField(NewField field)
        {
            var ds = field.DataSource;
            switch (Type)
            {
                case QueryPresentationType.Balance:
                case QueryPresentationType.ReportSummary:
                case QueryPresentationType.Cache:
                    if (field.IsNumeric)
                    {
                        field.DataProperties.Aggregation = Aggregation.Sum;
                    }
                    break;
            }
            SelectedFields.Add(field);
            ds.Fields.Add(field);
        }

        public NewClientQuery ClientQuery { get; set; }

        /// <summary>
        /// Creates a joined table under parentDataSource, links it in both directions, and
        /// registers it with the query. SystemLabel starts out equal to the label. parentDataSource
        /// must not be null.
        /// </summary>
        public NewDataSource AddMainTable(
            NewDataSource parentDataSource,
            string dsName,
            string dsLabel,
            DataSourceType dsType,
            string parentFieldName,
            string relatedFieldName)
        {
            var newDataSource = new NewDataSource
            {
                Name = dsName,
                Label = dsLabel,
                SystemLabel = dsLabel,
                DsType = dsType,
                ParentDataSource = parentDataSource,
                ParentFieldName = parentFieldName,
                RelatedFieldName = relatedFieldName
            };

            parentDataSource.ChildDataSources.Add(newDataSource);
            AddDataSource(newDataSource);
            return newDataSource;
        }

        public void AddDataSource(NewDataSource dataSource)
        {
            // The back-reference is set even when a source with the same Key is already
            // registered; in that case the list stays unchanged.
            dataSource.Query = this;
            if (GetDataSource(dataSource.Key) == null)
            {
                DataSources.Add(dataSource);
            }
        }

        private void ClearDataSources()
        {
            DataSources.Clear();
        }

        /// <summary>
        /// Undoes AddField in both collections.
        /// </summary>
        public void RemoveField(NewField field)
        {
            SelectedFields.Remove(field);
            field.DataSource.Fields.Remove(field);
        }


        /// <summary>
        /// Connection must be non-null. A single DuplicateLookup is passed to every data source and
        /// to the relation, so the copied relation and selected fields point into the new query's
        /// data sources, not this one's. Without a relation, the copy gets a new relation holding
        /// one empty field join.
        /// </summary>
        public NewQuery Duplicate()
        {
            var query = new NewQuery();
            // Assigned through the property, which clears the new query's data sources and fields,
            // so this must come before any data source is added.
            query.Connection = Connection.Duplicate();
            query.Type = Type;
            var lookup = new DuplicateLookup();

            foreach (var ds in DataSources)
            {
                var newDs = ds.Duplicate(lookup);
                query.AddDataSource(newDs);
            }

            if (Relation != null)
            {
                query.Relation = Relation.Duplicate(lookup);
            }
            else
            {
                var relation = new NewRelation();
                relation.FieldJoins.Add(new NewFieldJoin());
                query.Relation = relation;
            }

            // Each selected field is replaced by the copy made while its data source was
            // duplicated.
            query.SelectedFields.AddRange(SelectedFields.Select(field1 => lookup.FieldsLookup[field1]));
            return query;
        }


        ////////////////////////////////////////////////////////
        /// <summary>
        /// This method only used for set data Source in view
        /// </summary>
        public void SetDataSource(NewDataSource dataSource)
        {
            // Leaves the given source as the only data source and clears the selected fields.
            ClearDataSources();
            AddDataSource(dataSource);
            ResetFields();
        }


        ////////////////////////////////////////////////////////
        /// <summary>
        /// This method only used for set data connection in view
        /// </summary>
        public void ChangeConnection(IAtlasController atlas, ServiceViewModel service)
        {
            // Built from the chosen service. Unlike assigning Connection, SetConnection keeps the
            // existing data sources so they can be checked against it.
            var connection = new NewDataConnection
            {
                DataPlatform = service.DataPlatform,
                Name = service.Name,
                Service = service
            };

            SetConnection(connection);

            try
            {
                foreach (var ds in DataSources)
                {
                    // Each data source is resolved by name on the new connection. If no entity is
                    // found, the source and all its fields and filters are flagged. Otherwise,
                    // each field and filter is flagged by whether the entity has a field of that
                    // name, which also clears earlier flags.
                    var entity = atlas.EntityByName(connection.Name, ds.Name);
                    if (entity == null)
                    {
                        ds.IsMissing = true;
                        foreach (var field in ds.Fields)
                        {
                            field.IsMissing = true;
                        }
                        foreach (var filter in ds.Filters)
                        {
                            filter.IsMissing = true;
                        }
                    }
                    else
                    {
                        ds.IsMissing = false;
                        foreach (var field in ds.Fields)
                        {
                            field.IsMissing = !entity.Fields.ContainsKey(field.Name);
                        }
                        foreach (var filter in ds.Filters)
                        {
                            filter.IsMissing = !entity.Fields.ContainsKey(filter.Name);
                        }
                    }
                }
            }
            catch
            {
                // On any failure, every data source, field and filter is flagged missing before
                // the exception is rethrown, so no partly checked state remains; ClientQuery is
                // not notified.
                foreach (var ds in DataSources)
                {
                    ds.IsMissing = true;
                    foreach (var field in ds.Fields)
                    {
                        field.IsMissing = true;
                    }
                    foreach (var filter in ds.Filters)
                    {
                        filter.IsMissing = true;
                    }
                }
                throw;
            }

            // Reached only after every data source was checked without error.
            ClientQuery?.OnConnectionChanged();
        }

        /// <summary>
        /// Deletes depth-first: child sources are removed before the parent, and each field goes
        /// through RemoveField so it also leaves SelectedFields. Fields is copied with ToList
        /// because RemoveField removes from it during the loop.
        /// </summary>
        public void DeleteDataSource(NewDataSource dataSource)
        {
            foreach (var childSorce in dataSource.ChildDataSources)
            {
                DeleteDataSource(childSorce);
            }
            foreach (var field in dataSource.Fields.ToList())
            {
                RemoveField(field);
            }
            DataSources.Remove(dataSource);
        }
    }
}
