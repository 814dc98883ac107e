#pragma warning disable 1591

namespace BatchTaskDesigner {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shell;
    
    
    /// <summary>
    /// AtlasUserContentControlBatchTasksSelection
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class AtlasUserContentControlBatchTasksSelection : CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks.BatchContentPaneBase, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        public static string STR_NEW_BATCH_TASK_ID = "@LBL385";
        public static string STR_TASKS_ID = "@LBL237";
        public static string STR_REFRESH_ID = "@LBL133";
        public static string STR_IMPORT_ID = "@LBL11";
        public static string STR_EXPORT_ID = "@LBL113";
        public static string STR_INDOCUMENT_ID = "@LBL357";
        public static string STR_SAVEDTASKS_ID = "@LBL139";
        public static string STR_DELETE_ID = "@LBL61";
        public static string STR_RENAME_ID = "@LBL127";
        public static string STR_TITLE_ID = "@LBL93";
        public static string STR_EXPORT_FAILURE_MSG_ID = "@LBL318";
        public static string STR_REASON_ID = "@LBL298";
        public static string STR_ALREADY_EXISTS_ID = "@LBL326";
        public static string STR_CONTINUE_ID = "@LBL210";
        public static string STR_RENAME_FAILURE_ID = "@LBL400";
        public static string STR_IMPORT_FAILED_ID = "@LBL356";
        public static string STR_TYPE_NOT_SUPPORTED_ID = "@LBL272";
        public static string STR_PROPERTIES_ID = "@LBL62";
        
        public static string STR_NEW_BATCH_TASK = "New batch task";

        public static string STR_TASKS = "Tasks";

        public static string STR_REFRESH = "Refresh";

        public static string STR_IMPORT = "Import";

        public static string STR_EXPORT = "Export";

        public static string STR_INDOCUMENT = "In-document tasks";

        public static string STR_SAVEDTASKS = "Saved tasks";

        public static string STR_DELETE = "Delete";

        public static string STR_RENAME = "Rename";

        public static string STR_TITLE = "Batch Task";
        
        public static string STR_PROPERTIES = "Properties";

        public static string STR_BATCH_EXTENSION_FILTER = "Atlas 4.0 Batch Task|*.Atlas4Batch";

        public static string STR_INVALID_BATCH = "Imported file \'{0}\' is not a batch task";

        public static string STR_EXPORT_FAILURE = "{0}{1}{1}{2}{1}{3}";

        public static string STR_RENAME_FAILURE = "\'{0}\' is an invalid batch title.";

        public static string STR_RENAME_ALREADY_EXISTS = "{0}{1}{2}";

        public static string STR_RENAME_SAVEDTASKS_FAILURE = "Failed to rename the saved batch task:\r\n\tOld name: \'{0}\'\r\n\tNew name: \'{1}\'\r\nReason:\r\n{2}";
        
