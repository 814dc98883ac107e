/*
 * Hosts the editor for one batch step by picking a step builder that matches the runtime type of
 * the given statement and exposing it for binding. The builder holds working copies of the step's
 * values. SaveCommand asks it to Build, which writes those values back into the statement, then
 * hands that statement to the save callback supplied by the caller. The pick callback is passed
 * only to the builders that let the user choose a control. Static Sample properties create
 * instances with no controller, statement or callbacks, carrying only a builder.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Batch.Inspector.StepBuilders;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class EditBatchStepViewModel : ViewModelBase
    {
        private StatementViewModel _statement;

        private StatementBuilderBase _statementBuilder;

        public EditBatchStepViewModel(IAtlasController atlas, StatementViewModel statement, Action<StatementViewModel> saveCallback, Action<string, Action<string>> pickCallback)
        {
            Atlas = atlas;
            SaveCallback = saveCallback;
            PickCallback = pickCallback;
            LoadStatement(statement);
        }

        /// <summary>
        /// Checks each known statement type in turn. A null statement or an unmatched type leaves
        /// StatementBuilder null, which keeps SaveCommand disabled.
        /// </summary>
        private void LoadStatement(StatementViewModel statement)
        {
            Statement = statement;

            if (Statement != null)
            {
                if(Statement is UploadStatementViewModel)
                    StatementBuilder = new UploadStatementBuilder(Atlas, (UploadStatementViewModel)Statement, true);

                if(Statement is RefreshStatementViewModel)
                    StatementBuilder = new RefreshStatementBuilder(Atlas, (RefreshStatementViewModel)Statement, PickCallback);

                if (Statement is SetTextStatementViewModel)
                    StatementBuilder = new SetTextStatementBuilder(Atlas, (SetTextStatementViewModel)Statement, PickCallback);

                if (Statement is ShowMessageStatementViewModel)
                    StatementBuilder = new ShowMessageStatementBuilder(Atlas, (ShowMessageStatementViewModel)Statement);
            }
        }

        private IAtlasController Atlas { get; set; }

        private Action<StatementViewModel> SaveCallback { get; set; }

        private Action<string, Action<string>> PickCallback { get; set; }

        private StatementViewModel Statement
        {
            get { return _statement; }
            set { Set(() => Statement, ref _statement, value); }
        }

        public StatementBuilderBase StatementBuilder
        {
            get { return _statementBuilder; }
            set { Set(() => StatementBuilder, ref _statementBuilder, value); }
        }

        private static EditBatchStepViewModel CreateSample(StatementBuilderBase builder)
        {
            return new EditBatchStepViewModel(null, null, null, null) { StatementBuilder = builder };
        }

        public static EditBatchStepViewModel SampleSetText => CreateSample(SetTextStatementBuilder.Sample);

        public static EditBatchStepViewModel SampleShowMessage => CreateSample(ShowMessageStatementBuilder.Sample);

        public static EditBatchStepViewModel SampleUpload => CreateSample(UploadStatementBuilder.Sample);

        /// <summary>
        /// A new command is created on every read. CanExecute requires a builder whose CanBuildStep
        /// passes. Any exception from Build or from the save callback is reported through the
        /// controller instead of propagating.
        /// </summary>
        public RelayCommand SaveCommand => new RelayCommand(
            () =>
            {
                try
                {
                    SaveCallback.Invoke(StatementBuilder.Build());
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Failed to save batch step", ex);
                }
            }
            , () => StatementBuilder != null && StatementBuilder.CanBuildStep());
    }
}
