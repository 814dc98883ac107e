/*
 * Shows a message statement in the batch list under the Display label, with the message text
 * itself as its info line.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class ShowMessageStatementViewModel : StatementViewModel
    {
        public ShowMessageStatementViewModel(Statement statement) : base(statement)
        {
        }

        public override string Label
        {
            get { return AtlasLabel.Instance.Display; }
        }

        public override string Info
        {
            get { return ((ShowMessageStatement)Statement).Message; }
        }
    }
}
