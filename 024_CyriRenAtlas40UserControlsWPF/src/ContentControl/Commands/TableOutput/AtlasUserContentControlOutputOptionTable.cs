/*
 * Defines the routed-command handlers for the table output options control. Each command's
 * OnQueryEnabled decides whether its menu item is enabled and marks the query handled. Each
 * OnExecute casts the sender to AtlasUserContentControlOutputOptionTable and calls the matching
 * Event_ method on it. The commands read state straight off that control, such as the file name
 * box, the saved files list, menu check states, the host type and the selected field. Every
 * handler that uses the sender therefore depends on the sender being that control.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.TableOutput
{
    public class TableOutputSaveSharedCommand : CommandModel
    {
        public TableOutputSaveSharedCommand(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Enabled only when the file name box holds text. The menu item's tooltip is cleared when
        /// enabled and explains the empty name when disabled, so the user can see why Save is
        /// unavailable.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var content = sender as AtlasUserContentControlOutputOptionTable;

            if (content.txtFileName.Text != string.Empty && content.txtFileName.Text != null)
            {
                e.CanExecute = true;
                content.miSave.ToolTip = "";
            }
            else
            {
                e.CanExecute = false;
                content.miSave.ToolTip = "File name cannot be empty";
            }
            // Marking the query handled stops it routing further up the element tree, so this
            // answer is the one WPF uses for the command.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var content = sender as AtlasUserContentControlOutputOptionTable;

            content.Event_SaveShared();
        }
    }

    public class TableOutputSaveAsCommand : CommandModel
    {
        public TableOutputSaveAsCommand(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Save As has no precondition and is always offered.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var content = sender as AtlasUserContentControlOutputOptionTable;

            content.Event_SaveAs();
        }
    }

    public class TableOutputDeleteCommand : CommandModel
    {
        public TableOutputDeleteCommand(string text) : base(text)
        {
        }


        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var content = sender as AtlasUserContentControlOutputOptionTable;
            
            // Delete needs a saved file selected in the list and CurrentFileName equal to the
            // empty string. A non-empty CurrentFileName keeps Delete disabled even when a list
            // item is selected.
            if(content.lstSavedFiles.SelectedItem != null && content.CurrentFileName.Equals(string.Empty))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var content = sender as AtlasUserContentControlOutputOptionTable;

            content.Event_Delete();
        }
    }

    public class TableOutputRenameCommand : CommandModel
    {
        public TableOutputRenameCommand(string text) : base(text)
        {
        }

        /// <summary>
        /// Always reports disabled, and the execute handler has no body.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            
        }
    }

    public class TableOutputShowSystemNamesCommand : CommandModel
    {
        public TableOutputShowSystemNamesCommand(string text) : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var content = sender as AtlasUserContentControlOutputOptionTable;

            // Passes the menu item's IsChecked value as the flag telling the control whether to
            // show system names.
            content.Event_ShowSystemNames(content.miShowSystemNames.IsChecked);
        }
    }

    public class TableOutputSortBySystemNamesCommand : CommandModel
    {
        public TableOutputSortBySystemNamesCommand(string text) : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var content = sender as AtlasUserContentControlOutputOptionTable;

            // Passes the menu item's IsChecked value as the flag telling the control whether to
            // sort by system names.
            content.Event_SortBySystemNames(content.miSortBySystemNames.IsChecked);
        }
    }

    public class TableOutputPropertiesCommand : CommandModel
    {
        public TableOutputPropertiesCommand(string text) : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var content = (AtlasUserContentControlOutputOptionTable)sender;

            // Disabled for the two excluded host application types whatever the selection, and
            // otherwise enabled only when a field is selected. For example, a selected field in
            // any other host enables it, and no selected field disables it in every host.
            e.CanExecute = content.Host.AddInState.HostAppType != HostAppType.Word
                && content.Host.AddInState.HostAppType != HostAppType.PowerPoint
                && content.SelectedField != null;

            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var content = sender as AtlasUserContentControlOutputOptionTable;

            content.Event_Properties();
        }
    }

    public class TableOutputRunDesignerCommand : CommandModel
    {
        public TableOutputRunDesignerCommand(string text)
            : base(text)
        {
        }
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always reports disabled, and the execute handler has no body.
            e.CanExecute = false;
            e.Handled = true;
        }
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
        }
    }
}
