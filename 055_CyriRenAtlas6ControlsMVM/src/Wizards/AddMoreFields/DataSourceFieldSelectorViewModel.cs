/*
 * Builds the field-picking model for one data source table from its entity metadata. It creates a
 * node for each field, a list of auto-report fields and a node for each relation, then marks the
 * fields the table already holds as selected. A background task looks up each field's main table.
 * Field, relation and manual-join screens report user actions back through callback interfaces.
 * The view model edits Table.Fields and forwards adds, removes, joins, navigation and deletion to
 * the IDataSourceFieldSelectorCallback, which also supplies the connection, the atlas controller
 * and root navigation.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields.ManualJoin;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields
{
	/// <summary>
	/// Implements the field, relation and manual-join callbacks so that FieldNode, RelationNode and
	/// ManualJoinViewModel route their commands back to this instance and its Table.
	/// </summary>
	public class DataSourceFieldSelectorViewModel : ViewModelBase, IFieldNodeCallback, IRelationNodeCallback, IManualJoinCallback
	{
		private int _activeTabIndex;
		public int ActiveTabIndex
		{
			get { return _activeTabIndex; }
			set { Set(() => ActiveTabIndex, ref _activeTabIndex, value); }
		}

		private readonly ObservableCollection<FieldNode> _searchFieldResults = new ObservableCollection<FieldNode>();
		public ObservableCollection<FieldNode> SearchFieldResults
		{
			get { return _searchFieldResults; }
		}

		private bool _isError;
		public bool IsError
		{
			get { return _isError; }
			set { Set(() => IsError, ref _isError, value); }
		}

		private string _error;
		public string Error
		{
			get { return _error; }
			set { Set(() => Error, ref _error, value); }
		}

		/// <summary>
		/// Starts true, so the full field list is shown until a view changes it.
		/// </summary>
		private bool _isShowAllFields = true;

		private bool _isActive;

		/// <summary>
		/// A null table leaves every list empty and the title unset. The callback may be null, as
		/// CreateSample passes; the background lookup is then skipped.
		/// </summary>
		public DataSourceFieldSelectorViewModel(TableInfo table, IDataSourceFieldSelectorCallback callback)
		{
			this.ChildSelectors = new ObservableCollection<DataSourceFieldSelectorViewModel>();
			this.Table = table;
			Callback = callback;
			AllFields = new List<FieldNode>();
			AutoReportFields = new List<FieldNode>();
			Relations = new List<RelationNode>();
			if (Table != null)
			{
				var entity = Table.Entity;
				// The table has no entity, so no relations or fields are built. The title falls
				// back to the data source label and the error names the connection.
				if (entity == null)
				{
					Title = Table.Info.DisplayLabel;
					Error = string.Format("{0} not found in {1}", Table.Info.Name, Connection);
					IsError = true;
				}
				else
				{
					Title = entity.GetLabel();
					if (string.IsNullOrEmpty(Title))
						Title = entity.GetName();
					foreach (var relation in entity.Relations)
					{
						string name = relation.GetRelationName();
						string type = relation.GetRelationTableName();
						string description = string.Empty;
						if (relation.FieldRelationships != null)
						{
							// Each field relationship becomes one line "Pk = Fk", using Value when
							// FkField is empty. For example, PkField "AccountNum" with FkField
							// "AccountNum" gives "AccountNum = AccountNum".
							description = string.Join(Environment.NewLine,
								(from rel in relation.FieldRelationships
								 let fromField = rel.PkField
								 let toField = !string.IsNullOrEmpty(rel.FkField) ? rel.FkField : rel.Value
								 select $"{fromField} = {toField}"));
						}
						RelationNode relationNode = new RelationNode(this) { Name = name, TargetTable = type, Description = description };
						Relations.Add(relationNode);
					}
				}
				if (entity != null)
				{
					foreach (var entityField in entity.Fields.Values)
					{
						// When the callback asks for numeric fields only, non-numeric entity
						// fields get no node. Each node starts busy until its main-table lookup
						// completes.
						if (!Callback.IsNumericOnly || TypeUtil.IsNumeric(entityField.GetFieldType()))
						{
							var fieldNode = new FieldNode(new FieldInfo(Table, entityField), this) { IsBusy = true };
							AllFields.Add(fieldNode);
						}
					}
				}
				// Name-to-node index used for the auto-report and selection passes; ToDictionary
				// throws if two nodes share a name.
				var allFieldLookups = AllFields.ToDictionary(node => node.FieldInfo.Name);
				if (entity != null)
				{
					// Only members of the entity's "AutoReport" group that also got a node are
					// flagged. Group fields filtered out above are silently skipped.
					foreach (var entityField in entity.GroupFieldsDefault("AutoReport"))
					{
						FieldNode fieldNode;
						allFieldLookups.TryGetValue(entityField.GetName(), out fieldNode);
						if (fieldNode != null)
						{
							fieldNode.IsAutoReport = true;
							AutoReportFields.Add(fieldNode);
						}
					}
				}
				// Fields already in the table are marked selected. The node takes the table's own
				// FieldInfo object, so a later Table.Fields.Remove in OnSelectField finds that
				// same instance.
				foreach (FieldInfo field in table.Fields)
				{
					FieldNode fieldNode;
					allFieldLookups.TryGetValue(field.Name, out fieldNode);
					if (fieldNode != null)
					{
						fieldNode.IsSelected = true;
						fieldNode.FieldInfo = field;
					}
				}
				if (Callback != null)
				{
					// Runs the main-table lookups off the calling thread, one field at a time in
					// AllFields order. The first exception ends the loop: nodes not yet reached
					// stay busy and the message goes to Error.
					Task.Factory.StartNew(
						() =>
						{
							var atlas = Callback.Atlas;
							var connection = Callback.Connection;
							var tableName = Table.Info.Name;
							try
							{
								foreach (var fieldNode in this.AllFields)
								{
									var mainTable = FieldSelectorHelper.GetFieldMainTable(atlas, connection, tableName, fieldNode.FieldInfo.Name);
									fieldNode.MainTable = mainTable;
									fieldNode.IsBusy = false;
								}
							}
							catch (Exception ex)
							{
								IsError = true;
								Error = ex.Message;
							}
						},
						System.Threading.CancellationToken.None,
						TaskCreationOptions.AttachedToParent,
						TaskScheduler.Default);
				}
			}
		}

		private List<RelationNode> Relations { get; set; }

		/// <summary>
		/// Returns a new list on every read, so changes to it do not reach Table.ChildDataSources.
		/// </summary>
		public List<TableInfo> RelatedTables
		{
			get
			{
				return Table.ChildDataSources.ToList();
			}
		}

		public TableInfo Table { get; set; }

		private string _title;
		public string Title
		{
			get { return _title; }
			set { Set(() => Title, ref _title, value); }
		}

		#region ATLAS

		public IDataSourceFieldSelectorCallback Callback { get; set; }
		public List<FieldNode> AutoReportFields { get; set; }

		public List<FieldNode> AllFields { get; set; }

		public static DataSourceFieldSelectorViewModel Sample
		{
			get
			{
				return CreateSample("CustTrans", "Customer Transactions");
			}
		}

		private string _filterFieldsText;

		/// <summary>
		/// Matching ignores case because both sides are upper-cased, and it checks name or label.
		/// For example, "cur" matches CurrencyCode through its name and Currency through its label.
		/// An empty filter leaves the results empty.
		/// </summary>
		public string FilterFieldsText
		{
			get { return _filterFieldsText; }
			set
			{
				Set(() => FilterFieldsText, ref _filterFieldsText, value);

				SearchFieldResults.Clear();
				string filter = value.ToUpper();
				if (!string.IsNullOrEmpty(filter))
				{
					var matches = from f in AllFields
								  where f.FieldInfo.Name.ToUpper().Contains(filter) ||
												f.FieldInfo.Label.ToUpper().Contains(filter)
								  select f;
					SearchFieldResults.AddRange(matches);
				}
			}
		}

		private CommonViewState _fieldsViewState;
		/// <summary>
		/// The filter text is reset only when the state actually changes, because Set returns false
		/// for an equal value. Entering or leaving search therefore starts with no results.
		/// </summary>
		public CommonViewState FieldsViewState
		{
			get { return _fieldsViewState; }
			set
			{
				if (Set(() => FieldsViewState, ref _fieldsViewState, value))
				{
					FilterFieldsText = string.Empty;
				}
			}
		}

		public ManualJoinViewModel ManualJoin { get; set; }

		public IAtlasController Atlas
		{
			get { return Callback.Atlas; }
		}

		public string Connection
		{
			// Null when no callback is set, as in the design-time sample.
			get { return Callback != null ? Callback.Connection : null; }
		}

		/// <summary>
		/// Each read builds a new command. Running it pops navigation back to the active content,
		/// then pushes and activates a new RelationsViewModel that shares this instance's Relations
		/// list.
		/// </summary>
		public RelayCommand ShowRelationsCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						try
						{
							var root = Callback.RootNavigation;
							var vm = new RelationsViewModel(this.Atlas, Table)
							{
								Relations = Relations,
								BackCommand = root.BackCommand
							};
							root.PopUntilContent(root.Active);
							root.Push(vm);
							root.Active = vm;
						}
						catch (Exception ex)
						{
							Atlas.ShowErrorMessage("Failed to show relations", ex);
						}
					});
			}
		}

		/// <summary>
		/// Design-time data with no callback and no entity: ten child sources and five fields. The
		/// first three fields are auto-report and have a main table, every other field is selected,
		/// the second field is in use, and there are three relations.
		/// </summary>
		public static DataSourceFieldSelectorViewModel CreateSample(string tableName, string label)
		{
			try
			{
				var dataSource = Query.NewDataSource.CreateSample(tableName, label);

				var table = new TableInfo(null, dataSource);
				for (int i = 0; i < 10; i++)
				{
					string childTableName = "Child" + i;
					string childLabel = "Child " + i;
					var child = Query.NewDataSource.CreateSample(childTableName, childLabel);
					var childTable = new TableInfo(null, child);
					table.ChildDataSources.Add(childTable);
				}

				var vm = new DataSourceFieldSelectorViewModel(table, null);
				var sampleFields = (new[]
				{
					new[] { "AccountNum", "Customer account" },
					new[] { "CurrencyCode", "Currency" },
					new[] { "TransType", "Transaction Type" },
					new[] { "TransDate", "Date" },
					new[] { "AmountMST", "Amount" },
				}).Select(field => new FieldNode(new FieldInfo(table, null) { Name = field[0], Label = field[1] }, vm));
				vm.AllFields.AddRange(sampleFields);
				foreach (var f in vm.AllFields.Take(3))
				{
					f.IsAutoReport = true;
					vm.AutoReportFields.Add(f);
				}

				// Steps by two, so with five fields the ones at indices 0, 2 and 4 are selected.
				for (int index = 0; index < vm.AllFields.Count; index += 2)
				{
					vm.AllFields[index].IsSelected = true;
				}

				foreach (var f in vm.AllFields.Take(3))
				{
					f.MainTable = new Entity();
				}

				vm.AllFields[1].FieldInfo.IsInUse = true;

				vm.Relations.Add(new RelationNode(vm) { Name = "Relation1", TargetTable = "Table1" });
				vm.Relations.Add(new RelationNode(vm) { Name = "Relation2", TargetTable = "Table2" });
				vm.Relations.Add(new RelationNode(vm) { Name = "Relation3", TargetTable = "Table3" });
				return vm;
			}
			catch (Exception ex)
			{
				// Rethrows with the full exception text as the message.
				throw new Exception(ex.ToString());
			}
		}

		/// <summary>
		/// Toggles one field. The node flag, Table.Fields and the callback notification change
		/// together, removal or addition to match. Any exception is shown through Callback.Atlas
		/// instead of propagating.
		/// </summary>
		public void OnSelectField(FieldNode fieldNode)
		{
			try
			{
				if (fieldNode.IsSelected)
				{
					fieldNode.IsSelected = false;
					Table.Fields.Remove(fieldNode.FieldInfo);
					Callback.OnFieldRemoved(fieldNode.FieldInfo, Table);
				}
				else
				{
					fieldNode.IsSelected = true;
					Table.Fields.Add(fieldNode.FieldInfo);
					Callback.OnFieldAdded(fieldNode.FieldInfo, Table);
				}
			}
			catch (Exception ex)
			{
				Callback.Atlas.ShowErrorMessage("Failed to select/deselect field", ex);
			}
		}

		void IFieldNodeCallback.OnJoinMainTable(FieldNode fieldNode)
		{
			// Hands the node's looked-up main table to the callback as the join target.
			Callback.JoinMainTable(this, Table, fieldNode.FieldInfo, fieldNode.MainTable);
		}

		void IRelationNodeCallback.OnJoinRelation(RelationNode relation)
		{
			// Leaves the relations screen before the join is requested.
			Callback.RootNavigation.GoBack();
			Callback.JoinRelation(this, Table, relation.Name, relation.TargetTable);
		}

		void IManualJoinCallback.JoinTable(TableInfo sourceTable, string sourceField, Entity targetTable, string targetField, DataSourceJoinMode joinMode, DataSourceFetchMode fetch)
		{
			// Leaves the manual-join screen before the join is requested.
			Callback.RootNavigation.GoBack();
			Callback.JoinTable(this, sourceTable, sourceField, targetTable, targetField, joinMode, fetch);
		}

		public RelayCommand<TableInfo> NavigateCommand
		{
			get
			{
				return new RelayCommand<TableInfo>(
					(table) =>
					{
						try
						{
							Callback.NavigateTable(table);
						}
						catch (Exception ex)
						{
							Atlas.ShowErrorMessage("Failed to navigate to table", ex);
						}
					});
			}
		}

		#endregion

		#region TREE SUPPORT FOR BACK BUTTON

		/// <summary>
		/// DeleteTableCommand is enabled only when this is set.
		/// </summary>
		public DataSourceFieldSelectorViewModel Parent { get; set; }

		public ObservableCollection<DataSourceFieldSelectorViewModel> ChildSelectors { get; set; }

		public bool IsActive
		{
			get { return _isActive; }
			set { Set(() => IsActive, ref _isActive, value); }
		}

		#endregion

		/// <summary>
		/// Nothing happens unless the client is logged on. The manual-join view model is created on
		/// first use and reused afterwards. Its Initialize is started without being awaited, so the
		/// screen can show before initialization ends. The command's enablement comes from the
		/// callback.
		/// </summary>
		public RelayCommand ShowManualJoinCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						try
						{
							if (Atlas.Client.IsLoggedOn())
							{
								var root = Callback.RootNavigation;
								if (this.ManualJoin == null)
								{
									this.ManualJoin = new ManualJoinViewModel(this, Table);
									this.ManualJoin.Initialize().ConfigureAwait(false);
								}
								this.ManualJoin.BackCommand = root.BackCommand;
								root.PopUntilContent(root.Active);
								root.Push(this.ManualJoin);
								root.Active = this.ManualJoin;
							}
						}
						catch (Exception ex)
						{
							Atlas.ShowErrorMessage("Failed to show manual join", ex);
						}
					},
					() => Callback.IsManualJoinEnabled);
			}
		}

		public bool IsShowAllFields
		{
			get { return _isShowAllFields; }
			set { Set(() => IsShowAllFields, ref _isShowAllFields, value); }
		}

		public RelayCommand BeginSearchCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						FieldsViewState = CommonViewState.Search;
					});
			}
		}

		public RelayCommand CancelSearchCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						FieldsViewState = CommonViewState.Normal;
					});
			}
		}

		public void ActivateRelationsTab()
		{
			ActiveTabIndex = 1; // relations tab
		}

		/// <summary>
		/// Deselects each selected field through OnSelectField, so every removal is reported. It
		/// loops over AllFields, not Table.Fields, which is changed inside the loop.
		/// </summary>
		public RelayCommand RemoveAllFieldsCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						try
						{
							foreach (var field in AllFields)
							{
								if (field.IsSelected)
								{
									OnSelectField(field);
								}
							}
						}
						catch (Exception ex)
						{
							Atlas.ShowErrorMessage("Unexpected error when removing all fields", ex);
						}
					});
			}
		}

		public RelayCommand AddAllFieldsCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						AddFields(AllFields);
					});
			}
		}

		public RelayCommand AddSearchFieldsCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						AddFields(SearchFieldResults);
					});
			}
		}

		public RelayCommand DeleteTableCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						try
						{
							Callback.DeleteTable(this);
						}
						catch (Exception ex)
						{
							Atlas.ShowErrorMessage("Failed to delete table", ex);
						}
					},
					() => Parent != null);
			}
		}

		/// <summary>
		/// Selects only fields not yet selected, so existing ones are not reported twice. An
		/// exception stops the remaining fields and shows one error.
		/// </summary>
		private void AddFields(IList<FieldNode> fields)
		{
			try
			{
				foreach (var field in fields)
				{
					if (!field.IsSelected)
					{
						OnSelectField(field);
					}
				}
			}
			catch (Exception ex)
			{
				Atlas.ShowErrorMessage("Unexpected error when adding fields", ex);
			}
		}
	}

	public partial class FieldNode : ViewModelBase
	{
		private bool _isBusy;
		public bool IsBusy
		{
			get { return _isBusy; }
			set { Set(() => IsBusy, ref _isBusy, value); }
		}

		public FieldInfo FieldInfo { get; set; }

		public bool IsAutoReport { get; set; }

		private bool _isSelected;
		public bool IsSelected
		{
			get { return _isSelected; }
			set { Set(() => IsSelected, ref _isSelected, value); }
		}

		private Entity _mainTable;
		public Entity MainTable
		{
			get { return _mainTable; }
			set
			{
				Set(() => MainTable, ref _mainTable, value);
				// HasMainTable is derived from MainTable, so the view is told it changed as well.
				RaisePropertyChanged(() => HasMainTable);
			}
		}

		public bool HasMainTable
		{
			get { return MainTable != null; }
		}

		public RelayCommand SelectCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						// The callback toggles IsSelected. The extra notification refreshes the
						// view even when the toggle failed and the flag stayed the same.
						Callback.OnSelectField(this);
						RaisePropertyChanged(() => IsSelected);
					});
			}
		}

		public RelayCommand JoinMainTableCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						try
						{
							Callback.OnJoinMainTable(this);
						}
						catch (Exception ex)
						{
							Callback.Atlas.ShowErrorMessage("Failed to join by main table", ex);
						}
					},
					() => HasMainTable);
			}
		}

		public IFieldNodeCallback Callback { get; set; }

		public FieldNode(FieldInfo fieldInfo, IFieldNodeCallback callback)
		{
			this.FieldInfo = fieldInfo;
			this.Callback = callback;
		}
	}

	/// <summary>
	/// One navigation relation of the entity, with a description holding its field pairs. Joining
	/// goes through the owning selector.
	/// </summary>
	public class RelationNode
	{
		public RelationNode(IRelationNodeCallback callback)
		{
			Callback = callback;
		}

		private IRelationNodeCallback Callback { get; set; }

		public string Name { get; set; }

		public string TargetTable { get; set; }

		public string Description { get; set; }

		public RelayCommand JoinRelationCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						try
						{
							Callback.OnJoinRelation(this);
						}
						catch (Exception ex)
						{
							Callback.Atlas.ShowErrorMessage("Failed to join by relation", ex);
						}
					});
			}
		}
	}

	/// <summary>
	/// Screen listing a table's relations, with a search mode that filters by relation name.
	/// </summary>
	public class RelationsViewModel : ViewModelBase, IHelpSource
	{
		public TableInfo Table { get; set; }

		public List<RelationNode> Relations { get; set; }

		public RelayCommand BackCommand { get; set; }

		private CommonViewState _relationsViewState;
		public CommonViewState RelationsViewState
		{
			get { return _relationsViewState; }
			set { Set(() => RelationsViewState, ref _relationsViewState, value); }
		}

		private string _filterRelationsText;
		public string FilterRelationsText
		{
			get { return _filterRelationsText; }
			set
			{
				Set(() => FilterRelationsText, ref _filterRelationsText, value);

				SearchRelationResults.Clear();
				// Only the relation name is searched, ignoring case; an empty filter clears the
				// results.
				string filter = value.ToUpper();
				if (!string.IsNullOrEmpty(filter))
				{
					var matches = from f in Relations
								  where f.Name.ToUpper().Contains(filter)
								  select f;
					SearchRelationResults.AddRange(matches);
				}
			}
		}

		public RelationsViewModel(IAtlasController atlas, TableInfo table)
		{
			// Help is attached only when a controller is given, so design-time samples have none.
			if (atlas != null)
				Help = HelpViewModel.CreateFeatureHelp(atlas, HelpFeatureCodes.AddMore.Relations);
			Table = table;
			Relations = new List<RelationNode>();
		}

		private readonly ObservableCollection<RelationNode> _searchRelationResults = new ObservableCollection<RelationNode>();
		public ObservableCollection<RelationNode> SearchRelationResults
		{
			get { return _searchRelationResults; }
		}
		public static RelationsViewModel SampleNormal
		{
			get
			{
				return CreateSample(CommonViewState.Normal);
			}
		}

		public static RelationsViewModel SampleSearch
		{
			get
			{
				return CreateSample(CommonViewState.Search);
			}
		}

		/// <summary>
		/// Builds four relations named Relation1 to Relation4 targeting the sample tables. In
		/// search state the last two are shown as the results.
		/// </summary>
		private static RelationsViewModel CreateSample(CommonViewState state)
		{
			try
			{
				string[] sample = new string[] {
					"CustTrans",
					"CustTable",
					"CustGroup",
					"CurrencyTable",
				};
				var ds = Query.NewDataSource.CreateSample("CustTrans", "Customer Transactions");
				var tableInfo = new TableInfo(null, ds);
				var vm = new RelationsViewModel(null, tableInfo)
				{
					Relations = sample.Select((tableName, i) =>
					new RelationNode(null)
					{
						Name = "Relation" + (i + 1),
						TargetTable = tableName,
						Description = "AccountNum = AccountNum\r\n" +
							"CustGroup = CustGroup"
					}).ToList()
				};
				vm.RelationsViewState = state;
				if (state == CommonViewState.Search)
				{
					vm.SearchRelationResults.AddRange(vm.Relations.Skip(2));
				}
				return vm;
			}
			catch (Exception ex)
			{
				throw new Exception(ex + "\r\n" + "===========" + "\r\n" + ex.StackTrace);
			}
		}

		public RelayCommand BeginSearchCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						RelationsViewState = CommonViewState.Search;
					});
			}
		}

		public RelayCommand CancelSearchCommand
		{
			get
			{
				return new RelayCommand(
					() =>
					{
						RelationsViewState = CommonViewState.Normal;
					});
			}
		}

		public HelpViewModel Help { get; set; }
	}

	/// <summary>
	/// A data source in the query tree. The entity may be null when its table is not found, and the
	/// key comes from the data source info.
	/// </summary>
	public class TableInfo
	{
		public Entity Entity { get; }
		public string Key
		{
			get
			{
				return Info.Key;
			}
		}

		public List<FieldInfo> Fields { get; }

		public TableInfo ParentDataSource { get; set; }

		public List<TableInfo> ChildDataSources { get; }

		public TableInfo(Entity entity, Query.NewDataSource dataSource)
		{
			Entity = entity;
			Info = dataSource;
			ChildDataSources = new List<TableInfo>();
			Fields = new List<FieldInfo>();
		}

		public bool IsMissing { get; set; }

		public Query.NewDataSource Info { get; set; }
	}

	public class FieldInfo
	{
		public TableInfo Table { get; set; }

		public EntityField EntityField { get; set; }

		public string Name { get; set; }

		public string Type { get; }

		public string Label { get; set; }

		public bool IsInUse { get; set; }

		/// <summary>
		/// With no entity field, Name, Label and Type are left unset; Name and Label can still be
		/// set later, but Type cannot.
		/// </summary>
		public FieldInfo(TableInfo table, EntityField entityField)
		{
			Table = table;
			EntityField = entityField;

			if (EntityField != null)
			{
				Name = EntityField.GetName();
				Label = EntityField.GetLabel();
				Type = EntityField.GetFieldType();
			}
		}

		public override string ToString()
		{
			// For example "AccountNum (key)", where key is the owning table's data source key.
			return $"{Name} ({Table.Key})";
		}
	}
}
