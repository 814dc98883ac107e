/*
 * Code-behind of the column formula view. It creates a ColumnFormulaViewModel for the given data
 * connection, sets itself as that model's view and uses the model as its data context. It then
 * carries out the requests the model makes through IColumnFormulaView. Requests for the field
 * selector and the data connection go on to the Host pane. Host must be set before
 * ShowFieldSelector is called, while GetDataConnection returns null without a host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.ViewModel;
using Microsoft.Win32;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.View
{
    /// <summary>
    /// The pane that hosts the column formula view: shows the field selector and gives the
    /// selected data connection.
    /// </summary>
    public interface IColumnFormulaViewHost
    {
        /// <summary>
        /// The callback comes first here, unlike in IColumnFormulaView.ShowFieldSelector.
        /// </summary>
        void ShowFieldSelector(Action<List<DataSource>, List<FieldOutputField>> callback, string connectionName,
                               List<DataSource> dataSources, List<FieldOutputField> fields);

        DataConnection GetDataConnection();
    }

    /// <summary>
    /// The column formula designer: the fields of the query, the formula and the saved formulas.
    /// </summary>
    public partial class ColumnFormulaView : System.Windows.Controls.UserControl, IColumnFormulaView
    {
        public ColumnFormulaView(DataConnection dataConnection)
        {
            InitializeComponent();
            ViewModel = new ColumnFormulaViewModel(dataConnection) { View = this };
            DataContext = ViewModel;
        }

        public ColumnFormulaViewModel ViewModel { get; private set; }

        public IColumnFormulaViewHost Host { get; set; }

        /// <summary>
        /// A cleared selection, or a tree item that is not a NodeViewModel, sets BindingSelection
        /// to null.
        /// </summary>
        private void trvFields_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ViewModel.BindingSelection = e.NewValue as NodeViewModel;
        }

        public void InsertFormulaText(string text)
        {
            // Replacing Text moves the caret, so it is set again afterwards. Example: with text
            // "ab", caret 1 and insert "X", the result is "aXb" with the caret at 2, just after
            // the inserted text.
            int caret = txtFormula.CaretIndex;
            txtFormula.Text = txtFormula.Text.Insert(caret, text);
            txtFormula.CaretIndex = caret + text.Length;
        }

        public void ShowErrorMessage(string message)
        {
            MessageBox.Show(message, "CyriRen - Atlas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public FileInfo ShowOpenFileDialog(string filter)
        {
            var dialog = new OpenFileDialog { Filter = filter };
            // ShowDialog returns false or null when the user cancels, and then this returns null.
            return dialog.ShowDialog() == true ? new FileInfo(dialog.FileName) : null;
        }

        public FileInfo ShowSaveFileDialog(string filter)
        {
            var dialog = new SaveFileDialog { Filter = filter };
            return dialog.ShowDialog() == true ? new FileInfo(dialog.FileName) : null;
        }

        public void ShowFieldSelector(string connectionName, List<DataSource> dataSources, List<FieldOutputField> fields,
                                      Action<List<DataSource>, List<FieldOutputField>> callback)
        {
            // Host must be set before this is called, or the call throws a NullReferenceException.
            Host.ShowFieldSelector(callback, connectionName, dataSources, fields);
        }

        public DataConnection GetDataConnection()
        {
            return Host == null ? null : Host.GetDataConnection();
        }
    }
}