        static AtlasUserContentControlBatchTasksSelection ()
        {
            System.Collections.Generic.Dictionary<string, string> labels = CyriRen.Atlas40.UserControlsWPF.AtlasLabelResource.GetLabels( new System.Collections.Generic.List<string>() { STR_NEW_BATCH_TASK_ID, STR_TASKS_ID, STR_REFRESH_ID, STR_IMPORT_ID, STR_EXPORT_ID, STR_INDOCUMENT_ID, STR_SAVEDTASKS_ID, STR_DELETE_ID, STR_RENAME_ID, STR_TITLE_ID, STR_EXPORT_FAILURE_MSG_ID, STR_REASON_ID, STR_ALREADY_EXISTS_ID, STR_CONTINUE_ID, STR_RENAME_FAILURE_ID, STR_IMPORT_FAILED_ID, STR_TYPE_NOT_SUPPORTED_ID, STR_PROPERTIES_ID});
            
            STR_NEW_BATCH_TASK = labels[ STR_NEW_BATCH_TASK_ID];
            STR_TASKS = labels[STR_TASKS_ID];
            STR_REFRESH = labels[STR_REFRESH_ID];
            STR_IMPORT = labels[STR_IMPORT_ID];
            STR_EXPORT = labels[STR_EXPORT_ID];
            STR_INDOCUMENT = labels[STR_INDOCUMENT_ID];
            STR_SAVEDTASKS = labels[STR_SAVEDTASKS_ID];
            STR_DELETE = labels[STR_DELETE_ID];
            STR_RENAME = labels[STR_RENAME_ID];
            STR_TITLE = labels[STR_TITLE_ID];
            STR_EXPORT_FAILURE = string.Format("{0}{1}{1}{2}{1}{{0}}", labels[STR_EXPORT_FAILURE_MSG_ID], System.Environment.NewLine, labels[STR_REASON_ID]);
            STR_RENAME_ALREADY_EXISTS = string.Format("{0}{1}{2}", labels[STR_ALREADY_EXISTS_ID], System.Environment.NewLine, labels [STR_CONTINUE_ID]).Replace("%1", "\'{0}\'");
            STR_RENAME_FAILURE = labels[STR_RENAME_FAILURE_ID].Replace("%1", "{0}");
            STR_INVALID_BATCH = labels[STR_IMPORT_FAILED_ID].Replace("%1", labels[STR_TYPE_NOT_SUPPORTED_ID]);
            STR_RENAME_SAVEDTASKS_FAILURE = string.Format("{0}{1}{1}{2}{1}{{1}}", STR_RENAME_FAILURE, System.Environment.NewLine, labels[STR_REASON_ID]);
            STR_PROPERTIES = labels[STR_PROPERTIES_ID];
        }

        private readonly BatchTaskSelectionViewModel _taskSelectionViewModel;

        internal System.Windows.Controls.TreeView trvTasks;

        internal System.Windows.Controls.TreeViewItem tviNewTask;

        internal System.Windows.Controls.TreeViewItem tviInDocument;

        internal System.Windows.Controls.TreeViewItem tviSavedTasks;

        private bool _contentLoaded;

        /// <summary>
        /// Construct this page
        /// </summary>
        /// <param name="addIn">batch add in</param>
        /// <param name="viewSettings">the view settings</param>
        /// <param name="navigationPane">the navigation pane.</param>
        public AtlasUserContentControlBatchTasksSelection(CyriRen.Atlas40.AtlasCommonClient.BatchUpload.IBatchAddIn addIn, BatchTaskSelectionViewSettings viewSettings, CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks.IBatchControlPane navigationPane)
            : base(addIn, navigationPane)
        {
            this.InitializeComponent();
            this._host = (CyriRen.Atlas40.UserControlsWPF.AtlasUserControlBase)navigationPane;
            this._taskSelectionViewModel = new BatchTaskSelectionViewModel(addIn, this._host.Client, viewSettings, this);
            this.DataContext = this.TaskSelectionViewModel;

            this.tviNewTask.DataContext = this.TaskSelectionViewModel.NewNodeViewModel;

            this.tviInDocument.ItemsSource = this.TaskSelectionViewModel.BatchTasks;
            this.tviSavedTasks.ItemsSource = this.TaskSelectionViewModel.SavedBatchTasks;

            this.TaskSelectionViewModel.LoadBatchTasks();
        }

        /// <summary>
        /// Gets the task selection view model.
        /// </summary>
        /// <value>The task selection view model.</value>
        public BatchTaskSelectionViewModel TaskSelectionViewModel
        {
            get
            {
                return this._taskSelectionViewModel;
            }
        }
        
