/*
 * Presents one sub-query of the Data tab as a list of field nodes kept in step with the query's
 * SelectedFields. The constructor registers a weak collection-changed handler and builds the
 * nodes, and every change to that collection rebuilds the list. Requests to remove or add fields,
 * from field nodes and from the add-more-fields dialog, are forwarded to the
 * IDataServerGroupCallback, which changes the query and thereby triggers the rebuild. Cleanup must
 * be called to remove the handler. ShowAddFields opens the add-fields dialog through the base
 * callback's navigation and popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using GalaSoft.MvvmLight.Command;
using System.Linq;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using FieldNode = CyriRen.Atlas6.Controls.MVM.Wizards.Common.FieldNode;
using IFieldNodeCallback = CyriRen.Atlas6.Controls.MVM.Wizards.Common.IFieldNodeCallback;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
  #region ServerGroup

  public class DataServerGroup : ServerGroup, IFieldNodeCallback
  {
    #region Constructors

    /// <summary>
    /// Backing field for SelectedField.
    /// </summary>
    private FieldNode _selectedField;

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Hides the base Fields with a FieldNode collection built here.
    /// </summary>
    public new ObservableCollection<FieldNode> Fields { get; } = new ObservableCollection<FieldNode>();

    #endregion Properties

    #region Methods

    public DataServerGroup(NewQuery query, IDataServerGroupCallback dataCallback, IServerGroupCallback callback) : base(query, callback)
    {
      DataCallback = dataCallback;

      // The handler is registered before the first build, so later changes to SelectedFields
      // rebuild the list.
      CollectionChangedEventManager.AddHandler(Query.SelectedFields, OnQueryFieldsChanged);

      BuildFields();
    }

    public FieldNode SelectedField
    {
      get { return _selectedField; }
      set {Set(() => SelectedField, ref _selectedField, value); }
    }

    private IDataServerGroupCallback DataCallback { get; set; }

    /// <summary>
    /// Rebuilt on each get. It is enabled only when the primary data source exists and is not
    /// missing; a null Query or source makes the comparison false.
    /// </summary>
    private RelayCommand AddMoreFieldsCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          try
          {
            var ds = Query.PrimaryDataSource;
            ShowAddFields(ds.Key);
          }
          catch (Exception exception)
          {
            Atlas.ShowErrorMessage("Failed to add more fields", exception);
          }
        }, () => Query?.PrimaryDataSource?.IsMissing == false);
      }
    }

    /// <summary>
    /// Does nothing while Callback is null. Existing nodes whose Info matches an output by == are
    /// reused. The list is then replaced as a whole, so order follows SelectedFields and nodes for
    /// dropped fields disappear.
    /// </summary>
    private void BuildFields()
    {
      if (Callback != null)
      {
        List<FieldNode> fields = new List<FieldNode>();
        foreach (var output in Query.SelectedFields)
        {
          var field = Fields.FirstOrDefault(node => node.Info == output);
          if (field == null)
          {
            EntityField ef = null;
            // EntityField stays null for missing outputs or when the entity is not found, and the
            // node is still created.
            if (!output.IsMissing)
            {
              var entity = Atlas.EntityByName(ConnectionName, output.DataSource.Name);
              if (entity != null)
              {
                ef = entity.Fields[output.Name];
              }
            }
            field = new FieldNode(ef, this, output) { IsSelected = true };
          }

          fields.Add(field);
        }

        Fields.Clear();
        Fields.AddRange(fields);
      }
    }

    private void OnQueryFieldsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      BuildFields();
    }

    public override void Cleanup()
    {
      base.Cleanup();
      CollectionChangedEventManager.RemoveHandler(Query.SelectedFields, OnQueryFieldsChanged);
    }

    public void ShowAddFields(string tableKey)
    {
      // Nothing is shown when the client is not logged on.
      if (Atlas.Client.IsLoggedOn())
      {
        var tables = AddMoreFieldsViewModel.BuildOutputFields(Atlas, Query.ConnectionName, Query.DataSources).ToList();
        var addMore = new AddMoreFieldsViewModel(Query.Connection.Name, Query.Connection.Service.DataPlatform, this, tables);        
        addMore.NavigateTo(tableKey);
        // The navigation stack is reset so the new dialog is its only and active entry.
        Callback.AddMoreNavigation.Clear();
        Callback.AddMoreNavigation.Push(addMore);
        Callback.AddMoreNavigation.Active = addMore;

        Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(Callback.AddMoreNavigation).SetTitle("Add Fields"));
      }
    }

    private void RemoveField(FieldNode field, bool checkUsage)
    {
     // The result is ignored; a deferred removal keeps the node until the query changes.
     DataCallback.RemoveField(field.Info, checkUsage);
    }

    #region IFieldNodeCallback Members

    void IFieldNodeCallback.OnAddField(FieldNode fieldNode)
    {
      // base is not adding a field, but removing it; but the diplay should not change. 
      return;
    }

    void IFieldNodeCallback.OnRemoveField(FieldNode fieldNode)
    {
      // The node is marked selected before removal, so it stays shown as selected if confirmation
      // is pending or declined.
      fieldNode.IsSelected = true;
      RemoveField(fieldNode, true);
    }

    void IFieldNodeCallback.OnBrowseMainTable(FieldNode fieldNode)
    {
      // do nothing, base class is not browsing other tables for this case.
    }

    void IFieldNodeCallback.OnEditProperties(FieldNode fieldNode)
    {
      DataCallback.OnEditField(fieldNode);
    }

    #endregion

    #endregion Methods

    #region Server Group Overrides
    
    public override RelayCommand AddMoreCommand => AddMoreFieldsCommand;

    public override void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
    {
      var dsKey = table.Key;
      var fieldName = fieldInfo.Name;

      // First throws when no node matches the table key and field name; the removal skips the
      // usage check.
      var node = Fields.First(node2 => node2.Info.IsEqual(dsKey, fieldName));
      RemoveField(node, false);
    }

    public override void OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
    {
      var key = table.Key;
      // when is selected or deselected, the field is added / removed from query
      var output = new NewField(Query.GetDataSource(key), fieldInfo.EntityField);
      DataCallback.AddFieldFromAddMore(output);
    }
    
    public override bool IsNumericOnly
    {
      // True only for Balance queries.
      get { return Query.Type == QueryPresentationType.Balance; }
    }

    #endregion Server Group Overrides
  }

  #endregion ServerGroup
}
