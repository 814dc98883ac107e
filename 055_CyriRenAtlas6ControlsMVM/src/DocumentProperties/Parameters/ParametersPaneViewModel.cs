/*
 * Drives the document parameters pane. It mirrors the add-in's stored parameters as row view
 * models, and each row reports value changes, renames, deletions and edit requests back to it.
 * Most changes write through the document query manager and then call Update, which discards every
 * row and rebuilds them from the stored parameters. It also serves as the edit popup's callback,
 * adds parameters for query references the resolver cannot resolve, reorders parameters by
 * deleting and re-saving all of them, and refreshes queries that depend on the parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.CommonClient.AddIn.Common;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.Parameters
{
    public class ParametersPaneViewModel : ViewModelBase, IUpdateListener, IEditParameterCallback, IHelpSource
    {
        private ParameterViewModel _selectedParameter;
        private readonly ObservableCollection<ParameterViewModel> _parameters = new ObservableCollection<ParameterViewModel>();
        private string _newParameterName;

        public ParametersPaneViewModel(IAtlasController atlas, Action<ShowDialogParameter> showPopup)
        {
            Atlas = atlas;
            ShowPopup = showPopup;
            Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Properties.Parameters);
        }

        public IAtlasController Atlas { get; private set; }

        public Action<ShowDialogParameter> ShowPopup { get; set; }

        public ObservableCollection<ParameterViewModel> Parameters
        {
            get { return _parameters; }
        }

        public void Update()
        {
            // Each row is built with this pane as parent. Rows from before the call are dropped,
            // and their IsEditing flags are not carried over.
            var parameters = Atlas.AtlasAddIn.DocumentQueryManager.GetParameters()
                .Select(parameter => new ParameterViewModel(parameter, this)
            );

            Parameters.Clear();
            Parameters.AddRange(parameters);
        }

        public void OnParameterValueChanged(ParameterViewModel parameter)
        {
            try
            {
                // Errors are shown rather than thrown because this is reached from a row's
                // property setter.
                SaveParameter(parameter);
            }
            catch (Exception e)
            {
                Atlas.View.ShowErrorMessage("Unexpected exception when handling paramater value changed event", e);
            }
        }

        public void SaveParameter(ParameterViewModel parameter)
        {
            // Copies the row's value onto the stored object before saving. The name is already on
            // that object, because the row's Name writes through.
            parameter.Parameter.Value = parameter.Value;
            Atlas.AtlasAddIn.DocumentQueryManager.SaveParameter(parameter.Parameter);
        }

        public void OnDeleteParameter(ParameterViewModel parameter)
        {
            try 
            {
                // Deletes by name, then reloads the rows.
                Atlas.AtlasAddIn.DocumentQueryManager.DeleteParameter(parameter.Name);
                Update();
            }
            catch (Exception e)
            {
                Atlas.View.ShowErrorMessage("Unexpected exception when deleting parameter", e);
            }
        }

        public ParameterViewModel SelectedParameter
        {
            get { return _selectedParameter; }
            set { Set(() => SelectedParameter, ref _selectedParameter, value); }
        }

        public RelayCommand<string> AddParameterCommand
        {
            get
            {
                // Can execute only for a non-empty name that matches no existing name exactly. The
                // check is case-sensitive, so 'rate' can be added beside 'Rate'.
                return new RelayCommand<string>(name =>
                {
                    AddParameter(name);
                    // Clears the input field after the add; Update then shows the new parameter.
                    NewParameterName = string.Empty;
                    Update();

                }, name => string.IsNullOrEmpty(name) == false
                    && Parameters.All(item => item.Name.Equals(name) == false));
            }
        }

        private void AddParameter(string name)
        {
            // A new parameter gets only a name. Its value is left unset, and the row shows that as
            // an empty string.
            var doc = new DocumentParameter()
            {
                Name = name,
            };

            Atlas.AtlasAddIn.DocumentQueryManager.SaveParameter(doc);
        }

        public string NewParameterName
        {
            get { return _newParameterName; }
            set { Set(() => NewParameterName, ref _newParameterName, value); }
        }

        public RelayCommand AddMissingReferenceCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var docMgr = Atlas.AtlasAddIn.DocumentQueryManager;
                        // Without a query manager the command does nothing.
                        if (docMgr != null)
                        {
                            // Gathers every reference from the server queries of each saved union
                            // query's master queries. It keeps one spelling per name, ignoring
                            // case, and keeps only names the reference resolver cannot resolve.
                            // ToArray finishes this query before any parameter is saved.
                            foreach (var refName in docMgr.GetSavedQueries()
                                .Where(query => query.UnionQuery != null)
                                .SelectMany(query => query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
                                .SelectMany(GetServerReferences)
                                .GroupBy(refName => refName, StringComparer.InvariantCultureIgnoreCase)
                                .Select(grouped => grouped.Key)
                                .Where(refName =>
                                {
                                    var param = new ResolveControlParameter(refName, false, true);
                                    return Atlas.Core.GetReferenceResolver().GetControlValues(param).IsResolved == false;
                                })
                                .ToArray())
                            {
                                AddParameter(refName);
                            }

                            // A single reload runs after all additions.
                            Update();
                        }
                    }
                    catch (Exception e)
                    {
                        Atlas.View.ShowErrorMessage("Unexpected exception when attempting to add missing query references", e);
                    }
                });
            }
        }

        private IEnumerable<string> GetServerReferences(IServerQuery server)
        {
            // For each range field, a non-empty RefersTo attribute wins; otherwise a value whose
            // text starts with '=' is used. Every '=' is removed, so '=Region' yields 'Region'.
            // Fields with neither give empty strings, which are filtered out.
            foreach (var reference in server.GetRangeFields()
                .Select(filter =>
                {
                    string refersTo;
                    if (filter.Attributes.TryGetValue("RefersTo", out refersTo) && string.IsNullOrEmpty(refersTo) == false)
                    {
                        return refersTo.Replace("=", "");
                    }

                    var criteria = (filter.Value ?? "").ToString();
                    if (criteria.StartsWith("="))
                    {
                        return criteria.Replace("=", "");
                    }

                    return string.Empty;
                })
                .Where(criteria => string.IsNullOrEmpty(criteria) == false)
            )
            {
                yield return reference;
            }
        }

        public void OnRenameParameter(ParameterViewModel parameter, string newName)
        {
            try 
            {
                // The check is repeated here because the row's RenameCommand calls this method
                // with no can-execute guard.
                if (CanRenameParameter(parameter, newName))
                {
                    Atlas.RenameParameter(parameter.Parameter, newName);
                
                    Update();
                }
                else
                {
                    // Re-assigning the unchanged name raises a change notification, so a view
                    // bound to Name reads back the stored name instead of the rejected text.
                    parameter.Name = parameter.Name;
                }
            }
            catch (Exception e)
            {
                Atlas.View.ShowErrorMessage("Unexpected exception when renaming parameter", e);
            }
        }

        public bool CanRenameParameter(ParameterViewModel parameter, string newName)
        {
            // A rename needs three things: a non-empty name, a name that differs from the current
            // one ignoring case, and no exact match with an existing name. Renaming 'Rate' to
            // 'RATE' fails the second, and renaming it to 'Tax' fails the third when 'Tax' exists.
            return (string.IsNullOrEmpty(newName) == false)
                && (newName.Equals(parameter.Name, StringComparison.InvariantCultureIgnoreCase) == false)
                && Parameters.All(item => item.Name.Equals(newName) == false);
        }

        public RelayCommand RefreshCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A normal refresh passes false, so queries marked for manual refresh are
                        // skipped.
                        RefreshAll(false);
                    }
                    catch (Exception e)
                    {
                        Atlas.View.ShowErrorMessage("Failed to refresh all", e);
                    }
                });
            }
        }

        public RelayCommand ForceRefreshCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        RefreshAll(true);
                    }
                    catch (Exception e)
                    {
                        Atlas.View.ShowErrorMessage("Failed to force refresh all", e);
                    }
                });
            }
        }

        public RelayCommand<DragMoveParameter> MoveParameterCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter>(move =>
                {
                    // Reorders a copy of the stored parameter objects by the dragged positions.
                    // The can-execute check only requires both positions to be non-negative.
                    var moved = Parameters.Select(item => item.Parameter).ToList();
                    moved.Move(move.From, move.To);

                    // Every stored parameter is deleted by name, then all are saved again one by
                    // one in the moved order. The copy is built before the deletes, so the objects
                    // still exist for re-saving.
                    foreach (var parameter in this.Parameters)
                    {
                        Atlas.AtlasAddIn.DocumentQueryManager.DeleteParameter(parameter.Name);
                    }

                    foreach (var parameter in moved)
                    {
                        Atlas.AtlasAddIn.DocumentQueryManager.SaveParameter(parameter);
                    }

                    Update();
                }, move => move != null && move.From >= 0 && move.To >= 0);
            }
        }

        private void RefreshAll(bool isForceRefresh)
        {
            // Saves every row first so the refreshed queries read current values.
            foreach (var param in Parameters)
            {
                SaveParameter(param);
            }

            // A force refresh also takes queries flagged for manual refresh.
            var queries = Atlas.AtlasAddIn.DocumentQueryManager.GetSavedQueries().Where(q => isForceRefresh || !q.IsManualRefresh).ToList();
            var graph   = Atlas.AtlasAddIn.CreateQueryDependencyGraph();
            graph.Load(queries);

            // Only the queries the dependency graph reports as dependents of the parameter names
            // are refreshed.
            var dependents = graph.FindDependents(Parameters.Select(p => p.Name));

            var result = Atlas.RefreshQueries(new RefreshParameter(dependents, true, isForceRefresh));
            // Errors become an exception, which the refresh commands catch and show.
            if (result.HasErrors)
            {
                result.RaiseException();
            }
        }

        public List<string> ExistingParameterNames
        {
            // Returns names in reference form, so 'Rate' becomes '=Rate'. This is the same form
            // GetServerReferences strips when reading query criteria.
            get { return Parameters.Select(p => "=" + p.Name).ToList(); }
        }

        public static ParametersPaneViewModel Sample
        {
            get
            {
                try
                {
                    // Design-time instance with a null controller. Its rows have no parent, so
                    // changing their values saves nothing.
                    return new ParametersPaneViewModel(null, null)
                    {
                        Parameters =
                        {
                            new ParameterViewModel(new DocumentParameter() { Name = "Parameter 1", Value = "*" }, null),
                            new ParameterViewModel(new DocumentParameter() { Name = "Parameter 2", Value = "CY" }, null),
                        },
                    };
                }
                catch (Exception e)
                {
                    throw new Exception("Sample exception: " + e);
                }
            }
        }

        public void OnEditParameter(ParameterViewModel parameter)
        {
            // The popup parameter is created first so its Close action can be handed to the editor
            // as the on-save callback. That closes the popup after a successful save.
            var showPopupParameter = ShowDialogParameter.CreatePaneModal(null);

            // The live Parameters collection is shared, so the editor's next and previous commands
            // follow the pane's order. On close, every IsEditing flag is cleared.
            var vm = new EditParameterViewModel(this, parameter, showPopupParameter.Close, Parameters);
            ShowPopup(showPopupParameter
                .SetViewModel(vm)
                .SetTitle("PROPERTIES")
                .OnClose(() => EditParameterViewModel.ResetEditingFlags(Parameters))
            );
        }

        public HelpViewModel Help { get; set; }
    }
}
