using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards;
using CyriRen.Atlas6.Controls.MVM.Batch.Inspector.StepBuilders;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    class SaveBatchOptions
    {
        public SaveBatchOptions(bool isSave, bool isReturnHome)
        {
            IsSave = isSave;
            IsReturnHome = isReturnHome;
        }

        public bool IsSave { get; private set; }
        public bool IsReturnHome { get; private set; }
    }

    public class BatchInspectorViewModel : GalaSoft.MvvmLight.ViewModelBase, Panes.IUpdateListener, IHelpSource
    {
        private readonly ObservableCollection<StatementViewModel> _statements = new ObservableCollection<StatementViewModel>();
        StatementViewModel _selectedStatement;

        public BatchInspectorViewModel(IBatchInspectorCallback callback)
        {
            Navigation = callback.Navigation;
            SaveAndRunCallback = callback.SaveAndRun;
            SaveAndReturnCallback = callback.SaveAndReturn;
            ShowPopupCallback = callback.ShowPopup;
            Atlas = callback.Atlas;

            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Batch.Inspector);
            }

            PropertiesEditor = new BatchPropertiesEditorViewModel(Atlas);

            var batchTask = callback.BatchTask;
            if (batchTask != null)
            {
                PropertiesEditor.Title = batchTask.Title;

                if (batchTask.MetaData != null)
                {
                    PropertiesEditor.MetaData.Load(batchTask.MetaData);
                }
                else
                {
                    PropertiesEditor.MetaData.Instructions = batchTask.Instructions;
                }

                Statements.AddRange(batchTask.Statements.Select(s => BuildStatementViewModel(s)));

                HasExecutedStatements = Statements.Any(stat => stat.Statement.Status.State != ExecutionState.Pending);
            }
        }

        public Navigation Navigation { get; private set; }
        private Action<BatchTask> SaveAndRunCallback { get; set; }
        private Action<BatchTask> SaveAndReturnCallback { get; set; }
        private Action<ShowDialogParameter> ShowPopupCallback { get; set; }

        public bool IsInspectorMode { get; set; }

        static public BatchInspectorViewModel CreateSample()
        {
            return new BatchInspectorViewModel(
                new BatchInspectorCallback(null, null, null, null, null, null))
            {
                BackCommand = new RelayCommand(() => { })
            };
        }

        /// <summary>
        /// Indicates if there are statements with status other than 'pending'.
        /// </summary>
        bool HasExecutedStatements { get; set; }

        public StatementViewModel SelectedStatement
        {
            get
            {
                return _selectedStatement;
            }
            set
            {
                Set(() => SelectedStatement, ref _selectedStatement, value);
            }
        }

        public ObservableCollection<StatementViewModel> Statements
        {
            get
            {
                return _statements;
            }
        }

        public string Title { get; set; }

        private IAtlasController Atlas { get; set; }

        public void Update()
        {
        }

        public void RemoveStatement(StatementViewModel statement)
        {
            Statements.Remove(statement);
        }

        public void EditStep(StatementViewModel statement)
        {
            var shiftPopupParameter = ShowDialogParameter.CreateWidePaneModal(null);
            var vm = new EditBatchStepViewModel(
                Atlas,
                statement,
                stat =>
                {
                    // Close without saving
                    shiftPopupParameter.Close();
                },
                (label, callback) =>
                {
                    PickRange(label, shiftPopupParameter, callback);
                });

            shiftPopupParameter.SetViewModel(vm);
            ShowPopupCallback.Invoke(
                shiftPopupParameter
                .SetTitle("Edit Step")
                .SetHeight(ShowDialogParameter.Height400));
        }

        private void PickRange(string label, ShowDialogParameter parameter, Action<string> callback)
        {
            parameter.Hide();

            string pickRange = Atlas.Core.PickRange(label);

            callback.Invoke(pickRange);

            parameter.Unhide();
        }

        #region Commands

        #region Save & Run

        private void OnSaveAndRun()
        {
            SaveBatch(SaveAndRunCallback);
        }

        public RelayCommand SaveAndRunCommand
        {
            get
            {
                return new RelayCommand(OnSaveAndRun);
            }
        }

        private void OnSaveAndReturn()
        {
            SaveBatch(SaveAndReturnCallback);
        }

        public RelayCommand SaveAndReturnCommand
        {
            get
            {
                return new RelayCommand(OnSaveAndReturn);
            }
        }

        private void SaveBatch(Action<BatchTask> callback)
        {
            var task = BuildBatchTask();
            if (task != null)
            {
                bool cancelSave = false;
                if (!IsInspectorMode)
                {
                    var taskWithSameTitle = Atlas.GetBatchTasks().Where(item => item.Title.Equals(task.Title)).ToList();
                    if (taskWithSameTitle.Any())
                    {
                        var choice = Atlas.View.ShowMessage(
                            $"The batch task '{task.Title}' already exists. Overwrite?",
                            "Confirm overwrite",
                            System.Windows.MessageBoxButton.YesNo,
                            System.Windows.MessageBoxImage.Question);
                        if (choice == System.Windows.MessageBoxResult.Yes)
                        {
                            foreach (var b in taskWithSameTitle)
                            {
                                Atlas.DeleteBatchTask(b);
                            }
                        }
                        else
                        {
                            cancelSave = true;
                        }
                    }
                }

                if (!cancelSave)
                {
                    callback(task);
                }
            }
        }

        private BatchTask BuildBatchTask()
        {
            var batchTask = new BatchTask
            {
                Title = PropertiesEditor.Title
            };

            batchTask.MetaData = new MetaData();

            PropertiesEditor.MetaData.UpdateModel(batchTask.MetaData);

            try
            {
                batchTask
                    .Statements
                    .AddRange(Statements.Select(stat => BuildStatement(stat)));

                // If steps are in a new order,
                // reset all the statuses

                if (IsStepsReordered)
                {
                    var statements = batchTask.GetAllStatements();

                    foreach (var stat in statements)
                    {
                        stat.ResetStatus();
                    }
                }
            }
            catch (Exception ex)
            {
#if DEBUG
                throw;
#else
                Atlas.View.ShowErrorMessage("Failed to build batch statements", ex);
                batchTask = null;
#endif
            }

            return batchTask;
        }

        private Statement BuildStatement(StatementViewModel statement)
        {
            // Return the model

            return statement.Statement;
        }

        private StatementViewModel BuildStatementViewModel(Statement statement)
        {
            StatementViewModel viewModel;

            if (statement is UploadStatement)
            {
                var model = (UploadStatement)statement;

                var vm = new UploadStatementViewModel();
                vm.UploadQuery = model.UploadQuery;
                vm.SplitByColumnFieldKey = model.SplitByColumnFieldKey;
                vm.ParentHost = this;

                viewModel = vm;
            }
            else if (statement is ShowMessageStatement)
            {
                var model = (ShowMessageStatement)statement;

                var vm = new ShowMessageStatementViewModel();
                vm.Message = model.Message;
                vm.ParentHost = this;

                viewModel = vm;
            }
            else if (statement is RefreshStatement)
            {
                var model = (RefreshStatement)statement;

                var vm = new RefreshStatementViewModel();
                vm.ControlName = model.ControlName;
                vm.ParentHost = this;

                viewModel = vm;
            }
            else if (statement is SetTextStatement)
            {
                var model = (SetTextStatement)statement;

                var vm = new SetTextStatementViewModel();
                vm.ParentHost = this;
                vm.Text = model.Text;
                vm.ControlName = model.ControlName;

                viewModel = vm;
            }
            else
            {
                throw new NotSupportedException("Unsupported statement: " + statement.GetType().Name);
            }

            viewModel.Statement.Status = statement.Status.Clone();
            viewModel.Statement.Statements.AddRange(
                statement.Statements);

            return viewModel;
        }


        #endregion 

        #region Navigation

        public RelayCommand BackCommand { get; set; }

        #endregion

        #region Batch control logic

        public RelayCommand AddBatchStepCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        var pwvm = ShowDialogParameter.CreateWidePaneModal(null);
                        var vm = new AddBatchStepViewModel(
                            Atlas,
                            OnAddStep,
                            (label, callback) => { PickRange(label, pwvm, callback); });

                        ShowPopupCallback.Invoke(
                            pwvm.SetViewModel(vm)
                            .SetHeight(ShowDialogParameter.Height400));
                    });
            }
        }

        public RelayCommand<DragMoveParameter2> MoveStepCommand
        {
            get
            {
                Action<DragMoveParameter2> move = (mv) =>
                {
                    // Prompt user to carry-on if any statement has been run
                    var isCancelled = false;
                    if (HasExecutedStatements && !IsStepsReordered)
                    {
                        var msg = new StringBuilder();
                        msg.AppendLine("This batch task contains one or more executed steps.");
                        msg.AppendLine("Reordering the steps will reset all statuses.");
                        msg.AppendLine("Do you wish to continue?");

                        if (
                            System.Windows.MessageBoxResult.No ==
                            Atlas.View.ShowMessage(
                                msg.ToString(),
                                title: "Confirm Reorder Batch Steps",
                                button: System.Windows.MessageBoxButton.YesNo,
                                icon: System.Windows.MessageBoxImage.Asterisk))
                        {
                            isCancelled = true;
                        }
                    }

                    if (!isCancelled)
                    {
                        IsStepsReordered = true;

                        try
                        {
                            // If -1, move to end
                            if (mv.To < 0)
                            {
                                if (Statements.Count > 0)
                                {
                                    mv.To = Statements.Count - 1;
                                }
                                else
                                {
                                    mv.To = 0;
                                }
                            }

                            Statements.Move(mv.From, mv.To);
                        }
                        catch (Exception ex)
                        {
#if DEBUG
                            throw;
#else
                            Atlas.View.ShowErrorMessage("Exception when moving statements", ex);
#endif
                        }
                    }
                };

                Func<DragMoveParameter2, bool> canMove = (parameter) =>
                {
                    return parameter != null && parameter.From >= 0 && parameter.From != parameter.To;
                };

                return new RelayCommand<DragMoveParameter2>(move, canMove);
            }
        }

        private void OnAddStep(StatementViewModel statement)
        {
            statement.ParentHost = this;
            Statements.Add(statement);
        }

        private bool IsStepsReordered { get; set; }

        #endregion 

        #region SavingandSharing

        public RelayCommand ShowPropertiesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var shiftPopupParameter = ShowDialogParameter.CreatePaneModal(PropertiesEditor);

                        ShowPopupCallback.Invoke(shiftPopupParameter);
                    }
                    catch (Exception ex)
                    {
#if DEBUG
                        throw;
#else
                        Atlas.ShowErrorMessage("Failed to edit batch properties", ex);
#endif
                    }
                });
            }
        }

        #endregion

        #region Inspect Upload

        public void OnInspectUploadStatement(UploadStatementViewModel uploadStatement)
        {
            try
            {
                var i = new InspectBatchUploadTemplate(Atlas, this, ShowPopupCallback);
                i.Inspect(uploadStatement);
            }
            catch (Exception ex)
            {
#if DEBUG
                throw;
#else
                Atlas.View.ShowErrorMessage("Failed to inspect upload", ex);
#endif
            }
        }

        #endregion

        #region Duplicate

        public void OnDuplicateStatement(StatementViewModel statement)
        {
            try
            {
                if (statement != null)
                {
                    // Create a clone
                    var clone = BuildStatement(statement).Clone();

                    // Reset the status
                    clone.ResetStatus();

                    // Create new view model
                    var viewModel = BuildStatementViewModel(clone);

                    OnAddStep(viewModel);
                }
            }
            catch (Exception ex)
            {
#if DEBUG
                throw;
#else
                Atlas.ShowErrorMessage("Failed to duplicate statement", ex);
#endif
            }
        }

        #endregion

        #region Range pick

        public string PickRange(string label)
        {
            return Atlas.Core.PickRange(label);
        }

        #endregion

        static private BatchInspectorViewModel Sample
        {
            get
            {
                var vm = CreateSample();
                vm.Title = AtlasLabel.Instance.BatchProcressing;
                vm.Statements.Add(new UploadStatementViewModel
                {
                    UploadQuery =
                        new UploadQuery
                        {
                            Title = "Append query",
                            QueryType = QueryType.PositionInformation,
                            UploadTemplates =
                            {
                                new UploadTemplate(
                                    new CyriRen.Atlas6.Common.PCL.Query.ServerQuery()
                                    {
                                        QueryType = QueryType.PositionInformation
                                    })
                            }
                        }
                });
                vm.Statements.Add(new ShowMessageStatementViewModel() { Message = "Hello, world" });
                vm.Statements.Add(new RefreshStatementViewModel());
                vm.Statements.Add(new SetTextStatementViewModel());
                return vm;
            }
        }

        public BatchPropertiesEditorViewModel PropertiesEditor { get; set; }

        public RelayCommand SaveSnippetCommand
        {
            get
            {
                Action action =
                    () =>
                    {
                        try
                        {
                            var task = BuildBatchTask();
                            if (task != null)
                            {
                                var queries = new AtlasSnippet();
                                queries.Queries.Add(task);

                                var vm = new CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager.SnippetsManagerViewModel(Atlas);

                                vm.ShowSave(task.Title, queries);

                                ShowPopupCallback.Invoke(
                                    ShowDialogParameter.CreateWidePaneModal(vm)
                                    .SetTitle("Save Snippet"));
                            }
                        }
                        catch (Exception ex)
                        {
#if DEBUG
                            throw;
#else
                            Atlas.ShowErrorMessage("Failed to save snippet", ex);
#endif
                        }
                    };

                Func<bool> canBuild = CanBuildUploadQuery;

                return new RelayCommand(action, canBuild);
            }
        }

        public RelayCommand ShareSnippetCommand
        {
            get
            {
                Action action =
                    () =>
                    {
                        try
                        {
                            var task = BuildBatchTask();
                            if (task != null)
                            {
                                var queries = new AtlasSnippet();
                                queries.Queries.Add(task);

                                var vm = new
                                    CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager.SnippetsManagerViewModel(Atlas);

                                vm.ShowShare(task.Title, queries);

                                ShowPopupCallback.Invoke(
                                    ShowDialogParameter.CreateWidePaneModal(vm)
                                    .SetTitle("Save Snippet"));
                            }
                        }
                        catch (Exception ex)
                        {
#if DEBUG
                            throw;
#else
                            Atlas.ShowErrorMessage("Failed to save snippet", ex);
#endif
                        }
                    };

                Func<bool> canBuild = CanBuildUploadQuery;

                return new RelayCommand(action, canBuild);
            }
        }

        private bool CanBuildUploadQuery()
        {
            return true;
        }

        #endregion

        #region IHelpSource Members

        public HelpViewModel Help { get; }

        #endregion
    }
}
