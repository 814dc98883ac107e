/*
 * Keeps the filter nodes of one server query in step with the filters on its data sources, and
 * offers commands to add, copy, clear and remove them. The constructor subscribes to the query's
 * data source collection and to each data source's filter collection, and any change there
 * rebuilds Filters, reusing nodes for filters already shown. Adding and removing go back to the
 * owning inspector through IFilterServerGroupCallback, which changes the data source and so causes
 * the rebuild. Cleanup drops the subscriptions.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using IFilterNodeCallback = CyriRen.Atlas6.Controls.MVM.Wizards.Query.IFilterNodeCallback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
	public class FilterServerGroup : ServerGroup, IFilterNodeCallback
	{

		public ObservableCollection<FilterNode> Filters { get; } = new ObservableCollection<FilterNode>();

		public FilterServerGroup(NewQuery query,IFilterServerGroupCallback filterCallback, IServerGroupCallback callback) : base(query, callback)
		{
			FilterCallback = filterCallback;
			// CollectionChangedEventManager uses weak events, so the query's collections do not by
			// themselves keep this group alive.
			CollectionChangedEventManager.AddHandler(Query.DataSources, OnDataSourcesChanged);
			RegisterDataSourceEventHandler();
		}
		private IFilterServerGroupCallback FilterCallback { get; set; }

		/// <summary>
		/// A new RelayCommand is created on every read; it can execute only when Query and its
		/// primary data source exist and that source is not missing.
		/// </summary>
		public RelayCommand AddMoreFiltersCommand => new RelayCommand(() =>
		{
			try
			{
				ShowAddFilters(Query.PrimaryDataSource.Key);
			}
			catch (Exception exception)
			{
				Atlas.ShowErrorMessage("Failed to add more filters", exception);
			}
		}, () => Query?.PrimaryDataSource?.IsMissing == false);

		/// <summary>
		/// Only removed data sources are unsubscribed here; re-registering then covers added ones
		/// and rebuilds the nodes.
		/// </summary>
		private void OnDataSourcesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems!=null)
			{
				foreach (var item in e.OldItems.OfType<NewDataSource>())
				{
					CollectionChangedEventManager.RemoveHandler(item.Filters, OnFiltersChanged);
				}
			}
			RegisterDataSourceEventHandler();
		}

		private void RegisterDataSourceEventHandler()
		{
			foreach (var dataSource in Query.DataSources)
			{
				// Removing before adding keeps one subscription per filter collection, since this
				// runs again on every data source change.
				CollectionChangedEventManager.RemoveHandler(dataSource.Filters, OnFiltersChanged);
				CollectionChangedEventManager.AddHandler(dataSource.Filters, OnFiltersChanged);
			}
			BuildFilters();
		}

		private void OnFiltersChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			BuildFilters();
		}
		/// <summary>
		/// Nodes are matched to filters by reference, so a filter keeps its node and selection
		/// across rebuilds; a new node gets field metadata from the entity named by its data
		/// source, or null when the filter is missing or no entity is found.
		/// </summary>
		private void BuildFilters()
		{
			var list = (Query.Filters.Select(filter =>
			{
				var node = Filters.FirstOrDefault(item => item.Info == filter);
				if (node == null)
				{
					EntityField metadata = null;
					if (!filter.IsMissing)
					{
						var e = Atlas.EntityByName(ConnectionName, filter.DataSource.Name);
						if (e != null)
						{
							metadata = e.Fields[filter.Name];
						}
					}
					node = new FilterNode(metadata, this, filter);
				}
				// Every rebuilt node, old or new, is marked selected.
				node.IsSelected = true;
				return node;
			})).ToList();
			// The list is built before clearing because the lambda searches the current Filters
			// for nodes to reuse.
			Filters.Clear();
			Filters.AddRange(list);
		}
		public override void Cleanup()
		{
			base.Cleanup();
			CollectionChangedEventManager.RemoveHandler(Query.DataSources, OnDataSourcesChanged);
			foreach (var dataSource in Query.DataSources)
			{
				CollectionChangedEventManager.RemoveHandler(dataSource.Filters, OnFiltersChanged);
			}
		}
		/// <summary>
		/// Does nothing unless the client is logged on; otherwise the add-more navigation is reset
		/// to one page opened at tableKey and shown as a popup.
		/// </summary>
		public void ShowAddFilters(string tableKey)
		{
			if (Atlas.Client.IsLoggedOn())
			{
				var nav = new AddMoreFieldsViewModel(Query.Connection.Name, Query.Connection.DataPlatform, this, BuildAddMoreFilters(Query).ToList());
				nav.NavigateTo(tableKey);
				Callback.AddMoreNavigation.Clear();
				Callback.AddMoreNavigation.Push(nav);
				Callback.AddMoreNavigation.Active=nav;
				Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(Callback.AddMoreNavigation).SetTitle("Add Filters"));
			}
		}

		private void AddFilterFromAddMore(NewFilter filter)
		{
			FilterCallback.AddFilterFromAddMore(filter);
		}
		private void RemoveFilter(NewFilter filter)
		{
			FilterCallback.RemoveFilter(filter);
		}
		private IEnumerable<TableInfo> BuildAddMoreFilters(NewQuery query)
		{
			var tables = query.DataSources;
			string connectionName = query.Connection.Name;
			return AddMoreFieldsViewModel.BuildFilters(Atlas, connectionName, tables);
		}
		/// <summary>
		/// Copies filters from another query: the user picks a range, the first query found there
		/// is taken, and its data source whose key equals this group's DataSource key is searched
		/// for.
		/// </summary>
		public RelayCommand CopyFiltersCommand => new RelayCommand(() =>
		{
			try
			{
				if (Atlas.Client.IsLoggedOn())
				{
					var queries = Atlas.AtlasAddIn.GetQueriesAtSelection(Atlas.Core.PickRange("Select query"));
					var qy=queries.FirstOrDefault();
					if (qy != null)
					{
						var dataSources = qy.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries).SelectMany(item => item.DataSourcesList).ToList();
						var dataSource=dataSources.FirstOrDefault(ds => ds.Key.Equals(DataSource.Key));
						// Each popped data source pushes its children before it is handled, so the
						// whole subtree below the match is visited and a parent is always handled
						// before its children.
						var stack=new Stack<CyriRen.Atlas6.Common.PCL.Query.DataSource>();
						if (dataSource!=null)
						{
							stack.Push(dataSource);
						}
						while (stack.Any())
						{
							dataSource = stack.Pop();
							foreach (var item in dataSource.ChildDataSources.Values)
							{
								stack.Push(item);
							}
							var entity = Atlas.EntityByName(ConnectionName, dataSource.Name);
							if (entity != null)
							{
								// A data source absent from this query is created only if its
								// parent exists here, as a relation child or main table child as
								// the source was, copying join and fetch modes.
								var newDataSource = Query.GetDataSource(dataSource.Key);
								if (newDataSource == null)
								{
									var isRelationJoin = dataSource.IsRelationJoin;
									var parentDataSourceKey = dataSource.ParentFieldDataSourceKey;
									var parentDataSource = Query.GetDataSource(parentDataSourceKey);
									if (parentDataSource != null)
									{
										var label = dataSource.Label ?? entity.GetLabel();
										if (isRelationJoin)
										{
											newDataSource = parentDataSource.CreateRelationChild(dataSource.Name, label, dataSource.DataSourceType,dataSource.ParentFieldName);
										}
										else
										{
											newDataSource =  parentDataSource.CreateMainTableChild(dataSource.Name, label, dataSource.DataSourceType, dataSource.ParentFieldName, dataSource.RelatedFieldName);
										}
										Query.AddDataSource(newDataSource);
										newDataSource.JoinMode = dataSource.JoinMode;
										newDataSource.FetchMode = dataSource.FetchMode;
									}
								}
								// A range field becomes a filter only if the entity knows the
								// field and the data source has no filter of that name yet, so
								// existing criteria are kept; a null value becomes empty criteria.
								if (newDataSource != null)
								{
									foreach (var field in dataSource.RangeFields.Values)
									{
										entity.Fields.TryGetValue(field.Name, out EntityField entityField);
										if (entityField != null)
										{
											var filter = new NewFilter(newDataSource, entityField);
											filter.Criteria = (field.Value ?? string.Empty).ToString();
											if (newDataSource.GetFilter(field.Name) == null)
											{
												newDataSource.AddFilter(filter);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				Atlas.ShowErrorMessage("Failed to copy filters from query", exception);
			}
		});

		/// <summary>
		/// Each filter collection is copied first because RemoveFilter changes it inside the loop,
		/// and every removal rebuilds Filters through OnFiltersChanged.
		/// </summary>
		public RelayCommand RemoveAllCommand => new RelayCommand(() =>
		{
			try
			{
				foreach (var dataSource in Query.DataSources)
				{
					foreach (var filter in dataSource.Filters.ToList())
					{
						dataSource.RemoveFilter(filter);
					}
				}
			}
			catch (Exception exception)
			{
				Atlas.ShowErrorMessage("Failed to remove all filters", exception);
			}
		});

		/// <summary>
		/// Filters stay in place; only their criteria are emptied.
		/// </summary>
		public RelayCommand ClearAllCommand => new RelayCommand(() =>
		{
			try
			{
				foreach (var dataSource in Query.DataSources)
				{
					foreach (var filter in dataSource.Filters.ToList())
					{
						filter.Criteria = string.Empty;
					}
				}
			}
			catch (Exception exception)
			{
				Atlas.ShowErrorMessage("Failed to clear all filters", exception);
			}
		});


		/// <summary>
		/// Adding a field and browsing the main table from a node do nothing in this group.
		/// </summary>
		void IFilterNodeCallback.OnAddField(FilterNode filterNode)
		{
		}

		/// <summary>
		/// The node is marked selected before the removal is passed to the inspector.
		/// </summary>
		void IFilterNodeCallback.OnRemoveField(FilterNode filterNode)
		{
			filterNode.IsSelected = true;
			RemoveFilter(filterNode.Info);
		}

		void IFilterNodeCallback.OnBrowseMainTable(FilterNode filterNode)
		{
		}

		void IFilterNodeCallback.OnEditProperties(FilterNode filterNode)
		{
			FilterCallback.OnEditFilter(filterNode);
		}

		public override RelayCommand AddMoreCommand => AddMoreFiltersCommand;

		/// <summary>
		/// First throws when no node matches the table key and field name, and the exception goes
		/// to the caller.
		/// </summary>
		public override void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
		{
			string dsKey = table.Key;
			string fieldName = fieldInfo.Name;
			var node = Filters.First(item => item.Info.IsEqual(dsKey, fieldName));
			RemoveFilter(node.Info);
		}

		public override void OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
		{
			string dsKey = table.Key;
			// The new filter is bound to the data source found in this query by the table key.
			var filter = new NewFilter(Query.GetDataSource(dsKey), fieldInfo.EntityField);
			AddFilterFromAddMore(filter);
		}

		public override bool IsNumericOnly => false;


		FilterCriteriaState IFilterNodeCallback.UnresolvedFilterState => State.UnresolvedFilterState;

		/// <summary>
		/// A null or empty pick leaves the node's criteria unchanged.
		/// </summary>
		void IFilterNodeCallback.OnPickFilter(FilterNode node)
		{
			try
			{
				var result = Atlas.Core.PickRange(node.Label);
				if (!string.IsNullOrEmpty(result))
				{
					node.Info.Criteria = result;
				}
			}
			catch (Exception exception)
			{
				Atlas.ShowErrorMessage("Failed to pick filter value", exception);
			}
		}
	}
}
