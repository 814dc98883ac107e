/*
 * Shows a modal dialog that makes the user resolve a clash between an incoming upload template and
 * a template with the same title already in the document, and returns the chosen resolution. Show
 * builds the dialog, which loads both templates into side-by-side trees, waits until it closes and
 * then reads Result. Each button handler sets Result before it closes the window, and
 * Window_Closing cancels any close while Result is unset, which is what lets Show read
 * Result.Value. BatchUILabels supplies the dialog's text, and its defaults are replaced with
 * looked-up labels once per process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace BatchInsertDuplicate
{
    /// <summary>
    /// The *_ID fields are label resource keys. The plain fields start as English defaults, and the
    /// static constructor overwrites them with the looked-up text.
    /// </summary>
    public static class BatchUILabels
    {
        public static string STR_ALREADY_EXISTS_ID = "@LBL377";
        public static string STR_RENAME_ID = "@LBL127";
        public static string STR_REPLACE_ID = "@LBL29";
        public static string STR_REPLACE_NEW_ID = "@LBL240";
        public static string STR_REPLACE_OLD_ID = "@LBL343";
        public static string STR_INSPECT_ID = "@LBL30";
        public static string STR_TITLE_ID = "@LBL155";
        public static string STR_ACTION_NEEDED_ID = "@LBL284";

        public static string STR_ALREADY_EXISTS = "The template already exists in the document.";
        public static string STR_RENAME = "Rename";
        public static string STR_REPLACE = "Replace";
        public static string STR_REPLACE_NEW = "Use New";
        public static string STR_REPLACE_OLD = "Use Old";
        public static string STR_INSPECT = "Inspect";
        public static string STR_TITLE = "Resolve Duplicate";
        public static string STR_ACTION_NEEDED = "Select an action to continue";

        /// <summary>
        /// Runs once, before any member is first used. If a key is missing from the returned
        /// dictionary, the indexer throws, type initialization fails, and the class cannot be used.
        /// </summary>
        static BatchUILabels()
        {
            var labels = new List<string>
                         {
                             STR_ALREADY_EXISTS_ID,
                             STR_RENAME_ID,
                             STR_REPLACE_ID,
                             STR_REPLACE_NEW_ID,
                             STR_REPLACE_OLD_ID,
                             STR_INSPECT_ID,
                             STR_TITLE_ID,
                             STR_ACTION_NEEDED_ID,
                         };

            var resources = AtlasLabelResource.GetLabels(labels);

            STR_ALREADY_EXISTS = resources[STR_ALREADY_EXISTS_ID];
            STR_RENAME = resources[STR_RENAME_ID];
            STR_REPLACE = resources[STR_REPLACE_ID];
            STR_REPLACE_NEW = resources[STR_REPLACE_NEW_ID];
            STR_REPLACE_OLD = resources[STR_REPLACE_OLD_ID];
            STR_INSPECT = resources[STR_INSPECT_ID];
            STR_TITLE = resources[STR_TITLE_ID];
            STR_ACTION_NEEDED = resources[STR_ACTION_NEEDED_ID];
        }
    }

    /// <summary>
    /// Interaction logic for ResolveDuplicateDialog.xaml
    /// </summary>
    public partial class ResolveDuplicateDialog
    {
        /// <summary>
        /// The incoming template; Rename writes the user's chosen title into its ReportTitle.
        /// </summary>
        private readonly Query _template;
        private readonly Query _oldTemplate;
        private readonly IBatchAddIn _addin;
        /// <summary>
        /// Laid-out height captured at load; it is restored whenever the inspect expander
        /// collapses.
        /// </summary>
        private double _initialHeight;
        /// <summary>
        /// Last height seen while the expander was open. It stays 0 until then, and
        /// Event_ExpanderChanged treats 0 as "keep the current height".
        /// </summary>
        private double _lastHeight;

        public ResolveDuplicateDialog(UploadTask template, Query oldTemplate, IBatchAddIn addin)
        {
            _template = template.Template;
            _oldTemplate = oldTemplate;
            _addin = addin;

            this.InitializeComponent();

            // Prefills the rename box with the clashing title, so the user edits it rather than
            // starting empty.
            txtRename.Text = template.Template.ReportTitle;

            var tempPreview = new UploadTemplatePropertiesPreview(ClientService.Client(true));
            // trvOld shows the template already in the document and trvNew shows the incoming one,
            // for side-by-side inspection.
            tempPreview.PopulateTree(trvOld, _oldTemplate, ClientService.Client(true));
            tempPreview.PopulateTree(trvNew, _template, ClientService.Client(true));
        }

        public static ResolveDuplicateTemplateMethod Show(UploadTask template, Query oldTemplate, IBatchAddIn addin)
        {
            var dialog = new ResolveDuplicateDialog(template, oldTemplate, addin);
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dialog.ShowDialog();
            // Result.Value throws if Result is null. Window_Closing blocks every close until a
            // handler has set it.
            return dialog.Result.Value;
        }

        private void Event_Rename(object sender, RoutedEventArgs e)
        {
            try
            {
                var title = txtRename.Text;
                // A non-null template means the title is taken, and the dialog stays open. For
                // example, leaving the prefilled title unchanged finds the clashing template
                // again.
                var template = _addin.GetTemplateInDocument(title);

                if (template != null)
                {
                    MessageBox.Show(BatchUILabels.STR_ALREADY_EXISTS, BatchUILabels.STR_TITLE,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    _template.ReportTitle = title;

                    // Result must be set before Close, or Window_Closing cancels the close.
                    Result = ResolveDuplicateTemplateMethod.Rename;
                    this.Close();
                }
            }
            catch(Exception ex)
            {
                // If the lookup fails, the error is logged and shown, Result is not set, and the
                // dialog stays open for another try.
                AtlasEventLog.Write("Failed to rename batch upload template", ex);
                MessageBox.Show(string.Format("Failed to rename: {0}", ex.Message), BatchUILabels.STR_TITLE,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        public ResolveDuplicateTemplateMethod? Result { get; private set; }

        private void Event_ReplaceWithOld(object sender, RoutedEventArgs e)
        {
            // Keeping the existing template is reported as DoNotCopy.
            Result = ResolveDuplicateTemplateMethod.DoNotCopy;
            this.Close();
        }

        private void Event_ReplaceWithNew(object sender, RoutedEventArgs e)
        {
            Result = ResolveDuplicateTemplateMethod.Replace;
            this.Close();
        }

        /// <summary>
        /// Also covers the title-bar close button: if no action has been chosen, the user is told
        /// to pick one and the close is cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!Result.HasValue)
            {
                MessageBox.Show(BatchUILabels.STR_ACTION_NEEDED, BatchUILabels.STR_TITLE, 
                    MessageBoxButton.OK, MessageBoxImage.Information);
                e.Cancel = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Records the height at load so Event_ExpanderChanged can restore it on collapse.
            _initialHeight = this.ActualHeight;
        }

        /// <summary>
        /// Collapsing snaps back to the load-time height and locks resizing. Expanding restores the
        /// last expanded height, if there is one, and allows resizing. For example: open the
        /// expander, drag the window to 600, collapse it (height returns to the initial value),
        /// reopen it, and the height is 600 again.
        /// </summary>
        private void Event_ExpanderChanged(object sender, RoutedEventArgs e)
        {
            if (!expInspect.IsExpanded)
            {
                this.Height = _initialHeight;
                this.ResizeMode = ResizeMode.NoResize;
            }
            else
            {
                if (_lastHeight > 0)
                {
                    this.Height = _lastHeight;
                }
                this.ResizeMode = ResizeMode.CanResize;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Records sizes only while expanded, so the resize back to _initialHeight on collapse
            // does not overwrite _lastHeight.
            if(expInspect.IsExpanded)
            {
                _lastHeight = e.NewSize.Height;
            }
        }

    }
}
