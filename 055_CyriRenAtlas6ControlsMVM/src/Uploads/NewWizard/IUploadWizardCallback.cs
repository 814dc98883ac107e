/*
 * Upload wizard host, extending the snippets library callback with navigation and completion. An
 * upload query finishes through OnCompleted and a batch task through OnCompletedBatch, and
 * CreateNewBatch takes a title.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard
{
    /// <summary>
    /// Provides members for Upload Wizard Callback.
    /// </summary>
    public interface IUploadWizardCallback : ISnippetsLibraryManagerCallback
    {
        Navigation Navigation { get; }

        void OnCompleted(UploadQuery query);

        void OnCompletedBatch(BatchTask batchTask);

        void CreateNewBatch(string title);
    }
}
