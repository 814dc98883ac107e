/*
 * Dialog that edits a report query's presentation and refresh settings. The query constructor
 * copies string attributes into the controls and fills in defaults for missing entries.
 * ApplyChanges writes the controls back into the same attribute dictionary and renames the
 * report's tree node. Captions come from a label table fetched once in the static constructor and
 * applied by UpdateLabels, which also fills the insert-method list whose positions are cast to and
 * from ReportInsertType. Apply keeps the dialog open, OK applies and then closes, and Close does
 * not apply.
 */
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    #region Using 
    

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using CyriRen.Atlas40.AtlasCommon;
    using CyriRen.Atlas40.AtlasCommon.Type;
    using CyriRen.Atlas40.UserControlsWPF.Common;
    using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

    #endregion

    /// <summary>
    /// Interaction logic for ReportProperties.xaml
    /// </summary>
    public partial class ReportProperties : frmBase
    {
        /// <summary>
        /// Set only by the query constructor; ApplyChanges updates the query's attributes and the
        /// node's header text.
        /// </summary>
        private readonly ReportTreeViewItem _reportTitleNode;
        private readonly Query _query;

        /// <summary>
        /// Static, so every dialog shares one instance's method list and labels.
        /// </summary>
        private static ReportInsertMethods _reportInsertMethods = new ReportInsertMethods();

        #region static label assignments
        
        private static string STR_FORMATTING_ID = "@LBL219";
        private static string STR_TITLE_ID = "@LBL131";
        private static string STR_INCLUDE_IN_REPORT_ID = "@LBL159";
        private static string STR_REFRESH_ID = "@LBL371";
        private static string STR_AUTO_REFRESH_ID = "@LBL378";
        private static string STR_SHOW_ALL_RECORDS_ID = "@LBL297";
        private static string STR_SHOW_ZERO_LINES_ID = @"@LBL34";
        private static string STR_OPEN_DOCUMENT_ID = "@LBL386";
        private static string STR_INCLUDE_COLUMN_HEADING_ID = "@LBL392";
        private static string STR_REPORT_HEADING_ID = "@LBL293";
        private static string str_NUM_RECORDS_ID = @"@LBL2";
        private static string STR_HEADING_STYLE_ID = @"@LBL293";
        private static string STR_OK_ID = "@LBL37";
        private static string STR_CROSS_COMPANY_ID = "@LBL254";
        private static string STR_CROSS_COMPANY_HEADER_ID = "@LBL393";
        /// <summary>
        /// Maps a label id to its caption; the static constructor builds it once per process and
        /// UpdateLabels reads it.
        /// </summary>
        private static Dictionary<string, string> _controlLabels;
        #endregion
     
        /// <summary>
        /// Requests every id in one batch, including the insert-method labels, so UpdateLabels can
        /// index _controlLabels directly. STR_REPORT_HEADING_ID and STR_HEADING_STYLE_ID share one
        /// id, so those two controls get the same caption.
        /// </summary>
        static ReportProperties()
        {
            var list = new List<string>();
            list.AddRange(new [] { STR_FORMATTING_ID, STR_TITLE_ID,STR_INCLUDE_IN_REPORT_ID,STR_REFRESH_ID, STR_AUTO_REFRESH_ID, STR_SHOW_ALL_RECORDS_ID, STR_SHOW_ZERO_LINES_ID, STR_OPEN_DOCUMENT_ID, STR_INCLUDE_COLUMN_HEADING_ID, STR_REPORT_HEADING_ID,str_NUM_RECORDS_ID,STR_HEADING_STYLE_ID,STR_OK_ID, STR_CROSS_COMPANY_ID, STR_CROSS_COMPANY_HEADER_ID });
            list.AddRange(_reportInsertMethods.LabelsGet());//get list of labels
            _controlLabels = AtlasLabelResource.GetLabels(list);
        }

        public ReportProperties()
        {
            InitializeComponent();
            UpdateLabels();
        }
    
        public string GetReportLabel(QueryType queryType)
        {
            return ClientHelper.GetQueryTypeLabel(queryType);
        }

        /// <summary>
        /// Each call appends the method labels to lstInsertMethod again rather than replacing them.
        /// The query constructor calls it once, giving one entry per method in Methods order, and
        /// the index casts treat that position as the ReportInsertType value.
        /// </summary>
        public void UpdateLabels()
        {
            chkFormat.Content = _controlLabels[STR_FORMATTING_ID];
            Title = _controlLabels[STR_TITLE_ID];
            lblIncludeInReport.Content = _controlLabels[STR_INCLUDE_IN_REPORT_ID];
            chkRefresh.Content = _controlLabels[STR_REFRESH_ID];
            chkAutoRefresh.Content = _controlLabels[STR_AUTO_REFRESH_ID];
            chkShowAllRecords.Content = _controlLabels[STR_SHOW_ALL_RECORDS_ID];
            chkOpenDocument.Content = _controlLabels[STR_OPEN_DOCUMENT_ID];
            chkIncludeColumnHeadings.Content = _controlLabels[STR_INCLUDE_COLUMN_HEADING_ID];
            chkReportHeading.Content = _controlLabels[STR_REPORT_HEADING_ID];
            lblNumRecords.Content = _controlLabels[str_NUM_RECORDS_ID];
            lblReportingHeadingStyle.Content = _controlLabels[STR_HEADING_STYLE_ID];
            btnOk.Content = _controlLabels[STR_OK_ID];
            txtCompanyHeader.Text = _controlLabels[STR_CROSS_COMPANY_HEADER_ID];
            chkConsolidateCompany.Content = _controlLabels[STR_CROSS_COMPANY_ID];

            _reportInsertMethods.LabelsUpdate(_controlLabels);
            foreach (var method in _reportInsertMethods.Methods)
            {
                lstInsertMethod.Items.Add(method.Label);
            }
        }

        public ReportProperties(Query query, ReportTreeViewItem reportTitleNode, AtlasUserControlBase host)
            : base (host)
        {
            InitializeComponent();
            Location();

            _reportTitleNode = reportTitleNode;
            _query = query;

            // ReportTitle is read without a presence check, whereas ShowReportTitle below falls
            // back to true when it is absent.
            txtReportHeading.Text = _query.Attributes[AtlasQueryAttributeName.ReportTitle];

            string str;
            if (_query.Attributes.TryGetValue(AtlasQueryAttributeName.ShowReportTitle, out str))
            {
                chkReportHeading.IsChecked = bool.Parse(str);
            }
            else
            {
                chkReportHeading.IsChecked = true;
            }

            // Booleans are stored as strings. bool.Parse accepts "True" or "False" in any case and
            // throws on anything else.
            chkIncludeColumnHeadings.IsChecked = bool.Parse(_query.Attributes[AtlasQueryAttributeName.ColumnHeadings]);
            // The check box shows the inverse of SuppressFormatting: a stored "False" means
            // formatting is on, so the box is checked.
            chkFormat.IsChecked = !bool.Parse(_query.Attributes[AtlasQueryAttributeName.SuppressFormatting]);

            // A null or absent MaxResults means no limit. For example, "500" unchecks Show all
            // records and puts 500 in the limit field.
            if (_query.Attributes.ContainsKey(AtlasQueryAttributeName.MaxResults) && _query.Attributes[AtlasQueryAttributeName.MaxResults] != null)
            {
                chkShowAllRecords.IsChecked = false;
                SetRecordLimit(int.Parse(_query.Attributes[AtlasQueryAttributeName.MaxResults]));
            }
            else
            {
                chkShowAllRecords.IsChecked = true;
            }

            UpdateLabels();

            // Uses the stored enum value directly as a list position, which relies on UpdateLabels
            // having just filled lstInsertMethod.
            lstInsertMethod.SelectedIndex = (int)query.ReportInsertMethod;
            // The insert method can be changed only when the host application is Excel; elsewhere
            // the stored value is shown but locked.
            lblInsertMethod.IsEnabled = lstInsertMethod.IsEnabled = host.AddInState.HostAppType.Equals(HostAppType.Excel);

            string link = host.QueryType.ToString();
            lblReportOptions.Content = AtlasUserControlHelper.ImageText(link, GetReportLabel(host.QueryType));


            // Both refresh options default to true when their attribute is missing.
            bool autoRefresh = true;
            string autoRefreshStr;
            if (_query.Attributes.TryGetValue(AtlasQueryAttributeName.RefreshAutomatically, out autoRefreshStr))
            {
                autoRefresh = bool.Parse(autoRefreshStr);
            }
            chkAutoRefresh.IsChecked = autoRefresh;

            bool openDoc = true;
            string openDocStr;
            if (_query.Attributes.TryGetValue(AtlasQueryAttributeName.RefreshWithOpenDocument, out openDocStr))
            {
                openDoc = bool.Parse(openDocStr);
            }
            chkOpenDocument.IsChecked = openDoc;

            // The master Refresh box is cleared only when both options are off. This matches
            // ApplyChanges, which stores False for both whenever Refresh is unchecked.
            if (!autoRefresh && !openDoc)
                chkRefresh.IsChecked = false;

            lstReportHeadingStyle.ItemsSource = MainWindow.AddInState.Styles;
            // Clears the selection first; if the stored style is empty or not among the styles,
            // the list stays unselected.
            lstReportHeadingStyle.SelectedIndex = -1;
            string styleValue;
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitleStyle, out styleValue) && !string.IsNullOrEmpty(styleValue))
            {
                lstReportHeadingStyle.SelectedItem = styleValue;
            }
  
            // Cross-company consolidation is switched off and locked on the PROGRESS platform.
            if (MainWindow.Client.GetDataPlatform(query.DataConnection.Name) == DataPlatform.PROGRESS)
            {
                txtCompanyHeader.IsEnabled = false;
                chkConsolidateCompany.IsEnabled = false;
                chkConsolidateCompany.IsChecked = false;
            }
            else
            {
                txtCompanyHeader.IsEnabled = true;
                chkConsolidateCompany.IsEnabled = true;
                string value;
                // A missing or unparsable value is written back as True immediately, so the query
                // changes here even if the dialog is closed without applying.
                if (_query.Attributes.TryGetValue(AtlasQueryAttributeName.BroadcastMultiCompany, out value))
                {
                    bool i;
                    if (bool.TryParse(value, out i))
                    {
                        chkConsolidateCompany.IsChecked = i;
                    }
                    else
                    {
                        _query.Attributes[AtlasQueryAttributeName.BroadcastMultiCompany] = bool.TrueString;
                        chkConsolidateCompany.IsChecked = true;
                    }
                }
                else
                {
                    _query.Attributes[AtlasQueryAttributeName.BroadcastMultiCompany] = bool.TrueString;
                    chkConsolidateCompany.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// txtRecordLimit can still be null if this runs during InitializeComponent. The limit
        /// field is editable only while Show all records is unchecked.
        /// </summary>
        void chkApplyRecordLimit_Checked(object sender, RoutedEventArgs e)
        {
            if (txtRecordLimit != null)
            {
                if (chkShowAllRecords.IsChecked.Value == false)                
                    txtRecordLimit.IsEnabled = true;   
                else
                    txtRecordLimit.IsEnabled = false;
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
            Close();
        }

        /// <summary>
        /// Writes the controls back into _query.Attributes in the same string form the constructor
        /// parses.
        /// </summary>
        private void ApplyChanges()
        {
            _query.Attributes[AtlasQueryAttributeName.ShowReportTitle] = chkReportHeading.IsChecked.Value.ToString();
            _query.Attributes[AtlasQueryAttributeName.ReportTitle] = txtReportHeading.Text;
            _query.Attributes[AtlasQueryAttributeName.ColumnHeadings] = chkIncludeColumnHeadings.IsChecked.ToString();
            _query.Attributes[AtlasQueryAttributeName.SuppressFormatting] = (!chkFormat.IsChecked).ToString();

            // Sub-options are kept only under the master box: with Refresh unchecked both become
            // "False" whatever their own boxes show, and with it checked a checked Auto refresh
            // gives "True".
            _query.Attributes[AtlasQueryAttributeName.RefreshAutomatically] = (chkRefresh.IsChecked.Value ? chkAutoRefresh.IsChecked.Value : false).ToString();
            _query.Attributes[AtlasQueryAttributeName.RefreshWithOpenDocument] = (chkRefresh.IsChecked.Value ? chkOpenDocument.IsChecked.Value : false).ToString();
            if (chkShowAllRecords.IsChecked.Value == false)
            {
                _query.Attributes[AtlasQueryAttributeName.MaxResults] = GetRecordLimit().ToString();
            }
            else
            {
                // null marks show-all, which the constructor reads back as no limit.
                _query.Attributes[AtlasQueryAttributeName.MaxResults] = null;
            }
            // Renames the report's node in the tree to the new heading text.
            AtlasUserControlHelper.ExtractHeaderTextBlock(_reportTitleNode).Text = this.txtReportHeading.Text;

            string styleValue = lstReportHeadingStyle.SelectedItem as string;
            // With no style selected, the previously stored style is left in place rather than
            // cleared.
            if (!string.IsNullOrEmpty(styleValue))
                _query.Attributes[AtlasQueryAttributeName.ReportTitleStyle] = styleValue;

            // No selection falls back to Update; otherwise the position is cast straight to
            // ReportInsertType.
            if (lstInsertMethod.SelectedIndex.Equals(-1))
            {
                _query.ReportInsertMethod = ReportInsertType.Update;
            }
            else
            {
                _query.ReportInsertMethod = (ReportInsertType)lstInsertMethod.SelectedIndex;
            }

            if (MainWindow.Client.GetDataPlatform(_query.DataConnection.Name) == DataPlatform.PROGRESS)
            {
                // On PROGRESS the consolidation attribute is removed instead of being stored as
                // False.
                _query.Attributes.Remove(AtlasQueryAttributeName.BroadcastMultiCompany);
            }
            else
            {
                _query.Attributes[AtlasQueryAttributeName.BroadcastMultiCompany] = chkConsolidateCompany.IsChecked.ToString();
            }
        }

        /// <summary>
        /// Unparsable text yields 0, for example an empty box or a value too large for int such as
        /// "99999999999".
        /// </summary>
        private int GetRecordLimit()
        {
            int i = 0;
            int.TryParse(txtRecordLimit.Text, out i);
            return i;
        }

        private void SetRecordLimit(int limit)
        {
            txtRecordLimit.Text = limit.ToString();
        }

        /// <summary>
        /// Blocks the whole input chunk if any character is not a decimal digit. For example, "12"
        /// passes, but "1a" is rejected entirely, so none of it reaches the box.
        /// </summary>
        void txtRecordLimit_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {   
            bool isValid = true;
            string getText = e.Text;
            char typedChar;
            for(int i = 0; i < getText.Length; i++)
            {
                typedChar = getText[i];
                if (!Char.IsDigit(typedChar))
                {
                    isValid = false;
                    break;
                }
            }
            e.Handled = !isValid;
            base.OnPreviewTextInput(e);
        }   
    }
}
