/*
 * View model behind a field value lookup. Given a connection, table and field, it uses the first
 * lookup rule whose IsApply accepts the field and shows that rule's rows as selectable items.
 * Initialize loads the entity metadata and runs the rule on a background task. Back on the UI
 * scheduler it stores the table, turns each row into a LookupRow titled by its first value, and
 * reselects the previous comma-separated titles. Rules call back into CreateQuery,
 * GetReturnColumns and BuildResult, which share the connection, platform and company held here.
 * SelectCommand reports the joined selected titles to the callback.
 */
using CyriRen.Atlas6.Common.Extensions;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup
{
    using Atlas6.Contracts;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CyriRen.Atlas6.Common;
    using CyriRen.Atlas6.Common.Metadata;
	using CyriRen.Atlas6.Common.PCL.Query;
	using CyriRen.Atlas6.Common.PCL;
	using CyriRen.Atlas6.CommonClient.WPF;
	using CyriRen.Atlas6.Contracts.Contract;

	public class FieldLookupViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private DataTable _result;
        private readonly IAtlasController _atlas;
        private readonly string _company;
        /// <summary>
        /// Stays null when no service matches the connection or the service lookup throws; the Ax
        /// rules and the company filter are then skipped.
        /// </summary>
        private readonly DataPlatform? _platform;
        private readonly string _connection;
        private readonly string _tableName;
        private readonly string _fieldName;
        private readonly Action<string> _callback;

        /// <summary>
        /// Order matters because Initialize takes the first rule that applies, so the specific
        /// rules come before the general FieldLookup at the end.
        /// </summary>
        private readonly List<ILookupRule> _rules = new List<ILookupRule>();
        private readonly ObservableCollection<LookupRow> _dataRows = new ObservableCollection<LookupRow>();

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }

        public FieldLookupViewModel(IAtlasController atlas, string company, string connection, string tableName, string fieldName, Action<string> callback)
        {
            // Stays true from construction until Initialize's continuation clears it.
            this.IsBusy = true;

            try
            {
                // With a null atlas, as in Sample, this access throws. The error is logged and the
                // platform stays null.
                var service = atlas.Services.FirstOrDefault(s => s.EqualsConnection(connection));
                if (service != null)
                {
                    this._platform = service.DataPlatform;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Unexpected atlas error when loading services", ex, EventLogEntryType.Error);
            }

            _callback = callback;
            _fieldName = fieldName;
            _tableName = tableName;
            _connection = connection;
            // A null company becomes empty, so CreateQuery always passes a non-null company to
            // SetDataAreaId.
            _company = company ?? string.Empty;
            _atlas = atlas;

            _rules.Add(new EnumLookup());
            _rules.Add(new DateIntervalLookup());
            _rules.Add(new AxCompanyLookup());
            _rules.Add(new Ax7CompanyLookup());
            _rules.Add(new LedgerDimensionLookup());
            _rules.Add(new MainTableLookup());
            _rules.Add(new FieldLookup());
        }

        public bool IsSingleSelect { get; set; }

        public Task Initialize(string lastSelection)
        {
            // Created on the calling thread and disposed in the continuation, which runs on the UI
            // scheduler from the atlas core.
            BusyCursor busy = new BusyCursor();

            return Task.Factory.StartNew(() =>
            {
                this.Entity = this.Atlas.EntityByName(this.Connection, this.TableName);
                // A field missing from the entity, or no rule applying at the First call, faults
                // the task. The continuation handles that fault.
                this.EntityField = this.Entity.Fields[this.FieldName];

                return this._rules.First(item => item.IsApply(this)).RunLookup(this);
            }, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default).ContinueWith(task =>
            {
                if (busy != null)
                {
                    busy.Dispose();
                    busy = null;
                }

                // Any fault in metadata loading, rule choice or the query gives an empty list
                // rather than an error.
                if (task.Exception != null)
                {
                    this.Result = null;
                }
                else
                {
                    this.Result = task.Result;
                    // For example, "1001,1003" marks the rows titled 1001 and 1003. Marking is
                    // done directly on the rows, so the callback is not invoked.
                    var selection = lastSelection.Split(',');
                    foreach (var row in this.DataRows.Where(r => selection.Contains(r.Title)))
                        row.IsSelected = true;
                }

                this.IsBusy = false;
            }, CancellationToken.None, TaskContinuationOptions.AttachedToParent, this.Atlas.Core.GetUIScheduler());
        }

        /// <summary>
        /// The setter rebuilds DataRows from the table. Rows whose first value is null or empty are
        /// dropped because their title is empty.
        /// </summary>
        private DataTable Result
        {
            get { return _result; }
            set
            {
                base.Set(() => Result, ref _result, value);
                this.DataRows.Clear();
                if (this.Result != null)
                    this.DataRows.AddRange(this.Result.AsEnumerable().Select(row => new LookupRow(row.ItemArray)).Where(r => !string.IsNullOrEmpty(r.Title)));
            }
        }

        public string FieldName
        {
            get { return _fieldName; }
        }

        public string TableName
        {
            get { return _tableName; }
        }

        public string Connection
        {
            get { return _connection; }
        }

        public string Company
        {
            get { return _company; }
        }

        public IAtlasController Atlas
        {
            get { return _atlas; }
        }

        public Entity Entity { get; set; }
        public EntityField EntityField { get; set; }

        public ObservableCollection<LookupRow> DataRows
        {
            get { return _dataRows; }
        }

        /// <summary>
        /// DataTable columns are named from lookupColumns. Query values are placed by position, so
        /// the result must not have more columns than lookupColumns. Rows whose values join to the
        /// same underscore-separated string are kept once; two rows of {1001, "A"} give one row.
        /// </summary>
        public DataTable BuildResult(IQueryResult result, List<LookupColumn> lookupColumns)
        {
            DataTable table = new DataTable();
            foreach (LookupColumn c in lookupColumns)
            {
                table.Columns.Add(new DataColumn(c.Name));
            }

            var dataRows = EnumerateResult(result).GroupBy(r => String.Join("_", r)).Select(g => g.First());
            foreach (object[] rowData in dataRows)
            {
                DataRow row = table.NewRow();
                row.ItemArray = rowData;
                table.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// Reads lazily: InitReader runs only when the sequence is first enumerated. Each row's
        /// values are taken in ColumnNames order.
        /// </summary>
        private IEnumerable<object[]> EnumerateResult(IQueryResult result)
        {
            result.InitReader();
            while (result.Read())
            {
                yield return result.ColumnNames.Select(c => result.GetValue(c)).ToArray();
            }
        }

		/// <summary>
		/// Builds one union query holding one master query, which holds one server query over a
		/// single data source for the entity. Each lookup column becomes a String output field, and
		/// its field column is added to both the master and the union column lists. References are
		/// resolved at the end, so rules that add ranges afterwards do so on an already resolved
		/// query.
		/// </summary>
		public UnionQuery CreateQuery(Entity entity, List<LookupColumn> columns)
		{
			UnionQuery query = new UnionQuery();

			MasterQuery mQuery = new MasterQuery(false);

			ServerQuery sQuery = new ServerQuery();
			mQuery.AddServerQuery(sQuery);
			query.AddMasterQuery(mQuery);

			DataSource dataSource = DataSource.Create(entity.DsType, entity.GetName(), entity.GetLabel(), -1);
			sQuery.AddDataSource(dataSource);

			SetCompanyFilter(sQuery);

			sQuery.DataConnection = new DataConnection { Name = this.Connection };

			foreach (var column in columns)
			{
				var field = FieldOutputField.Create(null, column.Name, column.Label, dataSource, "String");
				dataSource.OutputFields.Add(field.Key, field);
				var fc = Column.CreateFieldColumn(sQuery, field, 0);

				mQuery.Columns.Add(fc);
				query.Columns.Add(fc);
			}

			this.Atlas.Core.GetReferenceResolver().ResolveServerQuery(sQuery, false);
			return query;
		}

		/// <summary>
		/// Only the older Ax platforms get a data area filter for the company here. Ax7 and every
		/// other platform are left unfiltered.
		/// </summary>
		private void SetCompanyFilter(ServerQuery server)
		{
			if (this._platform.HasValue)
			{
				switch (this._platform.Value)
				{
					case DataPlatform.Ax4:
					case DataPlatform.Ax2009:
					case DataPlatform.Ax2012:
					case DataPlatform.Ax2012Memory:
					case DataPlatform.Ax6CU4:
                        CompanyOperations.SetDataAreaId(server, this.Company);
						break;
				}
			}
		}

		/// <summary>
		/// Fills columns through a fallback chain. The AutoLookup group's fields are added first.
		/// If the list is still empty, TitleField1 and TitleField2 are tried. If it is still empty,
		/// the first two fields are used. For example, with no AutoLookup group and only
		/// TitleField1 set to AccountNum, the result is one AccountNum column. A caller passing a
		/// non-empty list skips both fallbacks.
		/// </summary>
		public void GetReturnColumns(Entity entity, List<LookupColumn> columns)
        {
            EntityFieldGroup group;
            if (entity.Groups.TryGetValue("AutoLookup", out group))
            {
                columns.AddRange(
                    group.Fields.Select(f => entity.Fields[f.Key])
                        .Select(f => new LookupColumn(f.GetName(), f.GetLabel())));
            }

            if (!columns.Any())
            {
                string field1, field2;
                entity.Attributes.TryGetValue("TitleField1", out field1);
                entity.Attributes.TryGetValue("TitleField2", out field2);

                columns.AddRange(
                    new[] { field1, field2 }.Where(f => !string.IsNullOrEmpty(f))
                        .Select(name => entity.Fields[name])
                        .Select(f => new LookupColumn(f.GetName(), f.GetLabel())));
            }

            if (!columns.Any())
            {
                // Takes the first two fields in the dictionary's enumeration order.
                columns.AddRange(
                    entity.Fields.Values.Take(2)
                        .Select(f => new LookupColumn(f.GetName(), f.GetLabel())));
            }
        }

        public RelayCommand<LookupRow> SelectCommand
        {
            get
            {
                // Each read of SelectCommand creates a new command. Executing it toggles the row;
                // in single-select mode, selecting a row clears the others. The callback then gets
                // the selected titles joined by commas, such as "1001,1003".
                return new RelayCommand<LookupRow>(row =>
                {
                    row.IsSelected = !row.IsSelected;
                    if (this.IsSingleSelect && row.IsSelected)
                    {
                        // Copied to an array before the rows are changed.
                        foreach (var r in this.DataRows.Where(r => r != row && r.IsSelected).ToArray())
                            r.IsSelected = false;
                    }
                    _callback(string.Join(",", this.DataRows.Where(r => r.IsSelected).Select(r => r.Title)));
                });
            }
        }

        public static FieldLookupViewModel Sample
        {
            get
            {
                // Design-time data built with all arguments null. Initialize is never called, so
                // IsBusy stays true.
                var vm = new FieldLookupViewModel(null, null, null, null, null, null);
                vm.DataRows.Add(new LookupRow(new[] { "1001", "Customer 1001" }));
                vm.DataRows.Add(new LookupRow(new[] { "1002", "Customer 1002" }));
                vm.DataRows.Add(new LookupRow(new[] { "1003", "Customer 1003" }));
                vm.DataRows.Add(new LookupRow(new[] { "1004", "Customer 1004" }));
                vm.DataRows.Add(new LookupRow(new[] { "1005", "Customer 1005" }));
                vm.DataRows.Add(new LookupRow(new[] { "1006", "Customer 1006" }));
                return vm;
            }
        }


        public DataPlatform? Platform
        {
            get { return this._platform; }
        }

        /// <summary>
        /// Wires the lookup to a query filter. The filter's current criteria serve as the starting
        /// selection, and each selection change writes back into filter.Criteria. Initialize is not
        /// awaited, so this returns while the lookup is still loading.
        /// </summary>
        public static FieldLookupViewModel CreateForFilter(IAtlasController atlas, string company, Wizards.Query.NewFilter filter)
        {
            var result = new FieldLookupViewModel(atlas, company, filter.DataSource.Query.ConnectionName, filter.DataSource.Name, filter.Name,
                val =>
                {
                    filter.Criteria = val;
                });
            result.Initialize(filter.Criteria);

            return result;
        }
    }

    /// <summary>
    /// One selectable lookup item. The first value, as a string with null read as empty, is its
    /// title, and the remaining values are kept in Data.
    /// </summary>
    public class LookupRow : GalaSoft.MvvmLight.ViewModelBase
    {
        private bool _isSelected;
        private readonly string _title;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { base.Set(() => IsSelected, ref _isSelected, value); }
        }

        public LookupRow(object[] data)
        {
            _title = (data.First() ?? "").ToString();
            Data = data.Skip(1).ToArray();
        }

        public object[] Data
        {
            get;
            set;
        }

        public string Title
        {
            get { return _title; }
        }
    }

    /// <summary>
    /// Name serves both as the queried field name and as the result table's column name; Label is
    /// the caption.
    /// </summary>
    public class LookupColumn
    {
        private readonly string _name;
        private readonly string _label;


        public LookupColumn(string name, string label)
        {
            _label = label;
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Label
        {
            get { return _label; }
        }

        public bool IsReturn
        {
            get;
            set;
        }
    }
}
