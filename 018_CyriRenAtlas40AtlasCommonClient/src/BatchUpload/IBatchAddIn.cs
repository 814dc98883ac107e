using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    /// <summary>
    /// The caller decides what happens when an upload task's template has the same name as one
    /// already saved in the document. The existing template is passed in so that choice can be
    /// based on it.
    /// </summary>
    public delegate ResolveDuplicateTemplateMethod ResolveDuplicateTemplateDelegate(UploadTask task, Query oldTemplate, IBatchAddIn addin);

    public enum ResolveDuplicateTemplateMethod
    {
        DoNotCopy,
        Replace,
        Rename
    }

    /// <summary>
    /// The document host behind batch upload. It stores templates and batch tasks in the document,
    /// runs action tasks, and sends data to the database.
    /// </summary>
    public interface IBatchAddIn
    {
        /// <summary>
        /// Get saved queries in document
        /// </summary>
        Query GetTemplateInDocument(string name);

        /// <summary>
        /// Save a query to document
        /// </summary>
        void SaveTemplateInDocument(Query template);

        /// <summary>
        /// Get all templates in document
        /// </summary>
        List<Query> GetTemplatesInDocument();

        /// <summary>
        /// Upload data to DB
        /// </summary>
        bool UploadData(Query template, List<TransactionLog> logs, List<QueryResult> dataList, bool isSaveTemplateInDocument);

        /// <summary>
        /// Save a batch task to document
        /// </summary>
        void SaveBatchTask(BatchTask task);

        /// <summary>
        /// Get batch tasks in document
        /// </summary>
        List<BatchTask> GetBatchTasksInDocument();

        /// <summary>
        /// Delete batch task in document
        /// </summary>
        void DeleteBatchTaskInDocument(BatchTask task);
        
        /// <summary>
        /// Run a action type task
        /// </summary>
        bool RunActionTask(ActionTask actionTask);
               
        /// <summary>
        /// Get action task template factory
        /// </summary>
        IActionTaskFactory GetActionTaskFactory();

        /// <summary>
        /// Split an upload task based on DataItemIdentifier
        /// </summary>
        bool SplitUploadTask(UploadTask uploadTask, List<UploadTask> splitUploadTasks);

        /// <summary>
        /// A flag the host keeps while a batch is running. Callers set it themselves, since nothing
        /// in this interface changes it.
        /// </summary>
        bool IsRunningBatch { get; set; }


    }
}
