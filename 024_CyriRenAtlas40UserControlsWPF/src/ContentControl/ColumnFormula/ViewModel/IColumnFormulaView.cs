using System;
using System.Collections.Generic;
using System.IO;
using CyriRen.Atlas40.AtlasCommon.Type;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.ViewModel
{
    /// <summary>
    /// What the column formula view model asks of its view: the formula box, messages, file
    /// dialogs, the field selector and the selected data connection.
    /// </summary>
    public interface IColumnFormulaView
    {
        void InsertFormulaText(string text);

        void ShowErrorMessage(string message);

        FileInfo ShowOpenFileDialog(string filter);

        FileInfo ShowSaveFileDialog(string filter);

        void ShowFieldSelector(string connectionName, List<DataSource> dataSources, List<FieldOutputField> fields,
                               Action<List<DataSource>, List<FieldOutputField>> callback);

        DataConnection GetDataConnection();
    }
}
