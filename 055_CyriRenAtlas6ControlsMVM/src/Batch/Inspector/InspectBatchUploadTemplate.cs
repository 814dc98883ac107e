/*
 * Lets a batch upload step be edited in the upload inspector by acting as that inspector's
 * callback. Inspect remembers the statement and the currently active navigation content, then
 * pushes a new inspector loaded with the statement's query and activates it. Back and Save both
 * pop the navigation stack down to the remembered content and reactivate it. Only one inspection
 * is tracked at a time, since each call overwrites the single statement and return-point
 * properties.
 */
using System;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors;
using GalaSoft.MvvmLight.Ioc;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class InspectBatchUploadTemplate : IUploadInspectorCallback
    {
        public InspectBatchUploadTemplate(IAtlasController atlas, BatchInspectorViewModel batchInspector, Action<ShowDialogParameter> showPopupCallback)
        {
            Atlas = atlas;
            BatchInspector = batchInspector;
            ShowPopupCallback = showPopupCallback;
            // The navigation stack is shared with the batch inspector, so batchInspector must not
            // be null.
            Navigation = BatchInspector.Navigation;
        }

        private Navigation Navigation { get; set; }

        private object LastNavigationContent { get; set; }

        public void ShowPopup(ShowDialogParameter dialogParameter)
        {
            ShowPopupCallback.Invoke(dialogParameter);
        }

        public void OnSaveAndRun(UploadQuery uploadQuery)
        {
        }

        public void OnSaveAndReturn(UploadQuery uploadQuery)
        {
            // Assigning through the statement view model also updates the underlying statement and
            // its title before navigation returns.
            InspectedStatement.UploadQuery = uploadQuery;
            Navigation.PopUntilContent(LastNavigationContent);
            Navigation.SetActive(LastNavigationContent, true);
        }

        private BatchInspectorViewModel BatchInspector { get; set; }

        public IAtlasController Atlas { get; set; }
        
        public Action<ShowDialogParameter> ShowPopupCallback { get; set; }

        private UploadStatementViewModel InspectedStatement { get; set; }

        public void Inspect(UploadStatementViewModel uploadStatement)
        {
            UploadQuery uploadQuery = uploadStatement.UploadQuery;

            InspectedStatement = uploadStatement;

            var inspector = new UploadInspectorViewModel(this)
            {
                CanSaveAndReturn = true,
                CanSaveAndRun = false,
                SaveAndReturnLabel = AtlasLabel.Instance.Save
            };
            NewUploadQueryLoader loader = new NewUploadQueryLoader(Atlas);

            NewUploadQuery inspectedUploadQuery = loader.Load(uploadQuery);
            inspector.LoadQuery(inspectedUploadQuery);

            inspector.BackCommand = new RelayCommand(
                () =>
                {
                    Navigation.PopUntilContent(LastNavigationContent);
                    Navigation.SetActive(LastNavigationContent, true);
                }
                );

            // Captured before Push, because pushing and activating the inspector changes Active.
            // Read afterwards, it would point at the inspector itself.
            LastNavigationContent = Navigation.Active;
            Navigation.Push(inspector);
            Navigation.SetActive(inspector, true);
        }
    }
}
