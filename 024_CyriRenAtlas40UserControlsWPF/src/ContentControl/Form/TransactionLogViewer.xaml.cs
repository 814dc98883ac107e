/*
 * Shows the outcome of a batch of transactions: the summed inserted, deleted and updated counts,
 * plus warning and error grids built from each log's messages. The data constructor walks logList
 * and dataList side by side, turning every message group into a parent row with its messages as
 * child rows, and binds the two resulting lists to the grids. The same two lists then feed the
 * Excel export and the clipboard copy, which flattens them through LogToString into tab-indented
 * text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using CyriRen.Atlas40.UserControlsWPF.Common;
using Infragistics.Windows.DataPresenter.ExcelExporter;
using Microsoft.Win32;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for TransactionLogViewer.xaml
    /// </summary>
    public partial class TransactionLogViewer
    {
        /// <summary>
        /// Parent rows for warnings; each Item holds a display text and its own child list of
        /// message rows. Only the data constructor sets these lists.
        /// </summary>
        private readonly AtlasBindingList<Item> _warnings;
        private readonly AtlasBindingList<Item> _errors;

        #region Constructor

        public TransactionLogViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// dataList is read by the same index as logList, so it must hold at least as many entries
        /// as logList.
        /// </summary>
        public TransactionLogViewer(List<TransactionLog> logList, List<QueryResult> dataList, bool isShowSummaryTab)
        {
            InitializeComponent();
            int recordsInserted = 0;
            int recordsDeleted = 0;
            int recordsUpdated = 0;

            // Totals over all logs: for example, two logs with 3 and 4 inserted records show 7.
            foreach (var newLog in logList)
            {
                recordsInserted = recordsInserted + newLog.InsertedRecords;
                recordsDeleted = recordsDeleted + newLog.DeletedRecords;
                recordsUpdated = recordsUpdated + newLog.UpdatedRecords;
            }
            recordsInsertedTextBlock.Text = recordsInserted.ToString();
            recordsDeletedTextBlock.Text = recordsDeleted.ToString();
            recordsUpdatedTextBlock.Text = recordsUpdated.ToString();

            _warnings = new AtlasBindingList<Item>();
            _errors = new AtlasBindingList<Item>();

            int i = 0;
            foreach(var log in logList)
            {
                // The QueryResult paired with this log, used to turn message keys into row text.
                var data = dataList[i];
                foreach (var kvp in log.WarningMessages)
                {
                    var item = new AtlasBindingList<Item>();

                    // A key in the range 0 to Count-1 is taken as a row position: the data is
                    // moved to that row and its string form becomes the parent text. Keys outside
                    // that range, such as -1, fall back to the group's message text.
                    if (kvp.Key >= 0 && kvp.Key < data.Count())
                    {
                        data.MoveTo(kvp.Key);
                        _warnings.Add(new Item(data.ToString(), item));
                    }
                    else
                    {
                        // The break keeps only the first message, prefixed with a line break; an
                        // empty group leaves the text empty.
                        var val = string.Empty;
                        foreach (var source in kvp.Value)
                        {
                            val = val + Environment.NewLine + source;
                            break;
                        }
                        _warnings.Add(new Item(val, item));
                    }

                    // Every message of the group, including the one used as fallback text, becomes
                    // a child row with no children of its own.
                    foreach (var value in kvp.Value)
                    {
                        item.Add(new Item(value, null));
                    }
                }

                // Error keys are taken as row positions in data, with the same range check as
                // for warnings.
                foreach (var kvp in log.ErrorMessages)
                {
                    var item = new AtlasBindingList<Item>();
                    if (kvp.Key >= 0 && kvp.Key < data.Count())
                    {
                        data.MoveTo(kvp.Key);
                        _errors.Add(new Item(data.ToString(), item));
                    }
                    else
                    {
                        var val = string.Empty;
                        foreach (var source in kvp.Value)
                        {
                            val = val + Environment.NewLine + source;
                            break;
                        }
                        _errors.Add(new Item(val, item));
                    }
                    foreach (var value in kvp.Value)
                    {
                        item.Add(new Item(value, null));
                    }
                }
                i++;
            }
            
            warningXamGrid.DataSource = _warnings;
            errorXamGrid.DataSource = _errors;

            // Later selections win, so the open tab is Summary when it is shown, otherwise Errors
            // if there are any, otherwise Warnings if there are any.
            if (_warnings.Count > 0)
                Warning.IsSelected = true;

            if (_errors.Count > 0)
                Error.IsSelected = true;

            if (!isShowSummaryTab)
            {
                Summary.Visibility = Visibility.Collapsed;
            }
            else
            {
                Summary.IsSelected = true;
            }
        }

        #endregion

        #region Event Handler

        private void Event_SaveExcel(object sender, RoutedEventArgs e)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog { Filter = "Microsoft Excel 2007 Workbook|*.xlsx" };
                var dialogResult = saveFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool; null or false means the user cancelled, so
                // nothing is written.
                if (dialogResult != null && ((bool)dialogResult))
                {
                    var exporter = new DataPresenterExcelExporter();
                    var exportOptions = new ExportOptions();
                    var filePath = saveFileDialog.FileName;
                    var workbook = new Infragistics.Documents.Excel.Workbook(Infragistics.Documents.Excel.WorkbookFormat.Excel2007);

                    // Only non-empty lists get a worksheet, and each sheet is exported from its
                    // grid rather than from the list.
                    if (_warnings.Count > 0)
                    {
                        var warningSheet = workbook.Worksheets.Add("Warnings");
                        exporter.Export(warningXamGrid, warningSheet, exportOptions);
                    }

                    if (_errors.Count > 0)
                    {
                        var errorSheet = workbook.Worksheets.Add("Errors");
                        exporter.Export(errorXamGrid, errorSheet, exportOptions);
                    }
                    workbook.Save(filePath);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog, export or save is shown to the user and written to
                // the event log, and is not passed on.
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                AtlasEventLog.Write("Save upload log exception", ex);
            }
        }

        private void Event_CopyLog(object sender, RoutedEventArgs e)
        {
            try
            {
                var log = string.Empty;
                // The text gives the warning count, the warning tree, a blank line, then the same
                // for errors. For example, it can read "Warnings: 1", then the row text, then a
                // tab-indented message line.
                log += string.Format("Warnings: {0}{1}", _warnings.Count, Environment.NewLine);
                log += LogToString(_warnings, 0);
                log += Environment.NewLine;
                log += string.Format("Errors: {0}{1}", _errors.Count, Environment.NewLine);
                log += LogToString(_errors, 0);
                // Clipboard failures are handled apart: they are logged, and the text is shown in
                // a small topmost modal window so it can still be copied by hand.
                try
                {
                    System.Windows.Clipboard.SetText(log);
                    MessageBox.Show(STR_COPY_TO_CLIPBOARD, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Copy upload log to clipboard exception", ex);
                    var textbox = new System.Windows.Controls.TextBox
                                      {
                                          AcceptsReturn = true,
                                          VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                                          HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                                          Text = log
                                      };
                    var window = new Window
                                     {
                                         Width = 320,
                                         Height = 240,
                                         Content = textbox,
                                         Topmost = true,
                                         Title = "CyriRen - Atlas 5.0",
                                         WindowStyle = WindowStyle.ToolWindow
                                     };
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                AtlasEventLog.Write("Copy upload log exception", ex);
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Writes one line per item with depth tab characters before it and recurses into child
        /// lists with depth plus one. Null items are skipped, and an empty list gives an empty
        /// string.
        /// </summary>
        private static string LogToString(System.Collections.Generic.IEnumerable<Item> item, int depth)
        {
            var str = string.Empty;
            foreach (var downloadItem in item)
            {
                if (downloadItem != null)
                {
                    str = str + new string('\t', depth) + downloadItem.Value;
                    str = str + Environment.NewLine;
                    if (downloadItem.Children != null && downloadItem.Children.Count > 0)
                    {
                        str = str + LogToString(downloadItem.Children, depth + 1);
                    }
                }
            }
            return str;
        }

        #endregion

        public static string STR_EXPORT_TRACE_LOG = AtlasLabelResource.GetLabel("@LBL269");
        public static string STR_COPY_TO_CLIPBOARD = AtlasLabelResource.GetLabel("@LBL200");
    }
}
