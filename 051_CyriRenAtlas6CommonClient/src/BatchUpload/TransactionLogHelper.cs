/*
 * Extension methods that condense a list of upload transaction logs for reporting. They produce
 * summed record counts, the first available header result, all error text, and a configured return
 * field read from that header result. Each method logs any exception through AtlasEventLog and
 * returns whatever it had built so far, or its empty default. GetReturnFieldValue depends on
 * GetTransactionQueryResult to find its header row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CommonClient.BatchUpload
{
    public static class TransactionLogHelper
    {
        public static TransactionLog GetTransactionRecordCount(this IList<TransactionLog> uploadTransactions)
        {
            var transactionRecordCount = new TransactionLog
            {
                InsertedRecords = 0,
                UpdatedRecords = 0,
                DeletedRecords = 0
            };

            // A null list throws on the foreach, is caught and logged, and the zero totals come
            // back. A failure midway returns the partial sums.
            try
            {
                foreach (var transaction in uploadTransactions)
                {
                    transactionRecordCount.InsertedRecords += transaction.InsertedRecords;
                    transactionRecordCount.UpdatedRecords += transaction.UpdatedRecords;
                    transactionRecordCount.DeletedRecords += transaction.DeletedRecords;
                }
            }
            catch (Exception exception)
            {
                AtlasEventLog.Write(exception);
            }

            return transactionRecordCount;
        }

        /// <summary>
        /// Returns the first non-null HeaderQueryResult in list order. It returns null when none
        /// exists or the list is null.
        /// </summary>
        public static IQueryResult GetTransactionQueryResult(this IList<TransactionLog> uploadTransactions)
        {
            IQueryResult transactionQueryResult = null;

            try
            {
                foreach (var transactionLog in uploadTransactions)
                {
                    if (transactionLog.HeaderQueryResult != null)
                    {
                        transactionQueryResult = transactionLog.HeaderQueryResult;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                AtlasEventLog.Write(exception);
            }

            return transactionQueryResult;
        }

        /// <summary>
        /// Flattens every message of every ErrorMessages entry into one string, one line per
        /// message. The entry keys are not included.
        /// </summary>
        public static string GetErrorMessage(this IList<TransactionLog> uploadLog)
        {
            var messages = new StringBuilder();
            try
            {
                foreach (var transaction in uploadLog)
                {
                    if (transaction.ErrorMessages.Count > 0)
                    {
                        foreach (var item in transaction.ErrorMessages)
                        {
                            foreach (var message in item.Value)
                            {
                                 messages.AppendLine( message);
                                
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                AtlasEventLog.Write(exception);
            }

            return messages.ToString();
        }

        /// <summary>
        /// Returns an empty string when there is no header result, no uploadQuery or no configured
        /// field name. It also returns empty when any step throws, for example First() on an upload
        /// query with no templates.
        /// </summary>
        public static string GetReturnFieldValue(this IList<TransactionLog> uploadLog, UploadQuery uploadQuery)
        {
            var returnValue = string.Empty;

            try
            {
                var queryResult = GetTransactionQueryResult(uploadLog);

                if (queryResult != null && uploadQuery != null)
                {
                    string returnField;

                    // The return field name comes only from the first upload template's query
                    // attributes.
                    uploadQuery.UploadTemplates.First().Query.Attributes.TryGetValue(AtlasQueryAttributeName.BatchUploadReturnFieldName, out returnField);

                    if (!string.IsNullOrEmpty(returnField))
                    {
                        // Resets the reader and moves to the first row, so the value is read from
                        // the first header record.
                        queryResult.InitReader();
                        queryResult.Read();

                        if (queryResult.Count() > 0)
                        {
                            // Formats with the current thread culture and falls back to an empty
                            // string.
                            returnValue = queryResult.GetStringValue(returnField, Thread.CurrentThread.CurrentCulture, "");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                AtlasEventLog.Write(exception);
            }

            return returnValue;
        }
    }
}
