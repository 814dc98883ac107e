/*
 * Shows a refresh statement in the batch list, with the target control name as its info.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class RefreshStatementViewModel : StatementViewModel
    {
        public RefreshStatementViewModel(Statement statement) : base(statement)
        {
        }

        public override string Label
        {
            get { return AtlasLabel.Instance.Refresh; }
        }

        public override string Info
        {
            get
            {
                var refreshStatement = (RefreshStatement)Statement;
                // A null, empty or whitespace-only control name is shown as "All".
                if (string.IsNullOrWhiteSpace(refreshStatement.ControlName))
                {
                    return "All";
                }
                return refreshStatement.ControlName;
            }
        }
    }
}
