/*
 * Shows a set-text statement in the batch list under the set-text label. Its info is the name of
 * the control whose text is set.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class SetTextStatementViewModel : StatementViewModel
    {
        public SetTextStatementViewModel(SetTextStatement statement)
            : base(statement)
        {
        }

        public override string Label
        {
            get { return AtlasLabel.Instance.SetText; }
        }

        public override string Info
        {
            get { return ((SetTextStatement)Statement).ControlName; }
        }
    }
}
