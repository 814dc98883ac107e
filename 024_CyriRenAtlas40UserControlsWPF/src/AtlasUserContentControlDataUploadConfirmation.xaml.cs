/*
 * Shows the outcome of uploading a query's data and lets the user start that upload or save the
 * query as a template in the document. The static constructor resolves every label text once for
 * the type. The host-taking constructor subscribes to QueryUpdated, so each new query refreshes
 * the UploadConfirmationModel that holds the displayed values. Clicking upload sets a busy cursor,
 * clears the counters and asks the host to run InsertQuery. The host then reports transaction logs
 * through UploadTransactionUpdated, which restores the cursor and passes the logs on to the model.
 */
namespace CyriRen.Atlas40.UserControlsWPF
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;

    using CyriRen.Atlas40.AtlasCommon.Type;
    using CyriRen.Atlas40.AtlasCommon;
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Input;

    using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

    /// <summary>
    /// Content window to show upload results
    /// </summary>
    public partial class AtlasUserContentControlDataUploadConfirmation : AtlasUserContentControlBase, INotifyPropertyChanged, IAtlasUserControlUploadRuntime
    {
        /// <summary>
        /// Label resource keys: the static constructor resolves each one into the field of the same
        /// name without the _ID suffix.
        /// </summary>
        public static string STR_TITLE_ID = "@LBL328";
        public static string STR_TABLE_LABEL_ID = "@LBL92";
        public static string STR_TYPE_LABEL_ID = "@LBL185";
        public static string STR_INSCTURCTION_ID = "@LBL369";
        public static string STR_GRIDLABEL_TESTS_ID = "@LBL224";
        public static string STR_GRIDLABEL_TEST_RESULTS_ID = "@LBL383";
        public static string STR_VALIDATE_FIELDS_ID = "@LBL76";
        public static string STR_VALIDATE_PASSED_ID = "@LBL300";
        public static string str_VALIDATE_FAILED_ID = "@LBL146";

        public static string STR_RESULTS_ID = "@LBL2";
        public static string STR_UPLOAD_ID = "@LBL390";
        public static string STR_SAVE_ID = "@LBL70";
        public static string STR_RECORDS_UPDATED_ID = "@LBL3";
        public static string STR_RECORDS_ADDED_ID = "@LBL360";
        public static string STR_RECORDS_DELETED_ID = "@LBL28";
        /// <summary>
        /// Literal text rather than a resource key: it is not in the static constructor's lookup,
        /// and Event_SaveClicked shows it as it stands.
        /// </summary>
        public static string STR_TEMPLATE_SAVED = "Upload template was successfully saved in the document.";

        /// <summary>
        /// Filled by the static constructor. These fields are not readonly, so reassigning one
        /// changes the text for every instance.
        /// </summary>
        public static string STR_TITLE;
        public static string STR_TABLE_LABEL;
        public static string STR_TYPE_LABEL;
        public static string STR_INSCTURCTION;
        public static string STR_GRIDLABEL_TESTS;
        public static string STR_GRIDLABEL_TEST_RESULTS;
        public static string STR_VALIDATE_FIELDS;
        public static string STR_VALIDATE_PASSED;
        public static string str_VALIDATE_FAILED;

        public static string STR_RESULTS;
        public static string STR_UPLOAD;
        public static string STR_SAVE;
        public static string STR_RECORDS_UPDATED;
        public static string STR_RECORDS_ADDED;
        public static string STR_RECORDS_DELETED;

        /// <summary>
        /// Created with the field, so the model is never null before the first query arrives.
        /// </summary>
        private UploadConfirmationModel _uploadConfirmationModel = new UploadConfirmationModel();

       /// <summary>
       /// This constructor sets no host, does not subscribe to QueryUpdated and does not set
       /// DataContext, so Confirmation_QueryUpdated never runs for an instance built this way.
       /// </summary>
       public AtlasUserContentControlDataUploadConfirmation()
        {
            InitializeComponent();
            ContentType = AtlasContentControlType.Confirmation;
        }

       /// <summary>
       /// Constructor
       /// </summary>
       /// <param name="host">Host window</param>
       public AtlasUserContentControlDataUploadConfirmation(AtlasUserControlBase host)
        {
            InitializeComponent();
            _host = host;
            ContentType = AtlasContentControlType.Confirmation;
            // Each query the base class reports is forwarded to the model by
            // Confirmation_QueryUpdated.
            this.QueryUpdated += new AtlasUserContentControlBaseQueryUpdated(Confirmation_QueryUpdated);
            // Bindings resolve against this control, which exposes UploadConfirmationModel as a
            // public property.
            this.DataContext = this;
        }

       static AtlasUserContentControlDataUploadConfirmation()
       {
           // One batched lookup for all fifteen keys. Each indexer below needs its key in the
           // returned dictionary: a missing key throws KeyNotFoundException inside the static
           // constructor, and every later use of the type then fails with
           // TypeInitializationException.
           Dictionary<string, string> labels = AtlasLabelResource.GetLabels(new List<string> { STR_TITLE_ID, STR_TABLE_LABEL_ID, STR_TYPE_LABEL_ID, STR_INSCTURCTION_ID, STR_GRIDLABEL_TESTS_ID, STR_GRIDLABEL_TEST_RESULTS_ID, STR_VALIDATE_FIELDS_ID, STR_VALIDATE_PASSED_ID, str_VALIDATE_FAILED_ID, STR_RESULTS_ID, STR_UPLOAD_ID, STR_RECORDS_UPDATED_ID, STR_RECORDS_ADDED_ID, STR_RECORDS_DELETED_ID, STR_SAVE_ID });

           STR_TITLE = labels[STR_TITLE_ID];
           STR_TABLE_LABEL = labels[STR_TABLE_LABEL_ID];
           STR_TYPE_LABEL = labels[STR_TYPE_LABEL_ID];
           STR_INSCTURCTION = labels[STR_INSCTURCTION_ID];
           STR_GRIDLABEL_TESTS = labels[STR_GRIDLABEL_TESTS_ID];
           STR_GRIDLABEL_TEST_RESULTS = labels[STR_GRIDLABEL_TEST_RESULTS_ID];
           STR_VALIDATE_FIELDS = labels[STR_VALIDATE_FIELDS_ID];
           STR_VALIDATE_PASSED = labels[STR_VALIDATE_PASSED_ID];
           str_VALIDATE_FAILED = labels[str_VALIDATE_FAILED_ID];

           STR_RESULTS = labels[STR_RESULTS_ID];
           STR_UPLOAD = labels[STR_UPLOAD_ID];
           STR_SAVE = labels[STR_SAVE_ID];
           STR_RECORDS_UPDATED = labels[STR_RECORDS_UPDATED_ID];
           STR_RECORDS_ADDED = labels[STR_RECORDS_ADDED_ID];
           STR_RECORDS_DELETED = labels[STR_RECORDS_DELETED_ID];
       }

       /// <summary>
       /// Management object for upload confirmation
       /// </summary>
       public UploadConfirmationModel UploadConfirmationModel 
       { 
           get { return _uploadConfirmationModel; }
           // The setter raises no PropertyChanged, so existing bindings are not told about a
           // replacement instance.
           set {_uploadConfirmationModel = value; }
       }

        /// <summary>
        /// Update upload confirmation model with current query
        /// </summary>
        /// <param name="query">Current query</param>
        private void Confirmation_QueryUpdated(Query query)
        {
            _query = query;
            // The order matters. The model first takes its upload type from query.QueryType, then
            // the next line overrides it with the host's QueryType, so the host's value is the one
            // that stays.
            UploadConfirmationModel.QueryUpdated(query);
            this.UploadConfirmationModel.SetUploadType(_host.QueryType);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string property)
        {
            // Does nothing when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Update UI with upload transaction log
        /// </summary>
        /// <param name="uploadTransactions">Instance of uploadTransactions class with all needed info</param>
        public void UploadTransactionUpdated(List<TransactionLog> uploadTransactions)
        {
            // Ends the busy cursor that Event_UploadClicked set when the upload started.
            this.Cursor = Cursors.Arrow;
            UploadConfirmationModel.UploadTransactionsUpdated(uploadTransactions);
        }

        /// <summary>
        /// Determines whether to disable upload button
        /// </summary>
        /// <returns></returns>
        private bool IsDisableUploadButton()
        {
            bool isDisable = false;

            // Only Delete and Update uploads can disable the button. For example, Update with
            // RecordsAdded 3 returns true, while Insert with RecordsAdded 3 returns false.
            if (UploadConfirmationModel.QueryType.Equals(QueryType.Delete)
                || UploadConfirmationModel.QueryType.Equals(QueryType.Update))
            {
                if (UploadConfirmationModel.RecordsAdded > 0)
                    isDisable = true;
            }
            return isDisable;
        }

        /// <summary>
        /// Clicking upload button event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_UploadClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The busy cursor stays until the host calls UploadTransactionUpdated. This handler
            // has no try block, so a failing cast or InsertQuery call goes to the caller.
            this.Cursor = Cursors.AppStarting;
            // Counters and the returned field are cleared first, so the numbers from an earlier
            // run never mix with this one.
            UploadConfirmationModel.ResetUploadStatistics();
            ((AtlasUserControlBaseDesign)_host).InsertQuery();
        }

        /// <summary>
        /// Clicking save button event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_SaveClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Dont upload data just trigger save user action
                this.Cursor = Cursors.AppStarting;
                // The host must be both an AtlasUserControlBaseDesign and an IUploadSaveTemplate.
                // If either cast fails, the exception is caught below.
                Query qy = ((AtlasUserControlBaseDesign)_host).BuildQuery();
                ((IUploadSaveTemplate)_host).SaveInDocumentTemplate(qy);
                // Reuses the returned-field slot of the model to show the save confirmation.
                _uploadConfirmationModel.ReturnField = STR_TEMPLATE_SAVED;
               
            }
            catch(Exception ex)
            {
                AtlasEventLog.Write(ex);
                // Every failure is logged and then shown to the user, so nothing propagates out of
                // the click handler.
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Error);
            }
           finally
            {
                // Runs on success and on failure alike, so the busy cursor never outlives the save
                // attempt.
                this.Cursor = Cursors.Arrow;
            }
        }
    }
}
