/*
 * Adds nothing to CommandViewModel; it is told apart only by type.
 */
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class ResumeCommand : CommandViewModel
    {
        public ResumeCommand()
        {
        }
    }
}
