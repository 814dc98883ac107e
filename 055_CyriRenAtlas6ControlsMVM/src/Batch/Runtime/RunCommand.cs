/*
 * A CommandViewModel with no members of its own; only its type differs.
 */
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class RunCommand : CommandViewModel
    {
        public RunCommand()
        {
        }
    }
}
