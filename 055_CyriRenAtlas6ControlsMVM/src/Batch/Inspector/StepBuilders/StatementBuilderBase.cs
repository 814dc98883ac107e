/*
 * Common base for the batch step editors. Each builder exposes a Title and optional Help, reports
 * through CanBuildStep whether its current values form a valid step, and applies them to a
 * statement view model in Build. CanBuildStep defaults to true. The static Sample properties
 * forward to each concrete builder's sample.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Common;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector.StepBuilders
{
    public abstract class StatementBuilderBase : ViewModelBase, IHelpSource
    {
        public virtual bool CanBuildStep()
        {
            return true;
        }

        public abstract StatementViewModel Build();

        public static StatementBuilderBase SampleUpload => UploadStatementBuilder.Sample;

        public static StatementBuilderBase SampleRefresh => RefreshStatementBuilder.Sample;

        public static StatementBuilderBase SampleSetText => SetTextStatementBuilder.Sample;

        public static StatementBuilderBase SampleShowMessage => ShowMessageStatementBuilder.Sample;

        public abstract string Title { get; }

        public HelpViewModel Help { get; set; }
    }
}
