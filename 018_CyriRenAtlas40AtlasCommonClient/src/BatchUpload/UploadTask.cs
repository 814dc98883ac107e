/*
 * Runs an upload of query results through the add-in for one document template, or, when a split
 * column is set, asks the add-in to split the task into sub-tasks that it queues as temporary
 * tasks. The template is looked up again by its remembered name before each run and update. The
 * upload's transaction logs are reduced by the TransactionLogHelper extensions into record counts,
 * error text and a return value that become the task status.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    [Serializable]
    public class UploadTask : Task
    {
        /// <summary>
        /// The status object must be an UploadTaskStatusInfo, because RunTask casts TaskStatus to
        /// that type.
        /// </summary>
        public UploadTask(Query template):base(new UploadTaskStatusInfo())
        {
            _templateName = template.ReportTitle;
            _template = template;
        }

        /// <summary>
        /// Name used to find the template in the document again; RenameTitle keeps it in step with
        /// ReportTitle.
        /// </summary>
        private string _templateName;
        private Query _template;
        public Query Template
        {
            get { return _template; } 
            private set { _template = value; }
        }
        public override string Title
        {
            get
            {
                return Template.ReportTitle;
            }
            set
            {
                RenameTitle(value);
            }
        }


        private string _splitByColumn;
        public string SplitByColumn
        {
            get { return _splitByColumn ?? string.Empty; }
            set { _splitByColumn = value; }
        }

        /// <summary>
        /// Not serialized, so a stored or reloaded task carries no upload data and the run falls
        /// back to an empty list.
        /// </summary>
        [NonSerialized]
        private List<QueryResult> _uploadData;
        public List<QueryResult> UploadData 
        {
            get
            {
                return _uploadData;
            }
            set
            {
                _uploadData = value;
            }
        }



        protected override bool RunTask(BatchRunTaskParameter parameter)
        {
            bool success;
            try
            {
                List<AtlasCommon.TransactionLog> uploadTransactions = new List<AtlasCommon.TransactionLog>();
                // Refreshes the template before either path so the upload uses the document's
                // current version whenever the add-in finds one.
                UpdateUploadTemplate(parameter);

                if (string.IsNullOrEmpty(SplitByColumn))
                {
                    // The add-in fills uploadTransactions with its transaction logs; the counts,
                    // errors and return value below are all read from that list.
                    success = parameter.AddIn.UploadData(Template, uploadTransactions, UploadData ?? new List<QueryResult>(), false);
                    ((UploadTaskStatusInfo)TaskStatus).SetUploadStatus(uploadTransactions.GetTransactionRecordCount());
                    string errorMessage = uploadTransactions.GetErrorMessage();
                    // A true result from the add-in still counts as failure when any transaction
                    // recorded an error message.
                    success &= string.IsNullOrEmpty(errorMessage);

                    if (success)
                    {
                        TaskStatus.TaskStatus = BatchUpload.TaskStatus.Success;
                        // On success the message is the template's return-field value from the
                        // first header result row, or empty when there is none.
                        TaskStatus.StatusMessage = uploadTransactions.GetReturnFieldValue(Template);
                    }
                    else
                    {
                        TaskStatus.TaskStatus = BatchUpload.TaskStatus.Failure;
                        TaskStatus.StatusMessage = uploadTransactions.GetErrorMessage();
                    }
                }
                else
                {
                    success = true;
                    List<UploadTask> splittedTasks = new List<UploadTask>();
                    // When the add-in splits the task, each sub-task is added as a temporary task
                    // and the message reports the count, for example "Parsed 3 items." for three
                    // sub-tasks.
                    if ( parameter.AddIn.SplitUploadTask(this, splittedTasks))
                    {
                        foreach (UploadTask subTask in splittedTasks)
                        {
                            AddTempTask(subTask);
                        };
                        TaskStatus.TaskStatus = BatchUpload.TaskStatus.Success;
                        TaskStatus.StatusMessage = string.Format("Parsed {0} items.", splittedTasks.Count);
                    }
                    else
                    {
                        TaskStatus.TaskStatus = BatchUpload.TaskStatus.Failure;
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                TaskStatus.StatusMessage = ex.Message;
                TaskStatus.TaskStatus = BatchUpload.TaskStatus.Failure;
                // Any exception ends the task as Failure with its message and is logged, so the
                // method returns false rather than throwing.
                AtlasCommon.AtlasEventLog.Write(ex);
            }

            return success;
        }

        protected override void UpdateTask(TaskParameter taskParameter)
        {
            UpdateUploadTemplate(taskParameter);
        }

        public override Task Clone()
        {
            // The clone shares this task's Query instance and copies the split column but not the
            // upload data, so renaming either task changes the ReportTitle both see.
            UploadTask taskClone = new UploadTask(Template);
            taskClone.SplitByColumn = SplitByColumn;
            CloneSubTasks(taskClone);
            return taskClone;
        }

        public void RenameTitle(string newTitle)
        {
            Template.ReportTitle = newTitle;
            _templateName = newTitle;
        }

        public void UpdateUploadTemplate(TaskParameter taskParameter)
        {
            if (taskParameter.AddIn != null)
            {
                // Keeps the current template when the add-in is absent or finds none with this
                // name.
                this.Template = taskParameter.AddIn.GetTemplateInDocument(_templateName) ?? this.Template;
            }
            
        }
    }

    /// <summary>
    /// Extensions that reduce a list of transaction logs; each catches and logs its own errors and
    /// returns what it had built so far.
    /// </summary>
    public static class TransactionLogHelper
    {
        public static AtlasCommon.TransactionLog GetTransactionRecordCount(this List<AtlasCommon.TransactionLog> uploadTransactions)
        {
            // Example: logs with inserted, updated and deleted counts of 2, 1, 0 and 3, 0, 1 sum
            // to 5, 1, 1; an empty list gives zeros.
            AtlasCommon.TransactionLog upLoadLog = new AtlasCommon.TransactionLog();
            upLoadLog.InsertedRecords = 0;
            upLoadLog.UpdatedRecords = 0;
            upLoadLog.DeletedRecords = 0;
            try
            {
               foreach (AtlasCommon.TransactionLog log in uploadTransactions)
               {
                    upLoadLog.InsertedRecords += log.InsertedRecords;
                    upLoadLog.UpdatedRecords += log.UpdatedRecords;
                    upLoadLog.DeletedRecords += log.DeletedRecords;
                }
            }
            catch (Exception ex)
            {
                AtlasCommon.AtlasEventLog.Write(ex);
            }

            return upLoadLog;
        }


        public static IQueryResult GetTransactionQueryResult(this List<AtlasCommon.TransactionLog> uploadTransactions)
        {
            IQueryResult queryResult = null;
            try
            {
                foreach (AtlasCommon.TransactionLog log in uploadTransactions)
                {
                    // Only the first log carrying a header result is used; the result is null when
                    // none does.
                    if (log.HeaderQueryResult != null)
                    {
                        queryResult = log.HeaderQueryResult;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasCommon.AtlasEventLog.Write(ex);
            }
            return queryResult;
        }

        public static string GetErrorMessage(this List<AtlasCommon.TransactionLog> uploadLog)
        {
            System.Text.StringBuilder errorMessages = new System.Text.StringBuilder();
            try
            {
                foreach (AtlasCommon.TransactionLog log in uploadLog)
                {
                    if (log.ErrorMessages.Count > 0)
                    {
                        // Each message goes on its own line, across every key of every log; no
                        // errors gives an empty string.
                        foreach (var messages in log.ErrorMessages)
                        {
                            foreach (string message in messages.Value)
                            {
                                errorMessages.AppendLine(message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasCommon.AtlasEventLog.Write(ex);
            }
            return errorMessages.ToString();
        }

        public static string GetReturnFieldValue(this List<AtlasCommon.TransactionLog> uploadLog, Query template)
        {
            string value = string.Empty;
            try
            {
                IQueryResult queryResult = uploadLog.GetTransactionQueryResult();
                if (queryResult != null && template != null)
                {
                    string attributeName;
                    // The template's ReturnField attribute names the column to read; without it,
                    // or without a header result, the value stays empty.
                    if (template.Attributes.TryGetValue(AtlasQueryAttributeName.ReturnField, out attributeName))
                    {
                        queryResult.InitReader();
                        // Moves the reader onto the first row before the count check, so only that
                        // row's value is returned.
                        queryResult.Read();
                        if (queryResult.Count() > 0)
                        {
                            value = queryResult.GetStringValue(attributeName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               AtlasCommon.AtlasEventLog.Write(ex);
            }
            return value;
        }
    }
}
