/*
 * Adds inserted, updated and deleted record counts to the base task status.
 */
using System;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    [Serializable()]
    public class UploadTaskStatusInfo : TaskStatusInfo
    {
        public Int32 InsertedRecords { get; set; }
        public Int32 UpdatedRecords { get; set; }
        public Int32 DeletedRecords { get; set; }

        /// <summary>
        /// Copies the three counts from the transaction log, which must not be null.
        /// </summary>
        public void SetUploadStatus(CyriRen.Atlas40.AtlasCommon.TransactionLog transactionLog)
        {
            InsertedRecords = transactionLog.InsertedRecords;
            UpdatedRecords = transactionLog.UpdatedRecords;
            DeletedRecords = transactionLog.DeletedRecords;

        }

        /// <summary>
        /// Zeroes the counts, then runs the base reset.
        /// </summary>
        public override void Reset()
        {
            InsertedRecords = 0;
            UpdatedRecords = 0;
            DeletedRecords = 0;
            base.Reset();
        }
    }
}
