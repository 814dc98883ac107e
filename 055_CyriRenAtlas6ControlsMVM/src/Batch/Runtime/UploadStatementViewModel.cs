/*
 * Shows an upload statement in the batch list, with the statement's title as its info, and exposes
 * the statement's upload template.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class UploadStatementViewModel : StatementViewModel
    {
        public UploadQuery UploadQuery { get; set; }

        public UploadStatementViewModel(UploadStatement statement) : base(statement)
        {
            // Holds the same template reference the statement had at construction. Assigning a new
            // template to either one later does not update the other.
            UploadQuery = statement.UploadQuery;
        }

        public override string Label
        {
            get { return AtlasLabel.Instance.Upload; }
        }

        public override string Info
        {
            get { return ((UploadStatement)Statement).Title; }
        }
    }
}
