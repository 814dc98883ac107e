/*
 * A dialog for editing an upload template's title, instructions and bypass-validation flag. For
 * journal uploads it also edits a return field, the cell that receives it, and the success and
 * failure method calls. The static constructor looks up the label text once for all instances. The
 * instance constructor copies values from a wrapper model into notifying properties, and bindings
 * resolve against the dialog itself. Edits stay on the dialog until the OK handler writes them
 * back to the model and closes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for UploadTitleDesignerProperties.xaml
    /// </summary>
    public partial class UploadTitleDesignerProperties : frmBase, INotifyPropertyChanged
    {
        #region String, to change if language changes

        /// <summary>
        /// Label ids sent to AtlasLabelResource in the static constructor; the text for each one
        /// goes into the matching public field below.
        /// </summary>
        private static string STR_FORM_TITLE_ID = "@LBL62";
        private static string STR_TYPE_ID = "@LBL185";
        private static string STR_TABLE_ID = "@LBL92";
        private static string STR_TITLE_ID = "@LBL177";
        private static string STR_INSTRUCTIONS_ID = "@LBL369";
        private static string STR_RETURNFIELD_ID = "@LBL348";
        private static string STR_BYPASS_VALIDATION_ID = "@LBL189";
        private static string STR_DISABLE_MESSAGE_ID = "@LBL334";
        private static string STR_OK_ID = "@LBL38";
        private static string STR_INSERT_INTO_ID = "@LBL216";
        private static string STR_JOBSELECTION_ID = "@LBL401";
        private static string STR_SUCCESS_ID = "@LBL290";
        private static string STR_FAILURE_ID = "@LBL327";

        /// <summary>
        /// Text for each label, filled once by the static constructor and shared by every instance;
        /// STR_INSERT_INTO is also passed to the reference-edit prompt.
        /// </summary>
        public static string STR_FORM_TITLE;
        public static string STR_TYPE;
        public static string STR_TABLE;
        public static string STR_TITLE;
        public static string STR_INSTRUCTIONS;
        public static string STR_RETURNFIELD;
        public static string STR_BYPASS_VALIDATION;
        public static string STR_DISABLE_MESSAGE;
        public static string STR_OK;
        public static string STR_INSERT_INTO;
        public static string STR_JOBSELECTION;
        public static string STR_SUCCESS;
        public static string STR_FAILURE;

        #endregion


        /// <summary>
        /// Runs once before the type is first used. Every id must come back in the dictionary: a
        /// missing key makes the indexer throw KeyNotFoundException, and the type then fails to
        /// initialize.
        /// </summary>
        static UploadTitleDesignerProperties()
        {

            // Request retrieval of labels
            Dictionary<string, string> seenLabels = AtlasLabelResource.GetLabels(new List<string>()
                                  {
                                      STR_FORM_TITLE_ID,
                                      STR_TYPE_ID,
                                      STR_TABLE_ID,
                                      STR_TITLE_ID,
                                      STR_INSTRUCTIONS_ID,
                                      STR_RETURNFIELD_ID,
                                      STR_BYPASS_VALIDATION_ID,
                                      STR_DISABLE_MESSAGE_ID,
                                      STR_OK_ID,
                                      STR_INSERT_INTO_ID,
                                      STR_JOBSELECTION_ID,
                                      STR_SUCCESS_ID,
                                      STR_FAILURE_ID
                                  });
            STR_FORM_TITLE = seenLabels[STR_FORM_TITLE_ID];
            STR_TYPE = seenLabels[STR_TYPE_ID];
            STR_TABLE = seenLabels[STR_TABLE_ID];
            STR_TITLE = seenLabels[STR_TITLE_ID];
            STR_INSTRUCTIONS = seenLabels[STR_INSTRUCTIONS_ID];
            STR_RETURNFIELD = seenLabels[STR_RETURNFIELD_ID];
            STR_BYPASS_VALIDATION = seenLabels[STR_BYPASS_VALIDATION_ID];
            STR_DISABLE_MESSAGE = seenLabels[STR_DISABLE_MESSAGE_ID];
            STR_OK = seenLabels[STR_OK_ID];
            STR_INSERT_INTO = seenLabels[STR_INSERT_INTO_ID];
            STR_JOBSELECTION = seenLabels[STR_JOBSELECTION_ID];
            STR_SUCCESS = seenLabels[STR_SUCCESS_ID];
            STR_FAILURE = seenLabels[STR_FAILURE_ID];

        }

        private bool _isJournal;

        /// <summary>
        /// Set once in the constructor from the model. Its change notification lets bound elements
        /// react to journal uploads.
        /// </summary>
        public bool IsJournal
        {
            get { return _isJournal; }
            set 
            { 
                _isJournal = value; 
                NotifyPropertyChanged("IsJournal");
            }
        }


        /// <summary>
        /// The wrapper over the upload design model; every read of the model and every write-back
        /// goes through it.
        /// </summary>
        private readonly UploadTitleDesignerPropertiesModel _model;

        public UploadTitleDesignerProperties(AtlasUserControlBase host, UploadDesignModelBase uploadModel) : base(host) 
        {
            // Must run first, because the lines below use named controls such as txtTitle and
            // lstReturnField.
            InitializeComponent();
            _model = new UploadTitleDesignerPropertiesModel(uploadModel);

            // Bindings resolve against this dialog's own properties, not against the model, so
            // edits do not reach the model until OK is clicked.
            this.DataContext = this;
            
            UploadTitle = _model.UploadTitle;
            UploadInstructions = _model.Instructions;
            IsBypassValidation = _model.IsBypassValidation;

            // Loaded for every upload type, but cmdOK_Click writes them back only for journal
            // uploads.
            SuccessMethodCall = _model.SuccessMethodCall;
            FailureMethodCall = _model.FailureMethodCall;

            txtTitle.Focus();
            Location();

            // The blank first entry lets the user choose no return field. Selecting it leaves a
            // string in SelectedItem, which the selection handler turns into a null ReturnField.
            lstReturnField.Items.Add("");

            IsJournal = _model.IsJournal;
            if (IsJournal)
            {
                var returnField = _model.ReturnField;
                List<UploadColumnNode> headerColumns = _model.GetHeaderColumns();
                // Selects the header column whose field key equals the stored return field. If
                // several columns match, the last one stays selected; an empty stored value
                // selects nothing.
                foreach (var item in headerColumns)
                {
                    lstReturnField.Items.Add(item);
                    if (!string.IsNullOrEmpty(returnField) && UploadDesignerUtility.GetFieldKeyFromColumn(item.Column).Equals(returnField))
                    {
                        lstReturnField.SelectedItem = item;
                    }
                }
                txtInsertInto.Text = _model.ReturnFieldLocation;
            }
        }

        public string UploadTitle
        {
            get { return _uploadTitle; }
            set
            {
                _uploadTitle = value;
                NotifyPropertyChanged("UploadTitle");
            }
        }

        public string UploadInstructions
        {
            get { return _uploadInstructions; }
            set
            {
                _uploadInstructions = value;
                NotifyPropertyChanged("UploadInstructions");
            }
        }

        public bool IsBypassValidation
        {
            get { return _isBypassValidation; }
            set
            {
                _isBypassValidation = value;
                NotifyPropertyChanged("IsBypassValidation");
            }
        }

        public string SuccessMethodCall
        {
            get { return _successMethodCall; }
            set
            {
                _successMethodCall = value;
                NotifyPropertyChanged("SuccessMethodCall");
            }
        }

        public string FailureMethodCall
        {
            get { return _failureMethodCall; }
            set
            {
                _failureMethodCall = value;
                NotifyPropertyChanged("FailureMethodCall");
            }
        }
        
        /// <summary>
        /// UploadType and TableName are read straight from the model on each get and never raise
        /// notifications.
        /// </summary>
        public string UploadType
        {
            get { return _model.UploadType; }
        }

        public string TableName
        {
            get { return _model.TableName; }
        }


        private string _returnField;
        /// <summary>
        /// Holds a field key, not a column. Each set also switches IsPostUploadMethodEnabled: a
        /// non-empty key enables it, while null or "" (the blank entry) disables it.
        /// </summary>
        public string ReturnField
        {
            get { return _returnField; }
            set 
            { 
                _returnField = value;
                NotifyPropertyChanged("ReturnField");

                IsPostUploadMethodEnabled = !string.IsNullOrEmpty(value);
            }
        }

        private string _uploadTitle;
        private string _uploadInstructions;
        private bool _isBypassValidation;
        private string _successMethodCall;
        private string _failureMethodCall;
        private bool _isPostUploadMethodEnabled;

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Does nothing when there are no subscribers. Callers pass the property name as a literal,
        /// so renaming a property means updating its string too.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Title, instructions and bypass flag are always written back. The journal-only fields are
        /// written only when the model is a journal, and a null ReturnField is copied as is,
        /// clearing any stored value. The dialog closes after the writes.
        /// </summary>
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            _model.UploadTitle = UploadTitle;
            _model.Instructions = UploadInstructions;
            _model.IsBypassValidation = IsBypassValidation;

            if (_model.IsJournal)
            {
                _model.ReturnFieldLocation = txtInsertInto.Text;
                _model.ReturnField = ReturnField;

                _model.SuccessMethodCall = SuccessMethodCall;
                _model.FailureMethodCall = FailureMethodCall;
            }

            Close();
        }

        /// <summary>
        /// A selected column sets ReturnField to its field key, but only for journal models. The
        /// blank entry or no selection sets it to null. Selecting a column on a non-journal model
        /// leaves ReturnField unchanged.
        /// </summary>
        private void lstReturnField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstReturnField.SelectedItem is UploadColumnNode)
            {
                if (_model.IsJournal)
                {
                    ReturnField = UploadDesignerUtility.GetFieldKeyFromColumn(((UploadColumnNode)lstReturnField.SelectedItem).Column);
                }
            }
            else
            {
                ReturnField = null;
            }
        }

        /// <summary>
        /// Asks the user for a cell reference through ReferenceHelper and returns focus to the
        /// dialog, whether the call succeeds or throws. An empty or null result keeps the current
        /// txtInsertInto text, and any exception is swallowed.
        /// </summary>
        private void Event_RefEdit(object sender, RoutedEventArgs e)
        {
            try
            {
                string cellref = ReferenceHelper.PerformReferenceEdit(MainWindow, "", STR_INSERT_INTO);
                this.Focus();

                if (!string.IsNullOrEmpty(cellref))
                {
                    txtInsertInto.Text = cellref;
                }

            }
            catch
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Driven by the ReturnField setter rather than set directly by the constructor or the OK
        /// handler.
        /// </summary>
        public bool IsPostUploadMethodEnabled
        {
            get { return _isPostUploadMethodEnabled; }
            set
            {
                _isPostUploadMethodEnabled = value;
                NotifyPropertyChanged("IsPostUploadMethodEnabled");
            }
        }
    }
}
