/*
 * Edits a batch task as a tree: BatchTaskUpdated wraps the task in a root view model, which
 * becomes the tree's only item, and UpdateBatchTask copies the edited task back into a caller's
 * task. The toolbar commands (properties, move up/down, indent, unindent, delete) act on the
 * tree's selected item, and each one's CanExecute is computed from that item's position under its
 * parent. The dialogs for adding actions, editing them and changing upload templates reload the
 * root's children when their changes are applied. All handlers catch exceptions and report them
 * through a shared log-and-message routine. A static constructor loads localised UI strings, and a
 * one-way converter formats an action task's variables for binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.BatchTasks;

namespace BatchTaskDesigner
{
  /// <summary>
  /// Editor for batch tasks
  /// </summary>
  public partial class AtlasUserContentControlBatchTaskDesigner : BatchContentPaneBase
  {
    /// <summary>
    /// Each *_ID field holds a label key, and the matching field without the suffix holds its
    /// display text; the static constructor replaces the English defaults with the labels fetched
    /// for those keys.
    /// </summary>
    public static string STR_PROPERTIES_ID;
    public static string STR_TEMPLATES_ID;
    public static string STR_ACTIONS_ID;
    public static string STR_DELETE_ID;
    public static string STR_RENAME_ID;
    public static string STR_TITLE_ID;
    public static string STR_RENAME_FAILURE_ID;
    public static string STR_PROPERTIES;
    public static string STR_TEMPLATES;
    public static string STR_ACTIONS;
    public static string STR_DELETE;
    public static string STR_RENAME;
    public static string STR_TITLE;
    public static string STR_RENAME_FAILURE;
    
    /// <summary>
    /// The defaults are assigned first and then overwritten by indexing the returned dictionary
    /// with each key.
    /// </summary>
    static AtlasUserContentControlBatchTaskDesigner()
    {
      STR_PROPERTIES_ID = "@LBL62";
      STR_TEMPLATES_ID = "@LBL229";
      STR_ACTIONS_ID = "@LBL56";
      STR_DELETE_ID = "@LBL61";
      STR_RENAME_ID = "@LBL127";
      STR_TITLE_ID = "@LBL93";
      STR_RENAME_FAILURE_ID = "@LBL365";

      STR_PROPERTIES = "Properties";
      STR_TEMPLATES = "Templates";
      STR_ACTIONS = "Actions";
      STR_DELETE = "Delete";
      STR_RENAME = "Rename";
      STR_TITLE = "Batch Task";
      // Format string whose {0} is filled with the rename sender in Event_Rename.
      STR_RENAME_FAILURE = "Cannot rename selection: {0}";

      Dictionary<string, string> labels = AtlasLabelResource.GetLabels(new List<string>() 
        { 
          STR_PROPERTIES_ID, 
          STR_TEMPLATES_ID,
          STR_ACTIONS_ID,
          STR_DELETE_ID,
          STR_RENAME_ID,
          STR_TITLE_ID,
          STR_RENAME_FAILURE_ID
        });

      STR_PROPERTIES = labels[STR_PROPERTIES_ID];
      STR_TEMPLATES = labels[STR_TEMPLATES_ID];
      STR_ACTIONS = labels[STR_ACTIONS_ID];
      STR_DELETE = labels[STR_DELETE_ID];
      STR_RENAME = labels[STR_RENAME_ID];
      STR_TITLE = labels[STR_TITLE_ID];
      STR_RENAME_FAILURE = labels[STR_RENAME_FAILURE_ID];
    }

    /// <summary>
    /// Holds only the root view model; it is the tree's ItemsSource, so rebuilding the tree means
    /// replacing that single entry.
    /// </summary>
    private readonly ObservableCollection<BatchTaskViewModel> _models = new ObservableCollection<BatchTaskViewModel>();

    private readonly IActionTaskFactory _taskFactory;
    /// <summary>
    /// Root of the task tree; it stays null until BatchTaskUpdated runs, and the unindent test
    /// compares parents against it by reference.
    /// </summary>
    private BatchTaskViewModel _batchTaskViewModel;

    public AtlasUserContentControlBatchTaskDesigner(IBatchAddIn addIn, IBatchControlPane navigationPane, IActionTaskFactory taskFactory) : base(addIn, navigationPane)
    {
      // The "as" cast yields null if the navigation pane is not an AtlasUserControlBase, and that
      // null host is then passed to the dialogs.
      _host = navigationPane as AtlasUserControlBase;
      // InitializeComponent must run before InitializeCommands because the command buttons and the
      // tree are named XAML elements created here.
      InitializeComponent();
      InitializeCommands();
      _taskFactory = taskFactory;

      // The "new action" menu lists one template view model per task type the factory supports,
      // each shown by its Title.
      var tasks = _taskFactory.GetSupportedTasks();
      var vms = new List<ActionTaskTemplateViewModel>();
      foreach (var t in tasks)
      {
        vms.Add(new ActionTaskTemplateViewModel(t));
      }
      miNewAction.ItemsSource = vms;
      miNewAction.DisplayMemberPath = "Title";
    }

    /// <summary>
    /// Each button gets its own RoutedCommand, bound on the button itself, so its CanExecute is
    /// re-queried from the current tree selection. Each binding has its own try block, so a failure
    /// in one does not stop the remaining commands from being set up.
    /// </summary>
    private void InitializeCommands()
    {
      try
      {
        var cmd = new RoutedCommand();
        var cb = new ExecutedRoutedEventHandler(Event_EditAction);
        var cq = new CanExecuteRoutedEventHandler((object sender, CanExecuteRoutedEventArgs e) => 
          {
            // Properties is offered only for action and upload tasks; a selected item of any other
            // task type leaves it disabled.
            e.CanExecute = SelectedTaskItem != null && (SelectedTaskItem.Task is ActionTask || SelectedTaskItem.Task is UploadTask);
          });
        CommandBinding cmdBinding = new CommandBinding(cmd, cb, cq);
        cmdProperties.CommandBindings.Add(cmdBinding);
        cmdProperties.Command = cmdBinding.Command;
      }
      catch (Exception ex)
      { 
        string text = "Action Properties command failed";
        ReportException(text, ex);
      }

      try
      {
        var cmd = new RoutedCommand();
        var cb = new ExecutedRoutedEventHandler(Event_MoveUp);
        var cq = new CanExecuteRoutedEventHandler((object sender, CanExecuteRoutedEventArgs e) =>
        {
          // Needs a sibling before the item: at index 0 the button is disabled, and the root,
          // having no parent, can never move.
          e.CanExecute = SelectedTaskItem != null && SelectedTaskItem.Parent != null && SelectedTaskItem.Parent.Children.IndexOf(SelectedTaskItem) > 0;
        });
        CommandBinding cmdBinding = new CommandBinding(cmd, cb, cq);
        cmdMoveUp.CommandBindings.Add(cmdBinding);
        cmdMoveUp.Command = cmdBinding.Command;
      }
      catch (Exception ex)
      {
        string text = "Move up command failed";
        ReportException(text, ex);
      }

      try
      {
        var cmd = new RoutedCommand();
        var cb = new ExecutedRoutedEventHandler(Event_MoveDown);
        var cq = new CanExecuteRoutedEventHandler((object sender, CanExecuteRoutedEventArgs e) =>
        {
          // Needs a sibling after the item: with three siblings, index 2 fails the test 2 < 3 - 1,
          // so the last child cannot move down.
          e.CanExecute = SelectedTaskItem != null && SelectedTaskItem.Parent != null && SelectedTaskItem.Parent.Children.IndexOf(SelectedTaskItem) < SelectedTaskItem.Parent.Children.Count - 1;
        });
        CommandBinding cmdBinding = new CommandBinding(cmd, cb, cq);
        cmdMoveDown.CommandBindings.Add(cmdBinding);
        cmdMoveDown.Command = cmdBinding.Command;
      }
      catch (Exception ex)
      {
        string text = "Move down command failed";
        ReportException(text, ex);
      }
      
      try
      {
        var cmd = new RoutedCommand();
        var cb = new ExecutedRoutedEventHandler(Event_Indent);
        var cq = new CanExecuteRoutedEventHandler((object sender, CanExecuteRoutedEventArgs e) =>
        {
          // Same test as move up: indenting requires a sibling before the selected item.
          e.CanExecute = SelectedTaskItem != null && SelectedTaskItem.Parent != null && SelectedTaskItem.Parent.Children.IndexOf(SelectedTaskItem) > 0;
        });
        CommandBinding cmdBinding = new CommandBinding(cmd, cb, cq);
        cmdIndent.CommandBindings.Add(cmdBinding);
        cmdIndent.Command = cmdBinding.Command;
      }
      catch (Exception ex)
      {
        string text = "Indent command failed";
        ReportException(text, ex);
      }

      try
      {
        var cmd = new RoutedCommand();
        var cb = new ExecutedRoutedEventHandler(Event_Unindent);
        var cq = new CanExecuteRoutedEventHandler((object sender, CanExecuteRoutedEventArgs e) =>
        {
          // Fails for the root, which has no parent, and for direct children of the root, so an
          // item can be unindented only when it sits at least two levels down.
          e.CanExecute = SelectedTaskItem != null && SelectedTaskItem.Parent != null && !ReferenceEquals(SelectedTaskItem.Parent, _batchTaskViewModel);
        });
        CommandBinding cmdBinding = new CommandBinding(cmd, cb, cq);
        cmdUnindent.CommandBindings.Add(cmdBinding);
        cmdUnindent.Command = cmdBinding.Command;
      }
      catch (Exception ex)
      {
        string text = "Unindent command failed";
        ReportException(text, ex);
      }

      try
      {
        var cmd = new RoutedCommand();
        var cb = new ExecutedRoutedEventHandler(Event_Delete);
        var cq = new CanExecuteRoutedEventHandler((object sender, CanExecuteRoutedEventArgs e) =>
        {
          // Enabled for any selection, including the root, but Event_Delete also requires a
          // parent, so deleting the root does nothing.
          e.CanExecute = SelectedTaskItem != null;
        });
        CommandBinding cmdBinding = new CommandBinding(cmd, cb, cq);
        cmdDelete.CommandBindings.Add(cmdBinding);
        cmdDelete.Command = cmdBinding.Command;
      }
      catch (Exception ex)
      {
        string text = "Delete command failed";
        ReportException(text, ex);
      }
    }

    public TaskViewModel SelectedTaskItem
    {
      // Null when nothing is selected or when the selected item is not a TaskViewModel.
      get { return trvTasks.SelectedItem as TaskViewModel; }
    }

    private void Event_MoveUp(object sender, RoutedEventArgs e)
    {
      try
      {
        // The selection is checked again here because the handler reads SelectedTaskItem at
        // execution time rather than trusting the earlier CanExecute result.
        if (SelectedTaskItem != null)
        {
          SelectedTaskItem.MoveTaskUp();
        }
      }
      catch (Exception ex)
      {
        string text = "Move up failed";
        ReportException(text, ex);
      }
    }

    private void Event_MoveDown(object sender, RoutedEventArgs e)
    {
      try
      {
        if (SelectedTaskItem != null)
        {
          SelectedTaskItem.MoveTaskDown();
        }
      }
      catch (Exception ex)
      {
        string text = "Move down failed";
        ReportException(text, ex);
      }
    }

    private void Event_Indent(object sender, RoutedEventArgs e)
    {
      try
      {
        if (SelectedTaskItem != null)
        {
          SelectedTaskItem.Indent();
        }
      }
      catch (Exception ex)
      {
        string text = "Indent failed";
        ReportException(text, ex);
      }
    }

    private void Event_Unindent(object sender, RoutedEventArgs e)
    {
      try
      {
        if (SelectedTaskItem != null)
        {
          SelectedTaskItem.Unindent();
        }
      }
      catch (Exception ex)
      {
        string text = "Unindent failed";
        ReportException(text, ex);
      }
    }

    /// <summary>
    /// Selection events bubble from nested tree items, so OriginalSource identifies the item
    /// actually selected; focusing it moves keyboard focus to the selection.
    /// </summary>
    private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
    {
      try
      {
        TreeViewItem item = e.OriginalSource as TreeViewItem;
        if (item != null && !item.IsFocused)
        {
          item.Focus();
        }
      }
      catch (Exception ex)
      {
        string text = "TreeViewItem selection failed";
        ReportException(text, ex);
      }
    }

    private void Event_Delete(object sender, RoutedEventArgs e)
    {
      try
      {
        if (SelectedTaskItem != null && SelectedTaskItem.Parent != null)
        {
          // The item is removed through its parent's RemoveSubItem, so the root, with no parent,
          // is never removed.
          SelectedTaskItem.Parent.RemoveSubItem(SelectedTaskItem);
        }
      }
      catch (Exception ex)
      {
        string text = "Delete task failed";
        ReportException(text, ex);
      }
    }

    private void Event_AddRemoveTemplates(object sender, RoutedEventArgs e)
    {
      try
      {
        // Requires BatchTaskUpdated to have run; the dialog works on the root's BatchTask, and
        // applied changes rebuild the root's children.
        BatchTask bt = _batchTaskViewModel.BatchTask;
        if (bt != null)
        {
          var addRemoveSelection = new BatchTaskAddRemoveSelection(bt, _addIn, _host);
          addRemoveSelection.ChangesApplied += (object s, EventArgs ee) =>
          {
            _batchTaskViewModel.LoadChildren();
          };
          addRemoveSelection.ShowDialog();
        }
      }
      catch (Exception ex)
      {
        string text = "Add/Remove upload templates failed";
        ReportException(text, ex);
      }
    }

    private void Event_Rename(object sender, RoutedEventArgs e)
    {
      try
      {
        FrameworkElement treeItem = sender as FrameworkElement;
        if (treeItem != null)
        {
          // Only a BatchTaskViewModel in the sender's DataContext enters edit mode; any other data
          // context is silently ignored.
          BatchTaskViewModel taskItem = treeItem.DataContext as BatchTaskViewModel;
          if (taskItem != null)
          {
            taskItem.IsInEditMode = true;
          }
        }
        else
        {
          // Reached only when the sender is not a FrameworkElement; the sender itself is formatted
          // into the message.
          MessageBox.Show(string.Format(STR_RENAME_FAILURE, sender), STR_TITLE, MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch (Exception ex)
      {
        string text = "Rename failed";
        ReportException(text, ex);
      }
    }

    private void Event_AddActionsMenuExpand(object sender, RoutedEventArgs e)
    {
      try
      {
        // Opens the sender's own context menu below it on a normal click, rather than waiting for
        // a right-click.
        ContextMenu btnMenu = ((FrameworkElement)sender).ContextMenu;
        if (btnMenu != null)
        {
          btnMenu.PlacementTarget = (FrameworkElement)sender;
          btnMenu.Placement = PlacementMode.Bottom;
          btnMenu.IsOpen = true;
        }
      }
      catch (Exception ex)
      {
        string text = "Actions menu expansion failed";
        ReportException(text, ex);
      }
    }

    private void Event_AddAction(object sender, RoutedEventArgs e)
    {
      try
      {
        // The clicked menu item's DataContext is one of the template view models set as
        // miNewAction's ItemsSource.
        ActionTaskTemplateViewModel model = ((FrameworkElement)sender).DataContext as ActionTaskTemplateViewModel;
        if (model != null)
        {
          // The new action starts as a copy of the template's settings, so editing it does not
          // change the template.
          ActionTask newAction = new ActionTask();
          newAction.CopySettingsFrom(model.TaskTemplate);

          TaskViewModel newTaskModel = BatchTaskViewModelFactory.Create(newAction);
          // The action is added to the root only on the first apply; if apply fires again it is
          // not added twice, and closing the dialog without applying adds nothing.
          bool isAddedAction = false;
          var actionProperties = new ActionTaskProperties(newAction, _host, _taskFactory);
          actionProperties.OnChangesApplied += (object send, CyriRen.Atlas40.AtlasCommonClient.BatchUpload.EventArgs<ActionTask> ev) =>
          {
            newAction.CopySettingsFrom(ev.Value);
            if (!isAddedAction)
            {
              isAddedAction = true;
              _batchTaskViewModel.AddSubItem(newTaskModel);
            }

            // The dialog is closed from inside the apply handler, so one apply both saves and
            // dismisses it.
            _batchTaskViewModel.LoadChildren();
            actionProperties.Close();
          };
          actionProperties.ShowDialog();
        }
      }
      catch (Exception ex)
      {
        string text = "Add action failed";
        ReportException(text, ex);
      }
    }

    private void Event_EditAction(object sender, RoutedEventArgs e)
    {
      try
      {
        if (SelectedTaskItem != null)
        {
          // Action tasks are edited in place by copying the dialog's result back into the same
          // object; upload tasks use their own dialog, and this method does not reload the tree
          // for them.
          ActionTask actionTask = SelectedTaskItem.Task as ActionTask;
          if (actionTask != null)
          {
            var actionProperties = new ActionTaskProperties(actionTask, _host, _taskFactory);
            actionProperties.OnChangesApplied += (object send, CyriRen.Atlas40.AtlasCommonClient.BatchUpload.EventArgs<ActionTask> ev) =>
            {
              actionTask.CopySettingsFrom(ev.Value);
              _batchTaskViewModel.LoadChildren();
            };
            actionProperties.ShowDialog();
          }
          else
          {
            var uploadTaskModel = SelectedTaskItem as UploadTaskViewModel;
            if (uploadTaskModel != null)
            {
              var uploadTaskProperties = new UploadTaskProperties(_host, uploadTaskModel);
              uploadTaskProperties.ShowDialog();
            }
          }
        }
      }
      catch (Exception ex)
      {
        string text = "Edit action failed";
        ReportException(text, ex);
      }
    }

    public override void BatchTaskUpdated(BatchTask task)
    {
      // Temporary tasks are cleared from the incoming task before it is wrapped, so they do not
      // appear in the tree.
      task.ClearTempTasks();
      // A null parent makes this the root, which is why the move, indent, unindent and delete
      // tests all reject it.
      _batchTaskViewModel = new BatchTaskViewModel(task, null);
      _batchTaskViewModel.LoadChildren();

      // add the root node of the view model tree view as the only item in the models collection
      _models.Clear();
      _models.Add(_batchTaskViewModel);
      // ItemsSource is reassigned to the same collection on every update.
      trvTasks.ItemsSource = _models;
    }

    public override void OnPaneSelectionChanged(object content)
    {
    }

    public override void UpdateBatchTask(BatchTask task)
    {
      // Copies from the root view model's BatchTask into the caller's task, so BatchTaskUpdated
      // must have run first.
      BatchTask clone = _batchTaskViewModel.BatchTask;
      task.CopyFrom(clone);
    }

    /// <summary>
    /// Logs the given context text with a designer prefix, but the message box shows only the
    /// exception's own message.
    /// </summary>
    private static void ReportException(string message, Exception exception)
    {
      AtlasEventLog.Write(String.Format("Batch Designer: {0}", message), exception);
      MessageBox.Show(exception.Message, STR_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
    }
  }

  /// <summary>
  /// Returns a variable string associated with an action task based on the type of those variables
  /// </summary>
  public class ActionTaskVariableStringConverter : IValueConverter
  {
    /// <summary>
    /// Passed as the length argument to ActionTask.VariableToString; it is 0 unless a binding sets
    /// it.
    /// </summary>
    public int Length { get; set; }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Null or any value that is not an ActionTask converts to an empty string.
      ActionTask at = value as ActionTask;
      string result = string.Empty;
      if (at != null)
      {
        result = ActionTask.VariableToString(at, Length);
      }
      return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Binding is one-way only; converting back throws.
      throw new NotSupportedException();
    }

    #endregion
  }
}