        /// <summary>
        /// When a check event on check box has been fired.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arg.</param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var b = BindingOperations.GetBindingExpression((CheckBox)sender, global::System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
            if (b != null)
            {
                b.UpdateTarget();
            }
        }

        /// <summary>
        /// Specify the tasks has been updated.
        /// </summary>
        /// <param name="task">The task that has been updated.</param>
        public override void BatchTaskUpdated(CyriRen.Atlas40.AtlasCommonClient.BatchUpload.BatchTask task)
        {

        }

        /// <summary>
        /// Callback when pane selection changed
        /// </summary>
        public override void OnPaneSelectionChanged(object content)
        {
            this.TaskSelectionViewModel.OnPaneSelectionChanged(content);
        }

        /// <summary>
        /// Called when an item in the batch task should be updated.
        /// </summary>
        /// <param name="task">The batch task.</param>
        public override void UpdateBatchTask(CyriRen.Atlas40.AtlasCommonClient.BatchUpload.BatchTask task)
        {
            this.TaskSelectionViewModel.OnUpdateBatchTask(task);
        }

        /// <summary>
        /// Rename a in document batch task.
        /// </summary>
        /// <param name="batchTaskViewModel">the batch task view model</param>
        /// <param name="newName">the new name</param>
        /// <param name="addIn">the batch add in</param>
        private void RenameInDocumentBatchTask(BatchTaskViewModel batchTaskViewModel, string newName, CyriRen.Atlas40.AtlasCommonClient.BatchUpload.IBatchAddIn addIn)
        {
            if (!string.IsNullOrEmpty(newName) && batchTaskViewModel != null && addIn != null)
            {
                bool exists = this.TaskSelectionViewModel.IsBatchTaskInDocument(newName);

                bool cancel = false;
                if (exists)
                {
                    if (MessageBoxResult.No == MessageBox.Show(string.Format(STR_RENAME_ALREADY_EXISTS, newName), STR_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question))
                    {
                        cancel = true;
                    }
                }

                if (!cancel)
                {
                    this.TaskSelectionViewModel.RenameInDocumentBatchTask(batchTaskViewModel, newName);
                }
            }
        }

        /// <summary>
        /// Rename a saved batch task
        /// </summary>
        /// <param name="batchTaskViewModel">the batch task view model</param>
        /// <param name="newName">the new name</param>
        private void RenameSavedBatchTask(BatchTaskViewModel batchTaskViewModel, string newName)
        {
            if (!string.IsNullOrEmpty(newName) && batchTaskViewModel != null)
            {
                try
                {
                    this.TaskSelectionViewModel.RenameSavedBatchTask(batchTaskViewModel, newName);
                }
                catch (Exception ex)
                {
                    CyriRen.Atlas40.AtlasCommon.AtlasEventLog.Write(ex);
                    MessageBox.Show(string.Format(STR_RENAME_SAVEDTASKS_FAILURE, newName, ex.Message), STR_TASKS, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Event Handler for import.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arg.</param>
        private void Event_Import(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog d = new System.Windows.Forms.OpenFileDialog();
                d.Filter = STR_BATCH_EXTENSION_FILTER;
                if (System.Windows.Forms.DialogResult.OK == d.ShowDialog())
                {
                    using (var stream = d.OpenFile())
                    {
                        var batchTask = global::CyriRen.Atlas40.AtlasCommonClient.BatchUpload.BatchTask.LoadFromStream(stream, new global::CyriRen.Atlas40.AtlasCommonClient.BatchUpload.TaskParameter() { AddIn = this._addIn });
                        if (batchTask != null)
                        {
                            this.TaskSelectionViewModel.ImportBatchTask(batchTask);
                        }
                        else
                        {
                            MessageBox.Show(string.Format(AtlasUserContentControlBatchTasksSelection.STR_INVALID_BATCH, d.FileName), AtlasUserContentControlBatchTasksSelection.STR_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException("Import failed", ex);
            }
        }

        /// <summary>
        /// Event handler for deleting a batch task.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arg.</param>
        private void Event_DeleteBatchTask(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = this.trvTasks.SelectedItem as BatchTaskViewModel;
                this.TaskSelectionViewModel.DeleteBatchTask(task);
            }
            catch (Exception ex)
            {
                ReportException("Delete failed", ex);
            }
        }

        /// <summary>
        /// Event handler for refresh all tasks.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arg.</param>
        private void Event_RefreshTasks(object sender, RoutedEventArgs e)
        {
            try
            {
                this.TaskSelectionViewModel.RefreshTasks();
            }
            catch (Exception ex)
            {
                ReportException("Refresh failed", ex);
            }
        }

        /// <summary>
        /// Event handler for export the selected batch task to a file.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arg.</param>
        private void Event_Export(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = this.TaskSelectionViewModel.TaskCheckSelection.Selection as BatchTaskViewModel;
                if (task != null)
                {
                    var batchTask = task.BatchTask;

                    System.Windows.Forms.SaveFileDialog d = new System.Windows.Forms.SaveFileDialog();
                    d.Filter = STR_BATCH_EXTENSION_FILTER;

                    if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            using (var stream = d.OpenFile())
                            {

                                var parameters = new CyriRen.Atlas40.AtlasCommonClient.BatchUpload.TaskParameter() { AddIn = this._addIn };
                                batchTask.ExportToStream(stream, parameters);
                            }
                        }
                        catch (Exception ex)
                        {
                            CyriRen.Atlas40.AtlasCommon.AtlasEventLog.Write(ex);
                            MessageBox.Show(string.Format(STR_EXPORT_FAILURE, d.FileName, ex.Message), STR_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException("Export failed", ex);
            }
        }

        /// <summary>
        /// Handle renaming a batch task.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event argument.</param>
        private void Event_RenameBatchTask(object sender, RoutedEventArgs e)
        {
            try
            {
                var task = this.trvTasks.SelectedItem as BatchTaskViewModel;
                if (task != null)
                {
                    task.IsInEditMode = true;
                }
            }
            catch (Exception ex)
            {
                ReportException("Enter Rename Mode failed", ex);
            }
        }

        /// <summary>
        /// Handle the event when a batch task has been renamed.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arg.</param>
        private void Event_BatchTaskRenamed(object sender, CyriRen.Atlas40.UserControlsWPF.Common.EditableTextBlock.ValueChangedEventArgs<string> e)
        {
            try
            {
                string newName = e.NewValue;
                if (sender is CyriRen.Atlas40.UserControlsWPF.Common.EditableTextBlock)
                {
                    var task = ((CyriRen.Atlas40.UserControlsWPF.Common.EditableTextBlock)sender).DataContext as BatchTaskViewModel;
                    if (task != null)
                    {
                        if (!string.IsNullOrEmpty(newName))
                        {
                            if (task.IsSavedOnDisk)
                            {
                                this.RenameSavedBatchTask(task, newName);
                            }
                            else
                            {
                                this.RenameInDocumentBatchTask(task, newName, this._addIn);
                            }
                        }
                        else
                        {
                            MessageBox.Show(string.Format(STR_RENAME_FAILURE, newName), AtlasUserContentControlBatchTasksSelection.STR_TITLE, MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                        this.TaskSelectionViewModel.LoadBatchTasks();
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException("Renamed failed", ex);
            }
        }

        /// <summary>
        /// On double clicked on any task node.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arg.</param>
        private void Event_DoubleClicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tvi = (TreeViewItem)sender;
                if (tvi.DataContext is BatchTaskViewModel)
                {
                    e.Handled = this.TaskSelectionViewModel.OnBatchTaskDoubleClicked((BatchTaskViewModel)tvi.DataContext);
                }
            }
            catch (Exception ex)
            {
                ReportException("Task double clicked failed", ex);
            }
        }

        /// <summary>
        /// when any item in the tree has been clicked.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arg.</param>
        private void Event_TreeItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dataContext = ((FrameworkElement)sender).DataContext;
                if (dataContext is TreeViewModelBase)
                {
                    ((TreeViewModelBase)dataContext).IsSelected = true;
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                ReportException("Task mouse down failed", ex);
            }
        }

        /// <summary>
        /// Event handler for preview upload properties.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arg.</param>
        private void Event_UploadProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                var taskViewModel = ((FrameworkElement)sender).DataContext as TaskViewModel;
                if (taskViewModel != null)
                {
                    var uploadTask = taskViewModel.Task as CyriRen.Atlas40.AtlasCommonClient.BatchUpload.UploadTask;
                    if (uploadTask != null)
                    {
                        // if the task is a in document task, we need to update the template using the add in first.
                        // so the preview can show the data correctly.
                        ITaskViewModel parent = taskViewModel.Parent;
                        ITaskViewModel batchTaskParent = null;
                        while (parent != null)
                        {
                            if (parent is BatchTaskViewModel)
                            {
                                batchTaskParent = parent;
                                break;
                            }

                            parent = ((TaskViewModel)parent).Parent;
                        }

                        bool inDocument = false;
                        if (batchTaskParent != null)
                        {
                            inDocument = !((BatchTaskViewModel)batchTaskParent).IsSavedOnDisk;
                        }

                        if (inDocument)
                        {
                            CyriRen.Atlas40.AtlasCommonClient.BatchUpload.TaskParameter parameters = new CyriRen.Atlas40.AtlasCommonClient.BatchUpload.TaskParameter() { AddIn = this._addIn };
                            uploadTask.UpdateUploadTemplate(parameters);
                        }

                        var preview = new global::CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.SavedQueryProperties(this._host, uploadTask.Template, null);
                        preview.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException("Upload task properties preview failed", ex);
            }
        }

        /// <summary>
        /// Report the exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception object.</param>
        private static void ReportException(string message, Exception exception)
        {
            CyriRen.Atlas40.AtlasCommon.AtlasEventLog.Write("Batch Task Selection: " + message, exception);
            MessageBox.Show(exception.Message, STR_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/CyriRen.Atlas40.UserControlsWPF;component/contentcontrol/batchtasks/atlasu" +
                    "sercontentcontrolbatchtasksselection.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 26 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Event_RenameBatchTask);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 31 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Event_DeleteBatchTask);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 35 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Event_UploadProperties);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 45 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Event_RefreshTasks);
            
            #line default
            #line hidden
            return;
            case 6:
            
            #line 52 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Event_Import);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 59 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Event_Export);
            
            #line default
            #line hidden
            return;
            case 8:
            this.trvTasks = ((System.Windows.Controls.TreeView)(target));
            return;
            case 10:
            this.tviNewTask = ((System.Windows.Controls.TreeViewItem)(target));
            return;
            case 11:
            
            #line 129 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.CheckBox)(target)).Checked += new System.Windows.RoutedEventHandler(this.CheckBox_Checked);
            
            #line default
            #line hidden
            
            #line 129 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.CheckBox)(target)).Unchecked += new System.Windows.RoutedEventHandler(this.CheckBox_Checked);
            
            #line default
            #line hidden
            return;
            case 12:
            this.tviInDocument = ((System.Windows.Controls.TreeViewItem)(target));
            return;
            case 13:
            this.tviSavedTasks = ((System.Windows.Controls.TreeViewItem)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 4:
            
            #line 89 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.CheckBox)(target)).Checked += new System.Windows.RoutedEventHandler(this.CheckBox_Checked);
            
            #line default
            #line hidden
            
            #line 89 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Controls.CheckBox)(target)).Unchecked += new System.Windows.RoutedEventHandler(this.CheckBox_Checked);
            
            #line default
            #line hidden
            break;
            case 9:
            
            #line 98 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Style)(target)).Setters.Add(new System.Windows.EventSetter(System.Windows.UIElement.MouseDownEvent, new System.Windows.Input.MouseButtonEventHandler(this.Event_TreeItemMouseDown)));
            
            #line default
            #line hidden
            
            #line 99 "..\..\..\..\ContentControl\BatchTasks\AtlasUserContentControlBatchTasksSelection.xaml"
            ((System.Windows.Style)(target)).Setters.Add(new System.Windows.EventSetter(System.Windows.Controls.Control.MouseDoubleClickEvent, new System.Windows.Input.MouseButtonEventHandler(this.Event_DoubleClicked)));
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
