/*
 * Edits a show-message step through a working copy of the message, which Build writes back into
 * the statement and returns. It does not override CanBuildStep, so the step can always be saved,
 * even with an empty message.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector.StepBuilders
{
    public class ShowMessageStatementBuilder : StatementBuilderBase
    {
        private string _message;

        public ShowMessageStatementBuilder(IAtlasController atlas, ShowMessageStatementViewModel statement)
        {
            // Help is created only when a controller is supplied.
            if (atlas != null)
                Help = HelpViewModel.CreateFeatureHelp(atlas, HelpFeatureCodes.Batch.ShowMessageStep);

            // The working copy starts from the statement's message. With a null statement it stays
            // unset.
            Statement = statement;
            if (Statement != null)
            {
                Message = Statement.Message;
            }
        }

        private ShowMessageStatementViewModel Statement { get; set; }

        public override StatementViewModel Build()
        {
            Statement.Message = Message;
            return Statement;
        }

        public override string Title => "Message";

        public string Message
        {
            get { return _message; }
            set { Set(() => Message, ref _message, value); }
        }

        public static ShowMessageStatementBuilder Sample => new ShowMessageStatementBuilder(null, new ShowMessageStatementViewModel());
    }
}
