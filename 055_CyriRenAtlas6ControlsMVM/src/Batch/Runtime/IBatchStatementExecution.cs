/*
 * Declares the operations a running batch statement can ask of its host: setting control text,
 * showing a message, running an upload with or without supplied rows, splitting an upload
 * statement, and refreshing a control.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public interface IBatchStatementExecution
    {
        void SetTextContent(string controlName, string text, bool isContextual);
        void ShowMessage(string title, string message);
        ResolveUploadResult RunUpload(UploadQuery uploadQuery);
        ResolveUploadResult RunUpload(UploadQuery uploadQuery, IList<IQueryResult> uploadData);
        SplitTaskResult SplitUploadStatement(UploadStatement uploadStatement);
        void RefreshControl(string controlName);
    }
}
