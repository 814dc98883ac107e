/*
 * Backs the Data tab of an inspector. It mirrors the inspector's query as connection groups of
 * per-query server groups plus a list of calculation nodes, and routes add, edit and remove
 * requests back into that query. LoadQuery builds the groups from the passed query's sub-queries,
 * grouped by connection name, and builds the calculation nodes from the inspector's query output
 * fields. Server groups and calculation nodes call back through IDataServerGroupCallback and
 * ICalculationNodeCallback. Removing a field still used by a join, the formula or a calculation is
 * deferred to a confirmation popup. Every dialog goes through the inspector's ShowPopup.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
  public class DataInspectorViewModel : InspectorEditFieldsViewModelBase, IInspectorTabValidation, ICalculationNodeCallback
                                        , IDataServerGroupCallback
  {
    #region Properties

    public ObservableCollection<CalculationNode> CalculatedFields { get; } = new ObservableCollection<CalculationNode>();

    public ObservableCollection<ConnectionGroup> Connections { get; } = new ObservableCollection<ConnectionGroup>();

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Backing field for SelectedCalculation; Set raises the property change.
    /// </summary>
    private CalculationNode _selectedCalculation;
    /// <summary>
    /// Single shared popup whose Content is replaced each time a removal needs confirmation.
    /// </summary>
    private PopupViewModel _removeFieldPopup = new PopupViewModel();

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Validation is delegated to InnerValidate, and add or remove requests from the field property
    /// editor are routed to OnAddFieldFromProperties and OnRemoveFieldFromProperties.
    /// </summary>
    public DataInspectorViewModel(IAtlasController atlas, InspectorViewModel inspector) : base(atlas, inspector, InspectorTab.Data)
    {
      Inspector = inspector;
      Validation = new InspectorValidation(InnerValidate);
      AddRemoveFieldOperations = new FieldEditorCallbacks(OnAddFieldFromProperties, OnRemoveFieldFromProperties);
    }

    public string Title
    {
      get
      {
        return AtlasLabel.Instance.Data;
      }
    }

    public InspectorValidation Validation { get; }

    /// <summary>
    /// Any exception from the data check yields an empty list, so a failing check reports no issues
    /// instead of throwing into validation.
    /// </summary>
    private List<string> InnerValidate()
    {
      try
      {
        return NewQueryValidation.CheckDataIssues(Query, Atlas);
      }
      catch (Exception)
      {
        return new List<string>();
      }
    }

    /// <summary>
    /// A new command is built on every get; it can execute only while the inspector reports no
    /// validation issues.
    /// </summary>
    public RelayCommand AddCalculationCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          try
          {
            AddCalculationField();
          }
          catch (Exception exception)
          {
            Atlas.View.ShowErrorMessage("Unexpected error when adding a new calculation column", exception);
          }
        }, () => !Inspector.ValidateIssues());
      }
    }

    /// <summary>
    /// Picks the first unused name and label by counting up from 1: with Calculation1 and
    /// Calculation2 present, the name becomes Calculation3. The two counters are independent, so
    /// the name and label numbers can differ.
    /// </summary>
    private void AddCalculationField()
    {
      string fieldName;
      int i = 1;

      do
      {
        fieldName = $"Calculation{i++}";
      } while (CalculatedFields.Any(f => f.Info.Name.Equals(fieldName)));

      string customLabel;
      int j = 1;
      do
      {
        customLabel = $"Calculation {j++}";
      } while (CalculatedFields.Any(f => f.Info.CustomLabel.Equals(customLabel)));
      
      var calculatedField = new CalculatedField { Name = fieldName };
      // The label is tied to the first sub-query's connection name, or an empty string when there
      // is none.
      NewQueryHelper.SetCustomLabel(calculatedField, customLabel, CalculatedFieldLabelConnectionName, Atlas.GetColumnLabel);

      var showDialog = ShowDialogParameter.CreateWidePaneModal();
      var op = new VirtualColumnAdapterFactory(Atlas).VirtualColumn(ShowPopup);
      // The field reaches the query and the node list only inside this callback, not at the point
      // where the dialog is prepared.
      op.NewVirtualColumn(Query, calculatedField, showDialog, f =>
      {
        try
        {
          Query.AddOutputField(calculatedField);
          var node = new CalculationNode(this, calculatedField, CalculatedFieldLabelConnectionName) { IsSelected = true };
          CalculatedFields.Add(node);
        }
        catch (Exception exception)
        {
          Atlas.ShowErrorMessage("Failed to create new column", exception);
        }
      });
      
      ShowPopup(showDialog);
    }

    /// <summary>
    /// Always read through the inspector, so it follows whatever query the inspector currently
    /// holds.
    /// </summary>
    private NewClientQuery Query => Inspector.Query;

    private InspectorViewModel Inspector { get; set; }

    public CalculationNode SelectedCalculation
    {
      get { return _selectedCalculation; }
      set { Set(() => SelectedCalculation, ref _selectedCalculation, value); }
    }

    private void ShowPopup(ShowDialogParameter showDialogParameter)
    {
      Inspector.ShowPopup(showDialogParameter);
    }

    /// <summary>
    /// LoadQuery adds only DataServerGroup instances to ServerQueries, so the cast holds for groups
    /// built there.
    /// </summary>
    private IEnumerable<DataServerGroup> GetServerGroups()
    {
      return Connections.SelectMany(con => con.ServerQueries).Cast<DataServerGroup>();
    }

    /// <summary>
    /// Old server groups are cleaned up before the collections are cleared, so they stop listening
    /// to their queries' SelectedFields.
    /// </summary>
    public void LoadQuery(NewClientQuery query)
    {
      //cleanup event handlers
      foreach (var dsg in Connections.SelectMany(connection => connection.ServerQueries))
      {
        dsg.Cleanup();
      }

      //build items
      CalculatedFields.Clear();
      Connections.Clear();

      var queries = new List<DataServerGroup>();
      for (int i = 0; i < query.Queries.Count; i++)
      {
        var item = new DataServerGroup(query.Queries[i], this, Inspector);
        queries.Add(item);
      }

      // With three sub-queries on connections A, B, A, this yields two groups: A with two server
      // groups and B with one. Each group takes its Service from its first query.
      var conQueries = queries.GroupBy(c => c.Query.Connection.Name);
      foreach (var conQuery in conQueries)
      {
        var servers = new ConnectionGroup(conQuery.First().Query.Connection.Service);
        servers.ServerQueries.AddRange(conQuery);
        Connections.Add(servers);
      }

      // Only CalculatedField outputs become nodes, and each is created selected.
      foreach (var output in Query.OutputFields)
      {
        if (output is CalculatedField)
        {
          var calc = output as CalculatedField;
          CalculatedFields.Add(new CalculationNode(this, calc, CalculatedFieldLabelConnectionName) { IsSelected = true });
        }
      }
    }

    
    /// <summary>
    /// Finds the first server group holding a node equal to the field; when none matches, nothing
    /// happens.
    /// </summary>
    public void OnBrowseFieldTable(NewField field)
    {
      try
      {
        var serverGroup = GetServerGroups().FirstOrDefault(serverItem => serverItem.Fields.Any(item => item.Info.IsEqual(field)));
        serverGroup?.ShowAddFields(field.DataSource.Key);
      }
      catch (Exception exception)
      {
        Atlas.ShowErrorMessage("Failed to browse field's table", exception);
      }
    }


    private void AddOutputField(IOutputField field)
    {
      Query.AddOutputField(field);
    }

    /// <summary>
    /// Returns true when the field was removed at once. Returns false when a usage was found and
    /// the confirmation popup was opened; removal then happens only if the user confirms. Only the
    /// first matching reason is reported, checked in this order: joins, formula, calculation.
    /// </summary>
    private bool RemoveOutputField(IOutputField outputField, bool checkUsage)
    {
      if (checkUsage)
      {
        bool hasIssues = false;
        string tables = String.Empty;
        var removeTables = new List<NewFieldJoin>();

        if (outputField is NewField)
        {
          // Only relations that are non-null and valid are searched for joins using the field.
          foreach (var relation in Query.Queries.Select(q => q.Relation))
          {
            if ((relation != null) && (relation.IsValidRelation))
            {
              removeTables.AddRange(relation.GetJoinsUsingField((NewField)outputField));
            }
          }
        }
        var usedFormula = false;
        if (Query.Presentation is NewFormula && outputField is NewField)
        {
          usedFormula = Query.Formula.ContainsField((NewField)outputField);
        }
        var calc = Query.OutputFields.OfType<CalculatedField>().FirstOrDefault(f => f.Fields.Contains(outputField));

        if (removeTables.Any())
        {
          hasIssues = true;
          // For each join, the label of the other side is listed: the target's label when the
          // field is the join's source, otherwise the source's label.
          tables = string.Join(", ", removeTables.Select(rel => rel.SourceField.Field.IsEqual((NewField)outputField) ? rel.TargetField.DisplayLabel : rel.SourceField.Field.DisplayLabel));
        }
        else if (usedFormula)
        {
          hasIssues = true;
          tables = "Formula";
        }
        else if (calc != null)
        {
          hasIssues = true;
          tables = calc.DisplayLabel;
        }
        if (hasIssues)
        {
          // Confirming removes the field, closes the popup and notifies the inspector; cancelling
          // only closes the popup.
          var removeErrors = new RemoveFieldPopup(outputField, tables, () =>
          {
            Query.RemoveOutputField(outputField);
            RemoveFieldPopup.IsOpen = false;
            OnOutputFieldRemoved();            
          }, () =>
          {
            RemoveFieldPopup.IsOpen = false;
          });
          RemoveFieldPopup.Content = removeErrors;

          RemoveFieldPopup.IsOpen = true;

          return false;
        }
        // remove with no issues
        Query.RemoveOutputField(outputField);
        return true;
      }

      // no check, remove output field
      Query.RemoveOutputField(outputField);
      return true;
    }

    /// <summary>
    /// Callers that get true from RemoveOutputField decide whether to call this; the popup's
    /// confirm action calls it itself.
    /// </summary>
    private void OnOutputFieldRemoved()
    {
      // we don't know if the removed field is within this tab, so, we will set the validation for pane tabs 
      Inspector.ActivateTab(InspectorTab.Data);  // for actual fields...
      Inspector.OnEditFieldRemoved(InspectorTab.Data); // for calc... fields;
    }

    public PopupViewModel RemoveFieldPopup
    {
      get { return _removeFieldPopup; }
      set { Set(()=>RemoveFieldPopup, ref _removeFieldPopup, value); }
    }


    /// <summary>
    /// Edit fields are the field nodes of every server group across all connections.
    /// </summary>
    protected override List<IEditField> GetEditFields()
    {
      return GetServerGroups().SelectMany(s => s.Fields).Cast<IEditField>().ToList();
    }

    #region ICalculationNodeCallback Members

    /// <summary>
    /// Removes the node and its field from the query with no usage check.
    /// </summary>
    void ICalculationNodeCallback.RemoveField(CalculationNode calculationNode)
    {
      CalculatedFields.Remove(calculationNode);
      Query.RemoveOutputField(calculationNode.Info);
    }

    /// <summary>
    /// When editing completes, the field's existing custom label is applied again against the first
    /// connection name.
    /// </summary>
    void ICalculationNodeCallback.OnEditCalculatedField(CalculationNode calculationNode)
    {
      var showDialog = ShowDialogParameter.CreateWidePaneModal();
      var op = new VirtualColumnAdapterFactory(Atlas).VirtualColumn(ShowPopup);
      op.EditVirtualColumn(Query, calculationNode.Info, showDialog, f =>
      {
        try
        {
          NewQueryHelper.SetCustomLabel(calculationNode.Info, calculationNode.Info.CustomLabel, CalculatedFieldLabelConnectionName, Atlas.GetColumnLabel);
        }
        catch (Exception exception)
        {
          Atlas.ShowErrorMessage("Failed to edit column", exception);
        }
      });

      ShowPopup(showDialog);
    }

    private string CalculatedFieldLabelConnectionName
    {
      get
      {
        // Null query or no sub-queries falls through to an empty string.
        if (Query != null)
          if (Query.Queries.Any())
            return Query.Queries[0].ConnectionName;
        return string.Empty;
      }
    }

    #endregion

    #endregion Methods

    #region Fields and Relation Operations

    /// <summary>
    /// Only detaches the server groups; the collections keep their items.
    /// </summary>
    public override void Cleanup()
    {
      foreach (var serverGroup in Connections.SelectMany(con => con.ServerQueries))
      {
        serverGroup.Cleanup();
      }
    }

    public IEditFieldNodeOperations AddRemoveFieldOperations { get; }

    /// <summary>
    /// The editor opens only if a server group already holds a node for the new field; otherwise
    /// the field is added without opening it.
    /// </summary>
    private void OnAddFieldFromProperties(NewField field)
    {
      try
      {
        AddOutputField(field);
        // and, activate it
        Inspector.ActivateTab(InspectorTab.Data);

        // scroll to it...
        var node = GetServerGroups().SelectMany(server => server.Fields).FirstOrDefault(node2 => node2.Field.Equals(field));
        if (node != null)
        {
          EditField(node);
        }
      }
      catch (Exception exception)
      {
        Atlas.ShowErrorMessage("Failed to add field", exception);
      }
    }

    private void OnRemoveFieldFromProperties(NewField field)
    {
      try
      {
        // Notifies only on immediate removal; a deferred removal notifies from the popup's confirm
        // action.
        if (RemoveOutputField(field, true))
        {
          OnOutputFieldRemoved();
        }
      }
      catch (Exception exception)
      {
        Atlas.ShowErrorMessage("Failed to remove field", exception);
      }
    }

    void IDataServerGroupCallback.OnEditField(IEditField fieldNode)
    {
      EditField(fieldNode);
    }

    void IDataServerGroupCallback.AddFieldFromAddMore(IOutputField field)
    {
      AddOutputField(field);
    }

    /// <summary>
    /// Passes the result through, so the caller learns whether removal was deferred.
    /// </summary>
    bool IDataServerGroupCallback.RemoveField(IOutputField outputField, bool checkUsage)
    {
      return RemoveOutputField(outputField, checkUsage);
    }

    #endregion Fields and Relation Operations
  }
}
