/*
 * Declares no members beyond CommandViewModel; only its type tells it apart.
 */
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class SkipCommand : CommandViewModel
    {
        public SkipCommand()
        {
        }
    }
}
