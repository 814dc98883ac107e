/*
 * Drives the upload task pane's page flow. It owns a Navigation stack shown inside the pane and
 * answers callbacks from the hub, wizard, inspector, runtime and result pages, and from the batch
 * pages through delegates passed to BatchInspectorCallback. ShowUploadHub must run first, because
 * it makes the hub the bottom page and other methods return to Navigation.Pages.First(). Pages
 * that start a run are pushed directly above the hub after the pages above it are popped, while
 * inspectors are pushed on top of the current page. Each push clears forward history first and
 * then activates the new page.
 */
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Uploads.Hub;
using CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard;
using CyriRen.Atlas6.Controls.MVM.Uploads.Result;
using CyriRen.Atlas6.Controls.MVM.Uploads.Runtime;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.Controls.MVM.Batch.Inspector;
using CyriRen.Atlas6.Controls.MVM.Batch.Runtime;

namespace CyriRen.Atlas6.Controls.MVM.Uploads
{
    public class UploadManager : IUploadHubCallback
                                  , IUploadRuntimeCallback
                                  , IUploadResultCallback
                                  , IUploadInspectorCallback
                                  , IUploadWizardCallback
                                  , ISnippetsLibraryManagerCallback
    {
        public UploadManager(IAtlasController atlas, AtlasTaskPane pane)
        {
            Atlas = atlas;
            Pane = pane;
            // This is the manager's own stack of pages, separate from the pane's Navigation, into
            // which ShowUploadHub pushes it.
            Navigation = new Navigation();
        }

        public Navigation Navigation { get; set; }

        void IUploadWizardCallback.OnCompleted(UploadQuery query)
        {
            // Stores the query, returns to the hub, and then opens the query's inspector on top of
            // it.
            Atlas.InsertUploadQuery(query);
            Navigation.PopUntilContent(Navigation.Pages.First());
            ShowUploadInspector(query);
        }

        public IAtlasController Atlas { get; set; }
        private AtlasTaskPane Pane { get; set; }

        public void ShowUploadHub()
        {
            // Resets the pane to host only this manager's stack and makes the task pane visible.
            // It then restarts the stack with a fresh hub page.
            Pane.Navigation.Clear();
            Pane.Navigation.PushActive(Navigation, false);
            Pane.GetTaskPane().Visible = true;
            Navigation.Clear();
            var page = new UploadHubViewModel(Atlas, this);
            Navigation.Push(page);
            Navigation.SetActive(page, true);
        }

        public void ShowBatchInspector(BatchTask batchTask)
        {
            // Existing batches open in inspector mode. Completing saves the batch and opens its
            // runtime; save-and-return saves the batch and goes back to the hub.
            var page = new BatchInspectorViewModel(new BatchInspectorCallback(Atlas, batchTask, Navigation,
                OnInspectBatchCompleted, OnSaveBatchAndReturn, ShowPopup))
            {
                IsInspectorMode = true,
                BackCommand = Navigation.BackCommand
            };
            Navigation.ClearForwardHistory();
            Navigation.Push(page);
            Navigation.SetActive(page, true);
        }

        public void ShowBatchRuntime(BatchTask batchTask)
        {
            var page = new BatchRuntimeViewModel(Atlas, batchTask, ShowPopup)
            { 
                BackCommand = Navigation.BackCommand 
            };
            // Drops every page above the hub so the runtime sits directly on top of it. First
            // throws if the stack is empty.
            Navigation.PopUntilContent(Navigation.Pages.First());
            Navigation.ClearForwardHistory();
            Navigation.Push(page);
            Navigation.SetActive(page, true);
        }

        public void ShowUploadInspector(UploadQuery upload)
        {
            // Connections are checked first. The inspector page is built inside the result
            // callback only when connections are reported valid; otherwise an error message is
            // shown.
            VerifyConnectionViewModel.VerifyConnection(new IQuery[] { upload }, (isConnectionValid) =>
            {
                if (isConnectionValid)
                {
                    var queryLoader = new NewUploadQueryLoader(Atlas);
                    // The page is given the loader's result rather than the query passed in.
                    var newUpload = queryLoader.Load(upload);
                    var page = new UploadInspectorViewModel(this)
                    {
                        BackCommand = Navigation.BackCommand
                    };
                    page.LoadQuery(newUpload);
                    Navigation.ClearForwardHistory();
                    Navigation.Push(page);
                    Navigation.SetActive(page, true);
                }
                else
                {
                    Atlas.ShowErrorMessage("The upload contains invalid data connections.");
                }

            }, Atlas);
            return;
        }

        public void ShowUploadRuntime(UploadQuery upload)
        {
            VerifyConnectionViewModel.VerifyConnection(new IQuery[] { upload }, (isConnectionValid) =>
            {
                if (isConnectionValid)
                {
                    var queryLoader = new NewUploadQueryLoader(Atlas);
                    var newUpload = queryLoader.Load(upload);
                    var page = new UploadRuntimeViewModel(this)
                    {
                        BackCommand = Navigation.BackCommand
                    };
                    page.Load(newUpload);
                    // Unlike the inspector, the runtime replaces every page above the hub.
                    Navigation.PopUntilContent(Navigation.Pages.First());
                    Navigation.ClearForwardHistory();
                    Navigation.Push(page);
                    Navigation.SetActive(page, true);
                }
                else
                {
                    Atlas.ShowErrorMessage("The upload contains invalid data connections.");
                }

            }, Atlas);
            return;
        }

        public void ShowNewUploadWizard()
        {
            var wizard = new UploadWizard(Atlas, this);
            wizard.ShowNew();
        }

        void IUploadRuntimeCallback.RunUpload(UploadQuery uploadQuery)
        {
            // The result page is pushed and activated before RunUpload is called, so it is already
            // the active page when the run begins.
            var page = new UploadResultViewModel(Atlas, this);
            page.BackCommand = Navigation.BackCommand;
            Navigation.ClearForwardHistory();
            Navigation.Push(page);
            Navigation.SetActive(page, true);
            page.RunUpload(uploadQuery);
        }

        void IUploadInspectorCallback.OnSaveAndRun(UploadQuery query)
        {
            // Saves the query before its connections are verified and the runtime opens.
            Atlas.InsertUploadQuery(query);
            ShowUploadRuntime(query);
        }

        void IUploadInspectorCallback.OnSaveAndReturn(UploadQuery query)
        {
            GoBackToHub();
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            // Attaches this pane's task pane to the parameter before handing it to the view.
            parameter.SetTaskPane(Pane.GetTaskPane());
            Atlas.View.ShowPopup(parameter);
        }

        public void OnCompletedBatch(BatchTask batchTask)
        {
            ShowBatchInspector(batchTask);
        }

        /// <summary>
        /// A new batch opens in non-inspector mode, and its save-and-run callback saves and then
        /// opens the batch runtime.
        /// </summary>
        public void CreateNewBatch(string title)
        {
            // Starts a batch carrying only its title. Unlike ShowBatchInspector, it is wired with
            // OnSaveAndRunBatch as its completion step.
            var batchTask = new BatchTask();
            batchTask.Title = title;
            var page = new BatchInspectorViewModel(new BatchInspectorCallback(Atlas, batchTask, Navigation,
                OnSaveAndRunBatch, OnSaveBatchAndReturn, ShowPopup))
            {
                IsInspectorMode = false
            };
            page.BackCommand = Navigation.BackCommand;
            Navigation.ClearForwardHistory();
            Navigation.Push(page);
            Navigation.SetActive(page, true);
        }

        private void OnSaveBatchAndReturn(BatchTask batch)
        {
            Atlas.SaveBatchTask(batch);
            GoBackToHub();
        }

        private void GoBackToHub()
        {
            // Pops back to the hub, clears forward history and reactivates the hub. ShowUploadHub
            // must have run first so that Pages is not empty.
            Navigation.PopUntilContent(Navigation.Pages.First());
            Navigation.ClearForwardHistory();
            Navigation.SetActive(Navigation.Pages.First(), true);
        }

        private void OnSaveAndRunBatch(BatchTask batchTask)
        {
            Atlas.SaveBatchTask(batchTask);
            ShowBatchRuntime(batchTask);
        }

        /// <summary>
        /// Handles completion of an existing batch in the inspector by saving it and opening its
        /// runtime, the same steps as OnSaveAndRunBatch.
        /// </summary>
        private void OnInspectBatchCompleted(BatchTask batchTask)
        {
            Atlas.SaveBatchTask(batchTask);
            ShowBatchRuntime(batchTask);
        }
    }
}
