/*
 * Applies a batch of client query results to the Dynamics AX session behind a session id and
 * returns one TransactionLog per processed entry. UploadData may first switch the session's
 * default company to the one encoded in the first entry. It then runs each insert, delete, replace
 * or update after a permission check, optionally inside a single TTS transaction that is committed
 * or aborted as a whole. Afterwards it builds a header result from the most recently inserted
 * header record, may call a configured AX class method or job, and finally restores the previous
 * default company.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Threading;

using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ServerServiceLibrary.AX.ResultExtractor;
using CyriRen.Atlas6.ServerServiceLibrary.AX.Security;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    #region Upload

    /// <summary>
    /// Implements IUpload on top of an AtlasServerService, which supplies the AX sessions, the
    /// company list and the default company per session; apart from that reference the class keeps
    /// no state, and its helpers are static.
    /// </summary>
    public class Upload : IUpload
    {
        public Upload(AtlasServerService atlasServerService)
        {
            AtlasServerService = atlasServerService;
        }

        /// <summary>
        /// The service is used for the session lookup under its SessionsLock, for the session's
        /// default company and for the company list, which may be reloaded during an upload.
        /// </summary>
        private AtlasServerService AtlasServerService { get; set; }

        /// <summary>
        /// dataList must hold at least one entry, because its first element decides the target
        /// company, the transaction mode, the parent data source for line inserts and the
        /// post-upload settings. Entries are processed in order, so an InsertHeader has to come
        /// before the InsertLine entries that take defaults from it. Exceptions not handled by the
        /// per-entry fallbacks propagate to the caller after the transaction is aborted and the
        /// company is reset.
        /// </summary>
        public List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            AxServerSession serverSession; Axapta ax;

            // Only the session lookup is done under the shared lock; the Axapta object taken from
            // it is used without the lock for the rest of the upload.
            lock (AtlasServerService.SessionsLock)
            {
                serverSession = (AxServerSession)AtlasServerService.GetServerSession(sessionId);
                ax = serverSession.AxObj;
            }

            // preUploadSuccess turns false only when the requested company cannot be found, and
            // then no entry is processed. modifiedCompany records whether the default company was
            // switched, so it can be restored both after a normal run and before an exception is
            // rethrown.
            bool preUploadSuccess = true;
            bool modifiedCompany = false;

            string companyName = AtlasServerService.CompanyDefaultGet(sessionId);
            string oldCompanyName = null;

            var transactionLogs = new List<TransactionLog>();

            // check if a different company is encoded
            string uploadCompanyAccountNum = CompanyOperations.GetDataAreaIdFromUploadData(dataList[0]);

            // An empty data area id means the entries carry no company, and the session default is
            // kept. The comparison ignores case and the list lookup uses the upper-cased id, so
            // 'xyz' against a default of 'XYZ' causes no switch, while 'abc' against 'XYZ' is
            // looked up as 'ABC'.
            if (!uploadCompanyAccountNum.Equals(string.Empty) && !companyName.Equals(uploadCompanyAccountNum, StringComparison.InvariantCultureIgnoreCase))
            {
                if (AtlasServerService.CompaniesList.Contains(uploadCompanyAccountNum.ToUpper()))
                {
                    using (var appl = ax.GetObject("Appl"))
                    {
                        // The old name is saved before the switch so both revert paths can pass it
                        // back to setDefaultCompany; updating companyName also makes the later
                        // permission checks run against the new company.
                        oldCompanyName = companyName;
                        companyName = uploadCompanyAccountNum;
                        appl.Call("setDefaultCompany", companyName);
                        modifiedCompany = true;
                    }
                }
                else
                {
                    // most probably it's a new company, just created in the client side, so re-load companies
                    AtlasServerService.CompanyLoad(sessionId);
                    // CompanyLoad refreshes CompaniesList, and the same upper-cased lookup is
                    // tried once more; a second miss ends the upload before anything is written.
                    var newCompanyName = uploadCompanyAccountNum;
                    if (AtlasServerService.CompaniesList.Contains(newCompanyName.ToUpper()))
                    {
                        using (var appl = ax.GetObject("Appl"))
                        {
                            oldCompanyName = companyName;
                            companyName = newCompanyName;
                            appl.Call("setDefaultCompany", companyName);
                            modifiedCompany = true;
                        }
                    }
                    else
                    {
                        {
                            // The returned list then holds just this one log, and its message
                            // names the id as sent by the client.
                            var companyErrorTransactionLog = new TransactionLog();
                            companyErrorTransactionLog.AddErrorMessage(0, String.Format("Company {0} is invalid", newCompanyName));
                            transactionLogs.Add(companyErrorTransactionLog);
                            preUploadSuccess = false;
                        }
                    }
                }
            }

            if (preUploadSuccess)
            {
                // check if all side effects and foreign key checks shall be disabled
                bool ignoreForeignKeysAndConstraints = false;
                // The flag is read only from the first entry and applies to the whole batch;
                // bool.Parse accepts 'true' or 'false' in any letter case and throws on other
                // text, before any transaction has begun.
                if (dataList[0].ServerQuery.Attributes.ContainsKey(AtlasQueryAttributeName.IgnoreForeignKeysAndConstraints))
                {
                    ignoreForeignKeysAndConstraints = bool.Parse(dataList[0].ServerQuery.Attributes[AtlasQueryAttributeName.IgnoreForeignKeysAndConstraints]);
                }

                // start transaction
                if (ignoreForeignKeysAndConstraints)
                {
                    // With the flag set, all entries run inside this one TTS transaction, which is
                    // committed or aborted after the loop; without it no transaction is opened
                    // here, and nothing below undoes earlier entries when a later one fails.
                    ax.TTSBegin();
                }

                // keep track of the header records inserted
                AxaptaRecord headerRecord = null;

                // The try makes sure the header record is disposed and that, on an exception, the
                // transaction is aborted and the company restored before rethrowing.
                try
                {
                    // The loop variable is typed QueryResult, so an IQueryResult of another type
                    // throws InvalidCastException here. Each entry's log is added after its switch
                    // case, so log positions match dataList positions up to where the loop stops.
                    foreach (QueryResult result in dataList)
                    {
                        // ResolveIDs runs for every entry, including ones that then fail the
                        // permission check or carry an invalid query type.
                        ServerUtility.ResolveIDs(result.ServerQuery, ax);

                        var transactionLog = new TransactionLog();

                        switch (result.ServerQuery.QueryType)
                        {
                            case QueryType.Insert:
                                // A failed CanInsert check only logs an error and writes nothing;
                                // otherwise number sequence generation is evaluated on the result
                                // before InsertRecord writes it.
                                if (AxaptaSecurity.CanInsert(ax, serverSession, companyName, result.ServerQuery.PrimaryDataSource))
                                {
                                    UploadUtility.EvaluateNumberSequenceGeneration(ax, result, ignoreForeignKeysAndConstraints);
                                    AxaptaOperations.InsertRecord(ax, result, transactionLog, ignoreForeignKeysAndConstraints);
                                }
                                else
                                {
                                    transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");
                                }
                                break;

                            case QueryType.InsertHeader:
                                if (AxaptaSecurity.CanInsert(ax, serverSession, companyName, result.ServerQuery.PrimaryDataSource))
                                {
                                    UploadUtility.EvaluateNumberSequenceGeneration(ax, result, ignoreForeignKeysAndConstraints);

                                    var resultSetRecords = AxaptaOperations.InsertRecord(ax, result, transactionLog, ignoreForeignKeysAndConstraints);
                                    // Only a header inserted without errors becomes headerRecord:
                                    // the first record returned under the primary data source key
                                    // is kept, and a later successful InsertHeader replaces it.
                                    if (transactionLog.ErrorMessages.Count == 0)
                                    {
                                        headerRecord = resultSetRecords[result.ServerQuery.PrimaryDataSource.Key][0];
                                    }
                                }
                                else
                                {
                                    transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");
                                }
                                break;

                            case QueryType.InsertLine:
                                if (AxaptaSecurity.CanInsert(ax, serverSession, companyName, result.ServerQuery.PrimaryDataSource))
                                {
                                    // Line inserts take default values from headerRecord, using
                                    // the first entry's primary data source as the parent; if no
                                    // header has been inserted yet, headerRecord is still null
                                    // when passed here.
                                    UploadUtility.ResolveDefaultFromParentValues(ax, result.ServerQuery.PrimaryDataSource, dataList[0].ServerQuery.PrimaryDataSource, headerRecord, result, true);

                                    UploadUtility.EvaluateNumberSequenceGeneration(ax, result, ignoreForeignKeysAndConstraints);
                                    AxaptaOperations.InsertRecord(ax, result, transactionLog, ignoreForeignKeysAndConstraints);
                                }
                                else
                                {
                                    transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");
                                }
                                break;

                            case QueryType.Delete:
                                // Deletion is gated by CanReplace. The fast DeleteRecord is tried
                                // first; a BusinessConnectorException switches to
                                // DeleteRecordAccurate and leaves two warnings, one of them the
                                // stack trace.
                                if (AxaptaSecurity.CanReplace(ax, serverSession, companyName, result.ServerQuery.PrimaryDataSource))
                                {
                                    try
                                    {
                                        AxaptaOperations.DeleteRecord(ax, result, transactionLog, ignoreForeignKeysAndConstraints);
                                    }
                                    catch (BusinessConnectorException ex)
                                    {
                                        transactionLog.AddWarningMessage(0, "Xpp exception. Using slower (but more accurate) deletion method.");
                                        transactionLog.AddWarningMessage(0, ex.StackTrace);
                                        // The error added in the first branch makes the loop break
                                        // after this entry and leads to the abort after the loop.
                                        if (ignoreForeignKeysAndConstraints && transactionLogs.Count > 0)
                                        {
                                            // the operations before this one were rolled back with the transaction, so the upload
                                            // can't be committed as a whole any more
                                            transactionLog.AddErrorMessage(0, ex.Message);
                                        }
                                        else
                                        {
                                            // Reached either outside transactional mode, where the
                                            // accurate method simply retries, or for the first
                                            // entry of a transactional batch, where restarting the
                                            // transaction loses no earlier work.
                                            if (ignoreForeignKeysAndConstraints)
                                            {
                                                // abort transaction started so far
                                                ax.TTSAbort();
                                                // but restart the transaction since the upload will be committed later
                                                ax.TTSBegin();
                                            }

                                            AxaptaOperations.DeleteRecordAccurate(ax, result, transactionLog, ignoreForeignKeysAndConstraints);
                                        }
                                    }
                                }
                                else
                                {
                                    transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");
                                }
                                break;

                            case QueryType.Replace:
                                // Replace deletes the matching record and then inserts the new
                                // one; the insert runs only when the delete, including any
                                // accurate retry, left no error in this entry's log, since
                                // warnings do not count.
                                if (AxaptaSecurity.CanReplace(ax, serverSession, companyName, result.ServerQuery.PrimaryDataSource))
                                {
                                    UploadUtility.EvaluateNumberSequenceGeneration(ax, result, ignoreForeignKeysAndConstraints);

                                    try
                                    {
                                        AxaptaOperations.DeleteRecord(ax, result, transactionLog, ignoreForeignKeysAndConstraints);
                                    }
                                    catch (BusinessConnectorException ex)
                                    {
                                        transactionLog.AddWarningMessage(0, "Xpp exception. Using slower (but more accurate) deletion method.");
                                        transactionLog.AddWarningMessage(0, ex.StackTrace);
                                        if (ignoreForeignKeysAndConstraints && transactionLogs.Count > 0)
                                        {
                                            // the operations before this one were rolled back with the transaction, so the upload
                                            // can't be committed as a whole any more
                                            transactionLog.AddErrorMessage(0, ex.Message);
                                        }
                                        else
                                        {
                                            if (ignoreForeignKeysAndConstraints)
                                            {
                                                // abort transaction started so far
                                                ax.TTSAbort();
                                                // but restart the transaction since the upload will be committed later
                                                ax.TTSBegin();
                                            }

                                            AxaptaOperations.DeleteRecordAccurate(ax, result, transactionLog, ignoreForeignKeysAndConstraints);
                                        }
                                    }

                                    if (transactionLog.ErrorMessages.Count == 0)
                                    {
                                        AxaptaOperations.InsertRecord(ax, result, transactionLog, ignoreForeignKeysAndConstraints);
                                    }
                                }
                                else
                                {
                                    transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");
                                }
                                break;

                            case QueryType.Update:
                                // Update first calls UpdateRecord with false as its last argument
                                // and, after a BusinessConnectorException, repeats the call with
                                // true, which the warning text calls the slower, more accurate
                                // method.
                                if (AxaptaSecurity.CanUpdate(ax, serverSession, companyName, result.ServerQuery.PrimaryDataSource))
                                {
                                    UploadUtility.EvaluateNumberSequenceGeneration(ax, result, ignoreForeignKeysAndConstraints);

                                    try
                                    {
                                        AxaptaOperations.UpdateRecord(ax, result, transactionLog, false, ignoreForeignKeysAndConstraints, false);
                                    }
                                    catch (BusinessConnectorException ex)
                                    {
                                        transactionLog.AddWarningMessage(0, "Xpp exception. Using slower (but more accurate) update method.");
                                        transactionLog.AddWarningMessage(0, ex.StackTrace);
                                        if (ignoreForeignKeysAndConstraints && transactionLogs.Count > 0)
                                        {
                                            // the operations before this one were rolled back with the transaction, so the upload
                                            // can't be committed as a whole any more
                                            transactionLog.AddErrorMessage(0, ex.Message);
                                        }
                                        else
                                        {
                                            if (ignoreForeignKeysAndConstraints)
                                            {
                                                // abort transaction started so far
                                                ax.TTSAbort();
                                                // but restart the transaction since the upload will be committed later
                                                ax.TTSBegin();
                                            }

                                            AxaptaOperations.UpdateRecord(ax, result, transactionLog, false, ignoreForeignKeysAndConstraints, true);
                                        }
                                    }
                                }
                                else
                                {
                                    transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");
                                }
                                break;

                            case QueryType.UpdateHeader:
                                // UpdateHeader follows the same fast-then-accurate pattern as
                                // Update, but its permission check is CanInsert and it passes true
                                // as the fourth UpdateRecord argument.
                                if (AxaptaSecurity.CanInsert(ax, serverSession, companyName, result.ServerQuery.PrimaryDataSource))
                                {
                                    UploadUtility.EvaluateNumberSequenceGeneration(ax, result, ignoreForeignKeysAndConstraints);

                                    try
                                    {
                                        AxaptaOperations.UpdateRecord(ax, result, transactionLog, true, ignoreForeignKeysAndConstraints, false);
                                    }
                                    catch (BusinessConnectorException ex)
                                    {
                                        transactionLog.AddWarningMessage(0, "Xpp exception. Using slower (but more accurate) update method.");
                                        transactionLog.AddWarningMessage(0, ex.StackTrace);
                                        if (ignoreForeignKeysAndConstraints && transactionLogs.Count > 0)
                                        {
                                            // the operations before this one were rolled back with the transaction, so the upload
                                            // can't be committed as a whole any more
                                            transactionLog.AddErrorMessage(0, ex.Message);
                                        }
                                        else
                                        {
                                            if (ignoreForeignKeysAndConstraints)
                                            {
                                                // abort transaction started so far
                                                ax.TTSAbort();
                                                // but restart the transaction since the upload will be committed later
                                                ax.TTSBegin();
                                            }

                                            AxaptaOperations.UpdateRecord(ax, result, transactionLog, true, ignoreForeignKeysAndConstraints, true);
                                        }
                                    }
                                }
                                else
                                {
                                    transactionLog.AddErrorMessage(0, "Insufficient access rights to perform the operation.");
                                }
                                break;

                            default:
                                // Any other query type, including one never set, yields an error
                                // log; in transactional mode this also stops the loop and aborts
                                // the batch.
                                transactionLog.AddErrorMessage(0, "Query type not specified or is invalid for upload");
                                break;
                        }

                        // log the transaction
                        transactionLogs.Add(transactionLog);

                        // In transactional mode the loop stops at the first entry with an error,
                        // since later writes would be rolled back anyway; outside it every entry
                        // is processed and logged.
                        if (ignoreForeignKeysAndConstraints && transactionLog.ErrorMessages.Count > 0)
                        {
                            break;
                        }
                    }

                    // hasFailure is only computed in transactional mode; otherwise it stays false,
                    // so the post-upload step picks the success method even if some entries logged
                    // errors.
                    bool hasFailure = false;
                    if (ignoreForeignKeysAndConstraints)
                    {
                        // only commit if there are no errors
                        foreach (var log in transactionLogs)
                        {
                            if (log.ErrorMessages.Count > 0)
                            {
                                hasFailure = true;
                                break;
                            }
                        }

                        // On failure the counters of every log are zeroed because the abort undoes
                        // the writes they counted; the error and warning messages are kept, so the
                        // client can see which entry failed.
                        if (hasFailure)
                        {
                            // reset transaction
                            foreach (var log in transactionLogs)
                            {
                                log.InsertedRecords = 0;
                                log.UpdatedRecords = 0;
                                log.DeletedRecords = 0;
                            }

                            ax.TTSAbort();
                        }
                        else
                        {
                            // commit upload
                            ax.TTSCommit();

                            // if at least one InsertHeader operation is done, generate header for client
                            // this is basically to get the custom fields onto the header without having to specify query every time
                            if (headerRecord != null && dataList[0].ServerQuery.QueryType == QueryType.InsertHeader)
                            {
                                // The header result is built after the commit while headerRecord
                                // is still alive, and it is attached to the first log only.
                                transactionLogs[0].HeaderQueryResult = GenerateHeaderRecord(ax, headerRecord, dataList[0].ServerQuery);
                            }
                        }
                    }

                    // run post-upload methods
                    RunPostUploadMethods(ax, headerRecord, dataList, transactionLogs, hasFailure);
                }
                catch (Exception)
                {
                    // The catch undoes what this call changed on the shared AX session, the open
                    // transaction and the default company, then rethrows the original exception
                    // with its stack trace.
                    if (ignoreForeignKeysAndConstraints)
                    {
                        ax.TTSAbort();
                    }
                    if (modifiedCompany)
                    {
                        using (var appl = ax.GetObject("Appl"))
                        {
                            appl.Call("setDefaultCompany", oldCompanyName);
                        }
                    }
                    throw;
                }
                finally
                {
                    // The header record is disposed only after the post-upload methods, which
                    // still read from it, have run.
                    if (headerRecord != null)
                        headerRecord.Dispose();
                }
            }

            // revert
            if (modifiedCompany)
            {
                // Reached after a normal run or after a company error; the exception path has
                // already restored the company and never gets here.
                using (var appl = ax.GetObject("Appl"))
                {
                    appl.Call("setDefaultCompany", oldCompanyName);
                }
            }

            // The list holds either the single company error or one log per processed entry,
            // ending early at the first error in transactional mode.
            return transactionLogs;
        }

        /// <summary>
        /// Builds its own header result from headerRecord, separate from the one attached to the
        /// first log; any exception while building it is swallowed and simply skips the post-upload
        /// call. isFailed selects between the success and failure method names configured on the
        /// first query.
        /// </summary>
        private static void RunPostUploadMethods(Axapta ax, AxaptaRecord headerRecord, List<IQueryResult> dataList, List<TransactionLog> logList, bool isFailed)
        {
            QueryResult headerQueryResult = null;
            if (headerRecord != null)
            {
                try
                {
                    headerQueryResult = GenerateHeaderRecord(ax, headerRecord, dataList[0].ServerQuery) as QueryResult;
                }
                catch
                {
                    headerQueryResult = null;
                }
            }

            // run post upload method only if upload includes some records
            if ((dataList.Count > 0))
            {
                IServerQuery query = dataList[0].ServerQuery;
                string dataSourceForMssParameter;

                // Every condition must hold: a first query of type InsertHeader, a header result
                // with at least one row, and a PostUploadMssDataSource attribute naming the output
                // key whose value becomes the method parameter.
                if (query != null && query.QueryType == QueryType.InsertHeader && headerQueryResult != null && headerQueryResult.Count() > 0
                    && query.Attributes.TryGetValue(AtlasQueryAttributeName.PostUploadMssDataSource, out dataSourceForMssParameter))
                {
                    string uploadMss;
                    // A missing PostUploadMss or FailedPostUploadMss attribute leaves its variable
                    // null, and RunStaticAxMethod then does nothing for that outcome.
                    query.Attributes.TryGetValue(AtlasQueryAttributeName.PostUploadMss, out uploadMss);
                    string failedUploadMss;
                    query.Attributes.TryGetValue(AtlasQueryAttributeName.FailedPostUploadMss, out failedUploadMss);

                    string mssParameter = null;

                    try
                    {
                        // The reader is reset and only the first row is read; the value is
                        // formatted with the current thread culture and defaults to an empty
                        // string, which, like a read error, skips the call.
                        headerQueryResult.InitReader();
                        if (headerQueryResult.Read())
                        {
                            mssParameter = headerQueryResult.GetStringValue(dataSourceForMssParameter, Thread.CurrentThread.CurrentCulture, "");
                        }
                    }
                    catch (Exception ex)
                    {
                        logList[0].AddErrorMessage(0, ex.Message);
                        mssParameter = null;
                    }

                    // Errors from reading the parameter and from the AX call go to the first log
                    // and are not thrown, so the upload logs are still returned when this step
                    // fails.
                    if (!string.IsNullOrEmpty(mssParameter))
                    {
                        var mssToRun = (isFailed) ? failedUploadMss : uploadMss;
                        RunStaticAxMethod(ax, mssToRun, mssParameter, logList[0]);
                    }
                }
            }
        }

        /// <summary>
        /// A name with exactly one dot, such as 'InvoiceTools.post', splits into class
        /// 'InvoiceTools' and method 'post' and is called as a static class method. Any other name,
        /// such as 'A.B.C' or one without a dot, is run as a job that receives the parameter
        /// through an Args object's parm. An empty or null name does nothing, and any exception
        /// becomes an error message on the given log.
        /// </summary>
        private static void RunStaticAxMethod(Axapta ax, string methodCall, string methodParameter, TransactionLog log)
        {
            try
            {
                var parseRegex = new System.Text.RegularExpressions.Regex(@"^(?<ClassName>[^\.]*)\.(?<MethodName>[^\.]*)$");

                if (!string.IsNullOrEmpty(methodCall))
                {
                    var match = parseRegex.Match(methodCall);
                    if (match.Success)
                    {
                        // execute static class method
                        ax.CallStaticClassMethod(match.Groups["ClassName"].Value, match.Groups["MethodName"].Value,
                            methodParameter);
                    }
                    else
                    {
                        // try to execute a job
                        var args = ax.CreateAxaptaObject("Args");
                        args.Call("parm", methodParameter);
                        ax.CallJob(methodCall, args);
                    }
                }
            }
            catch (Exception ex)
            {
                log.AddErrorMessage(0, string.Format("Failed to run post-upload method '{0}'('{1}'): {2}", methodCall, methodParameter, ex.Message));
            }
        }

        /// <summary>
        /// Builds a query result from the primary data source's output fields, reading each value
        /// from headerRecord. Method-call fields are read by calling the named method, and plain
        /// fields by field id, with enum values resolved through QueryResultExtractor. A key is
        /// written only while its current value is null or an empty string, so a non-empty value
        /// already there is never overwritten.
        /// </summary>
        private static IQueryResult GenerateHeaderRecord(Axapta axapta, AxaptaRecord headerRecord, IServerQuery query)
        {
            IQueryResult queryResult = new QueryResult(query);
            // Next is called once before any value is added; callers later read the values back
            // with InitReader and Read.
            queryResult.Next();

            DataSource primaryDataSource = query.PrimaryDataSource;
            foreach (FieldOutputField outputField in primaryDataSource.OutputFields.Values)
            {
                string key = outputField.Key;
                object fieldValue;
                if (outputField.IsMethodCall) // AX method call
                {
                    fieldValue = headerRecord.Call(outputField.Name);
                }
                else // normal AX field
                {
                    fieldValue = headerRecord.get_Field(outputField.Id);
                }

                var oldValue = queryResult.GetValue(key);
                if ((oldValue == null) || oldValue.Equals(string.Empty))
                {
                    if (outputField.IsMethodCall == false)
                    {
                        fieldValue = QueryResultExtractor.ResolveEnumValue(axapta, primaryDataSource, outputField, fieldValue);
                    }

                    queryResult.Add(key, fieldValue);
                }
            }

            return queryResult;
        }
    }

    #endregion Upload
}
