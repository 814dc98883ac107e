/*
 * Acts as the view model behind a query inspector. It holds one NewClientQuery and passes it to
 * four sub-view-models for data, filters, links and style, loading each in turn whenever the query
 * is loaded or raises QueryChanged. The host supplies an IInspectorCallback, which provides the
 * Atlas controller and shows popups, and which receives built ClientQuery results from the merge
 * and insert commands. Weak event subscriptions on the query and its formula keep IsValidFormula
 * and the commands' enabled state current. A single field properties dialog is reused by
 * EditField, which builds an editor tree for the clicked data or filter field and opens the tab
 * that matches the inspector tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Inspectors.Style;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder;
using CyriRen.Atlas6.Controls.MVM.Wizards;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.FieldEditors;
using CyriRen.Atlas6.Controls.MVM.QueryPropertiesEditor;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public class InspectorViewModel : ViewModelBase, IServerGroupCallback, IHelpSource, IInspectorEditField
    {
        private LinkInspectorViewModel _Link;
        private DataInspectorViewModel _data;
        private FilterInspectorViewModel _filters;
        private StyleInspectorViewModel _style;
        private NewClientQuery _query;
        /// <summary>
        /// Field currently flagged as being edited, kept so the next EditField call can clear its
        /// IsEditing flag before another field takes over.
        /// </summary>
        private IEditField _lastEditField;
        /// <summary>
        /// Raw tab position from 0 to 3, in the order Data, Filter, Links, Style used by
        /// GetActiveTab and GetTabIndex; the public getter may report a different value.
        /// </summary>
        private int _activeTabIndex;
		
        public InspectorViewModel(IInspectorCallback callback)
        {
            // Callback must be assigned first, because Atlas is read through it and is passed to
            // every sub-view-model built below; with a null callback they all receive a null
            // Atlas.
            Callback = callback;

            Data = new DataInspectorViewModel(Atlas, this);
            Filters = new FilterInspectorViewModel(Atlas, this);
            Style = new StyleInspectorViewModel(this, Atlas);
            Link = new LinkInspectorViewModel(this, Atlas);
            AddMoreNavigation = new Navigation();

            Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Inspector.Main);

            // One editor instance serves every EditField call, and its browse buttons forward to
            // the data and filter inspectors so table browsing works from inside the properties
            // dialog.
            FieldPropertiesEditor = new FieldPropertiesEditorViewModel(Atlas)
                {
                    BrowseFieldTableAction = Data.OnBrowseFieldTable,
                    BrowseFilterTableAction = Filters.OnBrowseFilterTable
                };
            // The dialog parameter is created once and reused, which lets EditField check IsOpen
            // and swap the editor content instead of opening a second popup.
            FieldPropertiesDialogParameter = ShowDialogParameter.CreatePaneModal(FieldPropertiesEditor);
        }

        public LinkInspectorViewModel Link
        {
            get { return _Link; }
            set { Set(() => Link, ref _Link, value); }
        }

        public DataInspectorViewModel Data
        {
            get { return _data; }
            set { Set(() => Data, ref _data, value); }
        }

        public FilterInspectorViewModel Filters
        {
            get { return _filters; }
            set { Set(() => Filters, ref _filters, value); }
        }

        public StyleInspectorViewModel Style
        {
            get { return _style; }
            set { Set(() => Style, ref _style, value); }
        }

        public IAtlasController Atlas
        {
            get
            {
                // Sample instances are built with a null callback, so Atlas is null there rather
                // than throwing.
                if (Callback == null)
                {
                    return null;
                }
                return Callback.Atlas;
            }
        }

        public NewClientQuery Query
        {
            get { return _query; }
            set { Set(() => Query, ref _query, value); }
        }

        public Boolean IsValidFormula
        {
            get
            {
                // True only when a query is loaded, it is in formula mode, and its formula text
                // passes FormulaValidator; this is re-raised through EvaluateValidFormula whenever
                // the formula object changes.
                return Query != null &&
                       Query.IsFormula &&
                       CyriRen.Atlas6.Controls.MVM.Common.FormulaValidator.Validate(Query.Formula.Formula);
            }
        }
        
        public Navigation AddMoreNavigation { get; private set; }

        public void LoadClientQuery(ClientQuery clientQuery)
        {
            // Converts the stored ClientQuery into the editable NewClientQuery model before
            // loading it through the same path as LoadQueryViewModel.
            NewClientQuery newClientQuery = NewQueryLoader.Create(Atlas).Load(clientQuery);
            LoadQueryViewModel(newClientQuery);
        }

        public void LoadQueryViewModel(NewClientQuery query)
        {
            // Handlers must be detached from the outgoing query before LoadQuery replaces the
            // Query property, or the old query would keep calling back into this inspector.
            if (Query != null)
            {
                UnregisterFromQueryEvents();
            }

            LoadQuery(query);
            // Query now refers to the new query. Removing first prevents a second subscription
            // when the same query instance is loaded again, since the weak event managers would
            // otherwise add the handlers twice.
            UnregisterFromQueryEvents();
            RegisterForQueryEvents();

            // Asks WPF to re-query CanExecute on every command, because the new query can change
            // the ValidateIssues and CheckCanInsert results.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        private void UnregisterFromQueryEvents()
        {
            if (Query != null)
            {
                if (Query.Formula != null)
                {
                    // String.Empty subscribes to change notifications for every property of the
                    // formula, matching the AddHandler call in RegisterForQueryEvents.
                    PropertyChangedEventManager.RemoveHandler(Query.Formula, OnFormulaChanged, String.Empty);
                }
                System.Windows.WeakEventManager<NewClientQuery, EventArgs>.RemoveHandler(Query, "QueryChanged", OnClientQueryChanged);
            }
        }

        private void OnClientQueryChanged(Object sender, EventArgs eventArgs)
        {
            // Reloads the same query object into all four sub-view-models so they rebuild from its
            // current contents. Event subscriptions are left as they are.
            LoadQuery(Query);
        }

        private void RegisterForQueryEvents()
        {
            if (Query != null)
            {
                if (Query.Formula != null)
                {
                    PropertyChangedEventManager.AddHandler(Query.Formula, OnFormulaChanged, String.Empty);
                }
                System.Windows.WeakEventManager<NewClientQuery, EventArgs>.AddHandler(Query, "QueryChanged", OnClientQueryChanged);

                // Raised once right after subscribing so bindings pick up the validity of the
                // newly loaded formula without waiting for a change.
                EvaluateValidFormula();
            }
        }

        private void OnFormulaChanged(Object sender, PropertyChangedEventArgs e)
        {
            EvaluateValidFormula();
        }

        private void EvaluateValidFormula()
        {
            RaisePropertyChanged(() => IsValidFormula);
        }

        /// <summary>
        /// Cleans up the link, data and filter inspectors before each reload. The style inspector
        /// is not cleaned up here.
        /// </summary>
        public override void Cleanup()
        {
            Link.Cleanup();
            Data.Cleanup();
            Filters.Cleanup();
        }

        private void LoadQuery(NewClientQuery query)
        {
            // Cleanup runs before the new query is assigned, so the sub-view-models release their
            // state for the previous query before loading the next.
            Cleanup();

            Query = query;
            // Sub-view-models are loaded in the order data, filters, style, links, each receiving
            // the same query instance.
            Data.LoadQuery(query);
            Filters.LoadQuery(query);
            Style.LoadQuery(query);
            Link.LoadQuery(query);
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            // Forwards to the host with no null check, so it needs a callback to be set.
            Callback.ShowPopup(parameter);
        }

        void IServerGroupCallback.OnDuplicateQuery(NewQuery query)
        {
            try
            {
                // After duplicating, the whole query is reloaded so every tab rebuilds and shows
                // the new server query; any failure is reported to the user rather than thrown.
                Query.DuplicateServerQuery(query);
                LoadQuery(Query);
            }
            catch(Exception exception)
            {
               Atlas.ShowErrorMessage("Failed to duplicated query", exception);
            }
            
        }

        void IServerGroupCallback.OnDeleteQuery(NewQuery query)
        {
            try
            {
                // Reloads after the deletion for the same reason as duplication, so the removed
                // server query disappears from all tabs.
                Query.DeleteServerQuery(query);
                LoadQuery(Query);
            }
            catch(Exception exception)
            {
                Atlas.ShowErrorMessage("Failed to delete server query", exception);
            }
        }

        void IServerGroupCallback.OnDeleteDataSource(NewQuery query, NewDataSource dataSource)
        {
            try
            {
                 // Unlike the two handlers above, this one does not call LoadQuery after removing
                 // the data source.
                 Query.DeleteDataSource(query, dataSource);
            }
            catch(Exception exception)
            {
                Atlas.ShowErrorMessage("Failed to delete table", exception);
            }
        }

        public HelpViewModel Help { get; set; }
        public IInspectorCallback Callback { get; set; }

        private ClientQuery BuildQuery()
        {
            // Turns the editable query model into a ClientQuery. The merge, insert and snippet
            // commands all use this, and any error it throws is caught and shown by the calling
            // command.
            var builder = new NewQueryBuilder(Atlas);
            return builder.BuildClientQuery(Query);
        }

        private FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }
        private ShowDialogParameter FieldPropertiesDialogParameter { get; set; }
        private InspectorEditFieldParameter LastEditFieldParameter { get; set; }

        public void EditField(InspectorEditFieldParameter parameter)
        {
            // Stored on every call. Nothing in this class reads it again.
            LastEditFieldParameter = parameter;

            var field = parameter.Field;
            var navigation = parameter.Navigation;
            var tab = parameter.InspectorTab;

            // Only one field may show as editing at a time, so the previous one is cleared before
            // the new one is recorded.
            if (_lastEditField != null)
            {
                _lastEditField.IsEditing = false;
            }
            _lastEditField = field;

            // The shared properties editor acts as the callback for both field and filter editor
            // nodes, while add and remove operations come from the data and filter inspectors
            // respectively.
            IEditFieldNodeCallback fieldCallback = FieldPropertiesEditor;
            IEditFieldNodeOperations fieldOperations = Data.AddRemoveFieldOperations;

            IEditFilterNodeCallback filterCallback = FieldPropertiesEditor;
            IEditFilterNodeOperations filterOperations = Filters.AddRemoveFilterOperations;

            var styleBuilder = new EditFieldStyleEditorBuilder(Atlas, Query);
            var fieldBuilder = new EditFieldEditorBuilder(Atlas, fieldCallback, fieldOperations);
            var filterBuilder = new EditFilterEditorBuilder(Atlas, filterCallback, filterOperations);

            // Clears the flag on every editable field the navigation knows about, not just the
            // last one, before marking the chosen field.
            foreach (var n in navigation.GetEditFields())
            {
                n.IsEditing = false;
            }
            field.IsEditing = true;

            CompositeFieldNode editorRoot = null;

            var factory = new FieldEditorsBuilder(Atlas);
            // Output fields get the data-oriented editor tree and filters get the filter-oriented
            // one; any other IEditField implementation throws before the dialog is touched.
            var editField = field as IEditOutputField;
            if (editField != null)
            {
                editorRoot = factory.BuildForInspectorData(Query, editField.Field, styleBuilder, fieldBuilder, filterBuilder);
            }
            else if (field is IEditFilter)
            {
                editorRoot = factory.BuildForInspectorFilter(Query, ((IEditFilter)field).Filter, styleBuilder, fieldBuilder, filterBuilder);
            }    
            else
            {
                throw new Exception("Unsupported IEditField type: " + field.GetType());
            }

            if (editorRoot != null)
            {
                int index = 0;
                // Picks which tab of the editor tree to open from the inspector tab the edit came
                // from. Data and Links both open the field node tab, Filter opens the filter node
                // tab and Style opens the style node tab; any other value throws.
                switch (tab)
                {
                    case InspectorTab.Links:
                    case InspectorTab.Data:
                        index = editorRoot.GetTabIndex<EditFieldNode>(0);
                        break;
                    case InspectorTab.Filter:
                        index = editorRoot.GetTabIndex<EditFilterNode>(1);
                        break;
                    case InspectorTab.Style:
                        index = editorRoot.GetTabIndex<EditFieldStyleNode>(0);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                editorRoot.ActiveTabIndex = index;
                FieldPropertiesEditor.UnhideAction = FieldPropertiesDialogParameter.Unhide;
                FieldPropertiesEditor.HideAction = FieldPropertiesDialogParameter.Hide;
                FieldPropertiesEditor.Navigation = navigation;
                FieldPropertiesEditor.SetActiveEditor(editorRoot, true);
                // Registers a close action that unmarks the field and detaches the editor, so
                // closing the dialog leaves no field shown as editing.
                FieldPropertiesDialogParameter.OnClose(() => { field.IsEditing = false; FieldPropertiesEditor.SetActiveEditor(null, false); });
                // If the dialog is already open, only its content is replaced. The popup is shown
                // only for the first edit, which avoids stacking dialogs when the user clicks
                // another field.
                if (!FieldPropertiesDialogParameter.IsOpen)
                {
                    FieldPropertiesDialogParameter.SetTitle("Properties");
                    Callback.ShowPopup(FieldPropertiesDialogParameter);
                }
            }
        }

        public int ActiveTabIndex
        {
            get
            {
                var tab = GetActiveTab();
                // A stored Links or Style tab that currently has nothing to show is reported as
                // the Data tab. For example, with _activeTabIndex at 2 and HasLinks false, the
                // getter returns 0, while the stored 2 is kept, so the Links tab is reported again
                // once links exist.
                if (tab == InspectorTab.Links && !Link.HasLinks)
                {
                    return GetTabIndex(InspectorTab.Data);
                }
                else if (tab == InspectorTab.Style && !Style.HasStyleInspector)
                {
                    return GetTabIndex(InspectorTab.Data);
                }

                return _activeTabIndex;
            }
            // The setter stores the raw index without the fallback applied by the getter.
            set { Set(() => ActiveTabIndex, ref _activeTabIndex, value); }
        }

        public InspectorTab GetActiveTab()
        {
            // Reads the stored index, not the adjusted getter value. Indexes outside 0 to 3 fall
            // back to Data.
            switch (_activeTabIndex)
            {
                case 0:
                    return InspectorTab.Data;
                case 1:
                    return InspectorTab.Filter;
                case 2:
                    return InspectorTab.Links;
                case 3:
                    return InspectorTab.Style;
            }
            return InspectorTab.Data;
        }

        public void ActivateTab(InspectorTab activeTab)
        {
            int tab = GetTabIndex(activeTab);
            ActiveTabIndex = tab;
        }

        /// <summary>
        /// Inverse of GetActiveTab. An unrecognised tab value maps to 0, the Data tab.
        /// </summary>
        private static int GetTabIndex(InspectorTab tabType)
        {
            var index = 0;
            switch (tabType)
            {
                case InspectorTab.Data:
                    index = 0;
                    break;
                case InspectorTab.Filter:
                    index = 1;
                    break;
                case InspectorTab.Links:
                    index = 2;
                    break;
                case InspectorTab.Style:
                    index = 3;
                    break;
            }
            return index;
        }

        public void CloseFieldProperties()
        {
            FieldPropertiesDialogParameter.Close();
        }

        public bool ValidateIssues()
        {
            var hasIssues = false;

            // With no query loaded this reports no issues, so commands whose CanExecute is only
            // !ValidateIssues() stay enabled.
            if (Query == null)
            {
                return false;
            }

            // The single | operator does not short-circuit, so all four Validate calls run even
            // after an earlier one returns true. The result is true if any of them reports an
            // issue.
            hasIssues |= Data.Validation.Validate()
                         | Filters.Validation.Validate()
                         | Link.Validation.Validate()
                         | Style.Validation.Validate();

            return hasIssues;
        }

        public RelayCommand MergeCommand
        {
            get
            {
                // Each read of this property builds a new RelayCommand. CanExecute reruns all four
                // validations whenever WPF re-queries it.
                return new RelayCommand(() =>
                {
                    try
                    {
                      var clientQuery = BuildQuery();
                      // The host receives the built ClientQuery to merge. Build or callback errors
                      // are shown through the Atlas view rather than propagated.
                      Callback.OnMergeQuery(clientQuery);
                    }
                    catch(Exception exception)
                    {
                      Atlas.View.ShowErrorMessage("Unexpected error when merging query", exception);
                    }
                    
                }, () => !ValidateIssues());
            }
        }
        public RelayCommand InsertCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                      Callback.OnUpdated(BuildQuery());
                    }
                    catch(Exception exception)
                    {
                      Atlas.View.ShowErrorMessage("Unexpected error when inserting query", exception);
                    }
                    
                }, () => Query != null && !ValidateIssues() && NewQueryValidation.CheckCanInsert(Atlas, Query.Type));
            }
        }
        public RelayCommand EditCellFormulaCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The dialog parameter starts with null content and is handed to the
                        // formula editor before being shown below.
                        var featureParameter = ShowDialogParameter.CreateWidePaneModal(null);
                        
                        var factory = new VirtualColumnAdapterFactory(Atlas);
                        factory.CellBuilder(ShowPopup).EditFormula(Query, featureParameter, (formula, usedFields) =>
                        {
                            // Separate handling for the result callback, which runs when the
                            // formula editor returns the edited formula and its used fields and
                            // loads them into the current query's formula.
                            try
                            {
                                Query.Formula.LoadFormula(formula, usedFields); 
                            }
                            catch(Exception exception)
                            {
                                Atlas.View.ShowErrorMessage("Unexpected error when editing cell formula", exception);
                            }
                        });
                        Callback.ShowPopup(featureParameter);
                    }
                    catch(Exception exception)
                    {
                      Atlas.View.ShowErrorMessage("Unexpected error when editing cell formula", exception);
                    }
                    
                }, () => !ValidateIssues());
            }
        }

        public RelayCommand PreviewCommand
        {
            get
            {
                // Preview has no CanExecute condition and no error handling, and reads Query at
                // execution time.
                return new RelayCommand(() =>
                {
                    var preview = new QueryPreviewViewModel(Query);
                    Atlas.View.ShowPopup(new ShowDialogParameter(preview));
                });
            }
        }
        
        /// <summary>
        /// Builds a populated instance for design-time or sample use, with four links and four
        /// calculations on top of the shared sample data.
        /// </summary>
        public static InspectorViewModel SampleReport
        {
            get
            {
                try
                {
                    List<NewField> fields;
                    InspectorViewModel model = CreateSample(out fields);

                    // MUST have relational report type in order for inspector links to function
                    model.Style = new StyleInspectorViewModel(null, null) { Type = QueryPresentationType.ReportSummary };

                    var link = model.Link;
                    link.Links.Add(LinkBuilderViewModel.CreateSample(true, true));
                    link.Links.Add(LinkBuilderViewModel.CreateSample(true, false));
                    link.Links.Add(LinkBuilderViewModel.CreateSample(false, true));
                    link.Links.Add(LinkBuilderViewModel.Samples["true|true_true|true"]);
                    
                    // DisplayIndex is 1-based, so the four sample links are numbered 1 to 4.
                    for (var i = 0; i < link.Links.Count; i++)
                    {
                        link.Links[i].DisplayIndex = i + 1;
                    }

                    // Produces four calculation nodes named Calculation0 to Calculation3, labelled
                    // Calculation 0 to Calculation 3, all selected.
                    IEnumerable<CalculationNode> calculations = Enumerable.Range(0, 4).Select(i => new CalculatedField() { Name = "Calculation" + i, CustomDisplayLabel = "Calculation " + i })
                        .Select(c => new CalculationNode(null, c, null) { IsSelected = true });
                    
                    model.Data.CalculatedFields.AddRange(calculations);
                    
                    return model;
                }
                catch (Exception exception)
                {
                    // Rethrows with the full exception text, including the stack trace, as the
                    // message of a new exception.
                    throw new Exception(exception.ToString());
                }
            }
        }

        public static InspectorViewModel SampleFormula
        {
            get
            {
                try
                {
                    List<NewField> fields;
                    var model = CreateSample(out fields);
                    var formula = new NewFormula();
                    // The template refers to the sample fields through %[C0] and %[C1]
                    // placeholders; the field list is cast to IOutputField for NewFormula.Load.
                    formula.Load("'%[C0], %[C1]'", fields.Cast<IOutputField>().ToList());

                    // Query is assigned directly, so no event subscriptions are made and the
                    // sub-view-models are not loaded with this query.
                    model.Query = new NewClientQuery { Presentation = formula };
                    return model;
                }
                catch (Exception exception)
                {
                    throw new Exception(exception.ToString());
                }
            }
        }

        private static InspectorViewModel CreateSample(out List<NewField> outFields)
        {
            // A null callback means Atlas is null for the sample and all its sub-view-models.
            var root = new InspectorViewModel(null);

            var query = new NewQuery { Relation = new NewRelation() };
            NewField.CreateSamples(out var dataSource, out var fields);
            query.AddDataSource(dataSource);
            query.SelectedFields.AddRange(fields);
            
            //Connection 1
            {
                var axService = new AxService{ InstanceName = "PRODUCTION" };
                var connection = new ConnectionGroup(new ServiceViewModel(axService));
                // The first sample connection holds a data server group whose field nodes mirror
                // the sample fields, all marked selected.
                var querynode = new DataServerGroup(query, null, null);
                var adls = fields.Select(info => new FieldNode(querynode) {Name = info.Name, IsSelected = true});
                querynode.Fields.AddRange(adls);
                connection.ServerQueries.Add(querynode);
                root.Data.Connections.Add(connection);
            }

            //Connection 2
            {
                var axService = new AxService { InstanceName = "PRODUCTION" };
                var connection = new ConnectionGroup(new ServiceViewModel(axService));
                // The second connection uses the same query but as a filter group with one filter
                // node per sample field; both connections go into the data inspector's list.
                var querynode = new FilterServerGroup(query, null, null);
                var adls = fields.Select(info => new FilterNode(querynode) { Name = info.Name, IsSelected = true });
                querynode.Filters.AddRange(adls);
                connection.ServerQueries.Add(querynode);
                root.Data.Connections.Add(connection);
            }

            outFields = fields;
            return root;
        }

        public RelayCommand SaveSnippetCommand
        {
            get
            {
                return new RelayCommand(() =>
                                            {
                                                try
                                                {
                                                    // Builds the query and wraps it as the only entry of
                                                    // a new snippet, which the snippets manager opens in
                                                    // save mode with an empty name.
                                                    var query = BuildQuery();
                                                    var snippet = new AtlasSnippet();
                                                    snippet.Queries.Add(query);
                                                    var snippetsVM = new SnippetsManagerViewModel(Atlas);
                                                    snippetsVM.ShowSave(string.Empty, snippet);
                                                    Callback.ShowPopup(ShowDialogParameter.CreateWidePaneModal(snippetsVM).SetTitle("Save Snippet"));
                                                }
                                                catch (Exception exception)
                                                {
                                                    Atlas.ShowErrorMessage("Failed to save snippet", exception);
                                                }
                                            }, () => !ValidateIssues());
            }
        }

        public RelayCommand ShareSnippetCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var query = BuildQuery();
                        var snippet = new AtlasSnippet();
                        snippet.Queries.Add(query);
                        var snippetVM = new SnippetsManagerViewModel(Atlas);
                        // Same flow as saving, but the snippets manager opens in share mode; the
                        // dialog title is the same.
                        snippetVM.ShowShare(string.Empty, snippet);
                        Callback.ShowPopup(ShowDialogParameter.CreateWidePaneModal(snippetVM).SetTitle("Save Snippet"));
                    }
                    catch (Exception exception)
                    {
                        Atlas.ShowErrorMessage("Failed to save snippet", exception);
                    }
                }, () => !ValidateIssues());
            }
        }

        public RelayCommand ShowQueryPropertiesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Opens the query properties editor for the current query. This command
                        // has no CanExecute condition.
                        var queryProperties = QueryPropertiesEditorContainerViewModel.CreateForClientQuery(Atlas, Query);
                        ShowPopup(ShowDialogParameter.CreatePaneModal(queryProperties).SetTitle("Query Properties"));
                    }
                    catch (Exception exception)
                    {
                        Atlas.ShowErrorMessage("Failed to show query properties", exception);
                    }
                });
            }
        }

        public string Title { get; set; }

        public RelayCommand CopySnippetCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var query = BuildQuery();
                        var snippet = new AtlasSnippet();
                        snippet.Queries.Add(query);
                        // Stores the snippet under the report key in Atlas temporary snippet
                        // storage and confirms with an info message, without opening a dialog.
                        Atlas.IO.SaveTempSnippet(AtlasIO.TempSnippetReportKey, snippet);
                        Atlas.View.ShowInfoMessage("Snippet copied");
                    }
                    catch(Exception exception)
                    {
                        Atlas.ShowErrorMessage("Failed to copy snippet", exception);
                    }
                }, () => !ValidateIssues());
            }
        }

        /// <summary>
        /// The tab argument is not used; any removal closes the properties dialog, and the close
        /// action registered in EditField then unmarks the field.
        /// </summary>
        public void OnEditFieldRemoved(InspectorTab tab)
        {
            CloseFieldProperties();
        }
    }
}
