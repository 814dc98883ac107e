/*
 * Carries what a split callback returns: resolve errors and logs, plus the split items.
 */
namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class SplitTaskResult
    {
        public bool HasReferenceError { get; set; }

        public ResolveUploadResult ResolveResult { get; set; }
        public SplitResult SplitResult { get; set; }
    }
}
