/*
 * Declares two callback contracts. The batch inspector one provides the controller, the task being
 * edited, navigation and popups, and offers to save then run or save then return. The upload item
 * one reports when an item is previewed or selected.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public interface IBatchInspectorCallback
    {
        IAtlasController Atlas { get; }
        BatchTask BatchTask { get; }
        Navigation Navigation { get; }
        void SaveAndRun(BatchTask batchTask);
        void SaveAndReturn(BatchTask batchTask);
        void ShowPopup(ShowDialogParameter parameter);
    }

    public interface IUploadQueryItemCallback
    {
        void OnPreviewQuery(UploadQueryItem query);
        void OnSelected(UploadQueryItem query);
    }
}
