/*
 * Drives the filter tab of an inspector. LoadQuery wraps each server query of a client query in a
 * FilterServerGroup and groups them by connection name into Connections, which the other members
 * search to find filter nodes. Filters are added and removed through their own data source, either
 * from the field properties editor via the callbacks built in the constructor or from server
 * groups through the IFilterServerGroupCallback members. Validation delegates to
 * NewQueryValidation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
	public class FilterInspectorViewModel : InspectorEditFieldsViewModelBase, IInspectorTabValidation, IFilterServerGroupCallback
	{
		#region Construction

		public ObservableCollection<ConnectionGroup> Connections { get; } = new ObservableCollection<ConnectionGroup>();

		public FilterInspectorViewModel(IAtlasController atlas, InspectorViewModel inspector) 
			: base(atlas, inspector, InspectorTab.Filter)
		{
			Inspector=inspector;
			Validation = new InspectorValidation(InnerValidate);
			// These two delegates let the properties editor add or remove a filter; both catch
			// failures and show an error message instead of throwing.
			AddRemoveFilterOperations = new FilterEditorCallbacks(OnAddFilterFromProperties, OnRemoveFilterFromFilters);
		}
		#endregion Construction

		public string Title { get { return AtlasLabel.Instance.Filters; } }

		public InspectorValidation Validation { get; }

		/// <summary>
		/// Any exception from the check is swallowed, so a failing check reports the same empty
		/// list as a query with no filter issues.
		/// </summary>
		private List<string> InnerValidate()
		{
			try
			{
				return NewQueryValidation.CheckFilterIssues(Inspector.Query, Inspector.Atlas);
			}
			catch (Exception)
			{
			}
			return new List<string>();
		}

		private InspectorViewModel Inspector { get; }

		/// <summary>
		/// The Cast throws if a ConnectionGroup holds any other kind of server group; LoadQuery
		/// only adds FilterServerGroup instances.
		/// </summary>
		private IEnumerable<FilterServerGroup> GetServerGroups() => Connections.SelectMany(con => con.ServerQueries).Cast<FilterServerGroup>();

		public void OnBrowseFilterTable(NewFilter filter)
		{
			try
			{
				// If no group has a node matching the filter, nothing is shown.
				var serverItem = GetServerGroups().FirstOrDefault(item => item.Filters.Any(node => node.Info.IsEqual(filter)));
				serverItem?.ShowAddFilters(filter.DataSource.Key);
			}
			catch (Exception exception)
			{
				Inspector.Atlas.ShowErrorMessage("Failed to browse filter's table", exception);
			}
		}

		public void LoadQuery(NewClientQuery query)
		{
			// Reloading replaces every group.
			Connections.Clear();
			var serverQueries = new List<FilterServerGroup>();
			for (int i = 0; i < query.Queries.Count; i++)
			{
				var serverItem = new FilterServerGroup(query.Queries[i], this, Inspector);
				serverQueries.Add(serverItem);
			}
			// Groups follow connection name in order of first appearance: queries on connections
			// A, B, A give two ConnectionGroups, A holding two server groups and B one; each group
			// takes the Service of its first query's connection.
			var grouped = from s in serverQueries
				group s by s.Query.Connection.Name;
			foreach (var grouping in grouped)
			{
				var con = new ConnectionGroup(grouping.First().Query.Connection.Service);
				con.ServerQueries.AddRange(grouping);
				Connections.Add(con);
			}
		}

		private void AddFilter(NewFilter filter)
		{
			filter.DataSource.AddFilter(filter);
		}

		private void RemoveFilter(NewFilter filter)
		{
			filter.DataSource.RemoveFilter(filter);
		}

		/// <summary>
		/// The editable fields are the filter nodes of every group, flattened in Connections order.
		/// </summary>
		protected override List<IEditField> GetEditFields() => GetServerGroups().SelectMany(s => s.Filters).Cast<IEditField>().ToList();

		public override void Cleanup()
		{
			foreach (var con in Connections.SelectMany(con => con.ServerQueries))
			{
				con.Cleanup();
			}
		}

		public IEditFilterNodeOperations AddRemoveFilterOperations { get; }

		/// <summary>
		/// The lookup relies on the owning FilterServerGroup having rebuilt its Filters from its
		/// data source's change event; if no node matches, the editor is simply not opened.
		/// </summary>
		private void OnAddFilterFromProperties(NewFilter filter)
		{
			try
			{
				AddFilter(filter);
				Inspector.ActivateTab(InspectorTab.Filter);
				var node=GetServerGroups().SelectMany(server => server.Filters).FirstOrDefault(item => item.Filter.Equals(filter));
				if (node != null)
				{
					OnEditFilter(node);
				}

			}
			catch (Exception exception)
			{
				Inspector.Atlas.ShowErrorMessage("Failed to add filter", exception);
			}
		}

		private void OnRemoveFilterFromFilters(NewFilter filter)
		{
			try
			{
				RemoveFilter(filter);
				Inspector.ActivateTab(InspectorTab.Filter);
				Inspector.OnEditFieldRemoved(InspectorTab.Filter);
			}
			catch (Exception exception)
			{
				Inspector.Atlas.ShowErrorMessage("Failed to remove filter", exception);
			}
		}

		public void OnEditFilter(IEditField filterNode)
		{
			EditField(filterNode);
		}

		/// <summary>
		/// Unlike OnAddFilterFromProperties, this neither activates the tab nor opens the editor.
		/// </summary>
		void IFilterServerGroupCallback.AddFilterFromAddMore(NewFilter filter)
		{
			AddFilter(filter);
		}

		void IFilterServerGroupCallback.RemoveFilter(NewFilter filter)
		{
			RemoveFilter(filter);
		}
	}

}
