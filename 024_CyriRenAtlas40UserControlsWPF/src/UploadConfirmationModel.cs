/*
 * Holds the values the upload confirmation view shows: target data source label, upload type
 * label, instructions, record counters, result text and one returned field value. QueryUpdated
 * loads them from a query and zeroes the counters. UploadTransactionsUpdated fills the counters,
 * the result text and the returned value from the transaction logs. ResetUploadStatistics clears
 * them between runs. Each public property setter raises PropertyChanged with its own name.
 * QueryUpdated must run before transaction logs arrive, because the returned-value step reads the
 * stored query.
 */
namespace CyriRen.Atlas40.UserControlsWPF
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.Windows;

    using CyriRen.Atlas40.AtlasCommon.Type;
    using CyriRen.Atlas40.AtlasCommon;
    using System.Linq;

    using CyriRen.Atlas40.UserControlsWPF.ContentControl;
    using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

    /// <summary>
    /// Object for maintaining upload confirmation results
    /// </summary>
    public class UploadConfirmationModel : INotifyPropertyChanged
    {
        #region MemberVariables
        /// <summary>
        /// Stored by QueryUpdated and read by UploadTransactionsUpdated to find the ReturnField
        /// attribute.
        /// </summary>
        private Query _query;

        private string _dataSourceLabel;
        private string _uploadType;
        private string _instructions;
        private string _returnField;
        
        private int _recordsAdded;
        private int _recordsUpdated;
        /// <summary>
        /// Backing field of RecordsDeleted.
        /// </summary>
        private int _recordsSkipped;
        private string _uploadResult;
        #endregion

        #region Properties
        /// <summary>
        /// Name of ataset that is upload target
        /// </summary>
        public string DataSourceLabel
        {
            get { return _dataSourceLabel; }
            // Changed only inside the model, by QueryUpdated.
            private set
            {
                _dataSourceLabel = value;
                NotifyPropertyChanged("DataSourceLabel");
            }
        }

        /// <summary>
        /// Upload type (insert | update | delete)
        /// </summary>
        public string UploadType
        {
            get { return _uploadType; }
            private set
            {
                _uploadType = value;
                NotifyPropertyChanged("UploadType");
            }
        }

        /// <summary>
        /// Upload instructions (tips)
        /// </summary>
        public string Instructions
        {
            get { return _instructions; }
            private set
            {
                _instructions = value;
                NotifyPropertyChanged("Instructions");
            }
        }

        /// <summary>
        /// Records deleted counter
        /// </summary>
        public int RecordsDeleted
        {
            // Reads and writes _recordsSkipped.
            get { return _recordsSkipped; }
            set
            {
                _recordsSkipped = value;
                NotifyPropertyChanged("RecordsDeleted");
            }
        }

        /// <summary>
        /// Records updated counter
        /// </summary>
        public int RecordsUpdated
        {
            get { return _recordsUpdated; }
            set
            {
                _recordsUpdated = value;
                NotifyPropertyChanged("RecordsUpdated");
            }
        }

        /// <summary>
        /// Records Added counter
        /// </summary>
        public int RecordsAdded
        {
            get { return _recordsAdded; }
            set
            {
                _recordsAdded = value;
                NotifyPropertyChanged("RecordsAdded");
            }
        }

        /// <summary>
        /// Test results
        /// </summary>
        public string UploadResult
        {
            get { return _uploadResult; }
            set
            {
                _uploadResult = value;
                NotifyPropertyChanged("UploadResult");
            }
        }

        /// <summary>
        /// Returned upload result value
        /// </summary>
        public string ReturnField
        {
            get { return _returnField; }
            set
            {
                _returnField = value;
                NotifyPropertyChanged("ReturnField");
            }
        }
        #endregion


        /// <summary>
        /// Update upload statistics with current query
        /// </summary>
        /// <param name="query">Current query</param>
        public void QueryUpdated(Query query)
        {
            _query = query;
            this.DataSourceLabel = query.PrimaryDataSource.Label;
            // SetUploadType also stores QueryType, which the confirmation control reads when
            // deciding whether to disable the upload button.
            SetUploadType(query.QueryType);
            UploadType = ClientHelper.GetQueryTypeLabel(query.QueryType);
            Instructions = ContentControl.UploadDesignerUtility.GetInstructions(query);
            // A new query starts from zero counts, and UploadResult shows "-" until a transaction
            // log arrives. ReturnField is not cleared here.
            RecordsAdded = 0;
            RecordsUpdated = 0;
            RecordsDeleted = 0;
            UploadResult = "-";
        }

        /// <summary>
        /// Update confirmation with upload type
        /// </summary>
        /// <param name="queryType">Query tyep</param>
        public void SetUploadType(QueryType queryType)
        {
            // This method is the only place QueryType is assigned.
            QueryType = queryType;
            UploadType = ClientHelper.GetQueryTypeLabel(queryType);
        }

        /// <summary>
        /// Query Type
        /// </summary>
        public QueryType QueryType { get; private set; }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #region Methods
        /// <summary>
        /// Update UI with upload transaction log
        /// </summary>
        /// <param name="uploadTransactions">Instance of uploadTransactions class with all needed info</param>
        public void UploadTransactionsUpdated(List<TransactionLog> uploadTransactions)
        {
            // get records updates summary
            TransactionLog counts = TransactionLogHelper.GetTransactionRecordCount(uploadTransactions);
            // The counts are computed before the try block, so an exception from the summary
            // helper is not caught here and reaches the caller.
            this.RecordsAdded = counts.InsertedRecords;
            this.RecordsUpdated = counts.UpdatedRecords;
            this.RecordsDeleted = counts.DeletedRecords;

            // get records upload results details
            try
           {
               // Messages are summed across all logs. For example, logs with 1 and 2 errors and 4
               // warnings give errorMessagesCount 3 and warningMessagesCount 4.
               int errorMessagesCount = 0;
               int warningMessagesCount = 0;
               foreach (TransactionLog log in uploadTransactions)
               {
                   errorMessagesCount += log.ErrorMessages.Count;
                   warningMessagesCount += log.WarningMessages.Count;
               }

               // update upload result counters
               if (errorMessagesCount > 0)
               {
                   // Errors take precedence. With 3 errors and 5 warnings, only "3" is put in
                   // place of %1, and the warning count is not shown.
                   this.UploadResult = AtlasLabelResource.GetLabel("@LBL235").Replace("%1", errorMessagesCount.ToString());
               }
               else if (warningMessagesCount > 0)
               {
                   this.UploadResult = AtlasLabelResource.GetLabel("@LBL236").Replace("%1", warningMessagesCount.ToString());
               }
               else
               {
                   // This label is used as is, with no substitution.
                   this.UploadResult = AtlasLabelResource.GetLabel("@LBL290");
               }

               // get returned values
               IQueryResult qrs = TransactionLogHelper.GetTransactionQueryResult(uploadTransactions);
               string returnFieldModelKey;
               // The value of the ReturnField attribute is the key used to look up both the field
               // and its value in the query result.
               if (qrs != null && this._query.Attributes.TryGetValue(AtlasQueryAttributeName.ReturnField, out returnFieldModelKey))
               {
                   // Moves to the first row. Only that row's value is shown, and only when the
                   // result has rows.
                   qrs.InitReader();
                   qrs.Read();
                   if (qrs.Count() > 0)
                   {
                       // A field that is not a FieldOutputField throws here, and the catch below
                       // turns that into the result text.
                       FieldOutputField field = (FieldOutputField)qrs.GetField(returnFieldModelKey);
                       string fieldValue = qrs.GetStringValue(returnFieldModelKey);

                       // Shown as label, colon, value; for example, a field labelled "Id" with
                       // value 42 gives "Id: 42".
                       this.ReturnField = field.Label + ": " + fieldValue;
                   }
               }
           }
           catch(Exception ex)
            {
                // The failure message replaces the result text, while the counters already set
                // above keep their values.
                this.UploadResult = ex.Message;
                AtlasEventLog.Write(ex);
            }
        }

       /// <summary>
        /// Reset upload statistics between different upload session
       /// </summary>
        public void ResetUploadStatistics()
        {
            // UploadResult is left unchanged, so the previous result text stays visible until the
            // next transaction log arrives.
            RecordsAdded = 0;
            RecordsUpdated = 0;
            RecordsDeleted = 0;
            ReturnField = string.Empty;
        }
        #endregion

    }   // end class UploadConfirmationModel

}
