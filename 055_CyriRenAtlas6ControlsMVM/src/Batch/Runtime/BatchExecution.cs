/*
 * Connects batch statements to the Atlas controller. Each method passes a set-text, message,
 * upload or refresh step to the IAtlasController given at construction. Failures come back either
 * as result objects or as thrown exceptions. Upload splitting resolves a cloned copy of the
 * statement's template, hands the resolved rows to the add-in's splitter, and then puts the
 * original template back on the statement.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class BatchExecution : IBatchStatementExecution
    {
        public IAtlasController Atlas
        {
            get; set;
        }

        public BatchExecution(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        public void SetTextContent(string controlName, string text, bool isContextual)
        {
            Atlas.Core.SetTextContent(controlName, text, isContextual);
        }

        public void ShowMessage(string title, string message)
        {
            // The View call takes the message before the title, and it always shows a single OK
            // button with the asterisk icon.
            Atlas.View.ShowMessage(message, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        public ResolveUploadResult RunUpload(UploadQuery uploadQuery)
        {
            return Atlas.RunUploadQuery(uploadQuery);
        }

        public ResolveUploadResult RunUpload(UploadQuery uploadQuery, IList<CyriRen.Atlas6.Common.PCL.Query.IQueryResult> uploadData)
        {
            return Atlas.RunUploadQuery(uploadData: uploadData, query: uploadQuery);
        }

        public SplitTaskResult SplitUploadStatement(UploadStatement uploadStatement)
        {
            var result = new SplitTaskResult();
            // A statement without a template cannot be resolved, so this check fails before the
            // statement is changed at all.
            if (uploadStatement.UploadQuery == null)
            {
                throw new System.NullReferenceException("Batch Upload Split Step: Upload template is null");
            }
            var originTemplate = uploadStatement.UploadQuery;

            // Resolution works on a copy, so whatever it changes on the query stays off the
            // original template. The splitter reaches the copy through the statement, and the
            // original is put back once splitting is done.
            uploadStatement.UploadQuery = CyriRen.Atlas6.Common.ObjectCopier.Clone(uploadStatement.UploadQuery);
            result.ResolveResult = Atlas.ResolveUploadQuery(uploadStatement.UploadQuery);

            // When resolution reports errors, SplitResult stays unset and the caller has to read
            // ResolveResult instead.
            if (!result.ResolveResult.HasErrors)
            {
                var splitter = Atlas.AtlasAddIn.CreateUploadSplitter();
                result.SplitResult = splitter.SplitTask(task: uploadStatement, dataList: result.ResolveResult.Data.ToList());
            }

            uploadStatement.UploadQuery = originTemplate;

            return result;
        }

        public void RefreshControl(string controlName)
        {
            RunQueryResult result;
            // A null or empty name refreshes every control. Errors in either result are thrown
            // through RaiseException rather than returned.
            if (string.IsNullOrEmpty(controlName))
            {
                result = Atlas.RefreshAll(true);
            }
            else
            {
                result = Atlas.RefreshQueriesInControl(controlName);
            }

            if (result.HasErrors)
            {
                result.RaiseException();
            }
        }
    }
}
