/*
 * Extension methods over a list of transaction logs: one sums the inserted, updated and deleted
 * counts into a new log, the other returns the first header query result found.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public static class TransactionLogHelper
    {
        public static TransactionLog GetTransactionRecordCount(this List<TransactionLog> uploadTransactions)
        {
            // The result is a new log holding only the three totals, so an empty list yields
            // zeros.
            TransactionLog obj = new TransactionLog();
            obj.InsertedRecords = 0;
            obj.UpdatedRecords = 0;
            obj.DeletedRecords = 0;

            foreach (TransactionLog item in uploadTransactions)
            {
                obj.InsertedRecords += item.InsertedRecords;
                obj.UpdatedRecords += item.UpdatedRecords;
                obj.DeletedRecords += item.DeletedRecords;
            }

            return obj;
        }

        public static IQueryResult GetTransactionQueryResult(this List<TransactionLog> uploadTransactions)
        {
            IQueryResult qresult = null;

            foreach (TransactionLog item in uploadTransactions)
            {

                // The first non-null header result wins and later ones are ignored; null comes
                // back if none has one.
                if (item.HeaderQueryResult != null)
                {
                    qresult = item.HeaderQueryResult;
                    break;
                }
            }

            return qresult;
        }
    }
}
