/*
 * Runs the suggestion list manager. A selector view model shows one node per stored suggestion
 * list. A manager view model moves the user, through one Navigation object, between that selector,
 * a two-step wizard for new lists, an import view and a table editor. SuggestionNode commands call
 * back into the selector, which does the storage work through Atlas.IO, rebuilds the whole node
 * list afterwards and passes selection, edit, new and import requests to the manager through
 * ISuggestionListSelectorCallback. The manager keeps the list being worked on in WorkingSuggestion
 * and hands it to each table selector as it is built, so it must be set first. The selector's
 * storage actions catch exceptions and show them through Atlas.ShowErrorMessage.
 */
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager.TableSelector;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager
{
    /// <summary>
    /// Lists the stored suggestion lists and receives every node action as ISuggestionNodeCallback.
    /// Atlas may be null, as in Sample; then no help is created and LoadSuggestionList does
    /// nothing.
    /// </summary>
    public class SuggestionsListSelectorViewModel : ViewModelBase,ISuggestionNodeCallback,IHelpSource
    {
        /// <summary>
        /// Starts as an empty list so bindings and Sample's AddRange have a list before any load.
        /// </summary>
        private List<SuggestionNode> _suggestionList = new List<SuggestionNode>();
        private SuggestionNode _selectedSuggestion;

        public IAtlasController Atlas { get; set; }
        public ISuggestionListSelectorCallback Callback { get; set; }


        /// <summary>
        /// Callback is stored without a check. Help is created only when an Atlas controller is
        /// given.
        /// </summary>
        public SuggestionsListSelectorViewModel(IAtlasController atlas, ISuggestionListSelectorCallback callback)
        {
            Atlas = atlas;
            Callback = callback;
            if (Atlas != null)
            {
                this.Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.SuggestionList.List);
            }
        }

        /// <summary>
        /// LoadSuggestionList replaces this list as a whole. Assigning a new list raises change
        /// notification, while adding items to the existing list does not.
        /// </summary>
        public List<SuggestionNode> SuggestionList
        {
            get { return _suggestionList; }
            set { Set(() => SuggestionList, ref _suggestionList, value); }
        }

        /// <summary>
        /// Rebuilds every node from the lists returned by Atlas.IO and marks those that AtlasIO
        /// reports as default by title. It then selects the last used list by exact, case-sensitive
        /// title, or else the first node, or null when nothing is stored. The nodes are new objects
        /// on every load, so the setter sees a change and reports any non-null selection to the
        /// callback.
        /// </summary>
        public void LoadSuggestionList()
        {
            if (Atlas != null)
            {
                var suggestionName2node = new List<SuggestionNode>();
                foreach (var item in Atlas.IO.GetDataSourceListFiles())
                {
                    var suggestion = CreateSuggestion(item.Value);
                    var isDefault = AtlasIO.IsDefaultSuggestionList(suggestion.Title);
                    suggestionName2node.Add(new SuggestionNode(suggestion, this, isDefault));
                }

                SuggestionList = suggestionName2node;
                // A null setting is replaced so the comparison has a value. When no title equals
                // it, the first node is used instead.
                var lastUsed = Atlas.UserSettings.LastUsedSuggestionList ?? "";
                var selected = SuggestionList.FirstOrDefault(s => s.Suggestion.Title.Equals(lastUsed)) ?? SuggestionList.FirstOrDefault();
                SelectedSuggestion = selected;
            }

        }

        /// <summary>
        /// The TableSuggestionList is passed straight into the Suggestion as its list of data
        /// source lists, and Suggestion stores that same reference.
        /// </summary>
        private static Suggestion CreateSuggestion(TableSuggestionList tableList)
        {
            return new Suggestion(tableList.Title, tableList);
        }

        /// <summary>
        /// Set returns true only when the value changes, so reselecting the same node does not call
        /// back again. Clearing to null notifies bindings but not the callback.
        /// </summary>
        public SuggestionNode SelectedSuggestion
        {
            get { return _selectedSuggestion; }
            set
            {
                if (Set(() => SelectedSuggestion, ref _selectedSuggestion, value))
                {
                    if (value != null)
                        Callback.OnSelected(value.Suggestion);
                }
            }
        }


        /* Callback command */
        public RelayCommand NewCommand
        {
            get
            {
                // Each read builds a new command. Creating a list is left wholly to the callback.
                return new RelayCommand(() =>
                {
                    Callback.OnNew();
                });
            }
        }

        /* Edit command */
        public RelayCommand NextCommand
        {
            get
            {
                // Enabled only while a node is selected. The title is looked up again in Atlas.IO
                // instead of reusing the node's Suggestion, so if no stored list has that title,
                // nothing is edited and no message appears.
                return new RelayCommand(() =>
                {
                    try
                    {
                        var suggestionTitle = SelectedSuggestion.Suggestion.Title;
                        var suggestion = LoadSuggestion(suggestionTitle);
                        if (suggestion != null)
                            Callback.OnEdit(suggestion);
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when selecting suggestion to edit", ex);
                    }
                },()=>SelectedSuggestion!=null);
            }
        }

        /// <summary>
        /// Returns null when the lookup by title finds no list.
        /// </summary>
        private Suggestion LoadSuggestion(string suggestionTitle)
        {
            Suggestion suggestion = null;
            TableSuggestionList tableList;
            Atlas.IO.GetDataSourceListFiles().TryGetValue(suggestionTitle, out tableList);
            if (tableList != null)
            {
                suggestion = CreateSuggestion(tableList);
            }
            return suggestion;
        }

        /// <summary>
        /// Design-time instance with no Atlas or callback and four empty lists. Only the first is
        /// flagged default, so only its delete and rename are disabled. Any failure is rethrown as
        /// a plain Exception whose message is the original's full text.
        /// </summary>
        public static SuggestionsListSelectorViewModel Sample
        {
            get
            {
                try
                {
                    var vm = new SuggestionsListSelectorViewModel(null, null);
                    var list = new List<Suggestion>();
                    list.Add(new Suggestion("Auto suggestions", new List<AtlasDataSourceList>()));
                    list.Add(new Suggestion("Marketing", new List<AtlasDataSourceList>()));
                    list.Add(new Suggestion("Sales", new List<AtlasDataSourceList>()));
                    list.Add(new Suggestion("HR Team", new List<AtlasDataSourceList>()));
                    vm.SuggestionList.AddRange(list.Select((item, i) => new SuggestionNode(item, vm, i == 0)));
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }


        public RelayCommand ImportCommand
        {
            get
            {
                // Lets the user pick a file with the data source list filter. A cancelled dialog
                // or a file that does not exist does nothing. The offered title is the file name
                // without extension, so Marketing.list gives Marketing. The loaded list goes to
                // the callback, which decides how to store it.
                return new RelayCommand(() => 
                {
                    try
                    {
                        var fileInfo = Atlas.View.ShowOpenDialog("Select table list to import", Atlas.IO.GetDialogFilter(typeof(AtlasDataSourceList)));
                        string newTitle;
                        AtlasDataSourceList list;
                        if (fileInfo != null && fileInfo.Exists)
                        {
                            list = Atlas.IO.LoadDataSourceList(fileInfo.FullName);
                            newTitle = Path.GetFileNameWithoutExtension(fileInfo.Name);
                            Callback.OnImport(newTitle, list);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Failed to import suggestion list", ex);
                    }
                });
            }
        }
        /// <summary>
        /// Feature help for this view, set only when Atlas was given.
        /// </summary>
        public HelpViewModel Help { get; set; }
        /// <summary>
        /// Activating a node both selects it, which hands its Suggestion to the callback, and opens
        /// it for editing. A null node leaves nothing selected, so CanExecute is false and nothing
        /// opens. Each read of NextCommand builds a separate command over the same state.
        /// </summary>
        public void OnSelected(SuggestionNode suggestionNode)
        {
            SelectedSuggestion = suggestionNode;
            if (NextCommand.CanExecute(null))
            {
                NextCommand.Execute(null);
            }
        }

        /// <summary>
        /// Derives a free title of the form prefix-copyN and asks Atlas.IO to copy the stored list
        /// under it. Sales gives prefix Sales and count 1, so Sales-copy1 is tried first.
        /// Sales-copy2 gives prefix Sales and count 2; that title is the node's own, so the loop
        /// moves on to Sales-copy3 if that is free. A count too large for int makes int.Parse
        /// throw, which ends in the error message.
        /// </summary>
        public void OnDuplicate(SuggestionNode suggestionNode)
        {
            try
            {
                SelectedSuggestion = suggestionNode;
                var title = suggestionNode.Suggestion.Title;

                // The lazy prefix takes as little as it can, so a trailing -copy plus digits, in
                // any letter case, falls to the optional group. Otherwise the prefix grows to the
                // end of the title. An empty title fails the match and keeps the whole title as
                // prefix.
                var regexMatch = System.Text.RegularExpressions.Regex.Match(title, @"^(?<prefix>.+?)(-copy(?<count>\d+))?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var basePrefix = title;
                var count = 1;

                if (regexMatch.Success)
                {
                    basePrefix = regexMatch.Groups["prefix"].Value; // Extract the prefix part
                    if (regexMatch.Groups["count"].Success)
                    {
                        count = int.Parse(regexMatch.Groups["count"].Value); // Extract the count and parse it
                    }
                }

                var currentTitle = $"{basePrefix}-copy{count}";

                // Uniqueness is checked only against the nodes from the last LoadSuggestionList,
                // ignoring case. The new title always uses lower-case -copy.
                while (SuggestionList.Any(s => s.Suggestion.Title.Equals(currentTitle, StringComparison.InvariantCultureIgnoreCase)))
                {
                    count++;
                    currentTitle = $"{basePrefix}-copy{count}";
                }
                Atlas.IO.DuplicateSuggestionList(suggestionNode.Suggestion.Title, currentTitle);
                // Reloading rebuilds every node so the copy appears. Selection then follows the
                // last used setting, as in LoadSuggestionList.
                LoadSuggestionList();
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to duplicate suggestion list", ex);
            }
        }

        /// <summary>
        /// Selecting first reports the node to the callback before the stored list is deleted by
        /// title. The reload then drops the node and selects the last used or first remaining list.
        /// Default lists are kept from reaching here by the node's DeleteCommand, not by a check in
        /// this method.
        /// </summary>
        public void OnDelete(SuggestionNode suggestionNode)
        {
            try
            {
                SelectedSuggestion = suggestionNode;
                var title = suggestionNode.Suggestion.Title;
                Atlas.IO.DeleteSuggestionList(title);
                LoadSuggestionList();
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to delete suggestion list", ex);
            }
        }

        /// <summary>
        /// Exports only the data source list whose platform equals the manager's platform and whose
        /// connection matches its connection, ignoring case. That list is saved to the file chosen
        /// in the save dialog, and cancelling saves nothing. A suggestion with no list for that
        /// connection only produces an info message.
        /// </summary>
        public void OnExport(SuggestionNode suggestionNode)
        {
            try
            {
                SelectedSuggestion = suggestionNode;
                var list = SelectedSuggestion.Suggestion.List.FirstOrDefault(dataSourceList => dataSourceList.DataPlatform.Equals(Callback.Platform) && dataSourceList.Connection.Equals(Callback.Connection, StringComparison.InvariantCultureIgnoreCase));

                if (list != null)
                {
                    var fileInfo = Atlas.View.ShowSaveDialog("Export data source list", Atlas.IO.GetDialogFilter(typeof(AtlasDataSourceList)));
                    if (fileInfo != null)
                    {
                        Atlas.IO.SaveDataSourceList(list, fileInfo.FullName);
                    }
                }
                else
                {
                    Atlas.View.ShowInfoMessage($"No table list for {Callback.Connection} to export");
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to export suggestion table list", ex);
            }
        }

        /// <summary>
        /// Renames the stored list only when the new name differs from the old one by more than
        /// letter case and passes IsValidNewTitle. Renaming Sales to sales, or to a/b, is refused.
        /// On refusal the old title is assigned again so the bound title reverts. A null name
        /// throws on Equals and ends in the error message. After a rename the reload replaces the
        /// node, so rename mode does not carry over.
        /// </summary>
        public void OnRename(SuggestionNode suggestionNode, string name)
        {
            try
            {
                var oldTitle = suggestionNode.Suggestion.Title;
                if (!name.Equals(oldTitle, StringComparison.InvariantCultureIgnoreCase) &&
                    SuggestionsManagerViewModel.IsValidNewTitle(name))
                {
                    SelectedSuggestion = suggestionNode;
                    var newTitle = name;
                    Atlas.IO.RenameSuggestionList(oldTitle, newTitle);
                    LoadSuggestionList();
                }
                else
                {
                    suggestionNode.Suggestion.Title = oldTitle;
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to rename suggestion list", ex);
            }
        }
    }


    /// <summary>
    /// One row in the selector. It wraps a Suggestion, forwards its commands to the
    /// ISuggestionNodeCallback and keeps its own rename-mode flag. IsDefault is fixed at
    /// construction and disables delete, begin-rename and rename, while select, duplicate and
    /// export stay available. Each command property returns a new RelayCommand on every read.
    /// </summary>
    public class SuggestionNode : ViewModelBase
    {
        private bool _isInRenameMode;
        private Suggestion _suggestion;

        public SuggestionNode(Suggestion suggestion, ISuggestionNodeCallback callback, bool isDefault)
        {
            this.Suggestion = suggestion;
            this.Callback = callback;
            this.IsDefault = isDefault;
        }

        public bool IsDefault { get; }

        public Suggestion Suggestion
        {
            get { return _suggestion; }
            set { Set(() => Suggestion, ref _suggestion, value); }
        }

        public ISuggestionNodeCallback Callback { get; set; }

        public RelayCommand SelectCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnSelected(this);
                });
            }
        }

        public RelayCommand DuplicateCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnDuplicate(this);
                });
            }
        }

        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnDelete(this);
                },canExecute:()=>!IsDefault);
            }
        }


        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsInRenameMode = true;
                },canExecute:()=>!IsDefault);
            }
        }

        public RelayCommand ExportCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnExport(this);
                });
            }
        }

        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set { Set(() => IsInRenameMode, ref _isInRenameMode, value); }
        }

        public RelayCommand<string> RenameCommand
        {
            get
            {
                // The typed name arrives as the command parameter. The callback validates it and
                // restores the old title if it is refused.
                return new RelayCommand<string>((name) =>
                {
                    Callback.OnRename(this, name);
                },(name)=>!IsDefault);
            }
        }
    }


    /// <summary>
    /// Dialog view model that owns navigation for the suggestion manager and answers the selector's
    /// requests. Connection and Platform choose which data source list within a suggestion is
    /// exported, and they are passed into table selectors and imports.
    /// </summary>
    public class SuggestionsManagerViewModel : IViewModelDialog,
        ISuggestionListSelectorCallback
    {
        private Suggestion _workingSuggestion;

        private SuggestionsListSelectorViewModel SuggestionList { get; }
        private IAtlasController Atlas { get; set; }
        public string Connection { get; set; }
        public DataPlatform Platform { get; set; }
        private CyriRen.Atlas6.Controls.MVM.Common.Wizard Wizard { get; set; }
        public Navigation Navigation { get; set; }



        /// <summary>
        /// Navigation, the wizard and the selector are built before the selector is shown. Showing
        /// it loads the stored lists at once, and because the selector already has this object as
        /// its callback, that load's selection sets WorkingSuggestion.
        /// </summary>
        public SuggestionsManagerViewModel(IAtlasController atlas, string connection, DataPlatform platform)
        {
            Atlas = atlas;
            Connection = connection;
            Platform = platform;
            Navigation = new Navigation();
            Wizard = new CyriRen.Atlas6.Controls.MVM.Common.Wizard();
            SuggestionList = new SuggestionsListSelectorViewModel(Atlas, this);
            ShowSuggestionListSelector();
        }

        /// <summary>
        /// Reloads before showing, so a list saved by a table selector appears. Forward history is
        /// cleared before the selector is pushed and made active.
        /// </summary>
        private void ShowSuggestionListSelector()
        {
            SuggestionList.LoadSuggestionList();
            Navigation.ClearForwardHistory();
            Navigation.Push(SuggestionList);
            Navigation.SetActive(SuggestionList, false);
        }

        /// <summary>
        /// Resets the wizard to a single title step out of two. The title view model gets
        /// OnNewListWizardTitleStepCompleted to call with the entered title, and its Back uses the
        /// outer navigation's previous command.
        /// </summary>
        private void ShowNewListWizard()
        {
            var vm = new NewSuggestionListViewModel(OnNewListWizardTitleStepCompleted);
            vm.Title = string.Empty;
            var step1 = new WizardItem
            {
                Title = "New",
                Content = vm,
                NextCommand = vm.NextCommand,
                BackCommand = Navigation.PreviousCommand
            };
            Wizard.Items.Clear();
            Wizard.NumSteps = 2;
            Wizard.Items.Add(step1);
            Wizard.Active = step1;
            Navigation.ClearForwardHistory();
            Navigation.Push(Wizard);
            Navigation.SetActive(Wizard, true);
        }

        /// <summary>
        /// An invalid title leaves the wizard on the title step. A valid one becomes a new empty
        /// Suggestion, which is set as WorkingSuggestion before the table selector is built from
        /// it. Step 2 saves through that selector, whose save callback returns to the list.
        /// </summary>
        private void OnNewListWizardTitleStepCompleted(string newTitle)
        {
            if (IsValidNewTitle(newTitle))
            {
                var suggestion = new Suggestion(newTitle, new List<AtlasDataSourceList>());
                WorkingSuggestion = suggestion;
                var chooseTablesVm = CreateSuggestionListTableSelector();
                var step2 = new WizardItem
                {
                    Title = suggestion.Title,
                    Content = chooseTablesVm,
                    NextCommand = chooseTablesVm.SaveCommand,
                    NextLabel = "Save",
                    NextCommandType = WizardNextCommandType.Insert,
                    BackCommand = Wizard.PreviousItemCommand
                };
                // PopAfterItem is called with the active title step before step 2 is added. Step
                // 2's Back uses the wizard's previous-item command, not the outer navigation.
                Wizard.PopAfterItem(Wizard.Active);
                Wizard.Items.Add(step2);
                Wizard.Active = step2;
                Navigation.Push(Wizard);
                Navigation.Active = Wizard;
            }
        }

        /// <summary>
        /// Shared state for all flows. Selection, edit, import and the title step set it, and each
        /// table selector receives it when created.
        /// </summary>
        public Suggestion WorkingSuggestion
        {
            get { return _workingSuggestion; }
            set { _workingSuggestion = value; }
        }

        /// <summary>
        /// Accepts a title only if it is non-empty and contains no character from
        /// Path.GetInvalidFileNameChars. Sales passes and Q1/Q2 does not; a title of spaces passes.
        /// The selector's rename uses this same rule.
        /// </summary>
        public static bool IsValidNewTitle(string title)
        {
            return ((!string.IsNullOrEmpty(title))
                    && Path.GetInvalidFileNameChars().All(c => title.IndexOf(c) < 0)
                    );
        }

        /// <summary>
        /// Given to every table selector as onSaveCallback, so a save in either the new-list wizard
        /// or the editor returns to a reloaded list.
        /// </summary>
        private void OnSaveSuggestion()
        {
            /* Return to suggestion list */
            ShowSuggestionListSelector();
        }

        #region IViewModelDialog implementation

        public event Action CloseRequest;

        #endregion

        #region ISuggestionListSelectorCallback implementation

        void ISuggestionListSelectorCallback.OnEdit(Suggestion suggestion)
        {
            OnEditSuggestionList(suggestion);
        }

        /// <summary>
        /// Keeps WorkingSuggestion in step with the selected node. A cleared selection never
        /// reaches here, so the last list stays.
        /// </summary>
        void ISuggestionListSelectorCallback.OnSelected(Suggestion suggestion)
        {
            WorkingSuggestion = suggestion;
        }
        #endregion

        /// <summary>
        /// The edit view does not use wizard steps, so the wizard is emptied and its step count set
        /// to zero before the editor is shown.
        /// </summary>
        private void OnEditSuggestionList(Suggestion suggestion)
        {
            try
            {
                Wizard.Items.Clear();
                Wizard.NumSteps = 0;
                ShowEditSuggestionList(suggestion);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to select suggestion list", ex);
            }
        }


        /// <summary>
        /// The imported list is bound to the manager's current connection and platform before the
        /// user picks tables from it. On completion the chosen nodes' entries are copied into a
        /// fresh list, saved under the chosen title, and become the only list of a new
        /// WorkingSuggestion. The selector then reloads, navigation pops back to the page active
        /// when the import began, and the editor opens on the new suggestion.
        /// </summary>
        public void OnImport(string suggestionTitle, AtlasDataSourceList list)
        {
            var oldConnection = Connection;
            list.Connection = Connection;/* Overwritten by selected connection */
            list.DataPlatform = Platform;
            // Captured before the import page is pushed, so the completion callback can return to
            // it.
            var activeStep = Navigation.Active;
            // The callback reads Connection and Platform again when it runs, so it uses their
            // values at completion time.
            var chooseTables = new ImportTablesViewModel(Atlas, oldConnection, suggestionTitle, list, importTables: (newTitle, nodes) =>
            {
                /* Update suggestion node list */
                var newList = new AtlasDataSourceList(Connection, Platform);

                foreach (var entry in nodes.Select(node => node.GenerateEntry()))
                {
                    newList.AddEntry(entry);
                }

                Atlas.IO.SaveDataSourceList(newTitle, newList);
                var newSuggestion = new Suggestion(newTitle, new List<AtlasDataSourceList>(new[] { newList }));
                WorkingSuggestion = newSuggestion;
                SuggestionList.LoadSuggestionList();
                Navigation.PopUntilContent(activeStep);
                ShowEditSuggestionList(WorkingSuggestion);
            });

            chooseTables.BackCommand = Navigation.PreviousCommand;
            Navigation.ClearForwardHistory();
            Navigation.Push(chooseTables);
            Navigation.Active = chooseTables;
        }

        /// <summary>
        /// WorkingSuggestion is set first because CreateSuggestionListTableSelector builds from it.
        /// The selector is wrapped in a container titled with the suggestion and pushed after
        /// forward history is cleared.
        /// </summary>
        private void ShowEditSuggestionList(Suggestion suggestion)
        {
            WorkingSuggestion = suggestion;
            var tableSelector = CreateSuggestionListTableSelector();
            var chooseTablesVm = new ExistingTableSelectorContainerViewModel(WorkingSuggestion.Title, tableSelector);
            chooseTablesVm.BackCommand = Navigation.PreviousCommand;

            Navigation.ClearForwardHistory();
            Navigation.Push(chooseTablesVm);
            Navigation.Active = chooseTablesVm;
        }

        /// <summary>
        /// Reached through the selector's NewCommand. Errors while building the wizard are shown,
        /// not thrown.
        /// </summary>
        public void OnNew()
        {
            try
            {
                ShowNewListWizard();
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to create new suggestion list", ex);
            }
        }

        /// <summary>
        /// Builds a table selector over WorkingSuggestion with the current connection and platform,
        /// the shared navigation, the entity lookups from Atlas, and OnSaveSuggestion as its save
        /// callback.
        /// </summary>
        private TableSelectorViewModel CreateSuggestionListTableSelector()
        {
            return new TableSelectorViewModel(Atlas,
                WorkingSuggestion,
                Connection,
                Platform,
                onSaveCallback: OnSaveSuggestion,
                Navigation,
                Atlas.EntityByName,
                Atlas.EntityList)
            ;
        }

        /// <summary>
        /// Design-time instance with no Atlas, so the list stays empty; it opens on the new-list
        /// title step. Failures are rethrown with the original's full text as message.
        /// </summary>
        public static SuggestionsManagerViewModel SampleNew
        {
            get
            {
                try
                {
                    var vm = new SuggestionsManagerViewModel(null, "localhost", DataPlatform.Relational);
                    vm.ShowNewListWizard();
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }

        }
    }
}
