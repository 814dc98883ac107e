/*
 * Builds the error and warning logs shown after an upload and lets the user copy them to the
 * clipboard or save them as a text file. Initialize hands each message type to GetErrorLog, which
 * pairs every transaction log with the upload data set and upload template at the same index. A
 * record's messages become a table row holding the record number and its uploaded values, or loose
 * messages when no row can be built. LogInfo holds the resulting messages and tables, and
 * WriteStream turns them into text. CopyCommand and ExportCommand both write through
 * WriteErrorStream, errors first and warnings second.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Uploads.Result;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Windows;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Logs
{
    /// <summary>
    /// Holds the loose messages and per-template tables for one message type, and can write them
    /// out as plain text.
    /// </summary>
    public class LogInfo
    {
        public List<LogItemMessage> Messages { get; set; } = new List<LogItemMessage>();
        public List<DataTableDetails> Tables { get; set; } = new List<DataTableDetails>();

        public UploadErrorLogViewModel Parent { get; set; }

        /// <summary>
        /// True when there is at least one loose message or any table has at least one row; an
        /// empty table alone does not count.
        /// </summary>
        public bool HasMessages => Messages.Count > 0 || Tables.Any( t => t.Rows.Count > 0 );

        /// <summary>
        /// Writes each message on its own line, then for each table each row's values joined by
        /// tabs, followed by that row's detail messages one per line. Table names and column
        /// headers are not written, and the writer is not flushed here.
        /// </summary>
        public void WriteStream( StreamWriter writer )
        {
            if ( Messages != null )
            {
                foreach ( var item in Messages )
                    writer.WriteLine( item );
            }
            if ( Tables != null )
            {
                foreach ( var tbl in Tables )
                {
                    foreach ( var row in tbl.AsEnumerable() )
                    {
                        if ( row == null )
                            continue;

                        var rowDetails = row as DataRowDetails;

                        // For example, a row whose values are {3, "ACC1", 100} is written as
                        // "3\tACC1\t100".
                        writer.WriteLine( string.Join( "\t", row.ItemArray ) );
                        // Only rows of type DataRowDetails carry details; rows built by
                        // GetErrorLog and Sample are always of that type.
                        if ( rowDetails != null )
                            writer.WriteLine( string.Join( Environment.NewLine, rowDetails.Details ) );
                    }
                }
            }
        }
    }
    public class UploadErrorLogViewModel : ViewModelBase
    {
        public IAtlasController Atlas { get; set; }

        /// <summary>
        /// Builds both logs only when the query, the result and its Logs and Data lists are all
        /// present.
        /// </summary>
        public void Initialize( IAtlasController atlas, UploadQuery uploadQuery, ResolveUploadResult result  )
        {
            Atlas = atlas;

            if ( uploadQuery != null && result != null && result.Logs != null && result.Data != null )
            {
                ErrorLogs = GetErrorLog( LogMessageType.Error, uploadQuery, result.Logs, result.Data, 
                    log => log.ErrorMessages );
                WarningLogs = GetErrorLog( LogMessageType.Warning, uploadQuery, result.Logs, result.Data,
                    log => log.WarningMessages );

                // Parent is set only on logs built here, not on the empty fallbacks below.
                ErrorLogs.Parent = this;
                WarningLogs.Parent = this;
            }

            // After Initialize neither log is null, so bindings and WriteErrorStream can use them
            // directly; values already assigned before a skipped build are kept.
            ErrorLogs = ErrorLogs ?? new LogInfo();
            WarningLogs = WarningLogs ?? new LogInfo();
        }

        public LogInfo WarningLogs { get; set; }
        public LogInfo ErrorLogs { get; set; }

        /// <summary>
        /// Walks the transaction logs by index, matching log i with data set i and template i. The
        /// dictionary from extractMessages maps a zero-based record index in that data set to the
        /// messages for that record.
        /// </summary>
        public static LogInfo GetErrorLog( LogMessageType messageType, UploadQuery uploadQuery, IList<TransactionLog> transactionLogList,
            IList<IQueryResult> uploadDataList, 
            Func<TransactionLog, Dictionary<int, List<string>>> extractMessages )
        {
            LogInfo logInfo = new LogInfo();

            List<LogItemMessage> messages = new List<LogItemMessage>();

            List<DataTableDetails> tables = new List<DataTableDetails>();

            // Journal uploads name their first table as the header and every later table as lines;
            // other uploads name each table after the query type.
            bool isJournal = IsJournal( uploadQuery );

            var uploadTemplates = uploadQuery.UploadTemplates;

            for ( int logIndex = 0; logIndex < transactionLogList.Count; logIndex++ )
            {
                var log = transactionLogList[logIndex];
                List<object[]> uploadData = null;
                // With no data set at this index, uploadData stays null and every message of this
                // log becomes a loose message.
                if ( uploadDataList != null && logIndex < uploadDataList.Count )
                {
                    uploadData = uploadDataList[logIndex].AsEnumerable().ToList();
                }

                DataTableDetails table = null;
                // A log beyond the template count gets no table and adds one mismatch error
                // instead. For example, 3 logs and 2 templates add the message "Number of
                // transaction logs (3) does not match number of upload templates (2)" once, for
                // the third log, and all its record messages go to the loose list.
                if ( logIndex < uploadTemplates.Count )
                {
                    var uploadTemplate = uploadTemplates[logIndex];
                    string tableName;
                    if ( isJournal )
                    {
                        tableName = logIndex == 0 ? AtlasLabel.Instance.JournalHeader : AtlasLabel.Instance.JournalLine;
                    }
                    else
                    {
                        tableName = uploadQuery.QueryType.ToString();
                    }
                    table = BuildDataTable( uploadTemplate );
                    table.TableName = tableName;
                    table.MessageType = messageType;
                    tables.Add( table );
                }
                else
                {
                    var message = string.Format( "Number of transaction logs ({0}) does not match number of upload templates ({1})", transactionLogList.Count, uploadTemplates.Count );
                    messages.Add( new LogItemMessage( LogMessageType.Error, message, 0 ) );
                }
                foreach ( var item in extractMessages( log ) )
                {
                    int record = item.Key;
                    var messageItems = item.Value;

                    // A record index outside the data set, including a negative one, cannot be
                    // shown as a row, so its messages fall through to the loose list.
                    if ( table != null && uploadData != null && record >= 0 && record < uploadData.Count )
                    {
                        var record0 = uploadData[record];
                        var row = (DataRowDetails)table.NewRow();
                        row.Details = messageItems;
                        // Puts the one-based record number in the Record column, followed by the
                        // uploaded values, which must line up with the columns BuildDataTable
                        // added after Record. For example, record 4 with values {"ACC1", 100}
                        // becomes the row {5, "ACC1", 100}.
                        row.ItemArray = new object[] { record + 1 }.Concat( record0 ).ToArray();

                        table.Rows.Add( row );
                    }
                    else
                    {
                        // Each message becomes its own entry, and the record number is not kept.
                        var r = messageItems.Select( messageItem => new LogItemMessage( messageType, messageItem ) );
                        messages.AddRange( r );
                    }
                }
            }

            logInfo.Messages = messages;
            // Only tables whose HasData is true are returned, so a template with no matching
            // records shows no table.
            logInfo.Tables = tables.Where( table => table.HasData ).ToList();
            return logInfo;
        }

        private static bool IsJournal( UploadQuery query )
        {
            return query.QueryType == QueryType.Journal || query.QueryType == QueryType.ExtendedJournal;
        }

        /// <summary>
        /// The writer is flushed but not disposed, so buffered text reaches the stream while the
        /// stream itself stays open for the caller to read or close.
        /// </summary>
        private void WriteErrorStream( Stream stream )
        {
            var writer = new StreamWriter( stream );
            ErrorLogs.WriteStream( writer );
            WarningLogs.WriteStream( writer );
            writer.Flush();
        }

        /// <summary>
        /// A new command is created on each read of the property.
        /// </summary>
        public RelayCommand CopyCommand
        {
            get
            {
                return new RelayCommand( () =>
                {
                    try
                    {
                        using ( var writer = new MemoryStream() )
                        {
                            WriteErrorStream( writer );

                            // Rewinds the memory stream after writing so the reader starts from
                            // the first character.
                            writer.Position = 0;
                            using ( var reader = new StreamReader( writer ) )
                            {
                                Clipboard.SetText( reader.ReadToEnd() );
                            }
                        }
                    }
                    catch ( Exception ex )
                    {
                        Atlas.ShowErrorMessage( "Failed to copy", ex );
                    }
                } );
            }
        }

        public RelayCommand ExportCommand
        {
            get
            {
                return new RelayCommand( () =>
                {
                    try
                    {
                        // A null result leaves nothing written; otherwise the file is created, or
                        // overwritten, and closed by the using block once the log is written.
                        var saveFile = Atlas.View.ShowSaveDialog( "", "Text log|*.txt" );
                        if ( saveFile != null )
                        {
                            using ( var writer = saveFile.Create() )
                            {
                                WriteErrorStream( writer );
                            }
                        }
                    }
                    catch ( Exception ex )
                    {
                        Atlas.ShowErrorMessage( "Failed to export", ex );
                    }
                } );
            }
        }


        /// <summary>
        /// The Record column comes first, then the template's upload columns added by
        /// DataTableHelper, giving the column order that GetErrorLog fills.
        /// </summary>
        private static DataTableDetails BuildDataTable( UploadTemplate template )
        {
            var table = new DataTableDetails();
            table.Columns.Add( new DataColumn( "Record" ) );
            DataTableHelper.AddUploadColumnsToDataTable( template, table );

            return table;
        }

    
        /// <summary>
        /// Returns a view model filled with fixed text: three warning messages and two error
        /// messages, plus two warning tables and two error tables of five rows each.
        /// </summary>
        public static UploadErrorLogViewModel Sample
        {
            get
            {
                try
                {
                    string error = @"Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod
tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam,
quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo
consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse
cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non
proident, sunt in culpa qui officia deserunt mollit anim id est laborum.
";
                    var logInfo = new UploadErrorLogViewModel();
                    var log = new LogInfo()
                    {
                        Messages = new List<LogItemMessage>(),
                        Tables = new List<DataTableDetails>()
                    };
                    
                    var log2 = new LogInfo()
                    {
                        Messages = new List<LogItemMessage>(),
                        Tables = new List<DataTableDetails>()
                    };

                    log2.Messages.Add( new LogItemMessage( LogMessageType.Error, "Error 1: " + error ) );
                    log2.Messages.Add( new LogItemMessage( LogMessageType.Error, "Error 2: " + error, 2 ) );

                    log.Messages.Add( new LogItemMessage( LogMessageType.Warning, "Warning 1: " + error ) );
                    log.Messages.Add( new LogItemMessage( LogMessageType.Warning, "Warning 2: " + error ) );
                    log.Messages.Add( new LogItemMessage( LogMessageType.Warning, "Warning 3: " + error, 2 ) );

                    Func<string, LogMessageType, DataTableDetails> makeTable = ( title, type ) =>
                      {
                          var table = new DataTableDetails();
                          table.TableName = title;
                          table.MessageType = type;
                          table.Columns.Add( new DataColumn( "Record" ) );
                          table.Columns.Add( new DataColumn( "Item" ) );
                          table.Columns.Add( new DataColumn( "Value" ) );
                          for ( int i = 0; i < 5; i++ )
                          {
                              // The rows need Details set, so NewRow must produce a
                              // DataRowDetails; any other row type stops the sample with an
                              // exception.
                              var row2 = table.NewRow() as DataRowDetails;
                              if ( row2 == null )
                              {
                                  throw new Exception( "Row should be DataRowDetails" );
                              }

                              // Produces rows like {1, "Item 0", 0} through {5, "Item 4", 8}, one
                              // per loop pass.
                              row2.ItemArray = new object[]
                                  {
                                    i + 1,
                                    "Item " + i,
                                    i*2
                                  };
                              row2.Details = new List<string>( new[] {"Message" } );
                              table.Rows.Add( row2 );
                          }
                          return table;
                      };

                    log.Tables.Add( makeTable( "Table 1", LogMessageType.Warning ) );
                    log.Tables.Add( makeTable( "Table 2", LogMessageType.Warning ) );

                    log2.Tables.Add( makeTable( "Table 1", LogMessageType.Error ) );
                    log2.Tables.Add( makeTable( "Table 2", LogMessageType.Error ) );

                    logInfo.WarningLogs = log;
                    logInfo.ErrorLogs = log2;
                    return logInfo;
                }
                catch ( Exception ex )
                {
                    // Rethrows as a plain Exception whose message is the full text of the
                    // original, including its stack trace.
                    throw new Exception( ex.ToString() );
                }
            }
        }
    }
}
