/*
 * Adds no members to CommandViewModel; only its type distinguishes it.
 */
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class ResetCommand : CommandViewModel
    {
        public ResetCommand()
        {
        }
    }
}
