/*
 * Hosts a column-formula view as this control's content and serves as that view's host, turning
 * menu events into work on the view's model and controls. The constructor stores the host, builds
 * the view over the host's selected data connection, and subscribes the view model to this
 * control's QueryUpdated and UpdateQuery events. Most handlers run a view-model command through
 * Run, which respects CanExecute. Undo, redo and clear act on the formula text box directly.
 * Sorting sets sort descriptions on the default collection views of the tree's nodes, and field
 * selection and properties open modal dialogs.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.View;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.ViewModel;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.TableOutput;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public partial class AtlasUserContentControlOutputOptionTable : IColumnFormulaViewHost
    {
        /// <summary>
        /// Set once in the constructor; every accessor and handler below reads through it.
        /// </summary>
        private readonly ColumnFormulaView _columnFormula;

        public AtlasUserContentControlOutputOptionTable(AtlasUserControlBase host)
        {
            // Must be assigned before the view is built, because the constructor of
            // ColumnFormulaView receives _host.DataConnectionSelected.
            _host = host;
            ContentType = AtlasContentControlType.OutputOption;
            InitializeComponent();
            // Assigned after InitializeComponent, so the formula view is what this control shows
            // as its content.
            Content = _columnFormula = new ColumnFormulaView(_host.DataConnectionSelected);
            // Registers this control as the view's IColumnFormulaViewHost.
            _columnFormula.Host = this;
            // Subscribing here means raising QueryUpdated or UpdateQuery on this control reaches
            // the view model's handlers.
            QueryUpdated += _columnFormula.ViewModel.QueryUpdated;
            UpdateQuery += _columnFormula.ViewModel.UpdateQuery;

            AttachCommandToMenu();
        }

        public void ShowFieldSelector(System.Action<System.Collections.Generic.List<CyriRen.Atlas40.AtlasCommon.Type.DataSource>, System.Collections.Generic.List<CyriRen.Atlas40.AtlasCommon.Type.FieldOutputField>> callback, string connectionName, System.Collections.Generic.List<CyriRen.Atlas40.AtlasCommon.Type.DataSource> dataSources, System.Collections.Generic.List<CyriRen.Atlas40.AtlasCommon.Type.FieldOutputField> fields)
        {
            // The callback is assigned before ShowDialog, so it is already set on the form while
            // the modal dialog runs.
            AddRemoveField form = new AddRemoveField(connectionName, _host, dataSources, fields);
            form.FieldsChanged = callback;
            form.ShowDialog();
        }

        public AtlasCommon.Client.DataConnection GetDataConnection()
        {
            // Returns null whenever the host reports the connection invalid, even if one is
            // selected, so callers must handle null.
            if (_host.DataConnectionValid == false)
            {
                return null;
            }
            else
            {
                return _host.DataConnectionSelected;
            }
        }

        #region Commands

        /// <summary>
        /// Static, so one instance of each command is shared by every instance of this control.
        /// </summary>
        private static readonly CommandModel _commandSaveLocal = new TableOutputSaveLocalCommand(AtlasContentControlMenuString.MENU_SAVE_LOCAL);
        private static readonly CommandModel _commandShowSystemNames = new TableOutputShowSystemNamesCommand(AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES);
        private static readonly CommandModel _commandSortBySystemNames = new TableOutputSortBySystemNamesCommand(AtlasContentControlMenuString.MENU_VIEW_SORT_BY_SYSTEM_NAME);

        private void AttachCommandToMenu()
        {
            BindCommandToMenu(miSave, _commandSaveLocal, AtlasContentControlMenuString.MENU_SAVE_LOCAL);
            BindCommandToMenu(miShowSystemNames, _commandShowSystemNames, AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES);
            BindCommandToMenu(miSortBySystemNames, _commandSortBySystemNames, AtlasContentControlMenuString.MENU_VIEW_SORT_BY_SYSTEM_NAME);
        }

        #endregion

        #region Parts of the formula view

        public AtlasUserControlBase Host { get { return _host; } }

        /// <summary>
        /// The field highlighted in the formula view's tree, or null when none is.
        /// </summary>
        public FieldViewModel SelectedField
        {
            get { return _columnFormula.ViewModel.BindingSelectedField; }
        }

        /// <summary>
        /// Empty: the formula view keeps no file for an opened calculation, so Delete goes by the
        /// saved list alone.
        /// </summary>
        public string CurrentFileName { get; set; } = string.Empty;

        internal TextBox txtFileName { get { return _columnFormula.txtFileName; } }
        internal ComboBox lstSavedFiles { get { return _columnFormula.lstSavedFiles; } }
        internal TreeView trvFields { get { return _columnFormula.trvFields; } }
        internal TextBox txtOutputCalculation { get { return _columnFormula.txtFormula; } }

        #endregion

        #region Events Handling

        /// <summary>
        /// Calls Execute with a null parameter only when CanExecute(null) is true; otherwise
        /// nothing happens and nothing is reported.
        /// </summary>
        private static void Run(System.Windows.Input.ICommand command)
        {
            if (command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        public void Event_New()
        {
            Run(_columnFormula.ViewModel.NewCommand);
            // Resets the name after the New command has run, even if CanExecute kept it from
            // running.
            CurrentFileName = string.Empty;
        }

        public void Event_Open()
        {
            Run(_columnFormula.ViewModel.ImportCommand);
        }

        public void Event_SaveLocal()
        {
            Run(_columnFormula.ViewModel.SaveLocalCommand);
        }

        public void Event_SaveShared()
        {
            Run(_columnFormula.ViewModel.SaveSharedCommand);
        }

        public void Event_SaveAs()
        {
            Run(_columnFormula.ViewModel.ExportCommand);
        }

        public void Event_Delete()
        {
            Run(_columnFormula.ViewModel.DeleteCommand);
        }

        public void Event_Undo()
        {
            // Uses the text box's own undo stack, so it bypasses the view model.
            txtOutputCalculation.Undo();
        }

        public void Event_Redo()
        {
            txtOutputCalculation.Redo();
        }

        public void Event_Clear()
        {
            txtOutputCalculation.Clear();
        }

        public void Event_ShowSystemNames(bool showSystemNames)
        {
            _columnFormula.ViewModel.IsShowSystemNames = showSystemNames;
        }

        /// <summary>
        /// Sorts the fields under each node of the tree by system name, or by label when false.
        /// </summary>
        public void Event_SortBySystemNames(bool sortBySystemName)
        {
            // Each SortDescription names a property to sort on as a string, so these names must
            // match properties on the sorted items.
            string propertyName = sortBySystemName ? "Name" : "Label";
            // Covers only the roots and their direct children; nodes deeper than that are never
            // sorted. For a root whose children are groups holding fields, the root is skipped and
            // each group is sorted.
            foreach (NodeViewModel node in _columnFormula.ViewModel.BindingSource)
            {
                SortFields(node, propertyName);
                foreach (NodeViewModel child in node.Children)
                {
                    SortFields(child, propertyName);
                }
            }
        }

        private static void SortFields(NodeViewModel node, string propertyName)
        {
            // Sorts only a node with at least one child where every child is a FieldViewModel; a
            // node that mixes fields with other nodes keeps its order.
            if (node.Children.Count > 0 && node.Children.All(child => child is FieldViewModel))
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(node.Children);
                // Clearing first makes a switch between Name and Label replace the key instead of
                // adding a second one.
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Opens the properties dialog for the highlighted field, with all visible fields of the calculation.
        /// </summary>
        public void Event_Properties()
        {
            if (SelectedField != null)
            {
                // Flattens the visible fields of every data source into one list, in data-source
                // order.
                var fields = _columnFormula.ViewModel.DataSources.SelectMany(ds => ds.VisibleFields).Select(f => f.Field).ToList();
                FieldFormatProperties f = new FieldFormatProperties(_host, SelectedField.Field, fields);
                f.ShowDialog();
            }
        }

        /// <summary>
        /// Inserts the named field into the formula: its value when true, its label when false.
        /// </summary>
        public void AddSelectedField(string fieldName, bool value)
        {
            ColumnFormulaViewModel viewModel = _columnFormula.ViewModel;
            // The first data source whose FindFieldByName returns non-null wins; a name found in
            // none leaves the formula unchanged.
            FieldViewModel field = viewModel.DataSources.Select(ds => ds.FindFieldByName(fieldName)).FirstOrDefault(f => f != null);
            if (field != null)
            {
                // The selection is set before the insert command runs, so that command runs with
                // this field selected.
                viewModel.BindingSelection = field;
                Run(value ? viewModel.InsertFieldValueCommand : viewModel.InsertFieldLabelCommand);
            }
        }

        #endregion
    }
}
