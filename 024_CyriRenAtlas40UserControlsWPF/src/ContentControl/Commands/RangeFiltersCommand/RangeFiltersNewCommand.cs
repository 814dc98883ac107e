/*
 * Defines the menu commands of the range filter panel, with one class per action. Each
 * OnQueryEnabled casts the sender to AtlasUserContentControlRangeField, enables the command from
 * its DataConnectionValid flag and marks the query handled. The two plain saves add a file name
 * check, and delete and rename add a list selection check. Each OnExecute forwards to a single
 * method on that control. A sender of any other type leaves CanExecute false and makes OnExecute
 * do nothing.
 */
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.RangeFiltersCommand
{
    /// <summary>
    /// Starts a new filter through NewFilter and is enabled whenever the data connection is valid.
    /// </summary>
    public class RangeFiltersNewCommand : CommandModel
    {
        public RangeFiltersNewCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The as-cast yields null instead of throwing when the sender is some other element.
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                e.CanExecute = cRangeFields.DataConnectionValid;
            }
            // Marking the query handled keeps it from routing further up, so the answer set here,
            // or the false default, is final.
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                cRangeFields.NewFilter();
            }
        }
    }
    /// <summary>
    /// Loads a filter through LoadFilter under the same connection-only enable rule.
    /// </summary>
    public class RangeFiltersOpenCommand : CommandModel
    {
        public RangeFiltersOpenCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                e.CanExecute = cRangeFields.DataConnectionValid;
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                cRangeFields.LoadFilter();
            }
        }
    }

    /// <summary>
    /// Saves the current filter with SaveFilter(false). It differs from the shared variant only in
    /// that flag.
    /// </summary>
    public class RangeFiltersSaveLocalCommand : CommandModel
    {
        public RangeFiltersSaveLocalCommand(string text) : base(text) { }

        /// <summary>
        /// Runs on each CanExecute query, so the tooltip follows the file name as it changes
        /// between queries.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            // Without the control or a valid connection, neither branch runs: CanExecute stays
            // false and the tooltip keeps whatever text it had.
            if (cRangeFields != null && cRangeFields.DataConnectionValid)
            {
                // Saving needs text in txtFileName. The tooltip on miSave explains the disabled
                // state and is overwritten again once a name is present.
                if (!string.IsNullOrEmpty(cRangeFields.txtFileName.Text))
                {
                    e.CanExecute = true;
                    cRangeFields.miSave.ToolTip = "";
                }
                else
                {
                    e.CanExecute = false;
                    cRangeFields.miSave.ToolTip = "File name cannot be empty";
                }
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                // false selects the local save path of SaveFilter.
                cRangeFields.SaveFilter(false);
            }
        }
    }

    /// <summary>
    /// Same enable rule as the local save, including writing to the same miSave tooltip, but it
    /// executes SaveFilter(true).
    /// </summary>
    public class RangeFiltersSaveSharedCommand : CommandModel
    {
        public RangeFiltersSaveSharedCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null && cRangeFields.DataConnectionValid)
            {
                if (!string.IsNullOrEmpty(cRangeFields.txtFileName.Text))
                {
                    e.CanExecute = true;
                    cRangeFields.miSave.ToolTip = "";
                }
                else
                {
                    e.CanExecute = false;
                    cRangeFields.miSave.ToolTip = "File name cannot be empty";
                }
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                // true selects the shared save path of SaveFilter.
                cRangeFields.SaveFilter(true);
            }
        }
    }

    /// <summary>
    /// Save As is enabled on the connection alone, with no file name check, unlike the two plain
    /// saves.
    /// </summary>
    public class RangeFiltersSaveAsCommand : CommandModel
    {
        public RangeFiltersSaveAsCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                e.CanExecute = cRangeFields.DataConnectionValid;
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                cRangeFields.SaveAsFilter();
            }
        }
    }

    /// <summary>
    /// Duplicates through DuplicateFilter. Unlike delete and rename, it needs no selected entry in
    /// lstFilters, only a valid connection.
    /// </summary>
    public class RangeFiltersDuplicateCommand : CommandModel
    {
        public RangeFiltersDuplicateCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                e.CanExecute = cRangeFields.DataConnectionValid;
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                cRangeFields.DuplicateFilter();
            }
        }
    }

    public class RangeFiltersDeleteCommand : CommandModel
    {
        public RangeFiltersDeleteCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            // Delete also needs a selected entry in lstFilters. The else branch sets false
            // explicitly for every other case, including a sender of another type.
            if (cRangeFields != null && cRangeFields.DataConnectionValid && cRangeFields.lstFilters.SelectedItem != null)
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
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                cRangeFields.DeleteFilter();
            }
        }
    }

    /// <summary>
    /// Enabled under the same selection rule as delete, and executes RenameFilter.
    /// </summary>
    public class RangeFiltersRenameCommand : CommandModel
    {
        public RangeFiltersRenameCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null && cRangeFields.DataConnectionValid && cRangeFields.lstFilters.SelectedItem != null)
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
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                cRangeFields.RenameFilter();
            }
        }
    }

    /// <summary>
    /// Calls ShowAddRemoveFilter on the control and is enabled while the connection is valid.
    /// </summary>
    public class RangeFiltersShowAddRemoveFilterCommand : CommandModel
    {
        public RangeFiltersShowAddRemoveFilterCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                e.CanExecute = cRangeFields.DataConnectionValid;
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                cRangeFields.ShowAddRemoveFilter();
            }
        }
    }

    /// <summary>
    /// Calls ShowSystemNames on the control under the same connection-only rule.
    /// </summary>
    public class RangeFiltersShowSystemNamesCommand : CommandModel
    {
        public RangeFiltersShowSystemNamesCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                e.CanExecute = cRangeFields.DataConnectionValid;
            }
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var cRangeFields = sender as AtlasUserContentControlRangeField;
            if (cRangeFields != null)
            {
                cRangeFields.ShowSystemNames();
            }
        }
    }
}
